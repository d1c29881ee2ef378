/*
 * Tests for the server's entities: gateway, sensor, data message and config rows saved and
 * reloaded through the schema script, the ECDH session-key exchange, and the bytes a temperature
 * sensor's config edit produces. Each database test calls TestDatabase.Fresh first, so it starts
 * on an empty SQLite file and no rows carry over between tests. The key and config-page tests work
 * on in-memory objects only. The BouncyCastle types are reached through the extern alias.
 */
extern alias PortableBouncyCastle;
using System;
using System.Linq;
using Belvador;
using Xunit;

namespace Tests
{
    public class ServerEntitiesTests
    {
        [Fact]
        public void GatewayAndSensor_SaveAndLoad_ThroughTheSchemaScript()
        {
            TestDatabase.Fresh(DataBaseScript.CreateScript);

            Gateway gateway = new Gateway
            {
                GatewayTypeID = 7, CSNetID = 55, MacAddress = "A1B2C3D4E5F6", ReportInterval = 2.5, IsDirty = true,
                GatewayPowerMode = (eGatewayPowerMode)3, SecurityKey = Enumerable.Range(1, 16).Select(i => (byte)i).ToArray(),
                LastCommunicationDate = new DateTime(2024, 5, 6, 7, 8, 9)
            };
            gateway.Save();
            // Matching GatewayID shows that Save wrote the new id back to the object.
            Gateway loaded = Gateway.LoadByMAC("A1B2C3D4E5F6");
            Assert.Equal(gateway.GatewayID, loaded.GatewayID);
            Assert.Equal(2.5, loaded.ReportInterval);
            Assert.True(loaded.IsDirty);
            // IgnoreData is never set, so this checks that its default survives the round trip.
            Assert.False(loaded.IgnoreData);
            Assert.Equal((eGatewayPowerMode)3, loaded.GatewayPowerMode);
            Assert.Equal(gateway.LastCommunicationDate, loaded.LastCommunicationDate);
            // The stored 16-byte key (1 through 16) is compared through EqualToSecurityKey.
            Assert.True(loaded.EqualToSecurityKey(gateway.SecurityKey));
            Assert.Single(loaded.ServerPublicKey);

            // A negative threshold checks that the sign survives storage.
            Sensor sensor = new Sensor { CSNetID = 55, ApplicationID = 2, FirmwareVersion = "2.5.0.0", MinimumThreshold = -400, PendingActionControlCommand = true };
            // Commands of 6 and 7 bytes check that both order and each length come back intact.
            sensor.ActionControlCommands.Add(new byte[] { 0x74, 1, 0, 0, 0, 3 });
            sensor.ActionControlCommands.Add(new byte[] { 0x74, 1, 0, 0, 0, 4, 9 });
            sensor.Save();
            Sensor loadedSensor = Sensor.LoadByCsNetID(55).Single();
            Assert.Equal(-400, loadedSensor.MinimumThreshold);
            Assert.True(loadedSensor.PendingActionControlCommand);
            Assert.Equal(sensor.ActionControlCommands, loadedSensor.ActionControlCommands);
            Assert.Equal(1, Sensor.totalCount());
        }

        [Fact]
        public void DataMessage_BulkInsert_ThenLoadBySensorAndDateRange_NewestFirstWithinRange()
        {
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            DateTime day = new DateTime(2021, 11, 8);
            // Sensor 9 gets messages at hours 1, 5 and 30, only hour 5 on gateway 2; the sensor 8
            // message at hour 2 is in range but belongs to another sensor.
            DataMessage.BulkInsert(new[] { 1, 5, 30 }
                .Select(h => new DataMessage { DataMessageGUID = Guid.NewGuid(), SensorID = 9, GatewayID = h == 5 ? 2 : 1, MessageDate = day.AddHours(h), Data = h.ToString() })
                .Concat(new[] { new DataMessage { DataMessageGUID = Guid.NewGuid(), SensorID = 8, GatewayID = 1, MessageDate = day.AddHours(2), Data = "other" } })
                .ToList());

            // The range ends 24 hours after day, so hour 30 is excluded; newest first gives 5 then
            // 1, and a limit of 10 cuts nothing.
            Assert.Equal(new[] { "5", "1" }, DataMessage.LoadBySensorAndDateRange(9, day, day.AddDays(1), 10).Select(m => m.Data));
            // A limit of 1 keeps only the newest in-range message.
            Assert.Equal(new[] { "5" }, DataMessage.LoadBySensorAndDateRange(9, day, day.AddDays(1), 1).Select(m => m.Data));
            // With the fifth argument 1, only hour 1's message is expected: among in-range sensor
            // 9 rows it is the only one on gateway 1 and the older of the two.
            Assert.Equal(new[] { "1" }, DataMessage.LoadBySensorAndDateRange(9, day, day.AddDays(1), 10, 1).Select(m => m.Data));
        }

