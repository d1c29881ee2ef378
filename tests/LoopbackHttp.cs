using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace Tests
{
    /// <summary>
    /// A loopback HTTP server that answers each request with respond(request path and query)
    /// and keeps the bodies (and messagetype headers) it was sent.
    /// </summary>
    sealed class LoopbackHttp : IDisposable
    {
        readonly TcpListener _Listener = new TcpListener(IPAddress.Loopback, 0);
        public readonly string Url;
        public readonly List<string> Bodies = new List<string>();
        public readonly List<string> MessageTypes = new List<string>();

        public LoopbackHttp(Func<string, byte[]> respond)
        {
            _Listener.Start();
            Url = "http://127.0.0.1:" + ((IPEndPoint)_Listener.LocalEndpoint).Port + "/";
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
                            char[] body = new char[length];
                            for (int read = 0; read < length; )
                                read += reader.Read(body, read, length - read);
                            lock (Bodies)
                            {
                                Bodies.Add(new string(body));
                                MessageTypes.Add(messageType);
                            }
                            byte[] answer = respond(path);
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

        public void Dispose()
        {
            _Listener.Stop();
        }
    }
}
