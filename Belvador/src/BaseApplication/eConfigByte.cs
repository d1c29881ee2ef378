namespace BaseApplication
{
    /// <summary>
    /// A source of configuration bytes across configuration sections.
    /// </summary>
    public enum eConfigByte
    {
        Byte_1 = 1,
        Byte_2 = 2,
        Byte_3 = 3,
        Byte_4 = 4,
        /// <summary>
        /// Two-byte pairs are encoded as both byte numbers in decimal, so 12 means bytes 1 and 2
        /// and 34 means bytes 3 and 4.
        /// </summary>
        Byte_1and2 = 12,
        Byte_3and4 = 34
    }
}
