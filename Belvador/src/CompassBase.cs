using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

namespace Belvador
{
    public class CompassBase : _ApplicationBase
    {
        /// <summary>
        /// Belvador Application ID
        /// </summary>
        public static long BelvadorApplicationID
        {
            get { return 28; }
        }
        /// <summary>
        /// Type of Profile for this application
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

        /// <summary>
        /// Current degrees off of true North
        /// </summary>
        public int Degrees { get; set; }

        /// <summary>
        /// Reserved for future use
        /// </summary>
        public int State { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("Degrees", Degrees) };
            }
        }

        /// <summary>
        /// Creates a CompassBase instance using the supplied raw data payload
        /// </summary>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static CompassBase Create(int state, byte[] rawData)
        {
            CompassBase cb = new CompassBase();
            // Reads the first two bytes as an unsigned 16-bit value in whole degrees, with no
            // scaling, so the range is 0–65535. A payload shorter than two bytes throws.
            cb.Degrees = Convert.ToInt32(BitConverter.ToUInt16(rawData, 0));
            cb.State = state;
            return cb;
        }
        /// <summary>
        /// Creates a byte[] containing the device calibration payload
        /// </summary>
        /// <param name="sensorID"></param>
        /// <param name="acc"></param>
        /// <returns>byte[] containing the device calibration payload</returns>
        public static byte[] CalibrateFrame(long sensorID, long acc)
        {
            int byteArrayLen = 6;

            byte[] data = new byte[byteArrayLen];
            data[0] = 0x74;

            // Only four bytes of the long ID are copied.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);

            // Only the first byte of acc is copied. On little-endian machines that is the low
            // byte, so 300 is sent as 44.
            Array.Copy(BitConverter.GetBytes(acc), 0, data, 5, 1);

            return data;
        }

        /// <summary>
        /// Gets the default sensor settings for this application
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Only calibration defaults are set. No threshold entries are added here.
            Dictionary<string, object> returnValues = _ApplicationBase.GetDefaults(version, platform);

            returnValues["DefaultCalibration1"] = 0L;
            returnValues["DefaultCalibration2"] = 0L;
            returnValues["DefaultCalibration3"] = 0L;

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
