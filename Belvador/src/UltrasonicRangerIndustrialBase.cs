using System;
using System.Collections.Generic;
using Belvador;

namespace Belvador
{
    public class UltrasonicRangerIndustrialBase : _ApplicationBase
    {
        /// <summary>
        /// Application ID for the Ultrasonic Ranger Industrial.
        /// </summary>
        public static long BelvadorApplicationID => 105;

        /// <summary>
        /// Profile Type for the Ultrasonic Ranger Industrial.
        /// </summary>
        public static eApplicationProfileType ProfileType => eApplicationProfileType.Interval;


        /// <summary>
        /// The distance (in centimeters) from the sensor to the nearest obstruction.
        /// </summary>
        public ushort Distance { get; set; }

        /// <summary>
        /// The lowest distance (in centimeters) observed in the last measurement interval.
        /// </summary>
        public ushort Min { get; set; }

        /// <summary>
        /// The greatest distance (in centimeters) observed in the last measurement interval.
        /// </summary>
        public ushort Max { get; set; }

        /// <summary>
        /// The mean distance (in centimeters) observed in the last measurement interval.
        /// </summary>
        public ushort Mean { get; set; }

        /// <summary>
        /// The median distance (in centimeters) observed in the last measurement interval.
        /// </summary>
        public ushort Median { get; set; }

        /// <summary>
        /// The most common distance (in centimeters) observed in the last measurement interval.
        /// </summary>
        public ushort Mode { get; set; }

        /// <summary>
        /// The temperature (in celsius) reading from the sensor.
        /// </summary>
        public short Temperature { get; set; }

        /// <summary>
        /// Measurement Mode.  0=High Speed Average, 1=Long Range Precision, 2=High Speed Precision
        /// </summary>
        public byte MeasurementMode { get; set; }

        /// <summary>
        /// Status bitfield from STS.
        /// </summary>
        public int status { get; set; }
        
        /// <summary>
        /// Data (sensor readings) for this profile.
        /// </summary>
        public override List<Datum> Data => new List<Datum>
        {
            new Datum("Centimeter", Distance),
            new Datum("CentimeterMin", Min),
            new Datum("CentimeterMax", Max),
            new Datum("CentimeterMean", Mean),
            new Datum("CentimeterMedian", Median),
            new Datum("CentimeterMode", Mode),
            new Datum("Temperature", Temperature),
            new Datum("ReadingMode", MeasurementMode)
        };

        /// <summary>
        /// Helper method to handle parsing device data into Ultrasonic Ranger Industrial profile.
        /// </summary>
        /// <param name="state">State value from Wireless Message.</param>
        /// <param name="rawData">Raw Message Payload from Wireless Message.</param>
        /// <returns>UltrasonicRangerIndustrial.</returns>
        public static UltrasonicRangerIndustrialBase Create(int state, byte[] rawData)
        {
            // The payload holds little-endian 16-bit fields as read by BitConverter on the usual
            // little-endian host. A payload shorter than 2 bytes throws here.
            UltrasonicRangerIndustrialBase obj = new UltrasonicRangerIndustrialBase();
            obj.Distance = BitConverter.ToUInt16(rawData, 0);
            // A 2-byte payload carries only the distance, and Min through MeasurementMode stay 0.
            // Any longer payload must be at least 15 bytes, or the reads below throw
            // ArgumentException or IndexOutOfRangeException.
            if(rawData.Length > 2) {
                obj.Min = BitConverter.ToUInt16(rawData, 2);
                obj.Max = BitConverter.ToUInt16(rawData, 4);
                obj.Mean = BitConverter.ToUInt16(rawData, 6);
                obj.Median = BitConverter.ToUInt16(rawData, 8);
                obj.Mode = BitConverter.ToUInt16(rawData, 10);
                // Temperature is the only signed field, so readings below zero keep their sign.
                // For example, bytes F6 FF decode as -10.
                obj.Temperature = BitConverter.ToInt16(rawData, 12);
                obj.MeasurementMode = rawData[14];
            }
            //status codes from state byte in STS frame
            obj.status = 0;
            // Only bits 4 to 7 of state are examined, and the lower four bits never affect status.
            // Each later check overwrites the earlier one, so the highest set bit wins. For
            // example, state 0x30 gives status 2, not 3.
            if ((state & 16) == 16)
            {
                obj.status = 1;
            }

            if ((state & 32) == 32)
            {
                obj.status = 2;
            }

            if ((state & 64) == 64)
            {
                obj.status = 4;
            }

            if ((state & 128) == 128)
            {
                obj.status = 8;
            }
            return obj;
        }

