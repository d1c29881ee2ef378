/*
 * Decodes handheld food probe packets and converts its settings between user units and the
 * sensor's stored integer fields. Create reads a scaled temperature and a status code from the raw
 * bytes, and the Data property exposes both as named Datum items. SensorEdit clamps each requested
 * setting into a fixed range, stores it scaled (thresholds in tenths, times multiplied by 60) and
 * raises dirty flags for the configuration groups it changed. The Get* helpers divide those stored
 * fields back, and the offset shares Calibration3 through SetOffset and GetOffset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;


namespace Belvador {

    public class HandheldFoodProbeBase : _ApplicationBase {
        #region Properties

        /// <summary>
        /// Gets the application ID.
        /// </summary>
        public static long BelvadorApplicationID { get { return 128; } }
        /// <summary>
        /// Gets the Application's Profile Type;
        /// </summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Gets or sets the temperature.
        /// </summary>
        public Double Temp { get; set; }
        /// <summary>
        /// Holds the text produced by ModeStringValue, so it is an empty string for any status code
        /// that method does not recognise.
        /// </summary>
        public String Mode { get; set; }

        /// <summary>
        /// Gets the data for this object.
        /// </summary>
        public override List<Datum> Data {
            get {
                // A new list is built on every read, so it reflects the current Temp and Mode
                // without caching.
                return new List<Datum>() {
                    new Datum("Temperature", Temp),
                                new Datum("ProbeStatus", Mode)
                };
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Static method to parse data from byte array.
        /// </summary>
        /// <param name="state">Packet state for sensor.</param>
        /// <param name="rawData">Raw data for temperature sensor.</param>
        /// <returns>HandheldFoodProbeBase object created from raw data.</returns>
        public static HandheldFoodProbeBase Create(Int32 state, Byte[] rawData) {
            HandheldFoodProbeBase tb = new HandheldFoodProbeBase();
            // Bytes 0-1 are read as a signed 16-bit value in the machine's byte order and divided
            // by ten; for example, a raw value of 253 gives 25.3 and -45 gives -4.5.
            tb.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10.0d;
            // Needs at least three bytes; a shorter array throws before the object is returned.
            tb.Mode = ModeStringValue(rawData[2]);
            return tb;
        }

        /// <summary>
        /// Maps the status byte to text for codes 1 to 6 and 255; every other code falls to the
        /// default branch and yields an empty string.
        /// </summary>
        public static String ModeStringValue(int mode) {
            String value = "";
            switch (mode) {
                case 1:
                    value = "Pressed";
                    break;

                case 2:
                    value = "Observation Mode Start";
                    break;

                case 3:
                    value = "In Observation Mode";
                    break;

                case 4:
                    value = "Observation Mode End Manual";
                    break;

                case 5:
                    value = "Observation Mode End Timeout";
                    break;

                case 6:
                    value = "Observation Mode End Threshold";
                    break;

                case 255:
                    value = "Calibrated";
                    break;

                default:
                    value = "";
                    break;
            }


            return value;
        }
       

        /// <summary>
        ///  Generates a IDToSensorMap using a Method object in the SensorType
        /// </summary>
        /// <param name="version">Firmware version to get defaults for</param>
        /// <returns>Resulting IDToSensorMap</returns>
        public static Dictionary<string, Object> GetDefaults(Version version, string platform) {
            // Starts from the shared base defaults and overrides only these keys; thresholds are
            // in tenths (-400 and 2600 are the -40.0 and 260.0 limits SensorEdit clamps to), and
            // hysteresis 7200 reads back as 120 through GetSessionTimeThreshold.
            Dictionary<string, Object> IDToSensorMap = _ApplicationBase.GetDefaults(version, platform);

            IDToSensorMap["DefaultHysteresis"] = (Object)7200L;
            IDToSensorMap["DefaultMaximumThreshold"] = (Object)2600L;
            IDToSensorMap["DefaultMinimumThreshold"] = (Object)(-400L);
            IDToSensorMap["DefaultCalibration1"] = (Object)30L;
            IDToSensorMap["DefaultCalibration2"] = (Object)5L;
            IDToSensorMap["DefaultCalibration3"] = (Object)0L;
            IDToSensorMap["DefaultCalibration4"] = (Object)300L;
            

            return (IDToSensorMap);
        }

        /// <summary>
        /// Static method to create calibration command to send to the sensor.
        /// </summary>
        /// <param name="sensorID">ID of sensor.</param>
        /// <param name="actualValue">Actual value.</param>
        /// <param name="measuredValue">Measured value.</param>
        /// <returns>Byte array containing command.</returns>
        public static Byte[] CalibrateFrame(Int64 sensorID, Int32 actualValue, Int32 measuredValue) {
            // Frame layout: byte 0 and byte 5 are fixed markers, bytes 1-4 hold the low four bytes
            // of sensorID, bytes 6-7 the measured value and bytes 8-9 the actual value, each as
            // Int16; values outside the Int16 range make Convert.ToInt16 throw.
            Int32 length = 10;

            Byte[] array = new Byte[length];

            array[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, array, 1, 4);
            array[5] = 0x03;
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(measuredValue)), 0, array, 6, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(actualValue)), 0, array, 8, 2);

            return array;
        }

        /// <summary>
        /// Updates specific settings on this sensor's object, keeping each value within its allowed range.
        /// </summary>
        /// <param name="sens">Sensor object to edit</param>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? minimumThreshold, double? maximumThreshold, int? displayTimeOut, double? sessionTimeThreshold, double? sessionReportInterval, int? Offset, int? failedTransmissionsBeforeLinkMode) {
            Dictionary<string, Object> def = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Each flag tracks one configuration group and is set only by the branches that write
            // into that group.
            bool DirtyGeneralConfig = false;
            bool DirtyGeneralConfig2 = false;
            bool DirtyProfileConfig = false;
            bool DirtyProfileConfig2 = false;

            if (heartBeat != null) {
                if (heartBeat < 0.017) // 1 second min
                    heartBeat = 0.017;
                if (heartBeat > 12 * 60) // 12 hour max
                    heartBeat = 720;
                // Whatever this branch sets, the interval is then forced equal to the new
                // ReportInterval.
                if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ActiveStateInterval = sens.ReportInterval;
                DirtyGeneralConfig = true;
            }

            if (sessionReportInterval != null) {
                double reportInterval = sessionReportInterval ?? 30;
                // The input is multiplied by 60 before the 0.017 to 720 clamp; 5 becomes 300,
                // stored in Calibration4, which GetSessionReportInterval returns as 5 again.
                reportInterval = reportInterval * 60;

                if (reportInterval < 0.017)
                    reportInterval = 0.017;
                if (reportInterval > 12 * 60)
                    reportInterval = 720;
                sens.Calibration4 = Convert.ToInt64(reportInterval);
                DirtyProfileConfig2 = true;
            }

            if (displayTimeOut != null) {
                int to = displayTimeOut ?? 30;
                if (to < 0) // 0 second min
                    to = 0;
                if (to > 1800) // 30 minute max
                    to = 1800;
                sens.Calibration1 = to;
                DirtyProfileConfig2 = true;
            }

            if (minimumThreshold != null) {
                // Thresholds are stored in tenths and rounded by Convert.ToInt64; for example,
                // 25.34 becomes 253 and 300 is clamped to 2600.
                Int64 min = Convert.ToInt64(minimumThreshold * 10);

                if (min < -400) // -40 degrees min
                    min = -400;
                if (min > 2600) // 260 degrees max
                    min = 2600;
                sens.MinimumThreshold = min;
                DirtyProfileConfig = true;
            }
            if (maximumThreshold != null) {
                Int64 max = Convert.ToInt64(maximumThreshold * 10);

                if (max < -400) // -40 degrees min
                    max = -400;
                if (max > 2600) // 260 degrees max
                    max = 2600;
                sens.MaximumThreshold = max;
                // Because the minimum is handled first, this comparison sees the new minimum;
                // setting min 50 and max 40 together stores 500 for both.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                DirtyProfileConfig = true;
            }

            if (sessionTimeThreshold != null) {
                // The input is multiplied by 60 and clamped to 0..64800 (18*60*60); 120 becomes
                // 7200, the default hysteresis.
                double value = Convert.ToInt64((sessionTimeThreshold * 60));

                if (value < 0) // 0 hr
                    value = 0;
                if (value > 18 * 60 * (60)) // 18 hr
                    value = 18 * 60 * 60;
                sens.Hysteresis = Convert.ToInt64(value);
                DirtyProfileConfig = true;
            }

            // The offset is clamped to -50..50 and written into the low half of Calibration3 only.
            if (Offset != null) {
                Double value = Offset ?? 0;

                if (value < -50) // min
                    value = -50;
                if (value > 50) // max
                    value = 50;
                SetOffset(sens, value);
                DirtyProfileConfig2 = true;
            }

            if (failedTransmissionsBeforeLinkMode != null) {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;//Failed transmissions before searching for new parent
                DirtyGeneralConfig2 = true;
            }

            // The flags are assigned, not combined, so any group this call did not touch is set to
            // false.
            sens.GeneralConfigDirty = DirtyGeneralConfig;
            sens.GeneralConfig2Dirty = DirtyGeneralConfig2;
            sens.ProfileConfigDirty = DirtyProfileConfig;
            sens.ProfileConfig2Dirty = DirtyProfileConfig2;
        }

        public static Double GetSessionReportInterval(BaseApplication.Sensor sens) {
            // Reverses the multiply-by-60 done in SensorEdit; the default 300 reads back as 5.
            return sens.Calibration4 / 60d;

        }

        public static Double GetMinimumThreshold(BaseApplication.Sensor sens) {
            // Reverses the tenths scaling; -400 reads back as -40.0.
            return sens.MinimumThreshold / 10d;

        }

        public static Double GetMaximumThreshold(BaseApplication.Sensor sens) {
            return sens.MaximumThreshold / 10d;

        }

        public static Double GetSessionTimeThreshold(BaseApplication.Sensor sens) {
            return sens.Hysteresis / 60d;

        }

        public static Double GetOffset(BaseApplication.ISensor sens) {
            // The low 16 bits are reinterpreted as a signed Int16 so negative offsets survive; a
            // stored 0xFFCE reads as -50 and becomes -5.0 after the division.
            Double offset = (Int16)(sens.Calibration3 & 0xFFFF);
            Double rounded = Math.Round(offset / 10, 2);
            return rounded;
        }

        public static void SetOffset(BaseApplication.ISensor sens, Double value) {
            value = value * 10;

            // Keeps the upper 16 bits of Calibration3 and replaces the low 16 with the offset
            // times ten, truncated toward zero; for example, -5 becomes -50, stored as 0xFFCE.
            Int32 mask = Convert.ToInt32(sens.Calibration3 & 0xFFFF0000);

            sens.Calibration3 = mask | ((Int32)value & 0xFFFF);
        }
        #endregion

    }
}
