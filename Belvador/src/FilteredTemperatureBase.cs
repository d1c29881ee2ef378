using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseApplication;

namespace Belvador
{
    public class FilteredTemperatureBase : _ApplicationBase
    {
        /// <summary>
    /// Gets the sensor gateway message application ID value
    /// </summary>
    public static long BelvadorApplicationID { get { return Convert.ToInt64(132); } }


    public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        
            /// <summary>
            /// Gets and sets Temp
            /// </summary>
            public double Temp { get; set; }
    
            /// <summary>
            /// Returns the raw application data as an array of Datum with human readable names
            /// </summary>
            public override List<Datum> Data { get
                {
                    return new List<Datum> {
                        new Datum("Temperature",Temp)
                        
                    };
                }
            }
    
            /// <summary>
            /// Converts the raw sensor message bytes into the structured fields for this class.
            /// </summary>
            public static new FilteredTemperatureBase Create(int state, Byte[] rawData)
            {
                FilteredTemperatureBase o = new FilteredTemperatureBase();
                    // Bytes 0-1 hold a signed little-endian count of tenths of a degree; for
                    // example 0xEA 0x00 is 234, giving 23.4. A buffer shorter than two bytes
                    // throws.
                    o.Temp = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10;
                
                return o;
            }

    /// <summary>
    /// Create a properly formatted calibration request payload
    /// </summary>
    public static Byte[] CalibrateFrame(long sensorID, double temp) {
int iLen = 8;
        Byte[] b = new Byte[iLen];
        b[0] = Convert.ToByte(0x74);            
// Only the low four bytes of the eight-byte sensor ID are copied, so IDs above 32 bits lose their
// upper bytes.
Array.Copy(BitConverter.GetBytes(sensorID), 0, b, 1, 4);
b[5] = Convert.ToByte(0x03);    
// The temperature goes out in tenths of a degree as a two-byte value, so 23.4 becomes 234;
// Convert.ToInt16 rounds to nearest and throws OverflowException outside about -3276.8 to 3276.7.
Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp*10)),0, b, 6, 2);
        return b;
    }       

    /// <summary>
    /// Returns all possibly relevant default properties allowing a client to send an
    /// edit to a device that may have had none of its properties set.  This version
    /// of the GetDefaults method provides generic defaults for the application.
    /// 
    /// Platform and Version are used to produce device specific defaults from the 
    /// main _ApplicationBase GetDefaults method.
    /// 
    /// Values in this Dictionary are to be used as defaults only in the event the 
    /// properties in the Sensor class are null
    /// </summary>
    /// <param name="version">The version update app supplied Device firmware version</param>
    /// <param name="platform">The version update app supplied Device type</param>
    /// <returns>Dictionary of default values</returns>
    public static new Dictionary<String, object> GetDefaults(Version version, String platform)
    {
        Dictionary<string, object> dDefaults = _ApplicationBase.GetDefaults(version, platform);

        // Thresholds are in tenths of a degree Celsius: -400 is -40.0 and 1250 is 125.0.
        dDefaults["DefaultMinimumThreshold"] = -400L;
        dDefaults["DefaultMaximumThreshold"] = 1250L;
        dDefaults["DefaultCalibration1"] = 0L;
        dDefaults["DefaultCalibration2"] = 98000L;
        dDefaults["DefaultCalibration3"] = 3L;
        // Unlike the other entries this is an int rather than a long, so readers should convert it
        // rather than cast it.
        dDefaults["DefaultCalibration4"] = 65537;

        return dDefaults;
    }

    /// <summary>
    /// Updates the sensor heart beat to the recommended amount.  Also changes the ActiveStateInterval in the cases where it
    /// exceeeds the ReportInterval.  This will NOT remove the dirty flag if it has been set elsewhere.
    /// </summary>
    /// <param name="sens">ref to sensor object.  Update is performed directly on object by reference.</param>
    /// <param name="heartBeat">Update report interval (heart beat) this the new value</param>
    /// <param name="sendSensorUpdate">Defaults to false,  When set to true, marks the sensor GeneralConfig section dirty and will trigger sending of an update messages for the sensor on the next checkin</param>
    public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate) {
        sens.ReportInterval = heartBeat;
        // This keeps the aware state interval from being longer than the heartbeat, for example
        // heartbeat 10 with aware 15 makes aware 10.
        if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
        // The flag is assigned outright, so passing false clears any earlier pending GeneralConfig
        // update.
        sens.GeneralConfigDirty = sendSensorUpdate;
    }

    /// <summary>
    /// This method is deprecated.  Use the SensorEdit method instead.
    /// </summary>
    /// <param name="sens">ref to sensor object.  Update is performed directly on object by reference.</param>
    /// <param name="heartBeat">Report interval (heart beat) of the sensor in minutes.  1 to 720</param>
    /// <param name="activeStateInterval">Interval at which the sensor activates its transmitter and sends data.  1 to 720</param>
    /// <param name="transmitIntervalLink">Interval between transmissions in link mode in milliseconds.  0 to 250.  Set to 0 to automatically determine relative to sensor check in interval</param>
    /// <param name="sendSensorUpdate">Defaults to false,  When set to true, marks the sensor GeneralConfig section dirty and will trigger sending of an update messages for the sensor on the next checkin</param>
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate) {
        sens.ReportInterval = heartBeat;
        sens.ActiveStateInterval = activeStateInterval;
        // The cap runs after both assignments so that an aware state interval longer than the
        // heartbeat is reduced to the heartbeat.
        if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
        // Link transmit interval is held to 0-250 ms; 0 means the sensor derives it from the check
        // in interval.
        if (transmitIntervalLink < 0) transmitIntervalLink = 0;
        else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
        sens.TransmitIntervalLink = transmitIntervalLink;

        sens.GeneralConfigDirty = sendSensorUpdate;
    }

    /// <summary>
    /// This method is deprecated.  Use the SensorEdit method instead.
    /// </summary>
    /// <param name="sens">ref to sensor object.  Update is performed directly on object by reference.</param>
    /// <param name="recovery">Failed transmissions before link mode</param>
    /// <param name="sendSensorUpdate">Defaults to false,  When set to true, marks the sensor GeneralConfig2 section dirty and will trigger sending of an update messages for the sensor on the next checkin</param>
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate) {
        // Failed transmissions before link mode are held to 0-10.
        if (recovery < 0) recovery = 0;
        if (recovery > 10) recovery = 10;
        sens.Recovery = recovery;

        sens.GeneralConfig2Dirty = sendSensorUpdate;
    }

    /// <summary>
    /// This method is deprecated.  Use the SensorEdit method instead.
    /// </summary>
    /// <param name="sens">ref to sensor object.  Update is performed directly on object by reference.</param>
    /// <param name="measurementsPerTransmission">How many measurements to take before sending data via the radio</param>
    /// <param name="hysteresis">How much the state must change before it triggers a transmission</param>
    /// <param name="minimumThreshold"></param>
    /// <param name="maximumThreshold"></param>
    /// <param name="isFahrenheit">Confusingly, if this value is NOT true, the supplied threshold values are assumed to be in Celsius</param>
    /// <param name="sendSensorUpdate">Defaults to false,  When set to true, marks the sensor ProfileConfig section dirty and will trigger sending of an update messages for the sensor on the next checkin</param>
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isFahrenheit, bool sendSensorUpdate) {
        sens.MeasurementsPerTransmission = measurementsPerTransmission;
        Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
        long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
        long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
        if (hysteresis < 0) hysteresis = 0;
        if (hysteresis > 5) hysteresis = 5;
        // Hysteresis is a difference, not a temperature, so Fahrenheit takes only the 5/9 scale
        // with no 32 offset; for example 2 degrees F becomes 2 * 5/9 * 10 = 11.1, stored as 11
        // tenths.
        sens.Hysteresis = (long)(hysteresis * (isFahrenheit ? 5.0 / 9.0 : 1) * 10);
        // Thresholds are stored as tenths of a degree Celsius and truncated toward zero, so 77 F
        // becomes 25.0 C, stored as 250.
        sens.MinimumThreshold = (long)(isFahrenheit ? ExtentionMethods.ToCelsius(minimumThreshold) * 10 : minimumThreshold * 10);
        // Range comes from the values in this class's GetDefaults.
        if (sens.MinimumThreshold < minimumLimit) sens.MinimumThreshold = minimumLimit;
        if (sens.MinimumThreshold > maximumLimit) sens.MinimumThreshold = maximumLimit;

        sens.MaximumThreshold = (long)(isFahrenheit ? ExtentionMethods.ToCelsius(maximumThreshold) * 10 : maximumThreshold * 10);
        if (sens.MaximumThreshold < minimumLimit) sens.MaximumThreshold = minimumLimit;
        if (sens.MaximumThreshold > maximumLimit) sens.MaximumThreshold = maximumLimit;

        // Always use the larger value and move up the maximum to the minimum value.
        // Sometimes the user will enter a high value in the minimum field and a low value in the maximum field
        if (sens.MinimumThreshold > sens.MaximumThreshold) sens.MaximumThreshold = sens.MinimumThreshold;

        sens.ProfileConfigDirty = sendSensorUpdate;
    }

    /// <summary>
    /// Sets the calibration value of the sensor.
    /// </summary>
    /// <param name="sens">ref to sensor object.  Update is performed directly on object by reference.</param>
    /// <param name="actualTemp">Actual temp of sensor</param>
    /// <param name="sendSensorUpdate">Defaults to false,  When set to true, sends a set calibration message to the device at next check in.</param>
    public static void UpdateSensorCalibration(Sensor sens, double actualTemp, Boolean sendSensorUpdate)
    {

        // new Version throws if FirmwareVersion is not a parsable version string.
        Dictionary<string, object> dDefaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
        long t = long.MinValue;
        t = (long)(actualTemp * 10);
        // The check uses the threshold defaults from GetDefaults, -400 to 1250 tenths (-40.0 to
        // 125.0 degrees), and the value is truncated toward zero before the check, so 125.09
        // passes as 1250.
        if (t < Convert.ToInt64(dDefaults["DefaultMinimumThreshold"]) || t > Convert.ToInt64(dDefaults["DefaultMaximumThreshold"])) throw new Exception("Calibration value out of range!");
        sens.Calibration1 = t;

        // Calibration travels as a control command, so the profile sections are cleared to avoid
        // sending them with it; this also drops any profile edits still pending.
        sens.ProfileConfigDirty = false;
        sens.ProfileConfig2Dirty = false;
        sens.PendingActionControlCommand = sendSensorUpdate;
    }

    /// <summary>
    /// Update the sensor. All values can be left as empty to keep the original settings. Will set edited flags for you based upon what is populated.
    /// </summary>
    /// <param name="sens">The sensor to update values for. Will update sens directly</param>
    /// <param name="heartBeat">How often the sensor should report under normal conditions. Must be between 0.017 (1 second) and 720.0(12 hours)</param>
    /// <param name="awareStateHeartBeat">How often the sensor should report if it enters an alerting state. Must be between 0.017 (1 second) and 720.0(12 hours)</param>
    /// <param name="assessmentsPerHeartBeat">How many times the sensor takes measurements before it reports. Not supported on all products. Typically between 1-16.</param>
    /// <param name="minimumThreshold">The minimum temperature the sensor reads before considered 'low'. Must be between -40 and 125 and lower than the MaximumThreshold.</param>
    /// <param name="maximumThreshold">The maximum temperature the sensor reads before considered 'high'. Must be between -40 and 125 and higher than the MinimumThreshold.</param>
    /// <param name="Hysteresis">How much should the sensor begin to adjust before coming into its read properties. Must be between 0 and 5.</param>
    /// <param name="failedTransmissionsBeforeLinkMode">How many times should her sensor attempt to communicate before it goes into link mode. Must be between 0-10.</param>
    public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold
        , double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
    {
        Dictionary<string, object> dDefaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType); // grab our defaults based upon the sensor values
        var generalConfigDirty = false;
        var generalConfig2Dirty = false;
        var profileConfigDirty = false;

        #region HeartBeat
        if (heartBeat.HasValue) // If they want to change the heartBeat
        {
            // 0.017 minutes is about one second, and 720 minutes is 12 hours.
            if (heartBeat < 0.017) heartBeat = 0.017; // set bound to floor of 1 second
            if (heartBeat > 720) heartBeat = 720; // set bound to ceiling of 12 hours
            if (awareStateHeartBeat.HasValue)
            {
                // A new aware state value larger than the new heartbeat is capped here and then
                // capped again in the AwareStateHeartBeat region below, so both regions must keep
                // the same rule.
                if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat; // If the new heartbeat is lower than awarestate, also make awarestate its new value
            }
            else if (heartBeat < sens.ActiveStateInterval)
                sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval; // Keep the aware state interval no longer than the heartbeat
            sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval; // Adjust heartbeat period to new value
            generalConfigDirty = true;
        }
        #endregion

        #region AwareStateHeartBeat
        if (awareStateHeartBeat.HasValue) // If the user wants to change the awareStateHeartBeat
        {
            if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017; // set bound to floor of 1 second
            if (awareStateHeartBeat > 720) awareStateHeartBeat = 720; // set bound to ceiling of 12 hours
            if (heartBeat.HasValue)
            {
                if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat; // if the heart beat is shorter than the aware state interval, match it
            }
            else if (sens.ReportInterval < awareStateHeartBeat)
                awareStateHeartBeat = sens.ReportInterval; // Otherwise make sure it is not longer than the current heartbeat
            sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval; // Adjust aware state interval for this sensor
            generalConfigDirty = true;
        }
        #endregion

        #region Assessments
        if (assessmentsPerHeartBeat.HasValue)
        {
            if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1; // set bound to floor of 1
            if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250; // set bound to ceiling of 250
            // The null fallback cannot be reached inside the HasValue branch; it only turns int?
            // into int.
            sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? (Convert.ToInt32(dDefaults["DefaultMeasurementsPerTransmission"]));
            profileConfigDirty = true;
        }
        #endregion

        #region MinimumThreshold
        if (minimumThreshold.HasValue)
        {
            double th = Convert.ToDouble(minimumThreshold);
            // These bounds repeat the -400 and 1250 tenths defaults in degree units, and the input
            // is taken as Celsius.
            if (th < -40) th = -40; // DefaultMinimumThreshold
            if (th > 125) th = 125; // DefaultMaximumThreshold
            // Convert.ToInt64 rounds to nearest with banker's rounding, unlike the truncating
            // casts in UpdateSensorProfileConfig1; 22.35 gives 224 or 223 depending on the
            // floating point result.
            long tEnc = Convert.ToInt64(th * 10);
            sens.MinimumThreshold = tEnc; // Set in proper encoding
            profileConfigDirty = true;
        }
        #endregion

        #region MaximumThreshold
        if (maximumThreshold.HasValue)
        {
            double th = Convert.ToDouble(maximumThreshold);
            if (th < -40) th = -40; // DefaultMinimumThreshold
            if (th > 125) th = 125; // DefaultMaximumThreshold
            long tEnc = Convert.ToInt64(th * 10);
            sens.MaximumThreshold = tEnc; // Set in proper encoding
            // Only a new maximum is adjusted against the minimum, so setting just a minimum above
            // the stored maximum leaves the pair inverted.
            if (sens.MaximumThreshold < sens.MinimumThreshold) sens.MaximumThreshold = sens.MinimumThreshold; // Always ensure min < max
            profileConfigDirty = true;
        }
        #endregion

        #region Hysteresis
        if (Hysteresis.HasValue)
        {
            double th = Convert.ToDouble(Hysteresis);
            if (th < 0) th = 0; // set bound for floor at 0
            if (th > 5) th = 5; // set bound for ceiling at 5
            // Hysteresis is stored in tenths with no unit conversion, so 0-5 becomes 0-50.
            long tEnc = Convert.ToInt64(th * 10);
            sens.Hysteresis = tEnc; // convert to proper encoding of device
            profileConfigDirty = true;
        }
        #endregion

        #region LinkFailure Threshold
        if (failedTransmissionsBeforeLinkMode.HasValue)
        {
            if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
            if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
            sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
            generalConfig2Dirty = true;
        }
        #endregion

        // Each flag is assigned, not ORed, so a section marked dirty before this call is cleared
        // when none of its values were supplied here.
        sens.GeneralConfigDirty = generalConfigDirty;
        sens.GeneralConfig2Dirty = generalConfig2Dirty;
        sens.ProfileConfigDirty = profileConfigDirty;
    }

    /// <summary>
    /// Converts fahrenheit to celsius
    /// </summary>
    /// <param name="Fahrenheit"></param>
    /// <returns></returns>
    public static double ToCelsius(double Fahrenheit)
    {
        // For example 212 F gives 180 * 5/9 = 100 C.
        return (Fahrenheit - 32) * (5.0 / 9.0);
    }

    /// <summary>
    /// Converts celsius to fahrenheit
    /// </summary>
    /// <param name="Celsius"></param>
    /// <returns></returns>
    public static double ToFahrenheit(double Celsius)
    {
        // For example 100 C gives 180 + 32 = 212 F.
        return Celsius * 1.8 + 32;
    }

        public FilteredTemperatureBase() { }
    }
}
