using System;
using System.Security.Cryptography;

namespace Belvador
{
    /// <summary>
    /// AES-128 in CBC mode with no padding, as the gateways use it: the packet code pads each
    /// payload to whole 16-byte blocks itself and carries the original length in its last two bytes.
    /// </summary>
    public static partial class GW_Encryption
    {
        public static byte[] Encrypt128(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform transform = aes.CreateEncryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        public static byte[] Decrypt128(byte[] data, byte[] key, byte[] iv)
        {
            using (Aes aes = Create(key, iv))
            using (ICryptoTransform transform = aes.CreateDecryptor())
                return transform.TransformFinalBlock(data, 0, data.Length);
        }

        private static Aes Create(byte[] key, byte[] iv)
        {
            Aes aes = Aes.Create();
            aes.Mode = CipherMode.CBC;
            aes.Padding = PaddingMode.None;
            aes.Key = Slice(key);
            aes.IV = Slice(iv);
            return aes;
        }

        public static byte[] KeyGenerator()
        {
            return Random(16);
        }

        public static byte[] IVGenerator()
        {
            return Random(16);
        }

        private static byte[] Random(int length)
        {
            byte[] bytes = new byte[length];
            using (RandomNumberGenerator rnd = RandomNumberGenerator.Create())
                rnd.GetBytes(bytes);
            return bytes;
        }

        private static byte[] Slice(byte[] bytes)
        {
            byte[] first = new byte[16];
            Array.Copy(bytes, first, 16);
            return first;
        }
    }
}
