/*
 * xUnit tests that pin down the Belvador sensor library and its gateway protocol by feeding
 * hand-built byte payloads and settings through it and checking the decoded values, stored
 * configuration and frames. BelvadorProfileTests covers profile lookup by application ID, payload
 * decoding, default settings and the SensorEdit helpers that write settings into a sensor's
 * configuration fields and mark which config pages are dirty. BelvadorProtocolTests wraps command
 * bodies in MSAPI and MSP frames, re-parses them as if received, and checks CRCs, parsed fields
 * and the typed events raised by the receive handlers. The RendaDex tests reset the static
 * GlobalAPN state before and after, because that state is shared across tests and no gateway can
 * be found here.
 */
using System;
using System.Linq;
using Belvador;
using Xunit;

namespace Tests
{
    public class BelvadorProfileTests
    {
        static BaseApplication.Sensor NewSensor(string platform = "GEN1")
        {
            return new BaseApplication.Sensor { SensorID = 1234, FirmwareVersion = "2.5.0.0", GenerationType = platform, ReportInterval = 120, ActiveStateInterval = 120 };
        }

        /// <summary>
        /// Single throws unless exactly one data item carries the description, so a missing or
        /// duplicated field fails the test.
        /// </summary>
        static object Value(_ApplicationBase app, string description)
        {
            return app.Data.Single(d => d.Description == description).Data;
        }

        [Fact]
        public void Registry_CreatesEveryRegisteredProfile_AndRejectsUnknownIds()
        {
            // Probes IDs 0 through 141 and also 65534. An ID counts as registered when GetType
            // does not throw NotImplementedException, and each registered ID must create a
            // non-null profile from a 32-byte payload and give a profile type.
            int registered = 0;
            foreach (long id in Enumerable.Range(0, 142).Select(i => (long)i).Concat(new[] { 65534L }))
            {
                Type type;
                try { type = _ApplicationBase.GetType(id); }
                catch (NotImplementedException) { continue; }
                registered++;
                Assert.NotNull(_ApplicationBase.CreateApplicationBase(0, new byte[32], id));
                _ApplicationBase.ProfileType(id);
            }
            Assert.Equal(117, registered);

            // A 2-byte payload is enough for these two profiles. ID 2 must be an interval profile
            // and ID 3 a trigger profile.
            Assert.IsType<TemperatureBase>(_ApplicationBase.CreateApplicationBase(0, new byte[2], 2));
            Assert.IsType<Current_CT1MABase>(_ApplicationBase.CreateApplicationBase(0, new byte[2], 55));
            Assert.Equal(eApplicationProfileType.Interval, _ApplicationBase.ProfileType(2));
            Assert.Equal(eApplicationProfileType.Trigger, _ApplicationBase.ProfileType(3));
            var ex = Assert.Throws<NotImplementedException>(() => _ApplicationBase.CreateApplicationBase(0, new byte[32], 20));
            Assert.Equal("ApplicationID: 20 is not implemented", ex.Message);
        }

