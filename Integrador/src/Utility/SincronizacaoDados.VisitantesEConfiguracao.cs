/*
 * Pushes locally created visitors and visitor destinations to a remote API, then writes the
 * server-assigned ids back into the local database. It also wraps a set of authenticated calls
 * that pull configuration and reference data. Every pull method first compares the shared static
 * dtToken with the clock and, once it has passed, calls getToken, which sets a new expiry in
 * dtToken and hands the fresh bearer token back through the ref parameter. Each pull serializes
 * the given Request with JavaScriptSerializer, sends it as the JSON body of a GET to URL_API plus
 * an endpoint name, and deserializes the reply into its model. The Sincronizar methods save
 * through an IntegradorDbContext the caller passes in, so the caller owns that context and its
 * lifetime.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Net;
using System.IO;
using System.Web.Script.Serialization;
using Integrador.Sincronismo.Models;
using System.CodeDom.Compiler;
using MiveMex.DB;
using MiveMex.DB.Model;
using AutorizacaoAcesso = MiveMex.DB.Model.AutorizacaoAcesso;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using Evento = MiveMex.DB.Model.Evento;
using Ocorrencia = MiveMex.DB.Model.Ocorrencia;
using Visitante = MiveMex.DB.Model.Visitante;
using VisitanteDestino = MiveMex.DB.Model.VisitanteDestino;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {
        /// <summary>
        /// Sends one local visitor to the API and, on success, gives the server id to every local
        /// row that still refers to this visitor only by its local id. request.usuario is
        /// overwritten with visitante.pessoa, so the caller's Request keeps that value afterwards.
        /// A returned id of zero or less leaves the visitor and all dependent rows unchanged, and
        /// nothing is saved.
        /// </summary>
        public static void SincronizarVisitante(IntegradorDbContext dbContext, Integrador.Sincronismo.Models.Request request, Visitante visitante, string tokenAPI)
        {
            request.usuario = visitante.pessoa;
            // The visitor is converted to the web service model by DBModelWebServiceParser before
            // posting, and the number postVisitante returns is taken as the visitor's server-side
            // key.
            var visitanteId = postVisitante(tokenAPI, request, DBModelWebServiceParser.ParseVisitante(visitante));
            if (visitanteId > 0)
            {
                // The visitor is saved on its own first, so its server id and synced flag are
                // committed even if a later step in this method throws.
                visitante.visitante = visitanteId;
                visitante.sincronizado = true;
                visitante.dt_update = DateTime.Now;
                dbContext.SaveChanges();

                // Each dependent table is matched on visitante_id_local, and only where
                // visitante_id is still null, so rows already linked to a server id are left
                // alone. For example, if the visitor with id_local 7 is posted and gets server id
                // 120, every unlinked Ocorrencia with visitante_id_local 7 gets visitante_id 120.
                foreach (var ocorrencia in dbContext.Ocorrencia.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    ocorrencia.visitante_id = visitanteId;
                    ocorrencia.dt_update = DateTime.Now;
                    // Once a dependent row carries the server id it is flagged unsynced, which
                    // makes it eligible to be sent again with a key the server knows.
                    ocorrencia.sincronizado = false;
                }
                // This save commits only the Ocorrencia updates. The Dispositivo, MoradorModulo,
                // ZonaTempo, VisitanteDestino, AutorizacaoAcesso and Evento changes below stay
                // pending in the context until the final SaveChanges.
                dbContext.SaveChanges();

                foreach (var dispositivoLocal in dbContext.Dispositivo.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    dispositivoLocal.visitante_id = visitanteId;
                    dispositivoLocal.dt_update = DateTime.Now;
                    dispositivoLocal.sincronizado = false;
                }

                foreach (var moradorModulo in dbContext.MoradorModulo.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    moradorModulo.visitante_id = visitanteId;
                    moradorModulo.dt_update = DateTime.Now;
                    moradorModulo.sincronizado = false;
                }

                foreach (var zonaTempo in dbContext.ZonaTempo.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    zonaTempo.visitante_id = visitanteId;
                    zonaTempo.dt_update = DateTime.Now;
                    zonaTempo.sincronizado = false;
                }

                foreach (var visitanteDestino in dbContext.VisitanteDestino.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    visitanteDestino.visitante_id = visitanteId;
                    visitanteDestino.dt_update = DateTime.Now;
                    visitanteDestino.sincronizado = false;
                }

                foreach (var autorizacao in dbContext.AutorizacaoAcesso.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    autorizacao.visitante_id = visitanteId;
                    autorizacao.dt_update = DateTime.Now;
                    autorizacao.sincronizado = false;
                }

                // Evento rows get only visitante_id and sincronizado set; their dt_update is not
                // changed here.
                foreach (var evento in dbContext.Evento.Where(x => x.visitante_id_local == visitante.id_local && !x.visitante_id.HasValue).ToList())
                {
                    evento.visitante_id = visitanteId;
                    evento.sincronizado = false;
                }

                // A single save writes all the dependent updates still pending from the loops
                // above.
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Posts one visitor destination and, when the returned id is positive, stores it in
        /// visitante_destino, marks the row synced, stamps dt_update and saves. request.usuario
        /// takes the row's pessoa_insert. No other table is relinked here, and an id of zero or
        /// less leaves the row as it was.
        /// </summary>
        public static void SincronizarVisitanteDestino(IntegradorDbContext dbContext, Integrador.Sincronismo.Models.Request request, VisitanteDestino visitanteDestino, string tokenAPI)
        {
            request.usuario = visitanteDestino.pessoa_insert;
            var visitanteDestinoId = postVisitanteDestino(tokenAPI, request, DBModelWebServiceParser.ParseVisitanteDestino(visitanteDestino));
            if (visitanteDestinoId > 0)
            {
                visitanteDestino.visitante_destino = visitanteDestinoId;
                visitanteDestino.sincronizado = true;
                visitanteDestino.dt_update = DateTime.Now;
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Turns a string into C# source text for a string literal by having the CodeDom C#
        /// provider print a primitive expression. For example, the input a"b comes back as "a\"b",
        /// with surrounding quotes and the inner quote escaped. The writer and the provider are
        /// both disposed before the method returns.
        /// </summary>
        private static string ToLiteral(string input)
        {
            using (var writer = new StringWriter())
            {
                using (var provider = CodeDomProvider.CreateProvider("CSharp"))
                {
                    provider.GenerateCodeFromExpression(new System.CodeDom.CodePrimitiveExpression(input), writer, new CodeGeneratorOptions());
                    return writer.ToString();
                }
            }
        }

        #region WebMethods

        /// <summary>
        /// Fetches a bearer token from URL_API plus "token" and records in dtToken when it must be
        /// renewed. Every pull method calls this once dtToken has passed, and they send the
        /// returned value in their Authorization header.
        /// </summary>
        public static string getToken()
        {
            WebRequest request = WebRequest.Create(GlobalVariables.URL_API + "token");
            request.ContentType = "application/x-www-form-urlencoded";
            request.Method = "GET";
            // The form credentials go in the body of a GET. HttpWebRequest blocks a GET body
            // through an internal method descriptor, so reflection reads the non-public
            // CurrentMethod property and sets its non-public ContentBodyNotAllowed field to false
            // before GetRequestStream is called. If either member is not found, GetProperty or
            // GetField returns null and the chained call throws NullReferenceException.
            var currentMethod = request.GetType().GetProperty("CurrentMethod", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic).GetValue(request);
            currentMethod.GetType().GetField("ContentBodyNotAllowed", System.Reflection.BindingFlags.Instance
                | System.Reflection.BindingFlags.NonPublic).SetValue(currentMethod, false);

            // Form-encoded fields for an OAuth2-style password grant: user name, password and
            // grant_type=password.
            string json = "username=<API_USERNAME>&password=<API_PASSWORD>&grant_type=password";
            var data = Encoding.UTF8.GetBytes(json);

            // ContentLength is the byte count after UTF-8 encoding. It must be set before the
            // request stream is opened and must match the number of bytes written.
            request.ContentLength = data.Length;
            // A null Proxy sends the request straight to the host, skipping proxy discovery.
            request.Proxy = null;

            using (Stream stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            // GetResponse throws WebException on an error status, so a rejected login surfaces as
            // an exception and dtToken keeps its previous value.
            var response = request.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();
                JavaScriptSerializer js = new JavaScriptSerializer();
                // The JSON reply must carry access_token and expires_in fields, matched by name
                // onto the Token model.
                var token = js.Deserialize<Sincronismo.Models.Token>(jsonResponse);
                DateTime d = DateTime.Now;
                d = d.AddSeconds(token.expires_in);
                // The expiry is moved 60 seconds earlier so the token is renewed before the server
                // would reject it. For example, an expires_in of 3600 read at 10:00:00 sets
                // dtToken to 10:59:00.
                dtToken = d.AddSeconds(-60);
                return token.access_token;
            }
        }

        /// <summary>
        /// Fetches the configuration from the ConfiguracaoCA endpoint. The token check comes first
        /// so the Authorization header always uses a current token. When the token is renewed, the
        /// ref parameter passes it back so the caller can reuse it on its next call. The whole
        /// response body is read into a string before it is deserialized into ResponseConfiguracao.
        /// </summary>
        public static ResponseConfiguracao getConfiguracao(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if(dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "ConfiguracaoCA");
            // Headers.Add with one "name: value" string splits at the colon, giving an
            // Authorization header with the Bearer scheme.
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            // The filter reaches the server as the whole Request serialized to JSON in the body,
            // not as query-string parameters.
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            // A non-success status throws WebException here, before any deserialization, and
            // nothing in this method catches it.
            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                // A reply that does not fit the model's shape makes Deserialize throw; fields
                // missing from the JSON keep their default values.
                return serializerRequest.Deserialize<ResponseConfiguracao>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls related condominiums from CondominioRelacionadoCA into
        /// ResponseCondominioRelacionado, with the same token check, JSON-body GET and full read as
        /// getConfiguracao.
        /// </summary>
        public static ResponseCondominioRelacionado getCondominiosRelacionados(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "CondominioRelacionadoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseCondominioRelacionado>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls visitors from VisitanteCA into ResponseVisitante, with the same token refresh and
        /// JSON-body GET sequence as the other pulls.
        /// </summary>
        public static ResponseVisitante getVisitante(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "VisitanteCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseVisitante>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls delivery-label data from EntregaEtiquetaCA into ResponseEntregaEtiqueta. The token
        /// may be renewed through the ref parameter first, as in every pull.
        /// </summary>
        public static ResponseEntregaEtiqueta GetEtiqueta(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "EntregaEtiquetaCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseEntregaEtiqueta>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls visitor destinations from VisitanteDestinoCA into ResponseVisitanteDestino,
        /// sending the Request as the JSON body of a GET.
        /// </summary>
        public static ResponseVisitanteDestino getVisitanteDestino(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "VisitanteDestinoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseVisitanteDestino>(jsonResponse);
            }
        }

        /// <summary>
        /// Asks DataHoraCA for its date-time reply and deserializes it into the DataHora model,
        /// after the usual token expiry check.
        /// </summary>
        static public Sincronismo.Models.DataHora getDataHora(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "DataHoraCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<Sincronismo.Models.DataHora>(jsonResponse);
            }
        }

        /// <summary>
        /// PermissaoCA replies with a bare JSON array, which is deserialized straight into a List
        /// rather than a wrapper response. An empty array gives an empty list, and a JSON null
        /// gives null.
        /// </summary>
        static public List<Sincronismo.Models.Permissao> getPermissao(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "PermissaoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();
                return serializerRequest.Deserialize<List<Sincronismo.Models.Permissao>>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls units from UnidadeCA into ResponseUnidade, using the shared token check and
        /// request pattern.
        /// </summary>
        static public ResponseUnidade getUnidade(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "UnidadeCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseUnidade>(jsonResponse);
            }
        }

        /// <summary>
        /// ModuloCA also replies with a bare array, deserialized into a List of Modulo.
        /// </summary>
        static public List<Sincronismo.Models.Modulo> getModulo(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "ModuloCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<List<Sincronismo.Models.Modulo>>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls device-to-module data from DispositivoModuloCA into a ResponseDispositivoModulo
        /// wrapper.
        /// </summary>
        static public ResponseDispositivoModulo getDispositivoModulo(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoModuloCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseDispositivoModulo>(jsonResponse);
            }
        }

        /// <summary>
        /// Reads the module-type list from ModuloTipoCA as a bare JSON array.
        /// </summary>
        static public List<Sincronismo.Models.ModuloTipo> getModuloTipo(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "ModuloTipoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<List<Sincronismo.Models.ModuloTipo>>(jsonResponse);
            }
        }

        /// <summary>
        /// Reads the module-model list from ModuloModeloCA as a bare JSON array.
        /// </summary>
        static public List<Sincronismo.Models.ModuloModelo> getModuloModelo(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "ModuloModeloCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<List<Sincronismo.Models.ModuloModelo>>(jsonResponse);
            }
        }

        /// <summary>
        /// Reads the module-maker list from ModuloFabricanteCA as a bare JSON array.
        /// </summary>
        static public List<Sincronismo.Models.ModuloFabricante> getModuloFabricante(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "ModuloFabricanteCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<List<Sincronismo.Models.ModuloFabricante>>(jsonResponse);
            }
        }

        /// <summary>
        /// Reads the device-type list from DispositivoTipoCA as a bare JSON array.
        /// </summary>
        static public List<Sincronismo.Models.DispositivoTipo> getDispositivoTipo(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoTipoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<List<Sincronismo.Models.DispositivoTipo>>(jsonResponse);
            }
        }

        /// <summary>
        /// Works like the other list pulls, with one difference: when the local
        /// ModeloDispositivoTipo table has no rows, request.data is swapped for a fixed earlier
        /// date for this one request, then put back.
        /// </summary>
        static public List<Sincronismo.Models.ModeloDispositivoTipo> getModeloDispositivoTipo(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            // The caller's request.data is kept here so it can be restored once the body has been
            // built.
            var originalDateTime = request.data;
            // A short-lived context is opened only for the emptiness check and is disposed before
            // the HTTP call starts.
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                if (!dbContext.ModeloDispositivoTipo.Any())
                {
                    // The substitute date is turned into text with DateTime.ToString(), so its
                    // format follows the current culture.
                    request.data = new DateTime(2024, 8, 6).ToString();
                }
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "ModeloDispositivoTipoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }
            // The JSON bytes were already built from the substituted value, so restoring here
            // returns the caller's Request unchanged while the outgoing body still carries the
            // fixed date.
            request.data = originalDateTime;
            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();
                return serializerRequest.Deserialize<List<Sincronismo.Models.ModeloDispositivoTipo>>(jsonResponse);
            }
        }

        /// <summary>
        /// Pulls blocks from BlocoCA into ResponseBloco, with the same token renewal through the
        /// ref parameter and JSON-body GET as the other pulls.
        /// </summary>
        static public ResponseBloco getBloco(Sincronismo.Models.Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest httpRequest = WebRequest.Create(GlobalVariables.URL_API + "BlocoCA");
            httpRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            httpRequest.ContentType = "application/json";
            httpRequest.Method = "Get";

            JavaScriptSerializer serializerRequest = new JavaScriptSerializer();
            string json = serializerRequest.Serialize(request);
            var data = Encoding.UTF8.GetBytes(json);

            httpRequest.ContentLength = data.Length;
            httpRequest.Proxy = null;
            using (Stream stream = httpRequest.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
                stream.Close();
            }

            var response = httpRequest.GetResponse();

            using (var streamReader = new StreamReader(response.GetResponseStream()))
            {
                var jsonResponse = streamReader.ReadToEnd();

                return serializerRequest.Deserialize<ResponseBloco>(jsonResponse);
            }
        }
        #endregion
    }
}
