/*
 * Decides what the server sends back to a gateway, and records what a gateway reports when it
 * starts. GatewayUpdates checks gateway flags in a fixed priority order and returns the bytes of
 * the first pending command, or null when nothing is pending; some branches clear or set flags so
 * that a later call takes a different branch. UpdateWiFiAccessConfig copies the SSID, security
 * mode and passphrase from a config page buffer into a credential and saves it.
 * RecordGatewayStartup reads firmware version, MAC address, power source and type corrections from
 * a startup payload, then marks the gateway's in-process OTA requests as not complete.
 */
using System;
using System.Linq;
using System.Net.Sockets;
using System.Collections.Concurrent;
using EllaTix;
using Belvador;
using System.Timers;
using System.ServiceProcess;


namespace velnoRio
{
    internal partial class TCPServer : ServiceBase
    {
        /// <summary>
        /// The first true flag wins, so the order of the branches is the priority of the commands.
        /// Several branches write the command byte into header[14] in place before building the
        /// reply.
        /// </summary>
        private byte[] GatewayUpdates(Gateway gateway, byte[] header, int commVersion)
        {
            // A network reset takes top priority only when SensorID is positive. Otherwise the
            // same flag is checked again much lower, after the configuration branches.
            if (gateway.SensorID > 0 && gateway.SendResetNetworkRequest)
            {
                return GetNetworkResetCommand(header);
            }
            else if (gateway.ForceToBootloader)
            {
                return GetBootloaderCommand(gateway, header);
            }
            else if (gateway.RequestConfigPage)
            {
                return GetRequestConfigCommand(header);
            }
            else if (gateway.SendUnlockRequest)
            {
                return GetSendUnlockRequest(header);
            }
            else if (gateway.SendGPSUnlockRequest)
            {
                return GetSendGPSUnlockRequest(header);
            }
            else if (gateway.UpdateRadioFirmware)
            {
                int bufferOffset = 0;
                // SensorFirmwareOTA also sets bufferOffset through ref, and the BSN reply below
                // writes that value at offset 22.
                byte[] fData = SensorFirmwareOTA(gateway, gateway.RadioFirmwareUpdateID, ref bufferOffset);

                if (gateway.GatewayType.SupportsOTASuiteBSN)
                {
                    // The flag is cleared before the data is checked, so a null or empty firmware
                    // result still ends the update request and returns null.
                    gateway.UpdateRadioFirmware = false;

                    if (fData == null || fData.Length == 0)
                        return null;

                    header[14] = 14;
                    byte[] retData;
                    if (_IsEnterprise)
                    {
                        // The size is the header plus 13 bytes: count (2), firmware ID (4), buffer
                        // offset (2), command (1) and gateway ID (4). Enterprise adds one key-type
                        // byte and a 64-byte key. The fields are written at fixed offsets starting
                        // at 16, so they match this size when the header is 16 bytes: 29 bytes in
                        // total, or 94 with the key.
                        retData = new byte[header.Length + 9 + 4 + 65];
                    }
                    else
                    {
                        retData = new byte[header.Length + 9 + 4];
                    }
                    Array.Copy(header, 0, retData, 0, header.Length);
                    // BitConverter writes in the host's byte order. Convert throws
                    // OverflowException if the ID or buffer offset is negative, or too large for
                    // the target width.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(1)), 0, retData, 16, 2);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.RadioFirmwareUpdateID)), 0, retData, 18, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(bufferOffset)), 0, retData, 22, 2);

                    retData[24] = (byte)Belvador.eCommand.ServerInitiateFirmwareUpdate;
                    int offset = 25;
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.GatewayID)), 0, retData, offset, 4);
                    offset += 4;
                    if (_IsEnterprise)
                    {
                        retData[offset] = 0; //For Key Type

                        // ServerPublicKey must hold at least 64 bytes, or Array.Copy throws.
                        Array.Copy(gateway.ServerPublicKey, 0, retData, offset + 1, 64);
                    }

