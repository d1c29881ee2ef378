/*
 * Links a sensor ID to a parent ID and can also carry payload bytes; all three are set once in the
 * constructor.
 */
using System;

namespace Belvador
{
    public class ParentMessageEventArgs : EventArgs
    {
        private long _SensorID;
        private long _ParentID;
        private byte[] _Payload;

        public long SensorID { get { return _SensorID; } }
        public long ParentID { get { return _ParentID; } }
        public byte[] Payload { get { return this._Payload; } }

        /// <summary>
        /// Leaving out payload leaves Payload null, so readers must check it before use.
        /// </summary>
        public ParentMessageEventArgs(long sensorID, long parentID, byte[] payload = null)
        {
            _SensorID = sensorID;
            _ParentID = parentID;
            _Payload = payload;
        }
    }
}
