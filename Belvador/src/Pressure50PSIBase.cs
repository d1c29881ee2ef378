/*
 * Turns a two-byte pressure report into a reading with 0.1 resolution and manages the
 * configuration of a sensor of this application. GetDefaults layers its values over
 * _ApplicationBase's defaults. SensorEdit and the older Update methods clamp each requested value
 * and write it into the sensor's fields, with thresholds and buffer stored as integers in tenths.
 * They then assign the dirty flag of each config group they cover. The stabilization delay lives
 * only in the low 16 bits of Calibration3.
 */
using System;
using System.Collections.Generic;

namespace Belvador
{
  public class Pressure50PSIBase : PressureNPSIBase
  {
    public static long BelvadorApplicationID
    {
      get
      {
        return 79;
      }
    }

    public static eApplicationProfileType ProfileType
    {
      get
      {
        return eApplicationProfileType.Interval;
      }
    }

    public Double Pressure { get; set; }
    public override List<Datum> Data
    {
      get
      {
        return new List<Datum>{
          new Datum("Pressure",  Pressure)
        };
      }
    }

    /// <summary>
    /// Reads bytes 0 and 1 as an unsigned 16-bit count in the host's byte order and divides by 10.
    /// On a little-endian host, bytes F4 01 give 500, so Pressure is 50.0. rawData needs at least
    /// two bytes or BitConverter throws.
    /// </summary>
    public static Pressure50PSIBase Create(int state, byte[] rawData)
    {
      Pressure50PSIBase m = new Pressure50PSIBase();
      m.Pressure = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 10.0D;
      return m;
    }

    /// <summary>
    /// Only Calibration3 depends on the platform. The string is upper-cased before the test, so
    /// "gen2" also matches, and a null platform throws. The 750 for other platforms matches the
    /// fallback stabilization delay in SensorEdit.
    /// </summary>
    public static Dictionary<string, object> GetDefaults(Version version, string platform)
    {
      Dictionary<string, object> baseds = _ApplicationBase.GetDefaults(version, platform);
      baseds["DefaultHysteresis"] = 0L;
      baseds["DefaultMinimumThreshold"] = 0L;
      baseds["DefaultMaximumThreshold"] = 500L;
      baseds["DefaultCalibration1"] = 500L;
      baseds["DefaultCalibration2"] = 4500L;
      baseds["DefaultCalibration4"] = 500L;
      if (platform.ToUpper().Contains("GEN2"))
      {
        baseds["DefaultCalibration3"] = 197358L;
      }
      else
      {
        baseds["DefaultCalibration3"] = 750L;
      }
      return baseds;
    }

    /// <summary>
    /// Byte 0 is 0x74 and bytes 1 to 4 are the first four bytes BitConverter gives for sensorID.
    /// Byte 5 is 3 when psi rounds to 0 and 4 otherwise, and bytes 6 and 7 hold the rounded psi
    /// only when it is nonzero, staying 0 otherwise. Convert.ToUInt16 rounds to nearest and throws
    /// outside 0 to 65535: 30.4 gives 30, written as bytes 1E 00 on a little-endian host.
    /// </summary>
    public static byte[] getCalibrationValue(long sensorID, double psi)
    {
      UInt16 psiValue = Convert.ToUInt16(psi);
      int dataLength = 8;
      byte[] cv = new byte[dataLength];
      cv[0] = 0x74;
      Array.Copy(BitConverter.GetBytes(sensorID), 0, cv, 1, 4);
      cv[5] = (psiValue == 0) ? (byte)3 : (byte)4;
      if (psiValue != 0)
        Array.Copy(BitConverter.GetBytes(psiValue), 0, cv, 6, 2);
      return cv;
    }

