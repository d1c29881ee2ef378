using System;
using System.Collections.Generic;

namespace Belvador
{
	/// <summary>
	/// Trigger-profile application that reports a single true/false reading named "Open" and
	/// applies range-checked settings to a sensor.
	/// </summary>
	public class DryContactBase : Belvador._ApplicationBase
	{
		public static long BelvadorApplicationID
		{
			get
			{
				return (long)3;
			}
		}

		public static eApplicationProfileType ProfileType
		{
			get
			{
				return eApplicationProfileType.Trigger;
			}
		}

		public bool Presence {
			get;
			set;
		}

		public override List<Datum> Data
		{
			get
			{
				// A new list is built on every read, so callers can change it without affecting
				// this object.
				return new List<Datum>() { new Datum("Open", Presence) };
			}
		}

		/// <summary>
		/// Only the first byte of rawData is read; any nonzero value gives true and zero gives
		/// false. An empty array throws, and the state argument is ignored.
		/// </summary>
		public static DryContactBase Create(int state, byte[] rawData)
		{
			DryContactBase dryContactBase = new DryContactBase()
			{
				Presence = Convert.ToBoolean(rawData[0])
			};
			return dryContactBase;
		}


		public DryContactBase()
		{
		}

        /// <summary>
        /// Depreciated.  Use _ApplicationBase.GeneralConfigBackingData
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			// Starts from the shared base defaults and then overwrites the keys this application
			// sets.
			Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
			defaults["DefaultEventDetectionType"]=Convert.ToInt32(0);
			defaults["DefaultEventDetectionPeriod"]=Convert.ToInt32(50);
			defaults["DefaultEventDetectionCount"]=Convert.ToInt32(6);
			defaults["DefaultRearmTime"]=Convert.ToInt32(1);
			defaults["DefaultBiStable"]=Convert.ToInt32(1);
			// The match ignores case and looks anywhere in the string, so for example "gen2-x"
			// also gets a count of 9 instead of 6. A null platform throws here.
			if (platform.ToUpper().Contains("GEN2")){
				defaults["DefaultEventDetectionCount"]=9;
			}
			return defaults;
		}

        /// <summary>
        /// Depreciated.  Use SensorEdit Method instead.
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartbeat"></param>
        /// <param name="sendSensorUpdate"></param>
		public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartbeat;
			// Keeps the active-state interval no longer than the report interval. For example, a
			// heartbeat of 2 with an active interval of 3 brings the active interval down to 2.
			if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
			// The flag is assigned rather than OR-ed, so passing false clears any pending general
			// config send.
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

        /// <summary>
        /// Depreciated.  Use the SensorEdit method instead.
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartBeat"></param>
        /// <param name="activeStateInterval"></param>
        /// <param name="transmitIntervalLink"></param>
        /// <param name="sendSensorUpdate"></param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			sens.ActiveStateInterval = activeStateInterval;
			if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
			// Clamped to the range 0 to 250; for example, 300 becomes 250.
			if (transmitIntervalLink < 0)
            {
                transmitIntervalLink = 0;
            }
			else if (transmitIntervalLink > 250)
            {
                transmitIntervalLink = 250;
            }
			sens.TransmitIntervalLink = transmitIntervalLink;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

        /// <summary>
        /// Depreciated.  Use SensorEdit Method instead
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="recovery"></param>
        /// <param name="sendSensorUpdate"></param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
		{
			if (recovery < 0)
            {
                recovery = 0;
            }
			else if (recovery > 10)
            {
                recovery = 10;
            }
			sens.Recovery = recovery;
			sens.GeneralConfig2Dirty = sendSensorUpdate;
		}

        /// <summary>
        /// Depreciated.  Use SensorEdit Method instead
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="eventDectionType"></param>
        /// <param name="rearmTime"></param>
        /// <param name="sendSensorUpdate"></param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int eventDectionType, int rearmTime, bool sendSensorUpdate)
		{
			sens.EventDetectionType = eventDectionType;
			// Rearm time is clamped to the range 1 to 600, while the event detection type is
			// stored unchecked.
			if (rearmTime < 1)
            {
                rearmTime = 1;
            }
			else if (rearmTime > 600)
            {
                rearmTime = 600;
            }
			sens.RearmTime = rearmTime;
			sens.ProfileConfigDirty = sendSensorUpdate;
		}

