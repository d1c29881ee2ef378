/*
 * Models a pulse-counting sensor application. It decodes raw readings into a current and a
 * previous count, builds a six-byte calibration frame for a sensor ID, and supplies firmware- and
 * platform-dependent defaults. The configuration methods write clamped values into a sensor's
 * interval, threshold, recovery and calibration fields and set the dirty flag of each
 * configuration group they touch. SensorEdit takes its defaults from GetDefaults, using the
 * sensor's firmware version and generation type, and treats every null argument as "leave this
 * setting unchanged". The obsolete Update methods each set one group directly.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

namespace Belvador
{
    #region BASE

    public class FilteredPulseCounterBase : _ApplicationBase
    {
        public static long BelvadorApplicationID
        {
            get
            {
                return 73;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        /// <summary>
        /// Both counts are filled by Create from the raw reading, but only Count is published
        /// through Data.
        /// </summary>
        public int Count { get; set; }
        public int PastCount { get; set; }

        public override List<Datum> Data
        {
            get
            {
                // A new list is built on every get, so callers can't change the reading through
                // it.
                return new List<Datum>()
                {
                    new Datum("Count", Count)
                };
            }
        }

        /// <summary>
        /// The frame has six bytes: a fixed leading byte, four ID bytes at indexes 1 to 4, and a
        /// fixed trailing byte.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID)
        {
            int frameSize = 6;
            byte[] frame = new byte[frameSize];

            frame[0] = 116;
            // BitConverter yields eight bytes for a long and only the first four are copied. On a
            // little-endian host these are the low 32 bits of the ID, and any higher bits are
            // dropped.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, frame, 1, 4);
            frame[5] = 3;

            return frame;
        }

        /// <summary>
        /// The state argument is not read. Bytes 0–1 become Count and bytes 2–3 become PastCount,
        /// each an unsigned 16-bit value in host byte order, so rawData needs at least four bytes
        /// or BitConverter throws.
        /// </summary>
        public static PulseCounterBase Create(int state, byte[] rawData)
        {
            var reading = new PulseCounterBase();

            reading.Count = BitConverter.ToUInt16(rawData, 0);
            reading.PastCount = BitConverter.ToUInt16(rawData, 2);

            return reading;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the base application defaults and overrides the threshold and
            // calibration entries.
            Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);

            // The thresholds default to uint.MaxValue widened to long (4294967295). SensorEdit
            // falls back to this value when it is given an overflow count below 1.
            dict["DefaultMinimumThreshold"] = (long)(uint.MaxValue);
            dict["DefaultMaximumThreshold"] = (long)(uint.MaxValue);
            dict["DefaultCalibration1"] = (long)(0);
            dict["DefaultCalibration2"] = (long)(0);
            dict["DefaultCalibration3"] = (long)1;
            dict["DefaultCalibration4"] = (long)1;
            if (version < new Version(2, 4, 0, 6) && platform.ToUpper() == "GEN1")
                dict["DefaultCalibration2"] = (long)630;

            return dict;
        }

        /// <summary>
        /// Sets the heartbeat without clamping it and pulls ActiveStateInterval down so that it
        /// never exceeds ReportInterval. The dirty flag is assigned rather than ORed, so passing
        /// false clears a pending flag.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // TransmitIntervalLink is held to 0–250; for example, 300 is stored as 250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Stores both counts as given, with no clamping and no ordering check between them.
        /// </summary>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, long awareOverflowCount, long overflowCount, bool sendSensorUpdate)
        {
            sens.MinimumThreshold = awareOverflowCount;
            sens.MaximumThreshold = overflowCount;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(Sensor sens, bool accumulate, int edge, int filter, bool sendSensorUpdate)
        {
            // Edge and filter are each clamped to 0–2. The edge goes to Calibration1, accumulate
            // goes to Calibration3 as 1 or 0, and the filter goes to Calibration4.
            if (edge > 2)
                edge = 2;
            else if (edge < 0)
                edge = 0;
            sens.Calibration1 = (long)edge;

            sens.Calibration3 = accumulate ? 1 : 0;

            if (filter > 2)
                filter = 2;
            else if (filter < 0)
                filter = 0;
            sens.Calibration4 = (long)filter;

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        public static void SensorEdit(ISensor sens,
            double? heartBeat,
            double? awareStateHeartBeat,
            int? overflowCount,
            int? awareStateOverflowCount,
            bool? accumulate,
            int? pulseEdgeDetection,
            int? filter,
            int? failedTransmissionsBeforeLinkMode)
        {
            // The defaults are read only for the overflow-count fallback below.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool general1Changed = false;
            bool general2Changed = false;
            bool profile1Changed = false;
            bool profile2Changed = false;

            // The heartbeat is clamped to the base minimum and maximum. If no aware heartbeat is
            // passed, the stored ActiveStateInterval is lowered to the new heartbeat; otherwise
            // the requested aware value is capped at it. For example, heartBeat 10 with
            // awareStateHeartBeat 30 stores 10 for both.
            if (heartBeat != null)
            {
                if (heartBeat < DefaultMinimumHeartBeatTime)
                    heartBeat = DefaultMinimumHeartBeatTime;
                if (heartBeat > DefaultMaximumHeartBeatTime)
                    heartBeat = DefaultMaximumHeartBeatTime;
                if (awareStateHeartBeat == null)
                {
                    if (sens.ActiveStateInterval > heartBeat)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                general1Changed = true;
            }
            // The aware heartbeat is clamped and then capped, either at the heartbeat from this
            // call or, when none is given, at the stored ReportInterval. This keeps
            // ActiveStateInterval no larger than ReportInterval.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < DefaultMinimumHeartBeatTime)
                    awareStateHeartBeat = DefaultMinimumHeartBeatTime;
                if (awareStateHeartBeat > DefaultMaximumHeartBeatTime)
                    awareStateHeartBeat = DefaultMaximumHeartBeatTime;
                if (heartBeat == null)
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                general1Changed = true;
            }
            if (overflowCount != null)
            {
                // A count below 1 selects the default maximum from GetDefaults (4294967295)
                // instead of the caller's value.
                if (overflowCount < 1)
                    sens.MaximumThreshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                else
                    sens.MaximumThreshold = overflowCount ?? 1;
                profile1Changed = true;
            }
            if (awareStateOverflowCount != null)
            {
                // A count below 1 copies the current MaximumThreshold. That value already includes
                // any overflowCount from this call, because the overflow block runs first.
                if (awareStateOverflowCount < 1)
                    sens.MinimumThreshold = sens.MaximumThreshold;
                else
                    sens.MinimumThreshold = awareStateOverflowCount ?? 1;
                profile1Changed = true;
            }
            if (accumulate != null)
            {
                if (accumulate == true)
                    sens.Calibration3 = 1;
                else
                    sens.Calibration3 = 0;
                profile2Changed = true;
            }
            if (pulseEdgeDetection != null)
            {
                if (pulseEdgeDetection > 2)
                    pulseEdgeDetection = 2;
                if (pulseEdgeDetection < 0)
                    pulseEdgeDetection = 0;
                sens.Calibration1 = Convert.ToInt64(pulseEdgeDetection);
                profile2Changed = true;
            }
            if (filter != null)
            {
                if (filter > 2)
                    filter = 2;
                if (filter < 0)
                    filter = 0;
                sens.Calibration4 = filter ?? 0;
                profile2Changed = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                general2Changed = true;
            }

            // All four flags are assigned, not ORed, so a group untouched by this call loses any
            // dirty flag set earlier.
            sens.GeneralConfigDirty = general1Changed;
            sens.GeneralConfig2Dirty = general2Changed;
            sens.ProfileConfigDirty = profile1Changed;
            sens.ProfileConfig2Dirty = profile2Changed;
        }
    }
    #endregion
}
