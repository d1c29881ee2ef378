/*
 * Decodes a low-range RTD temperature from raw bytes in tenths of a degree and converts caller
 * settings into tenth-degree integer fields on a sensor. GetDefaults sets threshold limits of
 * -2500 to 2500 tenths and picks calibration defaults by platform string. The update, calibration
 * and SensorEdit methods read these limits back through GetDefaults, which they call with the
 * sensor's firmware version and generation type. SensorEdit first works out which configuration
 * groups changed and then assigns all three dirty flags at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    public class TemperatureRTDLowBase : TemperatureBase
    {
        public static Int64 BelvadorApplicationID { get { return 46; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public static TemperatureRTDLowBase Create(int state, Byte[] rawData)
        {
            TemperatureRTDLowBase t = new TemperatureRTDLowBase();
            // The signed 16-bit reading is in tenths of a degree, so 235 gives 23.5 and -50 gives
            // -5.0. rawData needs at least two bytes.
            t.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;
            return t;
        }

        public static Byte[] CalibrateFrame(Int64 sensorID, double temp)
        {
            return TemperatureBase.CalibrateFrame(sensorID, temp);
        }

        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> dict = _ApplicationBase.GetDefaults(version, platform);
            dict["DefaultMinimumThreshold"] = (Int64)(-25 * 100);
            dict["DefaultMaximumThreshold"] = (Int64)(25 * 100);
            // Matching is case-insensitive through ToUpper, and a null platform throws here. A
            // GEN2 platform that also contains POE gets 9950 for Calibration2; other GEN2
            // platforms get 10000, and only GEN2 platforms get a Calibration3 default.
            if (platform.ToUpper().Contains("GEN2"))
            {
                if (platform.ToUpper().Contains("POE"))
                {
                    dict["DefaultCalibration2"] = (Int64)(99.5 * 100);
                }
                else
                {
                    dict["DefaultCalibration2"] = (Int64)(100 * 100);
                }
                dict["DefaultCalibration1"] = (Int64)(0 * 100);
                dict["DefaultCalibration3"] = (Int64)(3);
            }
            else
            {
                dict["DefaultCalibration1"] = (Int64)(0 * 100);
                dict["DefaultCalibration2"] = (Int64)(100 * 100);
            }
            return dict;
        }


        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // The aware interval is only lowered to the new heartbeat, never raised.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The link interval is held to 0 to 250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, Boolean sendSensorUpdate)
        {
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, Boolean isFahrenheit, Boolean sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
            if (hysteresis < 0)
                hysteresis = 0;
            if (hysteresis > 5)
                hysteresis = 5;
            // The clamp to 0 to 5 runs on the caller's unit, then Fahrenheit is scaled by 5/9 and
            // the result is stored in truncated tenths. For example, 5°F gives 27.78, which is
            // stored as 27, and 5°C is stored as 50.
            sens.Hysteresis = (Int64)((hysteresis) * (isFahrenheit ? 5d / 9d : 1) * 10);

            // Thresholds become tenths of a degree Celsius, and the cast truncates toward zero.
            // Limits come from this class's defaults dictionary.
            sens.MinimumThreshold = (Int64)(isFahrenheit ? minimumThreshold.ToCelsius() * 10 : minimumThreshold * 10);
            if (sens.MinimumThreshold < minimumLimit)
                sens.MinimumThreshold = minimumLimit;
            if (sens.MinimumThreshold > maximumLimit)
                sens.MinimumThreshold = maximumLimit;

            sens.MaximumThreshold = (Int64)(isFahrenheit ? maximumThreshold.ToCelsius() * 10 : maximumThreshold * 10);
            if (sens.MaximumThreshold < minimumLimit)
                sens.MaximumThreshold = minimumLimit;
            if (sens.MaximumThreshold > maximumLimit)
                sens.MaximumThreshold = maximumLimit;

            // A crossed pair is resolved by raising the maximum. For example, a minimum of 30 and
            // a maximum of 20 in Celsius become 300 and 300.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }


        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualTemp, Boolean sendSensorUpdate)
        {
            Dictionary<String, Object> defaults = Belvador.TemperatureRTDLowBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Int64 tempValue = Int64.MinValue;

            // The cast truncates toward zero, so 23.47 becomes 234. The range check then accepts
            // -2500 to 2500 inclusive, that is -250.0 to 250.0 degrees.
            tempValue = (Int64)((double)actualTemp * 10);
            if (tempValue < Convert.ToInt64(defaults["DefaultMinimumThreshold"]) || tempValue > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                throw new Exception("Calibration value out of range!");

            sens.Calibration1 = tempValue;

            // Calibration is sent as a pending control command rather than through the profile
            // groups, so both profile dirty flags are cleared here.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<String, Object> defaults = Belvador.TemperatureRTDLowBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Boolean genConfigDirty = false;
            Boolean genConfig2Dirty = false;
            Boolean profileConfigDirty = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                else if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are given, the aware interval is capped to the already
                // clamped heartbeat. Otherwise the stored aware interval is lowered to match, as
                // in UpdateSensorHeartBeat.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat??_ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat??_ApplicationBase.DefaultReportInterval;
                genConfigDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                else if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // The cap is checked again after the aware interval is clamped, and with no new
                // heartbeat the stored ReportInterval is the ceiling. For example, a heartbeat of
                // 10 with an aware value of 15 stores 10 for both.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat??_ApplicationBase.DefaultActiveStateInterval;
                genConfigDirty = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                else if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat??Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileConfigDirty = true;
            }

            if (minimumThreshold != null)
            {
                Double umin = Convert.ToDouble(minimumThreshold);
                if (umin < -250)
                    umin = -250;
                if (umin > 250)
                    umin = 250;
                // Convert.ToInt64 rounds to the nearest integer, with ties going to even, unlike
                // the truncating cast in UpdateSensorProfileConfig1. So 23.46 becomes 234.6, which
                // is stored as 235. No Fahrenheit conversion is done here.
                Int64 min = Convert.ToInt64(umin * 10);
                sens.MinimumThreshold = min;
                profileConfigDirty = true;
            }

            if (maximumThreshold != null)
            {
                Double umax = Convert.ToDouble(maximumThreshold);
                if (umax < -250)
                    umax = -250;
                if (umax > 250)
                    umax = 250;
                Int64 max = Convert.ToInt64(umax * 10);
                sens.MaximumThreshold = max;

                // Ordering is checked only when a maximum is supplied; a lone minimum is stored
                // without comparing it to the current maximum.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileConfigDirty = true;
            }

            if (Hysteresis != null)
            {
                Double h = Convert.ToDouble(Hysteresis);
                if (h < 0)
                    h = 0;
                if (h > 5)
                    h = 5;
                // Hysteresis is clamped to 0 to 5 and stored in rounded tenths, so 2.25 becomes
                // 22.
                Int64 hys = Convert.ToInt64(h * 10);
                sens.Hysteresis = hys;
                profileConfigDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode??_ApplicationBase.DefaultRecovery;
                genConfig2Dirty = true;
            }

            // All three flags are assigned, so a call that leaves a group untouched also clears
            // any earlier pending flag for that group.
            sens.GeneralConfigDirty = genConfigDirty;
            sens.GeneralConfig2Dirty = genConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
        }

    }
}
