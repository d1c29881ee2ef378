using System;
using System.Collections.Generic;

namespace Belvador
{
    /// <summary>
    /// <para>ZeroToTenVoltBase is an extension of the _ApplicationBase class. It provides an easy way to read data received 
    /// from a Belvador Sensor with Application ID equal to ApplicationID</para>
    /// </summary>
    public class ZeroToTenVoltBase : _ApplicationBase
    {
        /// <summary>
        /// returns the BelvadorApplicationID
        /// </summary>
        public static Int64 BelvadorApplicationID { get { return 74; } }

        /// <summary>
        /// returns ProfileType
        /// </summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Returns the voltage, in volts, observed at the sensors input port.
        /// </summary>
        public double Volts { get; set; }

        /// <summary>
        /// gets a list of all the data points received with this reading
        /// </summary>
        public override List<Datum> Data { get { return new List<Datum>() { new Datum("Volts", Volts) }; } }

        /// <summary>
        /// Used by the framework to instantiate a new sensor specific ApplicationBase object
        /// </summary>
        /// <param name="state">the sensors state when sending the data</param>
        /// <param name="rawData">the raw byte array of data recieved</param>
        public static ZeroToTenVoltBase Create(int state, byte[] rawData)
        {
            ZeroToTenVoltBase app = new ZeroToTenVoltBase();
     
            // The first two bytes are read as an unsigned 16-bit value in millivolts, so the range
            // is 0 to 65.535 V; for example a raw value of 5000 gives 5.0 V. Throws if rawData has
            // fewer than two bytes.
            app.Volts = BitConverter.ToUInt16(rawData, 0) / 1000.0;
     
            return app;
        }

        /// <summary>
        /// Returns the default configuration options that should be set for this application
        /// </summary>
        /// <param name="version">the version of firmware that is running on the sensor</param>
        /// <param name="platform">the name of the platform the sensor is running on</param>
        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> retDict = _ApplicationBase.GetDefaults(version, platform);

            // Thresholds are stored in millivolts, so these bounds span 0 to 11 V and SensorEdit
            // clamps both thresholds into this range.
            retDict["DefaultMinimumThreshold"] = (Int64)(0);
            retDict["DefaultMaximumThreshold"] = (Int64)(11000);

            // The platform match is case-insensitive and throws if platform is null.
            if (platform.ToUpper().Contains("GEN2"))
            {
                // A null version takes the else branch, so it gets the older calibration value.
                if (version != null && version.Revision >= 5)
                    retDict["DefaultCalibration1"] = (Int64)(23126);
                else
                    retDict["DefaultCalibration1"] = (Int64)(38396);
                retDict["DefaultCalibration2"] = (Int64)(3);
                retDict["DefaultCalibration3"] = (Int64)(0);
                retDict["DefaultCalibration4"] = (Int64)(0);
            }
            else
            {
                // Every non-GEN2 platform falls through to this set of calibration defaults.
                retDict["DefaultCalibration1"] = (Int64)(106500);
                retDict["DefaultCalibration2"] = (Int64)(0);
                retDict["DefaultCalibration3"] = (Int64)(0);
                retDict["DefaultCalibration4"] = (Int64)(0);
            }

            return retDict;
        }

