/*
 * Turns a battery-voltage payload into a Voltage reading and edits a sensor object's configuration
 * fields for that reading. Create decodes the payload, Data exposes the decoded value, and
 * GetDefaults supplies the threshold limits and calibration values. UpdateSensorProfileConfig1 and
 * SensorEdit clamp against those limits. Voltages, thresholds and hysteresis are kept on the
 * sensor in thousandths, so setters multiply by 1000 and the Get methods divide by 1000. The
 * setters mark which configuration groups changed through the sensor's dirty flags, while
 * UpdateSensorCalibration clears the profile flags and raises a pending control command instead.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class BatteryHealthBase : _ApplicationBase
    {
        #region "Properties"

        public static long BelvadorApplicationID { get { return 59; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double Voltage { get; set; }

        /// <summary>
        /// Builds a new one-item list on every read, so a caller that changes the list leaves
        /// Voltage untouched.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum> {
                    new Datum("Voltage", Voltage)
                };
            }
        }

        #endregion // Properties

        public static BatteryHealthBase Create(int state, byte[] rawData)
        {
            BatteryHealthBase item = new BatteryHealthBase();
            // Reads an unsigned 16-bit value from the first two bytes in the machine's byte order
            // and scales it from thousandths, so raw 3300 gives 3.3; rawData needs at least two
            // bytes or BitConverter throws.
            item.Voltage = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 1000.0;
            return item;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
	        // Starts from the shared defaults of _ApplicationBase and overrides only the keys set
	        // below.
	        Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

	        // Threshold limits are in thousandths, so 0 to 50000 lets callers pass thresholds from
	        // 0.0 to 50.0.
	        defaults["DefaultMinimumThreshold"] = Convert.ToInt64(      0);
	        defaults["DefaultMaximumThreshold"] = Convert.ToInt64(  50000);

	        // Matches case-insensitively anywhere in the platform string, so any platform
	        // containing gen2 takes the first calibration set; a null platform throws before
	        // either branch.
	        if (platform.ToUpper().Contains("GEN2"))
	        {
		        defaults["DefaultCalibration1"] = Convert.ToInt64(181432);
		        defaults["DefaultCalibration2"] = Convert.ToInt64(3);
		        defaults["DefaultCalibration3"] = Convert.ToInt64(0);
		        defaults["DefaultCalibration4"] = Convert.ToInt64(0);
	        }
	        else
	        {
		        defaults["DefaultCalibration1"] = Convert.ToInt64(26069);
		        defaults["DefaultCalibration2"] = Convert.ToInt64(0);
		        defaults["DefaultCalibration3"] = Convert.ToInt64(0);
		        defaults["DefaultCalibration4"] = Convert.ToInt64(0);
	        }

	        return defaults;
        }

        public static byte[] CalibrateFrame(long sensorID, double voltage)
        {
            // Builds an eight-byte frame. Byte 0 is 0x74. Bytes 1 to 4 are the first four bytes of
            // sensorID's eight-byte encoding in machine byte order, so on little-endian hosts only
            // its low 32 bits. Byte 5 is 3, and bytes 6 and 7 hold the voltage in thousandths.
            int length = 8;
            byte[] calibrationFrame = new byte[length];
            calibrationFrame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, calibrationFrame, sizeof(byte), sizeof(Int32));
            calibrationFrame[5] = 3;
            // Convert.ToInt16 rounds to the nearest integer, so 3.3 gives 3300; voltages above
            // 32.767 or below -32.768 throw OverflowException.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(voltage * 1000.0)), 0, calibrationFrame, 6, sizeof(Int16));
            return calibrationFrame;
        }
        
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            // Uses one interval for both normal and aware reporting; the flag only marks the
            // general configuration group for sending.
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = sens.ReportInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Clamps to 0 through 250, so 300 stores 250.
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
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // Limits come from GetDefaults for this sensor's firmware and platform;
            // FirmwareVersion must parse as a Version or the constructor throws.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

            if (hysteresis < 0.0)
                hysteresis = 0.0;
            if (hysteresis > 5.0)
                hysteresis = 5.0;
            // The cast truncates toward zero after clamping to 0.0 through 5.0, so 1.2345 stores
            // 1234.
            sens.Hysteresis = (long)(hysteresis * 1000.0);

            // Thresholds are scaled by truncating casts and clamped to the limits, so 60.0 becomes
            // 60000 and then 50000.
            sens.MinimumThreshold = (long)(minimumThreshold * 1000.0);
            if (sens.MinimumThreshold < minimumLimit)
                sens.MinimumThreshold = minimumLimit;
            if (sens.MinimumThreshold > maximumLimit)
                sens.MinimumThreshold = maximumLimit;
            sens.MaximumThreshold = (long)(maximumThreshold * 1000.0);
            if (sens.MaximumThreshold < minimumLimit)
                sens.MaximumThreshold = minimumLimit;
            if (sens.MaximumThreshold > maximumLimit)
                sens.MaximumThreshold = maximumLimit;
            // If the clamped minimum exceeds the maximum, the maximum is raised to match; the
            // minimum is never lowered.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double lastReading, double reading, bool sendSensorUpdate)
        {
            // Both readings are truncated to thousandths, and the update runs only when each is at
            // least 0.001; otherwise the sensor is left as it was.
            int lastreading = (int)(lastReading * 1000);
            int readreading = (int)(reading * 1000);

            if (lastreading > 0 && readreading > 0)
            {
                // Scales Calibration1 by reading over lastReading through the whole-number
                // intermediate fv. With lastReading 3.0, reading 3.1 and Calibration1 26069, the
                // result lands near 26069 × 3100 / 3000 ≈ 26938, shifted by a few units from fv's
                // rounding.
                int fv = Convert.ToInt32((lastreading * (20470)) / sens.Calibration1);
                sens.Calibration1 = (readreading * (20470)) / fv;

                // Clears both profile dirty flags and sets PendingActionControlCommand from
                // sendSensorUpdate instead of marking a configuration group.
                sens.ProfileConfigDirty = false;
                sens.ProfileConfig2Dirty = false;
                sens.PendingActionControlCommand = sendSensorUpdate;
            }
        }
        /// <summary>
        /// Applies only the non-null arguments, clamping each, and records which configuration
        /// groups changed. Thresholds and hysteresis go through Convert.ToInt64, which rounds,
        /// unlike the truncating casts in UpdateSensorProfileConfig1.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode, int? powerOptions, int? delayInMilliseconds)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool genConfigUpdate = false;
            bool profileConfigUpdate = false;
            bool genConfig2Update = false;
            bool updatePowerParameters = false;

            if (heartBeat != null)
            {
                // Clamped to 0.017 through 720, the same range applied to the aware interval
                // below.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // With both intervals given, the aware interval is capped at the heartbeat. With
                // only a heartbeat, a stored aware interval longer than the heartbeat is lowered
                // to it, so heartBeat 10 lowers a stored 15 to 10.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                genConfigUpdate = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // With no heartbeat argument, the aware interval is capped at the stored
                // ReportInterval, so aware 30 with ReportInterval 10 stores 10.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                genConfigUpdate = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileConfigUpdate = true;
            }

            if (minimumThreshold != null)
            {
                // Rounds to whole thousandths, then clamps to the default limits, so -1.0 stores 0
                // and 75.0 stores 50000.
                long MinThresh = Convert.ToInt64((minimumThreshold * 1000));
                if (MinThresh < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    MinThresh = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (MinThresh > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    MinThresh = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = MinThresh;
                profileConfigUpdate = true;
            }

            if (maximumThreshold != null)
            {
                long MaxThresh = Convert.ToInt64((maximumThreshold * 1000));
                if (MaxThresh < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    MaxThresh = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (MaxThresh > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    MaxThresh = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = MaxThresh;
                // Runs after the minimum block, so a minimum set in this same call is already
                // stored and the maximum is raised to it if lower.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileConfigUpdate = true;
            }

            if (Hysteresis != null)
            {
                if (Hysteresis < 0.0)
                    Hysteresis = 0.0;
                if (Hysteresis > 5.0)
                    Hysteresis = 5.0;

                // Clamped to 0.0 through 5.0 before scaling, so 2.5 stores 2500.
                long hys = Convert.ToInt64((Hysteresis * 1000));
                sens.Hysteresis = hys;

                profileConfigUpdate = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Failed transmissions before link mode are stored as Recovery, clamped to 0
                // through 10.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                genConfig2Update = true;
            }

            if (powerOptions != null)
            {
                // The option is clamped to 0 through 3 and stored unchanged in Calibration3, so -2
                // stores 0 and 7 stores 3.
                if (powerOptions < 0) powerOptions = 0;
                if (powerOptions > 3) powerOptions = 3;

                if (powerOptions == 0)
                {
                    sens.Calibration3 = 0;
                    updatePowerParameters = true;
                }
                else if (powerOptions == 1)
                {
                    sens.Calibration3 = 1;
                    updatePowerParameters = true;
                }
                else if (powerOptions == 2)
                {
                    sens.Calibration3 = 2;
                    updatePowerParameters = true;
                }
                else if (powerOptions == 3)
                {
                    sens.Calibration3 = 3;
                    updatePowerParameters = true;
                }
            }
            if (delayInMilliseconds != null)
            {
                // Delay is clamped to 0 through 30000 into Calibration4; power options and delay
                // share the second profile dirty flag.
                if (delayInMilliseconds < 0)
                {
                    sens.Calibration4 = 0;
                }
                else if (delayInMilliseconds > 30000)
                {
                    sens.Calibration4 = 30000;
                }
                else
                {
                    sens.Calibration4 = delayInMilliseconds ?? Convert.ToInt64(defaults["DefaultDefaultCalibration4"]);
                }
                updatePowerParameters = true;
            }

            // Each flag is overwritten, not combined, so a group this call did not touch is set to
            // false even if an earlier call had raised it.
            sens.GeneralConfigDirty = genConfigUpdate;
            sens.GeneralConfig2Dirty = genConfig2Update;
            sens.ProfileConfigDirty = profileConfigUpdate;
            sens.ProfileConfig2Dirty = updatePowerParameters;
        }

        public static long GetMinimumThreshold(BaseApplication.Sensor sensor)
        {
            // Integer division truncates the stored thousandths, so 2500 returns 2 and 999 returns
            // 0.
            return sensor.MinimumThreshold / 1000;
        }

        public static long GetMaximumThreshold(BaseApplication.Sensor sensor)
        {
            return sensor.MaximumThreshold / 1000;
        }

        public static long GetHysteresis(BaseApplication.Sensor sensor)
        {
            return sensor.Hysteresis / 1000;
        }
    }
}
