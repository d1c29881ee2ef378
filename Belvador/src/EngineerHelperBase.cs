using System;
using System.Collections.Generic;
using Belvador;

namespace Belvador
{
    public class EngineerHelperBase : _ApplicationBase
    {
        /// <summary>
        /// Application ID for the Engineer Helper.
        /// </summary>
        public static long BelvadorApplicationID => 65534;

        /// <summary>
        /// Profile Type for the Engineer Helper.
        /// </summary>
        public static eApplicationProfileType ProfileType => eApplicationProfileType.Interval;

        /// <summary>
        /// Returned Value.
        /// </summary>
        public string DataValue { get; set; }

        /// <summary>
        /// Transaction ID.  Used to compare to "HexTID" in PostMessage.
        /// </summary>
        public string STSValue { get; set; }


        /// <summary>
        /// Data (sensor readings) for this profile.
        /// </summary>
        public override List<Datum> Data => new List<Datum>
        {
            new Datum("Data", DataValue)
        };

        /// <summary>
        /// Helper method to handle parsing device data into Engineering Helper profile.
        /// </summary>
        /// <param name="state">State value from Wireless Message.</param>
        /// <param name="rawData">Raw Message Payload from Wireless Message.</param>
        /// <returns>EngineerHelper.</returns>
        public static EngineerHelperBase Create(int state, byte[] rawData)
        {
            EngineerHelperBase obj = new EngineerHelperBase();
            // state is kept as decimal text. For example, state 100 gives "100".
            obj.STSValue = Convert.ToString(state);
            // Only the first 2 bytes are read, as a signed little-endian value. For example, FF FF
            // gives "-1". A shorter payload throws.
            obj.DataValue = Convert.ToString(BitConverter.ToInt16(rawData, 0));

            return obj;
        }

        /// <summary>
        /// Builds a frame of the supplied values, used to send EHR commands to EHT.
        /// </summary>
        /// <param name="sensorID">Target SensorID.</param>
        /// <param name="type">Message type.  Will always be 0x64.</param>
        /// <param name="body">Message to send.</param>
        /// <returns></returns>
        public static byte[] BuiltFrame(long sensorID, int type, string body)
        {
            // Characters outside ASCII encode as '?', so the frame length always equals
            // body.Length + 6.
            byte[] postAck = System.Text.Encoding.ASCII.GetBytes(body);
            int mlen = 6 + postAck.Length;
            byte[] nets = new byte[mlen];
            nets[0] = (byte)'t';
            // Only the low 4 bytes of sensorID fit between the 't' marker at 0 and the type byte
            // at 5.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, nets, 1, 4);
            // The cast keeps only the low 8 bits of type.
            nets[5] = (byte)type;
            Array.Copy(postAck, 0, nets, 6, postAck.Length);
            return nets;
        }

        /// <summary>
        /// Converts to target string to ascii.
        /// </summary>
        /// <param name="body">Target string.</param>
        /// <returns></returns>
        public static byte[] RawFrame(string body)
        {
            // This returns the body bytes only, with no header, unlike BuiltFrame.
            return System.Text.Encoding.ASCII.GetBytes(body);
        }

        /// <summary>
        /// Default Configuration settings.
        /// </summary>
        /// <returns>Dictionary of Type [string, object] containing default Sensor Configuration.</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
            return dict;
        }