        /// <summary>
        /// This is used by the framework to get the correct value for a sensor calibration1 setting.
        /// </summary>
        /// <param name="sensorID">a unique sensor id</param>
        /// <param name="currentCalibration1">The sensors calibration 1 value prior to the calibration</param>
        /// <param name="observed">the value the user saw when calibrating this sensor</param>
        /// <param name="actual">the actual value or an external measurement source</param>
        /// <param name="isWifi">Is this for a WiFi Sensor</param>
        public static Int64 Calibration1Value(Int64 sensorID, Int64 currentCalibration1, Double observed, Double actual, bool isWifi)
        {
            // Both readings are scaled to thousandths before comparing, so 2.5 V becomes 2500;
            // Convert.ToInt32 rounds to the nearest integer rather than truncating.
            int obsSense = Convert.ToInt32(observed * 1000);
            int obsActual = Convert.ToInt32(actual * 1000);

            // If either reading rounds to zero or below, the current calibration is returned
            // unchanged, which also prevents division by zero.
            if (obsSense > 0 && obsActual > 0)
            {
                if (isWifi)
                {
                    // The WiFi path first works back to an intermediate value from the current
                    // calibration and then scales the actual reading by it. For example, with
                    // observed 2.0, actual 2.5 and current 23126, reverse = 2000*1000000/23126 =
                    // 86482 and the result is 2500*1000000/86482 = 28907.
                    int reverse = Convert.ToInt32(obsSense * 1000000L / currentCalibration1);
                    // This throws DivideByZeroException if reverse rounds to zero, which happens
                    // when obsSense is much smaller than currentCalibration1 / 1000000.
                    currentCalibration1 = (obsActual * 1000000L / reverse);
                }
                else
                {
                    // The calibration is scaled by actual/observed using integer division; for
                    // example 2500 * 106500 / 2000 = 133125.
                    currentCalibration1 = (obsActual * currentCalibration1) / obsSense;
                }
            }

            return currentCalibration1;
        }

