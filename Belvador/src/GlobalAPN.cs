using System;

namespace Belvador
{
    /// <summary>
    /// State of the one gateway attached over USB, shared by RendaDex, MSAPI and MSP.
    /// </summary>
    public static class GlobalAPN
    {
        public static bool present;
        public static bool active;
        public static bool APNCommValid;
        public static bool NetworkForming;
        public static bool NetworkReady;

        /// <summary>
        /// "1.0" for the MSP protocol, "2.0" for MSAPI.
        /// </summary>
        public static string VersionEnumerator;
        public static int ProtocolVersion;

        /// <summary>
        /// SID is the gateway's own ID, CID the coordinator's.
        /// </summary>
        public static UInt32 SID;
        public static UInt32 CID;
        public static int NetDevCount;
        public static int Channel;
        public static int NetIDFilter;

        static GlobalAPN()
        {
            Reset();
        }

        /// <summary>
        /// Back to the state of no gateway attached.
        /// </summary>
        public static void Reset()
        {
            present = false;
            active = false;
            APNCommValid = false;
            NetworkForming = false;
            NetworkReady = false;
            VersionEnumerator = "1.0";
            ProtocolVersion = 0;
            SID = 0;
            CID = 0;
            NetDevCount = 0;
            Channel = 0;
            NetIDFilter = 0;
        }
    }
}
