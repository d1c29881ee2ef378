using System;
using System.Collections.Generic;

namespace Belvador
{
    public class LiquidLevel24Base : _ApplicationBase
    {
        /// <summary>
        /// Static members hidden with new are chosen by the type named at the call, so reading
        /// BelvadorApplicationID through _ApplicationBase gets the base member, not this one. The
        /// same holds for ProfileType and GetDefaults.
        /// </summary>
        public new static long BelvadorApplicationID { get { return 36; } }
        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// The height of the liquid.
        /// </summary>
        public double Inch { get; set; }

        /// <summary>
        /// Device assessment.  See non-source help (F1) for assessment meanings.
        /// 
        /// <strong>-1: Lost</strong><br />
        /// The Universal/MWater device is no longer communicating with the sensor.  
        /// Refresh the device and/or component view within the Gateway or MWater to attempt to restore communication.<br />        
        /// -4: Cable Fault<br />
        /// The Universal cannot distinguish between the 2 and 3-wire probe.  In MWater and Gateway see the sensor 
        /// configuration help for transfer on how to determine and set the cable type.<br />        
        /// -3: Hardware Fault<br />
        /// In Gateway see Sensor Details.<br />  
        /// -2: Profile Fault<br />
        /// In MWater and Gateway see Sensor Configuration help for solutions.<br />        
        /// 
        /// 
        /// 0: Normal<br />
        /// The device is/has been sampling and is within minimum, maximum, and/or delta specification thresholds.
        /// 
        /// 1: Below minimum<br />
        /// The sample dropped below a minimum threshold specified by the notification.
        /// 
        /// 2: Above maximum<br />
        /// The sample rose above a maximum threshold specified by the notification.
        /// 
        /// 3: Not in recovery mode-blocked<br />
        /// The transmitter has been blocked from entering recovery mode (back to normal operating mode after serious 
        /// communication errors).
        /// 
        /// 4: Low battery<br />
        /// The device is operating with a low battery.  This is not the same for all types of batteries and may need to be determined 
        /// on a battery-by-battery basis.  
        /// 
        /// 5: Pending Actions<br />
        /// The transmitter is sending attribute commands.  This is used internally by MWater/Gateway.
        /// 
        /// 6: Calibrating<br />
        /// The device is Calibrating.
        /// 
        /// 7: Backlogged<br />
        /// The sensor has sent a transmission that the gateway did not recieve.  TMost events/transmissions are sent 
        /// in multiples to account for this, but this flag is useful to indentify this.
        /// 
        /// 8: Bad batt. Rplc.<br />
        /// The device has a low battery and needs to be replaced.        
        /// </summary>
        public int State { get; set; }

