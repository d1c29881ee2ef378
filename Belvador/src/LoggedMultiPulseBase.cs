/*
 * Decodes four pulse counters from a payload and supplies this application's defaults and its
 * calibration request frame. Create reads the counts, while getCalibrationValue and GetDefaults
 * are independent static helpers.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class LoggedMultiPulseBase : _ApplicationBase
    {
		public static long BelvadorApplicationID => 80; public static eApplicationProfileType ProfileType => eApplicationProfileType.Interval; public int Count1 { get; set; }
        public int Count2 { get; set; }
        public int Count3 { get; set; }
        public int Count4 { get; set; }
        public override List<Datum> Data => new List<Datum> { 
			new Datum("Count1", this.Count1),
			new Datum("Count2", this.Count2),
			new Datum("Count3", this.Count3),
			new Datum("Count4", this.Count4)
		};


        /// <summary>
        /// Reads four unsigned 16-bit counts at offsets 0, 2, 4 and 6 in host byte order. Each
        /// count is 0..65535, and rawData must hold at least eight bytes; state is not used.
        /// </summary>
        public static LoggedMultiPulseBase Create(int state, byte[] rawData)
        {
            LoggedMultiPulseBase frame = new LoggedMultiPulseBase();
            frame.Count1 = System.BitConverter.ToUInt16(rawData, 0);
            frame.Count2 = System.BitConverter.ToUInt16(rawData, 2);
            frame.Count3 = System.BitConverter.ToUInt16(rawData, 4);
            frame.Count4 = System.BitConverter.ToUInt16(rawData, 6);
            return frame;
        }

        /// <summary>
        /// Builds an 8-byte frame: type byte 0x74 at byte 0, four bytes of sensorID at bytes 1..4
        /// (the low-order bytes on a little-endian host), and 3 at byte 5. Bytes 6 and 7 stay zero.
        /// </summary>
        public static byte[] getCalibrationValue(long sensorID)
        {
            int msgLength = 8;
            byte[] msg = new byte[msgLength];
            const byte msgType = 0x74;
            msg[0] = msgType;
            System.Array.Copy(System.BitConverter.GetBytes(sensorID), 0, msg, 1, 4);
            msg[5] = (byte)(3);
            return msg;
        }

        public static System.Collections.Generic.Dictionary<string, object> GetDefaults(System.Version version, string platform)
        {
            // Overwrites these keys on the shared defaults. Several of them are longs equal to
            // UInt32.MaxValue.
            System.Collections.Generic.Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            ret["DefaultRecovery"] = 0;
            ret["DefaultHysteresis"] = 0L;
            ret["DefaultMinimumThreshold"] = 0xFFFFFFFFL;
            ret["DefaultMaximumThreshold"] = 0xFFFFFFFFL;
            ret["DefaultCalibration1"] = 1L;
            ret["DefaultCalibration2"] = 0xFFFFFFFFL;
            ret["DefaultCalibration3"] = 0L;
            ret["DefaultCalibration4"] = 5000L;
            return ret;
        }
    }
}
