/*
 * Models a trigger-profile sensor application whose one reading is whether voltage is present.
 * Create decodes that reading from the first payload byte, and Data exposes it. GetDefaults adds
 * event-detection and rearm defaults on top of the base application defaults, and raises the
 * detection count on GEN2 platforms. UpdateSensorHeartBeat and SensorEdit change a sensor in place
 * and use its dirty flags to mark which configuration groups must be resent. SensorEdit leaves a
 * setting untouched when its argument is null.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    using BaseApplication;

    public class ACVoltageDetectionBase : DryContactBase
    {
        public static long BelvadorApplicationID
        {
            get
            {
                return 64;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Trigger;
            }
        }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("Voltage Present:", this.Presence) };
            }
        }

        public static new ACVoltageDetectionBase Create(int state, byte[] rawData)
        {
            ACVoltageDetectionBase ret = new ACVoltageDetectionBase();
            // Any nonzero first byte reads as present and zero reads as absent; state is not used,
            // and an empty rawData throws IndexOutOfRangeException.
            ret.Presence = Convert.ToBoolean(rawData[0]);
            return ret;
        }

        public static new Dictionary<string, object> GetDefaults(System.Version version, String platform)
        {
            Dictionary<string, object> vals = _ApplicationBase.GetDefaults(version, platform);
            vals["DefaultEventDetectionType"] = Convert.ToInt32(0);
            vals["DefaultEventDetectionPeriod"] = Convert.ToInt32(25);
            vals["DefaultEventDetectionCount"] = Convert.ToInt32(3);
            vals["DefaultRearmTime"] = Convert.ToInt32(2);
            vals["DefaultBiStable"] = Convert.ToInt32(1);

            // ToUpper makes the match case-insensitive, so any platform name containing "gen2"
            // gets a detection count of 9 instead of 3; a null platform throws here.
            if (platform.ToUpper().Contains("GEN2"))
            {
                vals["DefaultEventDetectionCount"] = Convert.ToInt32(9);
            }

            return vals;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Keeps the aware-state interval no longer than the heartbeat: with
            // ActiveStateInterval 15 and heartBeat 5, both become 5. The heartbeat is not clamped
            // here.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The flag is assigned, not combined, so passing false clears a pending general-config
            // update.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenLoopIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {
            // FirmwareVersion must parse as a System.Version string, or this throws before any
            // setting changes.
            Dictionary<string, object> defaults = ACVoltageDetectionBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalCFGChanged = false;
            bool generalCFG2Changed = false;
            bool profileCFGChanged = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017..720 first, so the aware-state comparison
                // below uses the clamped value.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // With no aware value supplied, the stored aware interval is lowered to the new
                // heartbeat only when it is longer.
                if (awareStateHeartBeat != null)
                {
                    // When both are given, aware is capped here and checked again after its own
                    // clamp: heartBeat 1000 with aware 800 stores 720 for each.
                    if (heartBeat < awareStateHeartBeat)
                    
                        awareStateHeartBeat = heartBeat;
                    
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;

                generalCFGChanged = true;
            }

            if (awareStateHeartBeat != null)
            {

                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // With only an aware value supplied, it is capped at the stored ReportInterval, so
                // aware 30 against a stored 10 gives 10.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                generalCFGChanged = true;
            }

            if (enterAwareStateWhenLoopIs != null)
            {
                // Only 0, 1 and 2 are accepted; any other value is ignored and leaves the profile
                // flag unset.
                if (enterAwareStateWhenLoopIs == 0)
                {
                    sens.EventDetectionType = 0;
                    profileCFGChanged = true;
                }
                else if (enterAwareStateWhenLoopIs == 1)
                {
                    sens.EventDetectionType = 1;
                    profileCFGChanged = true;
                }
                else if (enterAwareStateWhenLoopIs == 2)
                {
                    sens.EventDetectionType = 2;
                    profileCFGChanged = true;
                }
            }

            if (timeToReArm != null)
            {
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;
                sens.RearmTime = timeToReArm ?? Convert.ToInt32(defaults["DefaultRearmTime"]);
                profileCFGChanged = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Clamped to 0..10; this belongs to the second general-config group.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalCFG2Changed = true;
            }

            // These assignments overwrite the earlier flag values, so a call with all arguments
            // null clears all three.
            sens.GeneralConfigDirty = generalCFGChanged;
            sens.GeneralConfig2Dirty = generalCFG2Changed;
            sens.ProfileConfigDirty = profileCFGChanged;
        }
    }
}
