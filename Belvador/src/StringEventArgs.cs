using System;

namespace Belvador
{
    /// <summary>
    /// One line of text for the output and log channels of RendaDex.
    /// </summary>
    public class StringEventArgs : EventArgs
    {
        private string _Message;

        public string Message
        {
            get
            {
                return _Message;
            }
        }

        public StringEventArgs(string message)
        {
            _Message = message;
        }
    }
}
