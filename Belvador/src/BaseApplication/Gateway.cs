using System.Collections.Generic;
using System;

namespace BaseApplication
{
    /// <summary>
    /// Plain settings holder for one gateway. Nothing is checked on write; only PollInterval
    /// filters its value, and only when it is read.
    /// </summary>
    public class Gateway
    {
        public bool PendingActionControlCommand = false;
        /// <summary>
        /// Not initialised here, so this stays null until a caller assigns a list, unlike
        /// Sensor.ActionControlCommands, which creates its list on first read.
        /// </summary>
        public List<byte[]> ActionControlCommands;

        /// <summary>
        /// Property GatewayID uint
        /// Property GatewayType eGatewayType
        /// Property RadioFirmwareVersion string 
        /// Property GatewayFirmwareVersion string 
        /// Property ExternalIdentifier string
        /// Property ReportInterval double
        /// Property ServerHostAddress string
        /// Property Port Integer
        /// Property GatewayIP string
        /// Property GatewaySubnet string
        /// Property DefaultRouterIP string
        /// Property GatewayDNS string 
        /// Property SecondaryDNS string
        /// Property NetworkListInterval double
        /// Property ObserveAware bool
        /// Property IsDirty bool
        /// Property PollInterval double
        /// Property HasUrgentTraffic bool
        /// Property SendResetNetworkRequest bool
        /// Property LastSequence int
        /// Property PreSharedKey Byte[]
        /// Property EncryptionKey Byte[]
        /// Property EncryptionIV Byte[]
        /// Property DecryptFailureDate DateTime
        /// Property AutoConfigTime UInt16
        /// Property SingleQueueExpiration double
        /// Property DisableNetworkOnServerError bool
        /// Property CellAPNName string
        /// Property Username string
        /// Property Password string
        /// Property SensorID long
        /// protected List of uint
        /// </summary>
        public uint GatewayID { get; set; }
        public eGatewayType GatewayType { get; set; }
        public string RadioFirmwareVersion { get; set; }
        public string GatewayFirmwareVersion { get; set; }
        public string ExternalIdentifier { get; set; }
        public double ReportInterval { get; set; }
        /// <summary>
        /// Defaults to 12 * 60 = 720, the same upper bound that PollInterval accepts.
        /// </summary>
        public double GPSReportInterval = 12 * 60;
        public string ServerHostAddress { get; set; }
        public int Port { get; set; }
        public string GatewayIP { get; set; }
        public string GatewaySubnet { get; set; }
        public string DefaultRouterIP { get; set; }
        public string GatewayDNS { get; set; }
        public string SecondaryDNS { get; set; }
        public double NetworkListInterval { get; set; }
        public bool ObserveAware { get; set; }
        public bool IsDirty { get; set; }
        protected double _PollInterval = 0;
        public double PollInterval
        {
            get
            {
                // Any stored value outside 0..720 reads back as 0, so what you read can differ
                // from what you wrote. For example, setting 800 or -1 reads back as 0.
                return _PollInterval >= 0 && _PollInterval <= (12 * 60) ? _PollInterval : 0;
            }
            set
            {
                _PollInterval = value;
            }
        }
        public bool HasUrgentTraffic { get; set; }
        public bool SendResetNetworkRequest { get; set; }
        public int LastSequence { get; set; }
        public byte[] PreSharedKey { get; set; }
        public byte[] EncryptionKey { get; set; }
        public byte[] EncryptionIV { get; set; }
        public DateTime DecryptFailureDate { get; set; }
        /// <summary>
        /// Starts at 5 on every new instance, while AutoConfigTime starts at 0.
        /// </summary>
        public ushort AutoConfigCommandTime = 5;
        public ushort AutoConfigTime { get; set; }
        public double SingleQueueExpiration { get; set; }
        public bool DisableNetworkOnServerError { get; set; }
        public string CellAPNName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
        public long SensorID { get; set;}

        protected List<uint> sensorIDs;
    }
}
