/*
 * Decodes a five-byte PIR humidity payload into motion, temperature and humidity readings, and
 * maps user settings onto packed 32-bit sensor configuration words. Create reads the payload, and
 * GetDefaults adds this type's packed threshold and calibration words to the shared defaults.
 * SensorEdit clamps each supplied setting, writes it to the ISensor directly or through the Set
 * helpers, and then marks which configuration blocks changed. The Set/Get pairs split each word
 * into parts. Hysteresis, MinimumThreshold, MaximumThreshold and Calibration1 hold temperature in
 * the low 16 bits and humidity in the high 16 bits, both in hundredths. Calibration2 holds rearm
 * time, aware-on-motion and sensitivity.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    /// <summary>
    /// Represents the stateful data for PIR Humidity sensor
    /// </summary>
    public class PIRHumidityBase : _ApplicationBase
    {
        /// <summary>
        /// Application identifier of this sensor type
        /// </summary>
        public static Int64 BelvadorApplicationID { get { return 138; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        //PIR sensor data
        public Boolean Motion { get; set; }
        public double Hum { get; set; }
        public double Temperature { get; set; }

        //array of all the stateful data for use when creating custom rules.  
        public override List<Datum> Data { get { return new List<Datum>() { new Datum("Motion", Motion), new Datum("Temperature", Temperature),
                                                                            new Datum("Humidity", Hum)}; } }

        #region static functions
        #region "Static Functions"
        /// <summary>
        /// Manditory Create static method used for creating this specific sensor.
        /// </summary>
        /// <param name="state">The state of the device this is not the motion state</param>
        /// <param name="rawData">This is the raw data beyond the header from the aggreagted data message</param>
        /// <returns>The specific Base Application Class instance</returns>
        public static PIRHumidityBase Create(int state, byte[] rawData)
        {
            // The state argument is not read here; the sensor's readings come from rawData alone.
            PIRHumidityBase sensor = new PIRHumidityBase();

            // Byte 0 is the motion flag, and any nonzero byte becomes true.
            sensor.Motion = Convert.ToBoolean(rawData[0]);
            // Bytes 1–2 hold a signed 16-bit temperature in hundredths, read in machine byte
            // order. For example, 2500 becomes 25.00 and -150 becomes -1.50. A payload shorter
            // than five bytes makes these BitConverter reads throw.
            sensor.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 1)) / 100;
            // Bytes 3–4 hold humidity in the same signed hundredths form, so 5012 becomes 50.12.
            sensor.Hum = Convert.ToDouble(BitConverter.ToInt16(rawData, 3)) / 100;

            return sensor;
        }

        /// <summary>
        /// Returns the static defaults for parameters
        /// </summary>
        /// <param name="version">Firmware version</param>
        /// <param name="platform">Sensor platform</param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // The shared defaults supply keys not set here, such as
            // DefaultMeasurementsPerTransmission, which SensorEdit reads as its fallback.
            Dictionary<string, object> parms = _ApplicationBase.GetDefaults(version, platform);

            // These are whole packed words in the layouts that the accessors below split and join,
            // not single readings.
            parms["DefaultHysteresis"] = 0L;
            parms["DefaultMinimumThreshold"] = 60536L;
            parms["DefaultMaximumThreshold"] = 655375000L;
            parms["DefaultCalibration1"] = 0L;
            parms["DefaultCalibration2"] = 419430460L;
            parms["DefaultCalibration3"] = 43200L;
            parms["DefaultCalibration4"] = 222824800L;


            return parms;
        }

        /// <summary>
        /// static method to edit sensor settings
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartBeat"></param>
        /// <param name="awareStateHeartBeat"></param>
        /// <param name="assessmentsPerHeartBeat"></param>
        /// <param name="minimumThresholdTemperature"></param>
        /// <param name="maximumThresholdTemperature"></param>
        /// <param name="hysteresisTemperature"></param>
        /// <param name="minimumThresholdHumidity"></param>
        /// <param name="maximumThresholdHumidity"></param>
        /// <param name="hysteresisHumidity"></param>
        /// <param name="motionSensitivity"></param>
        /// <param name="reArmTime"></param>
        /// <param name="enterAwareStateOnMotion"></param>
        /// <param name="failedTransmissionsBeforeLinkMode"></param>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThresholdTemperature, double? maximumThresholdTemperature, double? hysteresisTemperature, double? minimumThresholdHumidity, double? maximumThresholdHumidity, double? hysteresisHumidity, int? motionSensitivity, double? reArmTime, bool? enterAwareStateOnMotion, int? failedTransmissionsBeforeLinkMode)
        {
            // The defaults are only consulted for the measurements-per-transmission fallback.
            // FirmwareVersion must parse as a Version, or the constructor throws before any
            // setting is touched.
            Dictionary<string, object> parms = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // The four flags match the four configuration blocks. They are assigned, not OR-ed, at
            // the end, so a block not touched in this call ends up marked clean even if it was
            // dirty before.
            bool genDirty = false;
            bool gen2Dirty = false;
            bool profileDirty = false;
            bool profile2Dirty = false;

            if (heartBeat != null)
            {
                // Heartbeat is clamped to 0.017..720, the same range later used for the aware
                // heartbeat and the rearm time.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;
                // The aware heartbeat may not exceed the heartbeat. If both are supplied, the
                // requested aware value is lowered. Otherwise the sensor's current
                // ActiveStateInterval is lowered: with heartBeat 10 and ActiveStateInterval 15,
                // the interval becomes 10.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                genDirty = true;
            }

            // This block runs after the heartbeat block, so it sees the clamped heartbeat. For
            // example, heartBeat 5 with aware 30 is cut to 5 above, stays 5 after the clamp, and
            // is re-checked against 5 here.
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
                    // Without a new heartbeat, the cap is the sensor's existing ReportInterval,
                    // which this call has not changed.
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                genDirty = true;
            }

            // Measurements per heartbeat are kept to 1..250.
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(parms["DefaultMeasurementsPerTransmission"]);
                profileDirty = true;
            }

            // Temperature hysteresis of 0..10 is later stored in hundredths, so the largest value
            // written is 1000. For example, 2.5 is stored as 250 in the low half of Hysteresis.
            if (hysteresisTemperature != null)
            {
                if (hysteresisTemperature < 0)
                    hysteresisTemperature = 0;
                if (hysteresisTemperature > 10)
                    hysteresisTemperature = 10;
                SetTemperatureAwareBuffer(sens, hysteresisTemperature ?? 0);
                profileDirty = true;
            }

            // The temperature minimum is clamped to -50..150 and stored signed, so -50 becomes
            // -5000 in two's-complement form.
            if (minimumThresholdTemperature != null)
            {
                if (minimumThresholdTemperature < -50)
                    minimumThresholdTemperature = -50;
                if (minimumThresholdTemperature > 150)
                    minimumThresholdTemperature = 150;
                SetTemperatureMinThresh(sens, minimumThresholdTemperature ?? -50);
                profileDirty = true;
            }

            if (maximumThresholdTemperature != null)
            {
                // The minimum is read back from the sensor after the minimum block above, so a
                // minimum set in this same call applies. With a new minimum of 20 and a requested
                // maximum of 10, the maximum is raised to 20.
                double min = GetTemperatureMinThresh(sens);
                if (maximumThresholdTemperature < -50)
                    maximumThresholdTemperature = -50;
                if (maximumThresholdTemperature > 150)
                    maximumThresholdTemperature = 150;
                if (maximumThresholdTemperature < min)
                    maximumThresholdTemperature = min;
                SetTemperatureMaxThresh(sens, maximumThresholdTemperature ?? 150);
                profileDirty = true;
            }

            // Humidity hysteresis is also kept to 0..10 and stored in hundredths in the high half
            // of Hysteresis.
            if (hysteresisHumidity != null)
            {
                if (hysteresisHumidity < 0)
                    hysteresisHumidity = 0;
                if (hysteresisHumidity > 10)
                    hysteresisHumidity = 10;
                SetHumidityAwareBuffer(sens, hysteresisHumidity ?? 0);
                profileDirty = true;
            }

            // The humidity minimum is clamped to 0..100, which is at most 10000 in hundredths in
            // the high half of MinimumThreshold.
            if (minimumThresholdHumidity != null)
            {
                if (minimumThresholdHumidity < 0)
                    minimumThresholdHumidity = 0;
                if (minimumThresholdHumidity > 100)
                    minimumThresholdHumidity = 100;
                SetHumidityMinThresh(sens, minimumThresholdHumidity ?? 0);
                profileDirty = true;
            }

            if (maximumThresholdHumidity != null)
            {
                // This compares against the humidity minimum already stored, including one written
                // just above. Its range check is -50..150, unlike the 0..100 used for the minimum.
                double min = GetHumidityMinThresh(sens);
                if (maximumThresholdHumidity < -50)
                    maximumThresholdHumidity = -50;
                if (maximumThresholdHumidity > 150)
                    maximumThresholdHumidity = 150;
                if (maximumThresholdHumidity < min)
                    maximumThresholdHumidity = min;
                SetHumidityMaxThresh(sens, maximumThresholdHumidity ?? 100);
                profileDirty = true;
            }

            if (motionSensitivity != null)
            {
                if (motionSensitivity < 20)
                {
                    motionSensitivity = 20;
                }
                if (motionSensitivity > 100)
                {
                    motionSensitivity = 100;   
                }
                
                    // Sensitivity is clamped to 20..100 and stored in the top byte of
                    // Calibration2. Changing it flags the second profile block.
                    SetPIRSensitivity(sens, motionSensitivity ?? 25);
                    profile2Dirty = true;
                
            }

            if (reArmTime != null)
            {
                // This reads ActiveStateInterval after the heartbeat blocks, so an aware heartbeat
                // changed in this call already caps the rearm time.
                double active = sens.ActiveStateInterval;

                if (reArmTime < 0.017)
                {
                    reArmTime = 0.017;
                }
                if (reArmTime > 720)
                {
                    reArmTime = 720;
                }
                // Rearm time may not exceed the aware heartbeat. With an ActiveStateInterval of 2,
                // a request of 5 becomes 2.
                if (reArmTime > active)
                {
                    reArmTime = active;
                }
                    // The value is scaled by 60 and rounded by Convert.ToInt32: 2.5 becomes 150
                    // and 0.017 becomes 1. The largest result, 720 × 60 = 43200, fits in the
                    // 16-bit field SetRearmTime writes.
                    reArmTime = reArmTime * 60.0;
                    SetRearmTime(sens, Convert.ToInt32(reArmTime));
                    profile2Dirty = true;
                
            }

            if (enterAwareStateOnMotion != null)
            {
                // The flag becomes 1 or 0 and is stored in bits 16–23 of Calibration2, which is
                // why the second profile block is flagged.
                SetAwareOnMotion(sens, Convert.ToInt32(enterAwareStateOnMotion));
                profile2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Failed transmissions before link mode are kept to 0..10. They go to Recovery,
                // which belongs to the second general block.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                gen2Dirty = true;
            }

            // The flags are written only after every field is set, so each flag reflects only this
            // call's changes.
            sens.GeneralConfigDirty = genDirty;
            sens.GeneralConfig2Dirty = gen2Dirty;
            sens.ProfileConfigDirty = profileDirty;
            sens.ProfileConfig2Dirty = profile2Dirty;
        }


        /// <summary>
        /// Keeps the high half, which is humidity, and replaces the low half with the value in
        /// hundredths. The (int) cast truncates, so 1.239 becomes 123. SensorEdit passes only
        /// 0..10, so the result is at most 1000.
        /// </summary>
        public static void SetTemperatureAwareBuffer(BaseApplication.ISensor sens, double value)
        {
            value = value * 100;

            int newhyst = Convert.ToInt32(sens.Hysteresis & 0xFFFF0000);
            sens.Hysteresis = newhyst | ((int)value);
        }

        public static double GetTemperatureAwareBuffer(BaseApplication.ISensor sens)
        {
            // Reverses SetTemperatureAwareBuffer: the low 16 bits divided by 100, so 250 reads
            // back as 2.5.
            double buffVal = Convert.ToInt32(sens.Hysteresis & 0x0000FFFF);

            return buffVal / 100;
        }

        public static void SetHumidityAwareBuffer(BaseApplication.ISensor sensor, double value)
        {
            // Keeps the low temperature half and shifts the scaled humidity into the high half.
            // For example, 3 becomes 300, stored as 300 << 16.
            value = value * 100;

            UInt32 newhyst = (Convert.ToUInt32(sensor.Hysteresis) & 0x0000FFFF);
            sensor.Hysteresis = newhyst | (((UInt32)value & 0x0000FFFF) << 16);
        }

        public static double GetHumidityAwareBuffer(BaseApplication.ISensor sensor)
        {
            // The high half is shifted down and read unsigned, then divided by 100.
            double buffval = Convert.ToInt32((sensor.Hysteresis & 0xFFFF0000) >> 16);
            return buffval / 100;
        }

        public static void SetTemperatureMinThresh(BaseApplication.ISensor sens, double value)
        {
            value = value * 100;

            UInt32 newthresh = Convert.ToUInt32(sens.MinimumThreshold & 0xFFFF0000);
            // Masked to 16 bits, so a negative temperature keeps its two's-complement form in the
            // low half and leaves the humidity minimum intact.
            sens.MinimumThreshold = newthresh | ((UInt32)(Int32)value & 0x0000FFFF);
        }

        public static double GetTemperatureMinThresh(BaseApplication.ISensor sens)
        {
            // The (Int16) cast restores the sign of the low half. For example, -10 is stored as
            // 0xFC18, which reads back as -1000 and then -10.00.
            double buffVal = (Int16)Convert.ToUInt32(sens.MinimumThreshold & 0x0000FFFF);

            return buffVal / 100;
        }

        public static void SetHumidityMinThresh(BaseApplication.ISensor sensor, double value)
        {
            // The humidity minimum goes unsigned into the high half, leaving the temperature
            // minimum in the low half.
            value = value * 100;

            UInt32 newhyst = (Convert.ToUInt32(sensor.MinimumThreshold) & 0x0000FFFF);
            sensor.MinimumThreshold = newhyst | (((UInt32)value & 0x0000FFFF) << 16);
        }

        public static double GetHumidityMinThresh(BaseApplication.ISensor sensor)
        {
            // Reads the high half unsigned, so 5000 << 16 becomes 50.00.
            double buffval = Convert.ToInt32((sensor.MinimumThreshold & 0xFFFF0000) >> 16);
            return buffval / 100;
        }

        public static void SetTemperatureMaxThresh(BaseApplication.ISensor sens, double value)
        {
            value = value * 100;

            UInt32 newthresh = Convert.ToUInt32(sens.MaximumThreshold & 0xFFFF0000);
            // Masked to 16 bits like the minimum, so the sign of the value leaves the high half
            // intact.
            sens.MaximumThreshold = newthresh | ((UInt32)(Int32)value & 0x0000FFFF);
        }

        public static double GetTemperatureMaxThresh(BaseApplication.ISensor sens)
        {
            // As with the minimum, the low 16 bits are reinterpreted as signed before dividing by
            // 100.
            double buffVal = (Int16)Convert.ToUInt32(sens.MaximumThreshold & 0x0000FFFF);
            return buffVal / 100;
        }

        public static void SetHumidityMaxThresh(BaseApplication.ISensor sensor, double value)
        {
            // Built with int arithmetic and masked to 16 bits before the shift, so the low
            // temperature half stays as it was. For example, 80 becomes 8000, stored as 8000 <<
            // 16.
            value = value * 100;

            int newhyst = Convert.ToInt32(sensor.MaximumThreshold) & 0x0000FFFF;
            sensor.MaximumThreshold = newhyst | (((int)value & 0x0000FFFF) << 16);
        }

        public static double GetHumidityMaxThresh(BaseApplication.ISensor sensor)
        {
            // The high half is read unsigned, then divided by 100.
            double buffval = Convert.ToInt32((sensor.MaximumThreshold & 0xFFFF0000) >> 16);
            return buffval / 100;
        }

        public static void SetTemperatureOffset(BaseApplication.ISensor sens, double value)
        {
            // The temperature offset is signed hundredths in the low half of Calibration1. For
            // example, -0.5 becomes -50, stored as 0xFFCE, and the humidity offset in the high
            // half is kept.
            value = value * 100;

            UInt32 newcal = Convert.ToUInt32(sens.Calibration1 & 0xFFFF0000);
            sens.Calibration1 = newcal | ((UInt32)(Int32)value & 0x0000FFFF);
        }

        public static double GetTemperatureOffset(BaseApplication.ISensor sens)
        {
            double buffVal = (Int16)Convert.ToUInt32(sens.Calibration1 & 0x0000FFFF);

            return buffVal / 100;
        }

        public static void SetHumidityOffset(BaseApplication.ISensor sensor, double value)
        {
            // The humidity offset goes into the high half of Calibration1, keeping the temperature
            // offset in the low half.
            value = value * 100;

            int newcal = Convert.ToInt32(sensor.Calibration1 & 0x0000FFFF);
            sensor.Calibration1 = newcal | (((int)value & 0x0000FFFF) << 16);
        }

        public static double GetHumidityOffset(BaseApplication.ISensor sensor)
        {
            // The high half is cast to Int16, so negative offsets round-trip. For example, -1.25
            // becomes -125, is stored as 0xFF83 in the high half, and reads back as -125 and then
            // -1.25.
            double buffval = (Int16)Convert.ToUInt32((sensor.Calibration1 & 0xFFFF0000) >> 16);
            return buffval / 100;
        }

        public static void SetRearmTime(BaseApplication.ISensor sens, int value)
        {
            // The rearm time owns the low 16 bits of Calibration2. The (UInt16) cast drops any
            // higher bits of the value, while the aware flag and sensitivity above it are kept.
            UInt32 newpro = ((UInt32)sens.Calibration2 & (UInt32)0xFFFF0000);
            sens.Calibration2 = newpro | (UInt16)value;
        }

        public static int GetRearmTime(BaseApplication.ISensor sens)
        {
            return (UInt16)((UInt32)sens.Calibration2 & (UInt32)0x0000ffff);
        }

        public static void SetAwareOnMotion(BaseApplication.ISensor sens, int value)
        {
            // The mask clears only bits 16–23, so the rearm time and sensitivity are kept. The
            // (Byte) cast keeps the value to one byte.
            UInt32 newpro = (UInt32)sens.Calibration2 & (UInt32)0xFF00FFFF;
            sens.Calibration2 = newpro | ((Byte)value << 16);
        }

        public static int GetAwareOnMotion(BaseApplication.ISensor sens)
        {
            // Returns bits 16–23, which is 1 or 0 when the value was written by SensorEdit.
            return (UInt16)((((UInt32)sens.Calibration2) & (UInt32)0x00FF0000) >> 16);
        }

        public static void SetPIRSensitivity(BaseApplication.ISensor sensor, int value)
        {
            // Clears only the top byte, so the rearm time and aware flag are kept.
            UInt32 newpro = (UInt32)(Convert.ToInt32(sensor.Calibration2) & (UInt32)0x00FFFFFF);
            sensor.Calibration2 = newpro | ((UInt32)(value & 0xFF) << 24);
        }

        public static int GetPIRSensitivity(BaseApplication.ISensor sensor)
        {
            // Returns the top byte of Calibration2, which is 20..100 when the value was written by
            // SensorEdit.
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration2 & (UInt32)0xFF000000) >> 24);
        }

        #endregion

        #endregion


    }
}
