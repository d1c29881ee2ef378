// Stand-in for the online activation (licence) server the setup wizard asks for a key: a small HTTP
// listener on loopback. Whatever it is asked, it answers <Result>Activation Failed</Result>, the
// wizard's refusal; it never issues a key. Run it as a program (the prefix as its argument, by
// default the one the wizard's EnterpriseSetup.xml names; it runs until stopped) or start the
// class from a test.
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace ActivationServer
{
    public sealed class ActivationServer : IDisposable
    {
        public const string DefaultPrefix = "http://127.0.0.1:8095/";

        readonly HttpListener _Listener = new HttpListener();
        int _Requests;

        /// <summary>The number of requests answered so far.</summary>
        public int Requests { get { return _Requests; } }

        public ActivationServer(string prefix)
        {
            _Listener.Prefixes.Add(prefix);
            _Listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = _Listener.GetContext(); }
                catch (HttpListenerException) { return; }
                catch (ObjectDisposedException) { return; }

                byte[] body = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" encoding=\"utf-8\"?><Result>Activation Failed</Result>");
                context.Response.ContentType = "text/xml";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
                Interlocked.Increment(ref _Requests);
            }
        }

        public void Dispose()
        {
            _Listener.Close();
        }

        static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : DefaultPrefix;
            using (new ActivationServer(prefix))
            {
                Console.WriteLine("Activation stand-in listening on " + prefix + " (answers Activation Failed); stop it with Ctrl+C.");
                Thread.Sleep(Timeout.Infinite);
            }
        }
    }
}
