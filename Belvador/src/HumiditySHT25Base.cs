/*
 * Turns stored readings from a combined temperature and humidity sensor into named values. It also
 * converts user settings into the packed integers that the sensor configuration holds. Create
 * decodes one record, and Data exposes the two values as Humidity and Temperature. The
 * calibration, threshold and hysteresis setters scale by 100, clamp and mark a configuration group
 * dirty, while the matching getters divide back. SensorEdit and the obsolete Update methods take
 * their threshold limits from GetDefaults, so changing those defaults changes how every threshold
 * is clamped.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    public class HumiditySHT25Base : _ApplicationBase
    {
        #region Base Members

        #region Properties

        public static long BelvadorApplicationID { get { return (long)43; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        #endregion

        #region Public Members

        public double Hum { get; set; }
        public double Temperature { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("Humidity", Hum), new Datum("Temperature", Temperature) };

            }
        }

        #endregion

        #region Constructors

        #endregion

        #region Static Methods

        public static HumiditySHT25Base Create(int state, byte[] rawData)
        {
            //state is the current state of the sensor + a flag for a sensor value error
            //rawData is the data point(s) (converted to a byte[]) taken from the BelvadorData table            
            HumiditySHT25Base inst = new HumiditySHT25Base();

            // Any bit in the upper nibble of the low byte of state marks a sensor error, and the
            // lower nibble is ignored here: state 0x03 decodes normally, while 0x13 takes the
            // error branch.
            bool SensorError = ((state & 0xF0) != 0);
            if (!SensorError)
            {
                // Bytes 0-1 and 2-3 are signed 16-bit values in hundredths, read in the machine's
                // byte order (little-endian on common hardware). Bytes C4 09 give 2500, so 25.00,
                // and bytes 88 13 give 5000, so 50.00. rawData needs at least four bytes.
                inst.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 100;
                inst.Hum = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 100;
            }
            else
            {
                // On error both readings are replaced by fixed values, 0.0 for temperature and
                // -100.00 for humidity, instead of being decoded.
                inst.Temperature = 0.0;
                inst.Hum = -100.00;
            }
            return inst;
        }

        /// <summary>
        /// Clamps the offset to -50..50, then stores it in hundredths, truncating toward zero:
        /// 1.237 becomes 123, which GetTempCalibration reads back as 1.23.
        /// </summary>
        public static void SetTempCalibration(Sensor sensor, double tempVal)
        {
            //Assign Calibration values for sensor here
            if (tempVal < -50.0)
                tempVal = -50.0;
            if (tempVal > 50.0)
                tempVal = 50.0;

            sensor.Calibration1 = (long)(tempVal * 100);
            // Marks the second profile configuration group as changed, while the threshold setters
            // mark the first.
            sensor.ProfileConfig2Dirty = true;
        }
        public static double GetTempCalibration(Sensor sensor)
        {
            //Retreive Calibration values for sensor here
            double tempVal = (double)sensor.Calibration1 / 100.0;
            return tempVal;
        }

        /// <summary>
        /// Uses the same scaling and -50..50 range as the temperature offset, but stores the result
        /// in Calibration2.
        /// </summary>
        public static void SetHumidityCalibration(Sensor sensor, double humidityVal)
        {
            //Assign Calibration values for sensor here
            if (humidityVal < -50.0)
                humidityVal = -50.0;
            if (humidityVal > 50.0)
                humidityVal = 50.0;

            sensor.Calibration2 = (long)(humidityVal * 100);
            sensor.ProfileConfig2Dirty = true;
        }
        public static double GetHumidityCalibration(Sensor sensor)
        {
            //Retreive Calibration values for sensor here
            double tempVal = (double)sensor.Calibration2 / 100.0;
            return tempVal;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
            // Thresholds are packed with the value in hundredths in the upper bits and a fixed low
            // 16-bit part. The minimum limit 65536 - 5000 = 60536 has upper part 0 and low part
            // 60536. The maximum limit 65536 * 10000 + 15000 has upper part 10000 (100.00) and low
            // part 15000.
            dict["DefaultMinimumThreshold"] = (long)65536 - 5000;
            dict["DefaultMaximumThreshold"] = (long)65536 * 10000 + 15000;
            if (HumiditySHT25Base.UseInternalCalibration(version, platform))
            {
                // Applied only when UseInternalCalibration is true; otherwise both calibration
                // defaults keep their base values.
                dict["DefaultCalibration1"] = (long)65536 * 65535;
                dict["DefaultCalibration2"] = (long)65536 * 65535;
            }
            return dict;
        }

        /// <summary>
        /// True for firmware newer than 14.26.17.6. Regardless of firmware, and also when the
        /// version is null, it is true for the GEN2POE and GEN2LTE platforms, which are compared
        /// case-insensitively.
        /// </summary>
        public static bool UseInternalCalibration(Version firmwareVersion, string platform)
        {
            if (firmwareVersion != null && firmwareVersion > new Version("14.26.17.6"))
            {
                return true;
            }
            else if (platform.ToUpper() == "GEN2POE" || platform.ToUpper() == "GEN2LTE")
            {
                return true;
            }
            return false;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // Keeps ActiveStateInterval no longer than ReportInterval; an active interval that is
            // already shorter is left as it is.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // Assigned rather than OR-ed, so passing false clears a general configuration update
            // that was already pending.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate) //Eliminates "magic numbers" in GUI code base and validates field valules against appropriate ranges for the sensor.
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // Clamped to 0..250 before storing, while Recovery in UpdateSensorGeneralConfig2 uses
            // 0..10.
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
            if (recovery < 0)   //Lower limit is zero.
                recovery = 0;
            if (recovery > 10)  //Upper limit is 10
                recovery = 10;

            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate) //Eliminates "magic numbers" in GUI code base and validates field valules against appropriate end device and threshold ranges within the sensor.
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
            // Hysteresis is not range-limited here: 0.5 becomes 50 << 16 = 3,276,800.
            sens.Hysteresis = (int)(hysteresis * 100) << 16;

            // Packs the minimum as hundredths shifted into the upper bits plus 60536. For example,
            // 20.5 gives 2050 << 16 = 134,348,800, and then 134,409,336. Any negative input lands
            // below 60536 and is clamped up to it.
            sens.MinimumThreshold = (int)(minimumThreshold * 100) << 16;
            sens.MinimumThreshold = sens.MinimumThreshold + 60536;
            if (sens.MinimumThreshold < minimumLimit)
                sens.MinimumThreshold = minimumLimit;
            if (sens.MinimumThreshold > maximumLimit)
                sens.MinimumThreshold = maximumLimit;

            // Uses the same packing with low part 15000: 80 gives 8000 << 16 = 524,288,000, then
            // 524,303,000, which is inside the limits.
            sens.MaximumThreshold = (int)(maximumThreshold * 100) << 16;
            sens.MaximumThreshold = sens.MaximumThreshold + 15000;
            if (sens.MaximumThreshold < minimumLimit)
                sens.MaximumThreshold = minimumLimit;
            if (sens.MaximumThreshold > maximumLimit)
                sens.MaximumThreshold = maximumLimit;

            // After both clamps the maximum is raised to the minimum where needed, so the stored
            // pair ends ordered.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// A null argument leaves that setting untouched. Each given value is clamped, packed as in
        /// UpdateSensorProfileConfig1, and marks its configuration group.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> dict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool GeneralConfigDirty = false;
            bool GeneralConfig2Dirty = false;
            bool ProfileConfigDirty = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017..720. The aware interval, whether passed in or
                // already stored, is then capped at it.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval) sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                GeneralConfigDirty = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                }
                else
                {
                    // With no new heartbeat, the stored ReportInterval is the cap, so an aware
                    // interval of 30 against a stored heartbeat of 10 becomes 10.
                    if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                GeneralConfigDirty = true;
            }
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(dict["DefaultMeasurementsPerTransmission"]);
                ProfileConfigDirty = true;
            }
            if (minimumThreshold != null)
            {
                // Convert.ToInt32 rounds to the nearest hundredth (ties to even), where the
                // obsolete method truncates. The minimum is checked against the default limits but
                // not against the stored maximum.
                long minThreshold = Convert.ToInt32(minimumThreshold * 100) << 16;
                minThreshold = minThreshold + 60536;
                if (minThreshold < Convert.ToInt64(dict["DefaultMinimumThreshold"]))
                    minThreshold = Convert.ToInt64(dict["DefaultMinimumThreshold"]);
                if (minThreshold > Convert.ToInt64(dict["DefaultMaximumThreshold"]))
                    minThreshold = Convert.ToInt64(dict["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = minThreshold;
                ProfileConfigDirty = true;
            }
            if (maximumThreshold != null)
            {
                long maxThreshold = Convert.ToInt32(maximumThreshold * 100) << 16;
                maxThreshold = maxThreshold + 15000;
                if (maxThreshold < Convert.ToInt64(dict["DefaultMinimumThreshold"]))
                    maxThreshold = Convert.ToInt64(dict["DefaultMinimumThreshold"]);
                if (maxThreshold > Convert.ToInt64(dict["DefaultMaximumThreshold"]))
                    maxThreshold = Convert.ToInt64(dict["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = maxThreshold;
                // Only this branch enforces ordering, comparing against whichever minimum is
                // stored once the branch above has run.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                ProfileConfigDirty = true;
            }
            if (Hysteresis != null)
            {
                // Limited to 0..5 before packing, so 5 gives 500 << 16 = 32,768,000.
                if (Hysteresis < 0) Hysteresis = 0;
                if (Hysteresis > 5) Hysteresis = 5;
                long Hysteresisv = Convert.ToInt32(Hysteresis * 100) << 16;
                sens.Hysteresis = Hysteresisv;
                ProfileConfigDirty = true;

            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                GeneralConfig2Dirty = true;
            }

            // Assigned rather than OR-ed, so a group not touched in this call has its pending flag
            // cleared.
            sens.GeneralConfigDirty = GeneralConfigDirty;
            sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
            sens.ProfileConfigDirty = ProfileConfigDirty;
        }

        public static long GetMinimumThreshold(Sensor sensor)
        {
            // Reverses only the upper part. The shift drops the fixed low 16 bits and integer
            // division drops the fraction, so 134,409,336 gives 2050 and then 20.
            return (sensor.MinimumThreshold >> 16) / 100;
        }

        public static long GetMaximumThreshold(Sensor sensor)
        {
            return (sensor.MaximumThreshold >> 16) / 100;
        }

        public static long GetHysteresis(Sensor sensor)
        {
            // Decodes hysteresis the same way: 32,768,000 gives 500, then 5.
            return (sensor.Hysteresis >> 16) / 100;
        }

        #endregion

        #endregion Base Members
    }
}
