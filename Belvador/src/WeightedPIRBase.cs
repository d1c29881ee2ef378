/*
 * Decodes a one-byte weight payload, exposes it as the single named value Weight, and supplies
 * this sensor's defaults on top of the shared ones.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Naming", "CA1049:TypesThatOwnNativeResourcesShouldBeDisposable")]
    [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Maintainability", "CA1506:AvoidExcessiveClassCoupling")]
    public class WeightedPIRBase : _ApplicationBase
    {
        #region "Properties"

        public static long BelvadorApplicationID { get { return 61; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public int Weight { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // A new list is built on every read.
                return new List<Datum> {
                    new Datum("Weight", Weight)
                };
            }
        }

        #endregion // Properties

        public static WeightedPIRBase Create(int state, byte[] rawData)
        {
            WeightedPIRBase item = new WeightedPIRBase();
            // Weight is the first payload byte, 0 to 255; later bytes are not read.
            item.Weight = rawData[0];
            return item;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
	        Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

	        // Overrides recovery, both intervals at 5.0, and Calibration1 to Calibration3;
	        // Calibration4 and all other keys keep the values from _ApplicationBase.GetDefaults.
	        defaults["DefaultRecovery"] = Convert.ToInt32(0);
	        defaults["DefaultReportInterval"] = 5.0;
	        defaults["DefaultActiveStateInterval"] = 5.0;

	        defaults["DefaultCalibration1"] = Convert.ToInt64(1000);
	        defaults["DefaultCalibration2"] = Convert.ToInt64(1);
	        defaults["DefaultCalibration3"] = Convert.ToInt64(126);
	        return defaults;
        }
    }
}
