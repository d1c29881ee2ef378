/*
 * Decodes a location reading from a raw payload into latitude, longitude, altitude and error, and
 * exposes them as four named data points through Data. Create reads four 4-byte fields at offsets
 * 0, 4, 8 and 12, so the payload must hold at least 16 bytes. GetDefaults returns the shared base
 * defaults unchanged.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class AGPSBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 68L; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }


        public double Lat { get; set; }
        public double Lon { get; set; }
        public int Altitude { get; set; }
        public int Error { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return (new List<Datum>()
                {
                    new Datum("Latitude", this.Lat),
                    new Datum("Longitude", this.Lon),
                    new Datum("Altitude", this.Altitude),
                    new Datum("Error", this.Error)
                });
            }
        }
        public static AGPSBase Create(int state, byte[] rawData)
        {
            AGPSBase app = new AGPSBase();
            // Both coordinates arrive as single-precision floats and are widened to double, which
            // keeps the float's rounding: a stored 45.1 reads back as about 45.0999985.
            app.Lat = (double)BitConverter.ToSingle(rawData, 0);
            app.Lon = (double)BitConverter.ToSingle(rawData, 4);
            app.Altitude = BitConverter.ToInt32(rawData, 8);
            app.Error = BitConverter.ToInt32(rawData, 12);
            return app;
        }
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> list = _ApplicationBase.GetDefaults(version, platform);

            return list;
        }
    }
}
