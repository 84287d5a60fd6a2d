/*
 * Talks to a remote HTTP service at the module's Ip and Porta. It gets an OAuth token with a
 * password grant, checks an identification code, and registers visitors and enrolled people. Send
 * is the single transport: requests to the token path authenticate with a Basic client credential,
 * and every other request first calls TokenPost for a fresh Bearer token. Visitor and enrollee
 * posts record each outcome in the device-module repository under the "I" flag. Failures are
 * logged through LogManager and mostly surface as null or INVALIDA rather than as exceptions.
 */
using MiveMex.Support;
using MiveMex.Support.Config;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Net;
using System.Text;

namespace MiveMex.Controller.ForAcesso
{
    public class ForAcessoController
    {
        /// <summary>
        /// Shape of the token endpoint's JSON reply; error and error_description are only filled
        /// when a successful HTTP reply carries an error body.
        /// </summary>
        public class Token
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int? expires_in { get; set; }
            public string scope { get; set; }
            public string jti { get; set; }
            public string error { get; set; }
            public string error_description { get; set; }
        }

        /// <summary>
        /// Request body for /visita; the trailing timestamp, status, error, message and path fields
        /// are only filled when a reply is deserialized into this type.
        /// </summary>
        public class Visita
        {
            public string cpf { get; set; }
            public string empresaVisitante { get; set; }
            public int[] localAcesso { get; set; }
            public string matriculaVisitado { get; set; }
            public string nome { get; set; }
            public string orgaoEmissor { get; set; }
            public string rg { get; set; }
            public string tag_ID { get; set; }
            public DateTime? valdadeVisita { get; set; }
            public string foto { get; set; }
            public string veicDescricao { get; set; }
            public string veicPlaca { get; set; }
            public string vita_ID { get; set; }
            public string hashID { get; set; }

            public DateTime? timestamp { get; set; }
            public int? status { get; set; }
            public string error { get; set; }
            public string message { get; set; }
            public string path { get; set; }
        }

        /// <summary>
        /// Request body for /matriculado; as with Visita, the fields after foto are for reading the
        /// service's reply.
        /// </summary>
        public class Matriculado
        {
            public string ativo { get; set; }
            public string cpf { get; set; }
            public int[] localAcesso { get; set; }
            public string lotacao { get; set; }
            public string matricula { get; set; }
            public string nome { get; set; }
            public string orgaoEmissor { get; set; }
            public string perfilAcesso { get; set; }
            public bool? prestadorServico { get; set; }
            public string rg { get; set; }
            public string tag_ID { get; set; }
            public string telefone { get; set; }
            public string foto { get; set; }

            public string matr_ID { get; set; }
            public string mensagemUsuario { get; set; }
            public string mensagemDesenvolvedor { get; set; }

            public DateTime? timestamp { get; set; }
            public int? status { get; set; }
            public string error { get; set; }
            public string message { get; set; }
            public string path { get; set; }
        }

        /// <summary>
        /// Body of the identification query, serialized as {"idtf_CODIGO": serial}.
        /// </summary>
        public class ConsultaIdentificacao
        {
            public string idtf_CODIGO { get; set; }
        }

        /// <summary>
        /// Module settings supplying Ip, Porta, Login, Password and ModuloId to every request.
        /// </summary>
        private MiveMex.Model.Modulo.ForAcesso.ForAcesso forAcesso;

        public ForAcessoController(MiveMex.Model.Modulo.ForAcesso.ForAcesso forAcesso)
        {
            this.forAcesso = forAcesso;
        }

        private string GenerateUri()
        {
            return "http://" + forAcesso.Ip + ":" + forAcesso.Porta;
        }

        public void Conectar()
        {
            // Three outcomes: a null token means the request failed, a non-empty error means the
            // service refused, and anything else is logged as connected.
            var data = TokenPost();

            if (data == null)
            {
                LogManager.Add(forAcesso, Enumeration.LogTipo.ERRO, "Falha ao obter token");
                LogManager.AddLogModuloStatus(forAcesso, Enumeration.ModuloStatus.DESCONECTADO, null);
            }
            else if (!string.IsNullOrWhiteSpace(data.error))
            {
                LogManager.Add(forAcesso, Enumeration.LogTipo.ERRO, "Falha ao obter token: Error - " + data.error + ", Error Description - " + data.error_description);
                LogManager.AddLogModuloStatus(forAcesso, Enumeration.ModuloStatus.DESCONECTADO, null);
            }
            else
            {
                LogManager.Add(forAcesso, Enumeration.LogTipo.INFORMACAO, "Sucesso ao obter token");
                LogManager.AddLogModuloStatus(forAcesso, Enumeration.ModuloStatus.CONECTADO, null);
            }
        }

