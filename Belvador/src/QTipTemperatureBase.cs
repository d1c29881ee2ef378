/*
 * Models a temperature reading in tenths of a degree Celsius on top of TemperatureBase and edits
 * the matching sensor settings. Create decodes a signed 16-bit payload into Temp, which Data
 * reports under its own label, and CalibrateFrame passes straight through to the base class.
 * GetDefaults sets threshold defaults and platform-specific calibration entries over the base
 * defaults. SensorEdit clamps supplied settings and stores thresholds and hysteresis in tenths.
 * The obsolete UpdateSensor methods write single groups and can convert Fahrenheit input with
 * ToCelsius.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    public class QTipTemperatureBase:TemperatureBase
    { 
        /// <summary>
        /// Adds nothing beyond the base constructor; Create fills Temp afterwards.
        /// </summary>
        public QTipTemperatureBase()
        {

        }

        public static long BelvadorApplicationID { get { return 100; } }

        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public override List<Datum> Data
        {
            get
            {
                // Reports the inherited Temp under this class's own label, rebuilt on each read.
                return new List<Datum>()
                {
                    new Datum("QTIP Temperature", Temp)
                };
            }
        }

        public static QTipTemperatureBase Create(
            int state,
            byte[] rawData
            )
        {
            QTipTemperatureBase ret = new QTipTemperatureBase();

            // Reads two bytes at offset 0 as a signed short in machine byte order and divides by
            // 10: on a little-endian machine 0xEB,0x00 give 235 and 23.5, and 0x38,0xFF give -200
            // and -20.0; fewer than two bytes throws.
            ret.Temp = (double)BitConverter.ToInt16(rawData, 0) / 10.0;

            return ret;
        }

        public static byte[] CalibrateFrame(
            Int64 sensorID,
            double temp
            )
        {
            return (TemperatureBase.CalibrateFrame(sensorID, temp));
        }

        public static Dictionary<string, object> GetDefaults(
            Version version,
            string platform
            )
        {
            var ret = _ApplicationBase.GetDefaults(version, platform);

            // Defaults in tenths, i.e. -40.0 and 125.0, the same bounds SensorEdit clamps
            // thresholds to before scaling.
            ret["DefaultMinimumThreshold"] = -400L;
            ret["DefaultMaximumThreshold"] = 1250L;

            // Case-insensitive substring test on the platform; only the non-GEN2 branch writes
            // DefaultCalibration4.
            if (platform.ToUpper().Contains("GEN2"))
            {
                ret["DefaultCalibration1"] = 0L;
                ret["DefaultCalibration2"] = 100000L;
                ret["DefaultCalibration3"] = 3L;
            }
            else
            {
                ret["DefaultCalibration1"] = 0L;
                ret["DefaultCalibration2"] = 100000L;
                ret["DefaultCalibration3"] = 560000L;
                ret["DefaultCalibration4"] = 10000L;
            }

            return ret;
        }

        public static void UpdateSensorHeartBeat(
            BaseApplication.Sensor sens,
            double heartbeat,
            bool sendSensorUpdate
            )
        {
            // No clamping here; a shorter heartbeat pulls the aware-state interval down with it.
            sens.ReportInterval = heartbeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig1(
            BaseApplication.Sensor sens,
            double heartBeat,
            double activeStateInterval,
            int transmitIntervalLink,
            bool sendSensorUpdate
            )
        {
            // The aware interval is written and then capped at the heartbeat, so 10 and 30 end as
            // 10 and 10; only the link interval is clamped, to 0..250.
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorGeneralConfig2(
            BaseApplication.Sensor sens,
            int recovery,
            bool sendSensorUpdate
            )
        {
            // Clamped to 0..10, matching the failedTransmissionsBeforeLinkMode range in
            // SensorEdit.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        public static double ToCelsius(double Fahrenheit)
        {
            // Multiplies by 5/9 as a double: 212 gives 100 and -40 gives -40.
            return ((Fahrenheit - 32.0) * 0.5555555555555556);
        }

        public static double ToFahrenheit(double Celsius)
        {
            return ((Celsius * 1.8) + 32.0);
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.", false)]
        public static void UpdateSensorProfileConfig1(
            BaseApplication.Sensor sens,
            int measurementsPerTransmission,
            double hysteresis,
            double minimumThreshold,
            double maximumThreshold,
            bool isFahrenheit,
            bool sendSensorUpdate
            )
        {
            // Stored unclamped, unlike the 1..250 range SensorEdit applies.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // Hysteresis is a width, so Fahrenheit is scaled by 5/9 without the 32 offset, then
            // stored in tenths; the cast truncates, so 9°F gives 50 and 1.26°C gives 12 where
            // SensorEdit would round to 13.
            sens.Hysteresis = (Int64)(hysteresis * (isFahrenheit ? 0.5555555555555556 : 1.0) * 10);

            // Thresholds are converted to Celsius when flagged and truncated to tenths, e.g. 50°F
            // becomes 10.0 and stores 100; no range clamp is applied here.
            sens.MinimumThreshold = (Int64)((isFahrenheit ? ToCelsius(minimumThreshold) : minimumThreshold) * 10.0);
            sens.MaximumThreshold = (Int64)((isFahrenheit ? ToCelsius(maximumThreshold) : maximumThreshold) * 10.0);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(
            BaseApplication.ISensor sens,
            double? heartBeat,
            double? awareStateHeartBeat,
            int? assessmentsPerHeartBeat,
            double? minimumThreshold,
            double? maximumThreshold,
            double? Hysteresis,
            int? failedTransmissionsBeforeLinkMode
            )
        {
            // Parsing the firmware string can throw before any sensor field changes; the defaults
            // are read only for the measurements assignment.
            var tmpDefaults = QTipTemperatureBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool appliedGeneralConfig1 = false;
            bool appliedGeneralConfig2 = false;
            bool appliedProfileConfig1 = false;

            if (heartBeat != null)
            {
                // Both intervals are clamped to 0.017..720 and the aware interval is capped at the
                // heartbeat, e.g. heartBeat 10 with aware 30 ends with both at 10.
                if (heartBeat < 0.0170)
                    heartBeat = 0.0170;
                if (heartBeat > 720)
                    heartBeat = 720;

                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;

                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                appliedGeneralConfig1 = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.0170)
                    awareStateHeartBeat = 0.0170;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                appliedGeneralConfig1 = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // Clamped to 1..250; this and the threshold and hysteresis edits below set
                // GeneralConfigDirty, and ProfileConfigDirty is never set true by this method.
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(tmpDefaults["DefaultMeasurementsPerTransmission"]);
                appliedGeneralConfig1 = true;
            }

            if (minimumThreshold != null)
            {
                double minThreshold = Convert.ToDouble(minimumThreshold);

                if (minThreshold < -40)
                    minThreshold = -40;
                if (minThreshold > 125)
                    minThreshold = 125;

                // Clamped to -40..125 and stored in tenths with Convert.ToInt64, which rounds:
                // 12.36 stores 124, and -40 stores -400, the default minimum.
                Int64 mt100 = Convert.ToInt64(minThreshold * 10);

                sens.MinimumThreshold = mt100;
                appliedGeneralConfig1 = true;
            }

            if (maximumThreshold != null)
            {
                double maxThreshold = Convert.ToDouble(maximumThreshold);

                if (maxThreshold < -40)
                    maxThreshold = -40;
                if (maxThreshold > 125)
                    maxThreshold = 125;

                Int64 mt100 = Convert.ToInt64(maxThreshold * 10);

                sens.MaximumThreshold = mt100;

                // Compared with the stored minimum, already updated above when one was passed; min
                // 50 with max 20 leaves both at 500.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                appliedGeneralConfig1 = true;
            }

            if (Hysteresis != null)
            {
                double hyst = Convert.ToDouble(Hysteresis);

                if (hyst < 0)
                    hyst = 0;
                if (hyst > 5)
                    hyst = 5;

                // Clamped to 0..5 and rounded to tenths, so 1.26 stores 13.
                Int64 hyst10 = Convert.ToInt64(hyst * 10);

                sens.Hysteresis = hyst10;
                appliedGeneralConfig1 = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                appliedGeneralConfig2 = true;
            }

            // Flags are assigned outright, so a call that supplies nothing in a group clears that
            // group's pending flag; ProfileConfigDirty always ends false here.
            sens.GeneralConfigDirty = appliedGeneralConfig1;
            sens.GeneralConfig2Dirty = appliedGeneralConfig2;
            sens.ProfileConfigDirty = appliedProfileConfig1;
        }
    }
}
