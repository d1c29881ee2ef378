/*
 * Decodes eight-byte CO sensor readings into temperature and CO values, supplies default
 * configuration values, builds calibration frames and edits sensor settings. MinimumThreshold,
 * MaximumThreshold and Hysteresis each pack two settings into one 32-bit word: a CO value in the
 * low 16 bits and a temperature value in the high 16 bits, both stored as tenths. SensorEdit
 * clamps each optional argument, writes it through the paired half-word setters and then marks
 * which configuration groups changed. The setters replace their own half and keep the other one,
 * provided the scaled value fits in 16 bits, which SensorEdit's clamps ensure.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    // Class used to inherit all component parts for Application
    public class CO_MeterBase : _ApplicationBase
    {

        /// <summary>
        /// Unique Application ID from Belvador
        /// </summary>
        public static long BelvadorApplicationID { get { return 116; } }

        /// <summary>
        /// Defines how Sensors using this Application Handle sending data
        /// </summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Degrees Celsius
        /// </summary>
        public double Temp { get; set; }
        /// <summary>
        /// Concentration of CO
        /// </summary>
        public double CO_Instantaneous { get; set; }
        /// <summary>
        /// Concentration of CO as a TWA
        /// </summary>
        public double CO_TWA { get; set; }
        /// <summary>
        /// Raw ADC
        /// </summary>
        public int RawADC { get; set; }

        /// <summary>
        /// The data values in the order they are reported from the sensor
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                // Only three readings are reported here; RawADC is parsed in Create but stays on
                // the instance only.
                return new List<Datum>
                {
                    new Datum("Temperature", Temp),
                    new Datum("CO_Instantaneous", CO_Instantaneous),
                    new Datum("CO_TWA", CO_TWA)
        
                }; 
            }
        }

        /// <summary>
        /// Used to create instance of Application with the messages recieved from the sensor
        ///  <para><b>rawData[0 - 1]</b>   Temperature</para>
        ///  <para><b>rawData[2 - 3]</b>   CO_Instantaneous</para>
        ///  <para><b>rawData[4 - 5]</b>   CO_TWA</para>
        ///  <para><b>rawData[6 - 7]</b>   RawADC</para>
         /// </summary>
        public static CO_MeterBase Create(int state, byte[] rawData)
        {
            // rawData must hold at least eight bytes, because BitConverter throws
            // ArgumentException when a read runs past the end. Values are read in the machine's
            // byte order, which is little-endian on common platforms.
            var temp = new CO_MeterBase();

            // Temperature is read as signed tenths, so a raw value of -55 gives -5.5.
            temp.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0) / 10.0);
            // CO values are read as unsigned tenths and so never go negative; a raw value of 65535
            // gives 6553.5.
            temp.CO_Instantaneous = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2) / 10.0);
            temp.CO_TWA = Convert.ToDouble(BitConverter.ToUInt16(rawData, 4) / 10.0);
            // RawADC keeps the unscaled count.
            temp.RawADC = (int)BitConverter.ToUInt16(rawData, 6);

            return temp;
        }

        /// <summary>
        /// Returns the supported default configuration values for this Sensor
        /// </summary>
        /// <param name="version">Version of firmware on sensor</param>
        /// <param name="platform">Platform that sensor is using</param>
        /// <returns>Collection of key value pairs for defaults</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the shared base defaults and overrides the hysteresis, threshold and
            // calibration entries for this application.
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            ret["DefaultHysteresis"] = 0L;
            ret["DefaultMaximumThreshold"] = 81920500L;
            ret["DefaultMinimumThreshold"] = 4268756896L;
            ret["DefaultCalibration1"] = 100000L;
            ret["DefaultCalibration2"] = 254672901L;
            ret["DefaultCalibration3"] = 94538L;
            ret["DefaultCalibration4"] = 4294967295L;
            return ret;
        }

        #region CO_Meter 

        /// <summary>
        /// Change heartbeat and send direct frame to sensor to change. Use this if updating many sensors to avoid having configuration check queued
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            // The changes stay on the Sensor object; only GeneralConfigDirty marks them for
            // sending.
            sens.ReportInterval = heartBeat;

            // Keeps the active-state interval no longer than the heartbeat: a heartbeat of 5 with
            // an active interval of 10 lowers the active interval to 5.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // This is a direct assignment, so passing false leaves the general group marked clean.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to calibrate sensor and returns the needed frame
        /// </summary>
        /// <param name="actualValue">Always 0uA for Belvador Sensors</param>
        /// <param name="measuredValue">Set from 0-1200 for Belvador Sensors</param>
        /// <param name="queueID">Use 0 for direct sensor calibration</param>
        /// <param name="subcommand">Always 0</param>
        public static byte[] CalibrateFrame(long sensorID, int actualValue, int measuredValue, int queueID, int subcommand)
        {
            // Frame layout: byte 0 is command 0x74, bytes 1-4 the sensor ID, byte 5 the
            // subcommand, byte 6 the queue ID, bytes 7-8 the measured value and bytes 9-10 the
            // actual value.
            int MessageSize = 11;
            var data = new byte[MessageSize];

            data[0] = 0x74;
            // Only the low four bytes of the 64-bit ID are copied, so IDs must fit in 32 bits.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            data[5] = (byte)subcommand;
            data[6] = (byte)queueID;
            // Convert.ToUInt16 throws OverflowException for values below 0 or above 65535, whereas
            // subcommand and queueID are cast to byte and keep only their low eight bits.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(measuredValue)), 0, data, 7, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(actualValue)), 0, data, 9, 2);

            return data;
        }

        /// <summary>
        /// Edis sensor settings
        /// </summary>
        /// <param name="heartBeat">Heartbeat in Minutes</param>
        /// <param name="awareStateHeartBeat">Active State Heartbeat in Minutes</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Number of failed messages before entering Link Mode</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat,
        int? maximumTWAThreshold, int? maximumConcentrationThreshold, int? concentrationHysteresis,  double? minimumTemperatureThreshold,  double? maximumTemperatureThreshold, 
        double? temperatureHysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> Defaults = CO_MeterBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // General Config Properties
            bool generalDirty = false;
            // General2 Config Proerties
            bool general2Dirty = false;

            // Profile 1 Config Propeterties
            bool profileDirty = false;


            // The heartbeat is clamped to 0.017-720 minutes first, so the awareStateHeartBeat
            // block below compares against the final value.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017) heartBeat = 0.017; // 1 second minimum

                if (heartBeat > 720) heartBeat = 720;       // 12 hours max

                // When both intervals are given, the aware interval is pulled down to the
                // heartbeat; when only the heartbeat is given, the stored active interval is
                // lowered instead. For example, heartBeat 10 with an ActiveStateInterval of 30
                // leaves both at 10.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalDirty = true;
            }

            // Clamped to the same range and then capped again by either the heartbeat passed in or
            // the stored ReportInterval. For example, awareStateHeartBeat 30 with no heartBeat and
            // a ReportInterval of 5 stores 5.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017; // 1 second minimum

                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;       // 12 hours max

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalDirty = true;
            }


            // The TWA limit of 0-400 is stored times ten in the low half of MinimumThreshold, so
            // 400 becomes 4000, which fits in 16 bits.
            if (maximumTWAThreshold != null)
            {
                if (maximumTWAThreshold < 0) maximumTWAThreshold = 0;
                if (maximumTWAThreshold > 400) maximumTWAThreshold = 400;

                SetTWAMaxThreshold(sens, maximumTWAThreshold ?? 0);

                profileDirty = true;
            }

            // The concentration limit of 0-50 goes into the low half of MaximumThreshold as
            // tenths.
            if (maximumConcentrationThreshold != null)
            {
                if (maximumConcentrationThreshold < 0) maximumConcentrationThreshold = 0;
                if (maximumConcentrationThreshold > 50) maximumConcentrationThreshold = 50;

                ConcentrationMaximumThreshold(sens, maximumConcentrationThreshold ?? 0);

                profileDirty = true;
            }

            // Hysteresis of 0-10 goes into the low half of the Hysteresis word as tenths.
            if (concentrationHysteresis != null)
            {
                if (concentrationHysteresis < 0) concentrationHysteresis = 0;
                if (concentrationHysteresis > 10) concentrationHysteresis =10;

                ConcentrationHysteresis(sens, Convert.ToInt32(concentrationHysteresis));

                profileDirty = true;
            }

            // Temperature limits share the upper halves of the same words; -40 to 125 scaled by
            // ten fits a signed 16-bit value.
            if (minimumTemperatureThreshold != null)
            {
                double min = minimumTemperatureThreshold ?? 0;
                if (min < -40) min = -40;
                if (min > 125) min = 125;

                TemperatureMinimumThreshold(sens, min);

                profileDirty = true;
            }

            if (maximumTemperatureThreshold != null)
            {
                double max = Convert.ToDouble(maximumTemperatureThreshold);
                // Reads the minimum back from the sensor, possibly after the block above wrote it
                // in this same call, so the maximum is raised to at least the new minimum: a
                // minimum of 30 and a maximum of 20 store 30 for both.
                double min = TemperatureMinimumThreshold(sens);

                if (max < -40) max = -40;
                if (max > 125) max = 125;
                if (max < min) max = min;

                TemperatureMaximumThreshold(sens, max);
           
                profileDirty = true;
            }

            // Temperature hysteresis of 0-5 becomes 0-50 tenths in the upper half of the
            // Hysteresis word.
            if (temperatureHysteresis != null)
            {
                double h = Convert.ToDouble(temperatureHysteresis);

                if (h < 0) h = 0;
                if (h > 5) h = 5;

                TemperatureHysteresis(sens, h);

                profileDirty = true;
            }

            // The recovery count of 0-10 belongs to the second general configuration group.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                general2Dirty = true;
            }

            // All three flags are assigned, so any group this call did not touch ends up marked
            // not dirty.
            sens.GeneralConfigDirty = generalDirty;
            sens.GeneralConfig2Dirty = general2Dirty;
            sens.ProfileConfigDirty = profileDirty;
        }

        /// <summary>
        /// Takes the low 16 bits of MinimumThreshold and divides by ten with integer division: a
        /// raw value of 1234 gives 123, dropping the tenth.
        /// </summary>
        public static int GetTWAMaxThreshold(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.MinimumThreshold & 0x0000FFFF);
            return ret / 10;
        }

        /// <summary>
        /// Replaces the low half and keeps the high half, which holds the temperature minimum. The
        /// UInt16 cast keeps only the low 16 bits of value times ten.
        /// </summary>
        public static void SetTWAMaxThreshold(ISensor sensor, int value)
        {
            value = value * 10;

            UInt32 temp = (UInt32)(sensor.MinimumThreshold & 0xFFFF0000);
            sensor.MinimumThreshold = (UInt32)temp | (UInt16)value;
        }

        /// <summary>
        /// Uses the same scaling as the TWA getter but reads from MaximumThreshold.
        /// </summary>
        public static int ConcentrationMaximumThreshold(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.MaximumThreshold & 0x0000FFFF);
            return ret / 10;
        }

        /// <summary>
        /// ORs value times ten into the cleared low half without masking, so value must be at most
        /// 6553 to stay out of the temperature half; SensorEdit passes at most 50.
        /// </summary>
        public static void ConcentrationMaximumThreshold(ISensor sensor, int value)
        {
            value = value * 10;
            UInt32 temp = (Convert.ToUInt32(sensor.MaximumThreshold) & 0xFFFF0000);
            sensor.MaximumThreshold = (UInt32)((int)temp | value);
        }

        /// <summary>
        /// Returns the low half of Hysteresis in whole units, with the tenths dropped.
        /// </summary>
        public static int ConcentrationHysteresis(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.Hysteresis & 0x0000FFFF);
            return ret / 10;
        }

        /// <summary>
        /// Follows the same rule as the concentration setter: the scaled value must fit in 16 bits.
        /// </summary>
        public static void ConcentrationHysteresis(ISensor sensor, int value)
        {
            value = value * 10;
            UInt32 temp = (UInt32)(Convert.ToInt32(sensor.Hysteresis) & 0xFFFF0000);
            sensor.Hysteresis = (UInt32)((int)temp | value);
        }
        /// <summary>
        /// Returns the low half of Calibration2 without scaling.
        /// </summary>
        public static int GetSampleRate(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.Calibration2 & 0x0000FFFF);
            return ret; // min
        }

        /// <summary>
        /// The value is written unscaled and must fit in 16 bits to leave the upper half unchanged.
        /// </summary>
        public static void SetSampleRate(ISensor sensor, int value)
        {
            UInt32 temp = (UInt32)(Convert.ToInt32(sensor.Calibration2) & 0xFFFF0000);
            sensor.Calibration2 = (UInt32)((int)temp | value);
        }

        /// <summary>
        /// The upper 16 bits are read as signed tenths. Raw 250 gives 25.0.
        /// </summary>
        public static double TemperatureMinimumThreshold(ISensor sensor)
        {
            // The Int16 cast restores the sign: an upper half of 0xFE70 gives -400, which becomes
            // -40.0.
            int ret = (Int16)((sensor.MinimumThreshold & 0xFFFF0000) >> 16);
            return ret / 10.0;
        }

        public static void TemperatureMinimumThreshold(ISensor sensor, double value)
        {
            // Value times ten goes through Int16 and then UInt16, so negatives keep their
            // two's-complement bits: -40.0 becomes -400 and is stored as 0xFE70 in the upper half.
            // The cast truncates any part below a tenth toward zero.
            value = value * 10.0;
            UInt32 temp = Convert.ToUInt32(sensor.MinimumThreshold) & 0x0000FFFF;
            sensor.MinimumThreshold = (UInt32)(temp | ((UInt32)(UInt16)(Int16)value << 16));
        }

        /// <summary>
        /// Uses the same signed decoding, reading from the upper half of MaximumThreshold.
        /// </summary>
        public static double TemperatureMaximumThreshold(ISensor sensor)
        {
            int ret = (Int16)((sensor.MaximumThreshold & 0xFFFF0000) >> 16);
            return ret / 10.0;
        }

        /// <summary>
        /// Mirrors the minimum setter on MaximumThreshold and keeps the concentration limit in the
        /// low half.
        /// </summary>
        public static void TemperatureMaximumThreshold(ISensor sensor, double value)
        {
            value = value * 10.0;
            UInt32 temp = Convert.ToUInt32(sensor.MaximumThreshold) & 0x0000FFFF;
            sensor.MaximumThreshold = (UInt32)(temp | ((UInt32)(UInt16)(Int16)value << 16));
        }

        /// <summary>
        /// There is no Int16 cast here, so the upper half is read as unsigned tenths; SensorEdit
        /// only writes values from 0 to 5.
        /// </summary>
        public static double TemperatureHysteresis(ISensor sensor)
        {
            int ret = Convert.ToInt32((sensor.Hysteresis & 0xFFFF0000) >> 16);
            return ret / 10.0;
        }

        public static void TemperatureHysteresis(ISensor sensor, double value)
        {
            value = value * 10.0;
            UInt32 temp = (UInt32)Convert.ToInt32(sensor.Hysteresis) & 0x0000FFFF;
            // Converted to UInt32 without a signed step, so only non-negative values are expected;
            // 2.5 becomes 25 in the upper half.
            sensor.Hysteresis = (UInt32)(temp | ((UInt32)value << 16));
        }

        #endregion
    }
}
