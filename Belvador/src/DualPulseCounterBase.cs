/*
 * Decodes a two-counter payload into Count1, Count2 and ActivityTimer, supplies this application's
 * configuration defaults, and builds a fixed six-byte frame for a sensor ID. Create reads three
 * unsigned 32-bit fields at offsets 0, 4 and 8, so the payload needs at least 12 bytes.
 * UpdateSensorHeartBeat edits a Sensor in place and signals the change only through its dirty
 * flag.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

/*
*   Pulse 1
*   Interges
*   4 bytes
*/

namespace Belvador
{
    public class DualPulseCounterBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return 69L; } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        public uint Count1 { get; set; }
        public uint Count2 { get; set; }
        public uint ActivityTimer { get; set; }

        public override List<Datum> Data
        {
            get
            {
                return (new List<Datum>()
                {
                    new Datum("Count1", this.Count1),
                    new Datum("Count2", this.Count2),
                    new Datum("ActivityTimer", this.ActivityTimer),
                });
            }
        }

        public static byte[] CalibrateFrame(long sensorID)
        {
            // Frame layout: byte 0 and byte 5 are fixed values and bytes 1-4 carry the sensor ID;
            // no payload follows.
            int size = 6;

            byte[] ret = new byte[size];

            ret[0] = (byte)116;
            // Only the first four of the eight bytes BitConverter produces are copied, so the ID
            // must fit in 32 bits.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, ret, 1, 4);
            ret[5] = (byte)3;

            return ret;
        }

        public static DualPulseCounterBase Create(int state, byte[] rawData)
        {
            DualPulseCounterBase app = new DualPulseCounterBase();
            app.Count1 = BitConverter.ToUInt32(rawData, 0);
            app.Count2 = BitConverter.ToUInt32(rawData, 4);
            app.ActivityTimer = BitConverter.ToUInt32(rawData, 8);
            return app;
        }

        public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> list = _ApplicationBase.GetDefaults(version, platform);

            list["DefaultMeasurementsPerTransmission"] = Convert.ToInt32(1);
            list["DefaultTransmitOffset"] = Convert.ToInt32(0);
            // Thresholds and calibrations are boxed as nullable long while the other entries are
            // int, so readers have to convert from object by the right type.
            list["DefaultHysteresis"] = (long?)0L;
            list["DefaultMinimumThreshold"] = (long?)0L;
            // 4294967295 is uint.MaxValue, the full range of the UInt32 counters decoded in
            // Create.
            list["DefaultMaximumThreshold"] = (long?)4294967295L;
            list["DefaultCalibration1"] = (long?)1L;
            list["DefaultCalibration2"] = (long?)5L;
            list["DefaultCalibration3"] = (long?)1L;
            list["DefaultCalibration4"] = (long?)1L;

            return list;
        }

        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            // The active-state interval is never left above the report interval: heartbeat 5 with
            // ActiveStateInterval 10 lowers it to 5, while heartbeat 20 leaves it at 10.
            if (sens.ReportInterval < sens.ActiveStateInterval) sens.ActiveStateInterval = sens.ReportInterval;
            // The flag is assigned, not OR-ed, so passing false clears a general-config update
            // flagged earlier.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
    }
}
