using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    // Class used to inherit all component parts for Application
    public class Scale_ControllerBase : _ApplicationBase
    {

        /// <summary>
        /// Unique Application ID from Belvador
        /// </summary>
        public static long BelvadorApplicationID { get { return 115; } }

        /// <summary>
        /// Defines how Sensors using this Application Handle sending data
        /// </summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// DataType 1, Percentage, 2, Kg, 3 Temperature
        /// </summary>
        public int Type { get; set; }
        /// <summary>
        /// Param changed by type
        /// </summary>
        public double Weight { get; set; }
        /// <summary>
        /// Eccentricity
        /// </summary>
        public int Position { get; set; }

        /// <summary>
        /// The data values in the order they are reported from the sensor
        /// </summary>
        public override List<Datum> Data
        {
            // Type is parsed but not reported. Weight is always labelled "Kg".
            get
            {
                return new List<Datum>
                {
                    new Datum("Kg", Weight),
                    new Datum("Position", Position)

                };
            }
        }

        /// <summary>
        /// Used to create instance of Application with the messages recieved from the sensor
        ///  <para><b>rawData[0]</b>   Type</para>
        ///  <para><b>rawData[1 - 2]</b>   Weight</para>
        ///  <para><b>rawData[3]</b>   Position</para>
         /// </summary>
        public static Scale_ControllerBase Create(int state, byte[] rawData)
        {
            // Weight comes from bytes 1-2 as unsigned tenths. Raw 1234 gives 123.4.
            var temp = new Scale_ControllerBase();

            temp.Type = rawData[0];
            temp.Weight = Convert.ToDouble(BitConverter.ToUInt16(rawData, 1) / 10.0);
            temp.Position = (int)rawData[3];

            return temp;
        }

        /// <summary>
        /// Returns the supported default configuration values for this Sensor
        /// </summary>
        /// <param name="version">Version of firmware on sensor</param>
        /// <param name="platform">Platform that sensor is using</param>
        /// <returns>Collection of key value pairs for defaults</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Base defaults are overridden here with boxed longs.
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            ret["DefaultHysteresis"] = 0L;
            ret["DefaultMaximumThreshold"] = 500L;
            ret["DefaultMinimumThreshold"] = 0L;
            ret["DefaultCalibration1"] = 0L;
            ret["DefaultCalibration2"] = 0L;
            ret["DefaultCalibration3"] = 0L;
            ret["DefaultCalibration4"] = 0L;
            return ret;
        }

        #region Scale_Controller 

       
        /// <summary>
        /// Calibration Frame for Temperature only.
        /// </summary>
        /// <param name="sensorID">SensorID of Device being Calibrated</param>
        /// <param name="temp">Temperature of sensor to be calibrated to.</param>
        public static byte[] CalibrationFrameTemperature(long sensorID, double temp)
        {
            // The 8-byte layout is: [0] command, [1-4] the low four bytes of the sensor ID on a
            // little-endian host, [5] subcommand, [6-7] temperature in tenths.
            int MessageSize = 8;
            var data = new byte[MessageSize];

            data[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            data[5] = 0x03;
            // A temperature of 22.5 becomes 225. Convert.ToUInt16 rounds to nearest and throws
            // when temp*10 falls outside 0-65535, so below-zero temperatures are rejected.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(temp*10)), 0, data, 6, 2);
            return data;
        }

        /// <summary>
        /// After changing the millivolt value, use this frame to calibrate
        /// </summary>
        /// <param name="sensorID">Sensor ID to calibrate</param>
        /// <returns>Standard Calibration Data Frame</returns>
        public static byte[] CalibrationFrameZero(long sensorID)
        {
            // This uses the same 18-byte layout as CalibrationFrameSpan, with subcommand 0x04.
            // Bytes 6-7 carry a zero weight.
            int MessageSize = 18;
            var data = new byte[MessageSize];

            data[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            data[5] = 0x04;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, data, 6, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, data, 8, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, data, 10, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, data, 12, 2);

            // These two trailing words differ from the ones in the span frame.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(280)), 0, data, 14, 2); // Temperature (Should remain hardcoded)
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(350)), 0, data, 16, 2); // Current Remains hardcoded (eg not what is actually being sent)
            

            return data;
        }

        /// <summary>
        /// After changing the millivolt value, use this frame to calibrate
        /// </summary>
        /// <param name="sensorID">Sensor ID to calibrate</param>
        /// <param name="span">Weight of load</param>
        /// <returns>Standard Calibration Data Frame</returns>
        public static byte[] CalibrationFrameSpan(long sensorID, double span)
        {
            // This frame has the same layout as the zero frame, but bytes 6-7 carry the span
            // weight.
            int MessageSize = 18;
            var data = new byte[MessageSize];

            data[0] = 0x74;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            data[5] = 0x04;
            // Unlike the temperature frame, the span is not scaled by 10. It is rounded to a whole
            // number, so 12.6 becomes 13, and values outside 0-65535 throw.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(span)), 0, data, 6, 2); // Weight
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, data, 8, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, data, 10, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(5)), 0, data, 12, 2);

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(12000)), 0, data, 14, 2); // Temperature (Should remain hardcoded)
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(32000)), 0, data, 16, 2); // Current
            return data;
        }

        /// <summary>
        /// Edit sensor settings
        /// </summary>
        /// <param name="heartBeat">Heartbeat in Minutes</param>
        /// <param name="awareStateHeartBeat">Active State Heartbeat in Minutes</param>
        /// <param name="minimumThreshold">Minimum Threshold 0-1000</param>
        /// <param name="maximumThreshold">Maximum Threshold 0-1000</param>
        /// <param name="hysteresis">Hysteresis 0-50</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Number of failed messages before entering Link Mode</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? minimumThreshold, int? maximumThreshold,  int? hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            // Heartbeat, aware-state and recovery handling follow the same rules as the CO meter.
            Dictionary<string, object> Defaults = Scale_ControllerBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // General Config Properties
            bool generalDirty = false;
            // General2 Config Proerties
            bool general2Dirty = false;

            // Profile 1 Config Propeterties
            bool profileDirty = false;


            if (heartBeat != null)
            {
                if (heartBeat < 0.017) heartBeat = 0.017; // 1 second minimum

                if (heartBeat > 720) heartBeat = 720;       // 12 hours max

                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalDirty = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017; // 1 second minimum

                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;       // 12 hours max

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalDirty = true;
            }

            // The limit is 0-1000, stored ×10, so at most 10000 in the low 16 bits.
            if (minimumThreshold != null)
            {
                if (minimumThreshold < 0) minimumThreshold = 0;
                if (minimumThreshold > 1000) minimumThreshold = 1000;

                MinimumThreshold(sens, minimumThreshold ?? 0);

                profileDirty = true;
            }
          

            if (maximumThreshold != null)
            {
                if (maximumThreshold < 0) maximumThreshold = 0;
                if (maximumThreshold > 1000) maximumThreshold = 1000;
                // The comparison uses the stored minimum, which the block above has already
                // updated in the same call. With min 200 and a requested max of 150, the stored
                // max is 200.
                if (MinimumThreshold(sens) > maximumThreshold) maximumThreshold = MinimumThreshold(sens);

                MaximumThreshold(sens, maximumThreshold ?? 1000);

                profileDirty = true;
            }

            if (hysteresis != null)
            {
                if (hysteresis < 0) hysteresis = 0;
                // The limit is 0-50, so at most 500 in the low half.
                if (hysteresis > 50) hysteresis = 50;

                Hysteresis(sens, Convert.ToInt32(hysteresis));
                
                profileDirty = true;
                
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                general2Dirty = true;
            }

            // The flags are assigned rather than OR-ed, so untouched groups have their pending
            // flags cleared.
            sens.GeneralConfigDirty = generalDirty;
            sens.GeneralConfig2Dirty = general2Dirty;
            sens.ProfileConfigDirty = profileDirty;
        }

        #endregion

      

        #region Scale Controller Getters/Setters

        /// <summary>
        /// This reads the low 16 bits in tenths. Integer division drops the fraction, so 155 reads
        /// back as 15.
        /// </summary>
        public static int MinimumThreshold(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.MinimumThreshold & 0x0000FFFF);
            return ret / 10;
        }

        public static void MinimumThreshold(ISensor sensor, int value)
        {
            // value×10 must be in 0-65535, because a negative int sets the upper bits through the
            // OR. Convert.ToInt32 throws if the stored value exceeds Int32.MaxValue.
            value = value * 10;
            UInt32 temp = (UInt32)(Convert.ToInt32(sensor.MinimumThreshold) & 0xFFFF0000);
            sensor.MinimumThreshold = (UInt32)((int)temp | value);
        }

        public static int MaximumThreshold(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.MaximumThreshold & 0x0000FFFF);
            return ret / 10;
        }

        public static void MaximumThreshold(ISensor sensor, int value)
        {
            value = value * 10;
            UInt32 temp = (UInt32)(Convert.ToInt32(sensor.MaximumThreshold) & 0xFFFF0000);
            sensor.MaximumThreshold = (UInt32)((int)temp | value);
        }

        public static int Hysteresis(ISensor sensor)
        {
            int ret = Convert.ToInt32(sensor.Hysteresis & 0x0000FFFF);
            return ret / 10;
        }

        public static void Hysteresis(ISensor sensor, int value)
        {
            value = value * 10;
            UInt32 temp = (UInt32)(Convert.ToInt32(sensor.Hysteresis) & 0xFFFF0000);
            sensor.Hysteresis = (UInt32)((int)temp | value);
        }

        #endregion
    }
}