        /// <summary>
        /// Universal Liquid Level Data
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                // A new list is built on each read, in the order State then Inch.
                return new List<Datum>(){
                    new Datum(nameof(State), State),
                    new Datum(nameof(Inch), Inch)
                };
            }
        }

        /// <summary>
        /// Given the raw data (and eventually the sensor state,) creates a LiquidLevel24Base object with it's data populated properly.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static LiquidLevel24Base Create(int state, byte[] rawData)
        {
            LiquidLevel24Base product = new LiquidLevel24Base();
            // Reads the first two bytes as a signed 16-bit value in machine byte order and scales
            // it by 1/100. On a little-endian machine, bytes 0xD0 0x07 give 2000, so Inch is
            // 20.00. Values at or above 0x8000 read as negative. rawData needs at least two bytes
            // or BitConverter throws.
            product.Inch = Convert.ToDouble(BitConverter.ToInt16(rawData, 0)) / 100d;
            product.State = state;
            return product;
        }

        /// <summary>
        /// Gets the sensor defaults for the applicaion.         
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            if (version < new Version("2.5.4.1"))
            {
                defaults["DefaultMinimumThreshold"] = 0L;
                defaults["DefaultMaximumThreshold"] = 2400L;

                defaults["DefaultCalibration1"] = 30000L;
                defaults["DefaultCalibration2"] = 3000L;
                defaults["DefaultCalibration3"] = 157286500L;
                defaults["DefaultCalibration4"] = 90L;
            }
            else
            {
                defaults["DefaultMinimumThreshold"] = 4294967295L;
                defaults["DefaultMaximumThreshold"] = 4294967295L;

                defaults["DefaultCalibration1"] = 6588600L;
                defaults["DefaultCalibration2"] = 52454800L;
                defaults["DefaultCalibration3"] = 104869600L;
                defaults["DefaultCalibration4"] = 157289900L;
            }            
            return defaults;
        }

        /// <summary>
        /// Create a Calibration Frame used to Calibrate the Empty Field (Field+2.5%) for Liquid Level Sensors.
        /// <para>
        /// Create the Calibration Command and Update the Sensors Profile to pass empty field settings to
        /// the base of the tank during calibration
        /// </para>
        /// </summary>
        /// <param name="sensorID">Sensor ID to Send Command TO</param>  
        /// <param name="reading">Reading in CM (entered in inches converted)</param> 
        public static byte[] EmptyCalibration(long sensorID, double reading)
        {
            // This layout is shared by the four liquid level calibration frames. Byte 0 is 116,
            // bytes 1 to 4 hold the sensor ID, byte 5 is 3, byte 6 selects the point (0 empty, 1
            // one-third, 2 two-thirds, 3 full) and byte 7 holds the reading times ten.
            int arraySize = 8;
            byte[] retVal = new byte[arraySize];

            retVal[0] = Convert.ToByte(116);
            // Only the first four of the long's eight bytes are copied. On a little-endian machine
            // these are the low-order bytes, so an ID above 32 bits loses its upper bits.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, retVal, 1, 4);

            retVal[5] = Convert.ToByte(3);
            retVal[6] = Convert.ToByte(0x00);
            // Convert.ToByte rounds to the nearest whole number and throws OverflowException
            // outside 0 to 255, so reading times ten must round into that range. A reading of 9.0
            // is sent as 90.
            retVal[7] = Convert.ToByte(reading * 10d);

            return retVal;
        }

        /// <summary>
        /// The Empty Calibration Field (with Specified Measurement in Inches) will apply to use an additional 2.5% 
        /// empty space in depth in order to accurately detect liquid no longer present in empty field. Calibrate 
        /// Empty Field instead of dropping a probe weight to increase field from 90CM to 92.25CM. 
        /// <para>Specify desired measurement and transfer to sensor update profile with appropriate calibration settings (embedded in method). No specific order to calibration commands. 
        /// Calibration settings will be saved to EEprom but are applied once settings based on specific calibration have actually been applied.
        /// Status LED on probe flashes to indicate calibrations pending.</para>
        /// </summary>         
        /// <param name="sensor">The sensor to perform the action on.</param>                            
        public static void EmptyCalibration(BaseApplication.Sensor sensor)
        {
            // Each sensor-side calibration method sets one field to 0 and another to a fixed
            // value, raises PendingActionControlCommand and clears both profile dirty flags. All
            // other calibration fields keep their values.
            sensor.Calibration1 = 0;
            sensor.Calibration2 = 1;
            sensor.PendingActionControlCommand = true;
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
        }

        /// <summary>
        /// Create a Calibration Frame used to Calibrate 1/3rd (Field/3) of Visible LED Lights for Liquid Level Sensors.
        /// <para>Create the Calibration Command and Update the Sensors Profile with the Specific Reading</para>
        /// </summary>
        /// <param name="sensorID">Sensor ID to Send Command TO</param>  
        /// <param name="reading">Reading in CM (entered in inches converted)</param> 
        public static byte[] OneThirdCalibration(long sensorID, double reading)
        {
            int arraySize = 8;
            byte[] retVal = new byte[arraySize];

            retVal[0] = Convert.ToByte(116);
            Array.Copy(BitConverter.GetBytes(sensorID), 0, retVal, 1, 4);

            retVal[5] = Convert.ToByte(3);
            retVal[6] = Convert.ToByte(0x01);
            retVal[7] = Convert.ToByte(reading * 10d);

            return retVal;
        }

        /// <summary>
        /// The 1/3rd calibration settings are sent to with specificied measurement in inches. With a 48" depth, 1/3 threshold 
        /// would change from 16" to 8". This calibration makes changing field levels straight forward by using voltage measurements 
        /// instead of assessment thresholds.
        /// <br />This calibration method assignes calibration settings embedded in method and applies requested distances to Sensor Update Profile. 
        /// Desired measurements should be specified and pushed in desired order. Specific settings will be saved to EEprom and only applied once calibration settings
        /// have been determined. Status LED flashes on probe in red to indicate settings will be changed once calibration command is pushed to device.
        /// </summary>
        /// <param name="sensor">The sensor to perform the action on.</param>                            
        public static void OneThirdCalibration(BaseApplication.Sensor sensor)
        {
            sensor.Calibration2 = 0;
            sensor.Calibration3 = 8;
            sensor.PendingActionControlCommand = true;
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
        }

        /// <summary>
        /// Create a Calibration Frame used to Calibrate 2/3rd (2*Field/3) of Visible LED Lights for Liquid Level Sensors.
        /// <para>Create the Calibration Command and Update the Sensors Profile with specific reading.</para>
        /// </summary>
        /// <param name="sensorID">Sensor ID to Send Command TO</param>  
        /// <param name="reading">Reading in CM (entered in inches converted)</param> 
        public static byte[] TwoThirdCalibration(long sensorID, double reading)
        {
            int arraySize = 8;
            byte[] retVal = new byte[arraySize];

            retVal[0] = Convert.ToByte(116);
            Array.Copy(BitConverter.GetBytes(sensorID), 0, retVal, 1, 4);

            retVal[5] = Convert.ToByte(3);
            retVal[6] = Convert.ToByte(0x02);
            retVal[7] = Convert.ToByte(reading * 10d);

            return retVal;
        }

        /// <summary>
        /// The 2/3rd calibration settings are sent to with specificied measurement in inches. This calibration 
        /// allows user to define distances to specific calibrations directly instead of using thresholds to determine when LEDs should light up. 
        /// <para>Calibration Parameters are sent in specific order will have to be defined. Changes will be saved to EEprom but only applied once parameters have been sent.
        /// Status LED on probe starts flashing red to indicate that calibration parameters will be applied once pushed to device.</para>
        /// </summary>
        /// <param name="sensor">The sensor to perform the action on.</param>                            
        public static void TwoThirdCalibration(BaseApplication.Sensor sensor)
        {
            // TwoThirdCalibration writes Calibration3 and Calibration4; FullCalibration also writes
            // Calibration4, so whichever of them runs last decides that stored value.
            sensor.Calibration3 = 0;
            sensor.Calibration4 = 16;
            sensor.PendingActionControlCommand = true;
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
        }

        /// <summary>
        /// Create a Calibration Frame used to Calibrate the Full value of Visible LED Lights for Liquid Level Sensors.
        /// <para>Create the Calibration Command and Update the Sensors Profile with the Spefic Reading</para>
        /// </summary>
        /// <param name="sensorId">Sensor ID to Send Command TO</param>  
        /// <param name="reading">Reading in CM (entered in inches converted)</param> 
        public static byte[] FullCalibration(long sensorId, double reading)
        {
            int arraySize = 8;
            byte[] retVal = new byte[arraySize];

            retVal[0] = Convert.ToByte(116);
            Array.Copy(BitConverter.GetBytes(sensorId), 0, retVal, 1, 4);

            retVal[5] = Convert.ToByte(3);
            retVal[6] = Convert.ToByte(0x03);
            retVal[7] = Convert.ToByte(reading * 10d);

            return retVal;
        }

        /// <summary>
        /// The full-range calibration settings are sent to Sensor Update Profile with specified measurement in inches which in this case 
        /// would be the same field as the totale measured distance from the tip of the probe.
        /// <para>Desired measurements should be specified and pushed in specific order. Settings will be saved to EEprom and only applied once all calibration settings 
        /// are ready to be tested with. Status LED on probe indicates that settings have been saved and will be flashing red to indicate that LEDs will be changed once 
        /// calibration command is pushed to device</para>
        /// </summary>
        /// <param name="sensor">The sensor to perform the action on.</param>
        public static void FullCalibration(BaseApplication.Sensor sensor)
        {
            sensor.Calibration4 = 0;
            sensor.Calibration1 = 24;
            sensor.PendingActionControlCommand = true;
            sensor.ProfileConfigDirty = false;
            sensor.ProfileConfig2Dirty = false;
        }

        /// <summary>
        /// Sends a General Configuration 1 to the Sensor File to Update the HeartBeat
        /// </summary>
        /// <param name="sens">Sensor</param>
        /// <param name="heartBeat">Sensor Heat Beat to Update for Sensor</param>        
        /// <param name="sendSensorUpdate">True will Update OTA and Mobile Sense</param>
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartBeat, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;

            // Keeps ActiveStateInterval no greater than ReportInterval. heartBeat itself is stored
            // as given.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
                        
            // This is an assignment, so passing false clears a general update flagged by an
            // earlier call. The other Update methods set their dirty flags the same way.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Universal Liquid Level Specific Command
        /// </summary>
        /// <param name="sens">Sensor to Update</param>
        /// <param name="heartBeat">Sensor Heart Beat to Update for Sensor</param> 
        /// <param name="activeStateHeartBeat">Reporting Interval to Use for Notifications</param>           
        /// <param name="transmitIntervalLink">Frequency Sensor will Check for Pending Messages (0=None, 1=1 Heart Beat, >1unsupported)</param>
        /// <param name="sendSensorUpdate">True will Update OTA and Mobile Sense</param>      
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig1(BaseApplication.Sensor sens, double heartBeat, double activeStateHeartBeat, int transmitIntervalLink, bool sendSensorUpdate)
        {
            sens.ReportInterval = heartBeat;
            sens.ActiveStateInterval = activeStateHeartBeat;

            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;

            // Clamped to 0 to 250, so 300 is stored as 250 and -1 as 0.
            if (transmitIntervalLink < 0)
                transmitIntervalLink = 0;
            else if (transmitIntervalLink > 250)
                transmitIntervalLink = 250;

            sens.TransmitIntervalLink = transmitIntervalLink;

            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Universal Liquid Level Specific Command
        /// </summary>
        /// <param name="sens">Sensor to Update</param>
        /// <param name="recovery">Value between 0=Default and 10 Used for Recovering Communication</param>             
        /// <param name="sendSensorUpdate">True will Update OTA and Mobile Sense</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorGeneralConfig2(BaseApplication.Sensor sens, int recovery, bool sendSensorUpdate)
        {
            // Clamped to 0 to 10 before it is stored.
            if (recovery < 0) recovery = 0;
            if (recovery > 10) recovery = 10;

            sens.Recovery = recovery;
            sens.GeneralConfig2Dirty = sendSensorUpdate;
        }

        /// <summary>
        /// Universal Liquid Level Specific Command
        /// </summary>
        /// <param name="sens">Sensor to Update</param>
        /// <param name="measurementsPerTransmission">Value between 1 and 250 indicating the number of Assessments that are packed into a transmission</param>
        /// <param name="hysteresis">Value between 0 Inches and 5 Inches (0 and 12.7 Cm) indicating the change need to generate event</param>     
        /// <param name="minimumThreshold">Value between 0 Inches and 200 Inches (0 and 508 Cm) indicating the minimum measured liquid level for a normal assessment</param>
        /// <param name="maximumThreshold">Value between 0 Inches and 200 Inches (0 and 508 Cm) indicating the maximum measured liquid level for a normal assessment</param>      
        /// <param name="isInches">Specifies if the measurement units used are Inches (true) or Centimeters (false)</param>
        /// <param name="sendSensorUpdate">True will Update OTA and Mobile Sense</param>
        [Obsolete("This method is deprecated.  Use the SensorEdit method instead.")]
        public static void UpdateSensorProfileConfig1(BaseApplication.Sensor sens, int measurementsPerTransmission, double hysteresis, double minimumThreshold, double maximumThreshold, bool isInches, bool sendSensorUpdate)
        {
            sens.MeasurementsPerTransmission = measurementsPerTransmission;
            Dictionary<string, object> defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);
            long minimumLimit = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);
            long maximumLimit = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

            if (hysteresis < 0d)
                hysteresis = 0d;
            if (hysteresis > 5d)
                hysteresis = 5d;

            // Clamped in the caller's unit and then scaled by 100, so with isInches true, 2 inches
            // is stored as 200.
            sens.Hysteresis = (long)(hysteresis * (isInches ? 1d : 2.54d) * 100d);

            // The (long) casts truncate toward zero, so 12.349 inches gives 1234.
            sens.MinimumThreshold = (long)(isInches ? minimumThreshold * 100 : minimumThreshold.ToCentimeter() * 100);

            // Clamped against the version-dependent values from GetDefaults that SensorEdit uses.
            if (sens.MinimumThreshold < minimumLimit) sens.MinimumThreshold = minimumLimit;
            if (sens.MinimumThreshold > maximumLimit) sens.MinimumThreshold = maximumLimit;

            sens.MaximumThreshold = (long)(isInches ? maximumThreshold * 100 : maximumThreshold.ToCentimeter() * 100);

            sens.ProfileConfigDirty = sendSensorUpdate;
        }

        /// <summary>
        /// Universal Liquid Level Specific Command
        /// </summary>
        /// <param name="sens">Sensor to Update</param>
        /// <param name="reading">Measurement (depth of the tank) of the tank given in Inches.</param>        
        /// <param name="isFull">Specifies the Calibration Mode</param>
        /// <param name="sendSensorUpdate">True will Update OTA and Mobile Sense</param>  
        public static void UpdateSensorCalibration(BaseApplication.Sensor sens, double reading, bool isFull, bool sendSensorUpdate)
        {
            // With isFull set, Calibration2 and Calibration3 are written; otherwise Calibration1
            // and Calibration4. The (short) cast drops the fraction, so 36.9 is stored as 36.
            if(isFull) 
            {
                sens.Calibration2 = 0;
                sens.Calibration3 = (short)reading;
            }
            else
            {
                sens.Calibration1 = 0;
                sens.Calibration4 = (short)reading;
            }

            // The profile dirty flags are cleared either way; sendSensorUpdate only controls
            // PendingActionControlCommand.
            sens.ProfileConfigDirty = false;
            sens.ProfileConfig2Dirty = false;
            sens.PendingActionControlCommand = sendSensorUpdate;
        }

        /// <summary>
        /// Edit the Sensor Config with flexible options to update involved attributes (extra recovery fields use ints not float.)
        /// <para>Settings: (specific values are found in <see cref="GetDefaults(Version, string)"/> and specific <see cref="_ApplicationBase">ApplicationBase</see> code.</para>        
        /// <para>  * heartBeat: The default polling interval the sensor will use when pushing transmissions.</para>
        /// <para>  * awareStateHeartBeat: The default polling interval the sensor will use when pushing transmissions during a notification.</para>
        /// <para>  * measurementsPerTransmission: For applications that support assessing mroe than once per transmission (or measure only frequency, not assessment).</para>
        /// <para>  * minimumThreshold: The minimum threshold for application notifications.</para>        
        /// <para>  * maximumThreshold: The maximum threshold for application notifications.</para>
        /// <para>  * Hysteresis: The amount the sensor needs to move to generate another notification event.</para>
        /// <para>  * failedTransmissionsBeforeLinkMode: The number of failed transmissions before the sensor decides to enter recovery mode.</para>
        /// </summary>
        /// <param name="sens">The sensor to update</param>
        /// <param name="heartBeat">Add a default polling interval (in minutes or fractional minutes) for sensors to push transmissions.</param>
        /// <param name="awareStateHeartBeat">Add a default polling interval (in fractional minutes) for sensors to push transmissions during a notification.</param>
        /// <param name="assessmentsPerHeartBeat">The number of assessments (not applicable for all sensors) per transmission / heart beat</param>
        /// <param name="minimumThreshold">The minimum threshold for a notification trigger.</param>
        /// <param name="maximumThreshold">The maximum threshold for a notification trigger.</param>
        /// <param name="Hysteresis">The hysteresis (difference needed to cause a new notification trigger.)</param>
        /// <param name="failedTransmissionsBeforeLinkMode">The threshold need to attempt to prepare the sensor for a communications recovery.</param>
        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, int? assessmentsPerHeartBeat, double? minimumThreshold, double? maximumThreshold, double? Hysteresis, int? failedTransmissionsBeforeLinkMode)
        {
            // new Version throws if FirmwareVersion is null or not a version string, and nothing
            // on the sensor has been changed yet at that point. Inside this class the call binds
            // to LiquidLevel24Base.GetDefaults, so the threshold limits below follow the firmware
            // version.
            var defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            bool general1 = false;
            bool general2 = false;
            bool profile1 = false;

            // This block must run before the aware-state block, because that block compares
            // against sens.ReportInterval, which only holds the new heart beat once this block has
            // stored it.
            if (heartBeat != null)
            {
                // The limits are in minutes: 0.017 is about one second (1.02 s) and 720 is 12
                // hours.
                if (heartBeat < 0.017) heartBeat = 0.017;
                if (heartBeat > 720) heartBeat = 720;

                // Keeps the aware-state interval no longer than the heart beat. If a new aware
                // value is also given, it is lowered here before its own clamp; otherwise the
                // stored ActiveStateInterval is lowered. For example, heartBeat 10 with
                // awareStateHeartBeat 30 leaves both at 10.
                if (awareStateHeartBeat != null && heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                else if (heartBeat < sens.ActiveStateInterval) sens.ActiveStateInterval = heartBeat ?? DefaultReportInterval;

                // The ?? fallbacks here and in the blocks below never take effect, since the value
                // was already checked for null. They only turn the nullable into a plain number
                // for the assignment.
                sens.ReportInterval = heartBeat ?? DefaultReportInterval;

                general1 = true;
            }

            if (awareStateHeartBeat != null)
            {
                // Same 0.017 to 720 minute limits as the heart beat.
                if (awareStateHeartBeat < 0.017) awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720) awareStateHeartBeat = 720;

                // Caps the aware-state interval at the heart beat from this call, or else at the
                // stored ReportInterval. ActiveStateInterval therefore never ends above
                // ReportInterval when it is set here.
                if (heartBeat != null && heartBeat < awareStateHeartBeat) awareStateHeartBeat = heartBeat;
                else if (sens.ReportInterval < awareStateHeartBeat) awareStateHeartBeat = sens.ReportInterval;

                sens.ActiveStateInterval = awareStateHeartBeat ?? DefaultActiveStateInterval;

                general1 = true;
            }

            if (assessmentsPerHeartBeat != null)
            {
                // Clamped to 1 to 250.
                if (assessmentsPerHeartBeat < 1) assessmentsPerHeartBeat = 1;
                if (assessmentsPerHeartBeat > 250) assessmentsPerHeartBeat = 250;

                sens.MeasurementsPerTransmission = assessmentsPerHeartBeat ?? Convert.ToInt32(defaults["DefaultMeasurementsPerTransmission"]);

                profile1 = true;
            }

            if (minimumThreshold != null)
            {
                // Thresholds are stored in hundredths, so 12.5 becomes 1250. Convert.ToInt64
                // rounds to the nearest whole number with halves going to even, while the (long)
                // casts in UpdateSensorProfileConfig1 truncate.
                long result = Convert.ToInt64(minimumThreshold * 100);

                if (result < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    result = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);

                if (result > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    result = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MinimumThreshold = result;

                profile1 = true;
            }

            if (maximumThreshold != null)
            {
                long result = Convert.ToInt64(maximumThreshold * 100);

                if (result < Convert.ToInt64(defaults["DefaultMinimumThreshold"]))
                    result = Convert.ToInt64(defaults["DefaultMinimumThreshold"]);

                if (result > Convert.ToInt64(defaults["DefaultMaximumThreshold"]))
                    result = Convert.ToInt64(defaults["DefaultMaximumThreshold"]);

                sens.MaximumThreshold = result;

                // The minimum block runs first, so a minimum passed in the same call is the one
                // compared here; with no new minimum the stored one is used. Example: minimum 10
                // and maximum 5 store 1000 for both.
                if (sens.MaximumThreshold < sens.MinimumThreshold)
                    sens.MaximumThreshold = sens.MinimumThreshold;

                profile1 = true;
            }

            if (Hysteresis != null)
            {
                if (Hysteresis < 0d) Hysteresis = 0d;
                if (Hysteresis > 5d) Hysteresis = 5d;

                // No unit conversion is applied; the clamped value is scaled by 100 as given, so
                // 2.5 is stored as 250.
                Int64 h = Convert.ToInt64((Hysteresis * 100));

                sens.Hysteresis = h;

                profile1 = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                // Clamped to 0 to 10 before it is stored as Recovery.
                if (failedTransmissionsBeforeLinkMode < 0) failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10) failedTransmissionsBeforeLinkMode = 10;

                sens.Recovery = failedTransmissionsBeforeLinkMode ?? DefaultRecovery;

                general2 = true;
            }

            // The flags are assigned, not combined with their earlier values, so a call with every
            // argument null clears GeneralConfigDirty, GeneralConfig2Dirty and ProfileConfigDirty.
            // ProfileConfig2Dirty is left as it was.
            sens.GeneralConfigDirty = general1;
            sens.GeneralConfig2Dirty = general2;

            sens.ProfileConfigDirty = profile1;
        }
    }

    public class Control_2Base : _ApplicationBase
    {
        public new static long BelvadorApplicationID { get { return 37; } }

        /// <summary>
        /// Universal SDK2 Data (for C# examples see, <see cref="_ApplicationBase.Data"/>
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>();
            }
        }

        /// <summary>
        /// The profile type of the application.
        /// </summary>
        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// An example Create method to meet the Application/Radio Interface.
        /// </summary>
        /// <param name="state">Direct Argument of Sensor Event,</param>
        /// <param name="rawData">Byte array of value returned from device.</param>         
        public static Control_2Base Create(int state, byte[] rawData)
        {
            // state and rawData are ignored; the object carries no readings and Data is always
            // empty.
            return new Control_2Base();
        }

        /// <summary>
        /// Allows the ability to delivery updated values (default recovery and active state hb) 
        /// on the device given the sensor firmware, generation type, and product ID (so custom products with
        /// altered defaults, will use the proper defaults.
        /// </summary>
        /// <param name="version">The version = to sensor.FirmwareVersion</param>
        /// <param name="platform">The platform = to sensor.GenerationType</param>
        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            // Returns the base defaults unchanged.
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);

            return defaults;
        }
    }

    public class VehicleDetectorBase : _ApplicationBase
    {
        public new static long BelvadorApplicationID { get { return 39; } }
        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Notification state for this sample
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// Traffic Count
        /// </summary>
        public int Count { get; set; }
        /// <summary>
        /// Vehicle Strength
        /// </summary>
        public int Strength { get; set; }
        /// <summary>
        /// Duration of Detection
        /// </summary>
        public int Duration { get; set; }
        /// <summary>
        /// Direction of Detection
        /// </summary>
        public bool Direction { get; set; }


        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>(){
                    new Datum(nameof(State), State),
                    new Datum(nameof(Count), Count),
                    new Datum(nameof(Strength), Strength),
                    new Datum(nameof(Duration), Duration),
                    new Datum(nameof(Direction), Direction)
                };
            }
        }

        public static VehicleDetectorBase Create(int state, byte[] rawData)
        {
            var retval = new VehicleDetectorBase();
            // The two-byte buffer is reused for each field. rawData needs at least six bytes or
            // Array.Copy throws.
            byte[] val = new byte[2];
            retval.State = state;
            Array.Copy(rawData, 0, val, 0, 2);
            // On a little-endian machine byte 1 is the high byte of the count, so its top bit is
            // the direction flag. The bit is removed before the count is read, leaving Count in 0
            // to 32767; bytes 0x05 0x80 give Direction true and Count 5. Direction stays false
            // when the bit is clear.
            if ((val[1] & 0x80) == 0x80)
            {
                retval.Direction = true;
                val[1] -= 0x80;
            }
            retval.Count = BitConverter.ToUInt16(val, 0);
            // Strength and Duration are read unsigned, 0 to 65535.
            Array.Copy(rawData, 2, val, 0, 2);
            retval.Strength = BitConverter.ToUInt16(val, 0);
            Array.Copy(rawData, 4, val, 0, 2);
            retval.Duration = BitConverter.ToUInt16(val, 0);

            return retval;
        }

        public static byte[] CalibrateFrame(long sensorID)
        {
            // Six-byte frame: 116, the first four bytes of the sensor ID, then 3, with no payload.
            int arraySize = 6;
            byte[] retVal = new byte[arraySize];

            retVal[0] = Convert.ToByte(116);
            Array.Copy(BitConverter.GetBytes(sensorID), 0, retVal, 1, 4);

            retVal[5] = Convert.ToByte(3);
            return retVal;
        }

        public new static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultHysteresis"] = 65535L;
            defaults["DefaultMinimumThreshold"] = 0L;
            defaults["DefaultMaximumThreshold"] = 50L;
            defaults["DefaultCalibration1"] = 50L;
            return defaults;
        }
    }

    public class VehicleSpeedBase : _ApplicationBase
    {
        public new static long BelvadorApplicationID { get { return 40; } }
        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Notification state for this sample
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// Vehicle Strength
        /// </summary>
        public int Strength { get; set; }
        /// <summary>
        /// Time in MS
        /// </summary>
        public int TimeMs { get; set; }
        /// <summary>
        /// Direction of Detection
        /// </summary>
        public bool Direction { get; set; }


        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>(){
                    new Datum(nameof(State), State),
                    new Datum(nameof(Strength), Strength),
                    new Datum(nameof(TimeMs), TimeMs),
                    new Datum(nameof(Direction), Direction)
                };
            }
        }

        public static VehicleSpeedBase Create(int state, byte[] rawData)
        {
            var retval = new VehicleSpeedBase();
            byte[] val = new byte[2];
            retval.State = state;
            Array.Copy(rawData, 0, val, 0, 2);
            // Uses the same direction bit as VehicleDetectorBase, here on the strength word, so
            // Strength ranges 0 to 32767; bytes 0x10 0x80 give Direction true and Strength 16.
            // rawData needs at least four bytes.
            if ((val[1] & 0x80) == 0x80)
            {
                retval.Direction = true;
                val[1] -= 0x80;
            }
            retval.Strength = BitConverter.ToUInt16(val, 0);
            Array.Copy(rawData, 2, val, 0, 2);
            // TimeMs is read unsigned, 0 to 65535.
            retval.TimeMs = BitConverter.ToUInt16(val, 0);

            return retval;
        }

        public new static Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultHysteresis"] = 10000L;
            defaults["DefaultMinimumThreshold"] = 50L;
            defaults["DefaultMaximumThreshold"] = 100L;
            defaults["DefaultCalibration1"] = 50L;
            return defaults;
        }
    }

    public class Pressure_4to20maBase : _ApplicationBase
    {
        public new static long BelvadorApplicationID { get { return 41; } }

        public new static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }

        /// <summary>
        /// Calibration Type to meet Manufacturing Standards (Low is 3 and High is 4)
        /// </summary>
        public enum HighLowCalibration
        {
            /// <summary>
            /// Low Calibration (Byte = 3)
            /// </summary>
            low = 3,
            /// <summary>
            /// High Calibration (Byte = 4)
            /// </summary>
            high = 4
        }

        /// <summary>
        /// The range for this measurement is 0-500 PSI but could be adjusted for decimal usage
        /// </summary>
        public double Pressure { get; set; }

        /// <summary>
        /// Universal 4-20mA Pressure Data
        /// </summary>
        public override List<Datum> Data
        {
            get
            {
                return new List<Datum>(){
                    new Datum(nameof(Pressure), Pressure)
                };
            }
        }

        /// <summary>
        /// Given the raw data (and eventually the sensor state,) creates a Pressure_4to20maBase object with it's data populated properly.
        /// </summary>
        /// <param name="state"></param>
        /// <param name="rawData"></param>
        /// <returns></returns>
        public static Pressure_4to20maBase Create(int state, byte[] rawData)
        {
            Pressure_4to20maBase product = new Pressure_4to20maBase();
            // Unsigned 16-bit value scaled by 1/10. On a little-endian machine, bytes 0x88 0x13
            // give 5000, so Pressure is 500.0. state is not stored, since this class has no State
            // property.
            product.Pressure = Convert.ToDouble(BitConverter.ToUInt16(rawData, 0)) / 10d;
            return product;
        }

        /// <summary>
        /// Gets the sensor defaults for the applicaion.         
        /// </summary>
        /// <param name="version"></param>
        /// <param name="platform"></param>
        /// <returns></returns>
        public static new Dictionary<string, object> GetDefaults(Version version, string platform)
        {
            Dictionary<string, object> defaults = _ApplicationBase.GetDefaults(version, platform);
            defaults["DefaultMinimumThreshold"] = 0L;
            defaults["DefaultMaximumThreshold"] = 10000L;
            defaults["DefaultCalibration1"] = 4000L;
            defaults["DefaultCalibration2"] = 20000L;
            defaults["DefaultCalibration3"] = 0L;
            defaults["DefaultCalibration4"] = 1600L;
            return defaults;
        }

        /// <summary>
        /// Get byte array to calibrate current loop using high / low calibration types and set measured pressure reading
        /// </summary>
        /// <param name="sensorID">Sensor to act on</param>
        /// <param name="calibrationType">Type of sensor calibration either low or high</param>
        /// <param name="pressure">PSI to calibrate reading to</param> 
        /// <returns></returns>
        public static byte[] getCalibrationValue(long sensorID, HighLowCalibration calibrationType, int pressure)
        {
            // Clamping to 0 to 5000 keeps Convert.ToInt16 from overflowing and the value within
            // two bytes.
            if (pressure < 0)
                pressure = 0;
            else if (pressure > 5000)
                pressure = 5000;
            int arraySize = 8;
            byte[] retVal = new byte[arraySize];
            retVal[0] = Convert.ToByte(116);
            Array.Copy(BitConverter.GetBytes(sensorID), 0, retVal, 1, 4);
            // Byte 5 carries the enum value: 3 for low, 4 for high.
            retVal[5] = Convert.ToByte(calibrationType);
            // Bytes 6 and 7 hold the pressure as a 16-bit value in machine order, so 500 becomes
            // 0xF4 0x01 on a little-endian machine.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(pressure)), 0, retVal, 6, 2);
            return retVal;
        }
    }
}
