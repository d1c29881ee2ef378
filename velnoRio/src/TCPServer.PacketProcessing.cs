/*
 * Receives gateway packets, answers them and builds firmware chunks for download.
 * HandleUDPSocketComm answers short text probes, parses the binary header, decrypts through
 * DecryptPacket and uses ActiveUDPConnections to keep one packet per gateway ID in flight before
 * calling ProcessPacket; the TCP path enters through the NetworkStream overload. ProcessPacket
 * records the message, dispatches on the response byte to build a reply, saves the gateway, stamps
 * and encrypts the reply and sends it back over the transport it came from. Notifications and
 * ExternalProcessing follow only for non-duplicate packets, and the firmware helpers slice
 * firmware bytes into numbered chunks.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Configuration.Install;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Web.Script.Serialization;
using Belvador;
using EllaTix;
using System.Globalization;

namespace velnoRio
{
    partial class TCPServer : ServiceBase
    {
        /// <summary>
        /// Runs once per received datagram. Both client counters go up at the start and come down
        /// in finally, so every early return and any thrown exception leave them balanced. Every
        /// exception ends in the catch and is logged, never rethrown to the listener.
        /// </summary>
        private void HandleUDPSocketComm(byte[] Message, IPEndPoint clientEndPoint, UdpClient udpListener)
        {
            try
            {
                _RunningClients++;
                _UDPClients++;

                int messageLength = Message.Length;

                // Datagrams under 16 bytes cannot hold the header fields read below, so they are
                // treated as ASCII probes; any other text that short gets no reply.
                if (messageLength < 16)
                {
                    string connTest = Encoding.ASCII.GetString(Message);
                    if (connTest == "UDPTest")
                    {
                        // Replies "Success" or "DB Failure" depending on the database check, so
                        // one probe reports both the socket and the database state.
                        udpListener.Client.SendTo(Encoding.ASCII.GetBytes((BelvadorUtil.CheckDBConnection()) ? "Success" : "DB Failure"), clientEndPoint);
                    }
                    else if (connTest.ToLower().StartsWith("gwp="))
                    {
                        // Extracts the gateway ID from the lowercased text, e.g. "GWP=1234/0"
                        // becomes "gwp=1234/0" and then 1234 once the prefix and the "/0" suffix
                        // are removed.
                        int gatewayID = connTest.ToLower().Replace("gwp=", "").Replace("/0", "").ToInt();
                        // A gateway polling this way gets "OK" when nothing urgent is queued for
                        // it and "CB" when there is.
                        if (!Gateway.HasUrgentTraffic(gatewayID))
                        {
                            udpListener.Client.SendTo(Encoding.ASCII.GetBytes("OK"), clientEndPoint);
                        }
                        else
                        {
                            udpListener.Client.SendTo(Encoding.ASCII.GetBytes("CB"), clientEndPoint);
                        }
                    }

                    
                    return;
                }

                Gateway sensorGateway = null;

                InboundPacket packet = new InboundPacket();
                packet.ReceivedDate = DateTime.UtcNow;
                // Version and sequence come from bytes 8 and 9, and the gateway ID and security
                // word from bytes 0-7. They are read before any decryption, so these header bytes
                // must arrive readable; multi-byte fields use BitConverter's native byte order.
                packet.Version = (int)Message[8];
                packet.Sequence = (int)Message[9];
                packet.APNID = BitConverter.ToUInt32(Message, 0);
                packet.Security = BitConverter.ToUInt32(Message, 4);

                // Gateway ID 0 and uint.MaxValue are dropped unless the InboundLog0orMax setting
                // is "True". The one exception is uint.MaxValue with a zero security word and
                // response byte 7, which passes so it can be matched by MAC address further down.
                if (packet.APNID == 0 || (packet.APNID == 4294967295 && !(packet.Security == 0 && Message[12] == 7)))
                    if (ConfigData.AppSettings("InboundLog0orMax") != "True")
                        return;
                

                // Only IDs strictly between 0 and uint.MaxValue are looked up; otherwise
                // sensorGateway stays null and the packet is later rejected unless the MAC lookup
                // finds a gateway.
                if (packet.APNID < 4294967295 && packet.APNID > 0)
                    sensorGateway = Gateway.Load(packet.APNID);

                // Decryption needs a loaded gateway; an encrypted packet with no gateway is parsed
                // as received.
                if (packet.Security > 0 && sensorGateway != null)
                {
                    try 
                    {
                        Message = DecryptPacket(sensorGateway, Message);
                    }
                    catch
                    {
                        // On a decrypt failure the gateway is sent an unencrypted startup packet
                        // (response 11 with security forced to 0) at most once per 60 minutes,
                        // tracked by DecryptFailureDate. Packets that fail inside that window are
                        // dropped without a reply.
                        if (sensorGateway.DecryptFailureDate.AddMinutes(60) < DateTime.UtcNow)
                        {
                            packet.Response = 11;
                            packet.Security = 0;
                            byte[] decryptData = ReturnStartupPacket(sensorGateway, ResponseHeader(packet));
                            udpListener.Client.SendTo(decryptData, clientEndPoint);

                            sensorGateway.DecryptFailureDate = DateTime.UtcNow;
                            sensorGateway.Save();
                        }
                        return;
                    }
                }

                // The remaining fields come from the decrypted bytes: power at 10-11, response
                // type at 12, the more-data flag at 13 and the message count at 14-15.
                packet.Power = (int)BitConverter.ToUInt16(Message, 10);
                packet.Response = (int)Message[12];
                packet.More = (Message[13]).ToBool();
                packet.MessageCount = (int)BitConverter.ToUInt16(Message, 14);

                packet.Message = Message;
                packet.EndPoints = string.Format("{0} -> {1} ({2})", clientEndPoint, udpListener.Client.LocalEndPoint, Environment.MachineName);

                // Inbound logging is a plain substring test on the setting. "All" logs everything,
                // and a list such as "10501,22" also logs gateways 105 and 2 because their digits
                // appear inside it.
                string inboundSettings = ConfigData.AppSettings("InboundSettings");
                if (inboundSettings != null && (inboundSettings.Contains(packet.APNID.ToString()) || inboundSettings == "All"))
                    packet.Save();

                // Response types not in ValidResponseList end processing here. Version 3 and later
                // gateways are sent "CB"; older ones get no reply.
                if (!ValidResponseList.Contains(packet.Response))
                {
                    if (packet.Version >= 3)
                    {
                        udpListener.Client.SendTo(Encoding.ASCII.GetBytes("CB"), clientEndPoint);
                    }
                    return;
                }

                // Under high load a version 3+ gateway is sent an immediate "OK". Processing still
                // continues and may send a further reply.
                if (packet.Version >= 3 && CalculateServerLoad())
                {
                    udpListener.Client.SendTo(Encoding.ASCII.GetBytes("OK"), clientEndPoint);
                }

                bool isDup = false;
                // ActiveUDPConnections holds one entry per gateway ID while its packet is handled,
                // so a second datagram from the same gateway arriving meanwhile is dropped. With
                // LogOverdueUDP set it is also thrown and logged by the outer catch.
                if (!ActiveUDPConnections.TryAdd(packet.APNID, packet))
                {
                    isDup = true;
                    if (LogOverdueUDP)
                        throw new Exception("Duplicate packet received for gateway: " + packet.APNID);
                }

                if (!isDup)
                {

                    // The unsecured, response-7 packet with ID uint.MaxValue identifies its
                    // gateway by the six bytes at offset 16, written as uppercase hex without
                    // dashes. For example, bytes 00 1A 2B 3C 4D 5E become "001A2B3C4D5E".
                    if (packet.APNID == 4294967295 && packet.Security == 0 && packet.Response == 7)
                        sensorGateway = Gateway.LoadByMAC(BitConverter.ToString(packet.Message, 16, 6).Replace("-", ""));

                    // Processing requires a gateway that exists, is not deleted and has a positive
                    // CSNetID. The new PacketCache carries the gateway, and later the saved
                    // records, through ProcessPacket to notifications and external processing.
                    if (sensorGateway != null && !sensorGateway.IsDeleted && sensorGateway.CSNetID > 0)
                    {
                        packet.Cache = new PacketCache();
                        packet.Cache.Gateway = sensorGateway;
                        sensorGateway.LastInboundIPAddress = packet.EndPoints;
                        ProcessPacket(packet, sensorGateway, clientEndPoint, udpListener);
                    }
                    else
                    {
                        // Unknown gateways get no reply; logging them is optional through
                        // LogUnknownGatewaysAsException.
                        if (LogUnknownGatewaysAsException) 
                            new Exception(string.Format("GatewayID: {0} Not Found! Received at: {3} {2} From IP: {1}", packet.APNID, clientEndPoint, udpListener.Client.LocalEndPoint, Environment.MachineName)).Log("TCPServer.HandleUDPSocketComm");
                    }

                    InboundPacket ip;
                    // Releases the per-gateway slot so the next datagram from this gateway is
                    // accepted. This runs only for the packet that claimed the slot, never for a
                    // dropped duplicate.
                    ActiveUDPConnections.TryRemove(packet.APNID, out ip);
                    
                }
            }
            catch (Exception e)
            {
                e.Log("TCPServer.HandleUDPSocketComm(byte[] Message, IPEndPoint clientEndPoint, UdpClient udpListener) ");
            }
            finally
            {
                _RunningClients--;
                _UDPClients--;
            }
        }

        /// <summary>
        /// Reports overload when either the number of in-flight UDP packets or the TCP client count
        /// exceeds its configured threshold. Each threshold defaults to 10000000 when its setting
        /// is absent.
        /// </summary>
        private bool CalculateServerLoad()
        {
            bool UDPtooHigh = (ActiveUDPConnections.Keys.Count() > ConfigData.AppSettings("HighUDPServerLoad", "10000000").ToInt());
            bool TCPtooHigh = (_TCPClients > ConfigData.AppSettings("HighTCPServerLoad", "10000000").ToInt());
            return UDPtooHigh || TCPtooHigh;
        }

        /// <summary>
        /// Logs an exception that carries the configured thresholds and the affected gateway. When
        /// a setting is absent, the values logged here default to 100 for UDP and 1000 for TCP.
        /// </summary>
        private void LogServerLoadExceeted(long gatewayID)
        {
            int MaxUDP = ConfigData.AppSettings("HighUDPServerLoad", "100").ToInt();
            int MaxTCP = ConfigData.AppSettings("HighTCPServerLoad", "1000").ToInt();

            new Exception(string.Format("Calculated server maximum load exceeded,  Max connection threshold: {0}  Max UDP threshold: {1}  Gateway affected: {2}", MaxTCP, MaxUDP, gatewayID)).Log();
        }

        /// <summary>
        /// Read from configuration on each access; false when the setting is unset.
        /// </summary>
        private bool LogUnknownGatewaysAsException
        {
            get { return ConfigData.AppSettings("LogUnknownGatewaysAsException", "False").ToBool(); }
        }

        /// <summary>
        /// TCP entry point: replies are written to clientStream.
        /// </summary>
        private void ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream)
        {
            ProcessPacket(packet, sensorGateway, clientStream, null, null);
        }

        /// <summary>
        /// UDP entry point: with no stream, replies go to clientEndPoint through udpListener.
        /// </summary>
        private void ProcessPacket(InboundPacket packet, Gateway sensorGateway, IPEndPoint clientEndPoint,
            UdpClient udpListener)
        {
            ProcessPacket(packet, sensorGateway, null, clientEndPoint, udpListener);
        }

        /// <summary>
        /// Core handler for both transports. A packet repeating the gateway's last non-zero
        /// sequence is a duplicate. It still gets a reply and still saves the gateway, but it
        /// records no GatewayMessage, triggers no notifications and starts no external processing.
        /// Sequence 0 is never a duplicate.
        /// </summary>
        private void ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream, IPEndPoint clientEndPoint,
            UdpClient udpListener)
        {
            bool duplicate = (packet.Sequence != 0 && sensorGateway.LastSequence == packet.Sequence);
            
            try
            {
                // The reply header is built from the inbound packet. Most replies start with a
                // copy of it, and some branches rewrite its response type before use.
                byte[] header = ResponseHeader(packet);

                byte[] msgTosend = null;
                GatewayMessage gwm = new GatewayMessage();

                // Only new packets write a GatewayMessage and advance the gateway's communication
                // date, power and sequence. Advancing LastSequence is what makes a repeat of the
                // same sequence count as a duplicate.
                if (!duplicate)
                {
                    gwm.GatewayID = sensorGateway.GatewayID;
                    gwm.Power = packet.Power;
                    gwm.MessageType = packet.Response;
                    gwm.MessageCount = packet.MessageCount;
                    gwm.ReceivedDate = DateTime.UtcNow;
                    gwm.Save();

                    packet.Cache.GatewayMessage = gwm;
                    sensorGateway.LastCommunicationDate = gwm.ReceivedDate;
                    sensorGateway.CurrentPower = packet.Power;
                    sensorGateway.LastSequence = packet.Sequence;
                    if (sensorGateway.GatewayTypeID == 1) sensorGateway.GatewayTypeID = 2;
                }

                // The inbound response byte selects the action and the reply; if msgTosend is
                // still null after the switch, nothing is sent.
                switch (packet.Response)
                {
                    case 0:
                        // Data upload. Gateways of version 1 and older get no reply at all,
                        // because msgTosend stays null.
                        bool ServerLoadGood = !CalculateServerLoad();

                        // A gateway with CSNetID 1234 is forced through the duplicate and
                        // high-load paths. Its data is never processed and it always gets the
                        // empty down-message reply. Because duplicate is now true, no
                        // notifications or external processing run for it either.
                        bool isDemoGateway = (sensorGateway.CSNetID == 1234);
                        if (isDemoGateway)
                        {
                            duplicate = true;
                            ServerLoadGood = false;
                        }

                        if (packet.Version > 1)
                        {
                            if (!duplicate && !sensorGateway.IgnoreData)
                            {
                                // Under normal load, messages are processed inline before the
                                // reply. Under high load they go to a separate thread so the reply
                                // below is not held up, and the overload is logged.
                                if (ServerLoadGood)
                                {
                                    ProcessMessages(packet);
                                }
                                else
                                {
                                    // IsBackground lets the process exit without waiting for this
                                    // thread; en-US culture fixes number and date formatting
                                    // inside it.
                                    Thread processMesagesThread = new Thread(ProcessMessages);
                                    processMesagesThread.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                                    processMesagesThread.IsBackground = true;
                                    processMesagesThread.Start(packet);
                                    LogServerLoadExceeted(sensorGateway.GatewayID);
                                }
                            }

                            // While the gateway reports more data pending, only an empty
                            // acknowledgement is sent; queued down messages are offered only on
                            // the final packet.
                            if (packet.More)
                            {
                                msgTosend = ReturnEmptyAck(header);
                            }
                            else
                            {
                                if (ServerLoadGood) //load is ok so check messages
                                {
                                    // Rewrites the header's response type to 1 and zeroes
                                    // MessageCount, so SendDownMessages builds the same reply as
                                    // in case 1.
                                    UpdateResponse(header, 1);
                                    packet.MessageCount = 0;
                                    msgTosend = SendDownMessages(packet, sensorGateway, header, msgTosend, clientStream);
                                }
                                else // load too high so send empty response. 
                                {
                                    msgTosend = ReturnEmptyDownMessageAck(header);
                                }
                            }
                        }
                        break;

                    case 1:
                        msgTosend = SendDownMessages(packet, sensorGateway, header, msgTosend, clientStream);
                        break;

                    // Enterprise hosts get the bare header followed by two zero bytes instead of a
                    // sensor list. Network info is recorded either way, and for new packets the
                    // resulting signal strength is copied onto the GatewayMessage.
                    case 2:
                        if (!sensorGateway.isEnterpriseHost)
                            msgTosend = SensorIDList(sensorGateway, packet, header);
                        else
                        {
                            msgTosend = new byte[header.Length + 2];
                            Array.Copy(header, 0, msgTosend, 0, header.Length);
                        }
                        RecordNetworkInfo(packet, sensorGateway);
                        if (!duplicate)
                        {
                            gwm.SignalStrength = sensorGateway.CurrentSignalStrength;
                            gwm.Save();
                        }
                        break;
                    case 3:
                        sensorGateway.IsDirty = false;
                        msgTosend = ReturnZeroAck(header);
                        break;
                    case 4:
                        sensorGateway.SendResetNetworkRequest = false;
                        msgTosend = ReturnZeroAck(header);
                        break;
                    case 5:
                        // A gateway that is ignoring data and has a pending reset request receives
                        // the reset command; any other gateway is sent its default settings.
                        if (sensorGateway.IgnoreData && sensorGateway.SendResetNetworkRequest)
                            msgTosend = GetNetworkResetCommand(header);
                        else
                            msgTosend = SetGatewayToDefault(sensorGateway, header);

                        break;
                    case 6:
                        // In the location payload the first two bytes give the location type and
                        // the next MessageCount bytes give the data, so the payload must hold at
                        // least MessageCount + 2 bytes.
                        GatewayLocation gwLoc = new GatewayLocation();
                        gwLoc.GatewayID = sensorGateway.GatewayID;
                        gwLoc.GatewayLocationType = (eGatewayLocationType)BitConverter.ToUInt16(packet.Payload, 0);
                        gwLoc.LocationData = new byte[packet.MessageCount];
                        Array.Copy(packet.Payload, 2, gwLoc.LocationData, 0, packet.MessageCount);
                        gwLoc.Date = DateTime.UtcNow;
                        gwLoc.Save();
                        packet.Cache.GatewayLocation = gwLoc;

                        // For these gateway types the location reply is suppressed (msgTosend
                        // stays null). For new packets, byte 51 of the location data, when
                        // present, is stored as the message's signal strength. All other types get
                        // an empty acknowledgement.
                        bool getRidOfCrappyData =
                            (sensorGateway.GatewayTypeID == 8 ||
                            sensorGateway.GatewayTypeID == 9 ||
                            sensorGateway.GatewayTypeID == 13 ||
                            sensorGateway.GatewayTypeID == 14 ||
                            sensorGateway.GatewayTypeID == 19 ||
                            sensorGateway.GatewayTypeID == 20) ||
                            sensorGateway.GatewayTypeID == 21;

                        if (!duplicate && getRidOfCrappyData)
                        {
                            if (gwLoc.LocationData.Length > 51)
                            {
                                gwm.SignalStrength = (int)gwLoc.LocationData[51];
                                gwm.Save();
                            }
                        }

                        if (!getRidOfCrappyData)
                            msgTosend = ReturnEmptyAck(header);

                        break;
                    case 7:
                        msgTosend = WIFIInfo(header, sensorGateway);
                        break;
                    case 8:
                        {
                            // Enterprise hosts are acknowledged without saving the configuration.
                            if (!sensorGateway.isEnterpriseHost)
                                SaveGatewayConfiguration(sensorGateway, header, packet.Message, packet.Version);

                            msgTosend = ReturnEmptyAck(header);
                        }
                        break;
                    case 9:
                        {
                            msgTosend = FileSave(sensorGateway, header, packet);
                        }
                        break;
                    case 10:
                        {
                            msgTosend = ReturnEmptyAck(header);
                        }
                        break;
                    case 11:
                        {
                            // Startup: version 4 and later gateways get the EDHCe startup reply,
                            // which also receives the packet; older ones get the basic startup
                            // packet.
                            RecordGatewayStartup(sensorGateway, packet);
                            if (packet.Version < 4)
                                msgTosend = ReturnStartupPacket(sensorGateway, header);
                            else
                                msgTosend = ReturnStartupPacketEDHCe(sensorGateway, packet, header);
                        }
                        break;
                    case 14:
                        // MessageCount carries the OTA status: 0 means in process, 1 abandoned and
                        // 2 complete; other values change nothing. In every case the reply
                        // continues as a down-message request.
                        if (packet.MessageCount == 0)
                        {
                            OTARequestInProcess(sensorGateway);
                        }
                        else if (packet.MessageCount == 1)
                        {
                            OTARequestAbandonded(sensorGateway);
                        }
                        else if (packet.MessageCount == 2)
                        {
                            OTARequestComplete(sensorGateway);
                        }

                        UpdateResponse(header, 1);
                        packet.MessageCount = 0;
                        msgTosend = SendDownMessages(packet, sensorGateway, header, msgTosend, clientStream);
                        break;
                    case 187:
                        // MessageCount is a bit mask. Bit 0 confirms the unlock and bit 8 (256)
                        // the GPS unlock; e.g. 257 confirms both and clears both pending request
                        // flags.
                        if ((packet.MessageCount & 1) > 0)
                        {
                            sensorGateway.SendUnlockRequest = false;
                            sensorGateway.IsUnlocked = true;
                        }
                        if ((packet.MessageCount & 256) > 0)
                        {
                            sensorGateway.SendGPSUnlockRequest = false;
                            sensorGateway.IsGPSUnlocked = true;
                        }
                       
                        msgTosend = ReturnZeroAck(header);
                        break;
                    case 245:
                        sensorGateway.SendUpdateModuleCommand = false;
                        msgTosend = ReturnZeroAck(header);
                        break;
                    case 250:
                        // In the bootloader and firmware cases, MessageCount is the requested
                        // section number.
                        msgTosend = BootLoader(sensorGateway, header, packet.MessageCount);
                        break;
                    case 251:
                        // The sensor ID is the first four bytes of the payload.
                        Sensor bootSensor = Sensor.Load(BitConverter.ToUInt32(packet.Payload, 0));
                        msgTosend = BootLoaderSensor(bootSensor, header, packet.MessageCount);
                        break;
                    case 252:
                        msgTosend = SensorInterpretor(sensorGateway, header, packet.MessageCount);
                        break;
                    case 253:
                        // The firmware ID is read from message bytes 16-19.
                        msgTosend = SensorFirmwareUpdateOTA(sensorGateway, header, packet.MessageCount,BitConverter.ToUInt32(packet.Message, 16));
                        break;
                    default:
                        msgTosend = ReturnZeroAck(header);
                        break;
                }

                // The gateway is saved once here after the switch, duplicates included, so all
                // flags changed by the branches above are persisted together.
                sensorGateway.Save();

                if (msgTosend != null)
                {
                    OutboundPacket outMessage = new OutboundPacket();
                    try
                    {
                        outMessage.SentDate = DateTime.UtcNow;
                        // Reply header offsets differ from the inbound ones: response type at 14,
                        // more flag at 15 and message count at 16-17. A failure to read them is
                        // logged with the ID and length, then rethrown to the outer catch, so no
                        // reply is sent.
                        outMessage.Version = (int)msgTosend[8];
                        outMessage.Sequence = (int)msgTosend[9];
                        outMessage.Encrypted = BitConverter.ToUInt32(msgTosend, 4) != 0;
                        outMessage.APNID = BitConverter.ToUInt32(msgTosend, 0);
                        outMessage.Power = (int)BitConverter.ToUInt16(msgTosend, 10);
                        outMessage.Response = (int)msgTosend[14];
                        outMessage.More = (msgTosend[15] > 0);
                        outMessage.MessageCount = (int)BitConverter.ToUInt16(msgTosend, 16);
                        outMessage.Message = msgTosend;
                        outMessage.ProcessingTime = packet.Cache.ProcessingTime;
                    }
                    catch (Exception ex)
                    {
                        ex.Log(string.Format("OutboundPacket Failed to Create: ApnID:{0} response:{1} MessageLength:{2} ",
                            BitConverter.ToUInt32(msgTosend, 0), msgTosend[14], msgTosend.Length));
                        throw ex;
                    }
                    // Outbound logging uses the same substring rule as inbound logging. A failed
                    // save is logged and does not block the reply.
                    string outboundSettings = ConfigData.AppSettings("OutboundSettings");
                    if (outboundSettings != null && (outboundSettings.Contains(outMessage.APNID.ToString()) || outboundSettings == "All"))
                    {
                        try
                        {
                            outMessage.Save();
                        }
                        catch (Exception e)
                        {
                            e.Log("TCPServer.ProcessPacket.SaveOutboundPacket ");
                        }
                    }

                    // Bytes 10-13 of the reply are overwritten with the send time, as whole
                    // seconds since the fixed UTC epoch in the code. This happens after the
                    // outbound record is built and before encryption, so every reply header must
                    // reserve those four bytes.
                    TimeSpan time = DateTime.UtcNow.Subtract(new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                    uint timeStamp = (uint)time.TotalSeconds;
                    Array.Copy(BitConverter.GetBytes(timeStamp), 0, msgTosend, 10, 4);

                    // Replies are encrypted only when the inbound packet was secured and its
                    // version is above 1.
                    if (packet.Version > 1 && packet.Security > 0)
                        msgTosend = EncryptPacket(sensorGateway, msgTosend);
                    
                    if (clientStream != null)
                    {
                        clientStream.Write(msgTosend, 0, msgTosend.Length);
                        clientStream.Flush();
                    }
                    else
                    {
                        udpListener.Client.SendTo(msgTosend, clientEndPoint);
                    }
                }

                // Notifications run after the reply has been sent, so they add no delay to the
                // gateway's response.
                if (!duplicate)
                {
                    gwm.CheckNotifications(packet.Cache);
                }
            }
            catch (Exception e)
            {
                // Failed writes to a closed TCP connection are logged only if LogNetworkExceptions
                // is true. Every other error is logged with the gateway ID and processing time.
                if (!e.Message.ToLower().StartsWith("unable to write data to the transport connection") || ConfigData.AppSettings("LogNetworkExceptions", "False").ToBool())
                    e.Log(string.Format("TCPServer.ProcessPacket(InboundPacket packet, Gateway sensorGateway, NetworkStream clientStream, IPEndPoint clientEndPoint, UdpClient udpListener) GatewayID: {0} Processing Time: {1} ",
                        sensorGateway.GatewayID, packet.Cache.ProcessingTime));
            }
            finally
            {
                // For a new packet, external processing starts on its own en-US thread with the
                // shared PacketCache. Because it sits in finally, it starts even when the handling
                // above failed.
                if (!duplicate)
                {
                    try
                    {
                        Thread t = new Thread(ExternalProcessing);
                        t.CurrentCulture = CultureInfo.GetCultureInfo("en-US");
                        t.Start(packet.Cache);
                    }
                    catch (Exception e)
                    {
                        e.Log("TCPServer.ProcessPacket (ExternalProcessing) ");
                    }
                }
            }
        }

        /// <summary>
        /// Marks the gateway's first active OTA request as processing. With no active request, the
        /// gateway's OTA flags are cleared instead, and ProcessPacket's later gateway save persists
        /// them.
        /// </summary>
        private static void OTARequestInProcess(Gateway sensorGateway)
        {
            OTARequest request = OTARequest.LoadActiveByGatewayID(sensorGateway.GatewayID).FirstOrDefault();
            if (request == null)
            {
                sensorGateway.OTARequestActive = false;
                sensorGateway.UpdateRadioFirmware = false;
            }
            else
            {
                request.Status = eOTAStatus.Processing;
                request.Save();
            }
        }

        /// <summary>
        /// Same lookup as OTARequestInProcess, but marks the request abandoned or clears the
        /// gateway's OTA flags.
        /// </summary>
        private static void OTARequestAbandonded(Gateway sensorGateway)
        {
            OTARequest request = OTARequest.LoadActiveByGatewayID(sensorGateway.GatewayID).FirstOrDefault();
            if (request == null)
            {
                sensorGateway.OTARequestActive = false;
                sensorGateway.UpdateRadioFirmware = false;
            }
            else
            {
                request.Status = eOTAStatus.Abandoned;
                request.Save();
            }
        }

        /// <summary>
        /// Same lookup again, marking the request complete or clearing the gateway's OTA flags.
        /// </summary>
        private static void OTARequestComplete(Gateway sensorGateway)
        {
            OTARequest request = OTARequest.LoadActiveByGatewayID(sensorGateway.GatewayID).FirstOrDefault();
            if (request == null)
            {
                sensorGateway.OTARequestActive = false;
                sensorGateway.UpdateRadioFirmware = false;
            }
            else
            {
                request.Status = eOTAStatus.Complete;
                request.Save();
            }
        }
        
        /// <summary>
        /// Serves one chunk of a sensor firmware file, taken from TimedCache by path or read from
        /// disk and cached for five minutes. Each reply is the header, a 2-byte section, a 4-byte
        /// firmware ID, a 2-byte length and the chunk. With an OTAChunkSize of 64 and a 150-byte
        /// file, section 0 returns bytes 0-63, section 2 the last 22 bytes from offset 128, and
        /// section 3 (start 192) returns the end marker 65535 with no data.
        /// </summary>
        private byte[] SensorFirmwareUpdate(Gateway gateway, byte[] header, int section, SensorFirmware sf)
        {
            byte[] response;
            if (sf != null && TimedCache.ContainsKey(sf.FirmwarePath) || (sf != null && File.Exists(sf.FirmwarePath)))
            {
                byte[] sfBytes = TimedCache.RetrieveObject<byte[]>(sf.FirmwarePath);
              
                if (sfBytes == null)
                {
                    sfBytes = File.ReadAllBytes(sf.FirmwarePath);
                    TimedCache.AddObjectToCach(sf.FirmwarePath, sfBytes, new TimeSpan(0, 5, 0));
                }

                // Section n starts n × OTAChunkSize bytes into the file.
                int start = section * gateway.GatewayType.OTAChunkSize;
                if (start >= sfBytes.Length)
                {
                    response = new byte[header.Length + 2 + 4];
                    Array.Copy(header, 0, response, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65535)), 0, response, header.Length, 2);
                    Array.Copy(BitConverter.GetBytes((uint)sf.SensorFirmwareID), 0, response, header.Length + 2, 4);
                    return response;
                }

                // A chunk that reaches the end is cut to the remaining bytes; a file ending
                // exactly on a chunk boundary also lands here, with a full-size chunk.
                if ((start + gateway.GatewayType.OTAChunkSize) >= sfBytes.Length)
                {
                    response = new byte[header.Length + 2 + 4 + 2 + sfBytes.Length - start];
                    Array.Copy(header, 0, response, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, response, header.Length, 2);
                    Array.Copy(BitConverter.GetBytes((uint)sf.SensorFirmwareID), 0, response, header.Length + 2, 4);
                    Array.Copy(BitConverter.GetBytes((UInt16)(sfBytes.Length - start)), 0, response, header.Length + 6, 2);
                    Array.Copy(sfBytes, start, response, header.Length + 8, sfBytes.Length - start);
                    return response;
                }

                response = new byte[header.Length + 8 + gateway.GatewayType.OTAChunkSize];
                Array.Copy(header, 0, response, 0, header.Length);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, response, header.Length, 2);
                Array.Copy(BitConverter.GetBytes((uint)sf.SensorFirmwareID), 0, response, header.Length + 2, 4);
                Array.Copy(BitConverter.GetBytes((UInt16)gateway.GatewayType.OTAChunkSize), 0, response, header.Length + 6, 2);

                Array.Copy(sfBytes, start, response, header.Length + 8, gateway.GatewayType.OTAChunkSize);
                return response;
            }

            // With no usable firmware, the reply carries section 65535 plus the firmware ID when
            // sf is known; otherwise those four bytes stay zero.
            response = new byte[header.Length + 2 + 4];
            Array.Copy(header, 0, response, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65535)), 0, response, header.Length, 2);
            if (sf != null)
                Array.Copy(BitConverter.GetBytes((uint)sf.SensorFirmwareID), 0, response, header.Length + 2, 4);
            return response;
        }
        /// <summary>
        /// Enterprise servers fetch firmware from the firmware server. Other servers cache the
        /// bytes under "OTAfirmware_" plus the ID for five minutes. length is set to the byte
        /// count, or 0 when nothing was found.
        /// </summary>
        private byte[] SensorFirmwareOTA(Gateway gateway, long firmwareID, ref int length)
        {
            if (_IsEnterprise)
            {
                return GetBytesForFirmwareFromFirmwareServer(gateway, firmwareID, ref length);
            }
            else
            {
                string cachName = "OTAfirmware_"+firmwareID;
                byte[] sfBytes = TimedCache.RetrieveObject<byte[]>(cachName);

                if (sfBytes == null)
                {
                    sfBytes = GetOTAFirmware(firmwareID);
                    TimedCache.AddObjectToCach(cachName, sfBytes, new TimeSpan(0, 5, 0));
                }

                length = sfBytes == null ? 0 : sfBytes.Length;
                return sfBytes;
            }
        }
        /// <summary>
        /// Uses the same chunk layout as SensorFirmwareUpdate for firmware looked up by ID. On
        /// enterprise servers sections are numbered from 1024, so section 1026 reads from offset 2
        /// × OTAChunkSize while the reply still echoes 1026.
        /// </summary>
        private byte[] SensorFirmwareUpdateOTA(Gateway gateway, byte[] header, int section, long firmwareID)
        {
            byte[] response;
            int length = 0;
            byte[] sfBytes = SensorFirmwareOTA(gateway, firmwareID, ref length);
            if (sfBytes != null && sfBytes.Length != 0)
            {
                int newSection = section;
                if (_IsEnterprise)
                {
                    newSection = section - 1024;
                }

                int start = newSection * gateway.GatewayType.OTAChunkSize;
                if (start >= sfBytes.Length)
                {
                    response = new byte[header.Length + 2 + 4];
                    Array.Copy(header, 0, response, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65535)), 0, response, header.Length, 2);
                    // BitConverter.GetBytes on the long ID yields eight bytes, and only the first
                    // four are copied into the ID field; on a little-endian machine these are the
                    // low-order half.
                    Array.Copy(BitConverter.GetBytes(firmwareID), 0, response, header.Length + 2, 4);
                    return response;
                }

                if ((start + gateway.GatewayType.OTAChunkSize) >= sfBytes.Length)
                {
                    response = new byte[header.Length + 2 + 4 + 2 + sfBytes.Length - start];
                    Array.Copy(header, 0, response, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, response, header.Length, 2);
                    Array.Copy(BitConverter.GetBytes(firmwareID), 0, response, header.Length + 2, 4);
                    Array.Copy(BitConverter.GetBytes((UInt16)(sfBytes.Length - start)), 0, response, header.Length + 6, 2);
                    Array.Copy(sfBytes, start, response, header.Length + 8, sfBytes.Length - start);
                    return response;
                }

                response = new byte[header.Length + 8 + gateway.GatewayType.OTAChunkSize];
                Array.Copy(header, 0, response, 0, header.Length);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, response, header.Length, 2);
                Array.Copy(BitConverter.GetBytes(firmwareID), 0, response, header.Length + 2, 4);
                Array.Copy(BitConverter.GetBytes((UInt16)gateway.GatewayType.OTAChunkSize), 0, response, header.Length + 6, 2);

                Array.Copy(sfBytes, start, response, header.Length + 8, gateway.GatewayType.OTAChunkSize);
                return response;
            }

            // Null or empty firmware gets the 65535 end marker with the requested firmware ID.
            response = new byte[header.Length + 2 + 4];
            Array.Copy(header, 0, response, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65535)), 0, response, header.Length, 2);
            Array.Copy(BitConverter.GetBytes(firmwareID), 0, response, header.Length + 2, 4);
            return response;
        }

        /// <summary>
        /// Chunks BSN firmware files exactly like SensorFirmwareUpdate. Files are cached by path
        /// for five minutes, 65535 marks a section past the end or missing firmware, and the final
        /// section carries only the remaining bytes.
        /// </summary>
        private byte[] BSNFirmwareUpdate(Gateway gateway, byte[] header, int section, BSNFirmware bf)
        {
            byte[] response;
            if (bf != null && TimedCache.ContainsKey(bf.FirmwarePath) || (bf != null && File.Exists(bf.FirmwarePath)))
            {
                byte[] bfBytes = TimedCache.RetrieveObject<byte[]>(bf.FirmwarePath);

                if (bfBytes == null)
                {
                    bfBytes = File.ReadAllBytes(bf.FirmwarePath);
                    TimedCache.AddObjectToCach(bf.FirmwarePath, bfBytes, new TimeSpan(0, 5, 0));
                }

                int start = section * gateway.GatewayType.OTAChunkSize;
                if (start >= bfBytes.Length)
                {
                    response = new byte[header.Length + 2 + 4];
                    Array.Copy(header, 0, response, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65535)), 0, response, header.Length, 2);
                    Array.Copy(BitConverter.GetBytes((uint)bf.BSNFirmwareID), 0, response, header.Length + 2, 4);
                    return response;
                }

                if ((start + gateway.GatewayType.OTAChunkSize) >= bfBytes.Length)
                {
                    response = new byte[header.Length + 2 + 4 + 2 + bfBytes.Length - start];
                    Array.Copy(header, 0, response, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, response, header.Length, 2);
                    Array.Copy(BitConverter.GetBytes((uint)bf.BSNFirmwareID), 0, response, header.Length + 2, 4);
                    Array.Copy(BitConverter.GetBytes((UInt16)(bfBytes.Length - start)), 0, response, header.Length + 6, 2);
                    Array.Copy(bfBytes, start, response, header.Length + 8, bfBytes.Length - start);
                    return response;
                }

                response = new byte[header.Length + 8 + gateway.GatewayType.OTAChunkSize];
                Array.Copy(header, 0, response, 0, header.Length);
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(section)), 0, response, header.Length, 2);
                Array.Copy(BitConverter.GetBytes((uint)bf.BSNFirmwareID), 0, response, header.Length + 2, 4);
                Array.Copy(BitConverter.GetBytes((UInt16)gateway.GatewayType.OTAChunkSize), 0, response, header.Length + 6, 2);

                Array.Copy(bfBytes, start, response, header.Length + 8, gateway.GatewayType.OTAChunkSize);
                return response;
            }

            response = new byte[header.Length + 2 + 4];
            Array.Copy(header, 0, response, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(65535)), 0, response, header.Length, 2);
            if (bf != null)
                Array.Copy(BitConverter.GetBytes((uint)bf.BSNFirmwareID), 0, response, header.Length + 2, 4);
            return response;
        }        
    }
}
