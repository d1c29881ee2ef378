/*
 * Handles application 0x15, which reports a single light reading. Create decodes the reading, and
 * GetDefaults supplies threshold bounds of 0..1000 plus calibration defaults. SensorEdit uses
 * those bounds to clamp thresholds. The other update methods write intervals, profile values and
 * calibration onto the sensor and set dirty or pending flags. CalibrateFrame separately builds a
 * 12-byte command carrying calibration values. Hysteresis is stored scaled by 1000 in SensorEdit
 * and divided back by GetHysteresis.
 */
using System;
using System.Collections.Generic;
using BaseApplication;

namespace Belvador {
    public class LuxBase : _ApplicationBase {
        public static long BelvadorApplicationID { get { return 0x15; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public int LuxReading { get; set; }

        public override List<Datum> Data {
            get {
                return new List<Datum>() {
                    new Datum("LuxReading", LuxReading)
                };
            }
        }

        public static LuxBase Create(int state, byte[] rawData) {
            LuxBase ret = new LuxBase();
            // Reads an unsigned 16-bit value from the first two bytes, so LuxReading is always
            // 0..65535.
            ret.LuxReading = Convert.ToInt32(BitConverter.ToUInt16(rawData, 0));
            return ret;

        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform) {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            // These are set after the base call, so they override any base entries with the same
            // keys. SensorEdit reads the two thresholds as its clamp range.
            ret["DefaultMinimumThreshold"] = (long)0;
            ret["DefaultMaximumThreshold"] = (long)1000;
            ret["DefaultCalibration1"] = (long)727941;
            ret["DefaultCalibration2"] = (long)1;
            ret["DefaultCalibration3"] = (long)0;
            return ret;
        }
        /// <summary>
        /// Layout: byte 0 is 0x74, bytes 1..4 are the low four bytes of sensorID on a little-endian
        /// platform, and byte 5 is 0x03. Bytes 6..11 hold actual, filter and temperature as three
        /// 16-bit values in the platform's byte order.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int actual, int filter, double temperatureCelcius) {
            int frameLength = 12;
            byte[] frame = new byte[frameLength];

            frame[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);

            frame[5] = 0x03;

            ushort actualBytes = Convert.ToUInt16(actual);
            ushort filterBytes = Convert.ToUInt16(filter);
            // Temperature is sent in tenths of a degree. Convert rounds, so 23.46 becomes 235. A
            // negative temperature, or any value outside 0..65535 after conversion, throws
            // OverflowException, as do out-of-range actual or filter values.
            ushort temperatureBytes = Convert.ToUInt16(temperatureCelcius * 10.0);

            byte[] calibrationData = new byte[6];
            Array.Copy(BitConverter.GetBytes(actualBytes), 0, calibrationData, 0, 2);
            Array.Copy(BitConverter.GetBytes(filterBytes), 0, calibrationData, 2, 2);
            Array.Copy(BitConverter.GetBytes(temperatureBytes), 0, calibrationData, 4, 2);

            Array.Copy(calibrationData, 0, frame, 6, 6);
            return frame;
        }
        /// <summary>
        /// Stores the heartbeat and lowers ActiveStateInterval to it when larger. The dirty flag is
        /// overwritten with sendSensorUpdate.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate) {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// The active interval is capped at the report interval, and the link value is clamped to
        /// 0..250 before being stored.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate) {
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
        /// <summary>
        /// Recovery is clamped to 0..10.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate) {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        /// <summary>
        /// Values are stored exactly as given, with no clamping. Hysteresis goes in unscaled here,
        /// whereas SensorEdit stores it multiplied by 1000.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, long hysteresis, long minimumThreshold, long maximumThreshold, bool sendSensorUpdate) {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            sens.Hysteresis = hysteresis;
            sens.MinimumThreshold = minimumThreshold;
            sens.MaximumThreshold = maximumThreshold;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Calibration1 takes the actual reading, Calibration2 is fixed at 1, and Calibration3
        /// takes tempTarget. Both profile dirty flags are cleared, so only
        /// PendingActionControlCommand signals the change.
        /// </summary>
        public static void UpdateSensorCalibration(Sensor sens, int actualReading, int tempTarget, bool sendSensorUpdate) {
            sens.Calibration1 = actualReading;
            sens.Calibration2 = 1;
            int target = tempTarget;
            int calibration3 = target;
            sens.Calibration3 = calibration3;


            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;

            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// A null argument leaves that setting unchanged. Each group's dirty flag is set only when
        /// one of its arguments was supplied, and all three flags are then overwritten. Interval
        /// handling is the same 0.017..720 clamp, with the aware interval capped at the heartbeat.
        /// </summary>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode) {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool cgd = false;
            bool cg2d = false;
            bool pcd = false;

            if (heartBeat != null) {
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                if (awareStateHeartBeat != null) {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                } else {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                cgd = true;
            }
            if (awareStateHeartBeat != null) {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                if (heartBeat != null) {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                } else {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                cgd = true;
            }
            // Measurements per transmission are clamped to 1..250.
            if (assessmentsPerHeartBeat != null) {
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                pcd = true;
            }
            // Convert.ToInt64 rounds, so 12.7 becomes 13. The result is then clamped to the
            // DefaultMinimumThreshold..DefaultMaximumThreshold range from GetDefaults, which is
            // 0..1000, so for example 1500 becomes 1000.
            if (minimumThreshold != null) {
                long mt = Convert.ToInt64(minimumThreshold);
                if (mt < Convert.ToInt64(defaults["DefaultMinimumThreshold"])) mt = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (mt > Convert.ToInt64(defaults["DefaultMaximumThreshold"])) mt = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = mt;
                pcd = true;
            }
            if (maximumThreshold != null) {
                long mt = Convert.ToInt64(maximumThreshold);
                if (mt < Convert.ToInt64(defaults["DefaultMinimumThreshold"])) mt = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (mt > Convert.ToInt64(defaults["DefaultMaximumThreshold"])) mt = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = mt;
                // Only the maximum is adjusted against the minimum. If the minimum is 400 and the
                // requested maximum is 300, the maximum becomes 400.
                if (sens.MaximumThreshold < sens.MinimumThreshold) sens.MaximumThreshold = sens.MinimumThreshold;
                pcd = true;
            }
            // Hysteresis is clamped to 0..10 and stored times 1000. For example, 2.5 is stored as
            // 2500.
            if (Hysteresis != null) {
                if (Hysteresis < 0) Hysteresis = 0;
                if (Hysteresis > 10) Hysteresis = 10;
                long mt = Convert.ToInt64(Hysteresis * 1000.0);
                sens.Hysteresis = mt;
                pcd = true;
            }
            if (failedTransmissionsBeforeLinkMode != null) {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                cg2d = true;
            }
            // Assigning the flags outright means a call with every argument null clears all three
            // pending flags.
            sens.GeneralConfigDirty = cgd;
            sens.GeneralConfig2Dirty = cg2d;
            sens.ProfileConfigDirty = pcd;
        }
        /// <summary>
        /// Integer division drops the fraction, so a stored 2500 returns 2 rather than 2.5.
        /// </summary>
        public static long GetHysteresis(Sensor sensor) {
            return sensor.Hysteresis / 1000L;
        }
    }
}
