/*
 * Helpers for the TCP service class. Event handlers send gateway acknowledgements and parent
 * messages on to DataProcessing, and byte helpers convert IP addresses and null-terminated ASCII
 * strings. Firmware is fetched with a FirmwareCache checked first, and startup routines delay the
 * clocks and UDP sockets. The handlers read _ThreadCache, a per-thread cache, so it must be set on
 * the calling thread before they run. Each firmware download from the lookup host first makes sure
 * the gateway has a server key by calling GenerateSecureOTAKeys, which clears that gateway's
 * cached firmware and saves the new key.
 */
using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Data;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Security;
using System.Net.Sockets;
using System.ServiceProcess;
using System.Text;
using System.Threading;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Linq;
using Belvador;
using Belvador.AutomatedTasks;
using EllaTix;

namespace velnoRio
{
    partial class TCPServer : ServiceBase
    {
        /// <summary>
        /// Static and shared by all threads; the concurrent dictionary lets several threads add and
        /// remove entries without extra locking.
        /// </summary>
        private static ConcurrentDictionary<long, InboundPacket> ActiveUDPConnections = new ConcurrentDictionary<long, InboundPacket>();

        /// <summary>
        /// ThreadStatic gives each thread its own copy, which starts as null on every thread, so it
        /// must be assigned on the current thread before the handlers below read its Gateway.
        /// </summary>
        [ThreadStatic]
        private static PacketCache _ThreadCache = null;

        /// <summary>
        /// Managed components are released only when disposing is true; the base class is always
        /// disposed last.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        /// <summary>
        /// Resolves the sensor from the temporary cache by ID and passes the section and raw bytes
        /// to UploadConfigSection.
        /// </summary>
        private void HandleReadDataAck(object sender, ReadConfigEventArgs e)
        {
            DataProcessing.UploadConfigSection(LoadSensorFromTempCache(e.SensorID), e.ConfigSection, e.Data);
        }

        /// <summary>
        /// Only the cached gateway's own SID with ActionCommand 4 counts as the gateway's
        /// acknowledgement. A success clears its pending flag, and a failure leaves the flag set.
        /// Every other case, including the gateway's SID with another command, is treated as a
        /// sensor completion.
        /// </summary>
        private void HandleActionControlAck(object sender, ActionCtrlEventArgs e)
        {
            Gateway gateway = _ThreadCache.Gateway;
            if (gateway.GatewayID == e.SID && e.ActionCommand == 4)
            {
                if (e.isSuccess)
                {
                    gateway.hasActionControlCommand = false;
                }
            }
            else
            {
                DataProcessing.ActionControlComplete(LoadSensorFromTempCache(e.SID), e.ActionCommand, e.isSuccess, e.Data);
            }
        }

        /// <summary>
        /// When SensorID equals ParentID, the message is attributed to the thread's cached gateway;
        /// otherwise it is attributed to the sensor loaded from the temporary cache.
        /// </summary>
        private void HandleParentMessage(object sender, ParentMessageEventArgs e)
        {
            if (e.SensorID == e.ParentID)
            {
                DataProcessing.ParentMessage(_ThreadCache.Gateway, e.ParentID, e.Payload);
            }
            else
            {
                DataProcessing.ParentMessage(LoadSensorFromTempCache(e.SensorID), e.ParentID, e.Payload);
            }
        }

        private string ExtractIP(byte[] bytes, int startIndex)
        {
            return $"{bytes[startIndex]}.{bytes[startIndex + 1]}.{bytes[startIndex + 2]}.{bytes[startIndex + 3]}";
        }

