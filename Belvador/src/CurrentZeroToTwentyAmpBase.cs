using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador
{
    ///<summary>
    ///Description of CurrentZeroToTwentyAmpBase
    ///</summary>
    public class CurrentZeroToTwentyAmpBase : _ApplicationBase
    {
        ///<summary>
        ///Belvador Application ID
        ///</summary>
        public static long BelvadorApplicationID { get { return 93; } }
        ///<summary>
        ///Sensor Application Profile Type ID
        ///</summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        ///<summary>
        ///Amp Hours
        ///</summary>
        public double AmpHours { get; set; }
        ///<summary>
        ///Average Current
        ///</summary>
        public double AvgCurrent { get; set; }
        ///<summary>
        ///Maximum Current
        ///</summary>
        public double MaxCurrent { get; set; }
        ///<summary>
        ///Minimum Current
        ///</summary>
        public double MinCurrent { get; set; }

        ///<summary>
        ///Data packaged in an interchangeable format
        ///</summary>
        public override List<Datum> Data { get { return new List<Datum> {
            { new Datum("Amp Hours",  AmpHours) },
            { new Datum("Average Current",  AvgCurrent) },
            { new Datum("Maximum Current",  MaxCurrent) },
            { new Datum("Minimum Current",  MinCurrent) }
        }; } }

        ///<summary>
        ///Populate class properties from message
        ///</summary>
        ///<returns>
        ///CurrentZeroToTwentyAmpBase with message data
        ///</returns>
        public static CurrentZeroToTwentyAmpBase Create(int state, byte[] rawData)
        {
            CurrentZeroToTwentyAmpBase retVal = new CurrentZeroToTwentyAmpBase();
            // Payload layout is an 8-byte amp-hour count followed by three 2-byte currents, all in
            // hundredths. rawData must hold at least 14 bytes or BitConverter throws. Byte order
            // follows the host, which is little-endian on the usual platforms. Example: a 16-bit
            // raw value of 1250 gives 12.5.
            retVal.AmpHours = Convert.ToDouble(BitConverter.ToUInt64(rawData, 0)) / 100d;
            retVal.AvgCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 100d;
            retVal.MaxCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 10)) / 100d;
            retVal.MinCurrent = Convert.ToDouble(BitConverter.ToUInt16(rawData, 12)) / 100d;
            return retVal;
        }

        ///<summary>
        ///Generates device defaults and changes them according to individual device requirements
        ///</summary>
        ///<param name="version">
        ///Sensor Firmware Version
        ///</param>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
        	Dictionary<string, object> retVal = _ApplicationBase.GetDefaults(version, platform);
            // 655360 is 0x000A0000, so the lower 16 hysteresis bits are zero and byte 2 is 10.
            retVal["DefaultHysteresis"] = 655360L;
            retVal["DefaultMinimumThreshold"] = 0L;
            // Thresholds are stored in hundredths, so 2000 is a limit of 20.00, matching the
            // twenty-amp range. SensorEdit clamps both thresholds to 0..2000.
            retVal["DefaultMaximumThreshold"] = 2000L;
            // Throws if platform is null. Any platform name containing "GEN2", in any case, takes
            // the first branch.
            if(platform.ToUpper().Contains("GEN2"))
            {
            	retVal["DefaultCalibration1"] = 762068L;
            	retVal["DefaultCalibration2"] = 196628L;
            	// From this firmware on, Calibration3 holds the averaging interval in plain
            	// seconds. Earlier firmware holds it in milliseconds, so both defaults mean 5
            	// seconds. SensorEdit makes the same split.
            	if(version >= new Version("14.26.17.10"))
            		retVal["DefaultCalibration3"] = 5L;
            	else
            		retVal["DefaultCalibration3"] = 5000L;
            	retVal["DefaultCalibration4"] = 0L;
            }
            else
            {
            	retVal["DefaultCalibration1"] = 1138L;
            	retVal["DefaultCalibration2"] = 20L;
            	retVal["DefaultCalibration3"] = 5000L;
            	retVal["DefaultCalibration4"] = 0L;
            }
            return retVal;
        }

        ///<summary>
        ///Generates a Sensor Command Message Array with Calibrate Command Parameters
        ///</summary>
        ///<param name="sensorID">
        ///Sensor ID to apply command to (System.Int64)
        ///</param>
        ///<param name="acc">
        ///Accelerometer Type (System.Int32)
        ///</param>
        ///<param name="oldVal">
        ///Old Calibration Offset Value (System.Int32)
        ///</param>
        ///<param name="newVal">
        ///New Calibration Offset Value (System.Int32)
        ///</param>
        public static byte[] CalibrateFrame(Int64 sensorID, Int32 acc, Int32 oldVal, Int32 newVal)
        {
            // Only acc 3 carries the two offset values, which gives a 10-byte frame. Any other
            // value gives a 6-byte frame with no offsets.
            if (acc == 3)
            {
                Int32 frameLen = 10;
                byte[] frame = new byte[frameLen];
                frame[0] = 116;
                // Only the low 4 bytes of the 64-bit sensor ID are sent.
                Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
                frame[5] = Convert.ToByte(acc);
                // Convert.ToUInt16 throws OverflowException for values outside 0..65535.
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(oldVal)), 0, frame, 6, 2);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(newVal)), 0, frame, 8, 2);
                return frame;
            }
            else
            {
                Int32 frameLen = 6;
                byte[] frame = new byte[frameLen];
                frame[0] = 116;
                Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
                frame[5] = Convert.ToByte(acc);
                return frame;
            }
        }

        ///<summary>
        ///Update sensor's heartbeats
        ///</summary>
        ///<param name="sens">
        ///Sensor to update
        ///</param>
        ///<param name="heartBeat">
        ///Sensor HeartBeat in minutes (System.Double)
        ///</param>
        ///<param name="sendSensorUpdate">
        ///Dirty flag to command sensor to update (System.Boolean)
        ///</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;

            // Keeps the active-state interval from exceeding the report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        ///<summary>
        ///Update sensor's general config - General Config 1
        ///</summary>
        ///<param name="sens">
        ///Sensor to update
        ///</param>
        ///<param name="heartBeat">
        ///Sensor HeartBeat in minutes (System.Double)
        ///</param>
        ///<param name="activeStateHeartBeat">
        ///Active State Heart Beat in minutes (System.Double)
        ///</param>
        ///<param name="transmitIntervalLink">
        ///Transmit Interval Link Mode in minutes (System.Int32)
        ///</param>
        ///<param name="sendSensorUpdate">
        ///Dirty flag to command sensor to update (System.Boolean)
        ///</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            // Clamped to 0..250.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0; else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        ///<summary>
        ///Update sensor's general config - General Config 2
        ///</summary>
        ///<param name="sens">
        ///Sensor to update
        ///</param>
        ///<param name="recovery">
        ///Failed Transmissions Before Link Mode (System.Int32)
        ///</param>
        ///<param name="sendSensorUpdate">
        ///Dirty flag to command sensor to update (System.Boolean)
        ///</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        ///<summary>
        ///Update sensor's profile config - Profile Config 1
        ///</summary>
        ///<param name="sens">
        ///Sensor to update
        ///</param>
        ///<param name="measurementsPerTransmission">
        ///Number of measurements to take per transmission (System.Int32)
        ///</param>
        ///<param name="accumulate">
        ///Send only when thresholds are exceeded (System.Boolean)
        ///</param>
        ///<param name="hysteresis">
        ///Noise Buffer / Heartbeat Window (System.Int32)
        ///</param>
        ///<param name="minimumThreshold">
        ///Value for update on minimum state (System.Double)
        ///</param>
        ///<param name="maximumThreshold">
        ///Value for update on maximum state (System.Double)
        ///</param>
        ///<param name="sendSensorUpdate">
        ///Dirty flag to command sensor to update (System.Boolean)
        ///</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, bool accumulate, int hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            // Takes hysteresis in whole units 0..5 and stores it times 100 in the lower 16 bits.
            // Example: 3 is stored as 300.
            if (hysteresis < 0) SetHystLower(sens, 0); else if (hysteresis > 5) SetHystLower(sens, 500); else SetHystLower(sens, hysteresis * 100);
            // The clamp here is 120, stored as 12000, which is looser than the SensorEdit limit of
            // 2000. The value is scaled before the cast to long, so 1.75 is stored as 175.
            if (minimumThreshold < 0) sens.MinimumThreshold = 0; else if (minimumThreshold > 120) sens.MinimumThreshold = 12000; else sens.MinimumThreshold = (long)(minimumThreshold * 100);
            if (maximumThreshold < 0) sens.MaximumThreshold = 0; else if (maximumThreshold > 225) sens.MaximumThreshold = 22500; else sens.MaximumThreshold = (long)(maximumThreshold * 100);

            Int16 tempAccumulate = (accumulate == true) ? (Int16)1 : (Int16)0;
            SetHystFourthByte(sens, tempAccumulate);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        ///<summary>
        ///Update sensor's profile config - Profile Config 2
        ///</summary>
        ///<param name="sens">
        ///Sensor to update
        ///</param>
        ///<param name="avgInterval">
        ///Amp Hour Interval in Seconds (System.Int32)
        ///</param>
        ///<param name="currentShift">
        ///Current Shift in Seconds (System.Int32)
        ///</param>
        ///<param name="sendSensorUpdate">
        ///Dirty flag to command sensor to update (System.Boolean)
        ///</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int avgInterval, int currentShift, bool sendSensorUpdate)
        {
            // Always stores milliseconds, whatever the firmware version.
            if (avgInterval < 1) sens.Calibration3 = 1000; else if (avgInterval > 30) sens.Calibration3 = 30000; else sens.Calibration3 = avgInterval * 1000;
            // Stored in hundredths. 65535 becomes 6553500.
            if (currentShift < 0) sens.Calibration4 = 0; else if (currentShift > 65535) sens.Calibration4 = 6553500; else sens.Calibration4 = currentShift * 100;

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }
        ///<summary>
        ///Method to Handle Device Setting Updates
        ///</summary>
        ///<param name="sens">
        ///Sensor to update
        ///</param>
        ///<param name="heartBeat">
        ///HeartBeat in minutes
        ///</param>
        ///<param name="awareStateHeartBeat">
        ///Active State HeartBeat in minutes
        ///</param>
        ///<param name="assessmentsPerHeartBeat">
        ///Assessments per HeartBeat
        ///</param>
        ///<param name="minimumThreshold">
        ///Minimum Threshold Value
        ///</param>
        ///<param name="maximumThreshold">
        ///Maximum Threshold Value
        ///</param>
        ///<param name="Hysteresis">
        ///Hysteresis Value
        ///</param>
        ///<param name="averagingInterval">
        ///Averaging Interval
        ///</param>
        ///<param name="currentShiftAware">
        ///Current Shift in Aware State
        ///</param>
        ///<param name="accumulate">
        ///Report only when threshold is exceeded
        ///</param>
        ///<param name="failedTransmissionsBeforeLinkMode">
        ///Failed Transmissions
        ///</param>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? averagingInterval, int? currentShiftAware, bool? accumulate, int? failedTransmissionsBeforeLinkMode)
        {
            // Throws if FirmwareVersion is not a parsable version string. Defaults follow that
            // firmware and generation.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool genConfigChange = false;
            bool genConfigChange2 = false;
            bool profConfigChange = false;
            bool profConfigChange2 = false;

            if (heartBeat != null)
            {
                // Clamped to about 1 second (0.017 min) through 12 hours.
                if (heartBeat < 0.017) heartBeat = 0.017; if (heartBeat > 720) heartBeat = 720;
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                }
                else
                {
                    // With no new active interval given, the stored one is pulled down to the new
                    // heartbeat.
                    if (heartBeat < sens.ActiveStateInterval) sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                genConfigChange = true;
            }
            // Runs after the heartbeat block, so its check against heartBeat uses the
            // already-clamped value.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017; if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;
                if (heartBeat != null)
                {
                    // The active interval may not exceed the report interval.
                    if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                genConfigChange = true;
            }
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1; if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profConfigChange = true;
            }
            if (minimumThreshold != null)
            {
                // Example: 12.345 A gives 1234.5, which Convert.ToInt64 rounds to 1234 (to even on
                // a .5 tie).
                long threshold = Convert.ToInt64(minimumThreshold * 100);
                if (threshold < Convert.ToInt64(defaults["DefaultMinimumThreshold"])) threshold = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (threshold > Convert.ToInt64(defaults["DefaultMaximumThreshold"])) threshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = threshold;
                profConfigChange = true;
            }
            if (maximumThreshold != null)
            {
                long threshold = Convert.ToInt64(maximumThreshold * 100);
                if (threshold < Convert.ToInt64(defaults["DefaultMinimumThreshold"])) threshold = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (threshold > Convert.ToInt64(defaults["DefaultMaximumThreshold"])) threshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = threshold;
                // Keeps the maximum threshold at or above the minimum. This runs after the minimum
                // is set, so a pair given in one call is compared against each other.
                if (sens.MaximumThreshold < sens.MinimumThreshold) sens.MaximumThreshold = sens.MinimumThreshold;
                profConfigChange = true;
            }
            if (Hysteresis != null)
            {
                if (Hysteresis < 0) Hysteresis = 0; if (Hysteresis > 5) Hysteresis = 5;
                // Hysteresis is converted to hundredths. Example: 2.5 gives 250, written to the
                // lower 16 bits, leaving the accumulate byte unchanged.
                int hyst = Convert.ToInt32(Hysteresis * 100);
                SetHystLower(sens, hyst);
                profConfigChange = true;
            }
            if (averagingInterval != null)
            {
                if (averagingInterval < 1) averagingInterval = 1; if (averagingInterval > 30) averagingInterval = 30;
                // Example: 10 seconds is stored as 10 on newer firmware and as 10000 on older
                // firmware.
                if (new Version(sens.FirmwareVersion) >= new Version("14.26.17.10"))
                {
                    sens.Calibration3 = Convert.ToInt64(averagingInterval);
                }
                else
                {
                sens.Calibration3 = Convert.ToInt64(averagingInterval * 1000);
                }
                profConfigChange2 = true;
            }
            if (currentShiftAware != null)
            {
                // Example: 30 is stored as 3000.
                if (currentShiftAware < 0) sens.Calibration4 = 0; else if (currentShiftAware > 65535) sens.Calibration4 = 6553500; else sens.Calibration4 = Convert.ToInt64(currentShiftAware * 100);
                profConfigChange2 = true;
            }
            if (accumulate != null)
            {
                // true is written as 1 and false as 0 in the top hysteresis byte.
                SetHystFourthByte(sens, Convert.ToByte(accumulate));
                profConfigChange = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0; if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                genConfigChange2 = true;
            }

            // Every flag is assigned, not ORed, so any dirty flag set earlier and not touched by
            // this call is cleared.
            sens.GeneralConfigDirty = genConfigChange;
            sens.GeneralConfig2Dirty = genConfigChange2;
            sens.ProfileConfigDirty = profConfigChange;
            sens.ProfileConfig2Dirty = profConfigChange2;
        }

        //SENSOR SPECIFIC UTILITY METHODS
        //GETTERS
        public static long GetMinimumThreshold(BaseApplication.ISensor sensor)
        {
            // Integer division drops the fraction. Example: 1234 returns 12.
            return sensor.MinimumThreshold / 100;
        }

        public static long GetMaximumThreshold(BaseApplication.ISensor sensor)
        {
            return sensor.MaximumThreshold / 100;
        }

        public static long GetHysteresis(BaseApplication.ISensor sensor)
        {
            return GetHystLower(sensor) / 100;
        }

        public static long GetAveragingInterval(BaseApplication.ISensor sensor)
        {
            // Stored as the 0-150 A meter stores it: milliseconds from older firmware and the legacy
            // setter, seconds from newer firmware.
            return CurrentZeroToOneFiftyAmpBase.GetAveragingInterval(sensor);
        }

        public static long GetCurrentShiftAware(BaseApplication.ISensor sensor)
        {
            return sensor.Calibration4 / 100;
        }

        public static long GetAccumulate(BaseApplication.ISensor sensor)
        {
            return GetHystFourthByte(sensor);
        }

        //GETTERS AND SETTERS FOR BIT/BYTE MANIPULATION
        public static void SetHystFourthByte(BaseApplication.ISensor sensor, Int16 value)
        {
            // Clears the top byte of the 32-bit hysteresis word and keeps bytes 0 to 2. Example:
            // 655360 (0x000A0000) with value 1 gives 0x010A0000, which is 17432576.
            long tempMask = ((long)sensor.Hysteresis & 16777215);
            // Only the low 8 bits of value are used, so 256 writes the same as 0.
            sensor.Hysteresis = tempMask | (uint)(((value & 255) << 24));
        }
        public static byte GetHystFourthByte(BaseApplication.ISensor sensor)
        {
            // Reads bits 24 to 31, the byte written by SetHystFourthByte. SensorEdit and
            // UpdateSensorProfileConfig1 store the accumulate flag there.
            return (byte)((sensor.Hysteresis & 4278190080) >> 24);
        }

        public static void SetHystThirdByte(BaseApplication.ISensor sensor, Int16 value)
        {
            // This mask clears only bits 16 to 23 and keeps the rest of the 32-bit word.
            long tempMask = ((long)sensor.Hysteresis & 4278255615);
            sensor.Hysteresis = tempMask | (uint)(((value & 255) << 16));
        }
        public static byte GetHystThirdByte(BaseApplication.ISensor sensor)
        {
            return (byte)((sensor.Hysteresis & 16711680) >> 16);
        }

        public static void SetHystLower(BaseApplication.ISensor sensor, int value)
        {
            // Keeps the upper 16 bits (the byte pair written by SetHystThirdByte and
            // SetHystFourthByte) and ORs the value into the lower 16. The value is not masked to
            // 16 bits, so a value above 65535 or below zero spills into the upper bytes and
            // overwrites the accumulate flag.
            long tempMask = ((long)sensor.Hysteresis & 4294901760);
            sensor.Hysteresis = tempMask | ((uint)value);
        }
        public static int GetHystLower(BaseApplication.ISensor sensor)
        {
            // Lower 16 bits hold hysteresis times 100. Example: a hysteresis of 5 is stored as
            // 500.
            return (int)sensor.Hysteresis & 65535;
        }

        public static void SetCalVal1Upper(BaseApplication.ISensor sensor, int value)
        {
            long tempMask = ((long)sensor.Calibration1 & 65535);
            // Replaces the upper 16 bits and keeps the lower 16.
            sensor.Calibration1 = tempMask | (uint)((int)value << 16);
        }
        public static int GetCalVal1Upper(BaseApplication.ISensor sensor)
        {
            // Shifts a 64-bit value, so any bits above 31 also appear in the result.
            int output = (int)((long)sensor.Calibration1 >> 16);
            return output;
        }

        public static void SetCalVal1Lower(BaseApplication.ISensor sensor, int value)
        {
            long tempMask = ((long)sensor.Calibration1 & 4294901760);
            // Like SetHystLower, the value is not masked, so an out-of-range value overwrites the
            // upper half.
            sensor.Calibration1 = tempMask | (uint)value;
        }
        public static int GetCalVal1Lower(BaseApplication.ISensor sensor)
        {
            int output = (int)((long)sensor.Calibration1 & 65535);
            return output;
        }

        public static void SetCalVal3FourthByte(BaseApplication.ISensor sensor, Int16 value)
        {
            long tempMask = ((long)sensor.Calibration3 & 16777215);
            // Writes the top byte of the 32-bit Calibration3 word. The same word holds the
            // averaging interval, so calling this changes that value.
            sensor.Calibration3 = tempMask | (uint)(((value & 255) << 24));
        }
        public static Int16 GetCalVal3FourthByte(BaseApplication.ISensor sensor)
        {
            return (Int16)((sensor.Calibration3 & 4278190080) >> 24);
        }

        public static void SetCalVal3ThirdByte(BaseApplication.ISensor sensor, Int16 value)
        {
            long tempMask = ((long)sensor.Calibration3 & 4278255615);
            sensor.Calibration3 = tempMask | (uint)(((value & 255) << 16));
        }
        public static Int16 GetCalVal3ThirdByte(BaseApplication.ISensor sensor)
        {
            return (Int16)((sensor.Calibration3 & 16711680) >> 16);
        }

        public static void SetCalVal3Lower(BaseApplication.ISensor sensor, int value)
        {
            long tempMask = ((long)sensor.Calibration3 & 4294901760);
            sensor.Calibration3 = tempMask | (uint)value;
        }
        public static int GetCalVal3Lower(BaseApplication.ISensor sensor)
        {
            return (int)((long)sensor.Calibration3 & 65535);
        }
    }
}
