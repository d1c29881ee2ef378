using System;
using System.Collections.Generic;

namespace Belvador
{
	/// <summary>
	/// Trigger-profile application that reports a single true/false reading named "Vibrating". It
	/// also exposes a sensitivity setting stored as EventDetectionPeriod.
	/// </summary>
	public class VibrationBase : Belvador._ApplicationBase
	{
		public static long BelvadorApplicationID
		{
			get
			{
				return (long)5;
			}
		}

		public static eApplicationProfileType ProfileType
		{
			get
			{
				return eApplicationProfileType.Trigger;
			}
		}

		public bool Vibrating {
			get;
			set;
		}

		public override List<Datum> Data
		{
			get
			{
				return new List<Datum>() { new Datum("Vibrating", Vibrating) };
			}
		}

		/// <summary>
		/// Only the first byte of rawData is read; any nonzero value gives true and zero gives
		/// false. An empty array throws, and the state argument is ignored.
		/// </summary>
		public static VibrationBase Create(int state, byte[] rawData)
		{
			VibrationBase vibrationBase = new VibrationBase()
			{
				Vibrating = Convert.ToBoolean(rawData[0])
			};
			return vibrationBase;
		}


		public VibrationBase()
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
			// Overrides the base defaults. Unlike the other two sensor kinds, there is no
			// platform-specific count here, so the count is always 18.
			Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
			defaults["DefaultEventDetectionType"]=Convert.ToInt32(0);
			defaults["DefaultEventDetectionPeriod"]=Convert.ToInt32(100);
			defaults["DefaultEventDetectionCount"]=Convert.ToInt32(18);
			defaults["DefaultRearmTime"]=Convert.ToInt32(1);
			defaults["DefaultBiStable"]=Convert.ToInt32(1);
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
			// Keeps the active-state interval no greater than the report interval.
			if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
			// The flag is assigned rather than OR-ed, so passing false clears a pending send.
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
        /// <param name="sensitivity"></param>
        /// <param name="rearmTime"></param>
        /// <param name="sendSensorUpdate"></param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int eventDectionType, int sensitivity, int rearmTime, bool sendSensorUpdate)
		{
			// The type is clamped to the range 0 to 2.
			if (eventDectionType < 0)
            {
                eventDectionType = 0;
            }
			else if (eventDectionType > 2)
            {
                eventDectionType = 2;
            }
			sens.EventDetectionType = eventDectionType;
			// Sensitivity is clamped to the range 50 to 2000 and stored as the event detection
			// period; for example, 10 becomes 50.
			if (sensitivity < 50)
            {
                sensitivity = 50;
            }
			else if (sensitivity > 2000)
            {
                sensitivity = 2000;
            }
			sens.EventDetectionPeriod = sensitivity;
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
        /// Method to set all available settings of a Vibration sensor
        /// </summary>
        /// <param name="sens">The sensor.</param>
        /// <param name="heartBeat">Default 60 minutes, Range [ .017, 720 ].  The amount of time in minutes between messages the sensor sends in non-event transmit mode.</param>
        /// <param name="awareStateHeartBeat">Default 3 minutes, Range [ .017, 720 ].  The amount of time in minutes between messages the sensor sends in event transmit mode.</param>
        /// <param name="enterAwareStateWhenActivityIs">Default Vibrating, Options [ Still, Vibrating, Changes ].  If sensor is vibrating, still or in any way Changes will determine if the sensor goes to Event Mode.</param>
        /// <param name="timeToReArm">Default 1 Second, Range [ 1, 600 ].  The amount of time after the threshold is crossed before the sensor will trigger an action again.</param>
        /// <param name="sensitivity">Default 100, Range [ 50, 2000 ].  The sensitivity at which the sensor will know that vibration has occurred.  The lower the number the more sensative the vibration sensor will be.</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Defulat 6, Range [ 0, 10 ].  The number of failed transmissions before the sensor enters Link Transmission Mode.  Link transmit mode is a special short preamble mode that allows the sensor to be located easier when the users command station is fairly far away.</param>
		public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenActivityIs, int? timeToReArm, int? sensitivity, int? failedTransmissionsBeforeLinkMode)
		{
			// FirmwareVersion must parse as a Version, or this throws before anything changes.
			// Only the rearm default is used from this dictionary.
			var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
			bool genConfig = false;
			bool genConfig2 = false;
			bool profileConfig = false;
			// A null argument leaves that setting untouched. Heartbeat is clamped to the range
			// 0.017 to 720.
			if (heartBeat != default(double?)) {
				heartBeat = heartBeat < 0.017 ? 0.017 : heartBeat > 720.0 ? 720.0 : heartBeat;
				if (awareStateHeartBeat != default(double?)) {
					// When both intervals are supplied, the aware value ends up no greater than
					// the heartbeat.
					if (heartBeat < awareStateHeartBeat) {
						awareStateHeartBeat = heartBeat;
					}
				} else if (heartBeat < sens.ActiveStateInterval) {
					sens.ActiveStateInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
				}
				sens.ReportInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
				genConfig = true;
			}
			// The aware value is clamped, then capped by the supplied heartbeat or, if none, by
			// the stored report interval.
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
			if (enterAwareStateWhenActivityIs != default(int?)) {
				// Values other than 0, 1 or 2 are ignored silently and leave the profile flag
				// unset.
				if (enterAwareStateWhenActivityIs == 0) {
					sens.EventDetectionType = 0;
					profileConfig = true;
				} else if (enterAwareStateWhenActivityIs == 1) {
					sens.EventDetectionType = 1;
					profileConfig = true;
				} else if (enterAwareStateWhenActivityIs == 2) {
					sens.EventDetectionType = 2;
					profileConfig = true;
				}
			}
			if (timeToReArm != default(int?)) {
				timeToReArm = timeToReArm < 1 ? 1 : timeToReArm > 600 ? 600 : timeToReArm;
				sens.RearmTime = timeToReArm ?? Convert.ToInt32(defaults["DefaultRearmTime"]);
				profileConfig = true;
			}
			// Sensitivity is clamped to the range 50 to 2000; for example, 5000 becomes 2000. It
			// shares the profile config flag with the detection type and rearm time.
			if (sensitivity != default(int?)) {
				sensitivity = sensitivity < 50 ? 50 : sensitivity > 2000 ? 2000 : sensitivity;
				// The ?? 50 fallback cannot apply, because sensitivity is non-null inside this
				// block.
				sens.EventDetectionPeriod = sensitivity ?? 50;
				profileConfig = true;
			}
			if (failedTransmissionsBeforeLinkMode != default(int?)) {
				failedTransmissionsBeforeLinkMode = failedTransmissionsBeforeLinkMode < 0 ? 0 : failedTransmissionsBeforeLinkMode > 10 ? 10 : failedTransmissionsBeforeLinkMode;
				sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
				genConfig2 = true;
			}
			// All three flags are overwritten, so a call with only null arguments clears any
			// pending sends.
			sens.GeneralConfigDirty = genConfig;
			sens.GeneralConfig2Dirty = genConfig2;
			sens.ProfileConfigDirty = profileConfig;
		}
	}
}
