/*
 * Wraps the HTTP JSON API of one facial access-control device so the rest of the integrator can
 * check that it is reachable, manage users, read counts and snapshots, fire a relay and push
 * device data to the web service. KeepAlive starts a background loop that calls Conectar every 15
 * seconds; Conectar updates the shared Status and the conectado flag and, on failure, enters
 * Reconectar, which retries every 20 seconds until the device answers or Dispose sets encerrado.
 * Every device call goes through EnviarGet or EnviarPost, which rethrow transport errors, so each
 * public method either catches and logs them or lets them reach its caller.
 */
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using Integrador.Utility;
using MiveMex.Enumeration;
using Integrador.Model;
using Newtonsoft.Json;
using System.Data.Entity;
using Integrador.Sincronismo.Models;
using MiveMex.DB;

namespace Integrador.Controller.Intelbras
{
    /// <summary>
    /// Holds one device's connection state; create it with the device model, call KeepAlive once to
    /// start monitoring, and call Dispose to stop the loops.
    /// </summary>
    public class XpeIntelbrasControler : IDisposable
    {
        /// <summary>
        /// Device model shared with callers: its Ip and Porta build every URL, and its Status is
        /// written by Conectar and read by IsConnected.
        /// </summary>
        private XpeIntelbras xpeIntelbras;

        /// <summary>
        /// One serializer instance is reused for every request and response body in this class.
        /// </summary>
        private JavaScriptSerializer jss { get; set; } = new JavaScriptSerializer();
        /// <summary>
        /// Holds the task started by KeepAlive; it is assigned but never awaited here.
        /// </summary>
        private Task taskKeepAlive;
        /// <summary>
        /// Tracks the last known link state, so the "connected" log entry is written only on an
        /// offline-to-online change and Reconectar is entered on an online-to-offline change.
        /// </summary>
        private bool conectado = false;
        /// <summary>
        /// Guard that keeps nested or concurrent Conectar calls from starting a second retry loop
        /// while one is already running.
        /// </summary>
        private bool reconectando = false;
        /// <summary>
        /// Written by Dispose and read by the KeepAlive and Reconectar loops on other threads,
        /// hence volatile; once true both loops exit after their current sleep.
        /// </summary>
        private volatile bool encerrado = false;

        public XpeIntelbrasControler(XpeIntelbras xpeIntelbras)
        {
            this.xpeIntelbras = xpeIntelbras;            
        }

        public XpeIntelbras GetXpeIntelbras() { return xpeIntelbras; }

        /// <summary>
        /// Probes system/status. A retcode of 0 marks the device ONLINE, and any other retcode
        /// marks it OFFLINE; both outcomes are logged through ModuloController on every probe. A
        /// non-zero retcode calls Reconectar only when the device was previously connected. An
        /// exception, such as a timeout or HTTP error, always clears conectado and calls
        /// Reconectar. When Conectar runs from inside Reconectar, the nested Reconectar returns at
        /// once because reconectando is already set.
        /// </summary>
        private void Conectar()
        {
            try
            {
                string url = "system/status";

                string responseRaw = EnviarGet(url);
                StatusResponse response = jss.Deserialize<StatusResponse>(responseRaw);
                
                if (response.retcode == 0)
                {
                    ModuloController.AddLogModuloStatus(GetXpeIntelbras(), MiveMex.Enumeration.ModuloStatus.ONLINE);
                    xpeIntelbras.Status = MiveMex.Enumeration.ModuloStatus.ONLINE;
                    if (!conectado)
                    {
                        conectado = true;
                        LogManager.Add(GetXpeIntelbras(), MiveMex.Enumeration.LogTipo.DEBUG, $"Conectado ao facial XPE 3200");
                    }
                }
                else
                {
                    ModuloController.AddLogModuloStatus(xpeIntelbras, MiveMex.Enumeration.ModuloStatus.OFFLINE);
                    xpeIntelbras.Status = MiveMex.Enumeration.ModuloStatus.OFFLINE;
                    if (conectado)
                    {
                        conectado = false;
                        LogManager.Add(GetXpeIntelbras(), MiveMex.Enumeration.LogTipo.DEBUG, $"Não foi possivel conectar ao facial XPE 3200, retornou erro com codigo {response.retcode}");
                        Reconectar();
                    }
                }
            }
            catch (Exception ex)
            {
                conectado = false;
                ModuloController.AddLogModuloStatus(GetXpeIntelbras(), MiveMex.Enumeration.ModuloStatus.OFFLINE);
                xpeIntelbras.Status = MiveMex.Enumeration.ModuloStatus.OFFLINE;
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Não foi possível conectar: {ex.Message}" + "----- " + ex.StackTrace);
                Reconectar();
            }
        }

