using System.Diagnostics;

namespace EllaTix
{
    public static class RIEventLog
    {
        /// <summary>
        /// Creating an event source needs administrative rights, and a new source may not be usable
        /// right away in the same process.
        /// </summary>
        public static void WriteEntry(string message)
        {
            // Create the source, if it does not already exist.
            if (!EventLog.SourceExists("EllaTixLogSource"))
            {
                EventLog.CreateEventSource("EllaTixLogSource", "EllaTixLog");
            }

            // Create an EventLog instance and assign its source.
            EventLog myLog = new EventLog();
            myLog.Source = "EllaTixLogSource";
            myLog.Log = "EllaTixLog";
            myLog.WriteEntry(message);
        }
    } 
}
