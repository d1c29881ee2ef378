/*
 * Builds, checks and decodes byte frames for a sensor network link, writes one log line per frame
 * and raises .NET events for received frames. A frame is a delimiter byte, a length byte, an
 * options byte, a command byte with its data, and a CRC8 byte over options through data. To send,
 * callers build a frame from command and data bytes, using the constructor or frameFormate, and
 * log it with TX_SHandler. To receive, callers wrap the received bytes, set APNID, MessageDate and
 * ProtocolVersion, then call RX_SHandler, which returns the log text and raises the matching
 * event. Decoding reads fields at fixed offsets from CommandIndex and may write the shared
 * GlobalAPN.CID.
 */
using System;
using System.Text;

namespace Belvador
{
    /// <summary>
    /// Wraps one frame. Every getter reads straight from frame, so a change to frame's bytes after
    /// construction changes every decoded value except DM_NodeDesc, which is cached on first read.
    /// </summary>
    public class MSAPI
    {
        #region Constants
        /// <summary>
        /// Every frame built here starts with this byte; the constructor that takes a ready frame
        /// does not check it.
        /// </summary>
        public const byte START_FRAME_DELIMINATOR = 0xC5;
        public const byte OPTIONS_NONE = 0x00;
        /// <summary>
        /// Option bits are OR-ed into the options byte at frame[2]. With the encryption bit set,
        /// CommandIndex moves from 3 to 10 and DataLength subtracts 10 instead of 2, and both
        /// building paths throw rather than build such a frame.
        /// </summary>
        public const byte OPTIONS_ENCRYPTION = 0x01;
        public const byte OPTIONS_URGENT = 0x02;
        public const byte OPTIONS_SENSORWAITING = 0x04;

        /// <summary>
        /// RX_SHandler tests the four power bits from quiet to full, so when several are set only
        /// the first match is reported.
        /// </summary>
        public const byte OPTIONS_QUIET_POWER = 0x10;
        public const byte OPTIONS_LOW_POWER = 0x20;
        public const byte OPTIONS_MED_POWER = 0x40;
        public const byte OPTIONS_FULL_POWER = 0x80;

        public const byte CMD_FORM_NETWORK_REQUEST = 0x20;
        public const byte CMD_UPDATE_NETWORK_STATE = 0x21;
        public const byte CMD_REGISTER_SENSOR_REQUEST = 0x22;
        public const byte CMD_NETWORK_STATUS_MESSAGE = 0x23;
        public const byte CMD_MESSAGE_QUEUED_NOTIFY = 0x24;
        public const byte CMD_SENSOR_STATUS_INTICATOR = 0x25;
        public const byte CMD_REGISTERED_SENSOR_REQUEST = 0x26;
        public const byte CMD_REGISTERED_SENSOR_RESPONSE = 0x27;

        /// <summary>
        /// Requests and responses here pair up as request code and request code plus one;
        /// isAck2Command matches three of these pairs.
        /// </summary>
        public const byte CMD_READ_DATASECTOR_REQUEST = 0x70;
        public const byte CMD_READ_DATASECTOR_RESPONSE = 0x71;
        public const byte CMD_WRITE_DATASECTOR_REQUEST = 0x72;
        public const byte CMD_WRITE_DATASECTOR_RESPONSE = 0x73;
        public const byte CMD_APPCMD_REQUEST = 0x74;
        public const byte CMD_APPCMD_RESPONSE = 0x75;

        public const byte CMD_PARENT_MSG = 0x52;
        public const byte CMD_SENSOR_STATUS_MSG = 0x53;
        public const byte CMD_DATA_MESSAGE = 0x55;
        public const byte CMD_DATA_MESSAGE_DL = 0x56;
        public const byte CMD_DATA_MESSAGE_ADL = 0x57;

        public const byte CMD_SENSORFIRMWAREUPDATE_REQUEST = 0xD4;
        public const byte CMD_SENSORFIRMWAREUPDATE_RESPONSE = 0xD5;
        public const byte CMD_BOOTLOADER_REQUEST = 0xD6;
        public const byte CMD_BOOTLOADER_RESPONSE = 0xD7;
        public const byte CMD_BOOTLOADER_TRANSFERSTATUS = 0xDA;

        public const byte CMD_BSNFIRMWAREUPDATE_REQUEST = 0xF4;
        public const byte CMD_BSNFIRMWAREUPDATE_RESPONSE = 0xF5;
        public const byte CMD_SPURIOUS_MESSAGE = 0x91;
        #endregion

        #region Fields
        /// <summary>
        /// Holds the whole frame: delimiter at 0, length byte at 1, options at 2, command and data
        /// after that, and the CRC at index Length + 2.
        /// </summary>
        public byte[] frame;
        /// <summary>
        /// Defaults to the UTC time at which the object was created; DM_MessageDate returns it for
        /// plain data messages, which carry no timestamp of their own.
        /// </summary>
        private DateTime _MessageDate = DateTime.UtcNow;
        /// <summary>
        /// long.MinValue marks the value as not set. Nothing in this class assigns it, and
        /// RX_SHandler passes it unchanged to ProcessData as the gateway ID, so callers set APNID
        /// before decoding.
        /// </summary>
        private long _APNID = long.MinValue;
        /// <summary>
        /// int.MinValue marks the value as not set, which makes ProtocolVersion fall back to
        /// GlobalAPN.ProtocolVersion.
        /// </summary>
        private int _ProtocolVersion = int.MinValue;
        /// <summary>
        /// UInt16.MaxValue marks the DM_NodeDesc cache as not yet parsed.
        /// </summary>
        private int _DM_NodeDesc = UInt16.MaxValue;
        #endregion

