/*
 * Serves a Bravas-like HTTPS endpoint on loopback for tests. StandInTcpDevice.Aceitar hands each
 * accepted connection to Atender on its own task. Atender completes a TLS 1.2 handshake with a
 * certificate built once per process, reads one HTTP request, checks the bearer token and passes
 * the path and JSON body to Tratar. Tratar keeps users by uuid and records the id of the latest
 * add or edit as the pending enrolment, which the biometric path reports as finished. That pending
 * id is shared across connections, so a biometric query always answers for whichever add or edit
 * came last.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Authentication;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;

namespace Security.Tests.Devices
{
    /// <summary>
    /// A Bravas access controller on 127.0.0.1 for the tests, over HTTPS (a self-signed certificate made by openssl),
    /// one request a connection, every request with its bearer token. /portaria/v1/bravas/config/user adds or edits a
    /// user by its uuid (and starts the enrolment on its one reader) or deletes it; /portaria/v1/bravas/biometric
    /// answers the last enrolment finished on the reader.
    /// </summary>
    public sealed class StandInBravas : IDisposable
    {
        /// <summary>
        /// Built lazily on the first handshake and shared by every instance in the process, so
        /// openssl runs at most once per test run.
        /// </summary>
        private static readonly Lazy<X509Certificate2> certificado = new Lazy<X509Certificate2>(CriarCertificado);
        /// <summary>
        /// Port 0 lets the system pick a free port, which Port reads back after Start.
        /// </summary>
        private readonly TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
        private readonly string token;
        /// <summary>
        /// Users by uuid, each holding the config object of its last add or edit. It is read and
        /// written only under a lock on itself.
        /// </summary>
        private readonly Dictionary<string, JObject> usuarios = new Dictionary<string, JObject>();
        /// <summary>
        /// Id of the last enrolment started by an add or edit. It stays null until the first one,
        /// and while it is null the biometric path answers a failure.
        /// </summary>
        private string operacao;

        public StandInBravas(string token)
        {
            this.token = token;
            listener.Start();
            // The accept loop runs in the background until Dispose stops the listener.
            Task.Run(() => StandInTcpDevice.Aceitar(listener, Atender));
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public IReadOnlyDictionary<string, JObject> Usuarios => usuarios;

        private static X509Certificate2 CriarCertificado()
        {
            // A fresh temporary folder keeps the key and certificate files apart from other runs.
            // It is removed once the PFX bytes are loaded.
            var pasta = Path.Combine(Path.GetTempPath(), "bravas-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(pasta);
            void Openssl(string argumentos)
            {
                // Standard error is redirected and read to the end before WaitForExit, so openssl
                // cannot block on a full pipe.
                using (var p = Process.Start(new ProcessStartInfo("openssl", argumentos) { WorkingDirectory = pasta, UseShellExecute = false, RedirectStandardError = true }))
                {
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
            }
            // Makes a self-signed RSA certificate for CN=127.0.0.1. The key is left unencrypted so
            // the export step below can read it.
            Openssl("req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=127.0.0.1");
            // Mono reads PKCS#12 protected by 3DES, not openssl's AES default
            Openssl("pkcs12 -export -out c.pfx -inkey k.pem -in c.pem -passout pass:x -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1");
            // The password matches the -passout given to the export above. The certificate is
            // built from bytes already in memory, so the folder can be deleted next.
            var certificado = new X509Certificate2(File.ReadAllBytes(Path.Combine(pasta, "c.pfx")), "x");
            Directory.Delete(pasta, true);
            return certificado;
        }

        private void Atender(TcpClient client)
        {
            using (client)
            using (var ssl = new SslStream(client.GetStream()))
            {
                try
                {
                    // The server asks for no client certificate, offers only TLS 1.2 and skips
                    // revocation checking.
                    ssl.AuthenticateAsServer(certificado.Value, false, SslProtocols.Tls12, false);
                    // Index 1 of the space-split request line is the path, which Tratar uses as
                    // the route.
                    var linha = LerLinha(ssl).Split(' ');
                    var cabecalhos = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
                    string cabecalho;
                    // Headers are read until the blank line. Names match regardless of case, and a
                    // repeated header keeps its last value.
                    while ((cabecalho = LerLinha(ssl)) != "")
                    {
                        var i = cabecalho.IndexOf(':');
                        cabecalhos[cabecalho.Substring(0, i)] = cabecalho.Substring(i + 1).Trim();
                    }
                    // A client that sent Expect: 100-continue waits for this interim reply before
                    // it sends the body.
                    if (cabecalhos.TryGetValue("Expect", out var expect) && expect.StartsWith("100"))
                        Escrever(ssl, "HTTP/1.1 100 Continue\r\n\r\n");
                    // The body length comes only from Content-Length; without that header the body
                    // is empty.
                    var corpo = new byte[cabecalhos.TryGetValue("Content-Length", out var tamanho) ? int.Parse(tamanho) : 0];
                    // Read may return fewer bytes than asked, so the loop runs until the whole
                    // body is in.
                    for (int lidos = 0; lidos < corpo.Length;)
                        lidos += ssl.Read(corpo, lidos, corpo.Length - lidos);
                    int status;
                    JObject resposta;
                    // One lock covers both the token check and Tratar, so users and the pending
                    // enrolment change one request at a time.
                    lock (usuarios)
                        resposta = cabecalhos.TryGetValue("Authorization", out var auth) && auth == "Bearer " + token
                            ? Tratar(linha[1], JObject.Parse(Encoding.UTF8.GetString(corpo)), out status)
                            : Erro("unauthorized", out status, 401);
                    var bytes = Encoding.UTF8.GetBytes(resposta.ToString());
                    Escrever(ssl, "HTTP/1.1 " + status + " X\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                    ssl.Write(bytes, 0, bytes.Length);
                    ssl.Flush();
                }
                catch (Exception) { }
            }
        }

        private JObject Tratar(string caminho, JObject pedido, out int status)
        {
            // A failure such as "no enrolment" or "user not found" still answers HTTP 200, with
            // the failure stated in the body. Only calls that pass an explicit code to Erro change
            // the status.
            status = 200;
            if (caminho == "/portaria/v1/bravas/biometric")
            {
                if (operacao == null)
                    return Erro("no enrolment", out status);
                // The finished enrolment always reports success on the single reader, under the
                // uuid of the last started enrolment.
                var resultado = new JObject { ["name"] = "Leitora 1", ["result"] = "success", ["errors"] = new JArray() };
                return new JObject { ["biometric"] = new JObject { ["uuid"] = operacao, ["command"] = "status", ["info"] = new JObject { ["status"] = "finished", ["command"] = "status",
                    ["data"] = new JObject { ["readers"] = new JArray("Leitora 1"), ["results"] = new JArray(resultado) } } } };
            }
            // A trailing slash on the user path is accepted.
            if (caminho.TrimEnd('/') != "/portaria/v1/bravas/config/user")
                return Erro("not found", out status, 404);
            var config = (JObject)pedido["config"];
            var acao = (string)config["action"];
            // A deletion names its user under config.target.uuid, while add and edit carry it in
            // config.uuid.
            var alvo = (string)config["target"]?["uuid"];
            if (acao == "deleteUser")
            {
                if (alvo == null || !usuarios.Remove(alvo))
                    return Erro("user not found", out status);
                return new JObject { ["config"] = new JObject { ["action"] = acao, ["status"] = "success", ["data"] = new JObject { ["uuid"] = alvo } } };
            }
            var uuid = (string)config["uuid"];
            // Add may create or overwrite a uuid, but edit requires the uuid to exist. Any other
            // action, or a missing uuid, answers 400.
            if ((acao != "addUser" && acao != "editUser") || string.IsNullOrEmpty(uuid) || (acao == "editUser" && !usuarios.ContainsKey(uuid)))
                return Erro("invalid user", out status, 400);
            usuarios[uuid] = config;
            // Each add or edit replaces the pending enrolment, so the biometric path reports only
            // the newest one.
            operacao = Guid.NewGuid().ToString();
            return new JObject { ["user"] = new JObject { ["biometric"] = new JObject { ["uuid"] = operacao, ["command"] = "enroll", ["info"] = new JObject { ["status"] = "started", ["command"] = "enroll" } },
                ["data"] = new JObject { ["name"] = config["name"], ["uuid"] = uuid } } };
        }

        /// <summary>
        /// The code defaults to 200 and is also copied into the body as a string.
        /// </summary>
        private static JObject Erro(string motivo, out int status, int codigo = 200)
        {
            status = codigo;
            return new JObject { ["config"] = new JObject { ["status"] = "failed", ["reason"] = motivo, ["code"] = codigo.ToString() } };
        }

        /// <summary>
        /// Reads one byte at a time so nothing past the line end is taken from the TLS stream. It
        /// drops CR and stops at LF or at the end of the stream.
        /// </summary>
        private static string LerLinha(Stream stream)
        {
            var linha = new StringBuilder();
            int b;
            while ((b = stream.ReadByte()) >= 0 && b != '\n')
                if (b != '\r') linha.Append((char)b);
            return linha.ToString();
        }

        private static void Escrever(Stream stream, string texto)
        {
            // Header lines are written as ASCII; the JSON body goes out separately as UTF-8.
            var bytes = Encoding.ASCII.GetBytes(texto);
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            // Stopping the listener makes the pending accept throw, which ends Aceitar's loop.
            listener.Stop();
        }
    }
}
