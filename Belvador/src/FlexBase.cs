using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    /// <summary>
    /// Sensor Description:  Measures an external resistor.
    /// </summary>
    public class FlexBase : _ApplicationBase
    {        
        /// <summary>
        /// The sensor application ID
        /// </summary>
        public static long BelvadorApplicationID
        {
            get
            {
                return 24;
            }
        }

        /// <summary>
        /// 1 = Event, 2 = Interval, 3 = Status
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }


        #region Original Public Properties
        public double KOhms { get; set; }
        #endregion

        /// <summary>
        /// Used to convert an inbound message from a sensor into a UI and Database friendly format.
        /// </summary>
        /// <param name="state">The current sensor state.</param>
        /// <param name="rawData">The raw buffer of bytes as sent by the senosor.</param>
        /// <returns>Returns and instance of type T.</returns>
        public static FlexBase Create(int state, byte[] rawData)
        {
            FlexBase tmp = new FlexBase();

            // When bit 0x10 of the sensor state is set, the reading is reported as 0 kOhms and the
            // buffer is ignored. Otherwise an empty buffer throws.
            if ((state & 0x10) == 0x10)
            {
                tmp.KOhms = 0;
                return tmp;
            }

            // The first two bytes are an unsigned count in ohms, in machine byte order, so a raw
            // 4700 becomes 4.7 kOhms. The largest possible reading is 65.535.
            tmp.KOhms = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 1000;
            
            return tmp;
        }

        /// <summary>
        /// Used to retrieve message data automatically from the sensor.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("KOhms", this.KOhms)
                };
            }
        }

        /// <summary>
        /// Gets the default configuration dictionary for your application.
        /// </summary>
        /// <param name="version">Sensor firmware version</param>
        /// <param name="platform">Sensor platform</param>
        /// <returns>Default dictionary for application</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultMinimumThreshold"] = 0L;
            ret["DefaultMaximumThreshold"] = 10000000L;
            ret["DefaultCalibration1"] = 350000L;
            ret["DefaultCalibration2"] = 1000L;

            return ret;
        }

        /// <summary>
        /// Used to update a sensors configuration with a new heart beat/check in interval.
        /// </summary>
        /// <param name="sens">Reference to an existing sensor.</param>
        /// <param name="heartBeat">The time in minutes the sensor should to check in.</param>
        /// <param name="sendSensorUpdate">Defines if the configuration change should be sent to the sensor over the air.</param>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Keeps the aware-state interval from exceeding the report interval. The dirty flag is
            // always overwritten, so passing false clears a pending update.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
    }
}
