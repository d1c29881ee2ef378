/*
 * Parses a dwell-time sensor's raw report into named data values and packs its configuration into
 * the shared sensor's threshold and calibration fields. Create decodes a 7-byte little-endian
 * payload, and Data exposes the decoded values as labelled Datum entries. SensorEdit clamps each
 * supplied setting, writes it through the Set helpers into bit ranges of MaximumThreshold and
 * Calibration1 to Calibration4, and then raises a dirty flag for each config group it changed.
 * Each Get helper reads back the same bit range its Set partner wrote, using the same scaling.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
    public class DwellTimeBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 110; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
        public int DwellTime { get; set; }
        public int EntryRegion { get; set; }
        public int ExitRegion { get; set; }
        public double MaxTemperature { get; set; }
        public double MaxPixelCount { get; set; }

        /// <summary>
        /// A new list is built on every read, so it always reflects the current property values in
        /// a fixed order.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>
                {
                    new Datum("Dwell Time", DwellTime),//Time counter
                    new Datum("Entry Region", EntryRegion),
                    new Datum("Exit Region", ExitRegion),
                    new Datum("Max Temperature", MaxTemperature),
                    new Datum("Max Pixel Count", MaxPixelCount)//# of pixels
                };
            }
        }

        /// <summary>
        /// state is not read. rawData must hold at least 7 bytes (offsets 0 to 6); a shorter or
        /// null array throws inside the try, and every field is then zeroed.
        /// </summary>
        public static DwellTimeBase Create(int state, byte[] rawData)
        {
            DwellTimeBase dwell = new DwellTimeBase();
            try
            {
                // The two-byte fields are read in the host's byte order by BitConverter. For
                // example, bytes 0x2C,0x01 give 300 on a little-endian host.
                dwell.DwellTime = BitConverter.ToUInt16(rawData, 0);
                dwell.EntryRegion = rawData[2];
                dwell.ExitRegion = rawData[3];
                // The temperature is signed and carried in hundredths, so a raw 2350 gives 23.5
                // and a raw -150 gives -1.5.
                dwell.MaxTemperature = (Convert.ToDouble(BitConverter.ToInt16(rawData, 4)) / 100);
                dwell.MaxPixelCount = rawData[6];
            }
            catch
            {
                // Fields assigned before the exception are reset too, so a bad payload never
                // yields a half-filled reading.
                dwell.DwellTime = 0;
                dwell.EntryRegion = 0;
                dwell.ExitRegion = 0;
                dwell.MaxTemperature = 0;
                dwell.MaxPixelCount = 0;
            }
            return dwell;
        }
        /// <summary>
        /// Builds a 6-byte frame: the command byte, four sensor ID bytes, then the control code.
        /// </summary>
        public static byte[] CalibrateFrame(long sensorID)
        {
            const int frameSize = 1 + 4 + 1;
            byte[] payload = new byte[frameSize];
            payload[0] = (byte)eCommand.SensorControlRequest;
            // BitConverter gives eight bytes for the long and only the first four are copied. On a
            // little-endian host these are the ID's low 32 bits.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, payload, 1, 4);
            payload[5] = (byte)eSensorControls.ResetDwellTime;
            return payload;
        }
        /// <summary>
        /// Starts from the base defaults and overrides only the keys this sensor type needs.
        /// Callers get a fresh dictionary on each call.
        /// </summary>
        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> d = _ApplicationBase.GetDefaults(version, platform);

            d["DefaultMeasurementsPerTransmission"] = 1;
            d["DefaultHysteresis"] = 2L;
            d["DefaultMinimumThreshold"] = 1024L;
            d["DefaultMaximumThreshold"] = 1L;
            d["DefaultCalibration1"] = 10485851L;
            d["DefaultCalibration2"] = 2L;
            d["DefaultCalibration3"] = 10L;
            d["DefaultCalibration4"] = 10L;
            return d;
        }
        /// <summary>
        /// A null argument leaves that setting untouched. Each supplied value is clamped to its
        /// range before it is stored, and the four dirty flags are assigned at the end.
        /// </summary>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, Int64? MiniDwellTimeThreshold, double? MinDetectionTemperature, double? MaxDetectionTemperature, int? MinBodySize, int? ReaveragePeriod, double? DifferentialTemperature, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<String, Object> d = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            bool gFlag = false;
            bool g2Flag = false;
            bool p3Flag = false;
            bool p2Flag = false;

            #region Edit GeneralConfig

            #region heart beats
            if (heartBeat != null)
            {
                // The heartbeat is clamped to between 0.017 and 720. By the inline note, these are
                // minutes, so about one second up to twelve hours.
                if (heartBeat < (.017)) heartBeat = .017;
                if (heartBeat > (720)) heartBeat = 720;//12 hours max
                sens.ReportInterval = (double)(heartBeat ?? _ApplicationBase.DefaultReportInterval);
                gFlag = true;
            }
            #endregion

            #region min dwell time
            if (MiniDwellTimeThreshold != null)
            {
                Int64 miniDwellTimeThreshold = MiniDwellTimeThreshold ?? 1;
                if (miniDwellTimeThreshold < 0)
                    miniDwellTimeThreshold = 0;
                if (miniDwellTimeThreshold > 65535)
                    miniDwellTimeThreshold = 65535;

                // The minimum dwell time lives in MaximumThreshold, clamped to the 16-bit range
                // 0–65535. It marks the profile config as dirty, not profile config 2.
                sens.MaximumThreshold = miniDwellTimeThreshold;
                p3Flag = true;
            }
            #endregion

            #region min and max detection temperatures
            // Both temperatures must be supplied together. Each is clamped to 10–75, then a
            // maximum below the minimum is raised to meet it. For example, min 30 and max 20
            // become min 30 and max 30.
            if (MinDetectionTemperature != null && MaxDetectionTemperature != null)
            {
                double MinDetectionTemp = MinDetectionTemperature ?? 22;
                double MaxDetectionTemp = MaxDetectionTemperature ?? 40;
                if (MinDetectionTemp > 75)
                    MinDetectionTemp = 75;
                if (MinDetectionTemp < 10)
                    MinDetectionTemp = 10;

                if (MaxDetectionTemp > 75)
                    MaxDetectionTemp = 75;
                if (MaxDetectionTemp < 10)
                    MaxDetectionTemp = 10;

                if (MaxDetectionTemp < MinDetectionTemp)
                    MaxDetectionTemp = MinDetectionTemp;

                if (MinDetectionTemp > MaxDetectionTemp)
                    MinDetectionTemp = MaxDetectionTemp;

                // Min and max share Calibration1, the min in the low 16 bits and the max in the
                // high 16. Both setters therefore keep the other half intact.
                SetCalVal1ByteZeroAndOne(sens, MinDetectionTemp);
                SetCalVal1ByteTwoAndThree(sens, MaxDetectionTemp);
                p2Flag = true;
            }
            #endregion

            #region MinBodySize
            if (MinBodySize != null)
            {
                int minBodySize = MinBodySize ?? 2;
                // Body size is clamped to 1–64, which always fits the single byte it is stored in.
                if (minBodySize > 64)
                    minBodySize = 64;
                if (minBodySize < 1)
                    minBodySize = 1;
                SetCalVal2ByteZero(sens, minBodySize);
                p2Flag = true;
            }
            #endregion

            #region ReAvg Period
            if (ReaveragePeriod != null)
            {
                // The period is clamped to 0–65535 so that the ushort cast in
                // SetCalVal3ByteZeroAndOne keeps the value whole.
                double reaveragePeriod = ReaveragePeriod ?? 10;
                if (reaveragePeriod < 0)
                    reaveragePeriod = 0;
                if (reaveragePeriod > 65535)
                    reaveragePeriod = 65535;
                SetCalVal3ByteZeroAndOne(sens, reaveragePeriod);
                p2Flag = true;
            }
            #endregion

            #region Differential Temperature
            if (DifferentialTemperature != null)
            {
                // Clamped to 0–40. It is stored in quarter-degree steps, so 2.5 is written as 10.
                double differentialTemperature = DifferentialTemperature ?? 2;
                if (differentialTemperature < 0)
                    differentialTemperature = 0;
                if (differentialTemperature > 40)
                    differentialTemperature = 40;

                SetDifferentialTemperature(sens, differentialTemperature);
                p2Flag = true;
            }
            #endregion

            #endregion

            #region Edit GeneralConfig2          

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // The link-mode retry count is clamped to 0–10 and stored in Recovery, which
                // belongs to general config 2.
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                g2Flag = true;
            }

            #endregion

            // Each flag is assigned outright, so a group not touched by this call is left marked
            // not dirty.
            sens.GeneralConfigDirty = gFlag;
            sens.GeneralConfig2Dirty = g2Flag;
            sens.ProfileConfigDirty = p3Flag;
            sens.ProfileConfig2Dirty = p2Flag;
        }

        #region Min and Max Detection Temperatures
        /// <summary>
        /// Reads the low 16 bits as a signed value in quarter degrees. For example, 89 gives 22.25.
        /// </summary>
        public static double GetCalVal1ByteZeroAndOne(BaseApplication.ISensor sensor)
        {
            Int16 val = Convert.ToInt16(sensor.Calibration1 & 0x0000FFFF);
            double value = (double)val / 4;
            return value;
        }
        public static void SetCalVal1ByteZeroAndOne(BaseApplication.ISensor sensor, double value)
        {
            // The value is stored in quarter steps, rounded to the nearest one: 22.3 becomes 89.2,
            // which rounds to 89. Reading it back gives 22.25.
            value = System.Math.Round((value * 4), 0);
            UInt32 val2 = (UInt32)Convert.ToInt32(sensor.Calibration1 & 0xFFFF0000);
            sensor.Calibration1 = (val2 | (ushort)value);
        }

        public static double GetCalVal1ByteTwoAndThree(BaseApplication.ISensor sensor)
        {
            // OR-ing in the low 16 bits and then masking them away leaves only the high half.
            // Shifting right by 16 gives the stored max in quarter degrees.
            Double val = Convert.ToUInt32((sensor.Calibration1 | 0x0000FFFF) & 0xFFFF0000) >> 16;
            double value = val / 4;
            return value;
        }
        public static void SetCalVal1ByteTwoAndThree(BaseApplication.ISensor sensor, double value)
        {
            value = System.Math.Round((value * 4), 0);
            UInt32 val2 = Convert.ToUInt32(sensor.Calibration1 & 0x0000FFFF);
            // The rounded quarter-step max goes into bits 16–31 and the saved min stays in bits
            // 0–15. For example, 40 is stored as 160, which is 0x00A0 in the high half.
            sensor.Calibration1 = (((UInt32)value << 16) | val2);
        }
        #endregion

        #region MinBodySize
        public static int GetCalVal2ByteZero(BaseApplication.ISensor sensor)
        {
            // The min body size is the lowest byte of Calibration2.
            return Convert.ToInt32(sensor.Calibration2 & 0x000000FF);
        }
        public static void SetCalVal2ByteZero(BaseApplication.ISensor sensor, int value)
        {
            // Byte 1 of Calibration2 is kept, and the new size is OR-ed into byte 0.
            UInt32 val2 = Convert.ToUInt32(sensor.Calibration2 & 0x0000FF00);
            sensor.Calibration2 = (val2 | (UInt32)value);
        }
        #endregion

        #region ReaveragePeriod
        public static int GetCalVal3ByteZeroAndOne(BaseApplication.ISensor sensor)
        {
            // The cast keeps only the low 16 bits, where the re-average period is stored.
            return (UInt16)sensor.Calibration3;
        }
        public static void SetCalVal3ByteZeroAndOne(BaseApplication.ISensor sensor, double value)
        {
            // The high 16 bits are kept, and the double is truncated to a ushort before it is
            // OR-ed in.
            Int32 val2 = (Int32)(sensor.Calibration3 & 0xFFFF0000);
            sensor.Calibration3 = (val2 | (UInt16)(value));
        }
        #endregion

        #region DifferentialTemperature
        public static double GetDifferentialTemperature(BaseApplication.ISensor sensor)
        {
            // Divides by four to turn quarter steps back into degrees, and then rounds to two
            // decimals. The multiply and divide by four cancel each other, so a stored 10 returns
            // 2.5.
            double value = Convert.ToDouble(sensor.Calibration4);
            value = (value / 4);
            return System.Math.Round(((value * 4) / 4), 2);
        }
        public static void SetDifferentialTemperature(BaseApplication.ISensor sensor, double value)
        {
            value = value * 4;
            // Convert.ToInt64 rounds, so 2.6 becomes 10.4 and is stored as 10.
            sensor.Calibration4 = System.Convert.ToInt64(value);
        }
        #endregion


    }
}