        /// <summary>
        /// Default Configuration settings.
        /// </summary>
        /// <returns>Dictionary of Type [string, object] containing default Sensor Configuration.</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Overrides only the keys below and keeps every other base default, including
            // DefaultMeasurementsPerTransmission, which SensorEdit reads.
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
            dict["DefaultHysteresis"] = 0L;
            // 20 and 750 match the limits SensorEdit clamps both thresholds to.
            dict["DefaultMaximumThreshold"] = 750L;
            dict["DefaultMinimumThreshold"] = 20L;
            dict["DefaultCalibration1"] = 0L;
            dict["DefaultCalibration2"] = 1L;
            // Calibration3 packs delay time in bits 0-15, mode in bits 16-23 and the average flag
            // in bits 24-31. The default 300 therefore means delay 300, mode 0 and average flag 0,
            // which GetAverageData reads as true.
            dict["DefaultCalibration3"] = 300L;
            dict["DefaultCalibration4"] = 10000L;
            return dict;
        }

        /// <summary>
        /// Updates the Sensor reporting in seconds (reportInterval) to supplied value, to occur the next time the sensor transmits.
        /// </summary>
        /// <param name="sens">Target Sensor</param>
        /// <param name="heartBeat">Sensor to Gateway transmission interval in seconds.</param>
        /// <param name="sendSensorUpdate">Tells if Update Sensor info to the server.</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // The aware-state interval is kept no longer than the report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval) { sens.ActiveStateInterval = sens.ReportInterval; }
            // Assigning rather than OR-ing means a false argument also clears a pending
            // general-config flag.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Calibrate frame.
        /// </summary>
        /// <param name="sensorID">The target Sensor ID.</param>
        /// <param name="actualValue">Actual distance.</param>
        /// <param name="measuredValue">Measured distance.</param>
        /// <param name="queueID">The instance counter for this command.  Can be any number from 1-16 inclusive.  0 = unsequenced individual command.</param>
        /// <returns></returns>
        public static byte[] CalibrateFrame(long sensorID, int actualValue, int measuredValue, int queueID)
        {
            // The 11-byte layout is 't', the low 4 bytes of sensorID, command 0x03, queueID,
            // measured (UInt16) and actual (UInt16).
            int mlen = 11;
            byte[] nets = new byte[mlen];
            nets[0] = (byte)'t';
            // Only the low 32 bits of sensorID are sent.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, nets, 1, 4);
            nets[5] = 0x03;
            // The cast keeps only the low byte of queueID.
            nets[6] = (byte)queueID;
            // Convert.ToUInt16 throws OverflowException for values outside 0-65535 rather than
            // wrapping. Measured is written before actual.
            Array.Copy(BitConverter.GetBytes(System.Convert.ToUInt16(measuredValue)), 0, nets, 7, 2);
            Array.Copy(BitConverter.GetBytes(System.Convert.ToUInt16(actualValue)), 0, nets, 9, 2);
            return nets;
        }

