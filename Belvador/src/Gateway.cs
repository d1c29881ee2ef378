/*
 * Maps one gateway to its table row and builds the command bodies and session keys the server
 * exchanges with it. The properties fall into identity and status readings, pending-command flags,
 * key material, and the configuration fields named in ConfigurationFields, whose initializers
 * double as the factory values ResetToDefault copies back. MarkClean and ResetToDefault move
 * IsDirty and RequestConfigPage, which track whether that configuration is in step with the
 * device. The static builders lay out MSAPI bodies as fixed byte arrays, and
 * GenerateNewEncryptionKeys runs a P-256 key agreement that replaces the current key, IV counter
 * and gateway public key. Every change made here stays in memory until the object is saved.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using EllaTix;

namespace Belvador
{
    /// <summary>
    /// A gateway (the base station sensors report through): its identity, state, queued commands,
    /// encryption keys and the configuration fields its configuration page is built from.
    /// </summary>
    [DBClass("Gateway")]
    public partial class Gateway : BaseDBObject
    {
        [DBProp("GatewayID", IsPrimaryKey = true)]
        public long GatewayID
        {
            get { return _GatewayID; }
            set { _GatewayID = value; }
        }
        /// <summary>
        /// long.MinValue in a new instance, while most other numeric fields start at 0.
        /// </summary>
        private long _GatewayID = long.MinValue;

        [DBProp("GatewayTypeID")]
        public long GatewayTypeID
        {
            get { return _GatewayTypeID; }
            set { _GatewayTypeID = value; }
        }
        /// <summary>
        /// Starts at 0, not long.MinValue, so reading GatewayType on a new gateway loads type ID 0.
        /// </summary>
        private long _GatewayTypeID = 0;

        [DBProp("CSNetID")]
        public long CSNetID
        {
            get { return _CSNetID; }
            set { _CSNetID = value; }
        }
        private long _CSNetID = 0;

        [DBProp("SensorID")]
        public long SensorID
        {
            get { return _SensorID; }
            set { _SensorID = value; }
        }
        private long _SensorID = 0;

        [DBProp("RadioFirmwareUpdateID")]
        public long RadioFirmwareUpdateID
        {
            get { return _RadioFirmwareUpdateID; }
            set { _RadioFirmwareUpdateID = value; }
        }
        private long _RadioFirmwareUpdateID = 0;

        [DBProp("SKU", MaxLength = 50)]
        public string SKU
        {
            get { return _SKU; }
            set { _SKU = value; }
        }
        private string _SKU = string.Empty;

        [DBProp("MacAddress", MaxLength = 50)]
        public string MacAddress
        {
            get { return _MacAddress; }
            set { _MacAddress = value; }
        }
        /// <summary>
        /// LoadByMAC matches this column exactly, so the text stored here and the text looked up
        /// must use the same form, hexadecimal without separators.
        /// </summary>
        private string _MacAddress = string.Empty;

        [DBProp("GatewayFirmwareVersion", MaxLength = 50)]
        public string GatewayFirmwareVersion
        {
            get { return _GatewayFirmwareVersion; }
            set { _GatewayFirmwareVersion = value; }
        }
        private string _GatewayFirmwareVersion = string.Empty;

        [DBProp("APNFirmwareVersion", MaxLength = 50)]
        public string APNFirmwareVersion
        {
            get { return _APNFirmwareVersion; }
            set { _APNFirmwareVersion = value; }
        }
        private string _APNFirmwareVersion = string.Empty;

        [DBProp("SensorInterpretorVersion", MaxLength = 50)]
        public string SensorInterpretorVersion
        {
            get { return _SensorInterpretorVersion; }
            set { _SensorInterpretorVersion = value; }
        }
        private string _SensorInterpretorVersion = string.Empty;

        [DBProp("LastInboundIPAddress", MaxLength = 255)]
        public string LastInboundIPAddress
        {
            get { return _LastInboundIPAddress; }
            set { _LastInboundIPAddress = value; }
        }
        private string _LastInboundIPAddress = string.Empty;

        [DBProp("LastCommunicationDate")]
        public DateTime LastCommunicationDate
        {
            get { return _LastCommunicationDate; }
            set { _LastCommunicationDate = value; }
        }
        private DateTime _LastCommunicationDate = DateTime.MinValue;

        [DBProp("DecryptFailureDate")]
        public DateTime DecryptFailureDate
        {
            get { return _DecryptFailureDate; }
            set { _DecryptFailureDate = value; }
        }
        private DateTime _DecryptFailureDate = DateTime.MinValue;

        [DBProp("LastSequence")]
        public int LastSequence
        {
            get { return _LastSequence; }
            set { _LastSequence = value; }
        }
        private int _LastSequence = 0;

        [DBProp("CurrentPower")]
        public int CurrentPower
        {
            get { return _CurrentPower; }
            set { _CurrentPower = value; }
        }
        private int _CurrentPower = 0;

        [DBProp("CurrentSignalStrength")]
        public int CurrentSignalStrength
        {
            get { return _CurrentSignalStrength; }
            set { _CurrentSignalStrength = value; }
        }
        private int _CurrentSignalStrength = 0;

        [DBProp("LastKnownDeviceCount")]
        public int LastKnownDeviceCount
        {
            get { return _LastKnownDeviceCount; }
            set { _LastKnownDeviceCount = value; }
        }
        private int _LastKnownDeviceCount = 0;

        [DBProp("LastKnownNetworkID")]
        public int LastKnownNetworkID
        {
            get { return _LastKnownNetworkID; }
            set { _LastKnownNetworkID = value; }
        }
        private int _LastKnownNetworkID = 0;

        [DBProp("LastKnownChannel")]
        public int LastKnownChannel
        {
            get { return _LastKnownChannel; }
            set { _LastKnownChannel = value; }
        }
        private int _LastKnownChannel = 0;

        [DBProp("CellNetworkType")]
        public int CellNetworkType
        {
            get { return _CellNetworkType; }
            set { _CellNetworkType = value; }
        }
        private int _CellNetworkType = 0;

        [DBProp("PowerSourceID")]
        public int PowerSourceID
        {
            get { return _PowerSourceID; }
            set { _PowerSourceID = value; }
        }
        private int _PowerSourceID = 0;

        [DBProp("SystemOptions")]
        public int SystemOptions
        {
            get { return _SystemOptions; }
            set { _SystemOptions = value; }
        }
        private int _SystemOptions = 0;

        [DBProp("MobileIPAvaliable")]
        public bool MobileIPAvaliable
        {
            get { return _MobileIPAvaliable; }
            set { _MobileIPAvaliable = value; }
        }
        private bool _MobileIPAvaliable = false;

        /// <summary>
        /// Within this class, MarkClean clears it and ResetToDefault sets it from its argument. It
        /// tracks the configuration fields, not the command flags.
        /// </summary>
        [DBProp("IsDirty")]
        public bool IsDirty
        {
            get { return _IsDirty; }
            set { _IsDirty = value; }
        }
        private bool _IsDirty = false;

        [DBProp("IsDeleted")]
        public bool IsDeleted
        {
            get { return _IsDeleted; }
            set { _IsDeleted = value; }
        }
        private bool _IsDeleted = false;

        [DBProp("IgnoreData")]
        public bool IgnoreData
        {
            get { return _IgnoreData; }
            set { _IgnoreData = value; }
        }
        private bool _IgnoreData = false;

        [DBProp("isEnterpriseHost")]
        public bool isEnterpriseHost
        {
            get { return _isEnterpriseHost; }
            set { _isEnterpriseHost = value; }
        }
        private bool _isEnterpriseHost = false;

        [DBProp("RequestConfigPage")]
        public bool RequestConfigPage
        {
            get { return _RequestConfigPage; }
            set { _RequestConfigPage = value; }
        }
        /// <summary>
        /// MarkClean overwrites this with its argument every time, so calling MarkClean() also
        /// withdraws a request made earlier.
        /// </summary>
        private bool _RequestConfigPage = false;

        /// <summary>
        /// This and the other request flags below lie outside ConfigurationFields, like IsDirty, so
        /// ResetToDefault leaves any pending request as it is.
        /// </summary>
        [DBProp("SendResetNetworkRequest")]
        public bool SendResetNetworkRequest
        {
            get { return _SendResetNetworkRequest; }
            set { _SendResetNetworkRequest = value; }
        }
        private bool _SendResetNetworkRequest = false;

        [DBProp("ForceToBootloader")]
        public bool ForceToBootloader
        {
            get { return _ForceToBootloader; }
            set { _ForceToBootloader = value; }
        }
        private bool _ForceToBootloader = false;

        [DBProp("SendUnlockRequest")]
        public bool SendUnlockRequest
        {
            get { return _SendUnlockRequest; }
            set { _SendUnlockRequest = value; }
        }
        private bool _SendUnlockRequest = false;

        [DBProp("SendGPSUnlockRequest")]
        public bool SendGPSUnlockRequest
        {
            get { return _SendGPSUnlockRequest; }
            set { _SendGPSUnlockRequest = value; }
        }
        private bool _SendGPSUnlockRequest = false;

        [DBProp("IsUnlocked")]
        public bool IsUnlocked
        {
            get { return _IsUnlocked; }
            set { _IsUnlocked = value; }
        }
        private bool _IsUnlocked = false;

        [DBProp("IsGPSUnlocked")]
        public bool IsGPSUnlocked
        {
            get { return _IsGPSUnlocked; }
            set { _IsGPSUnlocked = value; }
        }
        private bool _IsGPSUnlocked = false;

        [DBProp("UpdateRadioFirmware")]
        public bool UpdateRadioFirmware
        {
            get { return _UpdateRadioFirmware; }
            set { _UpdateRadioFirmware = value; }
        }
        private bool _UpdateRadioFirmware = false;

        [DBProp("RadioFirmwareUpdateInProgress")]
        public bool RadioFirmwareUpdateInProgress
        {
            get { return _RadioFirmwareUpdateInProgress; }
            set { _RadioFirmwareUpdateInProgress = value; }
        }
        private bool _RadioFirmwareUpdateInProgress = false;

        [DBProp("RetreiveNetworkInfo")]
        public bool RetreiveNetworkInfo
        {
            get { return _RetreiveNetworkInfo; }
            set { _RetreiveNetworkInfo = value; }
        }
        private bool _RetreiveNetworkInfo = false;

        [DBProp("SendSensorInterpretor")]
        public bool SendSensorInterpretor
        {
            get { return _SendSensorInterpretor; }
            set { _SendSensorInterpretor = value; }
        }
        private bool _SendSensorInterpretor = false;

        [DBProp("SendWatchDogTest")]
        public bool SendWatchDogTest
        {
            get { return _SendWatchDogTest; }
            set { _SendWatchDogTest = value; }
        }
        private bool _SendWatchDogTest = false;

        [DBProp("OTARequestActive")]
        public bool OTARequestActive
        {
            get { return _OTARequestActive; }
            set { _OTARequestActive = value; }
        }
        private bool _OTARequestActive = false;

        [DBProp("SendUpdateModuleCommand")]
        public bool SendUpdateModuleCommand
        {
            get { return _SendUpdateModuleCommand; }
            set { _SendUpdateModuleCommand = value; }
        }
        private bool _SendUpdateModuleCommand = false;

        /// <summary>
        /// HasUrgentTraffic reads this through a fresh load from the store, so a change not yet
        /// saved is not seen there.
        /// </summary>
        [DBProp("UrgentTraffic")]
        public bool UrgentTraffic
        {
            get { return _UrgentTraffic; }
            set { _UrgentTraffic = value; }
        }
        private bool _UrgentTraffic = false;

        [DBProp("SensorhoodConfigDirty")]
        public bool SensorhoodConfigDirty
        {
            get { return _SensorhoodConfigDirty; }
            set { _SensorhoodConfigDirty = value; }
        }
        private bool _SensorhoodConfigDirty = false;

        [DBProp("SensorhoodID")]
        public int SensorhoodID
        {
            get { return _SensorhoodID; }
            set { _SensorhoodID = value; }
        }
        private int _SensorhoodID = 0;

        [DBProp("SensorhoodTransmitions")]
        public int SensorhoodTransmitions
        {
            get { return _SensorhoodTransmitions; }
            set { _SensorhoodTransmitions = value; }
        }
        private int _SensorhoodTransmitions = 0;

        [DBProp("hasActionControlCommand")]
        public bool hasActionControlCommand
        {
            get { return _hasActionControlCommand; }
            set { _hasActionControlCommand = value; }
        }
        private bool _hasActionControlCommand = false;

        [DBProp("AutoConfigTime")]
        public int AutoConfigTime
        {
            get { return _AutoConfigTime; }
            set { _AutoConfigTime = value; }
        }
        /// <summary>
        /// Not in ConfigurationFields, so ResetToDefault keeps its value; the same holds for
        /// AutoConfigActionCommandTime below.
        /// </summary>
        private int _AutoConfigTime = 0;

        [DBProp("AutoConfigActionCommandTime")]
        public int AutoConfigActionCommandTime
        {
            get { return _AutoConfigActionCommandTime; }
            set { _AutoConfigActionCommandTime = value; }
        }
        /// <summary>
        /// Defaults to 5. Like any value handed to getAutoConfigCommand, it must fit two bytes
        /// there.
        /// </summary>
        private int _AutoConfigActionCommandTime = 5;

        [DBProp("CurrentEncryptionKey")]
        public byte[] CurrentEncryptionKey
        {
            get { return _CurrentEncryptionKey; }
            set { _CurrentEncryptionKey = value; }
        }
        /// <summary>
        /// Null until GenerateNewEncryptionKeys fills it with the first 16 bytes of its hash.
        /// </summary>
        private byte[] _CurrentEncryptionKey = null;

        [DBProp("CurrentEncryptionIVCounter")]
        public byte[] CurrentEncryptionIVCounter
        {
            get { return _CurrentEncryptionIVCounter; }
            set { _CurrentEncryptionIVCounter = value; }
        }
        /// <summary>
        /// The last 16 bytes of the same SHA-256 hash, so GenerateNewEncryptionKeys always replaces
        /// key and counter together.
        /// </summary>
        private byte[] _CurrentEncryptionIVCounter = null;

        [DBProp("CurrentPublicKey")]
        public byte[] CurrentPublicKey
        {
            get { return _CurrentPublicKey; }
            set { _CurrentPublicKey = value; }
        }
        /// <summary>
        /// The first 64 bytes of the public key the gateway sent in the last key exchange, as X
        /// then Y.
        /// </summary>
        private byte[] _CurrentPublicKey = null;

        /// <summary>
        /// From here through MQTTBehaviorFlags each property is listed in ConfigurationFields in
        /// the same order. Its initializer is therefore the value ResetToDefault restores, and
        /// changing an initializer changes the factory value.
        /// </summary>
        [DBProp("ChannelMask")]
        public long ChannelMask
        {
            get { return _ChannelMask; }
            set { _ChannelMask = value; }
        }
        private long _ChannelMask = 0;

        [DBProp("NetworkIDFilter")]
        public int NetworkIDFilter
        {
            get { return _NetworkIDFilter; }
            set { _NetworkIDFilter = value; }
        }
        private int _NetworkIDFilter = 0;

        [DBProp("ReportInterval")]
        public double ReportInterval
        {
            get { return _ReportInterval; }
            set { _ReportInterval = value; }
        }
        private double _ReportInterval = 0;

        [DBProp("NetworkListInterval")]
        public double NetworkListInterval
        {
            get { return _NetworkListInterval; }
            set { _NetworkListInterval = value; }
        }
        private double _NetworkListInterval = 0;

        [DBProp("PollInterval")]
        public double PollInterval
        {
            get { return _PollInterval; }
            set { _PollInterval = value; }
        }
        private double _PollInterval = 0;

        [DBProp("SingleQueueExpiration")]
        public double SingleQueueExpiration
        {
            get { return _SingleQueueExpiration; }
            set { _SingleQueueExpiration = value; }
        }
        private double _SingleQueueExpiration = 0;

        [DBProp("GPSReportInterval")]
        public double GPSReportInterval
        {
            get { return _GPSReportInterval; }
            set { _GPSReportInterval = value; }
        }
        /// <summary>
        /// The only configuration field with a non-zero default, so ResetToDefault sets it back to
        /// 720, not 0.
        /// </summary>
        private double _GPSReportInterval = 720;

        [DBProp("ObserveAware")]
        public bool ObserveAware
        {
            get { return _ObserveAware; }
            set { _ObserveAware = value; }
        }
        private bool _ObserveAware = false;

        [DBProp("ResetInterval")]
        public int ResetInterval
        {
            get { return _ResetInterval; }
            set { _ResetInterval = value; }
        }
        private int _ResetInterval = 0;

        /// <summary>
        /// String configuration fields reset to string.Empty, not null.
        /// </summary>
        [DBProp("ServerHostAddress", MaxLength = 255)]
        public string ServerHostAddress
        {
            get { return _ServerHostAddress; }
            set { _ServerHostAddress = value; }
        }
        private string _ServerHostAddress = string.Empty;

        [DBProp("ServerHostAddress2", MaxLength = 255)]
        public string ServerHostAddress2
        {
            get { return _ServerHostAddress2; }
            set { _ServerHostAddress2 = value; }
        }
        private string _ServerHostAddress2 = string.Empty;

        [DBProp("Port")]
        public int Port
        {
            get { return _Port; }
            set { _Port = value; }
        }
        private int _Port = 0;

        [DBProp("Port2")]
        public int Port2
        {
            get { return _Port2; }
            set { _Port2 = value; }
        }
        private int _Port2 = 0;

        [DBProp("GatewayIP", MaxLength = 64)]
        public string GatewayIP
        {
            get { return _GatewayIP; }
            set { _GatewayIP = value; }
        }
        private string _GatewayIP = string.Empty;

        [DBProp("GatewaySubnet", MaxLength = 64)]
        public string GatewaySubnet
        {
            get { return _GatewaySubnet; }
            set { _GatewaySubnet = value; }
        }
        private string _GatewaySubnet = string.Empty;

        [DBProp("GatewayDNS", MaxLength = 255)]
        public string GatewayDNS
        {
            get { return _GatewayDNS; }
            set { _GatewayDNS = value; }
        }
        private string _GatewayDNS = string.Empty;

        [DBProp("SecondaryDNS", MaxLength = 255)]
        public string SecondaryDNS
        {
            get { return _SecondaryDNS; }
            set { _SecondaryDNS = value; }
        }
        private string _SecondaryDNS = string.Empty;

        [DBProp("DefaultRouterIP", MaxLength = 64)]
        public string DefaultRouterIP
        {
            get { return _DefaultRouterIP; }
            set { _DefaultRouterIP = value; }
        }
        private string _DefaultRouterIP = string.Empty;

        [DBProp("NTPServerIP", MaxLength = 255)]
        public string NTPServerIP
        {
            get { return _NTPServerIP; }
            set { _NTPServerIP = value; }
        }
        private string _NTPServerIP = string.Empty;

        [DBProp("CellAPNName", MaxLength = 255)]
        public string CellAPNName
        {
            get { return _CellAPNName; }
            set { _CellAPNName = value; }
        }
        private string _CellAPNName = string.Empty;

        [DBProp("Username", MaxLength = 255)]
        public string Username
        {
            get { return _Username; }
            set { _Username = value; }
        }
        private string _Username = string.Empty;

        [DBProp("Password", MaxLength = 255)]
        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }
        private string _Password = string.Empty;

        [DBProp("DisableNetworkOnServerError")]
        public bool DisableNetworkOnServerError
        {
            get { return _DisableNetworkOnServerError; }
            set { _DisableNetworkOnServerError = value; }
        }
        private bool _DisableNetworkOnServerError = false;

        [DBProp("GatewayPowerMode")]
        public eGatewayPowerMode GatewayPowerMode
        {
            get { return _GatewayPowerMode; }
            set { _GatewayPowerMode = value; }
        }
        /// <summary>
        /// The default is the enum's zero value, whether or not a member is named for it, and
        /// ResetToDefault restores that value; the same holds for the other enum fields below.
        /// </summary>
        private eGatewayPowerMode _GatewayPowerMode = (eGatewayPowerMode)0;

        [DBProp("GatewayCommunicationPreference")]
        public eGatewayCommunicationPreference GatewayCommunicationPreference
        {
            get { return _GatewayCommunicationPreference; }
            set { _GatewayCommunicationPreference = value; }
        }
        private eGatewayCommunicationPreference _GatewayCommunicationPreference = (eGatewayCommunicationPreference)0;

        [DBProp("M1BandMask")]
        public long M1BandMask
        {
            get { return _M1BandMask; }
            set { _M1BandMask = value; }
        }
        private long _M1BandMask = 0;

        [DBProp("NB1BandMask")]
        public long NB1BandMask
        {
            get { return _NB1BandMask; }
            set { _NB1BandMask = value; }
        }
        private long _NB1BandMask = 0;

        [DBProp("UMNOProf")]
        public int UMNOProf
        {
            get { return _UMNOProf; }
            set { _UMNOProf = value; }
        }
        private int _UMNOProf = 0;

        [DBProp("SIMAuthType")]
        public int SIMAuthType
        {
            get { return _SIMAuthType; }
            set { _SIMAuthType = value; }
        }
        private int _SIMAuthType = 0;

        [DBProp("LedActiveTime")]
        public int LedActiveTime
        {
            get { return _LedActiveTime; }
            set { _LedActiveTime = value; }
        }
        private int _LedActiveTime = 0;

        [DBProp("WiFiNetworkCount")]
        public int WiFiNetworkCount
        {
            get { return _WiFiNetworkCount; }
            set { _WiFiNetworkCount = value; }
        }
        private int _WiFiNetworkCount = 0;

        [DBProp("TransmitPower")]
        public int TransmitPower
        {
            get { return _TransmitPower; }
            set { _TransmitPower = value; }
        }
        private int _TransmitPower = 0;

        [DBProp("TransmitRate1")]
        public eWIFITransmitionRates TransmitRate1
        {
            get { return _TransmitRate1; }
            set { _TransmitRate1 = value; }
        }
        private eWIFITransmitionRates _TransmitRate1 = (eWIFITransmitionRates)0;

        [DBProp("TransmitRate2")]
        public eWIFITransmitionRates TransmitRate2
        {
            get { return _TransmitRate2; }
            set { _TransmitRate2 = value; }
        }
        private eWIFITransmitionRates _TransmitRate2 = (eWIFITransmitionRates)0;

        [DBProp("TransmitRate3")]
        public eWIFITransmitionRates TransmitRate3
        {
            get { return _TransmitRate3; }
            set { _TransmitRate3 = value; }
        }
        private eWIFITransmitionRates _TransmitRate3 = (eWIFITransmitionRates)0;

        [DBProp("TransmitRateCTS")]
        public eWIFITransmitionRates TransmitRateCTS
        {
            get { return _TransmitRateCTS; }
            set { _TransmitRateCTS = value; }
        }
        private eWIFITransmitionRates _TransmitRateCTS = (eWIFITransmitionRates)0;

        [DBProp("ServerInterfaceActive")]
        public bool ServerInterfaceActive
        {
            get { return _ServerInterfaceActive; }
            set { _ServerInterfaceActive = value; }
        }
        private bool _ServerInterfaceActive = false;

        [DBProp("RealTimeInterfaceActive")]
        public bool RealTimeInterfaceActive
        {
            get { return _RealTimeInterfaceActive; }
            set { _RealTimeInterfaceActive = value; }
        }
        private bool _RealTimeInterfaceActive = false;

        [DBProp("RealTimeInterfacePort")]
        public int RealTimeInterfacePort
        {
            get { return _RealTimeInterfacePort; }
            set { _RealTimeInterfacePort = value; }
        }
        private int _RealTimeInterfacePort = 0;

        [DBProp("RealTimeInterfaceTimeout")]
        public double RealTimeInterfaceTimeout
        {
            get { return _RealTimeInterfaceTimeout; }
            set { _RealTimeInterfaceTimeout = value; }
        }
        private double _RealTimeInterfaceTimeout = 0;

        [DBProp("ModbusInterfaceActive")]
        public bool ModbusInterfaceActive
        {
            get { return _ModbusInterfaceActive; }
            set { _ModbusInterfaceActive = value; }
        }
        private bool _ModbusInterfaceActive = false;

        [DBProp("ModbusInterfacePort")]
        public int ModbusInterfacePort
        {
            get { return _ModbusInterfacePort; }
            set { _ModbusInterfacePort = value; }
        }
        private int _ModbusInterfacePort = 0;

        [DBProp("ModbusInterfaceTimeout")]
        public double ModbusInterfaceTimeout
        {
            get { return _ModbusInterfaceTimeout; }
            set { _ModbusInterfaceTimeout = value; }
        }
        private double _ModbusInterfaceTimeout = 0;

        [DBProp("NTPInterfaceActive")]
        public bool NTPInterfaceActive
        {
            get { return _NTPInterfaceActive; }
            set { _NTPInterfaceActive = value; }
        }
        private bool _NTPInterfaceActive = false;

        [DBProp("NTPMinSampleRate")]
        public double NTPMinSampleRate
        {
            get { return _NTPMinSampleRate; }
            set { _NTPMinSampleRate = value; }
        }
        private double _NTPMinSampleRate = 0;

        [DBProp("HTTPInterfaceActive")]
        public bool HTTPInterfaceActive
        {
            get { return _HTTPInterfaceActive; }
            set { _HTTPInterfaceActive = value; }
        }
        private bool _HTTPInterfaceActive = false;

        [DBProp("HTTPServiceTimeout")]
        public double HTTPServiceTimeout
        {
            get { return _HTTPServiceTimeout; }
            set { _HTTPServiceTimeout = value; }
        }
        private double _HTTPServiceTimeout = 0;

        [DBProp("BacnetInterfaceActive")]
        public bool BacnetInterfaceActive
        {
            get { return _BacnetInterfaceActive; }
            set { _BacnetInterfaceActive = value; }
        }
        private bool _BacnetInterfaceActive = false;

        [DBProp("SNMPInterface1Active")]
        public bool SNMPInterface1Active
        {
            get { return _SNMPInterface1Active; }
            set { _SNMPInterface1Active = value; }
        }
        private bool _SNMPInterface1Active = false;

        [DBProp("SNMPInterface2Active")]
        public bool SNMPInterface2Active
        {
            get { return _SNMPInterface2Active; }
            set { _SNMPInterface2Active = value; }
        }
        private bool _SNMPInterface2Active = false;

        [DBProp("SNMPInterface3Active")]
        public bool SNMPInterface3Active
        {
            get { return _SNMPInterface3Active; }
            set { _SNMPInterface3Active = value; }
        }
        private bool _SNMPInterface3Active = false;

        [DBProp("SNMPInterface4Active")]
        public bool SNMPInterface4Active
        {
            get { return _SNMPInterface4Active; }
            set { _SNMPInterface4Active = value; }
        }
        private bool _SNMPInterface4Active = false;

        [DBProp("SNMPInterfaceAddress1", MaxLength = 255)]
        public string SNMPInterfaceAddress1
        {
            get { return _SNMPInterfaceAddress1; }
            set { _SNMPInterfaceAddress1 = value; }
        }
        private string _SNMPInterfaceAddress1 = string.Empty;

        [DBProp("SNMPInterfaceAddress2", MaxLength = 255)]
        public string SNMPInterfaceAddress2
        {
            get { return _SNMPInterfaceAddress2; }
            set { _SNMPInterfaceAddress2 = value; }
        }
        private string _SNMPInterfaceAddress2 = string.Empty;

        [DBProp("SNMPInterfaceAddress3", MaxLength = 255)]
        public string SNMPInterfaceAddress3
        {
            get { return _SNMPInterfaceAddress3; }
            set { _SNMPInterfaceAddress3 = value; }
        }
        private string _SNMPInterfaceAddress3 = string.Empty;

        [DBProp("SNMPInterfaceAddress4", MaxLength = 255)]
        public string SNMPInterfaceAddress4
        {
            get { return _SNMPInterfaceAddress4; }
            set { _SNMPInterfaceAddress4 = value; }
        }
        private string _SNMPInterfaceAddress4 = string.Empty;

        [DBProp("SNMPInterfacePort1")]
        public int SNMPInterfacePort1
        {
            get { return _SNMPInterfacePort1; }
            set { _SNMPInterfacePort1 = value; }
        }
        private int _SNMPInterfacePort1 = 0;

        [DBProp("SNMPInterfacePort2")]
        public int SNMPInterfacePort2
        {
            get { return _SNMPInterfacePort2; }
            set { _SNMPInterfacePort2 = value; }
        }
        private int _SNMPInterfacePort2 = 0;

        [DBProp("SNMPInterfacePort3")]
        public int SNMPInterfacePort3
        {
            get { return _SNMPInterfacePort3; }
            set { _SNMPInterfacePort3 = value; }
        }
        private int _SNMPInterfacePort3 = 0;

        [DBProp("SNMPInterfacePort4")]
        public int SNMPInterfacePort4
        {
            get { return _SNMPInterfacePort4; }
            set { _SNMPInterfacePort4 = value; }
        }
        private int _SNMPInterfacePort4 = 0;

        [DBProp("SNMPTrap1Active")]
        public bool SNMPTrap1Active
        {
            get { return _SNMPTrap1Active; }
            set { _SNMPTrap1Active = value; }
        }
        private bool _SNMPTrap1Active = false;

        [DBProp("SNMPTrap2Active")]
        public bool SNMPTrap2Active
        {
            get { return _SNMPTrap2Active; }
            set { _SNMPTrap2Active = value; }
        }
        private bool _SNMPTrap2Active = false;

        [DBProp("SNMPTrap3Active")]
        public bool SNMPTrap3Active
        {
            get { return _SNMPTrap3Active; }
            set { _SNMPTrap3Active = value; }
        }
        private bool _SNMPTrap3Active = false;

        [DBProp("SNMPTrap4Active")]
        public bool SNMPTrap4Active
        {
            get { return _SNMPTrap4Active; }
            set { _SNMPTrap4Active = value; }
        }
        private bool _SNMPTrap4Active = false;

        [DBProp("SNMPTrapPort1")]
        public int SNMPTrapPort1
        {
            get { return _SNMPTrapPort1; }
            set { _SNMPTrapPort1 = value; }
        }
        private int _SNMPTrapPort1 = 0;

        [DBProp("SNMPTrapPort2")]
        public int SNMPTrapPort2
        {
            get { return _SNMPTrapPort2; }
            set { _SNMPTrapPort2 = value; }
        }
        private int _SNMPTrapPort2 = 0;

        [DBProp("SNMPTrapPort3")]
        public int SNMPTrapPort3
        {
            get { return _SNMPTrapPort3; }
            set { _SNMPTrapPort3 = value; }
        }
        private int _SNMPTrapPort3 = 0;

        [DBProp("SNMPTrapPort4")]
        public int SNMPTrapPort4
        {
            get { return _SNMPTrapPort4; }
            set { _SNMPTrapPort4 = value; }
        }
        private int _SNMPTrapPort4 = 0;

        [DBProp("SNMPCommunityString", MaxLength = 255)]
        public string SNMPCommunityString
        {
            get { return _SNMPCommunityString; }
            set { _SNMPCommunityString = value; }
        }
        private string _SNMPCommunityString = string.Empty;

        [DBProp("MQTTInterfaceActive")]
        public bool MQTTInterfaceActive
        {
            get { return _MQTTInterfaceActive; }
            set { _MQTTInterfaceActive = value; }
        }
        private bool _MQTTInterfaceActive = false;

        [DBProp("MQTTClientID", MaxLength = 255)]
        public string MQTTClientID
        {
            get { return _MQTTClientID; }
            set { _MQTTClientID = value; }
        }
        private string _MQTTClientID = string.Empty;

        [DBProp("MQTTClientTopic", MaxLength = 255)]
        public string MQTTClientTopic
        {
            get { return _MQTTClientTopic; }
            set { _MQTTClientTopic = value; }
        }
        private string _MQTTClientTopic = string.Empty;

        [DBProp("MQTTUser", MaxLength = 255)]
        public string MQTTUser
        {
            get { return _MQTTUser; }
            set { _MQTTUser = value; }
        }
        private string _MQTTUser = string.Empty;

        [DBProp("MQTTPassword", MaxLength = 255)]
        public string MQTTPassword
        {
            get { return _MQTTPassword; }
            set { _MQTTPassword = value; }
        }
        private string _MQTTPassword = string.Empty;

        [DBProp("MQTTBrokerAddress", MaxLength = 255)]
        public string MQTTBrokerAddress
        {
            get { return _MQTTBrokerAddress; }
            set { _MQTTBrokerAddress = value; }
        }
        private string _MQTTBrokerAddress = string.Empty;

        [DBProp("MQTTPort")]
        public int MQTTPort
        {
            get { return _MQTTPort; }
            set { _MQTTPort = value; }
        }
        private int _MQTTPort = 0;

        [DBProp("MQTTKeepAlive")]
        public int MQTTKeepAlive
        {
            get { return _MQTTKeepAlive; }
            set { _MQTTKeepAlive = value; }
        }
        private int _MQTTKeepAlive = 0;

        [DBProp("MQTTAckTimeout")]
        public int MQTTAckTimeout
        {
            get { return _MQTTAckTimeout; }
            set { _MQTTAckTimeout = value; }
        }
        private int _MQTTAckTimeout = 0;

        [DBProp("MQTTPublicationInterval")]
        public int MQTTPublicationInterval
        {
            get { return _MQTTPublicationInterval; }
            set { _MQTTPublicationInterval = value; }
        }
        private int _MQTTPublicationInterval = 0;

        [DBProp("MQTTQueueFlushLimit")]
        public int MQTTQueueFlushLimit
        {
            get { return _MQTTQueueFlushLimit; }
            set { _MQTTQueueFlushLimit = value; }
        }
        private int _MQTTQueueFlushLimit = 0;

        /// <summary>
        /// This is the last entry of ConfigurationFields. A new configuration property needs an
        /// entry there too, or ResetToDefault will leave it untouched.
        /// </summary>
        [DBProp("MQTTBehaviorFlags")]
        public int MQTTBehaviorFlags
        {
            get { return _MQTTBehaviorFlags; }
            set { _MQTTBehaviorFlags = value; }
        }
        private int _MQTTBehaviorFlags = 0;

        /// <summary>
        /// The configuration fields a new gateway starts with, in page order.
        /// </summary>
        private static readonly string[] ConfigurationFields = new string[]
        {
            "ChannelMask",
            "NetworkIDFilter",
            "ReportInterval",
            "NetworkListInterval",
            "PollInterval",
            "SingleQueueExpiration",
            "GPSReportInterval",
            "ObserveAware",
            "ResetInterval",
            "ServerHostAddress",
            "ServerHostAddress2",
            "Port",
            "Port2",
            "GatewayIP",
            "GatewaySubnet",
            "GatewayDNS",
            "SecondaryDNS",
            "DefaultRouterIP",
            "NTPServerIP",
            "CellAPNName",
            "Username",
            "Password",
            "DisableNetworkOnServerError",
            "GatewayPowerMode",
            "GatewayCommunicationPreference",
            "M1BandMask",
            "NB1BandMask",
            "UMNOProf",
            "SIMAuthType",
            "LedActiveTime",
            "WiFiNetworkCount",
            "TransmitPower",
            "TransmitRate1",
            "TransmitRate2",
            "TransmitRate3",
            "TransmitRateCTS",
            "ServerInterfaceActive",
            "RealTimeInterfaceActive",
            "RealTimeInterfacePort",
            "RealTimeInterfaceTimeout",
            "ModbusInterfaceActive",
            "ModbusInterfacePort",
            "ModbusInterfaceTimeout",
            "NTPInterfaceActive",
            "NTPMinSampleRate",
            "HTTPInterfaceActive",
            "HTTPServiceTimeout",
            "BacnetInterfaceActive",
            "SNMPInterface1Active",
            "SNMPInterface2Active",
            "SNMPInterface3Active",
            "SNMPInterface4Active",
            "SNMPInterfaceAddress1",
            "SNMPInterfaceAddress2",
            "SNMPInterfaceAddress3",
            "SNMPInterfaceAddress4",
            "SNMPInterfacePort1",
            "SNMPInterfacePort2",
            "SNMPInterfacePort3",
            "SNMPInterfacePort4",
            "SNMPTrap1Active",
            "SNMPTrap2Active",
            "SNMPTrap3Active",
            "SNMPTrap4Active",
            "SNMPTrapPort1",
            "SNMPTrapPort2",
            "SNMPTrapPort3",
            "SNMPTrapPort4",
            "SNMPCommunityString",
            "MQTTInterfaceActive",
            "MQTTClientID",
            "MQTTClientTopic",
            "MQTTUser",
            "MQTTPassword",
            "MQTTBrokerAddress",
            "MQTTPort",
            "MQTTKeepAlive",
            "MQTTAckTimeout",
            "MQTTPublicationInterval",
            "MQTTQueueFlushLimit",
            "MQTTBehaviorFlags",
        };

        /// <summary>
        /// Held as 16 bytes; a gateway with no key stored has the blank key (all zero).
        /// </summary>
        [DBProp("SecurityKey")]
        public byte[] SecurityKey
        {
            get
            {
                // The first read replaces null with a new 16-byte array and keeps it, so
                // SecurityKeyString and EqualToSecurityKey never see null.
                if (_SecurityKey == null) _SecurityKey = new byte[16];
                return _SecurityKey;
            }
            // The setter takes any array as is, including one of another length, which the readers
            // then use unchanged. A null is turned back into 16 bytes on the next read.
            set { _SecurityKey = value; }
        }
        private byte[] _SecurityKey = null;

        /// <summary>
        /// The server's public key for secure firmware transfer. A single byte means none has been
        /// generated yet; assigning null clears it.
        /// </summary>
        [DBProp("ServerPublicKey")]
        public byte[] ServerPublicKey
        {
            // When nothing is stored, a one-byte array is built anew on each read and never
            // written into the field.
            get { return _ServerPublicKey ?? new byte[1]; }
            set { _ServerPublicKey = value; }
        }
        private byte[] _ServerPublicKey = null;

        /// <summary>
        /// The security key as hexadecimal text.
        /// </summary>
        public string SecurityKeyString
        {
            // Example: the bytes 0x0A, 0xFF become "0A-FF" in BitConverter and "0AFF" once the
            // dashes are removed. Sixteen bytes give 32 upper-case characters.
            get { return BitConverter.ToString(SecurityKey).Replace("-", ""); }
        }

        public GatewayType GatewayType
        {
            get
            {
                // Reloads when GatewayTypeID has changed since the cached type was loaded, so the
                // property follows edits of the ID. A null result is retried on each read.
                if (_GatewayType == null || _GatewayType.GatewayTypeID != GatewayTypeID)
                    _GatewayType = GatewayType.Load(GatewayTypeID);
                return _GatewayType;
            }
        }
        private GatewayType _GatewayType = null;

        public static Gateway Load(long gatewayID)
        {
            return BaseDBObject.Load<Gateway>(gatewayID);
        }

        /// <summary>
        /// The gateway the cache already holds when it is this one, else the stored one.
        /// </summary>
        public static Gateway Load(long gatewayID, PacketCache cache)
        {
            // Returns the cache's own object rather than a copy, so changes made to it are shared
            // with everyone holding that cache. Any other ID, or a null cache, falls back to a
            // load from the store.
            if (cache != null && cache.Gateway != null && cache.Gateway.GatewayID == gatewayID)
                return cache.Gateway;
            return Load(gatewayID);
        }

        /// <summary>
        /// The gateway with this MAC address (hexadecimal, no separators), or null.
        /// </summary>
        public static Gateway LoadByMAC(string macAddress)
        {
            // The first row returned is taken when several gateways share the MAC, and
            // FirstOrDefault gives null when none does.
            return BaseDBObject.LoadByForeignKey<Gateway>("MacAddress", macAddress).FirstOrDefault();
        }

        /// <summary>
        /// True when the gateway has urgent traffic waiting and should call back at once.
        /// </summary>
        public static bool HasUrgentTraffic(int gatewayID)
        {
            // The int ID is widened to long for Load. A gateway that does not exist counts as
            // having no urgent traffic.
            Gateway gateway = Load(gatewayID);
            return gateway != null && gateway.UrgentTraffic;
        }

        /// <summary>
        /// The MSAPI body that starts a radio (BSN) firmware update: code, gateway ID, firmware
        /// ID and firmware length (4 bytes each, little-endian), then the command flag.
        /// </summary>
        public static byte[] InitiateFirmwareUpdate(long gatewayID, long firmwareID, int length, int command)
        {
            // Layout of the 14 bytes: [0] code, [1..4] gateway ID, [5..8] firmware ID, [9..12]
            // length, [13] command. For example, gateway 300 (0x12C) gives bytes 1 to 4 as 2C 01
            // 00 00 on a little-endian machine.
            byte[] body = new byte[14];
            body[0] = MSAPI.CMD_BSNFIRMWAREUPDATE_REQUEST;
            // Convert.ToUInt32 throws OverflowException for values below 0 or above 4294967295, so
            // IDs out of that range fail here rather than being cut to four bytes. The same holds
            // for the firmware ID and for a negative length.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gatewayID)), 0, body, 1, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(firmwareID)), 0, body, 5, 4);
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(length)), 0, body, 9, 4);
            // Convert.ToByte throws OverflowException for a command outside 0 to 255.
            body[13] = Convert.ToByte(command);
            return body;
        }

        /// <summary>
        /// The MSAPI body of the one-time auto configuration command: application command code,
        /// gateway ID, command type 1, then the activation time in minutes (2 bytes).
        /// </summary>
        public static byte[] getAutoConfigCommand(long gatewayID, int autoConfigActionCommandTime)
        {
            // Layout of the 8 bytes: [0] code, [1..4] gateway ID, [5] command type, [6..7] time; a
            // time of 5 becomes 05 00.
            byte[] body = new byte[8];
            body[0] = MSAPI.CMD_APPCMD_REQUEST;
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt32(gatewayID)), 0, body, 1, 4);
            body[5] = 1;
            // Convert.ToUInt16 throws OverflowException unless the time lies in 0 to 65535.
            Array.Copy(BitConverter.GetBytes(Convert.ToUInt16(autoConfigActionCommandTime)), 0, body, 6, 2);
            return body;
        }

        public void MarkClean()
        {
            // Clears IsDirty and also withdraws any pending RequestConfigPage. Neither overload
            // saves.
            MarkClean(false);
        }

        /// <summary>
        /// The configuration page is now current on both sides; requestConfigPage asks the gateway
        /// to send its page once more.
        /// </summary>
        public void MarkClean(bool requestConfigPage)
        {
            IsDirty = false;
            RequestConfigPage = requestConfigPage;
        }

        /// <summary>
        /// Puts the configuration fields back to the values of a new gateway (as after a factory
        /// reset); isDirty queues the page to be sent to the gateway.
        /// </summary>
        public void ResetToDefault(bool isDirty)
        {
            // A fresh Gateway supplies the initializer values, so the defaults live only in the
            // field initializers. Fields outside ConfigurationFields, such as IDs, keys, readings
            // and command flags, are left alone.
            Gateway defaults = new Gateway();
            foreach (string name in ConfigurationFields)
            {
                // Looked up by name at run time. A name in ConfigurationFields with no matching
                // public property makes GetProperty return null, and the next line then throws
                // NullReferenceException.
                System.Reflection.PropertyInfo prop = typeof(Gateway).GetProperty(name);
                prop.SetValue(this, prop.GetValue(defaults, null), null);
            }
            // Set after the copy, because IsDirty is not among the copied fields. Nothing is saved
            // here.
            IsDirty = isDirty;
        }

        /// <summary>
        /// The WIFI credential in slot 1-3; a new unsaved one when the slot is empty.
        /// </summary>
        public GatewayWIFICredential WifiCredential(int slot)
        {
            // Loads every credential of the gateway and picks the slot in memory, and the first
            // one wins when a slot occurs twice. The slot number is not range-checked, so any int
            // is simply looked up.
            GatewayWIFICredential credential = GatewayWIFICredential.LoadByGatewayID(GatewayID).FirstOrDefault(c => c.Slot == slot);
            if (credential == null)
                credential = new GatewayWIFICredential { GatewayID = GatewayID, Slot = slot };
            return credential;
        }

        public bool EqualToSecurityKey(byte[] key)
        {
            // A null key gives false. Otherwise the two arrays must have the same length and the
            // same bytes in order, and the getter guarantees the left side is never null.
            return key != null && SecurityKey.SequenceEqual(key);
        }

        /// <summary>
        /// Elliptic-curve Diffie-Hellman on P-256 with the gateway's public key (64 bytes: X then
        /// Y, big-endian): a new server key pair is made, the shared secret's SHA-256 gives the new
        /// session key (first 16 bytes) and IV counter (last 16), the gateway's key is kept as
        /// CurrentPublicKey, and the server's public key (64 bytes, same form) is returned for
        /// the gateway to do the same.
        /// </summary>
        public byte[] GenerateNewEncryptionKeys(byte[] gatewayPublicKey)
        {
            Org.BouncyCastle.Asn1.X9.X9ECParameters curve = Org.BouncyCastle.Asn1.Nist.NistNamedCurves.GetByName("P-256");
            Org.BouncyCastle.Crypto.Parameters.ECDomainParameters domain = new Org.BouncyCastle.Crypto.Parameters.ECDomainParameters(curve.Curve, curve.G, curve.N, curve.H);

            Org.BouncyCastle.Crypto.Generators.ECKeyPairGenerator generator = new Org.BouncyCastle.Crypto.Generators.ECKeyPairGenerator();
            // A new random server key pair is made on each call. Its private key is held only in
            // this local and is not stored, so the derived keys cannot be rebuilt later.
            generator.Init(new Org.BouncyCastle.Crypto.Parameters.ECKeyGenerationParameters(domain, new Org.BouncyCastle.Security.SecureRandom()));
            Org.BouncyCastle.Crypto.AsymmetricCipherKeyPair serverKeys = generator.GenerateKeyPair();

            // Prefixing 0x04 turns the raw 64-byte X and Y into the uncompressed point encoding
            // DecodePoint reads. A gatewayPublicKey shorter than 64 bytes makes Array.Copy throw.
            byte[] encodedPoint = new byte[65];
            encodedPoint[0] = 0x04;
            Array.Copy(gatewayPublicKey, 0, encodedPoint, 1, 64);
            Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters gatewayKey = new Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters(curve.Curve.DecodePoint(encodedPoint), domain);

            Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement agreement = new Org.BouncyCastle.Crypto.Agreement.ECDHBasicAgreement();
            agreement.Init(serverKeys.Private);
            // The shared X coordinate is padded to exactly 32 bytes with leading zeros, so a
            // secret whose top byte is zero still hashes to the same value on both sides.
            byte[] secret = Org.BouncyCastle.Utilities.BigIntegers.AsUnsignedByteArray(32, agreement.CalculateAgreement(gatewayKey));

            byte[] hash;
            using (System.Security.Cryptography.SHA256 sha = System.Security.Cryptography.SHA256.Create())
                hash = sha.ComputeHash(secret);
            // The hash is split into bytes 0 to 15 for the key and 16 to 31 for the IV counter,
            // and the gateway has to split its hash the same way. The properties are only set
            // here, not saved.
            CurrentEncryptionKey = hash.Take(16).ToArray();
            CurrentEncryptionIVCounter = hash.Skip(16).ToArray();
            // Take(64) keeps only the first 64 bytes if the caller passed more.
            CurrentPublicKey = gatewayPublicKey.Take(64).ToArray();

            // GetEncoded(false) yields 0x04 followed by the 32-byte X and the 32-byte Y. Skip(1)
            // drops the prefix, leaving 64 bytes in the same form the gateway sent.
            return ((Org.BouncyCastle.Crypto.Parameters.ECPublicKeyParameters)serverKeys.Public).Q.GetEncoded(false).Skip(1).ToArray();
        }
    }
}
