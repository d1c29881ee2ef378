namespace BaseApplication
{
    /// <summary>
    /// Labels for the sections of configuration bytes within a sensor message.
    /// </summary>
    public enum eConfigSection
    {
        /// <summary>
        /// The values are not contiguous. Each section carries its own fixed number, and 26 and 27
        /// are unused.
        /// </summary>
        General_1 = 24,
        General_2 = 25,
        Profile_1 = 28,
        Profile_2 = 29
    }
}
