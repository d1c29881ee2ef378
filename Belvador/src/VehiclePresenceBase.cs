/*
 * Decodes a vehicle presence reading into a strength and a state value, and supplies this
 * application's ID, interval profile type, firmware-dependent defaults and heartbeat update.
 * Create fills Strength from the raw payload and takes State from the caller. Data then exposes
 * both values as named Datum entries. GetDefaults starts from the base defaults and overlays
 * values chosen by firmware version.
 */
using BaseApplication;
using System;
using System.Collections.Generic;
using static BaseApplication.Sensor;

namespace Belvador
{
    public class VehiclePresenceBase : _ApplicationBase
    {
        #region Static Properties
        /// <summary>
        /// The Belvador Application ID for this class
        /// </summary>
        public static long BelvadorApplicationID
        {
            get
            {
                return 33;
            }
        }

        /// <summary>
        /// The Application Profile Type this class is designed to manage.
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }
        #endregion

        #region Instance Properties
        public int Strength { get; set; }

        public int State { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Strength", Strength),
                    new Datum("State", State)
                };
            }
        }
        #endregion

        #region Static Methods
        /// <summary>
        /// Only the first two bytes of rawData are read, and a payload shorter than two bytes makes
        /// Array.Copy throw. BitConverter decodes in the host's byte order, so on a little-endian
        /// machine the bytes 0x10, 0x00 give a Strength of 16.
        /// </summary>
        public static VehiclePresenceBase Create(int state, byte[] rawData)
        {
            VehiclePresenceBase ret = new VehiclePresenceBase();
            byte[] arr = new byte[2];
            Array.Copy(rawData, 0, arr, 0, 2);
            ret.Strength = BitConverter.ToUInt16(arr, 0);
            ret.State = state;
            return ret;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultMinimumThreshold"] = (long)3;
            ret["DefaultMaximumThreshold"] = (long)50;
            ret["DefaultCalibration1"] = (long)1000;

            if (version < new Version("2.5.5.0"))
            {
                ret["DefaultCalibration2"] = (long)3;
            }
            else
            {
                ret["DefaultMeasurementsPerTransmission"] = 1;
                ret["DefaultTransmitOffset"] = 0;
                ret["DefaultHysteresis"] = (long)0;
                ret["DefaultCalibration2"] = (long)1;
                ret["DefaultCalibration3"] = (long)6553610;
                ret["DefaultCalibration4"] = (long)86400;
            }
            return ret;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Keeps ActiveStateInterval no larger than ReportInterval: a heartbeat of 2 with an
            // aware interval of 6 lowers the aware interval to 2, while an aware interval of 1 is
            // left alone.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The flag is assigned rather than combined, so passing false clears a pending
            // general-config update set earlier.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        #endregion
    }
}
