using System;
using System.Collections.Generic;

namespace Belvador{
	public class TemperatureRTDBase : TemperatureBase{
		public static long BelvadorApplicationID { get { return 35; } }

		public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

		public override List<Datum> Data { get { return new List<Datum> { new Datum("Temperature", Temp) };} }

		/// <param name="state">integer value corresponding to the application state the sensor was in when the message was sent</param>
		/// <param name="rawData">byte array holding the data within the application frame received from the sensor</param>
		public static TemperatureRTDBase Create(int state, byte[] rawData)
		{
			TemperatureRTDBase returnSensor = new TemperatureRTDBase();
			// The reading is a signed little-endian 16-bit value in tenths, so -15 reads as -1.5.
			// rawData needs at least 2 bytes.
			returnSensor.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;
			return returnSensor;
		}

		public static byte[] CalibrateFrame(long sensorID, double temp)
		{
			return TemperatureBase.CalibrateFrame(sensorID, temp);
		}

		/// <summary>
		/// Get default values to be applied to a specific sensor
		/// </summary>
		/// <param name="version">Updated for versions which change default values</param>
		/// <param name="platform">Updated for platforms which change default values</param>
		/// <returns>Dictionary of defaults</returns>
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			var returnDic = _ApplicationBase.GetDefaults(version, platform);
			// The thresholds are in tenths of a degree Celsius: -1000 to 4500 means -100.0 to
			// 450.0. UpdateSensorCalibration uses these same bounds to validate its input.
			returnDic["DefaultMinimumThreshold"] = (long)-1000;
			returnDic["DefaultMaximumThreshold"] = (long)4500;
			// platform must not be null, because ToUpper would throw. Matching is a
			// case-insensitive substring test, so any platform name containing GEN2 takes this
			// branch.
			if (platform.ToUpper().Contains("GEN2"))
			{
				// A platform name containing both GEN2 and POE gets 9950 for calibration 2. Any
				// other GEN2 platform gets 10000.
				if (platform.ToUpper().Contains("POE"))
				{
					returnDic["DefaultCalibration2"] = (long)9950;
				}
				else
				{
					returnDic["DefaultCalibration2"] = (long)10000;
				}
				returnDic["DefaultCalibration1"] = (long)0;
				returnDic["DefaultCalibration3"] = (long)3;
			}
			else
			{
				returnDic["DefaultCalibration1"] = (long)0;
				returnDic["DefaultCalibration2"] = (long)10000;
			}

			return returnDic;
		}

