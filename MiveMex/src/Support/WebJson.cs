using Newtonsoft.Json;
using System.IO;
using System.Net;
using System.Text;

namespace MiveMex.Support
{
    /// <summary>
    /// HTTP client of the access controllers' REST API: each command is a POST to
    /// url + ".fcgi", with the session token in the query string. A string body is sent as it is
    /// (JSON text), any other object is serialized to JSON. An error reply throws a WebException
    /// whose Message is the device's JSON error body ({"error":"Invalid session","code":...}),
    /// which the callers read back (TratarExcecaoControlId).
    /// </summary>
    public static class WebJson
    {
        public static int Timeout = 30000;

        public static string Send(string url, object data = null, string session = null)
        {
            byte[] resposta = Post(Endereco(url, session, null), "application/json", Corpo(data));
            return resposta == null ? null : Encoding.UTF8.GetString(resposta);
        }

        /// <summary>
        /// Sends an image as the raw body; parameters (such as "user_id=1&amp;match=1") go in
        /// the query string.
        /// </summary>
        public static string SendImage(string url, string parameters, byte[] image, string session = null)
        {
            byte[] resposta = Post(Endereco(url, session, parameters), "application/octet-stream", image);
            return resposta == null ? null : Encoding.UTF8.GetString(resposta);
        }

        /// <summary>
        /// Like Send, for commands whose reply is binary (a screenshot).
        /// </summary>
        public static byte[] SendGetBytes(string url, object data = null, string session = null)
        {
            return Post(Endereco(url, session, null), "application/json", Corpo(data));
        }

        private static string Endereco(string url, string session, string parameters)
        {
            string endereco = url + ".fcgi";
            string query = string.IsNullOrEmpty(session) ? "" : "session=" + session;
            if (!string.IsNullOrEmpty(parameters))
                query += (query.Length > 0 ? "&" : "") + parameters;
            return query.Length > 0 ? endereco + "?" + query : endereco;
        }

        private static byte[] Corpo(object data)
        {
            if (data == null)
                return new byte[0];
            string texto = data as string ?? JsonConvert.SerializeObject(data);
            return Encoding.UTF8.GetBytes(texto);
        }

        private static byte[] Post(string endereco, string contentType, byte[] corpo)
        {
            var request = (HttpWebRequest)WebRequest.Create(endereco);
            request.Method = "POST";
            request.ContentType = contentType;
            request.Timeout = Timeout;
            request.ContentLength = corpo.Length;
            using (var stream = request.GetRequestStream())
                stream.Write(corpo, 0, corpo.Length);
            try
            {
                using (var response = request.GetResponse())
                    return Ler(response);
            }
            catch (WebException ex) when (ex.Response != null)
            {
                string erro;
                using (ex.Response)
                    erro = Encoding.UTF8.GetString(Ler(ex.Response));
                throw new WebException(string.IsNullOrWhiteSpace(erro) ? ex.Message : erro, ex, ex.Status, null);
            }
        }

        private static byte[] Ler(WebResponse response)
        {
            using (var stream = response.GetResponseStream())
            using (var ms = new MemoryStream())
            {
                stream.CopyTo(ms);
                return ms.ToArray();
            }
        }
    }
}
