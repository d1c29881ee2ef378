/*
 * Decodes a signed temperature, in tenths of a degree, from the first two payload bytes and
 * exposes it through Data. GetDefaults sets the threshold limits in tenths and picks one of two
 * calibration sets, depending on whether the platform name contains GEN2. CalibrateFrame passes
 * straight through to TemperatureBase. The edit methods clamp caller values and store temperatures
 * as whole tenths of a degree Celsius. They also cap the aware-state interval at the heartbeat,
 * and they raise a dirty flag for each configuration group they change.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    using BaseApplication;

    public class WaterTemperatureBase : TemperatureBase
    {
        public static long BelvadorApplicationID
        {
            get
            {
                return 65;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Water Temperature",Temp),
                };
            }
        }

        public static new WaterTemperatureBase Create(Int32 state, Byte[] rawData)
        {
            WaterTemperatureBase ret = new WaterTemperatureBase();
            // The signed 16-bit host-order value is divided by 10: raw 235 reads as 23.5 and raw
            // -45 reads as -4.5.
            ret.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;
            return ret;
        }

        public static new Dictionary<string, object> GetDefaults(System.Version version, String platform)
        {
            Dictionary<string, object> vals = _ApplicationBase.GetDefaults(version, platform);

            // The limits are in tenths of a degree and match the -40 to 125 Celsius range that
            // SensorEdit clamps to.
            vals["DefaultMinimumThreshold"] = (long)-400;
            vals["DefaultMaximumThreshold"] = (long)1250;

            // The match is case-insensitive. The GEN2 branch sets three calibration values and
            // does not set DefaultCalibration4 here.
            if (platform.ToUpper().Contains("GEN2"))
            {
                vals["DefaultCalibration1"] = (long)0;
                vals["DefaultCalibration2"] = (long)100000;
                vals["DefaultCalibration3"] = (long)3;
            }
            else
            {
                vals["DefaultCalibration1"] = (long)0;
                vals["DefaultCalibration2"] = (long)100000;
                vals["DefaultCalibration3"] = (long)560000;
                vals["DefaultCalibration4"] = (long)10000;
            }
            return vals;
        }

        public static new Byte[] CalibrateFrame(Int64 sensorID, Double temp)
        {
            // Static methods are not virtual, so a call made through WaterTemperatureBase resolves
            // to this method, which forwards the same arguments.
            return TemperatureBase.CalibrateFrame(sensorID, temp);
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Caps the aware-state interval at the new heartbeat; the heartbeat itself is not
            // clamped.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // The supplied aware interval is stored first and then lowered to the heartbeat if it
            // is longer: heartBeat 10 with activeStateInterval 30 stores 10 for both.
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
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
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isFahrenheit, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // The limits come from GetDefaults, so the thresholds below are clamped to -400..1250
            // tenths.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
            // Hysteresis is clamped to 0..5 in the caller's unit before conversion.
            if (hysteresis < 0)
                hysteresis = 0;
            if (hysteresis > 5)
                hysteresis = 5;
            // A Fahrenheit width is a difference, so it is scaled by 5/9 with no offset and then
            // stored in tenths. The cast truncates, so 3 F stores 16 (from 16.67) and 3 C stores
            // 30.
            sens.Hysteresis = (long)(hysteresis * (isFahrenheit ? 5.0 / 9.0 : 1.0) * 10.0);



            // Fahrenheit input goes through ExtentionMethods.ToCelsius before scaling to tenths.
            // The (long) cast truncates toward zero, so 22.37 C stores 223.
            sens.MinimumThreshold = (long)((isFahrenheit ? ExtentionMethods.ToCelsius(minimumThreshold) : minimumThreshold) * 10.0);
            if (sens.MinimumThreshold < minimumLimit)
                sens.MinimumThreshold = minimumLimit;
            if (sens.MinimumThreshold > maximumLimit)
                sens.MinimumThreshold = maximumLimit;

            sens.MaximumThreshold = (long)((isFahrenheit ? ExtentionMethods.ToCelsius(maximumThreshold) : maximumThreshold) * 10.0);
            if (sens.MaximumThreshold < minimumLimit)
                sens.MaximumThreshold = minimumLimit;
            if (sens.MaximumThreshold > maximumLimit)
                sens.MaximumThreshold = maximumLimit;

            // This runs after both thresholds are clamped, so a minimum above the maximum pulls
            // the maximum up: 300 and 200 tenths both become 300.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            // Only the profile group is flagged, and only when sendSensorUpdate is true.
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// This method allow for modifications to various aspects of a sensor
        /// </summary>
        /// <param name="sens">ISensor to modify</param>
        /// <param name="heartBeat">Heartbeat.  Values outside 0.017 to 720 will be clamped.</param>
        /// <param name="awareStateHeartBeat">Aware state heartbeat.  Values outside 0.017 to 720 will be clamped and it is never longer than the heartbeat.</param>
        /// <param name="assessmentsPerHeartBeat">Assessments per Heartbeat.  Values outside 1 to 250 will be clamped.</param>
        /// <param name="minimumThreshold">Minimum temperature threshold in Celsius (value will be 0.1 incremented).  Values outside (-40C) to (125C) will be clamped.</param>
        /// <param name="maximumThreshold">Maximum temperature threshold in Celsius (value will be 0.1 incremented).  Values outside (-40C) to (125C) will be clamped.</param>
        /// <param name="Hysteresis">Hysteresis Widening After Threshold Exceeded.  Values outside 0 to 5 will be clamped.</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Failed Transmissions Before Link Mode.  Values outside 0 to 10 will be clamped.</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            // FirmwareVersion must parse as a System.Version string, and GenerationType selects
            // the calibration branch of the defaults.
            Dictionary<string, object> defaults = WaterTemperatureBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalCFGChanged = false;
            bool generalCFG2Changed = false;
            bool profileCFGChanged = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are given, aware is capped by the clamped heartbeat here and
                // again after its own clamp, so heartBeat 1000 with aware 800 stores 720 for each.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalCFGChanged = true;
            }

            if (awareStateHeartBeat != null)
            {

                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // Without a new heartbeat, aware is capped at the stored ReportInterval, so aware
                // 30 against a stored 10 gives 10.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                generalCFGChanged = true;
            }

            if (assessmentsPerHeartBeat != null)
            {

                // Assessments per heartbeat are clamped to 1..250.
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);

                profileCFGChanged = true;
            }

            if (minimumThreshold != null)
            {
                // Thresholds are clamped in Celsius before scaling. Unlike the cast in the
                // obsolete method, Convert.ToInt64 rounds to nearest, so 22.37 stores 224 here
                // rather than 223.
                double cleanInput = Convert.ToDouble(minimumThreshold);
                if (cleanInput < -40)
                    cleanInput = -40;
                if (cleanInput > 125)
                    cleanInput = 125;

                long canBUsed = Convert.ToInt64(cleanInput * 10.0);
                sens.MinimumThreshold = canBUsed;
                profileCFGChanged = true;
            }

            if (maximumThreshold != null)
            {
                double cleanInput = Convert.ToDouble(maximumThreshold);
                if (cleanInput < -40)
                    cleanInput = -40;
                if (cleanInput > 125)
                    cleanInput = 125;

                long canBUsed = Convert.ToInt64(cleanInput * 10.0);
                sens.MaximumThreshold = canBUsed;

                // This uses the stored minimum, which is the new one when both thresholds are
                // given in the same call.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
               
                profileCFGChanged = true;
            }

            if (Hysteresis != null)
            {
                // Hysteresis is clamped to 0..5 degrees and stored in tenths, so 1.5 becomes 15;
                // no Fahrenheit scaling applies here.
                double cleanInput = Convert.ToDouble(Hysteresis);
                if (cleanInput < 0)
                    cleanInput = 0;
                if (cleanInput > 5)
                    cleanInput = 5;

                long canBUsed = Convert.ToInt64(cleanInput * 10.0);  
                sens.Hysteresis = canBUsed;

                profileCFGChanged = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalCFG2Changed = true;
            }

            // The flags are assigned, not combined, so any group this call did not touch has its
            // pending update cleared.
            sens.GeneralConfigDirty = generalCFGChanged;
            sens.GeneralConfig2Dirty = generalCFG2Changed;
            sens.ProfileConfigDirty = profileCFGChanged;
        }
    }
}
