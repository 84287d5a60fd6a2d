using Integrador.Sincronismo.Models;
using MiveMex;
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Web;
using System.Web.Script.Serialization;
using System.Windows.Controls;

namespace Integrador.Utility
{
    /// <summary> Classe responsável pela sincronização de dados. </summary>
    public static partial class SincronizacaoDados
    {
        /// <summary> Obtem a lista de câmeras disponíveis. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter a lista de câmeras. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.Camera> getCameras(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renew when the expiry moment is now or already past. The comparison uses local time,
            // so dtToken has to be stored in local time too or the check shifts by the UTC offset.
            if (dtToken <= DateTime.Now)
            {
                // The renewed token goes back through the ref parameter, so the caller keeps it
                // and passes it into the next call. The old token is not used for this request.
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "CameraCA"));
            // The header is added as a single "name: value" string. The token must not contain
            // line breaks, or the header is rejected.
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            // The request filter travels as a JSON body, even with this method name, so the steps
            // below that write the body are required.
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            // Every public member of the request object becomes a JSON property. A null request
            // serializes as "null" and is still sent.
            String strjson = js.Serialize(request);

            // The body is measured in UTF-8 bytes, not in characters. For example, {"a":"ã"} is 9
            // characters but 10 bytes, because "ã" takes two bytes.
            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The length must be set before GetRequestStream is called and must equal the bytes
            // written. If it is shorter or longer, the write or the send fails.
            webRequest.ContentLength = bArray.Length;
            // Setting Proxy to null skips proxy discovery, so the service is reached directly.
            webRequest.Proxy = null;

