using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;

namespace EllaTix
{
    public static class Cryptography
    {

        //WARNING CHANGING THESE WILL MEAN ENCRYPTED VALUES WILL NOT DECRYPT
        static string m_Key1 = "ENCRYPTION_KEY_PLACEHOLDER";
        static string m_Key2 = "ENCRYPTION_KEY_PLACEHOLDER";


        #region Encryption

        public static string DoubleEncrypt(this string original)
        {
            return _Encrypt(_Encrypt(original, m_Key1), m_Key2);
        }

        public static string DoubleDecrypt(this string encrypted)
        {
            return _Decrypt(_Decrypt(encrypted, m_Key2), m_Key1);
        }


        public static string Encrypt(this string original)
        {
            return _Encrypt(original, m_Key1);
        }

        public static string Decrypt(this string encrypted)
        {
            return _Decrypt(encrypted, m_Key1);
        }

        public static string Encrypt(this string original, string key)
        {
            return _Encrypt(original, key);
        }

        public static string Decrypt(this string encrypted, string key)
        {
            return _Decrypt(encrypted, key);
        }

        #endregion

        #region Private

        static string _Encrypt(string original, string sKey)
        {
            if (original == string.Empty)
                return string.Empty;

            // ASCII Encode strings
            ASCIIEncoding ASCII = new ASCIIEncoding();
            // Initialize the Rijndael Cryptography Algorithm
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            // Create Non Secret Binary Initialization Vector
            byte[] IV = ASCII.GetBytes("RedefineImpossib");
            // Secret Key must be 32 characters for AES 256; pad it out appropriately
            while (sKey.Length < 32)
            {
                sKey += sKey;
            }
            byte[] Key = ASCII.GetBytes(sKey.Substring(0, 32));
            RijndaelCipher.Key = Key;
            RijndaelCipher.IV = IV;

            // Convert the plain text to byte array format
            byte[] PlainText = ASCII.GetBytes(original);
            // create cipher text
            ICryptoTransform Encryptor = RijndaelCipher.CreateEncryptor(Key, IV);
            MemoryStream msEncrypt = new MemoryStream();
            CryptoStream csEncrypt = new CryptoStream(msEncrypt, Encryptor, CryptoStreamMode.Write);
            csEncrypt.Write(PlainText, 0, PlainText.Length);
            csEncrypt.FlushFinalBlock();

            return Convert.ToBase64String(msEncrypt.ToArray());
        }

        static string _Decrypt(string encrypted, string sKey)
        {
            if (encrypted == string.Empty)
                return string.Empty;

            // ASCII encode string
            ASCIIEncoding ASCII = new ASCIIEncoding();
            // Initialize the Rijndael Cryptography Algorithm
            RijndaelManaged RijndaelCipher = new RijndaelManaged();
            // Create Non Secret Binary Initialization Vector
            byte[] IV = ASCII.GetBytes("RedefineImpossib");
            // Secret Key must be 32 characters for AES 256; pad it out appropriately
            while (sKey.Length < 32)
            {
                sKey += sKey;
            }
            byte[] Key = ASCII.GetBytes(sKey.Substring(0, 32));
            RijndaelCipher.Key = Key;
            RijndaelCipher.IV = IV;

            // Convert base64 string to byte string
            byte[] Encrypted = Convert.FromBase64String(encrypted);
            ICryptoTransform Decryptor = RijndaelCipher.CreateDecryptor(Key, IV);
            MemoryStream msDecrypt = new MemoryStream(Encrypted);
            CryptoStream csDecrypt = new CryptoStream(msDecrypt, Decryptor, CryptoStreamMode.Read);
            byte[] FromEncryption = new byte[Encrypted.Length];
            int total = 0, n;
            while ((n = csDecrypt.Read(FromEncryption, total, FromEncryption.Length - total)) > 0)
                total += n;

            return ASCII.GetString(FromEncryption, 0, total).TrimEnd("\0".ToCharArray());
        }

        #endregion
    }
}
