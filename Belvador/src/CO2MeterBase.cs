using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador
{
    /// <summary>
    /// Carbon dioxide meter application. Thresholds and calibration values are packed as 16-bit and
    /// 8-bit halves or bytes into the sensor's 32-bit configuration fields, so each setter keeps
    /// the bits it does not own.
    /// </summary>
    public class CO2MeterBase : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get { return 106; }
        }

        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }


        public int Instantaneous { get; set; }
        public int TWA { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() 
                {
                    new Datum("Instantaneous", Instantaneous),
                    new Datum("TWA", TWA)
                };

            }
        }

        
        /// <summary>
        /// Payload is two little-endian unsigned 16-bit words: bytes 0-1 are the instantaneous
        /// reading and bytes 2-3 are the TWA. rawData needs at least 4 bytes, or BitConverter
        /// throws. state is not read.
        /// </summary>
        public static CO2MeterBase Create(int state, byte[] rawData)
        {
            var result = new CO2MeterBase();

            result.Instantaneous = BitConverter.ToUInt16(rawData, 0);
            result.TWA = BitConverter.ToUInt16(rawData, 2);

            return result;
        }


        /// <summary>
        /// Get Defaults of value. calibration depends on version
        /// </summary>
        /// <param name="version">version of device to know what calibration to set</param>
        /// <param name="platform">Device platform type</param>
        new
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the base defaults and overrides only the keys below. Callers read these
            // by key name, so the names must stay as they are.
            var result = _ApplicationBase.GetDefaults(version, platform);
            result["DefaultMeasurementsPerTransmission"] = 1;
            result["DefaultTransmitOffset"] = 0;
            // Zero here means both buffer halves read back as 0. InstantaneousBuffer and TWABuffer
            // only treat 0xFFFFFFFF specially.
            result["DefaultHysteresis"] = 0L;
            // The high half is 0, so the CO2 offset is 0, and the low half is 10000, so the TWA
            // threshold is 10000. This matches the upper clamp in TWAThreshold.
            result["DefaultMaximumThreshold"] = 10000L;
            result["DefaultCalibration1"] = 524888L;
            result["DefaultCalibration2"] = 26214472L;
            result["DefaultCalibration3"] = 19202048L;
            result["DefaultCalibration4"] = 665220L;

            if (version != null && version >= new Version("14.28.17.31"))
            {
                // The two defaults differ only in the packed words. The low 16 bits are the
                // instantaneous threshold and the high 16 bits are the span calibration value.
                result["DefaultMinimumThreshold"] = 689841936L;
            }
            else
            {
                result["DefaultMinimumThreshold"] = 655370000L;
            }
            

            return result;
        }

        /// <summary>
        /// Only the simple heart beat code so that the app layer doesnt need to know the rest of it
        /// </summary>
        new
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            // The aware-state interval must never exceed the heartbeat, so it is lowered here when
            // the heartbeat drops below it.
            sens.ReportInterval = heartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // This assigns the flag, not ORs it. Passing false clears a dirty flag that an earlier
            // change may have set.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }


        /// <summary>
        /// Frame layout is 11 bytes: 0x74, the low 4 bytes of sensorID (little-endian), subcommand,
        /// queueID, measured value (int16), then actual value (int16). Convert.ToInt16 throws
        /// OverflowException for values outside -32768..32767. subcommand and queueID are truncated
        /// to their low byte.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int actualValue, int measuredValue, int queueID, int subcommand)
        {
            int size = 11;
            byte[] Data = new byte[size];
            Data[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, Data, 1, 4);
            Data[5] = (byte)subcommand;
            Data[6] = (byte)queueID;
            // send calibrated 
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(measuredValue)), 0, Data, 7, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(actualValue)), 0, Data, 9, 2);
            return Data;
        }
        
        /// <summary>
        /// Applies user edits. Null arguments leave that setting alone. Values are clamped into
        /// allowed ranges. The three dirty flags are assigned at the end, so flags that no edit
        /// touched are cleared rather than kept.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat,
                                      double? awareStateHeartBeat, int? instantaneousThreshold, int? instantaneousBuffer,
                                      int? twaThreshold, int? twaBuffer, double? measurementInterval,
                                      double? autozeroInterval, int? failedTransmissionsBeforeLinkMode,
                                      int? EnableAutoZeroCalibration)
        {
            // FirmwareVersion must parse as a Version, or the constructor throws before any field
            // is changed.
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            //set dirty in flags
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;

            // Both heartbeats are filled from the sensor's current values, so the two regions
            // below always run and revalidate each other. As a result, generalConfigDirty always
            // ends up true.
            if (!awareStateHeartBeat.HasValue)
                awareStateHeartBeat = sens.ActiveStateInterval;

            if (!heartBeat.HasValue)
                heartBeat = sens.ReportInterval;


            #region heartBeat

            if (heartBeat.HasValue)
            {
                if (!awareStateHeartBeat.HasValue)
                    awareStateHeartBeat = sens.ReportInterval;

                // Heartbeat is in minutes, clamped to 0.017 (about one second) through 720 (12
                // hours).
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 12 * 60)
                    heartBeat = 12 * 60;

                if (awareStateHeartBeat != null)
                {
                    // The aware-state heartbeat may not be longer than the heartbeat. For example,
                    // heartBeat 10 with aware 30 stores 10 for both.
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat.HasValue ? heartBeat.Value : _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat.HasValue ? heartBeat.Value : _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
            }

            #endregion

            #region awareStateHeartBeat

            if (awareStateHeartBeat.HasValue)
            {
                // This uses the same 0.017 to 720 minute range as the heartbeat. It is checked
                // again after the heartbeat, because clamping can move either value.
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 12 * 60)
                    awareStateHeartBeat = 12 * 60;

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

                sens.ActiveStateInterval = awareStateHeartBeat.HasValue ? awareStateHeartBeat.Value : _ApplicationBase.DefaultActiveStateInterval;

                generalConfigDirty = true;
            }

            #endregion


            #region instantaneousThreshold

            if (instantaneousThreshold.HasValue)
            {
                // Thresholds are parts per million in 0..10000. That fits the 16-bit half they are
                // packed into.
                if (instantaneousThreshold < 0)
                    instantaneousThreshold = 0;
                if (instantaneousThreshold > 10000)
                    instantaneousThreshold = 10000;

                InstantaneousThreshold(sens, Convert.ToInt32(instantaneousThreshold));
                profileConfigDirty = true;
            }

            if (instantaneousBuffer.HasValue)
            {
                if (instantaneousBuffer < 0)
                    instantaneousBuffer = 0;
                // The buffer is capped at half the threshold given in this same call. If no
                // threshold was passed, the comparison with null is false, so the buffer is only
                // floored at 0. An odd threshold rounds down: threshold 501 caps the buffer at
                // 250.
                if (instantaneousBuffer > (instantaneousThreshold / 2))
                    instantaneousBuffer = instantaneousThreshold / 2;

                InstantaneousBuffer(sens, Convert.ToInt32(instantaneousBuffer));
                profileConfigDirty = true;
            }

            #endregion


            if (twaThreshold.HasValue)
            {
                if (twaThreshold < 0)
                    twaThreshold = 0;
                if (twaThreshold > 10000)
                    twaThreshold = 10000;

                TWAThreshold(sens, Convert.ToInt32(twaThreshold));
                profileConfigDirty = true;
            }

            if (twaBuffer.HasValue)
            {
                if (twaBuffer < 0)
                    twaBuffer = 0;
                if (twaBuffer > (twaThreshold / 2))
                    twaBuffer = twaThreshold / 2;

                TWABuffer(sens, Convert.ToInt32(twaBuffer));
                profileConfigDirty = true;
            }


            #region Measurement Interval
            
            if (measurementInterval.HasValue)
            {
                // The input is in minutes and is stored as seconds, clamped to 0..600 (10
                // minutes). The seconds are rounded to the nearest whole second, so 2.5
                // becomes 150 and 0.5 becomes 30 seconds.
                int value = Convert.ToInt32(measurementInterval.Value * 60);
                if (value < 0)
                    value = 0;
                if (value > 600)
                    value = 600;

                SetMeasurementInterval(sens, value);
                profileConfigDirty = true;
            }

            #endregion


            #region AutoZero Interval

            if (autozeroInterval.HasValue)
            {
                // The input is in days. Values below 0.26 are raised to 0.6, not 0.26. The upper
                // limit is 10 days.
                if (autozeroInterval < 0.26)
                    autozeroInterval = 0.6;
                if (autozeroInterval > 10)
                    autozeroInterval = 10;

                SetAutoZeroInterval(sens, autozeroInterval.Value);
                profileConfigDirty = true;
            }

            #endregion

            
            #region Enable AutoCalibration

            if (EnableAutoZeroCalibration.HasValue)
            {
                // Stored as a one-byte flag, so anything other than 0 or 1 is forced into that
                // range.
                if (EnableAutoZeroCalibration > 1)
                    EnableAutoZeroCalibration = 1;
                if (EnableAutoZeroCalibration < 0)
                    EnableAutoZeroCalibration = 0;

                SetEnableAutoCalibration(sens, EnableAutoZeroCalibration.GetValueOrDefault());

                profileConfigDirty = true;

            }

            #endregion
             

            #region failedTransmissionsBeforeLinkMode

            if (failedTransmissionsBeforeLinkMode.HasValue)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                // This is the number of failed transmissions before link mode, in 0..10. It lives
                // in the second general config block, so it sets its own dirty flag.
                sens.Recovery = failedTransmissionsBeforeLinkMode.HasValue ? failedTransmissionsBeforeLinkMode.Value : _ApplicationBase.DefaultRecovery;

                generalConfig2Dirty = true;
            }

            #endregion


            #region Set Dirties

            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;

            #endregion
        }


        #region Threshhold Properties and Methods

        /// <summary>
        /// Get the low 16 of a 32 bit number to represent PPM
        /// </summary>
        public static int InstantaneousThreshold(BaseApplication.ISensor sensor)
        {
            // The instantaneous threshold is the low 16 bits of MinimumThreshold. The high 16 bits
            // hold the span calibration value.
            int result = (int)((uint)sensor.MinimumThreshold & 0xFFFF);
            return result;
        }

        /// <summary>
        /// Set value as unsigned 16 bit
        /// </summary>
        /// <param name="value">16 bit PPM</param>
        public static void InstantaneousThreshold(BaseApplication.ISensor sensor, int value)
        {
            // The high half (span calibration) is kept and only the low 16 bits are replaced. The
            // value is truncated to ushort, so 70000 would store 4464.
            int thresholdValue = (int)(sensor.MinimumThreshold & 0xFFFF0000);
            sensor.MinimumThreshold = thresholdValue | (ushort)value;

            sensor.ProfileConfigDirty = true;
        }

        public static void SpanCalibrationValue(BaseApplication.ISensor sensor, int value)
        {
            // The low half (instantaneous threshold) is kept and the value goes into the high 16
            // bits. Convert.ToInt32 throws if MinimumThreshold is above int.MaxValue, which
            // happens when the high half is 0x8000 or more.
            uint thresholdValue = (uint)(Convert.ToInt32(sensor.MinimumThreshold) & 0xFFFF);
            sensor.MinimumThreshold = (uint)(thresholdValue | value << 16);


            sensor.ProfileConfigDirty = true;
        }

        /// <summary>
        /// Get the low 16 of a 32 bit number to represent PPM
        /// </summary>
        public static int InstantaneousBuffer(BaseApplication.ISensor sensor)
        {
            int result = 0;

            // If every bit is set, the Hysteresis word is treated as unset, and the buffer reads
            // as 0.
            if (sensor.Hysteresis != 0xFFFFFFFF)
                result = Convert.ToInt16(sensor.Hysteresis & 0xFFFF);

            return result;
        }

        /// <summary>
        /// Set value as unsigned 16 bit
        /// </summary>
        /// <param name="value">16 bit PPM</param>
        public static void InstantaneousBuffer(BaseApplication.ISensor sensor, int value)
        {
            // The low 16 bits hold the instantaneous buffer. The high 16 bits hold the TWA buffer
            // and are kept.
            int thresholdValue = (int)(sensor.Hysteresis & 0xFFFF0000);
            sensor.Hysteresis = thresholdValue | (ushort)value;

            sensor.ProfileConfigDirty = true;
        }

        /// <summary>
        /// Get the low 16 of a 32 bit number to represent PPM
        /// </summary>
        public static int TWAThreshold(BaseApplication.ISensor sensor)
        {
            // The TWA threshold is the low 16 bits of MaximumThreshold. The high 16 bits hold the
            // CO2 offset.
            int result = Convert.ToInt32((uint)sensor.MaximumThreshold & 0xFFFF);

            return Convert.ToUInt16(result);
        }

        /// <summary>
        /// Set value as unsigned 16 bit
        /// </summary>
        /// <param name="value">16 bit PPM</param>
        public static void TWAThreshold(BaseApplication.ISensor sensor, int value)
        {
            // This clamp repeats the one in SensorEdit, so direct callers also stay within
            // 0..10000 parts per million.
            if (value < 0)
                value = 0;
            if (value > 10000)
                value = 10000;


            int thresholdValue = (int)(sensor.MaximumThreshold & 0xFFFF0000);
            sensor.MaximumThreshold = thresholdValue | (ushort)value;

            sensor.ProfileConfigDirty = true;
        }

        public static int GetC02Offset(BaseApplication.ISensor sensor)
        {
            // The CO2 offset is the high 16 bits of MaximumThreshold, read as unsigned (0..65535).
            int result = (int)((sensor.MaximumThreshold & 0xFFFF0000) >> 0x10);

            return result;
        }

        public static void SetC02Offset(BaseApplication.ISensor sensor, int value)
        {
            // Keeps the TWA threshold in the low half. value is shifted left without a mask, so a
            // negative value would overwrite those low bits with ones.
            uint thresholdValue = (uint)(Convert.ToInt32(sensor.MaximumThreshold) & 0xFFFF);
            sensor.MaximumThreshold = (uint)(thresholdValue | value << 16);

            sensor.ProfileConfigDirty = true;
        }


        /// <summary>
        /// Get the high 16 of a 32 bit number to represent PPM
        /// </summary>
        public static int TWABuffer(BaseApplication.ISensor sensor)
        {
            int result = 0;

            // The TWA buffer is the high 16 bits of Hysteresis, read as a signed short. The
            // all-ones pattern reads as 0, not -1.
            if (sensor.Hysteresis != 0xFFFFFFFF)
                result = (short)((ushort)(sensor.Hysteresis >> 0x10));

            return result;
        }

        /// <summary>
        /// Set value as unsigned 16 bit
        /// </summary>
        /// <param name="value">16 bit PPM</param>
        public static void TWABuffer(BaseApplication.ISensor sensor, int value)
        {
            // Keeps the instantaneous buffer in the low half and writes the TWA buffer into the
            // high half.
            int thresholdValue = (int)(sensor.Hysteresis & 0xFFFF);
            sensor.Hysteresis = thresholdValue | ((ushort)value << 16);

            sensor.ProfileConfigDirty = true;
        }


        #endregion


        #region Calibration 1

        /// <summary>
        /// sets the measurement interval to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">interval resolution in seconds</param>
        public static void SetMeasurementInterval(BaseApplication.ISensor sens, double value)
        {
            // Calibration1 layout: bits 0-15 are the measurement interval in seconds, and bits
            // 16-23 are the digital filter. The fractional part of value is dropped by the ushort
            // cast.
            int adjusted = (int)(sens.Calibration1 & 0xFFFF0000);
            sens.Calibration1 = adjusted | (ushort)value;

            sens.ProfileConfig2Dirty = true;
        }

        /// <summary>
        /// gets the measurement interval from the sensor in minutes
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>measurement interval in minutes</returns>
        public static double GetMeasurementInterval(BaseApplication.ISensor sens)
        {
            double result = (uint)(sens.Calibration1 & 0xFFFF);
            // Stored seconds are shown as minutes. For example, 90 seconds returns 1.5.
            return result / 60;
        }

        /// <summary>
        /// sets the digital filter setting to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">digital filter length in samples, 0-50</param>
        public static void SetDigitalFilter(BaseApplication.ISensor sens, int value)
        {
            //unsigned
            uint adjusted = Convert.ToUInt32(sens.Calibration1) & 0xFF00FFFF;
            // Only bits 16-23 are replaced, and the value is masked to one byte, so 300 would
            // store 44.
            sens.Calibration1 = adjusted | ((uint)(value & 0xFF) << 16);

            sens.ProfileConfig2Dirty = true;
        }

        /// <summary>
        /// gets the digital filter setting from the sensor in samples
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>digital filter length in samples, 0-50</returns>
        public static int GetDigitalFilter(BaseApplication.ISensor sens)
        {
            return (int)(Convert.ToUInt32(sens.Calibration1 & 0x00FF0000) >> 16);
        }

        #endregion Calibration 1

        #region Calibration 2

        /// <summary>
        /// gets the autozero value from the sensor
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>autozero offset in PPM</returns>
        public static int GetAutoZeroValue(BaseApplication.ISensor sens)
        {
            // The autozero value is the high 16 bits of Calibration2. The low 16 bits are the
            // autozero interval in hours.
            int result = Convert.ToInt32((sens.Calibration2 & 0xFFFF0000) >> 0x10);
            return result;
        }

        /// <summary>
        /// sets the autozero value back to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">autozero in PPM</param>
        public static void SetAutoZeroValue(BaseApplication.ISensor sens, int value)
        {
            //signed
            uint adjusted = (uint)(Convert.ToInt32(sens.Calibration2) & 0xFFFF);
            // The value is cast to uint before shifting, so a negative value sets high bits. Only
            // the bits that fit above bit 15 are kept. Reads return them unsigned.
            sens.Calibration2 = (uint)(adjusted | ((uint)value << 16));

            sens.ProfileConfig2Dirty = true;
        }

        /// <summary>
        /// gets the autozero interval from the sensor
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>autozero interval in days</returns>
        public static double GetAutoZeroInterval(BaseApplication.ISensor sens)
        {
            double result = (uint)(sens.Calibration2 & 0xFFFF);

            // Stored hours are shown as days, rounded to 2 places. For example, 15 hours returns
            // 0.63.
            return Math.Round(result / 24, 2);
        }

        /// <summary>
        /// sets the autozero interval to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">autozero interval in days</param>
        public static void SetAutoZeroInterval(BaseApplication.ISensor sens, double value)
        {

            // Days are converted to whole hours before packing. For example, 0.6 days is 14.4,
            // which stores as 14. The fraction is truncated by the ushort cast.
            value *= 24;
            int adjusted = (int)(sens.Calibration2 & 0xFFFF0000);
            sens.Calibration2 = adjusted | (ushort)value;

            sens.ProfileConfig2Dirty = true;
        }

        #endregion Calibration 2

        #region Calibration 3

        /// <summary>
        /// gets the temperature zero point from the sensor in degrees F
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>temperature zero poing in degrees F</returns>
        public static int GetTemperatureZeroPoint(BaseApplication.ISensor sens)
        {
            // The temperature zero point is the high 16 bits of Calibration3. It is read as
            // unsigned, so a negative value written by the setter reads back as 65536 plus that
            // value.
            int result = Convert.ToInt32((sens.Calibration3 & 0xFFFF0000) >> 0x10);

            return result;
        }

        /// <summary>
        /// sets the temperature zero point to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">temperature zero poing in degrees F</param>
        public static void SetTemperatureZeroPoint(BaseApplication.ISensor sens, int value)
        {
            //signed
            uint adjusted = (uint)(Convert.ToInt32(sens.Calibration3) & 0xFFFF);
            sens.Calibration3 = (uint)(adjusted | ((uint)value << 16));

            sens.ProfileConfig2Dirty = true;
        }


        /// <summary>
        /// gets the altitude from the sensor
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>altitude in meters</returns>
        public static int GetAltitude(BaseApplication.ISensor sens)
        {
            //signed
            int result = (short)Convert.ToInt32(sens.Calibration3 & 0x0000FFFF);
            return result;
        }

        /// <summary>
        /// sets the altitude to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">altitude in meters</param>
        public static void SetAltitude(BaseApplication.ISensor sens, int value)
        {
            //signed
            if (value < -5000)
                value = -5000;

            if (value > 20000)
                value = 20000;

            uint adjusted = (uint)(Convert.ToInt32(sens.Calibration3) & 0xFFFF0000);
            sens.Calibration3 = (uint)(adjusted | ((uint)value & 0xFFFF));

            sens.ProfileConfig2Dirty = true;
        }

        #endregion Calibration 3

        #region Calibration 4

        /// <summary>
        /// gets the hardware fault time from the sensor
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>hardware fault time in 10s of microseconds</returns>
        public static int GetHardwareFaultTime(BaseApplication.ISensor sens)
        {
            // The hardware fault time is the low 16 bits of Calibration4, in units of 10
            // microseconds. Bits 24-31 hold the auto-calibration flag.
            return (int)(uint)(sens.Calibration4 & 0xFFFF);
        }

        /// <summary>
        /// sets the hardware fault time to the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">hardware fault time in 10 microsecond units</param>
        public static void SetHardwareFaultTime(BaseApplication.ISensor sens, int value)
        {
            int adjusted = (int)(sens.Calibration4 & 0xFFFF0000);
            sens.Calibration4 = adjusted | (ushort)value;

            sens.ProfileConfig2Dirty = true;
        }



        /// <summary>
        /// sets whether automatic zero calibration is enabled on the sensor
        /// </summary>
        /// <param name="sens">sensor to set the value on</param>
        /// <param name="value">1 to enable, 0 to disable</param>
        public static void SetEnableAutoCalibration(BaseApplication.ISensor sens, int value)
        {
            // Only the top byte is replaced. The fault time and bits 16-23 are kept.
            uint adjusted = Convert.ToUInt32(sens.Calibration4) & 0x00FFFFFF;
            sens.Calibration4 = (uint)(adjusted | ((uint)(value & 0xFF) << 24));

            sens.ProfileConfig2Dirty = true;
        }

        /// <summary>
        /// gets whether automatic zero calibration is enabled on the sensor
        /// </summary>
        /// <param name="sens">sensor to get the value from</param>
        /// <returns>1 when enabled, 0 when disabled</returns>
        public static int GetEnableAutoCalibration(BaseApplication.ISensor sens)
        {
            return (int)(Convert.ToUInt32(sens.Calibration4 & 0xFF000000) >> 24);
        }

        #endregion Calibration 4

    }
}