        [Fact]
        public void Create_DecodesRawPayloadIntoData()
        {
            // The short 225 decodes to 22.5, so the temperature is in tenths. In the count
            // payload, 0x39 0x30 0 0 is little-endian 0x3039, which is 12345.
            Assert.Equal(22.5, Value(_ApplicationBase.CreateApplicationBase(0, BitConverter.GetBytes((short)225), 2), "Temperature"));
            Assert.Equal(true, Value(_ApplicationBase.CreateApplicationBase(0, new byte[] { 1 }, 3), "Open"));
            Assert.Equal(12345, Value(_ApplicationBase.CreateApplicationBase(0, new byte[] { 0x39, 0x30, 0, 0 }, 48), "Count"));

            // The payload holds four little-endian shorts: E8 03 = 1000, F4 01 = 500, D0 07 = 2000
            // and 64 00 = 100. Each is divided by 100, giving 10.0, 5.0, 20.0 and 1.0 in that
            // order.
            var current = _ApplicationBase.CreateApplicationBase(0, new byte[] { 0xE8, 0x03, 0xF4, 0x01, 0xD0, 0x07, 0x64, 0x00 }, 89);
            Assert.Equal(new object[] { 10.0, 5.0, 20.0, 1.0 }, current.Data.Select(d => d.Data));

            // 0x0866 = 2150 gives 21.5 and 0x11C6 = 4550 gives 45.5. The flag byte 0x05 is binary
            // 101, which the test expects to read as Heater on, Cooler off and FanState on.
            var thermostat = _ApplicationBase.CreateApplicationBase(0, new byte[] { 0x66, 0x08, 0xC6, 0x11, 0x05 }, 97);
            Assert.Equal(21.5, Value(thermostat, "Temperature"));
            Assert.Equal(45.5, Value(thermostat, "Humidity"));
            Assert.Equal(true, Value(thermostat, "Heater"));
            Assert.Equal(false, Value(thermostat, "Cooler"));
            Assert.Equal(true, Value(thermostat, "FanState"));

            // The first argument is the sensor state. It comes back as State 2, while 1234 is read
            // in hundredths as 12.34 inches.
            var level = _ApplicationBase.CreateApplicationBase(2, BitConverter.GetBytes((short)1234), 26);
            Assert.Equal(12.34, Value(level, "Inch"));
            Assert.Equal(2, Value(level, "State"));
        }

        [Fact]
        public void Create_ReadsEachFieldAtItsOwnOffset()
        {
            // Three consecutive little-endian uints must come back as 1, 2 and 3 in order. This
            // shows each field is read from its own offset and not from a shared one.
            var dual = _ApplicationBase.CreateApplicationBase(0, new uint[] { 1, 2, 3 }.SelectMany(BitConverter.GetBytes).ToArray(), 69);
            Assert.Equal(new object[] { 1u, 2u, 3u }, dual.Data.Select(d => d.Data));

            var car = _ApplicationBase.CreateApplicationBase(0, new byte[] { 1, 5, 0 }, 119);
            Assert.Equal(new object[] { 1, 5 }, car.Data.Select(d => d.Data));

            // In the 19-byte buffer, 1234 at offset 0 reads as Phase1Average 12.34 and 15 at
            // offset 15 reads as TotalCurrentAccumulation 1.5. All other bytes are left at zero.
            byte[] phases = new byte[19];
            Array.Copy(BitConverter.GetBytes((ushort)1234), 0, phases, 0, 2);
            Array.Copy(BitConverter.GetBytes(15u), 0, phases, 15, 4);
            var meter = (ThreePhase500AmpMeterBase)_ApplicationBase.CreateApplicationBase(0, phases, 129);
            Assert.Equal(12.34, meter.Phase1Average);
            Assert.Equal(1.5, meter.TotalCurrentAccumulation);

            // Byte 0 is the type (1) and bytes 1 to 2, 0xD2 0x04 = 1234, give a weight of 123.4.
            // Byte 3 is the position (7), and the trailing bytes must not affect these values.
            var scale = (Scale_ControllerBase)_ApplicationBase.CreateApplicationBase(2, new byte[] { 1, 0xD2, 0x04, 7, 9, 9 }, 115);
            Assert.Equal(1, scale.Type);
            Assert.Equal(123.4, scale.Weight);
            Assert.Equal(7, scale.Position);

            // Two payloads differ only in byte 6. Setting it to 1 turns on SettingsLockout, while
            // the six data items come out the same shape.
            var multiStage = _ApplicationBase.CreateApplicationBase(0, new byte[] { 0x66, 0x08, 0xC6, 0x11, 0x20, 0, 0, 1, 5, 1 }, 125);
            Assert.Equal(new object[] { 21.5, 45.5, true, false, true, false }, multiStage.Data.Select(d => d.Data));
            Assert.True(((MultiStageThermostatBase)_ApplicationBase.CreateApplicationBase(0, new byte[] { 0x66, 0x08, 0xC6, 0x11, 0x20, 0, 1, 1, 5, 1 }, 125)).SettingsLockout);

            // The same 4700 reading gives 4.7 kOhms with state 0 but 0.0 with state 0x10, so the
            // state argument can suppress the value.
            Assert.Equal(4.7, Value(_ApplicationBase.CreateApplicationBase(0, BitConverter.GetBytes((ushort)4700), 24), "KOhms"));
            Assert.Equal(0.0, Value(_ApplicationBase.CreateApplicationBase(0x10, BitConverter.GetBytes((ushort)4700), 24), "KOhms"));
        }