        #region Constructors
        /// <summary>
        /// Accepts an already framed array, such as received bytes. The checks require at least 5
        /// bytes and require index Length + 2, the CRC slot, to exist; for example, a length byte
        /// of 7 needs at least 10 bytes. The delimiter and CRC are not checked here; compare
        /// CalcFrameCRC with FrameCRC for that. The bytes are copied into a new array, so later
        /// changes to the caller's buffer do not reach this message.
        /// </summary>
        public MSAPI(byte[] formatted_frame)
        {
            if (formatted_frame == null) { throw new Exception(); }
            if (formatted_frame.Length < 5) { throw new Exception(); }
            if (formatted_frame.Length < formatted_frame[1] + 3) { throw new Exception(); }
            frame = new byte[formatted_frame.Length];
            Array.Copy(formatted_frame, frame, frame.Length);
        }
        /// <summary>
        /// Builds a frame from the command byte followed by its data. The total size is
        /// cmdNdata.Length + 4: delimiter, length, options, command and data, then CRC. The length
        /// byte counts options plus cmdNdata, so it fits one byte only while cmdNdata has at most
        /// 254 bytes. Example: 6 bytes of cmdNdata give a 10-byte frame with a length byte of 7 and
        /// the CRC at index 9.
        /// </summary>
        public MSAPI(byte[] cmdNdata, byte options)
        {
            if (cmdNdata == null) { throw new Exception(); }                                // Make sure there's a packet.
            if (cmdNdata.Length == 0) { throw new Exception(); }                            // Make sure there's a command.
            if ((options & OPTIONS_ENCRYPTION) == OPTIONS_NONE)
            {
                frame = new byte[cmdNdata.Length + 4];
                frame[0] = START_FRAME_DELIMINATOR;
                frame[1] = (Byte)(cmdNdata.Length + 1);
                frame[2] = options;
                Array.Copy(cmdNdata, 0, frame, 3, cmdNdata.Length);
                // FrameCRC writes to frame[Length + 2] and CalcFrameCRC reads frame[1], so the
                // length byte must already be in place before this call.
                FrameCRC = CalcFrameCRC();                                                  // Add CRC to the end.
            }
            else
            {
                throw new Exception();                                                      // Encoding must be handled by Host.
            }
        }
        /// <summary>
        /// Static counterpart of the building constructor for callers that need only the raw bytes.
        /// It uses the same layout, the same checks and the same CRC range, and creates no MSAPI
        /// object.
        /// </summary>
        public static byte[] frameFormate(byte[] cmdNdata, byte options)
        {
            if (cmdNdata == null) { throw new Exception(); }                                // Make sure there's a packet.
            if (cmdNdata.Length == 0) { throw new Exception(); }                            // Make sure there's a command.
            if ((options & OPTIONS_ENCRYPTION) == OPTIONS_NONE)
            {
                byte[] frame_t = new byte[cmdNdata.Length + 4];
                frame_t[0] = START_FRAME_DELIMINATOR;
                frame_t[1] = (Byte)(cmdNdata.Length + 1);
                frame_t[2] = options;
                Array.Copy(cmdNdata, 0, frame_t, 3, cmdNdata.Length);
                byte crc = 0;
                // Covers indices 2 through length + 1, which are the options byte plus command and
                // data. This leaves out the delimiter, the length byte and the CRC slot, the same
                // range CalcFrameCRC uses.
                for (int i = 2; i < frame_t[1] + 2; i++)
                {
                    crc = CRC8.AddStep2CRC(crc, frame_t[i]);                                // Calculate the frame's CRC.
                }
                frame_t[frame_t.Length - 1] = crc;                                                // Add CRC to the end.
                return frame_t;
            }
            else
            {
                throw new Exception();                                                      // Encoding must be handled by Host.
            }
        }
        #endregion

        #region Properties
        public DateTime MessageDate
        {
            get { return _MessageDate; }
            set { _MessageDate = value; }
        }
        public long APNID
        {
            get { return _APNID; }
            set { _APNID = value; }
        }
        /// <summary>
        /// Returns this message's own version if one was set, otherwise the shared GlobalAPN value.
        /// RX_SHandler uses it to choose between 32-byte and 16-byte sector data in read responses.
        /// </summary>
        public int ProtocolVersion
        {
            get
            {
                if (_ProtocolVersion == int.MinValue)
                    return GlobalAPN.ProtocolVersion;
                else
                    return _ProtocolVersion;
            }
            set { _ProtocolVersion = value; }
        }
        /// <summary>
        /// Setting Length moves where FrameCRC, CalcFrameCRC and DataLength look, but it does not
        /// resize frame.
        /// </summary>
        public Byte Length
        {
            get { return frame[1]; }
            set { frame[1] = value; }
        }
        /// <summary>
        /// Counts the bytes after the command byte: Length minus the options and command bytes (2),
        /// or minus 10 for encrypted frames, floored at 0. Example: Length 7 on a plain frame gives
        /// 5, a 4-byte device ID plus one more byte. TX_SHandler, RX_SHandler and DM_RawData derive
        /// their payload sizes from this value.
        /// </summary>
        public Byte DataLength
        {
            get
            {
                int l = Length;
                l -= ((Options & OPTIONS_ENCRYPTION) == OPTIONS_NONE) ? 2 : 10;
                if (l < 0) l = 0;
                return (byte)l;
            }
        }
        public byte Options
        {
            get { return frame[2]; }
        }
        public bool IsSensorWaiting
        {
            get { return (Options & OPTIONS_SENSORWAITING) != 0X00; }
        }
        /// <summary>
        /// Gives the position of the command byte: 3 for plain frames, after the delimiter, length
        /// and options bytes, or 10 when the encryption bit is set. Every field offset in this
        /// class is counted from it.
        /// </summary>
        public int CommandIndex
        {
            get { return ((Options & OPTIONS_ENCRYPTION) == OPTIONS_NONE) ? 3 : 10; }
        }
        public byte Command
        {
            get { return frame[CommandIndex]; }
        }
        /// <summary>
        /// Index Length + 2 is the byte just after the last byte counted by the length field.
        /// </summary>
        public byte FrameCRC
        {
            get { return frame[Length + 2]; }
            set { frame[Length + 2] = value; }
        }
        #endregion

        #region Public Methods

