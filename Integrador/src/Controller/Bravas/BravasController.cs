/*
 * Talks to one access controller over its HTTPS JSON API. Most methods build a POST to a path
 * under /portaria/v1/bravas/ on the controller's Ip and Porta, send a bearer token, serialize one
 * of the nested request classes with JavaScriptSerializer and read the reply into a matching
 * response class. User writes and deletes are put in order through FilaBravas rows in the local
 * database: each call records a row, waits while earlier rows are still open, sends its request
 * and then polls the biometric endpoint through ConsultarStatusDeOperacao until the readers report
 * a result. GetDataHora serves as a heartbeat: KeepAlive calls it every minute, and it prunes
 * FilaBravas, records the module status and falls into Reconectar, which retries until the shared
 * conectado flag is true again. GetDispositivosBravas pages through every user on the controller
 * and either posts each credential to the server through SincronizacaoDados or, for the NR
 * command, posts a count summary instead.
 */
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Utility.Extension;
using MiveMex.WSAcesso;
using MiveMexLibrary.Model;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Net;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using AutorizacaoAcesso = MiveMex.DB.Model.AutorizacaoAcesso;
using Bloco = MiveMex.DB.Model.Bloco;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using DispositivoModulo = MiveMex.DB.Model.DispositivoModulo;
using Morador = MiveMex.DB.Model.Morador;
using Pessoa = MiveMex.DB.Model.Pessoa;
using Request = Integrador.Sincronismo.Models.Request;
using Unidade = MiveMex.DB.Model.Unidade;
using Veiculo = MiveMex.DB.Model.Veiculo;
using Visitante = MiveMex.DB.Model.Visitante;

