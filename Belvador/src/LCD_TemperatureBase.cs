/*
 * Turns a temperature sensor's raw payload into a reading, supplies its configuration defaults,
 * builds a calibration command frame, and applies edited settings to an ISensor. SensorEdit clamps
 * each supplied value and writes it to the sensor, some directly and some through the Set*
 * helpers. Those helpers pack several settings into shared fields: Hysteresis holds hysteresis in
 * bits 0-15 and delta threshold in bits 16-31. Calibration3 holds display timeout in bits 0-15,
 * rearm in bits 16-23 and a signed scale byte in bits 24-31. Temperatures and thresholds are
 * stored as whole tenths of a degree.
 */
using System;
using System.Data;
using System.Text;
using System.Collections.Generic;
using System.Runtime.Serialization.Json;
using BaseApplication;

namespace Belvador
{
    public class LCD_TemperatureBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 136; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Degrees, decoded from tenths by Create.
        /// </summary>
        public double Temp { get; set; }
        public string Mode { get; set; }
        /// <summary>
        /// Only the temperature is reported; Mode is kept on the instance but not included in the
        /// data list.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() {
                    { new Datum("Temperature", Temp)}
                };
            }
        }

        /// <summary>
        /// rawData needs at least 3 bytes: bytes 0-1 are a signed 16-bit value in tenths, read in
        /// the platform byte order (little-endian on common hardware), and byte 2 is the mode.
        /// Example: bytes E7 00 give 231, so 23.1; bytes 70 FE give -400, so -40.0.
        /// </summary>
        public static LCD_TemperatureBase Create(int state, byte[] rawData)
        {
            LCD_TemperatureBase instance = new LCD_TemperatureBase();
            instance.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10.0;
            instance.Mode = ModeStringValue(rawData[2]);

            return instance;
        }

        /// <summary>
        /// Only mode 1 has a name; every other value, including 0, yields an empty string.
        /// </summary>
        public static string ModeStringValue(int mode)
        {
            string assembled = "";
            switch (mode)
            {
                case 1: assembled = "Pressed"; break;
                default: assembled = ""; break;
            }
            return assembled;
        }

        /// <summary>
        /// Thresholds are in tenths of a degree, matching what SensorEdit stores. 327685 is
        /// 0x00050005, so the low 16 bits and bits 16-23 each hold 5, which is what
        /// GetDisplayTimeout and GetRearm read back.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultHysteresis"] = 0L;
            defaults["DefaultMaximumThreshold"] = 1250L; //125 degrees
            defaults["DefaultMinimumThreshold"] = -400L; //-40 degrees
            defaults["DefaultCalibration1"] = 0L;
            defaults["DefaultCalibration2"] = 100000L;
            defaults["DefaultCalibration3"] = 327685L; //Display timeout 5, Rearm 5
            defaults["DefaultCalibration4"] = 65537L;
            return defaults;
        }
        /// <summary>
        /// Frame layout: byte 0 is a fixed command byte, bytes 1-4 are the first four bytes of the
        /// 8-byte sensorID, then subcommand, queueID, measured value and actual value. The casts
        /// keep only the low byte of subcommand and queueID. Convert.ToInt16 throws
        /// OverflowException for values outside -32768..32767.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int actualValue, int measuredValue, int queueID, int subcommand)
        {
            int index = 11; //4 byte id command byte subcommand byte queueID 2bytes reading 2bytes actual temp = 11
            byte[] data = new byte[index];
            data[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            data[5] = (byte)subcommand;
            data[6] = (byte)queueID;
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(measuredValue)), 0, data, 7, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(actualValue)), 0, data, 9, 2);
            return data;
        }


        /// <summary>
        /// Arguments left null are not changed. sens.FirmwareVersion must parse as a System.Version
        /// or the constructor throws before anything is written.
        /// </summary>
        public static void SensorEdit(ISensor sens, Double? heartBeat, Double? awareStateHeartBeat,
            Int32? assessmentsPerHeartBeat, Double? minimumThreshold, Double? maximumThreshold,
            Double? Hysteresis, Double? DeltaThreshold,
            int? displayTimeOut, int? RearmTime, //Display / Rearm params
            int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // The four flags are written to the sensor at the end, so each group is marked dirty
            // only if this call touched it. A call with every argument null clears all four flags.
            bool dirtyConfigGeneral = false;
            bool dirtyConfigGeneral2 = false;
            bool dirtyProfile = false;
            bool dirtyProfile2 = false;

            //Set heartbeat param
            if (heartBeat != null)
            {
                // Clamped to 0.017..720 before it is used for either interval.
                if (heartBeat < 0.017) { heartBeat = (0.017); }
                if (heartBeat > ((double)720)) { heartBeat = ((double)720); }
                if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                // The aware-state interval always ends up equal to the new report interval here. A
                // separately passed awareStateHeartBeat, handled next, can then lower it.
                sens.ActiveStateInterval = sens.ReportInterval;
                dirtyConfigGeneral = true;
            }
            //Aware State interval Adjustment
            //Set awareStateHeartBeat param
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) { awareStateHeartBeat = (0.017); }
                if (awareStateHeartBeat > ((double)720)) { awareStateHeartBeat = ((double)720); }
                // The aware-state interval may not exceed the report interval. Example: heartBeat
                // 10 and awareStateHeartBeat 30 give an aware interval of 10.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) { awareStateHeartBeat = heartBeat; }
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat) { awareStateHeartBeat = sens.ReportInterval; }

                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                dirtyConfigGeneral = true;
            }
            // configure number of assessees per heartbeat param
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) { assessmentsPerHeartBeat = (1); }
                if (assessmentsPerHeartBeat > 250) { assessmentsPerHeartBeat = (250); }
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                dirtyProfile = true;
            }
            // configure minimumThreshold param
            if (minimumThreshold != null)
            {
                // Degrees become tenths and are rounded by Convert, then clamped to -400..1250.
                // Example: 22.46 becomes 224.6, which rounds to 225.
                long minimumThresholdDefault = Convert.ToInt64(minimumThreshold * 10);
                if (minimumThresholdDefault < -400) { minimumThresholdDefault = (-400); }
                if (minimumThresholdDefault > (1250)) { minimumThresholdDefault = (1250); }
                sens.MinimumThreshold = minimumThresholdDefault;
                dirtyProfile = true;
            }
            // configure maximumThreshold param
            if (maximumThreshold != null)
            {
                long maximumThresholdDefault = Convert.ToInt64(maximumThreshold * 10);
                if (maximumThresholdDefault < -400) { maximumThresholdDefault = (-400); }
                if (maximumThresholdDefault > (1250)) { maximumThresholdDefault = (1250); }
                sens.MaximumThreshold = maximumThresholdDefault;
                // This compares against the sensor's current minimum, which is the one set above
                // if one was passed. A new minimum alone never lowers an existing maximum.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                dirtyProfile = true;
            }
            //configure the Hysteresis param
            if (Hysteresis != null)
            {
                // Clamped to 0..5 degrees, so the stored tenths (at most 50) fit the 16-bit field.
                double HysteresisDefault = Convert.ToDouble(Hysteresis);
                if (HysteresisDefault < 0.0) { HysteresisDefault = (0.0); }
                if (HysteresisDefault > 5.0) { HysteresisDefault = (5.0); }
                SetHysteresis(sens, (double)HysteresisDefault);
                dirtyProfile = true;
            }
            if (displayTimeOut != null)
            {
                if (displayTimeOut < 5) { displayTimeOut = 5; }
                // 65535 passes through unclamped; any other value above 30 becomes 30.
                if (displayTimeOut > 30 && displayTimeOut != 65535) { displayTimeOut = 30; }
                SetDisplayTimeout(sens, (int)(displayTimeOut ?? 5));
                dirtyProfile2 = true;
            }
            if (RearmTime != null)
            {
                if (RearmTime < 5) { RearmTime = 5; }
                if (RearmTime > 30) { RearmTime = 30; }
                SetRearm(sens, (int)(RearmTime ?? 5));
                dirtyProfile2 = true;
            }
            // configure deltaThreshold param
            if (DeltaThreshold != null)
            {
                // 0..50 degrees becomes at most 500 tenths in the upper 16 bits of Hysteresis.
                if (DeltaThreshold < 0.0) { DeltaThreshold = (0.0); }
                if (DeltaThreshold > (50)) { DeltaThreshold = ((50)); }
                SetDeltaThresh(sens, (double)DeltaThreshold);
                dirtyProfile = true;
            }
            //Set failedTransmissionsBeforeLinkMode param
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                dirtyConfigGeneral2 = true;
            }

            // These are assigned unconditionally, overwriting any pending flags from an earlier
            // edit.
            sens.GeneralConfigDirty = dirtyConfigGeneral;
            sens.GeneralConfig2Dirty = dirtyConfigGeneral2;
            sens.ProfileConfigDirty = dirtyProfile;
            sens.ProfileConfig2Dirty = dirtyProfile2;
        }

        /// <summary>
        /// Reads bits 0-15 as tenths. Example: 0x01F40019 has low half 25, giving 2.5.
        /// </summary>
        public static double GetHysteresis(ISensor sens)
        {
            double val = Convert.ToInt32(sens.Hysteresis & 0x0000FFFF);
            double newHyst = Math.Round((double)(val / 10.0), 2);
            return newHyst;
        }
        /// <summary>
        /// Keeps bits 16-31 (the delta threshold). The cast truncates, so 2.57 becomes 25.7, then
        /// 25. The value is not masked, so it relies on SensorEdit's 0..5 clamp to stay within 16
        /// bits.
        /// </summary>
        public static void SetHysteresis(ISensor sens, double value)
        {
            value = value * 10;
            int calval = Convert.ToInt32(sens.Hysteresis & 0xFFFF0000);
            sens.Hysteresis = calval | (int)(value);
        }
        /// <summary>
        /// Bits 16-31 as tenths. Example: 0x01F40019 has upper half 500, giving 50.0.
        /// </summary>
        public static double GetDeltaThresh(ISensor sens)
        {
            int val = Convert.ToInt32((sens.Hysteresis & 0xFFFF0000) >> 16);
            return (double)(val / 10.0);
        }
        /// <summary>
        /// Keeps bits 0-15 (hysteresis) and places truncated tenths in bits 16-31. Example: 12.5
        /// becomes 125, shifted to 0x007D0000.
        /// </summary>
        public static void SetDeltaThresh(ISensor sens, double value)
        {
            value = value * 10;
            uint calval = Convert.ToUInt32(sens.Hysteresis) & 0x0000FFFF;
            sens.Hysteresis = calval | (uint)((int)(value) << 16);
        }
        /// <summary>
        /// Returns the raw low 16 bits, with no scaling.
        /// </summary>
        public static int GetDisplayTimeout(ISensor sens)
        {
            return Convert.ToInt32(sens.Calibration3 & 0x0000FFFF);
        }
        /// <summary>
        /// Keeps bits 16-31 (rearm and scale). value is OR-ed in unmasked, so it must fit 16 bits;
        /// 65535 fits exactly.
        /// </summary>
        public static void SetDisplayTimeout(ISensor sens, int value)
        {
            int calval = Convert.ToInt32(sens.Calibration3 & 0xFFFF0000);
            sens.Calibration3 = calval | value;
        }
        /// <summary>
        /// Only the low byte of value is kept and placed in bits 24-31; the lower 24 bits are
        /// untouched.
        /// </summary>
        public static void SetScaleCalval3(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Calibration3) & 0x00FFFFFF;
            sensor.Calibration3 = (uint)(temp | (value & 0x00000FF) << 24);
        }
        public static int GetScaleCalval3(ISensor sensor)
        {
            // The top byte is reinterpreted as signed, so a stored 0xFF reads back as -1.
            sbyte val = (sbyte)((Convert.ToUInt32(sensor.Calibration3) & (uint.Parse("FF000000", System.Globalization.NumberStyles.HexNumber))) >> 24);
            return val;
        }
        /// <summary>
        /// Places the low byte of value in bits 16-23, leaving the timeout and scale bytes intact.
        /// </summary>
        public static void SetRearm(ISensor sensor, int value)
        {
            uint temp = Convert.ToUInt32(sensor.Calibration3) & 0xFF00FFFF;
            sensor.Calibration3 = (uint)(temp | (value & 0x00000FF) << 16);
        }
        public static int GetRearm(ISensor sensor)
        {
            // Returns bits 16-23 unsigned, 0..255.
            ushort val = Convert.ToUInt16((Convert.ToUInt32(sensor.Calibration3 & (uint.Parse("00FF0000", System.Globalization.NumberStyles.HexNumber))) >> 16));
            return val;
        }
    }
}
