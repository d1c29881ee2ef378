using System;
using System.Collections.Generic;

namespace Belvador{
	public class Gas_COBase : _ApplicationBase{
		public static long BelvadorApplicationID { get { return 34; } }

		public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

		public double Temp { get; set; }

		public int PPM { get; set; }

		public int PPM_TWA { get; set; }

		/// <summary>
		/// Builds a new list on every read, in the fixed order Temperature, PPM, PPM_TWA.
		/// </summary>
		public override List<Datum> Data { get { return new List<Datum> { new Datum("Temperature", Temp),new Datum("PPM", PPM),new Datum("PPM_TWA", PPM_TWA) };} }

		/// <param name="state">integer value corresponding to the application state the sensor was in when the message was sent</param>
		/// <param name="rawData">byte array holding the data within the application frame received from the sensor</param>
		public static Gas_COBase Create(int state, byte[] rawData)
		{
			Gas_COBase returnSensor = new Gas_COBase();
			// Temperature is a signed little-endian 16-bit value in tenths of a degree, so the
			// bytes 0xEB 0x00 give 235, which is 23.5. rawData must hold at least 6 bytes or
			// BitConverter throws.
			returnSensor.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)/10.0);
			// PPM and PPM_TWA are unsigned 16-bit values at offsets 2 and 4, so they are never
			// negative.
			returnSensor.PPM = BitConverter.ToUInt16(rawData, 2);
		    returnSensor.PPM_TWA = BitConverter.ToUInt16(rawData, 4);
			return returnSensor;
		}

		/// <summary>
		/// Get default values to be applied to a specific sensor
		/// </summary>
		/// <param name="version">Updated for versions which change default values</param>
		/// <param name="platform">Updated for platforms which change default values</param>
		/// <returns>Dictionary of defaults</returns>
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			// Starts from the shared defaults and overrides only the keys below, so any other key
			// keeps the base value.
			var returnDic = _ApplicationBase.GetDefaults(version, platform);
			returnDic["DefaultTransmitOffset"] = (int)7;
			returnDic["DefaultHysteresis"] = (long)0;
			returnDic["DefaultMinimumThreshold"] = (long)0xF9C00000;
			returnDic["DefaultMaximumThreshold"] = (long)0x1F401932;
			returnDic["DefaultCalibration1"] = (long)0x13882710;
			returnDic["DefaultCalibration2"] = (long)0x3A980118;
			returnDic["DefaultCalibration3"] = (long)20;
			returnDic["DefaultCalibration4"] = (long)0x2B212214;
			return returnDic;
		}

		/// <summary>
		/// Updates a sensor with a different heart beat and optionally sends a command to the sensor to update it.
		/// </summary>
		/// <param name="sens">Sensor to be updated</param>
		/// <param name="heartBeat">Heart beat setting to change the sensor to.</param>
		/// <param name="sendSensorUpdate">Flags the system to update the senor the next time it comes online.</param>
		public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			// The aware-state interval is kept no longer than the heartbeat. Lowering the
			// heartbeat can pull it down, but raising the heartbeat never raises it back.
			if (sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;
			// This assigns the flag rather than OR-ing it in, so passing false clears a pending
			// general config update.
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

		/// <summary>
		/// Creates a command frame to update the sensors temperature calibaration.
		/// </summary>
		/// <param name="sensorID">Sensor ID to be updated.</param>
		/// <param name="temp">Temperature to set the calibration to in the current temperature scale.</param>
		/// <returns>Byte array representing a command frame.</returns>
		public static byte[] CalibrationFrameTemperature(long sensorID, double temp)
		{
			int iFieldLen = 8;
			byte[] arrFrame = new byte[iFieldLen];

			arrFrame[0] = 116; //Command Code
			// Only the low 4 bytes of the 8-byte long are copied. On a little-endian host these
			// are the least significant bytes, so an ID above uint.MaxValue loses its upper bits.
			Array.Copy(BitConverter.GetBytes(sensorID), 0, arrFrame, 1, 4); //Sensor ID
			arrFrame[5] = 0x03; //Calibration Type 
			// The temperature is sent in tenths, so 23.5 becomes 235. Convert.ToUInt16 rounds to
			// the nearest even number on a tie and throws OverflowException for a negative result
			// or one above 65535, so a calibration below zero cannot be framed here.
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(temp * 10)), 0, arrFrame, 6, 2);

			return arrFrame;
		}


		/// <summary>
		/// Creates a command frame to perform a zero calibration on the sensor.
		/// </summary>
		/// <param name="sensorID">Sensor ID to be updated.</param>
		/// <returns>Byte array representing a command frame.</returns>
		public static byte[] CalibrationFrameZero(long sensorID)
		{
			int iFieldLen = 18;
			byte[] arrFrame = new byte[iFieldLen];

			arrFrame[0] = 116; //Command Code
			Array.Copy(BitConverter.GetBytes(sensorID), 0, arrFrame, 1, 4); //Sensor ID
			arrFrame[5] = 0x04; //Calibration Type 
			// The zero calibration sends a target of 0 in the same slot that carries the span
			// value in CalibrationFrameSpan.
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, arrFrame, 6, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, arrFrame, 8, 2); //Warmup Cycles
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, arrFrame, 10, 2); //Measurement Cycles
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, arrFrame, 12, 2); //Total Cycles
            // The min and max bounds here (280, 350) differ from the span frame's bounds (12000,
            // 32000), although both frames use calibration type 0x04.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(280)), 0, arrFrame, 14, 2); //Calibration Min
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(350)), 0, arrFrame, 16, 2); //Calibration Max

			return arrFrame;
		}



		/// <summary>
		/// Creates a command frame to perform a span calibration on the sensor.
		/// </summary>
		/// <param name="sensorID">Sensor ID to be updated.</param>
		/// <param name="span">Span value to set the calibration to.</param>
		/// <returns>Byte array representing a command frame.</returns>
		public static byte[] CalibrationFrameSpan(long sensorID, double span)
		{
			int iFieldLen = 18;
			byte[] arrFrame = new byte[iFieldLen];

			arrFrame[0] = 116; //Command Code
			Array.Copy(BitConverter.GetBytes(sensorID), 0, arrFrame, 1, 4); //Sensor ID
			arrFrame[5] = 0x04; //Calibration Type 
			// The span is rounded to a whole unsigned 16-bit value. A negative span, or one above
			// 65535, throws OverflowException.
			Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(span)), 0, arrFrame, 6, 2);
		    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, arrFrame, 8, 2); //Warmup Cycles
		    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, arrFrame, 10, 2); //Measurement Cycles
		    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, arrFrame, 12, 2); //Total Cycles
		    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(12000)), 0, arrFrame, 14, 2); //Calibration Min
		    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(32000)), 0, arrFrame, 16, 2); //Calibration Max

			return arrFrame;
		}

		/// <summary>
		/// Edit multiple sensor settings at once.  Leave settings null to preserve the current value. Settings that contain a value will be updated on the sensor.
		/// </summary>
		/// <param name="sens">Sensor to be updated.</param>
		/// <param name="heartBeat">Sensor will check in at this interval. Valid values .017 to 720 hours.</param>
		/// <param name="awareStateHeartBeat">Time measured between sending state transmissions. Min .017 to Max 720 hours.</param>
        /// <param name="minimumConcentrationThreshold">Sets the minimum concentration threshold (0 to 50 ppm).</param>
        /// <param name="maximumConcentrationThreshold">Sets the maximum concentration threshold (0 to 50 ppm).</param>
        /// <param name="concentrationHysteresis">Sets the concentration threshold hysteresis (0 to 10 ppm).</param>
        /// <param name="minimumTimeWeightedAvgThreshold">Sets the minimum time-weighted average threshold (0 to 50 ppm).</param>
        /// <param name="maximumTimeWeightedAvgThreshold">Sets the maximum time-weighted average threshold (0 to 50 ppm).</param>
        /// <param name="timeWeightedAvgHysteresis">Sets the time-weighted average threshold hysteresis (0 to 10 ppm).</param>
		/// <param name="failedTransmissionsBeforeLinkMode">Number of consecutive failed transmission before the sensor swtiches to LinkMode. Valid range is 0 to 10.</param>
		public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? minimumConcentrationThreshold, int? maximumConcentrationThreshold, int? concentrationHysteresis, int? minimumTimeWeightedAvgThreshold, int? maximumTimeWeightedAvgThreshold, int? timeWeightedAvgHysteresis, int? failedTransmissionsBeforeLinkMode )
		{
			// The defaults are looked up but not used in this method. The constructor still throws
			// if FirmwareVersion is not a parseable version string.
			var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

			bool GeneralConfigDirty = false;
			bool GeneralConfig2Dirty = false;
			bool ProfileConfigDirty = false;

			//Heartbeat Validation. 0.017 to 720 hours.
			if (heartBeat != null)
			{
				if (heartBeat < 0.017) heartBeat = 0.017;
				if (heartBeat > 720.0) heartBeat = (720.0);
				if (awareStateHeartBeat != null)
				{
					// When both intervals are given, the aware-state value is capped at the
					// clamped heartbeat before it is clamped in its own block below.
					if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
				}
				else
				{
					// With no new aware-state value, the stored one is pulled down to the new
					// heartbeat if it is longer. The ?? fallback cannot be reached because
					// heartBeat is non-null here.
					if (heartBeat < sens.ActiveStateInterval) sens.ActiveStateInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
				}
				sens.ReportInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
				GeneralConfigDirty = true;
			}

			if (awareStateHeartBeat != null)
			{
				if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
				if (awareStateHeartBeat > 720.0) awareStateHeartBeat = (720.0);
				if (heartBeat != null)
				{
					if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
				}
				else
				{
					// Caps the new aware-state value at the current report interval. That interval
					// may already have been changed by the heartbeat block above.
					if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;
				}
				sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);

				GeneralConfigDirty = true;
			}

			// Minimum must be applied before maximum. The maximum setter clamps against the stored
			// minimum, so reversing the order would compare the new maximum with the old minimum.
			if (minimumConcentrationThreshold != null)
			{
				Gas_COBase.ConcentrationMinimumThreshold(sens, Convert.ToInt32(minimumConcentrationThreshold));
				ProfileConfigDirty = true;
			}

			if (maximumConcentrationThreshold != null)
			{
				Gas_COBase.ConcentrationMaximumThreshold(sens, Convert.ToInt32(maximumConcentrationThreshold));
				ProfileConfigDirty = true;
			}

			if (concentrationHysteresis != null)
			{
				Gas_COBase.ConcentrationHysteresis(sens, Convert.ToInt32(concentrationHysteresis));
				ProfileConfigDirty = true;
			}

            // The time-weighted average values share the same packed MinimumThreshold,
            // MaximumThreshold and Hysteresis words as the concentration values, each in a
            // different bit field.
            if (minimumTimeWeightedAvgThreshold != null)
            {
                Gas_COBase.AverageMinimumThreshold(sens, Convert.ToInt32(minimumTimeWeightedAvgThreshold));
                ProfileConfigDirty = true;
            }

            if (maximumTimeWeightedAvgThreshold != null)
            {
                Gas_COBase.AverageMaximumThreshold(sens, Convert.ToInt32(maximumTimeWeightedAvgThreshold));
                ProfileConfigDirty = true;
            }

            if (timeWeightedAvgHysteresis != null)
            {
                Gas_COBase.AverageHysteresis(sens, Convert.ToInt32(timeWeightedAvgHysteresis));
                ProfileConfigDirty = true;
            }

			if (failedTransmissionsBeforeLinkMode != null)
			{
				if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
				if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
				sens.Recovery = (int)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
				GeneralConfig2Dirty = true;
			}

			// All three flags are assigned, not OR-ed. An edit that touches only profile settings
			// therefore clears any general config flags that were already pending.
			sens.GeneralConfigDirty = GeneralConfigDirty;
			sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
			sens.ProfileConfigDirty = ProfileConfigDirty;

		}

		/// <summary>
        /// Returns the Concentration Minimum Threshold from the ProfileConfig settings for the sensor.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Concentration Minimum Threshold</returns>
        public static int ConcentrationMinimumThreshold(BaseApplication.ISensor sensor)
		{
			// MinimumThreshold packs three fields: bits 20-31 hold the temperature in tenths
			// (signed), bits 8-19 hold the concentration and bits 0-7 hold the time-weighted
			// average. uint.MaxValue means unset and reads as 0.
			return sensor.MinimumThreshold != uint.MaxValue ? Convert.ToInt16((sensor.MinimumThreshold & 0xFFF00) >> 8) : 0;
		}

		/// <summary>
        /// Sets the Concentration Minimum Threshold on the sensor object. Leaves all other settings alone.
		/// </summary>
		/// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Concentration Minimum Threshold (Valid range: 0 to 50(ppm))</param>
        public static void ConcentrationMinimumThreshold(BaseApplication.ISensor sensor, int value)
		{
			if (value < 0) value = 0;
			if (value > 50) value = 50;
			// Keeps the temperature bits and the average byte, and clears only bits 8-19. For
			// example, 0x00000A05 with value 20 gives 0x00001405.
			var t = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFF000FF;
			sensor.MinimumThreshold = t | (uint)(value << 8);
		}

		/// <summary>
        /// Returns the Concentration Maximum Threshold from the ProfileConfig settings for the sensor.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Concentration Maximum Threshold</returns>
        public static int ConcentrationMaximumThreshold(BaseApplication.ISensor sensor)
		{
			// An unset word (uint.MaxValue) reads as 50, the top of the allowed range, so an
			// unconfigured maximum does not restrict anything.
			return sensor.MaximumThreshold != uint.MaxValue ? Convert.ToInt16((sensor.MaximumThreshold & 0xFFF00) >> 8) : 50;
		}

		/// <summary>
        /// Sets the Concentration Maximum Threshold on the sensor object. Leaves all other settings alone.
		/// </summary>
		/// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Concentration Maximum Threshold (Valid range: 0 to 50(ppm))</param>
        public static void ConcentrationMaximumThreshold(BaseApplication.ISensor sensor, int value)
		{
			if (value < 0) value = 0;
			if (value > 50) value = 50;
            // Because of this clamp, the minimum must be set before the maximum whenever both
            // change.
            if (value < ConcentrationMinimumThreshold(sensor)) value = ConcentrationMinimumThreshold(sensor);  //Do not allow max less than min
			var t = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFF000FF;
			sensor.MaximumThreshold = t | (uint)(value << 8);
		}


		/// <summary>
        /// Returns the Concentration Hysteresis from the ProfileConfig settings for the sensor.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Concentration Hysteresis</returns>
        public static int ConcentrationHysteresis(BaseApplication.ISensor sensor)
		{
			// Hysteresis uses the same layout: the concentration part is in bits 8-19, and an
			// unset word reads as 0.
			return (sensor.Hysteresis != uint.MaxValue) ? Convert.ToInt32((sensor.Hysteresis & 0xFFF00) >> 8) : 0;
		}

		/// <summary>
        /// Sets the Concentration Hysteresis on the sensor object. Leaves all other settings alone.
		/// </summary>
		/// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Concentration Hysteresis (Valid range: 0 to 10(ppm))</param>
		public static void ConcentrationHysteresis(BaseApplication.ISensor sensor, int value)
		{
			if (value < 0) value = 0;
			if (value > 10) value = 10;
			// The stored word is read as unsigned, so values above int.MaxValue, including the
			// uint.MaxValue unset marker, are masked like any other value.
			var t = (uint)(Convert.ToUInt32(sensor.Hysteresis) & 0xFFF000FF);
			sensor.Hysteresis = t | (uint)(value << 8);
		}

        /// <summary>
        /// Returns the Average Minimum Threshold from the ProfileConfig settings for the sensor.
        /// </summary>
        /// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Average Minimum Threshold</returns>
        public static int AverageMinimumThreshold(BaseApplication.ISensor sensor)
        {
            // The average threshold is the low byte. Values are clamped to 0-50, so they always
            // fit in the byte.
            return sensor.MinimumThreshold != uint.MaxValue ? Convert.ToInt16((sensor.MinimumThreshold & 0xFF)) : 0;
        }

        /// <summary>
        /// Sets the Average Minimum Threshold on the sensor object. Leaves all other settings alone.
        /// </summary>
        /// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Average Minimum Threshold (Valid range: 0 to 50(ppm))</param>
        public static void AverageMinimumThreshold(BaseApplication.ISensor sensor, int value)
        {
            if (value < 0) value = 0;
            if (value > 50) value = 50;
            var t = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFFFF00;
            sensor.MinimumThreshold = t | (uint)(value);
        }

        /// <summary>
        /// Returns the Average Maximum Threshold from the ProfileConfig settings for the sensor.
        /// </summary>
        /// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Average Maximum Threshold</returns>
        public static int AverageMaximumThreshold(BaseApplication.ISensor sensor)
        {
            return sensor.MaximumThreshold != uint.MaxValue ? Convert.ToInt16((sensor.MaximumThreshold & 0xFF)) : 50;
        }

        /// <summary>
        /// Sets the Average Maximum Threshold on the sensor object. Leaves all other settings alone.
        /// </summary>
        /// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Average Maximum Threshold (Valid range: 0 to 50(ppm))</param>
        public static void AverageMaximumThreshold(BaseApplication.ISensor sensor, int value)
        {
            if (value < 0) value = 0;
            if (value > 50) value = 50;
            // The average maximum is clamped up to the stored average minimum, so the minimum must
            // be set first.
            if (value < AverageMinimumThreshold(sensor)) value = AverageMinimumThreshold(sensor);  //Do not allow max less than min
            var t = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFFFF00;
            sensor.MaximumThreshold = t | (uint)(value);
        }

        /// <summary>
        /// Returns the Average Hysteresis from the ProfileConfig settings for the sensor.
        /// </summary>
        /// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Average Hysteresis</returns>
        public static int AverageHysteresis(BaseApplication.ISensor sensor)
        {
            return (sensor.Hysteresis != uint.MaxValue) ? Convert.ToInt32(sensor.Hysteresis & 0xFF) : 0;
        }

        /// <summary>
        /// Sets the Average Hysteresis on the sensor object. Leaves all other settings alone.
        /// </summary>
        /// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Average Hysteresis (Valid range: 0 to 10(ppm))</param>
        public static void AverageHysteresis(BaseApplication.ISensor sensor, int value)
        {
            if (value < 0) value = 0;
            if (value > 10) value = 10;
            var t = (uint)(Convert.ToUInt32(sensor.Hysteresis) & 0xFFFFFF00);
            sensor.Hysteresis = t | (uint)(value);
        }

		/// <summary>
        /// Returns the Temperature Minimum Threshold from the ProfileConfig settings for the sensor.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Temperature Minimum Threshold in temperature of the device.</returns>
        public static double TemperatureMinimumThreshold(BaseApplication.ISensor sensor)
        {
            // The top 12 bits hold a signed count of tenths. The next line sign-extends bit 11, so
            // 0xFF6 becomes -10, which is -1.0 degrees.
            short temp =(short)((sensor.MinimumThreshold & 0xFFF00000) >> 20);
            if ((temp & 0x0800) != 0) { temp = (short)(0xF000 | (ushort)temp); }
            return temp/10.0;
        }

		/// <summary>
        /// Sets the Temperature Minimum Threshold on the sensor object. Leaves all other settings alone.
		/// </summary>
		/// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Temperature Minimum Threshold in temperature of the sensor (Valid range: -40 to 100)</param>
        public static void TemperatureMinimumThreshold(BaseApplication.ISensor sensor, double value)
        {
            if (value < -40) value = -40;
            if (value > 100) value = 100;
            // Keeps the low 20 bits (the concentration and average fields) and replaces only the
            // temperature field.
            var t = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFFF;
            // The value is scaled to tenths and shifted into bits 20-31, so 25.0 becomes 250 and
            // gives 250 << 20. The cast truncates toward zero, so 25.06 is stored as 250.
            sensor.MinimumThreshold = t | (uint)(int)(value * 10) << 20;
        }

		/// <summary>
        /// Returns the Temperature Maximum Threshold from the ProfileConfig settings for the sensor.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Temperature Maximum Threshold in temperature of the device.</returns>
        public static double TemperatureMaximumThreshold(BaseApplication.ISensor sensor)
        {
            short temp = (short)((sensor.MaximumThreshold & 0xFFF00000) >> 20);
            if ((temp & 0x0800) != 0) { temp = (short)(0xF000 | (ushort)temp); }
            return temp/10.0;
        }

		/// <summary>
        /// Sets the Temperature Maximum Threshold on the sensor object. Leaves all other settings alone.
		/// </summary>
		/// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Temperature Maximum Threshold in temperature of the sensor (Valid range: -40 to 100)</param>
        public static void TemperatureMaximumThreshold(BaseApplication.ISensor sensor, double value)
        {
            if (value < -40) value = -40;
            if (value > 100) value = 100;
            // The maximum temperature is clamped up to the stored minimum, so the minimum should
            // be set first.
            if (value < TemperatureMinimumThreshold(sensor)) value = TemperatureMinimumThreshold(sensor);  //Do not allow max less than min
            var t = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFFF;
            sensor.MaximumThreshold = t | (uint)(int)(value * 10) << 20;
        }


		/// <summary>
        /// Returns the Temperature Hysteresis from the ProfileConfig settings for the sensor.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
        /// <returns>Temperature Hysteresis in temperature of the device.</returns>
        public static double TemperatureHysteresis(BaseApplication.ISensor sensor)
        {
            int temp = Convert.ToInt32((sensor.Hysteresis & 0xFFF00000) >> 20);
            // After sign extension, a hysteresis field with bit 11 set reads back as a negative
            // value.
            if ((temp & 0x0800) != 0) { temp = (short)(0xF000 | (ushort)temp); }
            return temp/10.0;
        }

		/// <summary>
        /// Sets the Temperature Hysteresis on the sensor object. Leaves all other settings alone.
		/// </summary>
		/// <param name="sensor">Sensor to be updated.</param>
        /// <param name="value">Temperature Hysteresis in temperature of the sensor (Valid range: 0 to 10)</param>
		public static void TemperatureHysteresis(BaseApplication.ISensor sensor, double value)
		{
            if (value < 0) value = 0;
            if (value > 10) value = 10;
            var t = (uint)(Convert.ToUInt32(sensor.Hysteresis) & 0xFFFFF);
            // The hysteresis is stored in tenths in bits 20-31, and the setter clamps it to 0-10,
            // so 2.5 is stored as 25.
            sensor.Hysteresis = t | (uint)(value * 10) << 20;
		}
	}
}
