/*
 * Decodes a trigger-profile sensor reading into a single voltage-present flag and manages that
 * sensor's defaults and user edits. Create sets the inherited Presence flag from the payload, and
 * Data reports it as one Datum. GetDefaults overlays event-detection, rearm and bistable defaults
 * on the base set. SensorEdit clamps each supplied setting and applies it to the sensor. It then
 * writes three dirty flags at the end, so pending updates reflect only the groups this call
 * touched.
 */
using BaseApplication;
using System;
using System.Collections.Generic;
using System.Linq;
using static BaseApplication.Sensor;

namespace Belvador
{
    public class VoltageDetection120Base : DryContactBase
    {
        #region Static Properties
        /// <summary>
        /// The Belvador Application ID for this ApplicationBase class
        /// </summary>
        public static long BelvadorApplicationID
        {
            get
            {
                return 31;
            }
        }

        /// <summary>
        /// The Application Profile Type this ApplicationBase class is designed to manage.
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Trigger;
            }
        }
        #endregion

        #region Instance Properties
        /// <summary>
        /// Returns a list of Datum entries decoded for this application. 
        /// \sa Belvador::Datum
        /// </summary>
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
        #endregion

        #region Static Methods
        /// <summary>
        /// Any nonzero first byte gives Presence true and zero gives false; an empty array throws
        /// when index 0 is read.
        /// </summary>
        public static VoltageDetection120Base Create(int state, byte[] rawData)
        {
            VoltageDetection120Base ret = new VoltageDetection120Base();
            ret.Presence = Convert.ToBoolean(rawData[0]);
            return ret;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultEventDetectionType"] = Convert.ToInt32(eDryContactEventDetection.ImmediateOnly);
            ret["DefaultEventDetectionPeriod"] = Convert.ToInt32(25);
            ret["DefaultEventDetectionCount"] = Convert.ToInt32(3);
            ret["DefaultRearmTime"] = Convert.ToInt32(2);
            ret["DefaultBiStable"] = Convert.ToInt32(eSensorBiStableMode.ActiveIsTrigger);

            return ret;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // ActiveStateInterval is pulled down so it never exceeds the new ReportInterval.
            // GeneralConfigDirty is overwritten with sendSensorUpdate rather than combined with
            // it.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Sets user configurable application values
        /// </summary>
        /// <param name="sens">The Sensor class from the SDK</param>
        /// <param name="heartBeat">Number of hours between heartbeat messages sent by the sensor</param>
        /// <param name="awareStateHeartBeat">Number of hours between sensor readings while the sensor is in an aware state.</param>
        /// <param name="timeToReArm">The minimum time in seconds between triggers, after that cycle completes.</param>
        /// <param name="failedTransmissionsBeforeLinkMode">This sensor sends x number of transmissions without acknowledgment before looking for a new repeater.</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenVoltageIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {
            // If sens.FirmwareVersion is a string that Version cannot parse, the constructor
            // throws before any sensor setting is changed.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Each flag covers one configuration group: general config for the two intervals,
            // general config 2 for Recovery, and profile config for the detection type and rearm
            // time.
            bool genConfigDirty = false;
            bool genConfig2Dirty = false;
            bool profileConfigDirty = false;

            #region HeartBeat
            if (heartBeat != null)
            {
                // The heartbeat is clamped to the range 0.017 to 720 hours (30 × 24), so 1000
                // becomes 720 and 0 becomes 0.017.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 30 * 24)
                    heartBeat = 30 * 24;
                // When both intervals are supplied, the aware value is capped by the heartbeat
                // here and again in the next block. When only the heartbeat is supplied, the
                // sensor's current ActiveStateInterval is lowered to match it if it is longer.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat != null ? heartBeat.GetValueOrDefault() : _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat != null ? heartBeat.GetValueOrDefault() : _ApplicationBase.DefaultReportInterval;
                genConfigDirty = true;
            }
            #endregion
            #region AwareStateHeartBeat
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 30 * 24)
                    awareStateHeartBeat = 30 * 24;
                // The aware interval is clamped first and then capped by the heartbeat, or by the
                // stored ReportInterval when no heartbeat was given. For example, an aware value
                // of 10 with a stored ReportInterval of 4 becomes 4, and an aware value of 0.001
                // becomes 0.017.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat != null ? awareStateHeartBeat.GetValueOrDefault() : _ApplicationBase.DefaultActiveStateInterval;
                genConfigDirty = true;
            }
            #endregion
            #region EnterAwareStateWhenVoltageIs
            if (enterAwareStateWhenVoltageIs != null)
            {
                // Only the three eDryContactEventDetection values are accepted. Any other number
                // leaves EventDetectionType unchanged and does not mark the profile config dirty.
                if (enterAwareStateWhenVoltageIs == Convert.ToInt32(eDryContactEventDetection.ImmediateOnly))
                {
                    sens.EventDetectionType = Convert.ToInt32(eDryContactEventDetection.ImmediateOnly);
                    profileConfigDirty = true;
                }
                else if (enterAwareStateWhenVoltageIs == Convert.ToInt32(eDryContactEventDetection.ConsecutiveReadings))
                {
                    sens.EventDetectionType = Convert.ToInt32(eDryContactEventDetection.ConsecutiveReadings);
                    profileConfigDirty = true;
                }
                else if (enterAwareStateWhenVoltageIs == Convert.ToInt32(eDryContactEventDetection.AverageReadings))
                {
                    sens.EventDetectionType = Convert.ToInt32(eDryContactEventDetection.AverageReadings);
                    profileConfigDirty = true;
                }
            }
            #endregion
            #region TimeToReArm
            if (timeToReArm != null)
            {
                // The rearm time is held to the range 1 to 600 seconds, so 0 becomes 1 and 900
                // becomes 600.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;
                sens.RearmTime = timeToReArm != null ? timeToReArm.GetValueOrDefault() : Convert.ToInt32(defaults["DefaultRearmTime"]);
                profileConfigDirty = true;
            }
            #endregion
            #region FailedTransmissinsBeforeLinkMode
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The count is held to the range 0 to 10 and stored as the sensor's Recovery
                // value.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode != null ? failedTransmissionsBeforeLinkMode.GetValueOrDefault() : _ApplicationBase.DefaultRecovery;
                genConfig2Dirty = true;
            }
            #endregion

            // These are plain assignments, so a group not edited in this call has its dirty flag
            // cleared even if an earlier edit had set it.
            sens.GeneralConfigDirty = genConfigDirty;
            sens.GeneralConfig2Dirty = genConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
        }
        #endregion
    }
}
