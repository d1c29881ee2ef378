/*
 * Decodes a voltage reading and manages the matching sensor settings, using hundredths as the
 * fixed-point scale. Create reads an unsigned raw value that Data exposes as Volts.
 * Calibration1Value and UpdateSensorCalibration derive a new Calibration1 from an observed and an
 * actual reading. The setters clamp values and mark the configuration groups that need resending.
 * Calibration3 carries a power option and Calibration4 a delay in milliseconds, and SensorEdit
 * clamps thresholds to the range set in GetDefaults.
 */
#region Using Directives

using System;

using System.Collections.Generic;

#endregion

namespace Belvador
{
	#region Classes

	public class ZeroToTwoHundredVoltsBase : _ApplicationBase
	{
		public static Int64 BelvadorApplicationID { get { return 113; } }
		public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
		#region Properties

		public double Volts { get; set; }

		/// <summary>
		/// Built anew on every read from the current Volts value.
		/// </summary>
		public override List<Datum> Data
		{
			get
			{
				return new List<Datum>
				{
					new Datum("Volts", Volts)
				};
			}
		}

		#endregion

		#region Methods

		/// <summary>
		/// Reads an unsigned 32-bit value from offset 0, so rawData needs at least four bytes;
		/// dividing by 100 turns a raw 12345 into 123.45 volts.
		/// </summary>
		public static ZeroToTwoHundredVoltsBase Create(int state, byte[] rawData)
		{
			var retval = new ZeroToTwoHundredVoltsBase();

			retval.Volts = Convert.ToDouble(BitConverter.ToUInt32(rawData, 0)) / 100.0;

			return retval;
		}
        /// <summary>
        /// The threshold keys set the range SensorEdit clamps to: 0 to 20000 hundredths, that is 0
        /// to 200.00 volts.
        /// </summary>
        public static Dictionary<String, Object> GetDefaults(Version version, string platform)
        {
            var retval = _ApplicationBase.GetDefaults(version, platform);
            retval["DefaultMinimumThreshold"] = 0L;
            retval["DefaultMaximumThreshold"] = 20000L;
            retval["DefaultCalibration1"] = 32500L;
            retval["DefaultCalibration2"] = 3L;
            retval["DefaultCalibration3"] = 0L;
            retval["DefaultCalibration4"] = Convert.ToInt64(0);
            return retval;
        }
		/// <summary>
		/// Scales the calibration by actual over observed, with both converted to hundredths by
		/// rounding. If either is zero or less after conversion, currentCalibration1 is returned
		/// unchanged.
		/// </summary>
		public static Int64 Calibration1Value(Int64 sensorID, Int64 currentCalibration1, double observed, double actual, bool isWifi)
		{
			// Convert the values to ints
			Int32 observedInt = Convert.ToInt32((observed * 100.0));
			Int32 actualInt = Convert.ToInt32((actual * 100.0));

			// Make sure the values are valid
			if (observedInt > 0 && actualInt > 0)
			{
				// Check if this is a station or a wifi gateway
                if (isWifi)
				{
					// Calculate currentCalibration1 which is needed to calculate the new calibration
					Int32 currentCalibration = Convert.ToInt32(((Int64)observedInt * 1000000 / currentCalibration1));

					// Calculate the new calibration
                    currentCalibration1 = (Int64)actualInt * 1000000 / currentCalibration;

				}
                else
                {
                    // Station calibration
                    currentCalibration1 = (actualInt * currentCalibration1) / observedInt;
                    
                }
			}
			// Worked example: observed 100.00 and actual 105.00 give 10000 and 10500. With
			// currentCalibration1 32500 the station branch returns 10500 × 32500 / 10000 = 34125.
			// The Wi-Fi branch first gets 10000 × 1000000 / 32500 = 307692, then 10500 × 1000000 /
			// 307692 = 34125, so integer division makes the two agree here.
			return currentCalibration1;
		}
		/// <summary>
		/// Same rule as the air speed version: heartBeat is not clamped, and the active interval is
		/// pulled down to it; false for sendSensorUpdate clears GeneralConfigDirty.
		/// </summary>
		public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			if(sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			sens.ActiveStateInterval = activeStateInterval;
			if(sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;
			// Clamped to 0 to 250 before it is stored.
			if(transmitIntervalLink < 0)
				transmitIntervalLink = 0;
			else if(transmitIntervalLink > 250)
				transmitIntervalLink = 250;
			sens.TransmitIntervalLink = transmitIntervalLink;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
		{
			// Clamped to 0 to 10 before it is stored as Recovery.
			if(recovery < 0)
				recovery = 0;
			if(recovery > 10)
				recovery = 10;
			sens.Recovery = recovery;
			sens.GeneralConfig2Dirty = sendSensorUpdate;
		}

        /// <summary>
        /// Hysteresis is clamped to 0 to 3 and the thresholds to 0 to 200, then stored in
        /// hundredths, the scale used by SensorEdit and the getters.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
		{
			sens.MeasurementsPerTransmission = measurementsPerTransmission;
			if(hysteresis < 0)
				hysteresis = 0;
			if(hysteresis > 3)
				hysteresis = 3;
			sens.Hysteresis = (long)(hysteresis * 100);
			if(minimumThreshold < 0)
				minimumThreshold = 0;
			if(minimumThreshold > 200)
				minimumThreshold = 200;
			sens.MinimumThreshold = (long)(minimumThreshold * 100);
			if(maximumThreshold < 0)
				maximumThreshold = 0;
			if(maximumThreshold > 200)
				maximumThreshold = 200;
			// The maximum is compared against the already clamped minimum, so a minimum of 150 and
			// a maximum of 90 both store 15000.
			if(maximumThreshold < minimumThreshold)
				maximumThreshold = minimumThreshold;
			sens.MaximumThreshold = (long)(maximumThreshold * 100);
			sens.ProfileConfigDirty = sendSensorUpdate;
		}

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int power, int delay, bool sendSensorUpdate)
        {
            // Delay is clamped to 0 to 30000 and stored unscaled in Calibration4.
            if (delay < 0)
            {
                sens.Calibration4 = (Int64)0;
            }

            else if (delay > 30000)
            {
                sens.Calibration4 = (Int64)30000;

            }
            else
            {
                sens.Calibration4 = delay;
            }

            // Only power values 0 to 3 are stored in Calibration3, and any other value leaves the
            // existing Calibration3 as it was; SensorEdit instead clamps to 0 to 2.
            if (power == 0)
            {
                sens.Calibration3 = (Int64)0;
            }
            else if (power == 1)
            {
                sens.Calibration3 = (Int64)1;
            }
            else if (power == 2)
            {
                sens.Calibration3 = (Int64)2;

            }
            else if (power == 3)
            {
                sens.Calibration3 = (Int64)3;
            }
            
            // Set whether or not Calibration3 changed.
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Applies the station formula from Calibration1Value to the sensor directly. Unlike that
        /// method, the readings are truncated by the casts rather than rounded, so 100.009 becomes
        /// 10000. With a reading of zero or less nothing changes, including the dirty flags.
        /// </summary>
        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualValue, double lastSensorReading, bool sendSensorUpdate)
        {           
            // Convert the values to ints
            Int32 observedInt = (int)(lastSensorReading * 100);
            Int32 actualInt = (int)(actualValue * 100);

            // Make sure the values are valid
            if (observedInt > 0 && actualInt > 0)
            {
                // Station calibration
                sens.Calibration1 = (actualInt * sens.Calibration1) / observedInt;

                // On success ProfileConfigDirty is cleared and the new calibration is flagged
                // through ProfileConfig2Dirty.
                sens.ProfileConfigDirty = false;
                sens.ProfileConfig2Dirty = sendSensorUpdate;
            }
        }

        /// <summary>
        /// Same pattern as the air speed SensorEdit: only non-null arguments are applied, and all
        /// four dirty flags are overwritten at the end, so groups left untouched are reset to
        /// false. Here the thresholds are set independently and use hundredths.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode, int? powerOptions, int? delayInMilliseconds)
        {
            // dgConfig is read both for the ?? fallbacks and for the threshold limits below.
            Dictionary<String, Object> dgConfig = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            var GeneralConfigDirty = false;
            var GeneralConfig2Dirty = false;
            var ProfileConfigDirty = false;
            var ProfileConfig2Dirty = false;

            // The heartbeat and aware state intervals follow the same clamping and capping as the
            // air speed version, which keeps ActiveStateInterval no larger than ReportInterval.
            if (heartBeat != null)
            {
                if (heartBeat < _ApplicationBase.DefaultReportIntervalMinimum)
                    heartBeat = _ApplicationBase.DefaultReportIntervalMinimum;
                if (heartBeat > _ApplicationBase.DefaultReportIntervalMaximum)
                    heartBeat = _ApplicationBase.DefaultReportIntervalMaximum;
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
                GeneralConfigDirty = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < _ApplicationBase.DefaultReportIntervalMinimum)
                    awareStateHeartBeat = _ApplicationBase.DefaultReportIntervalMinimum;
                if (awareStateHeartBeat > _ApplicationBase.DefaultReportIntervalMaximum)
                    awareStateHeartBeat = _ApplicationBase.DefaultReportIntervalMaximum;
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

                GeneralConfigDirty = true;
            }
            // Clamped to 1 to 250 measurements per report.
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(dgConfig["DefaultMeasurementsPerTransmission"]);
                ProfileConfigDirty = true;
            }
            // Rounded to hundredths and clamped to the default threshold keys from GetDefaults, so
            // 250.0 becomes 20000 and -3 becomes 0. Setting only the minimum never adjusts the
            // stored maximum.
            if (minimumThreshold != null)
            {
                Int64 newMinimumThreshold = Convert.ToInt64((minimumThreshold * 100.0));
                if (newMinimumThreshold < Convert.ToInt64(dgConfig["DefaultMinimumThreshold"]))
                    newMinimumThreshold = Convert.ToInt64(dgConfig["DefaultMinimumThreshold"]);
                if (newMinimumThreshold > Convert.ToInt64(dgConfig["DefaultMaximumThreshold"]))
                    newMinimumThreshold = Convert.ToInt64(dgConfig["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = newMinimumThreshold;
                ProfileConfigDirty = true;
            }
            if (maximumThreshold != null)
            {
                Int64 newMaximumThreshold = Convert.ToInt64((maximumThreshold * 100.0));

                if (newMaximumThreshold < Convert.ToInt64(dgConfig["DefaultMinimumThreshold"]))
                    newMaximumThreshold = Convert.ToInt64(dgConfig["DefaultMinimumThreshold"]);
                if (newMaximumThreshold > Convert.ToInt64(dgConfig["DefaultMaximumThreshold"]))
                    newMaximumThreshold = Convert.ToInt64(dgConfig["DefaultMaximumThreshold"]);

                // The rule that the maximum is not below the minimum runs only here, against
                // whatever MinimumThreshold the sensor now holds, whether it was just set above or
                // left from before.
                sens.MaximumThreshold = newMaximumThreshold;
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                ProfileConfigDirty = true;
            }
            // Clamped to 0 to 100 and stored in hundredths, so at most 10000; 1.5 becomes 150.
            if (Hysteresis != null)
            {
                if (Hysteresis < 0.0)
                    Hysteresis = 0.0;
                if (Hysteresis > 100.0)
                    Hysteresis = 100.0;
                Int64 newHysteresis = Convert.ToInt64((Hysteresis * 100.0));
                sens.Hysteresis = newHysteresis;
                ProfileConfigDirty = true;

            }

            // Clamped to 0 to 10 and stored as Recovery in the GeneralConfig2 group.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                GeneralConfig2Dirty = true;
            }

            // Clamped to 0 to 2 first, so every value reaches one of the three cases, which stores
            // the same number in Calibration3.
            if (powerOptions != null)
            {
                if (powerOptions < 0)
                    powerOptions = 0;
                if (powerOptions > 2)
                    powerOptions = 2;
                switch (powerOptions)
                {
                    case 0:
                        sens.Calibration3 = (Int64)0;
                        ProfileConfig2Dirty = true;
                        break;
                    case 1:
                        sens.Calibration3 = (Int64)1;
                        ProfileConfig2Dirty = true;
                        break;
                    case 2:
                        sens.Calibration3 = (Int64)2;
                        ProfileConfig2Dirty = true;
                        break;
                }

            }

            // Out-of-range delays are replaced by the nearest bound, 0 or 30000, and values in
            // range are stored unscaled in Calibration4.
            if (delayInMilliseconds != null)
            {
                if (delayInMilliseconds < 0)
                    sens.Calibration4 = (Int64)0;
                else if (delayInMilliseconds > 30000)
                    sens.Calibration4 = (Int64)30000;
                else
                    sens.Calibration4 = delayInMilliseconds ?? Convert.ToInt64(dgConfig["DefaultDefaultCalibration4"]);
                ProfileConfig2Dirty = true;
            }
            sens.GeneralConfigDirty = GeneralConfigDirty;
            sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
            sens.ProfileConfigDirty = ProfileConfigDirty;
            sens.ProfileConfig2Dirty = ProfileConfig2Dirty;
        }

        /// <summary>
        /// Truncating division: a stored 12345 returns 123, dropping the hundredths.
        /// </summary>
        public static Int64 GetMinimumThreshold(BaseApplication.Sensor sensor)
        {
            return sensor.MinimumThreshold / 100;
        }

        public static Int64 GetMaximumThreshold(BaseApplication.Sensor sensor)
        {
            return sensor.MaximumThreshold / 100;
        }

        /// <summary>
        /// Same scale as the thresholds: a stored 150 returns 1.
        /// </summary>
        public static Int64 GetHysteresis(BaseApplication.Sensor sensor)
        {
            return sensor.Hysteresis / 100;
        }
        
        /// <summary>
        /// Returned as stored, with no scaling; SensorEdit keeps it within 0 to 2.
        /// </summary>
        public static Int64 GetPowerOption(BaseApplication.Sensor sensor)
        {
            return sensor.Calibration3;
        }

        /// <summary>
        /// Returned unscaled, as the value SensorEdit or UpdateSensorProfileConfig2 clamped to 0 to
        /// 30000.
        /// </summary>
        public static Int64 GetDelayInMilliseconds(BaseApplication.Sensor sensor)
        {
            return sensor.Calibration4;
        }
		#endregion
	}

	#endregion
}
