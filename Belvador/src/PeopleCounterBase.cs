using System;
using System.Collections.Generic;

namespace Belvador
{
    public class PeopleCounterBase : _ApplicationBase
    {
        /// <summary>
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public static Int64 BelvadorApplicationID
        {
            get
            {
                return 77;
            }
        }
        /// <summary>
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        /// <summary>
        /// Occupancy Count
        /// </summary>
        public Int64 OccupancyCount { get; set; }

        /// <summary>
        /// In Count
        /// </summary>
        public Int64 InCount { get; set; }

        /// <summary>
        /// Out Count
        /// </summary>
        public Int64 OutCount { get; set; }

        /// <summary>
        /// Data to be displayed on a website
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                List<Datum> retVal = new List<Datum>();

                retVal.Add(new Datum("Occupancy Count", OccupancyCount));
                retVal.Add(new Datum("In Count", InCount));
                retVal.Add(new Datum("Out Count", OutCount));

                return retVal;
            }
        }

        /// <summary>
        /// Creates the People Counter object
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        /// <param name="state">State at the time the message was created</param>
        /// <param name="rawData">Raw message data</param>
        /// <returns></returns>
        public static PeopleCounterBase Create(int state, Byte[] rawData)
        {
            PeopleCounterBase output = new PeopleCounterBase();
            // Occupancy is read as signed from bytes 0-3 and can be negative. The in and out
            // counts are read as unsigned from bytes 4-7 and 8-11. The payload needs at least 12
            // bytes.
            output.OccupancyCount = BitConverter.ToInt32(rawData, 0);
            output.InCount = BitConverter.ToUInt32(rawData, 4);
            output.OutCount = BitConverter.ToUInt32(rawData, 8);

            return output;
        }
        /// <summary>
        /// Creates a controller frame to send to an sensor
        /// </summary>
        /// <param name="sensorID">sensor ID</param>
        /// <returns>controller frame</returns>
        public static Byte[] CalibrateFrame(Int64 sensorID)
        {
            // The calibrate frame is 6 bytes: the marker, the low 4 bytes of the sensor ID, and
            // the page switch. It has no payload.
            const int FRAME_LENGTH = 6;
            Byte[] output = new Byte[FRAME_LENGTH];
            output[0] = (Byte)'t';//Encryption Switch
            Array.Copy(BitConverter.GetBytes(sensorID), 0, output, 1, 4);//SensorID
            output[5] = (Byte)3;//Page Switch
            return output;
        }

        /// <summary>
        /// Gets a dictionary of default settings to be applied to a sensor
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        /// <param name="version">Firmware version</param>
        /// <param name="platform">Type of sensor</param>
        /// <returns>Dictionary of default settings</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultHysteresis"] = (Int64)0;
            defaults["DefaultMinimumThreshold"] = (Int64)1;
            defaults["DefaultMaximumThreshold"] = (Int64)0;
            // Calibration1 to Calibration4 defaults apply to the people counter. Nothing shown in
            // this class reads them.
            defaults["DefaultCalibration1"] = (Int64)8;
            defaults["DefaultCalibration2"] = (Int64)6;
            defaults["DefaultCalibration3"] = (Int64)5;
            defaults["DefaultCalibration4"] = (Int64)2;

            return defaults;
        }

        /// <summary>
        /// Change sensor settings
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="heartBeat">heartbeat, in minutes</param>
        /// <param name="awareStateHeartBeat">heartbeat while  in aware state, in minutes</param>
        /// <param name="occupancyThreshold">Maximum threshold</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Number of failed reports before the device switches to link mode when active</param>
        public static void SensorEdit(BaseApplication.ISensor sens, Double? heartBeat, Double? awareStateHeartBeat,  Int32? occupancyThreshold, Double? height, Int32? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Boolean gcDirty = false;
            Boolean gc2Dirty = false;
            // This device has no second profile page, so ProfileConfig2Dirty is left as it was.
            Boolean apDirty = false;

            //Heart Beat
            if (heartBeat != null)
            {
                if (heartBeat < 0.017) { heartBeat = 0.017; }
                if (heartBeat > 720) { heartBeat = 720; }

                //Validation for the awareStateHeartBeat
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = (Double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                }

                sens.ReportInterval = (Double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                gcDirty = true;
            }

            //Aware State Heart Beat
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) { awareStateHeartBeat = 0.017; }
                if (awareStateHeartBeat > 720) { awareStateHeartBeat = 720; }

                //Validation for the awareStateHeartBeat
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = (Double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);
                gcDirty = true;
            }

            if (occupancyThreshold != null)
            {
                int x = (Int32)occupancyThreshold;
                // Both checks are always false for an Int32. The threshold is stored as given in
                // MaximumThreshold.
                if (x < Int32.MinValue) { x = Int32.MinValue; }
                if (x > Int32.MaxValue) { x = Int32.MaxValue; }

                sens.MaximumThreshold = x;
                apDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }

                sens.Recovery = (Int32)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
                gc2Dirty = true;
            }

            // Pages that were not touched in this call get their dirty flag cleared, not left as
            // they were.
            sens.GeneralConfigDirty = gcDirty;
            sens.GeneralConfig2Dirty = gc2Dirty;
            sens.ProfileConfigDirty = apDirty;
        }

        /// <summary>
        /// Change sensor HeartBeat
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="heartBeat">heartbeat, in minutes</param>
        /// <param name="sendSensorUpdate">switch to enable/disable pushing sensor update to sensor</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, Double heartBeat, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
    }
}
