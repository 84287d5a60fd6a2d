/*
 * Serves CT3000-style CGI calls over plain HTTP on loopback. Aceitar hands each connection to
 * Serve on its own task. Serve buffers bytes until the headers and the declared body have arrived,
 * then routes the request URI and body through Responder and writes one reply before closing.
 * Responder keeps users by UserID and cards by card number, all under the lock on Usuarios, and
 * refuses a card whose user is not stored. Tests read Usuarios and Cartoes directly to check what
 * the client pushed.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Security.Tests.Devices
{
    /// <summary>
    /// An access controller on 127.0.0.1 answering the CGI requests of the CT3000 over plain HTTP, one request per
    /// connection: the clock (global.cgi), users (AccessUser.cgi insertMulti/updateMulti/removeMulti) and cards
    /// (AccessCard.cgi insertMulti/removeMulti), kept by user id and card number. It asks for no credentials.
    /// </summary>
    public sealed class StandInCt3000 : IDisposable
    {
        /// <summary>
        /// Port 0 lets the system choose a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);

        /// <summary>
        /// Users by UserID, each the JSON object last sent for it. Insert and update both
        /// overwrite.
        /// </summary>
        public Dictionary<string, JObject> Usuarios { get; } = new Dictionary<string, JObject>();

        /// <summary>Card number (8 hex digits) to user id.</summary>
        public Dictionary<string, string> Cartoes { get; } = new Dictionary<string, string>();

        public StandInCt3000()
        {
            listener.Start();
            Task.Run(() => StandInTcpDevice.Aceitar(listener, Serve));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        private void Serve(TcpClient client)
        {
            using (client)
            {
                try
                {
                    var stream = client.GetStream();
                    // Holds every byte received so far. The text is decoded again from all of it
                    // after each read, so a header split across reads is still found.
                    var recebido = new List<byte>();
                    var buffer = new byte[4096];
                    string texto;
                    int fimCabecalho;
                    // headers, then Content-Length bytes of body
                    while (true)
                    {
                        int n = stream.Read(buffer, 0, buffer.Length);
                        // A connection that closes before a full request arrives gets no reply.
                        if (n <= 0) return;
                        for (int i = 0; i < n; i++) recebido.Add(buffer[i]);
                        // the client ends its lines with the system's new line ("\n" under Mono)
                        texto = Encoding.UTF8.GetString(recebido.ToArray()).Replace("\r\n", "\n");
                        // Headers end at the first blank line, and the body starts two characters
                        // after it.
                        fimCabecalho = texto.IndexOf("\n\n", StringComparison.Ordinal);
                        if (fimCabecalho < 0) continue;
                        var tamanho = Regex.Match(texto.Substring(0, fimCabecalho), @"Content-Length: (\d+)");
                        // The body length is compared in decoded characters. For example, with
                        // Content-Length 10 and the headers ending at index 100, reading stops
                        // once the text holds at least 112 characters.
                        if (texto.Length >= fimCabecalho + 2 + (tamanho.Success ? int.Parse(tamanho.Groups[1].Value) : 0)) break;
                    }
                    // The second token of the request line is the URI with its query, which
                    // Responder matches by prefix.
                    var linha = texto.Substring(0, texto.IndexOf("\n", StringComparison.Ordinal)).Split(' ');
                    var (status, corpo) = Responder(linha[1], texto.Substring(fimCabecalho + 2).Trim());
                    // Content-Length is counted in UTF-8 bytes of the body, not in characters.
                    var resposta = Encoding.UTF8.GetBytes($"HTTP/1.1 {status}\r\nContent-Type: text/plain\r\nContent-Length: {Encoding.UTF8.GetByteCount(corpo)}\r\nConnection: close\r\n\r\n{corpo}");
                    // the reply goes out in one write
                    stream.Write(resposta, 0, resposta.Length);
                }
                catch (Exception) { }
            }
        }

        private (string, string) Responder(string uri, string corpo)
        {
            lock (Usuarios)
            {
                // The clock answer uses the local time of the machine running the tests.
                if (uri.StartsWith("/cgi-bin/global.cgi?action=getCurrentTime"))
                    return ("200 OK", "result=" + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                if (uri.StartsWith("/cgi-bin/AccessUser.cgi?action=insertMulti") || uri.StartsWith("/cgi-bin/AccessUser.cgi?action=updateMulti"))
                {
                    // Each entry of UserList is stored or replaced by its UserID.
                    foreach (JObject usuario in JObject.Parse(corpo)["UserList"])
                        Usuarios[(string)usuario["UserID"]] = usuario;
                    return ("200 OK", "OK");
                }
                if (uri.StartsWith("/cgi-bin/AccessCard.cgi?action=insertMulti"))
                {
                    foreach (var cartao in JObject.Parse(corpo)["CardList"])
                    {
                        // A card for an unknown user fails the whole call with 400, but cards
                        // earlier in the list stay stored.
                        if (!Usuarios.ContainsKey((string)cartao["UserID"])) return ("400 Bad Request", "Error");
                        Cartoes[(string)cartao["CardNo"]] = (string)cartao["UserID"];
                    }
                    return ("200 OK", "OK");
                }
                // Only the first list entry is used, with everything after its '=' taken as the
                // key. A User path removes a user and a Card path removes a card, whichever list
                // name follows. Removing a user leaves its cards in place.
                var remocao = Regex.Match(uri, @"/cgi-bin/Access(User|Card)\.cgi\?action=removeMulti&(UserIDList|CardNoList)\[0\]=(.*)$");
                if (remocao.Success)
                {
                    bool removido = remocao.Groups[1].Value == "User" ? Usuarios.Remove(remocao.Groups[3].Value) : Cartoes.Remove(remocao.Groups[3].Value);
                    return removido ? ("200 OK", "OK") : ("400 Bad Request", "Error");
                }
                // Any other URI answers 400.
                return ("400 Bad Request", "Error");
            }
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
