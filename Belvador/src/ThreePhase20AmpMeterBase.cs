/*
 * Turns a three-phase current meter's payload into per-phase average, maximum, minimum and duty
 * readings plus an accumulated total, supplies defaults, and applies edited settings to an
 * ISensor. Each phase's settings are packed one byte each into a 32-bit sensor field: phase 1 uses
 * Hysteresis, phase 2 MinimumThreshold and phase 3 MaximumThreshold. In each field, duty is bits
 * 24-31, hysteresis bits 16-23, maximum threshold bits 8-15 and minimum threshold bits 0-7.
 * Calibration4 holds the measurement interval in bits 0-15 and the accumulate flag in bits 16-23.
 * SensorEdit clamps each argument, writes it through these setters and sets four dirty flags.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using BaseApplication;

namespace Belvador
{
    public class ThreePhase20AmpMeterBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 137; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double Phase1Average { get; set; }
        public double Phase1Max { get; set; }
        public double Phase1Min { get; set; }
        public double Phase1Duty { get; set; }
        public double Phase2Average { get; set; }
        public double Phase2Max { get; set; }
        public double Phase2Min { get; set; }
        public double Phase2Duty { get; set; }
        public double Phase3Average { get; set; }
        public double Phase3Max { get; set; }
        public double Phase3Min { get; set; }
        public double Phase3Duty { get; set; }
        public double TotalCurrentAccumulation { get; set; }

        public override List<Datum> Data
        { get
            {
                return new List<Datum> {
                            new Datum("Phase1Average", Phase1Average),
                            new Datum("Phase1Max", Phase1Max),
                            new Datum("Phase1Min", Phase1Min),
                            new Datum("Phase1Duty", Phase1Duty),
                            new Datum("Phase2Average", Phase2Average),
                            new Datum("Phase2Max", Phase2Max),
                            new Datum("Phase2Min", Phase2Min),
                            new Datum("Phase2Duty", Phase2Duty),
                            new Datum("Phase3Average", Phase3Average),
                            new Datum("Phase3Max", Phase3Max),
                            new Datum("Phase3Min", Phase3Min),
                            new Datum("Phase3Duty", Phase3Duty),
                            new Datum("TotalCurrentAccumulation", TotalCurrentAccumulation)
                        };
            }
        }

        /// <summary>
        /// Expects 19 bytes: three 5-byte phase blocks at offsets 0, 5 and 10, then a 4-byte
        /// unsigned total at 15. Each block is a 16-bit average in hundredths, a max byte and a min
        /// byte in tenths, and a raw duty byte. Example: bytes D2 04 give an average of 1234, so
        /// 12.34. state is not read.
        /// </summary>
        public static ThreePhase20AmpMeterBase Create(int state, byte[] rawData)
        {
            ThreePhase20AmpMeterBase instance = new ThreePhase20AmpMeterBase();
            try
            {
                instance.Phase1Average = BitConverter.ToUInt16(rawData, 0) / 100.0;
                instance.Phase1Max = rawData[2] / 10.0;
                instance.Phase1Min = rawData[3] / 10.0;
                instance.Phase1Duty = rawData[4];
                instance.Phase2Average = BitConverter.ToUInt16(rawData, 5) / 100.0;
                instance.Phase2Max = rawData[7] / 10.0;
                instance.Phase2Min = rawData[8] / 10.0;
                instance.Phase2Duty = rawData[9];
                instance.Phase3Average = BitConverter.ToUInt16(rawData, 10) / 100.0;
                instance.Phase3Max = rawData[12] / 10.0;
                instance.Phase3Min = rawData[13] / 10.0;
                instance.Phase3Duty = rawData[14];
                instance.TotalCurrentAccumulation = BitConverter.ToUInt32(rawData, 15) / 10.0;
            }
            catch
            {
                instance.Phase1Average = 0;
                instance.Phase1Max = 0;
                instance.Phase1Min = 0;
                instance.Phase1Duty = 0;
                instance.Phase2Average = 0;
                instance.Phase2Max = 0;
                instance.Phase2Min = 0;
                instance.Phase2Duty = 0;
                instance.Phase3Average = 0;
                instance.Phase3Max = 0;
                instance.Phase3Min = 0;
                instance.Phase3Duty = 0;
                instance.TotalCurrentAccumulation = 0;
            }
            return instance;
        }

        /// <summary>
        /// 64000 is 0x0000FA00, so each phase field starts with max threshold 250 (25 after
        /// dividing by ten), and min, hysteresis and duty at 0. 65541 is 0x00010005: accumulate 1
        /// and measurement interval 5.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultMeasurementsPerTransmission"] = 1;
            defaults["DefaultHysteresis"] = 64000L;
            defaults["DefaultMinimumThreshold"] = 64000L;
            defaults["DefaultMaximumThreshold"] = 64000L;
            defaults["DefaultCalibration1"] = 7820L;
            defaults["DefaultCalibration2"] = 7820L;
            defaults["DefaultCalibration3"] = 7820L;
            defaults["DefaultCalibration4"] = 65541L;
            return defaults;
        }

        /// <summary>
        /// No clamping is applied. The aware-state interval is lowered so it never exceeds the
        /// report interval, and the general dirty flag is overwritten with sendSensorUpdate, even
        /// when that is false.
        /// </summary>
        public static void UpdateSensorHeartBeat(ISensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Null arguments leave their setting unchanged. The three phases always receive the same
        /// threshold, hysteresis and duty values.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? Phase123MinThreshold, int? Phase123MaxThreshold, int? Phase123Hysteresis, int? Phase123Duty, double? MeasurementInterval, bool? accumulate, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool dirtyConfigGeneral = false;
            bool dirtyConfigGeneral2 = false;
            bool dirtyProfile = false;
            bool dirtyProfile2 = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017) { heartBeat = (0.017); }
                if (heartBeat > 720) { heartBeat = (720); }
                // When an aware interval is also passed, it is capped here before its own clamp
                // and written by the next block. Otherwise the sensor's current aware interval is
                // lowered to the new report interval if it is higher.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) { awareStateHeartBeat = heartBeat; }
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                    {
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                    }
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                dirtyConfigGeneral = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) { awareStateHeartBeat = (0.017); }
                if (awareStateHeartBeat > 720) { awareStateHeartBeat = (720); }
                // Capped again after clamping, so the aware interval never exceeds the report
                // interval. Example: heartBeat 5 and awareStateHeartBeat 15 give 5.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) { awareStateHeartBeat = heartBeat; }
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat) { awareStateHeartBeat = sens.ReportInterval; }
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                dirtyConfigGeneral = true;
            }

            // Thresholds are applied only when both are passed. Each is clamped to 0..25, and max
            // is raised to min if lower. Example: min 20, max 3 give 20 and 20.
            if ((Phase123MinThreshold != null) && (Phase123MaxThreshold != null))
            {
                int min = Phase123MinThreshold ?? 0;
                int max = Phase123MaxThreshold ?? 25;

                if (min < 0) { min = 0; }
                if (min > 25) { min = 25; }
                if (max < 0) { max = 0; }
                if (max > 25) { max = 25; }
                if (max < min)
                    max = min;
                if (min > max)
                    min = max;

                // Times ten gives at most 250, which fits the one-byte slot each setter writes.
                // Example: 3 and 20 become 30 and 200.
                min = Convert.ToInt16(min * 10);
                max = Convert.ToInt16(max * 10);

                SetPhase1ThreshMin(sens, min);
                SetPhase2ThreshMin(sens, min);
                SetPhase3ThreshMin(sens, min);
                SetPhase1ThreshMax(sens, max);
                SetPhase2ThreshMax(sens, max);
                SetPhase3ThreshMax(sens, max);

                dirtyProfile = true;
            }
            if (Phase123Hysteresis != null)
            {
                // Same 0..25 range and ×10 scaling as the thresholds, stored in bits 16-23 of each
                // phase field.
                int val = Phase123Hysteresis ?? 0;
                if (val < 0) { val = 0; }
                if (val > 25) { val = 25; }
                val = Convert.ToInt16(val * 10);
                SetPhase1Hyst(sens, val);
                SetPhase2Hyst(sens, val);
                SetPhase3Hyst(sens, val);
                dirtyProfile = true;
            }
            if (Phase123Duty != null)
            {
                // Duty uses the same 0..25 clamp and ×10, stored in bits 24-31.
                int val = Phase123Duty ?? 0;
                if (val < 0) { val = 0; }
                if (val > 25) { val = 25; }
                val = Convert.ToInt16(val * 10);
                SetPhase1Duty(sens, val);
                SetPhase2Duty(sens, val);
                SetPhase3Duty(sens, val);
                dirtyProfile = true;
            }
            if (MeasurementInterval != null)
            {
                double value = MeasurementInterval ?? 1;
                if (value < (0.017)) { value = (0.017); }
                if (value > (720)) { value = (720); }

                // The measurement interval is limited to the aware-state interval, the sensor's own
                // when none was passed in this call; without either it is forced to 1 minute.
                awareStateHeartBeat = awareStateHeartBeat ?? sens.ActiveStateInterval;
                // awareStateHeartBeat now includes the sensor's current value, so only a zero or
                // negative aware interval reaches the else branch.
                if ((awareStateHeartBeat ?? 0) > 0)
                {
                    if (awareStateHeartBeat < 0.017) { awareStateHeartBeat = (0.017); }
                    if (awareStateHeartBeat > 720) { awareStateHeartBeat = (720); }
                    if (value > (awareStateHeartBeat ?? 1))
                    {
                        value = awareStateHeartBeat ?? 1;
                    }
                }
                else
                {
                    value = 1;
                }
                // Convert.ToInt32 rounds after multiplying by 60. The clamp keeps this at most
                // 43200, within the 16 bits setMeasurementInterval keeps. Example: 2.5 becomes
                // 150.
                setMeasurementInterval(sens, Convert.ToInt32(value * 60));
                dirtyProfile2 = true;
            }
            if (accumulate != null)
            {
                // The flag is stored as 1 or 0 in bits 16-23 of Calibration4, beside the
                // measurement interval.
                int val = (accumulate ?? false) ? 1 : 0;
                SetAccumulate(sens, val);
                dirtyProfile2 = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Clamped to 0..10 before being stored as the sensor's Recovery count.
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                dirtyConfigGeneral2 = true;
            }

            // Written unconditionally, so groups not touched by this call are marked clean.
            sens.GeneralConfigDirty = dirtyConfigGeneral;
            sens.GeneralConfig2Dirty = dirtyConfigGeneral2;
            sens.ProfileConfigDirty = dirtyProfile;
            sens.ProfileConfig2Dirty = dirtyProfile2;

        }
        /// <summary>
        /// Clears bits 24-31 of Hysteresis and inserts the low byte of value; values above 255 lose
        /// their high bits. Each setter below follows the same pattern: clear one byte, OR in the
        /// masked value, and keep the other three bytes.
        /// </summary>
        public static void SetPhase1Duty(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Hysteresis) & 0x00FFFFFF;
            sensor.Hysteresis = (uint)(temp | (value & 0x00000FF) << 24);
        }
        /// <summary>
        /// Each getter returns its byte unsigned, 0..255, with no ×10 scaling undone.
        /// </summary>
        public static int GetPhase1Duty(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Hysteresis & uint.Parse("FF000000", System.Globalization.NumberStyles.HexNumber)) >> 24);
        }
        public static void SetPhase1Hyst(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Hysteresis) & 0xFF00FFFF;
            sensor.Hysteresis = (uint)(temp | (value & 0x00000FF) << 16);
        }
        public static int GetPhase1Hyst(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Hysteresis & uint.Parse("00FF0000", System.Globalization.NumberStyles.HexNumber)) >> 16);
        }
        /// <summary>
        /// The maximum threshold occupies bits 8-15 of Hysteresis. Example: 200 with the other
        /// bytes zero gives 0x0000C800.
        /// </summary>
        public static void SetPhase1ThreshMax(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Hysteresis) & 0xFFFF00FF;
            sensor.Hysteresis = (uint)(temp | (value & 0x00000FF) << 8);
        }
        public static int GetPhase1ThreshMax(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Hysteresis & uint.Parse("0000FF00", System.Globalization.NumberStyles.HexNumber)) >> 8);
        }
        /// <summary>
        /// The minimum threshold occupies bits 0-7. Operator precedence makes value &amp; 0xFF bind
        /// before the OR, as intended.
        /// </summary>
        public static void SetPhase1ThreshMin(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Hysteresis) & 0xFFFFFF00;
            sensor.Hysteresis = (uint)(temp | value & 0x00000FF);
        }
        public static int GetPhase1ThreshMin(ISensor sensor)
        {
            return Convert.ToInt32(Convert.ToUInt32(sensor.Hysteresis & uint.Parse("000000FF", System.Globalization.NumberStyles.HexNumber)));
        }

        /// <summary>
        /// Phase 2 uses MinimumThreshold as a packed byte container, not as a threshold, with the
        /// same byte positions as phase 1.
        /// </summary>
        public static void SetPhase2Duty(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MinimumThreshold) & 0x00FFFFFF;
            sensor.MinimumThreshold = (uint)(temp | (value & 0x00000FF) << 24);
        }
        public static int GetPhase2Duty(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & uint.Parse("FF000000", System.Globalization.NumberStyles.HexNumber)) >> 24);
        }
        public static void SetPhase2Hyst(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFF00FFFF;
            sensor.MinimumThreshold = (uint)(temp | (value & 0x00000FF) << 16);
        }
        public static int GetPhase2Hyst(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & uint.Parse("00FF0000", System.Globalization.NumberStyles.HexNumber)) >> 16);
        }
        public static void SetPhase2ThreshMax(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFF00FF;
            sensor.MinimumThreshold = (uint)(temp | (value & 0x00000FF) << 8);
        }
        public static int GetPhase2ThreshMax(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & uint.Parse("0000FF00", System.Globalization.NumberStyles.HexNumber)) >> 8);
        }
        public static void SetPhase2ThreshMin(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFFFF00;
            sensor.MinimumThreshold = (uint)(temp | value & 0x00000FF);
        }
        public static int GetPhase2ThreshMin(ISensor sensor)
        {
            return Convert.ToInt32(Convert.ToUInt32(sensor.MinimumThreshold & uint.Parse("000000FF", System.Globalization.NumberStyles.HexNumber)));
        }

        /// <summary>
        /// Phase 3 packs into MaximumThreshold, again with the same byte layout.
        /// </summary>
        public static void SetPhase3Duty(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MaximumThreshold) & 0x00FFFFFF;
            sensor.MaximumThreshold = (uint)(temp | (value & 0x00000FF) << 24);
        }
        public static int GetPhase3Duty(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & uint.Parse("FF000000", System.Globalization.NumberStyles.HexNumber)) >> 24);
        }
        public static void SetPhase3Hyst(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFF00FFFF;
            sensor.MaximumThreshold = (uint)(temp | (value & 0x00000FF) << 16);
        }
        public static int GetPhase3Hyst(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & uint.Parse("00FF0000", System.Globalization.NumberStyles.HexNumber)) >> 16);
        }
        public static void SetPhase3ThreshMax(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFF00FF;
            sensor.MaximumThreshold = (uint)(temp | (value & 0x00000FF) << 8);
        }
        public static int GetPhase3ThreshMax(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & uint.Parse("0000FF00", System.Globalization.NumberStyles.HexNumber)) >> 8);
        }
        public static void SetPhase3ThreshMin(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFFFF00;
            sensor.MaximumThreshold = (uint)(temp | value & 0x00000FF);
        }
        public static int GetPhase3ThreshMin(ISensor sensor)
        {
            return Convert.ToInt32(Convert.ToUInt32(sensor.MaximumThreshold & uint.Parse("000000FF", System.Globalization.NumberStyles.HexNumber)));
        }

        /// <summary>
        /// These calibration accessors pass the whole value through unchanged.
        /// </summary>
        public static void SetCalVal1(ISensor sens, long value)
        {
            sens.Calibration1 = value;
        }
        public static long GetCalVal1(ISensor sens)
        {
            return sens.Calibration1;
        }

        public static void SetCalVal2(ISensor sens, long value)
        {
            sens.Calibration2 = value;
        }
        public static long GetCalVal2(ISensor sens)
        {
            return sens.Calibration2;
        }

        /// <summary>
        /// Replaces all of Calibration3, with no bits preserved.
        /// </summary>
        public static void SetCalVal3(ISensor sens, int value)
        {
            sens.Calibration3 = value;
        }
        public static long GetCalVal3(ISensor sens)
        {
            return sens.Calibration3;
        }

        /// <summary>
        /// Keeps bits 16-31 (the accumulate flag). The ushort cast keeps only the low 16 bits of
        /// value, so 65536 would store 0.
        /// </summary>
        public static void setMeasurementInterval(ISensor sens, int value)
        {
            int calval = (int)((int)sens.Calibration4 & 0xFFFF0000);
            sens.Calibration4 = calval | (ushort)value;
        }
        /// <summary>
        /// Reads bits 0-15 as written by setMeasurementInterval, with no division by 60.
        /// </summary>
        public static int GetMeasurementInterval(ISensor sens)
        {
            return Convert.ToInt32((uint)sens.Calibration4 & uint.Parse("0000FFFF", System.Globalization.NumberStyles.HexNumber));
        }
        /// <summary>
        /// Places the low byte of value in bits 16-23, leaving the measurement interval and the top
        /// byte intact.
        /// </summary>
        public static void SetAccumulate(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Calibration4) & 0xFF00FFFF;
            sensor.Calibration4 = (uint)(temp | (value & 0x00000FF) << 16);
        }
        /// <summary>
        /// Returns bits 16-23; SensorEdit only ever stores 0 or 1 there.
        /// </summary>
        public static int GetAccumulate(ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Calibration4 & uint.Parse("00FF0000", System.Globalization.NumberStyles.HexNumber)) >> 16);
        }

    }
}
