/*
 * Decodes a gateway's configuration page, a raw byte array, into properties on a Belvador.Gateway
 * object. The byte layout is chosen by the gateway's type and, for one group of types, also by a
 * communication version. Each branch reads fixed offsets measured from a common start position of
 * 16, and BitConverter reads the multi-byte values in the host's byte order. An address slot holds
 * either a four-byte IP or a null-terminated text name, and the byte after the slot's first four
 * decides which. Three gateway families hand the page to separate save methods on the same class,
 * and after any branch the gateway's dirty and config-request flags are cleared.
 */
using System;
using System.ServiceProcess;

using EllaTix;

namespace velnoRio
{
  
  internal partial class TCPServer : ServiceBase
  {
    /// <summary>
    /// Writes each decoded value straight onto the passed gateway and returns nothing, so the
    /// gateway is both input (its GatewayTypeID picks the layout) and output. If a read runs past
    /// the end of configurationPage, BitConverter or Array.Copy throws before the flags at the end
    /// are cleared. A short page therefore leaves IsDirty and RequestConfigPage as they were.
    /// </summary>
    private void SaveGatewayConfiguration(Belvador.Gateway gateway, byte[] header, byte[] configurationPage, int commVersion)
    {
        // Every field offset below is written as this start plus a relative offset. Some address
        // checks use absolute indexes instead, such as 84 = 16 + 64 + 4, 276 = 16 + 256 + 4 and
        // 404 = 16 + 384 + 4. Those literals only line up while this value stays 16.
        int configDataStartPos = 16;

        // A type that matches no case decodes nothing, because there is no default branch, yet it
        // still reaches the flag reset after the switch.
        switch (gateway.GatewayTypeID)
        {
            // Bridge-style layout: channel mask, network filter, port and report interval sit in
            // the first 16 bytes after the start, then the list interval at +32 and the observe
            // flag at +36. Bytes +16 to +31, which carry IP settings in the common layout, are not
            // read here.
            case (int)Belvador.eGatewayType.GatewayBridge:
            case (int)Belvador.eGatewayType.GW_Cradlepoint:
                {
                    // ChannelMask is the four bytes at page indexes 20 to 23; on a little-endian
                    // host the bytes 01 00 00 00 give a mask of 1.
                    gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                    gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                    gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10);
                    // The raw count is converted to double and then divided by 60, so a stored 900
                    // becomes 15 and 90 becomes 1.5. Fractions survive because the division
                    // happens in floating point.
                    gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                    gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 32).ToDouble() / 60;
                    gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 36).ToBool();
                    // Index 276 is the fifth byte of the slot at +256. If it is zero, the slot is
                    // read as a four-byte IP; otherwise it is read as text of up to 200 bytes. A
                    // text name of four characters or fewer has its terminator at that byte, so it
                    // is also taken down the IP path.
                    if (configurationPage[276] == 0)
                        gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 256);
                    else
                        gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 256, 200);

                }
                break;

            // These four types share one case, and the branch below is the only place commVersion
            // is read.
            case (int)Belvador.eGatewayType.GatewayRaspberryPI:
            case (int)Belvador.eGatewayType.GatewayI210:
            case (int)Belvador.eGatewayType.GatewayWintel:
            case (int)Belvador.eGatewayType.GW_MultiTech:
                // commVersion 1 selects the older layout. Any other value, including 0, takes the
                // version 2 layout.
                if (commVersion == 1)
                {
                    gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                    gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                    gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10);
                    gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                    // Four consecutive 4-byte IP slots start at +16, +20, +24 and +28, covering
                    // page indexes 32 to 47.
                    gateway.GatewayIP = ExtractIP(configurationPage, configDataStartPos + 16);
                    gateway.GatewaySubnet = ExtractIP(configurationPage, configDataStartPos + 20);
                    gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 24);
                    gateway.DefaultRouterIP = ExtractIP(configurationPage, configDataStartPos + 28);
                    // Version 1 keeps the list interval at +32 and the observe flag at +36,
                    // matching the bridge layout; only the four IP slots are extra.
                    gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 32).ToDouble() / 60;
                    gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 36).ToBool();
                    if (configurationPage[276] == 0)
                        gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 256);
                    else
                        gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 256, 200);
                }
                else
                { //Common Version 2
                    // Version 2 moves ObserveAware to +10, where version 1 keeps the port. It
                    // inserts SecondaryDNS at +28, shifts the router to +32 and the list interval
                    // to +36, and places both ports at +40 and +42.
                    gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                    gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                    gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10).ToBool();
                    gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                    gateway.GatewayIP = ExtractIP(configurationPage, configDataStartPos + 16);
                    gateway.GatewaySubnet = ExtractIP(configurationPage, configDataStartPos + 20);
                    gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 24);
                    gateway.SecondaryDNS = ExtractIP(configurationPage, configDataStartPos + 28);
                    gateway.DefaultRouterIP = ExtractIP(configurationPage, configDataStartPos + 32);
                    gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 36).ToDouble() / 60;

                    // After the second port at +42, bytes +44 to +63 are not read in this branch
                    // before the first host slot.
                    gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 40);
                    gateway.Port2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 42);

                    // Index 84 is 16 + 64 + 4, the fifth byte of the first host slot at +64. It
                    // picks the IP or text decoder just as for the other address slots.
                    if (configurationPage[84] == 0)
                        gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 64);
                    else
                        gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 64, 200);

                    // 276 is configDataStartPos + 256 + 4: the second host address.
                    if (configurationPage[276] == 0)
                        gateway.ServerHostAddress2 = ExtractIP(configurationPage, configDataStartPos + 256);
                    else
                        gateway.ServerHostAddress2 = ExtractNullTermString(configurationPage, configDataStartPos + 256, 200);
                }
                break;

            // Edge layout with no report interval at the front. IP settings start at +12, and the
            // interface switches, SNMP targets, timers and ports come before the report interval
            // at +80.
            case (int)Belvador.eGatewayType.GatewayRaspberryPIEDGE:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.GatewayIP = ExtractIP(configurationPage, configDataStartPos + 12);
                gateway.GatewaySubnet = ExtractIP(configurationPage, configDataStartPos + 16);
                gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 20);
                gateway.SecondaryDNS = ExtractIP(configurationPage, configDataStartPos + 24);
                gateway.DefaultRouterIP = ExtractIP(configurationPage, configDataStartPos + 28);
                // Here SingleQueueExpiration is taken as read, with no off-marker substitution, so
                // a raw 0xFFFFFFFF becomes 4294967295 / 60 = 71582788.25.
                gateway.SingleQueueExpiration = BitConverter.ToUInt32(configurationPage, configDataStartPos + 32).ToDouble() / 60;
                // Convert.ToBoolean on a byte is true for any non-zero value, so 0x01 and 0xFF
                // both turn the interface on.
                gateway.ServerInterfaceActive = Convert.ToBoolean(configurationPage[configDataStartPos + 36]);
                gateway.RealTimeInterfaceActive = Convert.ToBoolean(configurationPage[configDataStartPos + 37]);
                gateway.ModbusInterfaceActive = Convert.ToBoolean(configurationPage[configDataStartPos + 38]);
                // Byte +39 packs eight SNMP switches, alternating interface and trap from the low
                // bit: 0x01 and 0x02 for pair 1, up to 0x40 and 0x80 for pair 4. For example, 0x05
                // turns on interfaces 1 and 2 and leaves all four traps off.
                gateway.SNMPInterface1Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x01);
                gateway.SNMPTrap1Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x02);
                gateway.SNMPInterface2Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x04);
                gateway.SNMPTrap2Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x08);
                gateway.SNMPInterface3Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x10);
                gateway.SNMPTrap3Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x20);
                gateway.SNMPInterface4Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x40);
                gateway.SNMPTrap4Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x80);
                // Both timeouts are 16-bit values that are also divided by 60, so the largest raw
                // value, 65535, becomes 1092.25.
                gateway.RealTimeInterfaceTimeout = BitConverter.ToUInt16(configurationPage, configDataStartPos + 40).ToDouble() / 60;
                gateway.RealTimeInterfacePort = BitConverter.ToUInt16(configurationPage, configDataStartPos + 42);
                gateway.ModbusInterfaceTimeout = BitConverter.ToUInt16(configurationPage, configDataStartPos + 44).ToDouble() / 60;
                gateway.ModbusInterfacePort = BitConverter.ToUInt16(configurationPage, configDataStartPos + 46);
                // The SNMP target addresses fill four 4-byte slots from +48 to +63. Their
                // interface and trap ports follow as eight 16-bit values from +64 to +79, in slot
                // order 1 to 4.
                gateway.SNMPInterfaceAddress1 = ExtractIP(configurationPage, configDataStartPos + 48);
                gateway.SNMPInterfaceAddress2 = ExtractIP(configurationPage, configDataStartPos + 52);
                gateway.SNMPInterfaceAddress3 = ExtractIP(configurationPage, configDataStartPos + 56);
                gateway.SNMPInterfaceAddress4 = ExtractIP(configurationPage, configDataStartPos + 60);
                gateway.SNMPInterfacePort1 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 64);
                gateway.SNMPInterfacePort2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 66);
                gateway.SNMPInterfacePort3 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 68);
                gateway.SNMPInterfacePort4 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 70);
                gateway.SNMPTrapPort1 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 72);
                gateway.SNMPTrapPort2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 74);
                gateway.SNMPTrapPort3 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 76);
                gateway.SNMPTrapPort4 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 78);
                // In this layout the report interval, list interval, observe flag and both ports
                // come after the SNMP block, at +80 to +93.
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 80).ToDouble() / 60;
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 84).ToDouble() / 60;
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 88).ToBool();
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 90);
                gateway.Port2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 92);
                UInt16 poll = BitConverter.ToUInt16(configurationPage, configDataStartPos + 94);
                // AutoConfigTime sits at +112, just after the 16-byte key at +96 to +111, and is
                // stored raw without the division by 60.
                gateway.AutoConfigTime = BitConverter.ToUInt16(configurationPage, configDataStartPos + 112);
                // A raw 0xFFFF is mapped to 0, so PollInterval ends at 0 instead of 65535 / 60 =
                // 1092.25. Any other value, such as 120, gives 120 / 60 = 2.
                if (poll == UInt16.MaxValue) poll = 0;
                gateway.PollInterval = poll.ToDouble() / 60;
                // Copies the 16 key bytes into the gateway's existing SecurityKey array rather
                // than replacing it. That array must already exist and hold at least 16 elements,
                // or Array.Copy throws.
                Array.Copy(configurationPage, configDataStartPos + 96, gateway.SecurityKey, 0, 16);

                // The two host slots here are 128 bytes each, at +256 and +384. Each is tested at
                // its own fifth byte: +260 for the first, and absolute 404 (16 + 384 + 4) for the
                // second.
                if (configurationPage[configDataStartPos + 256 + 4] == 0)
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 256);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 256, 128);

                if (configurationPage[404] == 0) //offset
                    gateway.ServerHostAddress2 = ExtractIP(configurationPage, configDataStartPos + 384);
                else
                    gateway.ServerHostAddress2 = ExtractNullTermString(configurationPage, configDataStartPos + 384, 128);
                break;
            // Older cellular layout: compact header fields up to +21, then slots for the server
            // host (+22), APN (+128), user name (+192), password (+256) and two DNS entries (+320,
            // +384).
            case (int)Belvador.eGatewayType.GatewayCellRaven:
            case (int)Belvador.eGatewayType.GatewayCellRavenXE:
            case (int)Belvador.eGatewayType.GatewayCellRavenXT:
            case (int)Belvador.eGatewayType.GatewayCellGSM:
            case (int)Belvador.eGatewayType.GatewayCellCDMA:
            case (int)Belvador.eGatewayType.GatewayCellHSPA:
            case (int)Belvador.eGatewayType.GatewayCellInternational:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10);
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                // In this layout the list interval follows the report interval directly at +16,
                // and the observe flag sits at +20.
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 16).ToDouble() / 60;
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 20).ToBool();
                // The host slot is tested at +26, its fifth byte, and read as up to 106 bytes of
                // text when that byte is non-zero.
                if (configurationPage[configDataStartPos + 22 + 4] == 0)
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 22);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 22, 106);
                // The APN goes through the same fifth-byte test at +132, so an APN slot whose
                // fifth byte is zero is decoded by ExtractIP.
                if (configurationPage[configDataStartPos + 128 + 4] == 0)
                    gateway.CellAPNName = ExtractIP(configurationPage, configDataStartPos + 128);
                else
                    gateway.CellAPNName = ExtractNullTermString(configurationPage, configDataStartPos + 128, 106);
                // In this branch the user name is read as text only, with no IP test, up to 64
                // bytes.
                gateway.Username = ExtractNullTermString(configurationPage, configDataStartPos + 192, 64);
                // The password string is read the same way either way. When UseEncryption reports
                // true, it passes through Encrypt before being stored; otherwise the plain text is
                // kept.
                gateway.Password = Belvador.BelvadorUtil.UseEncryption() ? ExtractNullTermString(configurationPage, configDataStartPos + 256, 64).Encrypt() : ExtractNullTermString(configurationPage, configDataStartPos + 256, 64);
                // Both DNS slots are 64 bytes wide and are tested at +324 and +388 before being
                // decoded as IP or text.
                if (configurationPage[configDataStartPos + 320 + 4] == 0)
                    gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 320);
                else
                    gateway.GatewayDNS = ExtractNullTermString(configurationPage, configDataStartPos + 320, 64);
                if (configurationPage[configDataStartPos + 384 + 4] == 0)
                    gateway.SecondaryDNS = ExtractIP(configurationPage, configDataStartPos + 384);
                else
                    gateway.SecondaryDNS = ExtractNullTermString(configurationPage, configDataStartPos + 384, 64);
                break;
            // The first 40 bytes match the version 1 common layout. Firmware and WiFi radio
            // settings follow, then a host slot and three WiFi credential blocks.
            case (int)Belvador.eGatewayType.GatewayCellEDGE:
            case (int)Belvador.eGatewayType.GatewayCellMultitech:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10);
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                gateway.GatewayIP = ExtractIP(configurationPage, configDataStartPos + 16);
                gateway.GatewaySubnet = ExtractIP(configurationPage, configDataStartPos + 20);
                gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 24);
                gateway.DefaultRouterIP = ExtractIP(configurationPage, configDataStartPos + 28);
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 32).ToDouble() / 60;
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 36).ToBool();
                // The firmware version is decoded by the four-byte address reader from +40 to +43.
                // Byte +44 is not read, and the WiFi count comes from +45.
                gateway.GatewayFirmwareVersion = ExtractIP(configurationPage, configDataStartPos + 40);
                gateway.WiFiNetworkCount = Convert.ToInt32(configurationPage[configDataStartPos + 45]);
                // Each transmit rate is one byte cast straight to eWIFITransmitionRates. The cast
                // does not check for a defined member, so any byte from 0 to 255 is accepted.
                gateway.TransmitRate1 = (Belvador.eWIFITransmitionRates)configurationPage[configDataStartPos + 46];
                gateway.TransmitRate2 = (Belvador.eWIFITransmitionRates)configurationPage[configDataStartPos + 47];
                gateway.TransmitRate3 = (Belvador.eWIFITransmitionRates)configurationPage[configDataStartPos + 48];
                gateway.TransmitRateCTS = (Belvador.eWIFITransmitionRates)configurationPage[configDataStartPos + 49];
                // TransmitPower and LedActiveTime are single bytes widened to int, so they range
                // from 0 to 255.
                gateway.TransmitPower = Convert.ToInt32(configurationPage[configDataStartPos + 50]);
                gateway.LedActiveTime = Convert.ToInt32(configurationPage[configDataStartPos + 51]);
                // The host slot at +64 is tested at +68 and read as up to 128 bytes of text when
                // non-zero, ending before the first credential block at +192.
                if (configurationPage[configDataStartPos + 64 + 4] == 0)
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 64);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 64, 128);
                // The three credential blocks start 100 bytes apart, at +192, +292 and +392.
                // UpdateWiFiAccessConfig writes each block into the gateway's credential object
                // for slots 1 to 3.
                UpdateWiFiAccessConfig(gateway.WifiCredential(1), configurationPage, configDataStartPos + 192);
                UpdateWiFiAccessConfig(gateway.WifiCredential(2), configurationPage, configDataStartPos + 292);
                UpdateWiFiAccessConfig(gateway.WifiCredential(3), configurationPage, configDataStartPos + 392);
                break;
            // Plus layout, whose first 54 bytes (+0 to +53) are shared with the 3G Plus and LTE
            // branches. They hold the observe flag at +10, intervals at +12 and +16, two ports,
            // queue expiry, GPS interval, power mode, poll interval, key and auto-config time.
            case (int)Belvador.eGatewayType.GatewayCellEDGE_Plus:
            case (int)Belvador.eGatewayType.GatewayCellEDGE_PlusIntl:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10).ToBool();
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 16).ToDouble() / 60;
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 20);
                gateway.Port2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 22);
                UInt32 sqe1 = BitConverter.ToUInt32(configurationPage, configDataStartPos + 24);
                // The off marker is replaced by 720 × 60 = 43200 before the division, so an off
                // setting is stored as 720 rather than about 71.6 million.
                if (sqe1 == UInt32.MaxValue) sqe1 = 720 * 60; //If Single Queue Expiration is off, it equals 0xFFFFFFFF
                gateway.SingleQueueExpiration = sqe1.ToDouble() / 60;
                UInt32 gpsri = BitConverter.ToUInt32(configurationPage, configDataStartPos + 28);
                if (gpsri == UInt32.MaxValue) gpsri = 720 * 60;   //If GPS Report is off, it equals 0xFFFFFFFF
                gateway.GPSReportInterval = gpsri.ToDouble() / 60;
                UInt16 gpm = BitConverter.ToUInt16(configurationPage, configDataStartPos + 32);
                // Raw values of 10 or more collapse to power mode 0, because the literal 0
                // converts to any enum; values 0 to 9 are cast directly. For example, raw 3
                // becomes (eGatewayPowerMode)3 and raw 12 becomes 0.
                gateway.GatewayPowerMode = gpm >= 10 ? 0 : (Belvador.eGatewayPowerMode)gpm;
                // Unlike the Edge layouts, 0xFFFF gets no special case here, so it yields 65535 /
                // 60 = 1092.25.
                gateway.PollInterval = BitConverter.ToUInt16(configurationPage, configDataStartPos + 34).ToDouble() / 60;
                // The key bytes at +36 to +51 are copied into the existing SecurityKey array,
                // which must hold at least 16 elements.
                Array.Copy(configurationPage, configDataStartPos + 36, gateway.SecurityKey, 0, 16);
                gateway.AutoConfigTime = BitConverter.ToUInt16(configurationPage, configDataStartPos + 52);

                // The host slots here are read as up to 200 bytes at +64 and +256, tested at
                // absolute 84 and 276, the fifth byte of each.
                if (configurationPage[84] == 0)
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 64);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 64, 200);

                if (configurationPage[276] == 0)
                    gateway.ServerHostAddress2 = ExtractIP(configurationPage, configDataStartPos + 256);
                else
                    gateway.ServerHostAddress2 = ExtractNullTermString(configurationPage, configDataStartPos + 256, 200);
                break;
            // 3G Plus repeats the Plus header through +53 but moves both host slots to +384 and
            // +448, each read as up to 64 bytes.
            case (int)Belvador.eGatewayType.GatewayCell3G_Plus:
            case (int)Belvador.eGatewayType.GatewayCell3G_PlusIntl:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10).ToBool();
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 16).ToDouble() / 60;
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 20);
                gateway.Port2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 22);
                UInt32 sqe2 = BitConverter.ToUInt32(configurationPage, configDataStartPos + 24);
                if (sqe2 == UInt32.MaxValue) sqe2 = 720 * 60; //If Single Queue Expiration is off, it equals 0xFFFFFFFF
                gateway.SingleQueueExpiration = sqe2.ToDouble() / 60;
                UInt32 gpsr2 = BitConverter.ToUInt32(configurationPage, configDataStartPos + 28);
                if (gpsr2 == UInt32.MaxValue) gpsr2 = 720 * 60;   //If GPS Report is off, it equals 0xFFFFFFFF
                gateway.GPSReportInterval = gpsr2.ToDouble() / 60;
                UInt16 pm2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 32);
                gateway.GatewayPowerMode = pm2 >= 10 ? 0 : (Belvador.eGatewayPowerMode)pm2;
                gateway.PollInterval = BitConverter.ToUInt16(configurationPage, configDataStartPos + 34).ToDouble() / 60;
                Array.Copy(configurationPage, configDataStartPos + 36, gateway.SecurityKey, 0, 16);
                gateway.AutoConfigTime = BitConverter.ToUInt16(configurationPage, configDataStartPos + 52);

                // Absolute 404 and 468 equal 16 + 384 + 4 and 16 + 448 + 4, the fifth byte of each
                // 64-byte host slot.
                if (configurationPage[404] == 0) //offset
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 384);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 384, 64); //offset 404

                if (configurationPage[468] == 0) //offset
                    gateway.ServerHostAddress2 = ExtractIP(configurationPage, configDataStartPos + 448);
                else
                    gateway.ServerHostAddress2 = ExtractNullTermString(configurationPage, configDataStartPos + 448, 64); //offset 468
                break;
            // LTE layout: the Plus header through +53, then a network-error flag, two DNS
            // addresses, APN, user name and password. The host slots sit at +384 and +448, as in
            // 3G Plus.
            case (int)Belvador.eGatewayType.GatewayLTE_M:
            case (int)Belvador.eGatewayType.GatewayLTE_PLUS:
            case (int)Belvador.eGatewayType.GatewayLTE_PLUS_CAT_M1:
            case (int)Belvador.eGatewayType.GatewayLTE_PLUS_IP67:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10).ToBool();
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 12).ToDouble() / 60;
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 16).ToDouble() / 60;
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 20);
                gateway.Port2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 22);
                UInt32 sqe = BitConverter.ToUInt32(configurationPage, configDataStartPos + 24);
                if (sqe == UInt32.MaxValue) sqe = 720 * 60; //If Single Queue Expiration is off, it equals 0xFFFFFFFF
                gateway.SingleQueueExpiration = sqe.ToDouble() / 60;
                UInt32 gpsr = BitConverter.ToUInt32(configurationPage, configDataStartPos + 28);
                if (gpsr == UInt32.MaxValue) gpsr = 720 * 60;   //If GPS Report is off, it equals 0xFFFFFFFF
                gateway.GPSReportInterval = gpsr.ToDouble() / 60;
                UInt16 pm = BitConverter.ToUInt16(configurationPage, configDataStartPos + 32);
                gateway.GatewayPowerMode = pm >= 10 ? 0 : (Belvador.eGatewayPowerMode)pm;
                gateway.PollInterval = BitConverter.ToUInt16(configurationPage, configDataStartPos + 34).ToDouble() / 60;
                Array.Copy(configurationPage, configDataStartPos + 36, gateway.SecurityKey, 0, 16);
                gateway.AutoConfigTime = BitConverter.ToUInt16(configurationPage, configDataStartPos + 52);
                // The flag is inverted: a raw 0 sets DisableNetworkOnServerError to true, and any
                // non-zero value sets it to false.
                gateway.DisableNetworkOnServerError = BitConverter.ToUInt16(configurationPage, configDataStartPos + 54) == 0;
                // The two DNS entries are plain four-byte IP slots at +56 and +60, with no text
                // fallback in this layout.
                gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 56);
                gateway.SecondaryDNS = ExtractIP(configurationPage, configDataStartPos + 60);
                // APN, user name and password are fixed 64-byte text slots at +64, +128 and +192.
                // Unlike the older cellular layout, the APN gets no IP test here.
                gateway.CellAPNName = ExtractNullTermString(configurationPage, configDataStartPos + 64, 64);
                gateway.Username = ExtractNullTermString(configurationPage, configDataStartPos + 128, 64);
                gateway.Password = Belvador.BelvadorUtil.UseEncryption() ? ExtractNullTermString(configurationPage, configDataStartPos + 192, 64).Encrypt() : ExtractNullTermString(configurationPage, configDataStartPos + 192, 64);

                if (configurationPage[404] == 0) //offset
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 384);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 384, 64); //offset 404

                if (configurationPage[468] == 0) //offset
                    gateway.ServerHostAddress2 = ExtractIP(configurationPage, configDataStartPos + 448);
                else
                    gateway.ServerHostAddress2 = ExtractNullTermString(configurationPage, configDataStartPos + 448, 64); //offset 468
                break;
            // Smallest layout, with no channel mask or network filter. The report interval is the
            // first four bytes at the start position, and the host slot at +12 is tested at +16
            // and read as up to 64 bytes of text.
            case (int)Belvador.eGatewayType.GatewayEGW_Gold:
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos).ToDouble() / 60;
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4).ToDouble() / 60;
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8).ToBool();
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 10);
                if (configurationPage[configDataStartPos + 12 + 4] == 0)
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 12);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 12, 64);
                break;
            // Tag gateways are decoded by SaveELTEGatewayConfiguration, which receives the page
            // and start position. The flags below are still cleared here after it returns.
            case (int)Belvador.eGatewayType.GatewayTAG:
                SaveELTEGatewayConfiguration(gateway, configurationPage, configDataStartPos);
                break;
            // Matches the Edge branch through +113, then adds MQTT settings from +116 to +199, a
            // password at +200, and smaller 32-byte host and broker slots.
            case (int)Belvador.eGatewayType.GatewayRaspberryPIEDGENetwork:
                gateway.ChannelMask = BitConverter.ToUInt32(configurationPage, configDataStartPos + 4);
                gateway.NetworkIDFilter = BitConverter.ToUInt16(configurationPage, configDataStartPos + 8);
                gateway.GatewayIP = ExtractIP(configurationPage, configDataStartPos + 12);
                gateway.GatewaySubnet = ExtractIP(configurationPage, configDataStartPos + 16);
                gateway.GatewayDNS = ExtractIP(configurationPage, configDataStartPos + 20);
                gateway.SecondaryDNS = ExtractIP(configurationPage, configDataStartPos + 24);
                gateway.DefaultRouterIP = ExtractIP(configurationPage, configDataStartPos + 28);
                gateway.SingleQueueExpiration = BitConverter.ToUInt32(configurationPage, configDataStartPos + 32).ToDouble() / 60;
                gateway.ServerInterfaceActive = Convert.ToBoolean(configurationPage[configDataStartPos + 36]);
                gateway.RealTimeInterfaceActive = Convert.ToBoolean(configurationPage[configDataStartPos + 37]);
                gateway.ModbusInterfaceActive = Convert.ToBoolean(configurationPage[configDataStartPos + 38]);
                gateway.SNMPInterface1Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x01);
                gateway.SNMPTrap1Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x02);
                gateway.SNMPInterface2Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x04);
                gateway.SNMPTrap2Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x08);
                gateway.SNMPInterface3Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x10);
                gateway.SNMPTrap3Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x20);
                gateway.SNMPInterface4Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x40);
                gateway.SNMPTrap4Active = Convert.ToBoolean(configurationPage[configDataStartPos + 39] & 0x80);
                gateway.RealTimeInterfaceTimeout = BitConverter.ToUInt16(configurationPage, configDataStartPos + 40).ToDouble() / 60;
                gateway.RealTimeInterfacePort = BitConverter.ToUInt16(configurationPage, configDataStartPos + 42);
                gateway.ModbusInterfaceTimeout = BitConverter.ToUInt16(configurationPage, configDataStartPos + 44).ToDouble() / 60;
                gateway.ModbusInterfacePort = BitConverter.ToUInt16(configurationPage, configDataStartPos + 46);
                gateway.SNMPInterfaceAddress1 = ExtractIP(configurationPage, configDataStartPos + 48);
                gateway.SNMPInterfaceAddress2 = ExtractIP(configurationPage, configDataStartPos + 52);
                gateway.SNMPInterfaceAddress3 = ExtractIP(configurationPage, configDataStartPos + 56);
                gateway.SNMPInterfaceAddress4 = ExtractIP(configurationPage, configDataStartPos + 60);
                gateway.SNMPInterfacePort1 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 64);
                gateway.SNMPInterfacePort2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 66);
                gateway.SNMPInterfacePort3 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 68);
                gateway.SNMPInterfacePort4 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 70);
                gateway.SNMPTrapPort1 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 72);
                gateway.SNMPTrapPort2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 74);
                gateway.SNMPTrapPort3 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 76);
                gateway.SNMPTrapPort4 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 78);
                gateway.ReportInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 80).ToDouble() / 60;
                gateway.NetworkListInterval = BitConverter.ToUInt32(configurationPage, configDataStartPos + 84).ToDouble() / 60;
                gateway.ObserveAware = BitConverter.ToUInt16(configurationPage, configDataStartPos + 88).ToBool();
                gateway.Port = BitConverter.ToUInt16(configurationPage, configDataStartPos + 90);
                gateway.Port2 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 92);
                // As in the Edge branch, a raw 0xFFFF is turned into 0 before the division by 60.
                UInt16 poll1 = BitConverter.ToUInt16(configurationPage, configDataStartPos + 94);
                gateway.AutoConfigTime = BitConverter.ToUInt16(configurationPage, configDataStartPos + 112);
                if (poll1 == UInt16.MaxValue) poll1 = 0;
                gateway.PollInterval = poll1.ToDouble() / 60;
                Array.Copy(configurationPage, configDataStartPos + 96, gateway.SecurityKey, 0, 16);

                // The MQTT port follows a two-byte gap after AutoConfigTime; +114 and +115 are not
                // read.
                gateway.MQTTPort = BitConverter.ToUInt16(configurationPage, configDataStartPos + 116);
                gateway.MQTTClientID = ExtractNullTermString(configurationPage, configDataStartPos + 118, 24);
                // Publication interval, keep-alive and ack timeout are stored raw, without the
                // division by 60 applied to the other timers.
                gateway.MQTTPublicationInterval = BitConverter.ToUInt16(configurationPage, configDataStartPos + 142);
                gateway.MQTTKeepAlive = BitConverter.ToUInt16(configurationPage, configDataStartPos + 144);
                gateway.MQTTAckTimeout = BitConverter.ToUInt16(configurationPage, configDataStartPos + 146);
                // The queue flush limit and behaviour flags are single bytes at +148 and +199, on
                // either side of the 50-byte topic text at +149 to +198.
                gateway.MQTTQueueFlushLimit = (int)configurationPage[configDataStartPos + 148];
                gateway.MQTTClientTopic = ExtractNullTermString(configurationPage, configDataStartPos + 149, 50);
                gateway.MQTTBehaviorFlags = (int)configurationPage[configDataStartPos + 199];
                // The 55-byte password slot runs from +200 to +254 and is stored as read, with no
                // Encrypt step.
                gateway.Password = ExtractNullTermString(configurationPage, configDataStartPos + 200, 55);

                // The host slot here is only 32 bytes, tested at +260, so the broker slot can
                // follow at +288.
                if (configurationPage[configDataStartPos + 256 + 4] == 0)
                    gateway.ServerHostAddress = ExtractIP(configurationPage, configDataStartPos + 256);
                else
                    gateway.ServerHostAddress = ExtractNullTermString(configurationPage, configDataStartPos + 256, 32);

                // The broker slot uses the same fifth-byte test at +292 to choose between a packed
                // IP and text.
                if (configurationPage[configDataStartPos + 288 + 4] == 0)
                    gateway.MQTTBrokerAddress = ExtractIP(configurationPage, configDataStartPos + 288);
                else
                    gateway.MQTTBrokerAddress = ExtractNullTermString(configurationPage, configDataStartPos + 288, 32);

                // MQTT user and password are 16-byte text slots at +320 and +336, read without any
                // IP test.
                gateway.MQTTUser = ExtractNullTermString(configurationPage, configDataStartPos + 320, 16);
                gateway.MQTTPassword = ExtractNullTermString(configurationPage, configDataStartPos + 336, 16);
                
                // Index 404 is the fifth byte of the second host slot at +384, which is read as up
                // to 32 bytes of text when non-zero.
                if (configurationPage[404] == 0) //offset
                    gateway.ServerHostAddress2 = ExtractIP(configurationPage, configDataStartPos + 384);
                else
                    gateway.ServerHostAddress2 = ExtractNullTermString(configurationPage, configDataStartPos + 384, 32);
                break;
            // Both LTE carrier variants are decoded by SaveLTEGatewayConfiguration with the same
            // start position.
            case (int)Belvador.eGatewayType.GatewayLTE_VZW:
            case (int)Belvador.eGatewayType.GatewayLTE_TMO:
                SaveLTEGatewayConfiguration(gateway, configurationPage, configDataStartPos);
                break;
            // Both EGW 4G variants go to SaveEGW4GatewayConfiguration with the same start
            // position.
            case (int)Belvador.eGatewayType.Gateway_EGW_4G:
            case (int)Belvador.eGatewayType.Gateway_EGW_4G_IP67:
                SaveEGW4GatewayConfiguration(gateway, configurationPage, configDataStartPos);
                break;
        }

        // Both flags are reset for every gateway type, including types no case matches. They are
        // cleared last, so an exception partway through decoding leaves them set.
        gateway.IsDirty = false;
        gateway.RequestConfigPage = false;
    }
  }
 }
