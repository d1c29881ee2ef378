/*
 * Declares the settings that a sensor object exposes, all as get/set properties: identity and
 * firmware, report and active-state intervals, retry and recovery counts, thresholds and event
 * detection, four calibration values and several Dirty flags. Implementers decide how each value
 * is stored and checked.
 */
namespace BaseApplication
{
    public interface ISensor
    {
        long SensorID { get; set; }

        string FirmwareVersion { get; set; }

        double ReportInterval { get; set; }

        double ActiveStateInterval { get; set; }

        int TransmitIntervalLink { get; set; }

        bool GeneralConfigDirty { get; set; }

        int Recovery { get; set; }

        int RetryCount { get; set; }

        bool GeneralConfig2Dirty { get; set; }

        int MeasurementsPerTransmission { get; set; }

        /// <summary>
        /// Thresholds, hysteresis and calibrations are long, which holds the 4294967295 defaults in
        /// _ApplicationBase; that value does not fit in int.
        /// </summary>
        long MaximumThreshold { get; set; }

        long MinimumThreshold { get; set; }

        long Hysteresis { get; set; }

        int EventDetectionCount { get; set; }

        int EventDetectionPeriod { get; set; }

        int EventDetectionType { get; set; }

        int BiStable { get; set; }

        int RearmTime { get; set; }

        bool ProfileConfigDirty { get; set; }

        long Calibration1 { get; set; }

        long Calibration2 { get; set; }

        long Calibration3 { get; set; }

        long Calibration4 { get; set; }

        bool ProfileConfig2Dirty { get; set; }

        bool PendingActionControlCommand { get; set; }

        bool DataLog { get; set; }

        string GenerationType { get; set; }

        long ApplicationID { get; set; }
    }
}
