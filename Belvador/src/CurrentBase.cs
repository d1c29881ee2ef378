/*
 * Decodes and configures a current-measuring sensor application. Create turns an 8-byte payload
 * into four scaled readings, and Data exposes them as labelled Datum entries. GetDefaults lays
 * this application's threshold and calibration defaults over the base set. The Update and
 * SensorEdit methods clamp user settings, scale them to integer hundredths or thousandths, write
 * them onto a sensor and set the per-group dirty flags that mark which configuration blocks
 * changed. Several settings share one long field split into a lower and an upper 16-bit half, so
 * the Set/Get helpers at the end change one half without disturbing the other.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    public class CurrentBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 89; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double AmpHours { get; set; }
        public double AvgCurrent { get; set; }
        public double MaxCurrent { get; set; }
        public double MinCurrent { get; set; }

        /// <summary>
        /// A new list is built on each read in a fixed order, so callers always see the current
        /// property values.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                   new Datum("Amp Hours", AmpHours),
                    new Datum("Average Current" ,AvgCurrent),
                    new Datum("Maximum Current" ,MaxCurrent),
                    new Datum("Minimum Current" ,MinCurrent)
                };
            }
        }

        public static CurrentBase Create(int state, byte[] rawData)
        {
            CurrentBase msg = new CurrentBase();
             // Each reading is an unsigned 16-bit value read in the machine's byte order from
             // consecutive two-byte slots at offsets 0, 2, 4 and 6, then divided by 100, so a raw
             // 1234 becomes 12.34. A rawData shorter than 8 bytes makes BitConverter throw before
             // any message is returned.
             msg.AmpHours =Convert.ToDouble(BitConverter.ToUInt16(rawData, 0))/100;
            msg.AvgCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2)) / 100;
            msg.MaxCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 4)) / 100;
           msg.MinCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 6)) / 100;

            return msg;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the base defaults and overwrites only these keys. The threshold defaults
            // are in hundredths, the same scale SensorEdit uses, so the 20000 maximum caps a
            // threshold input of 200.00.
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
            dict["DefaultHysteresis"] = 0L;
            dict["DefaultMinimumThreshold"] = 0L;
            dict["DefaultMaximumThreshold"] = 20000L;

            dict["DefaultCalibration1"] = 121438220L;
            dict["DefaultCalibration2"] = 131072040L;
            dict["DefaultCalibration3"] = 5000L;
            dict["DefaultCalibration4"] = 0L;
            return dict;
        }

        public static byte[] CalibrateFrame(long sensorID, int temp, int acc)
        {
            // Frame layout: byte 0 is the fixed value 0x74, bytes 1-4 are the first four bytes of
            // sensorID's 8-byte BitConverter form, byte 5 is acc, and bytes 6-7 are temp as a
            // 16-bit integer.
            int sigSize = 8;
            byte[] sig = new byte[sigSize];
            sig[0] = 0x74;

            Array.Copy(BitConverter.GetBytes(sensorID), 0, sig, 1, 4);
            // Convert.ToByte throws OverflowException when acc is outside 0-255, and
            // Convert.ToInt16 throws when temp is outside the Int16 range, so no frame is returned
            // for such input.
            sig[5] = System.Convert.ToByte(acc);
            Array.Copy(BitConverter.GetBytes(System.Convert.ToInt16(temp)), 0, sig, 6, 2);
            return sig;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Keeps ActiveStateInterval no longer than ReportInterval by pulling the active
            // interval down when the new heartbeat is shorter. A longer heartbeat leaves it
            // unchanged.
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            // The flag is assigned, not OR-ed, so passing false clears an already pending
            // general-config update.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;
            // Both intervals are taken as given except that the active interval is capped at the
            // heartbeat. No range clamp is applied here, unlike SensorEdit's 0.017-720.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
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
            // Recovery is clamped to 0-10, the same range SensorEdit applies to
            // failedTransmissionsBeforeLinkMode.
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
            // MeasurementsPerTransmission is stored here without any clamp.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            // Hysteresis goes only into the lower 16 bits through SetHystLower, so the upper half
            // set by UpdateSensorCalibration survives. Inputs are clamped to 0-5 and scaled by
            // 100, so 3 gives 300.
            if (hysteresis < 0)
                SetHystLower(sens, 0);
            else if (hysteresis > 5)
                SetHystLower(sens, 500);
            else
                SetHystLower(sens, hysteresis * 100);

            // Scaled to hundredths before the cast, so 12.7 becomes 1270.
            if (minimumThreshold < 0)
                sens.MinimumThreshold = 0;
            else if (minimumThreshold > 120)
                sens.MinimumThreshold = 12000;
            else
                sens.MinimumThreshold = (long)(minimumThreshold * 100);

            // The maximum is clamped to 0-22500 hundredths, so inputs above 225 saturate. The
            // (long) cast truncates, so 99.999 becomes 9999.
            if (maximumThreshold < 0)
                sens.MaximumThreshold = 0;
            else if (maximumThreshold > 225)
                sens.MaximumThreshold = 22500;
            else
                sens.MaximumThreshold = (long)(maximumThreshold * 100);

            // Runs after both thresholds are set, so a maximum below the minimum is raised to
            // equal it. For example, min 50 and max 20 both end at 5000.
            if (sens.MaximumThreshold < sens.MinimumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int ctSize, double avgInterval, double currentShift, bool sendSensorUpdate)
        {
            // ctSize fills the upper half of Calibration3, and avgInterval times 1000 (truncated)
            // fills the lower half. So ctSize 20 with avgInterval 1.5 packs to 20*65536 + 1500 =
            // 1312220.
            int temp = ctSize;
            CurrentBase.SetCalVal3Upper(sens, temp);

            CurrentBase.SetCalVal3Lower(sens, (int)(avgInterval * 1000.0));

            // Calibration4 holds the shift in hundredths, truncated by the cast, so 1.239 becomes
            // 123.
            sens.Calibration4 = (long)(currentShift * 100.0);
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }
		
		public static void UpdateSensorCalibration(BaseApplication.Sensor sens, bool isZeroCal, double actualValue, bool sendSensorUpdate)
        {
            // A zero calibration writes actualValue in hundredths into the lower half of
            // Calibration2 and sets the upper half of Hysteresis to 3. Otherwise the value goes
            // into the upper half of Calibration2 and the Hysteresis upper half becomes 4. The
            // lower halves written by the profile methods stay intact in both cases.
            if (isZeroCal)
            {
                SetCalVal2Lower(sens, (int)(actualValue * 100.0));
                SetHystUpper(sens, 3);
            }
            else
            {
                double temp = actualValue * 100.0;
                SetCalVal2Upper(sens, (int)temp);
                SetHystUpper(sens, 4);
            }

            // Both profile dirty flags are cleared regardless of sendSensorUpdate, and
            // PendingActionControlCommand alone carries the request. The packed Calibration2 and
            // Hysteresis values are still changed on the sensor object.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? ctSize, int? averagingInterval, int? currentShiftAware, int? failedTransmissionsBeforeLinkMode)
        {
            // A null argument leaves its setting untouched. GetDefaults runs first, so a
            // FirmwareVersion string that System.Version cannot parse throws before any field
            // changes.
            var defaultVals = GetDefaults(new System.Version(sens.FirmwareVersion), sens.GenerationType);
            // Each flag starts false and is assigned to the sensor at the end, so a block whose
            // settings were not supplied has its dirty flag cleared rather than preserved.
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;

            #region Validate Values
            if (heartBeat != null)
            {
                // Heartbeat is clamped to 0.017-720. When an aware heartbeat is also supplied,
                // only that local value is lowered here and it is written in the next block.
                // Otherwise the sensor's stored ActiveStateInterval is pulled down so it stays no
                // longer than the heartbeat.
                if (heartBeat < .017)
                    heartBeat = .017;
                if (heartBeat > 720)
                    heartBeat = 720;                

                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
            }


            if (awareStateHeartBeat != null)
            {
                // The aware heartbeat gets the same clamp. It is then capped by the heartbeat just
                // supplied or, if none was given, by the sensor's stored ReportInterval. For
                // example, aware 10 with a stored report interval of 5 stores 5.
                if (awareStateHeartBeat < .017)
                    awareStateHeartBeat = .017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;

                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalConfigDirty = true;
            }

            if (minimumThreshold != null)
            {
                // Converts to hundredths with Convert.ToInt64, which rounds to the nearest integer
                // with ties to even, and then clamps to the defaults' 0-20000. For example, 250.0
                // gives 25000 and is stored as 20000.
                long convertedValue = Convert.ToInt64(minimumThreshold * 100);
                if (convertedValue < Convert.ToInt64(defaultVals["DefaultMinimumThreshold"]))
                    convertedValue = Convert.ToInt64(defaultVals["DefaultMinimumThreshold"]);
                else if (convertedValue > Convert.ToInt64(defaultVals["DefaultMaximumThreshold"]))
                    convertedValue = Convert.ToInt64(defaultVals["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = convertedValue;
                profileConfigDirty = true;
            }
            if (maximumThreshold != null)
            {
                long convertedValue = Convert.ToInt64(maximumThreshold * 100);
                if (convertedValue < Convert.ToInt64(defaultVals["DefaultMinimumThreshold"]))
                    convertedValue = Convert.ToInt64(defaultVals["DefaultMinimumThreshold"]);
                else if (convertedValue > Convert.ToInt64(defaultVals["DefaultMaximumThreshold"]))
                    convertedValue = Convert.ToInt64(defaultVals["DefaultMaximumThreshold"]);

                sens.MaximumThreshold = convertedValue;
                // When both thresholds are supplied, this comparison uses the MinimumThreshold
                // already updated above, so a maximum below it is raised to match.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileConfigDirty = true;
            }
            // The value is clamped to 0-5 and then multiplied by 100. For example, 2 becomes
            // 200. The result always fits in the lower 16 bits.
            if (Hysteresis != null)
            {
                if (Hysteresis < 0)
                    Hysteresis = 0;
                if (Hysteresis > 5)
                    Hysteresis = 5;
                // Only the lower 16 bits are replaced, so the upper value written by
                // UpdateSensorCalibration is kept.
                int convertedValue = Convert.ToInt32(((Hysteresis ?? 0) * 100));                
                SetHystLower(sens, convertedValue);
                profileConfigDirty = true;
            }

            if (ctSize != null)
            {
                // ctSize goes into the upper half of Calibration3 without a clamp.
                SetCalVal3Upper(sens, Convert.ToInt32(ctSize));
                profileConfig2Dirty = true;
            }

            if (averagingInterval != null)
            {
                // averagingInterval times 1000 goes into the lower half, so 2 becomes 2000. This
                // value and ctSize are independent halves of the same field.
                SetCalVal3Lower(sens, Convert.ToInt32(averagingInterval * 1000));
                profileConfig2Dirty = true;
            }

            if (currentShiftAware != null)
            {
                // The shift is stored in hundredths, so 3 becomes 300.
                sens.Calibration4 = Convert.ToInt64(currentShiftAware * 100);
                profileConfig2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;                
                generalConfig2Dirty = true;
            }

            // These are assigned unconditionally, so calling SensorEdit with every argument null
            // clears all four dirty flags.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
            #endregion
        }

        public static void SetHystUpper(BaseApplication.ISensor sensor, int value)
        {
            // Keeps the lower 16 bits of Hysteresis and places value from bit 16 up. The shift is
            // done on a 32-bit uint, so only the low 16 bits of value survive. For example, lower
            // 200 and value 3 give 3*65536 + 200 = 196808.
            long temp = (uint)sensor.Hysteresis & 65535;
            sensor.Hysteresis = temp | ((uint)value << 16);
        }

        public static int GetHystUpper(BaseApplication.ISensor sensor)
        {
            // Returns every bit from 16 upward, not a masked 16-bit field.
            return (int)(sensor.Hysteresis >> 16);
        }

        public static void SetHystLower(BaseApplication.ISensor sensor, int value)
        {
            // Keeps bits 16-31 and ORs value in below them. The (uint) cast also drops any bits
            // above 31 of the stored long.
            long temp = (uint)sensor.Hysteresis & 0xFFFF0000;
            sensor.Hysteresis = temp | ((uint)value);
        }

        public static int GetHystLower(BaseApplication.ISensor sensor)
        {
            return (int)(sensor.Hysteresis & 65535);
        }

        public static void SetCalVal2Upper(BaseApplication.ISensor sensor, int value)
        {
            // Uses the same packing as SetHystUpper, but the shift is done on a long, so bits of
            // value above 16 are kept rather than dropped.
            long temp = (int)sensor.Calibration2 & 65535;
            sensor.Calibration2 = temp | ((long)value << 16);
        }

        public static int GetCalVal2Upper(BaseApplication.ISensor sensor)
        {
            return (int)(sensor.Calibration2 >> 16);
        }

        public static void SetCalVal2Lower(BaseApplication.ISensor sensor, int value)
        {
            // Keeps bits 16-31 of Calibration2 and ORs value into the low half, in the same way as
            // SetHystLower.
            long temp = (uint)sensor.Calibration2 & 0xFFFF0000;
            sensor.Calibration2 = temp | ((uint)value);
        }

        public static int GetCalVal2Lower(BaseApplication.ISensor sensor)
        {
            return (int)(sensor.Calibration2 & 65535);
        }

        public static void SetCalVal3Upper(BaseApplication.ISensor sensor, int value)
        {
            long temp = (uint)sensor.Calibration3 & 65535;
            sensor.Calibration3 = temp | ((long)value << 16);
        }

        public static int GetCalVal3Upper(BaseApplication.ISensor sensor)
        {
            return (int)(sensor.Calibration3 >> 16);
        }

        public static void SetCalVal3Lower(BaseApplication.ISensor sensor, int value)
        {
            // Keeps bits 16-31 of Calibration3, which hold the ctSize upper half, and ORs value
            // into the low half.
            long temp = (uint)sensor.Calibration3 & 0xFFFF0000;
            sensor.Calibration3 = temp | ((uint)value);
        }

        public static int GetCalVal3Lower(BaseApplication.ISensor sensor)
        {
            return (int)(sensor.Calibration3 & 65535);
        }
    }
}