    /// <summary>
    /// Lowers the aware interval to the new heartbeat when it is larger, so after this call it
    /// never exceeds the report interval. The flag is assigned rather than combined, so passing
    /// false clears a pending general-config update.
    /// </summary>
    public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
    {
      sens.ReportInterval = heartBeat;

      if (sens.ReportInterval < sens.ActiveStateInterval)
        sens.ActiveStateInterval = sens.ReportInterval;

      sens.GeneralConfigDirty = sendSensorUpdate;
    }
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateInterval, int transmitIntervalLink, bool sendSensorUpdate)
    {
      sens.ReportInterval = heartBeat;

      sens.ActiveStateInterval = activeStateInterval;

      if (sens.ReportInterval < sens.ActiveStateInterval)
        sens.ActiveStateInterval = sens.ReportInterval;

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
    /// The (long) casts truncate toward zero, so a threshold of 2.57 is stored as 25, whereas
    /// SensorEdit rounds the same input to 26.
    /// </summary>
    [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
    public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool sendSensorUpdate)
    {
      sens.MeasurementsPerTransmission = measurementsPerTransmission;

      if (hysteresis < 0)
        hysteresis = 0;
      if (hysteresis > 5)
        hysteresis = 5;
      sens.Hysteresis = (long)(hysteresis * 10);

      sens.MinimumThreshold = (long)(minimumThreshold * 10);
      if (sens.MinimumThreshold < 0)
        sens.MinimumThreshold = 0;
      // Compares a tenths value against Calibration4, the full scale in tenths, and clamps to it.
      if (sens.MinimumThreshold > sens.Calibration4)
        sens.MinimumThreshold = sens.Calibration4;

      sens.MaximumThreshold = (long)(maximumThreshold * 10);
      if (sens.MaximumThreshold < 0)
        sens.MaximumThreshold = 0;
      if (sens.MaximumThreshold > sens.Calibration4)
        sens.MaximumThreshold = sens.Calibration4;
      // Runs after both clamps, so the maximum always ends at least as large as the minimum:
      // minimum 30.0 and maximum 20.0 both store 300 when Calibration4 allows it.
      if (sens.MinimumThreshold > sens.MaximumThreshold)
        sens.MaximumThreshold = sens.MinimumThreshold;

      sens.ProfileConfigDirty = sendSensorUpdate;
    }
    public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double actualPSI, double observedPSI, bool sendSensorUpdate)
    {
      PressureNPSIBase.UpdateSensorCalibration(sens, actualPSI, observedPSI, sendSensorUpdate);
    }
    /// <summary>
    /// A null argument leaves its setting unchanged. The four dirty flags are assigned at the end,
    /// so any group with no supplied argument gets false, which clears an earlier pending update.
    /// Heartbeats set the general flag and failed transmissions the second general flag.
    /// Assessments, thresholds and buffer set the profile flag, and stabilization delay the second
    /// profile flag.
    /// </summary>
    public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? awareStateBuffer, int? stabilizationDelay, int? failedTransmissionsBeforeLinkMode)
    {
      Dictionary<string, object> defaults = Pressure50PSIBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

      bool sendGeneralConfigUpdate = false;
      bool sendGeneralConfigUpdate2 = false;
      bool sendProfileConfigUpdate = false;
      bool sendProfileConfigUpdate2 = false;

      // Clamped to 0.017 to 720. When no aware heartbeat is given, an existing aware interval
      // above the new heartbeat is lowered to it.
      if (heartBeat != null)
      {
        if (heartBeat < 0.017)
          heartBeat = 0.017;
        if (heartBeat > 720)
          heartBeat = 720;

        if (awareStateHeartBeat != null)
        {
          if (heartBeat < awareStateHeartBeat)
            awareStateHeartBeat = heartBeat;
        }
        else if (heartBeat < sens.ActiveStateInterval)
        {
          sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
        }
        sens.ReportInterval = heartBeat ?? DefaultReportInterval;
        sendGeneralConfigUpdate = true;
      }
      // Clamped to 0.017 to 720, then capped at this call's heartbeat if one was given, or else at
      // the stored ReportInterval. Aware 30 with a stored ReportInterval of 20 stores 20, and
      // heartBeat 10 with aware 30 stores 10 for both.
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
        else if (sens.ReportInterval < awareStateHeartBeat)
          awareStateHeartBeat = sens.ReportInterval;
        sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;
        sendGeneralConfigUpdate = true;
      }

      if (assessmentsPerHeartBeat != null)
      {
        if (assessmentsPerHeartBeat < 1)
          assessmentsPerHeartBeat = 1;
        if (assessmentsPerHeartBeat > 250)
          assessmentsPerHeartBeat = 250;
        sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
        sendProfileConfigUpdate = true;
      }
      // Clamped to 0 to 50, then scaled to tenths by Convert.ToInt64, which rounds: 12.34 becomes
      // 123 and 2.57 becomes 26.
      if (minimumThreshold != null)
      {
        if (minimumThreshold < 0)
          minimumThreshold = 0;
        if (minimumThreshold > 50)
          minimumThreshold = 50;
        var minThresholdVal = Convert.ToInt64(minimumThreshold * 10);
        sens.MinimumThreshold = minThresholdVal;
        sendProfileConfigUpdate = true;
      }
      if (maximumThreshold != null)
      {
        if (maximumThreshold < 0)
          maximumThreshold = 0;
        if (maximumThreshold > 50)
          maximumThreshold = 50;
        var maxThresholdVal = Convert.ToInt64(maximumThreshold * 10);
        sens.MaximumThreshold = maxThresholdVal;
        // Runs after the minimum block, so a minimum supplied in the same call is already stored:
        // minimum 30 and maximum 20 store 300 for both.
        if (sens.MaximumThreshold < sens.MinimumThreshold)
          sens.MaximumThreshold = sens.MinimumThreshold;
        sendProfileConfigUpdate = true;
      }
      if (awareStateBuffer != null)
      {
        if (awareStateBuffer < 0)
          awareStateBuffer = 0;
        if (awareStateBuffer > 5)
          awareStateBuffer = 5;
        var abVal = Convert.ToInt64(awareStateBuffer * 10);
        sens.Hysteresis = abVal;
        sendProfileConfigUpdate = true;
      }
      // Clamped to 0 to 60000, which fits the 16 bits that SetStabilizationDelay writes without a
      // mask.
      if (stabilizationDelay != null)
      {
        if (stabilizationDelay < 0)
        {
          stabilizationDelay = 0;
        }
        else if (stabilizationDelay > 60000)
        {
          stabilizationDelay = 60000;
        }
        Pressure50PSIBase.SetStabilizationDelay(sens, stabilizationDelay ?? 750);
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
    /// Integer division drops the tenths digit, so a stored 123 reads back as 12; the other two
    /// getters below behave the same way.
    /// </summary>
    public static long GetMinimumThreshold(BaseApplication.Sensor sensor)
    {
      return (sensor.MinimumThreshold / 10);
    }
    public static long GetMaximumThreshold(BaseApplication.Sensor sensor)
    {
      return (sensor.MaximumThreshold / 10);
    }
    public static long GetAwareStateBuffer(BaseApplication.Sensor sensor)
    {
      return (sensor.Hysteresis / 10);
    }
    public static int GetStabilizationDelay(BaseApplication.ISensor sensor)
    {
      return Convert.ToInt32(sensor.Calibration3 & 0xFFFF);
    }
    /// <summary>
    /// Keeps the high 16 bits of Calibration3 and replaces the low 16. value is ORed in unmasked,
    /// so it must be 0 to 65535; SensorEdit clamps it to 60000 first.
    /// </summary>
    public static void SetStabilizationDelay(BaseApplication.ISensor sensor, int value)
    {
      var x = Convert.ToUInt32(sensor.Calibration3 & 0xFFFF0000);
      sensor.Calibration3 = x | (uint)value;
    }

  }
}