                    return retData;
                }
                else
                {
                    // Only null ends the update on this path. An empty array goes on and announces
                    // a firmware length of 0, and on success UpdateRadioFirmware is left set.
                    if (fData == null)
                    {
                        gateway.UpdateRadioFirmware = false;
                        return null;
                    }
                    MSAPI msapi = new MSAPI(Gateway.InitiateFirmwareUpdate(gateway.GatewayID, gateway.RadioFirmwareUpdateID, fData.Length, (int)eCommand.ServerInitiateFirmwareUpdate), (byte)0);

                    header[14] = (byte)eCommand.DownMessage;
                    // The reply is the header, a 2-byte count of 1, then the MSAPI frame placed
                    // directly after the header, not at fixed offsets.
                    byte[] retData = new byte[header.Length + 2 + msapi.frame.Length];
                    Array.Copy(header, 0, retData, 0, header.Length);
                    Array.Copy(BitConverter.GetBytes(Convert.ToInt16(1)), 0, retData, header.Length, 2);
                    Array.Copy(msapi.frame, 0, retData, header.Length + 2, msapi.frame.Length);
                    if (!gateway.isEnterpriseHost)
                    {
                        // This queues a reset that a later call sends, through the top branch or
                        // the one further down, once no higher flag is set.
                        gateway.SendResetNetworkRequest = true;
                    }
                    return retData;
                }
            }
            else if (gateway.RadioFirmwareUpdateInProgress)
            {
                // While an update runs, only an empty acknowledgement goes out, and every
                // lower-priority command waits.
                return ReturnEmptyDownMessageAck(header);
            }
            else if (gateway.isEnterpriseHost)
            {
                int commType = (int)eCommand.ServerGetConfigPage;

                switch (gateway.GatewayTypeID)
                {
                    case 7:
                        if (gateway.GatewayFirmwareVersion.ToVersion() >= "3.1.2.1".ToVersion())
                        {
                            commType = (int)eCommand.ServerGetConfigPageWithStatus; //for G2s
                        }
                        break;
                    case 17:
                    case 18:
                    case 22:
                    case 23:
                    case 24:
                    case 25:
                    case 26:
                    case 27:
                        if (gateway.GatewayFirmwareVersion.ToVersion() >= "1.3.2.2".ToVersion())
                        {
                            commType = (int)eCommand.ServerGetConfigPageWithStatus; //for 1.3s and 2s
                        }
                        break;
                    case 32:
                        if (gateway.GatewayFirmwareVersion.ToVersion() >= "1.0.6.0".ToVersion())
                        {
                            commType = (int)eCommand.ServerGetConfigPageWithStatus;
                        }
                        break;
                    case 30:
                    case 33:
                        if (gateway.GatewayFirmwareVersion.ToVersion() >= "1.0.7.0".ToVersion())
                        {
                            commType = (int)eCommand.ServerGetConfigPageWithStatus;
                        }
                        break;
                }



                header[14] = (byte)commType;
                return GetGatewayConfiguration(gateway, header, commVersion);

            }
            else if (gateway.IsDirty)
            {
                // Non-enterprise gateways with unsaved changes get the 2g4g config page command
                // instead.
                header[14] = (byte)eCommand.ServerGet2g4gConfigPage;
                return GetGatewayConfiguration(gateway, header, commVersion);
            }
            else if (gateway.SendResetNetworkRequest)
            {
                // This is reached only when SensorID is zero or less, because the top branch
                // handles positive IDs.
                return GetNetworkResetCommand(header);
            }
            else if (gateway.RetreiveNetworkInfo)
            {
                return GetReadNetworkSettingsCommand(gateway, header);
            }
            else if (gateway.SendSensorInterpretor)
            {
                return GetSensorInterpretorCommand(gateway, header);
            }
            else if (gateway.SendWatchDogTest)
            {
                // The flag is cleared before the command is built, so the watchdog test is sent
                // once per request.
                gateway.SendWatchDogTest = false;
                return GetWatchDogCatchCommand(gateway, header);
            }
            else if (gateway.OTARequestActive && !gateway.ForceToBootloader && !gateway.UpdateRadioFirmware)
            {
                return GetOTARequest(gateway, header);
            }
            else if (gateway.SendUpdateModuleCommand)
            {
                return GetModuleUpdateCommand(gateway, header);
            }

            // Null tells the caller there is nothing pending for this gateway.
            return null;
        }

        /// <summary>
        /// Layout relative to startIndex: the key or passphrase is at 0–63, the SSID at 64 (up to
        /// 33 bytes), and the security mode byte at 99. The buffer must therefore hold at least
        /// startIndex + 100 bytes.
        /// </summary>
        private void UpdateWiFiAccessConfig(GatewayWIFICredential wifiCred, byte[] configPage, int startIndex)
        {
            wifiCred.SSID = ExtractNullTermString(configPage, startIndex + 64, 33);
            wifiCred.WIFISecurityMode = (eWIFI_SecurityMode)configPage[startIndex + 99];

            switch (wifiCred.WIFISecurityMode)
            {
                case eWIFI_SecurityMode.NoSecurity:
                    wifiCred.PassPhrase = "";
                    break;

                case eWIFI_SecurityMode.WEP:
                    // Access Key is sent and received without termination. We instead receive 13 bytes, send 26, but must carry on the 00s.
                    byte[] AccessKey = new byte[13];
                    // The 13 raw key bytes become the 26-character form the comment above
                    // describes, and trailing zero padding is stripped next.
                    Array.Copy(configPage, startIndex, AccessKey, 0, 13);
                    wifiCred.PassPhrase = BelvadorUtil.FormatBytesToStringArray(AccessKey);
                    // The two checks run in turn. If all 26 characters are zeros, the result is
                    // empty and the second check no longer matches. If the last 8 bytes are zero,
                    // 16 characters are removed, leaving the 10-character form of a 5-byte key.
                    if (wifiCred.PassPhrase.EndsWith("00000000000000000000000000")) wifiCred.PassPhrase = wifiCred.PassPhrase.Substring(0, wifiCred.PassPhrase.Length - 26);
                    if (wifiCred.PassPhrase.EndsWith("0000000000000000")) wifiCred.PassPhrase = wifiCred.PassPhrase.Substring(0, wifiCred.PassPhrase.Length - 16);
                    wifiCred.PassPhrase = BelvadorUtil.UseEncryption() ? Cryptography.Encrypt(wifiCred.PassPhrase) : wifiCred.PassPhrase;
                    break;

                case eWIFI_SecurityMode.WEPA:
                    // WPA-style passphrases are read as a null-terminated string of up to 64 bytes
                    // from startIndex. Any other mode leaves PassPhrase unchanged, and the
                    // credential is still saved.
                    wifiCred.PassPhrase = BelvadorUtil.UseEncryption() ? Cryptography.Encrypt(ExtractNullTermString(configPage, startIndex, 64)) : ExtractNullTermString(configPage, startIndex, 64);
                    break;
            }
            wifiCred.Save();
        }


        private void RecordGatewayStartup(Gateway sensorGateway, InboundPacket packet)
        {
            // The first four payload bytes are the version. A shorter payload returns before
            // anything is changed, including the OTA cleanup at the end.
            if (packet.Payload == null || packet.Payload.Length < 4)
                return;

            string version = string.Format("{0}.{1}.{2}.{3}", packet.Payload[0].ToInt(), packet.Payload[1].ToInt(), packet.Payload[2].ToInt(), packet.Payload[3].ToInt());
            if (sensorGateway.GatewayFirmwareVersion != version)
            {
                sensorGateway.GatewayFirmwareVersion = version;
            }

            switch (sensorGateway.GatewayTypeID)
            {
                case 1:
                case 2:
                    // Types 1 and 2 are merged into type 2.
                    sensorGateway.GatewayTypeID = 2;
                    break;

                case 28:
                case 29:
                    // For types 28 and 29, the packet's MessageCount becomes the type.
                    sensorGateway.GatewayTypeID = (long)packet.MessageCount;
                    break;

                case 17:
                case 18:
                case 22:
                case 23:
                    if (packet.Payload.Length >= 22)
                    {
                        // Bytes 4–11 are read as a UInt64 written in decimal, followed by "|" and
                        // bytes 12–21 taken as characters; this needs at least 22 bytes.
                        UInt64 mac = BitConverter.ToUInt64(packet.Payload, 4);
                        string cellMacAddress = mac.ToString() + "|";
                        for (int i = 12; i < 22; i++)
                            cellMacAddress += ((char)packet.Payload[i]).ToString();
                        if (sensorGateway.MacAddress != cellMacAddress)
                        {
                            sensorGateway.MacAddress = cellMacAddress;
                        }
                    }
                    if (packet.Payload.Length > 22)
                    {
                        // The power-source byte at offset 22 maps code 1 to PowerSourceID 3, and
                        // codes 2 or 3 to 12. Any other code leaves it unchanged.
                        switch (packet.Payload[22])
                        {
                            case 1: if (sensorGateway.PowerSourceID != 3) sensorGateway.PowerSourceID = 3; break;
                            case 2:
                            case 3: if (sensorGateway.PowerSourceID != 12) sensorGateway.PowerSourceID = 12; break;
                        }

                    }


                    if (new Version(version) >= new Version(1, 3, 0, 0))
                    {
                        foreach (var a in GatewayAttribute.LoadByGatewayID(sensorGateway.GatewayID))
                        {
                            if (a.Name == "UrgentMessageSupported")
                                a.Delete();
                        }
                    }
                    break;
                case 24:
                case 25:
                case 26:
                case 27:
                    if (packet.Payload.Length > 4)
                    {
                        // These types carry the power-source code at offset 4, mapped the same way
                        // as above.
                        switch (packet.Payload[4])
                        {
                            case 1: if (sensorGateway.PowerSourceID != 3) sensorGateway.PowerSourceID = 3; break;
                            case 2:
                            case 3: if (sensorGateway.PowerSourceID != 12) sensorGateway.PowerSourceID = 12; break;
                        }
                    }
                    if (packet.Payload.Length >= 6)
                    {
                        // The MAC is a null-terminated string starting at byte 6. A payload of
                        // exactly 6 bytes reads zero bytes.
                        sensorGateway.MacAddress = ExtractNullTermString(packet.Payload, 6, packet.Payload.Length - 6);
                    }

                    if (new Version(version) >= new Version(1, 3, 0, 0))
                    {
                        foreach (var a in GatewayAttribute.LoadByGatewayID(sensorGateway.GatewayID))
                        {
                            if (a.Name == "UrgentMessageSupported")
                                a.Delete();
                        }
                    }
                    break;
                case 3:
                    // 510m is not 2g but has 6 byte hex address and miss identified.
                    if (packet.MessageCount == 4)
                    {
                        sensorGateway.GatewayTypeID = 4;
                    }
                    break;

                // for b-series
                case 4:
                case 5:
                case 6:
                case 7:
                    // A version of 2.5 with BelvadorBoot in the third byte marks a gateway in its
                    // bootloader. It is retyped to 6 and flagged, and GatewayUpdates then serves
                    // the flag through its bootloader branch.
                    if (packet.Payload[0] == 2 && packet.Payload[1] == 5 && packet.Payload[2] == (int)Belvador.eGatewayPhase.BelvadorBoot)
                    {
                        sensorGateway.GatewayTypeID = 6;
                        sensorGateway.ForceToBootloader = true;
                    }

                    // MN-4950 version of bseries XE-XT
                    if (packet.MessageCount == 7 && sensorGateway.GatewayTypeID != 7 )
                    {
                        sensorGateway.GatewayTypeID = 7;
                    }
                    if (packet.Payload.Length >= 10)
                    {
                        // Bytes 4–9 become uppercase hex without dashes, for example
                        // "0A1B2C3D4E5F".
                        byte[] macArray = new byte[6];
                        Array.Copy(packet.Payload, 4, macArray, 0, 6);
                        string mac_addr = BitConverter.ToString(macArray).Replace("-", "");
                        if (sensorGateway.MacAddress != mac_addr)
                        {
                            sensorGateway.MacAddress = mac_addr;
                        }
                    }

                    if (new Version(version) >= new Version(3, 1, 0, 0))
                    {
                        foreach (var a in GatewayAttribute.LoadByGatewayID(sensorGateway.GatewayID))
                        {
                            if (a.Name == "UrgentMessageSupported")
                                a.Delete();
                        }
                    }


                    break;

                case 11:
                    // Type 11 gets only the version update.
                    break;
                case 30:
                case 32:
                case 33:
                case 35:
                case 36:
                    if (packet.Payload.Length > 73)
                    {
                        // A payload longer than 73 bytes holds the MAC at bytes 68–73, and byte 74
                        // holds SystemOptions.
                        byte[] macBytes = new byte[6];
                        Array.Copy(packet.Payload, 68, macBytes, 0, 6);
                        sensorGateway.MacAddress = BitConverter.ToString(macBytes).Replace("-", "");
                    }
                    if (packet.Payload.Length > 74)
                    {
                        sensorGateway.SystemOptions = (int)packet.Payload[74];
                    }
                    if (packet.Payload.Length > 75)
                    {
                        // A length over 75 implies over 73, so this append always follows a fresh
                        // MAC assignment, and repeated startups do not lengthen the value.
                        sensorGateway.MacAddress += "|" + ExtractNullTermString(packet.Payload, 75, packet.Payload.Length - 75);
                    }
                    break;

                default:
                    if (packet.Payload.Length >= 10)
                    {
                        byte[] macArray2 = new byte[6];
                        Array.Copy(packet.Payload, 4, macArray2, 0, 6);
                        string mac_addr2 = BitConverter.ToString(macArray2).Replace("-", "");
                        // A hello message always rewrites the MAC; other messages rewrite it only
                        // when it differs.
                        if (packet.MessageCount == (int)eCommand.HelloMessage || sensorGateway.MacAddress != mac_addr2)
                        {
                            sensorGateway.MacAddress = mac_addr2;
                        }
                    }
                    break;
            }

            // OTA requests still InProcess when the gateway started are saved as NotComplete, so
            // none stay marked as running.
            foreach (var g in OTARequest.LoadActiveByGatewayID(sensorGateway.GatewayID).Where(g => g.Status == eOTAStatus.InProcess))
            {
                g.Status = eOTAStatus.NotComplete;
                g.Save();
            }
        }
    }
}
