using System;
using System.Collections.Generic;

namespace Belvador
{
    public class BasicControlBase : _ApplicationBase
    {
        /// <summary>
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public static Int64 BelvadorApplicationID
        {
            get
            {
                return 76;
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
        /// Relay 1 State
        /// </summary>
        public Boolean RelayState1;

        /// <summary>
        /// Data to be displayed on a website
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                List<Datum> retVal = new List<Datum>();
                retVal.Add(new Datum("RelayState1", RelayState1));
                return retVal;
            }
        }

        /// <summary>
        /// Creates the Control object
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        /// <param name="state">State at the time the message was created</param>
        /// <param name="rawData">Raw message data</param>
        /// <returns></returns>
        public static Control_1Base Create(int state, Byte[] rawData)
        {
            Control_1Base output = new Control_1Base();
            // Only bit 0 of the first payload byte holds relay 1's state. All other bits are
            // ignored.
            output.RelayState1 = ((rawData[0] & 0x01) == 0 ? false : true);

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
            defaults["DefaultTransmitIntervalLink"] = Convert.ToInt32(60);
            defaults["DefaultHysteresis"] = (Int64)4294967295;
            defaults["DefaultMinimumThreshold"] = (Int64)4294967295;
            defaults["DefaultMaximumThreshold"] = (Int64)4294967295;
            defaults["DefaultCalibration1"] = (Int64)0;
            defaults["DefaultCalibration2"] = (Int64)60;
            defaults["DefaultCalibration3"] = (Int64)0;
            defaults["DefaultCalibration4"] = (Int64)0;

            return defaults;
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

        /// <summary>
        /// Creates a controller frame to send to an sensor
        /// </summary>
        /// <param name="sensorID">sensor ID</param>
        /// <param name="state1">new relay state 1</param>
        /// <param name="time1">new relay state 1 duration, time is in minutes</param>
        /// <param name="queueID">queue ID to keep commands together and in tact</param>
        /// <returns>controller frame</returns>
        public static Byte[] ControlFrame(Int64 sensorID, Int32 state1, UInt16 time1, Int32 queueID)
        {
            // The frame is 13 bytes long. Bytes 0-9 are written below and bytes 10-12 stay zero.
            const int FRAME_LENGTH = 13;
            Byte[] output = new Byte[FRAME_LENGTH];
            output[0] = (Byte)'t';//Encryption Switch
            // Only the low 4 bytes of the little-endian sensor ID are sent, so IDs above 32 bits
            // are cut short.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, output, 1, 4);//SensorID
            output[5] = (Byte)3;//Page Switch
            output[6] = (Byte)state1;//New state
            // time1 is a UInt16, so this check can never be true. The duration goes out as 2
            // little-endian bytes, up to 65535 minutes.
            if (time1 < 0) time1 = 0;
            Array.Copy(BitConverter.GetBytes(time1), 0, output, 7, 2);//New state duration
            // Only the low byte of queueID is sent. For example 300 is sent as 44.
            output[9] = (Byte)queueID;//QueueID
            return output;
        }

        /// <summary>
        /// Change sensor settings
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="heartBeat">heartbeat, in minutes</param>
        /// <param name="pollInterval">poll interval, in minutes</param>
        /// <param name="defaultStateRelay1">default state of relay 1</param>
        /// <param name="pairedSensorIDRelay1">sensor ID paired with relay 1</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Number of failed reports before the device switches to link mode when active</param>
        public static void SensorEdit(BaseApplication.ISensor sens, Double? heartBeat, Double? pollInterval, Boolean? defaultStateRelay1, Int64? pairedSensorIDRelay1, Int32? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Boolean gcDirty = false;
            Boolean gc2Dirty = false;
            Boolean apDirty = false;
            Boolean ap2Dirty = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017) { heartBeat = 0.017; }
                if (heartBeat > 720) { heartBeat = 720; }
                // This device keeps the aware interval equal to the heartbeat instead of capping
                // it.
                sens.ActiveStateInterval = (Double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                sens.ReportInterval = (Double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                gcDirty = true;
            }

            if (pollInterval != null)
            {
                if (pollInterval < 0.017) { pollInterval = 0.017; }
                if (pollInterval > 720) { pollInterval = 720; }

                // The poll interval is stored in seconds in Hysteresis and is never longer than
                // the current heartbeat. For example, with heartbeat 10 and poll 0.5, Hysteresis
                // becomes 30, and with poll 20 it becomes 600.
                if (sens.ReportInterval < pollInterval)
                    sens.Hysteresis = Convert.ToInt64(sens.ReportInterval * 60);
                else
                    sens.Hysteresis = Convert.ToInt64(pollInterval * 60);

                apDirty = true;
            }

            if (defaultStateRelay1 != null)
            {
                if (defaultStateRelay1 == true)
                    sens.Calibration1 = 1;
                else
                    sens.Calibration1 = 0;

                ap2Dirty = true;
            }

            if (pairedSensorIDRelay1 != null)
            {
                // Calibration3 holds the paired sensor ID as given. The fallback is never reached
                // inside this null check.
                sens.Calibration3 = (Int64)(pairedSensorIDRelay1 ?? Int64.MinValue);

                ap2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }

                sens.Recovery = (Int32)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
                gc2Dirty = true;
            }

            sens.GeneralConfigDirty = gcDirty;
            sens.GeneralConfig2Dirty = gc2Dirty;
            sens.ProfileConfigDirty = apDirty;
            sens.ProfileConfig2Dirty = ap2Dirty;
        }


    }
}
