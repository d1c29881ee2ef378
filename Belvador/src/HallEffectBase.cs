/*
 * Models one hall-effect reading and the sensor settings tied to it. Create turns the first
 * payload byte into the Present flag, which Data exposes as the single named value. GetDefaults
 * starts from the base defaults and overwrites the event-detection entries, with a smaller
 * detection count on GEN2 platforms. SensorEdit and UpdateSensorHeartBeat write requested settings
 * onto the sensor object and set its dirty flags. They keep the aware-state interval no longer
 * than the heartbeat, and SensorEdit also clamps each value to a range first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    public class HallEffectBase:_ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 6; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Trigger; } }

        public bool Present { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Present", Present)
                };
            }
        }

        public static HallEffectBase Create(
            int state,
            byte[] rawData
            )
        {
            HallEffectBase ret = new HallEffectBase();

            // Any nonzero first byte gives true and zero gives false; an empty array throws
            // IndexOutOfRangeException.
            ret.Present = Convert.ToBoolean(rawData[0]);

            return ret;
        }

        public static Dictionary<string, object> GetDefaults(
            Version version,
            string platform
            )
        {
            // Entries written below replace same-named keys from the base defaults or add them.
            var ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultEventDetectionType"] = Convert.ToInt32(0);
            ret["DefaultEventDetectionPeriod"] = Convert.ToInt32(50);
            ret["DefaultEventDetectionCount"] = Convert.ToInt32(15);
            ret["DefaultRearmTime"] = Convert.ToInt32(1);
            ret["DefaultBiStable"] = Convert.ToInt32(1);

            // Case-insensitive substring match, so "gen2" qualifies too; a null platform throws on
            // ToUpper.
            if (platform.ToUpper().Contains("GEN2"))
            {
                ret["DefaultEventDetectionCount"] = 9;
            }

            return ret;
        }

        public static void UpdateSensorHeartBeat(
            BaseApplication.Sensor sens,
            double heartBeat,
            bool sendSensorUpdate
            )
        {
            // Stored as given, with no clamping; the aware-state interval is pulled down to it,
            // e.g. heartbeat 5 with an aware interval of 10 leaves both at 5.
            sens.ReportInterval = heartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Overwrites the flag, so passing false clears a change pending from an earlier call.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(
            BaseApplication.ISensor sens,
            double? heartBeat,
            double? awareStateHeartBeat,
            int? assessmentsPerHeartBeat,
            double? minimumThreshold,
            double? maximumThreshold,
            double? Hysteresis,
            int? failedTransmissionsBeforeLinkMode
            )
        {
            // Version(string) throws on a malformed firmware string, and that happens before any
            // sensor field is written.
            var tmpDefaults = HallEffectBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool appliedGeneralConfig1 = false;
            bool appliedGeneralConfig2 = false;
            bool appliedProfileConfig1 = false;

            if (heartBeat != null)
            {
                // Heartbeats are clamped to 0.017..720, e.g. 0.001 becomes 0.017 and 1000 becomes
                // 720.
                if (heartBeat < 0.0170)
                    heartBeat = 0.0170;
                if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are given, the aware value is capped at the heartbeat here
                // and written in the next block; with only a heartbeat, the stored aware interval
                // is lowered to it.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;

                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                appliedGeneralConfig1 = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.0170)
                    awareStateHeartBeat = 0.0170;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // Without a new heartbeat the stored ReportInterval is the cap, e.g. aware 30 with
                // a stored interval of 10 becomes 10.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                appliedGeneralConfig1 = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(tmpDefaults["DefaultMeasurementsPerTransmission"]);
                appliedProfileConfig1 = true;
            }

            if (minimumThreshold != null)
            {
                double minThreshold = Convert.ToDouble(minimumThreshold);

                if (minThreshold < -40)
                    minThreshold = -40;
                if (minThreshold > 125)
                    minThreshold = 125;

                // Clamped to -40..125 and stored in tenths; Convert.ToInt64 rounds rather than
                // truncating, so 12.36 stores 124.
                Int64 mt100 = Convert.ToInt64(minThreshold * 10);

                sens.MinimumThreshold = mt100;
                appliedProfileConfig1 = true;
            }

            if (maximumThreshold != null)
            {
                double maxThreshold = Convert.ToDouble(maximumThreshold);

                if (maxThreshold < -40)
                    maxThreshold = -40;
                if (maxThreshold > 125)
                    maxThreshold = 125;

                Int64 mt100 = Convert.ToInt64(maxThreshold * 10);

                sens.MaximumThreshold = mt100;

                // Uses the stored minimum, already updated above when one was passed: min 50 with
                // max 20 stores 500 for both.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                appliedProfileConfig1 = true;
            }

            if (Hysteresis != null)
            {
                double hyst = Convert.ToDouble(Hysteresis);

                if (hyst < 0)
                    hyst = 0;
                if (hyst > 5)
                    hyst = 5;

                // Clamped to 0..5 and rounded to tenths, so 1.26 stores 13.
                Int64 hyst10 = Convert.ToInt64(hyst * 10);

                sens.Hysteresis = hyst10;
                appliedProfileConfig1 = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                appliedGeneralConfig2 = true;
            }

            // Flags are assigned, not combined, so a call that changes nothing in a group clears
            // that group's flag even if an earlier edit set it.
            sens.GeneralConfigDirty = appliedGeneralConfig1;
            sens.GeneralConfig2Dirty = appliedGeneralConfig2;
            sens.ProfileConfigDirty = appliedProfileConfig1;
        }
    }
}
