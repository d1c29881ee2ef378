/*
 * Handles a temperature sensor whose readings, thresholds and hysteresis are kept as signed tenths
 * of a degree Celsius. Incoming two-byte readings are scaled to degrees, CalibrateFrame builds an
 * eight-byte calibration command, and GetDefaults layers threshold limits and platform-dependent
 * calibration values on the shared base defaults. SensorEdit and the older Update* methods
 * validate input, store it in tenths on the sensor, and set the dirty flags that mark which
 * configuration blocks changed. The Get* readers divide back to whole degrees.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    public class TemperatureBase : _ApplicationBase
    {
        /// <summary>
        /// Property BelvadorApplicationID Long(2)
        /// Property ProfileType eApplicationProfileType(Interval)
        /// Property Temp Double
        /// Property Data List of Datum
        /// Method Create - Returns new TemperatureBase object
        /// Method CalibrateFrame - Return Calibration Frame (8 byte frame)
        /// Method GetDefaults - Returns Dictionary (string, object) pairs
        /// Method UpdateSensorHeartBeat - void
        /// Method UpdateSensorGeneralConfig1 - void (Deprecated)
        /// Method UpdateSensorGeneralConfig2 - void (Deprecated)
        /// Method UpdateSensorProfileConfig1 - void (Deprecated)
        /// Method SensorEdit - void
        /// Method GetMinimumThreshold - Returns the long MinimumThreshold/10
        /// Method GetMaximumThreshold - Returns the long MaximumThreshold/10
        /// Method GetHysteresis - Returns the long Hysteresis/10
        /// Method ToCelsius - Double, converst Fahrenheit to Celsius
        /// Method ToFahrenheit - Double, converts Celsius to Fahrenheit
        /// </summary>
        public static long BelvadorApplicationID { get { return 2; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        public double Temp { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Temperature", this.Temp)
                };
            }
        }

        public static TemperatureBase Create(int state, byte[] rawData)
        {
            TemperatureBase result = new TemperatureBase();
            // Reads a signed 16-bit value in tenths of a degree, in the machine's byte order; for
            // example raw 235 gives 23.5 and raw -400 gives -40.0.
            result.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;

            return result;
        }

        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            int lng = 8; //1 for command + 4 for id + 1 for Type + 2 for value

            byte[] frame = new byte[lng];
            frame[0] = 116;
            // Only the first four of the eight bytes BitConverter produces for the long ID are
            // copied.
            System.Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
            frame[5] = 3;
            // Convert.ToInt16 rounds to nearest and throws OverflowException outside the Int16
            // range; for example 22.5 becomes 225, written as two bytes in the machine's byte
            // order.
            System.Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp * 10)), 0, frame, 6, 2);

            return frame;
        }

        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dictionary = _ApplicationBase.GetDefaults(version, platform);

            // Limits are in tenths, so -400 and 1250 allow -40.0 to 125.0 degrees, matching the
            // clamps in SensorEdit.
            dictionary["DefaultMinimumThreshold"] = -400L;
            dictionary["DefaultMaximumThreshold"] = 1250L;

            // Upper-cased substring tests: a GEN2 platform name that also contains POE gets the
            // first Calibration2 value, and other GEN2 names get the second. Non-GEN2 platforms
            // get a fixed set that also includes Calibration4.
            if (platform.ToUpper().Contains("GEN2"))
            {
                if (platform.ToUpper().Contains("POE"))
                {
                    dictionary["DefaultCalibration2"] = 106258L;
                }
                else
                {
                    dictionary["DefaultCalibration2"] = 100000L;
                }

                dictionary["DefaultCalibration1"] = 0L;
                dictionary["DefaultCalibration3"] = 3L;
            }
            else
            {
                dictionary["DefaultCalibration1"] = 0L;
                dictionary["DefaultCalibration2"] = 100000L;
                dictionary["DefaultCalibration3"] = 560000L;
                dictionary["DefaultCalibration4"] = 10000L;
            }

            return dictionary;
        }

        /// <summary>
        /// As in the analog version, the active-state interval is capped at the new heartbeat. The
        /// dirty flag is overwritten, so false clears a pending update.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;

            // The cap runs after both intervals are assigned, so an active-state interval larger
            // than the heartbeat is lowered to it.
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
            // Recovery count is clamped to 0 to 10, the same range SensorEdit enforces.
            if (recovery < 0)
                recovery = 0;
            else if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isFahrenheit, bool sendSensorUpdate)
        {
            // Stored as given, while SensorEdit clamps this setting to 1 to 250.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

            // Clamped to 0 to 5 in the input unit. Since hysteresis is a difference, a Fahrenheit
            // value is only scaled by 5/9, with no offset: 5 becomes 5 * 5/9 * 10 = 27.7, which
            // the cast truncates to 27 tenths.
            if (hysteresis < 0)
                hysteresis = 0;
            else if (hysteresis > 5)
                hysteresis = 5;

            sens.Hysteresis = (long)(hysteresis * (isFahrenheit ? (5.0 / 9.0) : 1) * 10);

            // Fahrenheit input goes through ExtentionMethods.ToCelsius before scaling to tenths.
            // The cast truncates toward zero, then the result is clamped to the limits from
            // GetDefaults.
            sens.MinimumThreshold = (long)(isFahrenheit ? ExtentionMethods.ToCelsius(minimumThreshold) * 10 : minimumThreshold * 10);
            if (sens.MinimumThreshold < minimumLimit)
                sens.MinimumThreshold = minimumLimit;
            if (sens.MinimumThreshold > maximumLimit)
                sens.MinimumThreshold = maximumLimit;

            sens.MaximumThreshold = (long)(isFahrenheit ? ExtentionMethods.ToCelsius(maximumThreshold) * 10 : maximumThreshold * 10);
            if (sens.MaximumThreshold < minimumLimit)
                sens.MaximumThreshold = minimumLimit;
            if (sens.MaximumThreshold > maximumLimit)
                sens.MaximumThreshold = maximumLimit;

            // Raising the maximum to the minimum keeps MinimumThreshold no greater than
            // MaximumThreshold after both are clamped.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Follows the same null-means-unchanged pattern as the analog SensorEdit, without the
        /// power and delay settings. FirmwareVersion must parse as a Version because defaults are
        /// looked up first.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = TemperatureBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool gc = false;
            bool gc2 = false;
            bool pc = false;

            // Bounded to 0.017 to 720. With no aware-state value given, the stored active-state
            // interval is lowered to the new heartbeat if it is larger.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 12 * 60)
                    heartBeat = 12 * 60;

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
                gc = true;
            }

            // Clamped to the same bounds, then capped by this call's heartbeat or, when none was
            // given, by the stored report interval; for example awareStateHeartBeat 60 with a
            // stored report interval of 10 stores 10.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 12 * 60)
                    awareStateHeartBeat = 12 * 60;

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
                gc = true;
            }

            if(assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                pc = true;
            }

            if (minimumThreshold != null)
            {
                // Degrees are clamped to -40 to 125 before scaling to tenths; Convert.ToInt64
                // rounds to nearest, so 22.46 becomes 225.
                double minimumThresholdDbl = Convert.ToDouble(minimumThreshold);
                if (minimumThresholdDbl < -40)
                    minimumThresholdDbl = -40;
                if (minimumThresholdDbl > 125)
                    minimumThresholdDbl = 125;
                long minimumThresholdLng = Convert.ToInt64((minimumThresholdDbl * 10));

                sens.MinimumThreshold = minimumThresholdLng;
                pc = true;
            }

            if (maximumThreshold!= null)
            {
                double maximumThresholdDbl = Convert.ToDouble(maximumThreshold);
                if (maximumThresholdDbl < -40)
                    maximumThresholdDbl = -40;
                if (maximumThresholdDbl > 125)
                    maximumThresholdDbl = 125;
                long maximumThresholdLng = Convert.ToInt64((maximumThresholdDbl * 10));

                sens.MaximumThreshold = maximumThresholdLng;
                // When both thresholds come in one call, this compares against the minimum stored
                // above, so the maximum is raised to it rather than left below.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                pc = true;
            }

            if(Hysteresis != null)
            {
                // Clamped to 0 to 5 degrees, so the stored value is at most 50 tenths.
                double hysteresisDbl = Convert.ToDouble(Hysteresis);
                if (hysteresisDbl < 0)
                    hysteresisDbl = 0;
                if (hysteresisDbl > 5)
                    hysteresisDbl = 5;
                long hysteresisLng = Convert.ToInt64((hysteresisDbl * 10));
                
                sens.Hysteresis = hysteresisLng;
                pc = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                gc2 = true;
            }

            // These three flags are overwritten, so a block with no edited setting in this call
            // has any pending flag cleared; ProfileConfig2Dirty is left as it was.
            sens.GeneralConfigDirty = gc;
            sens.GeneralConfig2Dirty = gc2;
            sens.ProfileConfigDirty = pc;
        }

        public static long GetMinimumThreshold(Sensor sensor)
        {
            // Integer division truncates toward zero: 255 gives 25 and -405 gives -40.
            return sensor.MinimumThreshold / 10;
        }

        public static long GetMaximumThreshold(Sensor sensor)
        {
            return sensor.MaximumThreshold / 10;
        }

        public static long GetHysteresis(Sensor sensor)
        {
            return sensor.Hysteresis / 10;
        }

        public static double ToCelsius(double Fahrenheit)
        {
            // Example: 212 gives (212 - 32) * 5/9 = 100, and 32 gives 0.
            return (Fahrenheit - 32) * (5.0 / 9.0);
        }

        public static double ToFahrenheit(double Celsius)
        {
            // Inverse of ToCelsius: 100 gives 100 * 9/5 + 32 = 212, and -40 maps to -40 in both
            // directions.
            return Celsius * (9.0 / 5.0) + 32;
        }
    }
}
