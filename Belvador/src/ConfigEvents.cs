using System;

namespace Belvador
{
    /// <summary>
    /// Event available when the sensor has acknowledged writing the specified section of its config
    /// </summary>
    public class WriteConfigEventArgs : EventArgs
    {
        /// <summary>
        /// Sent once the sensor acknowledges writing one config section; the section number is
        /// passed through unchanged.
        /// </summary>
        private long _SensorID = 0;
        private int _ConfigSection;

        public long SensorID { get { return _SensorID; } }
        public int ConfigSection { get { return _ConfigSection; } }

        public WriteConfigEventArgs(long sensorID, int configSection)
        {
            _SensorID = sensorID;
            _ConfigSection = configSection;
        }
    }

    /// <summary>
    /// Event available when the sensor has delivered it's config
    /// </summary>
    public class ReadConfigEventArgs : EventArgs
    {
        /// <summary>
        /// Carries one config section read back from the sensor. Data is kept by reference and may
        /// be null.
        /// </summary>
        private long _SensorID = 0;
        private int _ConfigSection;
        private byte[] _Data = null;

        public long SensorID { get { return _SensorID; } }
        public int ConfigSection { get { return _ConfigSection; } }
        public byte[] Data { get { return _Data; } }

        public ReadConfigEventArgs(long sensorID, int configSection, byte[] data)
        {
            _SensorID = sensorID;
            _ConfigSection = configSection;
            _Data = data;
        }
    }
}
