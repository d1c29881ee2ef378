/*
 * Reads a one-byte weight payload and manages a sensor's configuration along with its data-log and
 * study-mode commands. The three frame builders produce six-byte command frames carrying codes 201
 * through 205. UpdateSensorCalibration records those same codes as bit flags in the sensor's
 * Hysteresis field. SensorEdit and the older Update methods clamp their inputs and store them in
 * the intervals, Recovery and Calibration1 to Calibration3, marking which configuration groups
 * changed.
 */
using System;
using System.Text;
using System.Collections.Generic;

namespace Belvador
{
    public class WeightedActivityBase : _ApplicationBase
    {
        #region "Static Properties"

        public static long BelvadorApplicationID { get { return 60; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        #endregion
        #region "Instance Properties"
        
        public int Weight { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum> {
                    new Datum("Weight", Weight)
                };
            }
        }

        #endregion

        public static WeightedActivityBase Create(int state, byte[] rawData)
        {
            WeightedActivityBase item = new WeightedActivityBase();
            // Weight is the first payload byte, so it ranges from 0 to 255.
            item.Weight = rawData[0];
            return item;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            // Overrides the shared defaults with this sensor's link, retry, recovery, interval and
            // calibration values; thresholds and hysteresis default to 0.
            defaults["DefaultTransmitIntervalLink"] = Convert.ToInt32(8);
            defaults["DefaultRetryCount"] = Convert.ToInt32(2);
            defaults["DefaultRecovery"] = Convert.ToInt32(2);

            defaults["DefaultReportInterval"] = 9.5;
            defaults["DefaultActiveStateInterval"] = 9.5;

            defaults["DefaultHysteresis"] = Convert.ToInt64(0);
            defaults["DefaultMinimumThreshold"] = Convert.ToInt64(0);
            defaults["DefaultMaximumThreshold"] = Convert.ToInt64(0);

            defaults["DefaultCalibration1"] = Convert.ToInt64(59);
            defaults["DefaultCalibration2"] = Convert.ToInt64(1);
            defaults["DefaultCalibration3"] = Convert.ToInt64(126);
            defaults["DefaultCalibration4"] = Convert.ToInt64(15);

            return defaults;
        }

        public static byte[] ClearStoredDataFrame(long sensorID)
        {
            // Six-byte frame: byte 0 is 0x74, bytes 1 to 4 are the first four bytes of sensorID's
            // eight-byte encoding in machine byte order, and byte 5 is the command code.
            int length = 6;
            byte[] calibrationFrame = new byte[length];
            calibrationFrame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, calibrationFrame, sizeof(byte), sizeof(Int32));
            // Code 201 is the same code UpdateSensorCalibration turns into bit 16.
            calibrationFrame[5] = 201;
            return calibrationFrame;
        }

        public static byte[] SetDataLogDeliveryPriority(long sensorID,  bool highPriority)
        {
            int length = 6;
            byte[] calibrationFrame = new byte[length];
            calibrationFrame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, calibrationFrame, sizeof(byte), sizeof(Int32));
            // Code 202 is sent for high priority and 203 for low, matching the cases in
            // UpdateSensorCalibration.
            if (highPriority)
                calibrationFrame[5] = 202;
            else
                calibrationFrame[5] = 203;
            return calibrationFrame;
        }