        /// <summary>
        /// Starts a background loop that probes the device every 15 seconds until Dispose is
        /// called. If a probe falls into Reconectar, this loop blocks there, retrying every 20
        /// seconds, until the device is back or the controller is disposed. Only exceptions thrown
        /// while starting the task reach the catch below.
        /// </summary>
        public void KeepAlive()
        {
            try
            {
                taskKeepAlive = Task.Factory.StartNew(async () =>
                {
                    while(!encerrado)
                    {
                        Conectar();

                        // Blocking sleep inside the task body, so a Dispose takes effect only
                        // after up to 15 seconds.
                        Thread.Sleep(15 * 1000);
                    }
                });
            }
            catch (Exception ex)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Erro de KeepAlive: {ex.Message}" + "----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Retry loop. It always waits 20 seconds before each new probe and stops when Conectar
        /// sets conectado or Dispose sets encerrado. The reconectando flag makes a second entry
        /// return immediately, which stops Conectar and Reconectar from recursing into each other.
        /// </summary>
        private void Reconectar()
        {
            try
            {
                if (reconectando) return;
                reconectando = true;
                do
                {
                    Thread.Sleep(20 * 1000);
                    Conectar();
                } while (!conectado && !encerrado);
                // If an exception escapes the loop, this reset is skipped and reconectando stays
                // true, so later failures no longer start a retry loop.
                reconectando = false;
            }
            catch (Exception ex)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Erro ao reconectar: {ex.Message}" + "----- " + ex.StackTrace);
            }
          
        }

        /// <summary>
        /// Only signals the background loops to stop; it releases no connections and does not wait
        /// for the loops to finish.
        /// </summary>
        public void Dispose()
        {
            encerrado = true;
        }

        /// <summary>
        /// Reflects the Status last written by Conectar; it makes no network call, so the value can
        /// be up to one probe interval old.
        /// </summary>
        public bool IsConnected()
        {
            return GetXpeIntelbras().Status == MiveMex.Enumeration.ModuloStatus.ONLINE;
        }

