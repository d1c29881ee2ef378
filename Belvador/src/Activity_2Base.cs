/*
 * Decodes one 16-bit count from a sensor payload for application 0x13 and edits that sensor's
 * reporting settings. Create turns raw bytes into the single Count datum exposed through Data. The
 * update and edit methods write intervals and recovery limits onto the sensor, then set the
 * GeneralConfigDirty and GeneralConfig2Dirty flags that mark which configuration groups are
 * pending. SensorEdit is the general entry point; the two Obsolete methods each set one group
 * directly.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador {
    public class Activity_2Base : _ApplicationBase {
        public static long BelvadorApplicationID { get { return 0x13; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public int Count { get; set; }

        public override List<Datum> Data {
            get {
                return new List<Datum>() {
                    new Datum("Count", Count)
                };
            }
        }

        public static Activity_2Base Create(int state, byte[] rawData) {
            Activity_2Base ret = new Activity_2Base();
            // Reads the first two bytes as an unsigned value in the platform's byte order
            // (BitConverter), so Count ranges from 0 to 65535. A payload shorter than two bytes
            // throws.
            ret.Count = BitConverter.ToUInt16(rawData, 0);
            return ret;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform) {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            return ret;
        }
        /// <summary>
        /// Keeps ActiveStateInterval no larger than the new heartbeat. The dirty flag is assigned
        /// rather than OR-ed, so passing false clears any change that was already pending.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate) {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Sets both intervals, then caps the active interval at the report interval: for example,
        /// 5 and 10 leave ActiveStateInterval at 5. The link value is clamped to 0..250.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate) {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Recovery is clamped to 0..10 before it is stored, so for example 15 becomes 10.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate) {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        /// <summary>
        /// A null argument leaves that setting untouched. The dirty flags are raised only for
        /// groups that received a value, and they are then assigned outright.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? failedTransmissionsBeforeLinkMode) {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool cgd = false;
            bool cg2d = false;

            // The heartbeat is clamped to 0.017..720. If a new aware interval is also given, it is
            // capped at the heartbeat: 2 and 10 give 2 and 2. Otherwise the sensor's current
            // active interval is lowered to the heartbeat when it is larger.
            if (heartBeat != null) {
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                if (awareStateHeartBeat != null) {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                } else {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                cgd = true;
            }
            // The aware interval gets the same 0.017..720 clamp and may not exceed the heartbeat.
            // When no heartbeat is given, it is compared with the sensor's stored ReportInterval
            // instead.
            if (awareStateHeartBeat != null) {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                if (heartBeat != null) {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                } else {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                cgd = true;
            }
            if (failedTransmissionsBeforeLinkMode != null) {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                cg2d = true;
            }
            // Because the flags are overwritten, a call with all arguments null clears both flags,
            // even if they were already set.
            sens.GeneralConfigDirty = cgd;
            sens.GeneralConfig2Dirty = cg2d;
        }
    }
}