        [Fact]
        public void GetDefaults_FollowsVersionPlatformAndProfile()
        {
            var gen1 = _ApplicationBase.GetDefaults(new Version("2.5.1.0"), "GEN1");
            Assert.Equal(2, gen1["DefaultTransmitIntervalLink"]);
            Assert.False(gen1.ContainsKey("DefaultTXPowerOptions"));

            var gen2 = _ApplicationBase.GetDefaults(new Version("1.0.14.0"), "GEN2");
            Assert.Equal(30, gen2["DefaultTransmitIntervalTest"]);
            Assert.Equal(6, gen2["DefaultRetryCount"]);

            // A profile's own GetDefaults returns thresholds and calibrations as longs in the
            // sensor's stored units, not as display values.
            var temperature = TemperatureBase.GetDefaults(new Version("2.5.0.0"), "GEN2 POE");
            Assert.Equal(-400L, temperature["DefaultMinimumThreshold"]);
            Assert.Equal(106258L, temperature["DefaultCalibration2"]);
        }

        [Fact]
        public void SensorEdit_ClampsIntoConfigFieldsAndMarksPages()
        {
            BaseApplication.Sensor s = NewSensor();
            // Out-of-range edits are clamped or converted before storing: 1000 for the report
            // interval becomes 720, 0 measurements becomes 1, and a minimum of -50 is stored as
            // -400. Hysteresis 10 is stored as 50. These fields mark the general and profile pages
            // dirty but not general page 2.
            TemperatureBase.SensorEdit(s, 1000, 5, 0, -50, 30, 10, null);
            Assert.Equal(720, s.ReportInterval);
            Assert.Equal(5, s.ActiveStateInterval);
            Assert.Equal(1, s.MeasurementsPerTransmission);
            Assert.Equal(new long[] { -400, 300, 50 }, new[] { s.MinimumThreshold, s.MaximumThreshold, s.Hysteresis });
            Assert.True(s.GeneralConfigDirty && s.ProfileConfigDirty);
            Assert.False(s.GeneralConfig2Dirty);

            // Only Recovery is given, and 20 is stored as 10. The dirty flags must now show just
            // general page 2, so each call leaves the flags describing only its own edit.
            TemperatureBase.SensorEdit(s, null, null, null, null, null, null, 20);
            Assert.Equal(10, s.Recovery);
            Assert.True(s.GeneralConfig2Dirty);
            Assert.False(s.GeneralConfigDirty || s.ProfileConfigDirty);
        }

