/*
 * Decodes a gas sensor's 8-byte report into temperature, Instantaneous, TWA and raw ADC values,
 * and exposes the first three through Data. Static helpers split four 32-bit sensor fields into
 * two 16-bit halves. In Hysteresis, MinimumThreshold and MaximumThreshold, gas values sit in the
 * low half in thousandths and temperature values sit in the high half in tenths of a degree. Each
 * setter keeps the half it does not own. SensorEdit clamps user edits, writes them through these
 * helpers and marks which configuration blocks must be resent. The frame builders produce byte
 * commands for calibration.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;
using Belvador;

namespace Belvador
{
    public class Gas_H2SBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 56; } }
        /// <summary>
        /// `new` hides the base ProfileType, so code that reads it through an _ApplicationBase
        /// reference gets the base member, not Interval.
        /// </summary>
        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Temperature in degrees C
        /// </summary>
        public double Temp { get; set; }

        /// <summary>
        /// Instantaneous PPM
        /// </summary>
        public double Instantaneous { get; set; }

        /// <summary>
        /// TWA PPM
        /// </summary>
        public double TWA { get; set; }

        /// <summary>
        /// Decoded by Create but left out of Data, so only code holding this object sees it.
        /// </summary>
        public int RawADC { get; set; }

        /// <summary>
        /// Builds a fresh list on every read from whatever the properties hold at that moment.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Temperature", Temp),
                    new Datum("Instantaneous", Instantaneous),
                    new Datum("TWA", TWA) 
                };
            }
        }

        /// <summary>
        /// Stores the value in thousandths in the low 16 bits and keeps the temperature hysteresis
        /// in the high 16 bits, e.g. 2.5 becomes 2500 (0x09C4). The cast truncates toward zero, and
        /// only inputs from 0 to 65.535 fit the half; SensorEdit clamps to 0–10 before calling.
        /// </summary>
        public static void SetGasHysteresis(ISensor sensor, double value)
        {
            value *= 1000;
            uint newVal = Convert.ToUInt32(sensor.Hysteresis & 0xFFFF0000);

            sensor.Hysteresis = newVal | (uint)value;
        }

        /// <summary>
        /// Reverses SetGasHysteresis by masking the low half and dividing by 1000, so a stored 2500
        /// reads back as 2.5.
        /// </summary>
        public static double GetGasHysteresis(ISensor sensor)
        {
            double val = Convert.ToInt32(sensor.Hysteresis & 0x0000FFFF);
            return val / 1000;
        }

        /// <summary>
        /// Same packing as SetGasHysteresis, on MinimumThreshold, whose high half holds the
        /// temperature minimum written by SetTempMinThresh.
        /// </summary>
        public static void SetGasMinThresh(ISensor sensor, double value)
        {
            value *= 1000;
            uint newVal = Convert.ToUInt32(sensor.MinimumThreshold & 0xFFFF0000);

            sensor.MinimumThreshold = newVal | (uint)value;
        }

        public static double GetGasMinThresh(ISensor sensor)
        {
            double val = Convert.ToInt32(sensor.MinimumThreshold & 0x0000FFFF);
            return val / 1000;
        }

        /// <summary>
        /// Same packing on MaximumThreshold, whose high half holds the temperature maximum.
        /// </summary>
        public static void SetGasMaxThresh(ISensor sensor, double value)
        {
            value *= 1000;
            uint newVal = Convert.ToUInt32(sensor.MaximumThreshold & 0xFFFF0000);

            sensor.MaximumThreshold = newVal | (uint)value;
        }

        public static double GetGasMaxThresh(ISensor sensor)
        {
            double val = Convert.ToInt32(sensor.MaximumThreshold & 0x0000FFFF);
            return val / 1000;
        }

        /// <summary>
        /// Uses integer division, so a stored 35 would read as 3; SetTempHysteresis only writes
        /// multiples of 10.
        /// </summary>
        public static int GetTempHysteresis(ISensor sensor)
        {
            int val = Convert.ToInt32((sensor.Hysteresis & 0xFFFF0000) >> 16);
            return val / 10;
        }

        /// <summary>
        /// Clamps to whole degrees 0–5 and stores tenths in the high half, e.g. 3 becomes 30
        /// shifted left 16, leaving the gas hysteresis in the low half intact.
        /// </summary>
        public static void SetTempHysteresis(ISensor sensor, int value)
        {
            if (value < 0) value = 0;
            if (value > 5) value = 5;

            value *= 10;

            uint newVal = Convert.ToUInt32(sensor.Hysteresis) & 0x0000FFFF;
            sensor.Hysteresis = newVal | (Convert.ToUInt32(value) << 16);
        }

        public static double GetTempMinThresh(ISensor sensor)
        {
            // The cast to short reads the high half as signed two's complement, so 0xFF97 gives
            // -105, returned as -10.5.
            int val = unchecked((short)((sensor.MinimumThreshold & 0xFFFF0000) >> 16));
            return val / 10.0;
        }

        /// <summary>
        /// Clamps to -40..125 and scales to tenths, e.g. -10.5 → -105 → 0xFF97. The double-to-short
        /// cast truncates toward zero, so -10.55 also stores -105.
        /// </summary>
        public static void SetTempMinThresh(ISensor sensor, double value)
        {
            if (value < -40) value = -40;
            if (value > 125) value = 125;

            value *= 10;

            uint newVal = Convert.ToUInt32(sensor.MinimumThreshold) & 0x0000FFFF;
            // Casting to ushort before widening stops a negative value from sign-extending into
            // the low half, which holds the gas minimum.
            sensor.MinimumThreshold = newVal | unchecked((uint)(ushort)(short)value << 16);
        }

        public static double GetTempMaxThresh(ISensor sensor)
        {
            // Same signed decoding as GetTempMinThresh, applied to MaximumThreshold.
            double val = unchecked((short)((sensor.MaximumThreshold & 0xFFFF0000) >> 16));
            return val / 10;
        }

        public static void SetTempMaxThresh(ISensor sensor, double value)
        {
            if (value < -40) value = -40;
            if (value > 125) value = 125;

            // Raises the maximum to the stored temperature minimum so max never falls below min,
            // e.g. a stored min of 20.0 and a request of 15 save 20.0. Set the minimum first when
            // changing both.
            double minThresh = GetTempMinThresh(sensor);

            if (minThresh > value) value = minThresh;

            value *= 10;

            uint newVal = Convert.ToUInt32(sensor.MaximumThreshold) & 0x0000FFFF;
            sensor.MaximumThreshold = newVal | unchecked((uint)(ushort)(short)value << 16);
        }

        /// <summary>
        /// The sample rate lives in the low half of Calibration2, clamped to 0–30; the high half
        /// holds the zero ADC value, which is kept.
        /// </summary>
        public static void SetSampleRate(ISensor sensor, int value)
        {
            if (value < 0) value = 0;
            if (value > 30) value = 30;

            uint newVal = Convert.ToUInt32(sensor.Calibration2 & 0xFFFF0000);
            sensor.Calibration2 = newVal | Convert.ToUInt32(value);
        }

        public static int GetSampleRate(ISensor sensor)
        {
            return Convert.ToInt32(sensor.Calibration2 & 0x0000FFFF);
        }

        public static int GetZeroADC(ISensor sensor)
        {
            // Reads the high half of Calibration2 as an unsigned 0–65535 value.
            return Convert.ToInt32((sensor.Calibration2 & 0xFFFF0000) >> 16);
        }

        public static void SetZeroADC(ISensor sensor, int value)
        {
            uint newVal = Convert.ToUInt32(sensor.Calibration2) & 0x0000FFFF; ;
            // Keeps the sample rate in the low half; any bits of value above 16 are lost in the
            // shift.
            sensor.Calibration2 = newVal | ((uint)value << 16);
        }

        public static int GetSpan(ISensor sensor)
        {
            // Span occupies all of Calibration3 with no packing.
            return Convert.ToInt32(sensor.Calibration3);
        }

        public static void SetSpan(ISensor sensor, int value)
        {
            sensor.Calibration3 = Convert.ToInt32(value);
        }


        /// <summary>
        /// A null argument leaves that setting untouched; each non-null one is clamped, written to
        /// the sensor and sets the dirty flag for its configuration block.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> Defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool DoRequestGeneralConfig1 = false;
            bool DoRequestGeneralConfig2 = false;
            bool DoRequestProfileConfig = false;

            // heartBeat is clamped to .017–720, and the aware-state interval is then kept at or
            // below it.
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
                else
                {
                    // When only heartBeat is edited, the stored ActiveStateInterval is lowered
                    // instead, e.g. heartBeat 5 with a stored 10 leaves both at 5.
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = (double)(heartBeat ?? DefaultReportInterval);
                }

                sens.ReportInterval = (double)(heartBeat ?? DefaultReportInterval);
                DoRequestGeneralConfig1 = true;
            }

            // Gets the same clamp, then is capped by the new heartBeat or, if none was given, by
            // the stored ReportInterval, e.g. a request of 30 against a stored 10 saves 10.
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
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? DefaultActiveStateInterval);
                DoRequestGeneralConfig1 = true;
            }

            // The gas minimum is clamped to 0–50 before packing.
            if (minimumThreshold != null)
            {
                double minColdLimit = (double)minimumThreshold;
                if (minColdLimit < 0)
                    minColdLimit = 0;
                if (minColdLimit > 50)
                    minColdLimit = 50;
                SetGasMinThresh(sens, minColdLimit); ;
                DoRequestProfileConfig = true;
            }
            if (maximumThreshold != null)
            {
                double minHotLimit = maximumThreshold ?? 50;
                // Reads back the gas minimum, which already includes any minimum set just above,
                // so min 20 and max 5 in one call store a max of 20.
                double minColdLimit = GetGasMinThresh(sens);
                if (minHotLimit < 0)
                    minHotLimit = 0;
                if (minHotLimit > 50)
                    minHotLimit = 50;
                if (minColdLimit > minHotLimit) minHotLimit = minColdLimit;

                SetGasMaxThresh(sens, minHotLimit);
                DoRequestProfileConfig = true;
            }

            // Clamped to 0–10, so the scaled value (at most 10000) always fits the low 16 bits.
            if (Hysteresis != null)
            {
                double Hyst = (double)Hysteresis;
                if (Hyst < 0) Hyst = 0;
                if (Hyst > 10) Hyst = 10; //10PPM
                SetGasHysteresis(sens, Hyst);
                DoRequestProfileConfig = true;
            }

            // Recovery is clamped to 0–10 and marks general config 2.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;

                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = (int)(failedTransmissionsBeforeLinkMode ?? Belvador._ApplicationBase.DefaultRecovery);
                DoRequestGeneralConfig2 = true;
            }

            // The flags are assigned, not combined with earlier values, so a call that edits
            // nothing clears all three pending flags.
            sens.GeneralConfigDirty = DoRequestGeneralConfig1;
            sens.GeneralConfig2Dirty = DoRequestGeneralConfig2;
            sens.ProfileConfigDirty = DoRequestProfileConfig;
        }

        /// <summary>
        /// Convert Fahrenheit to Celsius
        /// </summary>
        public static double ToCelsius(double Fahrenheit)
        {
            // e.g. 212 → 180 × 5/9 = 100.
            return (Fahrenheit - 32) * (5.0 / 9.0);
        }

        /// <summary>
        /// Convert Celsius to Fahrenheit
        /// </summary>
        public static double ToFahrenheit(double Celsius)
        {
            // e.g. 100 × 1.8 + 32 = 212.
            return Celsius * 1.8 + 32;
        }

        /// <summary>
        /// Reads four 16-bit fields in BitConverter's machine byte order; rawData needs at least 8
        /// bytes or BitConverter throws.
        /// </summary>
        public static Gas_H2SBase Create(int state, byte[] rawData)
        {
            Gas_H2SBase ret = new Gas_H2SBase();
            // Signed tenths, e.g. bytes 0xE7 0x00 on a little-endian machine give 231 → 23.1.
            ret.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0) / 10.0);
            // Unsigned thousandths, e.g. 1500 → 1.5; TWA below uses the same scale.
            ret.Instantaneous = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2) / 1000.0);
            ret.TWA = Convert.ToDouble(BitConverter.ToUInt16(rawData, 4) / 1000.0);
            ret.RawADC = BitConverter.ToUInt16(rawData, 6);
            return ret;
        }
        /// <summary>
        /// Starts from the base defaults and overwrites these seven keys; any other key keeps the
        /// base value. SensorEdit calls this version.
        /// </summary>
        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> Defaults = Belvador._ApplicationBase.GetDefaults(version, platform);

            Defaults["DefaultHysteresis"] = 100L;
            Defaults["DefaultMaximumThreshold"] = 81970000L;
            Defaults["DefaultMinimumThreshold"] = 4268762896L;
            Defaults["DefaultCalibration1"] = 100000L;
            Defaults["DefaultCalibration2"] = 246218757L;
            Defaults["DefaultCalibration3"] = 442000L;
            Defaults["DefaultCalibration4"] = 4294967295L;

            return Defaults;
        }


        /// <summary>
        /// Unlike SensorEdit, this stores heartBeat without clamping and only lowers the
        /// active-state interval to match. GeneralConfigDirty is set to sendSensorUpdate, so false
        /// clears a pending flag.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Frame to send sensor calibration
        /// </summary>
        /// <param name="sensorID">Send to this sensor</param>
        /// <param name="actualValue">Instantaneous actual PPM reading from calibration kit</param>
        /// <param name="measuredValue">Instantaneous measured sensor reading</param>
        /// <param name="queueID">This value is returned as is in "on calibrate move complete" frame.  It can be used by the
        /// software to tell which command was completed.</param>
        public static byte[] CalibrateFrame(long sensorID, double actualValue, double measuredValue, int queueID, int subcommand)
        {
            // Layout is 0x74, four sensor-ID bytes, subcommand, queueID, then measured and actual
            // as 16-bit values: 11 bytes in all.
            int pos = 0;
            int len = 11;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            // GetBytes of the long yields eight bytes, and only the first four are copied; on a
            // little-endian machine these are the ID's low-order bytes.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            ret[pos] = (byte)subcommand; pos++;
            // Only queueID's low 8 bits survive, e.g. 300 is sent as 44.
            ret[pos] = (byte)queueID; pos++;
            // Convert.ToUInt16 rounds to the nearest whole number with ties to even, and it throws
            // OverflowException outside 0–65535. These readings are sent unscaled, unlike the ×10
            // in the temperature and span frames.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(measuredValue)), 0, ret, pos, 2); pos += 2;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(actualValue)), 0, ret, pos, 2); pos += 2;

            return ret;
        }

        /// <summary>
        /// Eight bytes with subcommand 3, then temp in tenths, e.g. 23.4 → 234; a negative
        /// temperature makes Convert.ToUInt16 throw OverflowException.
        /// </summary>
        public static byte[] CalibrationFrameTemperature(long sensorID, double temp)
        {
            int pos = 0;
            int len = 8;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            ret[pos] = 3; pos++;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(temp * 10)), 0, ret, pos, 2); pos += 2;

            return ret;
        }

        /// <summary>
        /// Six bytes carrying only the ID and subcommand 4, with no value.
        /// </summary>
        public static byte[] CalibrationFrameZero(long sensorID)
        {
            int pos = 0;
            int len = 6;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            ret[pos] = 4; pos++;

            return ret;
        }

        /// <summary>
        /// Eight bytes with subcommand 5 and span scaled by 10, e.g. 12.5 → 125.
        /// </summary>
        public static byte[] CalibrationFrameSpan(long sensorID, double span)
        {
            int pos = 0;
            int len = 8;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            ret[pos] = 5; pos++;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(span * 10)), 0, ret, pos, 2); pos += 2;

            return ret;
        }
    }
}
