namespace BaseApplication
{
    /// <summary>
    /// Firmware Release Types for a platform.
    /// </summary>
    public enum eFirmwareGeneration
    {
        /// <summary>
        /// Values start at 1, so a default of 0 is not a named generation.
        /// </summary>
        Commercial = 1,
        Alta = 2,
        Wifi = 3,
        POEX = 4
    }
}
