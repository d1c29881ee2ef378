/*
 * Models a water-presence sensor application that reads a presence flag from the first raw byte,
 * supplies default configuration values, and applies edits to a sensor's intervals, event
 * detection, rearm time and recovery count. Both edit methods keep the aware-state interval no
 * longer than the report interval. They then set dirty flags that mark which configuration groups
 * changed.
 */
namespace Belvador
{
    using System;
    using System.Collections.Generic;

    public class WaterAreaBase : _ApplicationBase
    {
        /// <summary>
        /// Gets the application ID
        /// </summary>
        public static long BelvadorApplicationID
        {
            get
            {
                return 78;
            }
        }

        /// <summary>
        /// Gets ProfileType
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Trigger;
            }
        }

        /// <summary>
        /// Gets or sets Present
        /// </summary>
        public bool Present { get; set; }

        /// <summary>
        /// Gets getter to returns each property in the object as a List
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                // Only the Present value is exposed, as a single Datum.
                return new List<Datum> { new Datum("Present", (object)this.Present) };
            }
        }

        /// <summary>
        /// Create WaterBase
        /// </summary>
        /// <param name="state">The sensor state</param>
        /// <param name="rawData">The raw data</param>
        /// <returns>A WaterBase Object</returns>
        public static WaterBase Create(int state, byte[] rawData)
        {
            var retApp = new WaterBase();
            // Convert.ToBoolean on a byte gives true for any nonzero value, so 0 means absent and
            // 1 or 255 mean present; an empty array throws IndexOutOfRangeException.
            retApp.Present = Convert.ToBoolean(rawData[0]);
            return retApp;
        }

        /// <summary>
        /// Gets a Dictionary of all the default values for a Sensor
        /// </summary>
        /// <param name="version">The firmware version of the sensor</param>
        /// <param name="platform">The gateway generation type of the sensor</param>
        /// <returns>A Dictionary of all the default values</returns>
        public static Dictionary<string, object> GetDefaults(System.Version version, string platform)
        {
            // Starts from the base defaults and overrides the event-detection, rearm and bistable
            // entries.
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            defaults["DefaultEventDetectionType"] = Convert.ToInt32(0);
            defaults["DefaultEventDetectionPeriod"] = Convert.ToInt32(50);
            defaults["DefaultEventDetectionCount"] = Convert.ToInt32(30);
            defaults["DefaultRearmTime"] = Convert.ToInt32(1);
            defaults["DefaultBiStable"] = Convert.ToInt32(1);

            // The match ignores case and finds a substring, so "gen2" or "Gen2Plus" lowers the
            // count from 30 to 9; a null platform throws on ToUpper.
            if (platform.ToUpper().Contains("GEN2"))
            {
                defaults["DefaultEventDetectionCount"] = Convert.ToInt32(9);
            }

            return defaults;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Example: heartBeat 5 with ActiveStateInterval 10 lowers the aware interval to 5, so
            // it never exceeds the report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The flag is assigned rather than OR-ed, so passing false clears any pending general
            // update.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenWaterIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode)
        {
            // Only DefaultRearmTime is read from these defaults; a firmware string that
            // System.Version cannot parse throws here.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            // Each flag tracks one configuration group, and all three are written at the end, so
            // an untouched group has its flag reset to false.
            bool genDirty = false, gen2Dirty = false, profSDirty = false;

            if (heartBeat.HasValue)
            {
                // Clamps to the range 0.017 to 720, so 1000 becomes 720 and 0 becomes 0.017.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are supplied, the requested aware value is lowered instead
                // of the sensor's current one.
                if (awareStateHeartBeat.HasValue)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                
                // heartBeat always has a value here, so the fallback is never used.
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                genDirty = true;
            }

            if (awareStateHeartBeat.HasValue)
            {
                // The aware value is clamped to the same range, then capped again by the already
                // clamped heartbeat or, if none was given, by the current ReportInterval; example:
                // ReportInterval 10 with aware 30 stores 10.
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                if (heartBeat.HasValue)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                genDirty = true;
            }

            if (enterAwareStateWhenWaterIs.HasValue)
            {
                // Only 0, 1 and 2 are accepted; any other value leaves the detection type and
                // profile flag unchanged.
                if (enterAwareStateWhenWaterIs == 0)
                {
                    sens.EventDetectionType = 0;
                    profSDirty = true;
                }
                else if (enterAwareStateWhenWaterIs == 1)
                {
                    sens.EventDetectionType = 1;
                    profSDirty = true;
                }
                else if (enterAwareStateWhenWaterIs == 2)
                {
                    sens.EventDetectionType = 2;
                    profSDirty = true;
                }
            }

            if (timeToReArm.HasValue)
            {
                // Rearm time is clamped to the range 1 to 600, so 0 becomes 1.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;

                sens.RearmTime = timeToReArm ?? Convert.ToInt32(defaults["DefaultRearmTime"]);
                profSDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode.HasValue)
            {
                // The count is clamped to the range 0 to 10, and changing it marks the second
                // general configuration group.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                gen2Dirty = true;
            }

            // These assignments overwrite the flags, so settings edited earlier but not in this
            // call lose their pending state.
            sens.GeneralConfigDirty = genDirty;
            sens.GeneralConfig2Dirty = gen2Dirty;
            sens.ProfileConfigDirty = profSDirty;
        }
    }
}
