using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador
{
    /// <summary>
    /// Base class for the Air Quality Application
    /// </summary>
    public class AirQualityBase : _ApplicationBase
    {
        /// <summary>
        /// Identifies this application type; Vibration800Base uses 104 in the same way.
        /// </summary>
        public static long BelvadorApplicationID { get { return 102; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        #region Sensor Values

        /// <summary>
        /// Particle Count
        /// </summary>
        public double Micrograms { get; set; }

        /// <summary>
        /// Particle Count
        /// </summary>
        public int PM25 { get; set; }

        /// <summary>
        /// Particle Count
        /// </summary>
        public int PM10 { get; set; }

        /// <summary>
        /// Particle Count
        /// </summary>
        public int PM1 { get; set; }

        #endregion

        /// <summary>
        /// The raw Sensor Data returned as a list of Datum
        /// </summary>
        override public List<Datum> Data { get { return new List<Datum> { new Datum("PM25",PM25), new Datum("PM10",PM10), new Datum("PM1",PM1) }; } }

        /// <summary>
        /// Generate an instance from raw data
        /// </summary>
        /// <param name="state">State of the sensor</param>
        /// <param name="rawData">Array of Bytes form the sensor</param>
        /// <returns></returns>
        public static AirQualityBase Create(int state, byte[] rawData)
        {
            // Each count is read as an unsigned 16-bit little-endian value, so it ranges from 0 to
            // 65535. The state argument is not used here.
            AirQualityBase a = new AirQualityBase();
            // Longer payloads put PM1 first, and shorter ones put PM25 first. Both layouts need at
            // least 6 bytes, or BitConverter throws ArgumentException.
            if (rawData.Length > 7)
            {//new firmware version
                // Layout when the payload is longer than 7 bytes: PM1 at bytes 0-1, PM25 at 2-3,
                // PM10 at 4-5.
                a.PM1 = BitConverter.ToUInt16(rawData, 0);
                a.PM25 = BitConverter.ToUInt16(rawData, 2);
                a.PM10 = BitConverter.ToUInt16(rawData, 4);
            }
            else
            {
                // Layout when the payload is 7 bytes or fewer: PM25 at bytes 0-1, PM10 at 2-3, PM1
                // at 4-5.
                a.PM25 = BitConverter.ToUInt16(rawData, 0);
                a.PM10 = BitConverter.ToUInt16(rawData, 2);
                a.PM1 = BitConverter.ToUInt16(rawData, 4);
            }
            return a;
        }
                
        /// <summary>
        /// Create bytearray for custom wireless command to calibrate particle measurement
        /// </summary>
        /// <param name="sensorID">SensorID for the target sensor</param>
        /// <param name="temp">Temperature in Celsius</param>
        /// <returns>Byte Array</returns>
        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            // Frame layout: byte 0 is the action code, bytes 1-4 the sensor ID, byte 5 the
            // command, bytes 6-7 the temperature.
            int frameLength = 8;
            byte[] customDataCommand = new byte[frameLength];
            customDataCommand[0] = 0x74; //116 for a Command Action
            // Only the low 4 bytes of the 8-byte long are copied, in platform byte order, so IDs
            // above 32 bits are cut off.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, customDataCommand, 1, 4);
            customDataCommand[5] = 0x03; //Custom Command to run Partical Calibration Process
            // The temperature is sent in tenths of a degree, e.g. 21.5 becomes 215.
            // Convert.ToInt16 rounds halves to even and throws OverflowException outside -3276.8
            // to 3276.7.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16((temp * 10))), 0, customDataCommand, 6, 2); //Current Temperature
            return customDataCommand;
        }

        /// <summary>
        /// Get Application Defaults
        /// </summary>
        /// <param name="version">Version of the Application/Firmware</param>
        /// <param name="platform">Application Platform (2.0,2.1,2.2, etc..)</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the shared defaults and overrides only the keys set below.
            Dictionary<string, object> dic = _ApplicationBase.GetDefaults(version, platform);

            // The threshold and hysteresis slots hold the three particle event limits, in the same
            // order SensorEdit writes them.
            dic["DefaultMinimumThreshold"] = 1000L; // PM25 Report on Events
            dic["DefaultMaximumThreshold"] = 1000L; // PM10 Report on Events
            dic["DefaultHysteresis"] = 1000L; // PM1 Report on Events

            dic["DefaultCalibration1"] = 3000L; //Preheat duration
            dic["DefaultCalibration2"] = 15000L; //Warmup duration
            dic["DefaultCalibration3"] = 0L; //Setup duration
            // Equal to uint.MaxValue, meaning all 32 bits are set.
            dic["DefaultCalibration4"] = 4294967295L; //Blank

            return dic;
        }

        /// <summary>
        /// Sets the report interval and lowers the aware interval to match if it is now larger, so
        /// the aware interval never exceeds the report interval.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // When sendSensorUpdate is false, this assignment clears any general-config change
            // marked earlier.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Null arguments leave their setting unchanged. Each value given is clamped before it is
        /// stored, and the dirty flags record which config blocks changed.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? PM25Threshold, double? PM10Threshold, double? PM1Threshold, int? failedTransmissionsBeforeLinkMode)
        {
            // Only the default measurements-per-transmission value is read from this dictionary.
            Dictionary<string, object> dic = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            //Since heart beat and heart beat aware needs to be implemented into same byte piece
            //check if they are both called at the same time and implement specifically

            bool gc1 = false;
            bool gc2 = false;
            bool pc = false;

            // The report interval is clamped to 0.017-720 before being compared with the aware
            // interval, so the lower of the two always wins.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;


                // If an aware interval is also supplied, that value is capped here. Otherwise the
                // sensor's stored aware interval is lowered directly.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = (double)heartBeat;
                }

                // heartBeat is never null at this point, so the fallback default is not reached.
                sens.ReportInterval = heartBeat ?? (double)_ApplicationBase.DefaultReportInterval;

                gc1 = true;
            }

            // This block runs after the report interval is set, so its else branch compares
            // against the updated ReportInterval.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? (double)_ApplicationBase.DefaultActiveStateInterval;

                gc1 = true;
            }

            // The count of measurements per transmission is limited to 1-250.
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(dic["DefaultMeasurementsPerTransmission"]);
                pc = true;
            }
            if (PM25Threshold != null)
            {
                if (PM25Threshold < 0)
                    PM25Threshold = 0;
                if (PM25Threshold > 1000)
                    PM25Threshold = 1000;
                // The value is clamped to 0-1000 first, so Convert.ToUInt16 cannot overflow.
                // Convert.ToUInt16 rounds halves to even, e.g. 12.5 becomes 12.
                long belvadorLimitValue = Convert.ToUInt16(PM25Threshold);

                // The PM25 limit is stored in MinimumThreshold, PM10 in MaximumThreshold and PM1
                // in Hysteresis.
                sens.MinimumThreshold = belvadorLimitValue;

                pc = true;
            }
            if (PM10Threshold != null)
            {
                if (PM10Threshold < 0)
                    PM10Threshold = 0;
                if (PM10Threshold > 1000)
                    PM10Threshold = 1000;
                long belvadorLimitValue = Convert.ToUInt16(PM10Threshold);

                sens.MaximumThreshold = belvadorLimitValue;

                pc = true;
            }
            if (PM1Threshold != null)
            {
                if (PM1Threshold < 0)
                    PM1Threshold = 0;
                if (PM1Threshold > 1000)
                    PM1Threshold = 1000;
                long belvadorLimitValue = Convert.ToUInt16(PM1Threshold);

                sens.Hysteresis = belvadorLimitValue;

                pc = true;
            }
            // The link-recovery retry count is limited to 0-10.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;


                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;

                gc2 = true;
            }

            // All three flags are overwritten, so a call that changes nothing clears any earlier
            // dirty state.
            sens.GeneralConfigDirty = gc1;
            sens.GeneralConfig2Dirty = gc2;
            sens.ProfileConfigDirty = pc;
        }
    }
}
