/*
 * Decodes accelerometer packets into three axis readings and supplies this sensor type's
 * identifier, default calibration values, a six-byte calibration frame and a heartbeat update.
 * Create turns a payload into an instance whose Data property exposes the axes as named values.
 * The static members work on a sensor record or sensor ID and need no instance.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    #region Accelerometer

    public class AccelerometerBase : _ApplicationBase
    {
        #region Required by BaseApplicationGenerator

        public static long BelvadorApplicationID
        {
            get
            {
                return 15;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public double Xval { get; set; }

        public double Yval { get; set; }

        public double Zval { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Xval",Xval),
                    new Datum("Yval",Yval),
                    new Datum("Zval",Zval)
                };
            }
        }

        /// <summary>
        /// Reads three signed 16-bit values at byte offsets 0, 2 and 4 in BitConverter's host byte
        /// order and divides each by 1000. On a little-endian host, bytes E8 03 give 1000, so the
        /// axis reads 1.0. The payload needs at least six bytes, and state is not read.
        /// </summary>
        public static AccelerometerBase Create(int state, byte[] rawData)
        {
            var packet = new AccelerometerBase();

            packet.Xval = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 1000.0;
            packet.Yval = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 1000.0;
            packet.Zval = Convert.ToDouble(BitConverter.ToInt16(rawData, 4)) / 1000.0;

            return packet;
        }


        /// <summary>
        /// The frame is header byte 0x74, the low four bytes of sensorID, then 0x03; the upper
        /// bytes of the 64-bit ID are dropped.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID)
        {
            int FRAME_SIZE = 6;
            var frame = new byte[FRAME_SIZE];

            frame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
            frame[5] = 0x03;

            return frame;
        }

        #endregion

        #region Required by API

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);
            d["DefaultCalibration1"] = 0L;
            d["DefaultCalibration2"] = 0L;
            d["DefaultCalibration3"] = 0L;
            d["DefaultCalibration4"] = 0L;

            return d;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        #endregion
    }

    #endregion
}
