/*
 * Decodes and configures a motion-and-temperature sensor application. Create reads a motion flag
 * and a signed temperature in tenths from the payload, and Data exposes them together with the
 * report state. GetDefaults overlays this application's defaults on the base set, CalibrateFrame
 * builds an 8-byte calibration frame, and UpdateSensorCalibration stores a reference temperature.
 * SensorEdit clamps optional settings, scales temperatures and hysteresis to tenths, and sets
 * three dirty flags. The rearm time shares Calibration1 with other bits, so SetRearmTime and
 * GetRearmTime touch only its lower 16 bits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    public class MotionTempBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 91; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        public double Temp { get; set; }
        public bool Motion { get; set; }

        public int State { get; set; }
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Motion" ,Motion), 
                    new Datum("State" ,State),
                    new Datum("Temperature" ,Temp)
                };
            }
        }

        public static MotionTempBase Create(int state, byte[] rawData)
        {
            MotionTempBase msg = new MotionTempBase();
            msg.State = state;
            // Any nonzero first byte reads as motion.
            msg.Motion = Convert.ToBoolean(rawData[0]);
            // Bytes 1-2 are a signed 16-bit value in tenths, read in the machine's byte order, so
            // 215 reads as 21.5 and -55 as -5.5. Fewer than 3 bytes makes the read throw.
            msg.Temp = (Convert.ToDouble(BitConverter.ToInt16(rawData, 1)) / 10);

            return msg;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the base defaults and overwrites only the hysteresis, threshold and
            // calibration keys set below.
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);

            dict["DefaultHysteresis"] = 1966080L;
            dict["DefaultMinimumThreshold"] = 4294966896L;
            dict["DefaultMaximumThreshold"] = 1250L;
            dict["DefaultCalibration1"] = 2329L;
            dict["DefaultCalibration2"] = 100000L;
            dict["DefaultCalibration3"] = 560000L;
            dict["DefaultCalibration4"] = 10000L;

            return dict;
        }

        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            int sigSize = 8;
            byte[] sig = new byte[sigSize];
            // Uses the same layout as the other calibration frame, except that byte 5 is fixed at
            // 3. temp is sent in tenths and rounded by Convert.ToInt16, so 21.6 becomes 216;
            // values outside the Int16 range throw.
            sig[0] = 0x74;

            Array.Copy(BitConverter.GetBytes(sensorID), 0, sig, 1, 4);
            sig[5] = 3;
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16((temp * 10))), 0, sig, 6, 2);
            return sig;
        }

        /// <summary>
        /// The temperature is scaled to tenths and then rounded, so 21.6 is stored as 216. The range
        /// check on Calibration1 throws after the dirty flags are already cleared.
        /// </summary>
        public static void UpdateSensorCalibration(BaseApplication.Sensor sensor, double actualTemp, bool sendSensorUpdate)
        {
            sensor.Calibration2 = Convert.ToInt64(actualTemp * 10);

            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
            // The check compares Calibration1, not the Calibration2 value just stored, against
            // both thresholds. When it throws, Calibration2 stays changed and
            // PendingActionControlCommand keeps its earlier value.
            if (sensor.Calibration1 < sensor.MinimumThreshold || sensor.Calibration1 > sensor.MaximumThreshold)
                throw new Exception("Calibration value out of range!");
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, int? timeToReArm, int? enterAwareStateWhen, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            // A null argument leaves its setting untouched. GetDefaults runs first, so an
            // unparsable FirmwareVersion throws before any field changes.
            var defaultVals = GetDefaults(new System.Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            #region Validate Values
            // Uses the same heartbeat and aware-heartbeat rules as the current sensor: both are
            // clamped to 0.017-720, and the aware interval is never left longer than the report
            // interval.
            if (heartBeat != null)
            {
                if (heartBeat < .017)
                    heartBeat = .017;
                if (heartBeat > 720)
                    heartBeat = 720;

                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
            }


            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < .017)
                    awareStateHeartBeat = .017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;

                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalConfigDirty = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // The measurement count is clamped to 1-250.
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaultVals["DefaultMeasurementsPerTransmission"]);
                profileConfigDirty = true;
            }
            if (minimumThreshold != null)
            {
                double convertedValue = Convert.ToDouble(minimumThreshold);
                // Thresholds are clamped to -40 to 125 before scaling to tenths with rounding, so
                // -12.5 is stored as -125 and 130 as 1250.
                if (convertedValue < -40)
                    convertedValue = -40;
                else if (convertedValue > 125)
                    convertedValue = 125;

                long newValue = Convert.ToInt64(convertedValue * 10);

                sens.MinimumThreshold = newValue;
                profileConfigDirty = true;
            }

            if (maximumThreshold != null)
            {
                double convertedValue = Convert.ToDouble(maximumThreshold);
                if (convertedValue < -40)
                    convertedValue = -40;
                else if (convertedValue > 125)
                    convertedValue = 125;

                long newValue = Convert.ToInt64(convertedValue * 10);

                sens.MaximumThreshold = newValue;
                // When both thresholds are supplied, this uses the minimum just stored above.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileConfigDirty = true;
            }
            // Only the values 0-2 are applied, and they replace the whole Hysteresis field. Any
            // other value is ignored and sets no flag. A Hysteresis argument handled below
            // overwrites the same field, so when both are given the later one wins.
            if (enterAwareStateWhen != null && (enterAwareStateWhen <= 2 && enterAwareStateWhen >= 0))
            {
                sens.Hysteresis = enterAwareStateWhen ?? 1;
                profileConfigDirty = true;
            }
            if (timeToReArm != null)
            {
                // Rearm time is clamped to 1-3600, which fits the 16-bit lower half of
                // Calibration1.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 3600)
                    timeToReArm = 3600;
                SetRearmTime(sens, timeToReArm ?? 30);
                profileConfigDirty = true;
            }
            if (Hysteresis != null)
            {
                // Hysteresis is clamped to 0-10 and stored in tenths, so 2.5 becomes 25.
                double convertedValue = Convert.ToDouble(Hysteresis);
                if (convertedValue < 0)
                    convertedValue = 0;
                else if (convertedValue > 10)
                    convertedValue = 10;

                long newValue = Convert.ToInt64(convertedValue * 10);

                sens.Hysteresis = newValue;
                profileConfigDirty = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Clamped to 0-10 and stored as Recovery.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;                
                generalConfig2Dirty = true;
            }

            // This method never assigns ProfileConfig2Dirty. The other three flags are assigned,
            // so blocks with no supplied settings have their flags cleared.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            #endregion
        }

        public static void SetRearmTime(BaseApplication.ISensor sens, int value)
        {
            // Keeps bits 16-31 of Calibration1 and replaces the low 16 bits with value truncated
            // to an unsigned 16-bit number.
            long temp = (uint)sens.Calibration1 & 0xFFFF0000;
            sens.Calibration1 = temp | ((ushort)value);
        }

        public static int GetRearmTime(BaseApplication.ISensor sens)
        {
            // Reads back only the low 16 bits that SetRearmTime writes.
            return (int)((uint)sens.Calibration1 & 65535);
        }
    }
}