        #region Message Helpers
        /// <summary>
        /// Folds each byte from options through the last data byte into CRC8.AddStep2CRC, starting
        /// from 0. Compare the result with FrameCRC to check a received frame.
        /// </summary>
        public byte CalcFrameCRC()
        {
            byte l_crc = 0;
            for (int i = 2; i < frame[1] + 2; i++)
                l_crc = CRC8.AddStep2CRC(l_crc, frame[i]);
            return l_crc;
        }
        /// <summary>
        /// Returns true for the network-level commands 0x20, 0x21, 0x22, 0x23, 0x24 and 0x26, and
        /// ExtractCMDAddress returns 0 for these. 0x25, the sensor status indicator, is not in the
        /// list.
        /// </summary>
        public bool isAPNCommand()
        {
            switch (Command)
            {
                case CMD_UPDATE_NETWORK_STATE:
                    return true;
                case CMD_NETWORK_STATUS_MESSAGE:
                    return true;
                case CMD_FORM_NETWORK_REQUEST:
                    return true;
                case CMD_REGISTER_SENSOR_REQUEST:
                    return true;
                case CMD_MESSAGE_QUEUED_NOTIFY:
                    return true;
                case CMD_REGISTERED_SENSOR_REQUEST:
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Call it on a received response with the sent request as cmdmsg. It returns true only for
        /// the read, write and application command pairs. Only the command bytes are compared, not
        /// device IDs, so the caller must match devices itself. Bootloader and firmware responses
        /// always give false. cmdmsg is dereferenced only in the three matching cases.
        /// </summary>
        public bool isAck2Command(MSAPI cmdmsg)
        {
            switch (Command)
            {
                case CMD_READ_DATASECTOR_RESPONSE:
                    if (cmdmsg.Command == CMD_READ_DATASECTOR_REQUEST) return true;
                    break;
                case CMD_WRITE_DATASECTOR_RESPONSE:
                    if (cmdmsg.Command == CMD_WRITE_DATASECTOR_REQUEST) return true;
                    break;
                case CMD_APPCMD_RESPONSE:
                    if (cmdmsg.Command == CMD_APPCMD_REQUEST) return true;
                    break;
            }
            return false;
        }
        /// <summary>
        /// Tests status code 0x02 at CommandIndex + 7 of a sensor status indication; RX_SHandler
        /// logs that code as the device having handled a queued message notification.
        /// </summary>
        public bool isQueuedNotificationResponse()
        {
            if ((Command == CMD_SENSOR_STATUS_INTICATOR)
                && (frame[CommandIndex + 7] == 0x02)) return true; else return false;
        }
        /// <summary>
        /// Reads the same status byte as isQueuedNotificationResponse; RX_SHandler logs 0x04 as
        /// message not delivered.
        /// </summary>
        public bool isUndelivered()
        {
            if ((Command == CMD_SENSOR_STATUS_INTICATOR) && ((frame[CommandIndex + 7] == 0x04))) return true; else return false;
        }
        /// <summary>
        /// Reads the 4 bytes after the command in the host byte order that BitConverter uses. It
        /// returns 0 for network-level commands, so a result of 0 cannot be told apart from a
        /// device ID of 0.
        /// </summary>
        public UInt32 ExtractCMDAddress()
        {
            if (isAPNCommand()) return 0;
            else return BitConverter.ToUInt32(frame, CommandIndex + 1);
        }
        #endregion

        #region frame Specific
        /// <summary>
        /// Stamps the local clock time at the moment of formatting, not MessageDate, so a log line
        /// shows when the frame was decoded.
        /// </summary>
        private string StartNaming(bool isTX)
        {
            string s = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff: ");
            if (isTX)
                s += "TX: ";
            else
                s += "RX: ";
            return s;
        }
        /// <summary>
        /// Unknown values still return a quoted label, so callers never receive an empty string.
        /// </summary>
        public string NetworkStateDecode(int State)
        {
            string s = string.Empty;
            switch (State)
            {
                case 0x00:
                    s += "\"RESET/IDLE\"";
                    break;
                case 0x01:
                    s += "\"ACTIVE/RESUME\"";
                    break;
                case 0x02:
                    s += "\"FACTORY/FULLFILLMENT\"";
                    break;
                default:
                    s += "\"!!!UNKNOWN STATE!!!\"";
                    break;
            }
            return s;
        }
        /// <summary>
        /// Formats the bytes from idx up to but not including end, each as two hex digits and a
        /// space, after one "0x" prefix. Example: bytes 0x1A and 0x05 give "0x1A 05 ". If idx is
        /// not below end, the result is just "0x"; an end past the frame throws
        /// IndexOutOfRangeException.
        /// </summary>
        public String HexPrint(int idx, int end)
        {
            String s = "0x";
            while (idx < end)
            {
                s += (frame[idx] / 16).ToString("X1") + (frame[idx] % 16).ToString("X1") + " ";
                idx++;
            }
            return s;
        }
        /// <summary>
        /// Returns a log line for an outgoing frame by decoding fields at fixed offsets from
        /// CommandIndex. It raises no events and changes no state. A command it does not list
        /// returns an empty string, with the timestamp prefix discarded too, so callers can skip
        /// logging.
        /// </summary>
        public string TX_SHandler()
        {
            string s = StartNaming(true);
            switch (Command)
            {
                case CMD_UPDATE_NETWORK_STATE:
                    s += "Set Network State to " + NetworkStateDecode(frame[CommandIndex + 1]);
                    break;
                case CMD_FORM_NETWORK_REQUEST:
                    s += "Form Network Request: ChanMask: 0x" + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString("X8");
                    s += " Requested Network ID: ";
                    // A requested network ID of 0 is shown as Random.
                    if (frame[CommandIndex + 5] == 0x00) s += "Random"; else s += frame[CommandIndex + 5].ToString();
                    break;
                case CMD_REGISTER_SENSOR_REQUEST:
                    s += "Add Device to Network: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    break;
                case CMD_MESSAGE_QUEUED_NOTIFY:
                    // A flag of 1 after the 4-byte device ID means a message is waiting for that
                    // device.
                    if (frame[CommandIndex + 5] == 0x01)
                        s += "Sending Waiting Message for " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    else
                        s += "Sending No Waiting Message for " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    break;
                case CMD_REGISTERED_SENSOR_REQUEST:
                    s += "Sending RSL Request to Index " + frame[CommandIndex + 1].ToString();
                    break;
                case CMD_READ_DATASECTOR_REQUEST:
                    s += "Request Read (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Sector: " + frame[CommandIndex + 5].ToString() + ")";
                    break;
                case CMD_WRITE_DATASECTOR_REQUEST:
                    s += "Request Write (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Sector: " + frame[CommandIndex + 5].ToString() + ")";
                    break;
                case CMD_APPCMD_REQUEST:
                    s += "Application Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Type: " + frame[CommandIndex + 5].ToString() + ")";
                    // For this command, DataLength counts the 4-byte device ID and the type byte,
                    // so only bytes past those 5 are extra data. Example: Length 9 gives
                    // DataLength 7, which prints 2 bytes from CommandIndex + 6.
                    if (DataLength > 5) s += " Data: " + HexPrint(CommandIndex + 6, CommandIndex + 6 + (DataLength - 5));
                    break;
                case CMD_SENSORFIRMWAREUPDATE_REQUEST:
                    // Both firmware requests share one layout: device ID at +1, firmware ID at +5,
                    // size at +9 and a flag byte at +13.
                    s += "Sensor Firmware upgrage Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    s += " FirmwareSize: " + BitConverter.ToUInt32(frame, CommandIndex + 9).ToString();
                    s += " Flag: " + frame[CommandIndex + 13].ToString() + ")";
                    break;
                case CMD_BSNFIRMWAREUPDATE_REQUEST:
                    s += "Gateway BSN Firmware upgrage Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    s += " FirmwareSize: " + BitConverter.ToUInt32(frame, CommandIndex + 9).ToString();
                    s += " Flag: " + frame[CommandIndex + 13].ToString() + ")";
                    break;
                case CMD_BOOTLOADER_REQUEST:
                    s += "Bootloader Command Request (Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Command: " + frame[CommandIndex + 5].ToString();
                    s += " Sector: " + BitConverter.ToUInt16(frame, CommandIndex + 6).ToString() + ")";
                    break;
                default:
                    s = string.Empty;
                    break;
            }
            return s;
        }
        /// <summary>
        /// Decodes a received frame into a log line and, as a side effect, raises the matching
        /// event with the decoded values; set APNID, MessageDate and ProtocolVersion before calling
        /// it. An exception thrown inside one of the try blocks, including one from an event
        /// handler, is passed to RendaDex.WriteExceptionToLog and noted in the returned text
        /// instead of being rethrown. Unknown commands give an empty string.
        /// </summary>
        public string RX_SHandler()
        {
            string s = StartNaming(false);
            switch (Command)
            {
                case CMD_NETWORK_STATUS_MESSAGE:
                    // The status is the low four bits of the byte at CommandIndex + 10: 1 means no
                    // network was found, 0 means success and any other value is an error code.
                    if ((frame[CommandIndex + 10] & 0x0F) == 0x01)
                    {
                        // This assigns rather than appends, so the line carries no timestamp
                        // prefix. In this case only NoNetworkFound is raised, not NetworkStatus.
                        s = "Network Status: No network found, forming new network";
                        OnNoNetworkFound();
                    }
                    else
                    {
                        s += "Network Status: ";
                        if ((frame[CommandIndex + 10] & 0x0F) == 0x00)
                        {
                            s += "APN: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                            s += ", NetCNT: " + BitConverter.ToUInt16(frame, CommandIndex + 5).ToString();
                            s += ", Channel: " + frame[CommandIndex + 7].ToString();
                            s += ", NetID: " + frame[CommandIndex + 8].ToString();
                            s += ", MODE: " + NetworkStateDecode(frame[CommandIndex + 9]);
                        }
                        else
                        {
                            s += "ERROR [" + (frame[CommandIndex + 10] & 0x0F).ToString() + "]";
                        }
                        try
                        {
                            // Raised for success and error alike, with the full status byte
                            // including its high bits, so handlers must mask it themselves.
                            OnNetworkStatus(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 5)), Convert.ToInt32(frame[CommandIndex + 7]), Convert.ToInt32(frame[CommandIndex + 8]), Convert.ToInt32(frame[CommandIndex + 9]), Convert.ToInt32(frame[CommandIndex + 10]));
                        }
                        catch (Exception e)
                        {
                            s += string.Format("\r\nError Reporting Network Status - SID:{0} Status:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 10].ToString());
                            RendaDex.WriteExceptionToLog(this, e);
                        }
                    }
                    break;
                case CMD_SENSOR_STATUS_INTICATOR:
                    s += "Status Indication: ";
                    s += "Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    // Codes 0 to 4 get text; any other code adds no text here but is still passed
                    // to OnSensorStatus.
                    if (frame[CommandIndex + 7] == 0x00) s += " has joined network";
                    else if (frame[CommandIndex + 7] == 0x01) s += " has failed to join network";
                    else if (frame[CommandIndex + 7] == 0x02) s += " has handled queued message notification";
                    else if (frame[CommandIndex + 7] == 0x03) s += " address not found in network";
                    else if (frame[CommandIndex + 7] == 0x04) s += " message not delivered";
                    try
                    {
                        // The 2-byte value at CommandIndex + 5 is passed as the sensor type, and
                        // the status code is passed unchanged.
                        OnSensorStatus(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), BitConverter.ToUInt16(frame,CommandIndex+5), Convert.ToInt32(frame[CommandIndex + 7]));
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Sensor Status - SID:{0} Status:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 7].ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_REGISTERED_SENSOR_RESPONSE:
                    // The response carries an index byte followed by four 4-byte device IDs; no
                    // event is raised for it.
                    s += "RSL Response Index[" + frame[CommandIndex + 1].ToString() + "]: ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 2).ToString() + ", ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 6).ToString() + ", ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 10).ToString() + ", ";
                    s += BitConverter.ToUInt32(frame, CommandIndex + 14).ToString() + ", ";
                    break;
                case CMD_READ_DATASECTOR_RESPONSE:
                    s += "Read: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += ", Sector: " + frame[CommandIndex + 5].ToString();
                    s += ", Status: ";
                    // A status byte of 0 means success. On failure no data is logged and no event
                    // is raised.
                    if (frame[CommandIndex + 6] != 0x00) s += "Failed!";
                    else
                    {
                        // Protocol versions below 2 return 32 data bytes starting at CommandIndex
                        // + 7, and later versions return 16. The configuration sector also sets
                        // the shared GlobalAPN.CID from data offset 4, which is frame[14] to
                        // frame[17] when CommandIndex is 3.
                        if (ProtocolVersion < 2)
                        {
                            s += "Success, Data: ";
                            // Sectors 0 through 3 are printed as ASCII text, and all other sectors
                            // as hex.
                            if ((frame[CommandIndex + 5] == 0x00) ||
                                (frame[CommandIndex + 5] == 0x01) ||
                                (frame[CommandIndex + 5] == 0x02) ||
                                (frame[CommandIndex + 5] == 0x03)) s += Encoding.ASCII.GetString(frame, CommandIndex + 7, 32);
                            else s += HexPrint(CommandIndex + 7, CommandIndex + 7 + 32);
                            // Sector 10 is Gateway Config. - Grab the CID here.
                            if (frame[CommandIndex + 5] == 0x0A) GlobalAPN.CID = BitConverter.ToUInt32(frame, (CommandIndex + 7) + 4);
                        }
                        else
                        {
                            s += "Success, Data: ";
                            if ((frame[CommandIndex + 5] == 0x00) ||
                                (frame[CommandIndex + 5] == 0x01) ||
                                (frame[CommandIndex + 5] == 0x02) ||
                                (frame[CommandIndex + 5] == 0x03)) s += Encoding.ASCII.GetString(frame, CommandIndex + 7, 16);
                            else s += HexPrint(CommandIndex + 7, CommandIndex + 7 + 16);
                            // Sector 20 is Gateway Config. - Grab the CID here.
                            if (frame[CommandIndex + 5] == 0x14) GlobalAPN.CID = BitConverter.ToUInt32(frame, (CommandIndex + 7) + 4);
                        }
                    }
                    try
                    {
                        if (ProtocolVersion < 2)
                        {
                            // The handler receives a fresh buffer copied from the frame, so it can
                            // keep the buffer without sharing frame's bytes. The frame must hold
                            // all 32 (or 16) data bytes, or the copy throws and the error is
                            // logged.
                            byte[] data = new byte[32];
                            if (frame[CommandIndex + 6] == 0x00)
                            {
                                Array.Copy(frame, CommandIndex + 7, data, 0, data.Length);
                                OnReadDataAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]), data);
                            }
                        }
                        else
                        {
                            byte[] data = new byte[16];
                            if (frame[CommandIndex + 6] == 0x00)
                            {
                                Array.Copy(frame, CommandIndex + 7, data, 0, data.Length);
                                OnReadDataAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]), data);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Sector Read - SID:{0} Sector:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 5].ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_WRITE_DATASECTOR_RESPONSE:
                    s += "Write: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Sector: " + frame[CommandIndex + 5].ToString();
                    if (frame[CommandIndex + 6] == 0x00)
                        s += " Status: Success";
                    else
                        s += " Status: Failed (" + frame[CommandIndex + 6].ToString() + ")";
                    try
                    {
                        // Only a successful write raises WriteDataAck; a failed write is only
                        // logged.
                        if (frame[CommandIndex + 6] == 0x00)
                        {
                            OnWriteDataAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5]));
                        }
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Sector Written - SID:{0} Sector:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), frame[CommandIndex + 5].ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_APPCMD_RESPONSE:
                    s += "AppCommand: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Command: " + frame[CommandIndex + 5].ToString();
                    if (frame[CommandIndex + 6] == 0x00)
                        s += " Status: Success ";
                    else
                        s += " Status: Failed (" + frame[CommandIndex + 6].ToString() + ") ";
                    // Here DataLength covers the device ID, command and status bytes (6 in all),
                    // so the rest is payload. Example: Length 10 gives DataLength 8 and 2 payload
                    // bytes at CommandIndex + 7.
                    if (DataLength > 6)
                        s += "Data: " + HexPrint(CommandIndex + 7, CommandIndex + 7 + (DataLength - 6));
                    // Floored at 0, so a response without payload gives an empty array instead of
                    // a negative size.
                    byte[] pld = new byte[Math.Max(0, DataLength - 6)];
                    Array.Copy(frame, CommandIndex + 7, pld, 0, pld.Length);
                    try
                    {
                        // Raised for both success and failure. isSuccess reflects a status byte of
                        // 0, and the payload is passed either way.
                        OnACTLAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt32(frame[CommandIndex + 5].ToString()), (frame[CommandIndex + 6] == 0x00 ? true : false), pld);
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Action/Control Command - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_SENSORFIRMWAREUPDATE_RESPONSE:
                    s += "sensor firmware update command: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    // The firmware length here is 2 bytes, while the size field in the request is
                    // 4 bytes.
                    s += " FW-LEN: " + BitConverter.ToUInt16(frame, CommandIndex + 9).ToString();
                    try
                    {
                        OnSensorFirmwareUpdateAck(BitConverter.ToUInt32(frame, CommandIndex + 1), BitConverter.ToUInt32(frame, CommandIndex + 5), BitConverter.ToUInt16(frame, CommandIndex + 9));
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting sensor firmware update Command - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_BSNFIRMWAREUPDATE_RESPONSE:
                    s += "gateway BSN Firmware update command: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " FirmwareID: " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    s += " FW-LEN: " + BitConverter.ToUInt16(frame, CommandIndex + 9).ToString();
                    try
                    {
                        OnBSNFirmwareUpdatedAck(BitConverter.ToUInt32(frame, CommandIndex + 1), BitConverter.ToUInt32(frame, CommandIndex + 5), BitConverter.ToUInt16(frame, CommandIndex + 9));
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting BSN firmware update Command - GID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_BOOTLOADER_RESPONSE:
                    s += "BLCommand: Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    s += " Command: " + frame[CommandIndex + 5].ToString();
                    s += " Sector: " + BitConverter.ToUInt16(frame, CommandIndex + 6).ToString();
                    // The status byte follows the 2-byte sector, at CommandIndex + 8; 0 means
                    // success.
                    if (frame[CommandIndex + 8] == 0x00)
                        s += " Status: Success ";
                    else
                        s += " Status: Failed (" + frame[CommandIndex + 8].ToString() + ") ";
                    try
                    {
                        OnBootloaderAck(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), frame[CommandIndex + 5], BitConverter.ToUInt16(frame, CommandIndex + 6), frame[CommandIndex + 8]);
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Bootloader Command - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_BOOTLOADER_TRANSFERSTATUS:
                     s += "sensor firmware transfer status : Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    // The status byte sits at CommandIndex + 12. The event receives the raw byte,
                    // so codes above 2 also reach handlers.
                    switch (frame[CommandIndex + 12])
                    {
                        case 0x00:
                             s += " Status: Transfer Success" ;
                            break;
                        case 0x01:
                             s += " Status: Transfer Failed" ;
                            break;
                        case 0x02:
                             s += " Status: CRC Error" ;
                            break;
                        default:
                             s += " Status: Unknown" ;
                            break;
                    }
                    try
                    {
                        OnSensorFirmwareTransferStatus(BitConverter.ToUInt32(frame, CommandIndex + 1),frame[CommandIndex + 12]);
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting sensor firmware transfer status - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_PARENT_MSG:
                    s = s + "Parent-Link: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString() + " --> " + BitConverter.ToUInt32(frame, CommandIndex + 5).ToString();
                    try
                    {
                        byte[] payload = null;
                        // The payload size comes from the array length, not the length byte. The
                        // 13 fixed bytes are the 3 header bytes, the command byte, two 4-byte IDs
                        // and the CRC. Example: a 16-byte frame gives 3 payload bytes, frame[12]
                        // to frame[14], and leaves out the CRC at 15. This relies on the array
                        // ending at the CRC and on CommandIndex being 3. A frame of 13 bytes or
                        // fewer gives a null payload.
                        if (frame.Length > 13)
                        {
                            payload = new byte[frame.Length - 13];
                            Array.Copy(frame, CommandIndex + 9, payload, 0, payload.Length);
                        }
                        OnParentMsg(Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 1)), Convert.ToInt64(BitConverter.ToUInt32(frame, CommandIndex + 5)), payload);
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Parent Message - SID:{0} PID:{1}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString(), BitConverter.ToUInt32(frame, CommandIndex + 5).ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_SENSOR_STATUS_MSG:
                    s += "sensor status : Device: " + BitConverter.ToUInt32(frame, CommandIndex + 1).ToString();
                    // The reset status byte sits at CommandIndex + 22; 0x0F is treated as a
                    // completed firmware transfer.
                    switch (frame[CommandIndex + 22])
                    {
                        case 0x0F:
                            s += " ResetStatus: Firmware Transfer Success";
                            try
                            {
                                // Reported with status 0, the same code
                                // CMD_BOOTLOADER_TRANSFERSTATUS uses for success, so handlers see
                                // a single success value for both messages.
                                OnSensorFirmwareTransferStatus(BitConverter.ToUInt32(frame, CommandIndex + 1),0x00);
                            }
                            catch (Exception e)
                            {
                                s += string.Format("\r\nError Reporting sensor reset status - SID:{0}", BitConverter.ToUInt32(frame, CommandIndex + 1).ToString());
                                RendaDex.WriteExceptionToLog(this, e);
                            }
                            break;
                        default:
                            s += " ResetStatus: " + frame[CommandIndex + 22].ToString("X2");
                            break;
                    }
                    break;
                case CMD_DATA_MESSAGE:
                case CMD_DATA_MESSAGE_DL:
                case CMD_DATA_MESSAGE_ADL:
                    // GetMessageString appends to s, so the timestamp prefix is kept.
                    s = GetMessageString(s);
                    if ((Options & OPTIONS_QUIET_POWER) != 0)
                        s += " Quiet";
                    else if ((Options & OPTIONS_LOW_POWER) != 0)
                        s += " Low";
                    else if ((Options & OPTIONS_MED_POWER) != 0)
                        s += " Medium";
                    else if ((Options & OPTIONS_FULL_POWER) != 0)
                        s += " High";
                    try
                    {
                        // Inbound RSSI is passed as signalStrength and outbound RSSI as
                        // linkQuality, and APNID is passed as the gateway ID.
                        OnProcessData(DM_SensorID, DM_Voltage, DM_RssiInbound, DM_RssiOutbound, DM_State, APNID, DM_RawData, DM_MessageDate, DM_AuthCred, DM_AuthMsg);
                    }
                    catch (Exception e)
                    {
                        s += string.Format("\r\nError Reporting Data Message - SID:{0}", DM_SensorID.ToString());
                        RendaDex.WriteExceptionToLog(this, e);
                    }
                    break;
                case CMD_SPURIOUS_MESSAGE:
                    // Valid or InValid depends only on the sensor-waiting option bit.
                    s += "Spurious Message Detected!: " + (IsSensorWaiting ? "Valid" : "InValid");
                    break;
                default:
                    s = string.Empty;
                    break;
            }
            return s;
        }
        #endregion

        #region Data Message
        /// <summary>
        /// All three data message variants carry the 4-byte sensor ID right after the command; any
        /// other command gives 0.
        /// </summary>
        public long DM_SensorID
        {
            get { if ((Command == CMD_DATA_MESSAGE) || (Command == CMD_DATA_MESSAGE_DL) || (Command == CMD_DATA_MESSAGE_ADL)) return BitConverter.ToUInt32(frame, CommandIndex + 1); else return 0; }
        }
        /// <summary>
        /// The inbound RSSI byte sits at +5, +9 or +13 because the DL variant adds a 4-byte
        /// timestamp and the ADL variant adds that plus a 4-byte credential. Values above 128
        /// become negative: 196 gives -60. A value of 128 stays 128, which GetMessageString uses to
        /// show the outbound value instead.
        /// </summary>
        public int DM_RssiInbound
        {
            get
            {
                int RSSI = 0;
                if (Command == CMD_DATA_MESSAGE) RSSI = Convert.ToInt32(frame[CommandIndex + 5]);
                else if (Command == CMD_DATA_MESSAGE_DL) RSSI = Convert.ToInt32(frame[CommandIndex + 9]);
                else if (Command == CMD_DATA_MESSAGE_ADL) RSSI = Convert.ToInt32(frame[CommandIndex + 13]);
                if (RSSI > 128) RSSI -= 256;//Convert to Signed
                return RSSI;
            }
        }
        /// <summary>
        /// ADL frames have a single RSSI byte, so for them outbound equals inbound. The second
        /// signed conversion leaves an already converted value unchanged, because that value is at
        /// most 128.
        /// </summary>
        public int DM_RssiOutbound
        {
            get
            {
                int RSSI = 0;
                if (Command == CMD_DATA_MESSAGE) RSSI = Convert.ToInt32(frame[CommandIndex + 6]);
                else if (Command == CMD_DATA_MESSAGE_DL) RSSI = Convert.ToInt32(frame[CommandIndex + 10]);
                else if (Command == CMD_DATA_MESSAGE_ADL) RSSI = DM_RssiInbound;
                if (RSSI > 128) RSSI -= 256;//Convert to Signed
                return RSSI;
            }
        }
        /// <summary>
        /// A raw byte of 0 means no reading and gives 0.0. Otherwise volts = (raw + 150) / 100, so
        /// 150 gives 3.0 V and 255 gives 4.05 V, for a range of 1.51 V to 4.05 V.
        /// </summary>
        public double DM_Voltage
        {
            get
            {
                int voltage = 0;
                if (Command == CMD_DATA_MESSAGE) voltage = frame[CommandIndex + 7];
                else if (Command == CMD_DATA_MESSAGE_DL) voltage = frame[CommandIndex + 11];
                else if (Command == CMD_DATA_MESSAGE_ADL) voltage = frame[CommandIndex + 14];
                if (voltage == 0) return 0.0;
                else return Convert.ToDouble(voltage + 150) / 100.0;
            }
        }
        /// <summary>
        /// Parsed once and cached in _DM_NodeDesc. For a non-data command the sentinel 65535 stays
        /// in place, is returned, and is checked again on every read. The setter overrides the
        /// parsed value, and setting it to 65535 makes the next read parse again.
        /// </summary>
        public int DM_NodeDesc
        {
            get
            {
                if (_DM_NodeDesc == UInt16.MaxValue)
                {
                    if (Command == CMD_DATA_MESSAGE) _DM_NodeDesc = Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 8));
                    else if (Command == CMD_DATA_MESSAGE_DL) _DM_NodeDesc = Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 12));
                    else if (Command == CMD_DATA_MESSAGE_ADL) _DM_NodeDesc = Convert.ToInt32(BitConverter.ToUInt16(frame, CommandIndex + 15));
                }
                return _DM_NodeDesc;
            }
            set { _DM_NodeDesc = value; }
        }
        /// <summary>
        /// In each variant the state byte comes just after the 2-byte node descriptor; other
        /// commands give 0.
        /// </summary>
        public int DM_State
        {
            get
            {
                if (Command == CMD_DATA_MESSAGE) return Convert.ToInt32(frame[CommandIndex + 10]);
                else if (Command == CMD_DATA_MESSAGE_DL) return Convert.ToInt32(frame[CommandIndex + 14]);
                else if (Command == CMD_DATA_MESSAGE_ADL) return Convert.ToInt32(frame[CommandIndex + 17]);
                return 0;
            }
        }
        /// <summary>
        /// Plain data messages use MessageDate. DL and ADL frames carry a 4-byte count of seconds
        /// from the fixed epoch below, so 86400 gives one day past that epoch, with an unspecified
        /// DateTime kind. Other commands give DateTime.MinValue.
        /// </summary>
        public DateTime DM_MessageDate
        {
            get
            {
                if (Command == CMD_DATA_MESSAGE)
                    return MessageDate;
                else if ((Command == CMD_DATA_MESSAGE_DL) || (Command == CMD_DATA_MESSAGE_ADL))
                    return new DateTime(2010, 1, 1, 0, 0, 0).AddSeconds(Convert.ToDouble(BitConverter.ToUInt32(frame, CommandIndex + 5)));
                return DateTime.MinValue;
            }
        }
        /// <summary>
        /// Returns the payload after the state byte. Its size is DataLength minus the fixed fields
        /// (10, 14 or 17), floored at 0. Example: a plain data message with Length 16 has
        /// DataLength 14 and 4 raw bytes from CommandIndex + 11. Each read allocates a new copy,
        /// and non-data commands give null.
        /// </summary>
        public byte[] DM_RawData
        {
            get
            {
                byte[] data = null;
                if (Command == CMD_DATA_MESSAGE)
                {
                    data = new byte[Math.Max(0, DataLength - 10)];
                    Array.Copy(frame, CommandIndex + 11, data, 0, data.Length);
                }
                else if (Command == CMD_DATA_MESSAGE_DL)
                {
                    data = new byte[Math.Max(0, DataLength - 14)];
                    Array.Copy(frame, CommandIndex + 15, data, 0, data.Length);
                }
                else if (Command == CMD_DATA_MESSAGE_ADL)
                {
                    data = new byte[Math.Max(0, DataLength - 17)];
                    Array.Copy(frame, CommandIndex + 18, data, 0, data.Length);
                }
                return data;
            }
        }
        /// <summary>
        /// In ADL frames the 4-byte credential follows the timestamp; other commands give 0.
        /// </summary>
        public UInt32 DM_AuthCred
        {
            get
            {
                if (Command == CMD_DATA_MESSAGE_ADL)
                {
                    return BitConverter.ToUInt32(frame, CommandIndex + 9);
                }
                return 0;
            }
        }
        /// <summary>
        /// Builds a byte block for ADL frames: sensor ID, timestamp, node descriptor, voltage byte
        /// and state byte, then the raw data. The credential and RSSI bytes are left out. Example:
        /// 4 raw bytes give a 16-byte array. Non-ADL commands give null.
        /// </summary>
        public byte[] DM_AuthMsg
        {
            get
            {
                if (Command == CMD_DATA_MESSAGE_ADL)
                {
                    int payloadSize = 12;
                    payloadSize += DM_RawData.Length;
                    byte[] payload = new byte[payloadSize];
                    
                    Array.Copy(frame, (CommandIndex + 1), payload, 0, 4);
                    Array.Copy(frame, (CommandIndex + 5), payload, 4, 4);
                    // The 2-byte node descriptor goes to positions 8 and 9 ahead of the voltage
                    // byte, although in the frame the voltage byte comes first.
                    Array.Copy(frame, (CommandIndex + 15), payload, 8, 2);
                    payload[10] = frame[CommandIndex + 14];
                    payload[11] = frame[CommandIndex + 17];
                    Array.Copy(DM_RawData, 0, payload, 12, DM_RawData.Length);

                    return payload;
                }
                else
                {

                    return null;
                }
            }
        }
        /// <summary>
        /// Appends a one-line data summary to s, which callers pass in as the prefix. When inbound
        /// RSSI reads 128, the outbound value is shown instead.
        /// </summary>
        public string GetMessageString(string s)
        {
            s += "Sensor Data: Device: " + DM_SensorID.ToString();
            s += ", SensorType: " + DM_NodeDesc.ToString();
            s += ", RSSI: " + ((DM_RssiInbound == 128) ? DM_RssiOutbound.ToString() : DM_RssiInbound.ToString());
            s += "dBm, Volts: " + DM_Voltage.ToString();
            s += "V, STS: 0x" + DM_State.ToString("X2");
            // Node type 34 decodes the first six raw bytes as three signed 16-bit values: tenths
            // of a degree Celsius, ppm and ppm-TWA. For example, a raw 235 shows as 23.5° C. With
            // fewer than six raw bytes, BitConverter throws.
            if (DM_NodeDesc == 34) s += string.Format(", Data: {0:#0.#° C}, {1} ppm, {2} ppm-TWA", (double)BitConverter.ToInt16(DM_RawData, 0) / 10.0, BitConverter.ToInt16(DM_RawData, 2), BitConverter.ToInt16(DM_RawData, 4));
            else s += ", Data: " + BitConverter.ToString(DM_RawData).Replace("-", String.Empty);
            // Only DL frames add the download time; ADL frames show their credential instead.
            if (Command == CMD_DATA_MESSAGE_DL) s += ", DLTIME: " + DM_MessageDate.ToString("MM/dd/yyyy HH:mm:ss");
            if (Command == CMD_DATA_MESSAGE_ADL) s += ", AuthCred: " + DM_AuthCred.ToString();
            return s;
        }
        #endregion

        #endregion

        #region Events

        /// <summary>
        /// RX_SHandler raises these events through the On methods below. Each On method checks for
        /// subscribers and builds a new args object for every raise.
        /// </summary>
        public event EventHandler<DataMessageEventArgs> ProcessData;
        public event EventHandler<ParentMessageEventArgs> ParentMsg;
        public event EventHandler<WriteConfigEventArgs> WriteDataAck;
        public event EventHandler<ReadConfigEventArgs> ReadDataAck;
        public event EventHandler<ActionCtrlEventArgs> ACTLAck;
        public event EventHandler<BootloaderEventArgs> BLoaderAck;
        public event EventHandler<SensorStatusEventArgs> SensorStatus;
        public event EventHandler<NetworkStatusEventArgs> NetworkStatus;
        public event EventHandler<SensorFirmwareUpdateEventArgs> fwLoaderAck;
        public event EventHandler<BSNFirmwareUpdateEventArgs> bsnFwLoaderAck;
        public event EventHandler<SensorFirmwareTransferStatusEventArgs> fwTransferStatus;
        public event EventHandler<EventArgs> NoNetworkFound;

        /// <summary>
        /// Declared protected virtual, so a subclass can override it to change or suppress the
        /// raise.
        /// </summary>
        protected virtual void OnProcessData(long sensorID, double voltage, int signalStrength, int linkQuality, int state, long gatewayID, byte[] data, DateTime messageDate, UInt32 authCred, byte[] authMessage)
        {
            if (ProcessData != null)
                ProcessData(this, new DataMessageEventArgs(sensorID, voltage, signalStrength, linkQuality, state, gatewayID, data, messageDate, authCred, authMessage));
        }
        protected virtual void OnParentMsg(long sensorID, long parentID, byte[] payload)
        {
            if (ParentMsg != null)
                ParentMsg(this, new ParentMessageEventArgs(sensorID, parentID, payload));
        }
        protected virtual void OnWriteDataAck(long sensorID, int configSection)
        {
            if (WriteDataAck != null)
                WriteDataAck(this, new WriteConfigEventArgs(sensorID, configSection));
        }
        protected virtual void OnReadDataAck(long sensorID, int configSection, byte[] data)
        {
            if (ReadDataAck != null)
                ReadDataAck(this, new ReadConfigEventArgs(sensorID, configSection, data));
        }
        protected virtual void OnACTLAck(long sensorID, int actionCommand, bool isSuccess, byte[] data)
        {
            if (ACTLAck != null)
                ACTLAck(this, new ActionCtrlEventArgs(sensorID, actionCommand, isSuccess, data));
        }
        /// <summary>
        /// The caller passes the bootloader command as a byte, which is widened to UInt16 here.
        /// </summary>
        protected virtual void OnBootloaderAck(long sid, UInt16 cmd, UInt16 sector, int status)
        {
            if (BLoaderAck != null)
                BLoaderAck(this, new BootloaderEventArgs(sid, cmd, sector, status));
        }
        protected virtual void OnSensorFirmwareUpdateAck(long sid, long fwID, int fwLen)
        {
            if (fwLoaderAck != null)
                fwLoaderAck(this, new SensorFirmwareUpdateEventArgs(sid, fwID, fwLen));
        }
        protected virtual void OnBSNFirmwareUpdatedAck(long gid, long fwID, int fwLen)
        {
            if (bsnFwLoaderAck != null)
                bsnFwLoaderAck(this, new BSNFirmwareUpdateEventArgs(gid, fwID, fwLen));
        }
        protected virtual void OnSensorFirmwareTransferStatus(long sid, int status)
        {
            if (fwTransferStatus != null)
                fwTransferStatus(this, new SensorFirmwareTransferStatusEventArgs(sid, status));
        }
        protected virtual void OnSensorStatus(long sensorID, UInt16 sensorType,  int status)
        {
            if (SensorStatus != null)
                SensorStatus(this, new SensorStatusEventArgs(sensorID, sensorType, status));
        }
        protected virtual void OnNetworkStatus(long apsid, int devcount, int chan, int nid, int mode, int status)
        {
            if (NetworkStatus != null)
                NetworkStatus(this, new NetworkStatusEventArgs(apsid, devcount, chan, nid, mode, status));
        }
        /// <summary>
        /// Raised only from the no-network branch of the network status decode.
        /// </summary>
        protected virtual void OnNoNetworkFound()
        {
            if (NoNetworkFound != null)
                NoNetworkFound(this, new EventArgs());
        }

        #endregion
    }
}
