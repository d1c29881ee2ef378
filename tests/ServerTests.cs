/*
 * Runs the gateway server in-process against a new SQLite database for each test and talks to it
 * over loopback TCP and UDP, the way a gateway would. The constructor seeds a network, a gateway
 * with a generated security key and one recently heard sensor. It also picks a free port, which
 * the Addresses setting passes to the server. Listen sets the private running flag and opens the
 * sockets by reflection, and Dispose calls OnStop so the port is free again. Packet, Frame and
 * Reading build the inbound bytes, SendTcp and SendUdp return the single reply, and AssertReply
 * checks that reply's header against the last packet built.
 */
using System;
using System.Collections.Concurrent;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using Belvador;
using EllaTix;
using velnoRio;
using Xunit;

namespace Tests
{
    /// <summary>
    /// The gateway server on loopback. Without a licence key OnStart opens nothing, so the tests
    /// start behind that check: they open the listeners and call the handlers themselves.
    /// </summary>
    public class ServerTests : IDisposable
    {
        readonly int _Port;
        readonly TCPServer _Server;
        readonly Gateway _Gateway;
        readonly Sensor _Sensor;
        /// <summary>
        /// Packet increments this before writing it to byte 9, and AssertReply expects the reply to
        /// echo the latest value. Build and send one packet at a time. As a byte it wraps from 255
        /// to 0.
        /// </summary>
        byte _Sequence;

        public ServerTests()
        {
            // Each test gets a new database file and an empty cache, so rows or cached objects
            // left by an earlier test cannot answer for this one.
            TestDatabase.Fresh(DataBaseScript.CreateScript);
            TimedCache.ClearAll();
            // Binding port 0 lets the OS choose a free loopback port. The listener is stopped at
            // once so that the server can bind the same port.
            TcpListener free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            _Port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            ConfigData.SetAppSettings("Addresses", "127.0.0.1:" + _Port);

            // The gateway uses the second of two saved types. Both allow 400 bytes of down
            // messages per batch, the limit that CheckDownMessagePacketLength compares against.
            new GatewayType { DownMessageSize = 400 }.Save();
            GatewayType bridge = new GatewayType { DownMessageSize = 400 };
            bridge.Save();
            CSNet network = new CSNet();
            network.Save();
            _Gateway = new Gateway { GatewayTypeID = bridge.GatewayTypeID, CSNetID = network.CSNetID, APNFirmwareVersion = "2.0.0.0", SecurityKey = GW_Encryption.KeyGenerator() };
            _Gateway.Save();
            // LastCommunicationDate is now because RetrieveMessages skips sensors that have not
            // been heard from for more than a day. Application 2 matches the temperature frames
            // that Reading builds.
            _Sensor = new Sensor { CSNetID = network.CSNetID, ApplicationID = 2, FirmwareVersion = "2.5.0.0", GenerationType = "", LastCommunicationDate = DateTime.UtcNow };
            _Sensor.Save();

            _Server = new TCPServer();
        }

        public void Dispose()
        {
            // Stopping the server closes its listeners and UDP sockets, so the next test's port
            // and sockets do not collide with these.
            Call("OnStop");
        }

        object Call(string method, params object[] args)
        {
            // Finds the one instance method, public or not, with this name and argument count, and
            // invokes it. Single throws when nothing matches or when two overloads share the
            // count. A lone null argument must be passed as new object[] { null }; otherwise
            // params takes null as the whole array and args.Length throws.
            return typeof(TCPServer).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Single(m => m.Name == method && m.GetParameters().Length == args.Length).Invoke(_Server, args);
        }

        void Listen()
        {
            // Sets the running flag first and then opens the TCP listeners and the UDP sockets.
            // OnStart skips all of this when there is no licence key, so the tests do it by hand.
            typeof(TCPServer).GetField("_IsRunning", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_Server, true);
            Call("StartTCPListeners");
            Call("StartUDPSockets");
        }

