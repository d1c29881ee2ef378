/*
 * Decodes thermostat readings from a raw byte payload and packs thermostat settings into
 * byte-sized slots and single bits of a sensor's MinimumThreshold, MaximumThreshold, Hysteresis
 * and Calibration1–4 fields. Create fills the reading properties from fixed byte offsets, and Data
 * publishes a subset of them as named datums. SensorEdit takes any mix of optional settings,
 * clamps each one, and writes it through the Set helpers, which keep the other bytes of the shared
 * field intact. It then records which configuration groups changed. Several later steps in
 * SensorEdit read back values that earlier steps may have just written, so the order of its steps
 * matters.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador
{
    /// <summary>
    /// Holds one decoded reading in its instance properties; all configuration work is done by
    /// static helpers that act on an ISensor passed in.
    /// </summary>
    public class MultiStageThermostatBase : _ApplicationBase
    {
        #region Properties
        public static long BelvadorApplicationID { get { return 125; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        public double Temperature { get; set; }
        public double Humidity { get; set; }
        public bool Heat1 { get; set; }
        public bool Heat2 { get; set; }
        public bool Heat3 { get; set; }
        public bool Cool1 { get; set; }
        public bool Cool2 { get; set; }
        public bool Fan { get; set; }
        public bool HeatPump1 { get; set; }
        public bool HeatPump2 { get; set; }
        /// <summary>
        /// Create fills this from only the two low bits of payload byte 5, so after decoding it
        /// holds 0–3.
        /// </summary>
        public int ReversingValve { get; set; }
        public bool AuxHeat { get; set; }
        public bool EmergencyHeatOverride { get; set; }
        public bool OccupancyState { get; set; }
        public bool FanOverrideMode { get; set; }
        public bool OccupiedOverride { get; set; }
        public bool UnoccupiedOverride { get; set; }
        public bool SettingsLockout { get; set; }
        /// <summary>
        /// Raw system-type code from payload byte 8; SystemTypeStringValue turns it into text by
        /// indexing systemTypeDefinitions.
        /// </summary>
        public int SystemType { get; set; }
        /// <summary>
        /// Holds display text rather than the numeric code: Create passes payload byte 9 through
        /// ModeStringValue, so an unknown code is stored as an empty string.
        /// </summary>
        public string Mode { get; set; }
        /// <summary>
        /// Raw status byte; Data treats 1 as heating and 2 as cooling, and any other value reports
        /// neither.
        /// </summary>
        public int HvacStatus { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // Heating and Cooling come from HvacStatus alone, not from the per-stage Heat and
                // Cool bits. For example, HvacStatus 2 gives Heating false and Cooling true even
                // if Heat1 is set. Only these six values are published.
                return new List<Datum>() {
                        new Datum("Temperature", Temperature),
                        new Datum("Humidity", Humidity),
                        new Datum("Heating", HvacStatus == 1),
                        new Datum("Cooling", HvacStatus == 2),
                        new Datum("Fan", Fan),
                        new Datum("OccupancyState", OccupancyState),
                    };
            }
        }

        /// <summary>
        /// Maps mode codes 0–4 to text. Any other code, including negatives, returns an empty
        /// string.
        /// </summary>
        public static string ModeStringValue(int mode)
        {
            string retval = "";
            switch (mode)
            {
                case 0:
                    retval = "Off";
                    break;
                case 1:
                    retval = "Auto";
                    break;
                case 2:
                    retval = "Heat Only";
                    break;
                case 3:
                    retval = "Cool Only";
                    break;
                case 4:
                    retval = "Emergency Heat";
                    break;
                default:
                    retval = "";
                    break;
            }
            return retval;
        }
        /// <summary>
        /// A negative code skips the lookup. A code above 16 makes the array index throw, and the
        /// catch swallows it. In both cases the result is an empty string.
        /// </summary>
        public static string SystemTypeStringValue(int mode)
        {
            string retval = "";
            try
            {
                if (mode >= 0)
                    retval = systemTypeDefinitions[mode];
            }
            catch { }
            return retval;
        }
        /// <summary>
        /// Builds a new 17-entry array on every read, indexed 0–16. This is the same range
        /// SensorEdit enforces for SystemType before packing it.
        /// </summary>
        public static string[] systemTypeDefinitions
        {
            get
            {
                string[] definitions = { "Undefined"
                                    , "Conventional 1 Stage Heating"
                                    , "Conventional 2 Stage Heating"
                                    , "Conventional 3 Stage Heating"
                                    , "Conventional 1 Stage Heating, 1 Stage Cooling"
                                    , "Conventional 2 Stage Heating, 1 Stage Cooling"
                                    , "Conventional 2 Stage Heating, 2 Stage Cooling"
                                    , "Conventional 3 Stage Heating, 2 Stage Cooling"
                                    , "Conventional 1 Stage Heating, 2 Stage Cooling"
                                    , "1 Stage Heat Pump"
                                    , "1 Stage Heat Pump with Aux Heat"
                                    , "1 Stage Heat Pump with Aux Heat and Emergency Heat"
                                    , "2 Stage Heat Pump"
                                    , "2 Stage Heat Pump with Aux Heat"
                                    , "Dual Fuel - 1 Stage heat Pump, 1 Stage Heat"
                                    , "Dual Fuel - 2 Stage heat Pump, 1 Stage Heat"
                                    , "Dual Fuel - 2 Stage heat Pump, 2 Stage Heat"
                                    };
                return definitions;
            }
        }
        /// <summary>
        /// Maps codes 0–7 to text, and codes 1 and 7 give the same text. Negative codes and codes
        /// above 7 return an empty string.
        /// </summary>
        public static string ReversingValveStringValue(int mode)
        {
            string retval = "";
            switch (mode)
            {
                case 0:
                    retval = "Undefined";
                    break;
                case 1:
                    retval = "Undefined/Energized";
                    break;
                case 2:
                    retval = "Cooling/Deenergized";
                    break;
                case 3:
                    retval = "Cooling/Energized";
                    break;
                case 4:
                    retval = "Heating/Deenergized";
                    break;
                case 5:
                    retval = "Heating/Energized";
                    break;
                case 6:
                    retval = "Undefined/Deenergized";
                    break;
                case 7:
                    retval = "Undefined/Energized";
                    break;
                default:
                    retval = "";
                    break;
            }
            return retval;
        }

        #endregion
        /// <summary>
        /// 0	Undefined
        /// 1	Conventional 1 Stage Heating
        /// 2	Conventional 2 Stage Heating
        /// 3	Conventional 3 Stage Heating
        /// 4	Conventional 1 Stage Heating, 1 Stage Cooling
        /// 5	Conventional 2 Stage Heating, 1 Stage Cooling
        /// 6	Conventional 2 Stage Heating, 2 Stage Cooling
        /// 7	Conventional 3 Stage Heating, 2 Stage Cooling
        /// 8	Conventional 1 Stage Heating, 2 Stage Cooling
        /// 9	1 Stage Heat Pump
        /// 10	1 Stage Heat Pump with Aux Heat
        /// 11	1 Stage Heat Pump with Aux Heat and Emergency Heat
        /// 12	2 Stage Heat Pump
        /// 13	2 Stage Heat Pump with Aux Heat
        /// 14	Dual Fuel - 1 Stage heat Pump, 1 Stage Heat
        /// 15	Dual Fuel - 2 Stage heat Pump, 1 Stage Heat
        /// 16	Dual Fuel - 2 Stage heat Pump, 2 Stage Heat
        /// </summary>




        #region static methods

        public static MultiStageThermostatBase Create(int state, byte[] rawData)
        {
            // Reads a payload of at least ten bytes. A shorter array makes the BitConverter calls
            // or the byte indexing throw.
            MultiStageThermostatBase retval = new MultiStageThermostatBase();
            // Bytes 0–1 and 2–3 are signed 16-bit values in hundredths, read in the machine's byte
            // order. For example, bytes F4 08 on a little-endian machine give 2292, which becomes
            // 22.92.
            retval.Temperature = BitConverter.ToInt16(rawData, 0) / 100.0;
            retval.Humidity = BitConverter.ToInt16(rawData, 2) / 100.0;

            // Bytes 4 and 5 are flag bytes read bit by bit with GetBit, where bit 0 is the least
            // significant bit. For example, byte 4 = 0x24 sets only Heat3 (bit 2) and Fan (bit 5).
            byte one = rawData[4];
            byte two = rawData[5];
            byte three = rawData[6];
            retval.Heat1 = GetBit(one, 0);
            retval.Heat2 = GetBit(one, 1);
            retval.Heat3 = GetBit(one, 2);
            retval.Cool1 = GetBit(one, 3);
            retval.Cool2 = GetBit(one, 4);
            retval.Fan = GetBit(one, 5);
            retval.HeatPump1 = GetBit(one, 6);
            retval.HeatPump2 = GetBit(one, 7);
            // The two low bits of byte 5 form a number from 0 to 3 rather than a flag. Bits 2–7 of
            // the same byte are independent flags.
            retval.ReversingValve = two & 0x03;
            retval.AuxHeat = GetBit(two, 2);
            retval.EmergencyHeatOverride = GetBit(two, 3);
            retval.OccupancyState = GetBit(two, 4);
            retval.FanOverrideMode = GetBit(two, 5);
            retval.OccupiedOverride = GetBit(two, 6);
            retval.UnoccupiedOverride = GetBit(two, 7);
            // Byte 6 carries the lockout flag in its bit 0, the bit after byte 5's bits 0-7.
            retval.SettingsLockout = GetBit(three, 0);
            // Bytes 7, 8 and 9 are whole-byte codes; only the mode code is converted to text here.
            retval.HvacStatus = rawData[7];
            retval.SystemType = rawData[8];
            retval.Mode = ModeStringValue(rawData[9]);
            return retval;
        }
        /// <summary>
        /// Tests one bit with a shifted mask. C# uses only the low five bits of the shift count, so
        /// a bitnumber from 8 to 31 tests a bit that a byte never has and returns false.
        /// </summary>
        public static bool GetBit(byte b, int bitnumber)
        {
            return (b & (1 << bitnumber)) != 0;
        }
        /// <summary>
        /// Needs exactly eight bits, otherwise it throws. CopyTo puts BitArray index 0 into the
        /// lowest bit, so a BitArray with only indexes 0 and 3 set yields 9.
        /// </summary>
        public static byte ConvertToByte(BitArray bits)
        {
            if (bits.Count != 8)
            {
                throw new ArgumentException("bits");
            }
            byte[] bytes = new byte[1];
            bits.CopyTo(bytes, 0);
            return bytes[0];
        }
        /// <summary>
        /// Builds an 8-byte command. Byte 0 is a fixed code, bytes 1–4 hold the low four bytes of
        /// sensorID in BitConverter byte order, byte 5 is subACTL, and bytes 6–7 hold minutes as an
        /// unsigned 16-bit value.
        /// </summary>
        public static byte[] Calibration(long sensorID, byte subACTL,int minutes)
        {

            int responseDataSize = 8;

            byte[] data = new byte[responseDataSize];

            data[0] = (byte)116;

            // Only the first four of the eight bytes that BitConverter returns for a long are
            // copied, so on a little-endian machine the upper 32 bits of sensorID are dropped.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);

            data[5] = subACTL;

            // Minutes are clamped to 1–720 before conversion, which keeps Convert.ToUInt16 from
            // throwing. For example, 0 becomes 1, and 1000 becomes 720, stored little-endian as D0
            // 02.
            if (minutes > 720)
                minutes = 720;

            if (minutes < 1)
                minutes = 1;

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(minutes)), 0, data, 6, 2);

            return data;
        }
        /// <summary>
        /// Hides the base method with new. It starts from the base defaults and overwrites seven
        /// entries whose keys name the packed fields that the Set helpers below edit.
        /// </summary>
        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> values = _ApplicationBase.GetDefaults(version, platform);

            values["DefaultMinimumThreshold"] = 1080558676L;
            values["DefaultMaximumThreshold"] = 339481660L;
            values["DefaultHysteresis"] = 1011886150L;
            values["DefaultCalibration1"] = 1114112L;
            values["DefaultCalibration2"] = 33554456L;
            values["DefaultCalibration3"] = 9439744L;
            values["DefaultCalibration4"] = 66978562L;

            return values;
        }

        /// <summary>
        /// Used to modify sensors of specific types, and on specific platforms (used for database sensors, not wireless)
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, int? SystemType, int? HeatCoolMode, double? OccupiedSetpoint, double? TempDelta, int? OccupiedTimeout, double? UnoccupiedHeatingSetpoint, double? UnoccupiedCoolingSetpoint
            , double? Stage2CoolingActivationTime, double? Stage2CoolingActivationThreshold
            , double? Stage2HeatingActivationTime, double? Stage2HeatingActivationThreshold
            , double? Stage3HeatingActivationTime, double? Stage3HeatingActivationThreshold
            , double? Stage4HeatingActivationTime, double? Stage4HeatingActivationThreshold
            , bool? EnableLoadBalancingHeater, bool? EnableLoadBalancingCooler, bool? AwareWhenOccupied, bool? AwareOnStateChange
            , int? ReversingValve, int? FanControl, int? FanPeriod, int? FanOnInterval, int? FanStartTimeForHeater, int? FanStopTimeForHeater, int? FanStartTimeForCooler, int? FanStopTimeForCooler
            , int? failedTransmissionsBeforeLinkMode)
        {
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Dirty flags per configuration group. general covers the report interval, general2
            // covers Recovery, profile1 covers writes to the three threshold fields and
            // Calibration1 bits 16–17, and profile2 covers Calibration2, Calibration3,
            // Calibration4 and Calibration1 bits 18–19.
            bool general = false;
            bool general2 = false;
            bool profile1 = false;
            bool profile2 = false;

            #region Heartbeat

            if (heartBeat != null)
            {
                // The heartbeat is clamped to the range .017–720, and the same value is then
                // applied to both the report interval and the active-state interval.
                if (heartBeat < .017)
                    heartBeat = .017;

                if (heartBeat > 720)
                    heartBeat = 720;

                sens.ReportInterval = heartBeat ?? (double)_ApplicationBase.DefaultReportInterval;
                sens.ActiveStateInterval = sens.ReportInterval;
                general = true;
            }

            #endregion Heartbeat
           
            #region System Type

            // An out-of-range code is reset to 0 rather than clamped to the nearest end, so 20
            // becomes 0, not 16. HeatCoolMode and ReversingValve below follow the same rule.
            if (SystemType != null)
            {
                if (SystemType < 0 || SystemType > 16)
                    SystemType = 0;

                SetSystemType(sens, (int)SystemType);
                profile2 = true;
            }
            #endregion system type

            #region Heat-Cool Mode

            if (HeatCoolMode != null)
            {
                if (HeatCoolMode < 0 || HeatCoolMode > 4)
                    HeatCoolMode = 0;

                SetHeatCoolMode(sens, (int)HeatCoolMode);
                profile2 = true;
            }
            #endregion Heat-Cool Mode

            #region Occupied Setpoint
            // Clamped to 10–37. SetOccupiedSetPoint stores it times four in one byte, and 37 × 4 =
            // 148 still fits.
            if (OccupiedSetpoint != null)
            {
                double tempvalue = OccupiedSetpoint ?? (double)21;
                if (tempvalue < 10)
                    tempvalue = 10;

                if (tempvalue > 37)
                    tempvalue = 37;

                SetOccupiedSetPoint(sens, tempvalue);
                profile1 = true;
            }
            #endregion Occupied Setpoint

            #region Temperature Delta
            // Clamped to 1–5. This step runs before the stage 2 threshold steps, which round the
            // stored delta to use as their floor, so a delta sent in the same call already applies
            // to them.
            if (TempDelta != null)
            {
                double tempvalue = TempDelta ?? (double)1;
                if (tempvalue < 1)
                    tempvalue = 1;

                if (tempvalue > 5)
                    tempvalue = 5;

                SetTempDelta(sens, tempvalue);
                profile1 = true;
            }
            #endregion Temperature Delta

            #region Occupied Timeout
            // Clamped to 5–720 and then rounded to a multiple of 5. An int divided by 5.0 only
            // ends in .0, .2, .4, .6 or .8, so a midpoint never occurs. For example, 12 gives 2.4,
            // which rounds to 2, giving 10, and 13 gives 15.
            if (OccupiedTimeout != null)
            {
                int tempvalue = OccupiedTimeout ?? (int)int.MinValue;
                if (tempvalue < 5)
                    tempvalue = 5;

                if (tempvalue > 720)
                    tempvalue = 720;

                SetOccupiedTimeout(sens, Math.Round(tempvalue / 5.0) * 5);
                profile2 = true;
            }
            #endregion Occupied Timeout

            #region Unoccupied Setpoints
            // Both setpoints must be supplied; if only one is present, neither is written. After
            // each is clamped to 10–37, heating is lowered to cooling if it is higher. For
            // example, heating 30 and cooling 25 give heating 25.
            if (UnoccupiedHeatingSetpoint != null && UnoccupiedCoolingSetpoint != null)
            {
                double temp1 = UnoccupiedHeatingSetpoint ?? (double)16;
                double temp2 = UnoccupiedCoolingSetpoint ?? (double)26;

                if (temp1 < 10)
                    temp1 = 10;

                if (temp2 < 10)
                    temp2 = 10;

                if (temp1 > 37)
                    temp1 = 37;

                if (temp2 > 37)
                    temp2 = 37;

                if (temp1 > temp2)
                    temp1 = temp2;

                // The heating setpoint goes into the top byte of MinimumThreshold and the cooling
                // setpoint into byte 2. Each is stored times four.
                SetUnoccupiedHeatingSetpoint(sens, temp1);
                SetUnoccupiedCoolingSetpoint(sens, temp2);
                profile1 = true;
            }
            #endregion Unoccupied Setpoints

            #region AwareWhenOccupied
            if (AwareWhenOccupied != null)
            {
                // Written to bit 16 of Calibration1. Even though that is a calibration field, it
                // is grouped under profile1.
                bool val = AwareWhenOccupied ?? (bool)true;
                SetAwareWhenOccupied(sens, val);
                profile1 = true;
            }
            #endregion AwareWhenOccupied

            #region AwareOnStateChange
            if (AwareOnStateChange != null)
            {
                // Written to bit 17 of Calibration1 and grouped under profile1, like the previous
                // flag.
                bool val = AwareOnStateChange ?? false;
                SetAwareOnStateChange(sens, val);
                profile1 = true;
            }
            #endregion AwareOnStateChange


            #region Stage 2 Cooling Activation Time
            if (Stage2CoolingActivationTime != null)
            {
                // Clamped to 0–240 and stored unscaled in one byte. The uint cast in the setter
                // drops any fraction, so 60.7 is stored as 60.
                double tempvalue = Stage2CoolingActivationTime ?? (double)60;
                if (tempvalue < 0)
                    tempvalue = 0;

                if (tempvalue > 240)
                    tempvalue = 240;

                SetStage2CoolingActivationTime(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 2 Cooling Activation Time

            #region Stage 2 Cooling Activation Threshold
            if (Stage2CoolingActivationThreshold != null)
            {
                // The floor is the temperature delta currently stored in MinimumThreshold, rounded
                // with Math.Round's default to-even rule. For example, a delta of 3.25 gives a
                // floor of 3, so a requested threshold of 2 becomes 3, and a delta of 2.5 gives a
                // floor of 2.
                int l = Convert.ToInt32(Math.Round(GetTempDelta(sens), 0));
                double tempvalue = Stage2CoolingActivationThreshold ?? (double)5;
                if (tempvalue < l)
                    tempvalue = l;

                // The cap of 10 is applied after the floor, so it wins if the floor is higher. The
                // result is stored times four, giving at most 40.
                if (tempvalue > 10)
                    tempvalue = 10;

                SetStage2CoolingActivationThreshold(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 2 Cooling Activation Threshold

            #region Stage 2 Heating Activation Time
            if (Stage2HeatingActivationTime != null)
            {
                // Same 0–240 clamp as the cooling time. It is written before the stage 3 time
                // step, which reads this value back as its floor.
                double tempvalue = Stage2HeatingActivationTime ?? (double)60;
                if (tempvalue < 0)
                    tempvalue = 0;

                if (tempvalue > 240)
                    tempvalue = 240;

                SetStage2HeatingActivationTime(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 2 Heating Activation Time

            #region Stage 2 Heating Activation Threshold
            if (Stage2HeatingActivationThreshold != null)
            {
                // Uses the same rounded temperature-delta floor and cap of 10 as the cooling
                // threshold. Stage 3 reads this value back as its floor.
                int l = Convert.ToInt32(Math.Round(GetTempDelta(sens), 0));
                double tempvalue = Stage2HeatingActivationThreshold ?? (double)5;
                if (tempvalue < l)
                    tempvalue = l;

                if (tempvalue > 10)
                    tempvalue = 10;

                SetStage2HeatingActivationThreshold(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 2 Heating Activation Threshold

            #region Stage 3 Heating Activation Time
            if (Stage3HeatingActivationTime != null)
            {
                // The floor is the stage 2 heating time stored now, whether it was just written
                // above or left from earlier. For example, if stage 2 is 90, a requested 60
                // becomes 90. The cap of 240 is applied after the floor.
                double i = GetStage2HeatingActivationTime(sens);
                double tempvalue = Stage3HeatingActivationTime ?? (double)70;
                if (tempvalue < i)
                    tempvalue = i;

                if (tempvalue > 240)
                    tempvalue = 240;

                SetStage3HeatingActivationTime(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 3 Heating Activation Time

            #region Stage 3 Heating Activation Threshold
            if (Stage3HeatingActivationThreshold != null)
            {
                // The floor is the stored stage 2 heating threshold and the cap is 10, applied
                // last. This keeps stage 3 at or above stage 2 whenever stage 2 is within the cap.
                double j = GetStage2HeatingActivationThreshold(sens);
                double tempvalue = Stage3HeatingActivationThreshold ?? (double)10;
                if (tempvalue < j)
                    tempvalue = j;

                if (tempvalue > 10)
                    tempvalue = 10;

                SetStage3HeatingActivationThreshold(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 3 Heating Activation Threshold

            #region Stage 4 Heating Activation Time
            if (Stage4HeatingActivationTime != null)
            {
                // The floor is the stored stage 3 heating time, which may have been set a few
                // steps earlier in this call. The cap of 240 is applied last.
                double k = GetStage3HeatingActivationTime(sens);
                double tempvalue = Stage4HeatingActivationTime ?? (double)80;
                if (tempvalue < k)
                    tempvalue = k;

                if (tempvalue > 240)
                    tempvalue = 240;

                SetStage4HeatingActivationTime(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 4 Heating Activation Time

            #region Stage 4 Heating Activation Threshold
            if (Stage4HeatingActivationThreshold != null)
            {
                // The floor is the stored stage 3 threshold, with the cap of 10 applied last. This
                // means a default larger than 10 can never survive the clamp.
                double l = GetStage3HeatingActivationThreshold(sens);
                double tempvalue = Stage4HeatingActivationThreshold ?? (double)15;
                if (tempvalue < l)
                    tempvalue = l;

                if (tempvalue > 10)
                    tempvalue = 10;

                SetStage4HeatingActivationThreshold(sens, tempvalue);
                profile1 = true;
            }
            #endregion Stage 4 Heating Activation Threshold

            #region Enable Load Balancing Heater
            if (EnableLoadBalancingHeater != null)
            {
                // Written to bit 18 of Calibration1, but grouped under profile2 rather than
                // profile1.
                bool m = EnableLoadBalancingHeater ?? false;
                SetEnableLoadBalancingHeater(sens, m);
                profile2 = true;
            }
            #endregion Enable Load Balancing Heater

            #region Enable Load Balancing Cooler
            if (EnableLoadBalancingCooler != null)
            {
                // Written to bit 19 of Calibration1 and grouped under profile2, like the heater
                // flag.
                bool n = EnableLoadBalancingCooler ?? false;
                SetEnableLoadBalancingCooler(sens, n);
                profile2 = true;
            }
            #endregion Enable Load Balancing Cooler

            #region Reversing Valve
            if (ReversingValve != null)
            {
                // Only codes 0–2 are accepted here; anything else becomes 0.
                if (ReversingValve < 0 || ReversingValve > 2)
                    ReversingValve = 0;

                SetReversingValve(sens, (int)ReversingValve);
                profile2 = true;
            }
            #endregion Reversing Valve

            #region Fan Control
            if (FanControl != null)
            {
                // Unlike the codes reset above, this value is clamped to the nearest end of 0–4,
                // so 7 becomes 4.
                int tempvalue = FanControl ?? (int)0;
                if (tempvalue < 0)
                    tempvalue = 0;

                if (tempvalue > 4)
                    tempvalue = 4;

                SetFanControl(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan Control

            #region Fan Period
            if (FanPeriod != null)
            {
                // Clamped to 0–240 and stored unscaled in byte 1 of Calibration3.
                int tempvalue = FanPeriod ?? (int)10;
                if (tempvalue < 0)
                    tempvalue = 0;

                if (tempvalue > 240)
                    tempvalue = 240;

                SetFanOnPeriod(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan on period

            #region Fan On Interval
            if (FanOnInterval != null)
            {
                // Clamped to 0–720. The setter divides by 5 and truncates, so 12 is stored as 2
                // and reads back as 10.
                int tempvalue = FanOnInterval ?? (int)720;
                if (tempvalue < 0)
                    tempvalue = 0;

                if (tempvalue > 720)
                    tempvalue = 720;

                SetFanOnInterval(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan interval

            #region Fan Start Time For Heater
            if (FanStartTimeForHeater != null)
            {
                // Signed range -300 to 300. The setter integer-divides by 5, truncating toward
                // zero, and stores the result as a two's-complement byte. For example, -12 becomes
                // -2, stored as 0xFE, and the getter returns -10. The three fan timing steps below
                // behave the same way.
                int tempvalue = FanStartTimeForHeater ?? (int)10;
                if (tempvalue < -300)
                    tempvalue = -300;

                if (tempvalue > 300)
                    tempvalue = 300;

                SetFanStartTimeForHeater(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan start heater

            #region Fan Stop Time For Heater
            if (FanStopTimeForHeater != null)
            {
                int tempvalue = FanStopTimeForHeater ?? (int)15;
                if (tempvalue < -300)
                    tempvalue = -300;

                if (tempvalue > 300)
                    tempvalue = 300;

                SetFanStopTimeForHeater(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan stop heater

            #region Fan Start Time For Cooler
            if (FanStartTimeForCooler != null)
            {
                int tempvalue = FanStartTimeForCooler ?? (int)-10;
                if (tempvalue < -300)
                    tempvalue = -300;

                if (tempvalue > 300)
                    tempvalue = 300;

                SetFanStartDelayForCooler(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan start cooler

            #region Fan Stop Time For Cooler
            if (FanStopTimeForCooler != null)
            {
                int tempvalue = FanStopTimeForCooler ?? (int)15;
                if (tempvalue < -300)
                    tempvalue = -300;

                if (tempvalue > 300)
                    tempvalue = 300;

                SetFanStopDelayForCooler(sens, tempvalue);
                profile2 = true;
            }
            #endregion fan stop cooler

            #region failedTransmissionsBeforeLinkMode

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Clamped to 0–10 and stored in the sensor's Recovery property, which is tracked
                // by the general2 group.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;

                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;

                general2 = true;
            }

            #endregion failedTransmissionsBeforeLinkMode

            // The flags are assigned rather than combined with OR, so a call that touches no
            // setting in a group sets that group's dirty flag to false.
            sens.GeneralConfigDirty = general;
            sens.GeneralConfig2Dirty = general2;
            sens.ProfileConfigDirty = profile1;
            sens.ProfileConfig2Dirty = profile2;
        }
        #region MinimumThreshold

        public static void SetOccupiedSetPoint(ISensor sensor, double value)
        {
            // Stores the value times four, truncated, in byte 0 of MinimumThreshold and keeps the
            // upper 24 bits. For example, 21.3 becomes 85.2, is stored as 85, and reads back as
            // 21.25.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.MinimumThreshold) & 0xffffff00);
            //Set bits
            sensor.MinimumThreshold = (Num | ((uint)(value) & 0xff));
        }
        public static double GetOccupiedSetPoint(ISensor sensor)
        {
            int value;
            // Reverses the setter: it takes the low byte and divides by 4, so the readable range
            // is 0–63.75 in quarter steps.
            value = (int)(Convert.ToUInt32(sensor.MinimumThreshold) & 0xff);
            return value / 4.0;
        }
        public static void SetTempDelta(ISensor sensor, double value)
        {
            // The product is not masked before it is shifted into byte 1. SensorEdit's 1–5 clamp
            // keeps it between 4 and 20.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.MinimumThreshold) & 0xffff00ff);
            //Set bits
            sensor.MinimumThreshold = (Num | ((uint)(value) << 8));
        }
        public static double GetTempDelta(ISensor sensor)
        {
            int value;
            // Takes byte 1 and divides by 4. SensorEdit rounds this value to get the floor for
            // both stage 2 thresholds.
            value = (int)((Convert.ToUInt32(sensor.MinimumThreshold) & 0x0000ff00)) >> 8;
            return value / 4.0;
        }
        public static void SetUnoccupiedCoolingSetpoint(ISensor sensor, double value)
        {
            // Stores the value times four in byte 2 of MinimumThreshold, leaving bytes 0, 1 and 3
            // unchanged.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.MinimumThreshold) & 0xff00ffff);
            //Set bits
            sensor.MinimumThreshold = (Num | ((uint)(value) << 16));
        }
        public static double GetUnoccupiedCoolingSetpoint(ISensor sensor)
        {
            int value;
            // Takes byte 2 and divides by 4.
            value = (int)((Convert.ToUInt32(sensor.MinimumThreshold) & 0x00ff0000)) >> 16;
            return value / 4.0;
        }
        public static void SetUnoccupiedHeatingSetpoint(ISensor sensor, double value)
        {
            // Stores the value times four in the top byte. Any bits shifted past bit 31 are lost,
            // so nothing spills into other bytes.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.MinimumThreshold) & 0x00ffffff);
            //Set bits
            sensor.MinimumThreshold = (Num | ((uint)(value) << 24));
        }
        public static double GetUnoccupiedHeatingSetpoint(ISensor sensor)
        {
            int value;
            // Takes the top byte and divides by 4.
            value = (int)((Convert.ToUInt32(sensor.MinimumThreshold) & 0xff000000) >> 24);
            return value / 4.0;
        }

        #endregion
        #region MaximumThreshold

        public static void SetStage2CoolingActivationTime(ISensor sensor, double value)
        {
            // Stores whole time units, with no scaling, in byte 0 of MaximumThreshold.
            uint Num = (Convert.ToUInt32(sensor.MaximumThreshold) & 0xffffff00);
            //Set bits
            sensor.MaximumThreshold = (Num | ((uint)(value) & 0xff));
        }
        public static double GetStage2CoolingActivationTime(ISensor sensor)
        {
            // Returns the raw byte-0 value, from 0 to 255.
            return (int)(Convert.ToUInt32(sensor.MaximumThreshold) & 0xff);
        }
        public static void SetStage2CoolingActivationThreshold(ISensor sensor, double value)
        {
            // Stores the value times four in byte 1 of MaximumThreshold. SensorEdit's cap of 10
            // keeps this at most 40.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.MaximumThreshold) & 0xffff00ff);
            //Set bits
            sensor.MaximumThreshold = (Num | ((uint)(value) << 8));
        }
        public static double GetStage2CoolingActivationThreshold(ISensor sensor)
        {
            int value;
            // Takes byte 1 and divides by 4.
            value = (int)((Convert.ToUInt32(sensor.MaximumThreshold) & 0x0000ff00)) >> 8;
            return value / 4.0;
        }
        public static void SetStage2HeatingActivationTime(ISensor sensor, double value)
        {
            // Stores whole units, unscaled, in byte 2 of MaximumThreshold. SensorEdit later reads
            // this value as the floor for the stage 3 time.
            uint Num = (Convert.ToUInt32(sensor.MaximumThreshold) & 0xff00ffff);
            //Set bits
            sensor.MaximumThreshold = (Num | ((uint)(value) << 16));
        }
        public static double GetStage2HeatingActivationTime(ISensor sensor)
        {
            // Returns the raw byte-2 value, from 0 to 255.
            return (int)((Convert.ToUInt32(sensor.MaximumThreshold) & 0x00ff0000)) >> 16;
        }
        public static void SetStage2HeatingActivationThreshold(ISensor sensor, double value)
        {
            // Stores the value times four in the top byte of MaximumThreshold.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.MaximumThreshold) & 0x00ffffff);
            //Set bits
            sensor.MaximumThreshold = (Num | ((uint)(value) << 24));
        }
        public static double GetStage2HeatingActivationThreshold(ISensor sensor)
        {
            int value;
            // Takes the top byte and divides by 4. SensorEdit uses this as the floor for the stage
            // 3 threshold.
            value = (int)((Convert.ToUInt32(sensor.MaximumThreshold) & 0xff000000) >> 24);
            return value / 4.0;
        }

        #endregion
        #region Hysteresis

        public static void SetStage3HeatingActivationTime(ISensor sensor, double value)
        {
            // The Hysteresis field uses the same layout as MaximumThreshold: the stage 3 time
            // unscaled in byte 0 and the stage 3 threshold times four in byte 1.
            uint Num = (Convert.ToUInt32(sensor.Hysteresis) & 0xffffff00);
            //Set bits
            sensor.Hysteresis = (Num | ((uint)(value) & 0xff));
        }
        public static double GetStage3HeatingActivationTime(ISensor sensor)
        {
            // Returns the raw byte-0 value. SensorEdit uses it as the floor for the stage 4 time.
            return (int)(Convert.ToUInt32(sensor.Hysteresis) & 0xff);
        }
        public static void SetStage3HeatingActivationThreshold(ISensor sensor, double value)
        {
            // Stores the value times four in byte 1 of Hysteresis.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.Hysteresis) & 0xffff00ff);
            //Set bits
            sensor.Hysteresis = (Num | ((uint)(value) << 8));
        }
        public static double GetStage3HeatingActivationThreshold(ISensor sensor)
        {
            int value;
            // Takes byte 1 and divides by 4. SensorEdit uses this as the floor for the stage 4
            // threshold.
            value = (int)((Convert.ToUInt32(sensor.Hysteresis) & 0x0000ff00)) >> 8;
            return value / 4.0;
        }
        public static void SetStage4HeatingActivationTime(ISensor sensor, double value)
        {
            // Stores whole units, unscaled, in byte 2 of Hysteresis.
            uint Num = (Convert.ToUInt32(sensor.Hysteresis) & 0xff00ffff);
            //Set bits
            sensor.Hysteresis = (Num | ((uint)(value) << 16));
        }
        public static double GetStage4HeatingActivationTime(ISensor sensor)
        {
            // Returns the raw byte-2 value.
            return (int)((Convert.ToUInt32(sensor.Hysteresis) & 0x00ff0000)) >> 16;
        }
        public static void SetStage4HeatingActivationThreshold(ISensor sensor, double value)
        {
            // Stores the value times four in the top byte of Hysteresis.
            value = value * 4;
            uint Num = (Convert.ToUInt32(sensor.Hysteresis) & 0x00ffffff);
            //Set bits
            sensor.Hysteresis = (Num | ((uint)(value) << 24));
        }
        public static double GetStage4HeatingActivationThreshold(ISensor sensor)
        {
            int value;
            // Takes the top byte and divides by 4.
            value = (int)((Convert.ToUInt32(sensor.Hysteresis) & 0xff000000) >> 24);
            return value / 4.0;
        }

        #endregion
        #region Calibration1

        public static void SetTemperatureOffset(ISensor sensor, double value)
        {
            // Stores the value in tenths in byte 0 of Calibration1. For example, 1.5 is stored as
            // 15.
            value = value * 10;
            uint Num = (Convert.ToUInt32(sensor.Calibration1) & 0xffffff00);
            //Set bits
            sensor.Calibration1 = (Num | ((uint)(value) & 0xff));
        }
        public static double GetTemperatureOffset(ISensor sensor)
        {
            // Reads byte 0 as an unsigned value, so results range from 0 to 25.5.
            return (Convert.ToInt32(sensor.Calibration1) & 0xff) / 10.0;
        }
        public static void SetHumidityOffset(ISensor sensor, double value)
        {
            value = value * 10;
            // Stores the value in tenths in byte 1 of Calibration1. Unlike its neighbours, this
            // uses signed int arithmetic.
            int Num = (int)(Convert.ToInt32(sensor.Calibration1) & 0xffff00ff);
            //Set bits
            sensor.Calibration1 = (Num | ((int)(value) << 8));
        }
        public static double GetHumidityOffset(ISensor sensor)
        {
            int value;
            // Takes byte 1 as an unsigned value and divides by 10, so results range from 0 to
            // 25.5.
            value = (int)((Convert.ToInt32(sensor.Calibration1) & 0x0000ff00)) >> 8;
            return value / 10.0;
        }
        /// <summary>
        /// When true, the actuators will keep their current assignment(s) during (X) minutes of occupied mode. Use value below to set time.
        /// </summary>
        public static void SetAwareWhenOccupied(ISensor sensor, bool value)
        {

            // Only bit 16 is changed, so the two offset bytes in bits 0–15 keep their values.
            sensor.Calibration1 = (Convert.ToUInt32(sensor.Calibration1)).SetBit(value, 16);
        }
        /// <summary>
        /// When true, the actuators will keep their current assignment(s) during (X) minutes of occupied mode. Use value below to get time.
        /// </summary>
        public static bool GetAwareWhenOccupied(ISensor sensor)
        {
            return (Convert.ToUInt32(sensor.Calibration1)).GetBit(16);
        }
        /// <summary>
        /// Reacts as soon as set temp is exceeded.
        /// </summary>
        public static void SetAwareOnStateChange(ISensor sensor, bool value)
        {
            sensor.Calibration1 = (Convert.ToUInt32(sensor.Calibration1)).SetBit(value, 17);
        }
        /// <summary>
        /// Reacts as soon as set temp is exceeded.
        /// </summary>
        public static bool GetAwareOnStateChange(ISensor sensor)
        {
            return (Convert.ToUInt32(sensor.Calibration1)).GetBit(17);
        }
        /// <summary>
        /// When true, two actuators connected to the thermostat will be rotated between each other. While the first one is active, the second one becomes disabled and vice versa during each occupied mode. The rate of rotation is defined by the "Actuator Mode Timeout" value.
        /// </summary>
        public static void SetEnableLoadBalancingHeater(ISensor sensor, bool value)
        {
            sensor.Calibration1 = (Convert.ToUInt32(sensor.Calibration1)).SetBit(value, 18);
        }
        /// <summary>
        /// When true, two actuators connected to the thermostat will be rotated between each other. While the first one is active, the second one becomes disabled and vice versa during each occupied mode. The rate of rotation is defined by the "Actuator Mode Timeout" value.
        /// </summary>
        public static bool GetEnableLoadBalancingHeater(ISensor sensor)
        {
            return (Convert.ToUInt32(sensor.Calibration1)).GetBit(18);
        }
        /// <summary>
        /// Identical purpose as bool 18, just for the cooler side.
        /// </summary>
        public static void SetEnableLoadBalancingCooler(ISensor sensor, bool value)
        {
            sensor.Calibration1 = (Convert.ToUInt32(sensor.Calibration1)).SetBit(value, 19);
        }
        /// <summary>
        /// Identical purpose as bool 18, just for the cooler side.
        /// </summary>
        public static bool GetEnableLoadBalancingCooler(ISensor sensor)
        {
            return (Convert.ToUInt32(sensor.Calibration1)).GetBit(19);
        }
        /// <summary>
        /// When enabled, Unoccupied mode will not trigger if the temperature is the same for an hour. It does NOT actually check for motion, it checks for temperature change. This is identical to how heartbeats work. Leave disabled to always switch to Unoccupied - do NOT turn on if you are using a thermostat to switch to unoccupied.
        /// </summary>
        public static void SetEnableOccupancyDetection(ISensor sensor, bool value)
        {
            // Bit 20 of Calibration1. SensorEdit has no parameter for it, so only a direct call
            // changes it.
            sensor.Calibration1 = (Convert.ToUInt32(sensor.Calibration1)).SetBit(value, 20);
        }
        /// <summary>
        /// When enabled, Unoccupied mode will not trigger if the temperature is the same for an hour. It does NOT actually check for motion, it checks for temperature change. This is identical to how heartbeats work. Leave disabled to always switch to Unoccupied - do NOT turn on if you are using a thermostat to switch to unoccupied.
        /// </summary>
        public static bool GetEnableOccupancyDetection(ISensor sensor)
        {
            return (Convert.ToUInt32(sensor.Calibration1)).GetBit(20);
        }
        #endregion
        #region Calibration2

        public static void SetOccupiedTimeout(ISensor sensor, double value)
        {
            // Stores the timeout in 5-unit steps in byte 0 of Calibration2. For example, 720 is
            // stored as 144.
            value = value / 5;
            uint Num = (Convert.ToUInt32(sensor.Calibration2) & 0xffffff00);
            //Set bits
            sensor.Calibration2 = (Num | ((uint)(value) & 0xff));
        }
        public static double GetOccupiedTimeout(ISensor sensor)
        {
            // Multiplies byte 0 by 5, so values set through SensorEdit come back as multiples of 5
            // from 5 to 720.
            return (Convert.ToInt32(sensor.Calibration2) & 0xff) * 5;
        }
        public static void SetSystemType(ISensor sensor, int value)
        {
            // The value is shifted into byte 1 without a mask. SensorEdit keeps it between 0 and
            // 16.
            uint Num = (Convert.ToUInt32(sensor.Calibration2) & 0xffff00ff);
            //Set bits
            sensor.Calibration2 = (uint)((int)Num | (value << 8));
        }
        public static int GetSystemType(ISensor sensor)
        {
            // Returns byte 1 of Calibration2 as the raw system-type code.
            return (int)((Convert.ToUInt32(sensor.Calibration2) & 0x0000ff00)) >> 8;
        }
        public static void SetReversingValve(ISensor sensor, int value)
        {
            // Stores the code in byte 2 of Calibration2, also without a mask. SensorEdit limits it
            // to 0–2.
            uint Num = (Convert.ToUInt32(sensor.Calibration2) & 0xff00ffff);
            //Set bits
            sensor.Calibration2 = (uint)((int)Num | (value << 16));
        }
        public static int GetReversingValve(ISensor sensor)
        {
            return (int)((Convert.ToUInt32(sensor.Calibration2) & 0x00ff0000)) >> 16;
        }
        /// <summary>
        /// This is the minimum amount of time that the system will wait before turning on a heater or cooler since the last time it was turned off.  This will be ignored (and the system will turn on immediately) if temperature becomes too far away from the target.  Range from 0 - 255.  Each increment is 30 seconds.
        /// </summary>
        public static void SetMinimumOffStateTime(ISensor sensor, int value)
        {
            // Writes the top byte of Calibration2 through int arithmetic. SensorEdit does not call
            // this.
            uint Num = (Convert.ToUInt32(sensor.Calibration2) & 0x00ffffff);
            //Set bits
            sensor.Calibration2 = (uint)((int)Num | (value << 24));
        }
        /// <summary>
        /// This is the minimum amount of time that the system will wait before turning on a heater or cooler since the last time it was turned off.  This will be ignored (and the system will turn on immediately) if temperature becomes too far away from the target.  Range from 0 - 255.  Each increment is 30 seconds.
        /// </summary>
        public static int GetMinimumOffStateTime(ISensor sensor)
        {
            return (int)((Convert.ToUInt32(sensor.Calibration2) & 0xff000000) >> 24);
        }

        #endregion
        #region Calibration3

        /// <summary>
        /// Stores the fan control code in byte 0 of Calibration3, keeping the other bytes.
        /// </summary>
        public static void SetFanControl(ISensor sensor, int value)
        {
            uint Num = (Convert.ToUInt32(sensor.Calibration3) & 0xffffff00);
            //Set bits
            sensor.Calibration3 = (uint)((int)Num | (value & 0xff));
        }
        public static int GetFanControl(ISensor sensor)
        {
            sbyte value;
            // Reads byte 0 as a signed byte, so stored values from 128 to 255 come back negative.
            value = (sbyte)(Convert.ToUInt32(sensor.Calibration3) & 0xff);
            return value;
        }
        public static void SetFanOnPeriod(ISensor sensor, int value)
        {
            // The value is masked to eight bits before it is shifted into byte 1.
            uint Num = (Convert.ToUInt32(sensor.Calibration3) & 0xffff00ff);
            //Set bits
            sensor.Calibration3 = (uint)((int)Num | ((value & 0xff) << 8));
        }
        public static int GetFanOnPeriod(ISensor sensor)
        {
            int value;
            value = (int)(Convert.ToUInt32(sensor.Calibration3) & 0x0000ff00) >> 8;
            return value;
        }
        public static void SetFanOnInterval(ISensor sensor, double value)
        {
            // Stores the interval in 5-unit steps in byte 2 of Calibration3. For example, 720 is
            // stored as 144 and 7 is stored as 1.
            value = value / 5;
            uint Num = (Convert.ToUInt32(sensor.Calibration3) & 0xff00ffff);
            //Set bits
            sensor.Calibration3 = (Num | (((uint)value & 0xff) << 16));
        }
        public static int GetFanOnInterval(ISensor sensor)
        {
            int value;
            value = (int)(Convert.ToUInt32(sensor.Calibration3) & 0x00ff0000) >> 16;
            // Multiplies byte 2 by 5, so the value reads back as a multiple of 5.
            return value * 5;
        }
        public static void SetHeatCoolMode(ISensor sensor, int value)
        {
            // Stores the mode code, masked to eight bits, in the top byte of Calibration3.
            uint Num = (Convert.ToUInt32(sensor.Calibration3) & 0x00ffffff);
            //Set bits
            sensor.Calibration3 = (uint)((int)Num | ((value & 0xff) << 24));
        }
        public static sbyte GetHeatCoolMode(ISensor sensor)
        {
            sbyte value;
            // Reads the top byte as a signed byte.
            value = (sbyte)((Convert.ToUInt32(sensor.Calibration3) & 0xff000000) >> 24);
            return value;
        }

        #endregion
        #region Calibration4

        public static void SetFanStartTimeForHeater(ISensor sensor, int value)
        {
            // Integer division truncates toward zero, and the low byte holds the result as two's
            // complement. For example, 300 is stored as 60, and -7 is stored as -1 (0xFF).
            value = value / 5;
            uint Num = (Convert.ToUInt32(sensor.Calibration4) & 0xffffff00);
            //Set bits
            sensor.Calibration4 = (uint)((int)Num | (value & 0xff));
        }
        public static int GetFanStartTimeForHeater(ISensor sensor)
        {
            int value;
            // Reads byte 0 as a signed byte before multiplying by 5, so 0xFF reads back as -5, not
            // 1275.
            value = (sbyte)(Convert.ToUInt32(sensor.Calibration4) & 0xff);
            return (short)(value * 5);
        }
        public static void SetFanStopTimeForHeater(ISensor sensor, int value)
        {
            // Stores the value in 5-unit steps, signed, in byte 1 of Calibration4.
            value = value / 5;
            uint Num = (Convert.ToUInt32(sensor.Calibration4) & 0xffff00ff);
            //Set bits
            sensor.Calibration4 = (uint)((int)Num | ((value & 0xff) << 8));
        }
        public static short GetFanStopTimeForHeater(ISensor sensor)
        {
            sbyte value;
            // Sign-extends byte 1 and multiplies by 5, so results range from -640 to 635.
            value = (sbyte)((Convert.ToUInt32(sensor.Calibration4) & 0x0000ff00) >> 8);
            return (short)(value * 5);
        }
        public static void SetFanStartDelayForCooler(ISensor sensor, int value)
        {
            // Stores the value in 5-unit steps, signed, in byte 2 of Calibration4.
            value = value / 5;
            uint Num = (Convert.ToUInt32(sensor.Calibration4) & 0xff00ffff);
            //Set bits
            sensor.Calibration4 = (uint)((int)Num | ((value & 0xff) << 16));
        }
        public static short GetFanStartDelayForCooler(ISensor sensor)
        {
            sbyte value;
            // Sign-extends byte 2 and multiplies by 5.
            value = (sbyte)((Convert.ToUInt32(sensor.Calibration4) & 0x00ff0000) >> 16);
            return (short)(value * 5);
        }
        public static void SetFanStopDelayForCooler(ISensor sensor, int value)
        {
            value = value / 5;
            // Stores the value in 5-unit steps, signed, in the top byte of Calibration4.
            uint Num = (Convert.ToUInt32(sensor.Calibration4) & 0x00ffffff);
            //Set bits
            sensor.Calibration4 = (uint)((int)Num | ((value & 0xff) << 24));
        }
        public static short GetFanStopDelayForCooler(ISensor sensor)
        {
            sbyte value;
            // Sign-extends the top byte and multiplies by 5. For example, 0xFD reads back as -15.
            value = (sbyte)((Convert.ToUInt32(sensor.Calibration4) & 0xff000000) >> 24);
            return (short)(value * 5);
        }

        #endregion

        #endregion
    }
}
