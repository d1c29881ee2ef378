/*
 * Holds one fixed 64-byte packet, either built from fields or copied from received bytes. Its
 * header and message fields are read at offsets from MNPIdx, which the packet type in byte 0
 * selects. MSP_TX_SHandler turns outgoing commands into log text. MSP_RX_SHandler checks the
 * length and CRC of received packets, turns them into log text, and raises their acknowledgements
 * and sensor data as events. A set-time acknowledgement stores GlobalAPN.SID, which isMDFMessage
 * later compares against and SDM processing reports as gateway ID, so that acknowledgement must be
 * handled before those can match.
 */
using System;

namespace Belvador
{
    /// <summary>
    /// Packet layout: msp[0] holds the type and msp[1] the length. From MNPIdx come the CRC, the
    /// inner length byte, a 4-byte ID, a 2-byte ND, the message type at +8 and its arguments from
    /// +9.
    /// </summary>
    public class MSP
    {
        /// <summary>
        /// Message type codes, stored at msp[MNPIdx + 8]; in an acknowledgement the acknowledged
        /// type follows at MNPIdx + 9.
        /// </summary>
        public const byte MTYPE_ACK = 0;
        public const byte MTYPE_ERROR = 255;
        public const byte MTYPE_RDATA = 0x01;
        public const byte MTYPE_WDATA = 0x02;
        public const byte MTYPE_SCFG = 0x08;
        public const byte MTYPE_STIME = 0x10;
        public const byte MTYPE_SMODE = 0x11;
        public const byte MTYPE_WMSG = 0x12;
        public const byte MTYPE_MDF = 0x27;
        public const byte MTYPE_STN = 0x29;
        public const byte MTYPE_ACTL = 0x33;
        public const byte MTYPE_WCODE = 0x45;
        public const byte MTYPE_SOM = 0x50;
        public const byte MTYPE_SDM = 0x51;        

        /// <summary>
        /// Packet type codes held in msp[0]; only these two are accepted, and they place the CRC
        /// byte at index 2 and 4 respectively.
        /// </summary>
        public const byte MSPTYPE_MNP = 0xA1;
        public const byte MSPTYPE_RFMNP = 0xA5;

        /// <summary>
        /// Index of the CRC byte; every other field is read at a fixed distance from it, so
        /// SetMNPIdx must set it before any accessor runs. The parameterless constructor leaves it
        /// 0.
        /// </summary>
        private int MNPIdx;
        /// <summary>
        /// The whole packet; its size is fixed at 64, so every offset used below must stay under
        /// 64.
        /// </summary>
        public byte[] msp = new byte[64];

        public static byte[] CryptSTKey = new byte[16];
        public static byte[] CryptGLKey = new byte[16];
        public static byte[] CryptCLKey = new byte[16];

        public MSP()
        {
        }

        /// <summary>
        /// Copies exactly the first 64 bytes, so an indata shorter than 64 makes Array.Copy throw
        /// and bytes past 64 are dropped; an unknown type byte then throws from SetMNPIdx.
        /// </summary>
        public MSP(byte[] indata)
        {
            Array.Copy(indata, msp, msp.Length);
            SetMNPIdx();
        }

        /// <summary>
        /// msp[1] counts mnppart plus 8 header bytes, and the inner length byte holds
        /// mnppart.Length - 1. For an MNP packet with a 3-byte mnppart, msp[1] is 11 and msp[3] is
        /// 2; SID goes to 4..7, NDesc to 8..9 and mnppart to 10..12, and the CRC over 3..12 lands
        /// in msp[2]. Only the low 4 bytes of SID are kept.
        /// </summary>
        public MSP(byte Type, long SID, UInt16 NDesc, byte[] mnppart)
        {
            msp[0] = Type;
            msp[1] = (byte)(mnppart.Length + 8);
            // Must follow the type assignment, since SetMNPIdx reads msp[0].
            SetMNPIdx();

            msp[MNPIdx + 1] = (byte)(mnppart.Length - 1);

            Array.Copy(BitConverter.GetBytes(SID), 0, msp, MNPIdx + 2, 4);
            Array.Copy(BitConverter.GetBytes(NDesc), 0, msp, MNPIdx + 6, 2);
            Array.Copy(mnppart, 0, msp, MNPIdx + 8, mnppart.Length);

            // The CRC is written last because it covers every byte set above.
            msp[MNPIdx] = MSP_ReturnCRC();
        }

