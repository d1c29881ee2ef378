/*
 * Decodes a current reading from a two-byte payload, supplies this application's default
 * thresholds and calibration values, and builds an eight-byte calibration frame. Create turns raw
 * bytes into an instance whose Data exposes one "Current" datum. The other static members are
 * called without an instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    public class Current_CT1MABase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 55; } }

        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double Current { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Current", Current)
                };
            }
        }

        public static Current_CT1MABase Create(int state, byte[] sdm)
        {
            Current_CT1MABase a = new Current_CT1MABase();

            // Two bytes at the start form an unsigned count in tenths, so 1234 gives 123.4.
            a.Current = Convert.ToDouble(BitConverter.ToUInt16(sdm, 0)) / 10.0;

            return a;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            defaults["DefaultMinimumThreshold"] = (long)(0);
            defaults["DefaultMaximumThreshold"] = (long)(65000);
            defaults["DefaultCalibration1"] = (long)(2033);
            defaults["DefaultCalibration2"] = (long)(2000);
            defaults["DefaultCalibration3"] = (long)(200);
            defaults["DefaultCalibration4"] = (long)(5);

            return defaults;
        }

        /// <summary>
        /// Byte 0 and byte 5 are fixed markers. Bytes 1 to 4 take the first four bytes of
        /// sensorID's eight-byte encoding. Bytes 6 and 7 hold current as a 16-bit value, and
        /// Convert.ToInt16 throws OverflowException outside -32768 to 32767.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int current)
        {
            int size = 8;
            byte[] frame = new byte[size];

            frame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
            frame[5] = 0x03;
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(current)), 0, frame, 6, 2);

            return frame;
        }

        /// <summary>
        /// Scales amps to tenths and rounds to nearest with ties to even, so 12.34 gives 123 and
        /// 2.25 gives 22.
        /// </summary>
        public static long Calibration1Value(double amps)
        {
            return Convert.ToInt64(amps * 10.0);
        }
    }
}
