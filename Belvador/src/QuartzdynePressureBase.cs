/*
 * Decodes an eight-byte pressure and temperature report and manages the pressure sensor's
 * settings. Create reads two 32-bit floats, Data exposes them for graphs and reports, and
 * GetDefaults adds threshold and calibration defaults whose ranges match the clamps in SensorEdit.
 * CalibrateFrame builds an eight-byte outbound frame that carries a sensor ID and a temperature.
 * SensorEdit clamps each supplied setting, keeps paired minimum and maximum values in order,
 * stores temperature settings in the calibration fields, and finally assigns four dirty flags.
 */
using System;
using System.Collections.Generic;
using System.Security;
using System.Security.Permissions;
using BaseApplication;

namespace Belvador
{
    
    public class QuartzdynePressureBase : _ApplicationBase
    {
        public static long BelvadorApplicationID { get { return (long)121;  } }
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }
		//#REGION Public Properties*** Do not change this comment.
		public double Pressure { get; set; }
		public double Temperature { get; set; }
		//#ENDREGION Public Properties*** Do not change this comment.		
		
		//custom configuration on what will be shown on the graphs on the website and reports.
		public override List<Datum> Data
        {
            get
            {
                return new List<Datum>()
				{
					//Be sure to update the property values when changing this.
					//#REGION Datum*** Do not change this comment.
                	new Datum("Pressure", Pressure),
                	new Datum("Temperature", Temperature)
					//#ENDREGION Datum*** Do not change this comment.
				};
            }
        }


        //constructor pattern
		public static QuartzdynePressureBase Create(int state, byte[] rawData)
		{

			// Pressure comes from bytes 0-3 and Temperature from bytes 4-7, each a
			// single-precision float in machine byte order widened to double, so rawData needs at
			// least eight bytes.
			QuartzdynePressureBase mcb = new QuartzdynePressureBase();
			//#REGION Parameter Transfer*** Do not change this comment.
			mcb.Pressure = BitConverter.ToSingle(rawData, 0);
			mcb.Temperature = BitConverter.ToSingle(rawData, 4);
			//#ENDREGION Parameter Transfer*** Do not change this comment.
			return mcb;
		}
		//set the default values for a Device being created.  These values should come from the Belvador devices Documentation.
		public static Dictionary<string, object> GetDefaults(Version version, string platform)
		{
			// The pressure threshold defaults of 0 and 30000 equal SensorEdit's pressure clamp,
			// and Calibration1 and Calibration2 at -40 and 225 equal its temperature clamp.
			Dictionary<string, object> dict = _ApplicationBase.GetDefaults(version, platform);
			dict["DefaultHysteresis"] = (Int64)0;
			dict["DefaultMinimumThreshold"] = (Int64)0;
            dict["DefaultMaximumThreshold"] = (Int64)30000;
			dict["DefaultCalibration1"] = (Int64)(-40);
            dict["DefaultCalibration2"] = (Int64)225;
            dict["DefaultCalibration3"] = (Int64)0;
            dict["DefaultCalibration4"] = (Int64)100;
			return dict;
		}

