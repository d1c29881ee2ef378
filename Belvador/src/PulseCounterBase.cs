/*
 * Decodes a pulse counter's two 16-bit counts from raw bytes and turns caller settings into
 * clamped values on a sensor's configuration fields. GetDefaults layers this application's
 * threshold and calibration defaults over the base dictionary, and SensorEdit reads them back to
 * replace a maximum threshold below 1. The edit paths share one mapping: the maximum threshold
 * holds the overflow count and the minimum is set to the same value, Calibration1 holds the edge
 * mode, Calibration2 the debounce or stabilization delay, and Calibration3 the accumulate flag.
 * The older update methods also write the caller's send choice into the dirty flag of the
 * configuration group they change.
 */
using System;
using System.Collections.Generic;
namespace Belvador
{
    public class PulseCounterBase : _ApplicationBase
	{
        public static Int64 BelvadorApplicationID { get { return 48; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public Int32 Count { get; set; }
        public Int32 PastCount { get; set; }

        /// <summary>
        /// A new list is built on each read, and it carries only Count, so PastCount stays on the
        /// object and is not reported.
        /// </summary>
        public override List<Datum> Data { get { return new List<Datum>() { new Datum("Count", Count) }; } }

        public static PulseCounterBase Create(int state, Byte[] rawData)
        {
            PulseCounterBase p = new PulseCounterBase();
            // BitConverter reads two bytes at each offset in the machine's byte order, so rawData
            // needs at least four bytes or the call throws; both values fit 0 to 65535 before
            // widening to Int32.
            p.Count = BitConverter.ToUInt16(rawData, 0);
            p.PastCount = BitConverter.ToUInt16(rawData, 2);
            return p;
        }
        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> dict = _ApplicationBase.GetDefaults(version, platform);
            // Both thresholds default to 65535 because the edit methods always keep the minimum
            // equal to the maximum.
            dict["DefaultMinimumThreshold"] = (Int64)UInt16.MaxValue;
            dict["DefaultMaximumThreshold"] = (Int64)UInt16.MaxValue;
            dict["DefaultCalibration1"] = (Int64)0;
            // This default debounce of 50 sits inside the 12 to 60000 range that the edit methods
            // clamp Calibration2 to.
            dict["DefaultCalibration2"] = (Int64)50;
            dict["DefaultCalibration3"] = (Int64)0;
            dict["DefaultCalibration4"] = (Int64)UInt32.MaxValue;
            return dict;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // The aware interval is only pulled down, never raised. For example, an active
            // interval of 10 with a heartbeat of 5 becomes 5.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // This is an assignment, so passing false clears a flag that was already pending.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // A value of 300 becomes 250, and -4 becomes 0.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, Boolean sendSensorUpdate)
        {
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, long overflowCount, Boolean sendSensorUpdate)
        {
            sens.MaximumThreshold = overflowCount;
            // The base default is applied first and the cap second, so a default above 65535 would
            // also end up at 65535.
            if (sens.MaximumThreshold < 1)
                sens.MaximumThreshold = _ApplicationBase.DefaultMaximumThreshold;
            if (sens.MaximumThreshold > (Int64)UInt16.MaxValue)
                sens.MaximumThreshold = (Int64)UInt16.MaxValue;
            // The minimum mirrors the maximum here, as it does in SensorEdit.
            sens.MinimumThreshold = sens.MaximumThreshold;
            sens.ProfileConfigDirty = sendSensorUpdate;
        }
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int debounce, int edge, Boolean sendSensorUpdate)
        {
            if (edge > 2)
                edge = 2;
            else if (edge < 0)
                edge = 0;
            // Edge mode is held to 0, 1 or 2, the same range SensorEdit enforces for
            // pulseEdgeDetection.
            sens.Calibration1 = (Int64)edge;

            if (debounce < 12)
                debounce = 12;
            else if (debounce > 60000)
                debounce = 60000;
            sens.Calibration2 = (Int64)debounce;

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, int? maximumThreshold, Boolean? accumulate, int? pulseEdgeDetection, int? stabilizationDelay, int? failedTransmissionsBeforeLinkMode)
        {
            // new Version throws when FirmwareVersion is not a parseable version string, and it
            // does so before any field is changed.
            Dictionary<String, Object> defaults = Belvador.PulseCounterBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            if (heartBeat != null)
			{
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                else if (heartBeat > 720)
                    heartBeat = 720;
                // Both intervals get the same clamped value, so the aware interval is never left
                // above the heartbeat.
                sens.ActiveStateInterval = heartBeat??_ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat??_ApplicationBase.DefaultReportInterval;
            }

            if (maximumThreshold != null)
			{
                // Below 1 falls back to the 65535 default from GetDefaults, and above 65535 is
                // capped. So 0 and 70000 both store 65535.
                if (maximumThreshold < 1)
                    maximumThreshold = Convert.ToInt32(defaults["DefaultMaximumThreshold"]);
                else if (maximumThreshold > UInt16.MaxValue)
                    maximumThreshold = ((int)UInt16.MaxValue);
                sens.MaximumThreshold = maximumThreshold??1;
                sens.MinimumThreshold = sens.MaximumThreshold;
			}

            if (accumulate != null)
            {
                if (accumulate == true)
                    sens.Calibration3 = 1;
                else
                    sens.Calibration3 = 0;
            }

            if (pulseEdgeDetection != null)
			{
                if (pulseEdgeDetection > 2)
                    pulseEdgeDetection = 2;
                else if (pulseEdgeDetection < 0)
                    pulseEdgeDetection = 0;
                sens.Calibration1 = Convert.ToInt64(pulseEdgeDetection);
 			}

            if (stabilizationDelay != null)
			{
                if (stabilizationDelay < 12)
                    stabilizationDelay = 12;
                else if (stabilizationDelay > 60000)
                    stabilizationDelay = 60000;
                // Values from 12 to 60000 pass through unchanged, and 5 is stored as 12.
                sens.Calibration2 = stabilizationDelay??0;
 			}

            if (failedTransmissionsBeforeLinkMode != null)
			{
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode??_ApplicationBase.DefaultRecovery;
			}
		}

    }
}
