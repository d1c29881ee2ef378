/*
 * Converts a four-byte sensor payload for application 0x12 into temperature and relative humidity.
 * Create decodes temperature first because the humidity formula applies a temperature correction.
 * GetDefaults layers this application's threshold limits over the base defaults.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador {
    public class HumidityBase : _ApplicationBase {
        public static long BelvadorApplicationID { get { return 0x12; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double Hum { get; set; }
        public double Temperature { get; set; }

        public override List<Datum> Data {
            get {
                return new List<Datum>() {
                    new Datum("Humidity", Hum),
                    new Datum("Temperature", Temperature)
                };
            }
        }

        public static HumidityBase Create(int state, byte[] rawData) {
            HumidityBase ret = new HumidityBase();
            // Humidity ticks sit at offset 2 and temperature ticks at offset 0. Both are signed
            // 16-bit values, so the payload needs at least four bytes.
            double humidityTicks = Convert.ToDouble(BitConverter.ToInt16(rawData, 2));
            double temperatureTicks = Convert.ToDouble(BitConverter.ToInt16(rawData, 0));
            ret.Temperature = CalcTemperature(temperatureTicks);
            ret.Hum = CalcHumidity(humidityTicks, ret.Temperature);
            return ret;
        }

        /// <summary>
        /// Applies a quadratic in the ticks, then a linear temperature correction. For example,
        /// 1000 ticks gives -2.8 + 40.5 - 4 = 33.7. At 25 °C the correction is zero, so the result
        /// is 33.7.
        /// </summary>
        public static double CalcHumidity(double humidityTicks, double temperatureC) {
            double rH = humidityTicks;

            double rH_Linear = (-0.0000028 * rH * rH) + (0.0405 * rH) + -4;

            double result = (temperatureC - 25) * (0.01 + (0.00008 * rH)) + rH_Linear;

            // The result is clamped to 0.1..100. A zero is never returned.
            if (result > 100) result = 100;
            if (result < 0.1) result = 0.1;

            return result;
        }

        public static double CalcTemperature(double temperatureTicks) {
            // Each tick is 0.01 degree, offset by -40. For example, 6500 ticks gives 25.
            double result = (temperatureTicks * 0.01) - 40;

            return result;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform) {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultMinimumThreshold"] = (long)6488064;
            ret["DefaultMaximumThreshold"] = (long)218775168;
            return ret;
        }
    }
}