        [Fact]
        public void SensorEdit_StoresEachSettingWhereItsProfileReadsIt()
        {
            BaseApplication.Sensor water = NewSensor();
            // For water temperature the thresholds live in the profile page, so only
            // ProfileConfigDirty is set.
            WaterTemperatureBase.SensorEdit(water, null, null, null, 10, 20, 1, null);
            Assert.True(water.ProfileConfigDirty);
            Assert.False(water.GeneralConfigDirty);

            BaseApplication.Sensor pir = NewSensor();
            pir.BiStable = 1;
            // Setting the rearm time must keep the BiStable value already in the sensor. This
            // shows the two settings share storage without overwriting each other.
            PIRBase.SensorEdit(pir, null, null, null, 30, null);
            Assert.Equal(30, pir.RearmTime);
            Assert.Equal(1, pir.BiStable);

            BaseApplication.Sensor vibration = NewSensor();
            // A newer firmware version is set first, and the edit is checked through the profile's
            // own getters. 12.3 reads back as 123 and 2.5 as 25, so both are stored in tenths.
            vibration.FirmwareVersion = "16.34.22.5";
            VibrationMeterBase.SensorEdit(vibration, null, null, true, 12.3, 2.5, null, 2, null, 100, null);
            Assert.Equal(new[] { 2, 1, 123, 25, 100 }, new[] { VibrationMeterBase.GetMeasurementMethod(vibration), VibrationMeterBase.GetEnableAveraging(vibration), VibrationMeterBase.GetVibrationAwareThreshold(vibration),
                VibrationMeterBase.GetVibrationAwareBuffer(vibration), VibrationMeterBase.GetVibrationIntensityThreshold(vibration) });

            BaseApplication.Sensor thermostat = NewSensor();
            // Only the three fan settings near the end are given. They must read back unchanged,
            // including the negative cooler start delay.
            MultiStageThermostatBase.SensorEdit(thermostat, null, null, null, null, null, null, null, null,
                null, null, null, null, null, null, null, null, null, null, null, null,
                null, null, null, 720, 100, null, -100, null, null);
            Assert.Equal(720, MultiStageThermostatBase.GetFanOnInterval(thermostat));
            Assert.Equal(100, MultiStageThermostatBase.GetFanStartTimeForHeater(thermostat));
            Assert.Equal(-100, MultiStageThermostatBase.GetFanStartDelayForCooler(thermostat));
            // Bit helpers: setting bit 31 of a uint gives 0x80000000. Clearing bit 0 of a long
            // keeps bit 32, and GetBit(31) is false for 0x100000000.
            Assert.Equal(0x80000000u, 0u.SetBit(true, 31));
            Assert.Equal(0x100000000L, 0x100000001L.SetBit(false, 0));
            Assert.False(0x100000000L.GetBit(31));

            Belvador.Sensor quad = new Belvador.Sensor();
            // 21.5 is stored as 215 in Calibration1, and the last call here writes the value that
            // is checked. An offset of 126 must throw a plain Exception.
            FilteredQuadTemperatureBase.UpdateSensorCalibration(quad, 20, true);
            QuadTemperatureBase.UpdateSensorCalibration(quad, 21.5, true);
            Assert.Equal(215, quad.Calibration1);
            Assert.Throws<Exception>(() => QuadTemperatureBase.UpdateSensorCalibration(quad, 126, true));

            BaseApplication.Sensor pressure = NewSensor();
            pressure.FirmwareVersion = "2.4.0.0";
            pressure.Calibration2 = 40000;
            PressureNPSIBase.UpdateSensorCalibration(pressure, 0, 5, true);
            Assert.Equal(new long[] { 32768, 40000 }, new[] { pressure.Calibration1, pressure.Calibration2 });

            BaseApplication.Sensor meter = NewSensor();
            // A measurement-interval argument of 5 must read back as 300 through the profile
            // getter.
            ThreePhase500AmpMeterBase.SensorEdit(meter, null, null, null, null, null, null, 5, null, null);
            Assert.Equal(300, ThreePhase500AmpMeterBase.GetMeasurementInterval(meter));

            BaseApplication.Sensor single = NewSensor();
            bool saved;
            // Heating and cooling arguments of 20 and 30 must read back as thresholds 30 and 32.
            // The fan period of 200 and interval of 720 come back as given.
            ThermostatBase.SensorEdit(single, null, null, 20, 30, null, null, null, null, null, null, null, null, null, 200, 720, null, null, null, null, out saved);
            Assert.Equal(new double[] { 30, 32 }, new[] { ThermostatBase.GetHeatingThreshold(single), ThermostatBase.GetCoolingThreshold(single) });
            Assert.Equal(new[] { 200, 720 }, new[] { ThermostatBase.GetFanOnPeriod(single), ThermostatBase.GetFanOnInterval(single) });

            BaseApplication.Sensor rtd = NewSensor();
            TemperatureRTDBase.SensorEdit(rtd, null, null, null, 20, 30, null, null);
            Assert.True(rtd.ProfileConfigDirty);

            BaseApplication.Sensor co = NewSensor();
            // The CO meter also carries temperature thresholds, and -20 and 30 must read back
            // exactly.
            CO_MeterBase.SensorEdit(co, null, null, null, null, null, -20, 30, null, null);
            Assert.Equal(new[] { -20.0, 30.0 }, new[] { CO_MeterBase.TemperatureMinimumThreshold(co), CO_MeterBase.TemperatureMaximumThreshold(co) });

            BaseApplication.Sensor pirHumidity = NewSensor();
            // Setters and getters must round-trip 45.5 for humidity and -10 for temperature
            // without loss.
            PIRHumidityBase.SetHumidityMinThresh(pirHumidity, 45.5);
            PIRHumidityBase.SetTemperatureMinThresh(pirHumidity, -10);
            Assert.Equal(new[] { 45.5, -10 }, new[] { PIRHumidityBase.GetHumidityMinThresh(pirHumidity), PIRHumidityBase.GetTemperatureMinThresh(pirHumidity) });

#pragma warning disable CS0618
            // CS0618 is the obsolete-member warning; it is silenced so the older profile-config
            // calls can be called and checked. Both scale their inputs before storing: 20 and 30
            // become 200 and 300, and 2.5 becomes 2500.
            BaseApplication.Sensor legacy = NewSensor();
            TemperatureRTDBase.UpdateSensorProfileConfig1(legacy, 1, 1, 20, 30, false, true);
            Assert.Equal(new long[] { 200, 300 }, new[] { legacy.MinimumThreshold, legacy.MaximumThreshold });
            SeatBase.UpdateSensorProfileConfig1(legacy, 1, 2.5, true);
            Assert.Equal(2500, legacy.MaximumThreshold);
#pragma warning restore CS0618
        }

