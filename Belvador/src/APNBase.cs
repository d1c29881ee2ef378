/*
 * Decodes a 16-byte location payload into latitude, longitude, altitude and error values, exposes
 * them as named Datum entries, and supplies platform-specific defaults layered on the shared
 * _ApplicationBase defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    public class APNBase : _ApplicationBase
    {
        /// <summary>
        /// Property BelvadorApplicationID Long(0)
        /// Property ProfileType eApplicationProfileType(Interval)
        /// Property Lat Double
        /// Property Lon Double
        /// Property Altitude Double
        /// Property Error Double
        /// Property Data List of Datum
        /// Method Create - Returns new APNBase object
        /// Method GetDefaults - Returns Dictionary (string, object) pairs
        /// </summary>
        public static long BelvadorApplicationID { get { return 0; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        public Double Lat { get; set; }
        public Double Lon { get; set; }
        public Double Altitude { get; set; }
        public Double Error { get; set; }
        /// <summary>
        /// Builds a new list on every read, holding four entries in a fixed order, each named and
        /// taken from the matching property.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Latitude", this.Lat),
                    new Datum("Longitude", this.Lon),
                    new Datum("Altitude", this.Altitude),
                    new Datum("Error", this.Error)
            };
            }

        }


        /// <summary>
        /// Reads four single-precision floats in the machine's byte order at offsets 0, 4, 8 and
        /// 12, so rawData must hold at least 16 bytes or BitConverter throws.
        /// </summary>
        public static APNBase Create(int state, byte[] rawData)
        {
            APNBase result = new APNBase();
            result.Lat = BitConverter.ToSingle(rawData, 0);
            result.Lon = BitConverter.ToSingle(rawData, 4);
            result.Altitude = BitConverter.ToSingle(rawData, 8);
            result.Error = BitConverter.ToSingle(rawData, 12);

            return result;
        }

        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dictionary = _ApplicationBase.GetDefaults(version, platform);

            // Upper-cased substring match, so any platform name containing GEN2 in any case gets
            // the override; platform must not be null.
            if (platform.ToUpper().Contains("GEN2"))
            {
                dictionary["DefaultBSNUrgentDelay"] = 20;
            }

            return dictionary;
        }
    }
}