        public Token TokenPost()
        {
            try
            {
                var url = "/oauth/token";
                // Form body with both values URL-encoded, so a login "a b" is sent as "a+b".
                var body = "password=" + WebUtility.UrlEncode(forAcesso.Password) +
                    "&grant_type=password&username=" + WebUtility.UrlEncode(forAcesso.Login);

                // Sent as a form post; because the path contains "token", Send uses Basic auth
                // here and does not call TokenPost again.
                var response = Send(url, body, "application/x-www-form-urlencoded");
                return JsonConvert.DeserializeObject<Token>(response);
            }
            catch (Exception ex)
            {
                LogManager.Add(forAcesso, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        public Enumeration.ForAcessoIdentificacaoStatus ConsultaIdentificacaoPost(string serial)
        {
            try
            {
                var url = "/consultaIdentificacao";
                var body = JsonConvert.SerializeObject(new ConsultaIdentificacao
                {
                    idtf_CODIGO = serial
                }, new JsonSerializerSettings
                {
                    NullValueHandling = NullValueHandling.Ignore
                });
                var response = Send(url, body);
                // The reply must be a bare integer, which is cast to the enum without range
                // checks; a non-numeric or null reply throws and ends in INVALIDA.
                var intResponse = int.Parse(response);

                return (Enumeration.ForAcessoIdentificacaoStatus)intResponse;
            }
            catch (Exception ex)
            {
                LogManager.Add(forAcesso, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return Enumeration.ForAcessoIdentificacaoStatus.INVALIDA;
        }


        public Visita CadastrarVisitante(string cpf, string empresa, int[] locaisAcesso, int moradorDestino,
                                            string identificador, string orgaoEmissor, string rg, string serial,
                                            string ocorrenciaId, DateTime dtFim, string veiculoNome, string veiculoPlaca, string foto,
                                            int dispositivoIdLocal, ref WaitManager waitManager)
        {
            // Maps the arguments to the visit body; the destination resident id is sent as text in
            // matriculaVisitado.
            var visita = new Visita
            {
                cpf = cpf,
                empresaVisitante = empresa,
                localAcesso = locaisAcesso,
                matriculaVisitado = moradorDestino.ToString(),
                nome = identificador,
                orgaoEmissor = orgaoEmissor,
                rg = rg,
                tag_ID = serial,
                hashID = ocorrenciaId,
                valdadeVisita = dtFim.AddHours(3),
                foto = foto,
                veicDescricao = veiculoNome,
                veicPlaca = veiculoPlaca
            };

            return VisitaPost(visita, dispositivoIdLocal, ref waitManager);
        }

        public Visita VisitaPost(Visita visita, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            try
            {
                // A fresh database context per call, disposed once the outcome has been recorded.
                using (var db = new DB.IntegradorDbContext())
                {
                    var dispositivoModuloRepository = new DB.Repository.DispositivoModuloRepository(db);

                    var url = "/visita";
                    var body = JsonConvert.SerializeObject(visita, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    // The whole serialized body, photo included, goes to the log before sending.
                    LogManager.Add(forAcesso, Enumeration.LogTipo.INFORMACAO, "Enviando visita: " + body);

                    var response = Send(url, body);
                    var data = JsonConvert.DeserializeObject<Visita>(response);

                    // Any non-null deserialized reply counts as success; the error fields of the
                    // reply are not inspected.
                    if (data != null)
                    {
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, forAcesso.ModuloId,
                                "I", true);

                        // Logs against the global module object rather than this instance's field.
                        LogManager.Add(GlobalVariables.forAcesso, Enumeration.LogTipo.INFORMACAO,
                            "Dispositivo cadastrado com sucesso", DateTime.Now);
                    }
                    else
                    {
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, forAcesso.ModuloId,
                                "I", false);

                        LogManager.Add(GlobalVariables.forAcesso, Enumeration.LogTipo.ERRO,
                            "Erro ao cadastrar dispositivo: Erro - " + data?.error + " Descrição - " + data?.message, DateTime.Now);
                    }

                    return data;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(forAcesso, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);

                // Nested try so that a database failure while recording the exception is only
                // logged and does not escape.
                try
                {
                    using (var db = new DB.IntegradorDbContext())
                    {
                        var dispositivoModuloRepository = new DB.Repository.DispositivoModuloRepository(db);
                        // Differs from the null-reply path only by the trailing null, null, true
                        // arguments.
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, forAcesso.ModuloId,
                                "I", false, null, null, true);
                    }
                }
                catch (Exception ex2)
                {
                    LogManager.Add(forAcesso, Enumeration.LogTipo.EXCECAO, ex2.Message + " ----- " + ex2.StackTrace);
                }
            }

            return null;
        }

        public Matriculado CadastrarMorador(string cpf, int[] locaisAcesso, string matricula, string nome,
                                        string orgaoEmissor, string rg, string serial, string telefone, string foto,
                                        int dispositivoIdLocal, ref WaitManager waitManager)
        {
            // ativo, lotacao, perfilAcesso and prestadorServico are fixed values sent for every
            // enrollee.
            var matriculado = new Matriculado
            {
                ativo = "1",
                cpf = cpf,
                localAcesso = locaisAcesso,
                lotacao = "8",
                matricula = matricula,
                nome = nome,
                orgaoEmissor = orgaoEmissor,
                rg = rg,
                perfilAcesso = "2",
                prestadorServico = false,
                tag_ID = serial,
                telefone = telefone,
                foto = foto
            };

            return MatriculadoPost(matriculado, dispositivoIdLocal, ref waitManager);
        }

        public Matriculado MatriculadoPost(Matriculado matriculado, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            try
            {
                using (var db = new DB.IntegradorDbContext())
                {
                    var dispositivoModuloRepository = new DB.Repository.DispositivoModuloRepository(db);

                    var url = "/matriculado";
                    var body = JsonConvert.SerializeObject(matriculado, new JsonSerializerSettings
                    {
                        NullValueHandling = NullValueHandling.Ignore
                    });

                    LogManager.Add(forAcesso, Enumeration.LogTipo.INFORMACAO, "Enviando matriculado: " + body);

                    var response = Send(url, body);
                    // As in VisitaPost, a non-null reply marks the device as registered.
                    var data = JsonConvert.DeserializeObject<Matriculado>(response);

                    if (data != null)
                    {
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, forAcesso.ModuloId,
                                "I", true);

                        LogManager.Add(GlobalVariables.forAcesso, Enumeration.LogTipo.INFORMACAO,
                            "Dispositivo cadastrado com sucesso", DateTime.Now);
                    }
                    else
                    {
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, forAcesso.ModuloId,
                            "I", false);

                        LogManager.Add(GlobalVariables.forAcesso, Enumeration.LogTipo.ERRO,
                            "Erro ao cadastrar dispositivo: Erro - " + data?.error + " Descrição - " + data?.message, DateTime.Now);
                    }

                    return data;
                }
            }
            catch (Exception ex)
            {
                // Unlike VisitaPost, an exception here is only logged and the device-module record
                // is left untouched.
                LogManager.Add(forAcesso, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        public string Send(string uri, string data, string contentType = "application/json")
        {
            try
            {
                // The 5000 ms timeout applies to both opening the request stream and waiting for
                // the response.
                var request = (HttpWebRequest)WebRequest.Create(GenerateUri() + uri);
                request.Timeout = 5000;
                request.ContentType = contentType;
                request.Method = "POST";

                // Any path containing "token" gets Basic auth from a fixed client credential
                // string, encoded as ISO-8859-1 then Base64.
                if (uri.Contains("token"))
                {
                    var base64Credentials = Convert.ToBase64String(Encoding.GetEncoding("ISO-8859-1").GetBytes("CLIENT_ID:CLIENT_SECRET"));
                    request.Headers.Add("Authorization", "Basic " + base64Credentials);
                }
                else
                {
                    // Every non-token call fetches a new token first, so each such call costs two
                    // HTTP round trips.
                    var token = TokenPost();
                    if (token == null)
                    {
                        // Thrown inside the try, so it is caught by the general handler below,
                        // logged, and Send returns null.
                        throw new Exception("Falha ao obter token");
                    }
                    request.Headers.Add("Authorization", "Bearer " + token.access_token);
                }

                // The writer must be disposed to flush the body before GetResponse is called.
                using (var streamWriter = new StreamWriter(request.GetRequestStream()))
                {
                    streamWriter.Write(data);
                }

                using (var responseReader = new StreamReader(((HttpWebResponse)request.GetResponse()).GetResponseStream()))
                {
                    return responseReader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // An HTTP error status arrives as a WebException carrying the response; its body
                // becomes the message of a new exception thrown to the caller.
                using (var result = ex.Response)
                {
                    var httpResponse = (HttpWebResponse)result;

                    if (httpResponse == null)
                    {
                        // No response means the request failed before any reply, such as a timeout
                        // or refused connection; the exception goes to the caller.
                        throw ex;
                    }

                    Console.WriteLine("Error code: {0}", httpResponse.StatusCode);

                    using (Stream responseStream = result.GetResponseStream())
                    {
                        using (var reader = new StreamReader(responseStream))
                        {
                            // Exceptions thrown inside this catch are not handled by the catch
                            // below, so callers receive the service's error body.
                            throw new Exception(reader.ReadToEnd());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached for non-web failures such as a missing token; they are logged, and null
                // is returned.
                LogManager.Add(forAcesso, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }
    }
}
