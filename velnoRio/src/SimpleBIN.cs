/*
 * Computes a CRC-32 checksum of a byte array as an extension method, starting the register at all
 * ones and inverting the final value.
 */
namespace velnoRio
{
    public static class SimpleBIN
    {
        public static uint Calc_CRC32(this byte[] msg)
        {
            return Calc_CRC32_internal(0xFFFFFFFF, msg) ^ 0xFFFFFFFF;
        }

        private static uint Calc_CRC32_internal(uint crc, byte[] msg)
        {
            for (int i = 0; i < msg.Length; i++)
            {
                crc ^= (uint)msg[i];
                // Repeat for all 8 bits
                for (int j = 0; j < 8; j++)
                {
                    // This is the reflected bitwise form: a set low bit is shifted out and the
                    // polynomial is XORed in, eight times per byte.
                    if ((crc & (uint)1) != 0)
                        crc = (crc >> 1) ^ 0xEDB88320;
                    else
                        crc >>= 1;
                }
            }
            return crc;
        }


    }
}
