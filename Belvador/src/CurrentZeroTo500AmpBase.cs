/*
 * Decodes interval readings from a current meter with a 0–500 A range and builds the settings and
 * calibration frames it is sent. Create turns a raw byte payload into four scaled values, which
 * Data then exposes as named datums. SensorEdit, and the older Update methods it replaces, clamp
 * user input, scale it into the sensor's stored integer units and raise dirty flags for the
 * configuration groups that changed. The Get methods reverse that scaling. The byte helpers pack
 * several small fields into the shared Hysteresis, Calibration1 and Calibration3 values without
 * disturbing the others.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class CurrentZeroTo500AmpBase : _ApplicationBase
    {
        /// <summary>
        /// The `new` modifier hides the base type's static members of the same name, so lookups
        /// made through this type see ID 120 and an interval profile.
        /// </summary>
        public static new long BelvadorApplicationID { get { return 120; } }
        public static new eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        /// <summary>
        /// Each reading property holds a value already divided by 100 in Create, so the amp-hour
        /// and current figures carry two decimal places.
        /// </summary>
        public double AmpHours { get; set; }
        public double AvgCurrent { get; set; }
        public double MaxCurrent { get; set; }
        public double MinCurrent { get; set; }

        public override List<Datum> Data
        {
            get
            {
                List<Datum> data = new List<Datum>();

                // Consumers get the four readings in this fixed order.
                data.Add(new Datum("Amp Hours", this.AmpHours));
                data.Add(new Datum("Average Current", this.AvgCurrent));
                data.Add(new Datum("Maximum Current", this.MaxCurrent));
                data.Add(new Datum("Minimum Current", this.MinCurrent));

                return data;
            }
        }

        /// <summary>
        /// Expects at least 14 bytes in the machine's byte order: a UInt64 at offset 0 and three
        /// UInt16 values at offsets 8, 10 and 12, all in hundredths. A shorter array makes
        /// BitConverter throw. For example, a UInt16 of 10000 at offset 8 gives an AvgCurrent of
        /// 100.00.
        /// </summary>
        public static CurrentZeroTo500AmpBase Create(int state, byte[] rawData)
        {
            CurrentZeroTo500AmpBase msg = new CurrentZeroTo500AmpBase();

            msg.AmpHours = Convert.ToDouble(BitConverter.ToUInt64(rawData, 0)) / 100.0;
            msg.AvgCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 100.0;
            msg.MaxCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 10)) / 100.0;
            msg.MinCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 12)) / 100.0;

            return msg;
        }
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the base defaults and overrides only this meter's keys. Thresholds are
            // in hundredths of an amp, so 50000 is the 500 A ceiling that SensorEdit clamps to.
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            

            defaults["DefaultHysteresis"] = 9502720L;
            defaults["DefaultMinimumThreshold"] = 0L;
            defaults["DefaultMaximumThreshold"] = 50000L;
            defaults["DefaultCalibration1"] = 795955L;
            defaults["DefaultCalibration2"] = 197108L;
            // Newer firmware stores the averaging interval in seconds and older firmware in
            // milliseconds, so both defaults mean five seconds.
            if (version >= new Version("14.26.17.6"))
            {
                defaults["DefaultCalibration3"] = 5L;
            }
            else
            {
                defaults["DefaultCalibration3"] = 5000L;
            }
            defaults["DefaultCalibration4"] = 0L;


            return defaults;
        }

        /// <summary>
        /// Frame layout: byte 0 is the command byte, bytes 1–4 hold the first four bytes of the
        /// sensor ID, and byte 5 holds acc. Only when acc is 3 are the old and new values appended
        /// as UInt16s at offsets 6 and 8. Convert throws OverflowException if acc is outside 0–255
        /// or if either value is outside 0–65535.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int acc, int oldVal, int newVal)
        {
            if (acc == 3)
            {
                int len = 10;
                Byte[] frame = new Byte[len];
                frame[0] = 116;

                // BitConverter yields eight bytes for a long, and only the first four are copied.
                // On a little-endian machine these are the low-order bytes.
                Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);

                frame[5] = Convert.ToByte(acc);

                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(oldVal)), 0, frame, 6, 2);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(newVal)), 0, frame, 8, 2);

                return frame;
            }
            else
            {
                int len = 6;
                Byte[] frame = new Byte[len];
                frame[0] = 116;

                Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);

                frame[5] = Convert.ToByte(acc);

                return frame;
            }
        }
        

        /// <summary>
        /// Keeps the aware interval no longer than the heartbeat. Assigning sendSensorUpdate
        /// directly means passing false clears a pending general-config flag.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Link-mode transmit interval is limited to 0–250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery count is limited to 0–10.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, bool accumulate, int hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
        {
            // Hysteresis is given in whole amps and capped at 5 before being stored in hundredths.
            // For example, 3 becomes 300 in the low 16 bits of Hysteresis.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            if (hysteresis < 0)
                SetHystLower(sens, 0);
            else if (hysteresis > 5)
                SetHystLower(sens, 500);
            else
                SetHystLower(sens, hysteresis * 100);

            // This setter limits the minimum to 120 A and the maximum to 225 A. Both are stored in
            // hundredths, so 50.5 becomes 5050.
            if (minimumThreshold < 0)
                sens.MinimumThreshold = 0;
            else if (minimumThreshold > 120)
                sens.MinimumThreshold = 12000;
            else
                sens.MinimumThreshold = (long)(minimumThreshold * 100);

            if (maximumThreshold < 0)
                sens.MaximumThreshold = 0;
            else if (maximumThreshold > 225)
                sens.MaximumThreshold = 22500;
            else
                sens.MaximumThreshold = (long)(maximumThreshold * 100);

            // The accumulate flag is stored as 1 or 0 in the top byte of Hysteresis, beside the
            // hysteresis value in the low 16 bits.
            short accumulateFlag = (accumulate ? Convert.ToInt16(1) : Convert.ToInt16(0));
            SetHystFourthByte(sens, accumulateFlag);
            

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int avgInterval, int currentShift, bool sendSensorUpdate)
        {
            // Averaging interval is clamped to 1–30 seconds and always stored in milliseconds
            // here, whatever the firmware version.
            if (avgInterval < 1)
                sens.Calibration3 = 1000;
            else if (avgInterval > 30)
                sens.Calibration3 = 30000;
            else
                sens.Calibration3 = avgInterval * 1000;

            // Current shift is clamped to 0–65535 before being scaled to hundredths, so the
            // largest stored value is 6553500.
            if (currentShift < 0)
                sens.Calibration4 = 0;
            else if (currentShift > 65535)
                sens.Calibration4 = 65535 * 100;
            else
                sens.Calibration4 = currentShift * 100;

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// A null argument leaves that setting unchanged. Defaults are read for the sensor's own
        /// firmware version and generation so that the threshold limits match the device.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? averagingInterval, int? currentShiftAware, bool? accumulate, int? failedTransmissionsBeforeLinkMode) {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Each flag marks one configuration group. All four are written to the sensor at the
            // end, so a group this call does not touch ends up false even if it was dirty before.
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
            if (heartBeat != null)
            {
                // Heartbeats are in minutes, clamped to 0.017–720. A new heartbeat pulls the aware
                // interval down to it so the aware interval never exceeds the heartbeat.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                else if (heartBeat > 720)
                    heartBeat = 720;

                if (awareStateHeartBeat == null)
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                }
                else if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;

                sens.ReportInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                generalConfigDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                else if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                // With no new heartbeat, the aware interval is checked against the sensor's
                // current heartbeat. For example, an aware value of 30 on a sensor reporting every
                // 10 is stored as 10.
                if (heartBeat == null)
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;

                sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);
                generalConfigDirty = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // Assessments per heartbeat are limited to 1–250.
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                else if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                
                sens.MeasurementsPerTransmission = (int)(assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]));
                profileConfigDirty = true;
            }

            if (minimumThreshold != null) 
            {
                // Amps become hundredths, rounded by Convert, and are clamped to the default range
                // of 0 to 50000. For example, 125.5 A becomes 12550.
                long minimum = Convert.ToInt64(minimumThreshold * 100);
                if (minimum < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    minimum = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (minimum > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    minimum = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MinimumThreshold = minimum; 
                profileConfigDirty = true;
            }

            if (maximumThreshold != null)
            {
                long maximum = Convert.ToInt64(maximumThreshold * 100);
                if (maximum < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    maximum = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (maximum > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    maximum = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MaximumThreshold = maximum;
                profileConfigDirty = true;

                // This check runs only when a maximum is supplied. It places an inverted maximum
                // 1.00 A (100 hundredths) above the minimum.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold + 100;

            }

            if (Hysteresis != null)
            {
                // The cap is a quarter of the threshold span and uses the thresholds already
                // updated earlier in this call, so the order of these blocks matters. For example,
                // thresholds of 0 and 100 A allow at most 25 A, stored as 2500.
                double maximumHysteresis = ((double)sens.MaximumThreshold / 100.0 - (double)sens.MinimumThreshold / 100.0) * .25;
                if (Hysteresis < 0)
                    Hysteresis = 0;
                if (Hysteresis > maximumHysteresis)
                    Hysteresis = maximumHysteresis;

                int hysValue = Convert.ToInt32(Hysteresis * 100);

                SetHystLower(sens, hysValue);
                profileConfigDirty = true;
            }

            if (averagingInterval != null)
            {
                if (averagingInterval < 1)
                    averagingInterval = 1;
                else if (averagingInterval > 30)
                    averagingInterval = 30;

                // Newer firmware takes the interval in seconds and older firmware in milliseconds.
                // The version string is parsed again here, and Version throws on a malformed
                // string.
                if (new Version(sens.FirmwareVersion) >= new Version("14.26.17.6"))
                {
                    sens.Calibration3 = Convert.ToInt64(averagingInterval);
                }
                else
                {
                    sens.Calibration3 = Convert.ToInt64(averagingInterval * 1000);
                }
                profileConfig2Dirty = true;
            }

            if (currentShiftAware != null)
            {
                if (currentShiftAware < 0)
                    sens.Calibration4 = 0;
                else if (currentShiftAware > 65535)
                    sens.Calibration4 = 65535 * 100;
                else
                    sens.Calibration4 = Convert.ToInt64(currentShiftAware * 100);

                profileConfig2Dirty = true;
            }

            if (accumulate != null)
            {
                // Convert.ToByte turns true into 1 and false into 0, which then fills the top byte
                // of Hysteresis.
                SetHystFourthByte(sens, Convert.ToByte(accumulate));
                profileConfigDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Failed transmissions before link mode are limited to 0–10.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = (int)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
                generalConfig2Dirty = true;
            }

            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

        public static long GetMinimumThreshold(BaseApplication.ISensor sensor)
        {
            // Integer division drops the fraction, so a stored 12550 reads back as 125 A.
            return sensor.MinimumThreshold / 100;
        }

        public static long GetMaximumThreshold(BaseApplication.ISensor sensor)
        {
            return sensor.MaximumThreshold / 100;
        }

        public static long GetHysteresis(BaseApplication.ISensor sensor)
        {
            // Reads the low 16 bits and truncates them to whole amps. For example, 2550 gives 25.
            return (GetHystLower(sensor) / 100);
        }

        public static long GetAveragingInterval(BaseApplication.ISensor sensor)
        {
            // Stored as the 0-150 A meter stores it: milliseconds from older firmware and the legacy
            // setter, seconds from newer firmware.
            return CurrentZeroToOneFiftyAmpBase.GetAveragingInterval(sensor);
        }

        public static long GetCurrentShiftAware(BaseApplication.ISensor sensor)
        {
            // Reverses the ×100 scaling with truncation.
            return sensor.Calibration4 / 100;
        }

        public static long GetAccumulate(BaseApplication.ISensor sensor)
        {
            // Returns 1 or 0 as set by SensorEdit or the legacy profile setter.
            return GetHystFourthByte(sensor);
        }

        public static void SetHystFourthByte(BaseApplication.ISensor sensor, Int16 value)
        {
            // Keeps bits 0–23 of the 32-bit value and replaces bits 24–31 with the low byte of
            // value.
            long orig = (uint)sensor.Hysteresis & 0x00FFFFFF;
            sensor.Hysteresis = (orig | (uint)((value & 0xFF) << 24));
        }

        public static byte GetHystFourthByte(BaseApplication.ISensor sensor)
        {
            return Convert.ToByte((sensor.Hysteresis & 0xFF000000) >> 24);
        }

        public static void SetHystThirdByte(BaseApplication.ISensor sensor, Int16 value)
        {
            // Keeps every byte except bits 16–23, which receive the low byte of value.
            long orig = (uint)sensor.Hysteresis & 0xFF00FFFF;
            sensor.Hysteresis = (orig | (uint)((value & 0xFF) << 16));
        }

        public static byte GetHystThirdByte(BaseApplication.ISensor sensor)
        {
            return Convert.ToByte((sensor.Hysteresis & 0x00FF0000) >> 16);
        }

        public static void SetHystLower(BaseApplication.ISensor sensor, int value)
        {
            // The upper 16 bits are kept, but value is OR-ed in unmasked. Callers must keep it
            // within 0–65535 so it does not spill into the third or fourth byte.
            long orig = (uint)sensor.Hysteresis & 0xFFFF0000;
            sensor.Hysteresis = (orig | (uint)(value));
        }

        public static int GetHystLower(BaseApplication.ISensor sensor)
        {
            return Convert.ToInt32(sensor.Hysteresis & 0x0000FFFF);
        }

        public static void SetCalVal1Upper(BaseApplication.ISensor sensor, int value)
        {
            // Keeps the low 16 bits of Calibration1 and shifts value into the upper half. The
            // shift is done in int, so bits above 15 in value are lost.
            long orig = (uint)sensor.Calibration1 & 0x0000FFFF;
            sensor.Calibration1 = (orig | (uint)(value << 16));
        }

        public static int GetCalVal1Upper(BaseApplication.ISensor sensor)
        {
            // Any bits above 31 in Calibration1 would also be included in this shift.
            int ret = Convert.ToInt32(sensor.Calibration1 >> 16);
            return ret;
        }

        public static void SetCalVal1Lower(BaseApplication.ISensor sensor, int value)
        {
            // As with the hysteresis field, value must stay within 0–65535 so that it does not
            // overwrite the upper half.
            long orig = (uint)sensor.Calibration1 & 0xFFFF0000;
            sensor.Calibration1 = (orig | (uint)(value));
        }

        public static int GetCalVal1Lower(BaseApplication.ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.Calibration1 & 0x0000FFFF);
            return ret;
        }

        public static void SetCalVal3FourthByte(BaseApplication.ISensor sensor, Int16 value)
        {
            // Same byte packing as the hysteresis helpers, applied to Calibration3.
            long orig = (uint)sensor.Calibration3 & 0x00FFFFFF;
            sensor.Calibration3 = (orig | (uint)((value & 0xFF) << 24));
        }

        public static Int16 GetCalVal3FourthByte(BaseApplication.ISensor sensor)
        {
            return Convert.ToInt16((sensor.Calibration3 & 0xFF000000) >> 24);
        }

        public static void SetCalVal3ThirdByte(BaseApplication.ISensor sensor, Int16 value)
        {
            long orig = (uint)sensor.Calibration3 & 0xFF00FFFF;
            sensor.Calibration3 = (orig | (uint)((value & 0xFF) << 16));
        }

        public static Int16 GetCalVal3ThirdByte(BaseApplication.ISensor sensor)
        {
            return Convert.ToInt16((sensor.Calibration3 & 0x00FF0000) >> 16);
        }

        public static void SetCalVal3Lower(BaseApplication.ISensor sensor, int value)
        {
            // Replaces the low 16 bits. This is only valid while value fits in 16 bits.
            long orig = (uint)sensor.Calibration3 & 0xFFFF0000;
            sensor.Calibration3 = (orig | (uint)(value));
        }

        public static int GetCalVal3Lower(BaseApplication.ISensor sensor)
        {
            // Masks Calibration3 down to its low 16 bits, leaving out the third and fourth bytes.
            return Convert.ToInt32(sensor.Calibration3 & 0x0000FFFF);
        }
    }
}
