/*
 * Sends the integrator's local records to a remote HTTP API and reads lists back from it, with one
 * static method per API resource, all built on the same synchronous WebRequest round trip. Each
 * method wraps its arguments in a request body, serializes it to UTF-8 JSON, sets Content-Length
 * from the byte count and writes the body. It then reads the whole response and deserializes it
 * into the method's return type, or into a single member of it. The three Get methods check
 * dtToken first and may replace the bearer token through their ref parameter; the post methods
 * take the token by value and use it as given, so a caller that refreshes through a Get method has
 * to pass the updated value on. Get methods use JavaScriptSerializer, while post methods use
 * Newtonsoft.Json with the shared jsonSettings, so the two groups can write the same object
 * differently. Resource names are appended straight to GlobalVariables.URL_API with no separator
 * added, so that base has to end where a path segment can follow.
 */
using Integrador.Sincronismo;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Support;
using Newtonsoft.Json;
using Request = Integrador.Sincronismo.Models.Request;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web.Script.Serialization;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {
        /// <summary>
        /// Fetches the list of Area records from the RecursoCA resource. The Request is serialized
        /// and sent as a JSON body on a call whose method is Get, and the response text is
        /// deserialized directly into a List&lt;Area&gt; with no further checks here.
        /// </summary>
        public static List<Area> GetArea(Request request, ref string tokenAPI)
        {
            // The token is refreshed when dtToken is at or before the current time; because the
            // test is <=, an expiry exactly equal to now also counts as expired. The new value
            // goes back to the caller through ref, and this method does not change dtToken itself.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }

            WebRequest webRequest;
            webRequest = WebRequest.Create(GlobalVariables.URL_API + "RecursoCA");
            // WebHeaderCollection.Add with a single string splits it at the colon into name and
            // value, so this sets Authorization to "Bearer " followed by the token. A null token
            // concatenates as an empty string, which gives just "Bearer ".
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            // JavaScriptSerializer, not Newtonsoft, both writes the Request and reads the reply in
            // all three Get methods, so its own member naming and date format apply to these
            // calls.
            JavaScriptSerializer objSerializadorJson = new JavaScriptSerializer();

            var json = objSerializadorJson.Serialize(request);

            // Content-Length must be the UTF-8 byte count, not the string length: "ação" is 4
            // characters but 6 bytes, because ç and ã take 2 bytes each. A length taken from
            // json.Length would therefore be too small whenever non-ASCII text appears in the
            // body.
            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            // With Proxy set to null, the request goes directly to the server and skips any system
            // or default proxy.
            webRequest.Proxy = null;
            // All headers and ContentLength are set before the request stream is opened, because
            // HttpWebRequest does not accept changes to them once the request has started.
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            // GetResponse waits for the reply and throws WebException on 4xx or 5xx status codes
            // and on network failures. No method in this class catches it, so the exception
            // reaches the caller.
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            // Disposing the reader also closes the response stream. Returning from inside the
            // using block still runs that disposal after deserialization finishes.
            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                // If the JSON does not match List<Area>, the deserializer throws; a reply that is
                // an empty JSON array gives an empty list.
                return objSerializadorJson.Deserialize<List<Area>>(responseText);
            }
        }

        /// <summary>
        /// Same round trip as GetArea, including the token check, but against ReservaCA, and the
        /// reply is read as a single ResponseReserva object rather than as a list.
        /// </summary>
        public static ResponseReserva GetReserva(Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }

            WebRequest webRequest;
            webRequest = WebRequest.Create(GlobalVariables.URL_API + "ReservaCA");
            // The Authorization header is built once from tokenAPI at this point and never updated
            // afterwards, so the refresh check above has to stay ahead of it.
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer objSerializadorJson = new JavaScriptSerializer();

            var json = objSerializadorJson.Serialize(request);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return objSerializadorJson.Deserialize<ResponseReserva>(responseText);
            }
        }

        /// <summary>
        /// Same round trip as GetArea against EncomendaPublicaCA, with the reply deserialized as a
        /// List&lt;EncomendaPublica&gt;.
        /// </summary>
        public static List<EncomendaPublica> GetEncomendaPublica(Request request, ref string tokenAPI)
        {
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }

            WebRequest webRequest;
            webRequest = WebRequest.Create(GlobalVariables.URL_API + "EncomendaPublicaCA");
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer objSerializadorJson = new JavaScriptSerializer();

            var json = objSerializadorJson.Serialize(request);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return objSerializadorJson.Deserialize<List<EncomendaPublica>>(responseText);
            }
        }

        /// <summary>
        /// Posts one AutorizacaoAcesso, an optional array of them, or both in a single
        /// AutorizacaoAcessoPost to AutorizacaoAcessoCA, and returns the server's
        /// RetornoAutorizacaoAcesso whole. The array defaults to null and is passed through
        /// unchanged, so whether it appears in the JSON as null or is left out depends on
        /// jsonSettings.
        /// </summary>
        public static RetornoAutorizacaoAcesso postAutorizacoesAcessos(string tokenAPI, Request request, AutorizacaoAcesso autorizacaoAcesso, AutorizacaoAcesso[] autorizacoesAcessos = null)
        {
            // request.modulo is read here, so a null request throws NullReferenceException before
            // any connection is made. The module value is copied to the top level of the body,
            // next to the full request that also carries it.
            var autorizacaoAcessoPost = new AutorizacaoAcessoPost
            {
                request = request,
                autorizacaoAcesso = autorizacaoAcesso,
                autorizacoesAcessos = autorizacoesAcessos,
                modulo = request.modulo
            };

            // Unlike the Get methods, this post method makes no expiry check: tokenAPI is used
            // exactly as passed.
            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "AutorizacaoAcessoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            // jsonSettings shapes only the outgoing body; the reply below is parsed by
            // JsonConvert.DeserializeObject without those settings being passed.
            var json = JsonConvert.SerializeObject(autorizacaoAcessoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<RetornoAutorizacaoAcesso>(responseText);
            }
        }

        /// <summary>
        /// Posts a Visitante, wrapped with the request and module, to VisitanteCA. The reply is
        /// parsed as a Visitante and only its visitante member is returned, so every other field
        /// the server sends back is dropped.
        /// </summary>
        public static int postVisitante(string tokenAPI, Request request, Visitante visitante)
        {
            var visitantePost = new VisitantePost
            {
                request = request,
                visitante = visitante,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "VisitanteCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(visitantePost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                // If the body is the JSON literal null, DeserializeObject returns null, and
                // reading .visitante then throws NullReferenceException.
                return JsonConvert.DeserializeObject<Visitante>(responseText).visitante;
            }
        }

        /// <summary>
        /// Same pattern for VisitanteDestinoCA; the int result is the visitante_destino member of
        /// the parsed VisitanteDestino.
        /// </summary>
        public static int postVisitanteDestino(string tokenAPI, Request request, VisitanteDestino visitanteDestino)
        {
            var visitanteDestinoPost = new VisitanteDestinoPost
            {
                request = request,
                visitanteDestino = visitanteDestino,
                modulo = request.modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "VisitanteDestinoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(visitanteDestinoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<VisitanteDestino>(responseText).visitante_destino;
            }
        }

        /// <summary>
        /// Sends a Pessoa and its Morador together in one PessoaPost to PessoaCA, so both travel in
        /// a single request. The parsed Morador is returned whole instead of a single member of it.
        /// </summary>
        public static Morador postMorador(string tokenAPI, Request request, Pessoa pessoa, Morador morador)
        {
            var pessoaPost = new PessoaPost
            {
                request = request,
                pessoa = pessoa,
                morador = morador,
                modulo = request.modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "PessoaCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(pessoaPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<Morador>(responseText);
            }
        }

        /// <summary>
        /// Posts a Foto to FotoCA and reduces the ResultPost reply to its result flag.
        /// </summary>
        public static bool postFoto(string tokenAPI, Request request, Foto foto)
        {
            var fotoPost = new FotoPost
            {
                request = request,
                foto = foto,
                modulo = request.modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "FotoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(fotoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<ResultPost>(responseText).result;
            }
        }

        /// <summary>
        /// Posts a Veiculo to VeiculoCA. The reply is parsed with the Morador type, the same type
        /// postMorador returns, so only members that Morador declares are filled. Under
        /// Newtonsoft's default missing-member handling, other members in the JSON are skipped.
        /// </summary>
        public static Morador postVeiculo(string tokenAPI, Request request, Veiculo veiculo)
        {
            var veiculoPost = new VeiculoPost
            {
                request = request,
                veiculo = veiculo,
                modulo = request.modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "VeiculoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(veiculoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<Morador>(responseText);
            }
        }

        /// <summary>
        /// Posts one device to DispositivoCA. Unlike most post methods, the wrapper sets no modulo
        /// and request is never dereferenced, so a null request does not throw here. The int
        /// returned is the dispositivo member of the reply, parsed as
        /// Sincronismo.Models.Dispositivo.
        /// </summary>
        public static int postDispositivo(string tokenAPI, Request request, Integrador.Sincronismo.Models.Dispositivo dispositivo)
        {
            var dispositivoPost = new DispositivoPost
            {
                request = request,
                dispositivo = dispositivo,
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(dispositivoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<Integrador.Sincronismo.Models.Dispositivo>(responseText).dispositivo;
            }
        }

        /// <summary>
        /// Batch form of postDispositivo: the same DispositivoCA endpoint receives the array in
        /// dispositivos instead of a single device. The reply is a ResponsePostDispositivos, and
        /// its dispositivos collection becomes the returned list of DispositivosIds.
        /// </summary>
        public static List<DispositivosIds> postDispositivos(string tokenAPI, Request request, Integrador.Sincronismo.Models.Dispositivo[] dispositivos)
        {
            var dispositivoPost = new DispositivoPost
            {
                request = request,
                dispositivos = dispositivos,
            };

            WebRequest webRequest;
            webRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoCA");
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            // Asks the server for a gzip response. The body is decompressed before StreamReader
            // reads it as plain text.
            ((HttpWebRequest)webRequest).AutomaticDecompression = DecompressionMethods.GZip;
            webRequest.ContentType = "application/json";
            webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(dispositivoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                // ToList copies the reply's collection into a new List; if dispositivos is null,
                // ToList throws ArgumentNullException.
                return JsonConvert.DeserializeObject<ResponsePostDispositivos>(responseText).dispositivos.ToList();
            }
        }

        /// <summary>
        /// Sends pre-registered devices as (id, sync) pairs to DispositivoCA/AtualizarPreCadastro.
        /// Nothing is returned: the reply body is never read, and only its status code is checked
        /// and logged.
        /// </summary>
        public static void postDispositivosPreCadastrado(string tokenAPI, Request request, List<(int id, bool sync)> dispositivos)
        {
            // Tuple element names exist only at compile time, so with default contract handling
            // Newtonsoft writes each pair as Item1 and Item2. For example, (5, true) goes out as
            // {"Item1":5,"Item2":true}, so the server sees those names and not id and sync.
            var dispositivoPost = new DispositivoPreCadastroPost
            {
                request = request,
                dispositivos_pre_cadastrados = dispositivos,
            };

            WebRequest webRequest;
            webRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoCA/AtualizarPreCadastro");
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            // Unlike postDispositivos, this sets Accept-Encoding directly without turning on
            // AutomaticDecompression, so a body sent in response would stay compressed. The body
            // is never read, so only the status code matters here.
            webRequest.Headers[HttpRequestHeader.AcceptEncoding] = "gzip";
            webRequest.ContentType = "application/json";
            webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(dispositivoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();

            HttpWebResponse response = (HttpWebResponse)webResponse;

            // GetResponse already throws WebException for 4xx and 5xx replies, so this branch only
            // sees non-OK statuses that arrive normally, such as 201 or 204. The enum is appended
            // by name, so a 204 reply is logged ending in "NoContent".
            if (response.StatusCode != HttpStatusCode.OK)
            {
                LogManager.Add(null, LogTipo.Erro, "Erro ao sincronizar dispositivos pré-cadastrados: " + response.StatusCode);
            }

            // This method never opens the body through a reader, so it closes the response object
            // directly to release the connection.
            response.Close();
        }

        /// <summary>
        /// Posts a ZonaTempo to ZonaTempoCA. The zona_tempo member of the reply is converted to the
        /// int result with an explicit cast.
        /// </summary>
        public static int postZonaTempo(string tokenAPI, Request request, ZonaTempo zonaTempo)
        {
            var zonaTempoPost = new ZonaTempoPost
            {
                request = request,
                zonaTempo = zonaTempo,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "ZonaTempoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(zonaTempoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return (int)JsonConvert.DeserializeObject<ZonaTempo>(responseText).zona_tempo;
            }
        }

        /// <summary>
        /// Posts one LogControleVaga and returns the ica_log_controle_vaga member of the parsed
        /// reply.
        /// </summary>
        public static int postLogControleVagas(string tokenAPI, Request request, LogControleVaga logControleVaga)
        {
            var logControleVagaPost = new LogControleVagaPost
            {
                request = request,
                logControleVaga = logControleVaga,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "LogControleVagaCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(logControleVagaPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<LogControleVaga>(responseText).ica_log_controle_vaga;
            }
        }

        /// <summary>
        /// Same single-plus-optional-array shape as postAutorizacoesAcessos, here for
        /// DispositivoModulo records at DispositivoModuloCA, returning the whole
        /// RetornoDispositivoModulo.
        /// </summary>
        public static RetornoDispositivoModulo postDispositivoModulo(string tokenAPI, Request request, DispositivoModulo dispositivoModulo, DispositivoModulo[] dispositivoModulos = null)
        {
            var dispositivoModuloPost = new DispositivoModuloPost()
            {
                request = request,
                dispositivoModulo = dispositivoModulo,
                dispositivoModulos = dispositivoModulos,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoModuloCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(dispositivoModuloPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<RetornoDispositivoModulo>(responseText);
            }
        }

        /// <summary>
        /// Posts one MoradorModulo to MoradorModuloCA and returns morador_modulo from the reply.
        /// </summary>
        public static int postMoradorModulo(string tokenAPI, Request request, MoradorModulo moradorModulo)
        {
            var moradorModuloPost = new MoradorModuloPost
            {
                request = request,
                moradorModulo = moradorModulo,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "MoradorModuloCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(moradorModuloPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<MoradorModulo>(responseText).morador_modulo;
            }
        }

        /// <summary>
        /// Posts one UnidadeOcupante to UnidadeOcupanteCA and returns unidade_ocupante from the
        /// reply.
        /// </summary>
        public static int postUnidadeOcupante(string tokenAPI, Request request, UnidadeOcupante unidadeOcupante)
        {
            var unidadeOcupantePost = new UnidadeOcupantePost
            {
                request = request,
                unidadeOcupante = unidadeOcupante,
                modulo = request.modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "UnidadeOcupanteCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(unidadeOcupantePost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<UnidadeOcupante>(responseText).unidade_ocupante;
            }
        }

        /// <summary>
        /// Here the wrapper's modulo member holds the Modulo object being sent, not request.modulo,
        /// so request is never dereferenced and a null request does not throw in this method. The
        /// result is the ica_modulo member of the parsed reply.
        /// </summary>
        public static int postModulo(string tokenAPI, Request request, Modulo modulo)
        {
            var moduloPost = new ModuloPost
            {
                request = request,
                modulo = modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "ModuloCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(moduloPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<Modulo>(responseText).ica_modulo;
            }
        }

        /// <summary>
        /// Posts one Ocorrencia to OcorrenciaCA and returns the ocorrencia member of the reply.
        /// </summary>
        public static int postOcorrencia(string tokenAPI, Request request, Ocorrencia ocorrencia)
        {
            var ocorrenciaPost = new OcorrenciaPost
            {
                request = request,
                ocorrencia = ocorrencia,
                modulo = request.modulo
            };

            WebRequest webRequest; 
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "OcorrenciaCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(ocorrenciaPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<Ocorrencia>(responseText).ocorrencia;
            }
        }

        /// <summary>
        /// Unlike postFoto and the other methods that read a ResultPost, this returns the whole
        /// ResultPost rather than only its result flag, so callers can read any other members it
        /// carries.
        /// </summary>
        public static ResultPost postEvento(string tokenAPI, Request request, Evento evento)
        {
            var eventoPost = new EventoPost
            {
                request = request,
                evento = evento,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "EventoCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(eventoPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<ResultPost>(responseText);
            }
        }

        /// <summary>
        /// Sends a ComandoModulo together with the request only; no modulo is copied from request,
        /// so request is never dereferenced here. Returns the result flag of the ResultPost reply.
        /// </summary>
        public static bool postComandoModulo(string tokenAPI, Request request, ComandoModulo comandoModulo)
        {
            var comandoModuloPost = new ComandoModuloPost
            {
                request = request,
                comandoModulo = comandoModulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "ComandoModuloCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(comandoModuloPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<ResultPost>(responseText).result;
            }
        }

        /// <summary>
        /// Posts one EventoLeitura to EventoLeituraCA and returns the result flag of the reply.
        /// </summary>
        public static bool postEventoLeitura(string tokenAPI, Request request, EventoLeitura eventoLeitura)
        {
            var eventoLeituraPost = new EventoLeituraPost
            {
                request = request,
                eventoLeitura = eventoLeitura,
                modulo = request.modulo
            };

            WebRequest webRequest;
                webRequest = WebRequest.Create(GlobalVariables.URL_API + "EventoLeituraCA");
                webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
                webRequest.ContentType = "application/json";
                webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(eventoLeituraPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                return JsonConvert.DeserializeObject<ResultPost>(responseText).result;
            }
        }

        /// <summary>
        /// Sends a DispositivoLeitura with no Post wrapper. A new instance takes token and ip from
        /// request and dados and tmp from the argument, so only those four members come from the
        /// caller, and every other member stays as a new DispositivoLeitura has it. The argument
        /// itself is neither sent nor changed.
        /// </summary>
        public static bool postDispositivoLeitura(string tokenAPI, Request request, DispositivoLeitura dispositivoLeitura)
        {
            // Both request.token and dispositivoLeitura.dados are read here, so a null for either
            // argument throws NullReferenceException before the web request is created.
            var dispositivoLeituraPost = new DispositivoLeitura
            {
                token = request.token,
                ip = request.ip,
                dados = dispositivoLeitura.dados,
                tmp = dispositivoLeitura.tmp
            };

            WebRequest webRequest;
            webRequest = WebRequest.Create(GlobalVariables.URL_API + "DispositivoLeituraCA");
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Post";

            var json = JsonConvert.SerializeObject(dispositivoLeituraPost, jsonSettings);

            byte[] byteArray = Encoding.UTF8.GetBytes(json);
            webRequest.ContentLength = byteArray.Length;
            webRequest.Proxy = null;
            Stream dataStream = webRequest.GetRequestStream();
            dataStream.Write(byteArray, 0, byteArray.Length);
            dataStream.Close();
            WebResponse webResponse = webRequest.GetResponse();
            Stream responseStream = webResponse.GetResponseStream();
            string responseText;

            using (var reader = new StreamReader(responseStream))
            {
                responseText = reader.ReadToEnd();
                // As in postFoto, only the result flag of the parsed ResultPost is returned.
                return JsonConvert.DeserializeObject<ResultPost>(responseText).result;
            }
        }
    }
}
