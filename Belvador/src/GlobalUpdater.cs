using System;

namespace Belvador
{
    /// <summary>
    /// The firmware image being sent to a sensor's bootloader, cut into 32-byte sectors. CurrentAddress
    /// is the number of the sector last handed out.
    /// </summary>
    public static class GlobalUpdater
    {
        public const int SectorSize = 32;

        public static long ID;
        public static UInt16 CurrentAddress;
        public static int WritesCompleted;
        public static string Result = string.Empty;

        private static byte[] _Image;
        private static int _Sector = -1;

        public static void StartUpdater(long id, byte[] image)
        {
            ID = id;
            _Image = image;
            _Sector = -1;
            CurrentAddress = 0;
            WritesCompleted = 0;
            Result = string.Empty;
        }

        /// <summary>
        /// The next sector, or null when the image is done.
        /// </summary>
        public static byte[] NextSector()
        {
            if (_Image == null || (_Sector + 1) * SectorSize >= _Image.Length)
                return null;

            _Sector++;
            CurrentAddress = (UInt16)_Sector;
            return GetCurrnetSector();
        }

        /// <summary>
        /// The sector last handed out, again; a short last sector is padded with 0xFF (erased flash).
        /// </summary>
        public static byte[] GetCurrnetSector()
        {
            if (_Image == null || _Sector < 0)
                return null;

            byte[] sector = new byte[SectorSize];
            for (int i = 0; i < sector.Length; i++)
                sector[i] = 0xFF;

            int start = _Sector * SectorSize;
            Array.Copy(_Image, start, sector, 0, Math.Min(SectorSize, _Image.Length - start));
            return sector;
        }

        public static void EndUpdater(string result)
        {
            Result = result;
            RendaDex.WriteInfoToLog(null, String.Format("Firmware update of {0}: {1}, {2} sectors written", ID, result, WritesCompleted));
            ID = 0;
            _Image = null;
            _Sector = -1;
        }
    }
}
