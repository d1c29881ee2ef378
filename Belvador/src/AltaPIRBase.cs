/*
 * Wraps a motion sensor application: Create turns the first raw message byte into a Motion flag
 * and keeps the state number, and Data exposes both as Datum entries. The static methods build
 * default settings and edit a sensor. SensorEdit clamps each supplied value and writes it to the
 * ISensor, then records which of four config blocks changed. Calibration1 is shared by two packed
 * fields: the low 16 bits hold the re-arm time and bits 16–23 hold the report-immediately flag.
 * The SetRearmTime and SetReportImmediatelyOn helpers each rewrite only their own bits.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;
using Belvador;

namespace Belvador
{
    /// <summary>
    /// Instance members hold one decoded reading; static members handle defaults and sensor
    /// configuration for this application.
    /// </summary>
    public class AltaPIRBase : _ApplicationBase
    {
        #region Props
        /// <summary>
        /// Fixed application number 101 for this type, independent of any instance.
        /// </summary>
        public static long BelvadorApplicationID
        {
            get { return 101; }
        }

        /// <summary>
        /// This is the ProfileType used for this sensor application when it is assigend to a new sensor
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }
        #endregion

        #region Assigned Props
        public bool Motion { get; set; }

        public int State { get; set; }
        #endregion

        #region Data Interface
        /// <summary>
        /// Builds a new list on every read, with Motion first and then State.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                List<Datum> data = new List<Datum>
				{
					new Datum("Motion", this.Motion),
					new Datum("State", this.State)
				};
                return data;
            }
        }
        #endregion

        #region Factory Methods
        /// <summary>
        /// A Factory Method to create an Application using a state number and raw data from a message
        /// </summary>
        /// <param name="state"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static AltaPIRBase Create(int state, byte[] rawData)
        {
            // A null or empty rawData fails at the index and is rethrown as a base Exception
            // carrying only the original message.
            AltaPIRBase app = new AltaPIRBase();
            try
            {
                app.State = state;
                // Convert.ToBoolean on a byte gives false for 0 and true for anything else, so
                // 0x01 and 0xFF both mean true.
                app.Motion = Convert.ToBoolean(rawData[0]);

                return app;
            }
            catch (Exception ex)
            {
                throw new Exception(ex.Message);
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// This is a static method for determining the default thresholds, values and 
        /// calibrations to store with the sensor
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Starts from the base defaults and overwrites only these keys, storing every value as
            // a long.
            Dictionary<string, object> data = _ApplicationBase.GetDefaults(version, platform);

            data["DefaultHysteresis"] = Convert.ToInt64(1);
            data["DefaultMinimumThreshold"] = Convert.ToInt64(2000); 
            data["DefaultMaximumThreshold"] = Convert.ToInt64(3);

            data["DefaultCalibration1"] = Convert.ToInt64(65541);
            data["DefaultCalibration2"] = Convert.ToInt64(25);

            data["DefaultCalibration3"] = Convert.ToInt64(16777216);
            data["DefaultCalibration4"] = Convert.ToInt64(222824800);

            return data;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // ActiveStateInterval is only lowered here, never raised, so it never exceeds
            // ReportInterval. The dirty flag is assigned from sendSensorUpdate on every call, as in
            // the sibling profiles, because ReportInterval itself is in the general config.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhen, int? timeToReArm, int? sensitivity, int? reportImmediatelyOn, int? failedTransmissionsBeforeLinkMode)
        {
            // new Version throws if FirmwareVersion is not a parsable version string, so the
            // method can fail before touching the sensor.
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            // The four flags are written back unconditionally at the end, so a call clears any
            // earlier dirty flag for a block it does not change.
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
            #region General Config 1
            if (heartBeat != null)
            {
               
                // Limits heartbeat to 0.017–720, so 1000 becomes 720.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;
                // With no aware value supplied, the existing ActiveStateInterval is pulled down to
                // the new heartbeat. With one supplied, that value is lowered here before its own
                // block clamps it.
                if (awareStateHeartBeat == null)
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                }
                else
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                sens.ReportInterval = heartBeat ?? (double)DefaultReportInterval;
                generalConfigDirty = true;
            }
            // Example: heartBeat 10 and awareStateHeartBeat 30 leave ActiveStateInterval at 10,
            // keeping it at or below ReportInterval.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;
                if (heartBeat == null)
                {
                    //this means that the report interval must become the aware state heartbeat
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else
                {
                    //this means that the reportinterval must come down or stay the same as the aware state heartbeat
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? (double)DefaultActiveStateInterval;
                generalConfigDirty = true;
            }
            #endregion

            #region General Config 2
            // Values outside 0–2 are ignored rather than clamped, and nothing is marked dirty.
            if (enterAwareStateWhen != null && enterAwareStateWhen <= 2 && enterAwareStateWhen >= 0)
            {
                sens.Hysteresis = enterAwareStateWhen ?? Convert.ToInt32(defaults["DefaultHysteresis"]);
                profileConfigDirty = true;
            }
            if (timeToReArm != null)
            {
                // Limits the re-arm time to 1–600 before it is packed into the low 16 bits of
                // Calibration1.
                if (timeToReArm < 1)
                    timeToReArm = 1;
                if (timeToReArm > 600)
                    timeToReArm = 600;

                SetRearmTime(sens, timeToReArm ?? (int)5);

                profileConfigDirty = true;
            }
            if (sensitivity != null)
            {
                // Limits sensitivity to 20–100, and it goes into Calibration2 under profile config
                // 2.
                if (sensitivity < 20)
                    sensitivity = 20;
                if (sensitivity > 100)
                    sensitivity = 100;

                sens.Calibration2 = sensitivity ?? (int)25;
                profileConfig2Dirty = true;
            }
            if (reportImmediatelyOn != null)
            {
                // Any value other than 1 is stored as 0.
                SetReportImmediatelyOn(sens, ((int)reportImmediatelyOn == 1 ? 1 : 0));
                profileConfigDirty = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Limits the count to 0–10.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalConfig2Dirty = true;
            }
            #endregion

            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

        public static void SetRearmTime(ISensor sens, int value)
        {
            // The mask keeps the upper 16 bits and the value replaces the lower 16. Example:
            // Calibration1 0x00010005 with value 30 becomes 0x0001001E.
            uint mask = (uint)sens.Calibration1 & 4294901760;
            sens.Calibration1 = mask | (ushort)value;
        }

        public static int GetRearmTime(ISensor sens)
        {
            // Reads back the low 16 bits written by SetRearmTime.
            return (ushort)((uint)sens.Calibration1 & (uint)65535);
        }

        public static void SetReportImmediatelyOn(ISensor sens, int value)
        {
            // The mask clears bits 16–23 and leaves the re-arm time and the top byte intact.
            // Example: 0x0000001E with value 1 becomes 0x0001001E.
            uint mask = (uint)sens.Calibration1 & 4278255615;
            sens.Calibration1 = (uint)((int)mask | ((byte)value) << 16);
        }

        public static int GetReportImmediatelyOn(ISensor sens)
        {
            // Extracts bits 16–23 and shifts them down, giving the value stored by
            // SetReportImmediatelyOn.
            return (ushort)(((uint)sens.Calibration1 & (uint)16711680) >> 16);
        }
        #endregion
    }
}
