/*
 * Models an interval-profile application that carries no decoded reading. Create ignores state and
 * rawData and returns a bare instance, and GetDefaults adds nothing to the base defaults. The
 * remaining static methods edit a sensor in place, set the aware-state interval equal to the
 * heartbeat, and raise the dirty flag of each configuration group they change.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    using BaseApplication;

    public class AssetBase : ActiveIDBase
    {
        public static long BelvadorApplicationID
        {
            get
            {
                return 66;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public static new AssetBase Create(Int32 state, Byte[] rawData)
        {
            AssetBase ret = new AssetBase();

            return ret;
        }

        public static new Dictionary<string, object> GetDefaults(System.Version version, String platform)
        {
            Dictionary<string, object> vals = _ApplicationBase.GetDefaults(version, platform);
            return vals;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // The aware-state interval is set equal to the heartbeat rather than only capped by
            // it, and the heartbeat is not clamped.
            sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = sens.ReportInterval;
            // The transmit interval link is clamped to 0..250.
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
            // Uses the same 0..10 range that SensorEdit applies.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        public static void SensorEdit(ISensor sens, double? heartBeat, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = AssetBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalCFGChanged = false;
            bool generalCFG2Changed = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017..720 and written to both intervals, so 0.005
                // becomes 0.017 for each.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;

                sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalCFGChanged = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalCFG2Changed = true;
            }

            // The flags are assigned rather than combined, so a group this call does not touch
            // loses any pending update.
            sens.GeneralConfigDirty = generalCFGChanged;
            sens.GeneralConfig2Dirty = generalCFG2Changed;
        }
    }
}
