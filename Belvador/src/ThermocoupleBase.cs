/*
 * Decodes thermocouple messages into a temperature in degrees C, supplies default limits and
 * calibration values, builds an 8-byte calibration frame and applies clamped configuration edits
 * to a sensor object. Temperatures, thresholds and the calibration offset are held as whole tenths
 * of a degree. The edit and calibration methods call GetDefaults to get the allowed threshold
 * range of -2000..13500 tenths, so changing those defaults changes what they accept. Edits set
 * dirty flags that name the configuration groups to send, while UpdateSensorCalibration instead
 * clears the profile flags and raises a pending control command.
 */
using System;
using System.Collections.Generic;
using Belvador;
using System.Linq;

// T = Thermocouple
namespace Belvador
{
	/// <summary>
	/// Application ID 86 with an interval profile, derived directly from _ApplicationBase.
	/// </summary>
	public class ThermocoupleBase : _ApplicationBase
	{
		public static long BelvadorApplicationID
		{
			get { return 86; }
		}
		public static eApplicationProfileType ProfileType
		{
			get { return eApplicationProfileType.Interval; }
		}

		public double Temp { get; set; }

		/// <summary>
		/// Builds a fresh single-entry list labelled Temperature on every read.
		/// </summary>
		public override List<Datum> Data
		{
			get
			{
				return new List<Datum>
				{
					new Datum("Temperature", Temp)
				};
			}
		}


		/// <summary>
		/// The state argument is not read. Bytes 0 and 1 form a signed 16-bit value in tenths of a
		/// degree, so on a little-endian machine the bytes 9C FF give -100 and Temp is -10.0. Being
		/// signed, readings below zero decode correctly.
		/// </summary>
		public static ThermocoupleBase Create(int state, byte[] rawData)
		{
			var app = new ThermocoupleBase();

			// In the accessors below, rawData arg is assumed to be an 8 byte array of 
			// raw message bytes from the sensor. See Belvador's communication protocol 
			// spec (available with your OEM agreement) for details.

			//              *** UNITS *** 
			// In parameters being returned, temperature in meas return in deg C.

			app.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;

			return app;
		}

