using System;
using System.Collections.Generic;
using System.IO;
using BaseApplication;

namespace Belvador
{
    public class HumidityGPPBase : HumiditySHT25Base
    {
        /// <summary>
        /// Belvador Application ID
        /// </summary>
        public new static long BelvadorApplicationID
        {
            get { return 30; }
        }
        /// <summary>
        /// Type of Profile for this application
        /// </summary>
        public new static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }


        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("Humidity", Hum), new Datum("Temperature", Temperature) };
            }
        }

        /// <summary>
        /// Creates a HumidityGPPBase instance using the supplied state and raw data payload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public new static HumidityGPPBase Create(int state, byte[] rawData)
        {
            HumidityGPPBase hb = new HumidityGPPBase();
            // Parsing is done by HumiditySHT25Base.Create. Only Temperature and Hum are copied
            // onto the returned instance.
            HumiditySHT25Base hsb = HumiditySHT25Base.Create(state, rawData);
            hb.Temperature = hsb.Temperature;
            hb.Hum = hsb.Hum;
            return hb;
        }
        /// <summary>
        /// Gets the default sensor settings for this application
        /// </summary>
        /// <returns></returns>
        public new static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Built from _ApplicationBase defaults, not from HumiditySHT25Base. Only the two
            // threshold entries below are added to them.
            Dictionary<string, object> returnValues = _ApplicationBase.GetDefaults(version, platform);

            returnValues["DefaultMinimumThreshold"] = 60536L;
            returnValues["DefaultMaximumThreshold"] = 655375000L;

            return returnValues;
        }

        static public void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;

            // Keeps the active-state interval no longer than the new report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        
    }
}
