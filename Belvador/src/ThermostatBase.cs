/*
 * Decodes a thermostat's readings and encodes its settings into packed 32-bit sensor registers.
 * Create turns a raw byte payload into an instance, and Data exposes the temperature, the humidity
 * and eight status flags. Calibration builds an eight-byte command with a clamped duration.
 * SensorEdit clamps and reconciles the requested intervals, setpoints, buffers and fan timings. It
 * writes each value through a Set helper that replaces one byte of MinimumThreshold,
 * MaximumThreshold, Hysteresis or Calibration1 to Calibration4, then marks which configuration
 * groups are dirty. Each Get helper reads the same byte back, rescaling where its setter expects
 * scaled units.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    /// <summary>
    /// Instances hold one decoded reading. The static members work on whatever sensor object is
    /// passed in and keep no state of their own.
    /// </summary>
    public class ThermostatBase : _ApplicationBase
    {
        static public long BelvadorApplicationID
        {
            get 
            { 
                return 97; 
            }
        }

        static public eApplicationProfileType ProfileType
        {
            get 
            {
                return eApplicationProfileType.Interval;
            }
        }

        /// <summary>
        /// Degrees as decoded by Create: a signed 16-bit count of hundredths, so the range is
        /// -327.68 to 327.67.
        /// </summary>
        public double Temperature { get; set; }
        /// <summary>
        /// Same hundredths scale as Temperature, read from payload bytes 2-3.
        /// </summary>
        public double Humidity { get; set; }
        /// <summary>
        /// This flag and the seven below each come from one bit of payload byte 4, from Heater at
        /// bit 0 through SettingsLockout at bit 7.
        /// </summary>
        public bool Heater { get; set; }
        public bool Cooler { get; set; }
        public bool FanState { get; set; }
        public bool OccupancyState { get; set; }
        public bool FanOverride { get; set; }
        public bool OccupiedOverride { get; set; }
        public bool UnoccupiedOverride { get; set; }
        public bool SettingsLockout { get; set; }
        /// <summary>
        /// Builds a new list on every read, so it is a snapshot of the properties at that moment.
        /// Entries follow the same order as the bits decoded in Create.
        /// </summary>
        public override List<Datum> Data
        {
            get 
            {
                return new List<Datum>()
                {
                    new Datum("Temperature", Temperature),
                    new Datum("Humidity", Humidity),
                    new Datum("Heater", Heater),
                    new Datum("Cooler", Cooler),
                    new Datum("FanState", FanState),
                    new Datum("OccupancyState", OccupancyState),
                    new Datum("FanOverride", FanOverride),
                    new Datum("OccupiedOverride", OccupiedOverride),
                    new Datum("UnoccupiedOverride", UnoccupiedOverride),
                    new Datum("SettingsLockout", SettingsLockout)
                };
            }
        }

        #region Create Application
        /// <summary>
        /// Expects at least five bytes; a shorter array makes BitConverter or the index into byte 4
        /// throw. Both 16-bit values are read in BitConverter's platform byte order.
        /// </summary>
        static public ThermostatBase Create(int state, byte[] rawData)
        {
            ThermostatBase retVal = new ThermostatBase();

            // For example, bytes 0x34 0x08 on a little-endian machine give 0x0834 = 2100, so
            // Temperature is 21.0. Bytes 0xFF 0xFF give -1, so the result is -0.01.
            retVal.Temperature = (double)(BitConverter.ToInt16(rawData, 0)) / 100.0;
            retVal.Humidity = (double)(BitConverter.ToInt16(rawData, 2)) / 100.0;
            // If byte 4 is 0x05, bits 0 and 2 are set, so Heater and FanState are true and the
            // other six flags are false.
            retVal.Heater = (GetBit(rawData[4], 0));
            retVal.Cooler = (GetBit(rawData[4], 1));
            retVal.FanState = (GetBit(rawData[4], 2));
            retVal.OccupancyState = (GetBit(rawData[4], 3));
            retVal.FanOverride = (GetBit(rawData[4], 4));
            retVal.OccupiedOverride = (GetBit(rawData[4], 5));
            retVal.UnoccupiedOverride = (GetBit(rawData[4], 6));
            retVal.SettingsLockout = (GetBit(rawData[4], 7));

            return retVal;
        }

        /// <summary>
        /// Shifts 1 left by bitnumber to build the mask, so bitnumber 0 tests the lowest bit. For
        /// bitnumber 8 to 31 the mask lies outside any byte value, so the result is false.
        /// </summary>
        public static bool GetBit(byte b, int bitnumber)
        {
            return (b & (1 << bitnumber)) != 0;
        }
        #endregion

        /// <summary>
        /// Returns an eight-byte message: a fixed first byte, four bytes of sensorID, subACTL, then
        /// the duration as a 16-bit count in bytes 6-7.
        /// </summary>
        static public byte[] Calibration(long sensorID, byte subACTL, int minutes)
        {
            // The size is fixed, and every byte of the array is written below.
            int maxDataSize = 8;
            byte[] retVal = new byte[maxDataSize];

            retVal[0] = 0x74;

            // GetBytes of a long yields eight bytes in platform order. Only the first four are
            // copied, which on a little-endian machine are the low 32 bits of the ID.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, retVal, 1, 4);
            retVal[5] = subACTL;

            //Start Calibration
            if (minutes > 720)
                minutes = 720;
            // The duration is held to 1..720, so 0 becomes 1 and 1000 becomes 720. After this
            // clamp, Convert.ToUInt16 cannot overflow.
            if (minutes < 1)
                minutes = 1;

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(minutes)), 0, retVal, 6, 2);

            return retVal;
        }

        /// <summary>
        /// Starts from the base class defaults for this version and platform, overwrites seven keys
        /// and returns that same dictionary.
        /// </summary>
        static public Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> Defaults = _ApplicationBase.GetDefaults(version, platform);

            // Each value is a whole packed register image, laid out as the Get and Set helpers
            // below read it. Convert.ToInt64 keeps every entry typed as long.
            Defaults["DefaultMinimumThreshold"] = Convert.ToInt64(813181056);
            Defaults["DefaultMaximumThreshold"] = Convert.ToInt64(1347435620);
            Defaults["DefaultHysteresis"] = Convert.ToInt64(61441);
            Defaults["DefaultCalibration1"] = Convert.ToInt64(6553600);
            Defaults["DefaultCalibration2"] = Convert.ToInt64(34215937);
            Defaults["DefaultCalibration3"] = Convert.ToInt64(9439744);
            Defaults["DefaultCalibration4"] = Convert.ToInt64(66978562);

            return Defaults;
        }

        /// <summary>
        /// Sets the report interval without the clamping that SensorEdit applies, and lowers
        /// ActiveStateInterval when it is larger. For example, heartBeat 5 with ActiveStateInterval
        /// 10 leaves both at 5.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            //HeartBeat minutes
            sens.ReportInterval = heartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                //ActiveStateReportInterval minutes

                sens.ActiveStateInterval = sens.ReportInterval;
            }

            // This is an assignment, so passing false clears a dirty flag that was already set.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Any nullable argument left null keeps its stored setting, but both the unoccupied and
        /// occupied thresholds and buffers are always re-read, re-clamped and rewritten. There is
        /// no rollback, so an exception part-way leaves the earlier writes on the sensor; hassaved
        /// is set true only when the method reaches its end.
        /// </summary>
        static public void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, double? CoolingThreshold,
            double? HeatingThreshold, double? CoolingBuffer, double? HeatingBuffer, double? OccupiedCoolingThreshold, double? OccupiedHeatingThreshold,
            double? OccupiedCoolingBuffer, double? OccupiedHeatingBuffer, bool? AwareStateTriggers, int? OccupiedTimeout, int? FanControl, int? FanPeriod, int? FanOnInterval,
            int? FanStartTimeForHeater, int? FanStopTimeForHeater, int? FanStartDelayForCooler, int? FanStopDelayForCooler, out bool hassaved)
        {
            // new Version throws if FirmwareVersion is not a parsable version string, and this
            // happens before any setting is changed.
            Dictionary<string, object> Defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // These record which register groups this call touched. At the end they are assigned
            // to the sensor's dirty flags rather than OR'd in, so the flag of an untouched group
            // is cleared.
            bool effectsGeneralConfig = false;
            bool effectsGeneralConfig2 = false;
            bool effectsProfileConfig = false;
            bool effectsProfileConfig2 = false;
            double PCool;
            double PHeat;
            double PCoolBuff;
            double PHeatBuff;
            double OCool;
            double OHeat;
            double OCoolBuff;
            double OHeatBuff;

            // Minutes, held to 0.017..720. When both intervals are given, the aware interval is
            // first capped to heartBeat here, before its own clamp below.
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
                    // With no new aware interval, a stored active interval longer than the new
                    // heartbeat is lowered to match it. For example, heartBeat 2 with
                    // ActiveStateInterval 10 makes both 2.
                    if (heartBeat < sens.ActiveStateInterval)
                        //ActiveStateReportInterval minutes
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }


                //HeartBeat minutes
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                effectsGeneralConfig = true;
            }

            // Clamped to the same range, then capped to the new heartbeat or, if none was given,
            // to the stored ReportInterval. For example, aware 30 with ReportInterval 10 and no
            // heartBeat stores 10.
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
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                //ActiveStateReportInterval minutes
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                effectsGeneralConfig = true;
            }


            // Missing values come from the stored bytes, which are in quarter degrees. With no
            // arguments and in-range stored values, the rewrite therefore reproduces them.
            PCool = CoolingThreshold ?? GetCoolingThreshold(sens);
            PHeat = HeatingThreshold ?? GetHeatingThreshold(sens);
            PCoolBuff = CoolingBuffer ?? GetCoolingBuffer(sens);
            PHeatBuff = HeatingBuffer ?? GetHeatingBuffer(sens);

            // Changing setpoint to a valid 2 degree gap
            if (PCool < 15)
                PCool = 15;
            if (PCool > 40)
                PCool = 40;
            if (PHeat < 5)
                PHeat = 5;
            if (PHeat > 30)
                PHeat = 30;

            // Cooling has been held to 15..40 and heating to 5..30. When cooling is already at
            // least 2 above heating, both are written as they are.
            if (PCool - PHeat >= 2)
            {
                // Stored as quarter-degree counts: 21.3 × 4 = 85.2 rounds to 85, which reads back
                // as 21.25. Math.Round rounds halves to even, so 20.125 gives 80.5 and then 80.
                SetHeatingThreshold(sens, Convert.ToInt32(Math.Round(PHeat * 4)));
                SetCoolingThreshold(sens, Convert.ToInt32(Math.Round(PCool * 4)));

            }
            else
            {
                // The gap is raised in whole steps until it is at least 2 and cooling would end at
                // least 2 above heating, then added onto cooling. For example, cooling 20 and
                // heating 19.5 give a gap of 0.5, which becomes 2.5, so cooling becomes 22.5.
                double emiChange = PCool - PHeat;
                while (emiChange < 2 || PCool + emiChange - PHeat < 2)
                    emiChange = emiChange + 1;
                PCool = PCool + emiChange;
                SetHeatingThreshold(sens, Convert.ToInt32(Math.Round(PHeat * 4)));
                SetCoolingThreshold(sens, Convert.ToInt32(Math.Round(PCool * 4)));
            }

            // A cooling buffer above the cooling setpoint is reset to 2 below it, and a heating
            // buffer below the heating setpoint is reset to 2 above it. For example, heating 20,
            // cooling 24, cooling buffer 25 and heating buffer 19 become buffers of 22 and 22.
            if (PCoolBuff > PCool)
                PCoolBuff = PCool - 2;
            if (PHeatBuff < PHeat)
                PHeatBuff = PHeat + 2;

            // Buffer value changes
            if (PHeatBuff <= PCoolBuff)
            {
                SetHeatingBuffer(sens, Convert.ToInt32(Math.Round(PHeatBuff * 4)));
                SetCoolingBuffer(sens, Convert.ToInt32(Math.Round(PCoolBuff * 4)));

            }
            else
            {
                // If the heating buffer still exceeds the cooling buffer, it is lowered to equal
                // it. For example, heating buffer 23 and cooling buffer 22 both store 22, which is
                // 88 quarter units.
                PHeatBuff = PCoolBuff;
                SetHeatingBuffer(sens, Convert.ToInt32(Math.Round(PHeatBuff * 4)));
                SetCoolingBuffer(sens, Convert.ToInt32(Math.Round(PCoolBuff * 4)));
            }

            // Set unconditionally, so ProfileConfigDirty ends true on every call.
            effectsProfileConfig = true;

            // The occupied setpoints go through the same clamp and gap rules as the unoccupied
            // ones, but are stored in MaximumThreshold.
            OCool = OccupiedCoolingThreshold ?? GetOccupiedCoolingThreshold(sens);
            OHeat = OccupiedHeatingThreshold ?? GetOccupiedHeatingThreshold(sens);
            OCoolBuff = OccupiedCoolingBuffer ?? GetOccupiedCoolingBuffer(sens);
            OHeatBuff = OccupiedHeatingBuffer ?? GetOccupiedHeatingBuffer(sens);

            // Changing setpoint to a valid 2 degree gap
            if (OCool < 15)
                OCool = 15;
            if (OCool > 40)
                OCool = 40;
            if (OHeat < 5)
                OHeat = 5;
            if (OHeat > 30)
                OHeat = 30;

            if (OCool - OHeat >= 2)
            {
                SetOccupiedHeatingThreshold(sens, Convert.ToInt32(Math.Round(OHeat * 4)));
                SetOccupiedCoolingThreshold(sens, Convert.ToInt32(Math.Round(OCool * 4)));

            }
            else
            {
                // Example: occupied cooling 15 and heating 30 give a gap of -15. The loop counts
                // up to 17, the first change that leaves cooling 2 above heating, so cooling
                // becomes 32, stored as 128.
                double emiChangeOccupied = OCool - OHeat;
                while (emiChangeOccupied < 2 || OCool + emiChangeOccupied - OHeat < 2)
                    emiChangeOccupied = emiChangeOccupied + 1;
                OCool = OCool + emiChangeOccupied;
                SetOccupiedHeatingThreshold(sens, Convert.ToInt32(Math.Round(OHeat * 4)));
                SetOccupiedCoolingThreshold(sens, Convert.ToInt32(Math.Round(OCool * 4)));
            }

            // Buffer value changes
            if (OHeatBuff <= OCoolBuff)
            {
                SetOccupiedHeatingBuffer(sens, Convert.ToInt32(Math.Round(OHeatBuff * 4)));
                SetOccupiedCoolingBuffer(sens, Convert.ToInt32(Math.Round(OCoolBuff * 4)));

            }
            else
            {
                // Here the buffers are not first moved relative to the setpoints; only the rule
                // that the heating buffer must not exceed the cooling buffer is enforced.
                OHeatBuff = OCoolBuff;
                SetOccupiedHeatingBuffer(sens, Convert.ToInt32(Math.Round(OHeatBuff * 4)));
                SetOccupiedCoolingBuffer(sens, Convert.ToInt32(Math.Round(OCoolBuff * 4)));
            }

            effectsProfileConfig = true;

            int temp;
            if (AwareStateTriggers != null)
            {
                // Convert.ToInt32 of a bool gives 1 for true and 0 for false, and the result goes
                // into the low byte of Hysteresis.
                temp = Convert.ToInt32(AwareStateTriggers);
                SetAwareStateTriggers(sens, temp);

                effectsProfileConfig = true;
            }

            if (OccupiedTimeout != null)
            {
                // Held to 5..720 and stored in steps of 5. So 720 stores 144, and 7 stores 1
                // because integer division truncates, which GetOccupiedTimeout reads back as 5.
                temp = (int)OccupiedTimeout;
                if (temp < 5)
                    temp = 5;
                if (temp > 720)
                    temp = 720;
                SetOccupiedTimeout(sens, temp / 5);
                effectsProfileConfig2 = true;
            }

            if (FanControl != null)
            {
                // Only 0 to 3 are kept; values outside that range are pinned to the nearer end.
                temp = (int)FanControl;
                if (temp < 0)
                    temp = 0;
                if (temp > 3)
                    temp = 3;
                SetFanControl(sens, temp);
                effectsProfileConfig2 = true;
            }

            if (FanPeriod != null)
            {
                // Stored unscaled in one byte, which the 0..240 range fits.
                temp = (int)FanPeriod;
                if (temp < 0)
                    temp = 0;
                if (temp > 240)
                    temp = 240;
                SetFanOnPeriod(sens, temp);
                effectsProfileConfig2 = true;
            }

            if (FanOnInterval != null)
            {
                temp = (int)FanOnInterval;
                if (temp < 0)
                    temp = 0;
                if (temp > 720)
                    temp = 720;
                // Like the timeout, this is stored in steps of 5: the range 0..720 becomes 0..144,
                // and 12 becomes 2, which reads back as 10.
                temp = temp/5;
                SetFanOnInterval(sens, temp);
                effectsProfileConfig2 = true;
            }
            if (FanStartTimeForHeater != null)
            {
                temp = (int)FanStartTimeForHeater;
                if (temp < -300)
                    temp = -300;
                if (temp > 300)
                    temp = 300;
                // Signed values of -300..300 become -60..60. Division truncates toward zero, so
                // -17 gives -3, which is stored as byte 0xFD and read back as -15.
                temp = temp / 5;
                SetFanStartTimeForHeater(sens, temp);
                effectsProfileConfig2 = true;
            }

            if (FanStopTimeForHeater != null)
            {
                temp = (int)FanStopTimeForHeater;
                if (temp < -300)
                    temp = -300;
                if (temp > 300)
                    temp = 300;
                temp = temp / 5;
                SetFanStopTimeForHeater(sens, temp);
                effectsProfileConfig2 = true;
            }

            if (FanStartDelayForCooler != null)
            {
                temp = (int)FanStartDelayForCooler;
                if (temp < -300)
                    temp = -300;
                if (temp > 300)
                    temp = 300;
                temp = temp / 5;
                SetFanStartDelayForCooler(sens, temp);
                effectsProfileConfig2 = true;
            }

            if (FanStopDelayForCooler != null)
            {
                temp = (int)FanStopDelayForCooler;
                if (temp < -300)
                    temp = -300;
                if (temp > 300)
                    temp = 300;
                temp = temp / 5;
                SetFanStopDelayForCooler(sens, temp);
                effectsProfileConfig2 = true;
            }

            // Ends true only when a heartbeat or an aware interval was given.
            sens.GeneralConfigDirty = effectsGeneralConfig;
            // Nothing in this method sets effectsGeneralConfig2, so GeneralConfig2Dirty always
            // ends false here.
            sens.GeneralConfig2Dirty = effectsGeneralConfig2;
            sens.ProfileConfigDirty = effectsProfileConfig;
            sens.ProfileConfig2Dirty = effectsProfileConfig2;

            hassaved = true;

        }


        /// <summary>
        /// MinimumThreshold packs the unoccupied settings one per byte, in quarter degrees: cooling
        /// setpoint in bits 0-7, heating setpoint in 8-15, cooling buffer in 16-23 and heating
        /// buffer in 24-31. Each setter clears only its own byte.
        /// </summary>
        static public void SetCoolingThreshold(BaseApplication.ISensor sensor, int value)
        {
            // Convert.ToUInt32 throws OverflowException if the stored value is negative or above
            // uint.MaxValue.
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            sensorMinimumThreshold = sensorMinimumThreshold & 0xFFFFFF00;
            sensor.MinimumThreshold = sensorMinimumThreshold | (uint)(value & 0x000000FF);
        }

        static public double GetCoolingThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            // For example, a low byte of 88 reads as 22.0 degrees.
            return (sensorMinimumThreshold & 0x000000FF) / 4.0;
        }

        static public void SetHeatingThreshold(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            sensorMinimumThreshold = sensorMinimumThreshold & 0xFFFF00FF;
            // value is not masked before the shift, so it must be 0..255 to stay within bits 8-15.
            // SensorEdit's clamps keep it at most 120.
            sensor.MinimumThreshold = sensorMinimumThreshold | (uint)(value << 8);
        }

        static public double GetHeatingThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            return ((sensorMinimumThreshold & 0x0000FF00) >> 8) / 4.0;
        }

        static public void SetCoolingBuffer(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            sensorMinimumThreshold = sensorMinimumThreshold & 0xFF00FFFF;
            sensor.MinimumThreshold = sensorMinimumThreshold | (UInt32)(value << 16);
        }

        /// <summary>
        /// Returns degrees as the byte divided by 4, so the range is 0..63.75.
        /// </summary>
        static public double GetCoolingBuffer(BaseApplication.ISensor sensor)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            return ((sensorMinimumThreshold & 0x00FF0000) >> 16) / 4.0;
        }

        static public void SetHeatingBuffer(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            // The shift by 24 keeps only the low byte of value, in bits 24-31; its higher bits are
            // shifted out.
            sensorMinimumThreshold = sensorMinimumThreshold & 0x00FFFFFF;
            sensor.MinimumThreshold = sensorMinimumThreshold | (UInt32)(value << 24);
        }

        static public double GetHeatingBuffer(BaseApplication.ISensor sensor)
        {
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MinimumThreshold);
            return ((sensorMinimumThreshold & 0xFF000000) >> 24) / 4.0;
        }

        /// <summary>
        /// MaximumThreshold uses the same four-byte layout as MinimumThreshold, here for the
        /// occupied setpoints and buffers.
        /// </summary>
        static public void SetOccupiedCoolingThreshold(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            sensorMaximumThreshold = sensorMaximumThreshold & 0xFFFFFF00;
            sensor.MaximumThreshold = sensorMaximumThreshold | (uint)(value & 0x000000FF);
        }

        static public double GetOccupiedCoolingThreshold(BaseApplication.ISensor sensor)
        {
            // Reads MaximumThreshold, whatever the local variable is called.
            uint sensorMinimumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            return (sensorMinimumThreshold & 0x000000FF) / 4.0;
        }

        static public void SetOccupiedHeatingThreshold(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            sensorMaximumThreshold = sensorMaximumThreshold & 0xFFFF00FF;
            sensor.MaximumThreshold = sensorMaximumThreshold | (uint)(value << 8);
        }

        static public double GetOccupiedHeatingThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            return ((sensorMaximumThreshold & 0x0000FF00) >> 8) / 4.0;
        }

        static public void SetOccupiedCoolingBuffer(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            sensorMaximumThreshold = sensorMaximumThreshold & 0xFF00FFFF;
            sensor.MaximumThreshold = sensorMaximumThreshold | (UInt32)(value << 16);
        }

        static public double GetOccupiedCoolingBuffer(BaseApplication.ISensor sensor)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            return ((sensorMaximumThreshold & 0x00FF0000) >> 16) / 4.0;
        }

        static public void SetOccupiedHeatingBuffer(BaseApplication.ISensor sensor, int value)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            sensorMaximumThreshold = sensorMaximumThreshold & 0x00FFFFFF;
            sensor.MaximumThreshold = sensorMaximumThreshold | (UInt32)(value << 24);
        }

        static public double GetOccupiedHeatingBuffer(BaseApplication.ISensor sensor)
        {
            uint sensorMaximumThreshold = Convert.ToUInt32(sensor.MaximumThreshold);
            return ((sensorMaximumThreshold & 0xFF000000) >> 24) / 4.0;
        }

        /// <summary>
        /// Hysteresis packs the aware-state trigger flag in bits 0-7, the upper and lower
        /// temperature aware thresholds in 8-15 and 16-23, and the temperature aware buffer in
        /// 24-31. The last three are in quarter degrees.
        /// </summary>
        static public void SetAwareStateTriggers(BaseApplication.ISensor sensor, int value)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            sensorHysteresis = sensorHysteresis & 0xFFFFFF00;
            sensor.Hysteresis = sensorHysteresis | (UInt32)(value & 0x000000FF);
        }

        static public int GetAwareStateTriggers(BaseApplication.ISensor sensor)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            // Returned raw, with no scaling.
            return (int)(sensorHysteresis & 0x000000FF);
        }

        /// <summary>
        /// Takes the raw quarter-degree count, while the getter returns degrees, so pass 88 for
        /// 22.0.
        /// </summary>
        static public void SetTemperatureUpperAwareThreshold(BaseApplication.ISensor sensor, int value)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            sensorHysteresis = sensorHysteresis & 0xFFFF00FF;
            sensor.Hysteresis = sensorHysteresis | (UInt32)(value << 8);
        }

        static public double GetTemperatureUpperAwareThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            return ((sensorHysteresis & 0x0000FF00) >> 8) / 4.0;
        }

        static public void SetTemperatureLowerAwareThreshold(BaseApplication.ISensor sensor, int value)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            sensorHysteresis = sensorHysteresis & 0xFF00FFFF;
            sensor.Hysteresis = sensorHysteresis | (UInt32)(value << 16);
        }

        static public double GetTemperatureLowerAwareThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            return ((sensorHysteresis & 0x00FF0000) >> 16) / 4.0;
        }

        /// <summary>
        /// As with the other byte-24 setters, only the low byte of value survives the shift.
        /// </summary>
        static public void SetTemperatureAwareStateBuffer(BaseApplication.ISensor sensor, int value)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            sensorHysteresis = sensorHysteresis & 0x00FFFFFF;
            sensor.Hysteresis = sensorHysteresis | (UInt32)(value << 24);
        }

        static public double GetTemperatureAwareStateBuffer(BaseApplication.ISensor sensor)
        {
            uint sensorHysteresis = Convert.ToUInt32(sensor.Hysteresis);
            return ((sensorHysteresis & 0xFF000000) >> 24) / 4.0;
        }

        /// <summary>
        /// Calibration1 packs the temperature offset in bits 0-7 and the humidity offset in 8-15,
        /// both signed tenths, then the humidity upper and lower aware thresholds in 16-23 and
        /// 24-31. An sbyte masked with 0xFF keeps its two's-complement byte, so -15 stores 0xF1.
        /// </summary>
        static public void SetTemperatureOffset(BaseApplication.ISensor sensor, sbyte value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration1);
            sensorCalibration = sensorCalibration & 0xFFFFFF00;
            sensor.Calibration1 = sensorCalibration | (uint)(value & 0x000000FF);
        }

        static public double GetTemperatureOffset(BaseApplication.ISensor sensor)
        {
            int sensorCalibration = Convert.ToInt32(sensor.Calibration1);
            // Casting the byte to sbyte restores the sign, so 0xF1 reads as -15 and the offset is
            // -1.5.
            return ((sbyte)(sensorCalibration & 0x000000FF)) / 10.0;
        }

        static public void SetHumidityOffset(BaseApplication.ISensor sensor, int value)
        {
            // value is masked to one byte before shifting, so a negative value stays in bits 8-15.
            int sensorCalibration = (int)(Convert.ToInt32(sensor.Calibration1) & 0xFFFF00FF);
            sensor.Calibration1 = sensorCalibration | ((value & 0x000000FF) << 8);
        }

        static public double GetHumidityOffset(BaseApplication.ISensor sensor)
        {
            Int64 sensorCalibration = Convert.ToInt32(sensor.Calibration1);
            // Byte 1 is shifted down and its sign restored the same way. For example, 0xEC gives
            // -20, so the offset is -2.0.
            return ((sbyte)((sensorCalibration & 0x0000FF00) >> 8)) / 10.0;
        }

        /// <summary>
        /// value is rounded half-to-even to a whole number before it is stored, so 40.5 stores 40.
        /// </summary>
        static public void SetHumidityUpperAwareThreshold(BaseApplication.ISensor sensor, double value)
        {
            int roundedValue = Convert.ToInt32(Math.Round(value));
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration1);
            sensorCalibration = sensorCalibration & 0xFF00FFFF;
            sensor.Calibration1 = sensorCalibration | (UInt32)(roundedValue << 16);
        }

        static public sbyte GetHumidityUpperAwareThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration1);
            // Read as a signed byte, so stored values above 127 come back negative; the round trip
            // holds only for 0..127.
            return ((sbyte)((sensorCalibration & 0x00FF0000) >> 16));
        }

        static public void SetHumidityLowerAwareThreshold(BaseApplication.ISensor sensor, double value)
        {
            int roundedValue = Convert.ToInt32(Math.Round(value));
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration1);
            sensorCalibration = sensorCalibration & 0x00FFFFFF;
            sensor.Calibration1 = sensorCalibration | (UInt32)(roundedValue << 24);
        }

        static public sbyte GetHumidityLowerAwareThreshold(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration1);
            return ((sbyte)((sensorCalibration & 0xFF000000) >> 24));
        }

        /// <summary>
        /// Calibration2 packs the occupancy-detection enable in bits 0-7, the occupied timeout in
        /// 8-15 (in steps of 5), the sampling interval in 16-23 and the minimum off-state time in
        /// 24-31.
        /// </summary>
        static public void SetEnableOccupancyDetection(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            sensorCalibration = sensorCalibration & 0xFFFFFF00;
            sensor.Calibration2 = sensorCalibration | (UInt32)(value & 0x000000FF);
        }

        static public sbyte GetEnableOccupancyDetection(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            return ((sbyte)(sensorCalibration & 0x000000FF));
        }

        static public void SetOccupiedTimeout(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            sensorCalibration = sensorCalibration & 0xFFFF00FF;
            // Expects the already-divided step count, which is what SensorEdit passes as temp / 5.
            sensor.Calibration2 = sensorCalibration | (UInt32)(value << 8);
        }

        static public int GetOccupiedTimeout(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            // Multiplies back by 5, so a stored 144 returns 720.
            return ((int)((sensorCalibration & 0x0000FF00) >> 8)) * 5;
        }

        static public void SetSamplingInterval(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            sensorCalibration = sensorCalibration & 0xFF00FFFF;
            sensor.Calibration2 = sensorCalibration | (UInt32)(value << 16);
        }

        /// <summary>
        /// Returned as a signed byte with no scaling.
        /// </summary>
        static public sbyte GetSamplingInterval(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            return ((sbyte)((sensorCalibration & 0x00FF0000) >> 16));
        }

        static public void SetMinimumOffStateTime(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            sensorCalibration = sensorCalibration & 0x00FFFFFF;
            sensor.Calibration2 = sensorCalibration | (UInt32)(value << 24);
        }

        static public sbyte GetMinimumOffStateTime(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration2);
            return ((sbyte)((sensorCalibration & 0xFF000000) >> 24));
        }


        /// <summary>
        /// Calibration3 packs fan control in bits 0-7, the fan on period in 8-15, the fan on
        /// interval in 16-23 (in steps of 5) and the humidity aware buffer in 24-31. These setters
        /// mask value to one byte.
        /// </summary>
        static public void SetFanControl(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            sensorCalibration = sensorCalibration & 0xFFFFFF00;
            sensor.Calibration3 = sensorCalibration | (UInt32)(value & 0x000000FF);
        }

        static public int GetFanControl(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            // The sbyte result is widened back to int, so the values 0..3 that SensorEdit writes
            // read back unchanged.
            sbyte retVal = ((sbyte)(sensorCalibration & 0x000000FF));
            return retVal;
        }

        static public void SetFanOnPeriod(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            sensorCalibration = sensorCalibration & 0xFFFF00FF;
            sensor.Calibration3 = sensorCalibration | (UInt32)((value & 0x000000FF) << 8);
        }

        static public int GetFanOnPeriod(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            int retVal = ((int)((sensorCalibration & 0x0000FF00) >> 8));
            return retVal;
        }

        static public void SetFanOnInterval(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            sensorCalibration = sensorCalibration & 0xFF00FFFF;
            sensor.Calibration3 = sensorCalibration | (UInt32)((value & 0x000000FF) << 16);
        }

        static public int GetFanOnInterval(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            int retVal = ((int)((sensorCalibration & 0x00FF0000) >> 16));
            // Multiplied by 5 to undo the division in SensorEdit, so a stored 144 returns 720.
            return retVal *5;
        }

        static public void SetHumidityAwareStateBuffer(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            sensorCalibration = sensorCalibration & 0x00FFFFFF;
            sensor.Calibration3 = sensorCalibration | (UInt32)((value & 0x000000FF) << 24);
        }

        static public sbyte GetHumidityAwareStateBuffer(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration3);
            sbyte retVal = ((sbyte)((sensorCalibration & 0xff000000) >> 24));
            return retVal;
        }

        /// <summary>
        /// Calibration4 holds four signed fan timings, one per byte, in steps of 5: heater start in
        /// bits 0-7, heater stop in 8-15, cooler start delay in 16-23 and cooler stop delay in
        /// 24-31. Masking with 0xFF stores negative counts in two's complement.
        /// </summary>
        static public void SetFanStartTimeForHeater(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            sensorCalibration = sensorCalibration & 0xFFFFFF00;
            sensor.Calibration4 = sensorCalibration | (UInt32)((value & 0x000000FF) );
        }

        static public Int16 GetFanStartTimeForHeater(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            sbyte x = ((sbyte)(sensorCalibration & 0x0000000FF));
            // The sbyte cast restores the sign before scaling, so byte 0xF4 (-12) returns -60. The
            // readable range is -640..635, though SensorEdit writes only -300..300.
            Int16 retVal = (Int16)(x*5);
            return retVal;
        }

        static public void SetFanStopTimeForHeater(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            sensorCalibration = sensorCalibration & 0xFFFF00FF;
            sensor.Calibration4 = sensorCalibration | (UInt32)((value & 0x000000FF)<<8);
        }

        static public Int16 GetFanStopTimeForHeater(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            // Decoded the same way as the heater start time, from bits 8-15.
            sbyte x = ((sbyte)((sensorCalibration & 0x0000FF00)>> 8));
            Int16 retVal = (Int16)(x * 5);
            return retVal;
        }

        static public void SetFanStartDelayForCooler(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            sensorCalibration = sensorCalibration & 0xFF00FFFF;
            sensor.Calibration4 = sensorCalibration | (UInt32)((value & 0x000000FF) << 16);
        }

        static public Int16 GetFanStartDelayForCooler(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            // Decoded the same way, from bits 16-23.
            sbyte x = ((sbyte)((sensorCalibration & 0x00FF0000) >> 16));
            Int16 retVal = (Int16)(x * 5);
            return retVal;
        }

        static public void SetFanStopDelayForCooler(BaseApplication.ISensor sensor, int value)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            sensorCalibration = sensorCalibration & 0x00FFFFFF; 
            sensor.Calibration4 = sensorCalibration | (UInt32)((value & 0x000000FF) << 24);
        }

        static public Int16 GetFanStopDelayForCooler(BaseApplication.ISensor sensor)
        {
            uint sensorCalibration = Convert.ToUInt32(sensor.Calibration4);
            // Bits 24-31 are shifted down to the low byte, and the sbyte cast restores the sign as
            // for the other three timings.
            sbyte x = ((sbyte)((sensorCalibration & 0xFF000000) >> 24));
            Int16 retVal = (Int16)(x * 5);
            return retVal;
        }

      
    }
}
