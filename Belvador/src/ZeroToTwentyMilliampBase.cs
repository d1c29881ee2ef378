using System;
using System.Collections.Generic;
using System.Linq;
using BaseApplication;

namespace Belvador
{
    /// <summary>
    /// Sensor Description:  Measures current (Milliamps)
    /// </summary>
    public class ZeroToTwentyMilliampBase : _ApplicationBase
    {        
        /// <summary>
        /// The sensor application ID
        /// </summary>
        public static long BelvadorApplicationID
        {
            get
            {
                return 22;
            }
        }

        /// <summary>
        /// 1 = Event, 2 = Interval, 3 = Status
        /// </summary>
        public static eApplicationProfileType ProfileType
        {
            get
            {
                return eApplicationProfileType.Interval;
            }
        }


        #region Original Public Properties
        public double Current { get; set; }
        #endregion

        /// <summary>
        /// Used to convert an inbound message from a sensor into a UI and Database friendly format.
        /// </summary>
        /// <param name="state">The current sensor state.</param>
        /// <param name="rawData">The raw buffer of bytes as sent by the senosor.</param>
        /// <returns>Returns and instance of type T.</returns>
        public static ZeroToTwentyMilliampBase Create(int state, byte[] rawData)
        {
            ZeroToTwentyMilliampBase tmp = new ZeroToTwentyMilliampBase();

            // Reads the first two bytes as an unsigned 16-bit count in hundredths of a milliamp,
            // using the machine's byte order, so a raw 1234 becomes 12.34. The result ranges from
            // 0 to 655.35. A buffer shorter than two bytes throws.
            tmp.Current = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 100;
            
            return tmp;
        }

