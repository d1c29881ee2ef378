/*
 * Builds the binary configuration message the TCP service sends back to a gateway, choosing a byte
 * layout by the gateway's GatewayTypeID and, for types 3 to 6, also by the communication version.
 * Most branches allocate the caller's header plus a two-byte gap plus a 512-byte payload, copy the
 * header to the front, prefill the payload with 255 and then write each setting at a fixed payload
 * offset, so unwritten bytes read 0xFF (types 10 and 11 leave them 0). Types 30, 32/36 and 33/35
 * are handed to separate builder methods, and unrecognised types get the header itself back. Every
 * path then zeroes byte 15 of the result before returning it.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Data;
using System.IO.Ports;
using EllaTix;
using Belvador;
using System.Net.Cache;
using System.Net.Mail;
using System.ServiceProcess;
using System.Security.Cryptography;

namespace velnoRio
{
    partial class TCPServer : ServiceBase
    {
        /// <summary>
        /// Returns a new array for every handled type, but for an unrecognised type it returns and
        /// edits the caller's header array. header must be at least 16 bytes because byte 15 of the
        /// result is always written. Multi-byte numbers come from BitConverter.GetBytes and follow
        /// the machine's byte order, little-endian on x86 and x64, so a port of 502 is written as
        /// 0xF6 0x01.
        /// </summary>
        private byte[] GetGatewayConfiguration(Gateway gateway, byte[] header, int commVersion)
        {
            // Assigned by every branch including default, so the write after the switch always has
            // an array to patch.
            byte[] config;
            // Only the type number picks the layout; commVersion is consulted solely in the branch
            // for types 3 to 6.
            switch (gateway.GatewayTypeID)
            {
                // Types 2 and 28 share a compact layout: payload bytes 0–3 stay 255, channel mask
                // at 4, network filter at 8, port at 10, report interval at 12, network-list
                // interval at 32, ObserveAware at 36 and the server address from 256, while 16–31
                // are skipped and keep 255.
                case 2:
                case 28:
                    {
                        // ParseIP's result is copied with its own length, so at offset 256 it can
                        // be up to 256 bytes before Array.Copy throws ArgumentException for
                        // running past the end of the array.
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        // Total length is header + 2 + 512; the two bytes right after the header
                        // are outside the fill loop and stay 0 from the new array's default. With
                        // a 16-byte header the payload starts at index 18 and the array is 530
                        // bytes.
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        // Prefilling with 255 makes every payload byte this branch does not write
                        // read as 0xFF rather than 0.
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        // Convert.ToUInt32 throws OverflowException for a negative value and
                        // Convert.ToUInt16 does the same outside 0–65535, so an out-of-range
                        // stored setting aborts the whole build instead of writing a wrapped
                        // number.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 10, 2);
                        // The stored interval is multiplied by 60 before encoding; a
                        // ReportInterval of 10 becomes 600, written as 0x58 0x02 0x00 0x00.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 32, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 36, 2);
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 256, buffIP.Length);
                        config = data;
                        break;
                    }
                // Types 3 to 6 are the only ones whose layout depends on commVersion: version 1
                // writes one server address, while any other value, including 0, uses the wider
                // layout with a second server address and port.
                case 3:
                case 4:
                case 5:
                case 6:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        // In the version-1 layout the four addresses from 16 to 31 (gateway IP,
                        // subnet, DNS, default router) fill the range types 2 and 28 leave at 255;
                        // each copy takes exactly 4 bytes, so ParseIP must return at least 4 bytes
                        // for these fields.
                        if (commVersion == 1)
                        {
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 10, 2);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                            Array.Copy(ParseIP(gateway.GatewayIP), 0, data, header.Length + 2 + 16, 4);
                            Array.Copy(ParseIP(gateway.GatewaySubnet), 0, data, header.Length + 2 + 20, 4);
                            Array.Copy(ParseIP(gateway.GatewayDNS), 0, data, header.Length + 2 + 24, 4);
                            Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, data, header.Length + 2 + 28, 4);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 32, 4);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 36, 2);
                            Array.Copy(buffIP, 0, data, header.Length + 2 + 256, buffIP.Length);
                        }
                        else
                        {
                            // The other layout moves ObserveAware to 10, inserts a secondary DNS
                            // at 28 which pushes the router to 32 and the network-list interval to
                            // 36, places both ports at 40 and 42, and stores the primary server at
                            // 64 and the secondary at 256.
                            byte[] buffIP2 = ParseIP(gateway.ServerHostAddress2);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 10, 2);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                            Array.Copy(ParseIP(gateway.GatewayIP), 0, data, header.Length + 2 + 16, 4);
                            Array.Copy(ParseIP(gateway.GatewaySubnet), 0, data, header.Length + 2 + 20, 4);
                            Array.Copy(ParseIP(gateway.GatewayDNS), 0, data, header.Length + 2 + 24, 4);
                            Array.Copy(ParseIP(gateway.SecondaryDNS), 0, data, header.Length + 2 + 28, 4);
                            Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, data, header.Length + 2 + 32, 4);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 36, 4);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 40, 2);
                            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port2)), 0, data, header.Length + 2 + 42, 2);
                            // 192 bytes lie between the primary address here and the secondary
                            // address written next at 256.
                            Array.Copy(buffIP, 0, data, header.Length + 2 + 64, buffIP.Length);
                            Array.Copy(buffIP2, 0, data, header.Length + 2 + 256, buffIP2.Length);
                        }
                        config = data;
                        break;
                    }
                // Type 7 carries addressing, interface switches, SNMP, Modbus and real-time
                // interface settings; its layout matches type 31 from offset 4 through 113, and
                // type 31 then adds MQTT fields.
                case 7:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        // The second server address is parsed here but written last, at 384,
                        // leaving 128 bytes between it and the primary address at 256.
                        byte[] buffIP2 = ParseIP(gateway.ServerHostAddress2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(ParseIP(gateway.GatewayIP), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(ParseIP(gateway.GatewaySubnet), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(ParseIP(gateway.GatewayDNS), 0, data, header.Length + 2 + 20, 4);
                        Array.Copy(ParseIP(gateway.SecondaryDNS), 0, data, header.Length + 2 + 24, 4);
                        Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, data, header.Length + 2 + 28, 4);
                        // SingleQueueExpiration is scaled by 60 like the other intervals and takes
                        // the 4 bytes at 32 that several other layouts use for the network-list
                        // interval.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.SingleQueueExpiration * 60)), 0, data, header.Length + 2 + 32, 4);

                        // Convert.ToByte of a bool yields 1 for true and 0 for false; each of
                        // these three switches gets a whole byte.
                        data[header.Length + 2 + 36] = Convert.ToByte(gateway.ServerInterfaceActive);
                        data[header.Length + 2 + 37] = Convert.ToByte(gateway.RealTimeInterfaceActive);
                        data[header.Length + 2 + 38] = Convert.ToByte(gateway.ModbusInterfaceActive);
                        // Byte 39 must be cleared first because the prefill left it at 255, which
                        // would make every OR below a no-op and report all eight SNMP options on.
                        // Bits pair as interface then trap for slots 1 to 4: with interface 1 and
                        // trap 2 active the byte is 1 | 8 = 9.
                        data[header.Length + 2 + 39] = 0;
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface1Active ? 1 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap1Active ? 2 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface2Active ? 4 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap2Active ? 8 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface3Active ? 16 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap3Active ? 32 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface4Active ? 64 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap4Active ? 128 : 0);

                        // These timeouts are 16-bit, so timeout × 60 must stay at or below 65535;
                        // a timeout of 1092 gives 65520 and fits, while 1093 gives 65580 and
                        // Convert.ToUInt16 throws OverflowException.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.RealTimeInterfaceTimeout * 60)), 0, data, header.Length + 2 + 40, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.RealTimeInterfacePort)), 0, data, header.Length + 2 + 42, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ModbusInterfaceTimeout * 60)), 0, data, header.Length + 2 + 44, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ModbusInterfacePort)), 0, data, header.Length + 2 + 46, 2);

                        // The four SNMP addresses fill 48 to 63 in slot order, followed by their
                        // listening ports at 64 to 70 and trap ports at 72 to 78, so slot n's
                        // listening port sits at 64 + 2(n−1).
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress1), 0, data, header.Length + 2 + 48, 4);
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress2), 0, data, header.Length + 2 + 52, 4);
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress3), 0, data, header.Length + 2 + 56, 4);
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress4), 0, data, header.Length + 2 + 60, 4);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort1)), 0, data, header.Length + 2 + 64, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort2)), 0, data, header.Length + 2 + 66, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort3)), 0, data, header.Length + 2 + 68, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort4)), 0, data, header.Length + 2 + 70, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort1)), 0, data, header.Length + 2 + 72, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort2)), 0, data, header.Length + 2 + 74, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort3)), 0, data, header.Length + 2 + 76, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort4)), 0, data, header.Length + 2 + 78, 2);

                        // Report and network-list intervals, ObserveAware and the two server ports
                        // sit behind the interface block here, at 80 to 93, rather than at the low
                        // offsets other types use.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 80, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 84, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 88, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 90, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port2)), 0, data, header.Length + 2 + 92, 2);

                        // PollInterval goes into only 2 bytes, so the same 65535 ceiling after
                        // multiplying by 60 applies as for the interface timeouts.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, data, header.Length + 2 + 94, 2);
                        // Exactly 16 bytes of SecurityKey are copied into 96 to 111; a shorter key
                        // makes Array.Copy throw, and bytes past the 16th are ignored.
                        Array.Copy(gateway.SecurityKey, 0, data, header.Length + 2 + 96, 16);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.AutoConfigTime)), 0, data, header.Length + 2 + 112, 2);
                        // A null, empty or over-55-character password is replaced by "public", and
                        // unlike the branches with Cryptography.Decrypt it is sent as stored. The
                        // 56 bytes from 200 to 255 end below the server address at 256, so a
                        // 55-character password fits with one terminating byte if NullTermString
                        // uses one byte per character plus one.
                        byte[] buffPass = NullTermString(String.IsNullOrEmpty(gateway.Password) || gateway.Password.Length > 55 ? "public" : gateway.Password);
                        Array.Copy(buffPass, 0, data, header.Length + 2 + 200, buffPass.Length);

                        Array.Copy(buffIP, 0, data, header.Length + 2 + 256, buffIP.Length);
                        Array.Copy(buffIP2, 0, data, header.Length + 2 + 384, buffIP2.Length);
                        config = data;
                        break;
                    }
                // Types 8, 9, 13, 14, 19, 20 and 21 use a layout with APN, user name and password
                // strings; the network-list interval and ObserveAware move down to 16 and 20 and
                // the server address starts at 22 instead of 256.
                case 8:
                case 9:
                case 13:
                case 14:
                case 19:
                case 20:
                case 21:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);

                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 10, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 20, 2);
                        // 106 bytes lie between the start of this address and the APN at 128,
                        // which is copied after it.
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 22, buffIP.Length);

                        // Each string field here is copied at its full encoded length with no size
                        // cap: APN from 128, user name from 192, password from 256, then the two
                        // DNS addresses at 320 and 384, each 64 bytes after the previous field.
                        byte[] strBuffer = NullTermString(gateway.CellAPNName);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 128, strBuffer.Length);
                        strBuffer = NullTermString(gateway.Username);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 192, strBuffer.Length);

                        string password;
                        try
                        {
                            // The stored password is decrypted when possible; any exception from
                            // Cryptography.Decrypt falls back to the raw stored value, so a
                            // password saved without encryption is still sent.
                            password = Cryptography.Decrypt(gateway.Password);
                        }
                        catch
                        {
                            password = gateway.Password;
                        }

                        strBuffer = NullTermString(password);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 256, strBuffer.Length);

                        // strBuffer is reused for the DNS addresses, and here ParseIP output is
                        // copied at its own length rather than a fixed 4 bytes as in other
                        // branches.
                        strBuffer = ParseIP(gateway.GatewayDNS);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 320, strBuffer.Length);
                        strBuffer = ParseIP(gateway.SecondaryDNS);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 384, strBuffer.Length);

                        config = data;
                        break;
                    }
                // Types 10 and 11 form the only buffer-building branch without the 255 prefill, so
                // every byte not written below, including payload bytes 0–3, 53–63 and the tail
                // from 492 to 511, stays 0.
                case 10:
                case 11:
                    {
                        // The gateway's sensor record is loaded by SensorID before any buffer work
                        // so its DataLog setting can go into payload byte 52.
                        Sensor internalSensor = Sensor.Load(gateway.SensorID);
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 10, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(ParseIP(gateway.GatewayIP), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(ParseIP(gateway.GatewaySubnet), 0, data, header.Length + 2 + 20, 4);
                        Array.Copy(ParseIP(gateway.GatewayDNS), 0, data, header.Length + 2 + 24, 4);
                        Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, data, header.Length + 2 + 28, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 32, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 36, 2);
                        // BitConverter.GetBytes of the int literal gives four bytes, of which only
                        // the first two are copied to 38–39; on a little-endian machine those are
                        // the low two bytes of 8191.
                        Array.Copy(BitConverter.GetBytes(8191), 0, data, header.Length + 2 + 38, 2);
                        // The firmware version string goes through ParseIP and exactly 4 bytes are
                        // taken, the same treatment as the address fields before it.
                        Array.Copy(ParseIP(gateway.GatewayFirmwareVersion), 0, data, header.Length + 2 + 40, 4);
                        data[header.Length + 2 + 44] = 0;
                        // Bytes 45 to 52 are single-byte fields taken from element 0 of
                        // BitConverter output, the lowest byte on little-endian hardware, so a
                        // value of 300 would be stored as 44 and the rest dropped.
                        data[header.Length + 2 + 45] = BitConverter.GetBytes(gateway.WiFiNetworkCount)[0];
                        data[header.Length + 2 + 46] = BitConverter.GetBytes((int)gateway.TransmitRate1)[0];
                        data[header.Length + 2 + 47] = BitConverter.GetBytes((int)gateway.TransmitRate2)[0];
                        data[header.Length + 2 + 48] = BitConverter.GetBytes((int)gateway.TransmitRate3)[0];
                        data[header.Length + 2 + 49] = BitConverter.GetBytes((int)gateway.TransmitRateCTS)[0];
                        data[header.Length + 2 + 50] = BitConverter.GetBytes(gateway.TransmitPower)[0];
                        data[header.Length + 2 + 51] = BitConverter.GetBytes(gateway.LedActiveTime)[0];
                        // DataLog becomes 1 or 0 through the int overload of BitConverter, and
                        // only its first byte is kept.
                        data[header.Length + 2 + 52] = BitConverter.GetBytes(internalSensor.DataLog ? 1 : 0)[0];
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 64, buffIP.Length);

                        // Up to three Wi-Fi credential slots of 100 bytes each are filled at 192,
                        // 292 and 392, one per configured network: a WiFiNetworkCount of 2 fills
                        // slots 1 and 2 and leaves 392 to 491 at zero, and counts above 3 still
                        // fill only three. WiFiAccessConfig must return at least 100 bytes since
                        // exactly 100 are copied.
                        if (gateway.WiFiNetworkCount > 0)
                            Array.Copy(WiFiAccessConfig(gateway.WifiCredential(1)), 0, data, header.Length + 2 + 192, 100);

                        if (gateway.WiFiNetworkCount > 1)
                            Array.Copy(WiFiAccessConfig(gateway.WifiCredential(2)), 0, data, header.Length + 2 + 292, 100);

                        if (gateway.WiFiNetworkCount > 2)
                            Array.Copy(WiFiAccessConfig(gateway.WifiCredential(3)), 0, data, header.Length + 2 + 392, 100);

                        config = data;
                        break;
                    }
                // Types 17 and 18 share their first 54 payload bytes with types 22 to 27, adding
                // GPS report interval and power mode; they differ from 22/23 only by putting the
                // server addresses at 64 and 256 instead of 384 and 448.
                case 17:
                case 18:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        byte[] buffIP2 = ParseIP(gateway.ServerHostAddress2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 10, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 20, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port2)), 0, data, header.Length + 2 + 22, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.SingleQueueExpiration * 60)), 0, data, header.Length + 2 + 24, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.GPSReportInterval * 60)), 0, data, header.Length + 2 + 28, 4);
                        // GatewayPowerMode is cast to ushort before conversion, so its numeric
                        // value is what lands in the 2 bytes.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16((ushort)gateway.GatewayPowerMode)), 0, data, header.Length + 2 + 32, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, data, header.Length + 2 + 34, 2);
                        // SecurityKey must be at least 16 bytes here too; it fills 36 to 51, just
                        // ahead of AutoConfigTime at 52.
                        Array.Copy(gateway.SecurityKey, 0, data, header.Length + 2 + 36, 16);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.AutoConfigTime)), 0, data, header.Length + 2 + 52, 2);
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 64, buffIP.Length);
                        Array.Copy(buffIP2, 0, data, header.Length + 2 + 256, buffIP2.Length);
                        config = data;
                        break;
                    }

                // Identical to the 17/18 branch except the primary server address starts at 384
                // and the secondary at 448, so each has 64 bytes before the next field or the end
                // of the payload.
                case 22:
                case 23:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        byte[] buffIP2 = ParseIP(gateway.ServerHostAddress2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 10, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 20, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port2)), 0, data, header.Length + 2 + 22, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.SingleQueueExpiration * 60)), 0, data, header.Length + 2 + 24, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.GPSReportInterval * 60)), 0, data, header.Length + 2 + 28, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16((ushort)gateway.GatewayPowerMode)), 0, data, header.Length + 2 + 32, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, data, header.Length + 2 + 34, 2);
                        Array.Copy(gateway.SecurityKey, 0, data, header.Length + 2 + 36, 16);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.AutoConfigTime)), 0, data, header.Length + 2 + 52, 2);
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 384, buffIP.Length);
                        Array.Copy(buffIP2, 0, data, header.Length + 2 + 448, buffIP2.Length);
                        config = data;
                        break;
                    }

                // Types 24 to 27 extend the 22/23 layout with a server-error flag at 54, DNS
                // addresses at 56 and 60, and APN, user name and password strings at 64, 128 and
                // 192.
                case 24:
                case 25:
                case 26:
                case 27:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        byte[] buffIP2 = ParseIP(gateway.ServerHostAddress2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 10, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 20, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port2)), 0, data, header.Length + 2 + 22, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.SingleQueueExpiration * 60)), 0, data, header.Length + 2 + 24, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.GPSReportInterval * 60)), 0, data, header.Length + 2 + 28, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16((ushort)gateway.GatewayPowerMode)), 0, data, header.Length + 2 + 32, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, data, header.Length + 2 + 34, 2);
                        Array.Copy(gateway.SecurityKey, 0, data, header.Length + 2 + 36, 16);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.AutoConfigTime)), 0, data, header.Length + 2 + 52, 2);
                        // The flag is stored inverted as a 2-byte value:
                        // DisableNetworkOnServerError true writes 0 and false writes 1.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.DisableNetworkOnServerError ? 0 : 1)), 0, data, header.Length + 2 + 54, 2);
                        Array.Copy(ParseIP(gateway.GatewayDNS), 0, data, header.Length + 2 + 56, 4);
                        Array.Copy(ParseIP(gateway.SecondaryDNS), 0, data, header.Length + 2 + 60, 4);
                        byte[] strBuffer = NullTermString(gateway.CellAPNName);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 64, strBuffer.Length);
                        strBuffer = NullTermString(gateway.Username);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 128, strBuffer.Length);
                        // Same fallback as the branch for types 8, 9 and the rest: when Decrypt
                        // throws, the stored text is sent unchanged.
                        string password;
                        try
                        {
                            password = Cryptography.Decrypt(gateway.Password);
                        }
                        catch
                        {
                            password = gateway.Password;
                        }
                        // The password at 192 has 192 bytes before the server address at 384; its
                        // length is not checked before the copy.
                        strBuffer = NullTermString(password);
                        Array.Copy(strBuffer, 0, data, header.Length + 2 + 192, strBuffer.Length);

                        Array.Copy(buffIP, 0, data, header.Length + 2 + 384, buffIP.Length);
                        Array.Copy(buffIP2, 0, data, header.Length + 2 + 448, buffIP2.Length);
                        config = data;
                        break;
                    }
                // Types 29 and 37 have the shortest layout and are the only ones that use payload
                // bytes 0 to 3, holding the report interval there.
                case 29:
                case 37:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);

                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        // An offset of header.Length + 2 with no extra term is payload byte 0, so
                        // the 4-byte report interval occupies 0–3.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 10, 2);
                        // The server address follows the port directly at 12, copied at its full
                        // length, and everything after it stays 255.
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 12, buffIP.Length);

                        config = data;
                        break;
                    }
                // Type 30 is built by GetELTEGatewayConfig; its result still has byte 15 zeroed
                // after the switch, so it must be at least 16 bytes long.
                case 30:
                    config = GetELTEGatewayConfig(gateway, header);
                    break;
                // Type 31 reuses the type 7 layout through offset 113 and adds MQTT settings, with
                // each string and address field cut to a fixed width so a long value stops at its
                // own field's end.
                case 31:
                    {
                        byte[] buffIP = ParseIP(gateway.ServerHostAddress);
                        byte[] data = new byte[header.Length + 2 + 512];
                        Array.Copy(header, 0, data, 0, header.Length);
                        for (int i = 0; i < 512; i++)
                            data[header.Length + 2 + i] = 255;

                        byte[] buffIP2 = ParseIP(gateway.ServerHostAddress2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ChannelMask)), 0, data, header.Length + 2 + 4, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.NetworkIDFilter)), 0, data, header.Length + 2 + 8, 2);
                        Array.Copy(ParseIP(gateway.GatewayIP), 0, data, header.Length + 2 + 12, 4);
                        Array.Copy(ParseIP(gateway.GatewaySubnet), 0, data, header.Length + 2 + 16, 4);
                        Array.Copy(ParseIP(gateway.GatewayDNS), 0, data, header.Length + 2 + 20, 4);
                        Array.Copy(ParseIP(gateway.SecondaryDNS), 0, data, header.Length + 2 + 24, 4);
                        Array.Copy(ParseIP(gateway.DefaultRouterIP), 0, data, header.Length + 2 + 28, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.SingleQueueExpiration * 60)), 0, data, header.Length + 2 + 32, 4);

                        data[header.Length + 2 + 36] = Convert.ToByte(gateway.ServerInterfaceActive);
                        data[header.Length + 2 + 37] = Convert.ToByte(gateway.RealTimeInterfaceActive);
                        data[header.Length + 2 + 38] = Convert.ToByte(gateway.ModbusInterfaceActive);
                        data[header.Length + 2 + 39] = 0;
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface1Active ? 1 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap1Active ? 2 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface2Active ? 4 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap2Active ? 8 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface3Active ? 16 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap3Active ? 32 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPInterface4Active ? 64 : 0);
                        data[header.Length + 2 + 39] |= Convert.ToByte(gateway.SNMPTrap4Active ? 128 : 0);


                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.RealTimeInterfaceTimeout * 60)), 0, data, header.Length + 2 + 40, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.RealTimeInterfacePort)), 0, data, header.Length + 2 + 42, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ModbusInterfaceTimeout * 60)), 0, data, header.Length + 2 + 44, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ModbusInterfacePort)), 0, data, header.Length + 2 + 46, 2);

                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress1), 0, data, header.Length + 2 + 48, 4);
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress2), 0, data, header.Length + 2 + 52, 4);
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress3), 0, data, header.Length + 2 + 56, 4);
                        Array.Copy(ParseIP(gateway.SNMPInterfaceAddress4), 0, data, header.Length + 2 + 60, 4);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort1)), 0, data, header.Length + 2 + 64, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort2)), 0, data, header.Length + 2 + 66, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort3)), 0, data, header.Length + 2 + 68, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPInterfacePort4)), 0, data, header.Length + 2 + 70, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort1)), 0, data, header.Length + 2 + 72, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort2)), 0, data, header.Length + 2 + 74, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort3)), 0, data, header.Length + 2 + 76, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.SNMPTrapPort4)), 0, data, header.Length + 2 + 78, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.ReportInterval * 60)), 0, data, header.Length + 2 + 80, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gateway.NetworkListInterval * 60)), 0, data, header.Length + 2 + 84, 4);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.ObserveAware)), 0, data, header.Length + 2 + 88, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port)), 0, data, header.Length + 2 + 90, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.Port2)), 0, data, header.Length + 2 + 92, 2);
                        // AutoConfigTime is written before PollInterval and the key, but their
                        // ranges (112–113, 94–95, 96–111) do not overlap, so the order does not
                        // change the output.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.AutoConfigTime)), 0, data, header.Length + 2 + 112, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.PollInterval * 60)), 0, data, header.Length + 2 + 94, 2);
                        Array.Copy(gateway.SecurityKey, 0, data, header.Length + 2 + 96, 16);

                        // Bytes 114 and 115 are skipped and stay 255; the MQTT port starts at 116.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.MQTTPort)), 0, data, header.Length + 2 + 116, 2);

                        // At most 24 bytes of the encoded client ID are copied into 118 to 141;
                        // anything past 24 bytes is dropped.
                        byte[] buffMQTTClientID = NullTermString(gateway.MQTTClientID);
                        Array.Copy(buffMQTTClientID, 0, data, header.Length + 2 + 118, buffMQTTClientID.Length > 24 ? 24 : buffMQTTClientID.Length);

                        // Publication interval × 60 must fit in 16 bits, like the poll interval.
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.MQTTPublicationInterval * 60)), 0, data, header.Length + 2 + 142, 2);
                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.MQTTKeepAlive)), 0, data, header.Length + 2 + 144, 2);

                        Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(gateway.MQTTAckTimeout)), 0, data, header.Length + 2 + 146, 2);

                        // MQTTQueueFlushLimit gets a single byte; Convert.ToByte throws
                        // OverflowException for values above 255 or below 0.
                        data[header.Length + 2 + 148] = Convert.ToByte(gateway.MQTTQueueFlushLimit);

                        byte[] buffMQTTPublishTopic = NullTermString(gateway.MQTTClientTopic);
                        // The topic window is 149 to 198, 50 bytes, ending just before the
                        // behaviour flags byte at 199.
                        Array.Copy(buffMQTTPublishTopic, 0, data, header.Length + 2 + 149, buffMQTTPublishTopic.Length > 50 ? 50 : buffMQTTPublishTopic.Length);

                        data[header.Length + 2 + 199] = Convert.ToByte(gateway.MQTTBehaviorFlags);

                        // Same "public" substitution as type 7, giving the password the 56 bytes
                        // from 200 to 255 before the server address.
                        byte[] buffPass = NullTermString(String.IsNullOrEmpty(gateway.Password) || gateway.Password.Length > 55 ? "public" : gateway.Password);
                        Array.Copy(buffPass, 0, data, header.Length + 2 + 200, buffPass.Length);

                        // Each address field in this branch is capped at 32 bytes: server at 256,
                        // broker at 288 and second server at 384, so 256 to 319 is packed with no
                        // gap.
                        Array.Copy(buffIP, 0, data, header.Length + 2 + 256, buffIP.Length > 32 ? 32 : buffIP.Length);

                        byte[] buffMQTTBrokerAddr = ParseIP(gateway.MQTTBrokerAddress);
                        Array.Copy(buffMQTTBrokerAddr, 0, data, header.Length + 2 + 288, buffMQTTBrokerAddr.Length > 32 ? 32 : buffMQTTBrokerAddr.Length);

                        // User name and password get 16 bytes each at 320 and 336; at least 352 to
                        // 383 and 416 to 511 remain 255.
                        byte[] buffMQTTUser = NullTermString(gateway.MQTTUser);
                        Array.Copy(buffMQTTUser, 0, data, header.Length + 2 + 320, buffMQTTUser.Length > 16 ? 16 : buffMQTTUser.Length);

                        byte[] buffMQTTPassword= NullTermString(gateway.MQTTPassword);
                        Array.Copy(buffMQTTPassword, 0, data, header.Length + 2 + 336, buffMQTTPassword.Length > 16 ? 16 : buffMQTTPassword.Length);
                        Array.Copy(buffIP2, 0, data, header.Length + 2 + 384, buffIP2.Length > 32 ? 32 : buffIP2.Length);
                        config = data;
                        break;
                    }

                // Types 32 and 36 go to GetLTEGatewayConfig and types 33 and 35 to
                // GetEGW4GatewayConfig; only the gateway and header are passed, not commVersion.
                case 32:
                case 36:
                    config = GetLTEGatewayConfig(gateway, header);
                    break;
                case 33:
                case 35:
                    config = GetEGW4GatewayConfig(gateway, header);
                    break;

                // For any other type id the gateway is marked clean and saved, then the caller's
                // header is returned with byte 14 set to 0, so no 512-byte payload follows.
                default:
                    gateway.MarkClean();
                    gateway.Save();
                    //no sensors support this, so lets just be kind and not throw errors and give them back the success code
                    header[14] = 0;
                    // config now refers to the header array itself, so the byte-15 write after the
                    // switch also changes the caller's header.
                    config = header;
                    break;
            }
            // Byte 15 of every result is cleared last, whichever branch produced it; in the built
            // buffers this overwrites the copied header's byte 15, while the caller's own header
            // keeps its value except on the default path.
            config[15] = 0;
            return config;
        }
    }
}
