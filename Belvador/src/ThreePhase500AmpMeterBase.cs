/*
 * Decodes one reading from a three-phase current meter into per-phase average, maximum, minimum
 * and duty values plus an accumulated total, and exposes them as named Datum entries. Create
 * parses the raw payload. SensorEdit clamps and scales user settings, writes them through the Set
 * helpers and raises a dirty flag for each configuration group it changed. Hysteresis,
 * MinimumThreshold and MaximumThreshold each hold one phase as four bytes: duty, hysteresis,
 * maximum and minimum, from high to low. Calibration4 holds the measurement interval in its low 16
 * bits and the accumulate flag in bits 16 to 23.
 */
namespace Belvador
{
    public class ThreePhase500AmpMeterBase : _ApplicationBase
    {
        /// <summary>
        /// These are static properties, so they can be read from the Type without an instance, for
        /// example through GetStaticPropertyValue.
        /// </summary>
        public static long BelvadorApplicationID
        {
            get
            {
                return 129;
            }
        }

        public static Belvador.eApplicationProfileType ProfileType
        {
            get
            {
                return Belvador.eApplicationProfileType.Interval;
            }
        }
        public double Phase1Average { get; set; }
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
        
        /// <summary>
        /// Builds a new list on each read, in a fixed order, with each name equal to its property's
        /// name; changing the list does not change the properties.
        /// </summary>
        public override System.Collections.Generic.List<Datum> Data
        {
            get
            {
                return new System.Collections.Generic.List<Datum>()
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
                    new Datum("TotalCurrentAccumulation", TotalCurrentAccumulation),
                };
            }
        }

