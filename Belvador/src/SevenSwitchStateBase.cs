/*
 * Decodes a seven-switch state sensor's status from the first raw byte into Status, which Data
 * reports, and layers its calibration defaults over the base dictionary. Its heartbeat update
 * keeps the aware interval at or below the report interval.
 */
using System;
using System.Collections.Generic;
namespace Belvador
{
    public class SevenSwitchStateBase : _ApplicationBase
	{
        public static Int64 BelvadorApplicationID { get { return 49; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public int Status { get; set; }

        public override List<Datum> Data { get { return new List<Datum>() { new Datum("Status", Status) }; } }

        public static SevenSwitchStateBase Create(int state, Byte[] rawData)
        {
            SevenSwitchStateBase a = new SevenSwitchStateBase();
            // Only the first byte is read, so Status ranges from 0 to 255, and an empty array
            // throws.
            a.Status = rawData[0];
            return a;
        }
        public static Dictionary<String, Object> GetDefaults(Version version, String platform)
        {
            Dictionary<String, Object> dict = _ApplicationBase.GetDefaults(version, platform);
            dict["DefaultCalibration1"] = (Int64)5;
            dict["DefaultCalibration2"] = (Int64)2;  
            dict["DefaultCalibration3"] = (Int64)2;
            dict["DefaultCalibration4"] = (Int64)300;

            return dict;
        }

        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, Boolean sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // This pulls ActiveStateInterval down to the new heartbeat when it is larger, so the
            // aware interval never exceeds the report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

    }
}