            // Opening the request stream makes the connection to the service. Connection failures
            // are thrown from here as WebException.
            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            // The body has to be closed before GetResponse, which only reads the answer after the
            // whole body is sent.
            DataStream.Close();
            // GetResponse throws WebException for a non-success status, such as an expired token
            // rejected by the service. Nothing here catches it, so the caller receives it.
            // Disposing the reader closes the response stream and frees the connection.
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                // The whole answer is read into memory before deserializing.
                String retorno = sOut.ReadToEnd();
                // With the default serializer, an answer longer than the MaxJsonLength limit makes
                // Deserialize throw InvalidOperationException. A JSON "null" answer gives a null
                // list, not an empty one.
                return js.Deserialize<List<Integrador.Sincronismo.Models.Camera>>(retorno);
            }
        }

        /// <summary> Método responsavel por obter a lista de pessoas. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter a lista de pessoas. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponsePessoa getPessoa(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // The same expiry check as in getCameras. The renewed token is written back to the
            // caller.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "PessoaCA"));
            // The token is sent as a bearer credential on every call.
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            // The request filter is sent as the JSON body.
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count, which must be set before the stream is opened.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            // The body is closed so the request completes before the response is read.
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into a response wrapper rather than a bare list. Its shape is
                // defined by ResponsePessoa.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponsePessoa>(retorno);
            }
        }

        /// <summary> Obtem lista com tipos de veículos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com tipos de veículos. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.VeiculoTipo> getVeiculoTipo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired, the same as the other methods.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "VeiculoTipoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The byte length, not the character length, of the serialized filter.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array is expected. Any other shape throws during deserialization.
                return js.Deserialize<List<Integrador.Sincronismo.Models.VeiculoTipo>>(retorno);
            }
        }

        /// <summary> Obtem lista com marcas de veículos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com marcas de veículos. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.VeiculoMarca> getVeiculoMarcas(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired and writes it back to the caller.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "VeiculoMarcaCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // This must match the bytes written below.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of brands is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.VeiculoMarca>>(retorno);
            }
        }

        /// <summary> Obtem lista com modelo de veículos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com modelo de veículos. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseVeiculoModelo getVeiculoModelos(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "VeiculoModeloCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // This is set before GetRequestStream, which fixes the length.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseVeiculoModelo wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseVeiculoModelo>(retorno);
            }
        }

        /// <summary> Obtem lista com cores de veículos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com cores de veículos. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.VeiculoCor> getVeiculoCores(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "VeiculoCorCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of colours is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.VeiculoCor>>(retorno);
            }
        }

        /// <summary> Obtem lista com veículos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com veículos. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseVeiculo getVeiculo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "VeiculoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseVeiculo wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseVeiculo>(retorno);
            }
        }

        /// <summary> Obtem lista com tipos de moradores. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com tipos de moradores. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.MoradorTipo> getMoradorTipo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "MoradorTipoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.MoradorTipo>>(retorno);
            }
        }

        /// <summary> Obtem lista com moradores. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista de moradores. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseMorador getMoradores(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "MoradorCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseMorador wrapper. The resident list can be large,
                // but this serializer keeps the default length limit.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseMorador>(retorno);
            }
        }

        /// <summary> Obtem lista com grupos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista de grupos. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.Grupo> getGrupos(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "GrupoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of groups is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.Grupo>>(retorno);
            }
        }

        /// <summary> Obtem lista com receptores. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista de receptores. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.Receptor> getReceptores(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ReceptorCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of receivers is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.Receptor>>(retorno);
            }
        }

        /// <summary> Obtem lista com saídas dos receptores. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com saídas dos receptores. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.ReceptorSaida> getReceptorSaida(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ReceptorSaidaCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of receiver outputs is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.ReceptorSaida>>(retorno);
            }
        }

        /// <summary> Obtem lista com grupos de saida do receptor. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com grupos de saida do receptor. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.ReceptorSaidaGrupo> getReceptorSaidaGrupos(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ReceptorSaidaGrupoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.ReceptorSaidaGrupo>>(retorno);
            }
        }

        /// <summary> Obtem lista com blocos de saida do receptor. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com blocos de saida do receptor. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.ReceptorSaidaBloco> getReceptorSaidaBloco(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ReceptorSaidaBlocoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.ReceptorSaidaBloco>>(retorno);
            }
        }

        /// <summary> Obtem lista com áreas de saida do receptor. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com áreas de saida do receptor. </param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.ReceptorSaidaArea> getReceptorSaidaArea(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ReceptorSaidaAreaCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.ReceptorSaidaArea>>(retorno);
            }
        }

        /// <summary> Obtem lista com botões virtuais. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter lista com botões virtuais.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.BotaoVirtual> getBotaoVirtual(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "BotaoVirtualCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of virtual buttons is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.BotaoVirtual>>(retorno);
            }
        }

        /// <summary> Obter os tipos de visitantes. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter os tipos de visitantes.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.VisitanteTipo> getVisitanteTipo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }

            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "VisitanteTipoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of visitor types is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.VisitanteTipo>>(retorno);
            }
        }

        /// <summary> Obtem a lista de dispositivos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter a lista de dispositivos.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseDispositivo getDispositivos(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "DispositivoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            // The length limit is raised to Int32.MaxValue because the default limit, about two
            // million characters, would make Deserialize throw on a large device answer. The same
            // instance is used to serialize and to deserialize.
            JavaScriptSerializer js = new JavaScriptSerializer()
            {
                MaxJsonLength = Int32.MaxValue,
            };
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // This relies on the raised limit above. The whole answer is still held in memory
                // as one string.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseDispositivo>(retorno);
            }
        }

        /// <summary> Obtem a lista de unidade ocupante. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter a lista de unidade ocupante.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseUnidadeOcupante getUnidadeOcupante(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "UnidadeOcupanteCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            // The limit is raised for the same reason as in getDispositivos, so a large occupant
            // answer does not throw.
            JavaScriptSerializer js = new JavaScriptSerializer()
            {
                MaxJsonLength = Int32.MaxValue,
            };
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseUnidadeOcupante wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseUnidadeOcupante>(retorno);
            }
        }

        /// <summary> Obtem as ocorrências. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter as ocorrências.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseOcorrencia getOcorrencias(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "OcorrenciaCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            // This serializer keeps the default length limit, so a very long occurrence answer
            // throws InvalidOperationException.
            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseOcorrencia wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseOcorrencia>(retorno);
            }
        }

        /// <summary>  Obtem as autorizações de acesso. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter as autorizações de acesso.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseAutorizacaoAcesso getAutorizacaoAcesso(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "AutorizacaoAcessoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            // This serializer keeps the default length limit.
            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseAutorizacaoAcesso wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseAutorizacaoAcesso>(retorno);
            }
        }

        /// <summary> Obter os módulos dos condomínios. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter os módulos dos condomínios.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseMoradorModulo getListaMoradorModulo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "MoradorModuloCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);

            // This must be set before the request stream is opened.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseMoradorModulo wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseMoradorModulo>(retorno);
            }
        }

        /// <summary> Obter os comandos dos módulos. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter os comandos dos módulos.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.ComandoModulo> getComandoModulo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ComandoModuloCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of module commands is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.ComandoModulo>>(retorno);
            }
        }

        /// <summary> Obter as zonas de tempo. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter as zonas de tempo.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static Integrador.Sincronismo.Models.ResponseZonaTempo getZonaTempo(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "ZonaTempoCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // Deserializes into the ResponseZonaTempo wrapper.
                return js.Deserialize<Integrador.Sincronismo.Models.ResponseZonaTempo>(retorno);
            }
        }

        /// <summary> Obter os paises. </summary>
        /// <param name="request"> Objeto que contém parâmetros necessários para requisição do serviço responsável por obter os paises.</param>
        /// <param name="tokenAPI"> Token de requisição da API. </param>
        /// <returns></returns>
        public static List<Integrador.Sincronismo.Models.Pais> GetPais(Integrador.Sincronismo.Models.Request request, ref String tokenAPI)
        {
            // Renews the token when it has expired. This method's name starts with a capital
            // letter, unlike the others, so callers must use it as written.
            if (dtToken <= DateTime.Now)
            {
                tokenAPI = getToken();
            }
            WebRequest webRequest = WebRequest.Create((GlobalVariables.URL_API + "PaisCA"));
            webRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
            webRequest.ContentType = "application/json";
            webRequest.Method = "Get";

            JavaScriptSerializer js = new JavaScriptSerializer();
            String strjson = js.Serialize(request);

            Byte[] bArray = Encoding.UTF8.GetBytes(strjson);
            // The UTF-8 byte count of the body.
            webRequest.ContentLength = bArray.Length;
            webRequest.Proxy = null;

            Stream DataStream = webRequest.GetRequestStream();
            DataStream.Write(bArray, 0, bArray.Length);
            DataStream.Close();
            using (var sOut = new StreamReader(webRequest.GetResponse().GetResponseStream()))
            {
                String retorno = sOut.ReadToEnd();
                // A JSON array of countries is expected.
                return js.Deserialize<List<Integrador.Sincronismo.Models.Pais>>(retorno);
            }
        }
    }
}