        /// <summary>
        /// Updates the Sensor reporting in seconds (reportInterval) to supplied value, to occur the next time the sensor transmits.
        /// </summary>
        /// <param name="sens">Target</param>
        /// <param name="heartBeat">Minimum Send Interval.</param>
        /// <param name="sendSensorUpdate">Tells if Update Sensor info to the server.</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // This caps the aware interval so it never exceeds the report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval) { sens.ActiveStateInterval = sens.ReportInterval; }
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval) { sens.ActiveStateInterval = sens.ReportInterval; }
            // Link interval is clamped to 0-250. Recovery is clamped to 0-10 in the next method.
            if (transmitIntervalLink < 0) { transmitIntervalLink = 0; } else if (transmitIntervalLink > 250) { transmitIntervalLink = 250; }
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0) { recovery = 0; }
            if (recovery > 10) { recovery = 10; }
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isFahrenheit, bool sendSensorUpdate)
        {
            // Samples per transmission are stored unclamped.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            if (hysteresis < 0) { hysteresis = 0; }
            if (hysteresis > 5) { hysteresis = 5; }
            // Hysteresis is stored in tenths of a Celsius degree. A Fahrenheit difference uses
            // only the 5/9 scale with no 32 offset. For example, 5 °F gives 27.
            sens.Hysteresis = (long)(hysteresis * (isFahrenheit ? 0.5555555555555556 : 1.0) * 10.0);

            // Thresholds are stored in tenths of a degree Celsius, clamped to the base defaults,
            // and then maximum is raised to at least minimum.
            sens.MinimumThreshold = (long)(isFahrenheit ? ExtentionMethods.ToCelsius(minimumThreshold) * 10 : minimumThreshold * 10);
            if (sens.MinimumThreshold < _ApplicationBase.DefaultMinimumThreshold) { sens.MinimumThreshold = _ApplicationBase.DefaultMinimumThreshold; }
            if (sens.MinimumThreshold > _ApplicationBase.DefaultMaximumThreshold) { sens.MinimumThreshold = _ApplicationBase.DefaultMaximumThreshold; }
            sens.MaximumThreshold = (long)(isFahrenheit ? ExtentionMethods.ToCelsius(maximumThreshold) * 10 : maximumThreshold * 10);
            if (sens.MaximumThreshold < _ApplicationBase.DefaultMinimumThreshold) { sens.MaximumThreshold = _ApplicationBase.DefaultMinimumThreshold; }
            if (sens.MaximumThreshold > _ApplicationBase.DefaultMaximumThreshold) { sens.MaximumThreshold = _ApplicationBase.DefaultMaximumThreshold; }
            if (sens.MinimumThreshold > sens.MaximumThreshold) { sens.MaximumThreshold = sens.MinimumThreshold; }
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Update temperature calibration.
        /// </summary>
        /// <param name="sens">Target sensor.</param>
        /// <param name="actualTemp">Actual temperature.</param>
        /// <param name="sendSensorUpdate">Tells if Update Sensor info to the server.</param>
        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualTemp, bool sendSensorUpdate)
        {
            Dictionary<string, object> dict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long tempCalib = long.MinValue;
            // For example, 21.37 becomes 213. The cast truncates toward zero, so -0.5 becomes 0.
            tempCalib = (long)(actualTemp * 10.0);   //shifting up the decimal point for server reporting

            // This uses the base default threshold range, because this profile's GetDefaults
            // overrides no keys.
            if (tempCalib < Convert.ToInt64(dict["DefaultMinimumThreshold"]) || tempCalib > Convert.ToInt64(dict["DefaultMaximumThreshold"]))
                throw new Exception("Calibration value out of range!");    //if it's out of range, then throw exception

            sens.Calibration1 = tempCalib;

            // Both profile dirty flags are cleared so only the calibration command is sent.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Edits the sensor general and profile configuration parameters based on nullable arguments.
        /// </summary>
        /// <param name="sens">Target</param>
        /// <param name="heartBeat">Minimum Send Interval.</param>
        /// <param name="awareStateHeartBeat">Aware State Send Interval.</param>
        /// <param name="assessmentsPerHeartBeat">Sample Size.</param>
        /// <param name="minimumThreshold">Minimum.</param>
        /// <param name="maximumThreshold">Maximum.</param>
        /// <param name="Hysteresis">Hysteresis.</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Recovery Iterations.</param>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat,
            double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode){
            Dictionary<string, object> dict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool hbChg = false;
            bool rcChg = false;
            bool acChg = false;
            if (heartBeat != null) {
                if (heartBeat<0.017) heartBeat = 0.017;
                if (heartBeat>720) heartBeat = 720;
                if(awareStateHeartBeat!=null){
                    if (heartBeat<awareStateHeartBeat)awareStateHeartBeat=heartBeat;
                }
                else{
                    // The ?? never falls back because heartBeat is non-null in this branch.
                    if (heartBeat < sens.ActiveStateInterval)sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                hbChg=true;
            }

            if (awareStateHeartBeat != null) {
                if (awareStateHeartBeat<0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat>720) awareStateHeartBeat = 720;
                if(heartBeat!=null){
                    if (heartBeat<awareStateHeartBeat)awareStateHeartBeat=heartBeat;
                }
                else{
                    if (sens.ReportInterval <awareStateHeartBeat)awareStateHeartBeat=sens.ReportInterval;
                }                
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                hbChg=true;
            }

            if (assessmentsPerHeartBeat != null) {
                if (assessmentsPerHeartBeat < 1) { assessmentsPerHeartBeat = 1; }
                if (assessmentsPerHeartBeat > 250) { assessmentsPerHeartBeat = 250; }
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? System.Convert.ToInt32(dict["DefaultMeasurementsPerTransmission"]);
                // Sample size shares ProfileConfigDirty with thresholds and hysteresis here.
                acChg = true;
            }

            if (minimumThreshold != null) {
                double v = System.Convert.ToDouble(minimumThreshold);
                // Thresholds are limited to -40 to 125 before scaling to tenths. For example,
                // 22.35 becomes 224 after Convert.ToInt64 rounds to even.
                if (v < -40) { v = -40; }
                if (v > 125) { v = 125; }
                var r = System.Convert.ToInt64(v * 10);
                sens.MinimumThreshold = r;
                acChg = true;
            }

            if (maximumThreshold != null) {
                double v = System.Convert.ToDouble(maximumThreshold);
                if (v < -40) { v = -40; }
                if (v > 125) { v = 125; }
                var r = System.Convert.ToInt64(v * 10);
                sens.MaximumThreshold = r;
                // Only a new maximum is compared. A minimum edited alone can end up above the
                // stored maximum.
                if (sens.MaximumThreshold < sens.MinimumThreshold) { sens.MaximumThreshold = sens.MinimumThreshold; }
                acChg = true;
            }

            if (Hysteresis != null) {
                double v = System.Convert.ToDouble(Hysteresis);
                if (v < 0) { v = 0; }
                // Hysteresis of 0-5 is stored as tenths, so 2.5 becomes 25.
                if (v > 5) { v = 5; }
                var r = System.Convert.ToInt64(v * 10);
                sens.Hysteresis = r;
                acChg = true;
            }

            if (failedTransmissionsBeforeLinkMode != null) {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                rcChg = true;
            }

            // Flags are assigned from this call only and are not OR-ed with earlier pending state.
            sens.GeneralConfigDirty = hbChg;
			sens.GeneralConfig2Dirty = rcChg;
            sens.ProfileConfigDirty = acChg;
        }

        /// <summary>
        /// Fahrenheit to Celsius.
        /// </summary>
        /// <param name="Fahrenheit">Fahrenheit.</param>
        /// <returns></returns>
        public static double ToCelsius(double Fahrenheit)
        {
            // For example, 212 gives 100 and 32 gives 0.
            return (Fahrenheit - 32.0) * 0.5555555555555556;
        }

        /// <summary>
        /// Celsius to Fahrenheit.
        /// </summary>
        /// <param name="Celsius">Celsius.</param>
        /// <returns></returns>
        public static double ToFahrenheit(double Celsius)
        {
            // For example, -40 maps to -40 and 100 maps to 212.
            return (Celsius * 1.8) + 32.0;
        }
    }
}
