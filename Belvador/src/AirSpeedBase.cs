/*
 * Decodes air speed readings and manages the matching sensor settings. Create turns a raw byte
 * payload into Airspeed and Temperature, which Data exposes as named Datum pairs. The static
 * helpers write settings onto a sensor object in fixed-point tenths and clamp each value to a
 * range. They then mark which configuration groups must be resent through the GeneralConfig,
 * GeneralConfig2, ProfileConfig and ProfileConfig2 dirty flags. SensorEdit reads GetDefaults for
 * fallbacks, and the getters divide the stored tenths back down to whole units.
 */
#region Using Directives

using System;
using System.Collections.Generic;

#endregion

namespace Belvador
{
    #region Classes

    public class AirSpeedBase : _ApplicationBase
    {
        /// <summary>
        /// Both values are static, so callers can read the application ID 114 and its Interval
        /// profile without an instance.
        /// </summary>
        public static Int64 BelvadorApplicationID { get { return 114; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        #region Properties

        public double Airspeed { get; set; }
        public double Temperature { get; set; }

        /// <summary>
        /// A new list is built on every read, so changing the returned list does not touch Airspeed
        /// or Temperature; the values are already in whole units after Create's division by 10.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
				{
					new Datum("Airspeed", Airspeed),
					new Datum("Temperature", Temperature)
				};
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Reads two Int16 values in the platform's byte order, from offsets 0 and 2, so rawData
        /// needs at least four bytes or BitConverter throws. Each is divided by 10: a raw 253 gives
        /// 25.3 and a raw -15 gives -1.5.
        /// </summary>
        public static AirSpeedBase Create(int state, byte[] rawData)
        {
            var retval = new AirSpeedBase();

            retval.Airspeed = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10.0;
            retval.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 10.0;

            return retval;
        }

        /// <summary>
        /// Starts from the shared defaults and overwrites the keys below. The thresholds use the
        /// same tenths scale as SensorEdit, so 500 and -500 mean 50.0 and -50.0.
        /// </summary>
        public static Dictionary<String, Object> GetDefaults(Version version, string platform)
        {
            var retval = _ApplicationBase.GetDefaults(version, platform);
            retval["DefaultHysteresis"] = 0L;
            retval["DefaultMaximumThreshold"] = 500L;
            retval["DefaultMinimumThreshold"] = -500L;
            retval["DefaultCalibration1"] = 0L; 
            retval["DefaultCalibration2"] = 850L;
            retval["DefaultCalibration3"] = -400L;
            retval["DefaultCalibration4"] = Convert.ToInt64(0); 
            return retval;
        }

        /// <summary>
        /// Sets the report interval as given, with no range clamping, then lowers
        /// ActiveStateInterval so it never exceeds it; heartBeat 5 with an active interval of 10
        /// leaves both at 5. Passing false for sendSensorUpdate clears GeneralConfigDirty rather
        /// than leaving it as it was.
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
            // Both intervals are written first so the comparison below caps the active interval at
            // the new report interval.
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The link setting is clamped to 0 to 250 before it is stored.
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
            // Recovery is clamped to 0 to 10, the same range SensorEdit uses for
            // failedTransmissionsBeforeLinkMode.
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
            // Thresholds are stored in tenths. Each threshold is clamped to -500 to 500, the same
            // limits SensorEdit enforces.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // Hysteresis is limited to 0 to 5 here and then scaled, so 2.5 becomes 25.
            if (hysteresis < 0)
                hysteresis = 0;
            if (hysteresis > 5)
                hysteresis = 5;
            sens.Hysteresis = (long)(hysteresis * 10);
            sens.MinimumThreshold = (long)(minimumThreshold * 10);
            if (sens.MinimumThreshold < -500)
                sens.MinimumThreshold = -500;
            if (sens.MinimumThreshold > 500)
                sens.MinimumThreshold = 500;
            sens.MaximumThreshold = (long)(maximumThreshold * 10);
            if (sens.MaximumThreshold < -500)
                sens.MaximumThreshold = -500;
            if (sens.MaximumThreshold > 500)
                sens.MaximumThreshold = 500;
            // Runs after both clamps, so a minimum of 60 and a maximum of 40 become 600 and 400,
            // then 500 and 400, and finally 500 and 500.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Applies only the arguments that are not null, clamping each, and sets one local dirty
        /// flag per configuration group it touches. At the end all four sensor flags are
        /// overwritten, so a group this call did not touch has its flag reset to false.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? awareStateBuffer, int? altitude, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<String, Object> dgConfig = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            var GeneralConfigDirty = false;
            var GeneralConfig2Dirty = false;
            var ProfileConfigDirty = false;
            var ProfileConfig2Dirty = false;

            if (heartBeat != null)
            {
                // Clamped to the shared report interval limits before any comparison with the
                // aware state interval.
                if (heartBeat < _ApplicationBase.DefaultReportIntervalMinimum)
                    heartBeat = _ApplicationBase.DefaultReportIntervalMinimum;
                if (heartBeat > _ApplicationBase.DefaultReportIntervalMaximum)
                    heartBeat = _ApplicationBase.DefaultReportIntervalMaximum;
                // When both intervals are given, the aware state interval is capped at the new
                // heartbeat here and clamped again below; otherwise the sensor's current active
                // interval is lowered if it exceeds the new heartbeat. Example: heartBeat 10 with
                // awareStateHeartBeat 30 stores 10 for both.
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
            // Clamped to the same limits, then capped at the new heartbeat or, when none was
            // passed, at the sensor's stored ReportInterval, so the aware interval never exceeds
            // the report interval.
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
            // Thresholds change only when both are supplied. Each is scaled to tenths with
            // Convert.ToInt64, which rounds to nearest with ties to even, so 12.34 gives 123 and
            // 0.25 gives 2. Each is then clamped to -500 to 500, and the maximum is raised to the
            // minimum if it is below it.
            if (minimumThreshold != null && maximumThreshold != null)
            {
                Int64 newMinimumThreshold = Convert.ToInt64((minimumThreshold * 10.0));
                Int64 newMaximumThreshold = Convert.ToInt64((maximumThreshold * 10.0));

                if (newMinimumThreshold < -500)
                    newMinimumThreshold = -500;
                if (newMinimumThreshold > 500)
                    newMinimumThreshold = 500;

                if (newMaximumThreshold < -500)
                    newMaximumThreshold = -500;
                if (newMaximumThreshold > 500)
                    newMaximumThreshold = 500;

                if (newMaximumThreshold < newMinimumThreshold)
                    newMaximumThreshold = newMinimumThreshold;

                sens.MaximumThreshold = newMaximumThreshold;
                sens.MinimumThreshold = newMinimumThreshold;

                ProfileConfigDirty = true;
            }
            // Clamped to 0 to 10 and stored in tenths as Hysteresis, so 2.5 becomes 25;
            // GetAwareStateBuffer reads it back.
            if (awareStateBuffer != null)
            {
                if (awareStateBuffer < 0.0)
                    awareStateBuffer = 0.0;
                if (awareStateBuffer > 10.0)
                    awareStateBuffer = 10.0;
                Int64 newHysteresis = Convert.ToInt64((awareStateBuffer * 10.0));
                sens.Hysteresis = newHysteresis;
                ProfileConfigDirty = true;
            }
            // Altitude goes into Calibration4 unscaled and marks the ProfileConfig2 group, not
            // ProfileConfig.
            if (altitude != null)
            {
                if (altitude > 9000)//max that IIS supports is 9km
                    altitude = 9000;
                if (altitude < 0)
                    altitude = 0;
                sens.Calibration4 = altitude ?? Convert.ToInt64(dgConfig["DefaultCalibration4"]);
                ProfileConfig2Dirty = true;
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
            
            sens.GeneralConfigDirty = GeneralConfigDirty;
            sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
            sens.ProfileConfigDirty = ProfileConfigDirty;
            sens.ProfileConfig2Dirty = ProfileConfig2Dirty;

        }

        /// <summary>
        /// Integer division truncates toward zero, so a stored -125 returns -12 and 123 returns 12;
        /// the fractional tenth is lost.
        /// </summary>
        public static Int64 GetMinimumThreshold(BaseApplication.Sensor sensor)
        {
            return sensor.MinimumThreshold / 10;
        }

        public static Int64 GetMaximumThreshold(BaseApplication.Sensor sensor)
        {
            return sensor.MaximumThreshold / 10;
        }

        /// <summary>
        /// Returns whole units only: a stored Hysteresis of 25 returns 2.
        /// </summary>
        public static Int64 GetAwareStateBuffer(BaseApplication.Sensor sensor)
        {
            return sensor.Hysteresis / 10;
        }
        #endregion
    }

    #endregion
}