		/// <summary>
		/// Updates a sensor with a different heart beat and optionally sends a command to the sensor to update it.
		/// </summary>
		/// <param name="sens">Sensor to be updated</param>
		/// <param name="heartBeat">Heart beat setting to change the sensor to.</param>
		/// <param name="sendSensorUpdate">Flags the sensor to update the senor the next time it comes online.</param>
		public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			if (sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

		/// <summary>
		/// DEPRICATED! Use SensorEdit method instead.
		/// Sets the sensor heartBeat, awareStateHeartBeat, linkModeInterval and enables or disables the linkMode process
		/// </summary>
		/// <param name="sens">Sensor to be updated</param>
		/// <param name="heartBeat">Heart beat setting to change the sensor to (hours).  Valid range is 0.017 hours to 720 hours.</param>
		/// <param name="activeStateInterval">Active State Interval setting to change the sensor to (hours).  Valid range is 0.017 hours to 720 hours.</param>
		/// <param name="transmitIntervalLink">Link Mode interval of the sensor (seconds).  Valid range is 0 seconds to 250 seconds.</param>
		/// <param name="sendSensorUpdate">Flags the sensor to update the senor the next time it comes online.</param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			sens.ActiveStateInterval = activeStateInterval;
			// Applies the same rule as SensorEdit: the aware-state interval is never left longer
			// than the heartbeat.
			if (sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;

			if (transmitIntervalLink < 0) transmitIntervalLink = 0;
			else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
			sens.TransmitIntervalLink = transmitIntervalLink;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}

		/// <summary>
		/// DEPRICATED! Use SensorEdit method instead.
		/// Sets the recovery setting on the sensor
		/// </summary>
		/// <param name="sens">Sensor to be updated</param>
		/// <param name="recovery">Number of consecutive failed transmission before the sensor switches to linkmode.  Valid values are 0 to 10.</param>
		/// <param name="sendSensorUpdate">Flags the sensor to update the senor the next time it comes online.</param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
		{
			if (recovery < 0) recovery = 0;
			if (recovery > 10) recovery = 10;

			sens.Recovery = recovery;
			sens.GeneralConfig2Dirty = sendSensorUpdate;
		}

		/// <summary>
		/// DEPRICATED! Use SensorEdit method instead.
		/// Sets multiple Profile Config 1 settings at once.
		/// </summary>
		/// <param name="sens">Sensor to be updated</param>
		/// <param name="measurementsPerTransmission">Assessments Per Heat Beat setting of the sensor.  Valid range is 1 to 255.</param>
		/// <param name="hysteresis">Hysteresis in temperature of the sensor (Valid range: 0 to 5)</param>
		/// <param name="minimumThreshold">Minimum Threshold in temperature of the sensor (Valid range: -100 to 450)</param>
		/// <param name="maximumThreshold">Maximum Threshold in temperature of the sensor (Valid range: -100 to 450)</param>
		/// <param name="isFahrenheit">Specifies if the above three settings are in fahrenheit (true) or celsius (false)</param>
		/// <param name="sendSensorUpdate">Flags the sensor to update the senor the next time it comes online.</param>
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isFahrenheit, bool sendSensorUpdate)
		{
			sens.MeasurementsPerTransmission = measurementsPerTransmission;
			Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
			long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
			long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

			if (hysteresis < 0) hysteresis = 0;
			if (hysteresis > 5) hysteresis = 5;
			// The hysteresis is stored in tenths of a degree Celsius. A Fahrenheit difference is
			// scaled by 5/9 with no offset, because it is a difference and not an absolute
			// temperature. For example, 4.5 F becomes 25, which is 2.5 C.
			sens.Hysteresis = (long)(hysteresis * (isFahrenheit ? 5.0 / 9.0 : 1) * 10.0); //temps are stored in c

			// These thresholds are clamped against this class's GetDefaults values.
			sens.MinimumThreshold = (long)(isFahrenheit ? minimumThreshold.ToCelsius() * 10.0 : minimumThreshold * 10.0);
			if (sens.MinimumThreshold < minimumLimit)
				sens.MinimumThreshold = minimumLimit;
			if (sens.MinimumThreshold > maximumLimit)
				sens.MinimumThreshold = maximumLimit;

			sens.MaximumThreshold = (long)(isFahrenheit ? maximumThreshold.ToCelsius() * 10.0 : maximumThreshold * 10.0);
			if (sens.MaximumThreshold < minimumLimit)
				sens.MaximumThreshold = minimumLimit;
			if (sens.MaximumThreshold > maximumLimit)
				sens.MaximumThreshold = maximumLimit;

			// After clamping, the minimum wins over the maximum: the maximum is raised to the
			// minimum, never the other way round.
			if (sens.MinimumThreshold > sens.MaximumThreshold)
				sens.MaximumThreshold = sens.MinimumThreshold;

			sens.ProfileConfigDirty = sendSensorUpdate;
		}

