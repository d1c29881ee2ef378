/*
 * Decodes duct temperature readings and edits a duct temperature sensor's stored settings. Create
 * turns the first two payload bytes into degrees Celsius. GetDefaults supplies per-platform
 * threshold and calibration defaults, which SensorEdit loads before it applies edits. The Update
 * methods and SensorEdit write ReportInterval, ActiveStateInterval, thresholds, hysteresis and
 * recovery onto the sensor, clamp most of them into fixed ranges, and set the dirty flags that
 * mark which config groups changed. Thresholds and hysteresis are kept as whole tenths of a degree
 * Celsius, so 25.3°C is stored as 253.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    /// <summary>
    /// Reuses the Temp value and frame calibration of TemperatureBase. Create and GetDefaults are
    /// static and declared new, so calls made through TemperatureBase still reach the base
    /// versions.
    /// </summary>
    public class DuctTemperatureBase : TemperatureBase
    {
        public static long BelvadorApplicationID => 84; public static eApplicationProfileType ProfileType => eApplicationProfileType.Interval;

        public DuctTemperatureBase() : base() { }

        /// <summary>
        /// A new list is built on every read, so it always reflects the current Temp.
        /// </summary>
        public override List<Datum> Data => new List<Datum> { 
			new Datum("Duct Temperature", this.Temp)
		};

        /// <summary>
        /// Reads a signed 16-bit count of tenths of a degree in host byte order. On a little-endian
        /// host, bytes E8 03 give 1000 → 100.0 and bytes 38 FF give −200 → −20.0. rawData must hold
        /// at least two bytes, and state is not used.
        /// </summary>
        public new static DuctTemperatureBase Create(int state, byte[] rawData)
        {
            DuctTemperatureBase frame = new DuctTemperatureBase();
            frame.Temp = System.Convert.ToDouble(System.BitConverter.ToInt16(rawData, 0)) / 10.0;
            return frame;
        }

        /// <summary>
        /// Delegates unchanged to the TemperatureBase frame builder.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            return TemperatureBase.CalibrateFrame(sensorID, temp);
        }

        public new static System.Collections.Generic.Dictionary<string, object> GetDefaults(System.Version version, string platform)
        {
            // Starts from the shared _ApplicationBase defaults and overwrites only the keys set
            // below.
            System.Collections.Generic.Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            // Thresholds are in tenths of a degree: −400 and 1250 are −40.0 and 125.0, the same
            // limits that SensorEdit clamps to.
            ret["DefaultMinimumThreshold"] = -400L;
            ret["DefaultMaximumThreshold"] = 1250L;
            // The platform match is case-insensitive and by substring, so "gen2-poe" passes both
            // tests; a null platform throws here.
            if (platform.ToUpper().Contains("GEN2"))
            {
                if (platform.ToUpper().Contains("POE"))
                {
                    ret["DefaultCalibration2"] = 106258L;
                }
                else
                {
                    ret["DefaultCalibration2"] = 100000L;
                }
                ret["DefaultCalibration1"] = 0L;
                ret["DefaultCalibration3"] = 3L;
            }
            else
            {
                // Non-GEN2 platforms get a fourth calibration entry that the GEN2 branch does not
                // set.
                ret["DefaultCalibration1"] = 0L;
                ret["DefaultCalibration2"] = 100000L;
                ret["DefaultCalibration3"] = 560000L;
                ret["DefaultCalibration4"] = 10000L;
            }
            return ret;
        }

        

        /// <summary>
        /// Used to edit a sensor's general config to the specified heartBeat.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            // ActiveStateInterval is pulled down so it never exceeds the new ReportInterval. For
            // example, a heartbeat of 5 with an active interval of 10 leaves both at 5.
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The flag is assigned rather than OR-ed, so passing false also clears a pending
            // general config flag.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to edit a sensor's general config to the specified values.
        /// </summary>
        [System.Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // Out-of-range link values are clamped rather than rejected: −3 becomes 0 and 300
            // becomes 250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to edit a sensor's general config2 to the specified values.
        /// </summary>
        [System.Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery is clamped into 0..10, so 15 becomes 10.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        public static double ToCelsius(double Fahrenheit)
        {
            // (32°F − 32) × 5/9 = 0°C
            return (((Fahrenheit) - 32) * (5D / 9));
        }

        public static double ToFahrenheit(double Celsius)
        {
            // (0°C × 9/5) + 32 = 32°F

            return (((Celsius) * (9D / 5)) + 32);
        }

        /// <summary>
        /// Used to edit a sensor's profile config to the specified values.
        /// </summary>
        /// <param name="isFahrenheit">false if the values are in Celsius, true if Fahrenheit</param>
        [System.Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isFahrenheit, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // Hysteresis is a temperature difference, so Fahrenheit input is only scaled by 5/9,
            // with no 32° offset: 9°F becomes 5°C and is stored as 50.
            if (isFahrenheit)   // Convert to Celsius if needed
                sens.Hysteresis = (long)(hysteresis * (5.0D / 9.0D) * 10.0);
            else
                sens.Hysteresis = (long)(hysteresis * 10.0);
            // Thresholds get the full conversion, and the cast truncates toward zero. 50°F →
            // 10.0°C → 100, and 33°F → 0.556°C → 5.56 → 5.
            sens.MinimumThreshold = isFahrenheit ? (long)(DuctTemperatureBase.ToCelsius(minimumThreshold) * 10.0) : (long)(minimumThreshold * 10.0);
            sens.MaximumThreshold = isFahrenheit ? (long)(DuctTemperatureBase.ToCelsius(maximumThreshold) * 10.0) : (long)(maximumThreshold * 10.0);
            sens.ProfileConfigDirty = sendSensorUpdate;
        }



        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            // A malformed FirmwareVersion string makes the Version constructor throw before any
            // sensor field is changed.
            System.Collections.Generic.Dictionary<string, object> defaultValues = DuctTemperatureBase.GetDefaults(new System.Version(sens.FirmwareVersion), sens.GenerationType);
            // A null argument leaves its field untouched, so callers pass only the settings they
            // change; each applied edit raises its group's flag.
            bool generalConfigDirty = false, generalConfig2Dirty = false, profileConfigDirty = false;

            

            // heartBeat is handled before awareStateHeartBeat, so the aware value below is
            // compared with the already clamped heartbeat. Both intervals are limited to
            // 0.017..720.
            if (heartBeat != null)
            {
                if (heartBeat < .017)
                {
                    heartBeat = .017;
                }
                else if (heartBeat > 720)
                {
                    heartBeat = 720;
                }

                // If both are given, the aware value is capped at the new heartbeat. If only a
                // heartbeat is given, the stored ActiveStateInterval is lowered instead. For
                // example, heartBeat 10 with awareStateHeartBeat 30 gives 10 for both.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
                
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < .017)
                {
                    awareStateHeartBeat = .017;
                }
                else if (awareStateHeartBeat > 720)
                {
                    awareStateHeartBeat = 720;
                }

                // Without a new heartbeat, the stored ReportInterval caps the aware value, keeping
                // ActiveStateInterval at or below ReportInterval.
                if (heartBeat != null)
                {
                    if (awareStateHeartBeat > heartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }

                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalConfigDirty = true;
                
            }

            if (assessmentsPerHeartBeat != null)
            {
                // The count is clamped into 1..250: 0 becomes 1 and 400 becomes 250.
                if (assessmentsPerHeartBeat < 1)
                {
                    assessmentsPerHeartBeat = 1;
                }
                else if (assessmentsPerHeartBeat > 250)
                {
                    assessmentsPerHeartBeat = 250;
                }

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? System.Convert.ToInt32(defaultValues["DefaultMeasurementsPerTransmission"]);
                generalConfigDirty = true;
                
            }

            // The minimum is applied before the maximum, so when both are given the maximum check
            // below compares against the new minimum.
            if (minimumThreshold != null)
            {
                double newMin = System.Convert.ToDouble(minimumThreshold);
                if (newMin < -40)
                    newMin = -40;

                if (newMin > 125)
                    newMin = 125;

                // Convert.ToInt64 rounds to nearest, with halves to even, rather than truncating.
                // An input of 130 clamps to 125 and is stored as 1250; −12.34 becomes −123.
                long newMinimum = System.Convert.ToInt64(newMin * 10);


                sens.MinimumThreshold = newMinimum;
                generalConfigDirty = true;
                
            }

            if (maximumThreshold != null)
            {

                double newMax = System.Convert.ToDouble(maximumThreshold);
                if (newMax < -40)
                    newMax = -40;

                if (newMax > 125)
                    newMax = 125;

                long newMaximum = System.Convert.ToInt64(newMax * 10);

                sens.MaximumThreshold = newMaximum;
                // Only the maximum is adjusted: a maximum below the current minimum is raised to
                // it, so a minimum of 300 with a maximum of 200 leaves both at 300.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                {
                    sens.MaximumThreshold = sens.MinimumThreshold;
                }

                generalConfigDirty = true;
                
            }

            // Hysteresis is clamped into 0..5 degrees and stored in tenths, so 2.5 becomes 25 and
            // 8 becomes 50.
            if (Hysteresis != null)
            {
                double newBuffer = System.Convert.ToDouble(Hysteresis);

                if (newBuffer < (0))
                {
                    newBuffer = (0);
                }
                else if (newBuffer > (5))
                {
                    newBuffer = (5);
                }

                long newHysteresis = System.Convert.ToInt64(newBuffer * 10);

                sens.Hysteresis = newHysteresis;
                generalConfigDirty = true;
                
            }

            // The recovery count is clamped into 0..10 and belongs to general config 2, not
            // general config.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                {
                    failedTransmissionsBeforeLinkMode = 0;
                }
                else if (failedTransmissionsBeforeLinkMode > 10)
                {
                    failedTransmissionsBeforeLinkMode = 10;
                }

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                generalConfig2Dirty = true;
                
            }


            // The flags are assigned, not OR-ed, so any group left false here clears a flag set by
            // an earlier unsent edit. ProfileConfigDirty always ends false in this method, because
            // every branch above marks general config or general config 2.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
        }
    }
}
