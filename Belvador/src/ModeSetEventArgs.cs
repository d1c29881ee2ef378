/*
 * Wraps a single integer mode value, set in the constructor and exposed read-only through Mode.
 */
using System;

namespace Belvador
{
    public class ModeSetEventArgs : EventArgs
    {
        private int _Mode;


        public int Mode
        {
            get
            {
                return _Mode;
            }
        }

        public ModeSetEventArgs(int mode)
        {
            _Mode = mode;
        }
    }
}
