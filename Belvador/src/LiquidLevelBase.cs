using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseApplication;

namespace Belvador
{
    public class LiquidLevelBase : _ApplicationBase
    {
        /// <summary>
        /// Belvador Application ID
        /// </summary>
        public static long BelvadorApplicationID
        {
            get { return 26; }
        }
        /// <summary>
        /// Type of Profile for this application
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

        /// <summary>
        /// Distance from sensor to liquid
        /// </summary>
        public double Inch { get; set; }
        /// <summary>
        /// Current state of the sensor
        /// 0 = above lower threshold and above upper threshold
        /// 1 = above LT, but below UT
        /// 2 = below LT
        /// </summary>
        public int State { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("State", State), new Datum("Inch", Inch) };
            }
        }

        /// <summary>
        /// Creates a LiquidLevelBase instance using the supplied state and raw data payload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static LiquidLevelBase Create(int state, byte[] rawData)
        {
            LiquidLevelBase llb = new LiquidLevelBase();
            // Reads the first two bytes as a signed 16-bit value in hundredths. For example, 1234
            // gives 12.34 and -50 gives -0.5. A payload shorter than two bytes throws.
            llb.Inch = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 100;
            llb.State = state;
            return llb;
        }
        /// <summary>
        /// Gets the default sensor settings for this application
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the shared defaults and adds or overrides the threshold and calibration
            // entries. SensorEdit clamps thresholds to 0–800 using these entries.
            Dictionary<string, object> returnValues = _ApplicationBase.GetDefaults(version, platform);

            returnValues["DefaultMinimumThreshold"] = 0L;
            returnValues["DefaultMaximumThreshold"] = 800L;
            returnValues["DefaultCalibration1"] = 17000L;
            returnValues["DefaultCalibration2"] = 4500L;
            returnValues["DefaultCalibration3"] = 800L;
            returnValues["DefaultCalibration4"] = 100L;

            return returnValues;
        }

        /// <summary>
        /// Creates a byte[] containing the empty calibration frame
        /// </summary>
        /// <param name="sensorID"></param>
        /// <param name="reading"></param>
        /// <returns>byte[] representing the calibration frame</returns>
        public static byte[] EmptyCalibration(long sensorID, double reading)
        {
            int byteArrayLen = 8;

            byte[] data = new byte[byteArrayLen];
            data[0] = 0x74;

            // Only four of the eight bytes of the long ID go into the frame, so the frame holds
            // the ID in 32 bits.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);

            data[5] = 0x03;
            // Byte 6 is the only difference between the empty frame (0x00) and the full frame
            // (0x01).
            data[6] = Convert.ToByte(0x00);
            // The reading is sent in tenths in a single byte. For example, 12.3 becomes 123.
            // Convert.ToByte rounds, and it throws OverflowException when reading * 10 falls
            // outside 0–255, that is for readings above 25.5 or below 0.
            data[7] = Convert.ToByte(reading * 10);

            return data;
        }

        /// <summary>
        /// Creates a byte[] containing the full calibration frame
        /// </summary>
        /// <param name="sensorID"></param>
        /// <param name="reading"></param>
        /// <returns>byte[] representing the calibration frame</returns>
        public static byte[] FullCalibration(long sensorID, double reading)
        {
            int byteArrayLen = 8;

            byte[] data = new byte[byteArrayLen];
            data[0] = 0x74;

            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);

            data[5] = 0x03;
            data[6] = Convert.ToByte(0x01);
            data[7] = Convert.ToByte(reading * 10);

            return data;
        }

        static public void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;

            // Keeps the active-state interval no longer than the new report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }

            // Overwrites the flag rather than OR-ing it, so passing false clears an earlier
            // pending general-config update.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Use this method to adjust the sensor's heartbeat, aware state interval, 
        /// and transmission link mode value
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartBeat">How long between sensor transmissions (in minutes)</param>
        /// <param name="activeStateHeartBeat">How long between sensor transmissions while in Aware state (in minutes)</param>
        /// <param name="transmitIntervalLink">How many times sensor must fail to transmit before sensor changes to link mode</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval) 
                sens.ActiveStateInterval = sens.ReportInterval;

            // Clamped to 0–250.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Use this method to adjust the sensor's recovery value
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="recovery">How many times sensor must fail to transmit before sensor changes to link mode</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Clamped to 0–10.
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        /// <summary>
        /// Use this method to adjust the BaseApplication specific data in the sensor
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="measurementsPerTransmission"></param>
        /// <param name="hysteresis"></param>
        /// <param name="minimumThreshold"></param>
        /// <param name="maximumThreshold"></param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isInches, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            // Stored in hundredths after scaling. For example, 1.5 in inches gives 150. The same
            // 1.5 with isInches false gives 1.5 × 2.54 × 100 = 381. The cast truncates toward
            // zero.
            sens.Hysteresis = (long)(hysteresis * (isInches ? 1 : (double)2.54) * 100);

            // Stored in hundredths, and the cast truncates any fraction below one hundredth.
            sens.MinimumThreshold = (long)(isInches ? minimumThreshold * 100 : minimumThreshold.ToCentimeter() * 100);
            sens.MaximumThreshold = (long)(isInches ? maximumThreshold * 100 : maximumThreshold.ToCentimeter() * 100);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        static public void UpdateSensorCalibration(Sensor sensor, bool isFull, bool sendSensorUpdate)
        {
            // A full calibration resets Calibration2 and Calibration3, and an empty one resets
            // Calibration1 and Calibration4. The other pair keeps its values.
            if (isFull)
            {
                sensor.Calibration2 = 0;
                sensor.Calibration3 = 8;
            }
            else
            {
                sensor.Calibration1 = 0;
                sensor.Calibration4 = 1;
            }
            // Both profile dirty flags are cleared, so pending profile edits are not sent with the
            // calibration. Only the action-control command follows sendSensorUpdate.
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Allows the editing of all possible values through a single method call.
        /// Only specify values that you wish to change.
        /// </summary>
        /// <param name="sens">Sensor to get the changes</param>
        /// <param name="heartBeat">How long between sensor transmissions (in minutes)</param>
        /// <param name="awareStateHeartBeat">How long between sensor transmissions while in Aware state (in minutes)</param>
        /// <param name="assessmentsPerHeartBeat">How many readings will the sensor take before transmitting. Reading per HeartBeat Interval</param>
        /// <param name="minimumThreshold">A sensor transmission will not occur until this level has been reached</param>
        /// <param name="maximumThreshold">A sensor transmission will not occur until this level has been reached</param>
        /// <param name="Hysteresis">How much does the sensor have to move in either direction to register a change in the State (Above LT, Between, Below UT)</param>
        /// <param name="failedTransmissionsBeforeLinkMode">How many times sensor must fail to transmit before sensor changes to link mode</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            //Getting a default to make sure you always get a valid number for conversions and such
            Dictionary<string, object> dflts = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // A flag is raised only by a section whose argument is non-null. The flags then
            // overwrite the sensor's dirty flags, so a call with every argument null clears all
            // three.
            bool gc1 = false, gc2 = false, pc1 = false;

            #region Heart Beat

            if (heartBeat != null)
            {
                // Clamped to 0.017–720 minutes, roughly one second up to 12 hours.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // With no new aware interval, the stored one is pulled down to the new heart beat.
                // Otherwise the supplied aware interval is capped before its own section runs.
                if (awareStateHeartBeat == null)
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }

                sens.ReportInterval = heartBeat ?? DefaultReportInterval;

                gc1 = true;
            }

            #endregion

            #region Active State Interval

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                // The heart beat section runs first, so ReportInterval already holds any new heart
                // beat when this compares against it.
                if (heartBeat == null)
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                gc1 = true;
            }

            #endregion

            #region assessmentsPerHeartBeat

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(dflts["DefaultMeasurementsPerTransmission"]);

                pc1 = true;
            }

            #endregion

            #region minimumThreshold

            if (minimumThreshold != null)
            {
                // Converted to hundredths, rounded, and clamped to the default range 0–800. For
                // example, 5.25 becomes 525 and 10 becomes 800.
                long mt = Convert.ToInt64(minimumThreshold * (double)100);
                if (mt < Convert.ToInt64(dflts["DefaultMinimumThreshold"])) mt = Convert.ToInt64(dflts["DefaultMinimumThreshold"]);
                if (mt > Convert.ToInt64(dflts["DefaultMaximumThreshold"])) mt = Convert.ToInt64(dflts["DefaultMaximumThreshold"]);

                sens.MinimumThreshold = mt;

                pc1 = true;
            }

            #endregion

            #region maximumThreshold

            // Minimum is handled before maximum, so when both are given the maximum is compared
            // against the new minimum.
            if (maximumThreshold != null)
            {
                long mt = Convert.ToInt64(maximumThreshold * (double)100);
                if (mt < Convert.ToInt64(dflts["DefaultMinimumThreshold"])) mt = Convert.ToInt64(dflts["DefaultMinimumThreshold"]);
                if (mt > Convert.ToInt64(dflts["DefaultMaximumThreshold"])) mt = Convert.ToInt64(dflts["DefaultMaximumThreshold"]);

                sens.MaximumThreshold = mt;

                // Only the maximum is moved to keep the pair ordered. A minimum set on its own is
                // not compared with the stored maximum.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;

                pc1 = true;
            }

            #endregion

            #region Hysteresis

            if (Hysteresis != null)
            {
                // Clamped to 0–4 and stored in hundredths, so 2.5 becomes 250.
                if (Hysteresis < 0) Hysteresis = 0;
                if (Hysteresis > 4) Hysteresis = 4;

                long hyst = Convert.ToInt64(Hysteresis * (double)100);
                sens.Hysteresis = hyst;

                pc1 = true;
            }

            #endregion

            #region failedTransmissionsBeforeLinkMode

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Clamped to 0–10.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;

                gc2 = true;
            }

            #endregion

            sens.GeneralConfigDirty = gc1;
            sens.GeneralConfig2Dirty = gc2;
            sens.ProfileConfigDirty = pc1;
        }

        /// <summary>
        /// Integer division drops the fraction, so a stored 525 returns 5.
        /// </summary>
        public static long GetMinimumThreshold(Sensor sensor)
        {
            return sensor.MinimumThreshold / 100;
        }

        public static long GetMaximumThreshold(Sensor sensor)
        {
            return sensor.MaximumThreshold / 100;
        }

        public static long GetHysteresis(Sensor sensor)
        {
            return sensor.Hysteresis / 100;
        }
    }
}
