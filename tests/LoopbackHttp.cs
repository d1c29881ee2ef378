/*
 * Runs a throwaway HTTP server on a free loopback port so tests can exercise code that downloads
 * over HTTP without a real network. A background thread accepts one connection at a time, records
 * the request body and its messagetype header, and answers with whatever bytes the supplied
 * function returns for the request path. WeatherService builds one such server with canned
 * observation, geocode and station answers and writes the weather settings so their URLs lead to
 * it. Dispose stops the listener, which ends the thread.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Belvador;

namespace Tests
{
    /// <summary>
    /// A loopback HTTP server that answers each request with respond(request path and query)
    /// and keeps the bodies (and messagetype headers) it was sent.
    /// </summary>
    sealed class LoopbackHttp : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port; Url reads the chosen port back once
        /// Start has bound it.
        /// </summary>
        readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly string Url;
        /// <summary>
        /// Filled by the listener thread in request order under a lock on Bodies, so the same index
        /// in Bodies and MessageTypes belongs to one request (a null type when the header was
        /// absent).
        /// </summary>
        public readonly List<string> Bodies = new List<string>();
        public readonly List<string> MessageTypes = new List<string>();

        public LoopbackHttp(Func<string, byte[]> respond)
        {
            _Listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)_Listener.LocalEndpoint).Port + "/";
            // Serves one request per connection; the loop ends only when Dispose stops the
            // listener and the pending accept throws one of the two caught exceptions. Being a
            // background thread, it never keeps the test process alive.
            new Thread(() =>
            {
                try
                {
                    while (true)
                    {
                        using (TcpClient client = _Listener.AcceptTcpClient())
                        using (NetworkStream stream = client.GetStream())
                        {
                            StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                            // The second token of the request line keeps the query, e.g. "GET
                            // /geocode?address=x HTTP/1.1" gives "/geocode?address=x".
                            string path = reader.ReadLine().Split(' ')[1];
                            int length = 0;
                            string messageType = null;
                            for (string header = reader.ReadLine(); !string.IsNullOrEmpty(header); header = reader.ReadLine())
                            {
                                if (header.StartsWith("Content-Length:", StringComparison.OrdinalIgnoreCase))
                                    length = int.Parse(header.Substring(15).Trim());
                                if (header.StartsWith("messagetype:", StringComparison.OrdinalIgnoreCase))
                                    messageType = header.Substring(12).Trim();
                            }
                            // The body is read through the reader, not the stream, because the
                            // reader may already have buffered body bytes while reading headers.
                            // Read can return fewer characters than asked, hence the loop; with
                            // ASCII one character is one byte.
                            char[] body = new char[length];
                            for (int read = 0; read < length; )
                                read += reader.Read(body, read, length - read);
                            lock (Bodies)
                            {
                                Bodies.Add(new string(body));
                                MessageTypes.Add(messageType);
                            }
                            // The body is recorded before the answer is sent, so once a client has
                            // its response the body is already in Bodies.
                            byte[] answer = respond(path);
                            // Connection: close, together with the client being disposed at the
                            // end of the using block, marks the end of the response.
                            byte[] head = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Length: " + answer.Length + "\r\nConnection: close\r\n\r\n");
                            stream.Write(head, 0, head.Length);
                            stream.Write(answer, 0, answer.Length);
                        }
                    }
                }
                catch (SocketException) { }
                catch (ObjectDisposedException) { }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Serves the weather services on loopback (an observation zip holding one station's
        /// observation, a geocode answer and a station answer) and points the weather settings at it.
        /// </summary>
        public static LoopbackHttp WeatherService(string observationXml)
        {
            string folder = Path.Combine(Path.GetTempPath(), "weather-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            byte[] zip;
            using (MemoryStream stream = new MemoryStream())
            {
                // leaveOpen keeps the MemoryStream usable after the archive is disposed; the
                // archive must be disposed before ToArray, since disposal writes the zip
                // directory. The entry name matches the station id "KXYZ" in the station answer.
                using (ZipArchive archive = new ZipArchive(stream, ZipArchiveMode.Create, true))
                using (StreamWriter writer = new StreamWriter(archive.CreateEntry("KXYZ.xml").Open()))
                    writer.Write(observationXml);
                zip = stream.ToArray();
            }
            // Paths starting "/obs" get the zip, "/geocode" gets a fixed location (41.5, -88.1),
            // and every other path, the station lookup included, gets the JSON station.
            LoopbackHttp weather = new LoopbackHttp(path =>
                path.StartsWith("/obs") ? zip
                : path.StartsWith("/geocode") ? Encoding.UTF8.GetBytes("<GeocodeResponse><result><geometry><location><lat>41.5</lat><lng>-88.1</lng></location></geometry></result></GeocodeResponse>")
                : Encoding.UTF8.GetBytes("{\"currentobservation\":{\"id\":\"KXYZ\",\"name\":\"Test field\"}}"));
            // Download target and extraction folder sit under a per-call temp folder, so runs do
            // not share files; the URLs keep {0} and {1} placeholders for the caller's values.
            ConfigData.SetAppSettings("WeatherZipFilePath", Path.Combine(folder, "all_xml.zip"));
            ConfigData.SetAppSettings("WeatherFileExtractionPath", Path.Combine(folder, "xml"));
            ConfigData.SetAppSettings("WeatherObservationsURL", weather.Url + "obs/all_xml.zip");
            ConfigData.SetAppSettings("WeatherGeocodeURL", weather.Url + "geocode?address={0}");
            ConfigData.SetAppSettings("WeatherStationURL", weather.Url + "station?lat={0}&lon={1}");
            return weather;
        }

        public void Dispose()
        {
            _Listener.Stop();
        }
    }
}