        /// <summary>
        /// Counts users, cards, PINs and faces from user/get and, when a command is given, reports
        /// them back to the web service on a background task. The method returns before that post
        /// completes, and an empty or missing user list skips the report entirely.
        /// </summary>
        public void getUserNumber(ComandoModulo comandoModulo = null)
        {
            try
            {
                var listUsuarios = this.GetInfoAllUsers();

                if (listUsuarios != null && listUsuarios.Any())
                {
                    // A face counts when FaceID is non-blank and does not contain "-1".
                    int numberFace = listUsuarios.Where(x => !string.IsNullOrWhiteSpace(x.FaceID) && !x.FaceID.Contains("-1")).ToList().Count();
                    // A user's CardCode may hold several serials separated by commas, so the count
                    // is taken over all of them. For example, users with "111,222", "333" and ""
                    // give 3 cards.
                    List<string> listaCartoes = listUsuarios.Where(x => !string.IsNullOrWhiteSpace(x.CardCode)).SelectMany(x => x.CardCode.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)).ToList();
                    int numberCard = listaCartoes.Count();
                    int numberSenha = listUsuarios.Where(x => !string.IsNullOrWhiteSpace(x.PrivatePIN)).ToList().Count();

                    if(comandoModulo != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                comandoModulo.status = 2;
                                // Each count is tagged with the same type code used when posting
                                // devices in LerDispositivosParaWeb (3 card, 7 PIN, 11 face), with
                                // 0 for total users. For example, 3 users, 3 cards, 1 PIN and 2
                                // faces give "0-3|3-3|7-1|11-2".
                                comandoModulo.resultado = string.Format("0-{0}|3-{1}|7-{2}|11-{3}", listUsuarios.Count(), numberCard, numberSenha, numberFace);
                                comandoModulo.dt_fim = DateTime.Now;
                                string token = SincronizacaoDados.getToken();
                                var req = new Integrador.Sincronismo.Models.Request()
                                {
                                    token = GlobalVariables.Token,
                                    versao = GlobalVariables.VERSAO,
                                    usuario = GlobalVariables.PessoaLogada?.pessoa,
                                    data = DateTime.Now.ToString("s")
                                };

                                using (var db = new IntegradorDbContext())
                                {
                                    List<ConfigCondominio> configuracoes = new List<ConfigCondominio>();
                                    // Takes the first condominium row as the principal
                                    // configuration; if the table is empty, condominio is null,
                                    // and the exception is caught and logged below without
                                    // posting.
                                    var condominio = db.Condominio.FirstOrDefault();
                                    configuracoes.Add(new ConfigCondominio()
                                    {
                                        condominio = condominio.condominio,
                                        controle_vagas = condominio.controle_vagas_ativo,
                                        principal = true
                                    });
                                    req.configuracao = configuracoes;
                                }

                                SincronizacaoDados.postComandoModulo(token, req, comandoModulo);

                                // Clears the variable captured by this lambda only; the caller's
                                // reference to the command object is unaffected.
                                comandoModulo = null;
                            }
                            catch (Exception ex)
                            {
                                LogManager.Add(this.xpeIntelbras, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(this.xpeIntelbras, LogTipo.ERROR, "Erro em getUserNumber: " + ex.Message + "----- " + ex.StackTrace);
            }

        }

        /// <summary>
        /// Fetches every user in one GET. A non-zero retcode yields an empty list rather than null,
        /// and transport errors propagate to the caller.
        /// </summary>
        public List<UserGetItem> GetInfoAllUsers()
        {
            string url = "user/get";

            string responseRaw = EnviarGet(url);
            UserGetRoot response = jss.Deserialize<UserGetRoot>(responseRaw);

            if (response.retcode == 0)
            {
                return response.data.item;
            }
            else
            {
                return new List<UserGetItem>();
            }
        }

        /// <summary>
        /// Fetches full records user by user: it first lists the UserIDs through GetInfoAllUsers,
        /// then sends one user/get POST per ID. Because each request also waits 500 ms in
        /// EnviarPost, N users take at least N half-seconds. A response that fails to deserialize
        /// is logged and skipped, so the result can be shorter than the user list.
        /// </summary>
        public List<Item> GetAllUser()
        {

            List<string> listUser = GetInfoAllUsers().Select(x => x.UserID).ToList();
            List<Item> returnList = new List<Item>();

            foreach (var userId in listUser)
            {
                // The JSON body is built by hand with the UserID concatenated between quotes.
                string objetoDaRequest = "{\r\n\"target\": \"user\",\r\n\"action\": \"get\",\r\n" +
                       " \"data\": {\r\n \"item\": [\r\n {\"UserID\":\"" + userId + "\"}\r\n]}\r\n}";

                string response = EnviarPost(objetoDaRequest, "user/get");

                var responseObj = jss.Deserialize<ResponseDefault>(response);

                if (responseObj == null)
                {
                    LogManager.Add(GetXpeIntelbras(), LogTipo.WARN, $"Erro ao obter usuário {userId}");

                    continue;
                }

                var itemGet = responseObj.data.item.FirstOrDefault();

                if (itemGet != null)
                {
                    returnList.Add(itemGet);
                }
            }
            return returnList;
        }

        /// <summary>
        /// Reads every user from the device and posts one web-service device record per credential
        /// type the user has: card, face and PIN, in that order. A failure on one user is logged,
        /// and the loop continues with the next user.
        /// </summary>
        public void LerDispositivosParaWeb()
        {
            string url = "user/get";
            string responseRaw = EnviarGet(url);
            UserGetRoot response = jss.Deserialize<UserGetRoot>(responseRaw);

            if (response.retcode == 0)
            {
                foreach (var item in response.data.item)
                {
                    try
                    {
                        // A single object is reused for all three posts of a user, so fields set
                        // for an earlier type (Foto, senha) are still present when later types are
                        // posted.
                        Sincronismo.Models.Dispositivo d = new Sincronismo.Models.Dispositivo();
                        // Only the "SD" and "SD-T" command names set sem_tipo_dispositivo; any
                        // other name leaves its default value.
                        if (GlobalVariables.NOME_COMANDO == "SD")
                        {
                            d.sem_tipo_dispositivo = 0;
                        }
                        else if (GlobalVariables.NOME_COMANDO == "SD-T")
                        {
                            d.sem_tipo_dispositivo = 99;
                        }
                        string token = SincronizacaoDados.getToken();
                        var req = new Integrador.Sincronismo.Models.Request()
                        {
                            token = GlobalVariables.Token,
                            configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO,
                            ip = GetXpeIntelbras().Ip
                        };

                        d.unidade_nome = item.LiftFloorNum;
                        d.identificador = item.Name;

                        // Any non-empty CardCode is sent as one serial, commas included, unlike
                        // the per-serial count in getUserNumber.
                        if (item.CardCode != "")
                        {
                            d.tipo = 3;
                            d.serial = item.CardCode;
                            d.serial_exibicao = item.CardCode;
                            d.ativo = true;
                            // UserID must parse as a long; a non-numeric value throws here and
                            // skips this user's remaining posts through the catch below.
                            d.device_id = long.Parse(item.UserID);
                            SincronizacaoDados.postDispositivo(token, req, d);
                        }

                        if (item.FaceStatus == 1)
                        {
                            d.tipo = 11;
                            // FaceID is passed to Base64 as a download location; on failure that
                            // helper returns "", and the record is posted with an empty photo.
                            d.Foto = Base64(item.FaceID);
                            d.ativo = item.FaceStatus == 1;
                            d.serial = item.UserID;
                            d.serial_exibicao = item.UserID;
                            d.device_id = long.Parse(item.UserID);
                            SincronizacaoDados.postDispositivo(token, req, d);
                        }

                        if (item.PrivatePIN != "")
                        {
                            d.tipo = 7;
                            d.senha = item.PrivatePIN;
                            d.serial = item.PrivatePIN;
                            d.serial_exibicao = item.PrivatePIN;
                            d.ativo = true;
                            d.device_id = long.Parse(item.UserID);
                            SincronizacaoDados.postDispositivo(token, req, d);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(GetXpeIntelbras(), LogTipo.ERROR, $"Erro ao enviar dispositivo para a web: {ex.Message}" + " ----- " + ex.StackTrace, DateTime.Now);
                    }

                }
            }
        }

        /// <summary>
        /// Returns the current camera frame, or null when retcode is non-zero. The caller owns the
        /// returned Image and should dispose it.
        /// </summary>
        public Image CapturarSnapshot()
        {
            string url = "snapshot/get";
            string responseRaw = EnviarGet(url);
            var response = jss.Deserialize<SnapshotRoot>(responseRaw);
            Image image;

            if (response.retcode == 0)
            {
                // The snapshot text holds a header and the Base64 payload separated by a comma;
                // only the part after the first comma is decoded.
                using (var ms = new MemoryStream(Convert.FromBase64String(response.data.snapshot.Split(',')[1])))
                {
                    using (var original = Image.FromStream(ms))
                    {
                        // GDI+ needs the source stream to stay open for the life of an Image
                        // loaded from it, so a clone is taken before the stream and the original
                        // are disposed.
                        image = (Image)original.Clone();
                    }
                }
            }
            else
            {
                return null;
            }
            return image;
        }

        /// <summary>
        /// Triggers relay num_rele through a GET whose other query parameters are fixed. The raw
        /// response is logged but not checked, and errors are logged at INFO level rather than
        /// thrown.
        /// </summary>
        public void AcionarRele(int num_rele=1)
        {
            try
            {
                LogManager.Add(xpeIntelbras, LogTipo.INFO, $"Enviando acionamento remoto: relay/trig?mode=0&num={num_rele}&level=1&delay=5", DateTime.Now);
                string response = EnviarGet($"relay/trig?mode=0&num={num_rele}&level=1&delay=5");
                LogManager.Add(xpeIntelbras, LogTipo.INFO, $"Retorno acionamento remoto: {response}", DateTime.Now);
            }
            catch (Exception ex)
            {
                LogManager.Add(xpeIntelbras, LogTipo.INFO, $"Erro durante acionamento remoto: {ex.Message} ---- {ex.StackTrace}", DateTime.Now);
            }
        }

        /// <summary>
        /// Sends a JSON body to /api/{url} and returns the raw response text. A non-success HTTP
        /// status makes GetResponse throw a WebException, which is rethrown to the caller, so
        /// device errors reported that way never reach retcode checks.
        /// </summary>
        private string EnviarPost(string objetoDaRequest, string url)
        {
            var request = (HttpWebRequest)WebRequest.Create(GetUrl(url));
            // Each request opens its own connection; with Expect100Continue off, the body is sent
            // without waiting for a 100-Continue reply.
            request.KeepAlive = false;
            HttpWebResponse response = null;

            try
            {
                byte[] bytes;
                string json = objetoDaRequest;

                request.ServicePoint.Expect100Continue = false;
                request.ContentType = "application/json";
                request.Method = "POST";

                // Basic credentials are built from the device Ip used as both user name and
                // password.
                string authorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(xpeIntelbras.Ip + ":" + xpeIntelbras.Ip));
                request.Headers["Authorization"] = $"Basic {authorization}";
                
                bytes = Encoding.UTF8.GetBytes(json);
                request.ContentLength = bytes.Length;
                // A null proxy makes the request go directly to the device, bypassing any system
                // proxy.
                request.Proxy = null;
                Stream os = request.GetRequestStream();
                os.Write(bytes, 0, bytes.Length);
                os.Close();

                response = (HttpWebResponse)request.GetResponse();

                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var responseRaw = reader.ReadToEnd();
                    // Every call, successful or not, waits half a second after reading the reply,
                    // which paces consecutive requests to the device.
                    Thread.Sleep(500);
                    return responseRaw;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Closing the response and aborting the request release the connection even when
                // reading or parsing fails.
                if (response != null)
                    response.Close();
                if (request != null)
                    request.Abort();
            }
        }

        /// <summary>
        /// GET counterpart of EnviarPost, with the same authorization, the 500 ms pause and
        /// rethrow. The url may carry a query string, as in AcionarRele, because it is appended
        /// verbatim after /api/.
        /// </summary>
        private string EnviarGet(string url)
        {
            HttpWebRequest request = null;
            HttpWebResponse response = null;

            try
            {
                request = (HttpWebRequest)WebRequest.Create("http://" + xpeIntelbras.Ip + ":" + xpeIntelbras.Porta + "/api/" + url);
                request.ServicePoint.Expect100Continue = false;
                request.Method = "GET";
                string authorization = Convert.ToBase64String(Encoding.ASCII.GetBytes(xpeIntelbras.Ip + ":" + xpeIntelbras.Ip));
                request.Headers["Authorization"] = $"Basic {authorization}";

                response = (HttpWebResponse)request.GetResponse();

                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var responseRaw = reader.ReadToEnd();
                    Thread.Sleep(500);
                    return responseRaw;
                }
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                if (response != null)
                    response.Close();
                if (request != null)
                    request.Abort();
            }
        }

        private Uri GetUrl(string method)
        {
            return new Uri("http://" + xpeIntelbras.Ip + ":" + xpeIntelbras.Porta + "/api/" + method);
        }

        /// <summary>
        /// Creates a user with card serials, PIN and face photo in one user/add call. Success is
        /// retcode 0; any other reply copies retcode and message into the result. Exceptions,
        /// including a null reply reaching the error branch, are logged and return Sucesso false
        /// with no error code.
        /// </summary>
        public RegisterResponse AddUser(string nome, string[] listSerialCartao, string senha, string userId, string ImgPath)
        {
            try
            {
                // Downloads the photo and encodes it; a missing path or failed download yields "",
                // so the user is still created without a face.
                string img = Base64(ImgPath);
                string serialCartao = "";

                // Joins serials with commas and no trailing separator, so ["A","B","C"] becomes
                // "A,B,C" and an empty array becomes "". A null array throws and ends in the
                // catch.
                for (int i = 0; i < listSerialCartao.Length; i++)
                {
                    serialCartao += listSerialCartao[i];
                    if (i != listSerialCartao.Length - 1 && listSerialCartao.Any())
                    {
                        serialCartao += ",";
                    }
                }

                var objetoDaRequest = JsonConvert.SerializeObject(new AddUser()
                {
                    target = "user",
                    action = "add",
                    data = new UserData()
                    {
                        item = new List<Item>()
                        {
                            new Item()
                            {
                                CardCode = serialCartao,
                                FaceUrl = "",
                                LiftFloorNum = "",
                                Name = nome,
                                PrivatePIN = senha,
                                ScheduleRelay = "",
                                UserID = userId,
                                WebRelay = "0",
                                Frequency = "0",
                                Validity = "0",
                                Relay = "1",
                                FaceImage = img

                            }
                        }
                    },
                }, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore });

                var responseRegister = jss.Deserialize<ResponseDefault>(EnviarPost(objetoDaRequest, "user/add"));

                RegisterResponse registerResponse = new RegisterResponse();

                if (responseRegister?.retcode == 0)
                {
                    LogManager.Add(xpeIntelbras, LogTipo.DEBUG, $"Dispositivo para usuário '{nome}' foi cadastrado com sucesso", DateTime.Now);
                    registerResponse.Sucesso = true;
                }
                else
                {
                    LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de cadastro para usuário '{nome}' falhou: {responseRegister.message}");
                    registerResponse.ErrorCode = responseRegister.retcode;
                    registerResponse.ErrorMessage = responseRegister.message;
                    registerResponse.Sucesso = false;
                }

                return registerResponse;
            }
            catch (Exception e)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de cadastro para usuário '{nome}': {e.Message}" + " -------- " + e.StackTrace, DateTime.Now);

                return new RegisterResponse() { Sucesso = false };
            }
        }

