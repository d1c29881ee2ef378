/*
 * Decodes a sixteen-byte GPS payload into position, motion and fix fields and exposes them as a
 * list of named values; GetDefaults adds nothing to the shared defaults.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class GPSBase : _ApplicationBase
    {
        #region "Properties"

        public static long BelvadorApplicationID { get { return 63; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public bool Valid { get; set; }
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double Speed { get; set; }
        public double Bearing { get; set; }
        public double Altitude { get; set; }
        public int Satalites { get; set; }
        public int Error { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // Builds a new list on each read in a fixed order: validity, position, motion,
                // satellite count, then error.
                return new List<Datum> {
                    new Datum("Valid", Valid),
                    new Datum("Latitude", Lat),
                    new Datum("Longitude", Lon),
                    new Datum("Speed", Speed),
                    new Datum("Bearing", Bearing),
                    new Datum("Altitude", Altitude),
                    new Datum("Satalites", Satalites),
                    new Datum("Error", Error)
                };
            }
        }

        #endregion // Properties

        public static GPSBase Create(int state, byte[] rawData)
        {
            GPSBase item = new GPSBase();
            // Latitude and longitude are 32-bit floats at offsets 0 and 4, widened to double; all
            // reads use the machine's byte order.
            item.Lat = BitConverter.ToSingle(rawData, 0);
            item.Lon = BitConverter.ToSingle(rawData, 4);
            // Speed, bearing and altitude are unsigned 16-bit values in tenths at offsets 8, 10
            // and 12, so raw 1234 gives 123.4.
            item.Speed = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 10.0;
            item.Bearing = Convert.ToDouble(BitConverter.ToUInt16(rawData, 10)) / 10.0;
            item.Altitude = Convert.ToDouble(BitConverter.ToUInt16(rawData, 12)) / 10.0;
            // Satellite count and error are single bytes at offsets 14 and 15, so rawData needs at
            // least 16 bytes.
            item.Satalites = rawData[14];
            item.Error = rawData[15];
            return item;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
	        Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
	        return defaults;
        }
    }
}
