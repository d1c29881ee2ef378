/*
 * Handles a short-range asset sensor application that carries no decoded readings. Create yields a
 * new instance, and the remaining methods supply defaults and edit configuration. Every method
 * here that sets the heartbeat writes the same value to the active-state interval, so the two stay
 * equal. The obsolete Update methods set one group each with a caller-supplied flag. SensorEdit
 * clamps and applies only the non-null settings and raises flags for the groups it touched.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class Short_Range_AssetBase : ActiveIDBase
    {
        public static long BelvadorApplicationID
        {
            get { return 85; }
        }

        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

        public static Short_Range_AssetBase Create(int state, byte[] rawData)
        {
            Short_Range_AssetBase data = new Short_Range_AssetBase();

            return data;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            // Retry count and recovery are boxed as int while the calibrations are boxed as long.
            // Readers should convert these values rather than cast them to one fixed type.
            defaults["DefaultRetryCount"] = Convert.ToInt32(0);
            defaults["DefaultRecovery"] = Convert.ToInt32(0);
            defaults["DefaultCalibration1"] = 0L;
            defaults["DefaultCalibration2"] = 3L;//Power Reduction
            defaults["DefaultCalibration3"] = 0L;//Double Transmit
            return defaults;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // The active-state interval is not kept separately here; it always mirrors the
            // heartbeat just stored.
            sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = sens.ReportInterval;
            // The link interval is clamped into 0 to 250 before it is stored.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Recovery is clamped into 0 to 10, so 12 stores 10.
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int powerReduction, bool doubleTransmit, bool sendSensorUpdate)
        {
            // Power reduction is clamped to 0 to 3 and stored in Calibration2, so 5 becomes 3.
            // Double transmit is stored as 1 or 0 in Calibration3.
            if (powerReduction > 3) powerReduction = 3;
            if (powerReduction < 0) powerReduction = 0;
            sens.Calibration2 = powerReduction;

            if (doubleTransmit)
                sens.Calibration3 = 1;
            else
                sens.Calibration3 = 0;

            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, int? powerReduction, bool? doubleTransmit, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfig2Dirty = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017 to 720. The same clamped value then goes into
                // both intervals, which keeps them equal.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;

                generalConfigDirty = true;
            }


            if (powerReduction != null)
            {
                if (powerReduction < 0) powerReduction = 0;
                if (powerReduction > 3) powerReduction = 3;

                // After clamping, the value is 0, 1, 2 or 3, so exactly one branch runs and stores
                // that same value. For example, 7 clamps to 3 and stores 3.
                if (powerReduction == 0)
                {
                    sens.Calibration2 = 0;
                    profileConfig2Dirty = true;
                }
                else if (powerReduction == 1)
                {
                    sens.Calibration2 = 1;
                    profileConfig2Dirty = true;
                }
                else if (powerReduction == 2)
                {
                    sens.Calibration2 = 2;
                    profileConfig2Dirty = true;
                }
                else if (powerReduction == 3)
                {
                    sens.Calibration2 = 3;
                    profileConfig2Dirty = true;
                }
            }

            if (doubleTransmit != null)
            {
                // The nullable bool is stored as 1 or 0 in Calibration3.
                if (doubleTransmit == true)
                    sens.Calibration3 = 1;
                else
                    sens.Calibration3 = 0;

                profileConfig2Dirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The count is clamped to 0 to 10, so -2 stores 0.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;

                generalConfig2Dirty = true;
            }

            // Only three flags are written here, so ProfileConfigDirty keeps whatever value it
            // had. Each written flag is reset to false when its group was not edited in this call.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }
    }
}
