/*
 * Decodes a status record of five counters and configures a device whose interval setters here
 * keep the report and active intervals equal. Create reads the counters from fixed offsets, and
 * Data exposes them by name. GetDefaults overrides the base defaults, and CalibrateFrame builds an
 * eight-byte command. The Send methods and SensorEdit write sensor fields, then set or clear its
 * dirty and pending-command flags for a later update.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    public class SmartRangerBase : _ApplicationBase
    {
        #region Base Members

        #region Properties

        public static long BelvadorApplicationID { get { return (long)45; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        #endregion

        #region Public Members

        public int DevCount { get; set; }
        public int RxMsgBySubnet { get; set; }
        public int UplinkFails { get; set; }
        public int MSGQueueCount { get; set; }
        public int SubNetChannel { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("DevCount", DevCount), new Datum("RxMsgBySubnet", RxMsgBySubnet), new Datum("UplinkFails", UplinkFails), new Datum("MSGQueueCount", MSGQueueCount), new Datum("SubNetChannel", SubNetChannel) };
                   
            }
        }

        #endregion

        #region Constructors

        #endregion

        #region Static Methods

        /// <summary>
        /// state is not inspected. rawData needs at least nine bytes: four unsigned 16-bit counts
        /// at offsets 0, 2, 4 and 6 in the machine's byte order, then one byte at offset 8.
        /// </summary>
        public static SmartRangerBase Create(int state, byte[] rawData)
        {
            //state is the current state of the sensor + a flag for a sensor value error
            //rawData is the data point(s) (converted to a byte[]) taken from the BelvadorData table
            SmartRangerBase inst = new SmartRangerBase();

            inst.DevCount = BitConverter.ToUInt16(rawData, 0);
            inst.RxMsgBySubnet = BitConverter.ToUInt16(rawData, 2);
            inst.UplinkFails = BitConverter.ToUInt16(rawData, 4);
            inst.MSGQueueCount = BitConverter.ToUInt16(rawData, 6);
            inst.SubNetChannel = rawData[8];
            return inst; //  Return the instance properties populated here
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
            dict["DefaultStandardMessageDelay"] = Convert.ToInt32(100);
            dict["DefaultRetryCount"] = Convert.ToInt32(1);
            dict["DefaultRecovery"] = Convert.ToInt32(10);
            // DefaultHysteresis is written twice, and the later 0L is the value returned.
            dict["DefaultHysteresis"] = (long)4294967295;
            dict["DefaultTransmitIntervalLink"] = Convert.ToInt32(1);
            dict["DefaultActiveStateInterval"] = 1.0;
            dict["DefaultReportInterval"] = 1.0;
            dict["DefaultHysteresis"] = 0L;
            dict["DefaultMinimumThreshold"] = 3L;
            dict["DefaultMaximumThreshold"] = 20L;
            dict["DefaultCalibration3"] = 86400L;
            dict["DefaultCalibration4"] = 6L;
            if (version < new Version(2, 5, 2, 0) && platform.ToUpper() == "GEN1")
                dict["DefaultTransmitIntervalLink"] = Convert.ToInt32(101);
            return dict;
        }

        /// <summary>
        /// In the frame, byte 0 is 116, bytes 1-4 are the low four bytes of sensorID, byte 5 is the
        /// temperature, and bytes 6-7 stay zero.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            //Set length of command array
            int cmdLength = 8;
            byte[] cmdArray = new byte[cmdLength];
            //set command to serial data command
            cmdArray[0] = 116;
            //copy bytes into frame buffer
            System.Array.Copy(BitConverter.GetBytes(sensorID), 0, cmdArray, 1, 4);
            // Convert.ToByte rounds to the nearest integer (ties to even) and throws
            // OverflowException outside 0..255. So 21.6 becomes 22, and values that round below 0
            // or above 255 throw.
            cmdArray[5] = System.Convert.ToByte(temp);
            return cmdArray;
        }

        public static bool IgnoreActiveStateInSimpleEditScreen { get { return true; } }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // Forces the active interval equal to the report interval, in line with
            // IgnoreActiveStateInSimpleEditScreen.
            sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0)   //Lower limit is zero.
                recovery = 0;
            if (recovery > 10)  //Upper limit is 10
                recovery = 10;

            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// SendReform, SendSensorList and SendEraseQue differ only in the value written to
        /// MeasurementsPerTransmission (6, 4 or 3). Each clears both profile dirty flags and sets
        /// PendingActionControlCommand to sendSensorUpdate, so after two calls in a row the second
        /// value remains.
        /// </summary>
        public static void SendReform(Sensor sens, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = 6;
            sens.ProfileConfigDirty = false; 
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void SendSensorList(Sensor sens, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = 4;
            sens.ProfileConfigDirty = false; 
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void SendEraseQue(Sensor sens, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = 3;
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Only the heartbeat and recovery are applied. The heartbeat, clamped to 0.017..720, sets
        /// both intervals to the same value.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> dict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool GeneralConfigDirty = false;
            bool GeneralConfig2Dirty = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                GeneralConfigDirty = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Recovery is limited to 0..10 before storing.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                GeneralConfig2Dirty = true;
            }
            // Assigned rather than OR-ed, so a call that changes nothing clears both pending
            // flags.
            sens.GeneralConfigDirty = GeneralConfigDirty;
            sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
        }

        #endregion

        #endregion Base Members
    }
}
