/*
 * Serves a ForAcesso-like JSON API through StandInHttp. Handle first routes /oauth/token, which
 * checks the Basic client pair and the form's grant_type, username and password. Every other path
 * then requires the issued bearer token. Visits are kept by tag and residents by matricula. A tag
 * is accepted only if the constructor listed it and EmUso finds no visit using it and no other
 * resident holding it. Because the token is fixed per instance, every successful login receives
 * the same one.
 */
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net;
using System.Text;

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
        private readonly StandInHttp servidor;
        /// <summary>
        /// The token is generated once per instance and is the only bearer value accepted after
        /// login.
        /// </summary>
        private readonly string login, senha, token = Guid.NewGuid().ToString("N");
        /// <summary>
        /// Only tags passed to the constructor can be registered; the set itself never changes as
        /// tags are taken.
        /// </summary>
        private readonly HashSet<string> tagsLivres;
        private readonly Dictionary<string, JObject> visitas = new Dictionary<string, JObject>();
        private readonly Dictionary<string, JObject> matriculados = new Dictionary<string, JObject>();

        public StandInForAcesso(string login, string senha, params string[] tagsLivres)
        {
            this.login = login;
            this.senha = senha;
            this.tagsLivres = new HashSet<string>(tagsLivres);
            servidor = new StandInHttp(Handle);
        }

        public int Port => servidor.Port;

        public IReadOnlyDictionary<string, JObject> Visitas => visitas;

        public IReadOnlyDictionary<string, JObject> Matriculados => matriculados;

        /// <summary>
        /// A tag is in use when a visit holds it or when a resident other than the given matricula
        /// does. Passing the resident's own matricula lets a re-registration keep its tag. For
        /// example, with resident 10 on tag A, EmUso(A, 10) is false but EmUso(A) is true.
        /// </summary>
        private bool EmUso(string tag, string matricula = null)
        {
            foreach (var m in matriculados.Values)
                if ((string)m["tag_ID"] == tag && (string)m["matricula"] != matricula) return true;
            return visitas.ContainsKey(tag);
        }

        private static string Reply(HttpListenerContext ctx, int status, string body)
        {
            ctx.Response.StatusCode = status;
            return body;
        }

        private string Handle(HttpListenerContext ctx, string body)
        {
            var auth = ctx.Request.Headers["Authorization"] ?? "";
            var path = ctx.Request.Url.AbsolutePath;

            if (path == "/oauth/token")
            {
                // The Basic credentials are decoded as Latin-1 into one id:secret string, which is
                // compared as a whole.
                var cliente = auth.StartsWith("Basic ") ? Encoding.GetEncoding("ISO-8859-1").GetString(Convert.FromBase64String(auth.Substring(6))) : "";
                var form = new Dictionary<string, string>();
                foreach (var par in body.Split('&'))
                {
                    var i = par.IndexOf('=');
                    // Pairs without '=' or with an empty name are skipped, and a repeated name
                    // keeps its last value.
                    if (i > 0) form[WebUtility.UrlDecode(par.Substring(0, i))] = WebUtility.UrlDecode(par.Substring(i + 1));
                }
                string Campo(string nome) => form.TryGetValue(nome, out var valor) ? valor : null;
                // Any mismatch in the client pair, grant type, username or password answers 400
                // invalid_grant.
                if (cliente != "CLIENT_ID:CLIENT_SECRET" || Campo("grant_type") != "password" || Campo("username") != login || Campo("password") != senha)
                    return Reply(ctx, 400, "{\"error\":\"invalid_grant\",\"error_description\":\"Bad credentials\"}");
                return new JObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 3600 }.ToString();
            }
            if (auth != "Bearer " + token)
                return Reply(ctx, 401, "{\"error\":\"unauthorized\"}");
            // Every path past the token check parses the body as JSON, including paths that end up
            // as 404.
            var dados = JObject.Parse(body);
            if (path == "/visita")
            {
                var tag = (string)dados["tag_ID"];
                if (string.IsNullOrEmpty(tag) || !tagsLivres.Contains(tag) || EmUso(tag))
                    return Reply(ctx, 422, new JObject { ["status"] = 422, ["error"] = "Unprocessable Entity", ["message"] = "tag indisponível" }.ToString());
                // Visit ids count up from the number of stored visits; for example, the third
                // visit gets "3".
                dados["vita_ID"] = (visitas.Count + 1).ToString();
                // Visits are never removed, so a tag used for a visit stays in use for the life of
                // the instance.
                visitas[tag] = dados;
                return dados.ToString();
            }
            if (path == "/matriculado")
            {
                var tag = (string)dados["tag_ID"];
                var matricula = (string)dados["matricula"];
                if (string.IsNullOrEmpty(matricula) || string.IsNullOrEmpty(tag) || !tagsLivres.Contains(tag) || EmUso(tag, matricula))
                    return Reply(ctx, 422, new JObject { ["status"] = 422, ["error"] = "Unprocessable Entity", ["message"] = "tag indisponível" }.ToString());
                // The resident's id is its matricula. A later call with the same matricula
                // replaces the earlier one, which frees its old tag.
                dados["matr_ID"] = matricula;
                matriculados[matricula] = dados;
                return dados.ToString();
            }
            if (path == "/consultaIdentificacao")
            {
                var tag = (string)dados["idtf_CODIGO"];
                // In use is checked first: 1 if the tag is taken, 0 if it is listed and free, and
                // 2 for a tag never listed.
                return EmUso(tag) ? "1" : tagsLivres.Contains(tag) ? "0" : "2";
            }
            return Reply(ctx, 404, "{}");
        }

        public void Dispose()
        {
            servidor.Dispose();
        }
    }
}
