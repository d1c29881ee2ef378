/*
 * Decodes a three-byte car-detection report into Detect and Count values and manages the
 * detector's sensor settings. Create parses a raw payload, Data exposes both values for graphs and
 * reports, and GetDefaults extends the base application's defaults with fixed threshold and
 * calibration values. The Update methods write single settings and copy the caller's dirty choice.
 * SensorEdit clamps each supplied value, keeps the aware-state heartbeat from exceeding the
 * regular heartbeat, and then assigns all three dirty flags itself.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using BaseApplication;

namespace Belvador
{
    
    public class CarDetectBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return (long)119;  } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
		//#REGION Public Properties*** Do not change this comment.
		public int Detect { get; set; }
		public int Count { get; set; }
		//#ENDREGION Public Properties*** Do not change this comment.		
		
		//custom configuration on what will be shown on the graphs on the website and reports.
		public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
				{
					//Be sure to update the property values when changing this.
					//#REGION Datum*** Do not change this comment.
                	new Datum("Detect", Detect),
                	new Datum("Count", Count)
					//#ENDREGION Datum*** Do not change this comment.
				};
            }
        }


        //constructor pattern
		public static CarDetectBase Create(int state, byte[] rawData)
		{

			// Detect comes from byte 0, and Count from bytes 1 and 2 read as an unsigned 16-bit
			// value in the machine's byte order, so rawData needs at least three bytes; on a
			// little-endian machine, bytes [1, 16, 0] give Detect 1 and Count 16.
			CarDetectBase mcb = new CarDetectBase();
			//#REGION Parameter Transfer*** Do not change this comment.
			mcb.Detect = rawData[0];
			mcb.Count = BitConverter.ToUInt16(rawData, 1);
			//#ENDREGION Parameter Transfer*** Do not change this comment.
			return mcb;
		}
		//set the default values for a Device being created.  These values should come from the Belvador devices Documentation.
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			// No value here depends on version or platform; both arguments only pass through to
			// the base call.
			Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
			dict["DefaultHysteresis"] = (Int64)4294967295;
			dict["DefaultMinimumThreshold"] = (Int64)4294967295;
            dict["DefaultMaximumThreshold"] = (Int64)4294967295;
			dict["DefaultCalibration1"] = (Int64)3000;
            dict["DefaultCalibration2"] = (Int64)5000;
            dict["DefaultCalibration3"] = (Int64)1;
            dict["DefaultCalibration4"] = (Int64)4294967295;
			return dict;
		}

        /// <summary>
        /// The active-state interval is lowered to the new report interval when it is larger, and
        /// the dirty flag takes sendSensorUpdate as is, so false clears it.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate) {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
			sens.ReportInterval = heartBeat;
			sens.ActiveStateInterval = activeStateInterval;
			if(sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;
			// The link setting is clamped to 0..250 before it is stored.
			if(transmitIntervalLink < 0)
				transmitIntervalLink = 0;
			else if(transmitIntervalLink > 250)
				transmitIntervalLink = 250;
			sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate; 
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate) 
        {
			if(recovery < 0)
				recovery = 0;
			if(recovery > 10)
				recovery = 10;
			sens.Recovery = recovery;	
            sens.GeneralConfig2Dirty = sendSensorUpdate; 
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorProfileConfig1(Sensor sens, int eventDectionType, int rearmTime, bool sendSensorUpdate) 
        {
			// The event detection type is stored without checks, whereas SensorEdit accepts only
			// 0, 1 or 2.
			sens.EventDetectionType = eventDectionType;
			if(rearmTime < 1)
				rearmTime = 1;
			if(rearmTime > 600)
				rearmTime = 600;
			sens.RearmTime = rearmTime;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }
		
        /// <summary>
        /// Null arguments leave their settings alone. The two heartbeat blocks keep the aware-state
        /// interval from ending above the report interval: with both given, the aware value is
        /// capped at the clamped heartbeat; with only one given, it is compared with the sensor's
        /// current other interval.
        /// </summary>
        public static void SensorEdit(ISensor sens,
										double? heartBeat,
										double? awareStateHeartBeat,
										int? enterAwareStateWhenLoopIs,
										int? timeToReArm,
										int? failedTransmissionsBeforeLinkMode) 
        {
			bool GeneralConfigDirty = false;
            bool GeneralConfig2Dirty = false;
            bool ProfileConfigDirty = false;
			
			Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
		
			if (heartBeat != null) {
				if (heartBeat < .017)
					heartBeat = .017;
				if (heartBeat > 720)
					heartBeat = 720;

				// With both given, the aware value is only capped here and is written in the next
				// block; with heartBeat alone, the sensor's active interval is lowered directly.
				// heartBeat 10 with aware 30 gives ReportInterval 10 and ActiveStateInterval 10.
				if (awareStateHeartBeat != null) {
					if (heartBeat < awareStateHeartBeat)
						awareStateHeartBeat = (double)heartBeat;
				} else if (heartBeat < sens.ActiveStateInterval)
					sens.ActiveStateInterval = (double)heartBeat;

				sens.ReportInterval = (double)(heartBeat == null ? DefaultReportInterval : heartBeat);
				GeneralConfigDirty = true;
			}
			if (awareStateHeartBeat != null) {
				if (awareStateHeartBeat < .017)
					awareStateHeartBeat = .017;
				if (awareStateHeartBeat > 720)
					awareStateHeartBeat = 720;

				// The cap is applied again after the aware value's own clamp; with heartBeat null,
				// the current report interval is the cap, so aware 60 against a report interval of
				// 15 stores 15.
				if (heartBeat != null) {
					if (heartBeat < awareStateHeartBeat)
						awareStateHeartBeat = (double)heartBeat;
				} else if (sens.ReportInterval < awareStateHeartBeat)
					awareStateHeartBeat = (double)sens.ReportInterval;

				sens.ActiveStateInterval = (double)(awareStateHeartBeat == null ? DefaultActiveStateInterval : awareStateHeartBeat);
				GeneralConfigDirty = true;
			}			
			// Only 0, 1 and 2 are accepted; any other value changes nothing and leaves
			// ProfileConfigDirty as it was in this call.
			if (enterAwareStateWhenLoopIs != null) {
				if (enterAwareStateWhenLoopIs == 0) {
					sens.EventDetectionType = 0;
					ProfileConfigDirty = true;
				} else if (enterAwareStateWhenLoopIs == 1) {
					sens.EventDetectionType = 1;
					ProfileConfigDirty = true;
				} else if (enterAwareStateWhenLoopIs == 2) {
					sens.EventDetectionType = 2;
					ProfileConfigDirty = true;
				}

			}
			// Rearm time is held to 1..600, and recovery below is held to 0..10.
			if (timeToReArm != null) {
				if (timeToReArm < 1)
					timeToReArm = 1;
				if (timeToReArm > 600)
					timeToReArm = 600;

				sens.RearmTime = (int)(timeToReArm == null ? Convert.ToInt32(defaults["DefaultRearmTime"]) : timeToReArm);
				ProfileConfigDirty = true;
			}
			if (failedTransmissionsBeforeLinkMode != null) {
				if (failedTransmissionsBeforeLinkMode < 0)
					failedTransmissionsBeforeLinkMode = 0;
				if (failedTransmissionsBeforeLinkMode > 10)
					failedTransmissionsBeforeLinkMode = 10;

				sens.Recovery = (int)(failedTransmissionsBeforeLinkMode == null ? DefaultRecovery : failedTransmissionsBeforeLinkMode);
				GeneralConfig2Dirty = true;
			}

			// Flags are assigned rather than ORed, so a group not edited in this call ends up
			// false.
			sens.GeneralConfigDirty = GeneralConfigDirty;
			sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
			sens.ProfileConfigDirty = ProfileConfigDirty;
        }
    }

}
