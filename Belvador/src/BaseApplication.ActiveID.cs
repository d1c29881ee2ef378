/*
 * Handles a presence-only sensor type: any packet that arrives is decoded as Present = true. The
 * rest of the class configures report intervals, active-state intervals and recovery for such
 * sensors through the shared sensor record.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    #region ActiveID

    public class ActiveIDBase : _ApplicationBase
    {
        #region Required by BaseApplicationGenerator

        public static long BelvadorApplicationID
        {
            get
            {
                return 14;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public bool Present { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Present", Present)
                };
            }
        }

        /// <summary>
        /// The payload and state are never read; receiving a packet is itself the reading.
        /// </summary>
        public static ActiveIDBase Create(int state, byte[] rawData)
        {
            var packet = new ActiveIDBase();

            packet.Present = true;

            return packet;
        }

        #endregion

        #region Required by API

        /// <summary>
        /// Adds no settings of its own beyond the shared base defaults.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);

            return d;
        }

        /// <summary>
        /// Sets the report interval and lowers the active-state interval to it if larger, so
        /// afterwards the active-state interval is not above it. sendSensorUpdate becomes the
        /// general-config dirty flag directly, which clears the flag when false.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Null arguments are skipped and values are clamped: intervals to 0.017..720 and recovery
        /// to 0..10. Both general-config dirty flags are overwritten at the end, so a group not
        /// edited in this call becomes false.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            #region reportInterval
            if (heartBeat != null)
            {
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval) sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalConfigDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                // The aware value is capped by the new heartbeat when one was passed, otherwise by
                // the stored report interval. For example, heartBeat 5 with awareStateHeartBeat 2
                // keeps 2, while awareStateHeartBeat 9 alone, with a stored report interval of 6,
                // becomes 6.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                generalConfigDirty = true;
            }
            #endregion
            #region Recovery
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalConfig2Dirty = true;
            }
            #endregion //Recovery
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
        }
        #endregion
    }

    #endregion
}