        /// <summary>
        /// Throws for any type byte other than the two packet types, which makes both data
        /// constructors throw as well.
        /// </summary>
        private void SetMNPIdx(){
            if (msp[0] == MSPTYPE_MNP) MNPIdx = 2;
            else if (msp[0] == MSPTYPE_RFMNP) MNPIdx = 4;
            else throw new Exception("MSP Type Not Supported");
        }

        /// <summary>
        /// True only for an acknowledgement whose acknowledged type is set-time.
        /// </summary>
        public bool isSpecialSetTimeResponse()
        {
            if (msp[MNPIdx + 8] == MTYPE_ACK)
            {
                if (msp[MNPIdx + 9] == MTYPE_STIME)
                {
                    return true;
                }
            }
            return false;
        }

        public bool isSpuriousMessage()
        {
            return ((msp[MNPIdx + 8] == MTYPE_SDM) || (msp[MNPIdx + 8] == MTYPE_SOM));
        }

        /// <summary>
        /// Requires that the packet ID equal GlobalAPN.SID, which in this class is assigned only by
        /// the set-time acknowledgement in MSP_RX_SHandler, and that the type byte be MDF. An MDF
        /// whose MDFmsgID is 17 is excluded.
        /// </summary>
        public bool isMDFMessage()
        {
            if (msgID == GlobalAPN.SID && msp[MNPIdx + 8] == MTYPE_MDF)
            {
                if (MDFmsgID == 17)
                    return false;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Decides whether this received packet answers cmd. Any error-type packet counts as an
        /// answer, and so does an acknowledgement whose byte at MNPIdx + 10 is error. Otherwise the
        /// acknowledged type must equal cmd.msp[10]. For read, write, config, ACTL and write-code
        /// commands, the byte after it must also equal cmd.msp[11]. Indices 10 and 11 are cmd's
        /// type and first argument when cmd has MNPIdx 2.
        /// </summary>
        public bool isAck2Command(MSP cmd)
        {
            if (msp[MNPIdx + 8] == MTYPE_ERROR)
                return true;
            if(msp[MNPIdx + 8] != MTYPE_ACK)
                return false;
            if (msp[MNPIdx + 10] == MTYPE_ERROR)
                return true;
            if (msp[MNPIdx + 9] != cmd.msp[10])
                return false;
            // The set-time, mode and waiting-message types, and every other matched type, need
            // only the type match.
            switch (msp[MNPIdx + 9])
            {
                case MTYPE_RDATA:
                case MTYPE_WDATA:
                case MTYPE_SCFG:
                case MTYPE_ACTL:
                case MTYPE_WCODE:
                    if (msp[MNPIdx + 10] != cmd.msp[11] )
                        return false;
                    else return true;
                case MTYPE_STIME:
                case MTYPE_SMODE:
                case MTYPE_WMSG:
                    return true;
                default:
                    return true;
            }
        }

        /// <summary>
        /// Returns a time-stamped TX line for a command packet, with arguments read from MNPIdx +
        /// 9. For any type not listed it returns an empty string, which drops the prefix too.
        /// </summary>
        public String MSP_TX_SHandler()
        {
            string msgstatus = StartNaming(true);
            switch (msp[MNPIdx + 8])
            {
                case MTYPE_RDATA:
                    msgstatus += "Request Read (Sector-" + msp[MNPIdx + 9].ToString() + ")";
                    break;
                case MTYPE_WDATA:
                    msgstatus += "Request Write (Sector-" + msp[MNPIdx + 9].ToString() + ")";
                    break;
                case MTYPE_SCFG:
                    msgstatus += "Secure Transfer ";
                    if (msp[MNPIdx + 9] == 0x00)
                        msgstatus += "(Link Provisioning)";
                    else if (msp[MNPIdx + 9] == 0x01)
                        msgstatus += "(Device Provisioning)";
                    else
                        msgstatus += "(Gloabal Provisioning)";
                    break;
                case MTYPE_STIME:
                    // The time shown is the local clock at logging time, not a value from the
                    // packet. The packet contributes only the 16-bit code at MNPIdx + 10 and the
                    // AM/PM flag at MNPIdx + 9, where 1 gives PM.
                    msgstatus += "Set APN time to - " + DateTime.Now.ToString("T") + 
                        " (code " + BitConverter.ToUInt16(msp, MNPIdx + 10).ToString();
                    msgstatus += msp[MNPIdx + 9] == 0x01 ? "PM)" : "AM)";
                    break;
                case MTYPE_SMODE:
                    if (msp[MNPIdx + 9] == 0x00)
                        msgstatus += "APN Mode --> IDLE";
                    else if (msp[MNPIdx + 9] == 0x01)
                        msgstatus += "APN Mode --> ACTIVE";
                    else
                        msgstatus += "APN Mode --> TEST";
                    break;
                case MTYPE_WMSG:
                    // Flag 1 at MNPIdx + 9 means a message is waiting; the 32-bit ID it is for
                    // sits at MNPIdx + 10.
                    if (msp[MNPIdx + 9] == 0x01)
                        msgstatus += "Sending Waiting Message for " + BitConverter.ToUInt32(msp, MNPIdx + 10).ToString();
                    else
                        msgstatus += "Sending No Waiting Message for " + BitConverter.ToUInt32(msp, MNPIdx + 10).ToString();
                    break;
                case MTYPE_ACTL:
                    // MNPIdx + 9 selects the target (0 sensor, 1 test mode, 2 aware mode) and
                    // MNPIdx + 10 the action. For the sensor a zero byte means activate, while for
                    // the two modes a zero byte means deactivate.
                    if (msp[MNPIdx + 9] == 0x00)
                    {
                        if (msp[MNPIdx + 10] == 0x00)
                            msgstatus += "Activate";
                        else
                            msgstatus += "Deactivate";
                        msgstatus += " Sensor";
                    }
                    else if (msp[MNPIdx + 9] == 0x01)
                    {
                        if (msp[MNPIdx + 10] == 0x00)
                            msgstatus += "Deactivate";
                        else
                            msgstatus += "Activate";
                        msgstatus += " Test Mode";
                    }
                    else if (msp[MNPIdx + 9] == 0x02)
                    {
                        if (msp[MNPIdx + 10] == 0x00)
                            msgstatus += "Deactivate";
                        else
                            msgstatus += "Activate";
                        msgstatus += " Aware Mode";
                    }
                    else
                        msgstatus += "Unknown ACTL Command";
                    break;
                default:
                    msgstatus = String.Empty;
                    break;
            }

            return msgstatus;
        }

      /// <summary>
      /// Checks and describes a received packet and raises the matching event. Returns empty when
      /// the declared length would run past the buffer, when the CRC byte does not match, or for an
      /// acknowledgement of an unlisted type.
      /// </summary>
      public String MSP_RX_SHandler()
      {
        // This bound keeps MSP_ReturnCRC's last index, msp[1] + MNPIdx - 1, within 0..63. For
        // example, an RFMNP packet with msp[1] 61 gives 65 and is rejected.
        if (msp[1] + MNPIdx > msp.Length)
          return String.Empty;
        if (msp[MNPIdx] != MSP_ReturnCRC())
          return String.Empty;
        String msgstatus = StartNaming(false);
        // msp[2] is turned into a signed value by subtracting 256 when it is above 128, so 200
        // becomes -56 while 128 stays 128.
        Int32 RX_LQI = Convert.ToInt32(msp[2]);
        if (RX_LQI > 128)
          RX_LQI -= 256;
        switch (msp[MNPIdx + 8])
        {
          case MTYPE_ACK:
            switch (msp[MNPIdx + 9])
            {
              case MTYPE_RDATA:
                {
                  msgstatus += "Read Sector- " + msp[MNPIdx + 10].ToString() + ": ";
                  // Sectors 0 to 3 are printed as 32 ASCII characters; any other sector is printed
                  // as 32 hex bytes from MNPIdx + 11.
                  if ((msp[MNPIdx + 10] == 0x00) || (msp[MNPIdx + 10] == 0x01) || (msp[MNPIdx + 10] == 0x02) || (msp[MNPIdx + 10] == 0x03))
                    msgstatus += System.Text.Encoding.ASCII.GetString(msp, MNPIdx + 11, 32);
                  else
                    msgstatus += MSP_HexPrint(MNPIdx + 11, MNPIdx + 11 + 32);
                  // Sector 10 also updates GlobalAPN.CID from its data bytes 4 to 7, which sit at
                  // MNPIdx + 15.
                  if (msp[MNPIdx + 10] == 10)
                    GlobalAPN.CID = BitConverter.ToUInt32(msp, MNPIdx + 15);

                  // Handler failures are caught, appended to the line and logged, so the text is
                  // still returned; the same pattern repeats in the other cases.
                  try
                  {
                    Int64 tmpID = Convert.ToInt64(msgID);
                    int sec = Convert.ToInt32(msp[MNPIdx + 10]);
                    byte[] dataArray = new byte[32];
                    // The handler receives its own copy of the 32 sector bytes rather than msp
                    // itself.
                    Array.Copy(msp, MNPIdx + 11, dataArray, 0, 32);
                    OnReadDataAck(tmpID, sec, dataArray);
                  }
                  catch (Exception e)
                  {
                    msgstatus += String.Format("\r\nError Reporting Sector Read - SID:{0} Sector:{1}", msgID, msp[MNPIdx + 10].ToString());
                    RendaDex.WriteExceptionToLog(this, e);
                  }
                  break;
                }
              case MTYPE_WDATA:
                {
                  msgstatus += "Written Sector- " + msp[MNPIdx + 10].ToString() + ": ";
                  try
                  {
                    Int64 tmpID = Convert.ToInt64(msgID);
                    int sec = Convert.ToInt32(msp[MNPIdx + 10]);
                    OnWriteDataAck(tmpID, sec);
                  }
                  catch (Exception e)
                  {
                    msgstatus += String.Format("\r\nError Reporting Sector Written - SID:{0} Sector:{1}", msgID, msp[MNPIdx + 10].ToString());
                    RendaDex.WriteExceptionToLog(this, e);
                  }
                  break;
                }
              case MTYPE_SCFG:
                {
                  msgstatus += "Secure Transfer Ack ";
                  if (msp[MNPIdx + 10] == 0x00)
                    msgstatus += "(Link Provisioning)";
                  else if (msp[MNPIdx + 10] == 0x01)
                    msgstatus += "(Device Provisioning)";
                  else
                    msgstatus += "(Gloabal Provisioning)";
                  break;
                }
              case MTYPE_STIME:
                {
                  // The packet ID field is stored as GlobalAPN.SID before the event fires.
                  // isMDFMessage later compares against this value, and SDM processing reports it
                  // as gateway ID.
                  GlobalAPN.SID = BitConverter.ToUInt32(msp, MNPIdx + 2);
                  msgstatus += "APN Time Set";
                  try
                  {
                    OnTimeSetAck(GlobalAPN.SID);
                  }
                  catch (Exception e)
                  {
                    msgstatus += String.Format("\r\nError Reporting Time Set - SID:{0}", msgID);
                    RendaDex.WriteExceptionToLog(this, e);
                  }
                  break;
                }
              case MTYPE_SMODE:
                {
                  // Mode values 0xFD and up are reported as failures, but the raw byte is passed
                  // to OnModeSetAck either way.
                  if (msp[MNPIdx + 10] >= 0xFD)
                    msgstatus += "APN Mode Request Failed! (" + msp[MNPIdx + 10].ToString() + ")";
                  else
                    msgstatus += "APN Mode Changed";
                  try
                  {
                    int num = Convert.ToInt32(msp[MNPIdx + 10]);
                    OnModeSetAck(num);
                  }
                  catch (Exception e)
                  {
                    msgstatus += String.Format("\r\nError Reporting Mode Set - Mode:{0}", msp[MNPIdx + 10]);
                    RendaDex.WriteExceptionToLog(this, e);
                  }
                  break;
                }
              case MTYPE_WMSG:
                {
                  msgstatus += String.Format("Waiting Message {0}SUCCESSFULLY enqueued.", msp[MNPIdx + 10] == 0 ? "FAILED to be " : "has been ");
                  break;
                }
              case MTYPE_ACTL:
                {
                  // Here the result flag is at MNPIdx + 11, with zero meaning success; the event
                  // fires only on success and always with action 0.
                  msgstatus += String.Format("ACTL change {0}", msp[MNPIdx + 11] == 0 ? "successful" : "failed!");

                  try
                  {
                    Int64 tmpID = Convert.ToInt64(msgID);
                    if (msp[MNPIdx + 11] == 0)
                    {
                      OnACTLAck(tmpID, 0);
                    }
                  }
                  catch (Exception e)
                  {
                    msgstatus += String.Format("\r\nError Reporting Sector Read - SID:{0} Sector:{1}", msgID, msp[MNPIdx + 10].ToString());
                    RendaDex.WriteExceptionToLog(this, e);
                  }
                  break;
                }
              case MTYPE_WCODE:
                {
                  msgstatus += "Write Code Sector: " + msp[MNPIdx + 10].ToString();
                  break;
                }
              // An acknowledgement of an unknown type returns at once, skipping the RFMNP suffix
              // below.
              default:
                msgstatus = String.Empty;
                return msgstatus;
            }
            break;
          case MTYPE_STN:
            // The hex value appended is the type byte itself, so it always reads 29.
            msgstatus += "Spurious Traffic Notification Was Received" + msp[MNPIdx + 8].ToString("X2");
            break;
          case MTYPE_SOM:
            {
              // Fields follow the type byte: a 16-bit counter at +9, a 32-bit CCID at +11, power
              // at +15 and state at +16. Bit 0 of state flags test mode and bit 1 aware mode.
              msgstatus += "Orphan Message- CNTR: " + BitConverter.ToUInt16(msp, MNPIdx + 9).ToString();
              msgstatus += ", CCID: " + BitConverter.ToUInt32(msp, MNPIdx + 11).ToString();
              msgstatus += ", PWR: " + msp[MNPIdx + 15].ToString();
              msgstatus += ", STATE: " + msp[MNPIdx + 16].ToString();
              if ((msp[MNPIdx + 16] & 0x01) == 0x01)
                msgstatus += " Test Mode Active";
              if ((msp[MNPIdx + 16] & 0x02) == 0x02)
                msgstatus += " Aware Mode Active";
              break;

            }
          case MTYPE_SDM:
            {
              // This is the same ID field that msgID reads.
              long tmpMsgID = BitConverter.ToUInt32(msp, MNPIdx + 2);
              int VBATT = Convert.ToInt32(msp[MNPIdx + 11]);
              int RSSI = Convert.ToInt32(msp[MNPIdx + 12]);
              // Same signed conversion as RX_LQI.
              if (RSSI > 128)
                RSSI -= 256;
              int STS = Convert.ToInt32(msp[MNPIdx + 14]);
              int PIN = Convert.ToInt32(BitConverter.ToUInt16(msp, MNPIdx + 6));
              DateTime a = DateTime.UtcNow;

              // The payload starts at MNPIdx + 15 and its length is msp[1] - 17; for example,
              // msp[1] 25 gives 8 bytes. A negative length, or one that would run past byte 63,
              // returns empty instead of throwing.
              int dataLength = (Convert.ToInt32(msp[1])) - 17;
              if (dataLength < 0 || MNPIdx + 15 + dataLength > msp.Length)
                return String.Empty;
              byte[] data = new byte[dataLength];
              Array.Copy(msp, MNPIdx + 15, data, 0, data.Length);

              msgstatus += "SDM- CNTR: " + BitConverter.ToUInt16(msp, MNPIdx + 9).ToString();
              msgstatus += ", PWR: " + VBATT.ToString();
              // The text labels RX_LQI as RSSI, while the RSSI byte from the packet goes only to
              // the event, as rssiOutbound.
              msgstatus += ", RSSI: " + RX_LQI.ToString();
              msgstatus += ", STS: " + STS.ToString();
              msgstatus += ", Data: " + BitConverter.ToString(data).Replace("-", String.Empty);

              try
              {
                // Voltage is passed as the raw byte value, inbound strength as RX_LQI and
                // GlobalAPN.SID as the gateway ID. The timestamp is UTC, taken before the payload
                // was parsed.
                OnProcessData(tmpMsgID, (double)VBATT, RX_LQI, RSSI, STS, GlobalAPN.SID, data, a);
              }
              catch (Exception e)
              {
                // On a handler failure the whole 64-byte packet is logged as hex.
                msgstatus = "ERROR processing SDM: " + msgstatus;
                RendaDex.WriteInfoToLog(this, "ERROR SDM: " + MSP_HexPrint(0, msp.Length));
                RendaDex.WriteExceptionToLog(this, e);
              }
              break;
            }
          case MTYPE_MDF:
            // MDFmsgID reads the four bytes after the type byte.
            msgstatus += "Message Delivery Failure for " + MDFmsgID.ToString();
            break;
          default:
            msgstatus += "Unknown Message Type" + msp[MNPIdx + 8].ToString("X");
            break;
        }
        // Only RFMNP packets get the RX_LQI suffix; in that layout msp[2] sits before the CRC
        // byte, while in MNP it is the CRC itself.
        if (msp[0] == MSPTYPE_RFMNP)
        {
          msgstatus += " (" + RX_LQI.ToString() + ")";
        }
        return msgstatus;
      }

        public event EventHandler<DataMessageEventArgs> ProcessData;
        public event EventHandler<WriteConfigEventArgs> WriteDataAck;
        public event EventHandler<ReadConfigEventArgs> ReadDataAck;
        public event EventHandler<SensorIDEventArgs> TimeSetAck;
        public event EventHandler<ModeSetEventArgs> ModeSetAck;
        public event EventHandler<ActionCtrlEventArgs> ACTLAck;

        /// <summary>
        /// Each On method raises its event only when a handler is attached. This one passes 0 and
        /// null as the last two DataMessageEventArgs arguments.
        /// </summary>
        protected virtual void OnProcessData(long sensorID, double voltage, int rssiInbound, int rssiOutbound, int state, long gatewayID, byte[] data, DateTime messageDate)
        {
            if (ProcessData != null)
                ProcessData(this, new DataMessageEventArgs(sensorID, voltage, rssiInbound, rssiOutbound, state, gatewayID, data, messageDate, 0u, null));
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

        protected virtual void OnTimeSetAck(long sensorID)
        {
            if (TimeSetAck != null)
                TimeSetAck(this, new SensorIDEventArgs(sensorID));
        }

        protected virtual void OnModeSetAck(int mode)
        {
            if (ModeSetAck != null)
                ModeSetAck(this, new ModeSetEventArgs(mode));
        }

        /// <summary>
        /// The acknowledgement is always reported as successful, with an empty byte array.
        /// </summary>
        protected virtual void OnACTLAck(long sensorID, int actionCommand)
        {
            if (ACTLAck != null)
                ACTLAck(this, new ActionCtrlEventArgs(sensorID, actionCommand, true, new byte[0]));
        }

        /// <summary>
        /// The ID field at MNPIdx + 2..+5, read by BitConverter in the machine's byte order, the
        /// same order the constructor wrote it in.
        /// </summary>
        public UInt32 msgID
        {
            get
            {
                return BitConverter.ToUInt32(msp, MNPIdx + 2);
            }
        }

        /// <summary>
        /// Reads the four bytes after the type byte; these give the failed message ID only in MDF
        /// packets.
        /// </summary>
        public UInt32 MDFmsgID
        {
            get
            {
                return BitConverter.ToUInt32(msp, MNPIdx + 9);
            }
        }

        /// <summary>
        /// Two bytes at MNPIdx + 6, which the field constructor writes from NDesc.
        /// </summary>
        public UInt16 msgND
        {
            get
            {
                return BitConverter.ToUInt16(msp, MNPIdx + 6);
            }
        }

        /// <summary>
        /// Builds the common log prefix: local time to milliseconds, TX or RX, then msgID and
        /// msgND, each in brackets.
        /// </summary>
        private String StartNaming(bool isTX)
        {
            String MethodName = DateTime.Now.ToString("MM/dd/yyyy HH:mm:ss.fff: ");
            if (isTX == true)
                MethodName += "TX[";
            else
                MethodName += "RX[";
            MethodName += msgID.ToString() + "] ";
            MethodName += "[" + msgND.ToString() + "]: ";

            return MethodName;
        }

        /// <summary>
        /// Folds bytes MNPIdx + 1 through MNPIdx + msp[1] - 1 into CRC8, starting from 0. That span
        /// runs from the inner length byte to the end of the payload. msp[1] is not bounded here,
        /// so received data needs the length check that MSP_RX_SHandler makes first.
        /// </summary>
        public byte MSP_ReturnCRC()
        {
            byte CRC = 0;

            for (int i = MNPIdx + 1; i <= msp[1] + MNPIdx - 1; i++)
                CRC = CRC8.AddStep2CRC(CRC, msp[i]);

            return CRC;
        }

        /// <summary>
        /// Formats msp[idx] up to but not including msp[end], after a single "0x". Each byte
        /// becomes two uppercase hex digits and a space, so bytes 0x0A and 0xFF give "0x0A FF ".
        /// end must not exceed 64.
        /// </summary>
        private String MSP_HexPrint(int idx, int end)
        {
            String str = "0x";
            while (idx < end)
            {
                str = str + (msp[idx] / 16).ToString("X1") + (msp[idx] % 16).ToString("X1") + " ";
                idx++;
            }
            return str;
        }

        /// <summary>
        /// Expands two seed bytes into 16 by chaining CRC8 steps. The first two bytes come from the
        /// seeds and each later byte from the two before it, so the same seeds always give the same
        /// array.
        /// </summary>
        public static byte[] GenerateAESIV(byte help1, byte help2)
        {
            byte[] help = new byte[16];
            help[0] = CRC8.AddStep2CRC(help1, help2);
            help[1] = CRC8.AddStep2CRC(help2, help[0]);
            for (int i = 2; i < 16; i++)
                help[i] = CRC8.AddStep2CRC(help[i - 2], help[i - 1]);
            return help;
        }
    }
}
