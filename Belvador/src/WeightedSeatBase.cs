/*
 * Decodes a weight-and-resistance payload, exposes both as named values, and supplies this
 * sensor's defaults on top of the shared ones.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class WeightedSeatBase : _ApplicationBase
    {
        #region "Properties"

        public static long BelvadorApplicationID { get { return 62; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public int Weight { get; set; }
        public int Resistance { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // Builds a new two-item list on every read, Weight first.
                return new List<Datum> {
                    new Datum("Weight", Weight),
                    new Datum("Resistance", Resistance)
                };
            }
        }

        #endregion // Properties

        public static WeightedSeatBase Create(int state, byte[] rawData)
        {
            WeightedSeatBase item = new WeightedSeatBase();
            // Weight is byte 0; Resistance is a signed 32-bit value from bytes 1 to 4 in the
            // machine's byte order, so rawData needs at least five bytes or BitConverter throws.
            item.Weight = rawData[0];
            item.Resistance = BitConverter.ToInt32(rawData, 1);

            return item;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
	        Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

	        // Overrides recovery, both intervals at 5.0 and Calibration1 to Calibration3;
	        // Calibration4 keeps the shared default.
	        defaults["DefaultRecovery"] = Convert.ToInt32(0);
	        defaults["DefaultReportInterval"] = 5.0;
	        defaults["DefaultActiveStateInterval"] = 5.0;

	        defaults["DefaultCalibration1"] = Convert.ToInt64(999);
	        defaults["DefaultCalibration2"] = Convert.ToInt64(2000);
	        defaults["DefaultCalibration3"] = Convert.ToInt64(126);
	        return defaults;
        }
    }
}
