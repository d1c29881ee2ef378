/*
 * Decodes light-sensor payloads into named readings, builds a calibration frame, and edits a
 * sensor's configuration. Create reads lux and the light flag from raw bytes, and Data exposes
 * them. GetDefaults adds this sensor's threshold bounds to the base defaults, and SensorEdit
 * clamps thresholds against those bounds. Thresholds, hysteresis and the delta-light value are
 * stored in hundredths, and the Get helpers divide that scaling back out. The update and edit
 * methods change the passed sensor and record which configuration groups changed in its dirty
 * flags.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

namespace Belvador
{
    public class LightSensorBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 107; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public UInt32 LuxReading { get; set; }
        public Boolean Light { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // A new list is built on every get, always in the order LuxReading then Light, so
                // callers get a snapshot rather than a live view.
                List<Datum> data = new List<Datum>();
                data.Add(new Datum("LuxReading", LuxReading));
                data.Add(new Datum("Light", Light));
                return data;
            }
        }

        public static LightSensorBase Create(int state, Byte[] rawData)
        {
            LightSensorBase obj = new LightSensorBase();

            // Reads bytes 0–1 as an unsigned 16-bit value in the machine's byte order, then
            // divides by 100 with integer division. For example, 12345 becomes 123, and the
            // largest result is 655. rawData must hold at least five bytes or the index on the
            // next line throws.
            obj.LuxReading = (UInt32)Convert.ToUInt16(BitConverter.ToUInt16(rawData, 0)) / 100;
            // Any nonzero value in byte 4 counts as light; bytes 2–3 are not read.
            obj.Light = Convert.ToBoolean(rawData[4]);

            return obj;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            // Bounds are in hundredths to match SensorEdit's scaling, so the upper limit is
            // 8,200,000.
            defaults["DefaultMaximumThreshold"] = 82000L * 100;
            defaults["DefaultMinimumThreshold"] = 0L;

            defaults["DefaultCalibration1"] = (long)0;
            defaults["DefaultCalibration2"] = (long)0;
            defaults["DefaultCalibration3"] = (long)0;
            defaults["DefaultCalibration4"] = (long)0;

            return defaults;
        }

        public static Byte[] CalibrateFrame(Int64 sensorID, int actual, int filter, double temperatureCelcius)
        {
            // Frame layout: byte 0 and byte 5 are fixed markers, bytes 1–4 carry the first four
            // bytes of the 64-bit sensorID, and bytes 6–11 carry actual, filter and temperature as
            // 16-bit values.
            int length = 12;
            Byte[] outBytes = new Byte[length];
            outBytes[0] = (byte)0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, outBytes, 1, 4);
            outBytes[5] = (byte)0x03;

            UInt16 shortActual = Convert.ToUInt16(actual);
            UInt16 shortFilter = Convert.ToUInt16(filter);
            // Temperature is sent in tenths, so 21.5 becomes 215. Convert.ToUInt16 rounds rather
            // than truncates, and it throws OverflowException for values below zero or above
            // 65535, which includes any negative temperature.
            UInt16 shortTemperature = Convert.ToUInt16(temperatureCelcius * 10);

            Byte[] temp = new Byte[6];

            Array.Copy(BitConverter.GetBytes(shortActual), 0, temp, 0, 2);
            Array.Copy(BitConverter.GetBytes(shortFilter), 0, temp, 2, 2);
            Array.Copy(BitConverter.GetBytes(shortTemperature), 0, temp, 4, 2);

            Array.Copy(temp, 0, outBytes, 6, 6);

            return outBytes;
        }

        #region Methods - Sensor Control
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = (double)heartBeat;

            // Keeps the aware-state interval from exceeding the heartbeat.
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;

            // Assigned rather than OR'd, so passing false clears a flag that an earlier call had
            // set.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = (double)heartBeat;
            sens.ActiveStateInterval = (double)activeStateInterval;

            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;

            // Clamped to the range 0–250.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = (int)recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, long hysteresis, long minimumThreshold, long maximumThreshold, bool sendSensorUpdate)
        {
            // Stored exactly as given, with no clamping and no ×100 scaling, unlike SensorEdit.
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            sens.Hysteresis = hysteresis;
            sens.MinimumThreshold = minimumThreshold;
            sens.MaximumThreshold = maximumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }
        public static void UpdateSensorCalibration(Sensor sens, int actualReading, int tempTarget, bool sendSensorUpdate)
        {
            // Calibration2 is always set to 1, and the target goes into Calibration3.
            sens.Calibration1 = actualReading;
            sens.Calibration2 = 1;
            sens.Calibration3 = (int)tempTarget;

            // Both profile dirty flags are cleared and only the action-control flag is raised, so
            // a calibration is flagged as a command rather than as a profile update.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;

            sens.PendingActionControlCommand = sendSensorUpdate;
        }
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, long? DeltaLightReport, int? failedTransmissionsBeforeLinkMode)
        {
            // Defaults supply the threshold bounds and the default measurement count. new Version
            // throws if FirmwareVersion is not a well-formed version string.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Boolean isHeartBeatDirty = false;
            Boolean isGeneralConfig2Dirty = false;
            Boolean isProfileConfigDirty = false;

            if (heartBeat != null)
            {
                // Heartbeat is clamped to 0.017–720.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // If only the heartbeat is given, the stored aware interval is lowered to it. If
                // both are given, the requested aware interval is capped at the heartbeat instead.
                // For example, heartBeat 5 with aware 10 stores 5 for both.
                if (awareStateHeartBeat == null)
                {
                    if (heartBeat < sens.ActiveStateInterval) sens.ActiveStateInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                }
                else if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;

                sens.ReportInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                isHeartBeatDirty = true;
            }
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                if (heartBeat == null)
                {
                    // If only the aware interval is given, it is capped at the heartbeat already
                    // stored on the sensor.
                    if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;
                }
                else if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;

                sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);
                isHeartBeatDirty = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = (int)(assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]));
                isProfileConfigDirty = true;
            }
            if (minimumThreshold != null)
            {
                // The threshold is scaled to hundredths and rounded, then clamped to 0–8,200,000.
                // For example, 250.5 becomes 25050.
                long minTemp = Convert.ToInt64((double?)minimumThreshold * 100);

                if (minTemp < Convert.ToInt64(defaults["DefaultMinimumThreshold"])) minTemp = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (minTemp > Convert.ToInt64(defaults["DefaultMaximumThreshold"])) minTemp = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MinimumThreshold = minTemp;
                isProfileConfigDirty = true;
            }
            if (maximumThreshold != null)
            {
                long maxTemp = Convert.ToInt64((double?)maximumThreshold * 100);

                if (maxTemp < Convert.ToInt64(defaults["DefaultMinimumThreshold"])) maxTemp = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (maxTemp > Convert.ToInt64(defaults["DefaultMaximumThreshold"])) maxTemp = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MaximumThreshold = maxTemp;
                // Raising the maximum to the minimum is checked only when the maximum is edited.
                if (sens.MaximumThreshold < sens.MinimumThreshold) sens.MaximumThreshold = sens.MinimumThreshold;
                isProfileConfigDirty = true;
            }
            if (Hysteresis != null)
            {
                if (Hysteresis < 0) Hysteresis = 0;
                // Clamped to 0–10000 and rounded by Convert.ToInt64 before scaling, so 2.5 gives 2
                // and is stored as 200.
                if (Hysteresis > 10000) Hysteresis = 10000;
                long temp = Convert.ToInt64(Hysteresis);
                sens.Hysteresis = temp * 100 ;
                isProfileConfigDirty = true;
            }
            if (DeltaLightReport != null)
            {
                // Clamped to 0–80000 and stored ×100 in Calibration1; this branch sets none of the
                // dirty flags.
                long v = (long)DeltaLightReport;
                if (v < 0) v = 0;
                if (v > 80000) v = 80000;
                sens.Calibration1 = v * 100;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = (int)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
                isGeneralConfig2Dirty = true;
            }

            // Each flag is overwritten, so any group this call did not touch is cleared even if it
            // was dirty before.
            sens.GeneralConfigDirty = isHeartBeatDirty;
            sens.GeneralConfig2Dirty = isGeneralConfig2Dirty;
            sens.ProfileConfigDirty = isProfileConfigDirty;
        }
        /// <summary>
        /// Integer division undoes the ×100 storage scaling, so 25050 returns 250 and fractional
        /// parts are dropped.
        /// </summary>
        public static long GetMinimumThreshold(Sensor sensor) { return (long)sensor.MinimumThreshold / 100; }
        public static long GetMaximumThreshold(Sensor sensor) { return (long)sensor.MaximumThreshold / 100; }
        public static long GetHysteresis(Sensor sensor) { return (long)sensor.Hysteresis / 100; }
        public static long GetDeltaLightReport(Sensor sensor) { return (long)sensor.Calibration1 / 100; }
        #endregion
    }
}
