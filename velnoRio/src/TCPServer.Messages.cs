/*
 * Builds the reply sent down to a gateway and unpacks the frames the gateway sent up, as part of
 * the TCP service. On the outbound side, RetrieveMessages gathers pending gateway and sensor
 * commands into one stream, each wrapped as an MSAPI frame. Every candidate command is numbered,
 * so those already covered by the packet's MessageCount are skipped, and gathering stops with a
 * More flag once the gateway type's down-message size would be exceeded. On the inbound side,
 * ProcessMessages walks the payload with ParseMessage, turns data frames into DataMessage records
 * and hands the other frames to ProcessNonDataMessage. Those handlers read the shared _ThreadCache
 * field, which is why it is set before they run. ProcessDataMessages stores the data records in
 * bulk and raises notifications, and ExternalProcessing later works through the cache's recorded
 * notifications and subscriptions.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.ServiceProcess;
using Belvador;
using EllaTix;
using Org.BouncyCastle.Utilities;
using Org.BouncyCastle.Crypto.Digests;

namespace velnoRio
{
    partial class TCPServer : ServiceBase
    {
        /// <summary>
        /// Returns the full reply for one inbound packet. Normally that is the given header, a
        /// 2-byte command count and the joined frames; when a WiFi sensor must enter its
        /// bootloader, it is only the bootloader command. The steps run in a fixed order: gateway
        /// attributes, per-sensor APN requests, gateway commands, then sensor commands. All of them
        /// share one counter and one stream, so skipping and the size limit apply across every
        /// step.
        /// </summary>
        private byte[] RetrieveMessages(Gateway gateway, InboundPacket packet, byte[] header)
        {
            // Every Retrieve step appends frames to this stream, and its current length is what
            // each step compares with the gateway type's down-message size.
            using (MemoryStream ackMessages = new MemoryStream())
            {
                //use a small class to maintain some state of the methods.
                OutboundMessageInfo outboundMessage = new OutboundMessageInfo();
                outboundMessage.More = false;
                int overallCountOld = 0;   // Set the overall message count variable to 0, this keeps track of all messages, system config or otherwise.
                // Stays true unless the gateway has an "UrgentMessageSupported" attribute saying
                // otherwise; only the sensor step reads it, to choose action control priority.
                bool BSNSupportsUrgentMessages = true;

                // Only reads attributes at present; of the values passed by ref, just
                // BSNSupportsUrgentMessages can change here.
                RetrieveCustomGatewayCommands(gateway, packet, ackMessages, outboundMessage, ref overallCountOld, ref BSNSupportsUrgentMessages);

                // A missing network, a holding-only network or the skip setting means no APN,
                // gateway or sensor commands are gathered, so the reply carries only the header
                // and count fields.
                CSNet csn = CSNet.Load(gateway.CSNetID);
                // The SkipDownMessages setting defaults to "False" when absent.
                bool SkipDownMessage = Belvador.ConfigData.AppSettings("SkipDownMessages", "False").ToBool();

                // Only do All the other stuff if there are any sensors registered to the network you with the that gateway.
                if (csn != null && !csn.HoldingOnlyNetwork && !SkipDownMessage)
                {
                    List<Sensor> AffectedSensors;
                    // For gateway types 10 and 11 only the sensor whose ID is stored on the
                    // gateway is considered; for every other type, all sensors on the gateway's
                    // network are.
                    if (gateway.GatewayTypeID == 11 || gateway.GatewayTypeID == 10) // Custom GW Hack until we start writting Gateway firmwares to handle sensor updates.
                    { AffectedSensors = new List<Sensor>() { Sensor.Load(gateway.SensorID) }; }
                    else
                    {
                        AffectedSensors = Sensor.LoadByCsNetID(gateway.CSNetID);
                    }

                    bool SensorFirmware = false;
                    // outboundMessage goes by ref because a WiFi sensor needing its bootloader
                    // replaces it with a fresh object carrying SensorToUpdateFirmware, which the
                    // end of this method checks.
                    RetrieveAPNmessages(gateway, packet, ackMessages, ref outboundMessage, ref overallCountOld, AffectedSensors, ref SensorFirmware);

                    // Get all the messages that are specific to this gateway (e.g. GatewayConfig2 Dirty)
                    overallCountOld = RetrieveGatewayMessages(gateway, packet, ackMessages, outboundMessage, overallCountOld);

                    //** If there is outbound APN firmware messages, only include those in the packet and leave the rest until it is sent
                    if (!SensorFirmware && !outboundMessage.More)
                    {
                        // Sensor commands are added only when no bootloader switch is pending and
                        // the earlier steps have not already filled the frame; otherwise they wait
                        // for a later request.
                        overallCountOld = RetrieveSensorMessages(gateway, packet, ackMessages, outboundMessage, overallCountOld, BSNSupportsUrgentMessages, AffectedSensors);
                    }

                }

                outboundMessage.Messages = ackMessages.ToArray();
                byte[] msgAck = null;
                // A pending bootloader switch replaces everything gathered above, so any frames
                // written to ackMessages are left out of this reply.
                if (outboundMessage.SensorToUpdateFirmware != null)
                {
                    msgAck = GetBootloaderSensorCommand(outboundMessage.SensorToUpdateFirmware, header);
                }
                else
                {
                    //** add a blank sensor message for fix issue when there is no messages but more = true
                    if (outboundMessage.Messages == null)
                        outboundMessage.Messages = new Byte[0];

                    // Add the Message Methods to the header to create the complete outbound 
                    msgAck = new byte[header.Length + 2 + outboundMessage.Messages.Length];
                    // Layout example: a 16-byte header and two frames totalling 30 bytes give a
                    // 48-byte reply, with the count in bytes 16–17 (BitConverter byte order) and
                    // the frames in bytes 18–47.
                    Array.Copy(header, 0, msgAck, 0, header.Length);
                    // add 2 byte that count the number of commands in the frame payload.  
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(outboundMessage.Count)), 0, msgAck, header.Length, 2);
                    Array.Copy(outboundMessage.Messages, 0, msgAck, header.Length + 2, outboundMessage.Messages.Length);
                    // Byte 15 of the header is overwritten with 1 when More is set and 0
                    // otherwise, so the header must be at least 16 bytes long.
                    msgAck[15] = Convert.ToByte(outboundMessage.More);
                }
                return msgAck;
            }
        }

        /// <summary>
        /// Reads what the gateway's stored attributes say about its radio: an
        /// "UrgentMessageSupported" attribute (dropped again when newer firmware starts up) tells
        /// whether its base station takes urgent frames.
        /// </summary>
        private void RetrieveCustomGatewayCommands(Gateway gateway, InboundPacket packet, MemoryStream ms, OutboundMessageInfo outboundMessage, ref int OverallMessageCount, ref bool BSNSupportsUrgentMessages)
        {
            // Every attribute of the gateway is checked; if several carry this name the last one
            // read wins, and with none the caller's default of true stays.
            foreach (GatewayAttribute attribute in GatewayAttribute.LoadByGatewayID(gateway.GatewayID))
            {
                if (attribute.Name == "UrgentMessageSupported")
                    BSNSupportsUrgentMessages = attribute.Value.ToBool();
            }
        }

        /// <summary>
        /// AVA2: the temperature application (2), whose readings from firmware 7.14.7.2 are
        /// corrected in CreateDataMessage.
        /// </summary>
        private enum Application : long
        {
            AVA2 = 2,
        }

        /// <summary>
        /// Appends per-sensor commands in a fixed order: action control, sensor print, sensorhood
        /// config, App Config2, App Config3, RF config, Profile Config1, Profile Config2, App
        /// Config1 and finally firmware update. Each candidate increments OverallMessageCount, and
        /// only those numbered above packet.MessageCount are written. For example, with
        /// MessageCount 3 the first three candidates are passed over and the fourth is the first
        /// one framed. Returns the updated count so numbering carries on.
        /// </summary>
        private static int RetrieveSensorMessages(Gateway gateway, InboundPacket packet, MemoryStream ms, OutboundMessageInfo outboundMessage, int OverallMessageCount, bool GatewaySupportsUrgent, List<Sensor> AffectedSensors)
        {
            // Get all the sensors on that have the same CSNetID as that of the gateway sending a message.
            foreach (Sensor sensor in AffectedSensors)
            {
                // Sensors whose last communication lies more than a day in the past or more than a
                // day in the future get no commands in this pass.
                if (sensor.LastCommunicationDate < DateTime.UtcNow.AddDays(-1) || sensor.LastCommunicationDate > DateTime.UtcNow.AddDays(1))
                { continue; }

                // Get all the Action Control messages for the APN, once reached, only add RSSI messages
                if (sensor.PendingActionControlCommand)
                {
                    try
                    {
                        List<Byte[]> ActionControlCommands = BelvadorApplicationBase.ActionControlCommand(sensor, "2");
                        // Urgent priority is requested only when the gateway accepts urgent frames
                        // and the sensor's command is flagged urgent.
                        bool Urgent = GatewaySupportsUrgent && BelvadorApplicationBase.ActionControlCommandIsUrgent(sensor, "2");
                        if (ActionControlCommands != null)
                        {
                            foreach (Byte[] AC in ActionControlCommands)
                            {
                                // Every returned command is numbered, including the ones skipped,
                                // so the counter stays aligned with earlier requests.
                                OverallMessageCount++;

                                if (OverallMessageCount > packet.MessageCount)
                                {
                                    MSAPI msg = new MSAPI(AC, Urgent ? (byte)MessagePriority.Urgent : (byte)MessagePriority.Default);
                                    // When the next frame would exceed the gateway's down-message
                                    // size, More is set and all sensor processing stops. Because
                                    // the counter has already been incremented, the skipped
                                    // command is numbered so the next request can resume from it.
                                    if (ms.Length + msg.frame.Length > gateway.GatewayType.DownMessageSize)
                                    {
                                        outboundMessage.More = true;
                                        // This break leaves only the command loop; the More check
                                        // after the try block carries the stop out to the sensor
                                        // loop.
                                        break;
                                    }
                                    // Only the first frame written in this batch keeps urgent
                                    // priority; the rest go out at default priority.
                                    Urgent = false;
                                    outboundMessage.Count++;
                                    ms.Write(msg.frame, 0, msg.frame.Length);
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                        // Any exception while building action control commands ends the whole
                        // sensor loop, not just the commands for this sensor.
                        break;
                    }
                    if (outboundMessage.More)
                        break;
                }

                // The sensor print is sent only when the IsSuperAdmin setting is true and
                // IsEnterprise is false.
                if (sensor.SensorPrintDirty && ConfigData.AppSettings("IsSuperAdmin").ToBool() && !ConfigData.AppSettings("IsEnterprise").ToBool())
                {
                    try
                    {
                        OverallMessageCount++;

                        if (OverallMessageCount > packet.MessageCount)
                        {
                            // Layout: command byte, 4-byte sensor ID in bytes 1–4, the fixed value
                            // 101 in byte 5, then the print from byte 6 onward; a print shorter
                            // than 32 bytes leaves trailing zeros.
                            Byte[] msg = new Byte[6 + 32];
                            msg[0] = (byte)Command.SEND_SENSOR_SENSORPRINT;
                            Array.Copy(BitConverter.GetBytes(sensor.SensorID), 0, msg, 1, 4);
                            msg[5] = 101;
                            Array.Copy(sensor.SensorPrint, 0, msg, 6, sensor.SensorPrint.Length);
                            MSAPI tmpApnMsg = new MSAPI(msg, (byte)MessagePriority.Default);
                            if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                            {
                                outboundMessage.More = true;
                                // No inner loop surrounds this break, so unlike the action control
                                // case it exits the sensor loop directly, leaving the remaining
                                // sensors for a later request.
                                break;
                            }
                            outboundMessage.Count++;
                            ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                        }
                    }
                    catch (Exception)
                    {
                        // A failure while building or sizing the print frame also ends the loop
                        // over all remaining sensors.
                        break;
                    }
                }

                // Needs to be before General Reset
                if (sensor.SensorhoodConfigDirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.SensorhoodConfig(), (byte)MessagePriority.Default);

                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                // When a read of App Config2 is requested, the read is sent and any dirty App
                // Config2 write waits, because the else branch is skipped. The same
                // read-before-write choice repeats for App Config3, Profile Config1, Profile
                // Config2 and App Config1.
                if (sensor.ReadGeneralConfig2)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ReadProfileConfig((int)Config.App_Config2), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
                else if (sensor.GeneralConfig2Dirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.GeneralConfig((int)Config.App_Config2), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                if (sensor.ReadGeneralConfig3)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ReadProfileConfig((int)Config.App_Config3), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
                else if (sensor.GeneralConfig3Dirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.GeneralConfig((int)Config.App_Config3), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                if (sensor.RFConfig1Dirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.RFConfig1(8), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                if (sensor.ReadProfileConfig1)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ReadProfileConfig((int)Config.Profile_Config1), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
                else if (sensor.ProfileConfigDirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ProfileConfig((int)Config.Profile_Config1), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                if (sensor.ReadProfileConfig2)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ReadProfileConfig((int)Config.Profile_Config2), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
                else if (sensor.ProfileConfig2Dirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ProfileConfig((int)Config.Profile_Config2), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                if (sensor.ReadGeneralConfig1)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.ReadProfileConfig((int)Config.App_Config1), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
                else if (sensor.GeneralConfigDirty)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        MSAPI tmpApnMsg = new MSAPI(sensor.GeneralConfig((int)Config.App_Config1), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }

                // Do this last - This is just to empty the command queue, if the gateway is full, this wont display correctly like the others in the Parent tools ac, but it doesnt matter - the command is over
                if (sensor.SendFirmwareUpdate)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        // The image is cached for five minutes per firmware ID, so sensors sharing
                        // that ID, and requests within that time, reuse one call to
                        // GetOTAFirmware.
                        string otaFW = "OTAfirmware_" + sensor.SensorFirmwareID.ToString();
                        byte[] ota = Belvador.TimedCache.RetrieveObject<byte[]>(otaFW);
                        if (ota == null)
                        {
                            ota = GetOTAFirmware(sensor.SensorFirmwareID);
                            Belvador.TimedCache.AddObjectToCach(otaFW, ota, new TimeSpan(0, 5, 0)); //cache OTA firmware for 5 mins
                        }

                        // Only the start-of-update command goes out here, built from the sensor
                        // ID, the firmware ID and the image length.
                        MSAPI tmpApnMsg = new MSAPI(Sensor.InitiateFirmwareUpdate(sensor.SensorID, sensor.SensorFirmwareID, ota.Length, 15), (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
            }
            // The returned count includes candidates that were skipped and those left out when
            // More was set.
            return OverallMessageCount;
        }

        /// <summary>
        /// Adds at most two gateway-level commands, sensorhood config and then the auto-config
        /// action, under the same skip-and-size rules as the sensor step, and returns the updated
        /// count.
        /// </summary>
        private int RetrieveGatewayMessages(Gateway gateway, InboundPacket packet, MemoryStream ms, OutboundMessageInfo outboundMessage, int OverallMessageCount)
        {
            // Check if the BSNSensorhoodConfig Command is dirty, if it is add the command to the outbounder and instantly set it to false
            if (gateway.SensorhoodConfigDirty)
            {
                OverallMessageCount++;

                if (OverallMessageCount > packet.MessageCount)
                {
                    MSAPI tmpApnMsg = new MSAPI(Sensor.SensorhoodConfig(gateway.GatewayID, gateway.SensorhoodID, gateway.SensorhoodTransmitions), (byte)MessagePriority.Default);
                    if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                    {
                        // No return follows, so the action control command below is still numbered
                        // and may be written if its frame fits in the remaining space.
                        outboundMessage.More = true;
                    }
                    else
                    {
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
            }

            #region One-Time Actionvation Command
            // Check to see if the Gateway has an Action Control message that needs to go out. If it does add it to the outbounder and reset the has action control flag to false.
            if (gateway.hasActionControlCommand)
            {
                OverallMessageCount++;

                if (OverallMessageCount > packet.MessageCount)
                {
                    MSAPI tmpApnMsg = new MSAPI(Gateway.getAutoConfigCommand(gateway.GatewayID, gateway.AutoConfigActionCommandTime), (byte)MessagePriority.Default);
                    if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                    {
                        outboundMessage.More = true;
                    }
                    else
                    {
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
            }
            #endregion
            return OverallMessageCount;
        }

        /// <summary>
        /// Walks the sensors for two cases: WiFi sensors flagged for the bootloader, and sensors
        /// new to the network, which get a capabilities request. Results come back through the ref
        /// parameters rather than a return value.
        /// </summary>
        private static void RetrieveAPNmessages(Gateway gateway, InboundPacket packet, MemoryStream ms, ref OutboundMessageInfo outboundMessage, ref int OverallMessageCount, List<Sensor> AffectedSensors, ref bool SensorFirmware)
        {
            foreach (Sensor sensor in AffectedSensors)
            {
                // Only sensors heard from within the last day are considered; unlike the sensor
                // step, there is no upper bound on that date.
                if (sensor.LastCommunicationDate < DateTime.UtcNow.AddDays(-1))
                { continue; }
                // This is only processed once a day, to help out aps with static ips tell it every time, annoying, but does activate the firmware.
                if (sensor.ForceToBootloader)
                {
                    if (sensor.IsWiFiSensor)
                    {
                        // A fresh OutboundMessageInfo discards the Count and More gathered so far,
                        // and the break leaves any later sensors for another request.
                        outboundMessage = new OutboundMessageInfo();
                        outboundMessage.SensorToUpdateFirmware = sensor;
                        SensorFirmware = true;
                        break;
                    }
                    else
                    {
                        // For a non-WiFi sensor the flag is simply cleared and saved, so it is not
                        // looked at again on later requests.
                        sensor.ForceToBootloader = false;
                        sensor.Save();
                    }
                }

                if (sensor.IsNewToNetwork && !sensor.IsWiFiSensor)
                {
                    OverallMessageCount++;

                    if (OverallMessageCount > packet.MessageCount)
                    {
                        // 5-byte request: command byte, then the sensor ID as a 4-byte unsigned
                        // value.
                        Byte[] msg = new Byte[5];
                        msg[0] = (byte)Command.SENSOR_CAPABILITIES_RPT;
                        Array.Copy(BitConverter.GetBytes((uint)sensor.SensorID), 0, msg, 1, 4);
                        MSAPI tmpApnMsg = new MSAPI(msg, (byte)MessagePriority.Default);
                        if (ms.Length + tmpApnMsg.frame.Length > gateway.GatewayType.DownMessageSize)
                        {
                            outboundMessage.More = true;
                            break;
                        }
                        outboundMessage.Count++;
                        ms.Write(tmpApnMsg.frame, 0, tmpApnMsg.frame.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Takes the packet as an object. Parses up to MessageCount frames from the payload,
        /// buffers data frames in the packet cache and queues the rest, then handles the queued
        /// frames and the data records, in that order. Any failure outside the per-frame handling
        /// is logged and ends processing of the packet.
        /// </summary>
        private void ProcessMessages(Object packet)
        {
            InboundPacket inPacket = (InboundPacket)packet;
            inPacket.Cache.DataMessages = new List<DataMessage>();
            try
            {
                int i = 0;
                // Frames start after the 16-byte header.
                int index = 16;

                Gateway gateway = Gateway.Load(inPacket.APNID); ;

                // Only the major part of the gateway's firmware version is kept and stamped onto
                // each frame as its protocol version; a version string that Version cannot parse
                // throws and is logged by the outer catch.
                int protocalVersion = new Version(gateway.APNFirmwareVersion).Major; // Shift to switch to 2 bytes

                List<MSAPI> MessagesToProcess = new List<MSAPI>();

                // i counts only frames that parsed; a failed parse moves index on by one byte, so
                // the loop also ends when the buffer runs out.
                while (i < inPacket.MessageCount && index < inPacket.Message.Length)
                {
                    MSAPI msg = ParseMessage(inPacket.Message, inPacket.APNID, protocalVersion, ref index);
                    if (msg != null)
                    {
                        i++;
                        try
                        {
                            // The heartbeat check comes after i is incremented, so heartbeats
                            // count toward MessageCount but produce nothing.
                            if (msg.frame[0] == 0xC5 && msg.frame[1] == 0x03 && msg.frame[3] == 0xFF) { continue; }  // Heartbeat new packet

                            if (msg.Command == (byte)Command.SENSOR_APP_DATA_MSG || msg.Command == (byte)Command.SENSOR_APP_DATA_MSG_LARGE || msg.Command == (byte)Command.SENSOR_APP_DATA_MSG_ENCRYPT)// Data Message
                            {
                                CreateDataMessage(msg, inPacket.Cache.DataMessages);
                            }
                            else // Config/ACK Message
                            {
                                MessagesToProcess.Add(msg);
                                try
                                {
                                    // Auditing covers all gateways when SensorMessageAudit is
                                    // "All", or only the gateway whose ID equals the setting.
                                    if (ConfigData.AppSettings("SensorMessageAudit", "").ToString() == "All" || ConfigData.AppSettings("SensorMessageAudit", "").ToString() == msg.APNID.ToString())
                                    {
                                        switch (msg.Command)
                                        {
                                            case (byte)Command.SENSOR_APP_JOIN_MSG: // Join Message
                                                // The sensor ID is read as a 4-byte unsigned value
                                                // at frame offset 4; the last argument is true when
                                                // the status byte (offset 10 here, offset 9 for the
                                                // acks below) is below 1.
                                                SensorMessageAudit.PopulateData(Extensions.ToLong(BitConverter.ToUInt32(msg.frame, 4)), msg.APNID, msg.MessageDate, "Join", msg.frame[10].ToInt() < 1);
                                                break;
                                            case (byte)Command.PARENT_APP_MSG: // Parent Message
                                                SensorMessageAudit.PopulateData(Extensions.ToLong(BitConverter.ToUInt32(msg.frame, 4)), msg.APNID, msg.MessageDate, "Parent", true);
                                                break;
                                            case (byte)Command.READ_APP_CONFIG_ACK: // Read Config
                                                SensorMessageAudit.PopulateData(Extensions.ToLong(BitConverter.ToUInt32(msg.frame, 4)), msg.APNID, msg.MessageDate, "ReadResponse", msg.frame[9].ToInt() < 1);
                                                break;
                                            case (byte)Command.WRITE_CONFIG_ACK: // Write Config
                                                SensorMessageAudit.PopulateData(Extensions.ToLong(BitConverter.ToUInt32(msg.frame, 4)), msg.APNID, msg.MessageDate, "WriteResponse", msg.frame[9].ToInt() < 1);
                                                break;
                                            case (byte)Command.SENSOR_APP_COMMAND_ACK: // Sensor Command Ack
                                                SensorMessageAudit.PopulateData(Extensions.ToLong(BitConverter.ToUInt32(msg.frame, 4)), msg.APNID, msg.MessageDate, "AppCommandResponse", msg.frame[9].ToInt() < 1);
                                                break;
                                            case (byte)Command.WRITE_CONFIG_SEND: // Write Config
                                                break;
                                            case (byte)Command.SEND_SENSOR_SENSORPRINT: // Sensor Print send
                                                break;
                                            default:
                                                break;
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    ex.Log("SensorMessageAudit Command: " + msg.Command);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            if (msg.frame == null)
                                new Exception("MSG is NULL", ex).Log("TCPServer.ProcessMessages(object objPacket)");
                            else
                            {
                                // The failing frame is logged as hex without dashes so it can be
                                // matched to the raw traffic.
                                string debugMsg = string.Format("MSG Frame: {0}", BitConverter.ToString(msg.frame).Replace("-", string.Empty));
                                new Exception(debugMsg, ex).Log("TCPServer.ProcessMessages(object objPacket)");
                            }
                        }
                    }
                }
                // Must be set before the non-data frames are handled, because their ack handlers
                // load sensors and the gateway through this shared field.
                _ThreadCache = inPacket.Cache;

                foreach (MSAPI msg in MessagesToProcess)
                    ProcessNonDataMessage(msg);

                // Data records are stored only after the config and ack frames have been handled.
                ProcessDataMessages(inPacket);
            }
            catch (Exception ex)
            {
                ex.Log("TCPServer.ProcessMessages(InboundPacket packet)");
            }
        }

        private static void ProcessDataMessages(Object objPacket)
        {
            InboundPacket inPacket = (InboundPacket)objPacket;
            // BulkInsert's result replaces the list, and only the returned records get
            // notification processing.
            inPacket.Cache.DataMessages = DataMessage.BulkInsert(inPacket.Cache.DataMessages);
            foreach (DataMessage msg in inPacket.Cache.DataMessages)
            {
                try
                {
                    // Notifications are raised only for messages dated within the last day; older
                    // messages are stored but raise nothing.
                    if (msg.MessageDate > DateTime.UtcNow.AddDays(-1))
                        DataProcessing.ProcessNotifications(msg, inPacket.Cache);
                }
                catch (Exception ex)
                {
                    ex.Log("TCPServer.ProcessMessages(InboundPacket packet) ProcessDataMessage DMID:" + msg.DataMessageGUID.ToString());
                }
            }
        }

        /// <summary>
        /// Handles follow-up work once a packet has been stored: sending recorded notifications,
        /// checking external data subscriptions, then checking notifier subscriptions for each
        /// stored data message. Each stage has its own try block, so a failure in one still lets
        /// the later ones run. Each item inside a loop is guarded too.
        /// </summary>
        private void ExternalProcessing(Object objPacketCache)
        {
            PacketCache cache = (PacketCache)objPacketCache;

            // process notifications after everything else has been processed happening above.
            try
            {
                foreach (NotificationRecorded nr in cache.RecordedNotifications)
                {
                    try
                    {
                        // Each notification is sent on its own, so a failure is logged with its ID
                        // and the rest still go out.
                        Notification.SendNotification(nr, cache);
                    }
                    catch (Exception ex)
                    {
                        ex.Log("TCPServer.ExternalProcessing(object objPacketCache) SendSMTPNotification.NotificationRecordedID:" + nr.NotificationRecordedID.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Log("TCPServer.ExternalProcessing(object objPacketCache) Notification Enumeration Error ");
            }

            try
            {
                DataProcessing.CheckExternalDataSubscription(cache);
            }
            catch (Exception ex)
            {
                ex.Log("TCPServer.ExternalProcessing(object objPacketCache) Webhook Exception ");
            }

            try
            {
                foreach (DataMessage dataMessage in cache.DataMessages)
                {
                    try
                    {
                        Sensor sensor = cache.LoadSensor(dataMessage.SensorID);
                        // The notifier check runs only when at least one notifier link exists for
                        // the sensor.
                        if (NotifierToSensorData.LoadBySensorID(sensor.SensorID).Count > 0)
                            DataProcessing.CheckNotifierDataSubscription(dataMessage, sensor);
                    }
                    catch (Exception ex)
                    {
                        ex.Log("TCPServer.ExternalProcessing(object objPacketCache) CheckNotifierDataSubscription.DataMessageID:" + dataMessage.DataMessageGUID.ToString());
                    }
                }
            }
            catch (Exception ex)
            {
                ex.Log("TCPServer.ExternalProcessing(object objPacketCache) DataMessage Enumeration Error ");
            }
        }

        private Sensor LoadSensorFromTempCache(long sensorID)
        {
            // Reads through the field assigned in ProcessMessages, so it reflects the current
            // packet only once that assignment has run.
            return _ThreadCache.LoadSensor(sensorID);
        }

        /// <summary>
        /// Reads one entry starting at index: a 4-byte timestamp followed by a frame whose first
        /// byte must be 0xC5. On success, index moves past both. On any failure, index moves by one
        /// byte and null is returned, so the caller scans forward byte by byte until a valid frame
        /// is found.
        /// </summary>
        private MSAPI ParseMessage(byte[] buffer, long APNID, int protocolVersion, ref int index)
        {
            try
            {
                if (buffer[index + 4] == 0xC5)
                {
                    // The byte after the start byte is the frame length minus 3. For example, a
                    // value of 10 copies 13 bytes from index + 4 and later advances index by 17.
                    int length = buffer[index + 5].ToInt() + 3;
                    try
                    {
                        byte[] frame = new byte[length];
                        Array.Copy(buffer, index + 4, frame, 0, length);
                        MSAPI msg = new MSAPI(frame);
                        // On a CRC mismatch the frame is dropped, and it is logged only when the
                        // LogCRCExceptions setting is true.
                        if (msg.CalcFrameCRC() != msg.FrameCRC)
                        {
                            string stringFrame = BitConverter.ToString(frame);
                            stringFrame = stringFrame.Replace("-", "");
                            if (ConfigData.AppSettings("LogCRCExceptions", "False").ToBool()) 
                                new Exception("CRC failed for packet- " + stringFrame).Log("TCPServer.ParseMessage(byte[] message, int StartIndex, long APNID)");
                            index++;
                            return null;
                        }

                        uint timestamp = BitConverter.ToUInt32(buffer, index);
                        // The timestamp counts seconds since 2010-01-01 UTC, read in
                        // BitConverter's byte order; for example, 86400 gives 2010-01-02 00:00
                        // UTC.
                        msg.MessageDate = new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(timestamp);

                        msg.APNID = APNID;
                        msg.ProtocolVersion = protocolVersion;

                        index += length + 4;

                        return msg;
                    }
                    catch (Exception ex)
                    {
                        // After an inner failure, whether logged or not, control falls through to
                        // the one-byte advance below.
                        if (ConfigData.AppSettings("LogMessageParseExceptions", "False").ToBool()) 
                            ex.Log("TCPServer.ParseMessage(byte[] message, int StartIndex, long APNID) -> Inner || ");
                    }
                }
            }
            catch (Exception ex)
            {
                // This outer catch covers reads at index + 4 or index + 5 that lie beyond the end
                // of the buffer.
                if (ConfigData.AppSettings("LogMessageParseExceptions", "False").ToBool()) 
                    ex.Log(string.Format("TCPServer.ParseMessage(byte[] message, int StartIndex, long APNID) || Index({0}) || APNID({1}) || Message{2} || ", index, APNID, buffer.ToString()));
            }

            index++;
            return null;
        }

        /// <summary>
        /// Converts one data frame into a DataMessage and adds it to the list. Any failure before
        /// the add, including an unknown sensor or a failed application parse, is logged and the
        /// message is dropped. Failures in the temperature correction or in authentication are
        /// logged on their own, and the message is still kept.
        /// </summary>
        private void CreateDataMessage(MSAPI msg, List<DataMessage> messageList)
        {
            DataMessage tmpMessage = new DataMessage()
            {
                DataMessageGUID = Guid.NewGuid(),
                SensorID = msg.DM_SensorID,
                MessageDate = msg.DM_MessageDate,
                State = msg.DM_State,
                SignalStrength = msg.DM_RssiInbound,
                LinkQuality = msg.DM_RssiOutbound,
                Voltage = msg.DM_Voltage,
                GatewayID = msg.APNID
            };
            Sensor mySensor = null;
            try
            {
                long nodeDesc = msg.DM_NodeDesc;
                // A node descriptor of 0xFFFF makes the sensor's stored ApplicationID stand in for
                // it; the sensor loaded here is reused by the authentication step.
                if (nodeDesc == 0xFFFF)
                {
                    mySensor = Sensor.Load(tmpMessage.SensorID);
                    if (mySensor == null) //Because of cache pushes sensors boopped from network can linger
                        return;
                    nodeDesc = mySensor.ApplicationID;
                }

                // The state byte is put in front of the raw data, so msgData is one byte longer
                // than DM_RawData.
                byte[] msgData = new byte[msg.DM_RawData.Length + 1];
                Array.Copy(msg.DM_RawData, 0, msgData, 1, msg.DM_RawData.Length);
                msgData[0] = (byte)msg.DM_State;

                BelvadorApplicationBase app = BelvadorApplicationBase.CreateBelvadorApplication(msgData, 1, nodeDesc);
                if (app is ISensorAttribute)
                    ((ISensorAttribute)app).SetSensorAttributes(tmpMessage.SensorID);

                // Fix the Alta issue where messages were sent from alta 2 at a slope and intercept for alta 3.
                try
                {
                    if (nodeDesc == (long)Application.AVA2)
                    {
                        List<long> temp = Belvador.TimedCache.RetrieveObject<List<long>>("temp_V_7_14_7_2");
                        if (temp == null)
                        {
                            temp = new List<long>();
                            DataSet tDS = Database.ExecuteQuery(Database.GetDBCommand("SELECT SensorID FROM Sensor WHERE FirmwareVersion = '7.14.7.2'"));
                            if (tDS.Tables.Count > 0)
                            {
                                foreach (DataRow tDR in tDS.Tables[0].Rows)
                                {
                                    temp.Add(tDR["SensorID"].ToLong());
                                }
                            }
                            Belvador.TimedCache.AddObjectToCach("temp_V_7_14_7_2", temp);
                        }

                        if (temp != null && temp.Contains(tmpMessage.SensorID))
                            ((Temperature)app).Temp = (((Temperature)app).Temp - 3.75) / 0.853;
                    }
                }
                catch (Exception ex)
                {
                    ex.Log(String.Format("TCPServer.ProcessMessage FailedAltaTempFix SensorID: {0}", msg.DM_SensorID));
                }

                #region Auth PSK
                if (msg.Command == (byte)Command.SENSOR_APP_DATA_MSG_ENCRYPT)
                {
                    try
                    {
                        if (mySensor == null)
                            mySensor = Sensor.Load(tmpMessage.SensorID);

                        // Authentication needs a stored 32-byte sensor print; without one,
                        // IsAuthenticated keeps its default.
                        if (mySensor != null && mySensor.SensorPrint != null && mySensor.SensorPrint.Length == 32)
                        {
                            byte[] authMessage = msg.DM_AuthMsg;

                            int hashLength = 32 + authMessage.Length;
                            byte[] hashBytes = new byte[hashLength];
                            
                            Array.Copy(mySensor.SensorPrint, 0, hashBytes, 0, 32);
                            Array.Copy(msg.DM_AuthMsg, 0, hashBytes, 32, authMessage.Length);

                            // SHA3-256 is taken over the 32-byte print followed by the auth
                            // message; the first 4 bytes of the digest, read as a uint in
                            // BitConverter's order, must equal DM_AuthCred.
                            Sha3Digest digest = new Sha3Digest(256);
                            digest.BlockUpdate(hashBytes, 0, hashBytes.Length);
                            byte[] hashResult = new byte[32];
                            int offset = 0;
                            int result = digest.DoFinal(hashResult, offset);

                            tmpMessage.IsAuthenticated = msg.DM_AuthCred == BitConverter.ToUInt32(hashResult, 0);
                        }
                    }
                    catch (Exception ex)
                    {
                        ex.Log(String.Format("TCPServer.ProcessMessage FailedAuthentication SensorID: {0}", msg.DM_SensorID));
                    }
                }
                #endregion

                // Serialization happens after the temperature correction, so the stored value is
                // the corrected one.
                tmpMessage.Data = app.Serialize();

                if (tmpMessage != null)
                    messageList.Add(tmpMessage);
            }
            catch (Exception ex)
            {
                ex.Log(String.Format("TCPServer.ProcessMessage SensorID: {0} MAPID: {1} ", msg.DM_SensorID, msg.DM_NodeDesc));
            }
        }

        /// <summary>
        /// Handlers are attached only around the RX_SHandler call and removed right after it, so
        /// each MSAPI raises events into this server only while it is being handled.
        /// </summary>
        private void ProcessNonDataMessage(MSAPI msg)
        {
            /*** These methods are not thread safe!!! ***/
            msg.WriteDataAck += HandleWriteDataAck;
            msg.ReadDataAck += HandleReadDataAck;
            msg.ACTLAck += HandleActionControlAck;
            msg.ParentMsg += HandleParentMessage;
            msg.fwLoaderAck += HandleSensorFirmwareUpdateAck;
            msg.bsnFwLoaderAck += HandleBSNFirmwareUpdateAck;
            // fwLoaderAck and fwTransferStatus both use the name HandleSensorFirmwareUpdateAck;
            // each event binds to the overload whose argument type matches its own.
            msg.fwTransferStatus += HandleSensorFirmwareUpdateAck;

            string retValue = msg.RX_SHandler();
            
            msg.WriteDataAck -= HandleWriteDataAck;
            msg.ReadDataAck -= HandleReadDataAck;
            msg.ACTLAck -= HandleActionControlAck;
            msg.ParentMsg -= HandleParentMessage;
            msg.fwLoaderAck -= HandleSensorFirmwareUpdateAck;
            msg.bsnFwLoaderAck -= HandleBSNFirmwareUpdateAck;
            msg.fwTransferStatus -= HandleSensorFirmwareUpdateAck;
        }

        #region Command Acks
        private void HandleWriteDataAck(object sender, WriteConfigEventArgs e)
        {
            DataProcessing.SensorHasBeenUpdated(LoadSensorFromTempCache(e.SensorID), e.ConfigSection);
        }

        private void HandleSensorFirmwareUpdateAck(object sender, SensorFirmwareUpdateEventArgs e)
        {
            DataProcessing.SensorFirmrwareUpdated(LoadSensorFromTempCache(e.SensorID));
        }

        private void HandleBSNFirmwareUpdateAck(object sender, BSNFirmwareUpdateEventArgs e)
        {
            // The acknowledgement is applied only when its gateway ID matches the gateway held in
            // the packet cache.
            Gateway tmp = _ThreadCache.Gateway;

            if (tmp.GatewayID == e.GatewayID)
                DataProcessing.BSNFirmrwareUpdated(tmp);
        }

        private void HandleSensorFirmwareUpdateAck(object sender, SensorFirmwareTransferStatusEventArgs e)
        {
            DataProcessing.SensorFirmrwareTransferStatus(LoadSensorFromTempCache(e.SensorID), e.Status);
        }
        #endregion
    }
}
