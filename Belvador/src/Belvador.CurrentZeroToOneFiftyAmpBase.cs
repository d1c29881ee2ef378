/*
 * Decodes a current sensor's raw reading into amp-hour and current values, supplies default
 * settings that depend on platform and firmware, and writes clamped settings into a sensor object.
 * Most settings are stored on the sensor in hundredths of their user unit, and the retrievers
 * divide them back. The Hysteresis, Calibration1 and Calibration3 fields each pack several values
 * into bit ranges, which the byte setters and getters at the end read and write. SensorEdit reads
 * its threshold bounds from GetDefaults before applying edits, and assigns all four dirty flags at
 * the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador
{
    public class CurrentZeroToOneFiftyAmpBase : _ApplicationBase
    {
        #region Constants
        /// <summary>
        /// Fixed identifier exposed statically, so callers can read it without creating an
        /// instance.
        /// </summary>
        public static long BelvadorApplicationID { get { return 94; } }
        #endregion
        #region Properites
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        public double AmpHours { get; set; }
        public double AvgCurrent { get; set; }
        public double MaxCurrent { get; set; }
        public double MinCurrent { get; set; }
        /// <summary>
        /// Builds a new list on every read, in the order amp hours, average, maximum, minimum, with
        /// the label text paired to each value.
        /// </summary>
        public override List<Datum> Data
        {
            get 
            {
                return new List<Datum> { new Datum("Amp Hours", AmpHours), new Datum("Average Current", AvgCurrent),
                new Datum("Maximum Current", MaxCurrent), new Datum("Minimum Current", MinCurrent)};
            }
        }

        #endregion
        #region Static Helper Methods

        /// <summary>
        /// Reads a fixed layout: bytes 0-7 hold amp hours as an unsigned 64-bit count, and bytes
        /// 8-9, 10-11 and 12-13 hold average, maximum and minimum current as unsigned 16-bit
        /// counts. BitConverter uses the machine's byte order and throws if rawData is shorter than
        /// 14 bytes. Each count is in hundredths, so a raw average of 1234 becomes 12.34.
        /// </summary>
        public static CurrentZeroToOneFiftyAmpBase Create(int state, byte[] rawData)
        {
            CurrentZeroToOneFiftyAmpBase appBase = new CurrentZeroToOneFiftyAmpBase();
            appBase.AmpHours = Convert.ToDouble(BitConverter.ToUInt64(rawData, 0)) / 100;
            appBase.AvgCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 100;
            appBase.MaxCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 10)) / 100;
            appBase.MinCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 12)) / 100;
            return appBase;
        }       

        /// <summary>
        /// Starts from the shared base defaults and overwrites the keys this sensor needs. A null
        /// platform throws at the ToUpper call.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            //Hysterisis bytes mean differnet things in different firmware
            defaults["DefaultHysteresis"] = 1966080L;
            // The minimum and maximum threshold defaults are in hundredths of an amp, and
            // SensorEdit clamps both thresholds to this range.
            defaults["DefaultMinimumThreshold"] = 0L;
            defaults["DefaultMaximumThreshold"] = 15000L;  //150 Amps
            // The platform match ignores case, so "gen2" and "GEN2" both select this branch.
            if (platform.ToUpper().Contains("GEN2"))
            {
                defaults["DefaultHysteresis"] = 3604480L;
                defaults["DefaultCalibration1"] = 769274L;
                defaults["DefaultCalibration2"] = 196758L;     //Bucket size = 3 (3Amp hours); Current Shift = 3
                if (version >= new Version("14.26.17.10"))
                    defaults["DefaultCalibration3"] = 5L; //avg interval = 5 sec 
                else
                    defaults["DefaultCalibration3"] = 5000L; //avg interval = 5 sec 
                defaults["DefaultCalibration4"] = 0L;
            }
            else
            {
                defaults["DefaultCalibration1"] = 1120L;
                defaults["DefaultCalibration2"] = 150L;     //Bucket size = 0; Current Shift = 3
                defaults["DefaultCalibration3"] = 5000L;     //avg interval = 5 sec 
                defaults["DefaultCalibration4"] = 0L;
            }
            return defaults;
        }
        #endregion
        #region Supporting Methods

        /// <summary>
        /// For acc equal to 3, builds a 10-byte frame: byte 0 is 0x74, bytes 1-4 are the sensor ID,
        /// byte 5 is acc, and bytes 6-7 and 8-9 hold the old and new values as unsigned 16-bit
        /// numbers. Any other acc gives the 6-byte prefix alone. Convert throws OverflowException
        /// if acc is outside 0-255, or if oldVal or newVal is outside 0-65535.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int acc, int oldVal, int newVal)
        {
            if (acc == 3) //1st calibration
            {
                int frameLength = 10;
                byte[] outputFrame = new byte[frameLength];
                outputFrame[0] = 0x74;
                // Only the first four bytes of the eight-byte long are copied. On a little-endian
                // machine these are the low-order bytes of the ID.
                Array.Copy(BitConverter.GetBytes(sensorID), 0, outputFrame, 1, 4);
                outputFrame[5] = Convert.ToByte(acc);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(oldVal)), 0, outputFrame, 6, 2);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(newVal)), 0, outputFrame, 8, 2);
                return outputFrame;
            }
            else //2nd and 3rd calibration - omits new & old cal values
            {
                int frameLength = 6;
                byte[] outputFrame = new byte[frameLength];
                outputFrame[0] = 0x74;
                Array.Copy(BitConverter.GetBytes(sensorID), 0, outputFrame, 1, 4);
                outputFrame[5] = Convert.ToByte(acc);
                return outputFrame;
            }
        }
       
        /// <summary>
        /// Sets the heartbeat without clamping it. The active-state interval is then lowered so it
        /// never exceeds the report interval. Passing false for sendSensorUpdate clears a pending
        /// general-config flag.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens,
            double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// The active-state interval is capped at the heartbeat, and the transmit link count is
        /// clamped to 0-250.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens,
            double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Recovery is clamped to 0-10.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens,
            int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Hysteresis is taken in whole amps, 0-5, and stored as hundredths in the low 16 bits. The
        /// thresholds are clamped to 0-120 A and 0-225 A in hundredths, which differs from the
        /// GetDefaults range that SensorEdit uses. The accumulate flag goes into the top byte of
        /// the same Hysteresis field.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens,
            int measurementsPerTransmission, bool accumulate, int hysteresis, double minimumThreshold,
            double maximumThreshold, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            if (hysteresis < 0)
                SetHystLower(sens, 0);
            else if (hysteresis > 5)
                SetHystLower(sens, 500);
            else
                SetHystLower(sens, hysteresis * 100);
            if (minimumThreshold < 0.0)
                sens.MinimumThreshold = 0;
            else if (minimumThreshold > 120.0)
                sens.MinimumThreshold = 12000;
            else
                sens.MinimumThreshold = (long)(minimumThreshold * 100);

            if (maximumThreshold < 0.0)
                sens.MaximumThreshold = 0;
            else if (maximumThreshold > 225.0)
                sens.MaximumThreshold = 22500;
            else
                sens.MaximumThreshold = (long)(maximumThreshold * 100);

            short firstHystByte = accumulate ? (short)1 : (short)0;
            SetHystFourthByte(sens, firstHystByte);
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// The averaging interval (1-30) is always stored multiplied by 1000, whatever the firmware
        /// version. The current shift is stored as hundredths.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int avgInterval, 
            int currentShift, bool sendSensorUpdate)
        {
            if(avgInterval<1)
                sens.Calibration3 = 1000;
            else if(avgInterval>30)
                sens.Calibration3 = 30000;
            else
                sens.Calibration3 = avgInterval * 1000;

            if (currentShift < 0)
                sens.Calibration4 = 0;
            else if (currentShift > 65535)
                sens.Calibration4 = 65535 * 100;
            else
                sens.Calibration4 = currentShift * 100;
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Each null argument leaves its setting unchanged. Non-null values are clamped, scaled and
        /// written, and the config block they belong to is flagged. A FirmwareVersion string that
        /// Version cannot parse throws before any change is made.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat,
                int? assessmentsPerHeartBeat, double? minimumThreshold, 
                double? maximumThreshold, double? Hysteresis, 
                int? averagingInterval, int? currentShiftAware, 
                bool? accumulate, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> o1 = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;

            #region General Config 1      
            if (heartBeat != null)
            {
                // Clamps the heartbeat to 0.017-720. When an aware heartbeat is also given, that
                // value is lowered to the heartbeat. Otherwise the stored active-state interval is
                // lowered instead.
                if (heartBeat < .017)
                    heartBeat = .017;
                if (heartBeat > 720.0)
                    heartBeat = 720.0;
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    // heartBeat is non-null inside this block, so the default fallback is not
                    // reached.
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < .017)
                    awareStateHeartBeat = .017;
                if (awareStateHeartBeat > 720.0)
                    awareStateHeartBeat = 720.0;
                // Caps the aware heartbeat at the new heartbeat if one was passed, or else at the
                // stored report interval. For example, heartbeat 10 with aware 30 gives an
                // active-state interval of 10.
                if (heartBeat != null)
                {
                    if (awareStateHeartBeat > heartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalConfigDirty = true;
            }

            #endregion
            #region Profile Config 1
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                // assessmentsPerHeartBeat is non-null here, so the default lookup is not reached.
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? 
                    Convert.ToInt32(o1["DefaultMeasurementsPerTransmission"]);

                profileConfigDirty = true;
            }
            // Converts amps to hundredths, rounding to nearest, and clamps to the default range.
            // For example, 42.5 becomes 4250, and 200 becomes 15000.
            if (minimumThreshold != null)
            {
                long minTemp = Convert.ToInt64(minimumThreshold * 100);
                if (minTemp < Convert.ToInt64(o1["DefaultMinimumThreshold"]))
                    minTemp = Convert.ToInt64(o1["DefaultMinimumThreshold"]);
                if (minTemp > Convert.ToInt64(o1["DefaultMaximumThreshold"]))
                    minTemp = Convert.ToInt64(o1["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = minTemp;
                profileConfigDirty = true;
            }
            if (maximumThreshold != null)
            {
                long maxTemp = Convert.ToInt64(maximumThreshold * 100);
                if (maxTemp < Convert.ToInt64(o1["DefaultMinimumThreshold"]))
                    maxTemp = Convert.ToInt64(o1["DefaultMinimumThreshold"]);
                if (maxTemp > Convert.ToInt64(o1["DefaultMaximumThreshold"]))
                    maxTemp = Convert.ToInt64(o1["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = maxTemp;
                // Runs after the minimum block, so it compares against a minimum set in the same
                // call.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileConfigDirty = true;
            }
            if (Hysteresis != null)
            {
                if (Hysteresis < 0.0)
                    Hysteresis = 0.0;
                if (Hysteresis > 5)
                    Hysteresis = 5;
                // The clamp to 0-5 keeps the value within 0-500, which fits the 16-bit field. For
                // example, 2.5 becomes 250. The upper 16 bits, including the accumulate byte, are
                // kept.
                int hystTemp = Convert.ToInt32(Hysteresis * 100);

                SetHystLower(sens, hystTemp);
                profileConfigDirty = true;
            }
            #endregion
            #region Profile Config 2
            if (averagingInterval != null)
            {
                if (averagingInterval < 1)
                    averagingInterval = 1;
                else if (averagingInterval > 30)
                    averagingInterval = 30;
                if (new Version(sens.FirmwareVersion) >=  new Version("14.26.17.10"))
                    sens.Calibration3 = Convert.ToInt64(averagingInterval);
                else
                    sens.Calibration3 = Convert.ToInt64(averagingInterval * 1000);
                profileConfig2Dirty = true;
            }
            // Stored as hundredths, so the upper clamp gives 6553500.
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
            #endregion
            #region General Config 2

            // Convert.ToByte gives 1 for true and 0 for false. Because the flag lives in the
            // Hysteresis field, this marks the profile block dirty rather than the general config
            // 2 block.
            if (accumulate != null)
            {
                SetHystFourthByte(sens, Convert.ToByte(accumulate));
                profileConfigDirty = true;
            }
            // The failed-transmission count is clamped to 0-10 and stored as Recovery.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                generalConfig2Dirty = true;
            }

            #endregion
            // All four flags are assigned unconditionally, so a block left untouched by this call
            // has its flag set to false even if it was pending before.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }
        #endregion
        #region Retrievers
        /// <summary>
        /// Integer division drops the fraction, so a stored 4250 returns 42.
        /// </summary>
        public static long GetMinimumThreshold(BaseApplication.ISensor sensor)
        {
            return sensor.MinimumThreshold / 100;
        }
        public static long GetMaximumThreshold(BaseApplication.ISensor sensor)
        {
            return sensor.MaximumThreshold / 100;
        }
        public static long GetHysteresis(BaseApplication.ISensor sensor)
        {
            // Reads only the low 16 bits, so the accumulate byte does not affect the result. For
            // example, a stored 250 returns 2.
            return GetHystLower(sensor) / 100;
        }
        public static long GetAveragingInterval(BaseApplication.ISensor sensor)
        {
            // A value of 1000 or more is treated as milliseconds: 5000 returns 5, while a stored 5
            // returns 5 directly. SensorEdit writes 1-30 for newer firmware and 1000-30000 for
            // older firmware, so the two ranges do not overlap.
            if (sensor.Calibration3 >= 1000)
                return sensor.Calibration3 / 1000; //Older Sensor Firmware
            else
                return sensor.Calibration3; //Newer Sensor Firmware
        }

        public static long GetCurrentShiftAware(BaseApplication.ISensor sensor)
        {
            return sensor.Calibration4 / 100;
        }

        /// <summary>
        /// Returns the top byte of Hysteresis, which SensorEdit sets to 1 or 0.
        /// </summary>
        public static long GetAccumulate(BaseApplication.ISensor sensor)
        {
            return GetHystFourthByte(sensor);
        }


        #endregion

        #region Byte Setters

        /// <summary>
        /// Keeps the low 24 bits and places the low 8 bits of value in bits 24-31. For example,
        /// Hysteresis 250 with value 1 becomes 16777466. The result is a non-negative long within
        /// 32 bits.
        /// </summary>
        public static void SetHystFourthByte(BaseApplication.ISensor sensor, short value)
        {
            long tempValue = ((uint)sensor.Hysteresis) & 0x00FFFFFF;
            sensor.Hysteresis = tempValue | (uint)((value & (short)0xFF) << 24);
        }

        public static byte GetHystFourthByte(BaseApplication.ISensor sensor)
        {
            return (byte)(((uint)sensor.Hysteresis & (uint)0xFF000000) >> 24);
        }

        /// <summary>
        /// Same pattern as the fourth-byte setter, writing bits 16-23 and keeping the other bits.
        /// </summary>
        public static void SetHystThirdByte(BaseApplication.ISensor sensor, short value)
        {
            long tempValue = ((uint)sensor.Hysteresis) & 0xFF00FFFF;
            sensor.Hysteresis = tempValue | (uint)((value & (short)0xFF) << 16);
        }

        public static byte GetHystThirdByte(BaseApplication.ISensor sensor)
        {
            return (byte)(((uint)sensor.Hysteresis & (uint)0x00FF0000) >> 16);
        }

        /// <summary>
        /// Clears the low 16 bits and ORs value in without masking it, so value must fit in 16 bits
        /// or it alters the upper bytes.
        /// </summary>
        public static void SetHystLower(BaseApplication.ISensor sensor, int value)
        {
            long tempValue = ((uint)sensor.Hysteresis) & 0xFFFF0000;
            sensor.Hysteresis = tempValue | (uint)value;
        }

        public static int GetHystLower(BaseApplication.ISensor sensor)
        {
            return (int)((uint)sensor.Hysteresis & (uint)0x0000FFFF);
        }

        /// <summary>
        /// Keeps the low 16 bits of Calibration1 and places value in the upper 16 bits.
        /// </summary>
        public static void SetCalVal1Upper(BaseApplication.ISensor sensor, int value)
        {
            long tempValue = ((uint)sensor.Calibration1) & 0x0000FFFF;
            sensor.Calibration1 = tempValue | (uint)(value << 16);
        }

        public static int GetCalVal1Upper(BaseApplication.ISensor sensor)
        {
            // Shifts the whole long without a mask, so any bits above 32 also appear in the
            // result.
            int result = (int)(sensor.Calibration1 >> 16);
            return result;
        }

        /// <summary>
        /// Clears the low 16 bits of Calibration1 and ORs value in, so value must fit in 16 bits.
        /// </summary>
        public static void SetCalVal1Lower(BaseApplication.ISensor sensor, int value)
        {
            long tempValue = ((uint)sensor.Calibration1) & 0xFFFF0000;
            sensor.Calibration1 = tempValue | (uint)value;
        }

        public static int GetCalVal1Lower(BaseApplication.ISensor sensor)
        {
            int result = (int)((uint)sensor.Calibration1 & (uint)0x0000FFFF);
            return result;
        }

        /// <summary>
        /// These Calibration3 accessors use the same masks as the Hysteresis ones. SensorEdit also
        /// writes Calibration3 as one whole number for the averaging interval, which replaces these
        /// fields.
        /// </summary>
        public static void SetCalVal3FourthByte(BaseApplication.ISensor sensor, short value)
        {
            long tempValue = ((uint)sensor.Calibration3) & 0x00FFFFFF;
            sensor.Calibration3 = tempValue | (uint)((value & (short)0xFF) << 24);
        }

        public static short GetCalVal3FourthByte(BaseApplication.ISensor sensor)
        {
            return (short)(((uint)sensor.Calibration3 & (uint)0xFF000000) >> 24);
        }

        public static void SetCalVal3ThirdByte(BaseApplication.ISensor sensor, short value)
        {
            long tempValue = ((uint)sensor.Calibration3) & 0xFF00FFFF;
            sensor.Calibration3 = tempValue | (uint)((value & (short)0xFF) << 16);
        }

        public static short GetCalVal3ThirdByte(BaseApplication.ISensor sensor)
        {
            return (short)(((uint)sensor.Calibration3 & (uint)0x00FF0000) >> 16);
        }

        public static void SetCalVal3Lower(BaseApplication.ISensor sensor, int value)
        {
            long tempValue = ((uint)sensor.Calibration3) & 0xFFFF0000;
            sensor.Calibration3 = tempValue | (uint)value;
        }

        public static int GetCalVal3Lower(BaseApplication.ISensor sensor)
        {
            return (int)((uint)sensor.Calibration3 & (uint)0x0000FFFF);
        }
        #endregion
    }
}
