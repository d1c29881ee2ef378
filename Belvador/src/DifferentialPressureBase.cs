using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseApplication;
using Belvador;

namespace Belvador
{
    /// <summary>
    /// Differential pressure application: decodes pascal and temperature readings and edits the
    /// thresholds, intervals and calibrations sent to the device.
    /// </summary>
    public class DifferentialPressureBase : _ApplicationBase
    {
        #region Props
        public static long BelvadorApplicationID
        {
            get { return 103; }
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
        public double Pascal { get; set; }

        public double Temperature { get; set; }

        #endregion

        #region Data Interface

        /// <summary>
        /// Only Pascal is exposed as data; the decoded Temperature is not included.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                List<Datum> data = new List<Datum>();

                data.Add(new Datum("Pascal", this.Pascal));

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
        public static DifferentialPressureBase Create(int state, byte[] rawData)
        {
            DifferentialPressureBase app = new DifferentialPressureBase();
            // Both readings are signed 16-bit values in tenths, read in the platform's byte order
            // (little-endian on usual .NET hosts). Example: bytes 0xE8 0x03 give 1000, which is
            // 100.0 Pa. rawData needs at least 4 bytes, otherwise BitConverter throws.
            app.Pascal = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10.0;
            app.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 10.0;

            return app;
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
            Dictionary<string, object> data = _ApplicationBase.GetDefaults(version, platform);

            data["DefaultHysteresis"] = 0L;
            // Thresholds are stored in tenths of a pascal, so ±5000 means ±500.0 Pa, the same
            // range SensorEdit clamps to.
            data["DefaultMaximumThreshold"] = 5000L;
            data["DefaultMinimumThreshold"] = -5000L;

            data["DefaultCalibration1"] = 0L;
            data["DefaultCalibration2"] = 850L;
            data["DefaultCalibration3"] = -400L;
            data["DefaultCalibration4"] = (long)UInt32.MaxValue;

            return data;
        }

        public static byte[] getCalibrationValue(long sensorID, double pascal)
        {
            // Convert.ToUInt16 rounds to the nearest integer and throws OverflowException for
            // negative values or anything above 65535.
            ushort safePascal = Convert.ToUInt16(pascal);

            const int commandSize = 8;
            byte[] command = new byte[commandSize];

            command[0] = 0x74; // 't'  

            // Only the low 4 bytes of the 8-byte sensorID are copied, so IDs above 32 bits are
            // truncated.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, command, 1, 4);
            // Byte 5 selects the command form: 0x03 for a zero point with no value bytes
            // following, 0x04 with the pascal value in bytes 6-7.
            command[5] = safePascal == 0 ? (byte)0x03 : (byte)0x04;
            if (safePascal != 0)
                Array.Copy(BitConverter.GetBytes(safePascal), 0, command, 6, 2);

            return command;

        }

        /// <summary>
        /// It is highly recommend that you use the SensorEdit method for this and not this, this is here for deprecaty purposes only
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartBeat"></param>
        /// <param name="sendSensorUpdate"></param>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// It is highly recommend that you use the SensorEdit method for this and not this, this is here for deprecaty purposes only
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartBeat"></param>
        /// <param name="activeStateInterval"></param>
        /// <param name="transmitIntervalLink"></param>
        /// <param name="sendSensorUpdate"></param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// It is highly recommend that you use the SensorEdit method for this and not this, this is here for deprecaty purposes only
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="recovery"></param>
        /// <param name="sendSensorUpdate"></param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;

            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// It is highly recommend that you use the SensorEdit method for this and not this, this is here for deprecaty purposes only
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="measurementsPerTransmission"></param>
        /// <param name="hysteresis"></param>
        /// <param name="minimumThreshold"></param>
        /// <param name="maximumThreshold"></param>
        /// <param name="sendSensorUpdate"></param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            if (hysteresis < 0) hysteresis = 0;
            if (hysteresis > 5) hysteresis = 5;
            // Hysteresis is stored in tenths, so the 0..5 clamp stores 0..50.
            sens.Hysteresis = (long)(hysteresis * 10);

            sens.MinimumThreshold = (long)(minimumThreshold * 10);
            if (sens.MinimumThreshold < 0) sens.MinimumThreshold = 0;
            // The comparison is against Calibration4 / 100 but the value assigned is Calibration4
            // itself.
            if (sens.MinimumThreshold > sens.Calibration4 / 100) sens.MinimumThreshold = sens.Calibration4;

            sens.MaximumThreshold = (long)(maximumThreshold * 10);
            if (sens.MaximumThreshold < 0) sens.MaximumThreshold = 0;
            if (sens.MaximumThreshold > sens.Calibration4 / 100) sens.MaximumThreshold = sens.Calibration4;

            // Raising the maximum rather than lowering the minimum keeps min <= max.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// It is highly recommend that you use the SensorEdit method for this and not this, this is here for deprecaty purposes only
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="actualPascal"></param>
        /// <param name="sendSensorUpdate"></param>
        public static void UpdateSensorCalibration(Sensor sens, double actualPascal, bool sendSensorUpdate)
        {
            double actual = actualPascal;
            // A zero reading writes Calibration1 while a nonzero one writes Calibration2; in both
            // cases bit 15 (0x8000) is set. Example: 12.34 Pa rounds to 123, stored as 32891.
            if (actual == 0)
                //we only need the second mask
                sens.Calibration1 = 32768;
            else
            {
                actual = actual / 1;
                actual = actual * 10;
                actual = Math.Round(actual);

                //0x8000
                sens.Calibration2 = (int)actual | 32768;
            }

            // Profile flags are cleared so only the pending control command carries this
            // calibration.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        public static void SensorEdit(ISensor sens, int? maxTransducerValue, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? awareStateBuffer, int? stabilizationDelay, int? failedTransmissionsBeforeLinkMode)
        {
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;
            // With no transducer limit given, thresholds are capped at 500, stored as 5000 tenths.
            if (maxTransducerValue == null)
                maxTransducerValue = 500;

            #region General Config 1

            if (heartBeat != null)
            {

                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;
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
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                generalConfigDirty = true;
            }
            // Must run after the heartbeat block, which may already have lowered
            // awareStateHeartBeat and written ReportInterval.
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
                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                generalConfigDirty = true;
            }
            #endregion

            #region Profile Config 1
            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;
                // The fallback is unreachable inside this non-null branch; the clamp keeps the
                // count in 1..250.
                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileConfigDirty = true;
            }

            if (minimumThreshold != null)
            {
                if (minimumThreshold < -500)
                    minimumThreshold = -500;
                if (minimumThreshold > (double?)maxTransducerValue)
                    minimumThreshold = (double?)maxTransducerValue;
                // Thresholds are stored in tenths with Convert.ToInt64 rounding half to even.
                // Example: 12.35 Pa gives 124.
                long val10 = Convert.ToInt64(minimumThreshold * 10);
                sens.MinimumThreshold = val10;
                profileConfigDirty = true;
            }

            if (maximumThreshold != null)
            {
                if (maximumThreshold < -500)
                    maximumThreshold = -500;
                if (maximumThreshold > (double?)maxTransducerValue)
                    maximumThreshold = (double?)maxTransducerValue;
                long val10 = Convert.ToInt64(maximumThreshold * 10);
                sens.MaximumThreshold = val10;
                // Raises the maximum to the stored minimum, which may have been set by an earlier
                // call.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;
                profileConfigDirty = true;
            }
            #endregion

            #region Profile Config 2

            if (awareStateBuffer != null)
            {
                if (awareStateBuffer < 0)
                    awareStateBuffer = 0;
                if (awareStateBuffer > 100)
                    awareStateBuffer = 100;
                // The aware-state buffer reuses Hysteresis in tenths: 0..100 Pa becomes 0..1000,
                // and it marks profile config 1 dirty.
                long val10 = Convert.ToInt64(awareStateBuffer * 10);
                sens.Hysteresis = val10;
                profileConfigDirty = true;
            }

            // The stabilization delay goes into Calibration3, clamped to 0..60000.
            if (stabilizationDelay != null)
            {
                if (stabilizationDelay < 0)
                {
                    sens.Calibration3 = 0;
                    profileConfig2Dirty = true;
                }
                else if (stabilizationDelay > 60000)
                {
                    sens.Calibration3 = 60000;
                    profileConfig2Dirty = true;
                }
                else
                {
                    sens.Calibration3 = stabilizationDelay ?? Convert.ToInt64(defaults["DefaultDefaultCalibration3"]);
                    profileConfig2Dirty = true;
                }
            }
            #endregion

            #region General Config 2
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                generalConfig2Dirty = true;
            }
            #endregion

            // All four flags are overwritten, so any setting not edited in this call clears that
            // block's pending flag.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }
        #endregion Methods

    }
}
