using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Security.Tests.Devices;

namespace Security.Tests.Sync
{
    /// <summary>
    /// Substituto do servidor central da sincronização (a API de GlobalVariables.URL_API) em
    /// 127.0.0.1: responde as leituras por tabela, com o que o teste pôs em Leituras, e guarda cada
    /// envio (POST) com o seu corpo, respondendo o que estiver em Envios ou sucesso.
    /// </summary>
    public sealed class ServidorCentralSubstituto : IDisposable
    {
        private readonly StandInHttp servidor;
        public readonly string Url;
        public readonly Dictionary<string, object> Leituras = new Dictionary<string, object>();
        public readonly Dictionary<string, object> Envios = new Dictionary<string, object>();
        public readonly ConcurrentQueue<KeyValuePair<string, JObject>> Recebidos = new ConcurrentQueue<KeyValuePair<string, JObject>>();

        public ServidorCentralSubstituto()
        {
            servidor = new StandInHttp(Responder);
            Url = $"http://127.0.0.1:{servidor.Port}/api/";
            WebRequest.RegisterPrefix(Url, new CriadorGetComCorpo());
        }

        private string Responder(HttpListenerContext ctx, string corpo)
        {
            var caminho = ctx.Request.Url.AbsolutePath.Substring(5);
            object resposta;
            if (ctx.Request.Headers["X-Metodo"] == "GET")
                resposta = caminho == "token" ? new { access_token = "tk-central", token_type = "bearer", expires_in = 3600 } : Leituras.TryGetValue(caminho, out var lida) ? lida : null;
            else
            {
                Recebidos.Enqueue(new KeyValuePair<string, JObject>(caminho, JObject.Parse(corpo)));
                resposta = Envios.TryGetValue(caminho, out var envio) ? envio : new { result = true, sucesso = true };
            }
            ctx.Response.StatusCode = resposta == null ? 404 : 200;
            ctx.Response.ContentType = "application/json";
            // O cliente lê as leituras com o JavaScriptSerializer, que só entende datas "\/Date(ms)\/".
            return JsonConvert.SerializeObject(resposta, new JsonSerializerSettings { DateFormatHandling = DateFormatHandling.MicrosoftDateFormat, DateTimeZoneHandling = DateTimeZoneHandling.Utc });
        }

        public void Dispose()
        {
            servidor.Dispose();
        }

        /// <summary>
        /// O cliente manda as leituras num GET com corpo JSON. No .NET Framework o getToken do programa
        /// libera o corpo limpando, por reflexão, o ContentBodyNotAllowed do verbo (CurrentMethod) do
        /// HttpWebRequest; o do Mono não tem esse membro e recusa o corpo sempre. Esta requisição tem o
        /// mesmo membro, recusa o corpo do GET enquanto ele não for limpo, e leva o GET ao substituto
        /// como POST marcado com X-Metodo.
        /// </summary>
        private sealed class CriadorGetComCorpo : IWebRequestCreate
        {
            public WebRequest Create(Uri uri) => new RequisicaoGetComCorpo(uri);
        }

        private sealed class Verbo
        {
            internal bool ContentBodyNotAllowed = true;
        }

        private sealed class RequisicaoGetComCorpo : WebRequest
        {
            private static readonly Verbo Get = new Verbo();
            private readonly Uri uri;
            private readonly MemoryStream corpo = new MemoryStream();

            public RequisicaoGetComCorpo(Uri uri)
            {
                this.uri = uri;
            }

            private object CurrentMethod => Get;
            public override string Method { get; set; } = "GET";
            public override Uri RequestUri => uri;
            public override WebHeaderCollection Headers { get; set; } = new WebHeaderCollection();
            public override string ContentType { get; set; }
            public override long ContentLength { get; set; }
            public override IWebProxy Proxy { get; set; }

            public override Stream GetRequestStream()
            {
                if (Method.ToUpperInvariant() == "GET" && Get.ContentBodyNotAllowed)
                    throw new ProtocolViolationException("Cannot send a content-body with this verb-type.");
                return corpo;
            }

            public override WebResponse GetResponse()
            {
                var http = (HttpWebRequest)CreateDefault(uri);
                http.Method = "POST";
                http.Headers["X-Metodo"] = Method.ToUpperInvariant();
                if (Headers["Authorization"] != null)
                    http.Headers["Authorization"] = Headers["Authorization"];
                http.ContentType = ContentType;
                http.Proxy = null;
                var bytes = corpo.ToArray();
                using (var saida = http.GetRequestStream())
                    saida.Write(bytes, 0, bytes.Length);
                return http.GetResponse();
            }
        }
    }
}
