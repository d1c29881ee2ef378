/*
 * Turns raw sensor frames into resistance readings and converts user settings into fields on a
 * sensor object. Create decodes a frame through GetResistance. CalibrateFrame builds a fixed-size
 * outbound calibration message. SensorEdit, UpdateSensorCalibration and UpdateSensorHeartBeat
 * change the passed sensor in place and set its dirty flags, which mark which configuration groups
 * changed. GetDefaults layers this type's threshold, hysteresis and calibration defaults over the
 * base defaults.
 */
using System;
using System.Collections.Generic;
using System.Text;
using BaseApplication;

namespace Belvador
{
    public class ResistanceDeltaBase : _ApplicationBase
    {

		public static long BelvadorApplicationID
        {
            get { return 99; }
        }


		public static eApplicationProfileType ProfileType
        {
            get { return eApplicationProfileType.Interval; }
        }

		public double Resistance { get; set; } 

	    /// <summary>
	    /// A new single-entry list is built on every read, so callers cannot change the stored
	    /// reading through it.
	    /// </summary>
	    public override List<Datum> Data
		{
		    get
		    {	
			    return new List<Datum>() 
			{ new Datum("Resistance", Resistance) };
		    }
		}


		/// <summary>
		/// Only rawData feeds the reading, through GetResistance.
		/// </summary>
		public static ResistanceDeltaBase Create(int state, byte[] rawData)
        {	       
	        ResistanceDeltaBase myBaseReading = new ResistanceDeltaBase(); 

			// specify data
	        myBaseReading.Resistance =  GetResistance(rawData);
	        return myBaseReading;
	           
        }

		/// <summary>
		/// Reads the first four bytes as an unsigned 32-bit value in host byte order and divides by
		/// 10, giving one decimal place; a raw value of 12345 yields 1234.5. BitConverter throws if
		/// fewer than four bytes are present.
		/// </summary>
		public static double GetResistance(byte[] rawData)
		{
			return Convert.ToDouble(BitConverter.ToUInt32(rawData, 0)) / 10;        
		}	

		/// <summary>
		/// Layout: byte 0 is 0x74, bytes 1-4 are the first four bytes of sensorID's eight-byte
		/// encoding, byte 5 is 0x03, and bytes 6-9 hold calibrateTo in tenths. For example, 123.4
		/// becomes 1234. Convert.ToUInt32 throws on negative or too-large values.
		/// </summary>
		public static byte[] CalibrateFrame(long sensorID, double calibrateTo)
        {
            int messageLength = 10;
            byte[] message = new byte[messageLength];

            message[0] = 0x74;

            Array.Copy(BitConverter.GetBytes(sensorID), 0, message, 1, 4);

            message[0 + 5] = 0x03;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(calibrateTo * 10)), 0, message, 0 + 5 + 1, 4);
        
