/*
 * Turns a sensor's raw byte message into occupancy counts and temperature readings, and exposes
 * them as named data points for an interval profile. Create parses the bytes into a new instance,
 * Data reports its fields, CalibrateFrame builds a 6-byte outgoing frame for one sensor, and
 * GetDefaults extends the base default settings.
 */
using System;
using System.Collections.Generic;
using System.Text;


namespace Belvador
{
    public class GridEyeBase : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get { return 77; }
        }
        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

        public int OccupancyCount { get; set; }
        public uint InCount { get; set; }
        public uint OutCount { get; set; }

        public double MinTemp { get; set; }
        public double MaxTemp { get; set; }
        public double AvgTemp { get; set; }

        /// <summary>
        /// Builds a fresh list on each read, so callers get a snapshot of the six values in this
        /// fixed order.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() 
                { 
                    new Datum("Occupancy Count", OccupancyCount),
                    new Datum("In Count", InCount),
                    new Datum("Out Count", OutCount),
                    new Datum("Min Temp", MinTemp),
                    new Datum("Max Temp", MaxTemp),
                    new Datum("Avg Temp", AvgTemp)
                };
            }
        }

        public static GridEyeBase Create(int state, Byte[] rawData)
        {
            GridEyeBase item = new GridEyeBase();
            // Reads three 4-byte counts at offsets 0, 4 and 8 in the machine's byte order; rawData
            // needs at least 15 bytes or these reads throw.
            item.OccupancyCount = BitConverter.ToInt32(rawData, 0);
            item.InCount = BitConverter.ToUInt32(rawData, 4);
            item.OutCount = BitConverter.ToUInt32(rawData, 8);
            // Each temperature is one unsigned byte, 0 to 255, widened to double without scaling,
            // so byte 25 gives 25.0.
            item.MinTemp = rawData[12];
            item.MaxTemp = rawData[13];
            item.AvgTemp = rawData[14];

            return item;
        }

        public static byte[] CalibrateFrame(long sensorID)
        {
            int size = 6;

            byte[] transmitData = new byte[size];
            transmitData[0] = 116;
            // Copies the first four of the eight bytes of sensorID, which on a little-endian
            // machine are the low 32 bits.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, transmitData, 1, 4);
            transmitData[5] = 06;

            return transmitData;
        }

        public static Dictionary<string, object> GetDefaults(Version version, String platform)
        {
            // Adds or overwrites keys in the base dictionary, storing boxed Int64 values;
            // 4294967295 equals uint.MaxValue.
            Dictionary<string, object> item = _ApplicationBase.GetDefaults(version, platform);

            item["DefaultHysteresis"] = (Int64)2;
            item["DefaultMinimumThreshold"] = (Int64)1025;
            item["DefaultMaximumThreshold"] = (Int64)4294967295;
            item["DefaultCalibration1"] = (Int64)9896044;
            item["DefaultCalibration2"] = (Int64)16386;
            item["DefaultCalibration3"] = (Int64)1000;
            item["DefaultCalibration4"] = (Int64)4;

            return item;
        }
    }
}