        /// <summary>
        /// This is an obsolete method of setting the heart beat and sensor general config
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="heartBeat">The heartBeat value</param>
        /// <param name="sendSensorUpdate">Send the update after editing this</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, Double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // This keeps the aware-state interval from exceeding the heartbeat.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // Passing false clears any pending general-config flag rather than leaving it as it
            // was.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// This is an obsolete method of setting the heart beat and sensor general config
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="heartBeat">The heartBeat value</param>
        /// <param name="activeStateInterval">The active state interval value</param>
        /// <param name="transmitIntervalLink">The transmit interval value</param>
        /// <param name="sendSensorUpdate">Send the update after editing this</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, Double heartBeat, Double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // The link transmit interval is clamped to 0..250.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;

        }

        /// <summary>
        /// This is an obsolete method of setting the failed transmissions before link mode
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="recovery">The failed transmissions before link mode value</param>
        /// <param name="sendSensorUpdate">Send the update after editing this</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // The failed-transmission count before link mode is clamped to 0..10.
            if (recovery < 0) recovery = 0;
            else if (recovery > 10) recovery = 10;

            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// This is an obsolete method of setting the profile configuration
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="measurementsPerTransmission">The measurements per transmission</param>
        /// <param name="hysteresis">The hysteresis</param>
        /// <param name="minimumThreshold">The minimum threshold</param>
        /// <param name="maximumThreshold">The maximum Threshold</param>
        /// <param name="sendSensorUpdate">Send the update</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, Double hysteresis, Double minimumThreshold, Double maximumThreshold, bool sendSensorUpdate)
        {
            // No range is applied here, unlike SensorEdit, which clamps this value to 1..250.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            // Any value from 0 to 3 volts
            if (hysteresis < 0) hysteresis = 0;
            if (hysteresis > 3) hysteresis = 3;
            // Volts are stored as millivolts with truncation, so 1.2345 becomes 1234.
            sens.Hysteresis = (Int64)(hysteresis * 1000);

            // Any value from 0 to 5 volts
            if (minimumThreshold < 0) minimumThreshold = 0;
            if (minimumThreshold > 5) minimumThreshold = 5;
            sens.MinimumThreshold = (Int64)(minimumThreshold * 1000);

            // Any value from 0 to 10 volts
            if (maximumThreshold < 0) maximumThreshold = 0;
            if (maximumThreshold > 10) maximumThreshold = 10;
            // This compares against the clamped minimum in volts, so the maximum is never stored
            // below the minimum.
            if (maximumThreshold < minimumThreshold) maximumThreshold = minimumThreshold;
            sens.MaximumThreshold = (Int64)(maximumThreshold * 1000);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// This is an obsolete method of setting profile configuration 2
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="power">The power options</param>
        /// <param name="delay">The delay in milliseconds</param>
        /// <param name="sendSensorUpdate">Send the update</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int power, int delay, bool sendSensorUpdate)
        {
            // Calibration4 holds the delay, clamped to 0..30000 ms.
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

            // Calibration3 holds the power option; any value outside 0..3 leaves it unchanged, but
            // the dirty flag is still set.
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
        /// This is an obsolete method of setting the calibration
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="actualValue">The actual value</param>
        /// <param name="lastSensorReading">The last reading the sensor sent before the edit</param>
        /// <param name="sendSensorUpdate">Send the update</param>
        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, Double actualValue, Double lastSensorReading, bool sendSensorUpdate)
        {
            // Casting truncates here, unlike Calibration1Value, which rounds, so results can
            // differ by one unit.
            int obsSense = (int)(lastSensorReading * 1000);
            int obsActual = (int)(actualValue * 1000);
            if (obsSense > 0 && obsActual > 0)
            {
                sens.Calibration1 = (obsActual * sens.Calibration1) / obsSense;
                // A successful calibration clears the pending profile flag and marks only
                // ProfileConfig2; if either reading is not positive, nothing changes.
                sens.ProfileConfigDirty = false;
                sens.ProfileConfig2Dirty = sendSensorUpdate;
            }
        }

        /// <summary>
        /// Resets the configuration on the sensor based on what's given
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="heartBeat">The hearbeat</param>
        /// <param name="awareStateHeartBeat">The aware state heartbeat</param>
        /// <param name="assessmentsPerHeartBeat">The assessments per heartbeat</param>
        /// <param name="minimumThreshold">The minimum threshold</param>
        /// <param name="maximumThreshold">The maximum threshold</param>
        /// <param name="Hysteresis">The hysteresis</param>
        /// <param name="failedTransmissionsBeforeLinkMode">The failed transmissions before link mode</param>
        /// <param name="powerOptions">The power options</param>
        /// <param name="delayInMilliseconds">The delay</param>
        public static void SensorEdit(BaseApplication.ISensor sens, Double? heartBeat, Double? awareStateHeartBeat, int? assessmentsPerHeartBeat, Double? minimumThreshold, Double? maximumThreshold, Double? Hysteresis, int? failedTransmissionsBeforeLinkMode, int? powerOptions, int? delayInMilliseconds)
        {
            // Throws if FirmwareVersion is not a parseable version string; if the platform is
            // GEN2, the threshold bounds come from these defaults.
            Dictionary<String, Object> retDict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool genConfDirty = false;
            bool genConf2Dirty = false;
            bool profConfDirty = false;
            bool profConf2Dirty = false;

            if (heartBeat != null)
            {
                // Both intervals are clamped to 0.017..720 (60*12) in the same unit as
                // ReportInterval.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > (60.0 * 12.0))
                    heartBeat = (60 * 12);
                // When both intervals are given, the aware value is lowered here and clamped again
                // below against the final heartbeat.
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
                genConfDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > (60.0 * 12.0))
                    awareStateHeartBeat = (60 * 12);
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    // When only the aware interval is given, it is capped by the heartbeat the
                    // sensor already stores.
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                genConfDirty = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                // The fallback key is never read because the value is non-null in this branch.
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(retDict["DefaultMeasurementsPerTransmission"]);
                profConfDirty = true;
            }

            if (minimumThreshold != null)
            {
                // Volts are converted to millivolts with rounding and then clamped to the default
                // bounds of 0..11000.
                Int64 newMinT = Convert.ToInt64(minimumThreshold * 1000);
                if (newMinT < Convert.ToInt64(retDict["DefaultMinimumThreshold"])) newMinT = Convert.ToInt64(retDict["DefaultMinimumThreshold"]);
                if (newMinT > Convert.ToInt64(retDict["DefaultMaximumThreshold"])) newMinT = Convert.ToInt64(retDict["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = newMinT ;
                profConfDirty = true;
            }

            if (maximumThreshold != null)
            {
                Int64 newMaxT = Convert.ToInt64(maximumThreshold * 1000);
                if (newMaxT < Convert.ToInt64(retDict["DefaultMinimumThreshold"])) newMaxT = Convert.ToInt64(retDict["DefaultMinimumThreshold"]);
                if (newMaxT > Convert.ToInt64(retDict["DefaultMaximumThreshold"])) newMaxT = Convert.ToInt64(retDict["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = newMaxT;
                // The maximum is lifted to the minimum, including a minimum stored earlier that
                // was not edited in this call.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profConfDirty = true;
            }

            if (Hysteresis != null)
            {
                if (Hysteresis < 0.0)
                    Hysteresis = 0.0;
                // Hysteresis is capped at 5 V here but at 3 V in UpdateSensorProfileConfig1.
                if (Hysteresis > 5)
                    Hysteresis = 5;

                long newHyst = Convert.ToInt64(Hysteresis * 1000);
                sens.Hysteresis = newHyst;
                profConfDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                genConf2Dirty = true;
            }

            if (powerOptions != null)
            {
                // After clamping, the branches below cover every value, so the dirty flag is
                // always set.
                if (powerOptions < 0) powerOptions = 0;
                if (powerOptions > 3) powerOptions = 3;

                if (powerOptions == 0)
                {
                    sens.Calibration3 = 0;
                    profConf2Dirty = true;
                }
                else if (powerOptions == 1)
                {
                    sens.Calibration3 = 1;
                    profConf2Dirty = true;
                }
                else if (powerOptions == 2)
                {
                    sens.Calibration3 = 2;
                    profConf2Dirty = true;
                }
                else if (powerOptions == 3)
                {
                    sens.Calibration3 = 3;
                    profConf2Dirty = true;
                }
               
            }

            if (delayInMilliseconds != null)
            {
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
                    // The ?? fallback cannot be reached because the value is non-null in this
                    // branch.
                    sens.Calibration4 = delayInMilliseconds ?? Convert.ToInt64(retDict["DefaultDefaultCalibration4"]);
                }

                profConf2Dirty = true;
            }

            // Each flag is overwritten, so a setting group left unchanged in this call is marked
            // clean even if it was dirty before.
            sens.GeneralConfigDirty = genConfDirty;
            sens.GeneralConfig2Dirty = genConf2Dirty;
            sens.ProfileConfigDirty = profConfDirty;
            sens.ProfileConfig2Dirty = profConf2Dirty;
        }

        /// <summary>
        /// Gets the minimum threshold for the sensor.  Perserves current behavior for sensors with firmwares that
        /// don't support an extra decimal place.
        /// </summary>
        /// <param name="sensor">The sensor</param>
        public static Int64 GetMinimumThreshold(BaseApplication.Sensor sensor)
        {
            // Integer division drops the millivolt part, so 2500 returns 2.
            return sensor.MinimumThreshold / 1000;
        }

        /// <summary>
        /// Gets the maximum threshold for the sensor.  Perserves current behavior for sensors with firmwares that
        /// don't support an extra decimal place.
        /// </summary>
        /// <param name="sensor">The sensor</param>
        public static Int64 GetMaximumThreshold(BaseApplication.Sensor sensor)
        {
            return sensor.MaximumThreshold / 1000;
        }

        /// <summary>
        /// Gets the hysteresis for the sensor.  Perserves current behavior for sensors with firmwares that
        /// don't support an extra decimal place.
        /// </summary>
        /// <param name="sensor">The sensor</param>
        public static Int64 GetHysteresis(BaseApplication.Sensor sensor)
        {
            return sensor.Hysteresis / 1000;
        }

        /// <summary>
        /// Gets the power option of the sensor.
        /// </summary>
        /// <param name="sensor">The sensor</param>
        public static Int64 GetPowerOption(BaseApplication.Sensor sensor)
        {
            return sensor.Calibration3;
        }

        /// <summary>
        /// Gets the delay in milliseconds for the sensor.
        /// </summary>
        /// <param name="sensor">The sensor</param>
        public static Int64 GetDelayInMilliseconds(BaseApplication.Sensor sensor)
        {
            return sensor.Calibration4;
        }
    }
}
