using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Security.Tests.Devices
{
    /// <summary>
    /// A ForAcesso access server on 127.0.0.1 for the tests: /oauth/token grants a bearer token for its one
    /// login (client credentials in Basic auth, user and password in the form), /visita registers a visit
    /// against its tag, /matriculado registers (or updates) a resident by its matricula with its tag,
    /// /consultaIdentificacao answers 0 (free), 1 (in use) or 2 (invalid) for a tag.
    /// </summary>
    public sealed class StandInForAcesso : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string login, senha, token = Guid.NewGuid().ToString("N");
        private readonly HashSet<string> tagsLivres;
        private readonly Dictionary<string, JObject> visitas = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> matriculados = new Dictionary<string, JObject>();

        public StandInForAcesso(string login, string senha, params string[] tagsLivres)
        {
            this.login = login;
            this.senha = senha;
            this.tagsLivres = new HashSet<string>(tagsLivres);
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            Port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            listener.Prefixes.Add("http://127.0.0.1:" + Port + "/");
            listener.Start();
            Task.Run(Loop);
        }

        public int Port { get; }

        public IReadOnlyDictionary<string, JObject> Visitas => visitas;

        public IReadOnlyDictionary<string, JObject> Matriculados => matriculados;

        private bool EmUso(string tag, string matricula = null)
        {
            foreach (var m in matriculados.Values)
                if ((string)m["tag_ID"] == tag && (string)m["matricula"] != matricula) return true;
            return visitas.ContainsKey(tag);
        }

        private async Task Loop()
        {
            while (listener.IsListening)
            {
                HttpListenerContext ctx;
                try { ctx = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                try { Handle(ctx); }
                catch (Exception ex) { Reply(ctx, 500, ex.Message); }
            }
        }

        private static void Reply(HttpListenerContext ctx, int status, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            ctx.Response.StatusCode = status;
            ctx.Response.ContentLength64 = bytes.Length;
            ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
            ctx.Response.Close();
        }

        private void Handle(HttpListenerContext ctx)
        {
            string body;
            using (var reader = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            var auth = ctx.Request.Headers["Authorization"] ?? "";
            var path = ctx.Request.Url.AbsolutePath;

            if (path == "/oauth/token")
            {
                var cliente = auth.StartsWith("Basic ") ? Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(auth.Substring(6))) : "";
                var form = new Dictionary<string, string>();
                foreach (var par in body.Split('&'))
                {
                    var i = par.IndexOf('=');
                    if (i > 0) form[WebUtility.UrlDecode(par.Substring(0, i))] = WebUtility.UrlDecode(par.Substring(i + 1));
                }
                string Campo(string nome) => form.TryGetValue(nome, out var valor) ? valor : null;
                if (cliente != "CLIENT_ID:CLIENT_SECRET" || Campo("grant_type") != "password" || Campo("username") != login || Campo("password") != senha)
                {
                    Reply(ctx, 400, "{\"error\":\"invalid_grant\",\"error_description\":\"Bad credentials\"}");
                    return;
                }
                Reply(ctx, 200, new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 }.ToString());
                return;
            }
            if (auth != "Bearer " + token)
            {
                Reply(ctx, 401, "{\"error\":\"unauthorized\"}");
                return;
            }
            var dados = JObject.Parse(body);
            if (path == "/visita")
            {
                var tag = (string)dados["tag_ID"];
                if (string.IsNullOrEmpty(tag) || !tagsLivres.Contains(tag) || EmUso(tag))
                {
                    Reply(ctx, 422, new JObject { ["status"] = 422, ["error"] = "Unprocessable Entity", ["message"] = "tag indisponível" }.ToString());
                    return;
                }
                dados["vita_ID"] = (visitas.Count + 1).ToString();
                visitas[tag] = dados;
                Reply(ctx, 200, dados.ToString());
                return;
            }
            if (path == "/matriculado")
            {
                var tag = (string)dados["tag_ID"];
                var matricula = (string)dados["matricula"];
                if (string.IsNullOrEmpty(matricula) || string.IsNullOrEmpty(tag) || !tagsLivres.Contains(tag) || EmUso(tag, matricula))
                {
                    Reply(ctx, 422, new JObject { ["status"] = 422, ["error"] = "Unprocessable Entity", ["message"] = "tag indisponível" }.ToString());
                    return;
                }
                dados["matr_ID"] = matricula;
                matriculados[matricula] = dados;
                Reply(ctx, 200, dados.ToString());
                return;
            }
            if (path == "/consultaIdentificacao")
            {
                var tag = (string)dados["idtf_CODIGO"];
                Reply(ctx, 200, EmUso(tag) ? "1" : tagsLivres.Contains(tag) ? "0" : "2");
                return;
            }
            Reply(ctx, 404, "{}");
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
