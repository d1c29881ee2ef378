namespace Belvador
{
    /// <summary>
    /// The rice-bin tilt/latch sensor profile.
    /// </summary>
    public static partial class RiceTilt
    {
        /// <summary>
        /// Its application ID (98 in the application table, _ApplicationBase.GetType).
        /// </summary>
        public static long BelvadorApplicationID
        {
            get { return 98; }
        }
    }
}