        /// <summary>
        /// Edits the sensor general and profile configuration parameters based on nullable arguments. Ultrasonic Ranger Industrial
        /// </summary>
        /// <param name="sens">Target</param>
        /// <param name="heartBeat">Minimum Send Interval.</param>
        /// <param name="awareStateHeartBeat">Aware State Send Interval.</param>
        /// <param name="assessmentsPerHeartBeat">Sample Size.</param>
        /// <param name="minimumThreshold">Minimum.</param>
        /// <param name="maximumThreshold">Maximum.</param>
        /// <param name="Hysteresis">Hysteresis</param>
        /// <param name="offset">Offset.</param>
        /// <param name="tolerance">Tolerance.</param>
        /// <param name="delayTime">Time Delay</param>
        /// <param name="mode">Mode.</param>
        /// <param name="averageData">Average Data.</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Recovery Iterations.</param>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat,
            double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? offset, int? tolerance, int? delayTime, int? mode, bool? averageData, int? failedTransmissionsBeforeLinkMode){
            // dict is used only when assessmentsPerHeartBeat is non-null, and there the ??
            // fallback never runs. The FirmwareVersion string must still parse as a Version, or
            // construction throws before any edit is applied.
            Dictionary<string, object> dict = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool hbChg = false;
            bool rcChg = false;
            bool acChg = false;
            bool recalAddr = false;

            if (heartBeat != null) {
                if (heartBeat<0.017) heartBeat = 0.017;
                if (heartBeat>720) heartBeat = 720;
                // When both intervals are given, the aware value is capped at the clamped
                // heartbeat before its own clamping below.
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
                    // Without a new heartbeat, the stored ReportInterval is the cap. It was
                    // already updated above only if heartBeat was given.
                    if (sens.ReportInterval <awareStateHeartBeat)awareStateHeartBeat=sens.ReportInterval;

                }                
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                hbChg=true;
            }

            if (assessmentsPerHeartBeat != null) {
                if (assessmentsPerHeartBeat < 1) { assessmentsPerHeartBeat = 1; }
                if (assessmentsPerHeartBeat > 250) { assessmentsPerHeartBeat = 250; }
                // The ?? fallback is unreachable because the value was just checked as non-null.
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? System.Convert.ToInt32(dict["DefaultMeasurementsPerTransmission"]);
                recalAddr = true;
            }

            if (minimumThreshold != null) {
                if (minimumThreshold < 20) { minimumThreshold = 20; }
                if (minimumThreshold > 750) { minimumThreshold = 750; }
                // Convert.ToInt64 rounds to even, so 20.5 becomes 20 and 21.5 becomes 22.
                sens.MinimumThreshold = System.Convert.ToInt64(minimumThreshold);
                recalAddr = true;
            }

            if (maximumThreshold != null) {
                if (maximumThreshold < 20) { maximumThreshold = 20; }
                if (maximumThreshold > 750) { maximumThreshold = 750; }
                sens.MaximumThreshold = System.Convert.ToInt64(maximumThreshold);
                // Only a new maximum is raised to meet the minimum. A minimum edited alone is not
                // compared to the stored maximum.
                if(sens.MaximumThreshold < sens.MinimumThreshold) { sens.MaximumThreshold = sens.MinimumThreshold; }
                recalAddr = true;
            }

            // Hysteresis is capped at 10 here, while the Engineer Helper caps it at 5 before
            // scaling.
            if (Hysteresis != null) {
                if (Hysteresis < 0) { Hysteresis = 0; }
                if (Hysteresis > 10) { Hysteresis = 10; }
                sens.Hysteresis = System.Convert.ToInt64(Hysteresis);
                recalAddr = true;
            }

            // Offset and tolerance are stored unclamped.
            if (offset != null) {
                sens.Calibration1 = offset.Value;
                acChg = true;
            }

            if (tolerance != null) {
                sens.Calibration2 = tolerance.Value;
                acChg = true;
            }

            if (delayTime != null) {
                int v = delayTime.Value;
                if (v < 0) v = 0;
                // A delay over 65000 is replaced by the low 16 bits of the default Calibration3
                // (300), not by 65000. So 70000 becomes 300.
                if (v > 65000) v = System.Convert.ToInt32(System.Convert.ToInt32(dict["DefaultCalibration3"]) & 0xFFFF);
                SetDelayTime(sens, v);
                acChg = true;
            }

            if (mode != null) {
                int v = mode.Value;
                if (v < 0) v = 0;
                // Mode is clamped to 0-5 even though the MeasurementMode doc lists only 0-2.
                if (v > 5) v = 5;
                SetMeasurementMode(sens, v);
                acChg = true;
            }

            if (averageData != null) {
                bool v = averageData.Value;
                SetAverageData(sens, v);
                acChg = true;
            }

            if (failedTransmissionsBeforeLinkMode != null) {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                rcChg = true;
            }

            // Each dirty flag is assigned, not OR-ed, so an edit that touches no field in a group
            // clears any flag that was already pending for it.
            sens.GeneralConfigDirty = hbChg;
			// Recovery is clamped above to 0-10.
			sens.GeneralConfig2Dirty = rcChg;
            sens.ProfileConfigDirty = recalAddr;
            // Calibration1-3 changes are signalled on ProfileConfig2, separately from thresholds
            // and hysteresis on ProfileConfig.
            sens.ProfileConfig2Dirty = acChg;
        }

        public static void SetDelayTime(BaseApplication.ISensor sensor, int value)
        {
            // The mask keeps mode and the average flag in the upper 16 bits. The cast to ushort
            // keeps only the low 16 bits of value.
            uint v = (uint)sensor.Calibration3 & 0xFFFF0000;
            sensor.Calibration3 = v | (ushort)value;
        }

        public static int GetDelayTime(BaseApplication.ISensor sensor)
        {
            return Convert.ToInt32(sensor.Calibration3 & 0xFFFF);
        }

        public static void SetMeasurementMode(BaseApplication.ISensor sensor, int value)
        {
            // This clears only bits 16-23. value is not masked, so a value above 255 would spill
            // into the average byte. SensorEdit limits it to 0-5.
            uint v = (uint)(sensor.Calibration3 & 0xFF00FFFF);
            sensor.Calibration3 = v | (uint)(value << 16);
        }

        public static int GetMeasurementMode(BaseApplication.ISensor sensor)
        {
            // Convert.ToInt32 throws OverflowException if Calibration3 exceeds Int32.MaxValue, for
            // example when the average byte is 0x80 or higher.
            int r = Convert.ToInt32(sensor.Calibration3);
            return (r & 0x00FF0000) >> 16;
        }

        public static void SetAverageData(BaseApplication.ISensor sensor, bool value)
        {
            // The stored bit is inverted: 0 means average on and 1 means off.
            int v = value ? 0 : 1;
            uint t = Convert.ToUInt32(sensor.Calibration3) & 0x00FFFFFFu;
            sensor.Calibration3 = t | (uint)(v << 24);
        }

        public static bool GetAverageData(BaseApplication.ISensor sensor)
        {
            int r = Convert.ToInt32(sensor.Calibration3);
            long t = r & 0xFF000000L;
            long v = t >> 24;
            // Any top-byte value other than 1, including 0, reads as averaging on.
            return v == 1 ? false : true;
        }
    }
}
