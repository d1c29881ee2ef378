using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Belvador {

    /// <summary>
    /// Application definition for the four-input contact sensor. Each reading carries one contact
    /// state per input, and the per-input settings are packed into the Calibration fields.
    /// </summary>
    public class QuadContactBase : _ApplicationBase {

        #region Properties

        /// <summary>
        /// Gets the application ID.
        /// </summary>
        public static long BelvadorApplicationID { get { return 127; } }
        /// <summary>
        /// Gets the Application's Profile Type;
        /// </summary>
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Gets or sets Input 1 contact state.
        /// </summary>
        public Boolean Contact1 { get; set; }
        /// <summary>
        /// Gets or sets Input 2 contact state.
        /// </summary>
        public Boolean Contact2 { get; set; }
        /// <summary>
        /// Gets or sets Input 3 contact state.
        /// </summary>
        public Boolean Contact3 { get; set; }
        /// <summary>
        /// Gets or sets Input 4 contact state.
        /// </summary>
        public Boolean Contact4 { get; set; }

        /// <summary>
        /// Gets the data stored in this object.
        /// </summary>
        public override List<Datum> Data {
            get {
                // A new list is built on each read. Entries are always in input order 1 to 4.
                return new List<Datum> {
                    new Datum("Contact1", Contact1),
                    new Datum("Contact2", Contact2),
                    new Datum("Contact3", Contact3),
                    new Datum("Contact4", Contact4)
                };
            }
        }

        #endregion

        #region Static Methods

        /// <summary>
        /// Static method to create 
        /// </summary>
        /// <param name="state">Packet state for sensor.</param>
        /// <param name="rawData">Raw data for contact sensor.</param>
        /// <returns>QuadContactBase object created from raw data.</returns>
        public static QuadContactBase Create(int state, Byte[] rawData) {
            // rawData must hold at least four bytes, one per input in order. Any nonzero byte
            // reads as a closed contact (true).
            QuadContactBase qcb = new QuadContactBase();
            qcb.Contact1 = Convert.ToBoolean(rawData[0]);
            qcb.Contact2 = Convert.ToBoolean(rawData[1]);
            qcb.Contact3 = Convert.ToBoolean(rawData[2]);
            qcb.Contact4 = Convert.ToBoolean(rawData[3]);
            return qcb;
        }

        /// <summary>
        /// Static method to create calibration command to send to the sensor.
        /// </summary>
        /// <param name="sensorID">ID of sensor.</param>
        /// <returns>Byte array containing command.</returns>
        public static Byte[] getCalibrationValue(Int64 sensorID) {
            // The frame is 8 bytes. Byte 0 is 0x74, bytes 1-4 are the low four bytes of sensorID,
            // byte 5 is 0x03, and bytes 6-7 stay zero.
            Int32 length = 8;

            Byte[] array = new Byte[length];

            array[0] = 0x74;
            // BitConverter uses machine byte order, so on little-endian hosts ID 0x01020304
            // becomes 04 03 02 01. The upper four bytes of the ID are dropped.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, array, 1, 4);
            array[5] = 0x03;
            return array;
        }

        /// <summary>
        /// Simple abstraction to update specific settings on this sensor's object
        /// </summary>
        /// <param name="sens">Sensor object to edit; will be used to generate OrderedList</param>
        /// <param name="heartBeat">Heartbeat in minutes - will set DirtyGeneralConfig to true automatically</param>
        /// <param name="awareStateHeartBeat">Heartbeat in minutes while in active state - will set DirtyGeneralConfig to true automatically</param>
        /// <param name="enterAwareStateWhenLoopIs">Which state will trigger this sensor into active mode</param>
        /// <param name="timeToReArm">Time in seconds that the sensor will stay in active mode</param>
        public static void ISensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? enterAwareStateWhenLoopIs, int? timeToReArm, int? failedTransmissionsBeforeLinkMode) {
            // FirmwareVersion must parse as a Version, otherwise this throws before any field is
            // changed.
            Dictionary<string, Object> def = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Every flag starts false and all four are written at the end. Groups this call
            // doesn't touch are therefore cleared, not left as they were.
            bool DirtyGeneralConfig = false;
            bool DirtyGeneralConfig2 = false;
            bool DirtyProfileConfig = false;
            bool DirtyProfileConfig2 = false;

            if (heartBeat != null) {
                // The heartbeat is in minutes. 0.017 minutes is about one second and 720 minutes
                // is twelve hours.
                if (heartBeat < 0.017) // 1 second minimum
                    heartBeat = 0.017;
                if (heartBeat > 12 * 60) // 12 hour maximum
                    heartBeat = 12 * 60;
                // The active interval may never exceed the report interval. If both are given, the
                // requested active value is capped now. Otherwise the sensor's current active
                // interval is lowered to the new heartbeat.
                if (awareStateHeartBeat != null) {
                    if (heartBeat < awareStateHeartBeat) // If both are set the aware heart beat must be smaller than or equal to heart beat
                        awareStateHeartBeat = heartBeat;
                }
                else {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                DirtyGeneralConfig = true;
            }

            // This runs after the heartbeat block, so heartBeat here is already clamped. Example:
            // heartBeat 10 and aware 30 store an active interval of 10.
            if (awareStateHeartBeat != null) {
                if (awareStateHeartBeat < 0.017) // 1 second minimum
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 12 * 60) // 12 hour maximum
                    awareStateHeartBeat = 12 * 60;
                // A new heartbeat caps against the requested value. Without one, the cap is the
                // report interval already on the sensor.
                if (heartBeat != null) {
                    if (heartBeat < awareStateHeartBeat) // If both are set the aware heart beat must be smaller than or equal to heart beat
                        awareStateHeartBeat = heartBeat;
                }
                else {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                DirtyGeneralConfig = true;
            }

            // Only 0, 1 and 2 are accepted. Any other value is ignored and marks nothing dirty.
            if (enterAwareStateWhenLoopIs != null && (enterAwareStateWhenLoopIs >= 0 && enterAwareStateWhenLoopIs < 3)) {
                // The same detection type goes to all four inputs, each in its own byte of
                // Calibration1.
                SetEventDetectionTypeInput1(sens, enterAwareStateWhenLoopIs ?? 0);
                SetEventDetectionTypeInput2(sens, enterAwareStateWhenLoopIs ?? 0);
                SetEventDetectionTypeInput3(sens, enterAwareStateWhenLoopIs ?? 0);
                SetEventDetectionTypeInput4(sens, enterAwareStateWhenLoopIs ?? 0);
                DirtyProfileConfig2 = true;
            }

            if (timeToReArm != null) {
                // The re-arm time is in seconds, kept to 1..600, and stored in Calibration4.
                if (timeToReArm < 1) //1 second minimum
                    timeToReArm = 1;
                if (timeToReArm > 600) //10 Minute maximum
                    timeToReArm = 600;

                sens.Calibration4 = timeToReArm ?? 1;
                DirtyProfileConfig2 = true;
            }

            if (failedTransmissionsBeforeLinkMode != null) {
                // Kept to 0..10 failed transmissions.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;//Failed transmissions before searching for new parent
                DirtyGeneralConfig2 = true;
            }

            // These assignments replace the previous flags. A call with every argument null clears
            // all four.
            sens.GeneralConfigDirty = DirtyGeneralConfig;
            sens.GeneralConfig2Dirty = DirtyGeneralConfig2;
            sens.ProfileConfigDirty = DirtyProfileConfig;
            sens.ProfileConfig2Dirty = DirtyProfileConfig2;
        }

        /// <summary>
        /// Sets the event detection type for input one.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionTypeInput1(BaseApplication.ISensor sensor, Int32 value) {
            // Input 1 uses bits 0-7 of Calibration1, and the other three bytes are preserved.
            // Example: 0x11223344 with value 2 gives 0x11223302.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration1) & 0xFFFFFF00;
            sensor.Calibration1 = mask | (UInt32)(value & 0xFF);
        }

        /// <summary>
        /// Gets the Event detection type for Input 1
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionTypeInput1(BaseApplication.ISensor sensor) {
            // Returns only bits 0-7 of Calibration1.
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration1 & 0x000000FF));
        }

        /// <summary>
        /// Sets the event detection type for input two.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionTypeInput2(BaseApplication.ISensor sensor, Int32 value) {
            // Input 2 uses bits 8-15. Only the low 8 bits of value are kept.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration1) & 0xFFFF00FF;
            sensor.Calibration1 = mask | (UInt32)((value & 0xFF) << 8);
        }

        /// <summary>
        /// Gets the Event detection type for Input 2
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionTypeInput2(BaseApplication.ISensor sensor) {
            // Bits 8-15 shifted down to 0..255.
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration1 & 0x0000FF00) >> 8);
        }

        /// <summary>
        /// Sets the event detection type for input three.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionTypeInput3(BaseApplication.ISensor sensor, Int32 value) {
            // Input 3 uses bits 16-23.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration1) & 0xFF00FFFF;
            sensor.Calibration1 = mask | (UInt32)((value & 0xFF) << 16);
        }

        /// <summary>
        /// Gets the Event detection type for Input 3
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionTypeInput3(BaseApplication.ISensor sensor) {
            // Bits 16-23 shifted down to 0..255.
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration1 & 0x00FF0000) >> 16);
        }

        /// <summary>
        /// Sets the event detection type for input four.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionTypeInput4(BaseApplication.ISensor sensor, Int32 value) {
            // Input 4 uses bits 24-31, and the lower three bytes are kept.
            UInt32 mask = (UInt32)(Convert.ToInt32(sensor.Calibration1) & 0x00FFFFFF);
            sensor.Calibration1 = mask | (UInt32)((value & 0xFF) << 24);
        }

        /// <summary>
        /// Gets the Event detection type for Input 4
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GeEventDetectionTypeInput4(BaseApplication.ISensor sensor) {
            // Bits 24-31 shifted down to 0..255.
            return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration1 & 0xFF000000) >> 24);
        }

        /// <summary>
        /// Sets the event detection period for input one.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionPeriodInput1(BaseApplication.ISensor sensor, Int32 value) {
            // Input 1's period is the low 16 bits of Calibration2 and input 2's is the high 16.
            // value is ORed in unmasked, so it must fit 0..65535 to leave input 2's half
            // unchanged.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration2 & 0xFFFF0000);
            sensor.Calibration2 = mask | (UInt32)(value);
        }

        /// <summary>
        /// Gets the Event detection Period for Input 1
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionPeriodInput1(BaseApplication.ISensor sensor) {
            return Convert.ToInt32(sensor.Calibration2 & 0x0000FFFF);
        }

        /// <summary>
        /// Sets the event detection period for input two.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionPeriodInput2(BaseApplication.ISensor sensor, Int32 value) {
            // Input 2's period goes in bits 16-31. Input 1's low half is preserved.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration2) & 0x0000FFFF;
            sensor.Calibration2 = mask | (UInt32)((value) << 16);
        }

        /// <summary>
        /// Gets the Event detection Period for Input 2
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionPeriodInput2(BaseApplication.ISensor sensor) {
            return Convert.ToInt32((sensor.Calibration2 & 0xFFFF0000) >> 16);
        }

        /// <summary>
        /// Sets the event detection period for input three.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionPeriodInput3(BaseApplication.ISensor sensor, Int32 value) {
            // Calibration3 uses the same split: input 3 in the low 16 bits, input 4 in the high 16
            // bits.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration3 & 0xFFFF0000);
            sensor.Calibration3 = mask | (UInt32)(value);
        }

        /// <summary>
        /// Gets the Event detection Period for Input 3
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionPeriodInput3(BaseApplication.ISensor sensor) {
            return Convert.ToInt32(sensor.Calibration3 & 0x0000FFFF);
        }

        /// <summary>
        /// Sets the event detection period for input four.
        /// </summary>
        /// <param name="sensor">Sensor to modify.</param>
        /// <param name="value">Value to set.</param>
        public static void SetEventDetectionPeriodInput4(BaseApplication.ISensor sensor, Int32 value) {
            // Input 4's period goes in bits 16-31 of Calibration3.
            UInt32 mask = Convert.ToUInt32(sensor.Calibration3) & 0x0000FFFF;
            sensor.Calibration3 = mask | (UInt32)((value) << 16);
        }

        /// <summary>
        /// Gets the Event detection Period for Input 4
        /// </summary>
        /// <param name="sensor">The sensor to use.</param>
        /// <returns>The event detection type.</returns>
        public static Int32 GetEventDetectionPeriodInput4(BaseApplication.ISensor sensor) {
            return Convert.ToInt32((sensor.Calibration3 & 0xFFFF0000) >> 16);
        }

        /// <summary>
        ///  Generates a IDToSensorMap using a Method object in the SensorType
        /// </summary>
        /// <param name="version">Firmware version to get defaults for</param>
        /// <returns>Resulting IDToSensorMap</returns>
        public static Dictionary<string, Object> GetDefaults(Version version, string platform) {
            // The base defaults are taken first and only these keys are overridden.
            Dictionary<string, Object> IDToSensorMap = _ApplicationBase.GetDefaults(version, platform);

            // 4294967295 is UInt32.MaxValue, with all 32 bits set.
            IDToSensorMap["DefaultHysteresis"] = (Object)4294967295L;
            IDToSensorMap["DefaultMinimumThreshold"] = (Object)4294967295L;
            IDToSensorMap["DefaultMaximumThreshold"] = (Object)4294967295L;
            // Zero gives detection type 0 for all four inputs.
            IDToSensorMap["DefaultCalibration1"] = ((Object)0L);
            // 13107400 is 0x00C800C8, which is a period of 200 in both 16-bit halves.
            IDToSensorMap["DefaultCalibration2"] = ((Object)13107400L);
            IDToSensorMap["DefaultCalibration3"] = ((Object)13107400L);
            // A re-arm time of 1 second, the lowest value ISensorEdit allows.
            IDToSensorMap["DefaultCalibration4"] = ((Object)1L);

            return (IDToSensorMap);
        }

        #endregion

    }

}
