/*
 * Models an analog voltage-input application whose reading is a millivolt count turned into volts.
 * It supplies defaults that differ by platform, recalculates Calibration1 from an observed and an
 * actual voltage, and writes user settings into the sensor. Voltages and hysteresis are stored in
 * thousandths, so SensorEdit multiplies them by 1000 and clamps them to the range from
 * GetDefaults, and the Get methods divide by 1000 again. Each edit sets the dirty flag of the
 * configuration group it changed; SensorEdit overwrites all four flags at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    #region BASE

    public class ZeroToFiveVoltBase : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get
            {
                return 72;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        /// <summary>
        /// Holds volts, filled by Create from the first two raw bytes.
        /// </summary>
        public double Volts { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Volts", Volts)
                };
            }
        }

        public static ZeroToFiveVoltBase Create(int state, byte[] rawData)
        {
            ZeroToFiveVoltBase reading = new ZeroToFiveVoltBase();
            // The raw unsigned 16-bit value is read as millivolts. For example, 2500 becomes 2.5,
            // and the largest possible value is 65.535.
            reading.Volts = (double)BitConverter.ToUInt16(rawData, 0) / 1000.0;

            return reading;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Thresholds and hysteresis are in thousandths of a volt, so the default maximum of
            // 5500 stands for 5.5 V.
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);

            dict["DefaultHysteresis"] = (long)(0);
            dict["DefaultMinimumThreshold"] = (long)(0);
            dict["DefaultMaximumThreshold"] = (long)(5.5 * 1000);
            // The platform is matched case-insensitively by substring, so any name containing GEN2
            // takes the first set of calibration values.
            if (platform.ToUpper().Contains("GEN2"))
            {
                dict["DefaultCalibration1"] = (long)(19176);
                dict["DefaultCalibration2"] = (long)(3);
                dict["DefaultCalibration3"] = (long)0;
                dict["DefaultCalibration4"] = (long)0;
            }
            else
            {
                dict["DefaultCalibration1"] = (long)(54273);
                dict["DefaultCalibration2"] = (long)(0);
                dict["DefaultCalibration3"] = (long)0;
                dict["DefaultCalibration4"] = (long)0;
            }

            return dict;
        }

        /// <summary>
        /// Returns a new Calibration1 that scales the current one by actual over observed. If
        /// either voltage is not positive after converting to thousandths, currentCalibration1 is
        /// returned unchanged.
        /// </summary>
        public static long Calibration1Value(long sensorID, long currentCalibration1, double observed, double actual, bool isWiFi)
        {
            // Convert.ToInt32 rounds to the nearest integer with ties to even, so 0.0004 V becomes
            // 0 and the calibration is skipped.
            int observedInt = Convert.ToInt32(observed * 1000);
            int actualInt = Convert.ToInt32(actual * 1000);
            if (observedInt > 0 && actualInt > 0)
            {
                if (isWiFi)
                {
                    // Hackery to preserve truncation that was happening in the original algorithm. Do not use this for any other application than this one
                    int responseData = Convert.ToInt32(observedInt * 1000000L / currentCalibration1);
                    // Worked example: observed 2.5 V, actual 2.4 V, current 1000000. responseData
                    // = 2500000000 / 1000000 = 2500, and the result is 2400000000 / 2500 = 960000.
                    currentCalibration1 = actualInt * 1000000L / responseData;
                }
                else
                {
                    // Hackery to preserve truncation that was happening in the original algorithm. Do not use this for any other application than this one
                    int value = Convert.ToInt32(observedInt * 20470 / currentCalibration1);
                    // The division by the long calibration truncates. Example: observed 2500,
                    // actual 2400, current 10000: value = 51175000 / 10000 = 5117, and the result
                    // is 49128000 / 5117 = 9600.
                    currentCalibration1 = actualInt * 20470 / value;
                }
            }

            return currentCalibration1;
        }

        /// <summary>
        /// Same rule as the other heartbeat setter: no clamping, ActiveStateInterval is lowered to
        /// match, and the flag is overwritten with sendSensorUpdate.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // TransmitIntervalLink is clamped to 0–250 before storing.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery is clamped to 0–10.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
        {
            // MeasurementsPerTransmission is stored unclamped, unlike in SensorEdit, which holds
            // it to 1–250.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            if (hysteresis < 0.0)
                hysteresis = 0.0;
            if (hysteresis > 2.0)
                hysteresis = 2.0;
            // Hysteresis is limited to 0–2.0 V here, while SensorEdit allows up to 2.5. The (long)
            // cast truncates, so 1.2345 V is stored as 1234.
            sens.Hysteresis = (long)(hysteresis * 1000);

            if (minimumThreshold < 0.0)
                minimumThreshold = 0.0;
            // Thresholds are limited to 0–5.0 V here, while SensorEdit allows up to the 5.5 V
            // default maximum.
            if (minimumThreshold > 5.0)
                minimumThreshold = 5.0;
            sens.MinimumThreshold = (long)(minimumThreshold * 1000);

            if (maximumThreshold < 0.0)
                maximumThreshold = 0.0;
            if (maximumThreshold > 5.0)
                maximumThreshold = 5.0;
            // The maximum is compared with the already clamped minimum, so min 4.0 with max 3.0
            // stores 4000 for both.
            if (maximumThreshold < minimumThreshold)
                maximumThreshold = minimumThreshold;
            sens.MaximumThreshold = (long)(maximumThreshold * 1000);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(Sensor sens, int power, int delay, bool sendSensorUpdate)
        {
            // The delay is clamped to 0–30000 ms and stored in Calibration4.
            if (delay < 0)
            {
                sens.Calibration4 = 0;
            }
            else if (delay > 30000)
            {
                sens.Calibration4 = 30000;
            }
            else
            {
                sens.Calibration4 = delay;
            }

            // Power values outside 0–3 leave Calibration3 unchanged.
            if (power == 0)
            {
                sens.Calibration3 = 0;
            }
            else if (power == 1)
            {
                sens.Calibration3 = 1;
            }
            else if (power == 2)
            {
                sens.Calibration3 = 2;
            }
            else if (power == 3)
            {
                sens.Calibration3 = 3;
            }

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Same proportional update as the non-WiFi path of Calibration1Value, except that the
        /// (int) casts truncate rather than round. A reading of 1.2349 V becomes 1234. When either
        /// value is not positive, nothing changes and no flag is touched.
        /// </summary>
        public static void UpdateSensorCalibration(Sensor sens, double actualValue, double lastSensorReading, bool sendSensorUpdate)
        {
            int observedInt = (int)(lastSensorReading * 1000);
            int actualInt = (int)(actualValue * 1000);
            if (observedInt > 0 && actualInt > 0)
            {
                // Hackery to preserve truncation that was happening in the original algorithm. Do not use this for any other application than this one
                int value = (int)(observedInt * 20470 / sens.Calibration1);
                sens.Calibration1 = actualInt * 20470 / value;

                // The calibration change clears ProfileConfigDirty and reports itself through
                // ProfileConfig2Dirty only.
                sens.ProfileConfigDirty = false;
                sens.ProfileConfig2Dirty = sendSensorUpdate;
            }
        }

        public static void SensorEdit(ISensor sens,
            double? heartBeat,
            double? awareStateHeartBeat,
            int? assessmentsPerHeartBeat,
            double? minimumThreshold,
            double? maximumThreshold,
            double? Hysteresis,
            int? failedTransmissionsBeforeLinkMode,
            int? powerOptions,
            int? delayInMilliseconds)
        {
            // The defaults supply the threshold bounds and the measurements fallback.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);


            bool general1Changed = false;
            bool general2Changed = false;
            bool profile1Changed = false;
            bool profile2Changed = false;

            // The heartbeat and aware-heartbeat rules match the pulse counter. Both are clamped to
            // the base limits, and ActiveStateInterval ends up no greater than ReportInterval. For
            // example, heartBeat 60 with no aware value lowers a stored 120 to 60.
            if (heartBeat != null)
            {
                if (heartBeat < DefaultMinimumHeartBeatTime)
                    heartBeat = DefaultMinimumHeartBeatTime;
                if (heartBeat > DefaultMaximumHeartBeatTime)
                    heartBeat = DefaultMaximumHeartBeatTime;
                if (awareStateHeartBeat == null)
                {
                    if (sens.ActiveStateInterval > heartBeat)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                general1Changed = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < DefaultMinimumHeartBeatTime)
                    awareStateHeartBeat = DefaultMinimumHeartBeatTime;
                if (awareStateHeartBeat > DefaultMaximumHeartBeatTime)
                    awareStateHeartBeat = DefaultMaximumHeartBeatTime;
                if (heartBeat == null)
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                general1Changed = true;
            }
            if (assessmentsPerHeartBeat != null)
            {
                // The number of assessments is clamped to 1–250.
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profile1Changed = true;
            }
            if (minimumThreshold != null)
            {
                long minimumThresholdConverted;
                // Volts are converted to thousandths (rounded by Convert) and then clamped to the
                // default bounds 0–5500. For example, 6.0 becomes 5500 and -1 becomes 0.
                minimumThresholdConverted = Convert.ToInt64(minimumThreshold * 1000);
                if (minimumThresholdConverted < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    minimumThresholdConverted = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (minimumThresholdConverted > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    minimumThresholdConverted = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = minimumThresholdConverted;
                profile1Changed = true;
            }
            if (maximumThreshold != null)
            {
                long maximumThresholdConverted;
                maximumThresholdConverted = Convert.ToInt64(maximumThreshold * 1000);
                if (maximumThresholdConverted < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    maximumThresholdConverted = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (maximumThresholdConverted > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    maximumThresholdConverted = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = maximumThresholdConverted;
                // The maximum is raised to the minimum if it falls below it. Because the minimum
                // block runs first, a call setting both compares against the new minimum.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profile1Changed = true;
            }
            // Hysteresis is clamped to 0–2.5 V and stored in thousandths, so 1.2 becomes 1200.
            if (Hysteresis != null)
            {
                if (Hysteresis < 0)
                    Hysteresis = 0;
                if (Hysteresis > 2.5)
                    Hysteresis = 2.5;
                long hysteresisConverted;
                hysteresisConverted = Convert.ToInt64(Hysteresis * 1000);
                sens.Hysteresis = hysteresisConverted;
                profile1Changed = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Failed transmissions before link mode are clamped to 0–10 and stored as
                // Recovery.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                general2Changed = true;
            }
            if (powerOptions != null)
            {
                // After clamping to 0–3, exactly one branch below runs and marks profile group 2
                // as changed.
                if (powerOptions < 0)
                    powerOptions = 0;
                if (powerOptions > 3)
                    powerOptions = 3;
                if (powerOptions == 0)
                {
                    sens.Calibration3 = 0;
                    profile2Changed = true;
                }
                else if (powerOptions == 1)
                {
                    sens.Calibration3 = 1;
                    profile2Changed = true;
                }
                else if (powerOptions == 2)
                {
                    sens.Calibration3 = 2;
                    profile2Changed = true;
                }
                else if (powerOptions == 3)
                {
                    sens.Calibration3 = 3;
                    profile2Changed = true;
                }
            }
            if (delayInMilliseconds != null)
            {
                // The delay is clamped to 0–30000 ms; for example, 45000 is stored as 30000.
                if (delayInMilliseconds < 0)
                {
                    sens.Calibration4 = 0;
                }
                else if (delayInMilliseconds > 30000)
                {
                    sens.Calibration4 = 30000;
                }
                else
                {
                    sens.Calibration4 = delayInMilliseconds ?? Convert.ToInt64(defaults["DefaultDefaultCalibration4"]);
                }

                profile2Changed = true;
            }

            // All four flags are overwritten, so groups not edited in this call are cleared.
            sens.GeneralConfigDirty = general1Changed;
            sens.GeneralConfig2Dirty = general2Changed;
            sens.ProfileConfigDirty = profile1Changed;
            sens.ProfileConfig2Dirty = profile2Changed;
        }

        public static long GetMinimumThreshold(Sensor sensor)
        {
            // Integer division drops the fraction, so a stored 2750 returns 2 rather than 2.75.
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

        /// <summary>
        /// The power option is stored in Calibration3, with a value from 0 to 3 when written
        /// through SensorEdit.
        /// </summary>
        public static long GetPowerOption(Sensor sensor)
        {
            return sensor.Calibration3;
        }

        /// <summary>
        /// The delay in milliseconds is stored in Calibration4 and returned without scaling.
        /// </summary>
        public static long GetDelayInMilliseconds(Sensor sensor)
        {
            return sensor.Calibration4;
        }
    }
    #endregion
}
