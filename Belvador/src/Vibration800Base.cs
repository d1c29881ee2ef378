/*
 * Decodes vibration-sensor readings from raw radio bytes and builds the configuration and command
 * frames that go back to the sensor. Create turns a state word and byte payload into scaled
 * values, which Data then exposes as named entries. SensorEdit clamps the requested settings,
 * packs several of them into shared integer fields on the sensor, and sets dirty flags that mark
 * which configuration groups need resending. GetDefaults layers this application's default packed
 * values over the base defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    /// <summary>
    /// Base class for the 801 Vibration Application
    /// </summary>
    public class Vibration800Base : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 104; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        #region Sensor Values
        /// <summary>
        /// These hold already-scaled values; the divisors that turn raw integers into them are
        /// applied in Create.
        /// </summary>
        public int FundamentalFrequency { get; set; }
        public double Vibration { get; set; }
        public double Displacement { get; set; }
        public double CrestFactor { get; set; }
        public double PeakHarmonic { get; set; }
        public double RmsHarmonic { get; set; }
        public int DutyCycle { get; set; }
        public double Temperature { get; set; }
        #endregion
        /// <summary>
        /// A new eight-entry list is built on every read, in this fixed order, so changes to the
        /// properties show up on the next read.
        /// </summary>
        override public List<Datum> Data { get { return new List<Datum> { new Datum("FundamentalFrequency", FundamentalFrequency), new Datum("Vibration", Vibration), new Datum("Displacement", Displacement), new Datum("CrestFactor", CrestFactor), new Datum("PeakHarmonic", PeakHarmonic), new Datum("RmsHarmonic", RmsHarmonic), new Datum("DutyCycle", DutyCycle), new Datum("Temperature", Temperature) }; } }

        /// <summary>
        /// Create bytearray for custom wireless command to calibrate vbition to baselines
        /// </summary>
        /// <param name="sensorID">SensorID for the target sensor</param>
        /// <returns>Byte Array</returns>
        public static byte[] BaselinesCalibrateFrame(long sensorID)
        {
            // The frame has six bytes: an action byte, four sensor ID bytes and a command byte,
            // with no payload.
            int frameLength = 6;
            byte[] customDataCommand = new byte[frameLength];
            customDataCommand[0] = 0x74; //116 for a Command Action
            // Only the first four of the eight bytes that BitConverter gives for the long are
            // copied, so the ID must fit in 32 bits. The byte order follows the host.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, customDataCommand, 1, 4);
            customDataCommand[5] = 0x04; //Custom Command to run Baselines Calibration Process
            return customDataCommand;
        }

        /// <summary>
        /// Create bytearray for custom wireless command to calibrate temperature
        /// </summary>
        /// <param name="sensorID">SensorID for the target sensor</param>
        /// <param name="temp">Temperature in Celsius</param>
        /// <returns>Byte Array</returns>
        public static byte[] CalibrateFrame(long sensorID, double temp)
        {
            // The frame has eight bytes: the six-byte command header plus a two-byte temperature
            // at offsets 6 and 7.
            int frameLength = 8;
            byte[] customDataCommand = new byte[frameLength];
            customDataCommand[0] = 0x74; //116
            Array.Copy(BitConverter.GetBytes(sensorID), 0, customDataCommand, 1, 4);
            customDataCommand[5] = 0x03; //Custom Command to run Temperature Calibration Process
            // The temperature is sent as whole degrees: Convert.ToInt16 rounds 21.6 to 22, and a
            // value outside the Int16 range throws.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp)), 0, customDataCommand, 6, 2); //Current Temperature
            return customDataCommand;
        }

        /// <summary>
        /// Reads the payload at fixed offsets: 0-1 frequency, 2-3 vibration /100, 4-5 signed
        /// displacement /10, 6-7 crest factor /100, 8-9 and 10-11 harmonics /1000, 12 duty cycle,
        /// 13-14 signed temperature /10.
        /// </summary>
        public static Vibration800Base Create(int state, byte[] rawData)
        {
            Vibration800Base v = new Vibration800Base();
            // State bit 0x10 means the vibration values are not valid. They are zeroed, but the
            // temperature is still decoded unless bit 0x20 is also set.
            if ((state & 16) == 16)
            {
                v.FundamentalFrequency = 0;
                v.Vibration = 0;
                v.Displacement = 0;
                v.CrestFactor = 0;
                v.PeakHarmonic = 0;
                v.RmsHarmonic = 0;
                v.DutyCycle = 0;
            }
            else
            {
                v.FundamentalFrequency = BitConverter.ToUInt16(rawData, 0);
                // For example, bytes 0x2C 0x01 give 300, which becomes 3.00.
                v.Vibration = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2)) / 100.0;
                // This value is read as signed, so bytes 0xFF 0xFF give -1, which becomes -0.1.
                v.Displacement = Convert.ToDouble(BitConverter.ToInt16(rawData, 4)) / 10.0;
                v.CrestFactor = Convert.ToDouble(BitConverter.ToUInt16(rawData, 6)) / 100.0;
                v.PeakHarmonic = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 1000.0;
                v.RmsHarmonic = Convert.ToDouble(BitConverter.ToUInt16(rawData, 10)) / 1000.0;
                v.DutyCycle = rawData[12];
            }
            // State bit 0x20 zeroes only the temperature. Otherwise the payload must be at least
            // 15 bytes long for the read at offset 13.
            if ((state & 32) == 32)
            {
                v.Temperature = 0;
            }
            else
            {
                // For example, bytes 0xFA 0x00 give 250, which becomes 25.0 degrees.
                v.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 13)) / 10.0;
            }
            return v;
        }

        /// <summary>
        /// Get Application Defaults
        /// </summary>
        /// <param name="version">Version of the Application/Firmware</param>
        /// <param name="platform">Application Platform (2.0,2.1,2.2, etc..)</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // The base defaults are fetched first, so the seven keys set below replace any base
            // values for those keys.
            Dictionary<string, object> dic = _ApplicationBase.GetDefaults(version, platform);

            dic["DefaultHysteresis"] = 3372089404L;
            dic["DefaultMinimumThreshold"] = 81985136L;
            dic["DefaultMaximumThreshold"] = 393316L;
            dic["DefaultCalibration1"] = 0L;
            dic["DefaultCalibration2"] = 100000L;
            dic["DefaultCalibration3"] = 327680800L;
            dic["DefaultCalibration4"] = 6553700L;
            return dic;
        }

        /// <summary>
        /// This sets the report interval and then pulls the aware-state interval down so it is
        /// never longer. The dirty flag takes sendSensorUpdate directly, so passing false clears
        /// it.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, double? FundamentalInterval, double? VibrationSensitivity, int? AxisMode, int? FundFreqResolution, int? FundWindowing, int? HarmonicFreqResolution, int? HarmonicWindowing, int? HarmonicMin, int? HarmonicMax, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> dic = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            //Since heart beat and heart beat aware needs to be implemented into same byte piece
            //check if they are both called at the same time and implement specifically

            bool gc1 = false;
            bool gc2 = false;
            bool pc = false;
            bool pc2 = false;

            // Heartbeat values are clamped to 0.017-720. When both intervals are supplied, the
            // aware interval is capped at the heartbeat. For example, heartBeat 10 and aware 15
            // leave both at 10.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;


                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    // With no aware value supplied, the stored aware interval is lowered here, so
                    // a shorter heartbeat never leaves it longer.
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = (double)heartBeat;
                }

                sens.ReportInterval = heartBeat ?? (double)_ApplicationBase.DefaultReportInterval;

                gc1 = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    // With no heartbeat supplied, the aware interval is capped at the sensor's
                    // current report interval.
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? (double)_ApplicationBase.DefaultActiveStateInterval;

                gc1 = true;
            }


            if (FundamentalInterval != null)
            {
                // The input is multiplied by 60 and clamped to 1-43200. An input of 5 gives 300,
                // and 0.01 gives 0.6, which is raised to 1.
                FundamentalInterval = (FundamentalInterval * 60);
                if (FundamentalInterval < 1)
                    FundamentalInterval = 1;
                if (FundamentalInterval > 43200)
                    FundamentalInterval = 43200;

                uint setFuncampsPerformed = Convert.ToUInt32(FundamentalInterval);

                // This value fills only the low 16 bits of Hysteresis; the upper bits are kept.
                // For example, 0x12340000 with 300 gives 0x1234012C.
                uint clobberedknown = (uint)sens.Hysteresis & ~0xFFFFu; //clearbits
                sens.Hysteresis = clobberedknown | (UInt16)setFuncampsPerformed; //setbits

                pc = true;
            }

            if (VibrationSensitivity != null) //Logic set for mg units
            {
                // The input is scaled by 1000 and clamped to 0-32000. Convert.ToUInt32 rounds half
                // to even, so 0.0005 gives 0.5, which becomes 0.
                VibrationSensitivity = (VibrationSensitivity * 1000);
                if (VibrationSensitivity < 0)
                    VibrationSensitivity = 0;
                if (VibrationSensitivity > 32000)
                    VibrationSensitivity = 32000;

                uint belvadorVibrationSensitivityvalue = Convert.ToUInt32(VibrationSensitivity);

                // The sensitivity takes the low 16 bits of MaximumThreshold, and the axis mode
                // below takes bits 16-23, so these two edits do not overwrite each other.
                uint clobberedknown = (uint)sens.MaximumThreshold & ~0xFFFFu;
                sens.MaximumThreshold = clobberedknown | (UInt16)belvadorVibrationSensitivityvalue;


                pc = true;
            }

            if (AxisMode != null)
            {
                if (AxisMode < 1)
                    AxisMode = 1;
                if (AxisMode > 7)
                    AxisMode = 7;

                uint clobberedknown = Convert.ToUInt32(sens.MaximumThreshold) & ~0xFF0000u;

                sens.MaximumThreshold = (uint)(clobberedknown | (((uint)AxisMode.Value << 16)));

                pc = true;
            }

            if (FundFreqResolution != null)
            {
                if (FundFreqResolution < 0)
                    FundFreqResolution = 0;
                if (FundFreqResolution > 2)
                    FundFreqResolution = 2;

                // Calibration1 holds four one-byte settings, each clamped to 0-2: fundamental
                // resolution in byte 0, fundamental windowing in byte 1, harmonic resolution in
                // byte 2 and harmonic windowing in byte 3. Values 1, 2, 0, 1 pack to 0x01000201.
                var clobberedknown = Convert.ToUInt32(sens.Calibration1) & ~0x000000FFu;
                sens.Calibration1 = (uint)(clobberedknown | (((uint)FundFreqResolution.Value & 0xFF)));

                // Changes to Calibration1 mark both profile groups as dirty.
                pc = true;
                pc2 = true;
            }
            if (FundWindowing != null)
            {
                if (FundWindowing < 0)
                    FundWindowing = 0;
                if (FundWindowing > 2)
                    FundWindowing = 2;

                var clobberedknown = Convert.ToUInt32(sens.Calibration1) & ~0x0000FF00u;
                sens.Calibration1 = (uint)(clobberedknown | (((uint)FundWindowing.Value << 8)));

                pc = true;
                pc2 = true;
            }
            if (HarmonicFreqResolution != null)
            {
                if (HarmonicFreqResolution < 0)
                    HarmonicFreqResolution = 0;
                if (HarmonicFreqResolution > 2)
                    HarmonicFreqResolution = 2;

                var clobberedknown = Convert.ToUInt32(sens.Calibration1) & ~0x00FF0000u;
                sens.Calibration1 = (uint)(clobberedknown | (((uint)HarmonicFreqResolution.Value << 16)));

                pc = true;
                pc2 = true;
            }
            if (HarmonicWindowing != null)
            {
                if (HarmonicWindowing < 0)
                    HarmonicWindowing = 0;
                if (HarmonicWindowing > 2)
                    HarmonicWindowing = 2;

                var clobberedknown = Convert.ToUInt32(sens.Calibration1) & ~0xFF000000u;
                sens.Calibration1 = (uint)(clobberedknown | (((uint)HarmonicWindowing.Value << 24)));

                pc = true;
                pc2 = true;
            }
            // The range is applied only when both ends are given. If only one is set, the call
            // ignores it.
            if (HarmonicMin != null && HarmonicMax != null)
            {
                if (HarmonicMin < 50)
                    HarmonicMin = 50;
                if (HarmonicMin > 6000)
                    HarmonicMin = 6000;
                if (HarmonicMin > 6000)
                    HarmonicMin = 6000;
                if (HarmonicMax < 50)
                    HarmonicMax = 50;
                if (HarmonicMax > 6000)
                    HarmonicMax = 6000;
                // Both ends are clamped to 50-6000, and then the maximum is raised to the minimum,
                // so a reversed range such as min 500, max 200 becomes 500-500.
                if (HarmonicMax < HarmonicMin)
                    HarmonicMax = HarmonicMin;
                if (HarmonicMin > HarmonicMax)
                    HarmonicMin = HarmonicMax;

                // The minimum fills the low 16 bits of Calibration3 and the maximum fills the high
                // 16. For example, min 100 and max 3000 give 0x0BB80064.
                uint clobberedknownmin = (uint)sens.Calibration3 & ~0xFFFFu;
                sens.Calibration3 = (uint)(clobberedknownmin | (UInt16)HarmonicMin.Value);

                // The mask here is 0x0000FFFF, so the minimum written just above is kept and the
                // upper half is replaced.
                int clobberedknownmax = (int)sens.Calibration3 & ~(~0 << 16);
                sens.Calibration3 = (uint)(clobberedknownmax | (UInt16)HarmonicMax.Value << 16);
                pc2 = true;
            }


            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;


                // The value is clamped to 0-10 before it is stored, and it belongs to the second
                // general configuration group.
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;

                gc2 = true;
            }

            // All four flags are overwritten on every call.
            sens.GeneralConfigDirty = gc1;
            // A flag is false whenever no parameter in its group was supplied. For example, an
            // edit of only the harmonic range leaves ProfileConfigDirty false, even if an earlier
            // edit had set it.
            sens.GeneralConfig2Dirty = gc2;
            sens.ProfileConfigDirty = pc;
            sens.ProfileConfig2Dirty = pc2;
        }
    }
}
