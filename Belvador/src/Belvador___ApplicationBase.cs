/*
 * Base class for the per-application sensor classes, plus static tables they share. The default
 * configuration values are kept as two sets of static fields, a first set and a _g2 set.
 * GetDefaults copies one set into a fresh string-keyed dictionary, choosing the set by platform
 * name and firmware version. GetType turns a numeric application ID into a concrete class, and
 * CreateApplicationBase and ProfileType both go through it, then reach a static Create method or
 * ProfileType property on that class by name. Each subclass exposes its readings through Data as
 * Datum description/value pairs.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Belvador
{
    public abstract class _ApplicationBase
    {
        /// <summary>
        /// Each subclass supplies its own list; nothing in this base class fills or caches it.
        /// </summary>
        public abstract  System.Collections.Generic.List<Belvador.Datum> Data { get; }

        /// <summary>
        /// The class is abstract and this constructor protected, so it only runs as part of a
        /// subclass constructor.
        /// </summary>
        protected _ApplicationBase() { }

        /// <summary>
        /// 4294967295 is 0xFFFFFFFF, every bit of a 32-bit word set; it is too large for int, which
        /// is why this and the other 4294967295 defaults are long. These fields are static and
        /// writable, and GetDefaults reads them on every call, so assigning one changes what later
        /// calls return.
        /// </summary>
        protected static long DefaultChannelMask = 4294967295;
        protected static int DefaultStandardMessageDelay = 50;
        protected static double DefaultActiveStateInterval = 120;
        /// <summary>
        /// Both sets start the report and active-state intervals at 120, inside the 0.017 to 720
        /// limits declared below.
        /// </summary>
        protected static double DefaultReportInterval = 120;
        protected static int DefaultTransmitIntervalLink = 60;
        protected static int DefaultTransmitIntervalTest = 126;
        protected static int DefaultTestTransmitCount = 1;
        /// <summary>
        /// This field and its _g2 twin are public, unlike the other defaults here, so code outside
        /// the class hierarchy can read or reassign them.
        /// </summary>
        public static int DefaultMaximumNetworkHops = 1;
        protected static int DefaultRetryCount = 2;
        protected static int DefaultRecovery = 2;
        /// <summary>
        /// Arrays are reference types, so every dictionary GetDefaults returns holds this same
        /// 12-byte array; writing into it through any one of them changes the default for all later
        /// callers. The _g2 array has 14 bytes.
        /// </summary>
        protected static byte[] DefaultTimeOfDayActive = { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
        protected static int DefaultListenBeforeTalk = 255;
        protected static int DefaultLinkAcceptance = -50;
        protected static int DefaultCrystalStartTime = 3;
        protected static int DefaultDMExchangeDelayMultiple = 1;
        protected static long DefaultSensorHood1 = 4294967295;
        protected static long DefaultSensorHood2 = 4294967295;
        protected static int DefaultCryptRequired = 0;
        protected static int DefaultPingtime = 72;
        protected static int DefaultBSNUrgentDelay = 20;
        protected static int DefaultUrgentRetries = 2;
        protected static int DefaultTimeOffset = 0;
        protected static int DefaultTimeOfDayControl = 0;
        protected static int DefaultTransmitPower = 201;
        protected static int DefaultReceiveSensitivity = 0;
        protected static int DefaultMeasurementsPerTransmission = 1;
        protected static int DefaultTransmitOffset = 0;
        protected static long DefaultHysteresis = 0;
        protected static long DefaultMinimumThreshold = 4294967295;
        protected static long DefaultMaximumThreshold = 4294967295;
        protected static long DefaultCalibration1 = 4294967295;
        protected static long DefaultCalibration2 = 4294967295;
        protected static long DefaultCalibration3 = 4294967295;
        protected static long DefaultCalibration4 = 4294967295;
        /// <summary>
        /// -2147483648 is int.MinValue; both sets use it for event detection type, period, count
        /// and BiStable.
        /// </summary>
        protected static int DefaultEventDetectionType = -2147483648;
        protected static int DefaultEventDetectionPeriod = -2147483648;
        protected static int DefaultEventDetectionCount = -2147483648;
        protected static int DefaultRearmTime = 0;
        protected static int DefaultBiStable = -2147483648;
        protected static int DefaultMinimumCommunicationFrequency = 720;

        /// <summary>
        /// The _g2 set differs from the first set in standard message delay (31 vs 50), retries (6
        /// vs 2), recovery (3 vs 2), link acceptance (-40 vs -50), crystal start time (1 vs 3),
        /// crypt required (1 vs 0), BSN urgent delay (0 vs 20), transmit power (65535 vs 201) and a
        /// 14-byte time-of-day array. It also has TXPowerOptions, which the first set lacks; every
        /// other value matches.
        /// </summary>
        protected static long DefaultChannelMask_g2 = 4294967295;
        protected static int DefaultStandardMessageDelay_g2 = 31;
        protected static double DefaultActiveStateInterval_g2 = 120;
        protected static double DefaultReportInterval_g2 = 120;
        protected static int DefaultTransmitIntervalLink_g2 = 60;
        protected static int DefaultTransmitIntervalTest_g2 = 126;
        protected static int DefaultTestTransmitCount_g2 = 1;
        public static int DefaultMaximumNetworkHops_g2 = 1;
        protected static int DefaultRetryCount_g2 = 6;
        protected static int DefaultRecovery_g2 = 3;
        protected static byte[] DefaultTimeOfDayActive_g2 = { 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255, 255 };
        protected static int DefaultListenBeforeTalk_g2 = 255;
        protected static int DefaultLinkAcceptance_g2 = -40;
        protected static int DefaultCrystalStartTime_g2 = 1;
        protected static int DefaultDMExchangeDelayMultiple_g2 = 1;
        protected static long DefaultSensorHood1_g2 = 4294967295;
        protected static long DefaultSensorHood2_g2 = 4294967295;
        protected static int DefaultCryptRequired_g2 = 1;
        protected static int DefaultPingtime_g2 = 72;
        protected static int DefaultBSNUrgentDelay_g2 = 0;
        protected static int DefaultUrgentRetries_g2 = 2;
        /// <summary>
        /// These two lack the Default prefix in their names; GetDefaults publishes them under the
        /// keys TimeOffset and TimeOfDayControl, the same keys it uses for the first set.
        /// </summary>
        protected static int TimeOffset_g2 = 0;
        protected static int TimeOfDayControl_g2 = 0;
        protected static int DefaultTransmitPower_g2 = 65535;
        protected static int DefaultReceiveSensitivity_g2 = 0;
        /// <summary>
        /// Only the GEN2 branch of GetDefaults adds DefaultTXPowerOptions. A first-set dictionary
        /// has no such key, so reading it with the indexer throws KeyNotFoundException; TryGetValue
        /// or ContainsKey avoids that.
        /// </summary>
        protected static int DefaultTXPowerOptions_g2 = 1;
        protected static int DefaultMeasurementsPerTransmission_g2 = 1;
        protected static int DefaultTransmitOffset_g2 = 0;
        protected static long DefaultHysteresis_g2 = 0;
        protected static long DefaultMinimumThreshold_g2 = 4294967295;
        protected static long DefaultMaximumThreshold_g2 = 4294967295;
        protected static long DefaultCalibration1_g2 = 4294967295;
        protected static long DefaultCalibration2_g2 = 4294967295;
        protected static long DefaultCalibration3_g2 = 4294967295;
        protected static long DefaultCalibration4_g2 = 4294967295;
        protected static int DefaultEventDetectionType_g2 = -2147483648;
        protected static int DefaultEventDetectionPeriod_g2 = -2147483648;
        protected static int DefaultEventDetectionCount_g2 = -2147483648;
        protected static int DefaultRearmTime_g2 = 0;
        protected static int DefaultBiStable_g2 = -2147483648;
        protected static int DefaultMinimumCommunicationFrequency_g2 = 720;

        /// <summary>
        /// Limits, in minutes, for the report (heartbeat) and aware-state intervals, the same
        /// 0.017 to 720 the profiles clamp to.
        /// </summary>
        protected static double DefaultReportIntervalMinimum = 0.017;
        /// <summary>
        /// In minutes, 0.017 is about one second (0.017 × 60 = 1.02 s) and 720 is twelve hours.
        /// These bounds are separate from the report and active-state defaults and are not placed
        /// in the GetDefaults dictionary.
        /// </summary>
        protected static double DefaultReportIntervalMaximum = 720;
        protected static double MinReportInterval = 0.017;
        protected static double MaxReportInterval = 720;
        protected static double MinActiveStateInterval = 0.017;
        protected static double MaxActiveStateInterval = 720;
        protected static double DefaultMinimumHeartBeatTime = 0.017;
        protected static double DefaultMaximumHeartBeatTime = 720;

        /// <summary>
        /// First byte of a command body sent to a sensor (MSAPI.CMD_APPCMD_REQUEST).
        /// </summary>
        public enum eCommand : byte
        {
            /// <summary>
            /// Byte-backed, so (byte)SensorControlRequest is 0x74 with no further conversion.
            /// </summary>
            SensorControlRequest = 0x74
        }

        /// <summary>
        /// Sub-command byte after the sensor ID in a control request.
        /// </summary>
        public enum eSensorControls : byte
        {
            /// <summary>
            /// Also byte-backed; ResetDwellTime casts to the single byte 0x03.
            /// </summary>
            ResetDwellTime = 0x03
        }

        /// <summary>
        /// Values start at 0, so default(eDryContactEventDetection), the value of an unset field,
        /// is ImmediateOnly.
        /// </summary>
        public enum eDryContactEventDetection
        {
            ImmediateOnly = 0,
            ConsecutiveReadings = 1,
            AverageReadings = 2
        }

        /// <summary>
        /// Only the value 1 is named; the 0 that an unset field of this type holds matches no
        /// member.
        /// </summary>
        public enum eSensorBiStableMode
        {
            ActiveIsTrigger = 1
        }

        /// <summary>
        /// Values of ISensor.EventDetectionType for threshold profiles.
        /// </summary>
        public static class EventDetectionActivationType
        {
            /// <summary>
            /// const values are copied into the code that uses them at compile time, so changing
            /// one here needs those callers rebuilt.
            /// </summary>
            public const int DirectionTowardThreshold = 0;
            public const int DetectedValueAboveThreshold = 1;
            public const int DetectedValueBelowThreshold = 2;
        }

        /// <summary>
        /// Builds a new dictionary on each call, keyed by strings such as "DefaultRetryCount". The
        /// platform test upper-cases the whole name and looks for GEN2 anywhere in it, so "Gen2",
        /// "xgen2y" and "GEN2" all select the _g2 set; a null platform throws
        /// NullReferenceException before anything is added. Values are boxed as their field types
        /// (long, int, double or byte[]), so unboxing must name that exact type:
        /// (int)d["DefaultChannelMask"] throws InvalidCastException because the value is a long.
        /// </summary>
        public static System.Collections.Generic.Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> d = new Dictionary<string, object>();

            if(platform.ToUpper().Contains("GEN2"))
            {
                d.Add("DefaultChannelMask", DefaultChannelMask_g2);
                d.Add("DefaultStandardMessageDelay", DefaultStandardMessageDelay_g2);
                d.Add("DefaultActiveStateInterval", DefaultActiveStateInterval_g2);
                d.Add("DefaultReportInterval", DefaultReportInterval_g2);
                d.Add("DefaultTransmitIntervalLink", DefaultTransmitIntervalLink_g2);
                d.Add("DefaultTransmitIntervalTest", version.Build >= 14 ? 30 : DefaultTransmitIntervalTest_g2);
                d.Add("DefaultTestTransmitCount", version.Build >= 14 ? 10 : DefaultTestTransmitCount_g2);
                d.Add("DefaultMaximumNetworkHops", DefaultMaximumNetworkHops_g2);
                d.Add("DefaultRetryCount", DefaultRetryCount_g2);
                d.Add("DefaultRecovery", DefaultRecovery_g2);
                d.Add("DefaultTimeOfDayActive", DefaultTimeOfDayActive_g2);
                d.Add("DefaultListenBeforeTalk", DefaultListenBeforeTalk_g2);
                d.Add("DefaultLinkAcceptance", DefaultLinkAcceptance_g2);
                // The key reads CrystalDefaultTime although the value is the crystal start time
                // field; both branches use this key, so look it up by this exact spelling.
                d.Add("DefaultCrystalDefaultTime", DefaultCrystalStartTime_g2);
                d.Add("DefaultDMExchangeDelayMultiple", DefaultDMExchangeDelayMultiple_g2);
                d.Add("DefaultSensorHood1", DefaultSensorHood1_g2);
                d.Add("DefaultSensorHood2", DefaultSensorHood2_g2);
                d.Add("DefaultCryptRequired", DefaultCryptRequired_g2);
                d.Add("DefaultPingtime", DefaultPingtime_g2);
                d.Add("DefaultBSNUrgentDelay", DefaultBSNUrgentDelay_g2);
                d.Add("DefaultUrgentRetries", DefaultUrgentRetries_g2);
                d.Add("TimeOffset", TimeOffset_g2);
                d.Add("TimeOfDayControl", TimeOfDayControl_g2);
                d.Add("DefaultTransmitPower", DefaultTransmitPower_g2);
                d.Add("DefaultReceiveSensitivity", DefaultReceiveSensitivity_g2);
                d.Add("DefaultTXPowerOptions", DefaultTXPowerOptions_g2);
                d.Add("DefaultMeasurementsPerTransmission", DefaultMeasurementsPerTransmission_g2);
                d.Add("DefaultTransmitOffset", DefaultTransmitOffset_g2);
                d.Add("DefaultHysteresis", DefaultHysteresis_g2);
                d.Add("DefaultMinimumThreshold", DefaultMinimumThreshold_g2);
                d.Add("DefaultMaximumThreshold", DefaultMaximumThreshold_g2);
                d.Add("DefaultCalibration1", DefaultCalibration1_g2);
                d.Add("DefaultCalibration2", DefaultCalibration2_g2);
                d.Add("DefaultCalibration3", DefaultCalibration3_g2);
                d.Add("DefaultCalibration4", DefaultCalibration4_g2);
                d.Add("DefaultEventDetectionType", DefaultEventDetectionType_g2);
                d.Add("DefaultEventDetectionPeriod", DefaultEventDetectionPeriod_g2);
                d.Add("DefaultEventDetectionCount", DefaultEventDetectionCount_g2);
                d.Add("DefaultRearmTime", DefaultRearmTime_g2);
                d.Add("DefaultBiStable", DefaultBiStable_g2);
                d.Add("DefaultMinimumCommunicationFrequency", DefaultMinimumCommunicationFrequency_g2);
            }
            else
            {

                // Adds the same keys as the GEN2 branch, in a different order, except
                // DefaultTXPowerOptions: 40 entries against 41.
                d.Add("DefaultReportInterval", DefaultReportInterval);
                d.Add("DefaultActiveStateInterval", DefaultActiveStateInterval);
                d.Add("DefaultChannelMask", DefaultChannelMask);
                d.Add("DefaultStandardMessageDelay", DefaultStandardMessageDelay);
                d.Add("DefaultTransmitIntervalLink", version < new Version("2.5.2.0") ? 2 : DefaultTransmitIntervalLink);
                d.Add("DefaultTransmitIntervalTest", version < new Version("2.2.0.0") ? 1 : DefaultTransmitIntervalTest);
                d.Add("DefaultTestTransmitCount", version < new Version("2.2.0.0") ? 10 : DefaultTestTransmitCount);
                d.Add("DefaultMaximumNetworkHops", DefaultMaximumNetworkHops);
                d.Add("DefaultRetryCount", DefaultRetryCount);
                d.Add("DefaultRecovery", DefaultRecovery);
                d.Add("DefaultTimeOfDayActive", DefaultTimeOfDayActive);
                d.Add("DefaultListenBeforeTalk", DefaultListenBeforeTalk);
                d.Add("DefaultLinkAcceptance", DefaultLinkAcceptance);
                d.Add("DefaultCrystalDefaultTime", DefaultCrystalStartTime);
                d.Add("DefaultDMExchangeDelayMultiple", DefaultDMExchangeDelayMultiple);
                d.Add("DefaultSensorHood1", DefaultSensorHood1);
                d.Add("DefaultSensorHood2", DefaultSensorHood2);
                d.Add("DefaultCryptRequired", DefaultCryptRequired);
                d.Add("DefaultPingtime", DefaultPingtime);
                d.Add("DefaultBSNUrgentDelay", DefaultBSNUrgentDelay);
                d.Add("DefaultUrgentRetries", DefaultUrgentRetries);
                d.Add("TimeOffset", DefaultTimeOffset);
                d.Add("TimeOfDayControl", DefaultTimeOfDayControl);
                d.Add("DefaultTransmitPower", DefaultTransmitPower);
                d.Add("DefaultReceiveSensitivity", DefaultReceiveSensitivity);
                d.Add("DefaultMeasurementsPerTransmission", DefaultMeasurementsPerTransmission);
                d.Add("DefaultTransmitOffset", DefaultTransmitOffset);
                d.Add("DefaultHysteresis", DefaultHysteresis);
                d.Add("DefaultMinimumThreshold", DefaultMinimumThreshold);
                d.Add("DefaultMaximumThreshold", DefaultMaximumThreshold);
                d.Add("DefaultCalibration1", DefaultCalibration1);
                d.Add("DefaultCalibration2", DefaultCalibration2);
                d.Add("DefaultCalibration3", DefaultCalibration3);
                d.Add("DefaultCalibration4", DefaultCalibration4);
                d.Add("DefaultEventDetectionType", DefaultEventDetectionType);
                d.Add("DefaultEventDetectionPeriod", DefaultEventDetectionPeriod);
                d.Add("DefaultEventDetectionCount", DefaultEventDetectionCount);
                d.Add("DefaultRearmTime", DefaultRearmTime);
                d.Add("DefaultBiStable", DefaultBiStable);
                d.Add("DefaultMinimumCommunicationFrequency", DefaultMinimumCommunicationFrequency);
            }
            // Each key is added only once per branch, so Add never meets a duplicate; a key added
            // twice would throw ArgumentException.
            return d; 
        }

		/// <summary>
		/// Maps an application ID to its class. The IDs are not contiguous. The gaps (7, 8, 10, 20,
		/// 25 and others), any negative ID, and everything above 141 except 65534 have no case.
		/// These throw NotImplementedException with the ID in the message, e.g. "ApplicationID: 7
		/// is not implemented".
		/// </summary>
		public static System.Type GetType(long applicationID)
		{
			switch (applicationID)
			{
				case 0: 	return typeof(Belvador.APNBase);
				case 1: 	return typeof(Belvador.AnalogBase);
				case 2: 	return typeof(Belvador.TemperatureBase);
				case 3: 	return typeof(Belvador.DryContactBase);
				case 4: 	return typeof(Belvador.WaterBase);
				case 5: 	return typeof(Belvador.VibrationBase);
				case 6: 	return typeof(Belvador.HallEffectBase);
				case 9: 	return typeof(Belvador.OpenClosedBase);
				case 11: 	return typeof(Belvador.ButtonLedBase);
				case 12: 	return typeof(Belvador.Control_1Base);
				case 13: 	return typeof(Belvador.AttentionBase);
				case 14: 	return typeof(Belvador.ActiveIDBase);
				case 15: 	return typeof(Belvador.AccelerometerBase);
				case 16: 	return typeof(Belvador.AccelerometerTriggeredBase);
				case 17: 	return typeof(Belvador.ActiveID_RENBase);
				case 18: 	return typeof(Belvador.HumidityBase);
				case 19: 	return typeof(Belvador.Activity_2Base);
				case 21: 	return typeof(Belvador.LuxBase);
				case 22: 	return typeof(Belvador.ZeroToTwentyMilliampBase);
				case 23: 	return typeof(Belvador.PIRBase);
				case 24: 	return typeof(Belvador.FlexBase);
				case 26: 	return typeof(Belvador.LiquidLevelBase);
				case 27: 	return typeof(Belvador.LightBoolBase);
				case 28: 	return typeof(Belvador.CompassBase);
				case 30: 	return typeof(Belvador.HumidityGPPBase);
				case 31: 	return typeof(Belvador.VoltageDetection120Base);
				case 33: 	return typeof(Belvador.VehiclePresenceBase);
				case 34: 	return typeof(Belvador.Gas_COBase);
				case 35: 	return typeof(Belvador.TemperatureRTDBase);
				case 36: 	return typeof(Belvador.LiquidLevel24Base);
				case 37: 	return typeof(Belvador.Control_2Base);
				case 39: 	return typeof(Belvador.VehicleDetectorBase);
				case 40: 	return typeof(Belvador.VehicleSpeedBase);
				case 41: 	return typeof(Belvador.Pressure_4to20maBase);
				case 43: 	return typeof(Belvador.HumiditySHT25Base);
				case 44: 	return typeof(Belvador.SerialDataBridgeBase);
				case 45: 	return typeof(Belvador.SmartRangerBase);
				case 46: 	return typeof(Belvador.TemperatureRTDLowBase);
				case 48: 	return typeof(Belvador.PulseCounterBase);
				case 49: 	return typeof(Belvador.SevenSwitchStateBase);
				case 51: 	return typeof(Belvador.SeatBase);
				case 53: 	return typeof(Belvador.TemperatureMultiBase);
				case 54: 	return typeof(Belvador.VoltageDetection240Base);
				case 55: 	return typeof(Belvador.Current_CT1MABase);
				case 56: 	return typeof(Belvador.Gas_H2SBase);
				case 57: 	return typeof(Belvador.Gas_NO2Base);
				case 58: 	return typeof(Belvador.Gas_O3Base);
				case 59: 	return typeof(Belvador.BatteryHealthBase);
				case 60: 	return typeof(Belvador.WeightedActivityBase);
				case 61: 	return typeof(Belvador.WeightedPIRBase);
				case 62: 	return typeof(Belvador.WeightedSeatBase);
				case 63: 	return typeof(Belvador.GPSBase);
				case 64: 	return typeof(Belvador.ACVoltageDetectionBase);
				case 65: 	return typeof(Belvador.WaterTemperatureBase);
				case 66: 	return typeof(Belvador.AssetBase);
				case 67: 	return typeof(Belvador.UltrasonicBase);
				case 68: 	return typeof(Belvador.AGPSBase);
				case 69: 	return typeof(Belvador.DualPulseCounterBase);
				case 70: 	return typeof(Belvador.ResistanceBase);
				case 71: 	return typeof(Belvador.FiveVoltDetectionBase);
				case 72: 	return typeof(Belvador.ZeroToFiveVoltBase);
				case 73: 	return typeof(Belvador.FilteredPulseCounterBase);
				case 74: 	return typeof(Belvador.ZeroToTenVoltBase);
				case 75: 	return typeof(Belvador.TiltBase);
				case 76: 	return typeof(Belvador.BasicControlBase);
				case 77: 	return typeof(Belvador.PeopleCounterBase);
				case 78: 	return typeof(Belvador.WaterAreaBase);
				case 79: 	return typeof(Belvador.Pressure50PSIBase);
				case 80: 	return typeof(Belvador.LoggedMultiPulseBase);
				case 82: 	return typeof(Belvador.Pressure300PSIBase);
				case 83: 	return typeof(Belvador.PressureNPSIBase);
				case 84: 	return typeof(Belvador.DuctTemperatureBase);
				case 85: 	return typeof(Belvador.Short_Range_AssetBase);
				case 86: 	return typeof(Belvador.ThermocoupleBase);
				case 89: 	return typeof(Belvador.CurrentBase);
				case 90: 	return typeof(Belvador.FilteredPulseCounter64Base);
				case 91: 	return typeof(Belvador.MotionTempBase);
				case 92: 	return typeof(Belvador.QuadTemperatureBase);
				case 93: 	return typeof(Belvador.CurrentZeroToTwentyAmpBase);
				case 94: 	return typeof(Belvador.CurrentZeroToOneFiftyAmpBase);
				case 95: 	return typeof(Belvador.VibrationMeterBase);
				case 97: 	return typeof(Belvador.ThermostatBase);
				case 99: 	return typeof(Belvador.ResistanceDeltaBase);
				case 100: 	return typeof(Belvador.QTipTemperatureBase);
				case 101: 	return typeof(Belvador.AltaPIRBase);
				case 102: 	return typeof(Belvador.AirQualityBase);
				case 103: 	return typeof(Belvador.DifferentialPressureBase);
				case 104: 	return typeof(Belvador.Vibration800Base);
				case 105: 	return typeof(Belvador.UltrasonicRangerIndustrialBase);
				case 106: 	return typeof(Belvador.CO2MeterBase);
				case 107: 	return typeof(Belvador.LightSensorBase);
				case 109: 	return typeof(Belvador.ThreePhaseCurrentMeterBase);
				case 110: 	return typeof(Belvador.DwellTimeBase);
				case 111: 	return typeof(Belvador.AdvancedVibrationBase);
				case 113: 	return typeof(Belvador.ZeroToTwoHundredVoltsBase);
				case 114: 	return typeof(Belvador.AirSpeedBase);
				case 115: 	return typeof(Belvador.Scale_ControllerBase);
				case 116: 	return typeof(Belvador.CO_MeterBase);
				case 119: 	return typeof(Belvador.CarDetectBase);
				case 120: 	return typeof(Belvador.CurrentZeroTo500AmpBase);
				case 121: 	return typeof(Belvador.QuartzdynePressureBase);
				case 123: 	return typeof(Belvador.VoltageDetect200VDCBase);
				case 125: 	return typeof(Belvador.MultiStageThermostatBase);
                case 127: return typeof(Belvador.QuadContactBase);
                case 128: return typeof(Belvador.HandheldFoodProbeBase);
                case 129: return typeof(Belvador.ThreePhase500AmpMeterBase);
                case 130: return typeof(Belvador.TriggeredTiltBase);
                case 131: return typeof(Belvador.FilteredQuadTemperatureBase);
                case 132: return typeof(Belvador.FilteredTemperatureBase);
                case 134: return typeof(Belvador.SootBlowerBase);
                case 135: return typeof(Belvador.SoilMoistureBase);
                case 136: return typeof(Belvador.LCD_TemperatureBase);
                case 137: return typeof(Belvador.ThreePhase20AmpMeterBase);
                case 138: return typeof(Belvador.PIRHumidityBase);
                case 140: return typeof(Belvador.SootBlower2Base);
                case 141: return typeof(Belvador.CurrentZeroToFiveAmpBase);
				case 65534: 	return typeof(Belvador.EngineerHelperBase);
				default: throw new System.NotImplementedException("ApplicationID: " + applicationID.ToString() + " is not implemented");
			}
		}

        /// <summary>
        /// Resolves the class through GetType first, so an unknown ID throws
        /// NotImplementedException before any reflection runs. state, boxed as int, and rawData go
        /// in one object array to a static method named Create on that class. The result is cast to
        /// _ApplicationBase: a null result comes back as null, and a non-null object of any other
        /// type throws InvalidCastException.
        /// </summary>
        public static _ApplicationBase CreateApplicationBase(int state, byte[] rawData, long applicationID)
        {
            return (_ApplicationBase)GetType(applicationID).CallStaticMethod("Create", new object[] {state, rawData});
        }

        /// <summary>
        /// Resolves the class through GetType the same way, so an unknown ID throws
        /// NotImplementedException. It then reads a static property named ProfileType on that class
        /// and casts the value to eApplicationProfileType.
        /// </summary>
        public static eApplicationProfileType ProfileType(long belvadorApplicationID)
        {
            return (eApplicationProfileType)GetType(belvadorApplicationID).GetStaticPropertyValue("ProfileType");
        }
    }

    /// <summary>
    /// Datum
    /// For return of state specific data to the platform, must have Description and Data fields
    /// </summary>
    public class Datum
    {
        /// <summary>
        /// Leaves Description and Data null, for object-initializer use or later assignment.
        /// </summary>
        public Datum() { }

        /// <summary>
        /// Stores both arguments as given with no checks, so either may be null.
        /// </summary>
        public Datum(string desc, object data)
        {
            this.Description = desc;
            this.Data = data;
        }
        public string Description { get; set; }
        /// <summary>
        /// Typed as object, so a reader must cast or unbox it to whatever type the producing
        /// subclass stored.
        /// </summary>
        public object Data { get; set; }
    }
}
