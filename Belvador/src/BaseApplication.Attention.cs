/*
 * Decodes attention-device packets, which carry a Notifications byte and a SensorReadings byte,
 * and configures the device's polling, alarm and snooze timing, display and alarm options,
 * contrast and volume through sensor record fields. It derives from ActiveIDBase but redeclares
 * its static members and overrides Data. Through AttentionBase, Attention's own identifier,
 * defaults and edit logic are what apply.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    #region Attention

    public class AttentionBase : ActiveIDBase
    {
        #region Required by BaseApplicationGenerator

        public static long BelvadorApplicationID
        {
            get
            {
                return 13;
            }
        }

        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        public byte Notifications { get; set; }

        public byte SensorReadings { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Notifications",Notifications),
                    new Datum("Sensor Readings",SensorReadings)
                };
            }
        }

        /// <summary>
        /// Copies the first two payload bytes unchanged, so the payload needs at least two bytes.
        /// </summary>
        public static AttentionBase Create(int state, byte[] rawData)
        {
            var packet = new AttentionBase();

            packet.Notifications = rawData[0];
            packet.SensorReadings = rawData[1];

            return packet;
        }

        #endregion

        #region Required by API

        /// <summary>
        /// Builds on the shared base defaults rather than ActiveIDBase's, and sets recovery,
        /// hysteresis, both thresholds and all four calibration slots.
        /// </summary>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = _ApplicationBase.GetDefaults(version, platform);
            d["DefaultRecovery"] = Convert.ToInt32(10);
            d["DefaultHysteresis"] = 60L;
            d["DefaultMinimumThreshold"] = 4L;
            d["DefaultMaximumThreshold"] = (long)UInt32.MaxValue;
            d["DefaultCalibration1"] = 39321720L;
            d["DefaultCalibration2"] = 327681537L;
            d["DefaultCalibration3"] = (long)UInt32.MaxValue;
            d["DefaultCalibration4"] = 32L;

            return d;
        }

        /// <summary>
        /// Behaves like ActiveIDBase's version: the active-state interval is lowered to the new
        /// report interval if it is above it.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// The report and active-state intervals are both set to the clamped heartbeat. The
        /// Calibration2 option bits are rebuilt from the four booleans on every call, so
        /// ProfileConfig2 is always marked dirty. All four dirty flags are overwritten at the end.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? pollRate, double? alarmTime, double? snoozeTime, bool enableBackLight, bool enableLEDAlarm, bool enableBuzzerAlarm, bool enableScrollingDisplayAlarm, int? messageScrollSpeed, int? lcdContrast, int? volumeControl, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
            #region reportInterval
            if (heartBeat != null)
            {
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;
                sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalConfigDirty = true;
            }
            #endregion
            #region hysteresis
            if (pollRate != null)
            {
                // pollRate is scaled by 60 and raised to at least 15; for example, 0.1 gives 6,
                // which is stored as 15, while 2 gives 120.
                sens.Hysteresis = Convert.ToInt32(pollRate * 60.0);
                if (sens.Hysteresis < 15) sens.Hysteresis = 15;
                profileConfigDirty = true;
            }
            #endregion
            #region Calibration
            // Both times are required. Each is scaled by 60 and truncated, with snooze placed from
            // bit 16 up and alarm in the low 16 bits. Example: alarmTime 1 and snoozeTime 5 give
            // (300 << 16) + 60 = 19660860.
            if (alarmTime != null && snoozeTime != null)
            {
                long calibration1 = 0;
                calibration1 = ((long)(snoozeTime * 60)) << 16;
                calibration1 += (long)(alarmTime * 60);

                sens.Calibration1 = calibration1;
                profileConfig2Dirty = true;
            }

            // Each enabled option sets one bit of the second byte; for example, backlight and
            // buzzer give 0x0A00 = 2560, and all options off store 0.
            long calibration2 = 0;
            if (enableBackLight) calibration2 += 0x0800;
            if (enableLEDAlarm) calibration2 += 0x0400;
            if (enableBuzzerAlarm) calibration2 += 0x0200;
            if (enableScrollingDisplayAlarm) calibration2 += 0x0100;
            sens.Calibration2 = calibration2;
            profileConfig2Dirty = true;

            if (lcdContrast != null)
            {
                // Contrast is clamped to 0..63 before it goes into Calibration4.
                if (lcdContrast < 0) lcdContrast = 0;
                if (lcdContrast > 63) lcdContrast = 63;
                sens.Calibration4 = lcdContrast ?? 31;
                profileConfig2Dirty = true;
            }

            if (volumeControl != null)
            {
                // Only 4, 256 and 512 are accepted; any other value leaves MinimumThreshold and
                // its dirty flag unchanged.
                if (volumeControl == 4)
                {
                    sens.MinimumThreshold = 4;
                    profileConfigDirty = true;
                }
                else if (volumeControl == 256)
                {
                    sens.MinimumThreshold = 256;
                    profileConfigDirty = true;
                }
                else if (volumeControl == 512)
                {
                    sens.MinimumThreshold = 512;
                    profileConfigDirty = true;
                }
            }
            #endregion //Calibration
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
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

        #endregion
    }

    #endregion
}
