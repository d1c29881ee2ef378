namespace BaseApplication
{
    /// <summary>
    /// Listener Protocol Types
    /// </summary>
    public enum eMineListenerProtocol
    {
        /// <summary>
        /// Zero, the default value of the enum, means listening on both TCP and UDP.
        /// </summary>
        TCPAndUDP = 0,
        TCP = 1,
        UDP = 2
    }
}
