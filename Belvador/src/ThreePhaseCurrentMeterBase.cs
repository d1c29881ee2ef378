/*
 * Decodes a three-phase current meter's 19-byte report and packs its per-phase settings into the
 * sensor's threshold and calibration fields. Create turns the payload into per-phase averages,
 * max, min and duty values plus a running total, and Data lists them under fixed labels.
 * SensorEdit validates heartbeat, aware interval, shared phase limits, measurement interval,
 * accumulate flag and retries. It writes each one through byte-level Set helpers and then marks
 * the config groups it changed as dirty. Phases 1, 2 and 3 use Hysteresis, MinimumThreshold and
 * MaximumThreshold respectively, with the same byte layout in each.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class ThreePhaseCurrentMeterBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 109; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        /// <summary>
        /// A plain backing field for Phase1Average. The other values use auto-properties.
        /// </summary>
        private double phase1Average;
        public double Phase1Average
        {
            get { return phase1Average; }
            set { phase1Average = value; }
        }
        public int Phase1Max { get; set; }
        public int Phase1Min { get; set; }
        public int Phase1Duty { get; set; }
        public double Phase2Average { get; set; }
        public int Phase2Max { get; set; }
        public int Phase2Min { get; set; }
        public int Phase2Duty { get; set; }
        public double Phase3Average { get; set; }
        public int Phase3Max { get; set; }
        public int Phase3Min { get; set; }
        public int Phase3Duty { get; set; }
        public double TotalCurrentAccumulation { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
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
        /// state is not read. The payload must hold 19 bytes, because the last four-byte read
        /// starts at offset 15. Any shorter or null array zeroes every field.
        /// </summary>
        public static ThreePhaseCurrentMeterBase Create(int state, byte[] rawData)
        {
            ThreePhaseCurrentMeterBase phce = new ThreePhaseCurrentMeterBase();
            try
            {
                // Each phase uses a 5-byte block: a two-byte average in hundredths, then one byte
                // each for max, min and duty. For example, a raw average of 1234 gives 12.34.
                phce.Phase1Average = (BitConverter.ToUInt16(rawData, 0) / 100.0);
                phce.Phase1Max = rawData[2];
                phce.Phase1Min = rawData[3];
                phce.Phase1Duty = rawData[4];
                phce.Phase2Average = (BitConverter.ToUInt16(rawData, 5) / 100.0);
                phce.Phase2Max = rawData[7];
                phce.Phase2Min = rawData[8];
                phce.Phase2Duty = rawData[9];
                phce.Phase3Average = (BitConverter.ToUInt16(rawData, 10) / 100.0);
                phce.Phase3Max = rawData[12];
                phce.Phase3Min = rawData[13];
                phce.Phase3Duty = rawData[14];
                // The total is an unsigned four-byte count in tenths, so 12345 gives 1234.5.
                phce.TotalCurrentAccumulation = (BitConverter.ToUInt32(rawData, 15) / 10.0);
            }
            catch
            {
                // The reset covers fields parsed before the failure, so the reading is either
                // complete or all zero.
                phce.Phase1Average = 0;
                phce.Phase1Max = 0;
                phce.Phase1Min = 0;
                phce.Phase1Duty = 0;
                phce.Phase2Average = 0;
                phce.Phase2Max = 0;
                phce.Phase2Min = 0;
                phce.Phase2Duty = 0;
                phce.Phase3Average = 0;
                phce.Phase3Max = 0;
                phce.Phase3Min = 0;
                phce.Phase3Duty = 0;
                phce.TotalCurrentAccumulation = 0;
            }
            return phce;
        }

        /// <summary>
        /// Starts from the base defaults and overrides only the keys this meter needs. Each call
        /// returns a fresh dictionary.
        /// </summary>
        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> d = _ApplicationBase.GetDefaults(version, platform);

            d["DefaultMeasurementsPerTransmission"] = 1;
            d["DefaultHysteresis"] = 51200L;
            d["DefaultMinimumThreshold"] = 51200L;
            d["DefaultMaximumThreshold"] = 51200L;
            d["DefaultCalibration1"] = 7693L;
            d["DefaultCalibration2"] = 7693L;
            d["DefaultCalibration3"] = 7693L;
            d["DefaultCalibration4"] = 65541L;
            return d;
        }

        /// <summary>
        /// Pulls the aware interval down to the new heartbeat if needed, so the aware interval
        /// never exceeds the report interval. The heartbeat itself is not range-checked here.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.ISensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// A null argument leaves that setting untouched. The order matters, because the heartbeat
        /// block can lower the aware interval before the aware block runs. Later, the measurement
        /// interval is capped by whatever aware interval results.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? Phase123MinThreshold, int? Phase123MaxThreshold, int? Phase123Hysteresis, int? Phase123Duty, double? MeasurementInterval, bool? accumulate, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<String, Object> d = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool gFlag = false;
            bool g2Flag = false;
            bool pFlag = false;
            bool p2Flag = false;

            if (heartBeat != null)
            {
                if (heartBeat < (.017)) heartBeat = .017;
                if (heartBeat > (720)) heartBeat = 720;//12 hours max
                // If both intervals are given, the aware value is clipped to the heartbeat. If
                // only the heartbeat is given, the sensor's stored aware interval is lowered
                // instead. For example, heartbeat 10 and aware 15 leave aware at 10.
                if (awareStateHeartBeat != null)//Also update the awareStateHeartBeat, if the heartBeat value is on the gui
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)//Also need to check and update the awareStateHeartBeat if out of bounds
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                gFlag = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < (.017)) awareStateHeartBeat = .017;
                if (awareStateHeartBeat > (720)) awareStateHeartBeat = 720;//12 hours max
                // The reverse check applies when the heartbeat is not supplied: the aware value is
                // capped by the sensor's current ReportInterval.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                gFlag = true;
            }

            // Both limits must be supplied together. After each is clamped to 0–255 and a max
            // below the min is raised, the same pair is written to all three phases.
            if (Phase123MinThreshold != null && Phase123MaxThreshold != null)
            {
                int Phase123min = Phase123MinThreshold ?? 0;
                int Phase123max = Phase123MaxThreshold ?? 200;

                if (Phase123min < 0) Phase123min = 0;
                if (Phase123min > 255) Phase123min = 255;
                if (Phase123max < 0) Phase123max = 0;
                if (Phase123max > 255) Phase123max = 255;

                if (Phase123max < Phase123min)
                    Phase123max = Phase123min;

                if (Phase123min > Phase123max)
                    Phase123min = Phase123max;

                // Phase min and max occupy bytes 0 and 1 of each phase's field. Setting them does
                // not touch the hysteresis and duty bytes.
                SetPhase1ThreshMin(sens, Phase123min);
                SetPhase2ThreshMin(sens, Phase123min);
                SetPhase3ThreshMin(sens, Phase123min);
                SetPhase1ThreshMax(sens, Phase123max);
                SetPhase2ThreshMax(sens, Phase123max);
                SetPhase3ThreshMax(sens, Phase123max);
                pFlag = true;
            }

            // One hysteresis value, clamped to 0–255, goes into byte 2 of every phase's field.
            if (Phase123Hysteresis != null)
            {
                int Phase123hyst = Phase123Hysteresis ?? 0;

                if (Phase123hyst < 0) Phase123hyst = 0;
                if (Phase123hyst > 255) Phase123hyst = 255;

                SetPhase1Hyst(sens, Phase123hyst);
                SetPhase2Hyst(sens, Phase123hyst);
                SetPhase3Hyst(sens, Phase123hyst);
                pFlag = true;
            }

            // One duty value, clamped to 0–255, goes into byte 3 of every phase's field.
            if (Phase123Duty != null)
            {
                int Phase123duty = Phase123Duty ?? 0;

                if (Phase123duty < 0) Phase123duty = 0;
                if (Phase123duty > 255) Phase123duty = 255;

                SetPhase1Duty(sens, Phase123duty);
                SetPhase2Duty(sens, Phase123duty);
                SetPhase3Duty(sens, Phase123duty);
                pFlag = true;
            }

            if (MeasurementInterval != null)
            {
                // The interval is clamped like the heartbeat and then converted to whole seconds.
                // For example, 2 becomes 120 and 0.5 becomes 30.
                double mi = MeasurementInterval ?? 1;
                if (mi < (.017)) mi = .017;
                if (mi > (720)) mi = 720;//12 hours max

                // When no aware interval is given in this call, the sensor's own is the limit; without
                // either the measurement interval becomes 1 minute.
                awareStateHeartBeat = awareStateHeartBeat ?? sens.ActiveStateInterval;
                // A null or zero aware interval fails this test, so the interval falls back to 1,
                // which is 60 seconds. Otherwise, the interval is cut down to the aware interval:
                // 5 with aware 2 becomes 2.
                if (awareStateHeartBeat > 0)
                {
                    if (awareStateHeartBeat < (.017)) awareStateHeartBeat = .017;
                    if (awareStateHeartBeat > (720)) awareStateHeartBeat = 720;//12 hours max
                    if (mi > awareStateHeartBeat)
                        mi = awareStateHeartBeat ?? 1;
                }
                else
                {
                    mi = 1;
                }

                // Convert.ToInt32 rounds to the nearest second. The 720 cap gives 43200 seconds,
                // which fits in the 16 bits setMeasurementInterval keeps.
                setMeasurementInterval(sens, Convert.ToInt32(mi * 60.0));
                p2Flag = true;
            }

            if (accumulate != null)
            {
                // Any true value becomes 1 and false becomes 0, stored in byte 2 of Calibration4.
                int acc = accumulate == true ? 1 : 0;
                SetAccumulate(sens, acc);
                p2Flag = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The retry count is clamped to 0–10 and stored in Recovery, part of general
                // config 2.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                g2Flag = true;
            }

            // Each flag is assigned outright, so groups this call did not change are left not
            // dirty.
            sens.GeneralConfigDirty = gFlag;
            sens.GeneralConfig2Dirty = g2Flag;
            sens.ProfileConfigDirty = pFlag;
            sens.ProfileConfig2Dirty = p2Flag;
        }

        #region Phases 1  
        /// <summary>
        /// Each phase field is laid out as byte 3 duty, byte 2 hysteresis, byte 1 max, byte 0 min.
        /// For example, min 10, max 200, hyst 5 and duty 50 pack into 0x3205C80A. Every setter
        /// masks its value to 8 bits and keeps the other three bytes.
        /// </summary>
        public static void SetPhase1Duty(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.Hysteresis) & 0x00FFFFFF;
            sensor.Hysteresis = (UInt32)(val2 | ((value & 0x000000FF) << 24));
        }
        public static int GetPhase1Duty(BaseApplication.ISensor sensor)
        {
            // Masks out the top byte and shifts it down, giving the duty as 0–255.
            return (int)(Convert.ToUInt32(sensor.Hysteresis & 0xFF000000) >> 24);
        }
        public static void SetPhase1Hyst(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.Hysteresis) & 0xFF00FFFF;
            sensor.Hysteresis = (UInt32)(val2 | ((value & 0x000000FF) << 16));
        }
        public static int GetPhase1Hyst(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Hysteresis & 0x00FF0000) >> 16);
        }
        public static void SetPhase1ThreshMax(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.Hysteresis) & 0xFFFF00FF;
            sensor.Hysteresis = (UInt32)(val2 | ((value & 0x000000FF) << 8));
        }
        public static int GetPhase1ThreshMax(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Hysteresis & 0x0000FF00) >> 8);
        }
        public static void SetPhase1ThreshMin(BaseApplication.ISensor sensor, int value)
        {
            // The min sits in the lowest byte, so it is OR-ed in without a shift.
            UInt32 val2 = Convert.ToUInt32(sensor.Hysteresis) & 0xFFFFFF00;
            sensor.Hysteresis = (UInt32)(val2 | (value & 0x000000FF));
        }
        public static int GetPhase1ThreshMin(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Hysteresis & 0x000000FF));
        }
        #endregion

        #region Phases 2        
        /// <summary>
        /// Phase 2 uses the same byte layout as phase 1, but in MinimumThreshold.
        /// </summary>
        public static void SetPhase2Duty(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MinimumThreshold) & 0x00FFFFFF;
            sensor.MinimumThreshold = (UInt32)(val2 | ((value & 0x000000FF) << 24));
        }
        public static int GetPhase2Duty(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & 0xFF000000) >> 24);
        }
        public static void SetPhase2Hyst(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFF00FFFF;
            sensor.MinimumThreshold = (UInt32)(val2 | ((value & 0x000000FF) << 16));
        }
        public static int GetPhase2Hyst(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & 0x00FF0000) >> 16);
        }
        public static void SetPhase2ThreshMax(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFF00FF;
            sensor.MinimumThreshold = (UInt32)(val2 | ((value & 0x000000FF) << 8));
        }
        public static int GetPhase2ThreshMax(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & 0x0000FF00) >> 8);
        }
        public static void SetPhase2ThreshMin(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFFFF00;
            sensor.MinimumThreshold = (UInt32)(val2 | (value & 0x000000FF));
        }
        public static int GetPhase2ThreshMin(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MinimumThreshold & 0x000000FF));
        }
        #endregion

        #region Phases 3
        /// <summary>
        /// Phase 3 uses the same byte layout as phase 1, but in MaximumThreshold.
        /// </summary>
        public static void SetPhase3Duty(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MaximumThreshold) & 0x00FFFFFF;
            sensor.MaximumThreshold = (UInt32)(val2 | ((value & 0x000000FF) << 24));
        }
        public static int GetPhase3Duty(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & 0xFF000000) >> 24);
        }
        public static void SetPhase3Hyst(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFF00FFFF;
            sensor.MaximumThreshold = (UInt32)(val2 | ((value & 0x000000FF) << 16));
        }
        public static int GetPhase3Hyst(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & 0x00FF0000) >> 16);
        }
        public static void SetPhase3ThreshMax(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFF00FF;
            sensor.MaximumThreshold = (UInt32)(val2 | ((value & 0x000000FF) << 8));
        }
        public static int GetPhase3ThreshMax(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & 0x0000FF00) >> 8);
        }
        public static void SetPhase3ThreshMin(BaseApplication.ISensor sensor, int value)
        {
            UInt32 val2 = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFFFF00;
            sensor.MaximumThreshold = (UInt32)(val2 | (value & 0x000000FF));
        }
        public static int GetPhase3ThreshMin(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold & 0x000000FF));
        }
        #endregion

        /// <summary>
        /// These calibration accessors pass whole values through, with no packing or range checks.
        /// </summary>
        public static void SetCalVal1(BaseApplication.ISensor sens, Int64 value)
        {
            sens.Calibration1 = value;
        }
        public static Int64 GetCalVal1(BaseApplication.ISensor sens)
        {
            return sens.Calibration1;
        }

        public static void SetCalVal2(BaseApplication.ISensor sens, Int64 value)
        {
            sens.Calibration2 = value;
        }
        public static Int64 GetCalVal2(BaseApplication.ISensor sens)
        {
            return sens.Calibration2;
        }

        public static void SetCalVal3(BaseApplication.ISensor sens, int value)
        {
            sens.Calibration3 = value;
        }
        public static Int64 GetCalVal3(BaseApplication.ISensor sens)
        {
            return sens.Calibration3;
        }

        /// <summary>
        /// The measurement interval in seconds occupies the low 16 bits of Calibration4. The high
        /// 16 bits, which include the accumulate byte, are preserved.
        /// </summary>
        public static void setMeasurementInterval(BaseApplication.ISensor sens, int value)
        {
            Int32 val2 = (Int32)(sens.Calibration4 & 0xFFFF0000L);
            sens.Calibration4 = (val2 | (UInt16)(value));
        }
        public static int GetMeasurementInterval(BaseApplication.ISensor sens)
        {
            // Reads only the low 16 bits, giving the interval in seconds as 0–65535.
            return Convert.ToInt32((UInt32)sens.Calibration4 & 0x0000FFFF);
        }

        public static void SetAccumulate(BaseApplication.ISensor sensor, int value)
        {
            // The accumulate flag is kept in byte 2 of Calibration4. The interval in bits 0–15 and
            // byte 3 are preserved.
            UInt32 val2 = Convert.ToUInt32(sensor.Calibration4) & 0xFF00FFFF;
            sensor.Calibration4 = (UInt32)(val2 | ((value & 0x000000FF) << 16));
        }
        public static int GetAccumulate(BaseApplication.ISensor sensor)
        {
            return (int)(Convert.ToUInt32(sensor.Calibration4 & 0x00FF0000) >> 16);
        }
    }
}
