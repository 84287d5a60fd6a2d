using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Security.Tests.Devices
{
    /// <summary>
    /// The HTTP server of the tests' stand-in devices and servers, on a free port of 127.0.0.1: each request goes
    /// with its body to the handler, whose text is the answer (the handler sets the status or the content type on
    /// the response where it needs one); a handler's exception is answered 500.
    /// </summary>
    public sealed class StandInHttp : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly Func<HttpListenerContext, string, string> responder;

        public StandInHttp(Func<HttpListenerContext, string, string> responder)
        {
            this.responder = responder;
            Port = PortaLivre();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public int Port { get; }

        /// <summary>A port of 127.0.0.1 that nothing listens on.</summary>
        public static int PortaLivre()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int porta = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return porta;
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                string resposta;
                try
                {
                    string body;
                    using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
                    resposta = responder(ctx, body);
                }
                catch (Exception ex)
                {
                    ctx.Response.StatusCode = 500;
                    resposta = ex.Message;
                }
                var bytes = Encoding.UTF8.GetBytes(resposta);
                ctx.Response.ContentLength64 = bytes.Length;
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