        /// <summary>
        /// Every result ends in a zero byte. A valid dotted quad gives four octets plus 0, null or
        /// empty gives 255,255,255,255,0, and any other text gives its ASCII bytes plus a
        /// terminator.
        /// </summary>
        private byte[] ParseIP(string hostAddress)
        {
            bool valid = false;
            byte[] IpAddress;
            // Null becomes empty so Split cannot throw; an empty string splits into one element,
            // fails the length check and reaches the IsNullOrEmpty branch.
            string[] octets = (hostAddress ?? string.Empty).Split(new[] { '.' });
            if (octets.Length == 4)
            {
                valid = true;
                foreach (string octet in octets)
                {
                    // ToInt is read here as returning int.MinValue for text that does not parse,
                    // so one such octet sends the whole address to the string branch.
                    if (octet.ToInt() == int.MinValue)
                    {
                        valid = false;
                        break;
                    }
                }
            }
            if (valid)
            {
                IpAddress = new byte[5];

                // An octet outside 0 to 255, such as "300", parses as an int but makes
                // Convert.ToByte throw OverflowException.
                IpAddress[0] = Convert.ToByte(octets[0].ToInt());
                IpAddress[1] = Convert.ToByte(octets[1].ToInt());
                IpAddress[2] = Convert.ToByte(octets[2].ToInt());
                IpAddress[3] = Convert.ToByte(octets[3].ToInt());
                IpAddress[4] = Convert.ToByte(0);
            }
            else if (string.IsNullOrEmpty(hostAddress))
            {
                IpAddress = new byte[5];
                IpAddress[0] = Byte.MaxValue;
                IpAddress[1] = Byte.MaxValue;
                IpAddress[2] = Byte.MaxValue;
                IpAddress[3] = Byte.MaxValue;
                IpAddress[4] = Convert.ToByte(0);
            }
            else
            {
                // A host name such as "gw.local" becomes its 8 ASCII bytes plus a zero, 9 bytes in
                // all.
                IpAddress = NullTermString(hostAddress);
            }

            return IpAddress;
        }

        private byte[] NullTermString(string str)
        {
            byte[] stringChars = Encoding.ASCII.GetBytes(str);
            // The new array is zero-filled, so the extra last byte is already the null terminator;
            // characters outside ASCII are encoded as '?'.
            byte[] nullTermString = new byte[stringChars.Length + 1];
            Array.Copy(stringChars, 0, nullTermString, 0, stringChars.Length);

            return nullTermString;
        }

        /// <summary>
        /// Decodes length bytes from startIndex and stops at the first NUL, so bytes "abc\0xy" with
        /// length 6 give "abc".
        /// </summary>
        private string ExtractNullTermString(byte[] bytes, int startIndex, int length)
        {
            char[] nonNullTerm = Encoding.ASCII.GetChars(bytes, startIndex, length);
            StringBuilder sb = new StringBuilder();

            foreach (char c in nonNullTerm)
            {
                if (c == 0)
                {
                    break;
                }

                sb.Append(c);
            }

            return sb.ToString();
        }

        /// <summary>
        /// A cache hit returns the stored encrypted bytes and sets CRC from the cache. A miss
        /// downloads from the lookup host, reads the CRC and Length headers, and saves a new cache
        /// entry. If any step throws, the error is logged and data is returned as it stands: null
        /// if the download failed.
        /// </summary>
        private byte[] GetBytesForFirmwareFromFirmwareServer(Gateway gateway, string sku, bool isGatewayBase, ref uint CRC)
        {
            byte[] data = null;
            int length = 0;
            FirmwareCache firmwareCache = FirmwareCache.Find(gateway.GatewayID, sku, isGatewayBase);
            if (firmwareCache != null)
            {
                data = firmwareCache.Encrypted;
                length = firmwareCache.OriginalLength;
                CRC = Convert.ToUInt32(firmwareCache.OriginalCRC);
            }
            else
            {
                try
                {
                    // A one-byte server key triggers key generation before the download.
                    if (gateway.ServerPublicKey.Length == 1)
                    {
                        this.GenerateSecureOTAKeys(ref gateway);
                    }

                    // Interpolation turns the doubled braces into {0}, {1} and {2}, which
                    // string.Format then fills with gateway ID, SKU and base flag.
                    string url = string.Format($"{ConfigData.AppSettings("LookUpHost")}xml/GetEncryptedFirmwareBySKU/?gatewayID={{0}}&sku={{1}}&isGatewayBase={{2}}", gateway.GatewayID, sku, isGatewayBase);

                    // ServicePointManager.SecurityProtocol is process-wide, so this also applies
                    // to every later connection in the service.
                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    using (WebClient fileWebClient = new WebClient())
                    {
                        data = fileWebClient.DownloadData(url);
                        CRC = fileWebClient.ResponseHeaders["CRC"].ToUInt();
                        length = fileWebClient.ResponseHeaders["Length"].ToInt();

                        //cache
                        firmwareCache = new FirmwareCache();
                        firmwareCache.GatewayID = gateway.GatewayID;
                        firmwareCache.SKU = sku;
                        firmwareCache.IsGatewayBase = isGatewayBase;
                        firmwareCache.Encrypted = data;
                        firmwareCache.OriginalCRC = CRC;
                        firmwareCache.OriginalLength = length;

                        firmwareCache.Save();
                    }
                }
                catch (Exception ex)
                {
                    ex.Log("TCPServer.GetBytesForFirmwareFromFirmwareServer ");
                }
            }

            return data;
        }