		/// <summary>
		/// The two threshold entries also bound the profile, calibration and edit methods below,
		/// since each of them calls this method.
		/// </summary>
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			var defaults = _ApplicationBase.GetDefaults(version, platform);
			defaults["DefaultMinimumThreshold"] = -2000L; // -200.0, resolution is tenths
			defaults["DefaultMaximumThreshold"] = 13500L; // 1350.0, resolution is tenths
			defaults["DefaultCalibration1"] = 0L;  // OFFSET
			defaults["DefaultCalibration2"] = 100000L; // GAIN
			defaults["DefaultCalibration3"] = 0xFFFFFFFFL;
			defaults["DefaultCalibration4"] = 0xFFFFFFFFL;
			return defaults;
		}
		/// <summary>
		/// Same layout as the pressure frame: state code, the low four sensorID bytes, selector 3
		/// at byte 5, then the temperature in tenths as a 16-bit integer. Convert.ToInt16 rounds,
		/// so 25.46 becomes 254.6, then 255, written as FF 00 on little-endian. Values beyond about
		/// ±3276.7 throw OverflowException.
		/// </summary>
		public static byte[] CalibrateFrame(long sensorID, double temp)
		{
			var s = 8;
			var buff = new byte[s];

			buff[0] = 0x74; //state

			Array.Copy(BitConverter.GetBytes(sensorID), 0, buff, 1, 4); // sensor ID

			buff[5] = 3; //calibration offset - 1 byte 
			Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp * 10)), 0, buff, 6, 2); //calibration value - 2 bytes

			return buff;
		}

		/// <summary>
		/// Lowers ActiveStateInterval to the new report interval when needed. The dirty flag is
		/// assigned directly, so false clears it.
		/// </summary>
		public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			if (sens.ReportInterval < sens.ActiveStateInterval)	sens.ActiveStateInterval = sens.ReportInterval;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}
		/// <summary>
		/// ActiveStateInterval is capped at ReportInterval after both are written.
		/// TransmitIntervalLink is clamped to 0..250.
		/// </summary>
		public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			sens.ActiveStateInterval = activeStateInterval;
			if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
			if (transmitIntervalLink < 0)
				transmitIntervalLink = 0;
			else if (transmitIntervalLink > 250)
				transmitIntervalLink = 250;
			sens.TransmitIntervalLink = transmitIntervalLink;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}
		/// <summary>
		/// Recovery is clamped to 0..10.
		/// </summary>
		public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
		{
			if (recovery < 0)
				recovery = 0;
			if (recovery > 10)
				recovery = 10;
			sens.Recovery = recovery;
			sens.GeneralConfig2Dirty = sendSensorUpdate;
		}

		/// <summary>
		/// Limits come from GetDefaults for the sensor's firmware and platform. Hysteresis is
		/// clamped to 0..5 and truncated to tenths. Thresholds are truncated to tenths and clamped
		/// to the default range, so -250.0 becomes -2500, then -2000. The maximum is then raised to
		/// the minimum if it is lower.
		/// </summary>
		public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
		{
			sens.MeasurementsPerTransmission = measurementsPerTransmission;
			Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
			long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
			long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

			// start - calculated value checking (validation)
			if (hysteresis < 0)
				hysteresis = 0;
			if (hysteresis > 5)
				hysteresis = 5;
			sens.Hysteresis = (long)(hysteresis * 10);

			sens.MinimumThreshold = (long)(minimumThreshold * 10);
			if (sens.MinimumThreshold < minimumLimit)
				sens.MinimumThreshold = minimumLimit;
			if (sens.MinimumThreshold > maximumLimit)
				sens.MinimumThreshold = maximumLimit;
			sens.MaximumThreshold = (long)(maximumThreshold * 10);
			if (sens.MaximumThreshold < minimumLimit)
				sens.MaximumThreshold = minimumLimit;
			if (sens.MaximumThreshold > maximumLimit)
				sens.MaximumThreshold = maximumLimit;
			if (sens.MinimumThreshold > sens.MaximumThreshold)
				sens.MaximumThreshold = sens.MinimumThreshold;

			sens.ProfileConfigDirty = sendSensorUpdate;
		}
		/// <summary>
		/// actualTemp is truncated to tenths, so 21.79 becomes 217. It must fall within the default
		/// threshold range; otherwise a plain Exception is thrown before any field changes. The
		/// value is stored in Calibration1.
		/// </summary>
		public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualTemp, bool sendSensorUpdate)
		{
			var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
			Int64 calibVal = Int64.MinValue;

			calibVal = (Int64)(actualTemp * 10);

			if (calibVal < Convert.ToInt64(defaults["DefaultMinimumThreshold"]) || calibVal > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
				throw new Exception("Calibration value out of range!");

			sens.Calibration1 = calibVal;

			// When we modify Calibration values, we must be sure to clear 
			// pendingfields so that our intended calibration values do 
			// not get overwritten at the reciever.
			sens.ProfileConfigDirty = false;
			sens.ProfileConfig2Dirty = false;
			sens.PendingActionControlCommand = sendSensorUpdate;

		}

        /// <summary>
        /// A null argument leaves its field unchanged. Each given value is clamped, stored and
        /// marks one of four groups, whose dirty flags are all assigned at the end, so groups not
        /// touched here end up false.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? Offset, int? failedTransmissionsBeforeLinkMode)
        {
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool profileChange = false;
            bool generalChange = false;
            bool profile2Change = false;
            bool general2Change = false;

            // Heartbeat and aware interval are clamped to 0.017..720. The aware interval is capped
            // by the heartbeat, either the one passed in or the sensor's current ReportInterval.
            if (heartBeat.HasValue)
            {
                if (heartBeat < (double)0.017)
                    heartBeat = 0.017;
                if (heartBeat > (double)720)
                    heartBeat = 720;
                if (awareStateHeartBeat.HasValue)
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
                generalChange = true;
            }
            if (awareStateHeartBeat.HasValue)
            {
                if (awareStateHeartBeat < (double)0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > (double)720)
                    awareStateHeartBeat = 720;
                if (heartBeat.HasValue)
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
                generalChange = true;
            }
            if (assessmentsPerHeartBeat.HasValue)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileChange = true;
            }
            // Scaled to tenths with rounding first, then clamped to the default range, so 1400.0
            // becomes 14000, then 13500.
            if (minimumThreshold.HasValue)
            {
                long realMinimumThreshold = Convert.ToInt64(minimumThreshold * 10);
                if (realMinimumThreshold < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    realMinimumThreshold = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (realMinimumThreshold > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    realMinimumThreshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = realMinimumThreshold;
                profileChange = true;
            }
            if (maximumThreshold.HasValue)
            {
                long realMaximumThreshold = Convert.ToInt64(maximumThreshold * 10);
                if (realMaximumThreshold < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    realMaximumThreshold = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (realMaximumThreshold > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    realMaximumThreshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = realMaximumThreshold;
                // Compared with the sensor's MinimumThreshold after any update above, and raised
                // to it if lower.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileChange = true;
            }
            // Hysteresis is rounded to a whole number, clamped to 0..500, then multiplied by 10,
            // so 2.6 becomes 3, then 30.
            if (Hysteresis.HasValue)
            {
                long realHysteresis = Convert.ToInt64(Hysteresis);
                if (realHysteresis < 0)
                    realHysteresis = 0;
                if (realHysteresis > 500)
                    realHysteresis = 500;
                sens.Hysteresis = realHysteresis * 10;
                profileChange = true;
            }
            // Offset is in whole degrees, clamped to -50..50 and stored in tenths as Calibration1,
            // so 7 becomes 70. It is flagged as profile config 2, not profile config 1.
            if (Offset.HasValue)
            {
                if (Offset < -50)
                    Offset = -50;
                else if (Offset > 50)
                    Offset = 50;
                sens.Calibration1 = (long)Offset * 10;
                profile2Change = true;
            }

            // Stored as Recovery, clamped to 0..10 and flagged as general config 2.
            if (failedTransmissionsBeforeLinkMode.HasValue)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                general2Change = true;
            }

            sens.GeneralConfigDirty = generalChange;
            sens.GeneralConfig2Dirty = general2Change;
            sens.ProfileConfigDirty = profileChange;
            sens.ProfileConfig2Dirty = profile2Change;
        }
    }
}
