/*
 * Decodes triggered-accelerometer packets, where one status byte says whether force was detected
 * and gives a direction per axis, and configures such sensors. SensorEdit clamps each optional
 * setting, writes it to the sensor record and records which configuration groups changed. The
 * helper functions compute the same Calibration1 and Calibration2 values that SensorEdit writes,
 * for callers that need them without editing a sensor.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    #region AccelerometerTriggered

    public class AccelerometerTriggeredBase : _ApplicationBase
    {
        #region Required by BaseApplicationGenerator

        //packetID's bit6 = active

        public static long BelvadorApplicationID
        {
            get
            {
                return 16;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public bool ForceDetected { get; set; }

        public int Xval { get; set; }

        public int Yval { get; set; }

        public int Zval { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("ForceDetected", ForceDetected),
                    new Datum("Xval", Xval),
                    new Datum("Yval",Yval),
                    new Datum("Zval",Zval)
                };
            }
        }

        /// <summary>
        /// Only bit 6 of the first byte decides detection. When it is set, each axis uses a pair of
        /// bits: the higher bit selects a nonzero value and the lower bit makes it -1 instead of 1.
        /// Example: 0x43 sets bits 6, 1 and 0, so Xval is -1 and Yval and Zval are 0.
        /// </summary>
        public static AccelerometerTriggeredBase Create(int state, byte[] rawData)
        {
            var packet = new AccelerometerTriggeredBase();
            if ((rawData[0] & 0x40) == 0x40)
            {
                packet.ForceDetected = true;
                packet.Xval = ((rawData[0] & 0x02) == 0x02) ? ((rawData[0] & 0x01) == 0x01) ? -1 : 1 : 0;
                packet.Yval = ((rawData[0] & 0x08) == 0x08) ? ((rawData[0] & 0x04) == 0x04) ? -1 : 1 : 0;
                packet.Zval = ((rawData[0] & 0x20) == 0x20) ? ((rawData[0] & 0x10) == 0x10) ? -1 : 1 : 0;
            }
            else
            {
                packet.ForceDetected = false;
                packet.Xval = 0;
                packet.Yval = 0;
                packet.Zval = 0;
            }

            return packet;
        }

        #endregion

        #region Required by API

        public enum Performance
        {
            Performance_Power = 0,
            Performance_Battery = 1
        }

        /// <summary>
        /// A null argument leaves its setting untouched. Intervals are clamped to 0.017..720, and
        /// the active-state interval is kept no larger than the report interval. At the end all
        /// four dirty flags are assigned, so a group not changed in this call is set to false even
        /// if it was pending.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, bool? performance, double? gForce, double? awareStateHeartBeat, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
            #region reportInterval
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                {
                    heartBeat = 0.017;
                }
                if (heartBeat > 720)
                {
                    heartBeat = 720;
                }
                // With both values given, the aware value is lowered to the heartbeat here and
                // applied below; otherwise the stored active-state interval is lowered directly.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalConfigDirty = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                {
                    awareStateHeartBeat = 0.017;
                }
                if (awareStateHeartBeat > 720)
                {
                    awareStateHeartBeat = 720;
                }
                // ReportInterval already holds any new heartbeat from above, so heartBeat 10 with
                // awareStateHeartBeat 30 ends with an active-state interval of 10.
                if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                generalConfigDirty = true;
            }
            #endregion
            #region Calibration
            if (performance != null)
            {
                // True selects 1180417, the value Calibration1Value returns for Performance_Power;
                // false selects 1180457.
                if (performance ?? true) sens.Calibration1 = Convert.ToInt64(1180417);
                else sens.Calibration1 = Convert.ToInt64(1180457);
                profileConfig2Dirty = true;
            }

            if (gForce != null)
            {
                // Only byte 1 of the existing Calibration2 is replaced. The other low bytes are
                // kept, and anything above 32 bits is dropped by ToUInt32.
                byte[] b = BitConverter.GetBytes(sens.Calibration2);
                double tmp = gForce ?? 40478;
                if (tmp > 8) tmp = 8;
                if (tmp < 0.063) tmp = 0.063;
                // The threshold is stored as round(g / 0.063) + 128. For 1.0 g that is
                // round(15.87) = 16, so byte 1 becomes 144. The clamp to 0.063..8 keeps the result
                // between 129 and 255, which fits in a byte.
                b[1] = Convert.ToByte((Math.Round(tmp / 0.063, 0) + 128));
                sens.Calibration2 = BitConverter.ToUInt32(b, 0);
                profileConfig2Dirty = true;
            }
            #endregion //Calibration
            #region Recovery
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                {
                    failedTransmissionsBeforeLinkMode = 0;
                }
                if (failedTransmissionsBeforeLinkMode > 10)
                {
                    failedTransmissionsBeforeLinkMode = 10;
                }
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalConfig2Dirty = true;
            }
            #endregion //Recovery
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);
            d["DefaultCalibration1"] = 1180457L;
            d["DefaultCalibration2"] = 40478L;
            d["DefaultCalibration3"] = 1L;
            d["DefaultCalibration4"] = (long)UInt32.MaxValue;

            return d;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        #region HelperFunctions

        //added helper Calibration value method for detecting correct calibration params

        public static long Calibration1Value(AccelerometerTriggeredBase.Performance performance)
        {
            // Any value other than Performance_Power, including Performance_Battery, yields
            // 1180457.
            long value = -1;
            if (performance.Equals(AccelerometerTriggeredBase.Performance.Performance_Power)) value = Convert.ToInt64(1180417);
            else value = Convert.ToInt64(1180457); //calibration1

            return value;
        }
        /// <summary>
        /// Uses the same byte-1 encoding as SensorEdit's gForce handling; for example, 8 g gives
        /// 127 + 128 = 255. The result is the low 32 bits of calibration2 with that byte replaced,
        /// returned as a non-negative long.
        /// </summary>
        public static long Calibration2Value(long calibration2,double gforce)
        {
            byte[] b = BitConverter.GetBytes(calibration2);
            double tmp = gforce;
            if (tmp > 8) tmp = 8;
            if (tmp < 0.063) tmp = 0.063;
            b[1] = Convert.ToByte(Convert.ToInt32(Math.Round(tmp / 0.063, 0)) + 128);
            return Convert.ToInt64(BitConverter.ToUInt32(b, 0));
        }

        #endregion
        #endregion
    }

    #endregion
}
