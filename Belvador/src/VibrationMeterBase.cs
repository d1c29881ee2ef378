/*
 * Decodes a seven-byte vibration report and manages the configuration of a sensor of this
 * application. GetDefaults picks register defaults by firmware version and platform. SensorEdit
 * clamps each requested value and writes it, mostly through the Set helpers, which pack several
 * settings into one register. MinimumThreshold holds window function and compensation enable in
 * its two low bytes, and Calibration1 holds measurement method, averaging and, from bit 16, the
 * aware threshold. Calibration3 holds intensity threshold low and aware buffer high. Each setter
 * keeps the other fields of its register, and the dirty flags are assigned at the end of each
 * edit.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
  public class VibrationMeterBase : _ApplicationBase
  {
    public static long BelvadorApplicationID
    {
      get
      {
        return 95;
      }
    }

    public static eApplicationProfileType ProfileType
    {
      get
      {
        return eApplicationProfileType.Interval;
      }
    }

    /// <summary>
    /// Speeds come from one byte divided by 10, so they range from 0 to 25.5; the frequencies and
    /// DutyCycle are the raw byte, 0 to 255.
    /// </summary>
    public Double xSpeed { get; set; }
    public Double ySpeed { get; set; }
    public Double zSpeed { get; set; }
    public Double xFrequency { get; set; }
    public Double yFrequency { get; set; }
    public Double zFrequency { get; set; }
    public Double DutyCycle { get; set; }

    public override List<Datum> Data
    {
      get
      {
        return new List<Datum>{
          new Datum("X-Axis Speed",  xSpeed),
          new Datum("X-Axis Frequency",  xFrequency),
          new Datum("Y-Axis Speed",  ySpeed),
          new Datum("Y-Axis Frequency",  yFrequency),
          new Datum("Z-Axis Speed",  zSpeed),
          new Datum("Z-Axis Frequency",  zFrequency),
          new Datum("Duty Cycle",  DutyCycle),
        };
      }
    }

    /// <summary>
    /// Bytes 0 to 2 are the X, Y and Z speeds, bytes 3 to 5 the frequencies and byte 6 the duty
    /// cycle; a 15 in byte 0 gives an X speed of 1.5. rawData needs at least seven bytes or
    /// indexing throws.
    /// </summary>
    public static VibrationMeterBase Create(int state, byte[] rawData)
    {
      VibrationMeterBase m = new VibrationMeterBase();

      m.xSpeed = Convert.ToDouble(rawData[0]) / 10.0D;
      m.ySpeed = Convert.ToDouble(rawData[1]) / 10.0D;
      m.zSpeed = Convert.ToDouble(rawData[2]) / 10.0D;
      m.xFrequency = Convert.ToDouble(rawData[3]);
      m.yFrequency = Convert.ToDouble(rawData[4]);
      m.zFrequency = Convert.ToDouble(rawData[5]);
      m.DutyCycle = Convert.ToDouble(rawData[6]);
      return m;
    }

    public static Dictionary<string, object> GetDefaults(Version version, string platform)
    {
      Dictionary<string, object> baseds = _ApplicationBase.GetDefaults(version, platform);
      baseds["DefaultMinimumThreshold"] = 0L;
      baseds["DefaultMaximumThreshold"] = 723189765L;
      baseds["DefaultCalibration1"] = 0L;
      baseds["DefaultCalibration2"] = 60L;
      baseds["DefaultCalibration3"] = 2L;
      baseds["DefaultCalibration4"] = 4L;

      if (version < new Version("2.5.4.6") && platform.ToUpper().Contains("GEN1"))
      {
        baseds["DefaultMaximumThreshold"] = 723189765L;
        baseds["DefaultMinimumThreshold"] = 0L;
        baseds["DefaultCalibration1"] = 0L;
        baseds["DefaultCalibration2"] = 60L;
        baseds["DefaultCalibration3"] = 1L;
        baseds["DefaultCalibration4"] = 4L;
      }
      else if (version >= new Version("2.5.4.6") && platform.ToUpper().Contains("GEN1"))
      {
        baseds["DefaultMaximumThreshold"] = 200L;
        baseds["DefaultMinimumThreshold"] = 0L;
        baseds["DefaultCalibration1"] = 1L;
        baseds["DefaultCalibration2"] = 60L;
        baseds["DefaultCalibration3"] = 0L;
        baseds["DefaultCalibration4"] = 4L;
      }
      else if (version >= new Version("16.34.22.5") && platform.ToUpper().Contains("GEN2"))
      {
        baseds["DefaultHysteresis"] = 0L;
        baseds["DefaultMaximumThreshold"] = 205L;
        baseds["DefaultMinimumThreshold"] = 0L;
        baseds["DefaultCalibration1"] = 393216001L;
        baseds["DefaultCalibration2"] = 60L;
        baseds["DefaultCalibration3"] = 0L;
        baseds["DefaultCalibration4"] = 4L;
      }

      return baseds;
    }

    /// <summary>
    /// Both intervals take the same value, so this sensor keeps no separate aware interval. The
    /// flag is assigned, so passing false clears a pending update.
    /// </summary>
    public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
    {
      sens.ReportInterval = heartBeat;
      sens.ActiveStateInterval = heartBeat;
      sens.GeneralConfigDirty = sendSensorUpdate;
    }
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, int transmitIntervalLink, bool sendSensorUpdate)
    {
      sens.ReportInterval = heartBeat;

      sens.ActiveStateInterval = heartBeat;

      if (transmitIntervalLink < 0)
        transmitIntervalLink = 0;
      else if (transmitIntervalLink > 250)
        transmitIntervalLink = 250;
      sens.TransmitIntervalLink = transmitIntervalLink;

      sens.GeneralConfigDirty = sendSensorUpdate;
    }
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
    {
      if (recovery < 0)
        recovery = 0;
      if (recovery > 10)
        recovery = 10;
      sens.Recovery = recovery;

      sens.GeneralConfig2Dirty = sendSensorUpdate;
    }
    /// <summary>
    /// This assigns the whole of Calibration1 and Calibration3 instead of using the bit-field
    /// setters, so averaging and the aware threshold in Calibration1, and the aware buffer in the
    /// high half of Calibration3, end up zero. Intervals below 1 become 60. Others are multiplied
    /// by 60 and capped at the report interval truncated to whole units: with a ReportInterval of
    /// 2.5, requests of 3 and 2 both give 120.
    /// </summary>
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorProfileConfig2(BaseApplication.Sensor sens, int measurementMethod, int assessmentInterval, int vibrationIntensity, bool sendSensorUpdate)
    {
      if (measurementMethod < 0)
        measurementMethod = 0;
      if (measurementMethod > 2)
        measurementMethod = 2;
      sens.Calibration1 = measurementMethod;

      if (assessmentInterval < 1)
        assessmentInterval = 60;
      else if (assessmentInterval > sens.ReportInterval)
        assessmentInterval = ((int)sens.ReportInterval) * 60;
      else
        assessmentInterval *= 60;
      sens.Calibration2 = assessmentInterval;

      if (vibrationIntensity < 0)
        vibrationIntensity = 0;
      else if (vibrationIntensity > 127)
        vibrationIntensity = 127;
      sens.Calibration3 = vibrationIntensity;

      sens.ProfileConfig2Dirty = sendSensorUpdate;

    }

    /// <summary>
    /// A null argument leaves its setting unchanged, and the four dirty flags are assigned at the
    /// end, so any group with no supplied argument gets false. Heartbeat sets the general flag and
    /// failed transmissions the second general flag. Window function and duty-cycle threshold set
    /// the profile flag, and all remaining settings set the second profile flag.
    /// </summary>
    public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? dutyCycleThreshold, bool? enableAveraging, double? vibrationAwareThreshold, double? vibrationAwareBuffer, int? windowFunction, int? measurementMethod, int? assessmentInterval, int? vibrationIntensityThreshold, int? failedTransmissionsBeforeLinkMode)
    {
      Dictionary<string, object> defaults = VibrationMeterBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

      bool sendGeneralConfigUpdate = false;
      bool sendGeneralConfigUpdate2 = false;
      bool sendProfileConfigUpdate = false;
      bool sendProfileConfigUpdate2 = false;

      if (heartBeat != null)
      {
        if (heartBeat < 0.017)
          heartBeat = 0.017;
        if (heartBeat > 720)
          heartBeat = 720;
        sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
        sens.ReportInterval = heartBeat ?? DefaultReportInterval;
        sendGeneralConfigUpdate = true;
      }

      // Values above 2 fall back to 0, not to 2, so a request of 5 stores 0. Only the low 8 bits
      // of MinimumThreshold change.
      if (windowFunction != null)
      {
        if (windowFunction < 0)
          windowFunction = 0;
        if (windowFunction > 2)
          windowFunction = 0;
        VibrationMeterBase.SetWindowFunction(sens, (int)windowFunction);
        sendProfileConfigUpdate = true;
      }

      // Clamped to 0 to 2048 and written unscaled over all of MaximumThreshold; Convert.ToInt64
      // rounds, so 204.6 stores 205.
      if (dutyCycleThreshold != null)
      {
        if (dutyCycleThreshold < 0)
          dutyCycleThreshold = 0;
        if (dutyCycleThreshold > 2048)
          dutyCycleThreshold = 2048;
        sens.MaximumThreshold = Convert.ToInt64(dutyCycleThreshold ?? 205.0D);
        sendProfileConfigUpdate = true;
      }

      if (new Version(sens.FirmwareVersion) >= new Version("16.34.22.5"))
      {
        if (enableAveraging != null)
        {
          int enable = Convert.ToInt32(enableAveraging);
          if (enable < 0)
            enable = 0;
          if (enable > 1)
            enable = 1;
          VibrationMeterBase.SetEnableAveraging(sens, enable);

          sendProfileConfigUpdate2 = true;
        }
        // Scaled to tenths with rounding before the clamp, so the stored field ranges from 0 to
        // 6000; 12.34 stores 123 from bit 16 of Calibration1.
        if (vibrationAwareThreshold != null)
        {
          int threshold = Convert.ToInt32(vibrationAwareThreshold * 10.0D);
          if (threshold < 0)
            threshold = 0;
          if (threshold > 6000)
            threshold = 6000;
          VibrationMeterBase.SetVibrationAwareThreshold(sens, threshold);

          sendProfileConfigUpdate2 = true;
        }
        // Same tenths scaling, 0 to 300, written into the high 16 bits of Calibration3.
        if (vibrationAwareBuffer != null)
        {
          int buffer = Convert.ToInt32(vibrationAwareBuffer * 10.0D);
          if (buffer < 0)
            buffer = 0;
          if (buffer > 300)
            buffer = 300;
          VibrationMeterBase.SetVibrationAwareBuffer(sens, buffer);

          sendProfileConfigUpdate2 = true;
        }
      }
      if (measurementMethod != null)
      {
        if (measurementMethod < 0)
          measurementMethod = 0;
        if (measurementMethod > 2)
          measurementMethod = 2;
        VibrationMeterBase.SetMeasurementMethod(sens, (int)measurementMethod);

        sendProfileConfigUpdate2 = true;
      }
      // Compared with ReportInterval after the heartbeat block, so a heartbeat set in this call
      // bounds it. The cap keeps the fraction: with a ReportInterval of 2.5, a request of 3 stores
      // 150. A request below 1 stores 60, and 4 with a ReportInterval of 10 stores 240.
      if (assessmentInterval != null)
      {
        if (assessmentInterval < 1)
          sens.Calibration2 = 60;
        else if (assessmentInterval > sens.ReportInterval)
          sens.Calibration2 = Convert.ToInt64(sens.ReportInterval * 60.0D);
        else
          sens.Calibration2 = Convert.ToInt64(assessmentInterval * 60);

        sendProfileConfigUpdate2 = true;
      }
      if (vibrationIntensityThreshold != null)
      {
        // Goes into the low 16 bits of Calibration3 and keeps the aware buffer above it.
        if (vibrationIntensityThreshold < 0)
          VibrationMeterBase.SetVibrationIntensityThreshold(sens, 0);
        else if (vibrationIntensityThreshold > 127)
          VibrationMeterBase.SetVibrationIntensityThreshold(sens, 127);
        else
          VibrationMeterBase.SetVibrationIntensityThreshold(sens, (int)vibrationIntensityThreshold);
        sendProfileConfigUpdate2 = true;
      }

      if (failedTransmissionsBeforeLinkMode != null)
      {
        if (failedTransmissionsBeforeLinkMode < 0)
          failedTransmissionsBeforeLinkMode = 0;
        if (failedTransmissionsBeforeLinkMode > 10)
          failedTransmissionsBeforeLinkMode = 10;
        sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
        sendGeneralConfigUpdate2 = true;
      }

      sens.GeneralConfigDirty = sendGeneralConfigUpdate;
      sens.GeneralConfig2Dirty = sendGeneralConfigUpdate2;
      sens.ProfileConfigDirty = sendProfileConfigUpdate;
      sens.ProfileConfig2Dirty = sendProfileConfigUpdate2;
    }

    /// <summary>
    /// Clears the low 8 bits and ORs in the low 8 bits of value; &amp; binds tighter than |, so the
    /// mask applies to value only. Convert.ToUInt32 throws OverflowException if MinimumThreshold is
    /// outside the 32-bit unsigned range.
    /// </summary>
    public static void SetWindowFunction(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.MinimumThreshold) & 0b11111111111111111111111100000000;
      sensor.MinimumThreshold = minThreshold | value & 0b11111111;
    }
    public static int GetWindowFunction(BaseApplication.ISensor sensor)
    {
      return Convert.ToUInt16(Convert.ToUInt32(sensor.MinimumThreshold & 0b11111111));
    }
    /// <summary>
    /// Writes bits 8 to 15 and keeps all others. The cast applies before the shift, so value 1 sets
    /// 0x100.
    /// </summary>
    public static void SetCompensationFunctionEnable(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.MinimumThreshold) & 0b11111111111111110000000011111111;
      sensor.MinimumThreshold = minThreshold | (uint)(value & 0b11111111) << 8;
    }
    public static int GetCompensationFunctionEnable(BaseApplication.ISensor sensor)
    {
      return Convert.ToUInt16(Convert.ToUInt32(sensor.MinimumThreshold & 0b1111111100000000) >> 8);
    }
    /// <summary>
    /// Same low-byte layout as SetWindowFunction, applied to Calibration1.
    /// </summary>
    public static void SetMeasurementMethod(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.Calibration1) & 0b11111111111111111111111100000000;
      sensor.Calibration1 = minThreshold | value & 0b11111111;
    }
    public static int GetMeasurementMethod(BaseApplication.ISensor sensor)
    {
      return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration1 & 0b11111111));
    }
    public static void SetEnableAveraging(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.Calibration1) & 0b11111111111111110000000011111111;
      sensor.Calibration1 = minThreshold | (uint)(value & 0b11111111) << 8;
    }
    public static int GetEnableAveraging(BaseApplication.ISensor sensor)
    {
      return Convert.ToUInt16(Convert.ToUInt32(sensor.Calibration1 & 0b1111111100000000) >> 8);
    }
    /// <summary>
    /// Keeps the low 16 bits of Calibration1, which drops the old threshold, and shifts value into
    /// bit 16 and up without a mask, so 123 adds 8060928. SensorEdit keeps value within 0 to 6000,
    /// so it fits in 16 bits.
    /// </summary>
    public static void SetVibrationAwareThreshold(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.Calibration1) & 0b1111111111111111;
      sensor.Calibration1 = minThreshold | (uint)value << 16;
    }
    /// <summary>
    /// Masks bits 16 to 31 and shifts them down, reversing SetVibrationAwareThreshold.
    /// </summary>
    public static int GetVibrationAwareThreshold(BaseApplication.ISensor sensor)
    {
      return Convert.ToInt32((sensor.Calibration1 & 0b11111111111111110000000000000000) >> 16);
    }
    /// <summary>
    /// Keeps the high 16 bits and ORs value in unmasked, so value must be 0 to 65535; SensorEdit
    /// passes 0 to 127.
    /// </summary>
    public static void SetVibrationIntensityThreshold(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.Calibration3 & 0b11111111111111110000000000000000);
      sensor.Calibration3 = minThreshold | (uint)value;
    }
    public static int GetVibrationIntensityThreshold(BaseApplication.ISensor sensor)
    {
      return Convert.ToInt32(sensor.Calibration3 & 0b1111111111111111);
    }
    /// <summary>
    /// Keeps the low 16 bits and shifts value into the high half; SensorEdit caps value at 300.
    /// </summary>
    public static void SetVibrationAwareBuffer(BaseApplication.ISensor sensor, int value)
    {
      var minThreshold = Convert.ToUInt32(sensor.Calibration3) & 0b1111111111111111;
      sensor.Calibration3 = minThreshold | (uint)value << 16;
    }
    public static int GetVibrationAwareBuffer(BaseApplication.ISensor sensor)
    {
      return Convert.ToInt32((sensor.Calibration3 & 0b11111111111111110000000000000000) >> 16);
    }
  }
}