        /// <summary>
        /// Method to set all available settings of a Door Switch sensor
        /// </summary>
        /// <param name="sens">The sensor.</param>
        /// <param name="heartBeat">Default 60 minutes, Range [ .017, 720 ].  The amount of time in minutes between messages the sensor sends in non-event transmit mode.</param>
        /// <param name="awareStateHeartBeat">Default 3 minutes, Range [ .017, 720 ].  The amount of time in minutes between messages the sensor sends in event transmit mode.</param>
        /// <param name="enterAwareStateWhenLoopIs">Default Open, Options [ Closed, Open, Changed ].  If Door Switch is closed, open, or in any way Changes will determine if the sensor goes to Event Mode.</param>
        /// <param name="timeToReArm">Default 1 Second, Range [ 1, 600 ].  The amount of time after the threshold is crossed before the sensor will trigger an action again.</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Default 6, Range [ 0, 10 ].  The number of failed transmissions before the sensor enters Link Transmission Mode.  Link transmit mode is a special short preamble mode that allows the sensor to be located easier when the users command station is fairly far away.</param>
		public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenLoopIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
		{
			// FirmwareVersion must parse as a Version, or the constructor throws before any
			// setting changes. Of the defaults, only the rearm default is read below.
			var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
			bool genConfig = false;
			bool genConfig2 = false;
			bool profileConfig = false;
			// A null argument means "leave unchanged". Heartbeat is clamped to the range 0.017 to
			// 720; for example, 1000 becomes 720.
			if (heartBeat != default(double?)) {
				heartBeat = heartBeat < 0.017 ? 0.017 : heartBeat > 720.0 ? 720.0 : heartBeat;
				if (awareStateHeartBeat != default(double?)) {
					// When both intervals are given, the aware value is capped here and capped
					// again below after its own clamp, so it always ends up no greater than the
					// heartbeat.
					if (heartBeat < awareStateHeartBeat) {
						awareStateHeartBeat = heartBeat;
					}
				} else if (heartBeat < sens.ActiveStateInterval) {
					// The ?? fallback cannot apply, because heartBeat is non-null inside this
					// block.
					sens.ActiveStateInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
				}
				sens.ReportInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
				genConfig = true;
			}
			if (awareStateHeartBeat != default(double?)) {
				awareStateHeartBeat = awareStateHeartBeat < 0.017 ? 0.017 : awareStateHeartBeat > 720.0 ? 720.0 : awareStateHeartBeat;
				if (heartBeat != default(double?)) {
					if (heartBeat < awareStateHeartBeat) {
						awareStateHeartBeat = heartBeat;
					}
				} else if (sens.ReportInterval < awareStateHeartBeat) {
					awareStateHeartBeat = sens.ReportInterval;
				}
				sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);
				genConfig = true;
			}
			if (enterAwareStateWhenLoopIs != default(int?)) {
				// Only 0, 1 or 2 are accepted. Any other value is ignored silently and does not
				// mark the profile config as needing a send.
				if (enterAwareStateWhenLoopIs == 0) {
					sens.EventDetectionType = 0;
					profileConfig = true;
				} else if (enterAwareStateWhenLoopIs == 1) {
					sens.EventDetectionType = 1;
					profileConfig = true;
				} else if (enterAwareStateWhenLoopIs == 2) {
					sens.EventDetectionType = 2;
					profileConfig = true;
				}
			}
			if (timeToReArm != default(int?)) {
				timeToReArm = timeToReArm < 1 ? 1 : timeToReArm > 600 ? 600 : timeToReArm;
				sens.RearmTime = timeToReArm ?? Convert.ToInt32(defaults["DefaultRearmTime"]);
				profileConfig = true;
			}
			if (failedTransmissionsBeforeLinkMode != default(int?)) {
				failedTransmissionsBeforeLinkMode = failedTransmissionsBeforeLinkMode < 0 ? 0 : failedTransmissionsBeforeLinkMode > 10 ? 10 : failedTransmissionsBeforeLinkMode;
				sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
				genConfig2 = true;
			}
			// All three flags are overwritten, so a call that changes nothing clears flags set by
			// earlier calls.
			sens.GeneralConfigDirty = genConfig;
			sens.GeneralConfig2Dirty = genConfig2;
			sens.ProfileConfigDirty = profileConfig;
		}
	}
}
