/*
 * Holds one sensor status report: a 64-bit ID, a 16-bit sensor type and an integer status, each
 * set by the constructor and read only through getters.
 */
using System;

namespace Belvador
{
    public class SensorStatusEventArgs : EventArgs
    {
        private long _ID;
        private ushort _SensorType;
        private int _Status;


        public long ID
        {
            get
            {
                return _ID;
            }
        }
        public ushort SensorType
        {
            get
            {
                return _SensorType;
            }
        }
        public int Status
        {
            get
            {
                return _Status;
            }
        }

        /// <summary>
        /// The parameter SensorType has the same name as the property, but the assignment writes to
        /// the underscore field, so there is no name clash.
        /// </summary>
        public SensorStatusEventArgs(long id, ushort SensorType, int status)
        {
            _ID = id;
            _SensorType = SensorType;
            _Status = status;
        }
    }
}
