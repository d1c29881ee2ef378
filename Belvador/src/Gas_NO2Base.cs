/*
 * Decodes a 4-byte gas report into a signed temperature in tenths of a degree and a reading in
 * hundredths, and exposes both through Data. It also layers class-specific default settings over
 * the base ones. It builds three calibration frames that share a leading 0x74 byte and a four-byte
 * sensor ID and differ only in the subcommand byte and trailing value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Belvador;

namespace Belvador
{
    public class Gas_NO2Base : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 57; } }
        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Temperature in degrees C
        /// </summary>
        public double Temp { get; set; }

        /// <summary>
        /// Instantaneous PPM reading
        /// </summary>
        public double PPM { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Temperature", Temp),
                    new Datum("PPM", PPM) 
                };
            }
        }

        /// <summary>
        /// Offset 0 is a signed 16-bit temperature in tenths and offset 2 an unsigned reading in
        /// hundredths, both in machine byte order. For example, 300 at offset 2 gives 3.00; rawData
        /// shorter than 4 bytes makes BitConverter throw.
        /// </summary>
        public static Gas_NO2Base Create(int state, byte[] rawData)
        {
            Gas_NO2Base ret = new Gas_NO2Base();
            ret.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0) / 10.0);
            ret.PPM = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2) / 100.0);

            return ret;
        }
        /// <summary>
        /// Overwrites these keys, including the active-state interval, on top of the base
        /// dictionary; unlisted keys keep their base values.
        /// </summary>
        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> Defaults = Belvador._ApplicationBase.GetDefaults(version, platform);

            Defaults["DefaultActiveStateInterval"] = 1.0;
            Defaults["DefaultMinimumThreshold"] = 65336L;
            Defaults["DefaultMaximumThreshold"] = 131072500L;
            Defaults["DefaultCalibration1"] = 100000L;
            Defaults["DefaultCalibration2"] = 0L;
            Defaults["DefaultCalibration3"] = 16385760L;
            Defaults["DefaultCalibration4"] = 166865L;

            return Defaults;
        }


        /// <summary>
        /// Frame to send temperature calibration
        /// </summary>
        /// <param name="sensorID">Send to this sensor</param>
        /// <param name="temp">Actual temperature in degrees C</param>
        public static byte[] CalibrationFrameTemperature(long sensorID, double temp)
        {
            int pos = 0;
            int len = 8;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            // Only the first four of the long's eight bytes are copied, which are the low-order
            // bytes on a little-endian machine.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            ret[pos] = 3; pos++;
            // temp goes out in tenths through Convert.ToUInt16, which rounds, e.g. 21.5 → 215, and
            // throws OverflowException for a negative temperature.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(temp * 10)), 0, ret, pos, 2); pos += 2;

            return ret;
        }

        /// <summary>
        /// Frame to Zero sensor
        /// </summary>
        /// <param name="sensorID">Send to this sensor</param>
        public static byte[] CalibrationFrameZero(long sensorID)
        {
            int pos = 0;
            int len = 6;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            // The zero frame ends at the subcommand byte, six bytes in all.
            ret[pos] = 4; pos++;

            return ret;
        }

        /// <summary>
        /// Frame to Span sensor
        /// </summary>
        /// <param name="sensorID">Send to this sensor</param>
        /// <param name="span">Instantaneous actual PPM reading from calibration kit</param>
        public static byte[] CalibrationFrameSpan(long sensorID, double span)
        {
            int pos = 0;
            int len = 8;

            byte[] ret = new byte[len];
            ret[pos] = 0x74; pos++;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, pos, 4); pos += 4;
            ret[pos] = 5; pos++;
            // span is scaled by 10 like the temperature, so 12.5 goes out as 125.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(span * 10)), 0, ret, pos, 2); pos += 2;

            return ret;
        }
    }
}