        /// <summary>
        /// Builds a version 2 packet. The 16-byte header holds the APNID in bytes 0-3, the security
        /// word in 4-7, the version at 8, the sequence at 9, the response code at 12 and the frame
        /// count at 14-15. Each frame follows with the current time prefixed, counted in seconds
        /// from the same epoch ResponseHeader uses. Two 15-byte frames make 16 + 2 × (4 + 15) = 54
        /// bytes.
        /// </summary>
        byte[] Packet(long apnID, uint security, int response, params byte[][] frames)
        {
            uint now = (uint)DateTime.UtcNow.Subtract(new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
            byte[] packet = new byte[16].Concat(frames.SelectMany(f => BitConverter.GetBytes(now).Concat(f))).ToArray();
            Array.Copy(BitConverter.GetBytes((uint)apnID), 0, packet, 0, 4);
            Array.Copy(BitConverter.GetBytes(security), 0, packet, 4, 4);
            packet[8] = 2;
            packet[9] = ++_Sequence;
            packet[12] = (byte)response;
            Array.Copy(BitConverter.GetBytes((ushort)frames.Length), 0, packet, 14, 2);
            return packet;
        }

        static byte[] Frame(params byte[] command)
        {
            // Wraps the raw command bytes with the same MSAPI constructor and 0 argument that
            // RetrieveMessages uses for down messages.
            return new MSAPI(command, 0).frame;
        }

        /// <summary>A temperature reading of the sensor (application 2, tenths of a degree).</summary>
        byte[] Reading(short tenths)
        {
            // The sensor ID goes into the frame as four bytes in BitConverter order, and the raw
            // short follows it. 225 is expected back as "22.5", and -100 as "-10".
            byte[] id = BitConverter.GetBytes((uint)_Sensor.SensorID);
            byte[] value = BitConverter.GetBytes(tenths);
            return Frame(MSAPI.CMD_DATA_MESSAGE, id[0], id[1], id[2], id[3], 50, 50, 150, 2, 0, 0, value[0], value[1]);
        }

        byte[] SendTcp(byte[] bytes)
        {
            // Opens a new connection for each packet and returns whatever the first Read yields,
            // up to 4096 bytes, so the reply is expected in a single read. If nothing arrives
            // within 10 seconds, the read throws and the test fails.
            using (TcpClient client = new TcpClient())
            {
                client.Connect(IPAddress.Loopback, _Port);
                NetworkStream stream = client.GetStream();
                stream.ReadTimeout = 10000;
                stream.Write(bytes, 0, bytes.Length);
                byte[] buffer = new byte[4096];
                int read = stream.Read(buffer, 0, buffer.Length);
                return buffer.Take(read).ToArray();
            }
        }

        byte[] SendUdp(byte[] bytes)
        {
            // Binds an ephemeral loopback port so the server has somewhere to reply. Receive
            // throws SocketException after 2 seconds without a datagram, and the dropped-datagram
            // test relies on that.
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                client.Client.ReceiveTimeout = 2000;
                client.Send(bytes, bytes.Length, new IPEndPoint(IPAddress.Loopback, _Port));
                IPEndPoint from = null;
                return client.Receive(ref from);
            }
        }

        /// <summary>The reply header answers the packet: its APNID, version and sequence.</summary>
        void AssertReply(byte[] reply, long apnID, int response, int count)
        {
            // In the reply, the response sits at byte 14 and the down-message count at 16-17. That
            // is two bytes later than the response at 12 and the count at 14 in the inbound layout
            // Packet builds.
            Assert.Equal((uint)apnID, BitConverter.ToUInt32(reply, 0));
            Assert.Equal(2, reply[8]);
            Assert.Equal(_Sequence, reply[9]);
            Assert.Equal(response, reply[14]);
            Assert.Equal(count, BitConverter.ToUInt16(reply, 16));
        }

        [Fact]
        public void LicenceGate_WithoutKey_OnStartOpensNoSocketAndLogsExpiry()
        {
            // OnStart takes one argument, passed here as an array holding null.
            Call("OnStart", new object[] { null });

            // Nothing listens on the port, so the connection is refused.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, _Port));
            Assert.Equal(1L, Database.ExecuteScalar<long>("SELECT COUNT(*) FROM ExceptionLog WHERE Message LIKE 'Enterprise Installation Expired%'"));
        }

