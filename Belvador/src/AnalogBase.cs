/*
 * Handles a voltage sensor. It decodes a two-byte millivolt reading into volts and rescales a
 * stored calibration factor from an observed and an actual reading. It also validates user edits
 * before writing them to a sensor. Thresholds are stored in millivolts and clamped to the range
 * from GetDefaults. Each group of changed settings sets one of four dirty flags on the sensor, and
 * the Get* readers turn stored millivolts back into whole volts.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    public class AnalogBase : _ApplicationBase
    {
        /// <summary>
        /// Property BelvadorApplicationID Long(1)
        /// Property ProfileType eApplicationProfileType(Interval)
        /// Property Volts Double
        /// Property Data List of Datum
        /// Method Create - Returns new AnalogBase object
        /// Method Calibration1Value - Returns the long Calibration Value
        /// Method GetDefaults - Returns Dictionary (string, object) pairs
        /// Method UpdateSensorHeartBeat - void
        /// Method SensorEdit - void
        /// Method GetMinimumThreshold - Returns the long MinimumThreshold/1000
        /// Method GetMaximumThreshold - Returns the long MaximumThreshold/1000
        /// Method GetHysteresis - Returns the long Hysteresis/1000
        /// </summary>
        public static long BelvadorApplicationID { get { return 1; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        
        public double Volts { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Volts", this.Volts)
                };
            }
        }

        public static AnalogBase Create(int state, byte[] rawData)
        {
            AnalogBase result = new AnalogBase();
            // Reads an unsigned 16-bit count of millivolts in the machine's byte order and divides
            // by 1000.0 to get volts; for example a raw 3300 gives 3.3, and the largest raw value
            // 65535 gives 65.535.
            result.Volts = System.BitConverter.ToUInt16(rawData, 0) / 1000.0;

            return result;
        }

        /// <summary>
        /// First recovers the raw count the sensor must have measured to report the observed value,
        /// then finds the factor that would have mapped that count to the actual value. If either
        /// reading rounds to zero or fewer millivolts, the current factor is returned unchanged.
        /// </summary>
        public static long Calibration1Value(long currentCalibration1, double observed, double actual, bool isWiFi)
        {
            // Volts become whole millivolts; Convert.ToInt32 rounds to nearest, so 2.9996 becomes
            // 3000.
            int obs = Convert.ToInt32(observed * 1000);
            int act = Convert.ToInt32(actual * 1000);

            if (obs > 0 && act > 0)
            {
                if (isWiFi)
                {
                    // The WiFi path uses a scale of 1,000,000 instead of 20470, truncating by
                    // integer division at each step.
                    int obsCount = Convert.ToInt32(obs * 1000000L / currentCalibration1);
                    currentCalibration1 = (act * 1000000L) / obsCount;
                }
                else
                {
                    // Worked example: current 12200, observed 3.0 (3000) and actual 3.1 (3100)
                    // give a count of 3000*20470/12200 = 5033 after truncation, then
                    // 3100*20470/5033 = 12608 as the new factor.
                    int obsCount = Convert.ToInt32(obs * 20470 / currentCalibration1);
                    currentCalibration1 = (act * 20470) / obsCount;
                }
            }

            return currentCalibration1;
        }

        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dictionary = _ApplicationBase.GetDefaults(version, platform);

            // Threshold limits are in millivolts, so the allowed range is 0 to 1.25 volts;
            // SensorEdit clamps threshold edits to these two entries.
            dictionary["DefaultMinimumThreshold"] = 0L;
            dictionary["DefaultMaximumThreshold"] = 1250L;
            dictionary["DefaultCalibration1"] = 12200L;
            dictionary["DefaultCalibration2"] = 0L;
            dictionary["DefaultCalibration3"] = 0L;
            dictionary["DefaultCalibration4"] = 0L;

            // An exact match after upper-casing, not a substring test, so only a platform named
            // WiFi in some letter case gets this factor.
            if (platform.ToUpper() == "WIFI")
                dictionary["DefaultCalibration1"] = 3306L;

            return dictionary;
        }

        /// <summary>
        /// Sets the report interval and lowers the active-state interval if it is larger. The dirty
        /// flag is overwritten with sendSensorUpdate, so passing false clears a pending
        /// general-config update.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// A null argument leaves its setting alone, and each non-null one is clamped and stored.
        /// Defaults are looked up from the sensor's firmware version and generation first, so
        /// FirmwareVersion must parse as a Version.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode, int? powerOptions, int? delayInMilliseconds)
        {
            Dictionary<string, object> defaults = AnalogBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool gc = false;
            bool gc2 = false;
            bool pc = false;
            bool pc2 = false;


            // The heartbeat is bounded to 0.017 to 720 (12 * 60). When no aware-state value is
            // given, the current active-state interval is lowered to the new heartbeat if it is
            // larger.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 12 * 60)
                    heartBeat = 12 * 60;

                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                gc = true;
            }

            // Runs after the heartbeat block, which may already have lowered this value. It is
            // clamped to the same bounds, then capped by this call's heartbeat or, if none was
            // given, by the stored report interval. For example heartBeat 10 with
            // awareStateHeartBeat 30 stores 10 for both.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 12 * 60)
                    awareStateHeartBeat = 12 * 60;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                gc = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                pc = true;
            }

            if (minimumThreshold != null)
            {
                // Volts become millivolts and are clamped to the defaults' limits; for example 0.5
                // gives 500, and 2.0 gives 2000, clamped to 1250.
                long minimumThresholdMilliVolts = Convert.ToInt64((minimumThreshold * 1000));
                if (minimumThresholdMilliVolts < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    minimumThresholdMilliVolts = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (minimumThresholdMilliVolts > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    minimumThresholdMilliVolts = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MinimumThreshold = minimumThresholdMilliVolts;
                pc = true;
            }

            if (maximumThreshold != null)
            {
                long maximumThresholdMilliVolts = Convert.ToInt64((maximumThreshold * 1000));
                if (maximumThresholdMilliVolts < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    maximumThresholdMilliVolts = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (maximumThresholdMilliVolts > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    maximumThresholdMilliVolts = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MaximumThreshold = maximumThresholdMilliVolts;

                // When both thresholds come in one call, this compares against the minimum just
                // stored, so the maximum is raised to match rather than left below it.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                pc = true;
            }

            if(Hysteresis != null)
            {
                // Clamped in volts to 0 to 1.2 before conversion, so the stored value is at most
                // 1200 millivolts.
                if(Hysteresis < 0)
                    Hysteresis = 0;
                if(Hysteresis > 1.2)
                    Hysteresis = 1.2;
                
                long hysteresis = Convert.ToInt64((Hysteresis * 1000));

                sens.Hysteresis = hysteresis;
                pc = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                gc2 = true;
            }

            if(powerOptions != null)
            {
                if (powerOptions < 0)
                    powerOptions = 0;
                if (powerOptions > 3)
                    powerOptions = 3;

                // The clamped option, 0 to 3, is stored unchanged in Calibration3 and marks the
                // second profile block dirty.
                if (powerOptions == 0)
                {
                    sens.Calibration3 = 0;
                    pc2 = true;
                }
                else if (powerOptions == 1)
                {
                    sens.Calibration3 = 1;
                    pc2 = true;
                }
                else if (powerOptions == 2)
                {
                    sens.Calibration3 = 2;
                    pc2 = true;
                }
                else if (powerOptions == 3)
                {
                    sens.Calibration3 = 3;
                    pc2 = true;
                }
            }

            if(delayInMilliseconds != null)
            {
                // The delay is bounded to 0 to 30000 milliseconds and stored in Calibration4.
                if (delayInMilliseconds < 0)
                    sens.Calibration4 = 0;
                else if (delayInMilliseconds > 30000)
                    sens.Calibration4 = 30000;
                else
                    sens.Calibration4 = delayInMilliseconds ?? Convert.ToInt64(defaults["DefaultDefaultCalibration4"]);
                pc2 = true;
            }

            // All four flags are assigned, not combined, so a block with no edited setting in this
            // call has any pending flag cleared.
            sens.GeneralConfigDirty = gc;
            sens.GeneralConfig2Dirty = gc2;
            sens.ProfileConfigDirty = pc;
            sens.ProfileConfig2Dirty = pc2;
        }

        public static long GetMinimumThreshold(Sensor sensor)
        {
            // Integer division truncates to whole volts: 1250 millivolts returns 1, and 999
            // returns 0.
            return sensor.MinimumThreshold / 1000;
        }

        public static long GetMaximumThreshold(Sensor sensor)
        {
            return sensor.MaximumThreshold / 1000;
        }

        public static long GetHysteresis(Sensor sensor)
        {
            return sensor.Hysteresis / 1000;
        }
    }
}
