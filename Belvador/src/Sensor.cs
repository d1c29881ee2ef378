/*
 * Persists a sensor's record and builds the byte messages sent down to it. ConfigPage packs the
 * configuration fields into 16-byte pages, WriteSector wraps a page with the write-sector command,
 * the sensor ID and the sector number, and GeneralConfig, ProfileConfig and RFConfig1 expose the
 * result. ReadProfileConfig asks the sensor for a sector, and LoadConfigPage unpacks a returned
 * sector in the same layout. Queued action control frames live in ActionControlCommands and are
 * stored through ActionControlCommandData as one length-prefixed byte string. Most values go
 * through Convert, which throws OverflowException when a value does not fit its field; the
 * thresholds and calibrations use unchecked casts instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A sensor: its identity, network, firmware, queued commands and the configuration fields
    /// (BaseApplication.ISensor) its configuration pages are built from; the application profiles
    /// edit those fields through their SensorEdit methods.
    /// </summary>
    [DBClass("Sensor")]
    public partial class Sensor : BaseDBObject, BaseApplication.ISensor
    {
        [DBProp("SensorID", IsPrimaryKey = true)]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = long.MinValue;

        [DBProp("SensorTypeID")]
        public long SensorTypeID
        {
            get { return _SensorTypeID; }
            set { _SensorTypeID = value; }
        }
        private long _SensorTypeID = 0;

        [DBProp("ApplicationID")]
        public long ApplicationID
        {
            get { return _ApplicationID; }
            set { _ApplicationID = value; }
        }
        private long _ApplicationID = 0;

        [DBProp("CSNetID")]
        public long CSNetID
        {
            get { return _CSNetID; }
            set { _CSNetID = value; }
        }
        private long _CSNetID = 0;

        [DBProp("AccountID")]
        public long AccountID
        {
            get { return _AccountID; }
            set { _AccountID = value; }
        }
        private long _AccountID = 0;

        [DBProp("SensorFirmwareID")]
        public long SensorFirmwareID
        {
            get { return _SensorFirmwareID; }
            set { _SensorFirmwareID = value; }
        }
        private long _SensorFirmwareID = 0;

        [DBProp("FirmwareVersion", MaxLength = 50)]
        public string FirmwareVersion
        {
            get { return _FirmwareVersion; }
            set { _FirmwareVersion = value; }
        }
        private string _FirmwareVersion = string.Empty;

        [DBProp("GenerationType", MaxLength = 50)]
        public string GenerationType
        {
            get { return _GenerationType; }
            set { _GenerationType = value; }
        }
        private string _GenerationType = string.Empty;

        [DBProp("LastCommunicationDate")]
        public DateTime LastCommunicationDate
        {
            get { return _LastCommunicationDate; }
            set { _LastCommunicationDate = value; }
        }
        private DateTime _LastCommunicationDate = DateTime.MinValue;

        [DBProp("SensorPrint")]
        public byte[] SensorPrint
        {
            get { return _SensorPrint; }
            set { _SensorPrint = value; }
        }
        private byte[] _SensorPrint = null;

        [DBProp("IsWiFiSensor")]
        public bool IsWiFiSensor
        {
            get { return _IsWiFiSensor; }
            set { _IsWiFiSensor = value; }
        }
        private bool _IsWiFiSensor = false;

        [DBProp("IsNewToNetwork")]
        public bool IsNewToNetwork
        {
            get { return _IsNewToNetwork; }
            set { _IsNewToNetwork = value; }
        }
        private bool _IsNewToNetwork = false;

        [DBProp("ForceToBootloader")]
        public bool ForceToBootloader
        {
            get { return _ForceToBootloader; }
            set { _ForceToBootloader = value; }
        }
        private bool _ForceToBootloader = false;

        [DBProp("SendFirmwareUpdate")]
        public bool SendFirmwareUpdate
        {
            get { return _SendFirmwareUpdate; }
            set { _SendFirmwareUpdate = value; }
        }
        private bool _SendFirmwareUpdate = false;

        [DBProp("SensorPrintDirty")]
        public bool SensorPrintDirty
        {
            get { return _SensorPrintDirty; }
            set { _SensorPrintDirty = value; }
        }
        private bool _SensorPrintDirty = false;

        /// <summary>
        /// Sent as the 4-byte sensorhood ID by SensorhoodConfig(); a negative value makes
        /// Convert.ToUInt32 throw.
        /// </summary>
        [DBProp("SensorhoodID")]
        public int SensorhoodID
        {
            get { return _SensorhoodID; }
            set { _SensorhoodID = value; }
        }
        private int _SensorhoodID = 0;

        /// <summary>
        /// Sent as one byte, so it must be 0 to 255 or Convert.ToByte throws.
        /// </summary>
        [DBProp("SensorhoodTransmitions")]
        public int SensorhoodTransmitions
        {
            get { return _SensorhoodTransmitions; }
            set { _SensorhoodTransmitions = value; }
        }
        private int _SensorhoodTransmitions = 0;

        [DBProp("SensorhoodConfigDirty")]
        public bool SensorhoodConfigDirty
        {
            get { return _SensorhoodConfigDirty; }
            set { _SensorhoodConfigDirty = value; }
        }
        private bool _SensorhoodConfigDirty = false;

        /// <summary>
        /// Held in minutes: ConfigPage sends ReportInterval × 60 as whole seconds and
        /// LoadConfigPage divides by 60.0, so 2.5 goes out as 150 and comes back as 2.5.
        /// </summary>
        [DBProp("ReportInterval")]
        public double ReportInterval
        {
            get { return _ReportInterval; }
            set { _ReportInterval = value; }
        }
        private double _ReportInterval = 0;

        /// <summary>
        /// Same minutes-to-seconds rule as ReportInterval, in bytes 4 to 7 of the App_Config1 page.
        /// </summary>
        [DBProp("ActiveStateInterval")]
        public double ActiveStateInterval
        {
            get { return _ActiveStateInterval; }
            set { _ActiveStateInterval = value; }
        }
        private double _ActiveStateInterval = 0;

        /// <summary>
        /// Packed as one byte at offset 8 of App_Config1, so 0 to 255.
        /// </summary>
        [DBProp("TransmitIntervalLink")]
        public int TransmitIntervalLink
        {
            get { return _TransmitIntervalLink; }
            set { _TransmitIntervalLink = value; }
        }
        private int _TransmitIntervalLink = 0;

        /// <summary>
        /// Written by RFConfig1 as the first data byte of an otherwise zero page; it must fit 0 to
        /// 255.
        /// </summary>
        [DBProp("RetryCount")]
        public int RetryCount
        {
            get { return _RetryCount; }
            set { _RetryCount = value; }
        }
        private int _RetryCount = 0;

        [DBProp("Recovery")]
        public int Recovery
        {
            get { return _Recovery; }
            set { _Recovery = value; }
        }
        private int _Recovery = 0;

        /// <summary>
        /// Sent as 1 or 0 and read back as true for any non-zero byte.
        /// </summary>
        [DBProp("DataLog")]
        public bool DataLog
        {
            get { return _DataLog; }
            set { _DataLog = value; }
        }
        private bool _DataLog = false;

        [DBProp("MeasurementsPerTransmission")]
        public int MeasurementsPerTransmission
        {
            get { return _MeasurementsPerTransmission; }
            set { _MeasurementsPerTransmission = value; }
        }
        private int _MeasurementsPerTransmission = 0;

        /// <summary>
        /// Written with an unchecked cast to 32 bits and read back as a signed int, so −5 goes out
        /// as 0xFFFFFFFB and returns as −5; values outside the int range wrap. MaximumThreshold
        /// follows the same rule.
        /// </summary>
        [DBProp("MinimumThreshold")]
        public long MinimumThreshold
        {
            get { return _MinimumThreshold; }
            set { _MinimumThreshold = value; }
        }
        private long _MinimumThreshold = 0;

        [DBProp("MaximumThreshold")]
        public long MaximumThreshold
        {
            get { return _MaximumThreshold; }
            set { _MaximumThreshold = value; }
        }
        private long _MaximumThreshold = 0;

        /// <summary>
        /// Cut to its low 16 bits when sent, without error: 70000 goes out as 4464. It is read back
        /// unsigned, 0 to 65535.
        /// </summary>
        [DBProp("Hysteresis")]
        public long Hysteresis
        {
            get { return _Hysteresis; }
            set { _Hysteresis = value; }
        }
        private long _Hysteresis = 0;

        [DBProp("EventDetectionType")]
        public int EventDetectionType
        {
            get { return _EventDetectionType; }
            set { _EventDetectionType = value; }
        }
        private int _EventDetectionType = 0;

        [DBProp("EventDetectionPeriod")]
        public int EventDetectionPeriod
        {
            get { return _EventDetectionPeriod; }
            set { _EventDetectionPeriod = value; }
        }
        private int _EventDetectionPeriod = 0;

        [DBProp("EventDetectionCount")]
        public int EventDetectionCount
        {
            get { return _EventDetectionCount; }
            set { _EventDetectionCount = value; }
        }
        private int _EventDetectionCount = 0;

        [DBProp("BiStable")]
        public int BiStable
        {
            get { return _BiStable; }
            set { _BiStable = value; }
        }
        private int _BiStable = 0;

        /// <summary>
        /// Unlike the thresholds it is range-checked: below 0 or above 65535 makes Convert.ToUInt16
        /// throw OverflowException.
        /// </summary>
        [DBProp("RearmTime")]
        public int RearmTime
        {
            get { return _RearmTime; }
            set { _RearmTime = value; }
        }
        private int _RearmTime = 0;

        /// <summary>
        /// Calibration1 to Calibration4 fill the Profile_Config2 page, each sent as its low 32 bits
        /// and read back as an unsigned 32-bit value.
        /// </summary>
        [DBProp("Calibration1")]
        public long Calibration1
        {
            get { return _Calibration1; }
            set { _Calibration1 = value; }
        }
        private long _Calibration1 = 0;

        [DBProp("Calibration2")]
        public long Calibration2
        {
            get { return _Calibration2; }
            set { _Calibration2 = value; }
        }
        private long _Calibration2 = 0;

        [DBProp("Calibration3")]
        public long Calibration3
        {
            get { return _Calibration3; }
            set { _Calibration3 = value; }
        }
        private long _Calibration3 = 0;

        [DBProp("Calibration4")]
        public long Calibration4
        {
            get { return _Calibration4; }
            set { _Calibration4 = value; }
        }
        private long _Calibration4 = 0;

        [DBProp("PendingActionControlCommand")]
        public bool PendingActionControlCommand
        {
            get { return _PendingActionControlCommand; }
            set { _PendingActionControlCommand = value; }
        }
        private bool _PendingActionControlCommand = false;

        [DBProp("ActionControlCommandIsUrgent")]
        public bool ActionControlCommandIsUrgent
        {
            get { return _ActionControlCommandIsUrgent; }
            set { _ActionControlCommandIsUrgent = value; }
        }
        private bool _ActionControlCommandIsUrgent = false;

        [DBProp("ReadGeneralConfig1")]
        public bool ReadGeneralConfig1
        {
            get { return _ReadGeneralConfig1; }
            set { _ReadGeneralConfig1 = value; }
        }
        private bool _ReadGeneralConfig1 = false;

        [DBProp("ReadGeneralConfig2")]
        public bool ReadGeneralConfig2
        {
            get { return _ReadGeneralConfig2; }
            set { _ReadGeneralConfig2 = value; }
        }
        private bool _ReadGeneralConfig2 = false;

        [DBProp("ReadGeneralConfig3")]
        public bool ReadGeneralConfig3
        {
            get { return _ReadGeneralConfig3; }
            set { _ReadGeneralConfig3 = value; }
        }
        private bool _ReadGeneralConfig3 = false;

        [DBProp("ReadProfileConfig1")]
        public bool ReadProfileConfig1
        {
            get { return _ReadProfileConfig1; }
            set { _ReadProfileConfig1 = value; }
        }
        private bool _ReadProfileConfig1 = false;

        [DBProp("ReadProfileConfig2")]
        public bool ReadProfileConfig2
        {
            get { return _ReadProfileConfig2; }
            set { _ReadProfileConfig2 = value; }
        }
        private bool _ReadProfileConfig2 = false;

        [DBProp("GeneralConfigDirty")]
        public bool GeneralConfigDirty
        {
            get { return _GeneralConfigDirty; }
            set { _GeneralConfigDirty = value; }
        }
        private bool _GeneralConfigDirty = false;

        [DBProp("GeneralConfig2Dirty")]
        public bool GeneralConfig2Dirty
        {
            get { return _GeneralConfig2Dirty; }
            set { _GeneralConfig2Dirty = value; }
        }
        private bool _GeneralConfig2Dirty = false;

        [DBProp("GeneralConfig3Dirty")]
        public bool GeneralConfig3Dirty
        {
            get { return _GeneralConfig3Dirty; }
            set { _GeneralConfig3Dirty = value; }
        }
        private bool _GeneralConfig3Dirty = false;

        [DBProp("ProfileConfigDirty")]
        public bool ProfileConfigDirty
        {
            get { return _ProfileConfigDirty; }
            set { _ProfileConfigDirty = value; }
        }
        private bool _ProfileConfigDirty = false;

        [DBProp("ProfileConfig2Dirty")]
        public bool ProfileConfig2Dirty
        {
            get { return _ProfileConfig2Dirty; }
            set { _ProfileConfig2Dirty = value; }
        }
        private bool _ProfileConfig2Dirty = false;

        [DBProp("RFConfig1Dirty")]
        public bool RFConfig1Dirty
        {
            get { return _RFConfig1Dirty; }
            set { _RFConfig1Dirty = value; }
        }
        private bool _RFConfig1Dirty = false;

        public SensorType SensorType
        {
            get
            {
                // Reloaded whenever SensorTypeID no longer matches the cached type, so setting
                // SensorTypeID needs no cache reset.
                if (_SensorType == null || _SensorType.SensorTypeID != SensorTypeID)
                    _SensorType = SensorType.Load(SensorTypeID);
                return _SensorType;
            }
        }
        private SensorType _SensorType = null;

        /// <summary>
        /// The action control frames queued for the sensor (sent while PendingActionControlCommand
        /// is set).
        /// </summary>
        public List<byte[]> ActionControlCommands
        {
            get
            {
                // Created empty on first use so callers can Add without a null check; the
                // ActionControlCommandData setter refills this same list.
                if (_ActionControlCommands == null) _ActionControlCommands = new List<byte[]>();
                return _ActionControlCommands;
            }
        }
        private List<byte[]> _ActionControlCommands = null;

        /// <summary>
        /// ActionControlCommands as stored: each frame preceded by its length (one byte).
        /// </summary>
        [DBProp("ActionControlCommandData")]
        public byte[] ActionControlCommandData
        {
            get
            {
                // An empty queue is stored as null rather than as a zero-length array.
                if (ActionControlCommands.Count == 0) return null;
                List<byte> data = new List<byte>();
                foreach (byte[] frame in ActionControlCommands)
                {
                    // One length byte per frame, so a frame longer than 255 bytes makes
                    // Convert.ToByte throw OverflowException. Example: frames {A1 B2} and {C3} are
                    // stored as 02 A1 B2 01 C3.
                    data.Add(Convert.ToByte(frame.Length));
                    data.AddRange(frame);
                }
                return data.ToArray();
            }
            set
            {
                ActionControlCommands.Clear();
                // Walks the length prefixes: at i, the next value[i] bytes form a frame, then i
                // jumps past the prefix and the frame, so 02 A1 B2 01 C3 yields frames starting at
                // 0 and 3. A zero prefix gives an empty frame, a prefix longer than the bytes left
                // gives a shorter last frame, and null just clears the queue.
                for (int i = 0; value != null && i < value.Length; i += 1 + value[i])
                    ActionControlCommands.Add(value.Skip(i + 1).Take(value[i]).ToArray());
            }
        }

        public static Sensor Load(long sensorID)
        {
            return BaseDBObject.Load<Sensor>(sensorID);
        }

        public static List<Sensor> LoadByCsNetID(long csNetID)
        {
            return BaseDBObject.LoadByForeignKey<Sensor>("CSNetID", csNetID);
        }

        /// <summary>
        /// The number of sensors stored (what the licence level is checked against).
        /// </summary>
        public static int totalCount()
        {
            // COUNT(*) comes back as a long and is narrowed with ToInt.
            return Database.ExecuteScalar<long>(Database.GetDBCommand("SELECT COUNT(*) FROM Sensor")).ToInt();
        }

        #region Down message bodies
        // Each body is an MSAPI command: the command code, the 4-byte sensor ID (little-endian),
        // then its data. Configuration pages go out as a sector write: the sector number, then 16
        // data bytes laid out as ConfigPage describes.

        /// <summary>
        /// Starts an over-the-air firmware update: code, sensor ID, firmware ID, firmware length
        /// (4 bytes each), then the command flag.
        /// </summary>
        public static byte[] InitiateFirmwareUpdate(long sensorID, long firmwareID, int length, int command)
        {
            // Layout: byte 0 the command code, 1 to 4 the sensor ID, 5 to 8 the firmware ID, 9 to
            // 12 the length, 13 the command flag. Convert.ToUInt32 throws OverflowException for a
            // negative ID or length, and Convert.ToByte for a command outside 0 to 255.
            byte[] body = new byte[14];
            body[0] = MSAPI.CMD_SENSORFIRMWAREUPDATE_REQUEST;
            // BitConverter writes in the host's byte order, which matches the little-endian layout
            // of these messages on little-endian hosts.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(sensorID)), 0, body, 1, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(firmwareID)), 0, body, 5, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(length)), 0, body, 9, 4);
            body[13] = Convert.ToByte(command);
            return body;
        }

        /// <summary>
        /// Puts a device (sensor or gateway) into a sensorhood: application command type 0x20,
        /// then the sensorhood ID (4 bytes) and the number of transmissions.
        /// </summary>
        public static byte[] SensorhoodConfig(long deviceID, long sensorhoodID, int transmissions)
        {
            // Offsets: 0 the code, 1 to 4 the device ID, 5 the type byte, 6 to 9 the sensorhood
            // ID, 10 the transmissions, 11 bytes in all; more than 255 transmissions make
            // Convert.ToByte throw.
            byte[] body = new byte[11];
            body[0] = MSAPI.CMD_APPCMD_REQUEST;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(deviceID)), 0, body, 1, 4);
            body[5] = 0x20;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(sensorhoodID)), 0, body, 6, 4);
            body[10] = Convert.ToByte(transmissions);
            return body;
        }

        public byte[] SensorhoodConfig()
        {
            // Builds the message from this sensor's own ID, SensorhoodID and
            // SensorhoodTransmitions.
            return SensorhoodConfig(SensorID, SensorhoodID, SensorhoodTransmitions);
        }

        /// <summary>
        /// Asks the sensor to send back the given configuration sector.
        /// </summary>
        public byte[] ReadProfileConfig(int sector)
        {
            // Six bytes: the code, the sensor ID in bytes 1 to 4, and the sector number, which
            // must be 0 to 255. An unsaved sensor's SensorID of long.MinValue makes
            // Convert.ToUInt32 throw.
            byte[] body = new byte[6];
            body[0] = MSAPI.CMD_READ_DATASECTOR_REQUEST;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(SensorID)), 0, body, 1, 4);
            body[5] = Convert.ToByte(sector);
            return body;
        }

        /// <summary>
        /// Writes a general page (sector 24, 25 or 27) from the sensor's fields.
        /// </summary>
        public byte[] GeneralConfig(int sector)
        {
            // Gives the same bytes as ProfileConfig(sector): both go through WriteSector and
            // ConfigPage, so the sector alone decides the page content.
            return WriteSector(sector);
        }

        /// <summary>
        /// Writes a profile page (sector 28 or 29) from the sensor's fields.
        /// </summary>
        public byte[] ProfileConfig(int sector)
        {
            // A sector that ConfigPage does not handle is written as 16 zero bytes.
            return WriteSector(sector);
        }

        /// <summary>
        /// Writes the radio page (the retry count) to the given sector.
        /// </summary>
        public byte[] RFConfig1(int sector)
        {
            // Starts from a zero page rather than ConfigPage, so the retry count is the only value
            // set.
            byte[] body = WriteSector(sector, new byte[16]);
            // body[6] is the first data byte, right after the 6-byte header of code, sensor ID and
            // sector.
            body[6] = Convert.ToByte(RetryCount);
            return body;
        }

        private byte[] WriteSector(int sector)
        {
            return WriteSector(sector, ConfigPage(sector));
        }

        private byte[] WriteSector(int sector, byte[] page)
        {
            // A 16-byte page gives a 22-byte body: byte 0 the write command, 1 to 4 the sensor ID,
            // 5 the sector, 6 to 21 the page.
            byte[] body = new byte[6 + page.Length];
            body[0] = MSAPI.CMD_WRITE_DATASECTOR_REQUEST;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(SensorID)), 0, body, 1, 4);
            body[5] = Convert.ToByte(sector);
            Array.Copy(page, 0, body, 6, page.Length);
            return body;
        }

        /// <summary>
        /// The 16 data bytes of a configuration sector, little-endian, intervals in seconds:
        /// 24: ReportInterval (4), ActiveStateInterval (4), TransmitIntervalLink (1);
        /// 25: Recovery (1), DataLog (1);
        /// 27: EventDetectionCount (1);
        /// 28: MinimumThreshold (4), MaximumThreshold (4), Hysteresis (2), MeasurementsPerTransmission (1),
        ///     EventDetectionType (1), BiStable (1), RearmTime (2), EventDetectionPeriod (1);
        /// 29: Calibration1-4 (4 each).
        /// Any other sector is all zero.
        /// </summary>
        public byte[] ConfigPage(int sector)
        {
            // Starts all zero, so bytes a case leaves unset, and every byte of an unknown sector,
            // go out as zeros.
            byte[] page = new byte[16];
            switch (sector)
            {
                case (int)Config.App_Config1:
                    // Minutes to seconds: a ReportInterval of 10 gives 600, sent as 58 02 00 00.
                    // Convert.ToUInt32 rounds a fractional result to the nearest whole second and
                    // throws on negatives.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(ReportInterval * 60)), 0, page, 0, 4);
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(ActiveStateInterval * 60)), 0, page, 4, 4);
                    page[8] = Convert.ToByte(TransmitIntervalLink);
                    break;
                case (int)Config.App_Config2:
                    page[0] = Convert.ToByte(Recovery);
                    // Convert.ToByte(bool) gives 1 for true and 0 for false.
                    page[1] = Convert.ToByte(DataLog);
                    break;
                case (int)Config.App_Config3:
                    page[0] = Convert.ToByte(EventDetectionCount);
                    break;
                case (int)Config.Profile_Config1:
                    // unchecked keeps the low 32 bits instead of throwing, so a threshold of −5
                    // goes out as FB FF FF FF.
                    Array.Copy(BitConverter.GetBytes(unchecked((uint)MinimumThreshold)), 0, page, 0, 4);
                    Array.Copy(BitConverter.GetBytes(unchecked((uint)MaximumThreshold)), 0, page, 4, 4);
                    Array.Copy(BitConverter.GetBytes(unchecked((ushort)Hysteresis)), 0, page, 8, 2);
                    page[10] = Convert.ToByte(MeasurementsPerTransmission);
                    page[11] = Convert.ToByte(EventDetectionType);
                    page[12] = Convert.ToByte(BiStable);
                    // RearmTime takes bytes 13 and 14 and is range-checked, unlike the unchecked
                    // fields around it; byte 15 is left for EventDetectionPeriod.
                    Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(RearmTime)), 0, page, 13, 2);
                    page[15] = Convert.ToByte(EventDetectionPeriod);
                    break;
                case (int)Config.Profile_Config2:
                    // Four 32-bit values fill the whole 16-byte page.
                    Array.Copy(BitConverter.GetBytes(unchecked((uint)Calibration1)), 0, page, 0, 4);
                    Array.Copy(BitConverter.GetBytes(unchecked((uint)Calibration2)), 0, page, 4, 4);
                    Array.Copy(BitConverter.GetBytes(unchecked((uint)Calibration3)), 0, page, 8, 4);
                    Array.Copy(BitConverter.GetBytes(unchecked((uint)Calibration4)), 0, page, 12, 4);
                    break;
            }
            return page;
        }

        /// <summary>
        /// Takes a configuration sector the sensor reported back into the fields, in the layout
        /// ConfigPage writes; thresholds read back signed (tenths of a degree can be negative).
        /// </summary>
        public void LoadConfigPage(int sector, byte[] page)
        {
            // Unknown sectors are ignored and leave every field unchanged. A page shorter than the
            // bytes a case reads makes BitConverter or the indexer throw.
            switch (sector)
            {
                case (int)Config.App_Config1:
                    // Seconds back to minutes as a double, so 150 becomes 2.5.
                    ReportInterval = BitConverter.ToUInt32(page, 0) / 60.0;
                    ActiveStateInterval = BitConverter.ToUInt32(page, 4) / 60.0;
                    TransmitIntervalLink = page[8];
                    break;
                case (int)Config.App_Config2:
                    Recovery = page[0];
                    DataLog = page[1] > 0;
                    break;
                case (int)Config.App_Config3:
                    EventDetectionCount = page[0];
                    break;
                case (int)Config.Profile_Config1:
                    // Read signed, so the unchecked cast in ConfigPage round-trips: FB FF FF FF
                    // comes back as −5.
                    MinimumThreshold = BitConverter.ToInt32(page, 0);
                    MaximumThreshold = BitConverter.ToInt32(page, 4);
                    Hysteresis = BitConverter.ToUInt16(page, 8);
                    MeasurementsPerTransmission = page[10];
                    EventDetectionType = page[11];
                    BiStable = page[12];
                    RearmTime = BitConverter.ToUInt16(page, 13);
                    EventDetectionPeriod = page[15];
                    break;
                case (int)Config.Profile_Config2:
                    // Read unsigned into the long fields, giving 0 to 4294967295.
                    Calibration1 = BitConverter.ToUInt32(page, 0);
                    Calibration2 = BitConverter.ToUInt32(page, 4);
                    Calibration3 = BitConverter.ToUInt32(page, 8);
                    Calibration4 = BitConverter.ToUInt32(page, 12);
                    break;
            }
        }
        #endregion
    }
}