        [Fact]
        public void CommandBody_IsWrappedInAnMsapiFrame()
        {
            // The body is command byte 0x74, the device 1234 as little-endian D2 04 00 00, type 3,
            // and 225 (E1 00) for 22.5 degrees.
            byte[] body = TemperatureBase.CalibrateFrame(1234, 22.5);
            Assert.Equal(new byte[] { 0x74, 0xD2, 0x04, 0, 0, 3, 0xE1, 0x00 }, body);

            // The frame is 0xC5, a length of 9 (8 body bytes plus the options byte), then the
            // options and the body. The CRC8 of bytes 2 through 10 sits at index 11.
            MSAPI frame = new MSAPI(body, MSAPI.OPTIONS_URGENT);
            Assert.Equal(new byte[] { 0xC5, 9, MSAPI.OPTIONS_URGENT }, frame.frame.Take(3));
            Assert.Equal(body, frame.frame.Skip(3).Take(body.Length));
            Assert.Equal(CRC8.ReturnCRC(frame.frame.Skip(2).Take(9).ToArray(), 9), frame.frame[11]);

            // Re-parsing the sent frame must recover the command and device address. The transmit
            // description must end with the device, type and data bytes.
            MSAPI parsed = new MSAPI(frame.frame);
            Assert.Equal(MSAPI.CMD_APPCMD_REQUEST, parsed.Command);
            Assert.Equal(1234u, parsed.ExtractCMDAddress());
            Assert.EndsWith("Application Command Request (Device: 1234 Type: 3) Data: 0xE1 00 ", parsed.TX_SHandler());
        }
    }

    public class BelvadorProtocolTests
    {
        /// <summary>
        /// Frames a body and parses the frame again, standing in for a message received from the
        /// gateway.
        /// </summary>
        static MSAPI Received(params byte[] body)
        {
            return new MSAPI(new MSAPI(body, MSAPI.OPTIONS_NONE).frame);
        }

