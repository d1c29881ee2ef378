/*
 * Decodes a single voltage-presence flag and edits the sensor's configuration for it. The class
 * derives from VoltageDetection120Base and redeclares the static ID, profile type, Create,
 * GetDefaults and UpdateSensorHeartBeat with new, so which version runs depends on the type named
 * at the call site. SensorEdit applies optional heartbeat, aware-state, trigger-direction, re-arm
 * and recovery values, clamping each, and then rewrites three dirty flags.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class VoltageDetection240Base : VoltageDetection120Base
    {
        new public static long BelvadorApplicationID { get { return 54; } }

        new public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Trigger; } }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Voltage Present:", Presence)
                };
            }
        }

        new public static VoltageDetection240Base Create(int state, byte[] rawData)
        {
            VoltageDetection240Base a = new VoltageDetection240Base();
            // Any nonzero first byte means voltage is present, and an empty rawData throws.
            a.Presence = Convert.ToBoolean(rawData[0]);
            return a;
        }

        new public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from _ApplicationBase's defaults rather than VoltageDetection120Base's,
            // stores each event-detection entry as int, and sets no thresholds.
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            defaults["DefaultEventDetectionType"] = Convert.ToInt32(0);//EventDetectionActivationType.DirectionTowardThreshold
            defaults["DefaultEventDetectionPeriod"] = Convert.ToInt32(25);
            defaults["DefaultEventDetectionCount"] = Convert.ToInt32(3);
            defaults["DefaultRearmTime"] = Convert.ToInt32(2);
            defaults["DefaultBiStable"] = Convert.ToInt32(1);

            return defaults;
        }

        /// <summary>
        /// Sets the heartbeat without clamping and lowers the aware-state interval to it when that
        /// interval is higher. A false sendSensorUpdate clears the general dirty flag.
        /// </summary>
        new public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Follows the same pattern as SeatBase.TylSensorEdit for the intervals and recovery:
        /// non-null values are clamped and written, and the aware-state interval never ends above
        /// the heartbeat. Only three flags are assigned at the end, so ProfileConfig2Dirty keeps
        /// whatever value it had.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenVoltageIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalConfig1Dirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;



            // Heartbeat is held within 0.017 to 720. With no aware value given, a stored
            // aware-state interval above it is lowered to match.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;

                generalConfig1Dirty = true;
            }



            if (awareStateHeartBeat != null)
            {
                // Clamped to 0.017 to 720, then capped by the new heartbeat or, failing that, by
                // the stored ReportInterval.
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

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                generalConfig1Dirty = true;
            }


            if (enterAwareStateWhenVoltageIs != null)
            {
                // 0, 1 and 2 select toward-threshold, above-threshold and below-threshold
                // detection. Any other number changes nothing and does not mark the profile group.
                if (enterAwareStateWhenVoltageIs == 0)
                {
                    sens.EventDetectionType = EventDetectionActivationType.DirectionTowardThreshold;
                    profileConfigDirty = true;
                }
                else if (enterAwareStateWhenVoltageIs == 1)
                {
                    sens.EventDetectionType = EventDetectionActivationType.DetectedValueAboveThreshold;
                    profileConfigDirty = true;
                }
                else if (enterAwareStateWhenVoltageIs == 2)
                {
                    sens.EventDetectionType = EventDetectionActivationType.DetectedValueBelowThreshold;
                    profileConfigDirty = true;
                }
            }



            if (timeToReArm != null)
            {
                // Re-arm time is held within 1 to 600, so 0 becomes 1. It shares the profile dirty
                // flag with the detection type.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;

                sens.RearmTime = timeToReArm ?? System.Convert.ToInt32(defaults["DefaultRearmTime"]);

                profileConfigDirty = true;
            }



            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Held within 0 to 10, so 12 becomes 10.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;

                generalConfig2Dirty = true;
            }



            // Groups not edited in this call get false, which clears any pending flag.
            sens.GeneralConfigDirty = generalConfig1Dirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
        }
    }
}
