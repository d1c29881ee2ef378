/*
 * Models a sensor application that reports whether voltage is present, decoding one byte of raw
 * data into a Presence flag that is exposed as a single labeled datum. Static helpers build
 * per-firmware defaults on top of the shared base defaults and edit a sensor's settings. Each
 * editing helper clamps its inputs to a range, writes them onto the sensor, and sets the dirty
 * flag of the configuration group it touched. SensorEdit is the non-deprecated path: its nullable
 * arguments let callers change only the settings they pass, and it keeps the aware-state interval
 * no longer than the heartbeat.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class VoltageDetect200VDCBase : DryContactBase
    {
        public static Int64 BelvadorApplicationID { get { return 123; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Trigger; } }
        /// <summary>
        /// Builds a new list on each read, holding one entry that pairs the label with the current
        /// Presence value.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                List<Datum> d = new List<Datum>();
                d.Add(new Datum("Voltage Present:", Presence));
                return d;
            }
        }
        /// <summary>
        /// The state argument is not used and only the first byte is read: a nonzero byte gives
        /// true and zero gives false. An empty array throws IndexOutOfRangeException.
        /// </summary>
        public static VoltageDetect200VDCBase Create(int state, byte[] rawData)
        {
            VoltageDetect200VDCBase so = new VoltageDetect200VDCBase();
            so.Presence = Convert.ToBoolean(rawData[0]);
            return so;
        }
        /// <summary>
        /// Starts from the base defaults dictionary and then adds or overwrites these five keys
        /// with this application's values.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);

            d["DefaultEventDetectionType"] = Convert.ToInt32(1);
            d["DefaultEventDetectionPeriod"] = Convert.ToInt32(50);
            d["DefaultEventDetectionCount"] = Convert.ToInt32(6);
            d["DefaultRearmTime"] = Convert.ToInt32(2);
            d["DefaultBiStable"] = Convert.ToInt32(1);

            return d;
        }
        /// <summary>
        /// No clamping is done here. If the new heartbeat is shorter than the active-state
        /// interval, the interval is lowered to match; for example, heartbeat 5 with an active
        /// interval of 10 leaves both at 5. Passing false for sendSensorUpdate clears a dirty flag
        /// that was set earlier.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, Double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, Double heartBeat, Double activeStateInterval, Int32 transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Keeps the link value within 0 to 250, so an input of 300 is stored as 250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;

            if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, Int32 recovery, bool sendSensorUpdate)
        {
            // Keeps recovery within 0 to 10.
            if (recovery < 0)
                recovery = 0;

            if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, Int32 eventDectionType, Int32 rearmTime, bool sendSensorUpdate)
        {
            // The detection type is stored without range checking, whereas SensorEdit only accepts
            // 0, 1 or 2.
            sens.EventDetectionType = eventDectionType;
		
            // Keeps the rearm time within 1 to 600.
            if (rearmTime < 1)
                rearmTime = 1;

            if (rearmTime > 600)
                rearmTime = 600;
			
            sens.RearmTime = rearmTime;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenVoltageIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {
            // new Version throws if FirmwareVersion is null or not a valid version string, so such
            // a sensor fails before any setting is changed.
            Dictionary<string, Object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfig1 = false;
            bool generalConfig2 = false;
            bool profileConfig1 = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017)	// 0.017 min = 1 sec
                    heartBeat = 0.017;
                if (heartBeat > 720)	// 720 min = 12 hours
                    heartBeat = 720;

                // When both intervals are passed, the aware value is capped at the clamped
                // heartbeat. When only the heartbeat is passed, the stored ActiveStateInterval is
                // lowered directly. For example, heartBeat 1000 is clamped to 720, and an aware
                // value of 900 then becomes 720.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = (double)heartBeat;
                }

                sens.ReportInterval = (double)heartBeat;
                generalConfig1 = true;
            }

            // The aware value is clamped and then capped at whichever heartbeat applies. For
            // example, with heartBeat null, a stored ReportInterval of 10 and an aware value of
            // 30, the stored result is 10.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)	// 0.017 min = 1 sec
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)	// 720 min = 12 hours
                    awareStateHeartBeat = 720;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    //If the HeartBeat > (double)awareStateHeartBeat  
                    if (sens.ReportInterval < (double)awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = (double)awareStateHeartBeat;
                generalConfig1 = true;
            }

            // Values other than 0, 1 and 2 are ignored, leaving EventDetectionType and the profile
            // flag unchanged.
            if (enterAwareStateWhenVoltageIs != null)
            {
                if (enterAwareStateWhenVoltageIs == 0)
                {
                    //Voltage Present
                    sens.EventDetectionType = 0;
                    profileConfig1 = true;
                }
                else if (enterAwareStateWhenVoltageIs == 1)
                {
                    //Voltage Lost
                    sens.EventDetectionType = 1;
                    profileConfig1 = true;
                }
                else if (enterAwareStateWhenVoltageIs == 2)
                {
                    //Voltage State Change
                    sens.EventDetectionType = 2;
                    profileConfig1 = true;
                }
            }

            // Clamps the rearm time to 1 to 600, so an input of 0 becomes 1.
            if (timeToReArm != null)
            {
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;
                sens.RearmTime = (int)(timeToReArm != null ? timeToReArm : Convert.ToInt32(defaults["DefaultRearmTime"]));
                profileConfig1 = true;
            }

            // Clamps the value to 0 to 10 before storing it as Recovery.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = (int)(failedTransmissionsBeforeLinkMode != null ? failedTransmissionsBeforeLinkMode : _ApplicationBase.DefaultRecovery);
                generalConfig2 = true;
            }

            // All three flags are assigned on every call, so any group that was not edited in this
            // call is marked clean, even if an earlier call had set its flag.
            sens.GeneralConfigDirty = generalConfig1;
            sens.GeneralConfig2Dirty = generalConfig2;
            sens.ProfileConfigDirty = profileConfig1;
        }
    }
}
