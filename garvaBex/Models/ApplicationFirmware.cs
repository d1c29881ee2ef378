using System;


namespace garvaBex.Models
{
    public class ApplicationFirmware
    {
        /// <summary>
        /// Sets nothing, so both IDs start at 0 and Version at null until assigned.
        /// </summary>
        public ApplicationFirmware()
        { }

        public long FirmwareID { get; set; }
        public string Version { get; set; }
        public long ApplicationID { get; set; }
    }
}
