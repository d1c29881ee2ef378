/*
 * Turns configuration pages reported by gateways into gateway fields, builds the reply packets
 * sent back down to gateways, and gathers queued sensor commands into batches that stay under a
 * size limit. Most reply builders take the 16-byte header from ResponseHeader, write the response
 * code into its byte 14, and copy it into a longer array whose added bytes carry the payload; the
 * header array passed in is changed as well. RetrieveMessages walks the sensors of a gateway's
 * network, wraps each pending read or write in an MSAPI frame, and calls
 * CheckDownMessagePacketLength before each frame to close the current batch once the gateway
 * type's DownMessageSize would be exceeded. Several builders clear flags on the gateway object
 * they are given, and none of them saves the gateway itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.ServiceProcess;
using Belvador;
using EllaTix;

namespace velnoRio
{
    internal partial class TCPServer : ServiceBase
    {
        /// <summary>
        /// Reads one configuration page starting at offset DHL, so the page must reach at least DHL
        /// + 508 bytes. Multi-byte fields are read with BitConverter, and the interval fields are
        /// divided by 60: a report interval of 300 becomes 5.0.
        /// </summary>
        private void SaveELTEGatewayConfiguration(Gateway gateway, byte[] configurationPage, int DHL)
        {
            gateway.ChannelMask = BitConverter.ToUInt16(configurationPage, DHL + 8);
            gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, DHL + 10);

            gateway.GatewayIP = ExtractIP(configurationPage, DHL + 12);
            gateway.GatewaySubnet = ExtractIP(configurationPage, DHL + 16);
            gateway.GatewayDNS = ExtractIP(configurationPage, DHL + 20);
            gateway.DefaultRouterIP = ExtractIP(configurationPage, DHL + 24);

            // One byte of flags: bit 0 is the server interface, bits 1 to 6 the NTP, HTTP, Modbus,
            // SNMP, MQTT and BACnet interfaces. A value of 0x05 turns on only the server and HTTP
            // interfaces.
            Int32 interfaceActiveFlags = configurationPage[DHL + 28];
            gateway.ServerInterfaceActive = (interfaceActiveFlags & 0x01) > 0;
            gateway.NTPInterfaceActive = (interfaceActiveFlags & 0x02) > 0;
            gateway.HTTPInterfaceActive = (interfaceActiveFlags & 0x04) > 0;
            gateway.ModbusInterfaceActive = (interfaceActiveFlags & 0x08) > 0;
            gateway.SNMPInterface1Active = (interfaceActiveFlags & 0x10) > 0;
            gateway.MQTTInterfaceActive = (interfaceActiveFlags & 32) > 0;
            gateway.BacnetInterfaceActive = (interfaceActiveFlags & 64) > 0;

            gateway.DisableNetworkOnServerError = configurationPage[DHL + 29].ToBool();
            UInt16 pollInterval = BitConverter.ToUInt16(configurationPage, DHL + 30);
            // 0xFFFF is read as a poll interval of 0 rather than 65535 / 60.
            if (pollInterval == UInt16.MaxValue) pollInterval = 0;
            gateway.PollInterval = pollInterval.ToDouble() / 60.0;
            gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, DHL + 32) / 60.0;
            gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, DHL + 36) / 60.0;

            gateway.Port = BitConverter.ToUInt16(configurationPage, DHL + 40);
            gateway.ObserveAware = configurationPage[DHL + 42].ToBool();

            gateway.ServerHostAddress = ExtractNullTermString(configurationPage, DHL + 44, 32);

            gateway.NTPServerIP = ExtractIP(configurationPage, DHL + 76);
            gateway.NTPMinSampleRate = BitConverter.ToUInt16(configurationPage, DHL + 80) / 60.0;

            gateway.HTTPServiceTimeout = BitConverter.ToUInt16(configurationPage, DHL + 82) / 60.0;

            gateway.ModbusInterfaceTimeout = BitConverter.ToUInt16(configurationPage, DHL + 84).ToDouble() / 60.0;
            gateway.ModbusInterfacePort = BitConverter.ToUInt16(configurationPage, DHL + 86);

            gateway.SNMPInterfaceAddress1 = ExtractIP(configurationPage, DHL + 88);
            gateway.SNMPTrap1Active = configurationPage[DHL + 92] > 0;
            gateway.SNMPTrap2Active = configurationPage[DHL + 93] > 0;
            gateway.SNMPTrap3Active = configurationPage[DHL + 94] > 0;
            gateway.SNMPTrap4Active = configurationPage[DHL + 95] > 0;
            gateway.SNMPInterfacePort1 = BitConverter.ToUInt16(configurationPage, DHL + 96);
            gateway.SNMPTrapPort1 = BitConverter.ToUInt16(configurationPage, DHL + 98);
            gateway.SNMPCommunityString = ExtractNullTermString(configurationPage, DHL + 100, 32);

            gateway.SingleQueueExpiration = BitConverter.ToUInt16(configurationPage, DHL + 132);

            gateway.SNMPInterfaceAddress3 = ExtractIP(configurationPage, DHL + 134);
            gateway.SNMPInterfaceAddress2 = ExtractNullTermString(configurationPage, DHL + 138, 32);

            gateway.GPSReportInterval = BitConverter.ToUInt32(configurationPage, DHL + 170);

            gateway.M1BandMask = BitConverter.ToUInt32(configurationPage, DHL + 174);
            gateway.NB1BandMask = BitConverter.ToUInt32(configurationPage, DHL + 178);

            gateway.CellAPNName = ExtractNullTermString(configurationPage, DHL + 182, 32);
            gateway.Username = ExtractNullTermString(configurationPage, DHL + 214, 32);
            // The password is stored encrypted only when encryption is turned on, so the same page
            // can produce different stored values on different installations.
            gateway.Password = (BelvadorUtil.UseEncryption() == true) ? Cryptography.Encrypt(ExtractNullTermString(configurationPage, DHL + 246, 32)) : ExtractNullTermString(configurationPage, DHL + 246, 32);

            gateway.GatewayPowerMode = (eGatewayPowerMode) configurationPage[DHL + 278];
            gateway.UMNOProf = configurationPage[DHL + 279];
            gateway.SIMAuthType = configurationPage[DHL + 280];

            gateway.GatewayCommunicationPreference = (eGatewayCommunicationPreference) configurationPage[DHL + 281];
            // The reset interval is kept only within 1 to 8760. For example, 0 and 9000 both
            // become 168, while 24 stays 24.
            gateway.ResetInterval = BitConverter.ToUInt16(configurationPage, DHL + 506);
            if (gateway.ResetInterval.ToInt() <= 0 || gateway.ResetInterval.ToInt() > 8760)
            {
                gateway.ResetInterval = 168;
            }
        }

        private void SaveLTEGatewayConfiguration(Gateway gateway, byte[] configurationPage, int DHL)
        {
            // Same purpose as SaveELTEGatewayConfiguration but with a shorter, cellular layout:
            // the polling and reporting fields start at DHL + 16 instead of DHL + 28.
            gateway.ChannelMask = BitConverter.ToUInt16(configurationPage, DHL + 8);

            gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, DHL + 10);
            gateway.GPSReportInterval = BitConverter.ToUInt32(configurationPage, DHL + 12);

            gateway.GatewayPowerMode = (eGatewayPowerMode) configurationPage[DHL + 16];
            gateway.DisableNetworkOnServerError = configurationPage[DHL + 17].ToBool();

            UInt16 pollInterval = BitConverter.ToUInt16(configurationPage, DHL + 18);
            if (pollInterval == UInt16.MaxValue) pollInterval = 0;
            gateway.PollInterval = pollInterval.ToDouble() / 60.0;
            gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, DHL + 20).ToDouble() / 60.0;
            gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, DHL + 24).ToDouble() / 60.0;

            gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, DHL + 28).ToBool();

            gateway.Port = BitConverter.ToUInt16(configurationPage, DHL + 30);

            if (configurationPage[DHL + 32 + 4] == 0)
                gateway.ServerHostAddress = ExtractIP(configurationPage, DHL + 32);
            else
                gateway.ServerHostAddress = ExtractNullTermString(configurationPage, DHL + 32, 32);


            gateway.CellAPNName = ExtractNullTermString(configurationPage, DHL + 64, 32);

            gateway.SingleQueueExpiration = BitConverter.ToUInt16(configurationPage, DHL + 96);

            // When the first byte of the credential block is 255, the username, password, band
            // masks and SIM fields are all left at their current values.
            if (configurationPage[DHL + 98] != 255)
            {
                gateway.Username = ExtractNullTermString(configurationPage, DHL + 98, 32);
                gateway.Password = (BelvadorUtil.UseEncryption() == true) ? Cryptography.Encrypt(ExtractNullTermString(configurationPage, DHL + 130, 32)) : ExtractNullTermString(configurationPage, DHL + 130, 32);
                gateway.M1BandMask = BitConverter.ToUInt32(configurationPage, DHL + 162);
                gateway.NB1BandMask = BitConverter.ToUInt32(configurationPage, DHL + 166);
                gateway.UMNOProf = configurationPage[DHL + 170];
                gateway.SIMAuthType = configurationPage[DHL + 171];
            }

            if (new Version(gateway.GatewayFirmwareVersion) >= new Version("1.0.2.0"))
            {
                gateway.ResetInterval = BitConverter.ToUInt16(configurationPage, DHL + 506);
                if (gateway.ResetInterval.ToInt() <= 0 || gateway.ResetInterval.ToInt() > 8760)
                {
                    gateway.ResetInterval = 168;
                }
            }
        }

        private void SaveEGW4GatewayConfiguration(Gateway gateway, byte[] configurationPage, int DHL)
        {
            // Reads the same layout as SaveELTEGatewayConfiguration up to DHL + 170, plus the
            // reset interval at DHL + 506. GPS, band mask, cell APN, credential and power fields
            // are not read.
            gateway.ChannelMask = BitConverter.ToUInt16(configurationPage, DHL + 8);

            gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, DHL + 10);

            gateway.GatewayIP = ExtractIP(configurationPage, DHL + 12);
            gateway.GatewaySubnet = ExtractIP(configurationPage, DHL + 16);
            gateway.GatewayDNS = ExtractIP(configurationPage, DHL + 20);
            gateway.DefaultRouterIP = ExtractIP(configurationPage, DHL + 24);

            Int32 interfaceActiveFlags = configurationPage[DHL + 28];
            gateway.ServerInterfaceActive = (interfaceActiveFlags & 0x01) > 0;
            gateway.NTPInterfaceActive = (interfaceActiveFlags & 0x02) > 0;
            gateway.HTTPInterfaceActive = (interfaceActiveFlags & 0x04) > 0;
            gateway.ModbusInterfaceActive = (interfaceActiveFlags & 0x08) > 0;
            gateway.SNMPInterface1Active = (interfaceActiveFlags & 0x10) > 0;
            gateway.MQTTInterfaceActive = (interfaceActiveFlags & 32) > 0;
            gateway.BacnetInterfaceActive = (interfaceActiveFlags & 64) > 0;

            gateway.DisableNetworkOnServerError = configurationPage[DHL + 29].ToBool();

            UInt16 pollInterval = BitConverter.ToUInt16(configurationPage, DHL + 30);
            if (pollInterval == UInt16.MaxValue) pollInterval = 0;
            gateway.PollInterval = pollInterval.ToDouble() / 60.0;
            gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, DHL + 32) / 60.0;
            gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, DHL + 36) / 60.0;

            gateway.Port = BitConverter.ToUInt16(configurationPage, DHL + 40);
            gateway.ObserveAware = configurationPage[DHL + 42].ToBool();

            gateway.ServerHostAddress = ExtractNullTermString(configurationPage, DHL + 44, 32);

            gateway.NTPServerIP = ExtractIP(configurationPage, DHL + 76);
            gateway.NTPMinSampleRate = BitConverter.ToUInt16(configurationPage, DHL + 80) / 60.0;

            gateway.HTTPServiceTimeout = BitConverter.ToUInt16(configurationPage, DHL + 82) / 60.0;

            gateway.ModbusInterfaceTimeout = BitConverter.ToUInt16(configurationPage, DHL + 84).ToDouble() / 60.0;
            gateway.ModbusInterfacePort = BitConverter.ToUInt16(configurationPage, DHL + 86);

            gateway.SNMPInterfaceAddress1 = ExtractIP(configurationPage, DHL + 88);
            gateway.SNMPTrap1Active = configurationPage[DHL + 92] > 0;
            gateway.SNMPTrap2Active = configurationPage[DHL + 93] > 0;
            gateway.SNMPTrap3Active = configurationPage[DHL + 94] > 0;
            gateway.SNMPTrap4Active = configurationPage[DHL + 95] > 0;
            gateway.SNMPInterfacePort1 = BitConverter.ToUInt16(configurationPage, DHL + 96);
            gateway.SNMPTrapPort1 = BitConverter.ToUInt16(configurationPage, DHL + 98);
            gateway.SNMPCommunityString = ExtractNullTermString(configurationPage, DHL + 100, 32);

            gateway.SingleQueueExpiration = BitConverter.ToUInt16(configurationPage, DHL + 132);

            gateway.SNMPInterfaceAddress3 = ExtractIP(configurationPage, DHL + 134);
            gateway.SNMPInterfaceAddress2 = ExtractNullTermString(configurationPage, DHL + 138, 32);

            gateway.ResetInterval = BitConverter.ToUInt16(configurationPage, DHL + 506);
            if (gateway.ResetInterval.ToInt() <= 0 || gateway.ResetInterval.ToInt() > 8760)
            {
                gateway.ResetInterval = 168;
            }
        }

        /// <summary>
        /// Builds a 100-byte Wi-Fi block. Bytes 0-63 hold the key, 64-96 the SSID, 97-98 two WEP
        /// setting bytes, and 99 the security mode; bytes that are not written stay zero.
        /// </summary>
        private byte[] WiFiAccessConfig(GatewayWIFICredential wifiCreds)
        {
            byte[] output = new byte[100];

            string pWord = string.Empty;
            try
            {
                // A passphrase that fails to decrypt is used exactly as it is stored.
                pWord = Cryptography.Decrypt(wifiCreds.PassPhrase);
            }
            catch
            {
                pWord = wifiCreds.PassPhrase;
            }

            BelvadorUtil.FillVariableLengthConfig(ref output, 64, 33, NullTermString(wifiCreds.SSID));

            output[99] = Convert.ToByte(wifiCreds.WIFISecurityMode);
            if (wifiCreds.WIFISecurityMode == eWIFI_SecurityMode.WEP)
            {
                // For WEP, byte 97 is 0 when the passphrase is 10 characters long and 1 otherwise.
                output[97] = (pWord.Length == 10) ? (byte)0 : (byte)1;
                output[98] = 1;
                if (pWord.Length > 0)
                {
                    byte[] keyBytes = null;
                    try
                    {
                        // If the WEP passphrase cannot be turned into bytes, the credential is
                        // switched to WPA_PSK and saved, and the block is rebuilt. The recursive
                        // call cannot loop, because the mode is no longer WEP.
                        keyBytes = pWord.FormatStringToByteArray();
                    }
                    catch (Exception)
                    {
                        wifiCreds.WIFISecurityMode = eWIFI_SecurityMode.WPA_PSK;
                        wifiCreds.Save();
                        return WiFiAccessConfig(wifiCreds);
                    }

                    BelvadorUtil.FillVariableLengthConfig(ref output, 0, 64, BelvadorUtil.FormatStringToByteArray(pWord));
                }
            }
            else if (wifiCreds.WIFISecurityMode == eWIFI_SecurityMode.WPA_PSK)
            {
                // For WPA_PSK, the null-terminated passphrase is copied into bytes 0-63, and
                // anything beyond 64 bytes is dropped. Any other mode gets only the SSID and the
                // mode byte.
                byte[] keyBytes = NullTermString(pWord);
                Array.Copy(keyBytes, 0, output, 0, keyBytes.Length > 64 ? 64 : keyBytes.Length);

            }
            return output;
        }

        private byte[] GetNetworkResetCommand(byte[] header)
        {
            // Response 4 followed by two zero bytes, 18 bytes in all. The server tests expect this
            // response code when a gateway has a pending network reset.
            header[14] = 4;
            byte[] packet = new byte[header.Length + 2];
            Array.Copy(header, 0, packet, 0, header.Length);
            packet[15] = 0;
            return packet;
        }

        private byte[] GetSendUnlockRequest(byte[] header)
        {
            // Response 187 with the fixed bytes 250 and 206 at positions 16-17, where other
            // replies put their count.
            header[14] = 187;
            byte[] packet = new byte[header.Length + 2];
            Array.Copy(header, 0, packet, 0, header.Length);
            packet[15] = 0;
            packet[16] = 250;
            packet[17] = 206;
            return packet;
        }

        private byte[] GetSendGPSUnlockRequest(byte[] header)
        {
            // Response 187 like GetSendUnlockRequest, but with 254 and 237 at positions 16-17.
            header[14] = 187;
            byte[] packet = new byte[header.Length + 2];
            Array.Copy(header, 0, packet, 0, header.Length);
            packet[15] = 0;
            packet[16] = 254;
            packet[17] = 237;
            return packet;
        }

        /// <summary>
        /// Builds a read of one data sector of the gateway itself. The command byte comes first,
        /// then the gateway ID's low four bytes, then a sector byte chosen by APN firmware: one
        /// value below 2.0, the other from 2.0 onward. The header's response code is left as the
        /// caller set it.
        /// </summary>
        private byte[] GetReadNetworkSettingsCommand(Gateway gateway, byte[] header)
        {
            byte[] configurationPage = new byte[6];
            configurationPage[0] = 0x70;
            Array.Copy(BitConverter.GetBytes(gateway.GatewayID), 0, configurationPage, 1, 4);
            if (new Version(gateway.APNFirmwareVersion) < new Version("2.0"))
                configurationPage[5] = 0x0A;
            else
                configurationPage[5] = 0x15;

            MSAPI apn = new MSAPI(configurationPage, 0);
            byte[] packet = new byte[header.Length + 2 + apn.frame.Length];
            Array.Copy(header, 0, packet, 0, header.Length);
            // The two bytes after the header are a message count of 1, so the gateway sees exactly
            // one frame.
            Array.Copy(BitConverter.GetBytes(0x01), 0, packet, header.Length, 2);
            Array.Copy(apn.frame, 0, packet, header.Length + 2, apn.frame.Length);

            // The flag is cleared only on the object; the caller's save makes the change last, and
            // the tests confirm the stored flag is false after a poll.
            gateway.RetreiveNetworkInfo = false;
            return packet;
        }

        private byte[] GetRequestConfigCommand(byte[] header)
        {
            // Response 8 with two zero bytes asks the gateway to send its configuration page, the
            // response code the server tests use when they send one.
            header[14] = 8;
            byte[] packet = new byte[header.Length + 2];
            Array.Copy(header, 0, packet, 0, header.Length);
            packet[15] = 0;
            return packet;
        }

        /// <summary>
        /// Response 250, with the gateway type's chunk size at bytes 18-19. Convert.ToUInt16 throws
        /// OverflowException when the chunk size is outside 0 to 65535. Enterprise replies grow
        /// from 20 to 86 bytes: after the chunk size come a zero ushort at 20-21 and the 64-byte
        /// public key at 22-85.
        /// </summary>
        private byte[] GetBootloaderCommand(Gateway gateway, byte[] header)
        {
            header[14] = 250;
            byte[] packet;
            if (_IsEnterprise)
            {
                packet = new byte[header.Length + 70];
            }
            else
            {
                packet = new byte[header.Length + 4];
            }
            Array.Copy(header, 0, packet, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.GatewayType.OTAChunkSize)), 0, packet, 18, 2);

            if (_IsEnterprise)
            {
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(0)), 0, packet, 20, 2);
                // A public key of length 1 triggers GenerateSecureOTAKeys, which receives the
                // gateway by ref before its 64 key bytes are copied.
                if (gateway.ServerPublicKey.Length == 1)
                {
                    GenerateSecureOTAKeys(ref gateway);
                }
                Array.Copy(gateway.ServerPublicKey, 0, packet, 22, 64);
            }
            return packet;
        }

        private byte[] GetOTARequest(Gateway gateway, byte[] header)
        {
            // Returns null in three cases: no active request exists (which also clears
            // OTARequestActive), the request is already Updating, or no firmware bytes are
            // available. The first active request is the only one considered.
            OTARequest otaRequest = OTARequest.LoadActiveByGatewayID(gateway.GatewayID).FirstOrDefault();

            if (otaRequest == null)
            {
                gateway.OTARequestActive = false;
                return null;
            }

            if (otaRequest.Status == eOTAStatus.Updating)
                return null;

            // Only sensors still marked NewRequest are listed, so sensors already handled by this
            // request are not sent again.
            List<OTARequestSensor> otaSensors = otaRequest.OTARequestSensors.Where(s => s.Status == eOTAStatus.NewRequest).ToList();

            int chunksInProfile = 0;
            byte[] firmware = SensorFirmwareOTA(gateway, otaRequest.FirmwareID, ref chunksInProfile);

            if (firmware == null || firmware.Length == 0)
                return null;

            header[14] = 14;
            byte[] packet;
            if (_IsEnterprise)
            {
                // Layout after the 16-byte header: sensor count at 16-17, firmware ID at 18-21,
                // chunk count at 22-23, the fixed byte 0x0F at 24, and then four bytes per sensor
                // from 25. With two sensors the packet is 16 + 9 + 8 = 33 bytes. Enterprise adds a
                // zero at 33 and the key at 34-97, for 98 bytes.
                packet = new byte[header.Length + 9 + (otaSensors.Count * 4) + 65];
            }
            else
            {
                packet = new byte[header.Length + 9 + (otaSensors.Count * 4)];
            }

            Array.Copy(header, 0, packet, 0, header.Length);

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(otaSensors.Count)), 0, packet, 16, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(otaRequest.FirmwareID)), 0, packet, 18, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(chunksInProfile)), 0, packet, 22, 2);
            packet[24] = 0x0F;

            int sensorPosition = 25;
            foreach (OTARequestSensor otaSensor in otaSensors)
            {
                Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(otaSensor.SensorID)), 0, packet, sensorPosition, 4);
                sensorPosition += 4;
            }
            if (_IsEnterprise)
            {
                packet[sensorPosition] = 0;
                Array.Copy(gateway.ServerPublicKey, 0, packet, sensorPosition + 1, 64);
            }

            // Marking the request Updating and saving it makes the next call return null, so the
            // same OTA start is not sent twice.
            otaRequest.Status = eOTAStatus.Updating;
            otaRequest.Save();

            return packet;
        }

        private byte[] GetBootloaderSensorCommand(Sensor sensor, byte[] header)
        {
            // Response 251 in a 24-byte reply: the sensor type's chunk size at 18-19 and the
            // sensor ID at 20-23, with bytes 16-17 left zero.
            header[14] = 251;
            byte[] packet = new byte[header.Length + 8];

            Array.Copy(header, 0, packet, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(sensor.SensorType.OTAChunkSize)), 0, packet, 18, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(sensor.SensorID)), 0, packet, 20, 4);

            return packet;
        }

        private byte[] GetSensorInterpretorCommand(Gateway gateway, byte[] header)
        {
            // Response 252 in a 20-byte reply, with only the gateway type's chunk size at 18-19.
            header[14] = 252;
            byte[] packet = new byte[header.Length + 4];

            Array.Copy(header, 0, packet, 0, header.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.GatewayType.OTAChunkSize)), 0, packet, 18, 2);

            return packet;
        }

        private byte[] GetWatchDogCatchCommand(Gateway gateway, byte[] header)
        {
            // Response 255 followed by two zero bytes.
            header[14] = 255;
            byte[] packet = new byte[header.Length + 2];

            Array.Copy(header, 0, packet, 0, header.Length);

            return packet;
        }

        private byte[] GetModuleUpdateCommand(Gateway gateway, byte[] header)
        {
            // A URL longer than 700 characters is never sent: the flag is cleared and null is
            // returned.
            string URL = gateway.GatewayType.ModuleUpdateURL;

            if (URL.Length > 700)
            {
                gateway.SendUpdateModuleCommand = false;
                return null;
            }

            header[14] = 245;
            // The URL is wrapped in double quotes, and the null-terminated bytes go after two zero
            // bytes that follow the header.
            URL = "\"" + URL + "\"";
            byte[] url = NullTermString(URL);

            byte[] packet = new byte[header.Length + 2 + url.Length];

            Array.Copy(header, 0, packet, 0, header.Length);

            Array.Copy(url, 0, packet, header.Length + 2, url.Length);

            return packet;
        }

        /// <summary>
        /// Version 1 puts the network ID at 0-3 and the APNID at 4-7. Any other version puts the
        /// APNID at 0-3 and the security word at 4-7. Then come the version at 8, the sequence at
        /// 9, the seconds since the epoch at 10-13, the response at 14, and a zero at 15.
        /// </summary>
        private static byte[] ResponseHeader(InboundPacket packet)
        {
            try
            {
                byte[] responsebuffer = new byte[16];

                if (packet.Version == 1)
                {
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.CSNetID)), 0, responsebuffer, 0, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.APNID)), 0, responsebuffer, 4, 4);
                }
                else
                {
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.APNID)), 0, responsebuffer, 0, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(packet.Security)), 0, responsebuffer, 4, 4);
                }
                responsebuffer[8] = Convert.ToByte(packet.Version);
                responsebuffer[9] = Convert.ToByte(packet.Sequence);
                TimeSpan t = DateTime.UtcNow.Subtract(new DateTime(2010, 1, 1, 0, 0, 0, DateTimeKind.Utc));
                UInt32 seconds = (UInt32)t.TotalSeconds;
                Array.Copy(BitConverter.GetBytes(seconds), 0, responsebuffer, 10, 4); //epoch = Jan 1, 2010
                responsebuffer[14] = Convert.ToByte(packet.Response);
                return responsebuffer;
            }
            catch (Exception ex)
            {
                // A value that Convert cannot fit, such as a negative ID or a response above 255,
                // is logged and turns the header into null, which callers must handle.
                ex.Log("TCPServer.ResponseHeader(InboundPacket packet)");
                return null;
            }
        }

        private static void UpdateResponse(byte[] responsebuffer, int responseCommand)
        {
            try
            {
                // Only the first byte of the converted short is copied, so byte 14 gets the
                // response code. A value outside 0 to 255 makes Convert.ToByte throw, which is
                // logged and leaves the buffer unchanged.
                Array.Copy(BitConverter.GetBytes((short)Convert.ToByte(responseCommand)), 0, responsebuffer, 14, 1);
            }
            catch (Exception ex)
            {
                ex.Log("TCPServer.UpdateResponse(byte[] responsebuffer, int responseCommand)");
            }
        }

        /// <summary>
        /// Returns at least one batch. The last batch has More set to false, and each earlier batch
        /// was closed with More set to true. A missing or holding-only network yields a single
        /// empty batch.
        /// </summary>
        private List<OutboundMessageInfo> RetrieveMessages(Gateway gateway)
        {
            List<OutboundMessageInfo> output = new List<OutboundMessageInfo>();
            using (System.IO.MemoryStream data = new System.IO.MemoryStream())
            {

                OutboundMessageInfo outboundMessage = new OutboundMessageInfo();
                CSNet csNet = CSNet.Load(gateway.CSNetID);
                if (csNet != null && !csNet.HoldingOnlyNetwork)
                {
                    List<Sensor> sensors;
                    // Gateway types 10 and 11 only serve the sensor stored on the gateway; every
                    // other type serves all sensors of its network.
                    if (gateway.GatewayTypeID == 11L || gateway.GatewayTypeID == 10L)
                        sensors = new List<Sensor>() { Sensor.Load(gateway.SensorID) };
                    else
                        sensors = Sensor.LoadByCsNetID(gateway.CSNetID);

                    foreach (Sensor sensor in sensors)
                    {
                        // Sensors silent for more than a day get nothing queued.
                        if (sensor.LastCommunicationDate < DateTime.UtcNow.AddDays(-1))
                            continue;

                        if (sensor.ForceToBootloader)
                        {
                            // A sensor forced to the bootloader discards everything gathered so
                            // far, including closed batches, and the result is a single entry
                            // naming that sensor with no messages.
                            output.Clear();
                            outboundMessage = new OutboundMessageInfo();
                            outboundMessage.SensorToUpdateFirmware = sensor;
                            output.Add(outboundMessage);
                            return output;
                        }

                        // A sensor that is new to the network gets a five-byte frame: the command
                        // byte followed by four bytes of its ID.
                        if (sensor.IsNewToNetwork)
                        {
                            byte[] stream = new byte[5];
                            stream[0] = 0x22;
                            Array.Copy(BitConverter.GetBytes(sensor.SensorID), 0, stream, 1, 4);

                            MSAPI api = new MSAPI(stream, 0);
                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }

                        // For each config sector, a pending read takes precedence over a dirty
                        // write. The order per sensor is sectors 25, 27, 28, 29 and then 24,
                        // followed by any action-control pages. A sensor can add up to seven or
                        // more frames.
                        if (sensor.ReadGeneralConfig2)
                        {
                            MSAPI api = new MSAPI(sensor.ReadProfileConfig(25), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }
                        else if (sensor.GeneralConfig2Dirty)
                        {
                            MSAPI api = new MSAPI(sensor.GeneralConfig(25), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }

                        if (sensor.ReadGeneralConfig3)
                        {
                            MSAPI api = new MSAPI(sensor.ReadProfileConfig(27), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }
                        else if (sensor.GeneralConfig3Dirty)
                        {
                            MSAPI api = new MSAPI(sensor.GeneralConfig(27), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }

                        if (sensor.ReadProfileConfig1)
                        {
                            MSAPI api = new MSAPI(sensor.ReadProfileConfig(28), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }
                        else if (sensor.ProfileConfigDirty)
                        {
                            MSAPI api = new MSAPI(sensor.ProfileConfig(28), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }

                        if (sensor.ReadProfileConfig2)
                        {
                            MSAPI api = new MSAPI(sensor.ReadProfileConfig(29), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }
                        else if (sensor.ProfileConfig2Dirty)
                        {
                            MSAPI api = new MSAPI(sensor.ProfileConfig(29), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }

                        if (sensor.ReadGeneralConfig1)
                        {
                            MSAPI api = new MSAPI(sensor.ReadProfileConfig(24), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }
                        else if (sensor.GeneralConfigDirty)
                        {
                            MSAPI api = new MSAPI(sensor.GeneralConfig(24), 0);

                            outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);

                            outboundMessage.Count++;
                            data.Write(api.frame, 0, api.frame.Length);
                        }

                        if (sensor.PendingActionControlCommand)
                        {
                            // Each page from the action-control builder becomes its own frame, and
                            // each frame is counted and checked against the size limit on its own.
                            List<byte[]> configurationPages = BelvadorApplicationBase.ActionControlCommand(sensor, "2");
                            if (configurationPages != null)
                            {
                                foreach (byte[] configurationPage in configurationPages)
                                {
                                    MSAPI api = new MSAPI(configurationPage, 0);
                                    outboundMessage = CheckDownMessagePacketLength(api.frame.Length, output, data, outboundMessage, gateway);
                                    outboundMessage.Count++;
                                    data.Write(api.frame, 0, api.frame.Length);
                                }
                            }
                        }
                    }
                }

                // The batch still open at the end is always added last, even when it is empty.
                outboundMessage.More = false;
                outboundMessage.Messages = data.ToArray();
                output.Add(outboundMessage);
                return output;
            }
        }

        /// <summary>
        /// Closes the current batch when adding the next frame would push the buffered bytes past
        /// the gateway type's DownMessageSize. With a limit of 400, 390 + 20 = 410 starts a new
        /// batch, while 380 + 20 = 400 still fits. The returned object is the batch that the next
        /// frame and its count go into. A frame longer than the limit closes whatever is buffered,
        /// even when nothing is, and still goes alone into the new batch.
        /// </summary>
        private static OutboundMessageInfo CheckDownMessagePacketLength(Int32 nextMessageLength, List<OutboundMessageInfo> list, System.IO.MemoryStream ms, OutboundMessageInfo outboundMessage, Gateway gateway)
        {

            if (ms.Length + nextMessageLength > gateway.GatewayType.DownMessageSize)
            {
                outboundMessage.More = true;
                outboundMessage.Messages = ms.ToArray();
                list.Add(outboundMessage);
                outboundMessage = new OutboundMessageInfo();
                // Resetting the stream to zero length makes the next batch's messages start empty,
                // while the closed batch keeps its own copy from ToArray.
                ms.SetLength(0);
            }
            return outboundMessage;
        }
    }
}
