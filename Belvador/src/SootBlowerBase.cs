/*
 * Handles a sensor application that reports temperature, pressure, three currents and a mode flag.
 * Create decodes an eleven-byte payload of tenth-scaled values, and Data exposes them as six named
 * data in a fixed order. CalibrateFrame builds an eleven-byte calibration request. SensorEdit maps
 * user settings onto shared sensor fields. The active-mode report interval lives in Calibration3,
 * in units sixty times finer than the heartbeat. The current, pressure and temperature deltas are
 * stored times ten in MinimumThreshold, MaximumThreshold and Hysteresis.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class SootBlowerBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 134; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public double Temperature { get; set; }
        public double Pressure { get; set; }
        public double CurrentA { get; set; }
        public double CurrentB { get; set; }
        public double CurrentC { get; set; }

        public bool Mode { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return new List<Datum> { new Datum("Temperature", this.Temperature), new Datum("Pressure", this.Pressure), new Datum("CurrentA", this.CurrentA), new Datum("CurrentB", this.CurrentB), new Datum("CurrentC", this.CurrentC), new Datum("Mode", this.Mode) };
            }
        }

        public static SootBlowerBase Create(int state, byte[] rawData)
        {
            SootBlowerBase data = new SootBlowerBase();

            // Each two-byte field holds tenths. Temperature is signed, so raw -253 gives -25.3,
            // while pressure and the currents are unsigned, so raw 235 gives 23.5. rawData needs
            // at least eleven bytes, and byte 10 sets Mode to true for any nonzero value.
            data.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 10.0;
            data.Pressure = Convert.ToDouble(BitConverter.ToUInt16(rawData, 2)) / 10.0;
            data.CurrentA = Convert.ToDouble(BitConverter.ToUInt16(rawData, 4)) / 10.0;
            data.CurrentB = Convert.ToDouble(BitConverter.ToUInt16(rawData, 6)) / 10.0;
            data.CurrentC = Convert.ToDouble(BitConverter.ToUInt16(rawData, 8)) / 10.0;
            data.Mode = Convert.ToBoolean(rawData[10]);
            return data;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            // The report and active-state intervals share one default, matching SensorEdit, which
            // keeps them equal.
            defaults["DefaultReportInterval"] = 15L;
            defaults["DefaultActiveStateInterval"] = 15L;
            defaults["DefaultHysteresis"] = 50L;
            defaults["DefaultMaximumThreshold"] = 50L;
            defaults["DefaultMinimumThreshold"] = 5L;
            defaults["DefaultCalibration1"] = 1000L;
            defaults["DefaultCalibration2"] = 0L;
            defaults["DefaultCalibration3"] = 10L;//Active Mode for Heartbeat
            defaults["DefaultCalibration4"] = 10L;
            return defaults;
        }

        /// <summary>
        /// Creates a frame used to calibrate this application.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID, int actualValue, int measuredValue, int queueID, int subcommand)
        {
            // Layout: a fixed frame-type byte, four sensor-ID bytes from BitConverter, the
            // subcommand, the queue ID, then the measured and actual values as two-byte integers,
            // measured first. The byte casts keep only the low eight bits, so 300 becomes 44.
            // Convert.ToInt16 throws OverflowException outside -32768 to 32767.
            int length = 11;
            byte[] returnBytes = new byte[length];

            returnBytes[0] = 0x74;//Frame Type (NA)

            Array.Copy(BitConverter.GetBytes(sensorID), 0, returnBytes, 1, 4);

            returnBytes[5] = (byte)subcommand;//Calibration Subcommand
            returnBytes[6] = (byte)queueID;//Queue ID for this guy
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(measuredValue)), 0, returnBytes, 7, 2);//2 Byte Measured Value (integer value)
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(actualValue)), 0, returnBytes, 9, 2);//2 Byte Actual Value (integer value)

            return returnBytes;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? activeModeReportInterval, double? activeModeTemperatureDelta, double? activeModePressureDelta, double? activeModeCurrentDelta, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalConfigDirty = false;
            bool generalConfig2Dirty = false;
            bool profileConfigDirty = false;
            bool profileConfig2Dirty = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to 0.017 to 720.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // A given active-mode interval is capped to the heartbeat times 60. Otherwise a
                // stored Calibration3 above that is lowered, so heartbeat 1 with Calibration3 90
                // stores 60.
                if (activeModeReportInterval != null)
                {
                    if (heartBeat < (double)activeModeReportInterval / 60.0)
                        activeModeReportInterval = heartBeat * 60.0;
                }
                else
                {
                    if (heartBeat < (double)sens.Calibration3 / 60.0)
                        sens.Calibration3 = Convert.ToInt64(heartBeat * 60);
                }

                // The fallback value is never reached inside this null-checked block, and both
                // intervals receive the same heartbeat.
                sens.ReportInterval = heartBeat ?? 15.0;
                sens.ActiveStateInterval = sens.ReportInterval;

                generalConfigDirty = true;
            }

            if (activeModeReportInterval != null)
            {
                // The interval is clamped to 1 to 120, then capped to sixty times the given
                // heartbeat or, without one, the current ReportInterval. ReportInterval 0.5 with a
                // request of 100 stores 30. Convert.ToInt64 rounds halves to even.
                if (activeModeReportInterval < 1) activeModeReportInterval = 1;
                if (activeModeReportInterval > 120) activeModeReportInterval = 120;

                if (heartBeat != null)
                {
                    if (activeModeReportInterval > (double)heartBeat * 60)
                        activeModeReportInterval = (double)heartBeat * 60;
                }
                else
                {
                    if (activeModeReportInterval > (double)sens.ReportInterval * 60)
                        activeModeReportInterval = (double)sens.ReportInterval * 60;
                }

                sens.Calibration3 = Convert.ToInt64(activeModeReportInterval);
                // Calibration3 raises the general-config flag here, not a profile flag.
                generalConfigDirty = true;
            }

            if (activeModeCurrentDelta != null)
            {
                // The current delta is scaled to tenths before clamping, so the accepted range is
                // 0.1 to 5.0. For example, 2.5 stores 25 and 9 stores 50.
                long currentTask = Convert.ToInt64(activeModeCurrentDelta * 10);
                if (currentTask < 1) currentTask = 1;
                if (currentTask > 50) currentTask = 50;
                sens.MinimumThreshold = currentTask;
                profileConfigDirty = true;
            }

            if (activeModePressureDelta != null)
            {
                // The pressure and temperature deltas are clamped to 1 to 50 before scaling, so
                // they store 10 to 500. For example, 2.5 stores 25 and 0.5 stores 10.
                if (activeModePressureDelta < 1) activeModePressureDelta = 1;
                if (activeModePressureDelta > 50) activeModePressureDelta = 50;
                sens.MaximumThreshold = Convert.ToInt64(activeModePressureDelta * 10);
                profileConfigDirty = true;
            }

            if (activeModeTemperatureDelta != null)
            {
                if (activeModeTemperatureDelta < 1) activeModeTemperatureDelta = 1;
                if (activeModeTemperatureDelta > 50) activeModeTemperatureDelta = 50;
                sens.Hysteresis = Convert.ToInt32(activeModeTemperatureDelta * 10);
                profileConfigDirty = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The count is clamped to 0 to 10 before it becomes Recovery.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;

                generalConfig2Dirty = true;
            }

            // All four flags are overwritten. ProfileConfig2Dirty always ends false, because no
            // setting in this method belongs to that group.
            sens.GeneralConfigDirty = generalConfigDirty;
            sens.GeneralConfig2Dirty = generalConfig2Dirty;
            sens.ProfileConfigDirty = profileConfigDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }
    }
}
