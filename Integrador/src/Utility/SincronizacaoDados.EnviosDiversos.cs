/*
 * Sends integration data to a REST API and uploads files to S3-compatible object storage. Each
 * post method follows the same path: wrap the payload with the caller's request, add the bearer
 * token, serialize to UTF-8 JSON, write the body, and read the response into a result type whose
 * flag or field is returned. These methods do not catch errors, so network and HTTP failures reach
 * the caller as exceptions. They share one set of serializer settings. SendRecordCloudAsync is the
 * exception: it catches every error and reports failure as false.
 */
using Integrador.Controller;
using Integrador.Sincronismo.Models;
using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Text;
using System.Web.Script.Serialization;
using System.Windows;
using Amazon;

namespace Integrador.Utility
{
	public static partial class SincronizacaoDados
	{
		/// <summary>
		/// RoundtripKind keeps each DateTime's Kind on the wire. UTC values get a trailing Z, local
		/// values get their offset, and unspecified values get neither.
		/// </summary>
		static JsonSerializerSettings jsonSettings = new JsonSerializerSettings { DateTimeZoneHandling = DateTimeZoneHandling.RoundtripKind };


        /// <summary>
        /// Returns the server's sucesso flag. WebRequest.GetResponse throws on an error status, so
        /// a rejected call ends in an exception rather than false.
        /// </summary>
        public static bool postClient(string tokenAPI, Request request, ClientPost clientPost)
		{
			// Builds a new wrapper so the caller's clientPost is left untouched; only its client
			// list is reused alongside the given request.
			ClientPost sendClient = new ClientPost
			{
				request = request,
				ListClient = clientPost.ListClient
			};

			var httpWebRequest = WebRequest.Create(GlobalVariables.URL_API + "ClientCA");
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Post";

			var jsonString = JsonConvert.SerializeObject(sendClient, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			// The length comes from the encoded bytes, not the string length, because UTF-8 can
			// use more than one byte per character. For example, "ação" has 4 characters but 6
			// bytes.
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			// A null proxy makes the request connect directly and skips default proxy detection.
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			// The request body must be fully written and closed before GetResponse sends the
			// request and waits for the reply.
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();

			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				var ResultPostClient = JsonConvert.DeserializeObject<ResultPostClient>(objText);

				return ResultPostClient.sucesso;
			}
		}

		/// <summary>
		/// Same flow as postClient against the public-order endpoint, returning the server's
		/// sucesso flag.
		/// </summary>
		public static bool postEncomendaPublica(string tokenAPI, Request request, EncomendaPublicaPost encomendaPost)
		{
			EncomendaPublicaPost sendEncomendaPublica = new EncomendaPublicaPost
			{
				request = request,
				ListEncomendaPublica = encomendaPost.ListEncomendaPublica
			};

			var httpWebRequest = WebRequest.Create(GlobalVariables.URL_API + "EncomendaPublicaCA");
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Post";

			var jsonString = JsonConvert.SerializeObject(sendEncomendaPublica, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();

			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				var RetornoEncomendaPublica = JsonConvert.DeserializeObject<RetornoEncomendaPublica>(objText);

				return RetornoEncomendaPublica.sucesso;
			}
		}

		public static bool postEntregaEtiqueta(string tokenAPI, Request request, EntregaEtiquetaPost etiquetaPost)
		{
			// Unlike the other posts, this sets the request on the caller's own object, so the
			// caller sees that change after the call.
			etiquetaPost.request = request;

			var httpWebRequest = WebRequest.Create(GlobalVariables.URL_API + "EntregaEtiquetaCA");
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Post";

			var jsonString = JsonConvert.SerializeObject(etiquetaPost, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();
			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				var ResponseEntregaEtiqueta = JsonConvert.DeserializeObject<ResponseEntregaEtiqueta>(objText);

				return ResponseEntregaEtiqueta.sucesso;
			}
		}

