namespace Belvador
{
    /// <summary>
    /// An application whose reading depends on settings stored for the sensor; the server hands it
    /// the sensor before the reading is serialized.
    /// </summary>
    public interface ISensorAttribute
    {
        void SetSensorAttributes(long sensorID);
    }
}
