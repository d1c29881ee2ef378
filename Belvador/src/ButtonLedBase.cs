/*
 * Decodes a one-byte button report into a Pressed flag and manages the button's sensor settings.
 * Create builds an instance from a raw payload, Data exposes the flag for graphs and reports, and
 * GetDefaults layers button defaults over the base application's set, choosing some values by
 * platform. The Update methods each write one group of settings onto a Sensor and copy the
 * caller's choice into that group's dirty flag. SensorEdit clamps each supplied value, writes it,
 * and then assigns all three dirty flags itself.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using BaseApplication;

namespace Belvador
{
    
    public class ButtonLedBase : DryContactBase
    {
        public static long BelvadorApplicationID { get { return (long)11;  } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Trigger; } }
		//#REGION Public Properties*** Do not change this comment.
		public bool Pressed { get; set; }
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
                	new Datum("Pressed", Pressed)
					//#ENDREGION Datum*** Do not change this comment.
				};
            }
        }


        //constructor pattern
		public static ButtonLedBase Create(int state, byte[] rawData)
		{

			// Convert.ToBoolean on a byte is true for any nonzero value, so a first byte of 0
			// reads as not pressed and 1 or 255 as pressed; rawData must hold at least one byte.
			ButtonLedBase mcb = new ButtonLedBase();
			//#REGION Parameter Transfer*** Do not change this comment.
			mcb.Pressed = Convert.ToBoolean(rawData[0]);
			//#ENDREGION Parameter Transfer*** Do not change this comment.
			return mcb;
		}

    	//set the default values for a Device being created.  These values should come from the Belvador devices Documentation.
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			// Starts from the base application's defaults and overwrites or adds only the button's
			// keys, so every other key keeps its base value.
			Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);

			dict["DefaultEventDetectionType"] = Convert.ToInt32(0);
			dict["DefaultEventDetectionPeriod"] = Convert.ToInt32(250);
			dict["DefaultBiStable"] = Convert.ToInt32(0);
			dict["DefaultRetryCount"] = Convert.ToInt32(3);
			// platform must not be null, since ToUpper is called on it; the test ignores case, so
			// "gen2" and "GEN2" take the same branch.
			if (platform.ToUpper().Contains("GEN2"))
			{
				dict["DefaultEventDetectionCount"] = Convert.ToInt32(1);
                dict["DefaultRearmTime"] = Convert.ToInt32(1);
                dict["DefaultStandardMessageDelay"] = Convert.ToInt32(3);
                dict["DefaultRecovery"] = Convert.ToInt32(3);
			}
			else
			{
				// This branch sets no DefaultStandardMessageDelay, so that key stays as the base
				// dictionary had it.
				dict["DefaultEventDetectionCount"] = Convert.ToInt32(3);
				dict["DefaultRearmTime"] = Convert.ToInt32(2);
                dict["DefaultRecovery"] = Convert.ToInt32(0);
			}

			return dict;

		}

        /// <summary>
        /// Sets the report interval and lowers the active-state interval to it when that is larger,
        /// so a heartbeat of 10 with an active interval of 30 leaves both at 10; the dirty flag is
        /// assigned, not ORed, so passing false clears it.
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
			// The link setting is clamped to 0..250 before it is stored, so 300 becomes 250 and -5
			// becomes 0.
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
			// Recovery is held to 0..10, so 12 is stored as 10.
			if(recovery < 0)
				recovery = 0;
			if(recovery > 10)
				recovery = 10;
			sens.Recovery = recovery;	
            sens.GeneralConfig2Dirty = sendSensorUpdate; 
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorProfileConfig1(Sensor sens, int rearmTime, bool sendSensorUpdate) 
        {
			// Rearm time is held to 1..600, so 0 is stored as 1.
			if(rearmTime < 1)
				rearmTime = 1;
			if(rearmTime > 600)
				rearmTime = 600;
			sens.RearmTime = rearmTime;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

		/// <summary>
		/// Each argument left null leaves its setting untouched; each non-null one is clamped,
		/// written, and marks its config group as dirty.
		/// </summary>
		public static void SensorEdit(ISensor sens,
										double? heartBeat,
										int? timeToReArm,
										int? failedTransmissionsBeforeLinkMode) {
			
			bool GeneralConfigDirty = false;
            bool GeneralConfig2Dirty = false;
            bool ProfileConfigDirty = false;
			
			// FirmwareVersion must parse as a Version string, or the Version constructor throws
			// before any setting is changed.
			Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

			
			if(heartBeat != null)
			{
				// A heartbeat of 1000 is clamped to 720, and one of 0.01 is raised to 0.017.
				if(heartBeat < .017)
					heartBeat = .017;
				if(heartBeat > 720)
					heartBeat = 720;
			
				// heartBeat is non-null inside this block, so both the active-state and report
				// intervals receive the clamped value.
				sens.ActiveStateInterval = (double)(heartBeat == null ? DefaultReportInterval : heartBeat);
				sens.ReportInterval = (double)(heartBeat == null ? DefaultReportInterval : heartBeat);
				
				GeneralConfigDirty = true;
			}
			
			if (timeToReArm != null)
            {
				if(timeToReArm < 1)
					timeToReArm = 1;
				if(timeToReArm > 600)
					timeToReArm = 600;
				
				sens.RearmTime   = (int)(timeToReArm == null ? Convert.ToInt32(defaults["DefaultRearmTime"]) : timeToReArm);
				ProfileConfigDirty = true;
			}
			if (failedTransmissionsBeforeLinkMode != null)
            {
				if(failedTransmissionsBeforeLinkMode < 0)
					failedTransmissionsBeforeLinkMode = 0;
				if(failedTransmissionsBeforeLinkMode > 10)
					failedTransmissionsBeforeLinkMode = 10;
				
				sens.Recovery = (int)(failedTransmissionsBeforeLinkMode == null ? DefaultRecovery : failedTransmissionsBeforeLinkMode);		
				GeneralConfig2Dirty = true;
			}
			
			// All three flags are assigned rather than ORed, so a group not edited in this call
			// ends up false on the sensor even if it was set before.
			sens.GeneralConfigDirty = GeneralConfigDirty;
			sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
			sens.ProfileConfigDirty = ProfileConfigDirty;
        }
    }

}