        [Fact]
        public void ConfigData_AppSettingsDefault_SetAndSaveRoundTrip()
        {
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            // A missing key yields null without a default and the default when one is given;
            // FindValue yields an empty string instead.
            Assert.Null(ConfigData.AppSettings("Addresses"));
            Assert.Equal("False", ConfigData.AppSettings("SkipDownMessages", "False"));
            Assert.Equal("", ConfigData.FindValue("Addresses"));

            ConfigData.SetAppSettings("Addresses", "127.0.0.1:3000");
            ConfigData item = ConfigData.Find("Addresses");
            item.Value = "127.0.0.1:3001|127.0.0.1:3002";
            item.Save();

            // The row exists now, so the default "x" is ignored and the value, '|' included, comes
            // back as saved.
            Assert.Equal("127.0.0.1:3001|127.0.0.1:3002", ConfigData.AppSettings("Addresses", "x"));
            // One row proves Save updated the row SetAppSettings created rather than adding a
            // second.
            Assert.Equal(1L, EllaTix.Database.ExecuteScalar<long>("SELECT COUNT(*) FROM ConfigData"));
        }

        [Fact]
        public void GenerateNewEncryptionKeys_GivesTheGatewayTheSameSessionKey()
        {
            var curve = PortableBouncyCastle::Org.BouncyCastle.Asn1.Nist.NistNamedCurves.GetByName("P-256");
            var domain = new PortableBouncyCastle::Org.BouncyCastle.Crypto.Parameters.ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);
            var generator = new PortableBouncyCastle::Org.BouncyCastle.Crypto.Generators.ECKeyPairGenerator();
            generator.Init(new PortableBouncyCastle::Org.BouncyCastle.Crypto.Parameters.ECKeyGenerationParameters(domain, new PortableBouncyCastle::Org.BouncyCastle.Security.SecureRandom()));
            var gatewayKeys = generator.GenerateKeyPair();
            // The uncompressed encoding is a 0x04 byte then 32-byte X and Y; dropping the first
            // byte gives the 64-byte X‖Y form the gateway takes and returns.
            byte[] gatewayPublic = ((PortableBouncyCastle::Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters)gatewayKeys.Public).Q.GetEncoded(false).Skip(1).ToArray();

            Gateway gateway = new Gateway();
            byte[] serverPublic = gateway.GenerateNewEncryptionKeys(gatewayPublic);

            var agreement = new PortableBouncyCastle::Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement();
            agreement.Init(gatewayKeys.Private);
            // Restoring the 4 prefix lets DecodePoint read the server key as an uncompressed
            // point.
            var serverKey = new PortableBouncyCastle::Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters(curve.Curve.DecodePoint(new byte[] { 4 }.Concat(serverPublic).ToArray()), domain);
            // The shared secret is padded to 32 bytes and hashed with SHA-256; of the 32-byte
            // hash, the first 16 bytes are expected as the key and the last 16 as the IV counter,
            // so both sides derive the same session.
            byte[] hash = System.Security.Cryptography.SHA256.Create().ComputeHash(PortableBouncyCastle::Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, agreement.CalculateAgreement(serverKey)));

            Assert.Equal(64, serverPublic.Length);
            Assert.Equal(hash.Take(16), gateway.CurrentEncryptionKey);
            Assert.Equal(hash.Skip(16), gateway.CurrentEncryptionIVCounter);
            Assert.Equal(gatewayPublic, gateway.CurrentPublicKey);
        }

        [Fact]
        public void SensorEdit_SetsDirtyFlags_AndConfigPagesCarryTheEditedFields()
        {
            // SensorID 0x01020304 shows up as bytes 4, 3, 2, 1 in the commands below.
            Sensor sensor = new Sensor { SensorID = 0x01020304, FirmwareVersion = "2.5.0.0", GenerationType = "GEN1", ReportInterval = 120, ActiveStateInterval = 120 };
            TemperatureBase.SensorEdit(sensor, 10, 5, null, -20, 30, null, null);
            Assert.True(sensor.GeneralConfigDirty);
            Assert.True(sensor.ProfileConfigDirty);
            Assert.False(sensor.GeneralConfig2Dirty);

            byte[] general = sensor.GeneralConfig((int)Config.App_Config1);
            // The sixth byte, 24 here, is at the position whose value LoadConfigPage receives as
            // the page number below.
            Assert.Equal(new byte[] { MSAPI.CMD_WRITE_DATASECTOR_REQUEST, 4, 3, 2, 1, 24 }, general.Take(6));
            // 600 and 300 are the edit arguments 10 and 5 times 60.
            Assert.Equal(600u, BitConverter.ToUInt32(general, 6));
            Assert.Equal(300u, BitConverter.ToUInt32(general, 10));

            byte[] profile = sensor.ProfileConfig((int)Config.Profile_Config1);
            Assert.Equal(28, profile[5]);
            // -200 and 300 are the thresholds -20 and 30 times 10.
            Assert.Equal(-200, BitConverter.ToInt32(profile, 6));
            Assert.Equal(300, BitConverter.ToInt32(profile, 10));

            Sensor readBack = new Sensor();
            // Feeding the payload after the 6-byte header back as page 28 restores -200, so
            // ProfileConfig and LoadConfigPage agree on the layout.
            readBack.LoadConfigPage(28, profile.Skip(6).ToArray());
            Assert.Equal(-200, readBack.MinimumThreshold);
            // A read request carries the same header form with the page number and no payload.
            Assert.Equal(new byte[] { MSAPI.CMD_READ_DATASECTOR_REQUEST, 4, 3, 2, 1, 29 }, sensor.ReadProfileConfig(29));
        }
    }
}
