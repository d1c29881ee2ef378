using System;
using System.Collections.Generic;

namespace Belvador
{
    /// <summary>
    /// <para>TriggeredTiltBase is an extension of the _ApplicationBase class. It provides an easy way to read data received 
    /// from a Belvador Sensor with Application ID equal to ApplicationID</para>
    /// </summary>
    public class TriggeredTiltBase : _ApplicationBase
    {
        /// <summary>
        /// returns the BelvadorApplicationID
        /// </summary>
        public static Int64 BelvadorApplicationID { get { return 130; } }//Triggered Tilt

        /// <summary>
        /// returns ProfileType
        /// </summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Represents the pitch of the sensor at the time the measurement was taken.  Pitch is in degrees.
        /// </summary>
        public Double Pitch { get; set; }

        /// <summary>
        /// Represents the Rise/Fall time of the sensor at the time the measurement was taken.  Rise Fall Time is in milliseconds.
        /// </summary>
        public int RiseFallTime { get; set; }

        /// <summary>
        /// Holds the state of the data when the measurement was taken, for sensors with a firmware version > 1.x.
        /// </summary>
        public String DataState { get; set; }

        /// <summary>
        /// gets a list of all the data points received with this reading
        /// </summary>
        public override List<Datum> Data { get { return new List<Datum>() { new Datum("Pitch", Pitch), new Datum("RiseFallTime", RiseFallTime) }; } }

        /// <summary>
        /// Used by the framework to instantiate a new sensor specific ApplicationBase object
        /// </summary>
        /// <param name="state">the sensors state when sending the data</param>
        /// <param name="rawData">the raw byte array of data recieved</param>
        public static TriggeredTiltBase Create(int state, byte[] rawData)
        {
            TriggeredTiltBase app = new TriggeredTiltBase();

            // Bytes 0-1 are signed hundredths of a degree, so -1234 gives -12.34°, and bytes 2-3
            // are an unsigned rise/fall time in ms. Payloads shorter than 4 bytes throw.
            app.Pitch = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 100.0;
            app.RiseFallTime = Convert.ToInt32(BitConverter.ToUInt16(rawData, 2));

            app.DataState = "";
            // A fifth byte is optional, and without it DataState stays empty.
            if (rawData.Length > 4)
            {
                app.DataState = DataStateStringValue(rawData[4]);
            }
            return app;
        }

        /// <summary>
        /// Determines whether or not to use the new settings for delta, threshold, and hysteresis.
        /// </summary>
        /// <param name="firmwareVersion">The firmware version</param>
        public static Boolean UseAppVersion2Settings(Version firmwareVersion)
        {
            // The check uses only Revision, the fourth part of the version; a null or three-part
            // version gives -1 and so the older settings.
            return (firmwareVersion != null && firmwareVersion.Revision >= 2);
        }


        public static String DataStateStringValue(int dataState)
        {
            String strDataState = "";
            switch (dataState)
            {
                case (byte)0:
                    strDataState = "down";
                    break;
                case (byte)1:
                    strDataState = "up";
                    break;
                case (byte)2:
                    strDataState = "stuck";
                    break;
                case (byte)3:
                    strDataState = "no delta exceeded";
                    break;
                case (byte)4:
                    strDataState = "delta exceeded";
                    break;
                // 255 and any unknown code map to an empty string.
                case (byte)255:
                default:
                    break;
            }

            return strDataState;
        }

        /// <summary>
        /// Returns the default configuration options that should be set for this application
        /// </summary>
        /// <param name="version">the version of firmware that is running on the sensor</param>
        /// <param name="platform">the name of the platform the sensor is running on</param>
        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> retDict = _ApplicationBase.GetDefaults(version, platform);

