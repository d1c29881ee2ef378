/*
 * Decodes pressure readings and edits a pressure sensor's thresholds, timing and calibration.
 * Create turns two payload bytes into a pressure, GetDefaults gives per-platform calibration
 * defaults, and getCalibrationValue builds an 8-byte calibration request frame. The Update methods
 * and SensorEdit clamp their inputs, store pressures as whole tenths (45.2 is kept as 452), and
 * set dirty flags for the config groups they change. UpdateSensorCalibration chooses between two
 * calibration formulas by firmware version.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class PressureNPSIBase : _ApplicationBase
    {
        public static long BelvadorApplicationID => 83; public static eApplicationProfileType ProfileType => eApplicationProfileType.Interval; public double Pressure { get; set; }
        public override List<Datum> Data => new List<Datum> { 
			new Datum("Pressure", this.Pressure)
		};


        /// <summary>
        /// Reads an unsigned 16-bit count of tenths in host byte order. Bytes 88 13 give 5000 →
        /// 500.0, so the range is 0..6553.5. rawData must hold at least two bytes, and state is not
        /// used.
        /// </summary>
        public static PressureNPSIBase Create(int state, byte[] rawData)
        {
            PressureNPSIBase frame = new PressureNPSIBase();
            frame.Pressure = System.Convert.ToDouble(System.BitConverter.ToUInt16(rawData, 0)) / 10.0;
            return frame;
        }

        public static System.Collections.Generic.Dictionary<string, object> GetDefaults(System.Version version, string platform)
        {
            System.Collections.Generic.Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);
            ret["DefaultHysteresis"] = 0L;
            ret["DefaultMinimumThreshold"] = 0L;
            ret["DefaultMaximumThreshold"] = 500L; // 50 PSI max
            ret["DefaultCalibration1"] = 500L; //50 PSI default
            ret["DefaultCalibration2"] = 4500L; //450 PSI default
            ret["DefaultCalibration4"] = 500L; //50 PSI max selectable in threshold
            // GEN2 is matched case-insensitively by substring; a null platform throws.
            if (platform.ToUpper().Contains("GEN2"))
            {
                ret["DefaultCalibration3"] = 197608L; //Full value used for uncalibrated max value
            } else
            {
                ret["DefaultCalibration3"] = 1000L; //"Full" value used for uncalibrated max value
            }
            return ret;
        }

        /// <summary>
        /// Uses the same frame layout as the pulse application's request: type 0x74 at byte 0 and
        /// four bytes of sensorID at bytes 1..4. A zero value leaves byte 5 at 3 with no payload.
        /// Any other value sets byte 5 to 4 and writes the value into bytes 6..7 in host byte
        /// order.
        /// </summary>
        public static byte[] getCalibrationValue(long sensorID, double psi)
        {
            // psi is rounded to nearest, with halves to even, and is not scaled by ten, so 45.0
            // puts bytes 2D 00 at 6..7. Values outside the UInt16 range after rounding throw
            // OverflowException.
            System.UInt16 value = System.Convert.ToUInt16(psi);
            const byte payloadLength = 4;
            int msgLength = 8;
            byte[] msg = new byte[msgLength];
            const byte msgType = 0x74;
            msg[0] = msgType;
            System.Array.Copy(System.BitConverter.GetBytes(sensorID), 0, msg, 1, 4);
            msg[5] = value == 0 ? (byte)3 : payloadLength;
            if (value != 0)
                System.Array.Copy(System.BitConverter.GetBytes(value), 0, msg, 6, 2);
            return msg;
        }

        /// <summary>
        /// Used to edit a sensor's general config to the specified heartBeat.
        /// </summary>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            // Keeps ActiveStateInterval from exceeding the new ReportInterval. The dirty flag is
            // assigned, so passing false clears it.
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to edit a sensor's general config to the specified values.
        /// </summary>
        [System.Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateInterval;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // The link value is clamped into 0..250.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;
            sens.TransmitIntervalLink = transmitIntervalLink;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to edit a sensor's general config2 to the specified values.
        /// </summary>
        [System.Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            
            // Recovery is clamped into 0..10.
            if (recovery < 0)
                recovery = 0;
            if (recovery > 10)
                recovery = 10;
            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to edit a sensor's profile config to the specified values.
        /// </summary>
        [System.Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;

            // Convert from PSI to sensor unit
            if (hysteresis < 0)
                hysteresis = 0;
            if (hysteresis > 5)
                hysteresis = 5;
            // The (long) cast truncates, so 2.35 PSI → 23.5 → 23 tenths.
            sens.Hysteresis = (long)(hysteresis * 10);
            // Both thresholds are kept within 0..Calibration4 tenths. With the default
            // Calibration4 of 500, a maximum of 60 PSI becomes 600 and is cut back to 500.
            sens.MinimumThreshold = (long)(minimumThreshold * 10);
            if (sens.MinimumThreshold < 0)
                sens.MinimumThreshold = 0;
            // The bound compares against Calibration4 and clamps to Calibration4 itself.
            if (sens.MinimumThreshold > sens.Calibration4)
                sens.MinimumThreshold = sens.Calibration4;
            sens.MaximumThreshold = (long)(maximumThreshold * 10);
            if (sens.MaximumThreshold < 0)
                sens.MaximumThreshold = 0;
            if (sens.MaximumThreshold > sens.Calibration4)
                sens.MaximumThreshold = sens.Calibration4;
            // A minimum above the maximum raises the maximum to match, so a minimum of 40 PSI with
            // a maximum of 30 PSI leaves both at 400.
            if (sens.MinimumThreshold > sens.MaximumThreshold)
                sens.MaximumThreshold = sens.MinimumThreshold;

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Converts the reference readings to tenths, then takes one of two paths. On older
        /// firmware it rescales the stored span; on newer firmware it stores the actual reading as
        /// a flagged value. Only PendingActionControlCommand follows sendSensorUpdate.
        /// </summary>
        public static void UpdateSensorCalibration(BaseApplication.Sensor sensor, double actualPSI, double observedPSI, bool sendSensorUpdate)
        {
            double actualPSIUnit = actualPSI;
            double observedPSIUnit = observedPSI;
            // A zero actual reading sets Calibration1 to 32768 and skips the scaling, so
            // observedPSIUnit stays in plain PSI.
            if (actualPSIUnit == 0.0)
            {
                sensor.Calibration1 = 32768; //2^15
            }
            else
            {
                actualPSIUnit /= (1);
                // Readings become whole tenths: 45.04 → 450.4 → 450. Math.Round rounds halves to
                // even.
                actualPSIUnit *= 10;
                actualPSIUnit = System.Math.Round(actualPSIUnit);

                observedPSIUnit /= (1);
                observedPSIUnit *= 10;
                observedPSIUnit = System.Math.Round(observedPSIUnit);

            }
            if (new System.Version(sensor.FirmwareVersion) <= new System.Version("2.4.0.6"))
            {
                // old calibration math, phased out with a maximum caused by a UInt16 overflow
                long newCalibration2 = (long)((sensor.Calibration2 - sensor.Calibration1) * (observedPSIUnit / actualPSIUnit)) + sensor.Calibration1;
                // A zero actual reading gives no ratio, so the span is kept.
                if (actualPSIUnit != 0.0)
                    sensor.Calibration2 = newCalibration2;
                // The span Calibration2 − Calibration1 is scaled by observed/actual and re-offset.
                // With 500 and 4500, observed 440 and actual 450: 4000 × 0.9778 = 3911, plus 500
                // gives 4411. Only profile config 2 is marked.
                sensor.ProfileConfigDirty = false;
                sensor.ProfileConfig2Dirty = true;
            }
            else
            {
                // updated calibration math
                sensor.Calibration2 = ((System.Convert.ToUInt16(actualPSIUnit) | 0x8000));
                // Calibration2 holds the actual reading in tenths with bit 15 set, so 45.0 PSI →
                // 450 | 0x8000 = 33218, and a zero actual gives 32768. Negative or over-range
                // readings throw OverflowException. Neither profile flag is set.
                sensor.ProfileConfigDirty = false;
                sensor.ProfileConfig2Dirty = false;
            }

            

            sensor.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Follows the same interval clamping order as the temperature SensorEdit. Here, though,
        /// thresholds are in PSI capped at maxTransducerValue, and measurement, threshold and
        /// buffer edits mark profile config.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, int maxTransducerValue, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? awareStateBuffer, int? stabilizationDelay, int? failedTransmissionsBeforeLinkMode)
        {
            // A malformed FirmwareVersion throws here, before any sensor field is changed.
            System.Collections.Generic.Dictionary<string, object> defaultValues = PressureNPSIBase.GetDefaults(new System.Version(sens.FirmwareVersion), sens.GenerationType);
            bool generalConfigDirty = false, generalConfig2Dirty = false, profileConfigDirty = false, profileConfig2Dirty = false;

            

            // heartBeat is handled first, and both intervals are limited to 0.017..720, so the
            // aware value below is compared with the clamped heartbeat.
            if (heartBeat != null)
            {
                if (heartBeat < .017)
                {
                    heartBeat = .017;
                }
                else if (heartBeat > 720)
                {
                    heartBeat = 720;
                }

                // If both are given, the aware value is capped at the heartbeat. If only the
                // heartbeat is given, the stored ActiveStateInterval is lowered to it.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (heartBeat < sens.ActiveStateInterval)
                {
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;

                }

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                generalConfigDirty = true;
                
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < .017)
                {
                    awareStateHeartBeat = .017;
                }
                else if (awareStateHeartBeat > 720)
                {
                    awareStateHeartBeat = 720;
                }

                // Without a new heartbeat, the stored ReportInterval caps the aware value.
                if (heartBeat != null)
                {
                    if (awareStateHeartBeat > heartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }

                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                generalConfigDirty = true;
                
            }

            if (assessmentsPerHeartBeat != null)
            {
                if (assessmentsPerHeartBeat < 1)
                {
                    assessmentsPerHeartBeat = 1;
                }
                else if (assessmentsPerHeartBeat > 250)
                {
                    assessmentsPerHeartBeat = 250;
                }

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? System.Convert.ToInt32(defaultValues["DefaultMeasurementsPerTransmission"]);
                // Unlike the temperature edit, the measurement count marks profile config.
                profileConfigDirty = true;
                
            }

            // Thresholds are clamped in PSI before scaling. With maxTransducerValue 50, 72.5
            // becomes 50 and is stored as 500; Convert.ToInt64 rounds halves to even.
            if (minimumThreshold != null)
            {
                if (minimumThreshold < 0)
                {
                    minimumThreshold = 0;
                }
                else if (minimumThreshold > maxTransducerValue)
                {
                    minimumThreshold = maxTransducerValue;
                }

                long newMin = System.Convert.ToInt64((minimumThreshold * 10));
                sens.MinimumThreshold = newMin;

                profileConfigDirty = true;
                
            }

            if (maximumThreshold != null)
            {
                if (maximumThreshold < 0)
                {
                    maximumThreshold = 0;
                }
                else if (maximumThreshold > maxTransducerValue)
                {
                    maximumThreshold = maxTransducerValue;
                }

                long newMax = System.Convert.ToInt64((maximumThreshold * 10));
                sens.MaximumThreshold = newMax;
                // The minimum is handled first, so a maximum below it is raised to the minimum,
                // whether that was just set or already stored.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                {
                    sens.MaximumThreshold = sens.MinimumThreshold;
                } 

                profileConfigDirty = true;
                
            }

            // The buffer is clamped into 0..5 PSI and stored as Hysteresis in tenths, so 1.5
            // becomes 15.
            if (awareStateBuffer != null)
            {
                if (awareStateBuffer < 0)
                {
                    awareStateBuffer = 0;
                }
                else if (awareStateBuffer > 5)
                {
                    awareStateBuffer = 5;
                }

                long newBuffer = System.Convert.ToInt64(awareStateBuffer * 10);
                sens.Hysteresis = newBuffer;
                
                profileConfigDirty = true;
                
            }

            // Calibration3 takes the delay directly, with no scaling, clamped into 0..60000: 70000
            // becomes 60000 and −5 becomes 0. Any supplied value marks profile config 2.
            if (stabilizationDelay != null)
            {
                if (stabilizationDelay < 0)
                {
                    sens.Calibration3 = 0; profileConfig2Dirty = true;
                }
                else if (stabilizationDelay > 60000)
                {
                    sens.Calibration3 = 60000; profileConfig2Dirty = true;
                }
                else
                {
                    sens.Calibration3 = stabilizationDelay ?? System.Convert.ToInt64(defaultValues["DefaultDefaultCalibration3"]); profileConfig2Dirty = true;
                }
            }

            // Recovery is clamped into 0..10 and marks general config 2.
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                {
                    failedTransmissionsBeforeLinkMode = 0;
                }
                else if (failedTransmissionsBeforeLinkMode > 10)
                {
                    failedTransmissionsBeforeLinkMode = 10;
                }

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                generalConfig2Dirty = true;
            
            }

            

            // The flags are assigned, not OR-ed, so a group not touched by this call has its
            // pending flag cleared.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

       
    }
}