        /// <summary>
        /// Payload layout: each phase takes five bytes starting at offsets 0, 5 and 10, holding a
        /// two-byte average and then one byte each for maximum, minimum and duty. The total follows
        /// at offset 15.
        /// </summary>
        public static Belvador.ThreePhase500AmpMeterBase Create(int state, byte[] rawData)
        {
            var instance = new ThreePhase500AmpMeterBase();
            try
            {
            // The 16-bit little-endian value is in hundredths. For example, raw 1234 becomes 12.34.
            instance.Phase1Average = System.BitConverter.ToUInt16(rawData, 0) / 100.0;
            // Maximum and minimum bytes count in steps of 3, the same scale that SensorEdit
            // divides by, so byte 200 reads as 600.
            instance.Phase1Max = rawData[2]*3;
            instance.Phase1Min = rawData[3]*3;
            // Duty is taken as the raw byte, with no scaling.
            instance.Phase1Duty = rawData[4];
            instance.Phase2Average = System.BitConverter.ToUInt16(rawData, 5) / 100.0;
            instance.Phase2Max = rawData[7]*3;
            instance.Phase2Min = rawData[8]*3;
            instance.Phase2Duty = rawData[9];
            instance.Phase3Average = System.BitConverter.ToUInt16(rawData, 10) / 100.0;
            instance.Phase3Max = rawData[12]*3;
            instance.Phase3Min = rawData[13]*3;
            instance.Phase3Duty = rawData[14];
            // The 32-bit value at offset 15 is in tenths, so the payload must be at least 19 bytes
            // long.
            instance.TotalCurrentAccumulation = System.BitConverter.ToUInt32(rawData, 15) / 10.0;
            }
            catch
            {
            // A short or null payload throws partway through parsing, so every field is reset to
            // zero. The caller then gets an all-zero reading rather than a mix of parsed values
            // and defaults; for example, an 18-byte payload fails only at the total but still
            // loses all twelve phase values.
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
        public static System.Collections.Generic.Dictionary<string,object> GetDefaults(System.Version version, string platform)
        {
            // Starts from the base application's defaults for the given firmware version and
            // platform, then overrides eight entries for this meter; the L suffixes make those
            // entries boxed longs.
            System.Collections.Generic.Dictionary<string,object> reVal = _ApplicationBase.GetDefaults(version, platform);

            reVal["DefaultMeasurementsPerTransmission"] = 1;
            reVal["DefaultHysteresis"] = 51200L;
            reVal["DefaultMinimumThreshold"] = 51200L;
            reVal["DefaultMaximumThreshold"] = 51200L;
            reVal["DefaultCalibration1"] = 7966L;
            reVal["DefaultCalibration2"] = 7966L;
            reVal["DefaultCalibration3"] = 7966L;
            reVal["DefaultCalibration4"] = 65541L;

            return reVal;
        }
        /// <summary>
        /// Sets the report interval and lowers the active-state interval to match when it is
        /// longer: heartbeat 5 with active 10 leaves both at 5. Unlike SensorEdit, this method does
        /// no clamping.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.ISensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if(sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            
            // The flag is assigned, not OR-ed, so passing false clears a pending general-config
            // flag.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? Phase123MinThreshold, int? Phase123MaxThreshold, int? Phase123Hysteresis, int? Phase123Duty, double? MeasurementInterval, bool? accumulate, int? failedTransmissionsBeforeLinkMode)
        {
            // The firmware version string is parsed first, so a value that is not a version throws
            // before any setting changes.
            var defaults = ThreePhase500AmpMeterBase.GetDefaults(new System.Version(sens.FirmwareVersion), sens.GenerationType);

            // Each flag tracks one configuration group and is set only by the blocks that write to
            // that group; a null argument leaves both its setting and its flag untouched.
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
             if (heartBeat != null)
            {
                // Report intervals are clamped to 0.017–720, the same range used below for the
                // aware-state and measurement intervals.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // The aware interval must not exceed the heartbeat. A passed aware value is
                // lowered here, before its own clamp; otherwise the sensor's current active
                // interval is lowered, so heartbeat 10 with active 15 sets active to 10.
                if(awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = (heartBeat ?? _ApplicationBase.DefaultReportInterval);
                }
                sens.ReportInterval = (heartBeat ?? _ApplicationBase.DefaultReportInterval);
                generalConfigDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    // With no new heartbeat, the cap is the sensor's existing report interval.
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = (awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);


                generalConfigDirty = true;
            }

            // Both thresholds must be given; one alone changes nothing, and the ?? fallbacks
            // cannot apply inside this check.
            if (Phase123MinThreshold != null && Phase123MaxThreshold != null)
            {
                int min = (Phase123MinThreshold ?? 0);
                int max = (Phase123MaxThreshold ?? 600);


                if (min < 0) min = 0;
                if (min > 600) min = 600;

                if (max < 0) max = 0;
                if (max > 600) max = 600;

                // Max is raised to min, so min 100 with max 50 stores 100 for both; after that,
                // the min check can no longer fire.
                if (max < min) max = min;
                if (min > max) min = max;

                // Convert.ToInt16 rounds to the nearest step, with ties going to even, so 100
                // becomes 33, which is 99 at Create's ×3 scale. The 600 cap keeps the result at
                // most 200, so it fits in one byte.
                min = System.Convert.ToInt16(min / 3d);
                max = System.Convert.ToInt16(max / 3d);

                ThreePhase500AmpMeterBase.SetPhase1ThreshMin(sens, min);
                ThreePhase500AmpMeterBase.SetPhase2ThreshMin(sens, min);
                ThreePhase500AmpMeterBase.SetPhase3ThreshMin(sens, min);
                ThreePhase500AmpMeterBase.SetPhase1ThreshMax(sens, max);
                ThreePhase500AmpMeterBase.SetPhase2ThreshMax(sens, max);
                ThreePhase500AmpMeterBase.SetPhase3ThreshMax(sens, max);

                profileConfigDirty = true;
            }

            if (Phase123Hysteresis != null)
            {
                int hyst = (int)Phase123Hysteresis;

                if (hyst < 0) hyst = 0;
                if (hyst > 600) hyst = 600;

                // Hysteresis follows the threshold rule: clamp to 0–600, divide by 3 (so 50
                // becomes 17), then write the same byte for all three phases.
                hyst = System.Convert.ToInt16(hyst / 3d);

                ThreePhase500AmpMeterBase.SetPhase1Hyst(sens, hyst);
                ThreePhase500AmpMeterBase.SetPhase2Hyst(sens, hyst);
                ThreePhase500AmpMeterBase.SetPhase3Hyst(sens, hyst);

                profileConfigDirty = true;
            }

            if (Phase123Duty != null)
            {
                int duty = (int)Phase123Duty;

                if (duty < 0) duty = 0;

                if (duty > 600) duty = 600;

                // Duty is clamped and divided by 3 the same way, so 600 becomes 200.
                duty = System.Convert.ToInt16(duty / 3d);

                ThreePhase500AmpMeterBase.SetPhase1Duty(sens, duty);
                ThreePhase500AmpMeterBase.SetPhase2Duty(sens, duty);
                ThreePhase500AmpMeterBase.SetPhase3Duty(sens, duty);

                profileConfigDirty = true;
            }

            if (MeasurementInterval != null)
            {
                double measureInt = MeasurementInterval ?? 1;

                if (measureInt < 0.017) measureInt = 0.017;
                // The 720 cap keeps the stored value (interval × 60) at most 43200, which fits the
                // 16-bit field that setMeasurementInterval writes.
                if (measureInt > 720) measureInt = 720;

                // The interval is limited to the aware-state interval, the sensor's own when none
                // was passed in this call; without either it is forced to 1 minute.
                awareStateHeartBeat = awareStateHeartBeat ?? sens.ActiveStateInterval;
                if(awareStateHeartBeat != null && awareStateHeartBeat > 0)
                {
                    if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                    if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                    // Example: measurement 10 with aware 5 stores 5 × 60 = 300. The aware value
                    // clamped here is local and is not written back to the sensor.
                    if (measureInt > awareStateHeartBeat)
                        measureInt = awareStateHeartBeat ?? 1;
                }
                else
                {
                    measureInt = 1;
                }

                ThreePhase500AmpMeterBase.setMeasurementInterval(sens, System.Convert.ToInt32(measureInt * 60));
                profileConfig2Dirty = true;
            }

            if (accumulate != null)
            {
                // The flag is stored as 1 or 0 in bits 16–23 of Calibration4.
                int v = (bool)accumulate ? 1 : 0;
                ThreePhase500AmpMeterBase.SetAccumulate(sens, v);
                profileConfig2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Recovery is clamped to 0–10 failed transmissions.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                generalConfig2Dirty = true;
            }


            // All four flags are assigned on every call, so a group this call left unchanged has
            // its flag cleared even if an earlier edit had set it.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;

        }

        /// <summary>
        /// Each setter keeps the other three bytes of its field and overwrites one. Here 16777215
        /// clears the top byte, and value &amp; 0xff keeps only 8 bits, so 256 is stored as 0.
        /// </summary>
        public static void SetPhase1Duty(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.Hysteresis);
            n1 = n1 & 16777215U;
            sensor.Hysteresis = (uint)((int)n1 | ((value & 0xff) << 24));
        }

        public static int GetPhase1Duty(BaseApplication.ISensor sensor)
        {
            // Each getter masks out its byte and shifts it down, so a field of 0x11223344 gives
            // duty 0x11, hysteresis 0x22, maximum 0x33 and minimum 0x44.
            return (int)(System.Convert.ToUInt32(sensor.Hysteresis & 4278190080) >> 24);
        }

        public static void SetPhase1Hyst(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.Hysteresis);
            // 4278255615 clears only bits 16–23; SetAccumulate uses the same mask on Calibration4.
            n1 = n1 & 4278255615U;
            sensor.Hysteresis = (uint)((int)n1 | ((value & 0xff) << 16));
        }

