using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

namespace Belvador
{
    public class LightBoolBase : _ApplicationBase
    {
        public enum AwareState
        {
            Aware_When_Light = 0,
            Aware_When_Dark = 1
        }
        /// <summary>
        /// Belvador Application ID
        /// </summary>
        public static long BelvadorApplicationID
        {
            get { return 27; }
        }
        /// <summary>
        /// Type of Profile for this application
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

        /// <summary>
        /// Indicates if the sensor is sensing light (true) or dark (false)
        /// </summary>
        public bool Light { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>() { new Datum("Light", Light) };
            }
        }

        /// <summary>
        /// Creates a LightBoolBase instance using the supplied state and raw data payload
        /// </summary>
        /// <param name="state"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static LightBoolBase Create(int state, byte[] rawData)
        {
            LightBoolBase lbb = new LightBoolBase();
            // Any non-zero first byte means light. An empty payload throws.
            lbb.Light = Convert.ToBoolean(rawData[0]);
            return lbb;
        }

        /// <summary>
        /// Gets the default sensor settings for this application
        /// </summary>
        /// <returns></returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // The threshold range 0–4294967294 is set here, but SensorEdit in this class does not
            // use it.
            Dictionary<string, object> returnValues = _ApplicationBase.GetDefaults(version, platform);

            returnValues["DefaultMinimumThreshold"] = 0L;
            returnValues["DefaultMaximumThreshold"] = 4294967294L;
            returnValues["DefaultCalibration1"] = 0L;
            returnValues["DefaultCalibration2"] = 0L;
            returnValues["DefaultCalibration3"] = 16368L;

            return returnValues;
        }

        /// <summary>
        /// Creates a byte[] containing the device calibration payload
        /// </summary>
        /// <param name="sensorID"></param>
        /// <returns>byte[] containing the device calibration payload</returns>
        public static byte[] CalibrateFrame(long sensorID)
        {
            int byteArrayLen = 6;

            byte[] data = new byte[byteArrayLen];
            // Same header layout as the liquid level frames: byte 0, four ID bytes, then byte 5.
            // No reading bytes follow.
            data[0] = 0x74;

            // Only four bytes of the long ID are copied.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);

            data[5] = 0x03;

            return data;
        }

        /// <summary>
        /// Converts any Aware/Not Aware enum into an integer representation
        /// </summary>
        /// <param name="awareState"></param>
        public int AwareLightOrDark(AwareState awareState)
        {
            // Returns the enum's underlying value: 0 for light, 1 for dark.
            return Convert.ToInt32(awareState);
        }


        public static void UpdateSensorHeartBeat(Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartbeat;
            // Keeps the active-state interval no longer than the new report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Use this method to adjust the sensor's heartbeat and
        /// transmission link mode value
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="heartBeat">How long between sensor transmissions (in minutes)</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorGeneralConfig1(Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;

            // Clamped to 0–250. The active-state interval above is stored as given, without being
            // capped to the report interval.
            if (transmitIntervalLink < 0) transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250) transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }
        /// <summary>
        /// Use this method to adjust the sensor's recovery value
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="recovery">How many times sensor must fail to transmit before sensor changes to link mode</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorGeneralConfig2(Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Clamped to 0–10.
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = true;
        }
        /// <summary>
        /// Use this method to adjust the sensor's 
        /// measurementsPerTransmission value
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="measurementsPerTransmission">How many measurements are required to send a transmission</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorProfileConfig1(Sensor sens, int measurementsPerTransmission, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            sens.ProfileConfigDirty = true;
        }
        /// <summary>
        /// Use this method to specify if a sensor should be
        /// in an aware state when the light sensor is light
        /// or when the light sensor is dark
        /// </summary>
        /// <param name="sens"></param>
        /// <param name="awareState">When should the sensor be in an aware state</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        static public void UpdateSensorProfileConfig2(Sensor sens, int awareState, bool sendSensorUpdate)
        {
            // Clamped to 0–2 and stored in Calibration1. Value 2 has no AwareState member.
            if (awareState < 0) awareState = 0;
            if (awareState > 2) awareState = 2;
            sens.Calibration1 = awareState;
            sens.ProfileConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Only queues the action-control command, and no setting is changed.
        /// </summary>
        static public void UpdateSensorCalibration(Sensor sens, bool sendSensorUpdate)
        {
            sens.PendingActionControlCommand = sendSensorUpdate;
        }


        /// <summary>
        /// Allows the editing of all possible values through a single method call.
        /// Only specify values that you wish to change.
        /// </summary>
        /// <param name="sens">Sensor to get the changes</param>
        /// <param name="heartBeat">How long between sensor transmissions (in minutes)</param>
        /// <param name="awareStateHeartBeat">How long between sensor transmissions while in Aware state (in minutes)</param>
        /// <param name="assessmentsPerHeartbeat">How many readings will the sensor take before transmitting. Reading per HeartBeat Interval</param>
        /// <param name="aware">Aware State. 0-Aware when light, 1-Aware when dark, 2-No Light Sensor</param>
        /// <param name="failedTransmissionsBeforeLinkMode">How many times sensor must fail to transmit before sensor changes to link mode</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartbeat, int? aware, int? failedTransmissionsBeforeLinkMode)
        {
            //Getting a default to make sure you always get a valid number for conversions and such
            Dictionary<string, object> dflts = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // As in the other SensorEdit methods, a flag is raised only by a section whose
            // argument is non-null. A flag left false clears the matching sensor dirty flag.
            bool gc1 = false, gc2 = false, pc1 = false, pc2 = false;

            #region Heart Beat

            if (heartBeat != null)
            {
                // Clamped to 0.017–720 minutes.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // With no new aware interval, the stored one is pulled down to the new heart beat.
                // Otherwise the supplied one is capped first.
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

                gc1 = true;
            }

            #endregion

            #region Active State Interval

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                // Heart beat is handled first, so ReportInterval already reflects any new value
                // here.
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

                gc1 = true;
            }

            #endregion

            #region assessmentsPerHeartBeat

            if (assessmentsPerHeartbeat != null)
            {
                // Clamped to 1–250.
                if (assessmentsPerHeartbeat < 1) assessmentsPerHeartbeat = 1;
                if (assessmentsPerHeartbeat > 250) assessmentsPerHeartbeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartbeat ?? 1;

                pc1 = true;
            }

            #endregion

            #region aware

            if (aware != null)
            {
                // Unlike UpdateSensorProfileConfig2, values outside 0–2 are not clamped. They are
                // ignored, leaving Calibration1 and ProfileConfig2Dirty unchanged.
                if (aware == 0)
                {
                    sens.Calibration1 = 0;
                    pc2 = true;
                }
                else if (aware == 1)
                {
                    sens.Calibration1 = 1;
                    pc2 = true;
                }
                else if (aware == 2)
                {
                    sens.Calibration1 = 2;
                    pc2 = true;
                }
            }

            #endregion

            #region failedTransmissionsBeforeLinkMode

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                // Clamped to 0–10.
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;

                gc2 = true;
            }

            #endregion

            sens.GeneralConfigDirty = gc1;
            sens.GeneralConfig2Dirty = gc2;
            sens.ProfileConfigDirty = pc1;
            // Only the aware setting raises pc2.
            sens.ProfileConfig2Dirty = pc2;
        }
    }
}
