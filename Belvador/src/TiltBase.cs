using System;
using System.Collections.Generic;

namespace Belvador
{
    public class TiltBase : _ApplicationBase
    {
        /// <summary>
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public static Int64 BelvadorApplicationID
        {
            get
            {
                return 75;
            }
        }
        /// <summary>
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }

        /// <summary>
        /// Pitch
        /// </summary>
        public Double Pitch { get; set; }

        /// <summary>
        /// Roll
        /// </summary>
        public Double Roll { get; set; }

        /// <summary>
        /// Data to be displayed on a website
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                List<Datum> retVal = new List<Datum>();

                retVal.Add(new Datum("Pitch", Pitch));
                retVal.Add(new Datum("Roll", Roll));

                return retVal;
            }
        }

        /// <summary>
        /// Creates the Tilt object
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        /// <param name="state">State at the time the message was created</param>
        /// <param name="rawData">Raw message data</param>
        /// <returns></returns>
        public static TiltBase Create(int state, Byte[] rawData)
        {
            TiltBase output = new TiltBase();
            // Each angle is a little-endian signed 16-bit value in hundredths of a degree, so
            // bytes 0-1 give pitch and bytes 2-3 give roll. For example raw 0x0465 (1125) becomes
            // 11.25 and 0xFB9B (-1125) becomes -11.25. The payload needs at least 4 bytes or
            // BitConverter throws.
            output.Pitch = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 100.0;
            output.Roll = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 100.0;

            return output;
        }

        /// <summary>
        /// Gets a dictionary of default settings to be applied to a sensor
        /// Required to support the Self-Replenishing Sensor Network Apps In Belvador
        /// </summary>
        /// <param name="version">Firmware version</param>
        /// <param name="platform">Type of sensor</param>
        /// <returns>Dictionary of default settings</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultHysteresis"] = (Int64)0;
            // MinimumThreshold and MaximumThreshold each pack two 16-bit angles, one in the upper
            // half and one in the lower half. See SetPitchMin/SetPitchMax and
            // SetRollMin/SetRollMax for the layout.
            defaults["DefaultMinimumThreshold"] = (Int64)4283170996;
            defaults["DefaultMaximumThreshold"] = (Int64)4283170996;
            defaults["DefaultCalibration1"] = (Int64)0;
            defaults["DefaultCalibration2"] = (Int64)0;
            defaults["DefaultCalibration3"] = (Int64)0;
            defaults["DefaultCalibration4"] = (Int64)0;

            return defaults;
        }

        /// <summary>
        /// Change sensor HeartBeat
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="heartBeat">heartbeat, in minutes</param>
        /// <param name="sendSensorUpdate">switch to enable/disable pushing sensor update to sensor</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, Double heartBeat, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Change sensor general config, page 1
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="heartBeat">number of minutes between reports</param>
        /// <param name="activeStateInterval">number of minutes between reports while in aware state</param>
        /// <param name="transmitIntervalLink">number of milliseconds per bit when transmitting data in link mode</param>
        /// <param name="sendSensorUpdate">switch to enable/disable pushing sensor update to sensor</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, Double heartBeat, Double activeStateInterval, Int32 transmitIntervalLink, Boolean sendSensorUpdate)
        {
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
        /// Change sensor general config, page 2
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="recovery">Number of failed reports before the device switches to link mode when active</param>
        /// <param name="sendSensorUpdate">switch to enable/disable pushing sensor update to sensor</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, Int32 recovery, Boolean sendSensorUpdate)
        {
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;

            sens.Recovery = recovery;

            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Change sensor application profile, page 1
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="hysteresis">time in minutes before reporting a no alert state</param>
        /// <param name="pitchMinimum">Minimum pitch in degrees</param>
        /// <param name="pitchMaximum">Maximum pitch in degrees</param>
        /// <param name="rollMinimum">Minimum roll in degrees</param>
        /// <param name="rollMaximum">Maximum roll in degrees</param>
        /// <param name="sendSensorUpdate">switch to enable/disable pushing sensor update to sensor</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, Double hysteresis, Int32 pitchMinimum, Int32 pitchMaximum, Int32 rollMinimum, Int32 rollMaximum, Boolean sendSensorUpdate)
        {
            if (hysteresis < 0)
                hysteresis = 0;
            if (hysteresis > 5)
                hysteresis = 5;

            sens.Hysteresis = (Int64)hysteresis;

            if (pitchMinimum < -180)
                pitchMinimum = -180;
            if (pitchMinimum > 180)
                pitchMinimum = 180;

            SetPitchMin(sens, pitchMinimum);

            if (pitchMaximum < -180)
                pitchMaximum = -180;
            if (pitchMaximum > 180)
                pitchMaximum = 180;
            if (pitchMaximum < pitchMinimum)
                pitchMaximum = pitchMinimum;

            SetPitchMax(sens, pitchMaximum);

            if (rollMinimum < -180)
                rollMinimum = -180;
            if (rollMinimum > 180)
                rollMinimum = 180;

            SetRollMin(sens, rollMinimum);

            if (rollMaximum < -180)
                rollMaximum = -180;
            if (rollMaximum > 180)
                rollMaximum = 180;
            if (rollMaximum < rollMinimum)
                rollMaximum = rollMinimum;

            SetRollMax(sens, rollMaximum);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Only non-null arguments are applied. Each one marks the config page it belongs to as
        /// dirty, so only those pages are pushed to the sensor. Pages that were not touched get
        /// their dirty flag set to false, not left as they were.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, Double? heartBeat, Double? awareStateHeartBeat, Int32? assessmentsPerHeartBeat, Int32? PrincipalAxisSelection, Int32? DominantAxisSelection, Boolean? InvertPitch, Boolean? InvertRoll, Int32? minimumPitchThreshold, Int32? maximumPitchThreshold, Int32? minimumRollThreshold, Int32? maximumRollThreshold, Double? AwareStateBuffer, Int32? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            Boolean gcDirty = false;
            Boolean gc2Dirty = false;
            Boolean apDirty = false;
            Boolean ap2Dirty = false;

            //Heart Beat
            if (heartBeat != null)
            {
                // Both heartbeats are clamped to 0.017 to 720 minutes, which is about one second
                // to twelve hours.
                if (heartBeat < 0.017) { heartBeat = 0.017; }
                if (heartBeat > 720) { heartBeat = 720; }

                //Validation for the awareStateHeartBeat
                if (awareStateHeartBeat != null)
                {
                    // The aware-state interval may never be longer than the heartbeat. When both
                    // are given, the aware value is capped here, before its own block runs.
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    // No aware value was given, so the stored aware interval is lowered to match
                    // the new, shorter heartbeat.
                    sens.ActiveStateInterval = (Double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                }

                sens.ReportInterval = (Double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                gcDirty = true;
            }

            //Aware State Heart Beat
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) { awareStateHeartBeat = 0.017; }
                if (awareStateHeartBeat > 720) { awareStateHeartBeat = 720; }

                //Validation for the awareStateHeartBeat
                if (heartBeat != null)
                {
                    // At this point awareStateHeartBeat has already been capped at the heartbeat
                    // above. This check keeps it at or below the heartbeat after its own
                    // clamping.
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = (Double)(awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval);
                gcDirty = true;
            }

            //Assessments Per HeartBeat
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1) { assessmentsPerHeartBeat = 1; }
                if (assessmentsPerHeartBeat > 250) { assessmentsPerHeartBeat = 250; }

                sens.MeasurementsPerTransmission = (Int32)(assessmentsPerHeartBeat ?? _ApplicationBase.DefaultMeasurementsPerTransmission);
                gc2Dirty = true;
            }

            if (PrincipalAxisSelection != null)
            {
                if (PrincipalAxisSelection < 0) { PrincipalAxisSelection = 0; }
                if (PrincipalAxisSelection > 2) { PrincipalAxisSelection = 2; }

                // The axis selections share the range 0 to 2. Principal goes in Calibration2 and
                // dominant goes in Calibration4.
                sens.Calibration2 = PrincipalAxisSelection ?? (Int32)defaults["DefaultCalibration2"];
                ap2Dirty = true;
            }

            if (DominantAxisSelection != null)
            {
                if (DominantAxisSelection < 0) { DominantAxisSelection = 0; }
                if (DominantAxisSelection > 2) { DominantAxisSelection = 2; }
                sens.Calibration4 = DominantAxisSelection ?? (Int32)defaults["DefaultCalibration4"];
                ap2Dirty = true;
            }

            if (InvertPitch != null)
            {
                SetInvertPitch(sens, InvertPitch == true ? 1 : 0);
                ap2Dirty = true;
            }

            if (InvertRoll != null)
            {
                SetInvertRoll(sens, InvertRoll == true ? 1 : 0);
                ap2Dirty = true;
            }

            // Unlike UpdateSensorProfileConfig1, these thresholds are not clamped to -180..180 and
            // min is not kept at or below max. Each value is cast straight into its 16-bit slot.
            if (minimumPitchThreshold != null)
            {
                SetPitchMin(sens, (Int32)minimumPitchThreshold);
                apDirty = true;
            }

            if (maximumPitchThreshold != null)
            {
                SetPitchMax(sens, (Int32)maximumPitchThreshold);
                apDirty = true;
            }

            if (minimumRollThreshold != null)
            {
                SetRollMin(sens, (Int32)minimumRollThreshold);
                apDirty = true;
            }

            if (maximumRollThreshold != null)
            {
                SetRollMax(sens, (Int32)maximumRollThreshold);
                apDirty = true;
            }

            if (AwareStateBuffer != null)
            {
                if (AwareStateBuffer < 0) { AwareStateBuffer = (Double)0; }
                if (AwareStateBuffer > 5) { AwareStateBuffer = (Double)5; }
                // Convert.ToInt64 rounds half to even, so 2.5 becomes 2 and 3.5 becomes 4.
                Int64 buffer = Convert.ToInt64(AwareStateBuffer);
                sens.Hysteresis = buffer;
                apDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }

                sens.Recovery = (Int32)(failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery);
                gc2Dirty = true;
            }

            sens.GeneralConfigDirty = gcDirty;
            sens.GeneralConfig2Dirty = gc2Dirty;
            sens.ProfileConfigDirty = apDirty;
            sens.ProfileConfig2Dirty = ap2Dirty;
        }

        /// <summary>
        /// The pitch minimum sits in bits 16-31 of MinimumThreshold, stored as two's-complement 16
        /// bits. The lower half holds the pitch maximum and is kept. For example -10 is stored as
        /// 0xFFF6 in the upper half.
        /// </summary>
        public static void SetPitchMin(BaseApplication.ISensor sens, Int32 value)
        {
            Int64 t = (Int64)sens.MinimumThreshold & 0xffff;
            sens.MinimumThreshold = t | ((UInt16)value) << 16;
        }

        public static Int32 GetPitchMin(BaseApplication.ISensor sens)
        {
            Int64 t = (Int64)sens.MinimumThreshold;
            t = t & 0xffff0000;
            // The UInt16 to Int16 cast turns the stored upper half back into a signed value, so
            // 0xFFF6 reads back as -10.
            Int16 s = (Int16)(UInt16)(t >> 16);
            Int32 i = s;

            return i;
        }

        /// <summary>
        /// The pitch maximum sits in bits 0-15 of MinimumThreshold, and the upper half (the pitch
        /// minimum) is kept. The mask and OR are done in 32-bit arithmetic.
        /// </summary>
        public static void SetPitchMax(BaseApplication.ISensor sens, Int32 value)
        {
            Int32 t = (Int32)((Int32)sens.MinimumThreshold & 0xffff0000);
            sens.MinimumThreshold = t | (UInt16)value;
        }

        public static Int32 GetPitchMax(BaseApplication.ISensor sens)
        {
            // The lower 16 bits are read as a signed value, so 0xFFF6 gives -10.
            Int16 s = (Int16)(UInt16)((Int64)sens.MinimumThreshold & 0xffff);
            return s;
        }

        /// <summary>
        /// Roll uses MaximumThreshold with the same layout as pitch: the minimum goes in bits
        /// 16-31.
        /// </summary>
        public static void SetRollMin(BaseApplication.ISensor sens, Int32 value)
        {
            Int64 t = (Int64)sens.MaximumThreshold & 0xffff;
            sens.MaximumThreshold = t | ((UInt16)value) << 16;
        }

        public static Int32 GetRollMin(BaseApplication.ISensor sens)
        {
            Int64 t = (Int64)sens.MaximumThreshold;
            t = t & 0xffff0000;
            Int16 s = (Int16)(UInt16)(t >> 16);
            Int32 i = s;

            return i;
        }

        /// <summary>
        /// The roll maximum goes in bits 0-15 of MaximumThreshold, and the roll minimum in the
        /// upper half is kept.
        /// </summary>
        public static void SetRollMax(BaseApplication.ISensor sens, Int32 value)
        {
            Int32 t = (Int32)((Int32)sens.MaximumThreshold & 0xffff0000);
            sens.MaximumThreshold = t | (UInt16)value;
        }

        public static Int32 GetRollMax(BaseApplication.ISensor sens)
        {
            Int16 s = (Int16)(UInt16)((Int64)sens.MaximumThreshold & 0xffff);
            return s;
        }

        /// <summary>
        /// Calibration3 holds the invert-pitch flag in bits 0-7 and the invert-roll flag in bits
        /// 8-15. Each setter replaces only its own byte.
        /// </summary>
        public static void SetInvertPitch(BaseApplication.ISensor sens, Int32 value)
        {
            UInt32 t = Convert.ToUInt32(sens.Calibration3) & 0xffffff00;
            sens.Calibration3 = t | (UInt32)(value & 0xff);
        }        

        public static Int32 GetInvertPitch(BaseApplication.ISensor sens)
        {
            return Convert.ToUInt16(Convert.ToUInt32(sens.Calibration3 & 0xff));
        }

        /// <summary>
        /// Bits 8-15 hold invert-roll. Bits 0-7 (invert-pitch) and bits 16-31 are kept.
        /// </summary>
        public static void SetInvertRoll(BaseApplication.ISensor sens, Int32 value)
        {
            UInt32 t = Convert.ToUInt32(sens.Calibration3) & 0xffff00ff;
            sens.Calibration3 = t | (UInt32)((value & 0xff) << 8);
        }

        public static Int32 GetInvertRoll(BaseApplication.ISensor sens)
        { 
            return Convert.ToUInt16(Convert.ToUInt32(sens.Calibration3 & 0xff00)>>8);
        }

    }
}
