/*
 * Decodes four-probe temperature payloads and edits the sensor settings that hold one value per
 * probe. Create turns an 8-byte payload into four temperatures in tenths of a degree, and
 * CalibrateFrame builds an 8-byte frame carrying one temperature the same way. SensorEdit clamps
 * each optional argument, writes intervals and counts straight onto the sensor, and packs
 * per-probe thresholds and hysteresis into byte lanes of 32-bit fields through the Set/Get helpers
 * at the end of the class. The calibration methods write lanes of Calibration1 with the same
 * helpers. The editing methods end by setting the sensor's dirty flags, which record which
 * configuration groups they changed.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    public class FilteredQuadTemperatureBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 131; } }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        /// <summary>
        /// Each probe holds the decoded temperature after Create divides the raw signed count by
        /// ten, so a raw 229 is stored as 22.9.
        /// </summary>
        public double ProbeOne { get; set; }
        public double ProbeTwo { get; set; }
        public double ProbeThree { get; set; }
        public double ProbeFour { get; set; }

        /// <summary>
        /// A new list is built on every read, always in probe order 1 to 4, so callers can index
        /// the readings by position.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Probe 1 Temperature ", ProbeOne),
                    new Datum("Probe 2 Temperature ", ProbeTwo),
                    new Datum("Probe 3 Temperature ", ProbeThree),
                    new Datum("Probe 4 Temperature ", ProbeFour)
                };
            }
        }

        /// <summary>
        /// rawData needs at least 8 bytes, because the last probe is read from offsets 6 and 7; a
        /// shorter array makes BitConverter throw. The state argument is not read here.
        /// </summary>
        public static FilteredQuadTemperatureBase Create(int state, byte[] rawData)
        {
            FilteredQuadTemperatureBase app = new FilteredQuadTemperatureBase();
            // Each probe is a signed 16-bit value in the machine's byte order, in tenths of a
            // degree: on a little-endian machine the bytes 0x38 0xFF give -200, which is stored as
            // -20.0.
            app.ProbeOne = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;
            app.ProbeTwo = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 10;
            app.ProbeThree = Convert.ToDouble(BitConverter.ToInt16(rawData, 4)) / 10;
            app.ProbeFour = Convert.ToDouble(BitConverter.ToInt16(rawData, 6)) / 10;
            return app;
        }
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // The base defaults are fetched first and only the keys below are overwritten, so
            // every other default comes from the base class unchanged.
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);

            d["DefaultHysteresis"] = 0L;
            d["DefaultMinimumThreshold"] = 3638089944L;
            d["DefaultMaximumThreshold"] = 2105376125L;
            d["DefaultCalibration1"] = 0L;
            d["DefaultCalibration2"] = 98000L;
            d["DefaultCalibration3"] = 49L;
            d["DefaultCalibration4"] = 4294967295;
            return d;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            // The active-state interval is lowered to match when it would exceed the new report
            // interval, so it is never longer than the report interval after this call.
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The flag is assigned, not OR-ed, so passing false clears a pending general-config
            // change.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Layout of the 8-byte frame: byte 0 and byte 5 are fixed codes, bytes 1 to 4 hold the
        /// sensor ID and bytes 6 and 7 hold the temperature.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            int length = 8;
            byte[] frame = new byte[length];
            frame[0] = 116;
            // GetBytes of a long yields eight bytes and only the first four are copied; on a
            // little-endian machine these are the low-order bytes of the ID.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
            frame[5] = 3;
            // The temperature goes in as a 16-bit count of tenths, so 23.5 becomes 235;
            // Convert.ToInt16 rounds half to even and throws OverflowException above 3276.7 or
            // below -3276.8.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp * 10)), 0, frame, 6, 2);
            return frame;
        }
        /// <summary>
        /// Each null argument leaves its setting alone. Values are clamped to their ranges, not
        /// rejected, and the three dirty flags at the end report which groups (general, general 2,
        /// profile) were touched.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, int? minimumThreshold1, int? maximumThreshold1, int? minimumThreshold2, int? maximumThreshold2, int? minimumThreshold3, int? maximumThreshold3, int? minimumThreshold4, int? maximumThreshold4, double? Hysteresis1, double? Hysteresis2, double? Hysteresis3, double? Hysteresis4, int? failedTransmissionsBeforeLinkMode)
        {

            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalFlag = false;
            bool generalFlag2 = false;
            bool profileFlag = false;

            if (heartBeat != null)
            {
                // Heartbeats are clamped to the range 0.017 to 720.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                // When both intervals are given, the aware interval is capped at the heartbeat;
                // when only the heartbeat is given, the sensor's current active interval is
                // lowered instead. For example, heartBeat 10 and awareStateHeartBeat 30 leave both
                // at 10.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalFlag = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;
                // The cap is checked a second time after clamping, against the new heartbeat if
                // one was given and otherwise against the sensor's current ReportInterval.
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
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                generalFlag = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // Measurements per transmission are clamped to the range 1 to 250.
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileFlag = true;
            }
            // The minimums are written before the maximums so that each maximum check below
            // compares against the new minimum from this same call. Each value is clamped to
            // -40..125 and stored as a two's-complement byte, so -10 lands in its lane as 0xF6.
            if (minimumThreshold1 != null)
            {
                double min = Convert.ToDouble(minimumThreshold1);
                if (min < -40) min = -40;
                if (min > 125) min = 125;
                long x = Convert.ToInt64(min);
                SetMinFirstByte(sens, (sbyte)(x));
                profileFlag = true;
            }
            if (minimumThreshold2 != null)
            {
                double min = Convert.ToDouble(minimumThreshold2);
                if (min < -40) min = -40;
                if (min > 125) min = 125;
                long x = Convert.ToInt64(min);
                SetMinSecondByte(sens, (sbyte)(x));
                profileFlag = true;
            }
            if (minimumThreshold3 != null)
            {
                double min = Convert.ToDouble(minimumThreshold3);
                if (min < -40) min = -40;
                if (min > 125) min = 125;
                long x = Convert.ToInt64(min);
                SetMinThirdByte(sens, (sbyte)(x));
                profileFlag = true;
            }
            if (minimumThreshold4 != null)
            {
                double min = Convert.ToDouble(minimumThreshold4);
                if (min < -40) min = -40;
                if (min > 125) min = 125;
                long x = Convert.ToInt64(min);
                SetMinFourthByte(sens, (sbyte)(x));
                profileFlag = true;
            }

            // The maximum is written first and then raised to the probe's minimum if it is lower,
            // so with min 20 and max 5 the stored maximum becomes 20.
            if (maximumThreshold1 != null)
            {
                double max = Convert.ToDouble(maximumThreshold1);
                if (max < -40) max = -40;
                if (max > 125) max = 125;
                long x = Convert.ToInt64(max);
                SetMaxFirstByte(sens, (sbyte)(x));
                if (x < GetMinFirstByte(sens))
                    SetMaxFirstByte(sens, GetMinFirstByte(sens));
                profileFlag = true;
            }
            if (maximumThreshold2 != null)
            {
                double max = Convert.ToDouble(maximumThreshold2);
                if (max < -40) max = -40;
                if (max > 125) max = 125;
                long x = Convert.ToInt64(max);
                SetMaxSecondByte(sens, (sbyte)(x));
                // The lane getter returns an unsigned byte, and the cast to sbyte restores
                // negative minimums; without it a minimum of -10 would compare as 246. Lane one
                // needs no cast because GetMinFirstByte already returns sbyte.
                if (x < (sbyte)GetMinSecondByte(sens))
                    SetMaxSecondByte(sens, (sbyte)GetMinSecondByte(sens));
                profileFlag = true;
            }
            if (maximumThreshold3 != null)
            {
                double max = Convert.ToDouble(maximumThreshold3);
                if (max < -40) max = -40;
                if (max > 125) max = 125;
                long x = Convert.ToInt64(max);
                SetMaxThirdByte(sens, (sbyte)(x));
                if (x < (sbyte)GetMinThirdByte(sens))
                    SetMaxThirdByte(sens, (sbyte)GetMinThirdByte(sens));
                profileFlag = true;
            }
            if (maximumThreshold4 != null)
            {
                double max = Convert.ToDouble(maximumThreshold4);
                if (max < -40) max = -40;
                if (max > 125) max = 125;
                long x = Convert.ToInt64(max);
                SetMaxFourthByte(sens, (sbyte)(x));
                if (x < (sbyte)GetMinFourthByte(sens))
                    SetMaxFourthByte(sens, (sbyte)GetMinFourthByte(sens));
                profileFlag = true;
            }

            // Hysteresis is clamped to 0..10 and stored in tenths as one unsigned byte, so 2.5
            // becomes 25. Convert.ToInt64 rounds half to even, so 0.25 becomes 2.
            if (Hysteresis1 != null)
            {
                double H = Convert.ToDouble(Hysteresis1);
                if (H < 0f) H = 0;
                if (H > 10f) H = 10;
                long x = Convert.ToInt64(H * 10);
                SetHystFirstByte(sens, (byte)x);
                profileFlag = true;
            }
            if (Hysteresis2 != null)
            {
                double H = Convert.ToDouble(Hysteresis2);
                if (H < 0f) H = 0;
                if (H > 10f) H = 10;
                long x = Convert.ToInt64(H * 10);
                SetHystSecondByte(sens, (byte)x);
                profileFlag = true;
            }
            if (Hysteresis3 != null)
            {
                double H = Convert.ToDouble(Hysteresis3);
                if (H < 0f) H = 0;
                if (H > 10f) H = 10;
                long x = Convert.ToInt64(H * 10);
                SetHystThirdByte(sens, (byte)x);
                profileFlag = true;
            }
            if (Hysteresis4 != null)
            {
                double H = Convert.ToDouble(Hysteresis4);
                if (H < 0f) H = 0;
                if (H > 10f) H = 10;
                long x = Convert.ToInt64(H * 10);
                SetHystFourthByte(sens, (byte)x);
                profileFlag = true;
            }

            // Failed transmissions are clamped to the range 0 to 10 and stored as Recovery, which
            // belongs to the general-config-2 group.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalFlag2 = true;
            }
            // The flags are assigned, not OR-ed, so a call that touches no setting in a group
            // clears that group's earlier dirty flag.
            sens.GeneralConfigDirty = generalFlag;
            sens.GeneralConfig2Dirty = generalFlag2;
            sens.ProfileConfigDirty = profileFlag;
        }
        public static void UpdateSensorCalibration(Sensor sensor, double actualTemp, bool sendSensorUpdate)
        {
            // The value is scaled to tenths and then rounded, so 21.6 gives 216; the range is -40.0
            // to 125.0 degrees. The range check runs after the assignment and after the dirty flags
            // are cleared, so an out-of-range value is already stored when the exception is thrown.
            sensor.Calibration1 = Convert.ToInt64(actualTemp * 10);
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
            if (sensor.Calibration1 < -400 || sensor.Calibration1 > 1250)
                throw new Exception("Calibration value out of range!");

            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Writes the low 8 bits of value into lane one of Calibration1; with the default unchecked
        /// cast, 300 becomes 44 and -5 becomes 251. The change is marked on ProfileConfig2Dirty,
        /// and ProfileConfigDirty is cleared.
        /// </summary>
        public static void CalibrateProbeOne(Sensor sensor, int value, bool sendSensorUpdate)
        {
            SetCalVal1FirstByte(sensor, (byte)value);
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void CalibrateProbeTwo(Sensor sensor, int value, bool sendSensorUpdate)
        {
            SetCalVal1SecondByte(sensor, (byte)value);
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void CalibrateProbeThree(Sensor sensor, int value, bool sendSensorUpdate)
        {
            SetCalVal1ThirdByte(sensor, (byte)value);
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void CalibrateProbeFour(Sensor sensor, int value, bool sendSensorUpdate)
        {
            SetCalVal1FourthByte(sensor, (byte)value);
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Lane helpers: lane one is bits 0-7 and lane four is bits 24-31. Each setter clears its
        /// lane and ORs in the new byte, leaving the other three lanes as they were: with
        /// Hysteresis 0x11223344, writing 0xAA to the second lane gives 0x1122AA44.
        /// </summary>
        public static void SetHystFourthByte(ISensor sensor, byte value)
        {
            // Convert.ToUInt32 throws OverflowException if the stored field is negative or larger
            // than 32 bits, so every setter needs the current value to fit in an unsigned 32-bit
            // word.
            uint a = Convert.ToUInt32(sensor.Hysteresis) & 0x00ffffff;
            sensor.Hysteresis = a | (uint)((value & 0xff) << 24);
        }
        /// <summary>
        /// Getters shift their lane down to bits 0-7 and return it as an unsigned byte.
        /// </summary>
        public static byte GetHystFourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Hysteresis & 0xff000000) >> 24));
        }

        public static void SetHystThirdByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Hysteresis) & 0xff00ffff;
            sensor.Hysteresis = a | (uint)((value & 0xff) << 16);
        }
        public static byte GetHystThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Hysteresis & 0x00ff0000) >> 16));
        }

        public static void SetHystSecondByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Hysteresis) & 0xffff00ff;
            sensor.Hysteresis = a | (uint)((value & 0xff) << 08);
        }
        public static byte GetHystSecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Hysteresis & 0x0000ff00) >> 8));
        }

        public static void SetHystFirstByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Hysteresis) & 0xffffff00;
            sensor.Hysteresis = a | (uint)(value & 0xff);
        }
        public static byte GetHystFirstByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Hysteresis & 0x000000ff)));
        }

        /// <summary>
        /// The sbyte is masked with 0xff before shifting, so a negative threshold adds only its own
        /// 8 bits and does not spread sign bits into the other lanes.
        /// </summary>
        public static void SetMaxFourthByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MaximumThreshold) & 0x00ffffff;
            sensor.MaximumThreshold = a | (uint)((value & 0xff) << 24);
        }
        /// <summary>
        /// Threshold getters return the raw lane, so a stored -10 reads back as 246 unless the
        /// caller casts it to sbyte, as SensorEdit does.
        /// </summary>
        public static byte GetMaxFourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0xff000000) >> 24);
        }

        public static void SetMaxThirdByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MaximumThreshold) & 0xff00ffff;
            sensor.MaximumThreshold = a | (uint)((value & 0xff) << 16);
        }
        public static byte GetMaxThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0x00ff0000) >> 16);
        }

        public static void SetMaxSecondByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MaximumThreshold) & 0xffff00ff;
            sensor.MaximumThreshold = a | (uint)((value & 0xff) << 08);
        }
        public static byte GetMaxSecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0x0000ff00) >> 8);
        }


        public static void SetMaxFirstByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MaximumThreshold) & 0xffffff00;
            sensor.MaximumThreshold = a | (uint)(value & 0xff);
        }
        public static byte GetMaxFirstByte(ISensor sensor)
        {
            return Convert.ToByte(Convert.ToUInt32(sensor.MaximumThreshold) & 0x000000ff);
        }

        public static void SetMinFourthByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MinimumThreshold) & 0x00ffffff;
            sensor.MinimumThreshold = a | (uint)((value & 0xff) << 24);
        }
        public static byte GetMinFourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0xff000000) >> 24);
        }

        public static void SetMinThirdByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MinimumThreshold) & 0xff00ffff;
            sensor.MinimumThreshold = a | (uint)((value & 0xff) << 16);
        }
        public static byte GetMinThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0x00ff0000) >> 16);
        }

        public static void SetMinSecondByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MinimumThreshold) & 0xffff00ff;
            sensor.MinimumThreshold = a | (uint)((value & 0xff) << 08);
        }
        public static byte GetMinSecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0x0000ff00) >> 8);
        }

        public static void SetMinFirstByte(ISensor sensor, sbyte value)
        {
            uint a = Convert.ToUInt32(sensor.MinimumThreshold) & 0xffffff00;
            sensor.MinimumThreshold = a | (uint)(value & 0xff);
        }
        /// <summary>
        /// This is the only threshold getter that returns sbyte, so lane one reads back negative
        /// minimums directly: 0xF6 reads as -10.
        /// </summary>
        public static sbyte GetMinFirstByte(ISensor sensor)
        {
            return (sbyte)Convert.ToByte(Convert.ToUInt32(sensor.MinimumThreshold) & 0x000000ff);
        }

        /// <summary>
        /// The calibration lanes follow the same layout as the other fields. They fail with
        /// OverflowException when Calibration1 holds a negative value, such as one stored by
        /// UpdateSensorCalibration for a temperature below zero.
        /// </summary>
        public static void SetCalVal1FourthByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Calibration1) & 0x00ffffff;
            sensor.Calibration1 = a | (uint)((value & 0xff) << 24);
        }
        public static byte GetCalVal1FourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0xff000000) >> 24);
        }

        public static void SetCalVal1ThirdByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Calibration1) & 0xff00ffff;
            sensor.Calibration1 = a | (uint)((value & 0xff) << 16);
        }
        public static byte GetCalVal1ThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0x00ff0000) >> 16);
        }

        public static void SetCalVal1SecondByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Calibration1) & 0xffff00ff;
            sensor.Calibration1 = a | (uint)((value & 0xff) << 08);
        }
        public static byte GetCalVal1SecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0x0000ff00) >> 8);
        }

        public static void SetCalVal1FirstByte(ISensor sensor, byte value)
        {
            uint a = Convert.ToUInt32(sensor.Calibration1) & 0xffffff00;
            sensor.Calibration1 = a | (uint)(value & 0xff);
        }
        public static byte GetCalVal1FirstByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0x000000ff));
        }
    }
}