        [Fact]
        public void Tcp_GatewayPacket_StoresDecodedReadingAndRepliesWithDownMessages()
        {
            Listen();

            byte[] reply = SendTcp(Packet(_Gateway.GatewayID, 0, 0, Reading(225)));

            // A data packet with nothing queued for the gateway is answered with response 1 and a
            // count of 0.
            AssertReply(reply, _Gateway.GatewayID, 1, 0);
            DataMessage stored = DataMessage.LoadBySensorAndDateRange(_Sensor.SensorID, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), 10).Single();
            Assert.Equal("22.5", stored.Data);
            Assert.Equal(_Gateway.GatewayID, stored.GatewayID);
        }

        [Fact]
        public void SensorList_Response2_ShortNetworkInfoFromACellGateway_IsRecordedAndAnswered()
        {
            Listen();
            // The type is switched to a cell gateway because the test covers the short
            // network-info body that such a gateway sends with response 2.
            _Gateway.GatewayTypeID = (long)eGatewayType.GatewayLTE_M;
            _Gateway.Save();

            // A response 2 packet has no frames and a five-byte body after the header. Its last
            // byte, 42, must end up as the gateway's stored signal strength.
            byte[] reply = SendTcp(Packet(_Gateway.GatewayID, 0, 2).Concat(new byte[] { 1, 0, 7, 9, 42 }).ToArray());

            Assert.Equal((uint)_Gateway.GatewayID, BitConverter.ToUInt32(reply, 0));
            Assert.Equal(42, Gateway.Load(_Gateway.GatewayID).CurrentSignalStrength);
        }

        [Fact]
        public void TestAndRoutingProbes_Answer()
        {
            Listen();
            // With UrgentTraffic set, the routing probe for this gateway is expected to answer
            // "CB". A gateway ID with no row answers "OK".
            _Gateway.UrgentTraffic = true;
            _Gateway.Save();

            Assert.Equal("Success", Encoding.ASCII.GetString(SendTcp(Encoding.ASCII.GetBytes("TCPTest"))));
            Assert.Equal("CB", Encoding.ASCII.GetString(SendTcp(Encoding.ASCII.GetBytes("gwp=" + _Gateway.GatewayID + "/0"))));
            Assert.Equal("OK", Encoding.ASCII.GetString(SendTcp(Encoding.ASCII.GetBytes("GWP=99999"))));
            // The text probe works over UDP as well, and the answer comes back to the sending
            // socket.
            Assert.Equal("Success", Encoding.ASCII.GetString(SendUdp(Encoding.ASCII.GetBytes("UDPTest"))));
        }

