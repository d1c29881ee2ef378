using System;

namespace EllaTix
{
    /// <summary>
    /// This will be thrown if an an exception cannot be logged during the call to the logging routine.
    /// </summary>
    public class UnableToLogExeption : Exception
    {
        /// <summary>
        /// Keeps the failure from the logging attempt as the inner exception.
        /// </summary>
        public UnableToLogExeption(Exception innerException)
            :base("Unable to log Exception", innerException)
        { }

    }
}