            if (UseAppVersion2Settings(version))
            {
                // Hysteresis packs the delta in its high 16 bits and the offset in its low 16
                // bits.
                retDict["DefaultHysteresis"] = (Int64)(150 * 65536);    // 150 degrees
                // Calibration4 packs re-arm time in bits 16-31, data mode in bits 8-15 and aware
                // mode in bits 0-7; here that is 10, 1 and 0.
                retDict["DefaultCalibration4"] = (Int64)(10 * 65536 + 1 * 256);        // 10 seconds, data mode 1
            }
            else
            {
                retDict["DefaultHysteresis"] = (Int64)(0);
                retDict["DefaultCalibration4"] = (Int64)(1 * 65536);   // 1 second
            }
            // Thresholds are stored in hundredths of a degree, so 7000 is 70°.
            retDict["DefaultMaximumThreshold"] = (Int64)(70 * 100);       // In degrees
            retDict["DefaultMinimumThreshold"] = (Int64)(20 * 100);       // In degrees
            retDict["DefaultCalibration1"] = (Int64)(4 * 65536 + 1);
            // Calibration2 packs the timeout in ms in its high word and stability in its low word.
            retDict["DefaultCalibration2"] = (Int64)(3000 * 65536 + 3);  // Timeout 3 seconds, Stability 3
            retDict["DefaultCalibration3"] = (Int64)(0 * 65536);

            return retDict;
        }

