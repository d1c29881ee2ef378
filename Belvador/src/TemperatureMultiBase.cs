/*
 * Decodes eight temperature readings from a payload and supplies this application's default
 * thresholds and event-detection settings. Create fills a fixed eight-element array that Data
 * publishes as a single datum.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class TemperatureMultiBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 53; } }

        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double[] Temp { get; set; }

        /// <summary>
        /// All eight readings travel in one Datum rather than one per channel.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("NERTempature", Temp)
                };
            }
        }

        public static TemperatureMultiBase Create(int state, byte[] rawData)
        {
            TemperatureMultiBase a = new TemperatureMultiBase();

            // Each of the first eight bytes becomes one reading as an unsigned value from 0 to
            // 255, with no scaling or sign. rawData must hold at least eight bytes or indexing
            // throws.
            a.Temp = new double[8];
            a.Temp[0] = Convert.ToDouble(rawData[0]);
            a.Temp[1] = Convert.ToDouble(rawData[1]);
            a.Temp[2] = Convert.ToDouble(rawData[2]);
            a.Temp[3] = Convert.ToDouble(rawData[3]);
            a.Temp[4] = Convert.ToDouble(rawData[4]);
            a.Temp[5] = Convert.ToDouble(rawData[5]);
            a.Temp[6] = Convert.ToDouble(rawData[6]);
            a.Temp[7] = Convert.ToDouble(rawData[7]);

            return a;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            
            // Thresholds are stored as long, while the event-detection entries below are stored as
            // int.
            defaults["DefaultMinimumThreshold"] = (long)(-400);
            defaults["DefaultMaximumThreshold"] = (long)(1250);
            defaults["DefaultEventDetectionType"] = 0;//EventDetectionActivationType.DirectionTowardThreshold
            defaults["DefaultEventDetectionPeriod"] = 25;
            defaults["DefaultEventDetectionCount"] = 3;
            defaults["DefaultRearmTime"] = 2;
            defaults["DefaultBiStable"] = 1;

            return defaults;
        }
    }
}
