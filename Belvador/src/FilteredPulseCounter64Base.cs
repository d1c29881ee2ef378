/*
 * Handles a sensor application that reports a single 64-bit pulse count. It decodes the count from
 * a raw payload, exposes it as one named datum, builds a six-byte calibration frame and supplies
 * default settings. The configuration methods write clamped values into a sensor object and flag
 * which configuration groups changed. The obsolete Update methods each cover one group and take
 * the flag value from the caller. SensorEdit applies only the non-null settings it is given and
 * then writes all four flags itself.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class FilteredPulseCounter64Base : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get { return 90; }
        }

        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

        public ulong Count { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum> { new Datum("Count", this.Count) };
            }
        }

        public static byte[] CalibrateFrame(long sensorID)
        {
            // Frame layout: byte 0 is a fixed frame-type byte, and bytes 1 to 4 take the first
            // four bytes BitConverter produces for the sensor ID (the low 32 bits on a
            // little-endian machine), so higher ID bits are dropped. Byte 5 is the fixed value 3.
            int length = 6;
            byte[] returnBytes = new byte[length];

            returnBytes[0] = 0x74;//Frame Type (NA)

            Array.Copy(BitConverter.GetBytes(sensorID), 0, returnBytes, 1, 4);

            returnBytes[5] = (byte)3;
            return returnBytes;
        }

        public static FilteredPulseCounter64Base Create(int state, byte[] rawData)
        {
            FilteredPulseCounter64Base data = new FilteredPulseCounter64Base();

            // Reads the first eight bytes of rawData as an unsigned 64-bit count in machine byte
            // order. A payload shorter than eight bytes makes BitConverter throw, and bytes after
            // the eighth are ignored.
            data.Count = BitConverter.ToUInt64(rawData, 0);

            return data;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            // Both thresholds default to uint.MaxValue widened to long, which is 4294967295.
            // SensorEdit also falls back to this value when it is given an overflow count below 1.
            defaults["DefaultMinimumThreshold"] = (long)uint.MaxValue;
            defaults["DefaultMaximumThreshold"] = (long)uint.MaxValue;
            defaults["DefaultCalibration1"] = 0L;//Pulse Edge Detection
            defaults["DefaultCalibration2"] = 1L;
            defaults["DefaultCalibration3"] = 1L;//Accumulate
            defaults["DefaultCalibration4"] = 2L;

            if (version < new Version(2, 4, 0, 6) && platform.ToUpper() == "GEN1")
                defaults["DefaultCalibration2"] = 1200L;

            return defaults;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // Keeps the active-state interval no longer than the heartbeat. A heartbeat of 10 with
            // an active-state interval of 30 lowers it to 10, while an interval of 5 is left
            // alone.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // The flag is overwritten rather than combined, so passing false clears a
            // general-config update that was already pending.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;

            // The cap runs after both values are assigned, so a requested active interval longer
            // than the heartbeat is reduced to the heartbeat.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // The link interval is clamped into 0 to 250, so 300 becomes 250 and -4 becomes 0.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery is clamped into 0 to 10 before it is stored.
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, long awareOverflowCount, long overflowCount, bool sendSensorUpdate)
        {
            // Negative counts become 0, and no upper bound applies here. SensorEdit instead
            // replaces values below 1 with fallbacks.
            if (awareOverflowCount < 0) awareOverflowCount = 0;
            sens.MinimumThreshold = awareOverflowCount;

            if (overflowCount < 0) overflowCount = 0;
            sens.MaximumThreshold = overflowCount;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, bool accumulate, int edge, int filter, bool sendSensorUpdate)
        {
            // The edge mode goes to Calibration1 and the filter to Calibration4, each clamped to 0
            // to 2. Accumulate is stored as 1 or 0 in Calibration3.
            if (edge > 2) edge = 2;
            else if (edge < 0) edge = 0;
            sens.Calibration1 = edge;

            sens.Calibration3 = accumulate ? 1 : 0;

            if (filter > 2) filter = 2;
            else if (filter < 0) filter = 0;
            sens.Calibration4 = filter;
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, long? overflowCount, long? awareStateOverflowCount, bool? accumulate, int? pulseEdgeDetection, int? filter, int? failedTransmissionsBeforeLinkMode)
        {
            // Defaults depend on the sensor's firmware version string and generation, and only
            // DefaultMaximumThreshold is read from them below. The Version constructor throws if
            // the string does not parse.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // There is one flag per configuration group. A flag becomes true only when a parameter
            // of its group was given.
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017 to 720, so 1000 becomes 720.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // When both intervals are given, the aware interval is capped to the new heartbeat
                // here. When only the heartbeat is given, a longer existing active-state interval
                // is lowered to it: heartbeat 5 with active 10 sets active to 5.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (awareStateHeartBeat == null && heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;

                generalConfigDirty = true;
            }

            // The aware interval is clamped on its own, then capped to the given heartbeat or,
            // without one, to ReportInterval. ReportInterval already holds any heartbeat set
            // above, so aware 30 with ReportInterval 20 stores 20.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < (double)awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalConfigDirty = true;
            }

            if (overflowCount != null)
            {
                // A count below 1 falls back to the default maximum threshold of 4294967295.
                if (overflowCount < 1) overflowCount = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = overflowCount ?? 1;
                profileConfigDirty = true;
            }

            if (awareStateOverflowCount != null)
            {
                // A count below 1 copies MaximumThreshold, so this block must run after the
                // overflow block to see the value just set there. For example, overflowCount 500
                // with aware 0 stores 500 in both.
                if (awareStateOverflowCount < 1) awareStateOverflowCount = sens.MaximumThreshold;
                sens.MinimumThreshold = awareStateOverflowCount ?? 1;
                profileConfigDirty = true;
            }

            if (accumulate != null)
            {
                if (accumulate == true)
                    sens.Calibration3 = 1;
                else
                    sens.Calibration3 = 0;

                profileConfig2Dirty = true;
            }

            if (pulseEdgeDetection != null)
            {
                // The edge mode is clamped to 0 to 2 and stored in Calibration1.
                if (pulseEdgeDetection > 2) pulseEdgeDetection = 2;
                if (pulseEdgeDetection < 0) pulseEdgeDetection = 0;

                sens.Calibration1 = Convert.ToInt64(pulseEdgeDetection);

                profileConfig2Dirty = true;
            }

            if (filter != null)
            {
                if (filter > 2) filter = 2;
                if (filter < 0) filter = 0;

                sens.Calibration4 = (int)filter;

                profileConfig2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The count is clamped to 0 to 10, so 15 stores 10.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;

                generalConfig2Dirty = true;
            }

            // All four flags are assigned unconditionally, so a group not edited in this call ends
            // with its flag false even if it was true before.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }
    }
}
