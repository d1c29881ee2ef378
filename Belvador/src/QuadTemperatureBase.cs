/*
 * Decodes readings from a four-probe temperature sensor and edits that sensor's configuration
 * fields. Create turns an 8-byte payload into four temperatures stored in tenths, and Data exposes
 * them as labelled Datum values. Per-probe thresholds, hysteresis and calibration share single
 * 32-bit sensor fields, one byte per probe, with probe one in the lowest byte. The byte setters
 * and getters read, modify and write just that byte. SensorEdit and the calibration methods clamp
 * input, write it through those helpers or straight onto the sensor, and then set the dirty and
 * pending flags; CalibrateFrame builds a separate 8-byte command.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Belvador;
using BaseApplication;

namespace Belvador
{
    /// <summary>
    /// Apart from the four probe values and Data, every member is static and works on a sensor
    /// passed in rather than on instance state.
    /// </summary>
    public class QuadTemperatureBase : _ApplicationBase
    {
        #region Static
        /// <summary>
        /// Each of these getters returns the same fixed value on every call; neither is stored on
        /// the instance.
        /// </summary>
        public static Int64 BelvadorApplicationID { get { return 92; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval ; } }
        #endregion

        /// <summary>
        /// Probe values as decoded by Create, already divided by 10 from the raw tenths.
        /// </summary>
        public double ProbeOne { get; set; }
        public double ProbeTwo { get; set; }
        public double ProbeThree { get; set; }
        public double ProbeFour { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // A new list is built on every read, so a caller changing it does not affect the
                // probe properties. The entries follow probe order 1 to 4, and the labels keep
                // their trailing space.
                return new List<Datum>() 
                {
                    new Datum("Probe 1 Temperature ", this.ProbeOne),
                    new Datum("Probe 2 Temperature ", this.ProbeTwo),
                    new Datum("Probe 3 Temperature ", this.ProbeThree),
                    new Datum("Probe 4 Temperature ", this.ProbeFour)
                };
            }
        }

        /// <summary>
        /// rawData must hold at least 8 bytes: four signed 16-bit values at offsets 0, 2, 4 and 6,
        /// read by BitConverter in the machine's byte order. With fewer bytes BitConverter throws.
        /// On a little-endian machine, bytes E7 00 give 231, which becomes 23.1, and F6 FF give
        /// -10, which becomes -1.0.
        /// </summary>
        public static QuadTemperatureBase Create(int state, byte[] rawData)
        {
            QuadTemperatureBase payload = new QuadTemperatureBase();

            // Dividing by 10.0 rather than 10 makes this floating-point division; integer division
            // would drop the tenths digit.
            payload.ProbeOne = Convert.ToDouble(BitConverter.ToInt16(rawData, 0) / 10.0);
            payload.ProbeTwo = Convert.ToDouble(BitConverter.ToInt16(rawData, 2) / 10.0);
            payload.ProbeThree = Convert.ToDouble(BitConverter.ToInt16(rawData, 4) / 10.0);
            payload.ProbeFour = Convert.ToDouble(BitConverter.ToInt16(rawData, 6) / 10.0);

            return payload;
        }

        public static Dictionary<string, Object> GetDefaults(Version version, string platform)
        {
            // Keys not set below come only from _ApplicationBase.GetDefaults.
            Dictionary<string, Object> defaults = _ApplicationBase.GetDefaults(version, platform);

            defaults["DefaultHysteresis"] = (Int64)0;
            // Thresholds are packed one byte per probe, as SensorEdit does it. 0xD8 read as sbyte
            // is -40 and 0x7D is 125, the clamp limits SensorEdit applies, so every probe defaults
            // to the full allowed range.
            defaults["DefaultMinimumThreshold"] = (Int64)0xD8D8D8D8;
            defaults["DefaultMaximumThreshold"] = (Int64)0x7D7D7D7D;
            defaults["DefaultCalibration1"] = (Int64)0;
            // The products are computed in double and truncated by the Int64 cast, giving 100000
            // here and 560000 and 10000 below.
            defaults["DefaultCalibration2"] = (Int64)(0.1 * 1000000);
            defaults["DefaultCalibration3"] = (Int64)(5.6 * 100000);
            defaults["DefaultCalibration4"] = (Int64)(0.1 * 100000);

            return defaults;
        }

        /// <summary>
        /// Sets the report interval without clamping and lowers ActiveStateInterval when it is
        /// longer, so the active interval never exceeds the report interval. For example, heartBeat
        /// 10 with an active interval of 30 leaves both at 10. GeneralConfigDirty is assigned, not
        /// combined, so passing false clears a pending flag.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Builds an 8-byte command: 0x74 at byte 0, four bytes of sensorID at 1 to 4, the value 3
        /// at byte 5, and temp in tenths as a 16-bit value at 6 and 7. On a little-endian machine
        /// sensorID contributes its low 32 bits, and temp 21.5 becomes 215, written D7 00.
        /// </summary>
        public static byte[] CalibrateFrame( long sensorID, double temp)
        {

            int commandSize = 1 + sizeof(Int32) + sizeof(Byte) + sizeof(Int16);
            //command id 0 + sensorID(4) + sizeOfCommand(1) + sizeOfCommand(2) = 8
            byte[] command = new byte[commandSize];

            command[0] = 0x74;

            Array.Copy(BitConverter.GetBytes(sensorID), 0, command, 0 + 1, sizeof(Int32));
            //Size of commands
            command[5] = 3;
            // Convert.ToInt16 rounds temp * 10 to a whole number, taking halves to the even
            // neighbour. It throws OverflowException when temp lies outside roughly -3276.8 to
            // 3276.7.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp * 10)), 0, command, 5 + 1, sizeof(Int16));

            return command;
        }

        /// <summary>
        /// Applies optional edits to a sensor; a null argument leaves its setting untouched. Each
        /// supplied value is clamped to its range before being written. Three local flags record
        /// which configuration groups changed, and they are written to the sensor at the end.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, Int32? assessmentsPerHeartBeat, int? minimumThreshold1, int? maximumThreshold1, int? minimumThreshold2, int? maximumThreshold2, int? minimumThreshold3, int? maximumThreshold3, int? minimumThreshold4, int? maximumThreshold4, double? Hysteresis1,double? Hysteresis2, double? Hysteresis3, double? Hysteresis4, int? failedTransmissionsBeforeLinkMode)
        {
            // new Version throws on a firmware string it cannot parse, before any sensor field is
            // changed.
            Dictionary<string, Object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017 through 720 first, so the aware-state checks
                // below compare against the clamped value.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are given, the aware value is capped here and again in the
                // block below. When only the heartbeat is given, the sensor's stored active
                // interval is lowered instead. Either way ActiveStateInterval ends no greater than
                // ReportInterval.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                        
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
            }

            // Example with both given: heartBeat 1000 and awareStateHeartBeat 800. The heartbeat
            // is clamped to 720, the aware value is capped to 720 above and stays 720 here, and
            // both intervals are stored as 720.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // The cap uses the new heartbeat when one was supplied, otherwise the sensor's
                // current ReportInterval. For example, heartBeat null, ReportInterval 10 and
                // awareStateHeartBeat 30 store 10.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = (Double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);
                generalConfigDirty = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // Zero or negative counts become 1, and anything above 250 becomes 250.
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileConfigDirty = true;
            }

            // Minimums are handled before maximums, so each maximum block below compares against a
            // minimum already updated by this call.
            if (minimumThreshold1 != null)
            {
                double min = Convert.ToDouble(minimumThreshold1);
                // The clamp to -40 through 125 keeps the value inside sbyte range, so the later
                // (sbyte) cast cannot wrap. For example, -55 becomes -40 and is stored as byte
                // 0xD8.
                if (min < -40)
                    min = -40;
                if (min > 125)
                    min = 125;

                Int64 minMS = Convert.ToInt64(min);

                // Only the lowest byte of MinimumThreshold changes; the other probes' minimums
                // keep their values.
                QuadTemperatureBase.SetMinFirstByte(sens, (sbyte)minMS);
                profileConfigDirty = true;
            }

            if (minimumThreshold2 != null)
            {
                double min = Convert.ToDouble(minimumThreshold2);
                if (min < -40)
                    min = -40;
                if (min > 125)
                    min = 125;

                Int64 minMS = Convert.ToInt64(min);

                QuadTemperatureBase.SetMinSecondByte(sens, (sbyte)minMS);
                profileConfigDirty = true;
            }

            if (minimumThreshold3 != null)
            {
                double min = Convert.ToDouble(minimumThreshold3);
                if (min < -40)
                    min = -40;
                if (min > 125)
                    min = 125;

                Int64 minMS = Convert.ToInt64(min);

                QuadTemperatureBase.SetMinThirdByte(sens, (sbyte)minMS);
                profileConfigDirty = true;
            }

            if (minimumThreshold4 != null)
            {
                double min = Convert.ToDouble(minimumThreshold4);
                if (min < -40)
                    min = -40;
                if (min > 125)
                    min = 125;

                Int64 minMS = Convert.ToInt64(min);

                QuadTemperatureBase.SetMinFourthByte(sens, (sbyte)minMS);
                profileConfigDirty = true;
            }
            if (maximumThreshold1 != null)
            {
                double max = Convert.ToDouble(maximumThreshold1);
                if (max < -40)
                    max = -40;
                if (max > 125)
                    max = 125;

                Int64 maxMS = Convert.ToInt64(max);

                // The maximum is stored first and then raised to the same probe's minimum if it is
                // lower. For example, a stored minimum of 30 and a requested maximum of 20 leave
                // the maximum at 30. A minimum raised above an existing maximum leaves that
                // maximum as it is.
                QuadTemperatureBase.SetMaxFirstByte(sens, (sbyte)maxMS);
                if (maxMS < (sbyte)GetMinFirstByte(sens))
                    QuadTemperatureBase.SetMaxFirstByte(sens, (sbyte)GetMinFirstByte(sens));
                profileConfigDirty = true;
            }

            if (maximumThreshold2 != null)
            {
                double max = Convert.ToDouble(maximumThreshold2);
                if (max < -40)
                    max = -40;
                if (max > 125)
                    max = 125;

                Int64 maxMS = Convert.ToInt64(max);

                QuadTemperatureBase.SetMaxSecondByte(sens, (sbyte)maxMS);
                // GetMinSecondByte returns an unsigned byte, so the (sbyte) cast turns 216 back
                // into -40 before the signed comparison. The same holds for probes three and four.
                if (maxMS < (sbyte)GetMinSecondByte(sens))
                    QuadTemperatureBase.SetMaxSecondByte(sens, (sbyte)GetMinSecondByte(sens));
                profileConfigDirty = true;
            }

            if (maximumThreshold3 != null)
            {
                double max = Convert.ToDouble(maximumThreshold3);
                if (max < -40)
                    max = -40;
                if (max > 125)
                    max = 125;

                Int64 maxMS = Convert.ToInt64(max);

                QuadTemperatureBase.SetMaxThirdByte(sens, (sbyte)maxMS);
                if (maxMS < (sbyte)GetMinThirdByte(sens))
                    QuadTemperatureBase.SetMaxThirdByte(sens, (sbyte)GetMinThirdByte(sens));
                profileConfigDirty = true;
            }

            if (maximumThreshold4 != null)
            {
                double max = Convert.ToDouble(maximumThreshold4);
                if (max < -40)
                    max = -40;
                if (max > 125)
                    max = 125;

                Int64 maxMS = Convert.ToInt64(max);

                QuadTemperatureBase.SetMaxFourthByte(sens, (sbyte)maxMS);
                if (maxMS < (sbyte)GetMinFourthByte(sens))
                    QuadTemperatureBase.SetMaxFourthByte(sens, (sbyte)GetMinFourthByte(sens));
                profileConfigDirty = true;
            }

            if (Hysteresis1 != null)
            {
                // Hysteresis is clamped to 0 through 10 and stored in tenths as an unsigned byte
                // from 0 to 100.
                double hyst = Convert.ToDouble(Hysteresis1);
                if (hyst < 0.0)
                    hyst = 0.0;
                if (hyst > 10.0)
                    hyst = 10.0;

                // Convert.ToInt64 rounds halves to even, so 1.5 gives 15 and 0.25 gives 2.
                Int64 hystMS = Convert.ToInt64(hyst * 10);

                QuadTemperatureBase.SetHystFirstByte(sens, (byte)hystMS);
                profileConfigDirty = true;
            }
            if (Hysteresis2 != null)
            {
                double hyst = Convert.ToDouble(Hysteresis2);
                if (hyst < 0.0)
                    hyst = 0.0;
                if (hyst > 10.0)
                    hyst = 10.0;

                Int64 hystMS = Convert.ToInt64(hyst * 10);

                QuadTemperatureBase.SetHystSecondByte(sens, (byte)hystMS);
                profileConfigDirty = true;
            }
            if (Hysteresis3 != null)
            {
                double hyst = Convert.ToDouble(Hysteresis3);
                if (hyst < 0.0)
                    hyst = 0.0;
                if (hyst > 10.0)
                    hyst = 10.0;

                Int64 hystMS = Convert.ToInt64(hyst * 10);

                QuadTemperatureBase.SetHystThirdByte(sens, (byte)hystMS);
                profileConfigDirty = true;
            }
            if (Hysteresis4 != null)
            {
                double hyst = Convert.ToDouble(Hysteresis4);
                if (hyst < 0.0)
                    hyst = 0.0;
                if (hyst > 10.0)
                    hyst = 10.0;

                Int64 hystMS = Convert.ToInt64(hyst * 10);

                QuadTemperatureBase.SetHystFourthByte(sens, (byte)hystMS);
                profileConfigDirty = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The count is clamped to 0 through 10 and written to Recovery. That field belongs
                // to the second general group, so it sets generalConfig2Dirty rather than
                // generalConfigDirty.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                generalConfig2Dirty = true;
            }

            // The flags are assigned, not combined. A group whose flag was already true on the
            // sensor is cleared when this call leaves it untouched, and a call with every argument
            // null clears all three.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            
        }

        /// <summary>
        /// Writes one whole value into Calibration1, replacing the four per-probe bytes that
        /// CalibrateProbeOne to CalibrateProbeFour pack into that same field.
        /// </summary>
        public static void UpdateSensorCalibration(Sensor sensor, double actualTemp, bool sendSensorUpdate)
        {
            // actualTemp is multiplied by 10 and then rounded to a whole number of tenths, for
            // example 5.4 to 54. The range check applies to this scaled value: -40.0 to 125.0
            // degrees.
            sensor.Calibration1 = Convert.ToInt64(actualTemp * 10);

            // Calibration1 is assigned and both profile flags are cleared before the range check.
            // When the check throws, the sensor keeps the out-of-range value and the cleared
            // flags, and PendingActionControlCommand is unchanged.
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;

            if (sensor.Calibration1 < -400 || sensor.Calibration1 > 1250)
            {
                throw new Exception("Calibration value out of range!");
            }

            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Stores the low 8 bits of value in byte 0 of Calibration1. unchecked makes the cast wrap
        /// rather than throw, so -5 is stored as 0xFB and 300 as 44. The change is flagged in the
        /// second profile group, and the first group's flag is cleared.
        /// </summary>
        public static void CalibrateProbeOne(Sensor sensor, int value, bool sendSensorUpdate)
        {
            QuadTemperatureBase.SetCalVal1FirstByte(sensor, unchecked((byte)value));
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }
        /// <summary>
        /// Same as CalibrateProbeOne, but for byte 1 of Calibration1.
        /// </summary>
        public static void CalibrateProbeTwo(Sensor sensor, int value, bool sendSensorUpdate)
        {
            QuadTemperatureBase.SetCalVal1SecondByte(sensor, unchecked((byte)value));
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }
        /// <summary>
        /// Same again, for byte 2 of Calibration1.
        /// </summary>
        public static void CalibrateProbeThree(Sensor sensor, int value, bool sendSensorUpdate)
        {
            QuadTemperatureBase.SetCalVal1ThirdByte(sensor, unchecked((byte)value));
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }
        /// <summary>
        /// Same again, for byte 3, the top byte of Calibration1.
        /// </summary>
        public static void CalibrateProbeFour(Sensor sensor, int value, bool sendSensorUpdate)
        {
            QuadTemperatureBase.SetCalVal1FourthByte(sensor, unchecked((byte)value));
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = true;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }
        /// <summary>
        /// Each setter clears its byte with an AND mask and then ORs in the new value shifted to
        /// that position, so the other three bytes survive. Convert.ToUInt32 on the current field
        /// throws OverflowException if the field is negative or above uint range.
        /// </summary>
        public static void SetHystFourthByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Hysteresis) & 0x00FFFFFF;
            // For the top byte, (value & 0xFF) << 24 can exceed int.MaxValue and turn negative, as
            // 0x80 << 24 does. The unchecked uint cast keeps the bits, where Convert.ToUInt32
            // would throw on the negative int. The lower-byte setters shift to at most 0xFF0000,
            // which stays positive.
            sensor.Hysteresis = Convert.ToUInt32(Convert.ToUInt32(dataValue) | unchecked((uint)((value & 0xFF) << (3 * 8))));
        }
        public static Byte GetHystFourthByte(ISensor sensor)
        {
            // After the mask and shift the result is at most 255, so both narrowing conversions
            // succeed.
            return Convert.ToByte(Convert.ToUInt16(Convert.ToUInt32(sensor.Hysteresis & 0xFF000000) >> (3 * 8)));
        }

        public static void SetHystThirdByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Hysteresis) & 0xFF00FFFF;
            sensor.Hysteresis = Convert.ToUInt32(Convert.ToUInt32(dataValue) | Convert.ToUInt32(((value & 0xFF) << (2 * 8))));
        }
        public static Byte GetHystThirdByte(ISensor sensor)
        {
            return Convert.ToByte(Convert.ToUInt16(Convert.ToUInt32(sensor.Hysteresis & 0x00FF0000) >> (2 * 8)));
        }
        public static void SetHystSecondByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Hysteresis) & 0xFFFF00FF;
            sensor.Hysteresis = Convert.ToUInt32(Convert.ToUInt32(dataValue) | Convert.ToUInt32(((value & 0xFF) << (1 * 8))));
        }
        public static Byte GetHystSecondByte(ISensor sensor)
        {
            return Convert.ToByte(Convert.ToUInt16(Convert.ToUInt32(sensor.Hysteresis & 0x0000FF00) >> (1 * 8)));
        }
        public static void SetHystFirstByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Hysteresis) & 0xFFFFFF00;
            sensor.Hysteresis = Convert.ToUInt32(Convert.ToUInt32(dataValue) | Convert.ToUInt32(((value & 0xFF) << (0 * 8))));
        }
        public static Byte GetHystFirstByte(ISensor sensor)
        {
            return Convert.ToByte(Convert.ToUInt16(Convert.ToUInt32(sensor.Hysteresis & 0x000000FF) >> (0 * 8)));
        }
        
        /// <summary>
        /// value is an sbyte and is sign-extended when promoted to int. &amp; 0xFF keeps only its 8
        /// bits, so -40 becomes 0xD8. Without it the value would be 0xFFFFFFD8, which would
        /// overwrite the other three bytes.
        /// </summary>
        public static void SetMaxFourthByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MaximumThreshold) & 0x00FFFFFF;
            sensor.MaximumThreshold = Convert.ToUInt32(dataValue | unchecked((uint)((value & 0xFF) << (3 * 8))));
        }
        /// <summary>
        /// The max and min byte getters return an unsigned byte, so a stored -40 reads back as 216.
        /// Callers comparing thresholds cast back to sbyte, as SensorEdit does.
        /// </summary>
        public static Byte GetMaxFourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0xFF000000) >> (3 * 8));
        }

        public static void SetMaxThirdByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFF00FFFF;
            sensor.MaximumThreshold = Convert.ToUInt32(dataValue | Convert.ToUInt32(((value & 0xFF) << (2 * 8))));
        }

        public static Byte GetMaxThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0x00FF0000) >> (2 * 8));
        }
        public static void SetMaxSecondByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFF00FF;
            sensor.MaximumThreshold = dataValue | Convert.ToUInt32(((value & 0xFF) << (1 * 8)));
        }

        public static Byte GetMaxSecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0x0000FF00) >> (1 * 8));
        }
        public static void SetMaxFirstByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFFFF00;
            sensor.MaximumThreshold = dataValue | Convert.ToUInt32(((value & 0xFF) << (0 * 8)));
        }

        public static Byte GetMaxFirstByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MaximumThreshold) & 0x000000FF) >> (0 * 8));
        }

        public static void SetMinFourthByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MinimumThreshold) & 0x00FFFFFF;
            sensor.MinimumThreshold = Convert.ToUInt32(dataValue | unchecked((uint)((value & 0xFF) << (3 * 8))));
        }
        public static Byte GetMinFourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0xFF000000) >> (3 * 8));
        }

        public static void SetMinThirdByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFF00FFFF;
            sensor.MinimumThreshold = dataValue | Convert.ToUInt32(((value & 0xFF) << (2 * 8)));
        }


        public static Byte GetMinThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0x00FF0000) >> (2 * 8));
        }
        public static void SetMinSecondByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFF00FF;
            sensor.MinimumThreshold = dataValue | Convert.ToUInt32(((value & 0xFF) << (1 * 8)));
        }

        public static Byte GetMinSecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0x0000FF00) >> (1 * 8));
        }
        public static void SetMinFirstByte(ISensor sensor, sbyte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.MinimumThreshold) & 0xFFFFFF00;
            sensor.MinimumThreshold = dataValue | Convert.ToUInt32(((value & 0xFF) << (0 * 8)));
        }

        /// <summary>
        /// Unlike the other getters, this one reinterprets the byte as sbyte and returns an int, so
        /// -40 stored as 0xD8 reads back as -40.
        /// </summary>
        public static int GetMinFirstByte(ISensor sensor)
        {
            return unchecked((sbyte)Convert.ToByte((Convert.ToUInt32(sensor.MinimumThreshold) & 0x000000FF) >> (0 * 8)));
        }
        /// <summary>
        /// Calibration1 is shared with UpdateSensorCalibration, which writes it whole and accepts
        /// values down to -400. A negative value there makes Convert.ToUInt32 in these setters
        /// throw.
        /// </summary>
        public static void SetCalVal1FourthByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Calibration1) & 0x00FFFFFF;
            sensor.Calibration1 = Convert.ToUInt32(Convert.ToUInt32(dataValue) | unchecked((uint)((value & 0xFF) << (3 * 8))));
        }
        public static Byte GetCalVal1FourthByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0xFF000000) >> (3*8));
        }

        public static void SetCalVal1ThirdByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Calibration1) & 0xFF00FFFF;
            sensor.Calibration1 = Convert.ToUInt32(Convert.ToUInt32(dataValue) | Convert.ToUInt32(((value & 0xFF) << (2 * 8))));
        }
        public static Byte GetCalVal1ThirdByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0x00FF0000) >> (2 * 8));
        }
        public static void SetCalVal1SecondByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Calibration1) & 0xFFFF00FF;
            sensor.Calibration1 = Convert.ToUInt32(Convert.ToUInt32(dataValue) | Convert.ToUInt32(((value & 0xFF) << (1 * 8))));
        }
        public static Byte GetCalVal1SecondByte(ISensor sensor)
        {
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0x0000FF00) >> (1 * 8));
        }
        public static void SetCalVal1FirstByte(ISensor sensor, byte value)
        {
            uint dataValue = Convert.ToUInt32(sensor.Calibration1) & 0xFFFFFF00;
            sensor.Calibration1 = Convert.ToUInt32(Convert.ToUInt32(dataValue) | Convert.ToUInt32(((value & 0xFF) << (0 * 8))));
        }
        public static Byte GetCalVal1FirstByte(ISensor sensor)
        {
            // Byte 0 needs no shift; masking with 0xFF alone isolates it.
            return Convert.ToByte((Convert.ToUInt32(sensor.Calibration1) & 0x000000FF));
        }
    }

}
