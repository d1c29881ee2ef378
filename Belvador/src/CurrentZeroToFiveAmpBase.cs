/*
 * Decodes an interval reading from a 0–5 A current sensor and manages that sensor's configuration.
 * Create unpacks a raw payload into amp-hours and average, maximum and minimum current, which Data
 * exposes as named values. SensorEdit takes optional settings, clamps each one, scales it to
 * thousandths where needed, and writes it to the sensor. It then sets one dirty flag per
 * configuration group it changed. Several settings share packed fields: the Hysteresis field holds
 * the hysteresis in its low 16 bits and the accumulate flag in its top byte. The bit helpers at
 * the end read and write those parts without disturbing the rest, and the getters undo the
 * scaling.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

namespace Belvador
{
    /// <summary>
    /// Each instance holds one decoded reading. The static application ID and profile type identify
    /// this reading type without needing an instance.
    /// </summary>
    public class CurrentZeroToFiveAmpBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 141; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double AmpHours { get; set; }
        public double AvgCurrent { get; set; }
        public double MaxCurrent { get; set; }
        public double MinCurrent { get; set; }

        /// <summary>
        /// Builds a new list on every read, always in the order amp-hours, average, maximum,
        /// minimum, with each value already divided by 1000 in Create.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() {
                    new Datum("Amp Hours", AmpHours),
                    new Datum("Average Current", AvgCurrent),
                    new Datum("Maximum Current", MaxCurrent),
                    new Datum("Minimum Current", MinCurrent)
            };
            }
        }

        /// <summary>
        /// Expects at least 14 bytes: an unsigned 64-bit count at offset 0, then three unsigned
        /// 16-bit values at offsets 8, 10 and 12. BitConverter reads them in the machine's byte
        /// order. A shorter array makes BitConverter throw.
        /// </summary>
        public static CurrentZeroToFiveAmpBase Create(int state, byte[] rawData)
        {
            CurrentZeroToFiveAmpBase data = new CurrentZeroToFiveAmpBase();
            // The raw count is in thousandths, so a stored 12500 becomes 12.5 amp-hours.
            data.AmpHours = Convert.ToDouble(BitConverter.ToUInt64(rawData, 0)) / 1000.0;
            // For example, the bytes E8 03 read little-endian give 1000, which becomes 1.0.
            data.AvgCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 1000.0;
            data.MaxCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 10)) / 1000.0;
            data.MinCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 12)) / 1000.0;
            return data;
        }

        /// <summary>
        /// Starts from the base class defaults and overwrites only the keys below. Any other
        /// default, such as the measurements-per-transmission value used by SensorEdit, comes from
        /// the base.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> Defaults = _ApplicationBase.GetDefaults(version, platform);
            Defaults["DefaultHysteresis"] = 655360L;
            Defaults["DefaultMinimumThreshold"] = 000000L;
            // Thresholds are kept in thousandths, so SensorEdit clamps both thresholds to 0
            // through 5000, that is 0 to 5.000.
            Defaults["DefaultMaximumThreshold"] = 5000L;
            Defaults["DefaultCalibration1"] = 762068L;
            Defaults["DefaultCalibration2"] = 196613;
            Defaults["DefaultCalibration3"] = 5L;
            Defaults["DefaultCalibration4"] = 0L;
            return Defaults;
        }

        /// <summary>
        /// Builds a calibration frame: byte 0 is fixed, bytes 1–4 hold the sensor ID, byte 5 holds
        /// acc, and byte 6 is a random value. Only acc 4 adds old and new 16-bit values, giving 11
        /// bytes instead of 7.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int acc, int oldVal, int newVal)
        {
            if (acc == 4)
            {
                int frameSize = 11;
                byte[] frameBytes = new byte[frameSize];
                frameBytes[0] = 116;
                // Only the low four bytes of the 64-bit ID are copied, in the machine's byte
                // order.
                Array.Copy(BitConverter.GetBytes(sensorID), 0, frameBytes, 1, 4);	
                // Convert.ToByte throws OverflowException if acc is outside 0–255.
                frameBytes[5] = Convert.ToByte(acc);
                // Random.Next excludes its upper bound, so this byte is between 1 and 249. A new
                // Random is created on each call.
                frameBytes[6] = Convert.ToByte(new Random().Next(1, 250));	
                // Convert.ToUInt16 throws OverflowException for values outside 0–65535.
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(oldVal)), 0, frameBytes, 7, 2);	
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(newVal)), 0, frameBytes, 9, 2);	
                return frameBytes;
            }
            else
            {
                int frameSize = 7;
                byte[] frameBytes = new byte[frameSize];
                frameBytes[0] = 116;
                Array.Copy(BitConverter.GetBytes(sensorID), 0, frameBytes, 1, 4);
                frameBytes[5] = Convert.ToByte(acc);
                frameBytes[6] = Convert.ToByte(new Random().Next(1, 250));
                return frameBytes;
            }
        }

        /// <summary>
        /// Sets the heartbeat and lowers the aware-state interval so it never exceeds it. For
        /// example, heartbeat 5 with an aware interval of 10 leaves both at 5.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            // The flag is replaced, not combined, so passing false clears a pending update.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            // The link interval is clamped to 0–250, and recovery below is clamped to 0–10.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, bool accumulate, int hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // Whole units become thousandths (3 → 3000, capped at 5000). Only the low 16 bits of
            // Hysteresis are changed.
            if (hysteresis < 0) SetHystLower(sens, 0);
            else if (hysteresis > 5) SetHystLower(sens, 05000);
            else SetHystLower(sens, hysteresis * 1000);
            // This older path allows a minimum of up to 120.000 and a maximum of up to 225.000,
            // stored as thousandths.
            if (minimumThreshold < 0.000) sens.MinimumThreshold = 0000L;
            else if (minimumThreshold > 120.000) sens.MinimumThreshold = 120000L;
            else sens.MinimumThreshold = (long)(minimumThreshold * 1000L);
            if (maximumThreshold < 0.000) sens.MaximumThreshold = 0000L;
            else if (maximumThreshold > 225.000) sens.MaximumThreshold = 225000L;
            else sens.MaximumThreshold = (long)(maximumThreshold * 1000L);
            // The flag goes into the top byte of Hysteresis. SetHystLower keeps that byte, so the
            // order of these two calls does not matter.
            short accumhex = 0;
            if (accumulate) accumhex = 1;
            Belvador.CurrentZeroToFiveAmpBase.SetHystFourthByte(sens, accumhex);
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(Sensor sens, int avgInterval, int currentShift, bool sendSensorUpdate)
        {
            // Stores milliseconds: 1–30 s becomes 1000–30000.
            if (avgInterval < 1) sens.Calibration3 = 1000L;
            else if (avgInterval > 30) sens.Calibration3 = 30000L;
            else sens.Calibration3 = avgInterval * 1000;
            // Scales by 100, so a shift of 12 is stored as 1200.
            if (currentShift < 0) sens.Calibration4 = 000000L;
            else if (currentShift > 65535) sens.Calibration4 = 6553500L;
            else sens.Calibration4 = currentShift * 100;
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }


        /// <summary>
        /// Null arguments leave the matching setting untouched. Each non-null value is clamped, and
        /// the dirty flag for its group is recorded and written at the end.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis,
                                int? averagingInterval, int? currentShiftAware, bool? accumulate, int? failedTransmissionsBeforeLinkMode)
        {
            // Building a Version from the firmware string throws if that string is not a valid
            // version.
            Dictionary<string, object> Defaults = CurrentZeroToFiveAmpBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool GeneralConfigWasDirty = false;
            bool GeneralConfig2WasDirty = false;
            bool ProfileConfigWasDirty = false;
            bool ProfileConfig2WasDirty = false;

            #region GeneralConfigDirty
            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017–720. The aware interval, either the new one
                // passed in or the stored one, is then pulled down so it never exceeds the
                // heartbeat. For example, heartbeat 10 with aware 30 sets both to 10.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                if (awareStateHeartBeat != null && heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;
                else if (awareStateHeartBeat == null && heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                GeneralConfigWasDirty = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;
                // This repeats the cap after the aware clamp, using the stored report interval
                // when no new heartbeat was given.
                if (heartBeat != null && heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;
                else if (heartBeat == null && sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                GeneralConfigWasDirty = true;
            }
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;
                // Clamped to 1–250.
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(Defaults["DefaultMeasurementsPerTransmission"]);
                ProfileConfigWasDirty = true;
            }
            if (minimumThreshold != null)
            {
                //convert to 1000ths
                long newValue = Convert.ToInt64(minimumThreshold * 1000); ;
                // Clamped to the default range in thousandths. For example, 7.2 becomes 7200, then
                // 5000.
                if (newValue < Convert.ToInt64(Defaults["DefaultMinimumThreshold"])) newValue = Convert.ToInt64(Defaults["DefaultMinimumThreshold"]);
                if (newValue > Convert.ToInt64(Defaults["DefaultMaximumThreshold"])) newValue = Convert.ToInt64(Defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = newValue;
                ProfileConfigWasDirty = true;
            }
            if (maximumThreshold != null)
            {
                //convert to 1000ths
                long newValue = Convert.ToInt64(maximumThreshold * 1000); ;
                if (newValue < Convert.ToInt64(Defaults["DefaultMinimumThreshold"])) newValue = Convert.ToInt64(Defaults["DefaultMinimumThreshold"]);
                if (newValue > Convert.ToInt64(Defaults["DefaultMaximumThreshold"])) newValue = Convert.ToInt64(Defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = newValue;
                // Only setting the maximum enforces maximum ≥ minimum. Setting only the minimum
                // does not touch the stored maximum.
                if (sens.MaximumThreshold < sens.MinimumThreshold) sens.MaximumThreshold = sens.MinimumThreshold;
                ProfileConfigWasDirty = true;
            }
            if (Hysteresis != null)
            {
                if (Hysteresis < 0) Hysteresis = 0;
                if (Hysteresis > 5) Hysteresis = 5;
                //convert to 1000ths
                int newValue = Convert.ToInt32(Hysteresis * 1000);
                CurrentZeroToFiveAmpBase.SetHystLower(sens, newValue);
                ProfileConfigWasDirty = true;
            }
            if (averagingInterval != null)
            {
                if (averagingInterval < 1) averagingInterval = 1;
                else if (averagingInterval > 30) averagingInterval = 30;

                // Newer firmware stores the averaging interval in seconds and older firmware in
                // milliseconds. For example, 10 is stored as 10 or as 10000.
                if (new Version(sens.FirmwareVersion) >= new Version("14.26.17.10"))
                {
                    sens.Calibration3 = Convert.ToInt64(averagingInterval);
                }
                else
                {
                    sens.Calibration3 = Convert.ToInt64(averagingInterval * 1000.0);
                }
                ProfileConfig2WasDirty = true;
            }
            if (currentShiftAware != null)
            {
                // Negative shifts store 0. In-range values are stored ×1000, so 12 becomes 12000,
                // which GetCurrentShiftAware reads back as 12.
                if (currentShiftAware < 0) sens.Calibration4 = 0000;
                else if (currentShiftAware > 65535) sens.Calibration4 = 6553500;
                else sens.Calibration4 = Convert.ToInt64(currentShiftAware * 1000);
                ProfileConfig2WasDirty = true;
            }
            if (accumulate != null)
            {
                // A boxed bool converts to 1 for true and 0 for false, and that value goes into
                // the top byte of Hysteresis.
                CurrentZeroToFiveAmpBase.SetHystFourthByte(sens, Convert.ToByte(accumulate));
                ProfileConfigWasDirty = true;
            }

            #endregion GeneralConfigDirty

            #region GeneralConfig2Dirty
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                // Clamped to 0–10.
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                GeneralConfig2WasDirty = true;
            }
            #endregion GeneralConfig2Dirty

            // The flags are assigned, not ORed. A call that changes only profile settings
            // therefore clears a general-config flag set earlier.
            sens.GeneralConfigDirty = GeneralConfigWasDirty;
            sens.GeneralConfig2Dirty = GeneralConfig2WasDirty;
            sens.ProfileConfigDirty = ProfileConfigWasDirty;
            sens.ProfileConfig2Dirty = ProfileConfig2WasDirty;
        }

        #region Get/Set Methods

        #region Profile Config 1 Methods
        public static long GetMinimumThreshold(ISensor sensor)
        {
            // Integer division truncates, so a stored 2500 reads as 2, and the same applies to the
            // maximum.
            return sensor.MinimumThreshold / 1000;
        }
        public static long GetMaximumThreshold(ISensor sensor)
        {
            return sensor.MaximumThreshold / 1000;
        }
        public static long GetHysteresis(ISensor sensor)
        {
            // Reads only the low 16 bits, so the accumulate byte does not affect the result. For
            // example, 2500 reads as 2.
            return CurrentZeroToFiveAmpBase.GetHystLower(sensor) / 1000; ;
        }
        #endregion Profile Config 1 Methods
        #region Profile Config 2 Methods
        /// <summary>
        /// Stored as the 0-150 A meter stores it: milliseconds from older firmware and the legacy
        /// setter, seconds (such as the default 5) from newer firmware.
        /// </summary>
        public static long GetAveragingInterval(ISensor sensor)
        {
            return CurrentZeroToOneFiftyAmpBase.GetAveragingInterval(sensor);
        }
        public static long GetCurrentShiftAware(ISensor sensor)
        {
            // Reverses SensorEdit's ×1000 scaling with truncation.
            return sensor.Calibration4 / 1000;
        }
        public static long GetAccumulate(ISensor sensor)
        {
            return CurrentZeroToFiveAmpBase.GetHystFourthByte(sensor);
        }

        #region Set Methods
        /// <summary>
        /// Replaces bits 24–31 with the low byte of value and keeps bits 0–23. Any bits above 31
        /// are dropped by the mask.
        /// </summary>
        public static void SetHystFourthByte(ISensor sensor, short value)
        {
            //MM:NN:LL:OO
            //O is the high byte
            long mask = ((long)sensor.Hysteresis & 0x00FFFFFF);
            // For example, Hysteresis 0x00000FA0 with value 1 becomes 0x01000FA0.
            sensor.Hysteresis = mask | (((uint)(value & 0xFF)) << 24); ;
        }
        public static byte GetHystFourthByte(ISensor sensor)
        {
            return ((byte)((sensor.Hysteresis & 0xFF000000) >> 24));
        }
        /// <summary>
        /// Replaces bits 16–23 and keeps bits 0–15 and 24–31.
        /// </summary>
        public static void SetHystThirdByte(ISensor sensor, short value)
        {
            //MM:NN:LL:OO
            //N is the third high byte
            long mask = ((long)sensor.Hysteresis & 0xFF00FFFF);
            sensor.Hysteresis = mask | (((uint)(value & 0xFF)) << 16); ;
        }
        public static byte GetHystThirdByte(ISensor sensor)
        {
            return ((byte)((sensor.Hysteresis & 0x00FF0000) >> 16));
        }
        /// <summary>
        /// Keeps bits 16–31 and ORs value in unmasked, so value must fit in 16 bits. Callers here
        /// pass at most 5000.
        /// </summary>
        public static void SetHystLower(ISensor sensor, int value)
        {
            long mask = ((long)sensor.Hysteresis & 0xFFFF0000); ;
            sensor.Hysteresis = mask | (uint)value; ;
        }
        #endregion
        #region GetMethods
        /// <summary>
        /// Returns bits 0–15 only.
        /// </summary>
        public static int GetHystLower(ISensor sensor)
        {
            return ((int)(sensor.Hysteresis & 0x0000FFFF));
        }
        #endregion GetMethods
        #endregion Profile Config 2 Methods

        #region Expansion Config Methods
        #region Bit Shifts
        /// <summary>
        /// Keeps bits 0–15 of Calibration1 and puts value into bits 16–31. Value must fit in 16
        /// bits.
        /// </summary>
        public static void SetCalVal1Upper(ISensor sensor, int value)
        {
            long mask = ((long)sensor.Calibration1 & 0x0000FFFF);
            sensor.Calibration1 = mask | (uint)(value << 16);
        }
        public static int GetCalVal1Upper(ISensor sensor)
        {
            // There is no mask, so any bits above 31 are included in the result.
            int num = (int)(sensor.Calibration1 >> 16);
            return num;
        }
        public static void SetCalVal1Lower(ISensor sensor, int value)
        {
            // Keeps bits 16–31 and ORs value in unmasked, so value must fit in 16 bits.
            long mask = ((long)sensor.Calibration1 & 0xFFFF0000); ;
            sensor.Calibration1 = mask | (uint)value;
        }
        public static int GetCalVal1Lower(ISensor sensor)
        {
            int num = (int)(sensor.Calibration1 & 0x0000FFFF);
            return num;
        }

        /// <summary>
        /// Calibration3 also holds the averaging interval written by SensorEdit, so these byte
        /// writes change that value too.
        /// </summary>
        public static void SetCalVal3FourthByte(ISensor sensor, short value)
        {
            long mask = (int)(sensor.Calibration3 & 0x00FFFFFF);
            sensor.Calibration3 = mask | (uint)((value & 0xFF) << 24); ;
        }
        public static short GetCalVal3FourthByte(ISensor sensor)
        {
            // Returns bits 24–31.
            short value = (short)((sensor.Calibration3 & 0xFF000000) >> 24);
            return value;
        }
        public static void SetCalVal3ThirdByte(ISensor sensor, short value)
        {
            // Replaces bits 16–23 and keeps the other low 32 bits.
            long mask = (long)(sensor.Calibration3 & 0xFF00FFFF);
            sensor.Calibration3 = mask | (uint)((value & 0xFF) << 16); ;
        }
        public static short GetCalVal3ThirdByte(ISensor sensor)
        {
            short value = ((short)((sensor.Calibration3 & 0x00FF0000) >> 16));
            return value;
        }
        public static void SetCalVal3Lower(ISensor sensor, int value)
        {
            // Keeps bits 16–31 and ORs value in unmasked, like SetHystLower.
            long mask = (long)(sensor.Calibration3 & 0xFFFF0000); ;
            sensor.Calibration3 = mask | (uint)value; ;
        }
        public static int GetCalVal3Lower(ISensor sensor)
        {
            int value = ((int)(sensor.Calibration3 & 0x0000FFFF));
            return value;
        }
        #endregion Bit shifts
        #endregion Expansion Config Methods
        #endregion Get/Set Methods
    }
}
