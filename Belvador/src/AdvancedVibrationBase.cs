/*
 * Decodes messages from a three-axis vibration and temperature sensor into per-axis readings,
 * builds two outgoing command frames, and reads and writes the sensor's configuration. Most
 * settings are packed as bit fields inside shared integer properties on the sensor object. Create
 * turns a state value and a payload into an instance, and its Data list feeds the dashboard.
 * SensorEdit clamps user-entered values, writes them into Hysteresis, MaximumThreshold,
 * Calibration1–3, Recovery and the interval properties, and then sets the dirty flags. The Get/Set
 * pairs read and write the same bit fields, so all of them must agree on one layout; the frequency
 * limits in SensorEdit depend on the sample rate and vibration mode already stored in
 * Calibration1.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace Belvador {
    public class AdvancedVibrationBase : _ApplicationBase {
        //NOTE : Static Variables Must Be Declared Like So
        public static long BelvadorApplicationID { get { return 111; } }   //ProductVersion*100000 + GenerationType;  To Easy Naming, Always Use Folder or Namespace name here;
        public static eApplicationProfileType ProfileType { get { return eApplicationProfileType.Interval; } }          //Choose Either eApplicationProfileType.Interval or eApplicationProfileType.DOTSPulsed  Interval Waits for Timer, DOTSPulse waits for interrupt.

        /// <summary>
        /// Taken from byte 0 of a normal message. It selects which one of the velocity,
        /// acceleration RMS, acceleration peak or displacement triples Create fills (modes 0, 1, 2
        /// and 4); the other triples stay 0.
        /// </summary>
        public int Mode { get; set; }
        public double FrequencyAxisX { get; set; }
        public double FrequencyAxisY { get; set; }
        public double FrequencyAxisZ { get; set; }
        public double VelocityRmsAxisX { get; set; }
        public double VelocityRmsAxisY { get; set; }
        public double VelocityRmsAxisZ { get; set; }
        /// <summary>
        /// Whole numbers, because Create multiplies the raw 16-bit value by ten in integer
        /// arithmetic.
        /// </summary>
        public long AccelerationRmsAxisX { get; set; }
        public long AccelerationRmsAxisY { get; set; }
        public long AccelerationRmsAxisZ { get; set; }
        public double AccelerationPeakAxisX { get; set; }
        public double AccelerationPeakAxisY { get; set; }
        public double AccelerationPeakAxisZ { get; set; }
        public double DisplacementAxisX { get; set; }
        public double DisplacementAxisY { get; set; }
        public double DisplacementAxisZ { get; set; }
        public double CrestFactorAxisX { get; set; }
        public double CrestFactorAxisY { get; set; }
        public double CrestFactorAxisZ { get; set; }
        public int DutyCycle { get; set; }
        public double Temperature { get; set; }

        //Data to Display on Dashboard - The Data Property overides the _ApplicationBase.Data property, and provides a list of name-value pairs.
        public override List<Datum> Data {
            // Builds a new list on every read, with 21 entries in a fixed order. Every
            // mode-dependent field is listed, including those Create left at 0 for the current
            // mode.
            get {
                return new List<Datum>() {
                    new Datum("Mode", Mode),
                    new Datum("FrequencyAxisX", FrequencyAxisX),
                    new Datum("FrequencyAxisY", FrequencyAxisY),
                    new Datum("FrequencyAxisZ", FrequencyAxisZ),
                    new Datum("VelocityRmsAxisX", VelocityRmsAxisX),
                    new Datum("VelocityRmsAxisY", VelocityRmsAxisY),
                    new Datum("VelocityRmsAxisZ", VelocityRmsAxisZ),
                    new Datum("AccelerationRmsAxisX", AccelerationRmsAxisX),
                    new Datum("AccelerationRmsAxisY", AccelerationRmsAxisY),
                    new Datum("AccelerationRmsAxisZ", AccelerationRmsAxisZ),
                    new Datum("AccelerationPeakAxisX", AccelerationPeakAxisX),
                    new Datum("AccelerationPeakAxisY", AccelerationPeakAxisY),
                    new Datum("AccelerationPeakAxisZ", AccelerationPeakAxisZ),
                    new Datum("DisplacementAxisX", DisplacementAxisX),
                    new Datum("DisplacementAxisY", DisplacementAxisY),
                    new Datum("DisplacementAxisZ", DisplacementAxisZ),
                    new Datum("CrestFactorAxisX", CrestFactorAxisX),
                    new Datum("CrestFactorAxisY", CrestFactorAxisY),
                    new Datum("CrestFactorAxisZ", CrestFactorAxisZ),
                    new Datum("DutyCycle", DutyCycle),
                    new Datum("Temperature", Temperature)
                };
            }
        }

        //Static frame generator to allow Belvador to upgrade this sensor to support cloud configuration.
        public static Byte[] BaselinesCalibrateFrame(long sensorID)
        {
            // Six bytes: one leading command byte, four bytes of sensor ID and one sub-command
            // byte.
            int length = 1 + 4 + 1;  
            Byte[] data = new Byte[length];
            data[0] = 116;
            // BitConverter.GetBytes on a long yields eight bytes in host byte order. Copying the
            // first four keeps the low 32 bits on a little-endian host, so any higher ID bits are
            // dropped.
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            // This trailing byte is the only difference in the first six bytes between this frame
            // and CalibrateFrame.
            data[5] = 0x04;
            return data;
        }

        public static Byte[] CalibrateFrame(long sensorID, double temp)
        {
            // Same header as BaselinesCalibrateFrame plus a two-byte temperature, eight bytes in
            // all.
            int length = 1 + 4 + 1 + 2;
            Byte[] data = new Byte[length];
            data[0] = 116;
            Array.Copy(BitConverter.GetBytes(sensorID), 0, data, 1, 4);
            data[5] = 0x03;
            // Convert.ToInt16 rounds to the nearest whole number with ties to even (23.5 becomes
            // 24, 22.5 becomes 22) and throws OverflowException outside the short range. The two
            // bytes are written in host byte order.
            Array.Copy(BitConverter.GetBytes(Convert.ToInt16(temp)), 0, data, 6, 2);
            return data;
        }

        public static AdvancedVibrationBase Create(int state, byte[] rawData)
        {
            AdvancedVibrationBase vibrationNew = new AdvancedVibrationBase();
            // Bit 0x80 of state marks a message without readings. Every field is zeroed and
            // rawData is never read on this path, so it may be null or empty here.
            if ((state & 0x80) == 0x80)
            {
                vibrationNew.Mode = 0;
                vibrationNew.FrequencyAxisX = 0;
                vibrationNew.FrequencyAxisY = 0;
                vibrationNew.FrequencyAxisZ = 0;
                vibrationNew.VelocityRmsAxisX = 0;
                vibrationNew.VelocityRmsAxisY = 0;
                vibrationNew.VelocityRmsAxisZ = 0;
                vibrationNew.AccelerationRmsAxisX = 0;
                vibrationNew.AccelerationRmsAxisY = 0;
                vibrationNew.AccelerationRmsAxisZ = 0;
                vibrationNew.AccelerationPeakAxisX = 0;
                vibrationNew.AccelerationPeakAxisY = 0;
                vibrationNew.AccelerationPeakAxisZ = 0;
                vibrationNew.DisplacementAxisX = 0;
                vibrationNew.DisplacementAxisY = 0;
                vibrationNew.DisplacementAxisZ = 0;
                vibrationNew.CrestFactorAxisX = 0;
                vibrationNew.CrestFactorAxisY = 0;
                vibrationNew.CrestFactorAxisZ = 0;
                vibrationNew.DutyCycle = 0;
                vibrationNew.Temperature = 0;  
            }

            else // Normal message
            {
                // A normal payload is read in sequence: 1 mode byte, three 16-bit frequencies,
                // three 16-bit mode-dependent values, three crest-factor bytes, one duty-cycle
                // byte and a signed 16-bit temperature, 16 bytes in all. A shorter array makes
                // BitConverter or the indexer throw.
                int offset = 0;
                vibrationNew.Mode = rawData[offset];
                offset += 1;
                
                // Fifths of a Hz, divide by five
                vibrationNew.FrequencyAxisX = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 5;
                offset += 2;
                // Each frequency is an unsigned 16-bit value in host byte order; a raw 300 gives
                // 300 / 5 = 60 Hz.
                vibrationNew.FrequencyAxisY = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 5;
                offset += 2;
                vibrationNew.FrequencyAxisZ = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 5;
                offset += 2;

                // Hundredths, divide by hundred
                switch (vibrationNew.Mode)
                {
                    // Mode 0 fills only the velocity triple; a raw 1234 becomes 12.34.
                    case 0:
                        vibrationNew.VelocityRmsAxisX = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 100;
                        offset += 2;
                        vibrationNew.VelocityRmsAxisY = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 100;
                        offset += 2;
                        vibrationNew.VelocityRmsAxisZ = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 100;
                        offset += 2;
                        break;

                    // mg, multiply by ten
                    case 1:
                        // Integer multiply into a long: a raw 150 becomes 1500, so the stored
                        // value never has a fractional part.
                        vibrationNew.AccelerationRmsAxisX = Convert.ToInt64(BitConverter.ToUInt16(rawData, offset)) * 10;     
                        offset += 2;
                        vibrationNew.AccelerationRmsAxisY = Convert.ToInt64(BitConverter.ToUInt16(rawData, offset)) * 10;      
                        offset += 2;
                        vibrationNew.AccelerationRmsAxisZ = Convert.ToInt64(BitConverter.ToUInt16(rawData, offset)) * 10;      
                        offset += 2;
                        break;

                    // mg, multiply by ten
                    case 2:
                        // Uses the same integer math as case 1, then widens the result to double
                        // on assignment.
                        vibrationNew.AccelerationPeakAxisX = Convert.ToInt64(BitConverter.ToUInt16(rawData, offset)) * 10;   
                        offset += 2;
                        vibrationNew.AccelerationPeakAxisY = Convert.ToInt64(BitConverter.ToUInt16(rawData, offset)) * 10;     
                        offset += 2;
                        vibrationNew.AccelerationPeakAxisZ = Convert.ToInt64(BitConverter.ToUInt16(rawData, offset)) * 10;     
                        offset += 2;
                        break;

                    // Hundredths of a micrometer, divide by hundred
                    case 4:
                        // A raw 250 becomes 2.50.
                        vibrationNew.DisplacementAxisX = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 100;       
                        offset += 2;
                        vibrationNew.DisplacementAxisY = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 100;
                        offset += 2;
                        vibrationNew.DisplacementAxisZ = Convert.ToDouble(BitConverter.ToUInt16(rawData, offset)) / 100;
                        offset += 2;
                        break;

                    // Any other mode, such as 3, still occupies the six bytes of this slot. The
                    // offset skips them so the crest-factor bytes stay aligned, and all four
                    // triples stay 0.
                    default:
                        offset += 6;
                        break;
                }

                // Each crest factor is one byte of hundredths added to 1.41, giving a range of
                // 1.41 to 3.96; a raw 59 gives 0.59 + 1.41 = 2.00. The post-increment advances the
                // offset one byte per field.
                vibrationNew.CrestFactorAxisX = Convert.ToDouble(rawData[offset++]) / 100 + 1.41;
                // Converting to long and dividing by 100.0 gives the same double result as the X
                // line's conversion to double.
                vibrationNew.CrestFactorAxisY = Convert.ToInt64(rawData[offset++]) / 100.0 + 1.41;
                vibrationNew.CrestFactorAxisZ = Convert.ToInt64(rawData[offset++]) / 100.0 + 1.41;

                // The raw byte, 0 to 255, is used without scaling.
                vibrationNew.DutyCycle = Convert.ToInt32(rawData[offset++]);

                // Signed tenths: bytes that decode to -25 produce -2.5.
                vibrationNew.Temperature = Convert.ToDouble(BitConverter.ToInt16(rawData, offset)) / 10;
                offset += 2;
            }

            return vibrationNew;
        }

        // Note : If modifications are required to the Belvador Default Values, a static method like this should be used.
        public static new Dictionary<string, object> GetDefaults(Version version, string platform) {
            // Starts from the base defaults, so only the keys overwritten below differ and every
            // other key passes through unchanged.
            Dictionary<string, object> Defaults = _ApplicationBase.GetDefaults(version, platform);
            Defaults["DefaultMeasurementsPerTransmission"] = 1;
            Defaults["DefaultTransmitOffset"] = 0L;
            Defaults["DefaultHysteresis"] = 0L;
            // These packed integers are what the Get methods below split into bit fields, so
            // change them only together with that layout.
            Defaults["DefaultMinimumThreshold"] = 81985136L;
            Defaults["DefaultMaximumThreshold"] = 33554431L;
            Defaults["DefaultCalibration1"] = 7L;
            Defaults["DefaultCalibration2"] = 60L;
            Defaults["DefaultCalibration3"] = 393216250L;
            Defaults["DefaultCalibration4"] = 2647040L;
            return Defaults;
        }

        // The Manage/Edit Screen Calls this method to edit Multiple Parameters at once.  This is useful when updating configurations after calling GetDefaults(version, platform), but can also just update a single parameter.
        // Note : Extra Code does not hurt.  It's better to call this method with more properties than less.
        public static void UpdateSensorHeartBeat(BaseApplication.Sensor sens, double heartbeat, bool sendSensorUpdate)
        {
            // Unlike SensorEdit, this method does not clamp the heartbeat.
            sens.ReportInterval = heartbeat;
            // Keeps the active-state interval no longer than the report interval.
            if (sens.ReportInterval < sens.ActiveStateInterval)
                sens.ActiveStateInterval = sens.ReportInterval;
            // Assigns the flag instead of only setting it, so passing false clears a pending
            // general-config update.
            sens.GeneralConfigDirty = sendSensorUpdate;
        }

        public static void SensorEdit(BaseApplication.ISensor sens, double? heartBeat, double? awareStateHeartBeat, double? VibrationHysteresis, double? VibrationAwareThreshold, double? VibrationSensitivityThreshold, int? SampleRate, int? WindowFunction, int? VibrationMode, int? AccelerometerRange, double? MeasurementInterval, double? FrequencyMin, double? FrequencyMax, int? failedTransmissionsBeforeLinkMode )
        {
            // new Version throws if FirmwareVersion is not a dotted numeric version string, which
            // stops the edit before any field changes.
            Dictionary<string, object> Defaults = GetDefaults(new Version(sens.FirmwareVersion), sens.GenerationType);

            // Each flag tracks one configuration group touched by this call: general for the
            // intervals, general2 for recovery, profile for Hysteresis and MaximumThreshold, and
            // profile2 for Calibration1–3.
            bool general = false;
            bool general2 = false;
            bool profile = false;
            bool profile2 = false;

            if (heartBeat != null)
            {
                // The heartbeat is clamped to the range 0.017–720 before use.
                if (heartBeat < 0.017)
                    heartBeat = 0.017;
                if (heartBeat > 720)
                    heartBeat = 720;
                // If an aware heartbeat is also given, it is capped at this heartbeat. Otherwise
                // the stored active interval is lowered so it never exceeds the new heartbeat. For
                // example, heartBeat 10 with awareStateHeartBeat 30 leaves the aware value at 10.
                if (awareStateHeartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (heartBeat < sens.ActiveStateInterval)
                    sens.ActiveStateInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                sens.ReportInterval = heartBeat ?? _ApplicationBase.DefaultReportInterval;
                general = true;
            }

            if (awareStateHeartBeat != null)
            {
                if (awareStateHeartBeat < 0.017)
                    awareStateHeartBeat = 0.017;
                if (awareStateHeartBeat > 720)
                    awareStateHeartBeat = 720;
                // This block runs after the heartbeat block, so when both values are given the cap
                // uses the already clamped heartbeat. When only the aware value is given, it is
                // capped at the sensor's current ReportInterval.
                if (heartBeat != null)
                {
                    if (heartBeat < awareStateHeartBeat)
                        awareStateHeartBeat = heartBeat;
                }
                else if (sens.ReportInterval < awareStateHeartBeat)
                    awareStateHeartBeat = sens.ReportInterval;
                sens.ActiveStateInterval = awareStateHeartBeat ?? _ApplicationBase.DefaultActiveStateInterval;
                general = true;
            }

            if (VibrationHysteresis != null)
            {
                if (VibrationHysteresis < 0)
                    VibrationHysteresis = 0;
                // Values from 0 to 43200 (30*24*60) are kept; anything above that jumps to 65535,
                // the 16-bit maximum.
                if (VibrationHysteresis > 30 * 24 * 60)		// Only 16 bits
                    VibrationHysteresis = 65535;
                // Convert.ToUInt32 rounds to the nearest whole number with ties to even; it does
                // not truncate.
                uint intVal = Convert.ToUInt32(VibrationHysteresis);
                // Only the low 16 bits of Hysteresis are replaced; the upper half is kept.
                uint mask = (uint)sens.Hysteresis & 0xFFFF0000;
                sens.Hysteresis = mask | (ushort)intVal;
                profile = true;
            }

            if (VibrationAwareThreshold != null)
            {
                // The input is scaled to hundredths before clamping, so 2.5 becomes 250, which is
                // stored in the low 16 bits of MaximumThreshold.
                VibrationAwareThreshold *= 100;
                if (VibrationAwareThreshold < 0)
                    VibrationAwareThreshold = 0;
                if (VibrationAwareThreshold > 65535)	// Only 16 bits
                    VibrationAwareThreshold = 65535;
                uint intVal = Convert.ToUInt32(VibrationAwareThreshold);
                uint mask = (uint)sens.MaximumThreshold & 0xFFFF0000;
                sens.MaximumThreshold = mask | (ushort)intVal;
                profile = true;
            }

            if (VibrationSensitivityThreshold != null)
            {
                // Uses the same hundredths scaling, but writes into the top byte of
                // MaximumThreshold, so the limit is 255 (2.55 as input); 1.5 becomes 150. The
                // lower 24 bits, which include the aware threshold, are kept.
                VibrationSensitivityThreshold *= 100;
                if (VibrationSensitivityThreshold < 0)
                    VibrationSensitivityThreshold = 0;
                if (VibrationSensitivityThreshold > 255)	// Only 8 bits
                    VibrationSensitivityThreshold = 255;
                uint intVal = Convert.ToUInt32(VibrationSensitivityThreshold);
                uint mask = Convert.ToUInt32(sens.MaximumThreshold) & 0x00FFFFFF;
                sens.MaximumThreshold = (intVal & 0xFF) << 24 | mask;
                profile = true;
            }

            // The next four blocks each own one byte of Calibration1: sample rate in bits 0–7,
            // window function in bits 8–15, vibration mode in bits 16–23 and accelerometer range
            // in bits 24–31. Each mask clears only its own byte.
            if (SampleRate != null)
            {
                if (SampleRate < 0)
                    SampleRate = 0;
                // Clamped to 0–16.
                if (SampleRate > 16)	// Only 7 bits		
                    SampleRate = 16;	// 17-27 reserved for future rates.
                uint mask = Convert.ToUInt32(sens.Calibration1) & 0xFFFFFF00;
                sens.Calibration1 = (uint)(mask | (SampleRate.Value & 0xFF));
                profile2 = true;
            }

            if (WindowFunction != null)
            {
                if (WindowFunction < 0)
                    WindowFunction = 0;
                // Clamped to 0–2 and written to byte 1.
                if (WindowFunction > 2)	// Only 8 bits			
                    WindowFunction = 2;
                uint mask = Convert.ToUInt32(sens.Calibration1) & 0xFFFF00FF;
                sens.Calibration1 = (uint)(mask | (WindowFunction.Value << 8));
                profile2 = true;
            }

            if (VibrationMode != null)
            {
                if (VibrationMode < 0)
                    VibrationMode = 0;
                // Clamped to 0–4 and written to byte 2, so mode 3 can be stored even though Create
                // has no case for it.
                if (VibrationMode > 4)	// Only 8 bits		
                    VibrationMode = 4;		// 5,6,7 reserved for future modes
                uint mask = Convert.ToUInt32(sens.Calibration1) & 0xFF00FFFF;
                sens.Calibration1 = (uint)(mask | (VibrationMode.Value << 16));
                profile2 = true;
            }

            if (AccelerometerRange != null)
            {
                if (AccelerometerRange < 0)
                    AccelerometerRange = 0;
                // Clamped to 0–2 and written to the top byte.
                if (AccelerometerRange > 2)		// Only 8 bits		
                    AccelerometerRange = 2;		// 3 reserved for future ranges.
                uint mask = Convert.ToUInt32(sens.Calibration1) & 0x00FFFFFF;
                sens.Calibration1 = (uint)(mask | (AccelerometerRange.Value << 24));
                profile2 = true;
            }

            if (MeasurementInterval != null)
            {
                if (MeasurementInterval < 0.017)
                    MeasurementInterval = 0.017;
                if (MeasurementInterval > 30 * 24)	// Only 16 bits
                    MeasurementInterval = 30 * 24;
                // After clamping to 0.017–720, the value is multiplied by 60 and truncated by the
                // ushort cast. An input of 10 becomes 600, and the 720 ceiling gives 43200, which
                // fits in 16 bits.
                MeasurementInterval = MeasurementInterval * 60;
                uint mask = (uint)sens.Calibration2 & 0xFFFF0000;
                sens.Calibration2 = mask | ((ushort)MeasurementInterval.Value);
                profile2 = true;
            }

            // Both limits must be given for either one to be written. Sample rate and mode are
            // read back from Calibration1, so a SampleRate or VibrationMode set earlier in this
            // same call already decides the allowed range.
            if (FrequencyMin != null && FrequencyMax != null)
            {
                int sampleRate = GetSampleRate(sens);
                int vibrationMode = GetVibrationMode(sens);
                double hardboundsMin = 0;
                double hardboundsMax = 0;

                // The allowed range depends on mode and sample rate. Modes 1 and 2 share a table,
                // every mode other than 0, 1, 2 and 4 uses the last table, and sample rates not
                // listed fall to each table's default row.
                switch (vibrationMode)
                {
                    case 0:
                        switch (sampleRate)
                        {
                            case 1: hardboundsMin = 0.5859375; hardboundsMax = 9.375; break;
                            case 2: hardboundsMin = 1.171875; hardboundsMax = 18.75; break;
                            case 3: hardboundsMin = 2.34375; hardboundsMax = 37.5; break;
                            case 4: hardboundsMin = 4.6875; hardboundsMax = 75; break;
                            case 5: hardboundsMin = 9.375; hardboundsMax = 150; break;
                            case 6: hardboundsMin = 18.75; hardboundsMax = 300; break;
                            case 7: hardboundsMin = 37.5; hardboundsMax = 600; break;
                            case 13: hardboundsMin = 150; hardboundsMax = 2400; break;
                            case 14: hardboundsMin = 300; hardboundsMax = 4800; break;
                            case 15: hardboundsMin = 600; hardboundsMax = 6500; break;
                            default: hardboundsMin = 75; hardboundsMax = 1200; break;
                        }
                        break;
                    case 1:
                    case 2:
                        switch (sampleRate)
                        {
                            case 1: hardboundsMin = 0.390625; hardboundsMax = 9.375; break;
                            case 2: hardboundsMin = 0.78125; hardboundsMax = 18.75; break;
                            case 3: hardboundsMin = 1.5625; hardboundsMax = 37.5; break;
                            case 4: hardboundsMin = 3.125; hardboundsMax = 75; break;
                            case 5: hardboundsMin = 6.25; hardboundsMax = 150; break;
                            case 6: hardboundsMin = 12.5; hardboundsMax = 300; break;
                            case 7: hardboundsMin = 25; hardboundsMax = 600; break;
                            case 13: hardboundsMin = 100; hardboundsMax = 2400; break;
                            case 14: hardboundsMin = 200; hardboundsMax = 4800; break;
                            case 15: hardboundsMin = 400; hardboundsMax = 6500; break;
                            default: hardboundsMin = 50; hardboundsMax = 1200; break;
                        }
                        break;
                    case 4:
                        switch (sampleRate)
                        {
                            case 1: hardboundsMin = 0.78125; hardboundsMax = 9.375; break;
                            case 2: hardboundsMin = 1.5625; hardboundsMax = 18.75; break;
                            case 3: hardboundsMin = 3.125; hardboundsMax = 37.5; break;
                            case 4: hardboundsMin = 6.25; hardboundsMax = 75; break;
                            case 5: hardboundsMin = 12.5; hardboundsMax = 150; break;
                            case 6: hardboundsMin = 25; hardboundsMax = 300; break;
                            case 7: hardboundsMin = 50; hardboundsMax = 600; break;
                            case 13: hardboundsMin = 200; hardboundsMax = 2400; break;
                            case 14: hardboundsMin = 400; hardboundsMax = 4800; break;
                            case 15: hardboundsMin = 800; hardboundsMax = 6500; break;
                            default: hardboundsMin = 100; hardboundsMax = 1200; break;
                        }
                        break;
                    default:		// vibrationMode == 3 || vibrationMode == 0x100
                        switch (sampleRate)
                        {
                            case 1: hardboundsMin = 0.1953125; hardboundsMax = 9.375; break;
                            case 2: hardboundsMin = 0.390625; hardboundsMax = 18.75; break;
                            case 3: hardboundsMin = 0.78125; hardboundsMax = 37.5; break;
                            case 4: hardboundsMin = 1.5625; hardboundsMax = 75; break;
                            case 5: hardboundsMin = 3.125; hardboundsMax = 150; break;
                            case 6: hardboundsMin = 6.25; hardboundsMax = 300; break;
                            case 7: hardboundsMin = 12.5; hardboundsMax = 600; break;
                            case 13: hardboundsMin = 50; hardboundsMax = 2400; break;
                            case 14: hardboundsMin = 100; hardboundsMax = 4800; break;
                            case 15: hardboundsMin = 200; hardboundsMax = 6500; break;
                            default: hardboundsMin = 25; hardboundsMax = 1200; break;
                        }
                        break;
                }
                double lower = FrequencyMin ?? 0;
                double upper = FrequencyMax ?? 0;

                // Enforce boundry conditions
                if (lower < hardboundsMin) lower = hardboundsMin;
                // Both ends are clamped into the hard range first. For example, mode 0 with sample
                // rate 4 gives a range of 4.6875–75, so a request of 2 to 100 becomes 4.6875 to
                // 75.
                if (lower > hardboundsMax) lower = hardboundsMax;
                if (upper < hardboundsMin) upper = hardboundsMin;
                if (upper > hardboundsMax) upper = hardboundsMax;

                // If the request was inverted, upper is raised to lower so the pair stays ordered.
                if (upper < lower)
                {
                    upper = lower;
                }
                if (lower > upper)
                {
                    lower = upper;
                }

                // Frequencies are stored in tenths and the ushort cast truncates, so 4.6875
                // becomes 46.875 and then 46, and 75 becomes 750.
                lower *= 10;	// Note: Multiply Double Before Casting To Int
                upper *= 10;

                // Lower goes in the low 16 bits of Calibration3 and upper in the high 16 bits, the
                // same layout that GetMinFrequency and GetMaxFrequency read.
                uint mask = (uint)sens.Calibration3 & 0xFFFF0000;
                sens.Calibration3 = mask | (ushort)lower;
                mask = Convert.ToUInt32(sens.Calibration3) & 0x0000FFFF;
                sens.Calibration3 = (int)(mask | ((ushort)upper << 16));
                profile2 = true;
            }

            if (failedTransmissionsBeforeLinkMode != null)
            {
                if (failedTransmissionsBeforeLinkMode < 0)
                    failedTransmissionsBeforeLinkMode = 0;
                if (failedTransmissionsBeforeLinkMode > 10)
                    failedTransmissionsBeforeLinkMode = 10;
                // Clamped to 0–10.
                sens.Recovery = failedTransmissionsBeforeLinkMode ?? _ApplicationBase.DefaultRecovery;
                general2 = true;
            }

            // The flags are assigned, not OR-ed, so any group this call did not touch is marked
            // clean even if it was dirty before.
            sens.GeneralConfigDirty = general;
            sens.GeneralConfig2Dirty = general2;
            sens.ProfileConfigDirty = profile;
            sens.ProfileConfig2Dirty = profile2;
        }

        /// <summary>
        /// Stores value without scaling in the low 16 bits of Hysteresis; the cast keeps only the
        /// low 16 bits of value.
        /// </summary>
        public static void SetVibrationHysteresis(BaseApplication.ISensor sens, int value)
        {
            uint mask = (uint)sens.Hysteresis & 0xFFFF0000;
            sens.Hysteresis = mask | ((ushort)value);
        }

        public static int GetVibrationHysteresis(BaseApplication.ISensor sens)
        {
            int mode = GetVibrationMode(sens);
            int data = Convert.ToInt32(sens.Hysteresis & 0x0000FFFF);
            switch (mode)
            {
                case 1:
                case 2:
                    if (new Version(sens.FirmwareVersion) >= new Version("10.23.13.9"))
                    {
                        data *= 10;
                    }
                    break;

                case 0:
                case 4:
                default:
                    break;
            }

            return data;
        }

        /// <summary>
        /// MinimumThreshold holds the minimum temperature in its low 16 bits and the maximum in its
        /// high 16 bits. The half being written is cleared first, which makes + behave like |.
        /// </summary>
        public static void SetTempThreshMin(BaseApplication.ISensor sens, int value)
        {
            int mask = (int)((int)sens.MinimumThreshold & 0xFFFF0000);
            sens.MinimumThreshold = (int)(mask + ((ushort)value));
        }

        public static int GetTempThreshMin(BaseApplication.ISensor sens)
        {
            // The (short)(ushort) cast sign-extends the 16-bit half, so a stored 0xFFFB reads back
            // as -5.
            return (short)(ushort)Convert.ToInt32(sens.MinimumThreshold & 0x0000FFFF);
        }

        public static void SetTempThreshMax(BaseApplication.ISensor sens, int value)
        {
            // Keeps the low half, which holds the minimum, and replaces the high half.
            int mask = Convert.ToInt32(sens.MinimumThreshold & 0x0000FFFF);
            sens.MinimumThreshold = (int)(mask + ((ushort)value << 16));
        }

        public static int GetTempThreshMax(BaseApplication.ISensor sens)
        {
            // Shifts the high half down through uint so no sign bits come in, then sign-extends it
            // like GetTempThreshMin.
            return (short)(ushort)(((uint)sens.MinimumThreshold) >> 16);
        }

        /// <summary>
        /// Unlike SensorEdit, this method does not multiply by 100. The caller supplies the value
        /// in stored units, and the ushort cast truncates it.
        /// </summary>
        public static void SetVibrationAwareThreshold(BaseApplication.ISensor sens, double value)
        {
            int mask = (int)((int)sens.MaximumThreshold & 0xFFFF0000);
            sens.MaximumThreshold = (int)(mask + ((ushort)value));
        }

        /// <summary>
        /// Reads the low 16 bits of MaximumThreshold. Modes 0 and 4 return hundredths (250 reads as
        /// 2.5). Modes 1 and 2 return the raw value, or the raw value times 10 depending on the
        /// firmware version. Any other mode returns 0.
        /// </summary>
        public static double GetVibrationAwareThreshold(BaseApplication.ISensor sens)
        {    
            double ret = 0;
            int mode = GetVibrationMode(sens);
            int data = Convert.ToInt32((uint)sens.MaximumThreshold & 0x0000FFFF);
            switch (mode)
            {
                case 1:
                case 2:
                    if (new Version(sens.FirmwareVersion) >= new Version("10.23.13.9"))
                    {
                        ret = Convert.ToDouble(Math.Truncate(data * 10.0));
                    }
                    else
                    {
                        ret = Convert.ToDouble(data);
                    }
                    break;

                case 0:
                case 4:
                    ret = Convert.ToDouble(data / 100.0);
                    break;
            }
            return ret;
        }

        /// <summary>
        /// Scales to hundredths and keeps only the low 8 bits of the result in the top byte, with
        /// no clamp. An input of 3.0 gives 300, whose low byte, 44, is what gets stored.
        /// </summary>
        public static void SetVibrationSensitivityThreshold(BaseApplication.ISensor sens, double value)
        {
            value = value * 100;
            uint mask = (uint)sens.MaximumThreshold & 0x00FFFFFF;
            sens.MaximumThreshold = (uint)(value) << 24 & 0xFF000000 | mask;
        }

        public static double GetVibrationSensitivityThreshold(BaseApplication.ISensor sens)
        {
            // The top byte of MaximumThreshold divided by 100, so 150 reads as 1.5.
            int sensorVal = (int)(Convert.ToUInt32(sens.MaximumThreshold & 0xFF000000) >> 24);
            return sensorVal / 100.0;
        }

        /// <summary>
        /// Writes byte 0 of Calibration1 without a range check; the 0–16 clamp is applied only in
        /// SensorEdit.
        /// </summary>
        public static void SetSampleRate(BaseApplication.ISensor sensor, int value)
        {
            uint mask = Convert.ToUInt32(sensor.Calibration1) & 0xFFFFFF00;
            sensor.Calibration1 = (uint)(mask | (value & 0xFF)); 
        }

        public static int GetSampleRate(BaseApplication.ISensor sensor)
        {
            return Convert.ToInt32(Convert.ToUInt32(sensor.Calibration1) & 0xFF);
        }

        public static void SetWindowFunction(BaseApplication.ISensor sensor, int value)
        {
            // Writes byte 1 of Calibration1 and keeps the other three bytes.
            uint mask = Convert.ToUInt32(sensor.Calibration1) & 0xFFFF00FF;
            sensor.Calibration1 = (uint)(mask | value << 8);
        }

        public static int GetWindowFunction(BaseApplication.ISensor sensor)
        {
            return (Convert.ToInt32(Convert.ToUInt32(sensor.Calibration1) & 0xFF00) >> 8);
        }

        public static void SetVibrationMode(BaseApplication.ISensor sensor, int value)
        {
            uint mask = Convert.ToUInt32(sensor.Calibration1) & 0xFF00FFFF;
            sensor.Calibration1 = (uint)(mask | value << 16);
        }

        /// <summary>
        /// Byte 2 of Calibration1. SensorEdit's frequency limits and the hysteresis and
        /// aware-threshold getters all branch on it.
        /// </summary>
        public static int GetVibrationMode(BaseApplication.ISensor sensor)
        {
            return (Convert.ToInt32(Convert.ToUInt32(sensor.Calibration1) & 0xFF0000) >> 16);
        }

        public static void SetAccelerometerRange(BaseApplication.ISensor sensor, int value)
        {
            uint mask = Convert.ToUInt32(sensor.Calibration1) & 0x00FFFFFF;
            sensor.Calibration1 = (uint)(mask | value << 24);
        }

        public static int GetAccelerometerRange(BaseApplication.ISensor sensor)
        {
            // The top byte of Calibration1, shifted down through uint so the result is 0–255.
            return (int)((Convert.ToUInt32(sensor.Calibration1) & 0xFF000000) >> 24);
        }

        /// <summary>
        /// Stores value truncated to 16 bits, without the times-60 scaling that SensorEdit applies.
        /// </summary>
        public static void SetMeasurementInterval(BaseApplication.ISensor sens, double value)
        {
            uint mask = (uint)sens.Calibration2 & 0xFFFF0000;
            sens.Calibration2 = mask + ((ushort)value);
        }

        public static int GetMeasurementInterval(BaseApplication.ISensor sens)
        {
            // Returns the stored value as written; SensorEdit writes its input times 60.
            return Convert.ToInt32(sens.Calibration2 & 0x0000FFFF);
        }

        /// <summary>
        /// Stored in tenths, so 37.5 becomes 375 in the low 16 bits of Calibration3.
        /// </summary>
        public static void SetMinFrequency(BaseApplication.ISensor sens, double value)
        {
            value = value * 10; 	// Note: Multiply Double Before Casting To Int
            uint mask = (uint)sens.Calibration3 & 0xFFFF0000;
            sens.Calibration3 = mask + ((ushort)value);
        }

        public static double GetMinFrequency(BaseApplication.ISensor sens)
        {
            // Divides the stored tenths back, so 375 reads as 37.5.
            double data = Convert.ToDouble((sens.Calibration3 & 0x0000FFFF) / 10.0);
            return data;
        }

        public static void SetMaxFrequency(BaseApplication.ISensor sens, double value)
        {
            value = value * 10;		// Note: Multiply Double Before Casting To Int
            int mask = Convert.ToInt32(sens.Calibration3 & 0x0000FFFF);
            // Keeps the low half, which holds the minimum frequency, and places the new tenths
            // value in the high half.
            sens.Calibration3 = (int)(mask + ((ushort)value << 16));
        }

        public static double GetMaxFrequency(BaseApplication.ISensor sens)
        {
            // The uint cast makes the shift fill with zeros, so a high half of 0x8000 or more
            // still reads as a positive number.
            double data = Convert.ToDouble(((uint)sens.Calibration3 >> 16) / 10.0);
            return data;
        }

        /// <summary>
        /// Calibration4 holds the harmonic peak setting in its low 16 bits and the RMS setting in
        /// its high 16 bits. The setters store values without scaling and the getters multiply by
        /// 10, so a stored 12 reads as 120.
        /// </summary>
        public static void SetHarmonicPeakAware(BaseApplication.ISensor sens, int value)
        {
            uint mask = (uint)sens.Calibration4 & 0xFFFF0000;
            sens.Calibration4 = mask + ((ushort)value);
        }

        public static int GetHarmonicPeakAware(BaseApplication.ISensor sens)
        {
            int data = Convert.ToInt32(sens.Calibration4 & 0x0000FFFF);
            return Convert.ToInt32(data * 10);
        }

        public static void SetHarmonicRMSAware(BaseApplication.ISensor sens, int value)
        {
            int mask = Convert.ToInt32(sens.Calibration4 & 0x0000FFFF);
            sens.Calibration4 = (int)(mask + ((ushort)value << 16));
        }

        public static int GetHarmonicRMSAware(BaseApplication.ISensor sens)
        {
            // The uint cast keeps the shifted high half non-negative before the multiply by 10.
            int data = Convert.ToInt32((uint)sens.Calibration4 >> 16);
            return Convert.ToInt32(data * 10);
        }
    }
}
