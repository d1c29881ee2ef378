/*
 * Models an occupancy reading, made of a flag plus a resistance, and edits a sensor's
 * configuration for it. Create decodes a five-byte payload. GetDefaults layers this application's
 * thresholds and calibrations over the base defaults, and the threshold edits read the minimum
 * back from it. Each Update* method writes one configuration group and sets that group's dirty
 * flag to the caller's choice. TylSensorEdit takes optional values for several groups, clamps
 * each, keeps the aware-state interval at or below the heartbeat, and then rewrites all four dirty
 * flags at once.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class SeatBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 51; } }

        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double KOhms { get; set; }
        public bool Occupied { get; set; }



        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("KOhms", KOhms),
                    new Datum("Occupied", Occupied)
                };
            }
        }

        /// <summary>
        /// Byte 0 is the occupancy flag, and any nonzero byte reads as true. Bytes 1 to 4 are an
        /// unsigned 32-bit count divided by 1000, so 2500000 gives 2500. Throws if rawData has
        /// fewer than five bytes.
        /// </summary>
        public static SeatBase Create(int state, byte[] rawData)
        {
            SeatBase a = new SeatBase();
            a.Occupied = Convert.ToBoolean(rawData[0]);
            a.KOhms = Convert.ToDouble(BitConverter.ToUInt32(rawData, 1)) / 1000.0;
            return a;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            defaults["DefaultMinimumThreshold"] = (long)(500);
            defaults["DefaultMaximumThreshold"] = (long)(5000);
            defaults["DefaultCalibration1"] = (long)(5000);
            defaults["DefaultCalibration2"] = (long)(1);
            defaults["DefaultCalibration3"] = (long)(1);
            defaults["DefaultCalibration4"] = (long)(1000);

            return defaults;
        }

        /// <summary>
        /// Unlike TylSensorEdit, no range is applied to the heartbeat; the aware-state interval is
        /// only lowered to match it, never raised. A false sendSensorUpdate also clears a dirty
        /// flag set earlier.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // Held within 0 to 250, so 300 becomes 250 and -4 becomes 0.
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
            // Held within 0 to 10 before storing, so 15 becomes 10.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double maximumThreshold, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            // new Version throws if FirmwareVersion is not a parseable version string.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            // Truncated to thousandths (2.5 becomes 2500), then held between
            // the class default minimum (GetDefaults) and 10000.
            sens.MaximumThreshold = (long)(maximumThreshold * 1000);
            if (sens.MaximumThreshold < minimumLimit)
                sens.MaximumThreshold = minimumLimit;
            if (sens.MaximumThreshold > 10000)
                sens.MaximumThreshold = 10000;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, double assessmentInterval, bool sendSensorUpdate)
        {
            // Truncated to thousandths with no range check, so 1.5 becomes 1500.
            sens.Calibration1 = (long)(assessmentInterval * 1000);
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }
        
        /// <summary>
        /// Each non-null argument is clamped, written to sens and marks its configuration group,
        /// while null arguments leave their fields unchanged. The four dirty flags are all assigned
        /// at the end, so any group not touched in this call has its flag cleared.
        /// </summary>
        public static void TylSensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat,
            double? maximumThreshold, double? assessmentInterval, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalConfig1Dirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;



            if (heartBeat != null)
            {
                // Heartbeat is held within 0.017 to 720, so 1000 becomes 720.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;

                if (heartBeat > 720)
                    heartBeat = 720;

                // When both intervals are supplied, the aware-state value is capped at the
                // heartbeat here and written in the next block. When only the heartbeat is
                // supplied, the stored aware-state interval is lowered to it, so heartbeat 5 with
                // a stored 10 makes both 5.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;

                generalConfig1Dirty = true;
            }



            // After its own 0.017 to 720 clamp, the aware-state value is capped by the new
            // heartbeat or, if none was given, by the stored ReportInterval; a stored 10 with
            // aware 30 stores 10.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                generalConfig1Dirty = true;
            }



            if (maximumThreshold != null)
            {
                // Convert.ToInt64 rounds to nearest rather than truncating, so 2.5 gives 2500. The
                // result is raised to the default minimum of 500, so 0.3 becomes 500. It is then
                // capped at 10000 and finally raised to the sensor's stored MinimumThreshold if
                // that is higher.
                long t = Convert.ToInt64((maximumThreshold * 1000));
                if (t < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    t = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);

                if (t > 10000)
                    t = 10000;

                sens.MaximumThreshold = t;

                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;

                profileConfigDirty = true;
            }



            if (assessmentInterval != null)
            {
                // Held within 1 to 600 and stored in thousandths in Calibration1, so 0.5 becomes
                // 1000 and 2.5 becomes 2500.
                if (assessmentInterval < 1)
                    assessmentInterval = 1;
                if (assessmentInterval > 600)
                    assessmentInterval = 600;

                long t = Convert.ToInt64((assessmentInterval * 1000));

                sens.Calibration1 = t;

                profileConfig2Dirty = true;
            }
            


            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Held within 0 to 10, the same range as UpdateSensorGeneralConfig2.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;

                generalConfig2Dirty = true;
            }



            sens.GeneralConfigDirty = generalConfig1Dirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }
    }
}