        /// <summary>
        /// Same flow keyed by firmware ID, but the length goes back through the ref parameter, and
        /// a new entry is cached only when the Length header is above zero.
        /// </summary>
        private byte[] GetBytesForFirmwareFromFirmwareServer(Gateway gateway, long firmwareID, ref int length)
        {
            byte[] data = null;

            FirmwareCache firmwareCache = FirmwareCache.Find(gateway.GatewayID, firmwareID);
            if (firmwareCache != null)
            {
                data = firmwareCache.Encrypted;
                length = firmwareCache.OriginalLength;
            }
            else
            {
                try
                {
                    if(gateway.ServerPublicKey.Length == 1)
                    {
                        this.GenerateSecureOTAKeys(ref gateway);
                    }

                    string url = string.Format(ConfigData.AppSettings("LookUpHost") + "xml/GetEncryptedFirmwareByID/?gatewayID={0}&firmwareID={1}", gateway.GatewayID, firmwareID);

                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                    using (WebClient fileWebClient = new WebClient())
                    {
                        data = fileWebClient.DownloadData(url);

                        uint CRC = fileWebClient.ResponseHeaders["CRC"].ToUInt();
                        length = fileWebClient.ResponseHeaders["Length"].ToInt();

                        if (length > 0)
                        {
                            //cache
                            firmwareCache = new FirmwareCache();
                            firmwareCache.GatewayID = gateway.GatewayID;
                            firmwareCache.FirmwareID = firmwareID;
                            firmwareCache.Encrypted = data;
                            firmwareCache.OriginalCRC = CRC;
                            firmwareCache.OriginalLength = length;

                            firmwareCache.Save();
                        }
                    }
                }
                catch(Exception ex)
                {
                    ex.Log("TCPServer.GetBytesForFirmwareFromFirmwareServer ");
                }

            }

            return data;
        }

        /// <summary>
        /// Sleeps until the configured second of the minute, then starts Clock and SessionClock. A
        /// missing or unparseable setting means second 0. For example, start second 15 at current
        /// second 40 sleeps (60-40+15)*1000 = 35000 ms.
        /// </summary>
        private void StartClocksOnConfiguredSecond(object s)
        {
            try
            {
                int startsOn = (ConfigData.AppSettings("ServerSecondToStartOn").ToInt() == int.MinValue)
                ? 0
                : ConfigData.AppSettings("ServerSecondToStartOn").ToInt();

                int currSecond = DateTime.UtcNow.Second;
                int sleepInterval = 0;
                if (startsOn >= currSecond)
                {
                    // Equal seconds give a zero sleep, so the clocks start immediately rather than
                    // a minute later.
                    sleepInterval = (startsOn - currSecond) * 1000;
                }
                else
                {
                    sleepInterval = ((60 - currSecond) + startsOn) * 1000;
                }

                Thread.Sleep(sleepInterval);

                this.Clock.Start();
                this.SessionClock.Start();
            }
            catch (Exception ex)
            {
                ex.Log("Clock.Start Failed");
            }
        }

