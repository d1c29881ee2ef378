using System;
using System.Text;

namespace Belvador
{
    public static class CRC8
    {
        /// <summary>
        /// Calculate crc8 value of an array with pass array as a String pass the string through the byte Encoder
        /// then convert to Array and pass to this function (size of packet) becomes length of the input string or the array.
        /// </summary>
        /// <param name="p">Input array or data to be crc'd</param>
        /// <param name="len">length of array or packet</param>
        /// <returns></returns>
        public static byte ReturnCRC(byte[] p, int len)
        {
            byte crc = 0x00;
            for (int iterCntr = 0; iterCntr < len; iterCntr++)
                crc = AddStep2CRC(crc, p[iterCntr]);
            return crc;
        }    

        /// <summary>
        /// This function adds a byte to an existing CRC.  It is performed by taking the existing byte, adding the new byte, then shifting.  If the shift pushes a one off the MSB, that is XOR'd with 0x97.
        ///  loop through for all of 8-bits
        /// </summary>
        /// <param name="crc">existing CRC value</param>
        /// <param name="NextByte">additional byte</param>
        /// <returns></returns>
        public static byte AddStep2CRC(byte crc, byte NextByte)
        {           
            // The new byte is folded in before shifting, so each byte is processed MSB first with
            // polynomial 0x97. Example: crc 0x00 and byte 0x80 gives 0x80, whose first shift drops
            // the top bit and yields 0x97.
            crc ^= NextByte;  
            for (int iterCntr = 8; iterCntr > 0; iterCntr--)  //loop through for all of 8-bits
            {
                // The top bit is tested before shifting because the byte cast drops it; the XOR
                // with 0x97 stands in for that lost bit.
                if ((crc & 0x80) == 0x080)
                    crc = (byte)((crc << 1) ^ 0x97);
                else
                    crc <<= 1;            
            }
            return crc;
        }

    }

}
