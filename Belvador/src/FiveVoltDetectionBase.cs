/*
 * Handles a voltage-presence trigger application built on DryContactBase: it reports one Boolean
 * reading, supplies event-detection defaults, and edits a sensor's heartbeat, aware-state
 * interval, detection type, rearm time and recovery count. Create decodes only byte 0 of the
 * payload. SensorEdit clamps each supplied value, writes it to the sensor, and at the end sets the
 * three dirty flags from what it changed. The obsolete UpdateSensor methods each write one
 * settings group and set that group's flag directly.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

/*
 * Event Detector
 *   bool
 *   uint8
 *   1 byte
 */

namespace Belvador
{
    public class FiveVoltDetectionBase : DryContactBase
    {
        public static long BelvadorApplicationID { get { return 71L; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Trigger; } }

        public override List<Datum> Data
        {
            get
            {
                return (new List<Datum>()
                {
                    new Datum("Voltage Present:", this.Presence)
                });
            }
        }

        public static new ACVoltageDetectionBase Create(int state, byte[] rawData)
        {
            ACVoltageDetectionBase app = new ACVoltageDetectionBase();
            // Convert.ToBoolean on a byte is true for any nonzero value, so 0x01 and 0xFF both
            // read as present; an empty payload throws IndexOutOfRangeException.
            app.Presence = Convert.ToBoolean(rawData[0]);
            return app;
        }

        public new static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // The list is built from _ApplicationBase's defaults directly and does not pass
            // through DryContactBase.
            Dictionary<string, object> list = _ApplicationBase.GetDefaults(version, platform);

            list["DefaultEventDetectionType"] = Convert.ToInt32(1);
            list["DefaultEventDetectionPeriod"] = Convert.ToInt32(50);
            list["DefaultEventDetectionCount"] = Convert.ToInt32(6);
            list["DefaultRearmTime"] = Convert.ToInt32(2);
            list["DefaultBiStable"] = Convert.ToInt32(1);

            return list;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // Same rule as the other heartbeat updaters: heartbeat 3 with active interval 8 leaves
            // both at 3.
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            // The cap runs after both values are written, so an active interval above the
            // heartbeat is cut back: heartbeat 10 with active 30 ends with both at 10.
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;

            // Clamped to 0..250 before storing; 300 becomes 250 and -5 becomes 0.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery is kept within 0..10; 12 is stored as 10.
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int eventDectionType, int rearmTime, bool sendSensorUpdate)
        {
            sens.EventDetectionType = eventDectionType;

            // Rearm time is kept within 1..600, while the detection type is stored exactly as
            // given.
            if (rearmTime < 1) rearmTime = 1;
            if (rearmTime > 600) rearmTime = 600;
            sens.RearmTime = rearmTime;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenVoltageIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {

            // new Version throws if FirmwareVersion is not a version string, so a bad version
            // aborts the call before any setting changes.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool dirtyGeneralConfig = false;
            bool dirtyGeneralConfig2 = false;
            bool dirtyProfileConfig = false;

            if (heartBeat != null)
            {
                // Heartbeat is clamped to 0.017..720; 0.001 becomes 0.017 and 1000 becomes 720.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // When an aware-state value is also given, only that argument is lowered here and
                // the next block stores it; otherwise the sensor's stored ActiveStateInterval is
                // lowered directly. For example, heartBeat 10, awareStateHeartBeat null and a
                // stored active interval of 30 give an active interval of 10.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                dirtyGeneralConfig = true;
            }

            // Clamped to the same range, then capped at the heartbeat, either the new one if
            // supplied or the sensor's current ReportInterval. For example, heartBeat null,
            // ReportInterval 5 and awareStateHeartBeat 8 store an active interval of 5.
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
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                dirtyGeneralConfig = true;
            }

            // Only 0, 1 and 2 are accepted; any other value leaves EventDetectionType as it was
            // and does not mark the profile dirty.
            if (enterAwareStateWhenVoltageIs != null)
            {
                if (enterAwareStateWhenVoltageIs == 0)
                {
                    sens.EventDetectionType = 0;
                    dirtyProfileConfig = true;
                }
                else if (enterAwareStateWhenVoltageIs == 1)
                {
                    sens.EventDetectionType = 1;
                    dirtyProfileConfig = true;
                }
                else if (enterAwareStateWhenVoltageIs == 2)
                {
                    sens.EventDetectionType = 2;
                    dirtyProfileConfig = true;
                }
            }

            if (timeToReArm != null)
            {
                // Rearm time is clamped to 1..600, the same range the obsolete profile updater
                // uses.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;

                sens.RearmTime = timeToReArm ?? Convert.ToInt32(defaults["DefaultRearmTime"]);
                dirtyProfileConfig = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Recovery is clamped to 0..10, so -1 is stored as 0.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                dirtyGeneralConfig2 = true;
            }

            // The flags are assigned rather than OR-ed, so a group not touched in this call has
            // its pending flag cleared even if an earlier edit set it; a call with every argument
            // null clears all three.
            sens.GeneralConfigDirty = dirtyGeneralConfig;
            sens.GeneralConfig2Dirty = dirtyGeneralConfig2;
            sens.ProfileConfigDirty = dirtyProfileConfig;

        }



    }
}