		/// <summary>
		/// Updates the sensors temperature calibaration.
		/// </summary>
		/// <param name="sens">Sensor to be updated.</param>
		/// <param name="actualTemp">Actual temperature from another source that gives an accurate temperature for calibration</param>
		/// <param name="sendSensorUpdate">Specifies whether the calibration should be applied the next time the sensor checks in</param>
		public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualTemp, bool sendSensorUpdate)
		{
			var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
			var temp = long.MinValue;
            // Tenths of a degree, so 21.37 becomes 213. The (long) cast truncates toward zero.
            temp = (long)(actualTemp * 10);
			// The accepted range is -1000 to 4500 tenths from GetDefaults. Anything outside it
			// throws before the sensor is changed.
			if (temp < Convert.ToInt64(defaults["DefaultMinimumThreshold"]) || temp > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
				throw new Exception("Calibration value out of range!");
			sens.Calibration1 = temp;
			//Do not accept any of the other config updates because this would change their values if sent to a sensor including calibration.
			sens.ProfileConfigDirty = false;
			sens.ProfileConfig2Dirty = false;
			// The calibration goes out as an action control command rather than through the
			// general config flags.
			sens.PendingActionControlCommand = sendSensorUpdate;
		}

		/// <summary>
		/// Edit multiple sensor settings at once.  Leave settings null to preserve the current value. Settings that contain a value will be updated on the sensor.
		/// </summary>
		/// <param name="sens">Sensor to be updated.</param>
		/// <param name="heartBeat">Sensor will check in at this interval. Valid values .017 to 720 hours.</param>
		/// <param name="awareStateHeartBeat">Time measured between sending state transmissions. Min .017 to Max 720 hours.</param>
		/// <param name="assessmentsPerHeartBeat">Number of sensing done before calculating measurements and sending a transmission message. Valid range is 1 to 250.</param>
		/// <param name="minimumThreshold">Notification setting for state transmission. Valid range -100.0 to 450.0.</param>
		/// <param name="maximumThreshold">Notification setting for state transmission. Valid range -100.0 to 450.0.</param>
		/// <param name="Hysteresis">Notification setting for state transmission. Valid range 0.0 to 5.0.</param>
		/// <param name="failedTransmissionsBeforeLinkMode">Number of consecutive failed transmission before the sensor swtiches to LinkMode. Valid range is 0 to 10.</param>
		public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
		{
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
					if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
				}
				else
				{
					if (heartBeat < sens.ActiveStateInterval)
						sens.ActiveStateInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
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
					if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;
				}
				sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);

				GeneralConfigDirty = true;
			}

			if (assessmentsPerHeartBeat != null)
			{
				if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
				if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;
				sens.MeasurementsPerTransmission = (int)(assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]));
				ProfileConfigDirty = true;
			}
			if (minimumThreshold != null)
			{
				double tempC = Convert.ToDouble(minimumThreshold);
				if (tempC < -100.0) tempC = -100.0;
				if (tempC > 450.0) tempC = 450.0;
				// Convert.ToInt64 rounds to the nearest even number on a tie, while
				// UpdateSensorCalibration truncates, so the two methods can differ by one tenth
				// for the same input.
				Int64 tempI = (Convert.ToInt64(tempC * 10.0));
				sens.MinimumThreshold = tempI;
				ProfileConfigDirty = true;
			}
			if (maximumThreshold != null)
			{
				double tempC = Convert.ToDouble(maximumThreshold);
				if (tempC < -100.0) tempC = -100.0;
				if (tempC > 450.0) tempC = 450.0;
				Int64 tempI = (Convert.ToInt64(tempC * 10.0));
				sens.MaximumThreshold = tempI;
				// The maximum is raised to the minimum stored on the sensor. This may be the
				// minimum set just above or one set by an earlier edit.
				if (sens.MaximumThreshold < sens.MinimumThreshold) sens.MaximumThreshold = sens.MinimumThreshold;
				ProfileConfigDirty = true;
			}
			if (Hysteresis != null)
			{
				double tempC = Convert.ToDouble(Hysteresis);
				if (tempC < 0.0) tempC = 0.0;
				if (tempC > 5.0) tempC = 5.0;
				long tempI = (Convert.ToInt64(tempC * 10.0));
				sens.Hysteresis = tempI;
				ProfileConfigDirty = true;
			}
			if (failedTransmissionsBeforeLinkMode != null)
			{
				if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
				if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
				sens.Recovery = (int)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
				GeneralConfig2Dirty = true;
			}

			// These assignments overwrite any flags already pending on the sensor, including
			// setting them false for groups this call did not touch.
			sens.GeneralConfigDirty = GeneralConfigDirty;
			sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
			sens.ProfileConfigDirty = ProfileConfigDirty;
		}

		/// <summary>
		/// Returns the minimum threshold in temperature.  If the sensor is set to FahrenHeit, it will be returned as FahrenHeit
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
		public static long GetMinimumThreshold(BaseApplication.Sensor sensor)
		{
			// Integer division truncates toward zero, so 235 tenths returns 23 and -15 returns -1.
			// The fractional part is dropped.
			return sensor.MinimumThreshold / 10;
		}

		/// <summary>
		/// Returns the maximum threshold in temperature.  If the sensor is set to FahrenHeit, it will be returned as FahrenHeit
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
		public static long GetMaximumThreshold(BaseApplication.Sensor sensor)
		{
			return sensor.MaximumThreshold / 10;
		}

		/// <summary>
		/// Returns the Hysteresis in temperature.  If the sensor is set to FahrenHeit, it will be returned as FahrenHeit.
		/// </summary>
		/// <param name="sensor">Sensor to read the setting from.</param>
		public static long GetHysteresis(BaseApplication.Sensor sensor)
		{
			// The hysteresis is stored in tenths, so 25 returns 2. A half-degree setting is lost
			// on the way out.
			return sensor.Hysteresis / 10;
		}
	}
}
