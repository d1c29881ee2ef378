/*
 * Decodes a 14-byte reading into temperature, pressure, three phase currents, two status flags,
 * sound level and voltage, and supplies the default settings and calibration frame for this sensor
 * type. Its active-mode settings are packed in pairs into the 16-bit halves of the sensor's
 * Hysteresis, MaximumThreshold and MinimumThreshold, and the active report interval is stored
 * whole in Calibration3. Each setter rewrites only its own half and keeps the other half.
 * SensorEdit clamps the report interval, calls the setters, then writes every dirty flag. The
 * report interval must be set before the active report interval, because the latter is capped by
 * it.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    public class SootBlower2Base : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get { return 140; }
        }

        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }


        public double Temperature { get; set; }
        public double Pressure { get; set; }
        public double CurrentA { get; set; }
        public double CurrentB { get; set; }
        public double CurrentC { get; set; }
        public bool Mode { get; set; }
        public bool AbnormalDB { get; set; }
        public double SoundLevel { get; set; }
        public int Voltage { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() 
                {
                    new Datum("Temperature", Temperature),
                    new Datum("Pressure", Pressure),
                    new Datum("CurrentA", CurrentA),
                    new Datum("CurrentB", CurrentB),
                    new Datum("CurrentC", CurrentC),
                    new Datum("Mode", Mode),
                    new Datum("AbnormalDB", AbnormalDB),
                    new Datum("SoundLevel", SoundLevel),
                    new Datum("Voltage", Voltage)
                };
            }
        }


        /// <summary>
        /// rawData must hold at least 14 bytes, or BitConverter throws. Multi-byte fields are read
        /// in the host's byte order. On a little-endian host, bytes 0x2C 0x01 at offset 0 give 300,
        /// so Temperature is 30.0.
        /// </summary>
        public static SootBlower2Base Create(int state, byte[] rawData)
        {
            var result = new SootBlower2Base();

            // Temperature is the only signed field. For example, a raw -25 gives -2.5, while the
            // pressure and current fields are unsigned.
            result.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;
            result.Pressure = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2)) / 10;
            result.CurrentA = Convert.ToDouble(BitConverter.ToUInt16(rawData, 4)) / 100;
            result.CurrentB = Convert.ToDouble(BitConverter.ToUInt16(rawData, 6)) / 100;
            result.CurrentC = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 100;
            // Byte 10 is a bit field: bit 0 sets Mode and bit 1 sets AbnormalDB. For example, 0x03
            // sets both, and higher bits are ignored.
            result.Mode = (rawData[10] & 0x01) == 0x01;
            result.AbnormalDB = (rawData[10] & 0x02) == 0x02;
            // Sound level spans bytes 11-12 in hundredths, so a raw 9500 gives 95.00.
            result.SoundLevel = Convert.ToDouble(BitConverter.ToUInt16(rawData, 11)) / 100;
            // Voltage is the raw byte, 0 to 255, with no scaling.
            result.Voltage = rawData[13];


            return result;
        }


        new
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Each value below overwrites the base default. The packed values decode through this
            // class's getters. For Hysteresis, 720896050 is 11000 × 65536 + 50, which gives a
            // sound threshold of 110.00 and a temperature delta of 5.0.
            var result = _ApplicationBase.GetDefaults(version, platform);

            result["DefaultReportInterval"] = 15L;
            result["DefaultActiveStateInterval"] = 15L;
            result["DefaultHysteresis"] = 720896050;
            // 3276850 is 50 × 65536 + 50, which gives a voltage threshold of 50 and a pressure
            // delta of 5.0.
            result["DefaultMaximumThreshold"] = 3276850;
            // 327730 is 5 × 65536 + 50. Its low half gives a current delta of 0.50 A, and no
            // getter here reads the high half.
            result["DefaultMinimumThreshold"] = 327730;
            result["DefaultCalibration1"] = 5000L;
            result["DefaultCalibration2"] = 0L;
            // A Calibration3 of 10 gives an active report interval of 10 seconds.
            result["DefaultCalibration3"] = 10L;
            result["DefaultCalibration4"] = 10L;

            return result;
        }

        /// <summary>
        /// Builds an 11-byte frame. Byte 0 is 0x74 and bytes 1-4 are the low four bytes of sensorID
        /// in host order. Bytes 5 and 6 are the subcommand and queueID, truncated to a byte. Bytes
        /// 7-8 hold the measured value and bytes 9-10 the actual value, each as Int16.
        /// Convert.ToInt16 throws OverflowException outside -32768..32767.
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
        /// Active mode report interval in seconds units
        /// </summary>
        public static int GetActiveReportInterval(BaseApplication.ISensor sensor)
        {
            // This getter also writes back: it clamps the stored Calibration3 into 1..120. A
            // stored 0 becomes 1 and 300 becomes 120.
            if (sensor.Calibration3 < 1L)
                sensor.Calibration3 = 1;

            if (sensor.Calibration3 > 120L)
                sensor.Calibration3 = 120;
            return (int)sensor.Calibration3;
        }

        /// <summary>
        /// Active mode report interval in seconds units
        /// </summary>
        /// <param name="seconds">1-120</param>
        public static void SetActiveReportInterval(BaseApplication.ISensor sensor, int seconds)
        {
            // ReportInterval is in minutes, so it is multiplied by 60 to cap the active interval
            // at the heartbeat. With a ReportInterval of 0.5, a request of 60 becomes 30. The
            // 1..120 clamp runs after the cap, so a 0.017-minute heartbeat (1.02 s) still yields
            // 1.
            if (seconds > sensor.ReportInterval * 60)
                seconds = (int)(sensor.ReportInterval * 60);

            if (seconds < 1)
                seconds = 1;
            if (seconds > 120)
                seconds = 120;

            // Neither this setter nor the threshold setters below set any dirty flag; SensorEdit
            // sets them.
            sensor.Calibration3 = seconds;
        }

        /// <summary>
        /// temperature delta in F
        /// </summary>
        public static double GetActiveTemperatureDelta(BaseApplication.ISensor sensor)
        {
            // The low half of Hysteresis holds tenths of a degree, so 50 reads as 5.0.
            var result = (int)((uint)sensor.Hysteresis & 0xFFFF);

            return result / 10.0;
        }

        /// <summary>
        /// temperature delta in F
        /// </summary>
        /// <param name="value">1-50</param>
        public static void SetActiveTemperatureDelta(BaseApplication.ISensor sensor, double value)
        {
            if (value < 1) value = 1;
            if (value > 50) value = 50;

            // The value is clamped to 1..50 and then stored in tenths, so 2.5 becomes 25. At most
            // 500 is stored, which fits the 16-bit half, and the high sound half is kept.
            var adjusted = (int)Math.Round(value * 10);
            var store = (uint)sensor.Hysteresis & 0xFFFF0000;
            sensor.Hysteresis = store | (uint)((int)adjusted & 0xFFFF);
        }

        /// <summary>
        /// microphone threshold of db
        /// </summary>
        public static double GetActiveSoundThreshold(BaseApplication.ISensor sensor)
        {
            // The high half of Hysteresis holds hundredths, so 11000 reads as 110.0.
            var result = (int)(((uint)sensor.Hysteresis & 0xFFFF0000) >> 16);
            return result / 100.0;
        }

        /// <summary>
        /// microphone threshold of db
        /// </summary>
        /// <param name="value">60-130</param>
        public static void SetActiveSoundThreshold(BaseApplication.ISensor sensor, double value)
        {
            if (value < 60) value = 60;
            if (value > 130) value = 130;

            // Scaling 60..130 gives 6000..13000, which fits in 16 bits before shifting into the
            // high half. The low temperature half is kept.
            var adjusted = (int)Math.Round(value * 100);
            var store = (uint)sensor.Hysteresis & 0xFFFF;
            sensor.Hysteresis = store | (uint)((int)adjusted & 0xFFFF) << 16;
        }

        /// <summary>
        /// abs pressure in PSI
        /// </summary>
        public static double GetActivePressureDelta(BaseApplication.ISensor sensor)
        {
            // The low half of MaximumThreshold holds tenths, so 50 reads as 5.0.
            var result = (int)((uint)sensor.MaximumThreshold & 0xFFFF);

            return result / 10.0;
        }

        /// <summary>
        /// abs pressure in PSI
        /// </summary>
        /// <param name="value">1-50</param>
        public static void SetActivePressureDelta(BaseApplication.ISensor sensor, double value)
        {
            if (value < 1) value = 1;
            if (value > 50) value = 50;

            var adjusted = (int)Math.Round(value * 10);
            var store = (uint)sensor.MaximumThreshold & 0xFFFF0000;
            sensor.MaximumThreshold = store | (uint)((int)adjusted & 0xFFFF);
        }

        /// <summary>
        /// min voltage value we care about
        /// </summary>
        public static int GetVoltageThreshold(BaseApplication.ISensor sensor)
        {
            // The high half of MaximumThreshold is returned unscaled.
            return (int)(((uint)sensor.MaximumThreshold & 0xFFFF0000) >> 16);
        }

        /// <summary>
        /// min voltage value we care about
        /// </summary>
        /// <param name="value">0-500</param>
        public static void SetVoltageThreshold(BaseApplication.ISensor sensor, int value)
        {
            if (value < 0) value = 0;
            if (value > 500) value = 500;

            var store = (uint)sensor.MaximumThreshold & 0xFFFF;
            // The value is clamped to 0..500 and shifted into the high half, keeping the pressure
            // delta in the low half.
            sensor.MaximumThreshold = store | (uint)((int)value & 0xFFFF) << 16;
        }

        /// <summary>
        /// current delta in A
        /// </summary>
        public static double GetActiveCurrentDelta(BaseApplication.ISensor sensor)
        {
            // The low half of MinimumThreshold holds hundredths of an amp, so 50 reads as 0.50.
            var result = (int)((uint)sensor.MinimumThreshold & 0xFFFF);

            return result / 100.0;
        }

        /// <summary>
        /// current delta in A
        /// </summary>
        /// <param name="value">0.01-5</param>
        public static void SetActiveCurrentDelta(BaseApplication.ISensor sensor, double value)
        {
            if (value < .01) value = 0.01;
            if (value > 5) value = 5;

            // The clamped range 0.01..5 is stored as 1..500, and the high half of MinimumThreshold
            // is kept.
            var adjusted = (int)Math.Round(value * 100);
            var store = (uint)sensor.MinimumThreshold & 0xFFFF0000;
            sensor.MinimumThreshold = store | (uint)((int)adjusted & 0xFFFF);
        }

        /// <summary>
        /// A null argument leaves that setting unchanged. The threshold setters clamp their own
        /// input, so only the heartbeat and recovery values are clamped here.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, int? activeModeReportInterval, double? activeModeTemperatureDelta, double? activeModePressureDelta, double? activeModeCurrentDelta, double? activeModeSoundDelta,
                                      int? voltageThreshold, int? failedTransmissionsBeforeLinkMode)
        {
            //set dirty in flags
            var generalConfigDirty = false;
            var generalConfig2Dirty = false;
            var profileConfigDirty = false;
            var profileConfig2Dirty = false;

            #region heart beats

            if (heartBeat.HasValue)
            {
                // The heartbeat is clamped to 0.017..720 minutes, and the aware-state interval is
                // set to equal it.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 12 * 60) heartBeat = 12 * 60;

                sens.ReportInterval = heartBeat.HasValue ? heartBeat.Value : 15d;
                sens.ActiveStateInterval = sens.ReportInterval;

                generalConfigDirty = true;
                // When only the heartbeat changes, the stored active interval is read back and
                // re-applied so it is capped by the new heartbeat. For example, a stored 60 s with
                // a new 0.5-minute heartbeat becomes 30 s.
                if (activeModeReportInterval == null)
                    activeModeReportInterval = GetActiveReportInterval(sens);
            }

            if (activeModeReportInterval.HasValue)
            {
                SetActiveReportInterval(sens, activeModeReportInterval.HasValue ? activeModeReportInterval.Value : 10);
                generalConfigDirty = true;
            }
            
            #endregion
            
            #region Active Mode Thresholds

            if (activeModeCurrentDelta.HasValue)
            {
                SetActiveCurrentDelta(sens, activeModeCurrentDelta.HasValue ? activeModeCurrentDelta.Value : 0.5);

                profileConfigDirty = true;
            }

            if (activeModePressureDelta.HasValue)
            {
                SetActivePressureDelta(sens, activeModePressureDelta.HasValue ? activeModePressureDelta.Value : 5);

                profileConfigDirty = true;
            }

            if (activeModeTemperatureDelta.HasValue)
            {
                SetActiveTemperatureDelta(sens, activeModeTemperatureDelta.HasValue ? activeModeTemperatureDelta.Value : 5);

                profileConfigDirty = true;
            }

            if (activeModeSoundDelta.HasValue)
            {
                SetActiveSoundThreshold(sens, activeModeSoundDelta.HasValue ? activeModeSoundDelta.Value : 110);

                profileConfigDirty = true;
            }

            if (voltageThreshold.HasValue)
            {
                SetVoltageThreshold(sens, voltageThreshold.HasValue ? voltageThreshold.Value : 50);

                profileConfigDirty = true;
            }

            #endregion

            #region Enabling of wake mode
            
            if (failedTransmissionsBeforeLinkMode.HasValue)
            {
                // Recovery is clamped to 0..10, and only it marks the second general config group.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode.HasValue ? failedTransmissionsBeforeLinkMode.Value : _ApplicationBase.DefaultRecovery;

                generalConfig2Dirty = true;
            }

            #endregion


            #region Set Dirties

            // All four flags are assigned, so any group not edited in this call is set to false,
            // even if it was pending before.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;

            #endregion
        }
    }
}
