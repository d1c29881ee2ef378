using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    /// <summary>
    /// Sensor Description:  Monitors for IR energy, only comunicates upon a state removal or on hold.
    /// </summary>
    public class PIRBase : _ApplicationBase
    {
        /// <summary>
        /// The sensor application ID
        /// </summary>
        public static long BelvadorApplicationID 
        {
            get 
            {
                return 23;
            }
        }
        
        /// <summary>
        /// 1 = Event, 2 = Interval, 3 = Status
        /// </summary>
        public static eApplicationProfileType ProfileType 
        {
            get
            {
                // A trigger profile, unlike the interval profiles of the other sensors.
                return eApplicationProfileType.Trigger;
            }
        }


        #region Original Public Properties
        public bool Motion { get; set; }
        
        public int State { get; set; }
        #endregion 

        /// <summary>
        /// Used to convert an inbound message from a sensor into a UI and Database friendly format.
        /// </summary>
        /// <param name="state">The current sensor state.</param>
        /// <param name="rawData">The raw buffer of bytes as sent by the senosor.</param>
        /// <returns>Returns and instance of type T.</returns>
        public static PIRBase Create(int state, byte[] rawData)
        {
            PIRBase tmp = new PIRBase();
            
            try
            {
                tmp.State = state;
                // Any nonzero first byte counts as motion. An empty buffer throws, and the rethrow
                // keeps only the original message.
                tmp.Motion = (Convert.ToBoolean(rawData[0]));

                return tmp;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        
        /// <summary>
        /// Used to retrieve message data automatically from the sensor.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Motion", this.Motion),
                    new Datum("State", this.State)
                };
            }
        }

        /// <summary>
        /// Gets the default configuration dictionary for your application.
        /// </summary>
        /// <param name="version">Sensor firmware version</param>
        /// <param name="platform">Sensor platform</param>
        /// <returns>Default dictionary for application</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultEventDetectionType"] = Convert.ToInt32(0);
            ret["DefaultEventDetectionCount"] = Convert.ToInt32(9);
            ret["DefaultEventDetectionPeriod"] = Convert.ToInt32(25);
            ret["DefaultRearmTime"] = Convert.ToInt32(30);
            ret["DefaultBiStable"] = Convert.ToInt32(0);

            // GEN1 sensors with firmware below 2.3 use a detection count of 3 instead of 9. The
            // platform must equal GEN1 exactly, ignoring letter case, and a null platform throws.
            if (version < new Version(2, 3, 0, 0) && platform.ToUpper() == "GEN1")
                ret["DefaultEventDetectionCount"] = 3;

            return ret;
        }


        /// <summary>
        /// Used to update a sensors configuration with a new heart beat/check in interval.
        /// </summary>
        /// <param name="sens">Reference to an existing sensor.</param>
        /// <param name="heartbeat">The time in minutes the sensor should to check in.</param>
        /// <param name="sendSensorUpdate">Defines if the configuration change should be sent to the sensor over the air.</param>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // The aware-state interval is pulled down to the heartbeat; the dirty flag is always
            // assigned from sendSensorUpdate.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }        

        /// <summary>
        /// This method is deprecated.  Use the SensorEdit method instead.
        /// </summary>
        /// <param name="sens"><see cref="Sensor"/> - Used to set general configuration values</param>
        /// <param name="heartBeat">The time in minutes the sensor should to check in.</param>
        /// <param name="activeStateInterval">This sensor becomes a repeater once it enters aware state.  In aware state anything reading this sensor becomes a repeater for it.  Setting it to zero disables repeater function.  This property defines the time in minutes the sensor will wait before checking in during an aware state.</param>
        /// <param name="transmitIntervalLink">A sensor will transmit at a faster rate after a network failure.  This defines the time in milliseconds between transmissions.</param>
        /// <param name="sendSensorUpdate">Set SensorUpdate Dirty Bit to instruct sensor the configuration has been updated.</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            // Both intervals are stored before the check, so an aware interval longer than the
            // heartbeat is cut back to the heartbeat.
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The link-mode transmit interval is limited to 0–250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// This method is deprecated.  Use the SensorEdit method instead.
        /// </summary>
        /// <param name="sens"><see cref="Sensor"/> - Used to set general configuration values</param>
        /// <param name="recovery">A sensor will attempt to transmit with a higher power when it fails to make a connection.  This defines the number of tries to make before resetting the sensor.</param>
        /// <param name="sendSensorUpdate">False = Only updates local application model.  True = Updates local application model and sends configuration changes to sensor on next check in.</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery attempts are limited to 0–10.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
                
        /// <summary>
        /// This method is deprecated.  Use the SensorEdit method instead.
        /// </summary>
        /// <param name="sens"><see cref="Sensor"/> - Used to set general configuration values</param>
        /// <param name="eventDectionType">When enterAwareStateWhenLoopIs >= 260, event detection type defines the transitional state of the loop 0=Both directions, 1=Upwards only, 2=Downwards only</param>
        /// <param name="biStable">Null = no change.  Defines if a boolean sensor should become bistable and require human to reset alarm. (eg push button would call select and 911 en tandam.)</param>
        /// <param name="rearmTime">Null = no change.  After a sensor reports an alarm it can not report again for rearmTime seconds</param>
        /// <param name="sendSensorUpdate">Null = no change.  False = Only updates local application model.  True = Updates local application model and sends configuration changes to sensor on next check in.</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int eventDectionType, int biStable, int rearmTime, bool sendSensorUpdate)
        {
            // Detection type and bistable mode are stored without range checks. Only the rearm
            // time is limited, to 1–600 seconds.
            sens.EventDetectionType = eventDectionType;
            sens.BiStable = biStable;
            if (rearmTime < 1)
                rearmTime = 1;
            if (rearmTime > 600)
                rearmTime = 600;
            sens.RearmTime = rearmTime;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }
        
        /// <summary>
        /// Performs a clean and consistent edit across all configuration values of an individual sensor.
        /// </summary>
        /// <param name="sens">Reference to an existing sensor.</param>
        /// <param name="heartBeat">Null = no change.  The time in minutes the sensor should to check in.</param>
        /// <param name="awareStateHeartBeat">Null = no change.  This sensor becomes a repeater once it enters aware state.  In aware state anything reading this sensor becomes a repeater for it.  Setting it to zero disables repeater function.  This property defines the time in minutes the sensor remains an aware state.</param>
        /// <param name="enterAwareStateWhenLoopIs">Null = no change.  Sensor begins paying atention to reading a remote sensor only when the remote sensor enters a particular state. 0 = Closed, 1 = Open, 2 = Either</param>
        /// <param name="timeToReArm">Null = no change.  After a sensor reports an alarm it can not report again for rearmTime seconds</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Null = no change.  The number of times a sensor will attempt to retransmit after a failure.</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat,
            int? enterAwareStateWhenLoopIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = PIRBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // This sensor has no second profile block, so ProfileConfig2Dirty is never touched
            // here.
            bool genChangeDirty = false;
            bool genConfig2Dirty = false;
            bool profileChangeDirty = false;

            // Same interval rules as the other SensorEdit methods: both values are clamped, and
            // the aware-state interval never exceeds the report interval.
            if (heartBeat.HasValue)
            {
                if (heartBeat < _ApplicationBase.MinReportInterval)
                    heartBeat = _ApplicationBase.MinReportInterval;
                if (heartBeat > _ApplicationBase.MaxReportInterval)
                    heartBeat = _ApplicationBase.MaxReportInterval;

                if (awareStateHeartBeat == null)
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                else if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                genChangeDirty = true;
            }

            if (awareStateHeartBeat.HasValue)
            {
                if (awareStateHeartBeat < _ApplicationBase.MinActiveStateInterval)
                    awareStateHeartBeat = _ApplicationBase.MinActiveStateInterval; //New Awaremode settings
                if (awareStateHeartBeat > _ApplicationBase.MaxActiveStateInterval)
                    awareStateHeartBeat = _ApplicationBase.MaxActiveStateInterval; //New Awaremode settings

                if (heartBeat == null)
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                genChangeDirty = true;
            }

            // Only 0, 1 and 2 are accepted. Any other value changes nothing and does not mark the
            // profile dirty.
            if (enterAwareStateWhenLoopIs.HasValue)
            {
                if (enterAwareStateWhenLoopIs == 0)
                {
                    sens.EventDetectionType = 0;
                    profileChangeDirty = true;
                }
                else if (enterAwareStateWhenLoopIs == 1)
                {
                    sens.EventDetectionType = 1;
                    profileChangeDirty = true;
                }
                else if (enterAwareStateWhenLoopIs == 2)
                {
                    sens.EventDetectionType = 2;
                    profileChangeDirty = true;
                }
            }

            if (timeToReArm.HasValue)
            {
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;

                sens.RearmTime = timeToReArm ?? Convert.ToInt32(defaults["DefaultRearmTime"]);
                profileChangeDirty = true;
            }

            // Retries before link mode are limited to 0–10.
            if (failedTransmissionsBeforeLinkMode.HasValue)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                genConfig2Dirty = true;
            }

            // All three flags are overwritten, so blocks this call does not change lose any
            // earlier pending mark.
            sens.GeneralConfigDirty = genChangeDirty;
            sens.GeneralConfig2Dirty = genConfig2Dirty;
            sens.ProfileConfigDirty = profileChangeDirty;
        }
    }
}