        /// <summary>
        /// Resets the configuration on the sensor based on what's given
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="heartBeat">the assessment inveral a.k.a the Heart Beat</param>
        /// <param name="minimumPitchThreshold">the down threshold in degrees</param>
        /// <param name="maximumPitchThreshold">the up threshold in degrees</param>
        /// <param name="measurementStability">the measurement stability in seconds</param>
        /// <param name="stuckTimeOut">the time out timer in seconds</param>
        /// <param name="axisMode">the number of axis to measure</param>
        /// <param name="dataMode">the speed of data mode</param>
        /// <param name="awareMode">the sensors awareness mode</param>
        /// <param name="rearmTime">the minimum amount of time between alerts</param>
        /// <param name="deltaValue">The delta value</param>
        /// <param name="failedTransmissionsBeforeLinkMode">the failed transmission before link mode</param>
        public static void SensorEdit(BaseApplication.ISensor sens, Double? heartBeat, Double? minimumPitchThreshold, Double? maximumPitchThreshold, Int32? measurementStability, Int32? stuckTimeOut, Int32? axisMode, Int32? dataMode, Int32? awareMode, Int32? rearmTime, Double? deltaValue, Int32? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<String, Object> retDict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Boolean genConfDirty = false;
            Boolean genConf2Dirty = false;
            Boolean profConfDirty = false;
            Boolean profConf2Dirty = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > (60 * 12))
                    heartBeat = (60 * 12);
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                genConfDirty = true;
            }

            // Thresholds are applied only when both are given, so the ?? fallbacks below are never
            // used.
            if (minimumPitchThreshold != null && maximumPitchThreshold != null)
            {
                Double minPitch = minimumPitchThreshold ?? 20;
                Double maxPitch = maximumPitchThreshold ?? 70;

                if (minPitch < -180) minPitch = -180;
                if (minPitch > 180) minPitch = 180;
                // The minimum is pushed below the maximum before the maximum is clamped, so with
                // min=max=200 the result is 179 and 180.
                if (minPitch >= maxPitch) minPitch = maxPitch - 1;

                if (maxPitch < -180) maxPitch = -180;
                if (maxPitch > 180) maxPitch = 180;
                if (maxPitch <= minPitch) maxPitch = minPitch + 1;

                SetDownThreshold(sens, minPitch);
                SetUpThreshold(sens, maxPitch);

                profConfDirty = true;
            }

            if (measurementStability != null)
            {
                if (measurementStability < 1) measurementStability = 1;
                if (measurementStability > 49) measurementStability = 49;
                SetMeasurementStability(sens, measurementStability ?? 3);
                profConf2Dirty = true;
            }

            if (stuckTimeOut != null)
            {
                if (stuckTimeOut < 1) stuckTimeOut = 1;
                if (stuckTimeOut > 30) stuckTimeOut = 30;
                SetTimeout(sens, stuckTimeOut ?? 3);
                profConf2Dirty = true;
            }

            if (axisMode != null)
            {
                if (axisMode < 0) axisMode = 0;
                if (axisMode > 5) axisMode = 5;
                SetAxisMode(sens, axisMode ?? 1);
                profConf2Dirty = true;
            }

            if (dataMode != null)
            {
                if (dataMode < 0) dataMode = 0;
                if (dataMode > 1) dataMode = 1;
                SetDataMode(sens, dataMode ?? 1);
                profConf2Dirty = true;
            }

            if (awareMode != null)
            {
                if (awareMode < 0) awareMode = 0;
                if (awareMode > 4) awareMode = 4;
                SetAwareMode(sens, awareMode ?? 1);
                profConf2Dirty = true;
            }

            if (rearmTime != null)
            {
                if (rearmTime < 0) rearmTime = 0;
                if (rearmTime > 60) rearmTime = 60;
                SetReArmTime(sens, rearmTime ?? 10);
                profConf2Dirty = true;
            }

            if (deltaValue != null)
            {
                if (deltaValue < 0.5) deltaValue = 0.5;
                if (deltaValue > 90) deltaValue = 90;
                // The delta is stored in tenths of a degree, so 0.5..90 becomes 5..900, which fits
                // the 16-bit high word.
                SetDeltaValue(sens, deltaValue ?? 15);
                profConf2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                genConf2Dirty = true;
            }

            sens.GeneralConfigDirty = genConfDirty;
            sens.GeneralConfig2Dirty = genConf2Dirty;
            sens.ProfileConfigDirty = profConfDirty;
            sens.ProfileConfig2Dirty = profConf2Dirty;
        }

        /// <summary>
        /// Gets the offset of the Triggered Tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Double GetOffset(BaseApplication.ISensor sens)
        {
            // The offset is read from the low 16 bits of Hysteresis in hundredths of a degree, so
            // 1234 gives 12.34.
            Double retOffset = Convert.ToInt32(sens.Hysteresis & 0x0000FFFF); //LSW
            Double retVal = Math.Round(retOffset / 100.0, 2);
            return retVal;
        }

        /// <summary>
        /// Sets the Offset value for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetOffset(BaseApplication.ISensor sens, Double value)
        {
            value *= 100.0;
            Int32 tempVal = Convert.ToInt32(sens.Hysteresis & 0xFFFF0000); //MSW
            // Casting truncates, and the value is masked to the low word so the delta word is
            // kept.
            sens.Hysteresis = tempVal | ((Int32)value & 0x0000FFFF);
        }

        /// <summary>
        /// Sets the Delta Value for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetDeltaValue(BaseApplication.ISensor sens, Double value)
        {
            value *= 10.0;
            // The existing low word is kept and the delta in tenths goes into bits 16-31.
            // Convert.ToUInt32 throws if Hysteresis is negative or above the UInt32 range.
            UInt32 tempVal = Convert.ToUInt32(sens.Hysteresis) & 0x0000FFFF; //LSW 
            sens.Hysteresis = tempVal | (UInt32)value << 16;
        }

        /// <summary>
        /// Gets the Delta Value for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Double GetDeltaValue(BaseApplication.ISensor sens)
        {
            Int32 maxVal = Convert.ToInt32((sens.Hysteresis & 0xFFFF0000) >> 16);//MSW >> 16
            return Convert.ToDouble(maxVal / 10.0);
        }

        /// <summary>
        /// Sets the Down Threshold for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetDownThreshold(BaseApplication.ISensor sens, Double value)
        {
            sens.MinimumThreshold = Convert.ToInt64(value * 100);
        }

        /// <summary>
        /// Gets the Down Threshold for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Double GetDownThreshold(BaseApplication.ISensor sens)
        {
            return Math.Round(sens.MinimumThreshold / 100.0, 2);
        }

        /// <summary>
        /// Sets the Up Threshold for the triggered Tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetUpThreshold(BaseApplication.ISensor sens, Double value)
        {
            sens.MaximumThreshold = Convert.ToInt64(value * 100);
        }

        /// <summary>
        /// Gets the Up Threshold for the triggered Tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Double GetUpThreshold(BaseApplication.ISensor sens)
        {
            return Math.Round(sens.MaximumThreshold / 100.0, 2);
        }

        /// <summary>
        /// Gets the measurement stability for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Int32 GetMeasurementStability(BaseApplication.ISensor sens)
        {
            return Convert.ToInt32(sens.Calibration2 & 0x0000FFFF); //LSW
        }

        /// <summary>
        /// Sets the measurement stability for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetMeasurementStability(BaseApplication.ISensor sens, Int32 value)
        {
            UInt32 tempVal = Convert.ToUInt32(sens.Calibration2 & 0xFFFF0000); //MSW
            sens.Calibration2 = tempVal | (UInt32)value;
        }

        /// <summary>
        /// Sets the timeout value for the triggered tilt sensor
        /// </summary>
        /// <param name="sens">The sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetTimeout(BaseApplication.ISensor sens, Int32 value)
        {
            // The timeout is stored in ms in the high word; the 1..30 s clamp keeps it at or below
            // 30000, which fits in 16 bits.
            value *= 1000;
            UInt32 tempVal = Convert.ToUInt32(sens.Calibration2) & 0x0000FFFF; //LSW 
            sens.Calibration2 = tempVal | (UInt32)value << 16;
        }

        /// <summary>
        /// Gets the timeout value of the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Int32 GetTimeout(BaseApplication.ISensor sens)
        {
            Int32 maxVal = Convert.ToInt32((sens.Calibration2 & 0xFFFF0000) >> 16);//MSW >> 16
            // Integer division drops fractions, so 3500 ms reads back as 3.
            return maxVal / 1000;
        }

        /// <summary>
        /// Gets the axis mode of the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Int32 GetAxisMode(BaseApplication.ISensor sens)
        {
            return Convert.ToInt32(sens.Calibration3 & 0x0000FFFF); // LSW
        }

        /// <summary>
        /// Sets the axis mode of the triggered tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetAxisMode(BaseApplication.ISensor sens, Int32 value)
        {
            UInt32 tempVal = Convert.ToUInt32(sens.Calibration3 & 0xFFFF0000); //MSW
            sens.Calibration3 = tempVal | (UInt32)value;
        }

        /// <summary>
        /// Sets the awareness mode of the triggered sensor
        /// </summary>
        /// <param name="sensor">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetAwareMode(BaseApplication.ISensor sensor, Int32 value)
        {
            UInt32 tempVal = Convert.ToUInt32(sensor.Calibration4) & 0xFFFFFF00;
            // Only the low byte is replaced, so data mode and re-arm time are kept.
            sensor.Calibration4 = tempVal | (UInt32)value & 0x000000FF;
        }

        /// <summary>
        /// Gets the awareness mode of the triggered tilt sensor
        /// </summary>
        /// <param name="sensor">the sensor</param>
        public static Int32 GetAwareMode(BaseApplication.ISensor sensor)
        {
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration4 & 0x000000FF));
        }

        /// <summary>
        /// Sets the data mode of the triggered tilt sensor
        /// </summary>
        /// <param name="sensor">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetDataMode(BaseApplication.ISensor sensor, Int32 value)
        {
            UInt32 tempVal = Convert.ToUInt32(sensor.Calibration4) & 0xFFFF00FF;

            // Only bits 8-15 change, and the value is masked to one byte.
            sensor.Calibration4 = tempVal | (UInt32)(value & 0x000000FF) << 8;
        }

        /// <summary>
        /// Gets the data mode of the sensor
        /// </summary>
        /// <param name="sensor">the sensor</param>
        public static Int32 GetDataMode(BaseApplication.ISensor sensor)
        {
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration4 & 0x0000FF00) >> 8);
        }

        /// <summary>
        /// Sets the re arm time of the tilt sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        /// <param name="value">the value to set</param>
        public static void SetReArmTime(BaseApplication.ISensor sens, Int32 value)
        {
            UInt32 tempVal = Convert.ToUInt32(sens.Calibration4) & 0x0000FFFF; // LSW
            // Re-arm time occupies bits 16-31 while both mode bytes in the low word are kept; the
            // unit is not scaled.
            sens.Calibration4 = tempVal | ((UInt32)value << 16);
        }

        /// <summary>
        /// Gets the re arm time of the sensor
        /// </summary>
        /// <param name="sens">the sensor</param>
        public static Int32 GetReArmTime(BaseApplication.ISensor sens)
        {
            return Convert.ToInt32((sens.Calibration4 & 0xFFFF0000) >> 16); // MSW >> 16
        }
    }
}
