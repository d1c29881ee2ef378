using System;
using System.Collections.Generic;

namespace Belvador
{
    /// <summary>
    /// What the server learns while handling one gateway packet: the gateway, the records made for
    /// it, and the sensors loaded on the way, so each sensor is loaded once per packet.
    /// </summary>
    public partial class PacketCache
    {
        private DateTime _Created = DateTime.UtcNow;
        private Dictionary<long, Sensor> _Sensors = new Dictionary<long, Sensor>();

        public Gateway Gateway { get; set; }
        public GatewayMessage GatewayMessage { get; set; }
        public GatewayLocation GatewayLocation { get; set; }
        public List<DataMessage> DataMessages { get; set; } = new List<DataMessage>();
        public List<NotificationRecorded> RecordedNotifications { get; set; } = new List<NotificationRecorded>();

        /// <summary>
        /// Milliseconds since the packet's handling began.
        /// </summary>
        public double ProcessingTime
        {
            get { return DateTime.UtcNow.Subtract(_Created).TotalMilliseconds; }
        }

        /// <summary>
        /// The sensor from this packet's cache, loaded on first use; null when there is none.
        /// </summary>
        public Sensor LoadSensor(long sensorID)
        {
            Sensor sensor;
            if (!_Sensors.TryGetValue(sensorID, out sensor))
            {
                sensor = Sensor.Load(sensorID);
                if (sensor != null)
                    _Sensors[sensorID] = sensor;
            }
            return sensor;
        }
    }
}