        /// <summary>
        /// Updates an existing user via user/set, using the same request shape as AddUser plus ID,
        /// the device's own record ID (as returned by GetDispositivoIdByUserID). It returns the
        /// same result shape as AddUser.
        /// </summary>
        public RegisterResponse SetUser(int dispId, string nome, string[] listSerialCartao, string senha, string userId, string ImgPath)
        {
            try
            {
                string img = Base64(ImgPath);
                string serialCartao = "";

                for (int i = 0; i < listSerialCartao.Length; i++)
                {
                    serialCartao += listSerialCartao[i];
                    if (i != listSerialCartao.Length - 1 && listSerialCartao.Any())
                    {
                        serialCartao += ",";
                    }
                }

                var objetoDaRequest = new AddUser()
                {
                    target = "user",
                    action = "set",
                    data = new UserData()
                    {
                        item = new List<Item>()
                        {
                            new Item()
                            {
                                ID = dispId.ToString(),
                                CardCode = serialCartao,
                                FaceUrl = "",
                                LiftFloorNum = "",
                                Name = nome,
                                PrivatePIN = senha,
                                ScheduleRelay = "",
                                UserID = userId,
                                WebRelay = "0",
                                Frequency = "0",
                                Validity = "0",
                                Relay = "1",
                                FaceImage = img

                            }
                        }
                    },
                };

                // This body is serialized with JavaScriptSerializer, not with the null-ignoring
                // Newtonsoft settings that AddUser uses.
                var responseRegister = jss.Deserialize<ResponseDefault>(EnviarPost(jss.Serialize(objetoDaRequest), "user/set"));

                RegisterResponse registerResponse = new RegisterResponse();

                if (responseRegister?.retcode == 0)
                {
                    LogManager.Add(xpeIntelbras, LogTipo.DEBUG, $"Dispositivo para usuário '{nome}' foi alterado com sucesso", DateTime.Now);
                    registerResponse.Sucesso = true;
                }
                else
                {
                    LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de edição para usuário '{nome}' falhou: {responseRegister.message}");
                    registerResponse.ErrorCode = responseRegister.retcode;
                    registerResponse.ErrorMessage = responseRegister.message;
                    registerResponse.Sucesso = false;
                }

                return registerResponse;
            }
            catch (Exception e)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de edição para usuário '{nome}': {e.Message}" + " -------- " + e.StackTrace, DateTime.Now);


                return new RegisterResponse() { Sucesso = false };
            }
        }

        /// <summary>
        /// Deletes one user by UserID and device record ID through user/del. A null deviceId is
        /// sent as an empty string.
        /// </summary>
        public RegisterResponse DeleteUser(string userId, string deviceId)
        {
            try
            {
                var objetoDaRequest = new DeleteUserRequest
                {
                    action = "del",
                    target = "user",
                    data = new DeleteUserData()
                    {
                        item = new List<DeleteUserItem>()
                        {
                            new DeleteUserItem ()
                            {
                                ID = (deviceId??"").ToString(),
                                UserID = userId,
                            }
                        }
                    }
                };

                var responseRegister = jss.Deserialize<ResponseDefault>(EnviarPost(jss.Serialize(objetoDaRequest), "user/del"));

                RegisterResponse registerResponse = new RegisterResponse();

                // A reply of "User not exist", compared case-insensitively, also counts as
                // success, so deleting a user already absent from the device succeeds. A null
                // reply throws here and returns Sucesso false from the catch.
                if (responseRegister?.retcode == 0 || responseRegister.message.ToLower() == "User not exist".ToLower())
                {
                    LogManager.Add(xpeIntelbras, LogTipo.DEBUG, $"Usuário com user_id: {userId} foi deletado com sucesso", DateTime.Now);
                    registerResponse.Sucesso = true;
                }
                else
                {
                    LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de deleção para usuário com user_id: {userId} falhou: {responseRegister.message}");
                    registerResponse.ErrorCode = responseRegister.retcode;
                    registerResponse.ErrorMessage = responseRegister.message;
                    registerResponse.Sucesso = false;
                }

                return registerResponse;
            }
            catch (Exception e)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de deleção para usuário com user_id:'{userId}' falhou: {e.Message}" + " -------- " + e.StackTrace, DateTime.Now);

                return new RegisterResponse() { Sucesso = false };
            }
        }
        /// <summary>
        /// Looks up the device record ID for a UserID. An empty item list makes int.Parse receive
        /// null and throw, so 0 stands for "not found" as well as for any other error; callers must
        /// treat 0 as no ID.
        /// </summary>
        public int GetDispositivoIdByUserID(string userId)
        {
            try
            {
                string objetoDaRequest = "{\r\n\"target\": \"user\",\r\n\"action\": \"get\",\r\n" +
                        " \"data\": {\r\n \"item\": [\r\n {\"UserID\":\"" + userId + "\"}\r\n]}\r\n}";
                var response = EnviarPost(objetoDaRequest, "user/get");

                var responseObj = jss.Deserialize<ResponseDefault>(response);

                if (responseObj == null)
                {
                    throw new ArgumentException("Erro ao obter o id do usuario");
                }
                return int.Parse(responseObj.data.item.Select(x => x.ID).FirstOrDefault());
            }
            catch (Exception e)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de buscar para usuário '{userId}' lançou um erro: {e.Message}" + " -------- " + e.StackTrace, DateTime.Now);
                return 0;
            }
        }

        /// <summary>
        /// Reads firmware version and model from firmware/status and stores them on the Modulo row
        /// matching this device's ModuloId. It sets sincronizado to false so the row is marked as
        /// changed. A missing row throws inside the try and is only logged.
        /// </summary>
        public void GetFirmware()
        {
            try
            {
                string url = "firmware/status";
                string responseRaw = EnviarGet(url);
                var response = jss.Deserialize<FirmwareRoot>(responseRaw);

                if (response.retcode == 0)
                {
                    using (var db = new IntegradorDbContext())
                    {
                        var modulo = db.Modulo.FirstOrDefault(x => x.modulo == this.xpeIntelbras.ModuloId);
                        modulo.firmware = response.data.FirmwareVersion;
                        modulo.modelo_nome = response.data.Model;
                        modulo.sincronizado = false;
                        db.SaveChanges();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(this.xpeIntelbras, LogTipo.ERROR, "Erro em GetFirmware: " + ex.Message + "----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Removes every user on the device with a single user/clear call. Success is judged by the
        /// reply message containing "OK", not by retcode.
        /// </summary>
        public bool DeleteAllUser()
        {
            try
            {
                string objetoDaRequest = "{\r\n" +
                    "    \"target\": \"user\",\r\n" +
                    "    \"action\": \"clear\"\r\n" +
                    "}";

                var response = this.EnviarPost(objetoDaRequest, "user/clear ");
                var responseObj = jss.Deserialize<ResponseDefault>(response);


                if (responseObj?.message != null && responseObj.message.Contains("OK"))
                {
                    LogManager.Add(xpeIntelbras, LogTipo.DEBUG, $"Todos os usuários excluidos com sucesso.", DateTime.Now);
                    return true;
                }
                else
                {
                    LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Não foi possivel deletar todos os usuarios: {responseObj}", DateTime.Now);
                    return false;
                }
            }
            catch (Exception e)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Tentativa de deleção de todos os usuário falhou: {e.Message}" + " -------- " + e.StackTrace, DateTime.Now);
                return false;
            }
        }

        /// <summary>
        /// Points the device's door-log and alarm-log callback URLs at this integrator's event
        /// endpoint, built from ServidorIp, ServidorPorta and a fixed route. It also enables the
        /// callback feature and the RTSP stream. Both outcomes are logged at DEBUG level and
        /// nothing is returned, so callers cannot tell whether the setting took effect.
        /// </summary>
        public void ConfigurarEventos()
        {
            try
            {
                string route = "/IntelbrasService/IntelbrasXpeEvent";
                string serverUri = $"http://{xpeIntelbras.ServidorIp}:{xpeIntelbras.ServidorPorta.ToString()}{route}";

                // Verbatim string with doubled quotes; serverUri is spliced into both log URL
                // values, so both event types arrive at the same endpoint.
                string objetoDaRequest = @"{
                                    ""target"": ""config"",
                                    ""action"": ""set"",
                                    ""data"": {
                                        ""Config.Features.ACTIONURL.Enable"": ""1"",
                                        ""Config.Features.ACTIONURL.Method"": ""1"",
                                        ""Config.DoorSetting.RTSP.Enable"": ""1"",
                                        ""Config.DoorSetting.RTSP.VideoCrop"": ""0"",
                                        ""Config.Features.ACTIONURL.DoorLog"": """+serverUri+@""",
                                        ""Config.Features.ACTIONURL.AlarmLog"": """ + serverUri+@"""
                                    }
                                    }";

                var response = this.EnviarPost(objetoDaRequest, "config/set");

                var responseObj = jss.Deserialize<ResponseDefault>(response);

                if (responseObj.retcode == 0)
                {
                    LogManager.Add(xpeIntelbras, LogTipo.DEBUG, $"Sucesso ao configurar eventos para modulo XPE 3200", DateTime.Now);
                }
                else
                {
                    LogManager.Add(xpeIntelbras, LogTipo.DEBUG, $"Falha ao configurar eventos para modulo XPE 3200", DateTime.Now);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, "Erro em ConfigurarEventos: " + ex.Message + "----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Downloads the bytes at path with WebClient and returns them as Base64 text. It never
        /// throws: an empty path or any download error yields "", which callers send as an empty
        /// image.
        /// </summary>
        private string Base64(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogManager.Add(xpeIntelbras, LogTipo.INFO, "Path da foto não informado");
                    return "";
                }

                using (WebClient client = new WebClient())
                {
                    string img = Convert.ToBase64String(client.DownloadData(path));
                    if (string.IsNullOrEmpty(img))
                        img = "";
                    return img;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Erro em Base64: {ex.Message}" + "----- " + ex.StackTrace);

                return "";
            }
        }

        /// <summary>
        /// Reports whether a photo can be downloaded from path: an empty path, empty content or any
        /// download error, for example an HTTP 404, returns false. The photo is downloaded in full
        /// just to answer, and the bytes are discarded.
        /// </summary>
        public bool VerificarFotoUsuarioExiste(string path)
        {
            try
            {
                if (string.IsNullOrEmpty(path))
                {
                    LogManager.Add(xpeIntelbras, LogTipo.INFO, "Path da foto não informado");
                    return false;
                }

                using (WebClient client = new WebClient())
                {

                    //foto não existe
                    if (string.IsNullOrEmpty(Convert.ToBase64String(client.DownloadData(path))))
                        return false;
                }

                //foto existe
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(xpeIntelbras, LogTipo.ERROR, $"Erro ao verificar se foto existe em " + path + $"{ex.Message}" + "----- " + ex.StackTrace);

                return false;
            }
        }
    }

}