        [Fact]
        public void Msapi_ParsesDataMessagesAndChecksTheCrc()
        {
            // Body 0x55 is a data message for sensor 1234 with node descriptor 2, state 0x10 and
            // data E1 00. The test expects 150 to give 3.0 volts, and 0xC4 and 0xB0 to give -60
            // and -80 RSSI.
            MSAPI dm = Received(0x55, 0xD2, 0x04, 0, 0, 0xC4, 0xB0, 150, 2, 0, 0x10, 0xE1, 0x00);
            Assert.Equal(dm.FrameCRC, dm.CalcFrameCRC());
            Assert.Equal(1234, dm.DM_SensorID);
            Assert.Equal(2, dm.DM_NodeDesc);
            Assert.Equal(0x10, dm.DM_State);
            Assert.Equal(new byte[] { 0xE1, 0x00 }, dm.DM_RawData);
            Assert.Equal(3.0, dm.DM_Voltage);
            Assert.Equal(-60, dm.DM_RssiInbound);
            Assert.Equal(-80, dm.DM_RssiOutbound);

            // Body 0x56 adds four date bytes after the ID: 0x10 0x0E 0 0 is 3600, counted in
            // seconds from 2010-01-01. The raw data must still come out as E1 00.
            MSAPI logged = Received(0x56, 0xD2, 0x04, 0, 0, 0x10, 0x0E, 0, 0, 0xC4, 0xB0, 150, 2, 0, 0x10, 0xE1, 0x00);
            Assert.Equal(new DateTime(2010, 1, 1).AddSeconds(3600), logged.DM_MessageDate);
            Assert.Equal(new byte[] { 0xE1, 0x00 }, logged.DM_RawData);

            // Flipping one byte after the frame is built makes the stored CRC disagree with a
            // fresh calculation.
            dm.frame[5] ^= 0xFF;
            Assert.NotEqual(dm.FrameCRC, dm.CalcFrameCRC());
        }

        [Fact]
        public void Msapi_RxHandlerRaisesTypedEvents()
        {
            ActionCtrlEventArgs actl = null;
            MSAPI ack = Received(0x75, 0xD2, 0x04, 0, 0, 3, 0, 0xAA, 0xBB);
            ack.ACTLAck += (s, e) => actl = e;
            // An application-command ack (0x75) must raise ACTLAck carrying the device, command,
            // success status and the trailing data bytes.
            Assert.Contains("AppCommand: Device: 1234 Command: 3 Status: Success", ack.RX_SHandler());
            Assert.Equal(1234, actl.SID);
            Assert.Equal(3, actl.ActionCommand);
            Assert.True(actl.isSuccess);
            Assert.Equal(new byte[] { 0xAA, 0xBB }, actl.Data);

            ReadConfigEventArgs read = null;
            MSAPI sector = Received(new byte[] { 0x71, 0xD2, 0x04, 0, 0, 0x15, 0 }.Concat(Enumerable.Range(1, 16).Select(i => (byte)i)).ToArray());
            // The read-sector ack is parsed with ProtocolVersion 2. The 16 bytes after the section
            // and status bytes become the event's data.
            sector.ProtocolVersion = 2;
            sector.ReadDataAck += (s, e) => read = e;
            sector.RX_SHandler();
            Assert.Equal(0x15, read.ConfigSection);
            Assert.Equal(Enumerable.Range(1, 16).Select(i => (byte)i), read.Data);

            WriteConfigEventArgs written = null;
            MSAPI write = Received(0x73, 0xD2, 0x04, 0, 0, 0x15, 0);
            write.WriteDataAck += (s, e) => written = e;
            write.RX_SHandler();
            Assert.Equal(1234, written.SensorID);

            DataMessageEventArgs data = null;
            MSAPI dm = Received(0x55, 0xD2, 0x04, 0, 0, 0xC4, 0xB0, 150, 2, 0, 0x10, 0xE1, 0x00);
            dm.ProcessData += (s, e) => data = e;
            dm.RX_SHandler();
            Assert.Equal(new byte[] { 0xE1, 0x00 }, data.Data);
            Assert.Equal(3.0, data.Voltage);
        }

        [Fact]
        public void Msapi_HandlerFailureGoesToTheStaticExceptionLog()
        {
            string logged = null;
            EventHandler<StringEventArgs> log = (s, e) => logged = e.Message;
            RendaDex.LogException += log;
            try
            {
                // The handler's exception is caught inside RX_SHandler, which returns an error
                // line and sends the message to the static RendaDex.LogException event.
                MSAPI ack = Received(0x75, 0xD2, 0x04, 0, 0, 3, 0);
                ack.ACTLAck += (s, e) => { throw new InvalidOperationException("handler failed"); };
                Assert.Contains("Error Reporting Action/Control Command - SID:1234", ack.RX_SHandler());
                Assert.Contains("handler failed", logged);
            }
            finally
            {
                // The static event outlives this test, so the handler is removed even when an
                // assert fails.
                RendaDex.LogException -= log;
            }
        }