        /// <summary>
        /// Blocks the calling thread for 30 seconds before opening the UDP sockets.
        /// </summary>
        private void StartUDPSocketsDelayed(object s)
        {
            Thread.Sleep(30000);
            this.StartUDPSockets();
        }

        /// <summary>
        /// Clears the gateway's cached firmware first so later lookups miss the cache and download
        /// again. It then sends the gateway's current public key as URL-encoded Base64 and saves
        /// the returned bytes as ServerPublicKey. On failure the error is logged, but the cache has
        /// already been cleared.
        /// </summary>
        private void GenerateSecureOTAKeys(ref Gateway gateway)
        {
            try
            {
                FirmwareCache.ClearForGateway(gateway.GatewayID);
                // URL encoding is needed because Base64 output can contain '+', '/' and '=', which
                // are reserved in query strings.
                string url = $"{ConfigData.AppSettings("LookUpHost")}xml/GenerateEncryptionKeys/?gatewayID={gateway.GatewayID}&enc64gwPublicKey={WebUtility.UrlEncode(Convert.ToBase64String(gateway.CurrentPublicKey))}";

                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;

                using (WebClient fileWebClient = new WebClient())
                {
                    gateway.ServerPublicKey = fileWebClient.DownloadData(url);
                    gateway.Save();
                }
            }
            catch(Exception ex)
            {
                ex.Log("TCPServer.GenerateSecureOTAKeys ");
            }

        }

        /// <summary>
        /// Puts a temporary MEA token in the URL path and returns the downloaded bytes, or null
        /// once the failure is logged.
        /// </summary>
        private byte[] GetBytesForFirmwareFromMEA(string sku, bool isGatewayBase)
        {
            byte[] data = null;
            try
            {
                var url = string.Format(ConfigData.AppSettings("MEA_API_Location") + "xml/GetSKUFirmware/{0}?sku={1}&isGatewayBase={2}", BelvadorUtil.GetMEATempAuthToken(), sku, isGatewayBase);
                using (WebClient fileWebClient = new WebClient())
                {
                    data = fileWebClient.DownloadData(url);
                }
            }
            catch(Exception ex)
            {
                ex.Log("TCPServer.GetBytesForFirmwareFromMEA ");
            }

            return data;
        }

        /// <summary>
        /// Two requests: the first loads an XML document and takes the auth attribute of its single
        /// "object" element as a session ID, and the second downloads the firmware with it. Single
        /// throws on zero or several elements; that is caught, logged with the firmware ID, and
        /// null is returned.
        /// </summary>
        private static byte[] GetOTAFirmware(long firmwareID)
        {
            string MEA_API_Location = ConfigData.AppSettings("MEA_API_Location");
            string sessionID = "";
            try
            {
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                var doc = XDocument.Load(MEA_API_Location + "xml?applicationAuthGuid=" + ConfigData.FindValue("MEA_API_Auth_Guid"));
                sessionID = doc.Descendants("object").Single().Attribute("auth").Value;
                string url = string.Format(MEA_API_Location + "xml/GetOTAFirmware/{0}?firmwareID={1}", sessionID, firmwareID);
                using (WebClient fileWebClient = new WebClient())
                {
                    byte[] data = fileWebClient.DownloadData(url);

                    return data;
                }
            }
            catch (Exception e)
            {
                e.Log("OTAFirmware Download Failed FirmwareID: " + firmwareID.ToString() + " Message: ");
            }

            return null;
        }

        /// <summary>
        /// The container created here is the one Dispose releases.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.ServiceName = "TCPServer";
        }
        #region Helper Classes
        /// <summary>
        /// Groups an outbound message buffer with its Count, a More flag and a Sensor reference.
        /// </summary>
        private class OutboundMessageInfo
        {
            public byte[] Messages { get; set; }

            public int Count { get; set; }

            public bool More { get; set; }

            public Sensor SensorToUpdateFirmware { get; set; }
        }
        #endregion
    }
}
