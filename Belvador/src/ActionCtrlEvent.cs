/*
 * Two classes pass a sensor identifier to handlers. The first holds only that identifier. The
 * second adds an action command code, a success flag and a data buffer. Each value is set once in
 * the constructor and exposed through a get-only property.
 */
using System;

namespace Belvador
{
    public class SensorIDEventArgs : EventArgs
    {
        private long _SID;

        public long SID { get { return _SID; } }

        public SensorIDEventArgs(long sid)
        {
            _SID = sid;
        }
    }

    public class ActionCtrlEventArgs : EventArgs
    {
        private long _SID;
        private Int32 _ActionCommand;
        private bool _isSuccess;
        private byte[] _Data;

        public long SID { get { return _SID; } }
        /// <summary>
        /// command response to the Action Control
        /// </summary>
        public Int32 ActionCommand { get { return _ActionCommand; } }
        /// <summary>
        /// command response to the Action Control Success or Failure
        /// </summary>
        public bool isSuccess { get { return _isSuccess; } }
        public byte[] Data { get { return _Data; } }

        /// <summary>
        /// The data array is stored as the same object that was passed in, not a copy, so Data
        /// returns that array and may be null.
        /// </summary>
        public ActionCtrlEventArgs(long sid, Int32 actionCommand, bool isSuccess, byte[] data)
        {
            _SID = sid;
            _ActionCommand = actionCommand;
            _isSuccess = isSuccess;
            _Data = data;
        }
    }
}
