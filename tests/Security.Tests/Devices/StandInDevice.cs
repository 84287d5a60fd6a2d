using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Security.Tests.Devices
{
    /// <summary>
    /// A device on 127.0.0.1 for the device tests: a raw TCP listener that keeps every byte a client sends
    /// (a network printer) and answers with what the test's handler returns; Enviar pushes bytes of its own
    /// (a controller's unsolicited events).
    /// </summary>
    public sealed class StandInTcpDevice : IDisposable
    {
        private readonly TcpListener listener;
        private readonly Func<byte[], byte[]> responder;
        private readonly MemoryStream received = new MemoryStream();
        private readonly List<TcpClient> clients = new List<TcpClient>();

        public StandInTcpDevice(Func<byte[], byte[]> responder = null)
        {
            this.responder = responder;
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task.Run(() => Aceitar(listener, client =>
            {
                lock (clients) { clients.Add(client); Connections++; }
                Serve(client);
            }));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public int Connections { get; private set; }

        public byte[] Received
        {
            get { lock (received) return received.ToArray(); }
        }

        /// <summary>Accepts the listener's clients until it stops, each served on a task of its own.</summary>
        public static async Task Aceitar(TcpListener listener, Action<TcpClient> atender)
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => atender(client));
            }
        }

        private void Serve(TcpClient client)
        {
            var buffer = new byte[4096];
            try
            {
                var stream = client.GetStream();
                int n;
                while ((n = stream.Read(buffer, 0, buffer.Length)) > 0)
                {
                    var chunk = new byte[n];
                    Array.Copy(buffer, chunk, n);
                    lock (received) received.Write(chunk, 0, n);
                    var answer = responder?.Invoke(chunk);
                    if (answer != null && answer.Length > 0) stream.Write(answer, 0, answer.Length);
                }
            }
            catch (Exception) { }
        }

        public void Enviar(byte[] dados)
        {
            lock (clients) foreach (var c in clients) c.GetStream().Write(dados, 0, dados.Length);
        }

        /// <summary>Waits (at most timeoutMs) until the condition holds.</summary>
        public static bool WaitFor(Func<bool> condition, int timeoutMs = 10000)
        {
            var limit = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (DateTime.UtcNow < limit)
            {
                if (condition()) return true;
                Thread.Sleep(20);
            }
            return condition();
        }

        public void Dispose()
        {
            listener.Stop();
            lock (clients) foreach (var c in clients) c.Close();
        }
    }
}
