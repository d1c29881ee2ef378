namespace Belvador
{
    public partial class PacketCache
    {
        /// <summary>
        /// Puts an already loaded sensor into the cache, so LoadSensor does not load it again.
        /// </summary>
        public void AddSensor(Sensor sensor)
        {
            _Sensors[sensor.SensorID] = sensor;
        }
    }
}
