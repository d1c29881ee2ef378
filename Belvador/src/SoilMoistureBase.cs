/*
 * Decodes an eight-byte soil moisture payload into moisture, temperature and resistance, builds
 * calibration command frames, and maps settings onto packed sensor words in tenths. Create splits
 * the payload, and CalibrateFrame lays out a command byte, the sensor ID, the subcommand, the
 * queue ID and the raw values. SensorEdit clamps each supplied setting, writes it directly or
 * through the moisture accessors, and then sets three dirty flags. In Hysteresis, MinimumThreshold
 * and MaximumThreshold, moisture occupies the low 16 bits and temperature the high 16 bits.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador
{
    public class SoilMoistureBase : _ApplicationBase
    {
        public static Int64 BelvadorApplicationID { get { return 135; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        //soil moisture sensor data
        public double Moisture { get; set; }
        public double Temperature { get; set; }
        public double Resistance { get; set; }

        public override List<Datum> Data { get { return new List<Datum>() { new Datum("Moisture", Moisture), new Datum("Temperature", Temperature), new Datum("Resistance", Resistance) }; } }

        #region "Static Fucntions"

        public static SoilMoistureBase Create(int state, byte[] rawData)
        {
            SoilMoistureBase sensor = new SoilMoistureBase();
            // Bytes 0–1 hold unsigned moisture in tenths, so 453 becomes 45.3.
            sensor.Moisture = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 10;
            // Bytes 2–3 hold signed temperature in tenths, so -25 becomes -2.5.
            sensor.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 2)) / 10;
            // Bytes 4–7 hold unsigned resistance in tenths, so rawData needs at least eight bytes
            // or this read throws.
            sensor.Resistance = Convert.ToDouble(BitConverter.ToUInt32(rawData, 4)) / 10;
            return sensor;
        }

        /// <summary>
        /// Subcommand 3 builds a 17-byte frame that adds temperature and resistance. Any other
        /// subcommand builds an 11-byte frame. Values are written exactly as passed, with no
        /// scaling into tenths here.
        /// </summary>
        public static byte[] CalibrateFrame(Int64 sensorID, double actualValue, double measuredValue, double tempMeasuredValue, int queueID, int subcommand, double resistanceValue)
        {
            if (subcommand == 3)
            {
                int commandLength = 17;
                byte[] calibrateFrame = new byte[commandLength];
                calibrateFrame[0] = 0x74;
                // Only the first four of the eight bytes of the 64-bit ID are copied. These are in
                // machine byte order, so on a little-endian machine they are its low 32 bits.
                Array.Copy(BitConverter.GetBytes(sensorID), 0, calibrateFrame, 1, 4);
                calibrateFrame[5] = (byte)subcommand;
                calibrateFrame[6] = (byte)queueID;
                // Convert.ToInt16 rounds to the nearest integer, with halves going to even, and
                // throws OverflowException outside -32768..32767.
                Array.Copy((BitConverter.GetBytes(Convert.ToInt16(measuredValue))), 0, calibrateFrame, 7, 2);
                Array.Copy((BitConverter.GetBytes(Convert.ToInt16(actualValue))), 0, calibrateFrame, 9, 2);
                Array.Copy((BitConverter.GetBytes(Convert.ToInt16(tempMeasuredValue))), 0, calibrateFrame, 11, 2);
                // Bytes 13–16 hold the resistance as UInt32. Negative or oversized values make
                // Convert.ToUInt32 throw.
                Array.Copy((BitConverter.GetBytes(Convert.ToUInt32(resistanceValue))), 0, calibrateFrame, 13, 4);

                return calibrateFrame;
            }
            else
            {
                // The same first nine fields as the subcommand-3 frame, ending with the actual
                // value at bytes 9–10.
                int commandLength = 11;
                byte[] calibrateFrame = new byte[commandLength];
                calibrateFrame[0] = 0x74;
                Array.Copy(BitConverter.GetBytes(sensorID), 0, calibrateFrame, 1, 4);
                calibrateFrame[5] = (byte)subcommand;
                calibrateFrame[6] = (byte)queueID;
                Array.Copy((BitConverter.GetBytes(Convert.ToInt16(measuredValue))), 0, calibrateFrame, 7, 2);
                Array.Copy((BitConverter.GetBytes(Convert.ToInt16(actualValue))), 0, calibrateFrame, 9, 2);

                return calibrateFrame;
            }
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // These packed words replace the shared defaults for this sensor type, and keys not
            // set here come from the base class.
            Dictionary<string, object> parms = _ApplicationBase.GetDefaults(version, platform);

            parms["DefaultHysteresis"] = 0L;
            parms["DefaultMaximumThreshold"] = 81922400L;
            parms["DefaultMinimumThreshold"] = 4268752896L;
            parms["DefaultCalibration1"] = 100000L;
            parms["DefaultCalibration2"] = 100000L;
            parms["DefaultCalibration3"] = 0L;
            parms["DefaultCalibration4"] = 0L;

            return parms;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumMoistureThreshold, double? maximumMoistureThreshold, double? moistureAwareBuffer, int? failedTransmissionsBeforeLinkMode)
        {
            // FirmwareVersion must parse as a Version, and the defaults only serve the
            // measurements-per-transmission fallback.
            Dictionary<string, object> parms = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Unlike the PIR humidity sensor, there is no second profile block, so three flags are
            // enough.
            bool genDirty = false;
            bool gen2Dirty = false;
            bool profileDirty = false;

            if (heartBeat != null)
            {
                // Heartbeat is kept to 0.017..720, and the aware heartbeat, whether requested or
                // current, is lowered so it never exceeds it.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                    if (heartBeat > 720)
                        heartBeat = 720;
                        if (awareStateHeartBeat != null)
        {
                        if (heartBeat<awareStateHeartBeat)
                            awareStateHeartBeat = heartBeat;
                    }
                        else
                        {
                            if (heartBeat < sens.ActiveStateInterval)
                                sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
                        }
                        sens.ReportInterval = heartBeat ?? DefaultReportInterval;
                        genDirty = true;
                    }

                    // Runs after the heartbeat block. When no new heartbeat is given, the aware
                    // heartbeat is capped by the sensor's existing ReportInterval.
                    if (awareStateHeartBeat != null)
                    {
                        if (awareStateHeartBeat < 0.017)
                            awareStateHeartBeat = 0.017;
                        if (awareStateHeartBeat > 720)
                            awareStateHeartBeat = 720;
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
                        sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
                        genDirty = true;
                    }

                    if (assessmentsPerHeartBeat != null)
                    {
                        // Measurements per heartbeat are kept to 1..250.
                        if (assessmentsPerHeartBeat < 1)
                            assessmentsPerHeartBeat = 1;
                            if (assessmentsPerHeartBeat > 250)
                                assessmentsPerHeartBeat = 250;
                                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(parms["DefaultMeasurementsPerTransmission"]);
                                profileDirty = true;
                    }

                    if (minimumMoistureThreshold != null)
                    {
                        // The moisture minimum is clamped to 0..240, which is at most 2400 in
                        // tenths, and stored unsigned in the low half of MinimumThreshold.
                        if (minimumMoistureThreshold < 0)
                            minimumMoistureThreshold = 0;
                            if (minimumMoistureThreshold > 240)
                                minimumMoistureThreshold = 240;
                                SetMoistureThreshMin(sens, minimumMoistureThreshold ?? 0);
                                profileDirty = true;
                    }

                    if (maximumMoistureThreshold != null)
                    {
                        // The stored minimum is read after the minimum block above. A maximum of
                        // 30 requested with a new minimum of 40 is therefore raised to 40.
                        double min = GetMoistureThreshMin(sens);
                        if (maximumMoistureThreshold < 0)
                            maximumMoistureThreshold = 0;
                        if (maximumMoistureThreshold > 240)
                            maximumMoistureThreshold = 240;
                        if (maximumMoistureThreshold < min)
                            maximumMoistureThreshold = min;
                        SetMoistureThreshMax(sens, maximumMoistureThreshold ?? 240);
                        profileDirty = true;
                    }

                    if (moistureAwareBuffer != null)
                    {
                        // The moisture buffer is clamped to 0..10 and stored in tenths, so 2.5
                        // becomes 25.
                        if (moistureAwareBuffer < 0)
                            moistureAwareBuffer = 0;
                        if (moistureAwareBuffer > 10)
                            moistureAwareBuffer = 10;
                        SetMoistureAwareBuffer(sens, moistureAwareBuffer ?? 0);
                        profileDirty = true;
                    }

                    if (failedTransmissionsBeforeLinkMode != null)
                    {
                        if (failedTransmissionsBeforeLinkMode < 0)
                            failedTransmissionsBeforeLinkMode = 0;
                        if (failedTransmissionsBeforeLinkMode > 10)
                            failedTransmissionsBeforeLinkMode = 10;
                        sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                        gen2Dirty = true;
                    }

                    // The flags are assigned, not OR-ed, so any block not changed by this call is
                    // marked clean.
                    sens.GeneralConfigDirty = genDirty;
                    sens.GeneralConfig2Dirty = gen2Dirty;
                    sens.ProfileConfigDirty = profileDirty;
                }

                public static double GetMoistureAwareBuffer(BaseApplication.ISensor sens)
                {
                    // The low 16 bits of Hysteresis divided by 10, so 25 reads back as 2.5.
                    int buffVal = Convert.ToInt32(sens.Hysteresis & 0x0000FFFF);

                    return (double)buffVal / 10.0;
                }

                public static void SetMoistureAwareBuffer(BaseApplication.ISensor sens, double value)
                {
                    value = value * 10;

                    // Keeps the temperature buffer in the high half and replaces the low half,
                    // masked to 16 bits.
                    int newhyst = Convert.ToInt32(sens.Hysteresis & 0xFFFF0000);
                    sens.Hysteresis = newhyst | ((int)value & 0x0000FFFF);
                }

                public static double GetTemperatureAwareBuffer(BaseApplication.ISensor sens)
                {
                    // The high half is read unsigned, then divided by 10.
                    int buffVal = Convert.ToInt32((sens.Hysteresis & 0xFFFF0000) >> 16);

                    return (double)buffVal / 10.0;
                }

                public static void SetTemperatureAwareBuffer(BaseApplication.ISensor sens, double value)
                {
                    value = value * 10;

                    // Keeps the moisture buffer in the low half and shifts the scaled temperature
                    // buffer into the high half.
                    UInt32 newhyst = (Convert.ToUInt32(sens.Hysteresis) & 0x0000FFFF);
                    sens.Hysteresis = newhyst | (((UInt32)value & 0x0000FFFF) << 16);
                }

                public static double GetMoistureThreshMax(BaseApplication.ISensor sens)
                {
                    // The low 16 bits are the moisture maximum in tenths, so 2400 becomes 240.0.
                    int buffVal = Convert.ToInt32(sens.MaximumThreshold & 0x0000FFFF);

                    return (double)buffVal / 10.0;
                }

                public static void SetMoistureThreshMax(BaseApplication.ISensor sens, double value)
                {
                    value = value * 10;

                    // Keeps the temperature maximum in the high half and writes the moisture
                    // maximum, masked to 16 bits, into the low half.
                    int newhyst = Convert.ToInt32(sens.MaximumThreshold & 0xFFFF0000);
                    sens.MaximumThreshold = newhyst | ((int)value & 0x0000FFFF);
                }

                public static double GetTemperatureThreshMax(BaseApplication.ISensor sens)
                {
                    // The high half is read unsigned, so a stored 350 becomes 35.0.
                    int buffVal = Convert.ToInt32((sens.MaximumThreshold & 0xFFFF0000) >> 16);

                    return (double)buffVal / 10.0;
                }

                public static void SetTemperatureThreshMax(BaseApplication.ISensor sens, double value)
                {
                    value = value * 10;

                    // Keeps the moisture maximum in the low half and replaces the high half.
                    UInt32 newthresh = (Convert.ToUInt32(sens.MaximumThreshold) & 0x0000FFFF);
                    sens.MaximumThreshold = newthresh | (((UInt32)value & 0x0000FFFF) << 16);
                }

                public static double GetMoistureThreshMin(BaseApplication.ISensor sens)
                {
                    // The low half of MinimumThreshold divided by 10. SensorEdit relies on this to
                    // keep the maximum at or above the minimum.
                    int buffVal = Convert.ToInt32(sens.MinimumThreshold & 0x0000FFFF);

                    return (double)buffVal / 10.0;
                }

                public static void SetMoistureThreshMin(BaseApplication.ISensor sens, double value)
                {
                    value = value * 10;

                    // Keeps the temperature minimum in the high half, and the (UInt32) cast
                    // truncates fractions of a tenth.
                    UInt32 newhyst = Convert.ToUInt32(sens.MinimumThreshold & 0xFFFF0000);
                    sens.MinimumThreshold = newhyst | ((UInt32)value & 0x0000FFFF);
                }

                public static double GetTemperatureThreshMin(BaseApplication.ISensor sens)
                {
                    // The (Int16) cast restores the sign. For example, -5 stored as 0xFFCE in the
                    // high half reads back as -50 and then -5.0.
                    int buffVal = (Int16)Convert.ToUInt32((sens.MinimumThreshold & 0xFFFF0000) >> 16);

                    return (double)buffVal / 10.0;
                }

                public static void SetTemperatureThreshMin(BaseApplication.ISensor sens, double value)
                {
                    value = value * 10;

                    UInt32 newthresh = (Convert.ToUInt32(sens.MinimumThreshold) & 0x0000FFFF);
                    // A negative temperature stores its two's-complement low 16 bits, as the value
                    // is cast to Int32 before UInt32.
                    sens.MinimumThreshold = newthresh | (((UInt32)(Int32)value & 0x0000FFFF) << 16);
                }

                #endregion
            }
        }
