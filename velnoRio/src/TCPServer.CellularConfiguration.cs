/*
 * Builds the binary configuration blocks sent to three families of gateway from the fields of a
 * Gateway record: eLTE, other cellular (LTE), and EG4. Each builder copies the caller's header to
 * the front and leaves two bytes after it untouched. It then fills a fixed 512-byte body with 0xFF
 * and writes each setting at a fixed body offset. The eLTE and EG4 layouts are the same from
 * offset 8 through 169, but only eLTE adds the cellular fields after that, while the LTE builder
 * uses its own compact layout. The methods share no state, and each throws instead of returning
 * when a string is too long or a number is out of range.
 */
using System;
using System.ServiceProcess;
using Belvador;
using System.Collections.Concurrent;
using System.Text;
using System.Net.Sockets;
using System.Data;

namespace velnoRio
{
    partial class TCPServer: ServiceBase
    {
        /// <summary>
        /// Creates a configuration block to send to an eLTE gateway. 
        /// </summary>
        private byte[] GetELTEGatewayConfig(Gateway gateway, byte[] header)
        {
            // The server host is encoded as text through NullTermString here, unlike the LTE
            // layout, which passes it through ParseIP; its 32-byte limit is checked only just
            // before the copy at body offset 44.
            byte[] srvHost = NullTermString(gateway.ServerHostAddress);
            // The buffer holds the header, then two bytes this method never writes (so they stay
            // zero), then the 512-byte body; with a 10-byte header the array is 524 bytes long and
            // the body starts at index 12.
            byte[] gatewayPayload = new byte[header.Length + 2 + 512];
            Array.Copy(header, 0, gatewayPayload, 0, header.Length);
            int payloadStart = header.Length + 2;

            // Every body byte starts as 0xFF, so any offset not written below goes out as 0xFF
            // rather than zero. Here that means 0..7, 282..505, 508..511 and the unused tail of
            // each string slot.
            for (int i = 0; i < 512; i++)
            {
                gatewayPayload[payloadStart + i] = 0xFF;
            }

            // ChannelMask goes through Int32 and then UInt16, so a value below 0 or above 65535
            // makes Convert throw OverflowException and no block is returned.
            int channel = Convert.ToInt32(gateway.ChannelMask);
            byte[] mask = BitConverter.GetBytes(Convert.ToUInt16(channel));
            // BitConverter writes in the machine's byte order, which is little-endian on the usual
            // .NET platforms; every multi-byte number in the block is laid out this way.
            Array.Copy(mask, 0, gatewayPayload, payloadStart + 8, 2);
            mask = BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter));
            Array.Copy(mask, 0, gatewayPayload, payloadStart + 10, 2);
            // The four address slots at 12, 16, 20 and 24 each take exactly 4 bytes from ParseIP's
            // result, so a shorter result makes Array.Copy throw.
            Array.Copy(ParseIP(gateway.GatewayIP), 0, gatewayPayload, payloadStart + 12, 4);
            Array.Copy(ParseIP(gateway.GatewaySubnet), 0, gatewayPayload, payloadStart + 16, 4);
            Array.Copy(ParseIP(gateway.GatewayDNS), 0, gatewayPayload, payloadStart + 20, 4);
            Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, gatewayPayload, payloadStart + 24, 4);

            // Builds one byte of interface flags: Server 1, NTP 2, HTTP 4, Modbus 8, SNMP 16, MQTT
            // 32, BACnet 64. For example, Server, HTTP and MQTT active give 1 + 4 + 32 = 37
            // (0x25). A flag that is not exactly true adds nothing, and bit 128 is never set, so
            // the byte is at most 127.
            int networkInterfaces = 0;
            if (gateway.ServerInterfaceActive == true) networkInterfaces += 1;
            if (gateway.NTPInterfaceActive == true) networkInterfaces += 2;
            if (gateway.HTTPInterfaceActive == true) networkInterfaces += 4;
            if (gateway.ModbusInterfaceActive == true) networkInterfaces += 8;
            if (gateway.SNMPInterface1Active == true) networkInterfaces += 16;
            if (gateway.MQTTInterfaceActive == true) networkInterfaces += 32;
            if (gateway.BacnetInterfaceActive == true) networkInterfaces += 64;

            gatewayPayload[payloadStart + 28] = (byte)networkInterfaces;
            gatewayPayload[payloadStart + 29] = (byte)(gateway.DisableNetworkOnServerError ? 1 : 0);

            // These intervals are multiplied by 60 before encoding, so a PollInterval of 5 is sent
            // as 300. Convert rounds a double to the nearest integer and throws if the result
            // exceeds the slot: above 65535 for the 2-byte poll slot (a PollInterval past about
            // 1092) or above 4294967295 for the 4-byte report and network-list slots.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.PollInterval) * 60)), 0, gatewayPayload, payloadStart + 30, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(((double)gateway.ReportInterval) * 60)), 0, gatewayPayload, payloadStart + 32, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(((double)gateway.NetworkListInterval) * 60)), 0, gatewayPayload, payloadStart + 36, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, gatewayPayload, payloadStart + 40, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, gatewayPayload, payloadStart + 42, 2);

            // The host slot runs from 44 to 75, right up to the NTP address at 76. The check keeps
            // the string from spilling into that field, and a shorter string leaves the rest of
            // the slot at 0xFF. Throwing here abandons the partly filled array.
            if (srvHost.Length > 32)
                throw new Exception("HostAddress for gateway: " + gateway.GatewayID.ToString() + " is too long: " + srvHost.Length.ToString());

            Array.Copy(srvHost, 0, gatewayPayload, payloadStart + 44, srvHost.Length);
            Array.Copy(ParseIP(gateway.NTPServerIP), 0, gatewayPayload, payloadStart + 76, 4);
            // Three more settings are multiplied by 60 into 2-byte slots at 80, 82 and 84, with
            // the same rounding and overflow rule as the intervals above.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.NTPMinSampleRate) * 60)), 0, gatewayPayload, payloadStart + 80, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.HTTPServiceTimeout) * 60)), 0, gatewayPayload, payloadStart + 82, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.ModbusInterfaceTimeout) * 60)), 0, gatewayPayload, payloadStart + 84, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ModbusInterfacePort)), 0, gatewayPayload, payloadStart + 86, 2);
            Array.Copy(ParseIP(gateway.SNMPInterfaceAddress1), 0, gatewayPayload, payloadStart + 88, 4);
            // Each trap flag takes one byte, 92 to 95, written as 1 or 0.
            gatewayPayload[payloadStart + 92] = Convert.ToByte(gateway.SNMPTrap1Active ? 1 : 0);
            gatewayPayload[payloadStart + 93] = Convert.ToByte(gateway.SNMPTrap2Active ? 1 : 0);
            gatewayPayload[payloadStart + 94] = Convert.ToByte(gateway.SNMPTrap3Active ? 1 : 0);
            gatewayPayload[payloadStart + 95] = Convert.ToByte(gateway.SNMPTrap4Active ? 1 : 0);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort1)), 0, gatewayPayload, payloadStart + 96, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort1)), 0, gatewayPayload, payloadStart + 98, 2);
            // The community string fills the 32-byte slot 100..131, ending just before
            // SingleQueueExpiration at 132.
            byte[] community = NullTermString(gateway.SNMPCommunityString);
            if (community.Length > 32)
                throw new Exception("CommunityString for gateway: " + gateway.GatewayID.ToString() + " is too long: " + community.Length.ToString());

            Array.Copy(community, 0, gatewayPayload, payloadStart + 100, community.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SingleQueueExpiration)), 0, gatewayPayload, payloadStart + 132, 2);
            // SNMPInterfaceAddress3 is packed as a 4-byte address at 134, while
            // SNMPInterfaceAddress2 just below is written as text into its own 32-byte slot.
            Array.Copy(ParseIP(gateway.SNMPInterfaceAddress3), 0, gatewayPayload, payloadStart + 134, 4);

            byte[] trap = NullTermString(gateway.SNMPInterfaceAddress2);
            if (trap.Length > 32)
                throw new Exception("SNMP trap host for gateway: " + gateway.GatewayID.ToString() + " is too long: " + trap.Length.ToString());

            Array.Copy(trap, 0, gatewayPayload, payloadStart + 138, trap.Length);
            // The cellular settings follow from 170: the GPS interval is copied without scaling,
            // then the two band masks go at 174 and 178, each as 4 bytes.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.GPSReportInterval)), 0, gatewayPayload, payloadStart + 170, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.M1BandMask)), 0, gatewayPayload, payloadStart + 174, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NB1BandMask)), 0, gatewayPayload, payloadStart + 178, 4);
            // The APN, username and password fill back-to-back 32-byte slots at 182, 214 and 246;
            // one local variable is reused for all three.
            byte[] apn = NullTermString(gateway.CellAPNName);
            if (apn.Length > 32)
                throw new Exception("CellAPNName for gateway: " + gateway.GatewayID.ToString() + " is too long: " + apn.Length.ToString());

            Array.Copy(apn, 0, gatewayPayload, payloadStart + 182, apn.Length);
            apn = NullTermString(gateway.Username);
            if (apn.Length > 32)
                throw new Exception("Cell Username for gateway: " + gateway.GatewayID.ToString() + " is too long: " + apn.Length.ToString());

            Array.Copy(apn, 0, gatewayPayload, payloadStart + 214, apn.Length);

            // The stored password is decrypted first; if Decrypt throws for any reason, the stored
            // string is used unchanged. Either way the result must still fit in 32 bytes.
            string usrPass = String.Empty;
            try
            {
                usrPass = EllaTix.Cryptography.Decrypt(gateway.Password);
            }
            catch
            {
                usrPass = gateway.Password;
            }
            apn = NullTermString(usrPass);
            if (apn.Length > 32)
                throw new Exception("Cell Password for gateway: " + gateway.GatewayID.ToString() + " is too long: " + apn.Length.ToString());

            Array.Copy(apn, 0, gatewayPayload, payloadStart + 246, apn.Length);

            // Four one-byte settings at 278 to 281 are written with plain casts to byte.
            gatewayPayload[payloadStart + 278] = (byte)gateway.GatewayPowerMode;
            gatewayPayload[payloadStart + 279] = (byte)gateway.UMNOProf;
            gatewayPayload[payloadStart + 280] = (byte)gateway.SIMAuthType;
            gatewayPayload[payloadStart + 281] = (byte)gateway.GatewayCommunicationPreference;

            // ResetInterval sits at body offset 506 in all three layouts and is copied without
            // scaling.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ResetInterval)), 0, gatewayPayload, payloadStart + 506, 2);

            return gatewayPayload;
        }

        /// <summary>
        /// Creates a configuration block to send to a cellular gateway other than eLTE.
        /// </summary>
        private byte[] GetLTEGatewayConfig(Gateway gateway, byte[] header)
        {
            // In this layout the host goes through ParseIP and is copied at its own length into
            // the slot 32..63, so only as many bytes as ParseIP returns are overwritten.
            byte[] srvHost = ParseIP(gateway.ServerHostAddress);
            byte[] gatewayPayload = new byte[header.Length + 2 + 512];
            Array.Copy(header, 0, gatewayPayload, 0, header.Length);
            int payloadStart = header.Length + 2;

            for (int i = 0; i < 512; i++)
            {
                gatewayPayload[payloadStart + i] = 0xFF;
            }
            gatewayPayload[payloadStart + 6] = 0x01; //Payload config is set to 1 for cellular gateway

            // The masks at 8 and 10 match the eLTE layout, but from 12 on the offsets differ: GPS
            // interval at 12, power mode at 16 and the disable flag at 17.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ChannelMask)), 0, gatewayPayload, payloadStart + 8, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, gatewayPayload, payloadStart + 10, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.GPSReportInterval)), 0, gatewayPayload, payloadStart + 12, 4);
            gatewayPayload[payloadStart + 16] = (byte)gateway.GatewayPowerMode;
            gatewayPayload[payloadStart + 17] = (byte)(gateway.DisableNetworkOnServerError ? 1 : 0);
            // Here the value is multiplied by 60 in the field's own type, without a cast to
            // double; Convert still checks that the result fits the 2- or 4-byte slot.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, gatewayPayload, payloadStart + 18, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, gatewayPayload, payloadStart + 20, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32((gateway.NetworkListInterval * 60))), 0, gatewayPayload, payloadStart + 24, 4);
            // ObserveAware comes before Port here (28, then 30), the reverse of the eLTE and EG4
            // order (Port at 40, ObserveAware at 42).
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, gatewayPayload, payloadStart + 28, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, gatewayPayload, payloadStart + 30, 2);

            if (srvHost.Length > 32)
                throw new Exception("HostAddress for gateway: " + gateway.GatewayID.ToString() + " is too long: " + srvHost.Length.ToString());

            Array.Copy(srvHost, 0, gatewayPayload, payloadStart + 32, srvHost.Length);
            // The text slots are each 32 bytes: APN at 64..95 and username at 98..129, with
            // SingleQueueExpiration between them at 96.
            var asciitext = NullTermString(gateway.CellAPNName);
            if (asciitext.Length > 32)
                throw new Exception("CellAPNName for gateway: " + gateway.GatewayID.ToString() + " is too long: " + asciitext.Length.ToString());

            Array.Copy(asciitext, 0, gatewayPayload, payloadStart + 64, asciitext.Length);

            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SingleQueueExpiration)), 0, gatewayPayload, payloadStart + 96, 2);
            asciitext = NullTermString(gateway.Username);
            if (asciitext.Length > 32)
                throw new Exception("Cell Username for gateway: " + gateway.GatewayID.ToString() + " is too long: " + asciitext.Length.ToString());

            Array.Copy(asciitext, 0, gatewayPayload, payloadStart + 98, asciitext.Length);
            string usrPass = String.Empty;
            // This uses the same decrypt-or-keep-as-is fallback as the eLTE builder before the
            // password goes into 130..161.
            try
            {
                usrPass = EllaTix.Cryptography.Decrypt(gateway.Password);
            }
            catch
            {
                usrPass = gateway.Password;
            }

            asciitext = NullTermString(usrPass);
            if (asciitext.Length > 32)
                throw new Exception("Cell Password for gateway: " + gateway.GatewayID.ToString() + " is too long: " + asciitext.Length.ToString());

            Array.Copy(asciitext, 0, gatewayPayload, payloadStart + 130, asciitext.Length);
            // After the band masks at 162 and 166 and the two single bytes at 170 and 171, offsets
            // 172 through 505 stay 0xFF.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.M1BandMask)), 0, gatewayPayload, payloadStart + 162, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NB1BandMask)), 0, gatewayPayload, payloadStart + 166, 4);
            gatewayPayload[payloadStart + 170] = (byte)gateway.UMNOProf;
            gatewayPayload[payloadStart + 171] = (byte)gateway.SIMAuthType;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ResetInterval)), 0, gatewayPayload, payloadStart + 506, 2);
            return gatewayPayload;
        }

        /// <summary>
        /// Creates a configuration block to send to an EG4 gateway
        /// </summary>
        private byte[] GetEGW4GatewayConfig(Gateway gateway, byte[] header)
        {
            // This builder writes the same fields at the same offsets as the eLTE builder up to
            // offset 169, and applies the same length checks and conversions.
            byte[] srvHost = NullTermString(gateway.ServerHostAddress);
            byte[] gatewayPayload = new byte[header.Length + 2 + 512];
            Array.Copy(header, 0, gatewayPayload, 0, header.Length);
            int payloadStart = header.Length + 2;

            for (int i = 0; i < 512; i++)
            {
                gatewayPayload[payloadStart + i] = 0xFF;
            }

            // The range limits match the eLTE version: a negative ChannelMask or one above 65535
            // makes Convert throw.
            int channel = Convert.ToInt32(gateway.ChannelMask);
            byte[] mask = BitConverter.GetBytes(Convert.ToUInt16(channel));
            Array.Copy(mask, 0, gatewayPayload, payloadStart + 8, 2);
            mask = BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter));
            Array.Copy(mask, 0, gatewayPayload, payloadStart + 10, 2);
            Array.Copy(ParseIP(gateway.GatewayIP), 0, gatewayPayload, payloadStart + 12, 4);
            Array.Copy(ParseIP(gateway.GatewaySubnet), 0, gatewayPayload, payloadStart + 16, 4);
            Array.Copy(ParseIP(gateway.GatewayDNS), 0, gatewayPayload, payloadStart + 20, 4);
            Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, gatewayPayload, payloadStart + 24, 4);

            // The interface flags use the same bit values as the eLTE block, so the byte at 28 is
            // at most 127.
            int networkInterfaces = 0;
            if (gateway.ServerInterfaceActive == true) networkInterfaces += 1;
            if (gateway.NTPInterfaceActive == true) networkInterfaces += 2;
            if (gateway.HTTPInterfaceActive == true) networkInterfaces += 4;
            if (gateway.ModbusInterfaceActive == true) networkInterfaces += 8;
            if (gateway.SNMPInterface1Active == true) networkInterfaces += 16;
            if (gateway.MQTTInterfaceActive == true) networkInterfaces += 32;
            if (gateway.BacnetInterfaceActive == true) networkInterfaces += 64;

            gatewayPayload[payloadStart + 28] = (byte)networkInterfaces;
            gatewayPayload[payloadStart + 29] = (byte)(gateway.DisableNetworkOnServerError ? 1 : 0);

            // The intervals are multiplied by 60 through a double and must fit their 2- or 4-byte
            // slots, or Convert throws.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.PollInterval) * 60)), 0, gatewayPayload, payloadStart + 30, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(((double)gateway.ReportInterval) * 60)), 0, gatewayPayload, payloadStart + 32, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(((double)gateway.NetworkListInterval) * 60)), 0, gatewayPayload, payloadStart + 36, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, gatewayPayload, payloadStart + 40, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, gatewayPayload, payloadStart + 42, 2);

            if (srvHost.Length > 32)
                throw new Exception("HostAddress for gateway: " + gateway.GatewayID.ToString() + " is too long: " + srvHost.Length.ToString());

            Array.Copy(srvHost, 0, gatewayPayload, payloadStart + 44, srvHost.Length);
            Array.Copy(ParseIP(gateway.NTPServerIP), 0, gatewayPayload, payloadStart + 76, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.NTPMinSampleRate) * 60)), 0, gatewayPayload, payloadStart + 80, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.HTTPServiceTimeout) * 60)), 0, gatewayPayload, payloadStart + 82, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(((double)gateway.ModbusInterfaceTimeout) * 60)), 0, gatewayPayload, payloadStart + 84, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ModbusInterfacePort)), 0, gatewayPayload, payloadStart + 86, 2);
            Array.Copy(ParseIP(gateway.SNMPInterfaceAddress1), 0, gatewayPayload, payloadStart + 88, 4);
            gatewayPayload[payloadStart + 92] = Convert.ToByte(gateway.SNMPTrap1Active ? 1 : 0);
            gatewayPayload[payloadStart + 93] = Convert.ToByte(gateway.SNMPTrap2Active ? 1 : 0);
            gatewayPayload[payloadStart + 94] = Convert.ToByte(gateway.SNMPTrap3Active ? 1 : 0);
            gatewayPayload[payloadStart + 95] = Convert.ToByte(gateway.SNMPTrap4Active ? 1 : 0);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort1)), 0, gatewayPayload, payloadStart + 96, 2);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort1)), 0, gatewayPayload, payloadStart + 98, 2);
            // The community string has the same 32-byte limit and goes in the slot 100..131.
            byte[] community = NullTermString(gateway.SNMPCommunityString);
            if (community.Length > 32)
                throw new Exception("CommunityString for gateway: " + gateway.GatewayID.ToString() + " is too long: " + community.Length.ToString());

            Array.Copy(community, 0, gatewayPayload, payloadStart + 100, community.Length);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SingleQueueExpiration)), 0, gatewayPayload, payloadStart + 132, 2);
            Array.Copy(ParseIP(gateway.SNMPInterfaceAddress3), 0, gatewayPayload, payloadStart + 134, 4);

            // The trap host is the last text field and ends at 169.
            byte[] trap = NullTermString(gateway.SNMPInterfaceAddress2);
            if (trap.Length > 32)
                throw new Exception("SNMP trap host for gateway: " + gateway.GatewayID.ToString() + " is too long: " + trap.Length.ToString());

            Array.Copy(trap, 0, gatewayPayload, payloadStart + 138, trap.Length);
            // No GPS, band, APN, credential, power-mode or cellular-profile fields are written, so
            // 170 through 505 stay 0xFF, along with 0..7 and 508..511.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ResetInterval)), 0, gatewayPayload, payloadStart + 506, 2);

            return gatewayPayload;
        }
    }
}
