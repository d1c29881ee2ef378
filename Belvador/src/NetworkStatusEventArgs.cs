/*
 * Reports a snapshot of network status keyed by APSID: device count, selected channel, network ID,
 * current mode and a status code. The six constructor arguments map one to one onto read-only
 * properties, and none of the values is validated.
 */
using System;

namespace Belvador
{
    public class NetworkStatusEventArgs : EventArgs
    {
        private long _APSID;
        private int _NetDevCount;
        private int _SelectedChannel;
        private int _NetworkID;
        private int _CurrentMode;
        private int _Status;

        public long APSID
        {
            get
            {
                return _APSID;
            }
        }

        public int NetDevCount
        {
            get
            {
                return _NetDevCount;
            }
        }

        public int SelectedChannel
        {
            get
            {
                return _SelectedChannel;
            }
        }

        public int NetworkID
        {
            get
            {
                return _NetworkID;
            }
        }

        public int CurrentMode
        {
            get
            {
                return _CurrentMode;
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
        /// The five int parameters share a type, so passing them in the wrong order still compiles
        /// but stores each value under the wrong property.
        /// </summary>
        public NetworkStatusEventArgs(long apsid, int devcount, int chan, int nid, int mode, int status)
        {
            _APSID = apsid;
            _NetDevCount = devcount;
            _SelectedChannel = chan;
            _NetworkID = nid;
            _CurrentMode = mode;
            _Status = status;
        }
    }
}
