/*
 * Carries one bootloader report for a sensor: a 16-bit command code, a 16-bit sector number and an
 * integer status, all fixed at construction and read-only afterwards.
 */
using System;

namespace Belvador
{
    public class BootloaderEventArgs : EventArgs
    {
        private long _SID;
        private ushort _Command;
        private ushort _Sector;
        private int _Status;

        public long SID { get { return _SID; } }
        public ushort Command { get { return _Command; } }
        public ushort Sector { get { return _Sector; } }
        public int Status { get { return _Status; } }

        public BootloaderEventArgs(long sid, ushort cmd, ushort sector, int status)
        {
            _SID = sid;
            _Command = cmd;
            _Sector = sector;
            _Status = status;
        }
    }
}
