using System.Collections.Generic;
using System;

namespace BaseApplication
{
    /// <summary>
    /// Settings for one sensor. The four *Dirty flags mark which configuration blocks must be
    /// resent to the device.
    /// </summary>
    public class Sensor : ISensor
    {
        /// <summary>
        /// Property SensorID long
        /// Property BelvadorApplication eSensorApplication
        /// Property ApplicationID long
        /// Property FirmwareVersion string
        /// Property ReportInterval double
        /// Property ActiveStateInterval double
        /// Property TransmitIntervalLink int
        /// Property GeneralConfigDirty bool
        /// Property Recovery int
        /// Property RetryCount int
        /// Property GeneralConfig2Dirty bool
        /// Property MeasurementsPerTransmission int
        /// Property MaximumThreshold long
        /// Property MinimumThreshold long
        /// Property Hysteresis long
        /// Property EventDetectionCount int
        /// Property EventDetectionPeriod int
        /// Property EventDetectionType int
        /// Property BiStable int (0 = false, 1 = true)
        /// Property RearmTime int
        /// Property ProfileConfigDirty bool
        /// Property Calibration1 long
        /// Property Calibration2 long
        /// Property Calibration3 long
        /// Property Calibration4 long
        /// Property ProfileConfig2Dirty bool
        /// Property PendingActionControlCommand bool
        /// Property ActionControlCommand List of Byte[]
        /// Property ActionControlCommandIsUrgent bool
        /// Property DataLog bool
        /// Property GenerationType string
        /// Protected List byte[] _ActionControlCommands
        /// </summary>
        public long SensorID { get; set; }
        /// <summary>
        /// Alias of Application. Reads and writes go to the same value.
        /// </summary>
        [Obsolete("This property is deprecated.  Use the Application property instead.")]
        public eSensorApplication BelvadorApplication 
        {
            get
            {
                return this.Application;
            }
            set
            {
                this.Application = value;
            }
        }
        public eSensorApplication Application { get; set; }
        public long ApplicationID 
        {
            get
            {
                // Exposes the enum as a number, so it only makes sense while the enum values fit
                // in an int.
                return Convert.ToInt32(this.Application);
            }
            set
            {
                // The long is cast to int first. In an unchecked context the upper bits are
                // dropped, and the result is not checked against the defined enum values.
                this.Application = (eSensorApplication)(int)value;
            }
        }
        public string FirmwareVersion { get; set; }
        public double ReportInterval { get; set; }
        public double ActiveStateInterval { get; set; }
        public int TransmitIntervalLink { get; set; }
        public bool GeneralConfigDirty { get; set; }
        public int Recovery { get; set; }
        public int RetryCount { get; set; }
        public bool GeneralConfig2Dirty { get; set; }
        public int MeasurementsPerTransmission { get; set; }
        public long MaximumThreshold { get; set; }
        public long MinimumThreshold { get; set; }
        public long Hysteresis { get; set; }
        public int EventDetectionCount { get; set; }
        public int EventDetectionPeriod { get; set; }
        public int EventDetectionType { get; set; }
        /// <summary>
        /// Stored as 0 for false and 1 for true.
        /// </summary>
        public int BiStable { get; set; }
        public int RearmTime { get; set; }
        public bool ProfileConfigDirty { get; set; }
        public long Calibration1 { get; set; }
        public long Calibration2 { get; set; }
        public long Calibration3 { get; set; }
        public long Calibration4 { get; set; }
        public bool ProfileConfig2Dirty { get; set; }
        public bool PendingActionControlCommand { get; set; }
        public List<byte[]> ActionControlCommands
        {
            get
            {
                // The list is created on first read, so callers never get null. There is no
                // setter, so callers can only change the contents, never swap the list.
                if (this._ActionControlCommands == null) this._ActionControlCommands = new List<byte[]>();
                return this._ActionControlCommands;
            }
        }
        public bool ActionControlCommandIsUrgent { get; set; }
        public bool DataLog { get; set; }
        public string GenerationType { get; set; }

        protected List<byte[]> _ActionControlCommands;
    }
}