        public static byte[] SetStudyMode(long sensorID, bool startStudy)
        {
            int length = 6;
            byte[] calibrationFrame = new byte[length];
            calibrationFrame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, calibrationFrame, sizeof(byte), sizeof(Int32));
            // Code 204 starts and 205 stops study mode, built the same way as the other frames.
            if (startStudy)
                calibrationFrame[5] = 204;
            else
                calibrationFrame[5] = 205;
            return calibrationFrame;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            // Sets normal and aware intervals to the same value, as SensorEdit does.
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = heartBeat;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = heartBeat;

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
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int minorInterval, int sensitivity, int maximumReading, bool sendSensorUpdate)
        {
            // Clamps minor interval to 20 through 600, sensitivity to 1 through 500 and maximum
            // reading to 10 through 250, storing them in Calibration1, Calibration2 and
            // Calibration3; SensorEdit uses the same ranges.
            if (minorInterval < 20)
                minorInterval = 20;
            if (minorInterval > 600)
                minorInterval = 600;
            sens.Calibration1 = minorInterval;

            if (sensitivity < 1)
                sensitivity = 1;
            if (sensitivity > 500)
                sensitivity = 500;
            sens.Calibration2 = sensitivity;

            if (maximumReading < 10)
                maximumReading = 10;
            else if (maximumReading > 250)
                maximumReading = 250;
            sens.Calibration3 = maximumReading;

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, int command, bool sendSensorUpdate)
        {
            // Records the command as bits in Hysteresis: 16 for a clear, 4 and 8 for high and low
            // priority, 1 and 2 for study start and stop. Each paired command clears its opposite
            // bit, and the masks also drop any bit above 16. Example: Hysteresis 9 with 202 gives
            // 9 | 4 = 13, then 13 & 23 = 5. Unknown codes leave Hysteresis unchanged.
            switch (command)
            {
                case 201:
                    //201 - Clear stored data
                    sens.Hysteresis |= 16;
                    break;
                case 202:
                    //202 - Set DataLog to high priority
                    sens.Hysteresis |= 4;
                    sens.Hysteresis &= 1 | 2 | 4 | 16;
                    break;
                case 203:
                    //203 - Set DataLog to low priority
                    sens.Hysteresis |= 8;
                    sens.Hysteresis &= 1 | 2 | 8 | 16;
                    break;
                case 204:
                    //204 - Start study mode
                    sens.Hysteresis |= 1;
                    sens.Hysteresis &= 1 | 4 | 8 | 16;
                    break;
                case 205:
                    //205 – Stop study mode
                    sens.Hysteresis |= 2;
                    sens.Hysteresis &= 2 | 4 | 8 | 16;
                    break;
            }

            // Clears both profile dirty flags and sets PendingActionControlCommand from
            // sendSensorUpdate, even for an unknown command.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Each non-null argument is clamped and stored: heartbeat feeds both intervals,
        /// Sensitivity goes to Calibration2 and maximumReading to Calibration3.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, int? minorInterval, int? maximumReading, int? Sensitivity, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool genConfigUpdate = false;
            bool genConfig2Update = false;
            bool profileConfig2Update = false;

            if (heartBeat != null)
            {
                // Clamped to 0.017 through 720 and written to both intervals, so 1000 stores 720
                // in each.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                genConfigUpdate = true;
            }

            if (minorInterval != null)
            {
                // Same range as UpdateSensorProfileConfig2, so 5 stores 20.
                if (minorInterval < 20)
                    minorInterval = 20;

                if (minorInterval > 600)
                    minorInterval = 600;

                sens.Calibration1 = minorInterval ?? 20;
                profileConfig2Update = true;
            }

            if (maximumReading != null)
            {
                if (maximumReading < 10)
                    maximumReading = 10;

                if (maximumReading > 250)
                    maximumReading = 250;

                sens.Calibration3 = maximumReading ?? 10;
                profileConfig2Update = true;
            }

            if (Sensitivity != null)
            {
                if (Sensitivity < 1)
                    Sensitivity = 1;

                if (Sensitivity > 500)
                    Sensitivity = 500;

                sens.Calibration2 = Sensitivity ?? 1;
                profileConfig2Update = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Stored as Recovery, clamped to 0 through 10.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                genConfig2Update = true;
            }

            // Flags are overwritten, so a group not edited in this call is marked clean;
            // ProfileConfigDirty is not touched here.
            sens.GeneralConfigDirty = genConfigUpdate;
            sens.GeneralConfig2Dirty = genConfig2Update;
            sens.ProfileConfig2Dirty = profileConfig2Update;
        }
    }
}