        public static int GetPhase1Hyst(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.Hysteresis & 16711680) >> 16;
        }

        public static void SetPhase1ThreshMax(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.Hysteresis);
            // 4294902015 clears bits 8–15, the maximum-threshold byte.
            n1 = n1 & 4294902015U;
            sensor.Hysteresis = (uint)((int)n1 | ((value & 0xff) << 8));
        }

        public static int GetPhase1ThreshMax(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.Hysteresis & 65280) >> 8;
        }

        public static void SetPhase1ThreshMin(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.Hysteresis);
            // 4294967040 clears the low byte, the minimum threshold.
            n1 = n1 & 4294967040U;
            sensor.Hysteresis = (uint)((int)n1 | (value & 0xff));
        }

        public static int GetPhase1ThreshMin(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.Hysteresis & 255);
        }

        /// <summary>
        /// Phase 2 uses MinimumThreshold, with the same byte layout as phase 1's Hysteresis field.
        /// </summary>
        public static void SetPhase2Duty(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MinimumThreshold);
            n1 = n1 & 16777215U;
            sensor.MinimumThreshold = (uint)((int)n1 | ((value & 0xff) << 24));
        }

        public static int GetPhase2Duty(BaseApplication.ISensor sensor)
        {
            return (int)(System.Convert.ToUInt32(sensor.MinimumThreshold & 4278190080) >> 24);
        }

        public static void SetPhase2Hyst(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MinimumThreshold);
            n1 = n1 & 4278255615U;
            sensor.MinimumThreshold = (uint)((int)n1 | ((value & 0xff) << 16));
        }

        public static int GetPhase2Hyst(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.MinimumThreshold & 16711680) >> 16;
        }

        public static void SetPhase2ThreshMax(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MinimumThreshold);
            n1 = n1 & 4294902015U;
            sensor.MinimumThreshold = (uint)((int)n1 | ((value & 0xff) << 8));
        }

        public static int GetPhase2ThreshMax(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.MinimumThreshold & 65280) >> 8;
        }

        public static void SetPhase2ThreshMin(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MinimumThreshold);
            n1 = n1 & 4294967040U;
            sensor.MinimumThreshold = (uint)((int)n1 | (value & 0xff));
        }

        public static int GetPhase2ThreshMin(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.MinimumThreshold & 255);
        }

        /// <summary>
        /// Phase 3 uses MaximumThreshold, with the same layout.
        /// </summary>
        public static void SetPhase3Duty(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MaximumThreshold);
            n1 = n1 & 16777215U;
            sensor.MaximumThreshold = (uint)((int)n1 | ((value & 0xff) << 24));
        }

        public static int GetPhase3Duty(BaseApplication.ISensor sensor)
        {
            return (int)(System.Convert.ToUInt32(sensor.MaximumThreshold & 4278190080) >> 24);
        }

        public static void SetPhase3Hyst(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MaximumThreshold);
            n1 = n1 & 4278255615U;
            sensor.MaximumThreshold = (uint)((int)n1 | ((value & 0xff) << 16));
        }

        public static int GetPhase3Hyst(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.MaximumThreshold & 16711680) >> 16;
        }

        public static void SetPhase3ThreshMax(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MaximumThreshold);
            n1 = n1 & 4294902015U;
            sensor.MaximumThreshold = (uint)((int)n1 | ((value & 0xff) << 8));
        }

        public static int GetPhase3ThreshMax(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.MaximumThreshold & 65280) >> 8;
        }

        public static void SetPhase3ThreshMin(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.MaximumThreshold);
            n1 = n1 & 4294967040U;
            sensor.MaximumThreshold = (uint)((int)n1 | (value & 0xff));
        }

        public static int GetPhase3ThreshMin(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.MaximumThreshold & 255);
        }

        /// <summary>
        /// The calibration accessors pass values straight through, whereas Calibration4 is shared
        /// by the bit-field helpers below.
        /// </summary>
        public static void SetCalVal1(BaseApplication.ISensor sens, long value)
        {
            sens.Calibration1 = value;
        }

        public static long GetCalVal1(BaseApplication.ISensor sens)
        {
            return sens.Calibration1;
        }

        public static void SetCalVal2(BaseApplication.ISensor sens, long value)
        {
            sens.Calibration2 = value;
        }

        public static long GetCalVal2(BaseApplication.ISensor sens)
        {
            return sens.Calibration2;
        }

        public static void SetCalVal3(BaseApplication.ISensor sens, int value)
        {
            sens.Calibration3 = value;
        }

        public static long GetCalVal3(BaseApplication.ISensor sens)
        {
            return sens.Calibration3;
        }


        /// <summary>
        /// Keeps bits 16–31, which include the accumulate byte, and replaces the low 16 bits; the
        /// ushort cast wraps larger values, so 65536 stores 0.
        /// </summary>
        public static void setMeasurementInterval(BaseApplication.ISensor sens, int value)
        {
            var n1 = (int)((int)sens.Calibration4 & 4294901760);
            sens.Calibration4 = n1 | (ushort)(value);
        }

        public static int GetMeasurementInterval(BaseApplication.ISensor sens)
        {
            // Returns the low 16 bits, for example 300 for a 5 × 60 interval.
            return System.Convert.ToInt32((uint)sens.Calibration4 & 65535);
        }

        /// <summary>
        /// Writes bits 16–23 without touching the measurement interval in the low 16 bits.
        /// </summary>
        public static void SetAccumulate(BaseApplication.ISensor sensor, int value)
        {
            uint n1 = System.Convert.ToUInt32(sensor.Calibration4);
            n1 = n1 & 4278255615U;
            sensor.Calibration4 = (uint)((int)n1 | ((value & 0xff) << 16));
        }

        public static int GetAccumulate(BaseApplication.ISensor sensor)
        {
            return (int)System.Convert.ToUInt32(sensor.Calibration4 & 16711680) >> 16;
        }
    }
}