        /// <summary>
        /// Used to retrieve message data automatically from the sensor.
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
                {
                    new Datum("Current", this.Current)
                };
            }
        }

        /// <summary>
        /// Gets the default configuration dictionary for your application.
        /// </summary>
        /// <param name="version">Sensor firmware version</param>
        /// <param name="platform">Sensor platform</param>
        /// <returns>Default dictionary for application</returns>
        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> ret = _ApplicationBase.GetDefaults(version, platform);

            ret["DefaultMinimumThreshold"] = 0L;
            // Thresholds are held in hundredths of a milliamp, the same scale SensorEdit uses when
            // it multiplies input by 100, so 2450 stands for 24.50.
            ret["DefaultMaximumThreshold"] = 2450L;

            // Any platform name containing GEN2, in any letter case, gets the first calibration
            // set. Every other name gets the second set. A null platform throws.
            if (platform.ToUpper().Contains("GEN2"))
            {
                ret["DefaultCalibration1"] = 8584L;
                ret["DefaultCalibration2"] = 3L;
                ret["DefaultCalibration3"] = 0L;
                ret["DefaultCalibration4"] = 0L;
            }
            else
            {
                ret["DefaultCalibration1"] = 12200L;
                ret["DefaultCalibration2"] = 0L;
                ret["DefaultCalibration3"] = 0L;
                ret["DefaultCalibration4"] = 0L;
            }

            return ret;
        }

        /// <summary>
        /// Used to update a sensors configuration with a new heart beat/check in interval.
        /// </summary>
        /// <param name="sens">Reference to an existing sensor.</param>
        /// <param name="heartBeat">The time in minutes the sensor should to check in.</param>
        /// <param name="sendSensorUpdate">Defines if the configuration change should be sent to the sensor over the air.</param>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // Keeps the aware-state interval from exceeding the report interval. The dirty flag is
            // always overwritten, so passing false clears an update that was already pending.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Used to update a sensors calibration to match an external object.
        /// </summary>
        /// <param name="sensor">Reference to an existing sensor.</param>
        /// <param name="observed">The external reading.</param>
        /// <param name="actual">The reading of a sensor.</param>
        /// <param name="sendSensorUpdate">Defines if the configuration change should be sent to the sensor over the air.</param>
        public static void UpdateSensorCalibration(Sensor sensor, int observed, int actual, bool sendSensorUpdate)
        {
            if (new Version(sensor.FirmwareVersion) > new Version("2.0.0.0"))
            {
                double dObserved = (double)observed;
                double dActual = (double)actual;

                // Scales each reading by 0.51, so an input of 100 gives 51. Convert.ToInt32 rounds
                // a .5 result to the nearest even number.
                int nObserved = Convert.ToInt32((dObserved * 100) * 51 / 100);
                int nActual = Convert.ToInt32((dActual * 100) * 51 / 100);

                // Readings that scale to zero or below leave the calibration and flags untouched.
                if (nObserved > 0 && nActual > 0)
                {
                    int nA;
                    // The two steps together make the new Calibration1 roughly the old value times
                    // nActual / nObserved, apart from intermediate rounding. For example, 8584
                    // with observed 100 (51) and actual 110 (56) becomes about 8584 × 56 / 51 ≈
                    // 9425.
                    nA = Convert.ToInt32(nObserved * 20470 / sensor.Calibration1);
                    sensor.Calibration1 = nActual * 20470 / nA;
                    // Only the second profile block carries Calibration1 here. The first profile
                    // flag is cleared, and the second is set as requested.
                    sensor.ProfileConfigDirty = false;
                    sensor.ProfileConfig2Dirty = sendSensorUpdate;
                }
            }
        }

        /// <summary>
        /// Performs a clean and consistent edit across all configuration values of an individual sensor.
        /// </summary>
        /// <param name="sens">Reference to an existing sensor.</param>
        /// <param name="heartBeat">Null = no change.  The time in minutes the sensor should to check in.</param>
        /// <param name="awareStateHeartBeat">Null = no change.  This sensor becomes a repeater once it enters aware state.  In aware state anything reading this sensor becomes a repeater for it.  Setting it to zero disables repeater function.  This property defines the time in minutes the sensor remains an aware state.</param>
        /// <param name="assessmentsPerHeartBeat">Null = no change.  A sensor will take multiple readings within the heart beat.  This defines how many times during a heartbeat are readings taken.  Assessment range 1-250</param>
        /// <param name="minimumThreshold">Null = no change.  Measurements below this reading are treated as an error</param>
        /// <param name="maximumThreshold">Null = no change.  Measurements above this reading are treated as an error</param>
        /// <param name="Hysteresis">Null = no change.  Expressed as a +/- % of the value being reported.</param>
        /// <param name="powerOptions">Null = no change.  0 = high power always on, 1 = high power always on +x25V out, 2 = power on at report, 3 = power on at report +x25V out</param>
        /// <param name="delayInMilliseconds">Number of milliseconds to wait, after the sensor has turned on, before the reading is taken. 0 to 30000</param>
        /// <param name="failedTransmissionsBeforeLinkMode">Null = no change.  The number of times a sensor will attempt to retransmit after a failure.</param>
        public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat,
            double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? powerOptions, int? delayInMilliseconds,  int? failedTransmissionsBeforeLinkMode)
        {
            // Threshold limits come from GetDefaults, so they follow the same platform rule.
            // FirmwareVersion must parse as a Version.
            Dictionary<string, object> defaults = ZeroToTwentyMilliampBase.GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // One flag per configuration block. The end of the method assigns all four, so a block
            // that this call does not touch loses any pending dirty mark.
            bool genChangeDirty = false;
            bool genConfig2Dirty = false;
            bool profileChangeDirty = false;
            bool profileConfig2Dirty = false;

            // The new report interval is clamped first. If no aware interval is passed, the stored
            // one is pulled down to it. If one is passed, the argument is capped instead, and the
            // next block stores it.
            if (heartBeat.HasValue)
            {
                if (heartBeat < _ApplicationBase.MinReportInterval)
                    heartBeat = _ApplicationBase.MinReportInterval;
                if (heartBeat > _ApplicationBase.MaxReportInterval)
                    heartBeat = _ApplicationBase.MaxReportInterval;

                if (awareStateHeartBeat == null)
                {
                    if (heartBeat < sens.ActiveStateInterval)
                        sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                }
                else if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;

                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                genChangeDirty = true;
            }

            // The value is clamped to the active-state range and then capped by the report
            // interval, using the new one if given or else the stored one. Because the cap comes
            // last, the result can fall below MinActiveStateInterval when the report interval is
            // smaller. The rule is that ActiveStateInterval never exceeds ReportInterval.
            if (awareStateHeartBeat.HasValue)
            {
                if (awareStateHeartBeat < _ApplicationBase.MinActiveStateInterval)
                    awareStateHeartBeat = _ApplicationBase.MinActiveStateInterval; //New Awaremode settings
                if (awareStateHeartBeat > _ApplicationBase.MaxActiveStateInterval)
                    awareStateHeartBeat = _ApplicationBase.MaxActiveStateInterval; //New Awaremode settings

                if (heartBeat == null)
                {
                    if (sens.ReportInterval < awareStateHeartBeat)
                        awareStateHeartBeat = sens.ReportInterval;
                }
                else if (heartBeat < awareStateHeartBeat)
                    awareStateHeartBeat = heartBeat;

                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                genChangeDirty = true;
            }

            // Readings per heartbeat are limited to 1–250.
            if (assessmentsPerHeartBeat.HasValue)
            {
                if (assessmentsPerHeartBeat < 1)
                    assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250)
                    assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);
                profileChangeDirty = true;
            }

            if (minimumThreshold.HasValue)
            {
                // Input is in milliamps and is stored in hundredths, clamped to 0–2450. For
                // example, 12.5 is stored as 1250. Convert.ToInt64 rounds half to even.
                long tmpMinimumThreshold = Convert.ToInt64(minimumThreshold * 100);
                if (tmpMinimumThreshold < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    tmpMinimumThreshold = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (tmpMinimumThreshold > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    tmpMinimumThreshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MinimumThreshold = tmpMinimumThreshold;
                profileChangeDirty = true;
            }

            if (maximumThreshold.HasValue)
            {
                long tmpMaximumThreshold = Convert.ToInt64(maximumThreshold * 100);
                if (tmpMaximumThreshold < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    tmpMaximumThreshold = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
                if (tmpMaximumThreshold > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    tmpMaximumThreshold = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);
                sens.MaximumThreshold = tmpMaximumThreshold;

                // Keeps the maximum at or above the minimum, including a minimum set earlier in
                // this call. A minimum passed alone is not checked against the stored maximum.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;

                profileChangeDirty = true;
            }

            if (Hysteresis.HasValue)
            {
                if (Hysteresis < 0)
                    Hysteresis = 0;
                if (Hysteresis > 5)
                    Hysteresis = 5;

                // Hysteresis in percent, limited to 0–5, is stored in hundredths. For example, 2.5
                // is stored as 250.
                int tmpHysteresis = Convert.ToInt32(Hysteresis * 100);

                sens.Hysteresis = tmpHysteresis;
                profileChangeDirty = true;
            }

            if (powerOptions.HasValue)
            {
                if (powerOptions < 0)
                    powerOptions = 0;
                if (powerOptions > 3)
                    powerOptions = 3;

                // After clamping, the power option (0–3) is written unchanged into Calibration3.
                // GetPowerOption reads it back from there.
                if (powerOptions == 0)
                {
                    sens.Calibration3 = 0;
                    profileConfig2Dirty = true;
                }
                else if (powerOptions == 1)
                {
                    sens.Calibration3 = 1;
                    profileConfig2Dirty = true;
                }
                else if (powerOptions == 2)
                {
                    sens.Calibration3 = 2;
                    profileConfig2Dirty = true;
                }
                else if (powerOptions == 3)
                {
                    sens.Calibration3 = 3;
                    profileConfig2Dirty = true;
                }
            }

            // The warm-up delay is held in Calibration4 and limited to 0–30000 milliseconds.
            if (delayInMilliseconds.HasValue)
            {
                if (delayInMilliseconds < 0)
                    sens.Calibration4 = 0;
                else if (((long)delayInMilliseconds) > 30000)
                    sens.Calibration4 = 30000;
                else
                    sens.Calibration4 = delayInMilliseconds ?? Convert.ToInt64(defaults["DefaultDefaultCalibration4"]);

                profileConfig2Dirty = true;
            }

            // Retries before link mode are limited to 0–10.
            if (failedTransmissionsBeforeLinkMode.HasValue)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                genConfig2Dirty = true;
            }

            sens.GeneralConfigDirty = genChangeDirty;
            sens.GeneralConfig2Dirty = genConfig2Dirty;
            sens.ProfileConfigDirty = profileChangeDirty;
            sens.ProfileConfig2Dirty = profileConfig2Dirty;
        }

        #region Cloud Edit Properties

        /// <summary>
        /// Defines the minimum threshold to cause a message to be sent.
        /// </summary>
        public static long GetMinimumThreshold(Sensor sensor)
        {
            // Integer division drops the fraction, so 1250 reads back as 12 and not 12.5.
            return sensor.MinimumThreshold / 100;
        }

        /// <summary>
        /// Defines the maximum threshold to cause a message to be sent.
        /// </summary>
        public static long GetMaximumThreshold(Sensor sensor)
        {
            return sensor.MaximumThreshold / 100;
        }

        /// <summary>
        /// Defines the hystarises setting to cause a message to be sent.
        /// </summary>
        public static long GetHysteresis(Sensor sensor)
        {
            // Integer division drops the fraction, so a stored 250 (2.5 %) reads back as 2.
            return sensor.Hysteresis / 100;
        }

        /// <summary>
        /// 0 = high power always on, 1 = high power always on +x25V out, 2 = power on at report, 3 = power on at report +x25V out
        /// </summary>
        public static long GetPowerOption(Sensor sensor)
        {
            return sensor.Calibration3;
        }

        /// <summary>
        /// Number of milliseconds to wait, after the sensor has turned on, before the reading is taken. 0 to 30000
        /// </summary>
        public static long GetDelayInMilliseconds(Sensor sensor)
        {
            return sensor.Calibration4;
        }

        #endregion
    }
}
