// The part the office's SMTP sink and Twilio stand-in share: a listener on 127.0.0.1 that serves each connection on
// the thread pool, with the stand-in's certificate for TLS and the folder where what arrives is kept.
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading;

namespace Onyx.Office
{
    public abstract class LoopbackServer
    {
        private readonly TcpListener _listener;
        protected readonly X509Certificate2 _certificate;
        protected readonly string _folder;

        protected LoopbackServer(int port, X509Certificate2 certificate, string folder)
        {
            _listener = new TcpListener(IPAddress.Loopback, port);
            _certificate = certificate;
            _folder = folder;
        }

        protected abstract string Describe(int port);

        public void Run()
        {
            _listener.Start();
            Log.Write(Describe(((IPEndPoint)_listener.LocalEndpoint).Port));
            while (true)
            {
                var client = _listener.AcceptTcpClient();
                ThreadPool.QueueUserWorkItem(_ => Serve(client));
            }
        }

        protected abstract void Serve(TcpClient client);
    }
}
