/*
 * Turns raw sensor messages into a pressure reading, supplies default configuration values, builds
 * an 8-byte calibration frame and applies clamped configuration edits to a sensor object. Create
 * decodes the first two message bytes, and GetDefaults layers this application's values over
 * _ApplicationBase.GetDefaults. The edit methods write interval, threshold, hysteresis, recovery
 * and stabilization fields on the sensor, then set dirty flags that mark which configuration
 * groups should be sent. Thresholds and hysteresis are stored as whole tenths, so an input of 12.3
 * becomes 123. The stabilization delay lives in the low 16 bits of Calibration3, which
 * SetStabilizationDelay writes and GetStabilizationDelay reads.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvador;

// 300 = 300 PSI
// P = Pressure
namespace Belvador
{
	/// <summary>
	/// Application ID 82 with an interval profile. Static members carry the per-application
	/// behaviour, while an instance holds one decoded reading.
	/// </summary>
	public class Pressure300PSIBase : PressureNPSIBase
	{
		public static long BelvadorApplicationID
		{
			get { return 82; }
		}
		public static eApplicationProfileType ProfileType
		{
			get { return eApplicationProfileType.Interval; }
		}

		/// <summary>
		/// The state argument is not read. Only bytes 0 and 1 of rawData are used, as an unsigned
		/// 16-bit value divided by 10. On a little-endian machine the bytes E8 03 give 1000, so
		/// Pressure is 100.0. If there are fewer than two bytes, BitConverter throws.
		/// </summary>
		public static Pressure300PSIBase Create(int state, byte[] rawData)
		{
			var app = new Pressure300PSIBase();

			// In the accessors below, rawData arg is assumed to be an 8 byte array of 
			// raw message bytes from the sensor. See Belvador's communication protocol 
			// spec (available with your OEM agreement) for details.
			

			app.Pressure = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 10;

			return app;
		}

		public double Pressure { get; set; }

		/// <summary>
		/// Builds a fresh single-entry list labelled Pressure on every read.
		/// </summary>
		public override List<Datum> Data
		{
			get
			{
				return new List<Datum>
				{
					new Datum("Pressure", Pressure),
				};
			}
		}

		/// <summary>
		/// Starts from the base dictionary and overwrites or adds keys, each a long. The platform
		/// is matched on the substring GEN2 after upper-casing, so a null platform makes ToUpper
		/// throw.
		/// </summary>
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			var defaults = _ApplicationBase.GetDefaults(version, platform); // return base defaults
			defaults["DefaultHysteresis"] = 0L;
			defaults["DefaultMinimumThreshold"] = 0L; // 0.0, resolution is tenths
			defaults["DefaultMaximumThreshold"] = 3000L; // 300.0, resolution is tenths
			defaults["DefaultCalibration1"] = 500L; //offset 50.0, res is tenths - added to all readings before converting to psi 
			defaults["DefaultCalibration2"] = 4500L; // 450.0 // Slope that we receive from sensor * 10 for human reading
			defaults["DefaultCalibration4"] = 3000L; // 300.0 // PSI * 10 for human reading
			// On GEN2 platforms Calibration3 packs two 16-bit fields, and its low word is what
			// GetStabilizationDelay reads.
			if (platform.ToUpper().Contains("GEN2"))
				defaults["DefaultCalibration3"] = 0x000302EEL; // First 2 bytes - Sleep duration in milliseconds, second 2 bytes - Anolog settling delay in milliseconds 
			else
				defaults["DefaultCalibration3"] = 750L; // 750 milliseconds Anolog settling delay 
			return defaults;
		}

		/// <summary>
		/// Frame layout: byte 0 is the state code, bytes 1–4 the low four bytes of sensorID, byte 5
		/// a selector and bytes 6–7 the PSI value. Convert.ToUInt16 rounds psi to the nearest
		/// integer and throws OverflowException below 0 or above 65535. Zero selects code 3 and
		/// leaves bytes 6–7 zero. Any other value selects 4; for example, psi 120 writes 78 00 on a
		/// little-endian machine.
		/// </summary>
		public static byte[] getCalibrationValue(long sensorID, double psi)
		{
			ushort sendPSI = System.Convert.ToUInt16(psi);

			var s = 8;
			var buff = new byte[s];
			//state
			buff[0] = 0x74;

			//sensor
			Array.Copy(BitConverter.GetBytes(sensorID), 0, buff, 1, 4);

			//1 byte
			buff[5] = sendPSI == 0 ? (byte)3 : (byte)4;

			//2 bytes
			if (sendPSI != 0)
				Array.Copy(BitConverter.GetBytes((Int16)sendPSI), 0, buff, 6, 2);

			return buff;
		}

		/// <summary>
		/// Pulls ActiveStateInterval down so it never exceeds the new report interval. The dirty
		/// flag is assigned, not combined, so passing false clears a pending general update.
		/// </summary>
		public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
		{
			sens.ReportInterval = heartBeat;
			if (sens.ReportInterval < sens.ActiveStateInterval)
				sens.ActiveStateInterval = sens.ReportInterval;
			sens.GeneralConfigDirty = sendSensorUpdate;
		}
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
		{
			// Both intervals are written before the cap, so an aware interval longer than the
			// heartbeat ends up equal to it. TransmitIntervalLink is then clamped to 0..250.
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
		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
		{
			// Recovery is clamped to 0..10 before it is stored.
			if (recovery < 0)
				recovery = 0;
			if (recovery > 10)
				recovery = 10;
			sens.Recovery = recovery;
			sens.GeneralConfig2Dirty = sendSensorUpdate;
		}

		[Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
		public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
		{
			// measurementsPerTransmission is stored without checks. Hysteresis is clamped to 0..5
			// and truncated to tenths, so 2.37 becomes 23.
			sens.MeasurementsPerTransmission = measurementsPerTransmission;

			// start - calculated value checking (validation)
			if (hysteresis < 0d)
				hysteresis = 0;
			if (hysteresis > 5)
				hysteresis = 5;
			sens.Hysteresis = (long)(hysteresis * 10);

			// Thresholds are truncated to tenths and clamped to 0..Calibration4. With the default
			// 3000, a request of 350.0 becomes 3000. The last step raises the maximum to the
			// minimum, so the pair never inverts.
			sens.MinimumThreshold = (long)(minimumThreshold * 10);
			if (sens.MinimumThreshold < 0)
				sens.MinimumThreshold = 0;
			if (sens.MinimumThreshold > sens.Calibration4)
				sens.MinimumThreshold = sens.Calibration4;
			sens.MaximumThreshold = (long)(maximumThreshold * 10);
			if (sens.MaximumThreshold < 0)
				sens.MaximumThreshold = 0;
			if (sens.MaximumThreshold > sens.Calibration4)
				sens.MaximumThreshold = sens.Calibration4;
			if (sens.MinimumThreshold > sens.MaximumThreshold)
				sens.MaximumThreshold = sens.MinimumThreshold;

			sens.ProfileConfigDirty = sendSensorUpdate;
		}

		public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualPSI, double observedPSI, bool sendSensorUpdate)
		{
			// Delegates unchanged to the shared pressure calibration in PressureNPSIBase.
			PressureNPSIBase.UpdateSensorCalibration(sens, actualPSI, observedPSI, sendSensorUpdate);
		}
        /// <summary>
        /// A null argument leaves its field untouched. Each given value is clamped, stored and
        /// recorded in one of four change flags, which are assigned to the sensor's dirty flags at
        /// the end, so a group not touched in this call ends up false. defaults is built from
        /// sens.FirmwareVersion, so a version string that Version cannot parse throws before
        /// anything changes.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? awareStateBuffer, int? stabilizationDelay, int? failedTransmissionsBeforeLinkMode)
        {
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool profileChange = false;
            bool generalChange = false;
            bool profile2Change = false;
            bool general2Change = false;

            // The heartbeat is clamped to 0.017..720. If an aware value is also given, it is
            // capped to the heartbeat here and clamped again below; otherwise the stored
            // ActiveStateInterval is lowered if it exceeds the new heartbeat. Example: heartBeat
            // 10 with awareStateHeartBeat 30 stores 10 for both.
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
            // When no heartbeat is given, the aware interval is capped by the sensor's current
            // ReportInterval instead.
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
            // Clamped to 0..300 PSI, then scaled to tenths with rounding: 12.34 becomes 123.
            if (minimumThreshold.HasValue)
            {
                if (minimumThreshold < (double)0)
                    minimumThreshold = 0;
                if (minimumThreshold > (double)300)
                    minimumThreshold = 300;
                long realMinimumThreshold = Convert.ToInt64(minimumThreshold * 10);
                sens.MinimumThreshold = realMinimumThreshold;
                profileChange = true;
            }
            // Compared against the sensor's MinimumThreshold after any update just above, so this
            // block must stay after the minimum block. A maximum below the minimum is raised to
            // it.
            if (maximumThreshold.HasValue)
            {
                if (maximumThreshold < (double)0)
                    maximumThreshold = 0;
                if (maximumThreshold > (double)300)
                    maximumThreshold = 300;
                long realMaximumThreshold = Convert.ToInt64(maximumThreshold * 10);
                sens.MaximumThreshold = realMaximumThreshold;
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileChange = true;
            }
            // awareStateBuffer feeds Hysteresis. It is clamped to 0..5 and rounded to tenths, so
            // 2.5 becomes 25.
            if (awareStateBuffer.HasValue)
            {
                if (awareStateBuffer < (double)0)
                    awareStateBuffer = 0;
                if (awareStateBuffer > (double)5)
                    awareStateBuffer = 5;
                long realAwareStateBuffer = Convert.ToInt64(awareStateBuffer * 10);
                sens.Hysteresis = realAwareStateBuffer;
                profileChange = true;
            }


            // Clamped to 0..60000 so it fits the 16-bit low word of Calibration3. The change is
            // flagged as profile config 2.
            if (stabilizationDelay.HasValue)
            {
                if (stabilizationDelay < 0)
                {
                    stabilizationDelay = 0;
                }
                else if (stabilizationDelay > 60000)
                {
                    stabilizationDelay = 60000;
                }
                SetStabilizationDelay(sens, stabilizationDelay ?? 750);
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

		// Gen 2 only, not backward compatible with Gen 1
		public static int GetStabilizationDelay(BaseApplication.ISensor sensor)
		{
			// low word
			return (int)sensor.Calibration3 & 0xffff;
		}
		/// <summary>
		/// Keeps the upper 16 bits of Calibration3 and ORs value into the lower 16. Callers pass
		/// 0..65535, as SensorEdit does, since a larger value overlaps the upper word. Example:
		/// 0x00010000 with value 750 gives 0x000102EE.
		/// </summary>
		public static void SetStabilizationDelay(BaseApplication.ISensor sensor, int value)
		{
			// low word
			long highWord = (uint)sensor.Calibration3 & 0xffff0000;
			sensor.Calibration3 = (highWord | (uint)value);
		}
	}
}