        public static byte[] CalibrateFrame(long sensorID, double temp) {
			//Change the number 8 to be the number of bytes you expect this frame to be.
			Int32 size = 8;
			byte[] rawData = new byte[size];
			rawData[0] = (byte)116;
			// BitConverter yields eight bytes for the long, but only the first four are copied
			// into bytes 1-4; on a little-endian machine these are the ID's low-order bytes.
			Array.Copy(BitConverter.GetBytes(sensorID), 0, rawData, 1, 4);
			//External Sensors will always be 4
			//Internal sensor will always be 3
			rawData[5] = (byte)3;
			// The temperature goes into bytes 6-7 in tenths as a 16-bit integer. Convert.ToInt16
			// rounds to nearest, so 21.37 becomes 213.7 and then 214, written as 0xD6, 0x00 on a
			// little-endian machine. Values beyond about ±3276.7 throw OverflowException.
			Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp * 10)), 0, rawData, 6, 2);
			return rawData;
		}

        /// <summary>
        /// The active-state interval is lowered to the new report interval when it is larger, and
        /// the dirty flag takes sendSensorUpdate as is.
        /// </summary>
        public static void UpdateSensorHeartBeat(Sensor sens, double heartBeat, bool sendSensorUpdate) {
            sens.ReportInterval = heartBeat;
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

		/// <summary>
		/// Null arguments leave their settings untouched. Heartbeat settings mark
		/// GeneralConfigDirty, pressure thresholds and buffer mark ProfileConfigDirty, and the
		/// temperature settings and warm-up time go into Calibration1 through Calibration4 and mark
		/// ProfileConfig2Dirty.
		/// </summary>
		public static void SensorEdit(ISensor sens,
										double? heartBeat,
										double? awareStateHeartBeat,
										int? assessmentsPerHeartBeat,
										Int64? minimumThreshold,
										Int64? maximumThreshold,
										Int64? awareStateBuffer,
										Int64? minimumTempThreshold,
										Int64? maximumTempThreshold,
										Int64? tempAwareStateBuffer,
										Int64? warmUpTime,
										int? failedTransmissionsBeforeLinkMode) {
			
			bool GeneralConfigDirty = false;
            bool GeneralConfig2Dirty = false;
            bool ProfileConfigDirty = false;
            bool ProfileConfig2Dirty = false;
			
			Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);


			if(heartBeat != null)
			{
				if(heartBeat < .017)
					heartBeat = .017;
				if(heartBeat > 720)
					heartBeat = 720;
			
				// With both heartbeats given, the aware value is capped at the clamped heartbeat
				// and written in the next block; with heartBeat alone, the active interval is
				// lowered directly, so 20 against an active interval of 60 sets both to 20.
				if(awareStateHeartBeat != null) {
					if(heartBeat < awareStateHeartBeat)
						awareStateHeartBeat = (double)heartBeat;
				}
				else if (heartBeat < sens.ActiveStateInterval)
					sens.ActiveStateInterval = (double)heartBeat;

				sens.ReportInterval = (double)(heartBeat == null ? DefaultReportInterval : heartBeat);
				GeneralConfigDirty = true;
			}
			if(awareStateHeartBeat != null)
			{
				if(awareStateHeartBeat < .017)
					awareStateHeartBeat = .017;
				if(awareStateHeartBeat > 720)
					awareStateHeartBeat = 720;
				
				// The cap is applied again after the aware value's own clamp; without heartBeat,
				// the sensor's current report interval is the cap.
				if(heartBeat != null) {
					if(heartBeat < awareStateHeartBeat)
						awareStateHeartBeat = (double)heartBeat;
				}
				else if (sens.ReportInterval < awareStateHeartBeat)
					awareStateHeartBeat = (double)sens.ReportInterval;

				sens.ActiveStateInterval = (double)(awareStateHeartBeat == null ? DefaultActiveStateInterval : awareStateHeartBeat);
				GeneralConfigDirty = true;
			}
			// Measurements per transmission are held to 1..250.
			if(assessmentsPerHeartBeat != null)
			{
				if(assessmentsPerHeartBeat < 1)
					assessmentsPerHeartBeat = 1;
				if(assessmentsPerHeartBeat > 250)
					assessmentsPerHeartBeat = 250;
				
				sens.MeasurementsPerTransmission = (int)(assessmentsPerHeartBeat == null ? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]) : assessmentsPerHeartBeat);
				ProfileConfigDirty = true;
			}
			if(minimumThreshold != null)			
			{
				if(minimumThreshold < 0)
					minimumThreshold = 0;
				if(minimumThreshold > 30000)
					minimumThreshold = 30000;
				
				sens.MinimumThreshold = Convert.ToInt64(minimumThreshold);
				ProfileConfigDirty = true;
			}
			// The minimum block runs first, so the maximum is compared with a minimum possibly set
			// in this same call: minimum 500 with maximum 200 stores 500 for both.
			if(maximumThreshold != null)
			{
				if(maximumThreshold < 0)
					maximumThreshold = 0;
				if(maximumThreshold > 30000)
					maximumThreshold = 30000;

				sens.MaximumThreshold = Convert.ToInt64(maximumThreshold);
				if(sens.MaximumThreshold < sens.MinimumThreshold)
					sens.MaximumThreshold = sens.MinimumThreshold;
				ProfileConfigDirty = true;
			}
			if(awareStateBuffer != null)
			{
				if(awareStateBuffer < 0)
					awareStateBuffer = 0;
				if(awareStateBuffer > 1000)
					awareStateBuffer = 1000;
			
				sens.Hysteresis = Convert.ToInt64(awareStateBuffer);		
				ProfileConfigDirty = true;
			}
			if(minimumTempThreshold != null)
			{
				if(minimumTempThreshold < -40)
					minimumTempThreshold = -40;
				if(minimumTempThreshold > 225)
					minimumTempThreshold = 225;
			
				sens.Calibration1 = Convert.ToInt64(minimumTempThreshold);			
				ProfileConfig2Dirty = true;
			}
			// Temperature follows the same order: -50 clamps to -40, and a maximum below the
			// stored Calibration1 is raised to it.
			if(maximumTempThreshold != null)
			{
				if(maximumTempThreshold < -40)
					maximumTempThreshold = -40;
				if(maximumTempThreshold > 225)
					maximumTempThreshold = 225;

				sens.Calibration2 = Convert.ToInt64(maximumTempThreshold);
				if(sens.Calibration2 < sens.Calibration1)
					sens.Calibration2 = sens.Calibration1;
				ProfileConfig2Dirty = true;
			}
			// The temperature buffer is held to 0..50.
			if(tempAwareStateBuffer != null)
			{
				if(tempAwareStateBuffer < 0)
					tempAwareStateBuffer = 0;
				if(tempAwareStateBuffer > 50)
					tempAwareStateBuffer = 50;
	
				sens.Calibration3 = Convert.ToInt64(tempAwareStateBuffer);	
				ProfileConfig2Dirty = true;
			}
			// Warm-up time is held to 100..10000, so 50 is stored as 100.
			if(warmUpTime != null)
			{
				if(warmUpTime < 100)
					warmUpTime = 100;
				if(warmUpTime > 10000)
					warmUpTime = 10000;
			
				sens.Calibration4 = (Int64)(warmUpTime == null ? 1000 : warmUpTime);				
				ProfileConfig2Dirty = true;
			}
			if(failedTransmissionsBeforeLinkMode != null)
			{
				if(failedTransmissionsBeforeLinkMode < 0)
					failedTransmissionsBeforeLinkMode = 0;
				if(failedTransmissionsBeforeLinkMode > 10)
					failedTransmissionsBeforeLinkMode = 10;
				
				sens.Recovery = (int)(failedTransmissionsBeforeLinkMode == null ? DefaultRecovery : failedTransmissionsBeforeLinkMode);		
				GeneralConfig2Dirty = true;
			}
			
			// All four flags are assigned rather than ORed, so groups untouched in this call end
			// up false.
			sens.GeneralConfigDirty = GeneralConfigDirty;
			sens.GeneralConfig2Dirty = GeneralConfig2Dirty;
			sens.ProfileConfigDirty = ProfileConfigDirty;
			sens.ProfileConfig2Dirty = ProfileConfig2Dirty;
        }
    }

}