namespace Integrador.Controller.Bravas
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public partial class BravasController
    {
        /// <summary>
        /// The controller whose Ip, Porta, TokenApi and server settings every request reads. Only
        /// the one-argument constructor sets it. On an instance made with the parameterless
        /// constructor it stays null, and any request method then throws on GetControladora().Ip.
        /// </summary>
        private Model.BravasControladora Controladora;
        /// <summary>
        /// Task.Factory.StartNew with an async lambda returns a Task&lt;Task&gt;, so this handle
        /// completes when the lambda reaches its first await, not when the heartbeat loop ends.
        /// </summary>
        private Task taskKeepAlive;
        /// <summary>
        /// Connection state shared by three methods. GetDataHora sets it, and the loops in
        /// KeepAlive and Reconectar test it. The "Conectado" info log is written only on the change
        /// from false to true.
        /// </summary>
        private bool conectado = false;
        /// <summary>
        /// Keeps Reconectar from nesting. GetDataHora calls Reconectar on failure and Reconectar
        /// calls GetDataHora, so the inner call sees true here and returns at once.
        /// </summary>
        private bool reconectando = false;
        Stopwatch timerStopRequest;
        /// <summary>
        /// Limit for the FilaBravas wait loops and the polling loop. It is compared against the
        /// Seconds component (0–59) of a Stopwatch's Elapsed value.
        /// </summary>
        private const int tempoDeEspera = 50;

        /// <summary>
        /// Binds the instance to one controller; every request method reads it through
        /// GetControladora or through the field directly.
        /// </summary>
        public BravasController(Model.BravasControladora Controladora)
        {
            this.Controladora = Controladora;
        }

        public BravasController()
        {
        }

        public Model.BravasControladora GetControladora()
        {
            return Controladora;
        }

        /// <summary>
        /// Envelope {"config": {...}} for the clock endpoint. DefinirDataHora also reuses it to
        /// read the reply, which has the same shape.
        /// </summary>
        public class RequestSetDataHora
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public SetDatahora config;
        }
        /// <summary>
        /// Envelope for the Config built by CadastrarOuEditarUsuario and DeletarUsuario. The
        /// JsonProperty names here and in the other envelopes equal the member names.
        /// JavaScriptSerializer, which does not read Newtonsoft attributes, therefore still writes
        /// the same keys.
        /// </summary>
        public class RequestBravas
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public Config config;

        }
        public class RequestInformacaoBravas
        {
            [Newtonsoft.Json.JsonProperty("command")]
            public InformacoesModuloAcesso command { get; set; }

        }
        public class RequestBravasInserirUnidade
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public ConfigUnidade config;
        }
        public class RequestBravasBuscaUnidade
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public BuscarUnidade config;
        }
        /// <summary>
        /// Envelopes for the user-read requests. They share the /config/user/ endpoint with writes,
        /// and the action string inside each config selects the operation.
        /// </summary>
        public class RequestNumerosDeUsuarios
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetNumeroDeUsuarios config { get; set; }
        }
        public class RequestListaUuidUsuarios
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetListaUuidUsuarios config { get; set; }
        }
        public class RequestUsuarios
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetUsuarios config { get; set; }
        }
        /// <summary>
        /// Uses the key "command" rather than "config". ConfigurarEventosAPI sends it to the
        /// /command endpoint.
        /// </summary>
        public class RequestConfigEventos
        {
            [Newtonsoft.Json.JsonProperty("command")]
            public Command command { get; set; }
        }
        /// <summary>
        /// Generic status reply, used for add-user error bodies, unit creation replies and the
        /// clock error path. Only status, reason and code are read.
        /// </summary>
        public class ResponseAddUser
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public AddUserResponse config;

        }
        public class ResponseUnidade
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetUnidade config;

        }
        public class ResponseInformacoesModuloAcesso
        {
            [Newtonsoft.Json.JsonProperty("device")]
            public Device device { get; set; }
        }
        /// <summary>
        /// DeletarUsuario reads the same reply into both this class and ResponseDelete, then checks
        /// which shape got filled. A user.biometric block means polling has started; a config block
        /// means the controller answered at once.
        /// </summary>
        public class ResponseStartDelete
        {
            [Newtonsoft.Json.JsonProperty("user")]
            public UserDelete user { get; set; }
        }
        public class ResponseDelete
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public ResponseDeleteConfig config { get; set; }
        }
        public class ResponseNumerosDeUsuarios
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetNumeroDeUsuariosResponse config { get; set; }
        }
        public class ResponseUuidUsuarios
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetListaUuidUsuariosResponse config { get; set; }
        }
        public class ResponseUsuarios
        {
            [Newtonsoft.Json.JsonProperty("config")]
            public GetUsuariosResponse config { get; set; }
        }
        public class ResponseConfigEventos
        {
            [Newtonsoft.Json.JsonProperty("command")]
            public CommandEventResponse command { get; set; }
        }
        /// <summary>
        /// Reply to an add or edit. A user.biometric.info.status of "started", together with a
        /// biometric uuid, tells CadastrarOuEditarUsuario to start polling with that uuid.
        /// </summary>
        public class ResponseAddUserStartPolling
        {
            [Newtonsoft.Json.JsonProperty("user")]
            public UserPooling user { get; set; }
        }

        /// <summary>
        /// ConsultarStatusDeOperacao reads each poll reply into both this class and
        /// ResponseAddUserFinishPooling. Only the finish shape carries the per-reader results read
        /// once status is finished.
        /// </summary>
        public class ResponseAddUserRunningPooling
        {
            [Newtonsoft.Json.JsonProperty("biometric")]
            public BiometricPooling biometric { get; set; }
        }
        public class ResponseAddUserFinishPooling
        {
            [Newtonsoft.Json.JsonProperty("biometric")]
            public BiometricFinishPooling biometric { get; set; }
        }
        public class ResponseDateHour
        {
            public ConfigDateHour config { get; set; }
        }
        /// <summary>
        /// action is a public field, which JavaScriptSerializer writes like a property. The request
        /// body is therefore {"config":{"action":"getUserSize"}}.
        /// </summary>
        public class GetNumeroDeUsuarios
        {
            public string action = "getUserSize";
        }
        /// <summary>
        /// size is 0 when the reply lacks it, and GetDispositivosBravas then reads no users at all.
        /// </summary>
        public class GetNumeroDeUsuariosResponse
        {
            public string action { get; set; }
            public int size { get; set; }
            public string status { get; set; }
        }
        /// <summary>
        /// GetIdUsuariosBravas always sends mode 1. start and size page through the list, e.g.
        /// start 30 and size 30 for the second page.
        /// </summary>
        public class GetListaUuidUsuarios
        {
            public int mode { get; set; }
            public int start { get; set; }
            public int size { get; set; }
            public string action { get; set; } = "getUserList";
        }
        public class GetListaUuidUsuariosResponse
        {
            public string action { get; set; }
            public List<string> users { get; set; }
        }
        public class SetDatahora
        {
            public string action { get; set; }
            public Clock clock { get; set; }
        }

        public class AddUserResponse
        {
            public string status { get; set; }
            public string reason { get; set; }
            public string data { get; set; }
            public string code { get; set; }
            public string action { get; set; }
        }
        /// <summary>
        /// Batch read of the full user records whose uuids are in target.uuid; filter is always
        /// sent as ["ALL"].
        /// </summary>
        public class GetUsuarios
        {
            public TargetGetConfigUsuarios target { get; set; }
            public string action = "getUserBatch";
            public List<string> filter = new List<string> { "ALL" };
        }
        public class GetUsuariosResponse
        {
            public List<User> users { get; set; }
        }
        public class TargetGetConfigUsuarios
        {
            public List<string> uuid { get; set; }
        }
        /// <summary>
        /// One user as returned by getUserBatch. GetDispositivosBravas reads name, uuid, unit, info
        /// and groups, plus the credential lists tags, passwords, remotes and fingers. passwords
        /// and remotes are untyped, so their serials come from string interpolation of each
        /// element.
        /// </summary>
        public class User
        {
            public string name { get; set; }
            public string uuid { get; set; }
            public string enabled { get; set; }
            public string administrator { get; set; }
            public int person_id { get; set; }
            public List<string> tags { get; set; }
            public List<object> passwords { get; set; }
            public List<object> panics { get; set; }
            public List<object> remotes { get; set; }
            public List<object> ctrlids { get; set; }
            public List<object> remote_credentials { get; set; }
            public List<string> groups { get; set; }
            public List<Fingers> fingers { get; set; }
            public InfoResponse info { get; set; }
            public Unit unit { get; set; }
            public List<object> vehicules { get; set; }
        }
        /// <summary>
        /// Body of addUnit. The unit id is sent both as uuid and as add3, add1 carries the unit
        /// name and add2 the block name. For example, ("addUnit", "u7", "101", "A") gives uuid u7,
        /// add1 101, add2 A, add3 u7.
        /// </summary>
        public class ConfigUnidade
        {
            public string action { get; set; }
            public string uuid { get; set; }
            public string add1 { get; set; }
            public string add2 { get; set; }
            public string add3 { get; set; }
            public ConfigUnidade(string action, string idUnidade, string unidadeNome, string blocoNome)
            {
                this.action = action;
                this.uuid = idUnidade;
                this.add1 = unidadeNome;
                this.add2 = blocoNome;
                this.add3 = idUnidade;
            }
        }
        /// <summary>
        /// getUnit query by uuid. VerificarUnidade reads only the reply's status to decide whether
        /// the unit exists.
        /// </summary>
        public class BuscarUnidade
        {
            public string action { get; set; }
            public Target target { get; set; }
            public BuscarUnidade(string idUnidade)
            {
                this.action = "getUnit";
                this.target = new Target
                {
                    uuid = idUnidade
                };
            }
        }
        public class InformacoesModuloAcesso
        {
            public string type = "deviceInfo";
        }
        public class GetUnidade
        {
            public int garage_size { get; set; }
            public int garage_usage { get; set; }
            public string uuid { get; set; }
            public string add1 { get; set; }
            public string add2 { get; set; }
            public string add3 { get; set; }
            public string add4 { get; set; }
            public string action { get; set; }
            public string status { get; set; }
        }
        public class ResponseDeleteConfig
        {
            public string action { get; set; }
            public string status { get; set; }
            public Target data { get; set; }
        }
        public class Device
        {
            public string model { get; set; }

            [Newtonsoft.Json.JsonProperty("fw-version")]
            public string fwversion { get; set; }

            [Newtonsoft.Json.JsonProperty("hw-version")]
            public string hwversion { get; set; }

            [Newtonsoft.Json.JsonProperty("db-version")]
            public string dbversion { get; set; }

            [Newtonsoft.Json.JsonProperty("db-date")]
            public string dbdate { get; set; }

            [Newtonsoft.Json.JsonProperty("serial-number")]
            public string serialnumber { get; set; }

            [Newtonsoft.Json.JsonProperty("mac-address")]
            public string macaddress { get; set; }
        }

        public class Picture
        {
            public string type { get; set; }
            public string data { get; set; }
        }

        public class Info
        {
            public string cpf { get; set; }
            public string rg { get; set; }
            public string email { get; set; }
            public string phone { get; set; }
        }
        public class InfoResponse
        {
            public string cpf { get; set; }
            public string rg { get; set; }
            public string email { get; set; }
            public string phone { get; set; }
            public string picture_url { get; set; }
            public string registration { get; set; }
        }
        public class Unit
        {
            public string uuid { get; set; }
            public string add1 { get; set; }
            public string add2 { get; set; }
            public string add3 { get; set; } 

            /// <summary>
            /// Joins the non-empty parts with single spaces, add1 first. add1 "101", add2 "A" and
            /// add3 "" give "101 A". A null add1 adds nothing, so add1 null with add2 "A" gives "
            /// A" with a leading space.
            /// </summary>
            public override string ToString()
            {
                string unidade = "";
                unidade += add1;
                if (!string.IsNullOrEmpty(add2))
                {
                    unidade += " " + add2;
                }
                if (!string.IsNullOrEmpty(add3))
                {
                    unidade += " " + add3;
                }
                return unidade;
            }
        }
        public class Target
        {
            public string uuid { get; set; }
        }
        /// <summary>
        /// Outcome returned by the user write and delete methods. Every call here passes null for
        /// ErrorCode, so callers get failure detail only through ErrorMessage.
        /// </summary>
        public class RegisterResponse
        {
            public bool Sucesso { get; set; }
            public int? ErrorCode { get; set; }
            public string ErrorMessage { get; set; }
            public RegisterResponse()
            {
            }

            public RegisterResponse(bool sucesso)
            {
                Sucesso = sucesso;
            }

            public RegisterResponse(bool sucesso, int? errorCode, string errorMessage) : this(sucesso)
            {
                this.ErrorCode = errorCode;
                this.ErrorMessage = errorMessage;
            }
        }

        public class Fingers
        {
            public int finger_id { get; set; }
            public string reader_type { get; set; }
            public string finger_data { get; set; }

        }
        /// <summary>
        /// Dates travel as dd-MM-yyyy strings and times as HH:mm:ss, the formats DefinirDataHora
        /// uses.
        /// </summary>
        public class Clock
        {
            public string date { get; set; }
            public string time { get; set; }
        }
        public class ConfigDateHour
        {
            public string action { get; set; }
            public Clock clock { get; set; }
        }
        /// <summary>
        /// Fixed body for the setRemoteProtocol system command; only data changes per call. The @
        /// prefix lets the keyword operator be a member name, and JavaScriptSerializer writes it as
        /// "operator".
        /// </summary>
        public class Command
        {
            public DataEvent data { get; set; }
            public string type = "systemCmd";
            public string action = "setRemoteProtocol";
            public string @operator = "Monitor 1";
            public string protocol_type = "POST Eventos V1.00";

        }

        /// <summary>
        /// Where the controller should push events. host_address and host_port come from the
        /// controller record and the rest is fixed, so events are sent over HTTP to the path
        /// /bravas/ on that host.
        /// </summary>
        public class DataEvent
        {
            public string host_address { get; set; }
            public int host_port { get; set; }
            public string mode = "HTTP";
            public string uri = "/bravas/";
            public string integration_id = "1";
            public string client_id = "1";
        }
        public class ConfigurarEventos
        {
            public Command command { get; set; }
        }
        public class CommandEventResponse
        {
            public string action { get; set; }
            public string @operator { get; set; }
            public string result { get; set; }
            public string type { get; set; }
        }
        public class Biometric
        {
            public string uuid { get; set; }
            public string command { get; set; }
            public InfoDelete info { get; set; }
        }
        public class Data
        {
            public string uuid { get; set; }
        }
        public class InfoDelete
        {
            public string status { get; set; }
            public string command { get; set; }
        }
        public class Root
        {
            public UserDelete user { get; set; }
        }
        public class UserDelete
        {
            public Biometric biometric { get; set; }
            public Data data { get; set; }
        }
        public class BiometricPooling
        {
            public string uuid { get; set; }
            public string command { get; set; }
            [Newtonsoft.Json.JsonProperty("info")]
            public InfoPooling info { get; set; }
        }
        public class DataPooling
        {
            public string name { get; set; }
            public string uuid { get; set; }
        }
        public class InfoPooling
        {
            public string status { get; set; }
            public string command { get; set; }
        }
        public class UserPooling
        {
            [Newtonsoft.Json.JsonProperty("biometric")]
            public BiometricPooling biometric { get; set; }
            [Newtonsoft.Json.JsonProperty("data")]
            public DataPooling data { get; set; }
        }
        public class BiometricFinishPooling
        {
            public string command { get; set; }
            public string uuid { get; set; }
            public InfoFinishPooling info { get; set; }
        }
        public class DataFinishPooling
        {
            public List<string> readers { get; set; }
            public List<ResultFinishPooling> results { get; set; }
        }
        public class InfoFinishPooling
        {
            public string status { get; set; }
            public string command { get; set; }
            public DataFinishPooling data { get; set; }
        }
        public class ResultFinishPooling
        {
            public string name { get; set; }
            public string result { get; set; }
            public List<string> errors { get; set; }
        }
        public class CustomCertificateValidation : ICertificatePolicy
        {
            // A política vale para o processo inteiro: o certificado próprio das controladoras (também o da foto,
            // na porta 8887) só é aceito dos endereços delas.
            public bool CheckValidationResult(ServicePoint srvPoint, X509Certificate cert, WebRequest request, int certificateProblem)
            {
                // certificateProblem 0 means the platform found no error. Otherwise the request's
                // host, without the port, must equal the Ip of some entry in the list. A null list
                // yields false.
                return certificateProblem == 0 || (GlobalVariables.listBravasControladora?.Any(x => x.Ip == request.RequestUri.Host) ?? false);
            }
        }

        public partial class Config
        {
            /// <summary>
            /// Full user record sent by CadastrarOuEditarUsuario and DeletarUsuario.
            /// JavaScriptSerializer writes every public field, null ones included.
            /// </summary>
            [Newtonsoft.Json.JsonProperty("action")]
            public string action;

            [Newtonsoft.Json.JsonProperty("target")]
            public Target target;

            [Newtonsoft.Json.JsonProperty("name")]
            public string name;

            [Newtonsoft.Json.JsonProperty("uuid")]
            public string uuid;

            [Newtonsoft.Json.JsonProperty("enable")]
            public string enable;

            [Newtonsoft.Json.JsonProperty("groups")]
            public string[] groups;

            [Newtonsoft.Json.JsonProperty("tags")]
            public string[] tags;

            [Newtonsoft.Json.JsonProperty("picture")]
            public Picture picture;

            [Newtonsoft.Json.JsonProperty("info")]
            public Info info;
            
            [Newtonsoft.Json.JsonProperty("unit")]
            public Unit unit;

            [Newtonsoft.Json.JsonProperty("readers")]
            public string[] readers;
        }

        /// <summary>
        /// Adds or edits one user on the controller and records the attempt as a FilaBravas row.
        /// comando must be non-empty: its first letter, upper-cased, becomes operacao (addUser
        /// gives A, editUser gives E). Because the row is built before the try block, a null or
        /// empty comando throws straight to the caller. The result's ErrorMessage carries the
        /// polling errors, the raw reply or the exception text.
        /// </summary>
        public RegisterResponse CadastrarOuEditarUsuario(DispositivoModulo dispositivoModulo, Condominio condominio = null, Unidade unidade = null, Bloco bloco = null, Pessoa pessoa = null, Veiculo veiculo = null, Visitante visitante = null, AutorizacaoAcesso autorizacao = null, string comando = null, string fotoPath = null)
        {
            // Inicializando
            using (IntegradorDbContext context = new IntegradorDbContext())
            {

                // Conters
                Stopwatch stopWatch = new Stopwatch();

                // Tratando nome da pessoa envolvida
                string nomePessoaAtual = pessoa is Pessoa ? pessoa.nome : visitante is Visitante ? visitante.nome : veiculo is Veiculo ? veiculo.placa : "";

                // Criando a chamada
                var filaBravas = new FilaBravas()
                {
                    operacao = comando[0].ToString().ToUpper(),
                    dispositivo_modulo_id = dispositivoModulo.dispositivo_modulo,
                    dispositivo_modulo_id_local = dispositivoModulo.id_local,
                    pessoa_nome = nomePessoaAtual,
                };

                //Iniciando
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                try
                {
                    //Preparando a requisição
                    var requestSetupUser = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/user");
                    // ServicePointManager.CertificatePolicy is process-wide. Each method here
                    // assigns the same policy again before its request, replacing any policy set
                    // elsewhere in the process.
                    ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                    ((HttpWebRequest)requestSetupUser).ServerCertificateValidationCallback += delegate { return true; };
                    // A null TokenApi sends "Bearer " with nothing after it. The methods that
                    // concatenate TokenApi directly produce the same header for null.
                    requestSetupUser.Headers.Add("Authorization: Bearer " + (Controladora.TokenApi != null ? Controladora.TokenApi : ""));
                    requestSetupUser.ContentType = "application/json";
                    requestSetupUser.Method = "Post";

                    //Configurando o conteúdo a ser enviado para cadastro
                    var requestSetupContent = serializer.Serialize(new RequestBravas { config = new Config(comando, unidade, condominio, pessoa, veiculo, visitante, autorizacao, fotoPath) });

                    //Enviando as configurações para cadastro
                    var dataSetupContent = Encoding.UTF8.GetBytes(requestSetupContent);
                    // ContentLength is the UTF-8 byte count, not the string length, so names with
                    // accented letters still match the body written later.
                    requestSetupUser.ContentLength = dataSetupContent.Length;
                    // A null Proxy sends the request straight to the controller address, ignoring
                    // any system proxy setting.
                    requestSetupUser.Proxy = null;
                    // LimparFilaBravas uses dt_inicio to remove rows older than five minutes.
                    filaBravas.dt_inicio = DateTime.Now;

                    // Adicionando a fila e salvando
                    context.FilaBravas.Add(filaBravas);
                    // Saving the row before any network traffic makes it visible to other callers'
                    // queue checks. From here on, every exit path must set dt_fim. Otherwise later
                    // calls wait on this row until they time out or until LimparFilaBravas removes
                    // it.
                    context.SaveChanges();

                    // Iniciando timer
                    stopWatch.Start();

                    //Realiza o controle da fila
                    while (context.FilaBravas.Any(x => x.dt_fim == null && x.id_local < filaBravas.id_local))
                    {
                        // Controlando timeout
                        TimeSpan ts = stopWatch.Elapsed;
                        // The loop rechecks the table every 300 ms while any unfinished row has a
                        // smaller id_local. The time test reads ts.Seconds, the 0–59 seconds part
                        // of the elapsed time; e.g. 55 s elapsed gives 55, which exceeds 50.
                        if (ts.Seconds > tempoDeEspera)
                        {
                            // The request is aborted before its body is written, so the controller
                            // receives nothing for this user.
                            requestSetupUser.Abort();
                            // Salvando no banco
                            filaBravas.sucesso = false;
                            filaBravas.dt_fim = DateTime.Now;
                            filaBravas.erro_mensagem = "Timeout Fila de espera";
                            context.SaveChanges();
                            return new RegisterResponse(false, null, "Timeout Fila de espera");
                        }

                        // Delay
                        Thread.Sleep(300);
                    }

                    // Parando timer
                    stopWatch.Stop();

                    // The connection is opened and the body written only after the queue loop
                    // ends. This write therefore starts after every earlier open row has been
                    // closed or removed.
                    Stream streamSetupContent = requestSetupUser.GetRequestStream();
                    streamSetupContent.Write(dataSetupContent, 0, dataSetupContent.Length);
                    streamSetupContent.Close();

                    //Obtendo resposta da controladora
                    var responsetStartInfo = requestSetupUser.GetResponse() as HttpWebResponse;
                    // HttpWebRequest.GetResponse throws WebException for HTTP error statuses. That
                    // path lands in the catch below, where the error body is read.
                    using (var streamReader = new StreamReader(responsetStartInfo.GetResponseStream()))
                    {
                        var resultContent = streamReader.ReadToEnd();
                        var deserializerRunnig = serializer.Deserialize<ResponseAddUserStartPolling>(resultContent);

                        //Verifica se deu tudo certo e se conseguiu entrar na controladora
                        if (deserializerRunnig.user?.biometric?.info?.status == "started")
                        {
                            // Polling starts only when the reply says started and carries a
                            // biometric uuid. That uuid ties each poll reply to this operation.
                            if (deserializerRunnig.user?.biometric?.uuid != null)
                            {
                                LogManager.Add(Controladora, LogTipo.DEBUG, "uuid de comando:" + deserializerRunnig.user.biometric.uuid);

                                // Filled by reference with the number of readers reported when
                                // polling finishes; it stays 0 on timeout or error.
                                int numeroLeitores = 0;

                                //Inicia o polling
                                var errosCadastro = ConsultarStatusDeOperacao(dispositivoModulo, deserializerRunnig.user.biometric.uuid, ref numeroLeitores);

                                // Registando no log de comandos
                                filaBravas.sucesso = string.IsNullOrEmpty(errosCadastro);
                                // ConsultarStatusDeOperacao returns null on success, so sucesso is
                                // true exactly when no error text came back. For example, a
                                // finished reply in which one reader failed returns that reply
                                // text and marks the row failed.
                                filaBravas.erro_mensagem = errosCadastro;
                                filaBravas.dt_fim = DateTime.Now;
                                filaBravas.qtd_leitores = numeroLeitores;
                                context.SaveChanges();

                                // sucesso was just set from a bool, so GetValueOrDefault only
                                // unwraps it.
                                return new RegisterResponse(filaBravas.sucesso.GetValueOrDefault(), null, errosCadastro);
                            }
                        }

                        // Registrando erro na fila
                        filaBravas.sucesso = false;
                        // Reached when the status is not started or the uuid is missing. The whole
                        // raw reply is stored and returned so the caller sees what the controller
                        // said.
                        filaBravas.dt_fim = DateTime.Now;
                        filaBravas.erro_mensagem = "Comando de escrita não foi retornado corretamente: " + resultContent;
                        context.SaveChanges();
                        // nomePessoaAtual takes pessoa.nome, else visitante.nome, else
                        // veiculo.placa. It is empty when all three are null.
                        LogManager.Add(Controladora, LogTipo.ERROR, "Tentativa de cadastro para usuário '" + nomePessoaAtual + "' falhou.");

                        return new RegisterResponse(false, null, "Comando de escrita não foi retornado corretamente: " + resultContent);
                    }
                }
                catch (Exception ex)
                {
                    // Obtendo mensagem dependendo da execessão
                    string mensagemErro = "";
                    // The inner try keeps a failure while reading the error body from replacing
                    // the original exception; the queue row is closed below either way.
                    try
                    {
                        // The check matches only the exact WebException type. When there is no
                        // response, the cast gives null, GetResponseStream throws, and the inner
                        // catch logs it.
                        if (ex.GetType() == typeof(WebException))
                        {
                            using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).GetResponseStream()))
                            {
                                mensagemErro = streamReader.ReadToEnd();
                                var errorDeserializer = serializer.Deserialize<ResponseAddUser>(mensagemErro);

                                //LOG - Nao cadastro do usuario
                                if (errorDeserializer.config.status == "failed")
                                {
                                    // The body is expected in the ResponseAddUser shape. reason
                                    // and code are logged only when status is failed, and only for
                                    // addUser and editUser.
                                    if (comando == "addUser")
                                    {
                                        LogManager.Add(Controladora, LogTipo.ERROR, "Tentativa de cadastro para usuário '" + nomePessoaAtual + "' falhou | Erro: " + errorDeserializer.config.reason + " ----- " + errorDeserializer.config.code);
                                    }
                                    else if (comando == "editUser")
                                    {
                                        LogManager.Add(Controladora, LogTipo.ERROR, "Tentativa de edição para usuário '" + nomePessoaAtual + "' falhou | Erro: " + errorDeserializer.config.reason + " -- " + errorDeserializer.config.code);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LogManager.Add(null, LogTipo.ERROR, "Erro ao decodificar resposta do servidor: " + exc.Message + " ----- " + exc.StackTrace);
                    }

                    // Registando no log de comandos
                    filaBravas.dt_fim = DateTime.Now;
                    // The row keeps only the error body, empty when none could be read, while the
                    // returned message also appends the exception text. If the exception came
                    // before the row was added to the context, this SaveChanges does not store it.
                    filaBravas.sucesso = false;
                    filaBravas.erro_mensagem = mensagemErro;
                    context.SaveChanges();
                    return new RegisterResponse(false, null, mensagemErro + "--- exception:" + ex.Message);
                }
            }
        }
  
        /// <summary>
        /// Deletes one user on the controller and records the attempt as a FilaBravas row with
        /// operacao D. The request body is written before any queue check. The method then waits,
        /// without a time limit, until no add or edit row is open, adds its own row, and waits on
        /// earlier open rows with the usual limit. A reply that starts biometric polling and one
        /// that reports success at once both can end in success.
        /// </summary>
        public RegisterResponse DeletarUsuario(DispositivoModulo dispositivoModulo, Pessoa pessoa, Veiculo veiculo, Visitante visitante = null, AutorizacaoAcesso aut = null)
        {
            // Inicializando
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                var filaBravas = new FilaBravas();
                Stopwatch stopWatch = new Stopwatch();

                // Inserindo pessoa desejada na fila
                string nomePessoaAtual = pessoa is Pessoa ? pessoa.nome : visitante is Visitante ? visitante.nome : veiculo is Veiculo ? veiculo.placa : "";
                // "deleteUser"[0] upper-cased gives "D", the same first-letter scheme used for add
                // and edit.
                filaBravas.operacao = "deleteUser"[0].ToString().ToUpper();
                filaBravas.dispositivo_modulo_id = dispositivoModulo.dispositivo_modulo;
                filaBravas.dispositivo_modulo_id_local = dispositivoModulo.id_local;
                filaBravas.pessoa_nome = nomePessoaAtual;

                try
                {
                    // Iniciando
                    JavaScriptSerializer serializer = new JavaScriptSerializer();

                    //Preparando a requisição
                    var requestSetupDelete = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/user/");
                    ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                    ((HttpWebRequest)requestSetupDelete).ServerCertificateValidationCallback += delegate { return true; };
                    requestSetupDelete.Headers.Add("Authorization: Bearer " + (Controladora.TokenApi != null ? Controladora.TokenApi : ""));
                    // This request sends and accepts application/vnd.api+json, while the other
                    // calls send application/json.
                    requestSetupDelete.ContentType = "application/vnd.api+json";
                    requestSetupDelete.Method = "POST";
                    ((HttpWebRequest)requestSetupDelete).Accept = "application/vnd.api+json";

                    //Configurando o conteúdo a ser enviado para deleção
                    var content = serializer.Serialize(new RequestBravas { config = new Config("deleteUser", null, null, pessoa, veiculo, visitante, aut, null) });

                    //Enviando as configurações para deleção
                    var data = Encoding.UTF8.GetBytes(content);
                    requestSetupDelete.ContentLength = data.Length;
                    requestSetupDelete.Proxy = null;
                    // The body goes out here, before both wait loops. The reply is read only after
                    // the waits end.
                    Stream stream = requestSetupDelete.GetRequestStream();
                    stream.Write(data, 0, data.Length);
                    stream.Close();
                    filaBravas.dt_inicio = DateTime.Now;

                    //Realiza o controle da fila
                    while (context.FilaBravas.Any(x => (x.operacao == "A" || x.operacao == "E") && x.dt_fim == null))
                    {
                        // This first loop has no timeout and ignores queue position. It sleeps one
                        // second at a time while any A or E row lacks dt_fim. This delete's row is
                        // not saved yet, so other callers do not wait on it meanwhile.
                        Thread.Sleep(1000);
                    }

                    // Adicionando a fila e salvando
                    context.FilaBravas.Add(filaBravas);
                    // Saving gives this row its place for the next loop, which mirrors the one for
                    // add and edit. The body has already been written, so a timeout there only
                    // closes the row.
                    context.SaveChanges();

                    // Iniciando timer
                    stopWatch.Start();

                    //Realiza o controle da fila
                    while (context.FilaBravas.Any(x => x.dt_fim == null && x.id_local < filaBravas.id_local))
                    {
                        // Controlando timeout
                        TimeSpan ts = stopWatch.Elapsed;
                        // Same test of the Seconds component against tempoDeEspera as on the add
                        // path.
                        if (ts.Seconds > tempoDeEspera)
                        {
                            // Salvando no banco
                            filaBravas.sucesso = false;
                            filaBravas.dt_fim = DateTime.Now;
                            filaBravas.erro_mensagem = "Timeout Fila de espera";
                            context.SaveChanges();
                            return new RegisterResponse(false, null, "Timeout Fila de espera");
                        }

                        // Delay
                        Thread.Sleep(300);
                    }

                    // Parando timer
                    stopWatch.Stop();

                    //Obtendo resposta da controladora
                    var responseDelete = requestSetupDelete.GetResponse() as HttpWebResponse;
                    using (var streamReader = new StreamReader(responseDelete.GetResponseStream()))
                    {
                        var resultContent = streamReader.ReadToEnd();
                        // The reply is parsed twice, once into the polling-start shape and once
                        // into the immediate-result shape. Which top-level member got filled
                        // decides the branch below.
                        var deserializerRunnig = serializer.Deserialize<ResponseStartDelete>(resultContent);
                        var deserializerFinish = serializer.Deserialize<ResponseDelete>(resultContent);

                        // Polling is used only when the user block, its biometric uuid and a
                        // started status are all present.
                        if (deserializerRunnig.user != null && deserializerRunnig.user.biometric.uuid != null && deserializerRunnig.user.biometric.info.status == "started")
                        {
                            int numeroLeitores = 0;

                            //Inicia o polling
                            var errosCadastro = ConsultarStatusDeOperacao(dispositivoModulo, deserializerRunnig.user.biometric.uuid, ref numeroLeitores);

                            // Registando no log de comandos
                            filaBravas.sucesso = string.IsNullOrEmpty(errosCadastro);
                            filaBravas.erro_mensagem = errosCadastro;
                            filaBravas.dt_fim = DateTime.Now;
                            filaBravas.qtd_leitores = numeroLeitores;
                            context.SaveChanges();

                            // This return carries only the success flag. Any polling error text
                            // stays in the row's erro_mensagem.
                            return new RegisterResponse(filaBravas.sucesso.GetValueOrDefault());
                        }


                        // A config status of success, compared case-insensitively, closes the row
                        // as successful although no polling took place. The stored message notes
                        // that the user was absent or had no reader interaction.
                        if(deserializerFinish.config != null && deserializerFinish.config.status.ToLower() == "success")
                        {

                            //Registrando log de comandos
                            //Usuario nao estava presente no bravas OU nao teve interacao com as leitoras no momento do login
                            filaBravas.dt_fim = DateTime.Now;
                            filaBravas.erro_mensagem = "Usuário nao estava presente no bravas ou nao teve interação com as leitoras";
                            filaBravas.sucesso = true;
                            context.SaveChanges();

                            // Registando no log
                            if (pessoa != null)
                            {
                                // The log line names whichever of pessoa, veiculo or visitante is
                                // set, checked in that order.
                                LogManager.Add(Controladora, LogTipo.INFO, "Sucesso ao deletar morador: " + pessoa.nome);
                            }
                            else if (veiculo != null)
                            {
                                LogManager.Add(Controladora, LogTipo.INFO, "Sucesso ao deletar veiculo com placa: " + veiculo.placa);
                            }
                            else if (visitante != null)
                            {
                                LogManager.Add(Controladora, LogTipo.INFO, "Sucesso ao deletar Visitante: " + visitante.nome);
                            }
                            else
                            {
                                LogManager.Add(Controladora, LogTipo.INFO, "Sucesso ao deletar usuario");
                            }


                            // Closing the response and aborting the request release the
                            // connection; the failure path below runs the same pair.
                            if (responseDelete != null) responseDelete.Close();
                            if (requestSetupDelete != null) requestSetupDelete.Abort();
                            return new RegisterResponse(true);
                        }


                        //Registrando log de comandos
                        filaBravas.dt_fim = DateTime.Now;
                        // Any other reply is stored raw as the error and returned to the caller.
                        filaBravas.erro_mensagem = resultContent;
                        filaBravas.sucesso = false;
                        context.SaveChanges();

                        // Registando no log
                        if (pessoa != null)
                        {
                            LogManager.Add(Controladora, LogTipo.ERROR, "Falha ao deletar usuario: " + pessoa.nome);
                        }
                        else if (veiculo != null)
                        {
                            LogManager.Add(Controladora, LogTipo.ERROR, "Falha ao deletar veiculo com placa: " + veiculo.placa);
                        }
                        else if (visitante != null)
                        {
                            LogManager.Add(Controladora, LogTipo.ERROR, "Falha ao deletar visitante: " + visitante.nome);
                        }
                        else
                        {
                            LogManager.Add(Controladora, LogTipo.ERROR, "Falha ao deletar usuario");
                        }


                        if (responseDelete != null) responseDelete.Close();
                        if (requestSetupDelete != null) requestSetupDelete.Abort();
                        return new RegisterResponse(false, null, resultContent);
                            
                    }
                }
                catch (Exception ex)
                {
                    // Obtendo mensagem dependendo da execessão
                    string mensagemErro = "";
                    // Unlike the add path, the error body is not parsed; it is stored and logged
                    // as read.
                    try
                    {
                        if (ex.GetType() == typeof(WebException))
                        {
                            using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).GetResponseStream()))
                            {
                                mensagemErro = streamReader.ReadToEnd();
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        LogManager.Add(null, LogTipo.ERROR, "Erro ao decodificar resposta do servidor: " + exc.Message + " ----- " + exc.StackTrace);
                    }

                    // Registando falha no log dos comandos
                    filaBravas.dt_fim = DateTime.Now;
                    filaBravas.erro_mensagem = mensagemErro;
                    filaBravas.sucesso = false;
                    context.SaveChanges();

                    LogManager.Add(Controladora, LogTipo.ERROR, "Falha ao deletar usuario: " + mensagemErro);
                    return new RegisterResponse(false, null, mensagemErro + "--- Exception: "+ex.Message);
                }
            }
        }
        /// <summary>
        /// Polls the controller's biometric endpoint with a fixed status command until the
        /// operation identified by uuid finishes, the limit passes or a request fails. It returns
        /// null when every reader reported success and the raw reply when any reader failed. A uuid
        /// mismatch, a timeout or an exception returns a short message. While the controller
        /// reports started or running, it writes erro_id 11 once on this module's DispositivoModulo
        /// row; it clears erro_id when the run finishes without that mark or when a reply has
        /// another status.
        /// </summary>
        public string ConsultarStatusDeOperacao(DispositivoModulo dispositivoModulo, string uuid, ref int numeroLeitores)
        {

            // Inicializando
            string errosSomatoria;
            using (IntegradorDbContext context = new IntegradorDbContext())
            {
                JavaScriptSerializer serializer = new JavaScriptSerializer();
                //Configurando o conteúdo a ser enviado para polling
                var content = "{ \"biometric\": {\"command\": \"status\"}}";

                var requestPollUrl = $"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/biometric";

                Stopwatch stopWatch = new Stopwatch();
                int controleErro = 0;
                // The module row is loaded through this method's own context, so the erro_id
                // changes below are saved by that context.
                var logComando = context.DispositivoModulo.FirstOrDefault(x => x.id_local == dispositivoModulo.id_local);

                try
                {
                    do
                    {
                        // A new WebRequest is built on each pass because an HttpWebRequest can
                        // carry only one request.
                        var requestPoll = WebRequest.Create(requestPollUrl);
                        ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                        ((HttpWebRequest)requestPoll).ServerCertificateValidationCallback += delegate { return true; };
                        requestPoll.Headers.Add("Authorization: Bearer " + (Controladora.TokenApi != null ? Controladora.TokenApi : ""));
                        requestPoll.ContentType = "application/json";
                        requestPoll.Method = "Post";

                        //Enviando as configurações para polling
                        var dataPool = Encoding.UTF8.GetBytes(content);
                        requestPoll.ContentLength = dataPool.Length;
                        requestPoll.Proxy = null;
                        Stream streamPool = requestPoll.GetRequestStream();
                        streamPool.Write(dataPool, 0, dataPool.Length);
                        streamPool.Close();
                        // The clock starts after the first poll's body is written and is never
                        // reset, so the limit covers the whole polling run rather than one
                        // request.
                        if (!stopWatch.IsRunning)
                        {
                            stopWatch.Start();
                        }
                        StreamReader readerPool = new StreamReader(requestPoll.GetResponse().GetResponseStream());
                        var responseContent = readerPool.ReadToEnd();
                        // Each reply is parsed into both the running and the finished shape. The
                        // uuid check accepts it when either shape carries this operation's uuid,
                        // and the status checks then read the finished shape.
                        var runningPool = serializer.Deserialize<ResponseAddUserRunningPooling>(responseContent);
                        var finishPool = serializer.Deserialize<ResponseAddUserFinishPooling>(responseContent);


                        if (readerPool != null) readerPool.Close();

                        // A reply naming another operation ends polling at once with an error that
                        // includes the reply. A reply without a biometric block also ends here,
                        // since both uuids are then null.
                        if (runningPool?.biometric?.uuid != uuid && finishPool?.biometric?.uuid != uuid)
                        {
                            errosSomatoria = "uuid não correspondente com a operacao: " + responseContent;
                            return errosSomatoria;
                        }

                        //cadastro está iniciado em algum dispositivo
                        if (finishPool.biometric?.info?.status == "started")
                        {
                            // controleErro records that erro_id 11 was already written. The row is
                            // then saved once per run instead of on every one-second poll, and the
                            // finished branch does not clear the mark.
                            if (controleErro == 0)
                            {
                                controleErro = 11;
                                logComando.erro_id = 11;
                                context.SaveChanges();
                            }
                            Thread.Sleep(1000);
                        }
                        //cadastro está sendo efetuado no momento
                        else if (finishPool.biometric?.info?.status == "running")
                        {
                            if (controleErro == 0)
                            {
                                controleErro = 11;
                                logComando.erro_id = 11;
                                context.SaveChanges();
                            }
                            Thread.Sleep(1000);
                        }
                        //cadastro finalizado
                        else if (finishPool.biometric?.info?.status == "finished")
                        {
                            LogManager.Add(GetControladora(), LogTipo.INFO, "Finalizado consulta: " + responseContent);
                            if (controleErro == 0)
                            {
                                logComando.erro_id = null;
                                context.SaveChanges();
                            }

                            // Counts the readers listed in the finished reply; e.g. two entries in
                            // readers give 2.
                            numeroLeitores = finishPool?.biometric?.info?.data?.readers != null ? finishPool.biometric.info.data.readers.Count() : 0;
                            //todas todos os valores retornados para os TAGs enviados em readers são success
                            if (finishPool?.biometric?.info?.data.results != null && finishPool.biometric.info.data.results.All(x => x.result.ToLower() == "success"))
                            {
                                // Every result must be success, compared case-insensitively. An
                                // empty results list also passes All and counts as success, while
                                // a null list falls through to the failure return.
                                LogManager.Add(GetControladora(), LogTipo.INFO, "Finalizado consulta: " + responseContent);
                                errosSomatoria = null;
                                return errosSomatoria;
                            }

                            //no mínimo um valor de reader deu falso no cadastro
                            errosSomatoria = responseContent;
                            return errosSomatoria;
                        }
                        else // caso não tenha erro de bravas
                        {
                            // Any other status, including a missing one, clears erro_id and loops
                            // again without sleeping.
                            logComando.erro_id = null;
                            context.SaveChanges();
                        }

                    } while (stopWatch.Elapsed.Seconds <= tempoDeEspera);

                    // Reached when the loop test, Seconds against tempoDeEspera, ends the loop
                    // before any finished reply.
                    errosSomatoria = "Timeout Escrita";

                }
                catch (Exception ex)
                {
                    LogManager.Add(GetControladora(), LogTipo.ERROR, "Erro ao consultar operação no Bravas: " + ex.Message + " ----- " + ex.StackTrace);
                    // Network or parse failures end polling with a fixed message, and so does a
                    // missing module row, which throws on erro_id. The details go to the log.
                    errosSomatoria = "Erro durante a consulta de operação no Bravas";
                }
            }

            return errosSomatoria;
        }
        /// <summary>
        /// Tells the controller where to push its events by sending setRemoteProtocol with this
        /// controller's ServidorIp and ServidorPorta, using port 2845 when none is set. It logs
        /// whether the command result was success. Nothing is sent when ServidorIp is null, and
        /// failures are only logged, never thrown.
        /// </summary>
        public void ConfigurarEventosAPI()
        {
            //Caso não tenha servidor carregado na aplicação, não irá executar o método
            if (GetControladora().ServidorIp == null)
            {
                return;
            }
            try
            {
                var requestConfigEvents = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/command");
                ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                ((HttpWebRequest)requestConfigEvents).ServerCertificateValidationCallback += delegate { return true; };
                // These ServicePointManager settings are process-wide. They raise the per-host
                // connection limit to 1000, enable Expect: 100-continue and limit later
                // connections in the process to TLS 1.2.
                ServicePointManager.DefaultConnectionLimit = 1000;
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                requestConfigEvents.Headers.Add("Authorization: Bearer " + (Controladora.TokenApi != null ? Controladora.TokenApi : ""));
                requestConfigEvents.ContentType = "application/json";
                requestConfigEvents.Method = "Post";

                var serializer = new JavaScriptSerializer();
                //Configurando o conteúdo a ser enviado para configuração de eventos
                var content = serializer.Serialize(new RequestConfigEventos
                {
                    command = new Command
                    {
                        data = new DataEvent
                        {
                            host_address = GetControladora().ServidorIp,
                            host_port = GetControladora().ServidorPorta.GetValueOrDefault(2845)
                        }
                    }
                });
                var data = Encoding.UTF8.GetBytes(content);
                requestConfigEvents.ContentLength = data.Length;
                requestConfigEvents.Proxy = null;
                Stream stream = requestConfigEvents.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();

                //Obtendo resposta da controladora
                var responseConfiguraEventos = requestConfigEvents.GetResponse() as HttpWebResponse;
                using (var streamReader = new StreamReader(responseConfiguraEventos.GetResponseStream()))
                {
                    var resultContent = streamReader.ReadToEnd();
                    var deserializer = serializer.Deserialize<ResponseConfigEventos>(resultContent);
                    // A reply without a command block throws here, and the catch logs it as a
                    // failed configuration.
                    if (deserializer.command.result == "success")
                    {
                        LogManager.Add(Controladora, LogTipo.INFO, "Sucesso ao configurar recebimento de eventos na controladora");
                    }
                    else
                    {
                        LogManager.Add(Controladora, LogTipo.WARNING, "Houve um problema ao configurar recebimento de eventos na controladora");
                    }
                }
            }
            catch (Exception ex)
            {
                // Obtendo mensagem dependendo da execessão
                string mensagemErro = "";
                try
                {
                    if (ex.GetType() == typeof(WebException))
                    {
                        using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).GetResponseStream()))
                        {
                            mensagemErro = streamReader.ReadToEnd();
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Add(null, LogTipo.ERROR, "Erro ao decodificar resposta do servidor: " + exc.Message + " ----- " + exc.StackTrace);
                }
                LogManager.Add(Controladora, LogTipo.ERROR, "Falha ao configurar eventos na controladora" + mensagemErro);
            }
        }

        /// <summary>
        /// Creates a unit on the controller unless VerificarUnidade reports that it already exists;
        /// failures are logged and never thrown. VerificarUnidade also returns false on any error,
        /// so a failed lookup leads to an add attempt.
        /// </summary>
        public void CadastrarUnidade(string idUnidade, string blocoNome, string unidadeNome)
        {
            var unidadeCadastrada = VerificarUnidade(idUnidade);
            if (unidadeCadastrada == true)
            {
                return;
            }
            try
            {
                var webRequestCriarUnidade = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/unit");
                ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                ((HttpWebRequest)webRequestCriarUnidade).ServerCertificateValidationCallback += delegate { return true; };
                webRequestCriarUnidade.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
                webRequestCriarUnidade.ContentType = "application/json";
                webRequestCriarUnidade.Method = "Post";

                var serializer = new JavaScriptSerializer();
                //Configurando o conteúdo a ser enviado para cadastro
                var content = serializer.Serialize(new RequestBravasInserirUnidade
                {
                    config = new ConfigUnidade("addUnit", idUnidade, unidadeNome, blocoNome)
                });
                //Enviando as configurações para cadastro
                var data = Encoding.UTF8.GetBytes(content);
                webRequestCriarUnidade.ContentLength = data.Length;
                webRequestCriarUnidade.Proxy = null;
                Stream stream = webRequestCriarUnidade.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                //Obtendo resposta da controladora
                var responseMoradorExistente = webRequestCriarUnidade.GetResponse() as HttpWebResponse;
                using (var streamReader = new StreamReader(responseMoradorExistente.GetResponseStream()))
                {
                    var resultContent = streamReader.ReadToEnd();
                    var deserializer = serializer.Deserialize<ResponseAddUser>(resultContent);
                    // Only an explicit status of failed counts as an error. Any other reply,
                    // including one without config, is logged as success.
                    if (deserializer?.config?.status == "failed")
                        LogManager.Add(Controladora, LogTipo.ERROR, "Não foi possivel cadastrar unidade no equipameto: " + resultContent);
                    else
                        LogManager.Add(Controladora, LogTipo.INFO, "Sucesso ao cadastrar unidade");
                }
                if (responseMoradorExistente != null) responseMoradorExistente.Close();
                if (webRequestCriarUnidade != null) webRequestCriarUnidade.Abort();
            }
            catch (Exception e)
            {
                LogManager.Add(Controladora, LogTipo.ERROR, "Não foi possivel cadastrar unidade no equipameto: " + e.Message + "---------" + e.StackTrace);
            }
        }

        // Verifica se uma determinada unidade já está cadastrada
        private bool VerificarUnidade(string idUnidade)
        {
            // Returns true only when the getUnit reply has a config whose status is null or empty.
            // A status such as failed returns false. A missing config throws into the catch and
            // returns false, as does any network error.
            try
            {
                var webRequestUnidade = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/unit");
                ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                ((HttpWebRequest)webRequestUnidade).ServerCertificateValidationCallback += delegate { return true; };
                // Sets the same process-wide values as ConfigurarEventosAPI, so they apply even
                // when event configuration never ran.
                ServicePointManager.DefaultConnectionLimit = 1000;
                ServicePointManager.Expect100Continue = true;
                ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                webRequestUnidade.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
                webRequestUnidade.ContentType = "application/json";
                webRequestUnidade.Method = "Post";

                var serializer = new JavaScriptSerializer();
                var content = serializer.Serialize(new RequestBravasBuscaUnidade
                {
                    config = new BuscarUnidade(idUnidade)
                });
                var data = Encoding.UTF8.GetBytes(content);
                webRequestUnidade.ContentLength = data.Length;
                webRequestUnidade.Proxy = null;
                Stream stream = webRequestUnidade.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                //Obtendo resposta da controladora
                var responseMoradorExistente = webRequestUnidade.GetResponse() as HttpWebResponse;
                using (var streamReader = new StreamReader(responseMoradorExistente.GetResponseStream()))
                {
                    var resultContent = streamReader.ReadToEnd();
                    var deserializer = serializer.Deserialize<ResponseUnidade>(resultContent);

                    if (string.IsNullOrEmpty(deserializer.config.status))
                    {
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                try
                {
                    if (e.GetType() == typeof(WebException))
                    {
                        using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)e).Response).GetResponseStream()))
                        {
                            var mensagemErro = streamReader.ReadToEnd();
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Add(null, LogTipo.ERROR, "Erro ao decodificar resposta do servidor: " + exc.Message + " ----- " + exc.StackTrace);
                }
                LogManager.Add(Controladora, LogTipo.ERROR, "Erro ao consultar unidade:" + e.Message + "---------" + e.StackTrace);

                return false;
            }
        }
        /// <summary>
        /// Heartbeat that asks the controller for its clock and treats a non-empty date as proof of
        /// connection. A successful reply also prunes FilaBravas and logs CONECTADO. An empty date
        /// or any exception logs DESCONECTADO, clears conectado and enters Reconectar. Reconectar
        /// blocks this thread until a later call succeeds.
        /// </summary>
        public void GetDataHora()
        {

            // Inicializando
            var serializer = new JavaScriptSerializer();

            try
            {
                var webRequestDataHora = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/clock/");
                ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
                ((HttpWebRequest)webRequestDataHora).ServerCertificateValidationCallback += delegate { return true; };
                webRequestDataHora.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
                webRequestDataHora.ContentType = "application/json";
                webRequestDataHora.Method = "POST";
                var content = "{ \"config\":{\"action\": \"getClock\"}}";
                var data = Encoding.UTF8.GetBytes(content);
                webRequestDataHora.ContentLength = data.Length;
                webRequestDataHora.Proxy = null;
                Stream stream = webRequestDataHora.GetRequestStream();
                stream.Write(data, 0, data.Length);
                stream.Close();
                //Obtendo resposta da controladora
                var responseDatahora = webRequestDataHora.GetResponse() as HttpWebResponse;
                using (var streamReader = new StreamReader(responseDatahora.GetResponseStream()))
                {
                    var resultContent = streamReader.ReadToEnd();
                    var getDate = serializer.Deserialize<ResponseDateHour>(resultContent);
                    
                    //Limpa fila do Bravas
                    LimparFilaBravas();

                    // LimparFilaBravas runs on every reply, before the date check, so the queue is
                    // pruned once a minute while KeepAlive runs, even when the date is empty. A
                    // reply without config or clock throws here and takes the exception path.
                    if (!string.IsNullOrEmpty(getDate.config.clock.date))
                    {        
                        // The status is written on every successful heartbeat; only the info log
                        // below is limited to the change of state.
                        ModuloController.AddLogModuloStatus(Controladora, ModuloStatus.CONECTADO);

                        if (!conectado)
                        {
                            conectado = true;
                            LogManager.Add(Controladora, LogTipo.INFO, "Conectado ao modulo de acesso Bravas");
                        }
                    }
                    else
                    {
                        LogManager.Add(Controladora, LogTipo.WARNING, "Falha ao conectar ao modulo de acesso Bravas");
                        ModuloController.AddLogModuloStatus(Controladora, ModuloStatus.DESCONECTADO);
                        conectado = false;
                        // Reconectar calls back into GetDataHora. When that inner call fails again
                        // it reaches this line, finds reconectando set and returns, so the retry
                        // loop does not nest.
                        Reconectar();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Add(Controladora, LogTipo.WARNING, "Falha ao conectar ao modulo de acesso Bravas");

                // Obtendo mensagem dependendo da execessão
                string mensagemErro = "";
                try
                {
                    if (e.GetType() == typeof(WebException))
                    {
                        using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)e).Response).GetResponseStream()))
                        {
                            mensagemErro = streamReader.ReadToEnd();
                            var errosDeCadastro = serializer.Deserialize<ResponseAddUser>(mensagemErro);
                            _ = errosDeCadastro.config.status;
                        }
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Add(null, LogTipo.ERROR, "Erro ao decodificar resposta do servidor: " + exc.Message + " ----- " + exc.StackTrace);
                }

                ModuloController.AddLogModuloStatus(Controladora, ModuloStatus.DESCONECTADO);
                conectado = false;
                // Same entry into Reconectar as the empty-date path. The outermost failing call
                // stays inside it until the controller answers with a date.
                Reconectar();

            }
        }
        /// <summary>
        /// Reads every user from the controller and reports them to the server according to
        /// comandoModulo.ica_comando. For SD and SD-T, each tag, password, remote and photo, and
        /// each user without credentials, is posted as its own DispositivoLeitura, with tmp true
        /// only for SD-T. For other commands the same items are only counted. For NR, those counts
        /// are then posted as the command's result.
        /// </summary>
        public void GetDispositivosBravas(ComandoModulo comandoModulo)
        {
            string numeroDeRegistrado;
            var serializer = new JavaScriptSerializer()
            {
                MaxJsonLength = int.MaxValue
            };
            ResponseUsuarios usuariosControladora = null;
            int contFotoParaCasdastrar = 0;
            int contSenhaTxParaCadastrar = 0;
            int contPassword = 0;
            int contTag = 0;
            // Users are fetched in pages of 30 uuids, each page followed by a batch read of those
            // users. For example, 65 users give starts 0, 30 and 60: three list calls and three
            // batch reads. A count of 0 skips the loop and leaves usuariosControladora null, so
            // nothing is posted. These calls have no try, so network errors go to the caller.
            int numeroTotalDeUsuarios = GetQuantidadeDeUsuariosBravas();
            for (int i = 0; i < numeroTotalDeUsuarios; i += 30)
            {

                var listIdUsuarios = GetIdUsuariosBravas(i, 30);
                if (usuariosControladora == null)
                {
                    usuariosControladora = GetConfiguracaoUsuarios(listIdUsuarios);
                }
                else
                {
                    // Later pages are appended to the first page's list, so the first batch reply
                    // must have a non-null users list.
                    usuariosControladora.config.users.AddRange(GetConfiguracaoUsuarios(listIdUsuarios).config.users);
                }
            }
            LogManager.Add(GetControladora(), LogTipo.DEBUG, $"Leitura retornou:{usuariosControladora?.config?.users?.Count() ?? 0} usuários." + GetControladora().Ip, DateTime.Now);

            if (usuariosControladora?.config?.users != null)
            {
                List<Fingers> listPessoaDigital = new List<Fingers>();

                // Shared by every post below and by the NR summary. It carries the session token,
                // the current time in the sortable "s" format (yyyy-MM-ddTHH:mm:ss), the program
                // version, the logged-in person if any, and the controller Ip.
                var request = new Request
                {
                    token = GlobalVariables.Token,
                    data = DateTime.Now.ToString("s"),
                    versao = GlobalVariables.VERSAO,
                    usuario = GlobalVariables.PessoaLogada?.pessoa,
                    ip = GetControladora().Ip
                };
                // For NR the request also carries the first Condominio row's id and its
                // controle_vagas_ativo flag, marked principal. This block is outside the try, so
                // an empty Condominio table throws out of the method.
                if (comandoModulo.ica_comando == "NR")
                {
                    using (IntegradorDbContext context = new IntegradorDbContext())
                    {
                        var ListConfigCondominio = new List<ConfigCondominio>();
                        var condominio = context.Condominio.FirstOrDefault();
                        ListConfigCondominio.Add(
                            new ConfigCondominio
                            {
                                condominio = condominio.condominio,
                                controle_vagas = condominio.controle_vagas_ativo,
                                principal = true
                            }
                        );

                        request.configuracao = ListConfigCondominio;
                    }
                }
                // A single DispositivoLeitura is reused for every post. Only dados changes, and it
                // holds the serialized DispositivoBravas of the current item.
                var dispositivo = new DispositivoLeitura
                {
                    token = SincronizacaoDados.getToken(),
                    ip = request.ip
                };
                if (comandoModulo.ica_comando == "SD-T")
                {
                    dispositivo.tmp = true;
                }
                else
                {
                    dispositivo.tmp = false;
                }

                try
                {
                    // Any exception inside this loop ends it for all remaining users, such as a
                    // user without unit or info. The catch logs it, and the NR summary below still
                    // runs with the counts reached so far.
                    foreach (User user in usuariosControladora.config.users)
                    {
                        // One DispositivoBravas per user is reused for each of its credentials.
                        // Tipo and Serial are overwritten before every post; the name, unit and
                        // document fields stay.
                        var dispositivoBravas = new DispositivoBravas();
                        dispositivoBravas.NomeUsuario = user.name;
                        dispositivoBravas.IdUsuario = user.uuid;
                        dispositivoBravas.Saidas = "";
                        dispositivoBravas.BlocoNome = user.unit.add1;
                        dispositivoBravas.UnidadeNome = user.unit.add2;
                        dispositivoBravas.UnidadeId = user.unit.uuid;

                        // The document is the digits of cpf, or of rg when cpf is empty, parsed as
                        // long, with a type prefix. If Util.GetOnlyNumbers yields "01234567890",
                        // the parse gives 1234567890 and Documento "cpf|1234567890". A value that
                        // does not parse, or parses to 0, gives "cpf| ". With both fields empty,
                        // Documento is left as it is.
                        if (!string.IsNullOrEmpty(user.info.cpf))
                        {
                            long.TryParse(Util.GetOnlyNumbers(user.info.cpf), out long cpfEnviado);
                            dispositivoBravas.Documento = "cpf|" + (cpfEnviado == 0 ? " " : cpfEnviado.ToString());
                        }
                        else if (!string.IsNullOrEmpty(user.info.rg))
                        {
                            long.TryParse(Util.GetOnlyNumbers(user.info.rg), out long rgEnviado);
                            dispositivoBravas.Documento = "rg|" + (rgEnviado == 0 ? " " : rgEnviado.ToString());
                        }

                        if (user.groups != null && user.groups.Any())
                        {
                            // Groups are joined with |, so ["A","B"] appends "A|B" to Grupo.
                            for (int i = 0; i < user.groups.Count(); i++)
                            {
                                if (i < user.groups.Count() - 1)
                                {
                                    dispositivoBravas.Grupo += user.groups[i] + "|";
                                }
                                else
                                {
                                    dispositivoBravas.Grupo += user.groups[i];
                                }
                            }
                        }

                        // When posting (SD or SD-T), each counter grows by one per item sent. For
                        // any other command it grows by one per user who has that kind, so under
                        // NR the tag figure counts users with tags, not tags.
                        if (user.tags != null && user.tags.Any())
                        {
                            // Each Tipo posted here equals the prefix under which the NR summary
                            // counts the same kind: 3 tags, 7 passwords, 1 remotes, 11 photos.
                            // Fingers are only counted, under 5, and Tipo 2 has no count.
                            dispositivoBravas.Tipo = 3;
                            if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T")
                            {
                                for (int i = 0; i < user.tags.Count(); i++)
                                {
                                    dispositivoBravas.Serial = user.tags[i] ?? "";
                                    dispositivo.dados = serializer.Serialize(dispositivoBravas);
                                    SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request, dispositivo);
                                    contTag++;
                                }
                            }
                            else
                            {
                                contTag++;
                            }
                        }

                        if (user.passwords != null && user.passwords.Any())
                        {
                            dispositivoBravas.Tipo = 7;
                            if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T")
                            {
                                for (int i = 0; i < user.passwords.Count(); i++)
                                {
                                    dispositivoBravas.Serial = $"{user.passwords[i]}";
                                    dispositivo.dados = serializer.Serialize(dispositivoBravas);
                                    SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request, dispositivo);
                                    contSenhaTxParaCadastrar++;
                                }
                            }
                            else
                            {
                                contSenhaTxParaCadastrar++;
                            }
                        }

                        // Remotes are untyped objects, formatted into the serial with string
                        // interpolation, and counted in contPassword.
                        if (user.remotes != null && user.remotes.Any())
                        {
                            dispositivoBravas.Tipo = 1;
                            if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T")
                            {
                                for (int i = 0; i < user.remotes.Count(); i++)
                                {
                                    dispositivoBravas.Serial = $"{user.remotes[i]}";
                                    dispositivo.dados = serializer.Serialize(dispositivoBravas);
                                    SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request, dispositivo);
                                    contPassword++;
                                }
                            }
                            else
                            {
                                contPassword++;
                            }
                        }

                        if (!string.IsNullOrEmpty(user.info.picture_url))
                        {
                            if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T")
                            {
                                try
                                {
                                    dispositivoBravas.Tipo = 11;
                                    // The photo is downloaded from port 8887 on the controller at
                                    // the path in picture_url. It is embedded as Base64, with the
                                    // user uuid as serial.
                                    dispositivoBravas.Foto = Base64("https://" + GetControladora().Ip + ":8887/" + user.info.picture_url);
                                    dispositivoBravas.Serial = user.uuid;
                                    dispositivo.dados = serializer.Serialize(dispositivoBravas);
                                }
                                catch (Exception)
                                {
                                    // If the download fails, the user is posted as Tipo 2 instead,
                                    // the same form used for users without credentials. The Foto
                                    // assignment never completed, so no image is sent.
                                    dispositivoBravas.Tipo = 2;
                                    dispositivoBravas.Serial = user.uuid;
                                    dispositivo.dados = serializer.Serialize(dispositivoBravas);
                                    LogManager.Add(GetControladora(), LogTipo.ERROR, "Não foi possível obter foto do visitante:'" + user.name + "' durante a leitura:", DateTime.Now);
                                }

                                SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request, dispositivo);
                                contFotoParaCasdastrar++;
                            }
                            else
                            {
                                contFotoParaCasdastrar++;
                            }
                        }

                        if (user.fingers != null && user.fingers.Any())
                        {
                            // Fingers are never posted; they are collected only to count them for
                            // the summary and the debug total.
                            listPessoaDigital.AddRange(user.fingers);
                        }

                        // A user with no fingers, passwords, tags, remotes or picture is still
                        // posted, as Tipo 2 with the uuid as serial.
                        if (user.fingers?.Any() != true && user.passwords?.Any() != true && user.tags?.Any() != true && user.remotes?.Any() != true && string.IsNullOrEmpty(user.info.picture_url))
                        {
                            if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T")
                            {
                                dispositivoBravas.Tipo = 2;
                                dispositivoBravas.Serial = user.uuid;
                                dispositivo.dados = serializer.Serialize(dispositivoBravas);
                                SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request, dispositivo);
                            }
                        }
                    }
                    // The debug total adds every counter plus the finger count. The Tipo 2 posts
                    // for users without credentials are not part of it.
                    LogManager.Add(GetControladora(), LogTipo.DEBUG, $"Numero total de dispositivos: {contPassword + contFotoParaCasdastrar + contSenhaTxParaCadastrar + contTag + listPessoaDigital.Count()}", DateTime.Now);


                }
                catch (Exception ex)
                {
                    LogManager.Add(GetControladora(), LogTipo.ERROR, "Erro ao enviar usuário para o servidor: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
                //Atualizar o statusLeitura

                if (comandoModulo.ica_comando == "NR")
                {
                    // Inside this NR branch every condition is true, so all six parts always
                    // appear. For example, 10 users of whom 4 have remotes, 2 have tags, 1 has
                    // passwords and none has a picture, with 3 fingers in all, give
                    // "0-10|1-4|3-2|5-3|7-1|11-0".
                    numeroDeRegistrado = $"{(comandoModulo.ica_comando == "NR" ? "0-" + (usuariosControladora.config.users.Count()) : "")}" +
                    $"|{(comandoModulo.ica_comando == "NR" ? "1-" + contPassword : "")}" +
                    $"|{(comandoModulo.ica_comando == "NR" ? "3-" + contTag : "")}" +
                    $"|{(comandoModulo.ica_comando == "NR" ? "5-" + listPessoaDigital.Count().ToString() : "")}" +
                    $"|{(comandoModulo.ica_comando == "NR" || comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T" ? "7-" + contSenhaTxParaCadastrar : "")}" +
                    $"|{(comandoModulo.ica_comando == "NR" || comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T" ? "11-" + contFotoParaCasdastrar : "")}";

                    // The result is posted in a background task that is not awaited. This method
                    // returns before the server has it, and failures there are only logged. The
                    // task sets status 2, the summary and dt_fim on the comandoModulo it was
                    // given.
                    Task.Factory.StartNew(() =>
                   {
                       try
                       {
                           ComandoModulo dataBravas = comandoModulo;
                           new WSAcessoV3();
                           dataBravas.status = 2;
                           dataBravas.resultado = numeroDeRegistrado;
                           dataBravas.dt_fim = DateTime.Now;
                           SincronizacaoDados.postComandoModulo(SincronizacaoDados.getToken(), request, dataBravas);
                       }
                       catch (Exception ex)
                       {
                           try
                           {
                               if (ex.GetType() == typeof(WebException))
                               {
                                   using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).GetResponseStream()))
                                   {
                                       var mensagemErro = streamReader.ReadToEnd();
                                   }
                               }
                           }
                           catch (Exception exc)
                           {
                               LogManager.Add(null, LogTipo.ERROR, "Erro ao decodificar resposta do servidor: " + exc.Message + " ----- " + exc.StackTrace);
                           }
                           LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                       }

                   }).DoNotAwait();
                }

            }
        }
        /// <summary>
        /// Returns one page of user uuids, asking getUserList in mode 1 for size entries from
        /// position start. There is no error handling: network errors propagate, and a reply
        /// without config throws.
        /// </summary>
        public List<string> GetIdUsuariosBravas(int start, int size)
        {

            //Preparando a requisição para obter os uuids dos usuários
            var requestUserList = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/user/");
            ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
            ((HttpWebRequest)requestUserList).ServerCertificateValidationCallback += delegate { return true; };
            requestUserList.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
            requestUserList.ContentType = "application/json";
            requestUserList.Method = "POST";

            var serializer = new JavaScriptSerializer();
            var content = serializer.Serialize(new RequestListaUuidUsuarios
            {
                config = new GetListaUuidUsuarios
                {
                    mode = 1,
                    start = start,
                    size = size
                }
            });

            var data = Encoding.UTF8.GetBytes(content);
            requestUserList.ContentLength = data.Length;
            requestUserList.Proxy = null;
            Stream stream = requestUserList.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            //Obtendo resposta da controladora
            var responseMoradorExistente = requestUserList.GetResponse() as HttpWebResponse;
            using (var streamReader = new StreamReader(responseMoradorExistente.GetResponseStream()))
            {
                var resultContent = streamReader.ReadToEnd();
                var deserializer = serializer.Deserialize<ResponseUuidUsuarios>(resultContent);

                // Closing and aborting inside the using block release the connection before the
                // list is returned.
                if (responseMoradorExistente != null) responseMoradorExistente.Close();
                if (requestUserList != null) requestUserList.Abort();
                return deserializer.config.users;
            }
        }

        // Retorna o número de usuários cadastrado na controladora
        private int GetQuantidadeDeUsuariosBravas()
        {
            // Asks for getUserSize. A failed status is logged as a warning, but size is still
            // returned; it is 0 when the reply lacks it, and GetDispositivosBravas then reads
            // nothing.
            var requestGetUserSize = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/user/");
            ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
            ((HttpWebRequest)requestGetUserSize).ServerCertificateValidationCallback += delegate { return true; };
            requestGetUserSize.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
            requestGetUserSize.ContentType = "application/json";
            requestGetUserSize.Method = "POST";

            var serializer = new JavaScriptSerializer();
            var content = serializer.Serialize(new RequestNumerosDeUsuarios
            {
                config = new GetNumeroDeUsuarios()
            });

            var data = Encoding.UTF8.GetBytes(content);
            requestGetUserSize.ContentLength = data.Length;
            requestGetUserSize.Proxy = null;
            Stream stream = requestGetUserSize.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            //Obtendo resposta da controladora
            var responseMoradorExistente = requestGetUserSize.GetResponse() as HttpWebResponse;
            using (var streamReader = new StreamReader(responseMoradorExistente.GetResponseStream()))
            {
                var resultContent = streamReader.ReadToEnd();
                var deserializer = serializer.Deserialize<ResponseNumerosDeUsuarios>(resultContent);

                if (deserializer.config.status == "failed")
                {
                    LogManager.Add(Controladora, LogTipo.WARNING, "Falha ao obter numero de usuários");
                }

                if (responseMoradorExistente != null) responseMoradorExistente.Close();
                if (requestGetUserSize != null) requestGetUserSize.Abort();

                return deserializer.config.size;
            }
        }
        /// <summary>
        /// Reads the full records for one page of uuids with getUserBatch. The 300000 ms timeout
        /// allows five minutes for the reply. MaxJsonLength int.MaxValue lifts
        /// JavaScriptSerializer's default size limit, so a large reply can be parsed. Errors
        /// propagate to the caller.
        /// </summary>
        private ResponseUsuarios GetConfiguracaoUsuarios(List<string> uuidUsuarios)
        {
            var requestGetUuidFaceDevice = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/user/");
            requestGetUuidFaceDevice.Timeout = 300000;
            ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
            ((HttpWebRequest)requestGetUuidFaceDevice).ServerCertificateValidationCallback += delegate { return true; };
            requestGetUuidFaceDevice.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
            requestGetUuidFaceDevice.ContentType = "application/json";
            requestGetUuidFaceDevice.Method = "POST";
            var serializer = new JavaScriptSerializer()
            {
                MaxJsonLength = int.MaxValue
            };
            var content = serializer.Serialize(new RequestUsuarios
            {
                config = new GetUsuarios
                {
                    target = new TargetGetConfigUsuarios
                    {
                        uuid = uuidUsuarios
                    }
                }
            });
            var data = Encoding.UTF8.GetBytes(content);
            requestGetUuidFaceDevice.ContentLength = data.Length;
            requestGetUuidFaceDevice.Proxy = null;
            Stream stream = requestGetUuidFaceDevice.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            //Obtendo resposta da controladora
            var responseMoradorExistente = requestGetUuidFaceDevice.GetResponse() as HttpWebResponse;
            using (var streamReader = new StreamReader(responseMoradorExistente.GetResponseStream()))
            {
                var resultContent = streamReader.ReadToEnd();
                return serializer.Deserialize<ResponseUsuarios>(resultContent);
            }
        }
        /// <summary>
        /// Sets the controller clock from dataHora with setClock, sending the date as dd-MM-yyyy
        /// and the time as HH:mm:ss. The reply is read into the same envelope. Success is logged
        /// only when the returned time string equals the sent one; a mismatch logs nothing, and
        /// exceptions propagate.
        /// </summary>
        public void DefinirDataHora(DateTime dataHora)
        {
            var requestSetDateTime = WebRequest.Create($"https://{GetControladora().Ip}:{GetControladora().Porta}/portaria/v1/bravas/config/clock/");
            ServicePointManager.CertificatePolicy = new CustomCertificateValidation();
            ((HttpWebRequest)requestSetDateTime).ServerCertificateValidationCallback += delegate { return true; };
            requestSetDateTime.Headers.Add("Authorization: Bearer " + Controladora.TokenApi);
            requestSetDateTime.ContentType = "application/json";
            requestSetDateTime.Method = "POST";

            var serializer = new JavaScriptSerializer();
            var content = serializer.Serialize(new RequestSetDataHora
            {
                config = new SetDatahora
                {
                    action = "setClock",
                    clock = new Clock
                    {
                        date = dataHora.Date.ToString("dd-MM-yyyy"),
                        time = dataHora.ToString("HH:mm:ss")
                    }
                }
            });
            var data = Encoding.UTF8.GetBytes(content);
            requestSetDateTime.ContentLength = data.Length;
            requestSetDateTime.Proxy = null;
            Stream stream = requestSetDateTime.GetRequestStream();
            stream.Write(data, 0, data.Length);
            stream.Close();

            //Obtendo resposta da controladora
            var responseMoradorExistente = requestSetDateTime.GetResponse() as HttpWebResponse;
            using (var streamReader = new StreamReader(responseMoradorExistente.GetResponseStream()))
            {
                var resultContent = streamReader.ReadToEnd();
                var deserializer = serializer.Deserialize<RequestSetDataHora>(resultContent);
                if (deserializer.config.clock.time.ToString() == dataHora.ToString("HH:mm:ss"))
                {
                    LogManager.Add(Controladora, LogTipo.INFO, "Definido data e hora com sucesso");
                }
                if (responseMoradorExistente != null) responseMoradorExistente.Close();
                if (requestSetDateTime != null) requestSetDateTime.Abort();
            }
        }
        /// <summary>
        /// Starts a background loop that calls GetDataHora, waits a minute and repeats while
        /// conectado is true, always running at least once. A failed heartbeat normally keeps the
        /// loop alive, because GetDataHora stays in Reconectar until connected. The loop ends only
        /// when a call returns with conectado false, which happens when Reconectar was already
        /// running on another thread.
        /// </summary>
        public void KeepAlive()
        {
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    GetDataHora();
                    await Task.Delay(60000);
                } while (conectado);
            });
        }
        /// <summary>
        /// Blocks the calling thread, retrying GetDataHora every 20 seconds until a heartbeat sets
        /// conectado. The 20-second sleep also runs after the attempt that succeeds.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando)
                return;
            reconectando = true;
            do
            {
                GetDataHora();
                Thread.Sleep(20000);
            } while (!conectado);
            reconectando = false;
        }

        /// <summary>
        /// Deletes FilaBravas rows whose dt_inicio is more than five minutes old. Since &amp;&amp;
        /// binds tighter than ||, the filter reduces to dt_inicio &lt; RangePermitido alone, so
        /// finished and unfinished rows go alike. Removing rows that were never closed lets the
        /// queue loops in the write methods move past them. Failures are logged as warnings, never
        /// thrown.
        /// </summary>
        public void LimparFilaBravas()
        {
            try
            {
                using (var ctx = new IntegradorDbContext())
                {
                    // Parâmetros
                    DateTime RangePermitido = DateTime.Now.AddMinutes(-5);
                    
                    // Obtendo os itens que estão na fila há mais tempo do que o permitido
                    var filaRemove = ctx.FilaBravas
                    .Where(x => x.dt_fim == null && x.dt_inicio < RangePermitido || x.dt_inicio < RangePermitido)
                    .ToList();

                    // Limpando
                    ctx.FilaBravas.RemoveRange(filaRemove);
                    ctx.SaveChanges();
                    LogManager.Add(GetControladora(), LogTipo.INFO, $"Sucesso ao limpar fila bravas, removido {filaRemove.Count()} itens da fila", DateTime.Now);
                }
            }
            catch (Exception e)
            {
                LogManager.Add(GetControladora(), LogTipo.WARNING, "Erro ao limpar fila bravas: " + e.Message + "---------" + e.StackTrace, DateTime.Now);
            }

        }

        /// <summary>
        /// Downloads the whole resource at path into memory with WebClient and returns it
        /// Base64-encoded. Download errors propagate; in GetDispositivosBravas that leads to the
        /// Tipo 2 fallback.
        /// </summary>
        public static string Base64(string path)
        {
            using (var webClient = new WebClient())
            {
                var image = webClient.DownloadData(path);
                return Convert.ToBase64String(image);
            }
        }

    }
}
