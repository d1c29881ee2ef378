/*
 * Models the open/closed reading as one Magnet flag and edits the matching sensor settings. Create
 * reads the flag from the first payload byte and Data exposes it by name. GetDefaults layers
 * event-detection defaults over the base defaults, lowering the detection count on GEN2 platforms.
 * SensorEdit clamps each supplied setting, writes it to the sensor and sets the three dirty flags
 * by group. The obsolete UpdateSensor methods each set a single group directly and take its dirty
 * flag from the caller.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    public class OpenClosedBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 9; } }

        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Trigger; } }

        /// <summary>
        /// Filled by Create from the payload and reported by Data under the name "Magnet".
        /// </summary>
        public bool Magnet { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Magnet", Magnet)
                };
            }
        }

        public static OpenClosedBase Create(
            int state,
            byte[] rawData
            )
        {
            OpenClosedBase ret = new OpenClosedBase();

            // A nonzero first byte means true; an empty array throws IndexOutOfRangeException.
            ret.Magnet = Convert.ToBoolean(rawData[0]);

            return ret;
        }

        public static Dictionary<string, object> GetDefaults(
            Version version,
            string platform
            )
        {
            var ret = _ApplicationBase.GetDefaults(version, platform);

            // Detection type 1 here differs from the hall-effect default of 0; platforms whose
            // name contains GEN2, in any case, get a count of 9 instead of 12.
            ret["DefaultEventDetectionType"] = Convert.ToInt32(1);
            ret["DefaultEventDetectionPeriod"] = Convert.ToInt32(50);
            ret["DefaultEventDetectionCount"] = Convert.ToInt32(12);
            ret["DefaultRearmTime"] = Convert.ToInt32(1);
            ret["DefaultBiStable"] = Convert.ToInt32(1);

            if (platform.ToUpper().Contains("GEN2"))
            {
                ret["DefaultEventDetectionCount"] = Convert.ToInt32(9);
            }

            return ret;
        }

        public static void UpdateSensorHeartBeat(
            BaseApplication.Sensor sens,
            double heartbeat,
            bool sendSensorUpdate
            )
        {
            // Stored without clamping; a shorter heartbeat drags the aware-state interval down to
            // match.
            sens.ReportInterval = heartbeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Overwrites any earlier pending value of the flag, true or false.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig1(
            BaseApplication.Sensor sens,
            double heartBeat,
            double activeStateInterval,
            int transmitIntervalLink,
            bool sendSensorUpdate
            )
        {
            // The aware-state interval is stored first and then capped at the heartbeat, e.g.
            // heartbeat 10 with 30 stores 10 for both.
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Only the link interval is range-checked, to 0..250; the two intervals are taken as
            // given.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig2(
            BaseApplication.Sensor sens,
            int recovery,
            bool sendSensorUpdate
            )
        {
            // Recovery is clamped to 0..10, the same range SensorEdit applies to
            // failedTransmissionsBeforeLinkMode.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorProfileConfig1(
            BaseApplication.Sensor sens,
            int eventDectionType,
            int rearmTime,
            bool sendSensorUpdate
            )
        {
            // The detection type is stored unchecked, while the rearm time is clamped to 1..600.
            sens.EventDetectionType = eventDectionType;
            if (rearmTime < 1)
                rearmTime = 1;
            if (rearmTime > 600)
                rearmTime = 600;

            sens.RearmTime = rearmTime;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(
            BaseApplication.ISensor sens,
            double? heartBeat,
            double? awareStateHeartBeat,
            int? enterAwareStateWhenLoopIs,
            int? timeToReArm,
            int? failedTransmissionsBeforeLinkMode
            )
        {
            // Parsing the firmware string can throw before any field is changed; the defaults are
            // read only for the RearmTime assignment.
            var tmpDefaults = OpenClosedBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool appliedGeneralConfig1 = false;
            bool appliedGeneralConfig2 = false;
            bool appliedProfileConfig1 = false;

            if (heartBeat != null)
            {
                // Both intervals are clamped to 0.017..720 and the aware interval is kept no
                // longer than the heartbeat: heartBeat 10 with aware 30 ends with both at 10, and
                // heartBeat 5 alone with a stored aware interval of 8 drops the stored one to 5.
                if (heartBeat < 0.0170)
                    heartBeat = 0.0170;
                if (heartBeat > 720)
                    heartBeat = 720;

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

                // Without a new heartbeat the stored ReportInterval is the cap.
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

            if (enterAwareStateWhenLoopIs != null)
            {
                // Only 0, 1 and 2 are accepted; any other value is ignored and leaves the profile
                // flag false.
                if (enterAwareStateWhenLoopIs == 0)
                {
                    sens.EventDetectionType = 0;
                    appliedProfileConfig1 = true;
                }
                else if (enterAwareStateWhenLoopIs == 1)
                {
                    sens.EventDetectionType = 1;
                    appliedProfileConfig1 = true;
                }
                else if (enterAwareStateWhenLoopIs == 2)
                {
                    sens.EventDetectionType = 2;
                    appliedProfileConfig1 = true;
                }
            }

            if (timeToReArm != null)
            {
                // Clamped to 1..600, e.g. 0 becomes 1 and 900 becomes 600.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;

                sens.RearmTime = timeToReArm ?? Convert.ToInt32(tmpDefaults["DefaultRearmTime"]);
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

            // Assigning rather than OR-ing means a call with no arguments in a group clears that
            // group's pending flag.
            sens.GeneralConfigDirty = appliedGeneralConfig1;
            sens.GeneralConfig2Dirty = appliedGeneralConfig2;
            sens.ProfileConfigDirty = appliedProfileConfig1;
        }
    }
}