        [Fact]
        public void Udp_GatewayDatagram_StoresDecodedReadingAndReplies()
        {
            Listen();

            // -100 must be stored as "-10", which checks that the signed value survives the UDP
            // path.
            byte[] reply = SendUdp(Packet(_Gateway.GatewayID, 0, 0, Reading(-100)));

            AssertReply(reply, _Gateway.GatewayID, 1, 0);
            Assert.Equal("-10", DataMessage.LoadBySensorAndDateRange(_Sensor.SensorID, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), 10).Single().Data);
        }

        [Fact]
        public void Encryption_StartupGetsSessionKey_ThenEncryptedPacketIsAnsweredEncrypted()
        {
            Listen();

            // Response 11 (startup): the new session key and IV come back encrypted with the gateway's key.
            byte[] startup = SendTcp(Packet(_Gateway.GatewayID, 0, 11).Concat(new byte[] { 1, 2, 0, 0 }).ToArray());
            // The startup reply keeps response 11 and a count of 0. Bytes 18-49 hold the 32-byte
            // encrypted block, and bytes 50-65 hold the IV it was encrypted under.
            AssertReply(startup, _Gateway.GatewayID, 11, 0);
            // Decrypted with the gateway's own key, the block starts with the 16-byte session key
            // and is followed by 12 bytes of IV counter. Both must match what the server saved for
            // the gateway.
            byte[] block = GW_Encryption.Decrypt128(startup.Skip(18).Take(32).ToArray(), _Gateway.SecurityKey, startup.Skip(50).Take(16).ToArray());
            Gateway saved = Gateway.Load(_Gateway.GatewayID);
            Assert.Equal(saved.CurrentEncryptionKey.Take(16), block.Take(16));
            Assert.Equal(saved.CurrentEncryptionIVCounter.Take(12), block.Skip(16).Take(12));

            // A data packet encrypted with the session key: bytes 10.. padded, the plain length last.
            byte[] plain = Packet(_Gateway.GatewayID, 0x01020304, 0, Reading(300));
            // For a 50-byte plain packet, bytes 10-49 are 40 bytes; 16 − 40 % 16 = 8 zero bytes
            // are added to make 48, and bytes 46-47 of the body then hold 50. A body already on a
            // 16-byte boundary gets a whole extra block.
            byte[] body = plain.Skip(10).Concat(new byte[16 - (plain.Length - 10) % 16]).ToArray();
            Array.Copy(BitConverter.GetBytes((short)plain.Length), 0, body, body.Length - 2, 2);
            // The 16-byte counter block is the saved 12-byte IV counter plus bytes 4-7 of the
            // clear header. Those bytes hold the security word 0x01020304, so every packet's IV
            // changes with that word.
            byte[] iv = saved.CurrentEncryptionIVCounter.Take(12).Concat(plain.Skip(4).Take(4)).ToArray();
            byte[] reply = SendTcp(plain.Take(10).Concat(GW_Encryption.Encrypt128(body, saved.CurrentEncryptionKey, iv)).ToArray());

            // The reply is opened the same way, with the reply's own bytes 4-7 completing the IV.
            byte[] replyIV = saved.CurrentEncryptionIVCounter.Take(12).Concat(reply.Skip(4).Take(4)).ToArray();
            byte[] opened = GW_Encryption.Decrypt128(reply.Skip(10).ToArray(), saved.CurrentEncryptionKey, replyIV);
            // The trailing length counts the 10 clear bytes too, so only length − 10 decrypted
            // bytes are kept after the clear header. The rebuilt reply must show response 1 at
            // byte 14 and no queued messages.
            byte[] decrypted = reply.Take(10).Concat(opened.Take(BitConverter.ToInt16(opened, opened.Length - 2) - 10)).ToArray();
            Assert.Equal(1, decrypted[14]);
            Assert.Equal(0, BitConverter.ToUInt16(decrypted, 16));
            Assert.Equal("30", DataMessage.LoadBySensorAndDateRange(_Sensor.SensorID, DateTime.UtcNow.AddHours(-1), DateTime.UtcNow.AddHours(1), 10).Single().Data);
        }

        [Fact]
        public void QueuedCommands_DirtySensorAndGatewayGetTheirCommands_GatewayAckClearsItsFlag()
        {
            Listen();
            // Editing the temperature settings is expected to mark the general configuration
            // dirty, so the next poll carries a write of App_Config1 to this sensor.
            TemperatureBase.SensorEdit(_Sensor, 20, null, null, null, null, null, null);
            _Sensor.Save();

            byte[] reply = SendTcp(Packet(_Gateway.GatewayID, 0, 1));
            AssertReply(reply, _Gateway.GatewayID, 1, 1);
            // Down messages start after the 16-byte header and the two-byte count. Inside the
            // frame, the sensor ID follows the command byte, and the config sector comes right
            // after the ID.
            MSAPI command = new MSAPI(reply.Skip(18).ToArray());
            Assert.Equal(MSAPI.CMD_WRITE_DATASECTOR_REQUEST, command.Command);
            Assert.Equal((uint)_Sensor.SensorID, BitConverter.ToUInt32(command.frame, command.CommandIndex + 1));
            Assert.Equal((byte)Config.App_Config1, command.frame[command.CommandIndex + 5]);

            Gateway gateway = Gateway.Load(_Gateway.GatewayID);
            // A gateway tied to its own sensor with a pending reset is answered with response 4.
            // Sending response 4 back acknowledges the reset and must clear the stored flag.
            gateway.SensorID = _Sensor.SensorID;
            gateway.SendResetNetworkRequest = true;
            gateway.Save();
            Assert.Equal(4, SendTcp(Packet(_Gateway.GatewayID, 0, 1))[14]);
            SendTcp(Packet(_Gateway.GatewayID, 0, 4));
            Assert.False(Gateway.Load(_Gateway.GatewayID).SendResetNetworkRequest);
        }

        [Fact]
        public void Ack_WriteConfigAckInDataPacket_ClearsTheSensorsDirtyFlag()
        {
            Listen();
            _Sensor.GeneralConfigDirty = true;
            _Sensor.Save();
            byte[] id = BitConverter.GetBytes((uint)_Sensor.SensorID);

            // A write-data-sector response frame for App_Config1, with a trailing 0 byte, arrives
            // inside an ordinary data packet and acts as the sensor's acknowledgment.
            SendTcp(Packet(_Gateway.GatewayID, 0, 0, Frame(MSAPI.CMD_WRITE_DATASECTOR_RESPONSE, id[0], id[1], id[2], id[3], (byte)Config.App_Config1, 0)));

            Assert.False(Sensor.Load(_Sensor.SensorID).GeneralConfigDirty);
            // Handling the acknowledgment must log no SensorMessageAudit entry.
            Assert.Equal(0L, Database.ExecuteScalar<long>("SELECT COUNT(*) FROM ExceptionLog WHERE Message LIKE 'SensorMessageAudit%'"));
        }

        [Fact]
        public void Notification_ReadingOverThreshold_IsRecordedAndMailed()
        {
            Listen();
            // An account, an active customer with a notification address, a ">25" notification on
            // the sensor and one email recipient form the chain from a reading to a mail.
            Account account = new Account { CompanyName = "Test" };
            account.Save();
            Customer customer = new Customer { AccountID = account.AccountID, NotificationEmail = "ops@example.com", IsActive = true };
            customer.Save();
            Notification notification = new Notification { AccountID = account.AccountID, Name = "Too warm", NotificationClass = "Application", CompareValue = ">25", IsActive = true };
            notification.Save();
            new NotificationRecipient { NotificationID = notification.NotificationID, CustomerToNotifyID = customer.CustomerID, NotificationType = eNotificationType.Email }.Save();
            new SensorNotification { NotificationID = notification.NotificationID, SensorID = _Sensor.SensorID }.Save();
            // A local SMTP test server on port 2525 catches the mail. The finally block stops it
            // so the port is free again.
            netDumbster.smtp.SimpleSmtpServer smtp = netDumbster.smtp.SimpleSmtpServer.Start(2525);
            try
            {
                // 24.0 is below the >25 threshold and 30.0 is above it, so only the second reading
                // should trigger the notification.
                SendTcp(Packet(_Gateway.GatewayID, 0, 0, Reading(240)));
                SendTcp(Packet(_Gateway.GatewayID, 0, 0, Reading(300)));

                // The server marks the notification Sent after the mail has gone, so both are awaited.
                for (int i = 0; i < 100 && !(smtp.ReceivedEmail.Any(m => m.Subject == "Too warm") && Database.ExecuteScalar<long>("SELECT COUNT(*) FROM NotificationRecorded WHERE Status = 'Sent'") > 0); i++)
                    System.Threading.Thread.Sleep(100);
                // Exactly one mail carries the notification's name as its subject, and it goes to
                // the customer's notification address.
                Assert.Equal("ops@example.com", smtp.ReceivedEmail.Single(m => m.Subject == "Too warm").ToAddresses[0].Address);
                // Exactly one Sent record shows that the first reading triggered nothing.
                Assert.Equal(1L, Database.ExecuteScalar<long>("SELECT COUNT(*) FROM NotificationRecorded WHERE Status = 'Sent'"));
            }
            finally
            {
                smtp.Stop();
            }
        }

        [Fact]
        public void ActionControl_GoesUrgent_UnlessTheGatewaysAttributeSaysItCannot()
        {
            Listen();
            // One urgent calibration command is pending. The first down message's Options byte
            // carries its priority.
            _Sensor.PendingActionControlCommand = true;
            _Sensor.ActionControlCommandIsUrgent = true;
            _Sensor.ActionControlCommands.Add(TemperatureBase.CalibrateFrame(_Sensor.SensorID, 21.5));
            _Sensor.Save();

            Assert.Equal((byte)MessagePriority.Urgent, new MSAPI(SendTcp(Packet(_Gateway.GatewayID, 0, 1)).Skip(18).ToArray()).Options);
            // Once the gateway has an attribute saying urgent messages are unsupported, the same
            // queued command goes out at default priority.
            new GatewayAttribute { GatewayID = _Gateway.GatewayID, Name = "UrgentMessageSupported", Value = "False" }.Save();
            Assert.Equal((byte)MessagePriority.Default, new MSAPI(SendTcp(Packet(_Gateway.GatewayID, 0, 1)).Skip(18).ToArray()).Options);
        }

        [Fact]
        public void ConfigPage_Response8_KeepsBothServerHosts_AndBoundsTheResetInterval()
        {
            Listen();
            _Gateway.GatewayTypeID = (long)eGatewayType.GatewayRaspberryPI;
            _Gateway.GatewayFirmwareVersion = "1.0.2.0";
            _Gateway.Save();
            byte[] page = new byte[600];
            // The page array is indexed like the packet. After its first 16 bytes are dropped and
            // it is appended to the 16-byte header, the addresses sit at packet bytes 80 and 272.
            new byte[] { 10, 0, 0, 1 }.CopyTo(page, 16 + 64);
            new byte[] { 10, 0, 0, 2 }.CopyTo(page, 16 + 256);

            SendTcp(Packet(_Gateway.GatewayID, 0, 8).Concat(page.Skip(16)).ToArray());
            Gateway saved = Gateway.Load(_Gateway.GatewayID);
            Assert.Equal("10.0.0.1", saved.ServerHostAddress);
            Assert.Equal("10.0.0.2", saved.ServerHostAddress2);

            // The second page is all zeros and is sent for an LTE VZW type. Its reset interval of
            // 0 is out of range and must be stored as 168.
            saved.GatewayTypeID = (long)eGatewayType.GatewayLTE_VZW;
            saved.Save();
            SendTcp(Packet(_Gateway.GatewayID, 0, 8).Concat(new byte[600]).ToArray());
            Assert.Equal(168, Gateway.Load(_Gateway.GatewayID).ResetInterval.ToInt());
        }

        [Fact]
        public void FileUpload_Response9_IsAcceptedAndGetsAFileKey()
        {
            Listen();
            // A 14-byte upload header holds the sensor ID in bytes 0-3 and the value 64 in bytes
            // 4-7; the remaining six bytes are zero.
            byte[] header = new byte[14];
            Array.Copy(BitConverter.GetBytes((int)_Sensor.SensorID), header, 4);
            Array.Copy(BitConverter.GetBytes(64), 0, header, 4, 4);

            byte[] reply = SendTcp(Packet(_Gateway.GatewayID, 0, 9).Concat(header).ToArray());

            // An accepted upload is answered with a 20-byte reply that keeps response 9.
            Assert.Equal(20, reply.Length);
            Assert.Equal(9, reply[14]);
        }

        [Fact]
        public void OtaStatus_Response14_StillSendsTheFirstQueuedCommands()
        {
            Listen();
            _Sensor.GeneralConfigDirty = true;
            _Sensor.Save();
            byte[] complete = Packet(_Gateway.GatewayID, 0, 14);
            // Byte 14 is the low byte of the inbound frame count and is set to 2 while no frames
            // follow. The reply must still be response 1 carrying the one queued write for the
            // dirty general config.
            complete[14] = 2;

            AssertReply(SendTcp(complete), _Gateway.GatewayID, 1, 1);
        }

        [Fact]
        public void ReadNetworkSettings_IsSentOnceAndItsFlagCleared()
        {
            Listen();
            _Gateway.RetreiveNetworkInfo = true;
            _Gateway.Save();

            // The pending read of network settings goes out as the first down message, and the
            // flag is stored as false afterwards, so it is sent only once.
            byte[] reply = SendTcp(Packet(_Gateway.GatewayID, 0, 1));

            Assert.Equal(MSAPI.CMD_READ_DATASECTOR_REQUEST, new MSAPI(reply.Skip(18).ToArray()).Command);
            Assert.False(Gateway.Load(_Gateway.GatewayID).RetreiveNetworkInfo);

            // A version 1 gateway gets its down messages through the other queue builder.
            _Sensor.ReadProfileConfig1 = true;
            _Sensor.Save();
            // A version 1 header carries the network ID in bytes 0-3 and the gateway ID in bytes
            // 4-7, the same layout ResponseHeader writes for version 1.
            byte[] versionOne = Packet((uint)_Gateway.CSNetID, (uint)_Gateway.GatewayID, 1);
            versionOne[8] = 1;
            MSAPI read = new MSAPI(SendTcp(versionOne).Skip(18).ToArray());
            Assert.Equal(MSAPI.CMD_READ_DATASECTOR_REQUEST, read.Command);
            // ReadProfileConfig1 makes the queue carry a read of the Profile_Config1 sector, which
            // sits one byte past the sensor ID.
            Assert.Equal((byte)Config.Profile_Config1, read.frame[read.CommandIndex + 5]);
        }

        [Fact]
        public void Udp_SecondDatagramWhileTheGatewaysFirstIsOpen_IsDroppedAndLeavesTheFirstsSession()
        {
            Listen();
            // ActiveUDPConnections is static and keyed by gateway ID, so every server instance
            // shares it. The test seeds it directly and clears it in finally so that later tests
            // start empty.
            var sessions = (ConcurrentDictionary<long, InboundPacket>)typeof(TCPServer).GetField("ActiveUDPConnections", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            InboundPacket first = new InboundPacket { ReceivedDate = DateTime.UtcNow };
            sessions[_Gateway.GatewayID] = first;
            try
            {
                // With a session already open for the gateway, the datagram gets no reply, so
                // Receive times out with SocketException. The seeded entry must still be the same
                // object.
                Assert.Throws<SocketException>(() => SendUdp(Packet(_Gateway.GatewayID, 0, 1)));
                Assert.Same(first, sessions[_Gateway.GatewayID]);
            }
            finally
            {
                sessions.Clear();
            }
        }

        [Fact]
        public void OnStop_ClosesTheUdpSockets_AndFreesTheirPort()
        {
            Listen();
            Call("OnStop");

            // An exclusive bind to the same loopback UDP port succeeds only after OnStop has
            // closed the server's sockets.
            using (Socket probe = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp) { ExclusiveAddressUse = true })
                probe.Bind(new IPEndPoint(IPAddress.Loopback, _Port));
        }

        [Fact]
        public void SessionClock_DropsUdpSessionsOlderThan15Seconds()
        {
            // Only the running flag is needed here; the session clock works on the static
            // dictionary and needs no sockets.
            typeof(TCPServer).GetField("_IsRunning", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(_Server, true);
            var sessions = (ConcurrentDictionary<long, InboundPacket>)typeof(TCPServer).GetField("ActiveUDPConnections", BindingFlags.Static | BindingFlags.NonPublic).GetValue(null);
            // One session is 20 seconds old and one is fresh, so only key 2 must remain after the
            // tick.
            sessions[1] = new InboundPacket { ReceivedDate = DateTime.UtcNow.AddSeconds(-20) };
            sessions[2] = new InboundPacket { ReceivedDate = DateTime.UtcNow };

            // The elapsed handler is invoked with a null sender and null event args.
            Call("SessionClock_Elapsed", null, null);

            Assert.Equal(new long[] { 2 }, sessions.Keys.ToArray());
            sessions.Clear();
        }

        [Fact]
        public void ClockTick_RechecksLicenceAndStops_AndClearsTheCacheAfterAReset()
        {
            Listen();
            TimedCache.AddObjectToCach("probe", 1);
            // A cached entry and a last reset time one second ahead set up the tick, which must
            // then clear the cache.
            ConfigData.SetAppSettings("LastCacheReset", DateTime.UtcNow.AddSeconds(1).ToString("o"));

            Call("Clock_Elapsed", null, null);

            Assert.False(TimedCache.ContainsKey("probe"));
            // Without a licence key, the tick stops the server. The port refuses connections and
            // one expiry entry is logged.
            Assert.Throws<SocketException>(() => new TcpClient().Connect(IPAddress.Loopback, _Port));
            Assert.Equal(1L, Database.ExecuteScalar<long>("SELECT COUNT(*) FROM ExceptionLog WHERE Message LIKE 'Enterprise Installation Expired%'"));
        }

        [Fact]
        public void StartClocks_OnTheConfiguredSecond_EnablesBothClocks()
        {
            // The configured second is the one after now, and 59 wraps to 0, so the wait before
            // the clocks start stays short.
            ConfigData.SetAppSettings("ServerSecondToStartOn", ((DateTime.UtcNow.Second + 1) % 60).ToString());

            // Passed one null argument; afterwards both timers must be enabled.
            Call("StartClocksOnConfiguredSecond", new object[] { null });

            Assert.True(_Server.Clock.Enabled);
            Assert.True(_Server.SessionClock.Enabled);
        }
    }
}
