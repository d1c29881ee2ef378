/*
 * Decodes an interval-profile distance reading from a two-byte payload, plus a status code taken
 * from state bits. Data exposes the distance under a centimeter label. GetDefaults adds threshold,
 * hysteresis and calibration defaults as long values on top of the base defaults. CalibrateFrame
 * builds a fixed 11-byte message that carries a measured and an actual distance. SensorEdit clamps
 * the supplied settings, applies them to the sensor and flags each changed configuration group.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    using BaseApplication;

    public class UltrasonicBase : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get
            {
                return 67;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public ushort Distance { get; set; }
        /// <summary>
        /// Set by Create from state bits; Data does not include it.
        /// </summary>
        public int status { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Centimeter",Distance),
                };
            }
        }

        public static UltrasonicBase Create(Int32 state, Byte[] rawData)
        {
             UltrasonicBase ret = new UltrasonicBase();
            // BitConverter uses host byte order, so on a little-endian host the bytes 0x2C, 0x01
            // give 300; rawData needs at least two bytes.
            ret.Distance = BitConverter.ToUInt16(rawData, 0);
            ret.status = 0;
            // The checks run in order and each overwrites the last, so the highest set bit among
            // 0x10, 0x40 and 0x80 wins: state 0x50 gives 4 and state 0xD0 gives 8. A state with
            // none of these bits gives 0.
            if((state & Convert.ToUInt16(0x0010)) == 0x0010)
            {
                ret.status = 1;
            }
            if ((state & Convert.ToUInt16(0x40)) == 0x40)
            {
                ret.status = 4;
            }
            if ((state & Convert.ToUInt16(0x80)) == 0x80)
            {
                ret.status = 8;
            }

            return ret;
        }

        public static new Dictionary<string, object> GetDefaults(System.Version version, String platform)
        {
            Dictionary<string, object> vals = _ApplicationBase.GetDefaults(version, platform);

            // These values are stored as boxed longs, so reading one back needs Convert.ToInt64
            // rather than a direct int unbox, which would throw.
            vals["DefaultHysteresis"] = 0L;
            vals["DefaultMaximumThreshold"] = 400L;
            vals["DefaultMinimumThreshold"] = 10L;
            vals["DefaultCalibration1"] = 0L;
            vals["DefaultCalibration2"] = 2L;
            vals["DefaultCalibration3"] = 300L;
            vals["DefaultCalibration4"] = 10000L;
            return vals;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Caps the aware-state interval at the new heartbeat, which is not clamped here.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static Byte[] CalibrateFrame(Int64 sensorID, Int32 actualValue, Int32 measuredValue, Int32 queueID)
        {
            int iTotalLength = 11;
            byte[] rawFrame = new byte[iTotalLength];
            rawFrame[0] = Convert.ToByte(116);
            // Bytes 1..4 take the low four bytes of sensorID in host byte order; the higher bytes
            // are dropped.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, rawFrame, 1, 4);
            rawFrame[5] = Convert.ToByte(3);	//Type of message
            // The cast keeps only the low byte, so queueID 300 is sent as 44.
            rawFrame[6] = (byte)queueID;	//Retransmit queue transactionID
            // The measured value is written before the actual value, the reverse of the parameter
            // order. Convert.ToUInt16 throws OverflowException for values below 0 or above 65535.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(measuredValue)), 0, rawFrame, 7, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(actualValue)), 0, rawFrame, 9, 2);
            return rawFrame;
        }

        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = UltrasonicBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalCFGChanged = false;
            bool generalCFG2Changed = false;
            bool profileCFGChanged = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are given, aware is capped by the clamped heartbeat here and
                // checked again after its own clamp.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalCFGChanged = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // With no new heartbeat, aware is capped at the stored ReportInterval.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                generalCFGChanged = true;
            }

            if (assessmentsPerHeartBeat != null)
            {

                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);

                profileCFGChanged = true;
            }

            if (minimumThreshold != null)
            {
                // Both thresholds use the 10..400 range. Convert.ToInt64 rounds to nearest with
                // ties to even, so 10.5 stores 10 and 11.5 stores 12.
                if (minimumThreshold < 10)
                    minimumThreshold = 10;
                if (minimumThreshold > 400)
                    minimumThreshold = 400;

                sens.MinimumThreshold = Convert.ToInt64(minimumThreshold);
                profileCFGChanged = true;
            }

            if (maximumThreshold != null)
            {
                if (maximumThreshold < 10)
                    maximumThreshold = 10;
                if (maximumThreshold > 400)
                    maximumThreshold = 400;

                sens.MaximumThreshold = Convert.ToInt64(maximumThreshold);


                // This compares against the stored minimum, which is the new one when
                // minimumThreshold is also given: a minimum of 50 with a maximum of 30 stores 50
                // for both.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileCFGChanged = true;
            }

            if (Hysteresis != null)
            {
                // Hysteresis is clamped to 0..10 and rounded to a whole number.
                if (Hysteresis < 0)
                    Hysteresis = 0;
                if (Hysteresis > 10)
                    Hysteresis = 10;

                sens.Hysteresis = Convert.ToInt64(Hysteresis);

                profileCFGChanged = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalCFG2Changed = true;
            }

            // The flags are assigned, not combined, so an untouched group has its dirty flag
            // cleared.
            sens.GeneralConfigDirty = generalCFGChanged;
            sens.GeneralConfig2Dirty = generalCFG2Changed;
            sens.ProfileConfigDirty = profileCFGChanged;
        }
    }
}