		public static void atualizarStatus(string msg)
		{
			// Invoke runs the update on the UI thread and blocks until it finishes, because the
			// label may only be touched from the thread that owns it.
			System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
			{
				GlobalVariables.MainWindow.lblCursorPosition.Text = msg;
			}));
		}

		/// <summary>
		/// Returns the integer unidade field from the response rather than a success flag. A reply
		/// without that field gives 0 through default deserialization.
		/// </summary>
		public static int postUnidade(string tokenAPI, UnidadePost unidade)
		{
			var httpWebRequest = WebRequest.Create(GlobalVariables.URL_API + "UnidadeCA");
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Post";

			var jsonString = JsonConvert.SerializeObject(unidade, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();

			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				var unidadeResult = JsonConvert.DeserializeObject<Integrador.Sincronismo.Models.Unidade>(objText);

				return unidadeResult.unidade;
			}
		}

		/// <summary>
		/// Sends one error-log entry and returns the result flag from the ResultPost reply.
		/// </summary>
		public static bool postLogErro(string tokenAPI, Request request, LogErro log_erro)
		{
			var url = GlobalVariables.URL_API + "LogErroCA";

			LogErroPost post = new LogErroPost
			{
				request = request,
				log_erro = log_erro
			};

			var httpWebRequest = WebRequest.Create(url);
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Post";

			var jsonString = JsonConvert.SerializeObject(post, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();

			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				var Result = JsonConvert.DeserializeObject<ResultPost>(objText);

				return Result.result;
			}
		}

		public static BuscaVisitante getBuscaVisitante(Integrador.Controller.DispositivoController.RequestComIdVisitante request, ref string tokenAPI)
		{
			// The token is refreshed when dtToken is at or before the current time. Because
			// tokenAPI is passed by ref, the new token also flows back to the caller for later
			// calls.
			if (dtToken <= DateTime.Now)
			{
				tokenAPI = getToken();
			}

			// The visitor query is sent as a JSON body, and the whole reply is returned as a
			// BuscaVisitante rather than a single flag.
			var httpWebRequest = WebRequest.Create(GlobalVariables.URL_API + "BuscaVisitanteCA");
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Get";

			var jsonString = JsonConvert.SerializeObject(request, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();
			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				return JsonConvert.DeserializeObject<BuscaVisitante>(objText);
			}
		}

		/// <summary>
		/// Wraps the virtual-key data with the request and returns the sucesso flag from the reply.
		/// </summary>
		public static bool postSignalRChaveVirtual(string tokenAPI, Request request, SignalRChaveVirtual chaveVirtual)
		{
			SignalRChaveVirtualPost c = new SignalRChaveVirtualPost
			{
				request = request,
				chave_virtual = chaveVirtual
			};

			var httpWebRequest = WebRequest.Create(GlobalVariables.URL_API + "ChaveVirtualCA");
			httpWebRequest.Headers.Add("Authorization: Bearer " + tokenAPI);
			httpWebRequest.ContentType = "application/json";
			httpWebRequest.Method = "Post";

			var jsonString = JsonConvert.SerializeObject(c, jsonSettings);

			var dataJsonBytes = Encoding.UTF8.GetBytes(jsonString);
			httpWebRequest.ContentLength = dataJsonBytes.Length;
			httpWebRequest.Proxy = null;

			var stream = httpWebRequest.GetRequestStream();
			stream.Write(dataJsonBytes, 0, dataJsonBytes.Length);
			stream.Close();

			var response = httpWebRequest.GetResponse();
			var streamResult = response.GetResponseStream();

			using (var reader = new StreamReader(streamResult))
			{
				var objText = reader.ReadToEnd();
				var result = JsonConvert.DeserializeObject<ResponseSignalRChaveVirtual>(objText);

				return result.sucesso;
			}
		}

		/// <summary>
		/// Uploads the stream under objectKey and returns true only when storage answers with a
		/// non-blank ETag. Any exception, from configuration, network or the put itself, is
		/// swallowed and yields false.
		/// </summary>
		public static async System.Threading.Tasks.Task<bool> SendRecordCloudAsync(string objectKey, Stream content)
		{
			try
			{

                string serviceUrl = "https://ACCOUNT_ID.r2.cloudflarestorage.com";
                var contentTypeProvider = new Microsoft.AspNetCore.StaticFiles.FileExtensionContentTypeProvider();
				// The content type is guessed from the key's extension, for example "clip.mp4"
				// gives "video/mp4". A key with an unknown or missing extension falls back to
				// application/octet-stream.
				if (!contentTypeProvider.TryGetContentType(objectKey, out string contentType))
					contentType = "application/octet-stream";
                // Path-style addressing puts the bucket name in the URL path instead of a
                // subdomain of the service URL.
                var config = new Amazon.S3.AmazonS3Config { ServiceURL = serviceUrl, ForcePathStyle = true };
                using (Amazon.S3.AmazonS3Client client = new Amazon.S3.AmazonS3Client(ACCESS_KEY_ID, SECRET_ACCESS_KEY, config))
				{
					// A leading slash is stripped so "/videos/a.mp4" is stored as "videos/a.mp4".
					// The extension lookup above already ran and is unaffected by the slash.
					objectKey = objectKey.TrimStart('/');
					// DisablePayloadSigning avoids hashing the whole stream for the signature, so
					// the content is not read an extra time before sending.
					Amazon.S3.Model.PutObjectRequest request = new Amazon.S3.Model.PutObjectRequest
					{
						BucketName = BUCKET_NAME,
						Key = objectKey,
						InputStream = content,
						ContentType = contentType,
                        DisablePayloadSigning = true
                    };
					return !string.IsNullOrWhiteSpace((await client.PutObjectAsync(request)).ETag);
				}
				
			}
			catch (Exception)
			{
			}
			// Reached only after an exception, because a successful put returns from inside the
			// using block.
			return false;
		}
	}
}
