using System;
using System.Collections.Generic;
using System.Net;

namespace Security.Tests.Devices
{
    /// <summary>
    /// A Control iD terminal's HTTP API on 127.0.0.1 for the tests: login gives a session, system_information
    /// the terminal's device id, create_objects keeps the objects it is sent (by object name) and answers with
    /// their ids, load_objects gives an empty list (access_logs: AccessLogs, when set); every other call gets {}. A call with a session other
    /// than the last login's is answered 401 "Invalid session"; creating or modifying the object named in
    /// Recusado is answered 400.
    /// </summary>
    public sealed class StandInControlId : IDisposable
    {
        private readonly StandInHttp servidor;
        public readonly Dictionary<string, List<string>> Objetos = new Dictionary<string, List<string>>();

        private readonly string deviceId;
        private volatile string sessao;
        public int Logins;
        public volatile string Recusado;
        public volatile string AccessLogs;

        public StandInControlId(string deviceId)
        {
            this.deviceId = deviceId;
            servidor = new StandInHttp(Atender);
        }

        public int Port => servidor.Port;

        private string Atender(HttpListenerContext contexto, string corpo)
        {
            string resposta = "{}";
            string caminho = contexto.Request.Url.AbsolutePath;
            string sessaoPedido = contexto.Request.QueryString["session"];
            if (caminho == "/login.fcgi")
            {
                sessao = "sessao" + System.Threading.Interlocked.Increment(ref Logins);
                resposta = "{\"session\":\"" + sessao + "\"}";
            }
            else if (sessaoPedido != null && sessaoPedido != sessao)
            {
                contexto.Response.StatusCode = 401;
                resposta = "{\"error\":\"Invalid session\",\"code\":1}";
            }
            else if ((caminho == "/create_objects.fcgi" || caminho == "/modify_objects.fcgi") && Recusado != null && (string)Newtonsoft.Json.Linq.JObject.Parse(corpo)["object"] == Recusado)
            {
                contexto.Response.StatusCode = 400;
                resposta = "{\"error\":\"Constraint failed\",\"code\":2}";
            }
            else if (contexto.Request.Url.AbsolutePath == "/system_information.fcgi")
            {
                resposta = "{\"device_id\":\"" + deviceId + "\",\"serial\":\"0M0100/000000\"}";
            }
            else if (contexto.Request.Url.AbsolutePath == "/load_objects.fcgi")
            {
                var objeto = (string)Newtonsoft.Json.Linq.JObject.Parse(corpo)["object"];
                resposta = objeto == "access_logs" && AccessLogs != null ? "{\"access_logs\":" + AccessLogs + "}" : "{\"" + objeto + "\":[]}";
            }
            else if (contexto.Request.Url.AbsolutePath == "/create_objects.fcgi")
            {
                var pedido = Newtonsoft.Json.Linq.JObject.Parse(corpo);
                lock (Objetos)
                {
                    var nome = (string)pedido["object"];
                    if (!Objetos.ContainsKey(nome)) Objetos[nome] = new List<string>();
                    foreach (var valor in pedido["values"]) Objetos[nome].Add(valor.ToString(Newtonsoft.Json.Formatting.None));
                    resposta = "{\"ids\":[" + Objetos[nome].Count + "]}";
                }
            }
            contexto.Response.ContentType = "application/json";
            return resposta;
        }

        // The terminal forgets the last login's session, as after a restart.
        public void ExpirarSessao()
        {
            sessao = "expirada";
        }

        public void Dispose()
        {
            servidor.Dispose();
        }
    }
}
