/*
 * Decodes a two-relay control device's state packets, builds the frame that commands it, and
 * configures its report interval, poll interval, default relay states, paired sensor IDs and
 * recovery. Create reads the relay states from the low two bits of the first payload byte.
 * ControlFrame produces a 13-byte command carrying both relay states, their times and a queue ID.
 * SensorEdit is the current configuration entry point; each obsolete UpdateSensor method changes
 * one configuration group and sets that group's dirty flag from sendSensorUpdate.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    #region Control - 1

    public class Control_1Base : _ApplicationBase
    {
        //base bitIDs bit0 = Relay State 1, bit1 = Relay State2

        public bool RelayState1;
        public bool RelayState2;

        #region Required by BaseApplicationGenerator

        public static long BelvadorApplicationID
        {
            get
            {
                return 12;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("RelayState1", RelayState1),
                    new Datum("RelayState2", RelayState2)
                };
            }
        }

        /// <summary>
        /// A set bit means on, so 0x03 turns both relays on and 0x02 turns on only relay 2; the
        /// other bits are ignored.
        /// </summary>
        public static Control_1Base Create(int state, byte[] rawData)
        {
            var packet = new Control_1Base();

            packet.RelayState1 = ((rawData[0] & 0x01) != 0);
            packet.RelayState2 = ((rawData[0] & 0x02) != 0);

            return packet;
        }

        #endregion

        /// <summary>
        /// The layout is 0x74, the low four bytes of sensorID, 0x03, then state1 and state2 cast to
        /// one byte each. Next come time1 and time2 as two-byte values in host byte order, then
        /// queueID as one byte. Times above 43200 are capped, so 50000 is sent as 43200. The byte
        /// casts keep only the low byte, so a queueID of 257 is sent as 1.
        /// </summary>
        public static byte[] ControlFrame(long sensorID, int state1, int state2, ushort time1, ushort time2, int queueID)
        {
            int FRAME_SIZE = 13;
            var frame = new byte[FRAME_SIZE];

            frame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
            frame[5] = 0x03;

            frame[6] = (byte)state1;
            frame[7] = (byte)state2;

            if (time1 < 0) time1 = 0;
            if (time1 > 43200) time1 = 43200;
            if (time2 < 0) time2 = 0;
            if (time2 > 43200) time2 = 43200;

            Array.Copy(BitConverter.GetBytes(time1), 0, frame, 8, 2);
            Array.Copy(BitConverter.GetBytes(time2), 0, frame, 10, 2);

            //queueid
            frame[12] = (byte)queueID;

            return frame;
        }

        #region Required by API

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);
            d["DefaultTransmitIntervalLink"] = (version < new Version("2.5.2.0")) ? Convert.ToInt32(101) : Convert.ToInt32(1);
            d["DefaultHysteresis"] = 60L;
            d["DefaultCalibration1"] = 0L;
            d["DefaultCalibration2"] = 0L;
            d["DefaultCalibration3"] = 0L;
            d["DefaultCalibration4"] = 0L;

            return d;
        }

        /// <summary>
        /// Compares the new report interval with Hysteresis / 60. If the report interval is
        /// smaller, Hysteresis is set to the report interval truncated by the long cast; for
        /// example, Hysteresis 300 with a report interval of 2.5 becomes 2. The active-state
        /// interval always ends equal to the report interval.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.Hysteresis / 60)
            {
                sens.Hysteresis = (long)sens.ReportInterval;
                sens.ProfileConfigDirty = sendSensorUpdate;
            }
            sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Sets the report and active-state intervals together, applies the same hysteresis check
        /// as UpdateSensorHeartBeat, and clamps transmitIntervalLink to 0..250.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = sens.ReportInterval;
            if (sens.ReportInterval < sens.Hysteresis / 60)
            {
                sens.Hysteresis = (long)sens.ReportInterval;
                sens.ProfileConfigDirty = sendSensorUpdate;
            }
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Clamps recovery to 0..10 before storing it.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        /// <summary>
        /// pollrate is scaled by 60 into Hysteresis, which is then replaced by the truncated report
        /// interval if the report interval is smaller than pollrate. For example, pollrate 10 with
        /// a report interval of 4 stores 4, not 600.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, double pollrate, bool sendSensorUpdate)
        {
            sens.Hysteresis = (long)(pollrate * 60.0);
            if (sens.ReportInterval < sens.Hysteresis / 60.0) sens.Hysteresis = (long)sens.ReportInterval;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// The default states become 1 or 0 in Calibration1 and Calibration2. A paired ID below 1
        /// or equal to long.MaxValue is replaced by the class default for Calibration3 or
        /// Calibration4 before it is stored.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, bool defaultState1, bool defaultState2, long pairedSensorID1, long pairedSensorID2, bool sendSensorUpdate)
        {
            long state1 = long.MinValue;
            long state2 = long.MinValue;
            if (defaultState1) state1 = 1;
            else state1 = 0;
            if (defaultState2) state2 = 1;
            else state2 = 0;

            if (pairedSensorID1 < 1 || pairedSensorID1 == long.MaxValue) pairedSensorID1 = DefaultCalibration3;
            if (pairedSensorID2 < 1 || pairedSensorID2 == long.MaxValue) pairedSensorID2 = DefaultCalibration4;

            sens.Calibration1 = state1;
            sens.Calibration2 = state2;
            sens.Calibration3 = pairedSensorID1;
            sens.Calibration4 = pairedSensorID2;
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }
        /// <summary>
        /// Null arguments are skipped, and the heartbeat is clamped to 0.017..720 and sets both
        /// intervals. All four dirty flags are overwritten at the end, so an untouched group
        /// becomes false.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? pollInterval, bool? defaultStateRelay1, long? pairedSensorIDRelay1, bool? defaultStateRelay2, long? pairedSensorIDRelay2, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
            #region reportInterval
            if (heartBeat != null)
            {
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalConfigDirty = true;
            }
            #endregion
            #region hysteresis
            if (pollInterval != null)
            {
                // Hysteresis becomes the smaller of the report interval and the clamped poll
                // interval, times 60, and the report interval already includes this call's
                // heartbeat. Example: a report interval of 10 with pollInterval 30 gives 600;
                // pollInterval 2 is raised to 5 and gives 300.
                if (pollInterval < 5) pollInterval = 5;
                if (pollInterval > 720) pollInterval = 720;
                if (sens.ReportInterval < pollInterval) sens.Hysteresis = Convert.ToInt64(sens.ReportInterval * 60.0);
                else sens.Hysteresis = Convert.ToInt64(pollInterval * 60);
                profileConfigDirty = true;
            }
            #endregion
            #region Calibration
            if(defaultStateRelay1 != null)
            {
                if (defaultStateRelay1 == true) sens.Calibration1 = 1;
                else sens.Calibration1 = 0;
                profileConfig2Dirty = true;
            }
            
            // Paired IDs are stored as given, without the range check that
            // UpdateSensorProfileConfig2 applies.
            if (pairedSensorIDRelay1 != null)
            {
                sens.Calibration3 = pairedSensorIDRelay1 ?? long.MinValue;
                profileConfig2Dirty = true;
            }
            if (defaultStateRelay2 != null)
            {
                if (defaultStateRelay2 == true) sens.Calibration2 = 1;
                else sens.Calibration2 = 0;
                profileConfig2Dirty = true;
            }
            if (pairedSensorIDRelay2 != null) 
            {
                sens.Calibration4 = pairedSensorIDRelay2 ?? long.MinValue;
                profileConfig2Dirty = true;
            }
            #endregion
            #region Recovery
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalConfig2Dirty = true;
            }
            #endregion //Recovery
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

        #endregion
    }

    #endregion
}