        [Fact]
        public void Msp_BuildsV1FramesWithCrc8_AndParsesAcks()
        {
            byte[] text = System.Text.Encoding.ASCII.GetBytes("123456789");
            // The test expects 0x94 as the CRC8 of the ASCII digits 1 to 9.
            Assert.Equal(0x94, CRC8.ReturnCRC(text, 9));

            // An MSP v1 frame starts with 0xA1 and a length of 10, and its CRC8 over bytes 3 to 11
            // is placed at index 2.
            MSP cmd = new MSP(MSP.MSPTYPE_MNP, 1234, 0x15, new byte[] { MSP.MTYPE_RDATA, 0x0C });
            Assert.Equal(new byte[] { 0xA1, 10 }, cmd.msp.Take(2));
            Assert.Equal(1234u, cmd.msgID);
            Assert.Equal(0x15, cmd.msgND);
            Assert.Equal(CRC8.ReturnCRC(cmd.msp.Skip(3).Take(9).ToArray(), 9), cmd.msp[2]);

            // An ack carrying the read-data type, sector 0x0C and 32 bytes must raise ReadDataAck
            // for section 12 and match the command it answers. An MDF payload must not match.
            byte[] ackMnp = new byte[] { MSP.MTYPE_ACK, MSP.MTYPE_RDATA, 0x0C }.Concat(Enumerable.Repeat((byte)0x5A, 32)).ToArray();
            MSP ack = new MSP(new MSP(MSP.MSPTYPE_MNP, 1234, 0x15, ackMnp).msp);
            ReadConfigEventArgs read = null;
            ack.ReadDataAck += (s, e) => read = e;
            Assert.Contains("Read Sector- 12", ack.MSP_RX_SHandler());
            Assert.Equal(12, read.ConfigSection);
            Assert.Equal(Enumerable.Repeat((byte)0x5A, 32), read.Data);
            Assert.True(ack.isAck2Command(cmd));
            Assert.False(new MSP(new MSP(MSP.MSPTYPE_MNP, 1234, 0x15, new byte[] { MSP.MTYPE_MDF, 0x01, 0xFF }).msp).isAck2Command(cmd));

            // Corrupting a byte inside the frame makes the receive handler return an empty string,
            // because the CRC no longer matches.
            ack.msp[20] ^= 0xFF;
            Assert.Equal(string.Empty, ack.MSP_RX_SHandler());
        }

        [Fact]
        public void RendaDex_WithoutAGatewayConnectFails()
        {
            GlobalAPN.Reset();
            Assert.False(new RendaDex(IntPtr.Zero).Connect());
            Assert.False(GlobalAPN.present);
            Assert.False(GlobalAPN.APNCommValid);
        }

        [Fact]
        public void RendaDex_QueuesASectorWriteForTheSensor()
        {
            GlobalAPN.Reset();
            try
            {
                RendaDex rd = new RendaDex(IntPtr.Zero);
                // Marks a version 2.0 gateway as present so the write goes into the per-sensor
                // queue instead of being refused.
                GlobalAPN.VersionEnumerator = "2.0";
                GlobalAPN.present = true;
                byte[] data = Enumerable.Range(1, 32).Select(i => (byte)i).ToArray();
                rd.Send_WriteDataSector(1234, 0x14, data);

                // The queued frame carries the sector number at CommandIndex + 5, followed by the
                // 32 data bytes.
                MSAPI queued = rd.WMSGDict_2[1234].Peek();
                Assert.Equal(MSAPI.CMD_WRITE_DATASECTOR_REQUEST, queued.Command);
                Assert.Equal(0x14, queued.frame[queued.CommandIndex + 5]);
                Assert.Equal(data, queued.frame.Skip(queued.CommandIndex + 6).Take(32));
                // The waiting-message notice could not be written to the (absent) device, which closes it.
                Assert.False(GlobalAPN.present);
            }
            finally
            {
                // Reset again so the present flag and queues do not leak into later tests.
                GlobalAPN.Reset();
            }
        }
    }
}