            return message;
        }

		/// <summary>
		/// A null argument leaves that setting untouched. Values are clamped before they are
		/// stored.
		/// </summary>
		public static void SensorEdit(ISensor sens, double? heartBeat, double? awareStateHeartBeat, double? measurementInterval, double? reArmTime, double? resistanceChangeNegative, double? resistanceChangePositive, int? failedTransmissionsBeforeLinkMode)
        {
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool generalDirty = false;
            bool gen2Dirty = false;
            bool profileDirty = false;

            if (heartBeat != null)
            {
                if (heartBeat < 0.017) { heartBeat = 0.017; }
                if (heartBeat > 720) { heartBeat = 720; }

				if (awareStateHeartBeat != null)
                {
					// Keeps the aware-state interval no longer than the heartbeat.
					if (heartBeat < awareStateHeartBeat)
					{
						awareStateHeartBeat = heartBeat;
					}
				}
				else
                {
					// With no aware value given, the sensor's current active interval is lowered
					// to the new heartbeat; heartBeat is non-null here, so the fallback is never
					// used.
					if (heartBeat < sens.ActiveStateInterval)
					{
						sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;
					}
				}

                // we decided to just take the lesser of the two (mainly for 1.1 backwards compatibility)
                sens.ReportInterval = (double)(heartBeat ?? DefaultReportInterval);

                generalDirty = true;
            }
            // Runs after the heartbeat block, so it sees any value lowered there and caps it again
            // after clamping.
            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017) { awareStateHeartBeat = 0.017; }
                if (awareStateHeartBeat > 720) { awareStateHeartBeat = 720; }

				if (heartBeat != null)
                {
					if (heartBeat < awareStateHeartBeat)
					{
						awareStateHeartBeat = heartBeat;
					}
                }
				else
                {
					if (sens.ReportInterval < awareStateHeartBeat)
					{
						awareStateHeartBeat = sens.ReportInterval;
					}
                }
                    
                    
                sens.ActiveStateInterval = (double)(awareStateHeartBeat ?? DefaultActiveStateInterval);
                generalDirty = true;
            }

            // Set on every call, so ProfileConfigDirty always ends up true.
            sens.MeasurementsPerTransmission = 1;
            profileDirty = true;

            if (measurementInterval != null)
            {
                if (measurementInterval < 0.1) { measurementInterval = 0.1; }
                if (measurementInterval > 43200) { measurementInterval = 43200; }
                // Stored in thousandths: 2.5 becomes 2500.
                sens.MinimumThreshold = Convert.ToInt32((measurementInterval * 1000));
                profileDirty = true;

            }
            if (reArmTime != null)
            {
                if (reArmTime < 0.1) { reArmTime = 0.1; }
                if (reArmTime > 43200) { reArmTime = 43200; }
                sens.MaximumThreshold = Convert.ToInt64((reArmTime * 1000));
                // Compares against MinimumThreshold, which may have just been set above.
                if (sens.MaximumThreshold < sens.MinimumThreshold) { sens.MaximumThreshold = sens.MinimumThreshold; }
                profileDirty = true;

            }
            if (resistanceChangeNegative != null)
            {
                if (resistanceChangeNegative < 0) { resistanceChangeNegative = 0; }
                if (resistanceChangeNegative > 5000) { resistanceChangeNegative = 5000; }
                // Scaled to tenths; the cap of 5000 gives 50000, which fits the 16-bit half it is
                // packed into.
                resistanceChangeNegative = Convert.ToInt32((resistanceChangeNegative * 10));

				// Hysteresis packs two 16-bit values: the low half holds the negative change and
				// the high half the positive change. A negative change of 12.3 puts 123 in the low
				// half.
				sens.Hysteresis = (int)((int)sens.Hysteresis & 0xFFFF0000L) | (ushort)resistanceChangeNegative.Value;

                profileDirty = true;

            }
            if (resistanceChangePositive != null)
            {
                if (resistanceChangePositive < 0) { resistanceChangePositive = 0; }
                if (resistanceChangePositive > 5000) { resistanceChangePositive = 5000; }
                resistanceChangePositive = Convert.ToInt32((resistanceChangePositive * 10));

				sens.Hysteresis = ((int)sens.Hysteresis & 0x0000FFFF) | ((ushort)resistanceChangePositive.Value << 16);

                profileDirty = true;
            }
            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0) { failedTransmissionsBeforeLinkMode = 0; }
                if (failedTransmissionsBeforeLinkMode > 10) { failedTransmissionsBeforeLinkMode = 10; }
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;
                gen2Dirty = true;
            }

            // These are plain assignments, so a group not touched in this call has its flag
            // cleared even if it was set before.
            sens.GeneralConfigDirty = generalDirty;
            sens.GeneralConfig2Dirty = gen2Dirty;
            sens.ProfileConfigDirty = profileDirty;
        }

		/// <summary>
		/// Nothing changes unless the firmware version is above 2.0.0.0. Calibration1 ends up equal
		/// to actual after the multiply-and-divide.
		/// </summary>
		public static void UpdateSensorCalibration(Sensor sensor, int actual, bool sendSensorUpdate)
        {
            Version foundVersion = new Version(sensor.FirmwareVersion);
            if (foundVersion > new Version("2.0.0.0"))
            {
                double usedActual = (int)(actual * 1000);
                sensor.Calibration1 = Convert.ToInt64(usedActual / 1000.0); 
                sensor.ProfileConfigDirty = false;
                sensor.ProfileConfig2Dirty = false;
                sensor.PendingActionControlCommand = sendSensorUpdate;
            }
        }

		public static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> result = _ApplicationBase.GetDefaults(version, platform);
            result["DefaultMinimumThreshold"] = 30000L;
            result["DefaultMaximumThreshold"] = 30000L;
            // 32768500 is 500 × 65536 + 500, so under the packing in SensorEdit both halves hold
            // 500.
            result["DefaultHysteresis"] = 32768500L;
            result["DefaultCalibration1"] = 3600L;
            result["DefaultCalibration2"] = 100000L;
            result["DefaultCalibration3"] = 542000L;
            result["DefaultCalibration4"] = 10000L;

            return result;
        }

		/// <summary>
		/// Unlike SensorEdit, the heartbeat is not clamped here, and passing false for
		/// sendSensorUpdate clears GeneralConfigDirty.
		/// </summary>
		public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
            {
                sens.ActiveStateInterval = sens.ReportInterval;
            }
            sens.GeneralConfigDirty = sendSensorUpdate;
        }
	}


}
