/*
 * Decodes a resistance reading, builds two calibration frame layouts, supplies defaults that
 * depend on the platform string, and applies user edits to a sensor. Resistance travels in tenths:
 * Create divides the raw 32-bit value by 10, while CalibrateFrame, UpdateSensorCalibration and the
 * threshold and buffer edits in SensorEdit multiply by 10. SensorEdit reads GetDefaults for the
 * sensor's generation to clamp the thresholds, so GEN2 and other platforms accept different
 * ranges. The edit methods change the sensor in place and signal the change only through dirty or
 * pending flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using BaseApplication;

/*
 * Value
 * 		Uint32
 * 1 	4 bytes
 */

namespace Belvador
{
    public class ResistanceBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 70L; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double Resistance { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return (new List<Datum>()
                {
                    new Datum("Resistance", this.Resistance),
                });
            }
        }

        public static ResistanceBase Create(int state, byte[] rawData)
        {
            ResistanceBase app = new ResistanceBase();
            // Raw 12345 decodes to 1234.5, and the largest raw value 4294967295 gives 429496729.5.
            app.Resistance = Convert.ToDouble(BitConverter.ToUInt32(rawData, 0)) / 10.0;
            return app;
        }

        public static byte[] CalibrateFrame(long sensorID, double calibrateTo)
        {
            // Layout: byte 0 and byte 5 are fixed values, bytes 1-4 hold the sensor ID, and bytes
            // 6-9 hold the target in tenths as UInt32.
            int size = 10;

            byte[] ret = new byte[size];

            ret[0] = (byte)116;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, 1, 4);
            ret[5] = (byte)3;

            // Convert.ToUInt32 rounds to the nearest integer, with halves going to even, and
            // throws OverflowException for targets that round below zero; 250.5 is sent as 2505.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(calibrateTo * 10)), 0, ret, 6, 4);
            return ret;
        }

        public static byte[] CalibrateFrameGen2(long sensorID, int actualValue, int measuredValue, int queueID, int subcommand)
        {
            // Layout: byte 5 is the subcommand and byte 6 the queue ID, each cut to its low byte,
            // followed by measured then actual at bytes 7-10 and 11-14. Convert.ToUInt32 throws on
            // negative values.
            int size = 15;

            byte[] ret = new byte[size];

            ret[0] = (byte)116;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, 1, 4);
            ret[5] = (byte)subcommand;
            ret[6] = (byte)queueID;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(measuredValue)), 0, ret, 7, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(actualValue)), 0, ret, 11, 4);
            return ret;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> list = _ApplicationBase.GetDefaults(version, platform);

            // The match is a case-insensitive substring test for GEN2; a null platform throws
            // NullReferenceException.
            if (platform.ToUpper().Contains("GEN2"))
            {
                list["DefaultMeasurementsPerTransmission"] = (int)1;
                list["DefaultHysteresis"] = (long?)0L;
                list["DefaultMinimumThreshold"] = (long?)0L;
                // Thresholds are in tenths of an ohm, so 2500000 allows up to 250000 ohms on GEN2,
                // against 145000 ohms (1450000) on other platforms.
                list["DefaultMaximumThreshold"] = (long?)2500000L;
                list["DefaultCalibration1"] = (long?)20000L;
                list["DefaultCalibration2"] = (long?)110000L;
                list["DefaultCalibration3"] = (long?)0L;
                list["DefaultCalibration4"] = (long?)6554000L;
            }
            else
            {
                // Non-GEN2 platforms keep the base entries for measurements per transmission and
                // hysteresis.
                list["DefaultMinimumThreshold"] = (long?)0L;
                list["DefaultMaximumThreshold"] = (long?)1450000L;
                list["DefaultCalibration1"] = (long?)3600L;
                list["DefaultCalibration2"] = (long?)100000L;
                list["DefaultCalibration3"] = (long?)542000L;
                list["DefaultCalibration4"] = (long?)10000L;
            }

            return list;
        }


        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Keeps the active-state interval at or below the report interval, as in the other
            // heartbeat updaters.
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void UpdateSensorCalibration(Sensor sensor, double actual)
        {
            // Calibration1 holds the actual value in tenths, rounded to the nearest integer by
            // Convert.ToInt64, so 47.3 becomes 473. No frame is built here;
            // PendingActionControlCommand only marks the command as waiting.
            double act = actual * 10;
            sensor.Calibration1 = Convert.ToInt64(act);
            sensor.PendingActionControlCommand = true;
        }

        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumOhms, double? maximumOhms, double? AwareStateBuffer, int? failedTransmissionsBeforeLinkMode)
        {

            // The defaults supply the platform's threshold limits used below; a FirmwareVersion
            // that is not a version string throws before anything is changed.
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool dirtyGeneralConfig = false;
            bool dirtyGeneralConfig2 = false;
            bool dirtyProfileConfig = false;
            bool dirtyProfileConfig2 = false;

            // Heartbeat and aware-state handling matches the voltage-detection SensorEdit: both
            // are clamped to 0.017..720, and the aware interval is capped at the heartbeat.
            if (heartBeat != null)
            {
                if (heartBeat < 0.017)
                {
                    heartBeat = 0.017;
                }

                if (heartBeat > 720)
                {
                    heartBeat = 720;
                }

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
                dirtyGeneralConfig = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                {
                    awareStateHeartBeat = 0.017;
                }

                if (awareStateHeartBeat > 720)
                {
                    awareStateHeartBeat = 720;
                }

                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                    {
                        awareStateHeartBeat = heartBeat;
                    }
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                {
                    awareStateHeartBeat = sens.ReportInterval;
                }

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                dirtyGeneralConfig = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // Clamped to 1..250; 0 becomes 1.
                if (assessmentsPerHeartBeat < 1)
                {
                    assessmentsPerHeartBeat = 1;
                }

                if (assessmentsPerHeartBeat > 250)
                {
                    assessmentsPerHeartBeat = 250;
                }

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"].ToString());
                dirtyProfileConfig = true;
            }

            if (minimumOhms != null)
            {
                // Ohms are stored in tenths and clamped to the platform's threshold range. The
                // cast truncates toward zero, so 12.37 ohms gives 123. On a non-GEN2 sensor,
                // 200000 ohms (2000000) is cut to 1450000.
                long M = (long)(minimumOhms * 10.0);
                if (M < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                {
                    M = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                }

                if (M > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                {
                    M = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                }

                sens.MinimumThreshold = M;
                dirtyProfileConfig = true;
            }

            if (maximumOhms != null)
            {
                // The maximum is clamped in the same way, then raised to the stored minimum if it
                // is below it.
                long M = (long)(maximumOhms * 10.0);
                if (M < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                {
                    M = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                }

                if (M > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                {
                    M = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                }

                sens.MaximumThreshold = M;
                // The minimum block runs first, so when both values are given the new minimum is
                // the one compared: a minimum of 5000 with maximumOhms 300 (3000) stores a maximum
                // of 5000.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                {
                    sens.MaximumThreshold = sens.MinimumThreshold;
                }
                dirtyProfileConfig = true;
            }


            if (AwareStateBuffer != null)
            {
                // The buffer is clamped to 0..47850 ohms and stored in tenths, up to 478500; 12.5
                // is stored as 125.
                if (AwareStateBuffer < 0)
                {
                    AwareStateBuffer = 0;
                }

                if (AwareStateBuffer > 47850.0)
                {
                    AwareStateBuffer = 47850.0;
                }

                long M = (long)(AwareStateBuffer * 10.0);
                sens.Hysteresis = M;
                dirtyProfileConfig = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Recovery is clamped to 0..10 and marks only the second general-config group
                // dirty.
                if (failedTransmissionsBeforeLinkMode < 0)
                {
                    failedTransmissionsBeforeLinkMode = 0;
                }

                if (failedTransmissionsBeforeLinkMode > 10)
                {
                    failedTransmissionsBeforeLinkMode = 10;
                }

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                dirtyGeneralConfig2 = true;
            }

            // Assigned rather than OR-ed, so groups this call did not touch have their pending
            // flags cleared.
            sens.GeneralConfigDirty = dirtyGeneralConfig;
            sens.GeneralConfig2Dirty = dirtyGeneralConfig2;
            sens.ProfileConfigDirty = dirtyProfileConfig;
            sens.ProfileConfig2Dirty = dirtyProfileConfig2;

        }
    }
}
