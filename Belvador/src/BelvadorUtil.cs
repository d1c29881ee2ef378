using System;
using System.Linq;
using System.Xml.Linq;
using EllaTix;

namespace Belvador
{
    public static partial class BelvadorUtil
    {
        /// <summary>
        /// True when the database answers a query.
        /// </summary>
        public static bool CheckDBConnection()
        {
            try
            {
                Database.ExecuteScalar<object>("SELECT 1");
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// The ConfigData switch "UseEncryption" [True]: gateway key exchange and stored passwords.
        /// </summary>
        public static bool UseEncryption()
        {
            return ConfigData.AppSettings("UseEncryption", "True").ToBool();
        }

        public static string FormatBytesToStringArray(byte[] b)
        {
            return ExtentionMethods.FormatBytesToStringArray(b);
        }

        public static byte[] FormatStringToByteArray(string s)
        {
            return ExtentionMethods.FormatStringToByteArray(s);
        }

        /// <summary>
        /// Copies data into a fixed-size config field of buffer at offset, at most maxLength bytes;
        /// the rest of the field keeps its bytes.
        /// </summary>
        public static void FillVariableLengthConfig(ref byte[] buffer, int offset, int maxLength, byte[] data)
        {
            Array.Copy(data, 0, buffer, offset, Math.Min(maxLength, data.Length));
        }

        /// <summary>
        /// A session token of the MEA API (ConfigData "MEA_API_Location", "MEA_API_Auth_Guid").
        /// </summary>
        public static string GetMEATempAuthToken()
        {
            XDocument doc = XDocument.Load(ConfigData.AppSettings("MEA_API_Location") + "xml?applicationAuthGuid=" + ConfigData.FindValue("MEA_API_Auth_Guid"));
            return doc.Descendants("object").Single().Attribute("auth").Value;
        }
    }
}
