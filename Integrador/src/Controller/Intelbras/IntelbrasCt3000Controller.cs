/*
 * Drives an access-control unit through its HTTP CGI interface: it writes and removes users, cards
 * and fingerprint templates, opens doors, sets the clock, reads stored records back for syncing,
 * and turns pushed event text into access events and hub notifications. Each device call passes
 * through EnviarComando, which sends raw HTTP via SendRawHttpRequest and, after a 401 reply,
 * repeats it with an Authorization header built from the challenge. The flags conectado and
 * reconectando link Conectar, the KeepAlive poll and Reconectar, which retries Conectar until
 * event upload is configured. ProcessarResposta de-duplicates access events with ValidarEvento and
 * reports fingerprint captures begun by CapturarBiometriaRemota.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using Integrador.Utility.Extension;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using MiveMex.WSAcesso;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Xml.Serialization;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using Dispositivo = Integrador.Sincronismo.Models.Dispositivo;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller.Intelbras
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public partial class IntelbrasCt3000Controller : IDisposable
    {
        /// <summary>
        /// The module record for the controlled unit. Its Ip, Porta, Login and Password address
        /// each request that EnviarComando and ListenEvents send, and it is the subject of each log
        /// entry and status change made here.
        /// </summary>
        private IntelbrasCt3000 ct3000;
        /// <summary>
        /// Serializes the JSON bodies sent to the device and parses JSON cut out of its replies;
        /// pushed events are parsed with JsonConvert instead.
        /// </summary>
        private JavaScriptSerializer jss = new JavaScriptSerializer();
        /// <summary>
        /// Holds the task returned by StartNew for the keep-alive loop. Because the delegate is
        /// async, StartNew returns a Task&lt;Task&gt;, so this outer task finishes when the
        /// delegate first awaits, not when the loop ends.
        /// </summary>
        private Task taskKeepAlive;
        /// <summary>
        /// Boxed value used only as the lock for the reconectando test-and-set in Reconectar.
        /// </summary>
        private object lokkObject = 0;
        /// <summary>
        /// Builds HTTP digest authentication values by hand: it parses a challenge header into a
        /// DigestHeader and computes the MD5 digest response for a request.
        /// </summary>
        private static class DigestAuth
        {
            /// <summary>
            /// Splits the challenge on commas, then each part on '='. Keys other than realm, nonce,
            /// opaque and qop are ignored, and properties whose key never appears stay null.
            /// </summary>
            public static DigestHeader Parse(string authHeader)
            {
                string[] headerParts = authHeader.Split(',');
                DigestHeader header = new DigestHeader();

                foreach (string part in headerParts)
                {
                    // Only parts that split into exactly a key and a value are used; for example,
                    // nonce="abc" gives the key nonce and the value abc once the surrounding
                    // quotes are trimmed.
                    string[] keyValue = part.Split('=');
                    if (keyValue.Length == 2)
                    {
                        string key = keyValue[0].Trim();
                        string value = keyValue[1].Trim(new[] { '"' });

                        switch (key)
                        {
                            case "realm":
                                header.Realm = value;
                                break;
                            case "nonce":
                                header.Nonce = value;
                                break;
                            case "opaque":
                                header.Opaque = value;
                                break;
                            case "qop":
                                header.Qop = value;
                                break;
                        }
                    }
                }

                return header;
            }

            /// <summary>
            /// Computes HA1 = MD5(username:realm:password), HA2 = MD5(method:uri) and response =
            /// MD5(HA1:nonce:nc:cnonce:qop:HA2), with the nonce count fixed at 00000001 and the
            /// client nonce fixed at "abcdef".
            /// </summary>
            public static string GenerateAuthorizationHeader(string username, string password, DigestHeader header, string httpMethod, string uri)
            {
                string ha1 = CreateMD5Hash(username + ":" + header.Realm + ":" + password);
                string ha2 = CreateMD5Hash(httpMethod + ":" + uri);
                string response = CreateMD5Hash(ha1 + ":" + header.Nonce + ":00000001:abcdef:" + header.Qop + ":" + ha2);

                // Returns only the parameter list, with no "Authorization:" or "Digest" prefix.
                // The nc and cnonce written here must be the same fixed values used in the hash,
                // or the response recomputed by the server would not match.
                return $"username=\"{username}\", realm=\"{header.Realm}\", nonce=\"{header.Nonce}\", uri=\"{uri}\", response=\"{response}\", opaque=\"{header.Opaque}\", qop={header.Qop}, nc=00000001, cnonce=\"abcdef\"";
            }

            /// <summary>
            /// Hashes the UTF-8 bytes of the input and returns 32 lowercase hex characters:
            /// BitConverter gives pairs such as "A1-0F", the dashes are removed and the text is
            /// lowercased to "a10f".
            /// </summary>
            public static string CreateMD5Hash(string input)
            {
                using (MD5 md5 = MD5.Create())
                {
                    byte[] inputBytes = Encoding.UTF8.GetBytes(input);
                    byte[] hash = md5.ComputeHash(inputBytes);
                    return BitConverter.ToString(hash).Replace("-", "").ToLower();
                }
            }
        }
        /// <summary>
        /// Challenge values stored by DigestAuth.Parse and read back by
        /// GenerateAuthorizationHeader.
        /// </summary>
        private class DigestHeader
        {
            public string Realm { get; set; }
            public string Nonce { get; set; }
            public string Opaque { get; set; }
            public string Qop { get; set; }
        }
        /// <summary>
        /// One card entry in the JSON body of AccessCard insertMulti; EscreverCartao sends CardType
        /// and CardStatus as 0.
        /// </summary>
        public class CardList
        {
            public string UserID { get; set; }
            public string CardNo { get; set; }
            public int CardType { get; set; }
            public int CardStatus { get; set; }
        }
        /// <summary>
        /// Wrapper whose single property becomes the top-level "CardList" array of the card insert
        /// body.
        /// </summary>
        public class CartaoCadastro
        {
            public List<CardList> CardList { get; set; }
        }
        /// <summary>
        /// Wrapper whose single property becomes the top-level "UserList" array of the user insert
        /// or update body.
        /// </summary>
        public class UsuarioCadastro
        {
            public List<UserList> UserList { get; set; }
        }
        /// <summary>
        /// One user entry in the JSON body of AccessUser insertMulti or updateMulti.
        /// InserirAlterarUsuario fills Doors and TimeSections as parallel lists of equal length,
        /// and ValidFrom and ValidTo hold date-time text rather than DateTime values.
        /// </summary>
        public class UserList
        {
            public string UserID { get; set; }
            public string UserName { get; set; }
            public int UserType { get; set; }
            public int UseTime { get; set; }
            public int Authority { get; set; }
            public string Password { get; set; }
            public List<int> Doors { get; set; }
            public List<int> TimeSections { get; set; }
            public string ValidFrom { get; set; }
            public string ValidTo { get; set; }
            public List<int> SpecialDaysSchedule { get; set; }
            public int? UserStatus { get; set; }
        }
        /// <summary>
        /// Links a user to the fingerprint templates sent alongside it in
        /// BiometriaCadastro.vecPackets.
        /// </summary>
        public class AccessFingerprint
        {
            public string UserID { get; set; }
            public FingerprintPacket FingerprintPacket { get; set; }
        }
        /// <summary>
        /// In a fingerprint insert, Count is how many templates were sent and Length is the byte
        /// length of the first one; in pushed events the same shape is read back as part of Data.
        /// </summary>
        public class FingerprintPacket
        {
            public int Length { get; set; }
            public int Count { get; set; }
            public int DuressIndex { get; set; }
        }

        /// <summary>
        /// JSON body of AccessFingerprint insertMulti: vecPackets carries each template as Base64
        /// text, and AccessFingerprints names the user they belong to.
        /// </summary>
        public class BiometriaCadastro
        {
            public List<string> vecPackets { get; set; }
            public List<AccessFingerprint> AccessFingerprints { get; set; }
        }

        /// <summary>
        /// Data object of a pushed event that holds the fields of several event kinds at once.
        /// Fingerprint capture events fill CollectResult, FingerprintData and CaptureTimes, while
        /// access-control events fill UserID, CardNo, Door, Status and Method. Fields absent from a
        /// given event keep their defaults after deserialization.
        /// </summary>
        public class Data
        {
            public bool CollectResult { get; set; }
            public string FingerprintData { get; set; }
            public int CaptureTimes { get; set; }
            public InfoBio info { get; set; }
            public FingerprintPacket FingerprintPacket { get; set; }
            // Outros campos podem ser adicionados conforme necessidade
            public int RealUTC { get; set; }
            public int UTC { get; set; }
            public int CreateTime { get; set; }
            public int Door { get; set; }
            public string ReaderID { get; set; }
            public string CardName { get; set; }
            public string Type { get; set; }
            public int Status { get; set; }
            public int CardType { get; set; }
            public int UserType { get; set; }
            public int Method { get; set; }
            public string UserID { get; set; }
            public string CardNo { get; set; }
            public int ErrorCode { get; set; }


        }

        public class InfoBio
        {
            public string FingerPrintName { get; set; }
            public string ReaderID { get; set; }
            public string UserID { get; set; }
        }

        /// <summary>
        /// One entry of a pushed event batch. ProcessarResposta dispatches on Code for capture
        /// events and parses Time as the moment of an access event.
        /// </summary>
        public class Event
        {
            public string Action { get; set; }
            public string Code { get; set; }
            public Data Data { get; set; }
            public int Index { get; set; }
            public string PhysicalAddress { get; set; }
            public string Time { get; set; }
        }

        /// <summary>
        /// Batch of events as found in the JSON of one pushed multipart section.
        /// </summary>
        public class ResponseEvent
        {
            public List<Event> Events { get; set; }
        }

        /// <summary>
        /// Flat form of an access-control event, using the same field names as the access fields of
        /// Data.
        /// </summary>
        public class AccessControlEvent
        {
            public string CardName { get; set; }
            public string CardNo { get; set; }
            public int CardType { get; set; }
            public int CreateTime { get; set; }
            public int Door { get; set; }
            public int ErrorCode { get; set; }
            public int Method { get; set; }
            public string ReaderID { get; set; }
            public int Status { get; set; }
            public string Type { get; set; } // "Entry" ou "Exit"
            public int UTC { get; set; }
            public string UserID { get; set; }
            public int UserType { get; set; }
        }
        public class Detail
        {
            public int FailCount { get; set; }
            public List<string> FailCodes { get; set; }
        }
        public class Error
        {
            public string code { get; set; }
            public string message { get; set; }
            public Detail detail { get; set; }
        }
        /// <summary>
        /// Shape of the JSON reply to a fingerprint insert or remove. error.code is hex text with a
        /// "0x" prefix, which EscreverBiometria and DeletarBiometria parse to an integer.
        /// </summary>
        public class ResultOperacao
        {
            public bool result { get; set; }
            public Error error { get; set; }
            public int id { get; set; }
        }
        /// <summary>
        /// One card returned by an AccessCard doFind search. CardNo is hex text, and
        /// LerDispositivosDaControladora reads CardStatus 0 as active.
        /// </summary>
        public class CardFromToken
        {
            public string CardName { get; set; }
            public string CardNo { get; set; }
            public int CardStatus { get; set; }
            public int CardType { get; set; }
            public int CreateTime { get; set; }
            public string UserID { get; set; }
        }

        /// <summary>
        /// Result of doFind. Info starts as an empty list, so a result built without a reply still
        /// reads as having no cards.
        /// </summary>
        public class ReturnSearchCardFromToken
        {
            public List<CardFromToken> Info { get; set; } = new List<CardFromToken>();
        }

        /// <summary>
        /// Reply to AccessCard startFind: Token identifies the search for the following doFind, and
        /// Total is how many cards matched.
        /// </summary>
        public class ReturnStartFind
        {
            public int Caps { get; set; }
            public int Token { get; set; }
            public int Total { get; set; }
        }
        /// <summary>
        /// User record rebuilt line by line by SetUser from the key=value text of AccessControlCard
        /// records. Every property is text except the two list properties, which start empty so
        /// that SetUser can append to them.
        /// </summary>
        public class UserCt3000
        {
            public string CardName { get; set; }
            public string CardNo { get; set; }
            public string CardStatus { get; set; }
            public string CardType { get; set; }
            public string CitizenIDNo { get; set; }
            public List<int> Doors { get; set; } = new List<int>();
            public string DynamicCheckCode { get; set; }
            public string FirstEnter { get; set; }
            public string Handicap { get; set; }
            public string IsValid { get; set; }
            public string Password { get; set; }
            public string RecNo { get; set; }
            public string RepeatEnterRouteTimeout { get; set; }
            public string UseTime { get; set; }
            public string UserID { get; set; }
            public string UserType { get; set; }
            public string VTOPosition { get; set; }
            public string ValidDateStart { get; set; }
            public string ValidDateEnd { get; set; }
            public List<int> TimeSections { get; set; } = new List<int>();
            public string Picture { get; set; }

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }
        /// <summary>
        /// One remembered access event for ValidarEvento. Entries are matched on serial, tipoEvento
        /// and saida, and data decides how long an entry is kept.
        /// </summary>
        public class EventoValidacao
        {
            public string tipoEvento { get; set; }
            public int tipoDispositivo { get; set; }
            public string serial { get; set; }
            public int saida { get; set; }
            public DateTime data { get; set; }
        }

        /// <summary>
        /// Recent access events kept by ValidarEvento. On each face or card check, entries more
        /// than 20 seconds before or after the event being checked are dropped.
        /// </summary>
        List<EventoValidacao> listUltimosEventos = new List<EventoValidacao>();
        /// <summary>
        /// Construction does no I/O; Conectar starts the device configuration and the keep-alive
        /// loop.
        /// </summary>
        public IntelbrasCt3000Controller(IntelbrasCt3000 ct3000)
        {
            this.ct3000 = ct3000;
        }
        /// <summary>
        /// Método para enviar KeepAlive para controladora.
        /// </summary>
        /// <remarks>Intervalo de 15 segundos entre envios.</remarks>
        public void KeepAlive()
        {
            // Polls the device clock every 15 seconds. The do-while calls GetTime once even when
            // conectado is already false, and the loop ends only after a delay during which
            // conectado was cleared. When GetTime enters a reconnect itself, that call blocks this
            // loop until Conectar succeeds; conectado is then true and polling resumes.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    GetTime();
                    await Task.Delay(15000);
                } while (conectado);
            });
        }
        /// <summary>
        /// Capture time limit in seconds. It is sent as the timeout of a remote fingerprint capture
        /// and used as the countdown length in AcionarContagemColetaDigital.
        /// </summary>
        const int tempoTimeOutColetaBio = 15;
        /// <summary>
        /// Set to false when a capture countdown starts and to true when a successful Fingerprint
        /// event arrives; the countdown reports failure only if it is still false.
        /// </summary>
        bool statusUltimaColetaDigital = false;
        /// <summary>
        /// Configures event upload first, because ConfigurarServicoEventos is what sets conectado.
        /// While a reconnect is running, Reconectar calls this method in a loop, so no keep-alive
        /// loop is started from here.
        /// </summary>
        public void Conectar()
        {
            ConfigurarServicoEventos();
            if (!reconectando)
            {
                KeepAlive();
            }
        }
        /// <summary>
        /// True once the device accepted the event upload configuration or once "OK" was seen in
        /// pushed event text. It is cleared on failure, on reconnect and on disconnect. It keeps
        /// the keep-alive loop running and ends the reconnect loop.
        /// </summary>
        bool conectado = false;
        /// <summary>
        /// Método para solicitar hora dispositivo.
        /// </summary>
        public void GetTime()
        {
            string resultado = string.Empty;
            try
            {
                string acao = "global.cgi?action=getCurrentTime";
                resultado = EnviarComando(acao, "GET");

                // Any reply containing "result=" counts as alive. An empty reply, or one without
                // that text, marks the module disconnected and starts a reconnect.
                if (!string.IsNullOrEmpty(resultado) && resultado.Contains("result="))
                {
                    ModuloController.AddLogModuloStatus(GetIntelbrasCt3000(), ModuloStatus.Conectado);
                }
                else
                {
                    LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Erro no KeepAlive da ct3000: " + resultado);
                    ModuloController.AddLogModuloStatus(ct3000, ModuloStatus.Desconectado);
                    Reconectar();
                }

            }
            catch (Exception ex)
            {
                // Connection and I/O failures in SendRawHttpRequest arrive here as exceptions.
                // They are logged together with any inner exception, and they also lead to a
                // reconnect.
                ModuloController.AddLogModuloStatus(GetIntelbrasCt3000(), ModuloStatus.Desconectado);
                LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Erro no KeepAlive da ct3000: " + resultado + "-------" + ex.Message + "-------" + ex.StackTrace);

                if (ex.InnerException != null)
                    LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "INNEREXEPTION no KeepAlive da ct3000: " + ex.InnerException.Message + ex.InnerException.StackTrace);

                Reconectar();
            }
        }
        /// <summary>
        /// Re-entry guard for Reconectar. Conectar and ProcessarResposta also read it, so that a
        /// reconnect in progress does not start another keep-alive loop.
        /// </summary>
        bool reconectando = false;
        /// <summary>
        /// Reconectar controladora
        /// </summary>
        private void Reconectar()
        {
            try
            {
                // The flag only prevents re-entry; it is tested and set under a lock, so only one
                // thread can pass this check at a time.
                lock (lokkObject)
                {
                    if (reconectando)
                        return;

                    reconectando = true;
                }
                // Clearing conectado makes the loop below wait for a fresh successful Conectar,
                // and lets a keep-alive loop on another thread stop after its current delay.
                conectado = false;

                // Blocks the calling thread and waits 20 seconds before each attempt, so the first
                // attempt comes 20 seconds after the failure. The loop ends only once conectado is
                // true again.
                do
                {
                    Thread.Sleep(20 * 1000);
                    Conectar();
                } while (!conectado);

                // Cleared only after a successful reconnect, so that a later failure can start a
                // new one.
                reconectando = false;
            }
            catch (Exception e)
            {
                LogManager.Add(ct3000, LogTipo.Critico, "Erro ao reconectar: " + e.Message + "----- " + e.StackTrace);
            }
        }
        /// <summary>
        /// Desconectar controladora.
        /// </summary>
        private void Desconectar()
        {
            try
            {
                // Clearing both flags ends the keep-alive loop after its current delay and lets a
                // later failure start a fresh reconnect. Only the state and the logged status
                // change here.
                conectado = false;
                reconectando = false;
                ModuloController.AddLogModuloStatus(GetIntelbrasCt3000(), ModuloStatus.Desconectado);

            }
            catch (Exception ex)
            {
                LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Falha ao encerrar conexão com a controladora Intelbras: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Connection of the event stream, opened by ListenEvents and read by
        /// ReadCallback_TCP1Async; each ListenEvents call replaces it.
        /// </summary>
        TcpClient tcp;
        /// <summary>
        /// Verificar se leitora está conectada.
        /// </summary>
        /// <returns>True quando conectada.</returns>
        public bool IsConnected()
        {
            // Reads the Status kept on the module object, not the conectado field.
            return GetIntelbrasCt3000().Status == ModuloStatus.Conectado;
        }
        /// <summary>
        /// Cadastrar usuario
        /// </summary>
        public bool InserirAlterarUsuario(string UserName, string UserID, bool inserir, int dispositivoIdLocal, DateTime? dtInicio = null, DateTime? dtFim = null)
        {
            // Inserting and updating share the same body; only the action name differs.
            string metodoUsuario = inserir ? "insertMulti" : "updateMulti";
            string comandoUsuario = $"AccessUser.cgi?action={metodoUsuario}";

            // TimeSections gets one entry per door so the two lists line up; for two doors it is
            // [255, 255].
            List<int> doorNumbers = GetDoorNumber(dispositivoIdLocal);
            List<int> timeSections = GetTimeSections(doorNumbers.Count());

            // Dates use the "u" pattern, yyyy-MM-dd HH:mm:ssZ, without any time-zone conversion. A
            // missing date falls back to the fixed default text.
            UserList usuario = new UserList
            {
                UserID = UserID,
                UserName = UserName,
                UserType = 0,
                ValidFrom = dtInicio != null ? dtInicio.Value.ToString("u") : "2024-01-01 00:00:00",
                ValidTo = dtFim != null ? dtFim.Value.ToString("u") : "2036-01-01 00:00:00",
                Authority = 2,
                Doors = doorNumbers,
                TimeSections = timeSections
            };
            // The body is {"UserList":[{...}]} and holds exactly one user.
            var registro = jss.Serialize(new UsuarioCadastro { UserList = new List<UserList> { usuario } });
            var resultado = EnviarComando(comandoUsuario, "POST", registro);

            // Success is judged by substring: any reply containing RECNO or OK counts.
            if (resultado.ToUpper().Contains("RECNO") || resultado.ToUpper().Contains("OK"))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, "Usuário cadastrado com sucesso");
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível cadastrar usuário: Retorno código " + resultado);
                return false;
            }
        }
        /// <summary>
        /// Excluir usuário
        /// </summary>
        public bool ExcluirUsuario(string UserID)
        {
            // The user id goes into the query string as given, without URL encoding. The reply is
            // checked for "OK" without regard to case.
            var comandoUsuario = $"AccessUser.cgi?action=removeMulti&UserIDList[0]={UserID}";
            var resultado = EnviarComando(comandoUsuario, "GET");
            if (resultado.ToUpper().Contains("OK"))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, $"Usuário excluido com sucesso");
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível excluir usuário: Retorno código " + resultado);
                return false;
            }
        }
        /// <summary>
        /// Cadastrar cartão
        /// </summary>
        public bool EscreverCartao(string cardNo, string userID)
        {
            string comandoCartao = $"AccessCard.cgi?action=insertMulti";
            // The decimal card number becomes 8 uppercase hex digits: "255" gives "ff" and then
            // "000000FF". A non-numeric cardNo makes long.Parse throw, and that exception leaves
            // this method.
            cardNo = GetSerialCt3000(long.Parse(cardNo).ToString("x2"));
            CardList cartao = new CardList
            {
                CardNo = cardNo,
                UserID = userID,
                CardType = 0, //0 = normal
                CardStatus = 0 //0 Normal
            };
            // The body is {"CardList":[{...}]}. Success uses the same RECNO-or-OK substring test
            // as user insertion.
            var registroCartao = jss.Serialize(new CartaoCadastro { CardList = new List<CardList> { cartao } });
            var resultadoCartao = EnviarComando(comandoCartao, "POST", registroCartao);
            if (resultadoCartao.ToUpper().Contains("RECNO") || resultadoCartao.ToUpper().Contains("OK"))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, "Dispositivo cartao cadastrado com sucesso");
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível cadastrar cartao: Retorno código " + resultadoCartao);
                return false;
            }
        }
        /// <summary>
        /// Remove cartão a partir de um serial.
        /// </summary>
        /// <param name="cardNo">Serial do cartão "Hexadecimal ou Decimal não invertido".</param>
        /// <returns>Retorna booleano indicando se excluiu ou não.</returns>
        public bool ExcluirCartao(string cardNo)
        {
            long test;
            // Input that parses as a decimal number is always treated as decimal, so "12345678"
            // becomes "00BC614E". Only input with hex letters reaches GetSerialCt3000 as hex,
            // where "00bc614e" becomes "00BC614E".
            string _decimal = long.TryParse(cardNo, out test) == true ? GetSerialCt3000(test.ToString("x2")) : GetSerialCt3000(cardNo);
            var comandoCartao = $"AccessCard.cgi?action=removeMulti&CardNoList[0]={_decimal}";
            var resultadoCartao = EnviarComando(comandoCartao, "GET");
            if (resultadoCartao.ToUpper().Contains("OK"))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, $"Cartão com serial {cardNo} excluido com sucesso");
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, $"Não foi possível excluir o cartão com serial {cardNo}: Retorno código " + resultadoCartao);
                return false;
            }
        }
        public bool ExcluirTodosUsuarios()
        {
            // Runs the removal on a background task. The delegate's bool result is only logged,
            // and the method returns true at once without waiting for it.
            Task.Factory.StartNew(async () =>
            {
                var comandoCartao = $"AccessUser.cgi?action=removeAll";
                var resultadoCartao = EnviarComando(comandoCartao, "GET");
                if (resultadoCartao.ToUpper().Contains("OK"))
                {
                    LogManager.Add(ct3000, LogTipo.Informativo, $"Todos usuários excluidos com sucesso");
                    return true;
                }
                else
                {
                    LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível excluir todos usuários: Retorno código " + resultadoCartao);
                    return false;
                }
            });
            return true;
        }

        /// <summary>
        /// Escrever biometria.
        /// </summary>
        /// <param name="userId">User Id do usuário que deseja cadastrar a biometria.</param>
        /// <param name="ListFingerPrint">Dados da biometria coletado.</param>
        public bool EscreverBiometria(string userId, List<byte[]> ListFingerPrint)
        {
            try
            {
                // A null or empty template list is rejected before any request is sent.
                if (ListFingerPrint == null || !ListFingerPrint.Any())
                    return false;

                var comandoCartao = $"AccessFingerprint.cgi?action=insertMulti";

                // Each template is sent as Base64 in vecPackets, and the packet header records the
                // template count and the length of the first template. For example, two 800-byte
                // templates give Count 2 and Length 800.
                var biometria = new BiometriaCadastro()
                {
                    vecPackets = ListFingerPrint.Select(x => Convert.ToBase64String(x)).ToList(),
                    AccessFingerprints = new List<AccessFingerprint>()
                    {
                        new AccessFingerprint()
                        {
                            UserID = userId,
                            FingerprintPacket = new FingerprintPacket()
                            {
                                Count = ListFingerPrint.Count(),
                                DuressIndex = 1,
                                Length = ListFingerPrint.FirstOrDefault().Length
                            }
                        }
                    }
                };

                var registroCartao = jss.Serialize(biometria);
                var resultadoCartao = EnviarComando(comandoCartao, "POST", registroCartao);

                // When the reply holds JSON, a non-empty error code returns false unless it equals
                // 0x10030103, in which case checking continues. For example, "0x10030103" loses
                // its "0x" prefix and parses in base 16 back to that value.
                int jsonStart = resultadoCartao.IndexOf("{");
                int jsonEnd = resultadoCartao.LastIndexOf("}");
                if (jsonStart >= 0 && jsonEnd >= 0)
                {
                    string jsonString = resultadoCartao.Substring(jsonStart, jsonEnd - jsonStart + 1);
                    ResultOperacao resultado = jss.Deserialize<ResultOperacao>(jsonString);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        if (!string.IsNullOrEmpty(resultado.error.code))
                        {
                            if (Convert.ToInt32(resultado.error.code.Replace("0x", ""), 16) != 0x10030103)
                                return false;
                        }
                    }
                }

                // This final test is a case-sensitive "OK", unlike the uppercased checks used for
                // users and cards.
                if (!resultadoCartao.Contains("OK"))
                {
                    LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível cadastrar biometria: " + resultadoCartao + ".");
                    return false;
                }

                LogManager.Add(ct3000, LogTipo.Informativo, "Dispositivo biometria cadastrado com sucesso");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Erro ao cadastrar biometria " + ex.Message + " ---- " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Deletar biometria
        /// </summary>
        public bool DeletarBiometria(string userId)
        {
            try
            {
                // An empty id is rejected. Otherwise all fingerprints of that user are removed
                // with one request, and the reply is judged exactly as in EscreverBiometria.
                if (string.IsNullOrEmpty(userId))
                    return false;

                var commando = $"AccessFingerprint.cgi?action=removeMulti&UserIDList[0]={userId}";
                var resultado = EnviarComando(commando, "GET");

                int jsonStart = resultado.IndexOf("{");
                int jsonEnd = resultado.LastIndexOf("}");
                if (jsonStart >= 0 && jsonEnd >= 0)
                {
                    string jsonString = resultado.Substring(jsonStart, jsonEnd - jsonStart + 1);
                    ResultOperacao _resultado = jss.Deserialize<ResultOperacao>(jsonString);
                    if (!string.IsNullOrEmpty(jsonString))
                    {
                        if (!string.IsNullOrEmpty(_resultado.error.code))
                        {
                            if (Convert.ToInt32(_resultado.error.code.Replace("0x", ""), 16) != 0x10030103)
                                return false;
                        }
                    }
                }

                if (!resultado.Contains("OK"))
                {
                    LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível excluido biometria: " + resultado + ".");
                    return false;
                }

                LogManager.Add(ct3000, LogTipo.Informativo, "Dispositivo biometria excluido com sucesso");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Erro ao cadastrar biometria " + ex.Message + " ---- " + ex.StackTrace);
                return false;
            }
        }
        /// <summary>
        /// Converter segundos em data.
        /// </summary>
        private DateTime GetTimeEvent(int seconds)
        {
            // Treats the value as Unix seconds in UTC: 60 gives one minute past midnight UTC on
            // the epoch day, and the result keeps DateTimeKind.Utc.
            DateTime eventoGerado = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return eventoGerado.AddSeconds(seconds);
        }
        /// <summary>
        /// Verificar se evento é repetitivo.
        /// </summary>
        /// <returns>True se evento não é repetição.</returns>
        private bool ValidarEvento(string tipoEvento, int tipoDispositivo, string serial, int saida, DateTime data)
        {
            // Only face (0) and card (5) credential types are de-duplicated. Every other type
            // always counts as a new event.
            if (tipoDispositivo != 5 && tipoDispositivo != 0) //Só trata eventos faciais e cartão
                return true;

            // A serial of five characters or fewer is always reported as a repeat, so
            // ProcessarResposta drops such events.
            if (serial.Length <= 5) //Rosto sem crachá
                return false;

            // Keeps only entries within 20 seconds either side of the new event's time, measured
            // against the event time rather than the clock. With an entry at 10:00:00, an event at
            // 10:00:15 keeps it and an event at 10:00:25 removes it.
            var listRemover = listUltimosEventos.Where(x => !(x.data.AddSeconds(-20) <= data && x.data.AddSeconds(20) >= data)).ToList();
            foreach (var eventoRemover in listRemover)
            {
                listUltimosEventos.Remove(eventoRemover);
            }

            // A repeat has the same serial, event type and output within that window; the
            // credential type is not compared. For example, a card read at 10:00:00 and again at
            // 10:00:15 on the same output with the same status returns false the second time.
            bool retorno = !listUltimosEventos.Any(x => x.serial == serial && x.tipoEvento == tipoEvento && x.saida == saida);

            // Only new events are remembered, so a stream of repeats never moves the window past
            // the first event's time.
            if (retorno)
            {
                listUltimosEventos.Add(new EventoValidacao()
                {
                    tipoEvento = tipoEvento,
                    tipoDispositivo = tipoDispositivo,
                    serial = serial,
                    data = data,
                    saida = saida
                });
            }

            return retorno;
        }
        /// <summary>
        /// Normalizes a hex card number to 8 uppercase digits. Eight-digit input is only
        /// uppercased. Shorter hex is read as a 32-bit int and zero-padded, so "bc614e" gives
        /// "00BC614E". Any non-hex character throws ArgumentException, and a value needing more
        /// than 32 bits makes Convert.ToInt32 throw OverflowException.
        /// </summary>
        private string GetSerialCt3000(string textoEntrada)
        {
            // Verifica se a string fornecida é um número na representação hexadecimal com 8 caracteres
            if (Regex.IsMatch(textoEntrada, "^[0-9A-Fa-f]{8}$"))
            {
                return textoEntrada.ToUpper(); // retorna em formato maiusculo
            }

            // Se a string não corresponde ao formato hexadecimal válido, lança uma exceção
            if (!Regex.IsMatch(textoEntrada, "^[0-9A-Fa-f]+$"))
            {
                throw new ArgumentException("O código fornecido não é um valor hexadecimal válido.");
            }

            // Converte a string hexadecimal em um número de 32 bits
            int valor = Convert.ToInt32(textoEntrada, 16);

            // Formata o número inteiro em string hexadecimal com 8 caracteres (preenchimento com zeros à esquerda)
            string resultado = valor.ToString("X8");

            return resultado.ToUpper();
        }
        /// <summary>
        /// Buscar Usuário na ct3000
        /// </summary>
        public bool BuscarUsuario(string userId)
        {
            // The reply is uppercased and searched for "USERID=" followed by the id exactly as
            // given.
            var comandoUsuario = $"AccessUser.cgi?action=list&UserIDList[0]={userId}";
            var resultado = EnviarComando(comandoUsuario, "GET");
            if (resultado.ToUpper().Contains("USERID=" + userId))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, $"Usuario com id {userId} já existe no equipamento");
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, $"Usuario com id {userId} não existe no equipamento: " + resultado);
                return false;
            }
        }
        public bool BuscarTodosUsuarios()
        {
            return false;
        }
        /// <summary>
        /// Ler biometrias do usuário informo.
        /// </summary>
        /// <returns>Retorna lista textos hexadecimais de biométria.</returns>
        private List<string> GetBiometriaFromUser(string UserID)
        {
            try
            {
                // Fingerprints come back as text, which ExtractBiometriesFromMessage splits into
                // one string per template. Any failure is logged and yields an empty list, so
                // callers never get null.
                string comandoCartao = $"AccessFingerprint.cgi?action=get&UserID={UserID}";
                string resultado = EnviarComando(comandoCartao, "GET");
                return ExtractBiometriesFromMessage(resultado);
            }
            catch (Exception ex)
            {
                LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Erro ao ler bio de usuário: " + ex.Message + " ----- " + ex.StackTrace);
            }
            return new List<string>();
        }
        /// <summary>
        /// Ler cartão a partir do UserId do usuário.
        /// </summary>
        public ReturnSearchCardFromToken BuscarCartaoFromUser(string UserID)
        {
            try
            {
                ReturnStartFind retorno = null;
                // Searching takes two requests: startFind returns a Token and a Total, and doFind
                // then reads from that token. Only the first 20 cards, starting at offset 0, are
                // fetched.
                string comandoToken = $"AccessCard.cgi?action=startFind&Condition.UserID={UserID}";
                var resultadoToken = EnviarComando(comandoToken, "GET");
                retorno = jss.Deserialize<ReturnStartFind>(ObterJson(resultadoToken));
                if (retorno != null && retorno.Total > 0)
                {
                    string commandoCartao = $"AccessCard.cgi?action=doFind&Token={retorno.Token}&Offset=0&Count=20";
                    var resultadoCartao = EnviarComando(commandoCartao, "GET");
                    ReturnSearchCardFromToken cartao = null;

                    // The result is null when the doFind reply has no JSON, so callers must check
                    // for null as well as for an empty Info list.
                    if (ObterJson(resultadoCartao) != null)
                        cartao = jss.Deserialize<ReturnSearchCardFromToken>(ObterJson(resultadoCartao));

                    return cartao;
                }
                else
                {
                    // No match, or a startFind reply that deserializes to null, returns an empty
                    // result rather than null.
                    return new ReturnSearchCardFromToken();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Erro durante tentativa de leitura de cartão para usuario " + UserID + ": " + ex.Message + "------" + ex.StackTrace);
                return new ReturnSearchCardFromToken();
            }
        }
        /// <summary>
        /// Acionar saída da ct3000
        /// </summary>
        public bool AcionarSaida(int saidaNumero)
        {
            // The output number is passed unchanged as the channel parameter; success is any reply
            // containing "OK", ignoring case.
            var comandoUsuario = $"accessControl.cgi?action=openDoor&channel=" + saidaNumero;
            var resultado = EnviarComando(comandoUsuario, "GET");
            if (resultado.ToUpper().Contains("OK"))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, $"Saida de numero {saidaNumero} acionada com sucesso");
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, $"Não foi possível acionar saida de numero{saidaNumero}: Retorno código " + resultado);
                return false;
            }
        }
        /// <summary>
        /// Definir dtHora
        /// </summary>
        public bool DefinirDtHora(DateTime horario)
        {
            Task.Factory.StartNew(async () =>
            {
                // Formats the local time with HH for a 24-hour clock, and encodes the space as %20
                // so the query stays one token in the raw HTTP request line.
                string dtHora = horario.ToString("yyyy-MM-dd HH:mm:ss");
                dtHora = dtHora.Replace(" ", "%20");
                string comandoUsuario = $"global.cgi?action=setCurrentTime&time=" + dtHora;
                var resultado = EnviarComando(comandoUsuario, "GET");
                if (resultado.ToUpper().Contains("OK"))
                {
                    LogManager.Add(ct3000, LogTipo.Informativo, "Sucesso ao definir dtHora");
                    return true;
                }
                else
                {
                    LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível definir dtHora: Retorno código " + resultado);
                    return false;
                }
            }).DoNotAwait();
            // Returns true at once; the outcome of the request is only logged.
            return true;
        }
        /// <summary>
        /// Ler modulo Intelbras na sessão atual
        /// </summary>
        public IntelbrasCt3000 GetIntelbrasCt3000()
        {
            return ct3000;
        }
        /// <summary>
        /// Método que define vínculo de usuário as portas.
        /// Todos usuários tem acesso a todas as portas.
        /// </summary>
        private List<int> GetTimeSections(int numeroPortas)
        {
            // Builds one 255 entry per door for the user's TimeSections; zero doors gives an empty
            // list.
            using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
            {
                List<int> retorno = new List<int>();

                for (int i = 0; i < numeroPortas; i++)
                {
                    retorno.Add(255);
                }

                return retorno;
            }
        }
        /// <summary>
        /// Ler numero de registros da controladora.
        /// </summary>
        public void LerNumeroDeRegistros(ComandoModulo comandoModulo = null)
        {
            // Runs in the background and returns at once. Three record counts are read, for users,
            // cards and fingerprints, and reported as "0-users|3-cards|5-fingerprints".
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    int totalUsuarios = GetUserNumber();

                    string comandoCartao = $"recordFinder.cgi?action=getQuerySize&name=AccessCardInfo";
                    string registro = EnviarComando(comandoCartao, "GET");
                    // Takes the text after "Count=" up to the next newline and strips "\r", so
                    // "Count=42\r\n" gives "42"; without a match the count is an empty string.
                    string numeroCartao = Regex.Match(registro, @"(?s)(?<=Count=).+?(?=\n)").Value.Replace("\r", "");

                    comandoCartao = $"recordFinder.cgi?action=getQuerySize&name=FingerPrintRecord";
                    registro = EnviarComando(comandoCartao, "GET");
                    string numeroBiometria = Regex.Match(registro, @"(?s)(?<=Count=).+?(?=\n)").Value.Replace("\r", "");
                    LogManager.Add(ct3000, LogTipo.Informativo, $"Número de registros: 0-{totalUsuarios}|3-{numeroCartao}|5-{numeroBiometria}");

                    // When a remote command asked for the counts, the command is marked done with
                    // the counts as its result and posted back to the sync service.
                    if (comandoModulo != null)
                    {
                        try
                        {
                            WSAcessoV3 wSAcessoV3 = new WSAcessoV3();

                            comandoModulo.status = (int)ComandoModuloEnvioStatus.Concluido;
                            comandoModulo.resultado = $"0-{totalUsuarios}|3-{numeroCartao}|5-{numeroBiometria}";
                            comandoModulo.dt_fim = DateTime.Now;

                            string token = SincronizacaoDados.getToken();
                            Request request = new Request() { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa };
                            using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
                            {
                                // Uses the first Condominio row. If the table has none, reading
                                // its fields throws, the inner catch logs the error, and the
                                // command is not posted.
                                request.configuracao = new List<ConfigCondominio>() { new ConfigCondominio()
                            {
                                condominio = integradorDbContext.Condominio.FirstOrDefault().condominio,
                                controle_vagas = integradorDbContext.Condominio.FirstOrDefault().controle_vagas_ativo,
                                principal = true
                            } };
                            }

                            SincronizacaoDados.postComandoModulo(token, request, comandoModulo);
                            comandoModulo = null;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(ct3000, LogTipo.Critico, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(ct3000, LogTipo.Critico, "Falha ao ler número de registros: " + ex.Message + " ----- " + ex.StackTrace);
                }
            });
        }
        /// <summary>
        /// Ler número de usuários cadastrados na controladora.
        /// </summary>
        private int GetUserNumber()
        {
            try
            {
                string comandoUsuario = "recordFinder.cgi?action=getQuerySize&name=AccessUserInfo";
                int totalUsuarios;
                // A reply without a readable count leaves totalUsuarios at 0, and a failure is
                // logged and also gives 0.
                int.TryParse(Regex.Match(EnviarComando(comandoUsuario, "GET"), @"(?s)(?<=Count=).+?(?=\n)").Value.Replace("\r", ""), out totalUsuarios);
                return totalUsuarios;
            }
            catch (Exception ex)
            {
                LogManager.Add(ct3000, LogTipo.Critico, "Falha ao ler número de registros: " + ex.Message + " ----- " + ex.StackTrace);
            }
            return 0;
        }
        /// <summary>
        /// Ler dispositivos na controladora.
        /// Processo de carga inicial.
        /// </summary>
        public void LerDispositivosDaControladora(ComandoModulo comandoModulo = null)
        {
            Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Runs in the background. Users are read five records per page, and for each
                    // complete record its cards, fingerprints and password are posted to the sync
                    // service as separate Dispositivo entries.
                    int total = GetUserNumber();

                    int offSet = 0;

                    // Pages start at offsets 0, 5, 10 and so on while offSet * 5 is below the user
                    // count, so 12 users take three pages. Because this is a do-while, one page is
                    // read even when the count is 0.
                    do
                    {
                        string index = "";
                        int cont = 0;
                        int index_cartao = 1;
                        int countCartao = 0;
                        int countBio = 0;
                        int countFacial = 0;
                        int countSenha = 0;
                        UserCt3000 facialUser = new UserCt3000();

                        Request request = new Request() { token = GlobalVariables.Token, configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO, ip = GetIntelbrasCt3000().Ip };

                        string token = SincronizacaoDados.getToken();

                        string comandoCartao = $"recordFinder.cgi?action=doSeekFind&name=AccessControlCard&count=5&offset={offSet * 5}";
                        var resultado = EnviarComando(comandoCartao, "GET");
                        // Logs the raw page with every Password= value replaced by ***, so
                        // "records[0].Password=1234" is logged as "records[0].Password=***".
                        LogManager.Add(ct3000, LogTipo.Informativo, $"Parcial de leitura: {Regex.Replace(resultado, @"(?m)(Password=)[^\r\n]*", "$1***")}");
                        // If a page holds no "records" text, IndexOf returns -1, Substring throws,
                        // and the outer catch ends the whole read.
                        int indexStartRecord = resultado.IndexOf("records");
                        string _conteudo = resultado.Substring(indexStartRecord);

                        var records = resultado.Substring(indexStartRecord).Split('\n');
                        for (int i = 0; i < records.Length; i++)
                        {
                            index = "records[" + cont + "]";
                            // Lines are matched against the current record index only. cont
                            // advances when a record's ValidDateEnd line is reached, so each
                            // record's fields are expected to end with ValidDateEnd.
                            if (records[i].Contains(index))
                            {
                                SetUser(ref facialUser, records[i]);
                                index_cartao++;

                                // The ValidDateEnd line completes a record; only then are the
                                // fingerprint read and card search made for that user.
                                if (records[i].Contains("ValidDateEnd"))
                                {
                                    try
                                    {
                                        var biometria = GetBiometriaFromUser(facialUser.UserID);
                                        var teste = BuscarCartaoFromUser(facialUser.UserID);

                                        Dispositivo dispositivoCartao = new Dispositivo()
                                        {
                                            identificador = facialUser.CardName,
                                            dthora = DateTime.Now,
                                            dt_ini = DateTime.Now,
                                            usuario_insercao = GlobalVariables.PESSOA_LEITURA_EQUIPAMENTO,
                                            ativo = true,
                                            user_id = facialUser.UserID,
                                            serial = facialUser.UserID
                                        };

                                        // Cards found by the card search take priority; the CardNo
                                        // in the user record is used only when that search finds
                                        // nothing.
                                        if (teste != null && teste.Info != null && teste.Info.Any())
                                        {
                                            foreach (var item in teste.Info)
                                            {
                                                dispositivoCartao.fingerprint1 = null;
                                                dispositivoCartao.senha = null;
                                                dispositivoCartao.Foto = null;

                                                // The serial comes from each card's own CardNo.
                                                // Hex is converted to decimal, as in event
                                                // handling.
                                                if (long.TryParse(item.CardNo, System.Globalization.NumberStyles.HexNumber, null, out long cardNo))
                                                {
                                                    dispositivoCartao.serial = cardNo.ToString();
                                                }
                                                else
                                                {
                                                    dispositivoCartao.serial = item.CardNo;
                                                }

                                                // A card is sent as active only when its CardStatus
                                                // is 0. The hex CardNo becomes decimal, so
                                                // "00BC614E" is posted as "12345678".
                                                dispositivoCartao.ativo = item.CardStatus == 0;
                                                dispositivoCartao.tipo = (int)TiposCredenciais.TagCartao;
                                                SincronizacaoDados.postDispositivo(token, request, dispositivoCartao);

                                                countCartao++;
                                            }
                                        }
                                        else
                                        {
                                            if (!string.IsNullOrEmpty(facialUser.CardNo))
                                            {
                                                dispositivoCartao.fingerprint1 = null;
                                                dispositivoCartao.senha = null;
                                                dispositivoCartao.Foto = null;

                                                if (long.TryParse(facialUser.CardNo, System.Globalization.NumberStyles.HexNumber, null, out long cardNo))
                                                {
                                                    dispositivoCartao.serial = cardNo.ToString();
                                                }
                                                else
                                                {
                                                    dispositivoCartao.serial = facialUser.CardNo;
                                                }

                                                dispositivoCartao.ativo = facialUser.CardStatus == "0";
                                                dispositivoCartao.tipo = (int)TiposCredenciais.TagCartao;
                                                SincronizacaoDados.postDispositivo(token, request, dispositivoCartao);
                                                countCartao++;
                                            }
                                        }

                                        // One Dispositivo object is reused for every post. Its
                                        // serial is reset to the user id for fingerprint and
                                        // password entries, and the fields of other credential
                                        // kinds are cleared before each post.
                                        dispositivoCartao.serial = facialUser.UserID;
                                        
                                        if(biometria != null)
                                        {
                                            foreach (var item in biometria)
                                            {
                                                dispositivoCartao.card_number = null;
                                                dispositivoCartao.senha = null;
                                                dispositivoCartao.Foto = null;

                                                dispositivoCartao.fingerprint1 = item;
                                                dispositivoCartao.tipo = (int)TiposCredenciais.Fingerprint;
                                                SincronizacaoDados.postDispositivo(token, request, dispositivoCartao);
                                                countBio++;
                                            }
                                        }

                                        // A password is posted only when the record has a
                                        // non-blank one.
                                        if(!string.IsNullOrWhiteSpace(facialUser.Password))
                                        {
                                            dispositivoCartao.card_number = null;
                                            dispositivoCartao.fingerprint1 = null;
                                            dispositivoCartao.Foto = null;

                                            dispositivoCartao.senha = facialUser.Password;
                                            dispositivoCartao.tipo = (int)TiposCredenciais.Senha;
                                            SincronizacaoDados.postDispositivo(token, request, dispositivoCartao);
                                            countSenha++;
                                        }
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Add(ct3000, LogTipo.Critico, "Erro ao tratar leitura: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                    }

                                    // A fresh record and the next index are prepared even when
                                    // handling this user failed, so one bad user does not stop the
                                    // page.
                                    facialUser = new UserCt3000();
                                    index_cartao = 1;
                                    cont++;
                                }
                            }
                        }

                        LogManager.Add(GetIntelbrasCt3000(), LogTipo.Informativo, $"Enviados, cartão: {countCartao}, facial: {countFacial}, Biometria:{countBio}, Senha:{countSenha}");
                        // Pauses 200 ms between pages before moving to the next offset.
                        Thread.Sleep(200);
                        offSet++;
                    } while ((offSet * 5) < total);
                    LogManager.Add(GetIntelbrasCt3000(), LogTipo.Informativo, $"Finalizada leitura de dispositivos na controladora");
                }
                catch (Exception ex)
                {
                    LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Falha ao ler registros da ct3000: " + ex.Message, DateTime.Now);
                }
            });
        }
        /// <summary>
        /// Extrair mensagem biometria da string obtida via leitura de digital.
        /// </summary>
        /// <param name="message">String obtida da leitura do usuário no equipamento.</param>
        /// <returns>Retorna lista de strings que representa milharRegistros em hexadecimais.</returns>
        private List<string> ExtractBiometriesFromMessage(string message)
        {
            // Takes the text after the first "FingerprintData=" up to "FingerprintPacket.Count=",
            // or to the end when that key is missing, and splits it on line breaks.
            // "FingerprintData=AAA\r\nBBB\r\nFingerprintPacket.Count=2" yields "AAA" and "BBB"; a
            // message without "FingerprintData=" yields an empty list.
            string fingerPrintDataKey = "FingerprintData=";
            string fingerPrintPacketCountKey = "FingerprintPacket.Count=";

            List<string> biometrias = new List<string>();

            // Localiza a posição do "FingerprintData="
            int startPos = message.IndexOf(fingerPrintDataKey);

            if (startPos != -1)
            {
                startPos += fingerPrintDataKey.Length;
                int endPos = message.IndexOf(fingerPrintPacketCountKey, startPos);

                if (endPos == -1)
                {
                    endPos = message.Length;
                }

                string fingerPrintDataString = message.Substring(startPos, endPos - startPos).Trim();

                foreach (string bio in fingerPrintDataString.Split(new[] { '\n', '\r' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    biometrias.Add(bio.Trim());
                }
            }

            return biometrias;
        }
        /// <summary>
        /// Extrair usuário a patir de uma string com as propriedades recebidas de um usuário.
        /// </summary>
        /// <param name="facialUser">Usuário facial.</param>
        /// <param name="linha">Linha que representa uma propriedade recebida de um usuário.</param>
        private UserCt3000 SetUser(ref UserCt3000 facialUser, string linha)
        {
            // Splits only on the first '=', so a value containing '=' stays whole; a line without
            // '=' leaves the user unchanged.
            string[] parteIndicador = linha.Split(new[] { '=' }, 2);

            if (parteIndicador.Length < 2)
                return facialUser;

            string indicador = parteIndicador[0].Trim();
            string conteudo = parteIndicador[1].Trim();

            // List keys are handled before the switch. An index at or past the list's length
            // appends the value; otherwise the item at that index is replaced. int.Parse throws on
            // a non-numeric value.
            if (indicador.Contains("Doors"))
            {
                int index = int.Parse(indicador.Substring(indicador.IndexOf('[') + 1, 1));
                if (facialUser.Doors.Count <= index)
                {
                    facialUser.Doors.Add(int.Parse(conteudo));
                }
                else
                {
                    facialUser.Doors[index] = int.Parse(conteudo);
                }
            }
            else if (indicador.Contains("TimeSections"))
            {
                int index = int.Parse(indicador.Substring(indicador.IndexOf('[') + 1, 1));
                if (facialUser.TimeSections.Count <= index)
                {
                    facialUser.TimeSections.Add(int.Parse(conteudo));
                }
                else
                {
                    facialUser.TimeSections[index] = int.Parse(conteudo);
                }
            }
            else
            {
                // Keys are matched by substring in case order, and the first case whose name
                // occurs in the key wins, so "records[0].CardNo" sets CardNo. Unknown keys are
                // ignored. The same object is changed through ref and also returned.
                switch (indicador)
                {
                    case string a when a.Contains("CardName"): facialUser.CardName = conteudo; break;
                    case string a when a.Contains("CardNo"): facialUser.CardNo = conteudo; break;
                    case string a when a.Contains("CardStatus"): facialUser.CardStatus = conteudo; break;
                    case string a when a.Contains("CardType"): facialUser.CardType = conteudo; break;
                    case string a when a.Contains("CitizenIDNo"): facialUser.CitizenIDNo = conteudo; break;
                    case string a when a.Contains("DynamicCheckCode"): facialUser.DynamicCheckCode = conteudo; break;
                    case string a when a.Contains("FirstEnter"): facialUser.FirstEnter = conteudo; break;
                    case string a when a.Contains("Handicap"): facialUser.Handicap = conteudo; break;
                    case string a when a.Contains("IsValid"): facialUser.IsValid = conteudo; break;
                    case string a when a.Contains("Password"): facialUser.Password = conteudo; break;
                    case string a when a.Contains("RecNo"): facialUser.RecNo = conteudo; break;
                    case string a when a.Contains("RepeatEnterRouteTimeout"): facialUser.RepeatEnterRouteTimeout = conteudo; break;
                    case string a when a.Contains("UseTime"): facialUser.UseTime = conteudo; break;
                    case string a when a.Contains("UserID"): facialUser.UserID = conteudo; break;
                    case string a when a.Contains("UserType"): facialUser.UserType = conteudo; break;
                    case string a when a.Contains("VTOPosition"): facialUser.VTOPosition = conteudo; break;
                    case string a when a.Contains("ValidDateStart"): facialUser.ValidDateStart = conteudo; break;
                    case string a when a.Contains("ValidDateEnd"): facialUser.ValidDateEnd = conteudo; break;
                    default: break;
                }
            }
            return facialUser;
        }
        /// <summary>
        /// Enviar requisição para API do dispositivo.
        /// </summary>
        /// <param name="action">O parâmetro da URL que identifica a ação a ser executada pelo dispositivo.</param>
        /// <param name="method">Método do protocolo http.</param>
        /// <param name="data">Corpo da requisição para methodos "POST|PUT".</param>
        private string EnviarComando(string action, string method, string data = "")
        {
            // Every action goes under /cgi-bin/. The first request carries no credentials. A reply
            // containing "401 Unauthorized" is answered with a header built from that reply's
            // challenge, and a second 401 gets one more try, whose reply is returned whatever it
            // says, so there are at most three requests.
            action = $"/cgi-bin/{action}";

            // Blocks on the async send with .Result, so a failure surfaces as an
            // AggregateException wrapping the exception from SendRawHttpRequest. int.Parse of the
            // port throws on non-numeric text.
            string response1 = SendRawHttpRequest(ct3000.Ip, int.Parse(ct3000.Porta), method, action, data, null).Result;
            if (response1.Contains("401 Unauthorized"))
            {
                string header = new HttpDigestAuth().getDigestHeader(method, response1, action, ct3000.Login, ct3000.Password);
                string response2 = SendRawHttpRequest(ct3000.Ip, int.Parse(ct3000.Porta), method, action, data, header).Result;

                if (response2.Contains("401 Unauthorized"))
                {
                    header = new HttpDigestAuth().getDigestHeader(method, response2, action, ct3000.Login, ct3000.Password);
                    return SendRawHttpRequest(ct3000.Ip, int.Parse(ct3000.Porta), method, action, data, header).Result;
                }
                else
                    return response2;
            }
            else
                return response1;
        }
        /// <summary>
        /// Enviar requisição via tcpclient.
        /// </summary>
        /// <param name="host">Dominio para conexão.</param>
        /// <param name="port">Porta para enviar requisição.</param>
        /// <param name="method">Método do protocolo http.</param>
        /// <param name="uri">Propriedades para enviar via url.</param>
        /// <param name="body">Conteúdo da requisição para methodos "POST|PUT".</param>
        public async Task<string> SendRawHttpRequest(string host, int port, string method, string uri, string body, string authorizationHeader)
        {
            // Writes a raw HTTP/1.1 request on a new TCP connection and returns the whole reply as
            // UTF-8 text, status line and headers included. Callers search that text for strings
            // such as "401 Unauthorized" and "OK".
            using (var client = new TcpClient())
            {
                client.SendTimeout = 5000;
                client.ReceiveTimeout = 5000;

                try
                {
                    client.Connect(host, port);
                }
                catch (SocketException ex)
                {
                    // A connection failure is rethrown as a plain Exception that keeps only the
                    // original message.
                    throw new Exception("Erro ao conectar ao servidor: " + ex.Message);
                }

                using (var stream = client.GetStream())
                {
                    StringBuilder requestBuilder = new StringBuilder();
                    // Content-Length counts the body in UTF-8 bytes, so "é" counts as 2.
                    // "Connection: close" lets the reply be read until the device closes the
                    // socket.
                    requestBuilder.AppendLine($"{method} {uri} HTTP/1.1");
                    requestBuilder.AppendLine($"Host: {host}");
                    requestBuilder.AppendLine("Content-Type: application/json");
                    requestBuilder.AppendLine("User-Agent: CustomClient/1.0");
                    requestBuilder.AppendLine($"Content-Length: {Encoding.UTF8.GetBytes(body).Length}");
                    requestBuilder.AppendLine("Connection: close");

                    // Accepts either a full "Authorization: ..." line or only its value, and adds
                    // the header name when it is missing.
                    if (!string.IsNullOrEmpty(authorizationHeader))
                    {
                        if (authorizationHeader.StartsWith("Authorization:", StringComparison.OrdinalIgnoreCase))
                        {
                            requestBuilder.AppendLine(authorizationHeader);
                        }
                        else
                        {
                            requestBuilder.AppendLine("Authorization: " + authorizationHeader);
                        }
                    }

                    requestBuilder.AppendLine();
                    requestBuilder.AppendLine(body);

                    // The request is encoded as UTF-8, matching the Content-Length above, which is
                    // counted in UTF-8 bytes.
                    byte[] request = Encoding.UTF8.GetBytes(requestBuilder.ToString());

                    try
                    {
                        stream.Write(request, 0, request.Length);
                    }
                    catch (System.IO.IOException ex)
                    {
                        throw new Exception("Erro ao enviar dados: " + ex.Message);
                    }

                    byte[] buffer = new byte[4096];
                    int bytesRead;
                    MemoryStream resposta = new MemoryStream();

                    try
                    {
                        // Reads in chunks of up to 4096 bytes until the device closes the
                        // connection, as requested by "Connection: close".
                        while ((bytesRead = await stream.ReadAsync(buffer, 0, buffer.Length)) > 0)
                        {
                            resposta.Write(buffer, 0, bytesRead);
                        }
                    }
                    catch (System.IO.IOException ex)
                    {
                        throw new Exception("Erro ao ler resposta: " + ex.Message);
                    }

                    // The bytes are decoded only after the read loop ends, so a UTF-8 character
                    // split across two reads is decoded intact.
                    return Encoding.UTF8.GetString(resposta.ToArray());
                }
            }
        }
        /// <summary>
        /// Builds an absolute http URL under /cgi-bin/ from the device Ip alone, without the
        /// configured port.
        /// </summary>
        private string GetUri(string method)
        {
            Uri uri = new Uri("http://" + ct3000.Ip + "/cgi-bin/" + method);
            return uri.ToString();
        }

        /// <summary>
        /// User id of the latest remote fingerprint capture. Hub notifications use it, and the
        /// countdown compares it to tell whether a newer capture has begun.
        /// </summary>
        long userIDRemoteCaptureBio = 0;
        /// <summary>
        /// Iniciar leitura biométrica.
        /// </summary>
        /// <param name="codigoLeitura">Código do usuário que deseja cadastrar a biometria.</param>
        /// <param name="numeroLeitoraColeta">Número da leitora que deseja fazer a leitura.</param>
        public bool CapturarBiometriaRemota(long codigoLeitura, int numeroLeitoraColeta)
        {
            // Asks the given reader to capture for the given user, with a 5-second heartbeat and
            // the capture timeout; info.FingerPrintName={1} inserts the literal 1.
            string comandoColeta = $"accessControl.cgi?action=captureFingerprint&info.ReaderID={numeroLeitoraColeta}" +
                $"&info.FingerPrintName={1}&info.UserID={codigoLeitura}&heartbeat=5&timeout={tempoTimeOutColetaBio}";
            // Recorded before the request, so events that arrive during the capture are reported
            // for this user.
            userIDRemoteCaptureBio = codigoLeitura;
            var resultado = EnviarComando(comandoColeta, "GET");
            if (resultado.ToUpper().Contains("RECNO") || resultado.ToUpper().Contains("OK"))
            {
                LogManager.Add(ct3000, LogTipo.Informativo, $"Iniciado leitura de biometria");
                // The countdown starts only when the device accepted the capture.
                AcionarContagemColetaDigital();
                return true;
            }
            else
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível iniciar leitura biometrica: Retorno código " + resultado);
                return false;
            }
        }
        public void AcionarContagemColetaDigital()
        {
            // Clears the success flag before the wait, so a success from an earlier capture cannot
            // hide a failure.
            statusUltimaColetaDigital = false;
            Task.Run(() =>
            {
                // The loop decrements before each one-second sleep and repeats while the count is
                // 0 or more, so 15 gives 16 sleeps, about 16 seconds. Failure is then reported
                // only if no success arrived and no newer capture replaced this user.
                int tempoRestante = tempoTimeOutColetaBio;
                long userIdAtual = userIDRemoteCaptureBio;
                do
                {
                    tempoRestante--;
                    Thread.Sleep(1000);
                } while (tempoRestante >= 0);

                if (!statusUltimaColetaDigital && userIDRemoteCaptureBio == userIdAtual)
                    IntegradorHub.AtualizarStatusBiometriaCapturada(userIDRemoteCaptureBio, "Falha ao capturar digital, tente novamente!", !statusUltimaColetaDigital);
            }).DoNotAwait();
        }
        /// <summary>
        /// Configurar para enviar eventos para API.
        /// </summary>
        public void ConfigurarServicoEventos()
        {
            try
            {
                string caminho = "/IntelbrasService/CtBioTEvent";
                // Points the device's event upload over HTTP, not HTTPS, at the module's
                // ServidorIp and ServidorPorta with a fixed path, and enables picture upload. A
                // reply containing "OK" is the test Conectar and Reconectar use for being
                // connected.
                string commando = $"configManager.cgi?action=setConfig&Intelbras_ModeCfg.DeviceMode=1&PictureHttpUpload.Enable=true&PictureHttpUpload.UploadServerList[0].Address={GetIntelbrasCt3000().ServidorIp}&PictureHttpUpload.UploadServerList[0].Port={GetIntelbrasCt3000().ServidorPorta}&PictureHttpUpload.UploadServerList[0].Uploadpath={caminho}&HTTPUploadPic.Enable=true&PictureHttpUpload.UploadServerList[0].HttpsEnable=false";
                var resultado = EnviarComando(commando, "GET");
                if (resultado.ToUpper().Contains("OK"))
                {
                    LogManager.Add(ct3000, LogTipo.Informativo, "Sucesso ao configurar envio de eventos");
                    conectado = true;
                }
                else
                {
                    LogManager.Add(ct3000, LogTipo.Erro, "Não foi possível configurar envio de eventos" + resultado);
                    conectado = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(GetIntelbrasCt3000(), LogTipo.Critico, "Falha ao configurar envio de eventos: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                conectado = false;
            }
        }
        /// <summary>
        /// Método para ouvir respostas da controladora.
        /// </summary>
        public async void ListenEvents()
        {
            try
            {
                string action = "";
                // The first connection sends the attach request without credentials and reads one
                // buffer of at most 4096 bytes, whose text goes to the header builder; that
                // connection is then closed.
                using (var tcpClient = new TcpClient(ct3000.Ip, int.Parse(ct3000.Porta)))
                {
                    tcpClient.ReceiveTimeout = 60000;
                    var stream = tcpClient.GetStream();
                    StringBuilder request = new StringBuilder();
                    request.AppendLine("GET /cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=5 HTTP/1.1");
                    request.AppendLine($"Host: {ct3000.Ip}:{ct3000.Porta}");
                    request.AppendLine("Connection: Keep-Alive");
                    request.AppendLine();

                    byte[] requestBytes = Encoding.ASCII.GetBytes(request.ToString());
                    stream.Write(requestBytes, 0, requestBytes.Length);
                    byte[] buffer = new byte[4096];
                    int bytesRead = stream.Read(buffer, 0, buffer.Length);
                    var response = Encoding.ASCII.GetString(buffer, 0, bytesRead);

                    action = new HttpDigestAuth().getDigestHeader(
                    "GET",
                    response,
                    "/cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=5",
                                        ct3000.Login,
                    ct3000.Password);
                }

                // A second connection repeats the request with that header and stays open in the
                // tcp field. The first read starts with BeginRead, and the buffer is passed to the
                // callback as its state.
                tcp = new TcpClient(ct3000.Ip, int.Parse(ct3000.Porta));

                tcp.ReceiveTimeout = 60000;
                using (MemoryStream ms = new MemoryStream())
                {
                    var stream = tcp.GetStream();
                    StringBuilder request = new StringBuilder();
                    request.AppendLine("GET /cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=5 HTTP/1.1");
                    request.AppendLine(action);
                    request.AppendLine($"Host: {ct3000.Ip}:{ct3000.Porta}");
                    request.AppendLine();
                    byte[] requestBytes = Encoding.ASCII.GetBytes(request.ToString());
                    stream.Write(requestBytes, 0, requestBytes.Length);
                    byte[] buffer = new byte[tcp.ReceiveBufferSize];
                    stream.BeginRead(buffer, 0, buffer.Length, new AsyncCallback(ReadCallback_TCP1Async), buffer);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ct3000, LogTipo.Critico, "Falha ao conectar a controladora: " + ex.Message + " ----- " + ex.StackTrace);
                // Any failure while attaching is logged, marks the module disconnected, and then
                // blocks in Reconectar.
                ModuloController.AddLogModuloStatus(ct3000, ModuloStatus.Desconectado, ex);
                Reconectar();
            }
        }
        private async void ReadCallback_TCP1Async(IAsyncResult result)
        {
            try
            {

                // Returns quietly when the event connection was cleared or closed before the first
                // read finished.
                if (tcp == null || !tcp.Connected)
                {
                    return;
                }

                NetworkStream networkStream = tcp.GetStream();

                if (networkStream != null && networkStream.CanRead)
                {
                    // The first chunk comes from the buffer passed as state; its bytes are copied
                    // out and decoded. Later reads reuse the same buffer with ReadAsync.
                    byte[] localBuffer = result.AsyncState as byte[];
                    int bytesRead = networkStream.EndRead(result);
                    byte[] localMessage = new byte[bytesRead];
                    for (int i = 0; i < bytesRead; i++)
                    {
                        localMessage[i] = localBuffer[i];
                    }
                    string message = Encoding.UTF8.GetString(localMessage);

                    if (!string.IsNullOrWhiteSpace(message))
                        ProcessarResposta(message);

                    // Each read is handed to ProcessarResposta on its own, and no text is carried
                    // over between reads. A read error is logged and starts a reconnect.
                    while (tcp.Connected)
                    {
                        try
                        {
                            int bytesRead2 = await networkStream.ReadAsync(localBuffer, 0, localBuffer.Length);
                            // A read of zero bytes means the peer closed the connection, so the
                            // loop ends there.
                            if (bytesRead2 > 0)
                            {
                                string message2 = Encoding.UTF8.GetString(localBuffer, 0, bytesRead2);

                                if (!string.IsNullOrWhiteSpace(message2))
                                    ProcessarResposta(message2);
                            }
                            else
                                break;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(ct3000, LogTipo.Critico, "Erro durante leitura assíncrona: " + ex.Message);
                            Reconectar();
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ct3000, LogTipo.Critico, "Erro inesperado: " + ex.Message);
                Reconectar();
            }
        }
        public void ProcessarResposta(string resposta)
        {
            if (!string.IsNullOrWhiteSpace(resposta))
            {
                // Any chunk containing "OK" marks the unit as connected. KeepAlive is started only
                // when the unit was not connected and no reconnect is under way, so no second
                // keep-alive loop runs alongside one already running.
                if (resposta.Contains("OK"))
                {
                    ModuloController.AddLogModuloStatus(GetIntelbrasCt3000(), ModuloStatus.Conectado);
                    bool iniciarKeepAlive = !conectado && !reconectando;
                    conectado = true;
                    if (iniciarKeepAlive)
                        KeepAlive();
                }

                // With online validation off, the pushed text is logged and parsed here; with it
                // on, only the "OK" check above applies.
                if (!ct3000.ValidacaoOnline)
                {
                    // Splits the text on the "--myboundary" multipart marker. When several parts
                    // match, the name and JSON of the last matching part are the ones used.
                    string[] partes = resposta.Split(new string[] { "--myboundary" }, StringSplitOptions.RemoveEmptyEntries);
                    LogManager.Add(ct3000, LogTipo.Informativo, "Recebido resposta da ct3000: " + resposta);

                    string name = "";
                    string json = "";
                    foreach (string parte in partes)
                    {
                        if (parte.Contains("Content-Disposition"))
                        {
                            // Extrair o name
                            int nameStart = parte.IndexOf("name=\"") + 6;
                            int nameEnd = parte.IndexOf("\"", nameStart);
                            name = parte.Substring(nameStart, nameEnd - nameStart);
                            Console.WriteLine("Name: " + name);

                            // The JSON is the text between the first "{" and the last "}" of the
                            // part.
                            int jsonStart = parte.IndexOf("{");
                            int jsonEnd = parte.LastIndexOf("}");
                            if (jsonStart >= 0 && jsonEnd >= 0)
                            {
                                json = parte.Substring(jsonStart, jsonEnd - jsonStart + 1);
                            }
                        }
                        else if (parte.Contains("AccessControl"))
                        {
                            // A part without a Content-Disposition header that mentions
                            // AccessControl is treated as an access-control part.
                            name = "AccessControl";
                            int jsonStart = parte.IndexOf("{");
                            int jsonEnd = parte.LastIndexOf("}");
                            if (jsonStart >= 0 && jsonEnd >= 0)
                            {
                                json = parte.Substring(jsonStart, jsonEnd - jsonStart + 1);
                            }
                        }
                    }

                    if (!string.IsNullOrWhiteSpace(json))
                    {
                        if (name == "AccessControl")
                        {
                            var JSONString = JsonConvert.DeserializeObject<ResponseEvent>(json);
                            // Every event in a batch is handled in turn.
                            foreach (var evento in JSONString.Events)
                            // check for initial call
                            if (JSONString != null && evento.Data.UserID != "FFFFFF")
                            {

                                LogManager.Add(ct3000, LogTipo.Informativo, $"Recebido evento de controle de acesso na leitora {evento.Data.ReaderID} e saída {evento.Data.Door}, mensagem: " + json);

                                // The card number is sent in decimal, so CardNo "00BC614E" becomes
                                // "12345678". When CardNo is empty, the user id is used as the
                                // serial. A non-hex CardNo makes long.Parse throw out of this
                                // method.
                                string cardNo = "";
                                if (!string.IsNullOrWhiteSpace(evento.Data.CardNo))
                                {
                                    cardNo = long.Parse(evento.Data.CardNo, System.Globalization.NumberStyles.HexNumber).ToString();
                                    LogManager.Add(ct3000, LogTipo.Informativo, $"Conversao de cartao: {evento.Data.CardNo} > {cardNo}");
                                }
                                else
                                {
                                    cardNo = evento.Data.UserID;
                                }

                                // Event time is parsed from the Time text with the current
                                // culture. Device doors are numbered from 0, so door 0 is stored
                                // as output 1.
                                var dataHora = DateTime.Parse(evento.Time);
                                var tipoEvento = evento.Data.Status;

                                // The credential type from GetTipoDeCredencialNoEvento decides
                                // whether ValidarEvento de-duplicates the event. Only new events
                                // are stored and announced to the hub.
                                if (ValidarEvento(tipoEvento.ToString(), GetTipoDeCredencialNoEvento(evento.Data.Method),
                                    cardNo, evento.Data.Door + 1, dataHora))
                                {
                                    EventoController.Add(null, evento.Data.Status, GetTipoDeCredencialNoEvento(evento.Data.Method), cardNo, ct3000.ModuloId, 1, "ctw", evento.Data.Door + 1, dataHora, true, ct3000);

                                    IntegradorHub.AtualizarEventos();
                                }
                            }
                        }
                        else if (name == "info")
                        {
                            var JSONString = JsonConvert.DeserializeObject<ResponseEvent>(json);
                            // Only the last event of an info batch is handled; an empty Events
                            // list gives null, and reading Code then throws.
                            var evento = JSONString.Events.LastOrDefault();

                            // Capture progress events report the device's CaptureTimes against
                            // three captures.
                            if (evento.Code == "FingerprintState")
                            {
                                string mensagem = $"Posicione a digital no leitor ({evento.Data.CaptureTimes} de 3)";
                                IntegradorHub.AtualizarStatusBiometriaCapturada(userIDRemoteCaptureBio, mensagem, false);
                            }
                            else if (evento.Code == "_FingerPrintCollect_")
                            {
                                int quantidadeCaptura = evento.Data.CaptureTimes;
                                // The message shows the capture count reported by the device.
                                string mensagem = $"Posicione a digital no leitor ({quantidadeCaptura} de 3)";
                                IntegradorHub.AtualizarStatusBiometriaCapturada(userIDRemoteCaptureBio, mensagem, false);
                            }
                            else if (evento.Code == "Fingerprint")
                            {
                                var facialEvent = evento.Data;

                                // A successful capture sets the flag the countdown checks, then
                                // sends the template with every backslash removed. A failed
                                // capture logs the JSON and reports the failure at once.
                                if (facialEvent.CollectResult)
                                {
                                    statusUltimaColetaDigital = true;
                                    IntegradorHub.AtualizarStatusBiometriaCapturada(userIDRemoteCaptureBio, "Digital coletada com sucesso!", false);
                                    IntegradorHub.BiometriaCapturada(userIDRemoteCaptureBio, facialEvent.FingerprintData.Replace("\\", ""));
                                }
                                else
                                {
                                    LogManager.Add(ct3000, LogTipo.Erro, $"Não foi possivel obter template digital do terminal intelbras: {json}", DateTime.Now);
                                    IntegradorHub.AtualizarStatusBiometriaCapturada(userIDRemoteCaptureBio, "Falha ao coletar a digital, tente novamente.", false);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Ativar sensores de porta do equipamento
        /// </summary>
        public void AtivarSensoresDePorta()
        {
            try
            {
                // Sends DoorNotClosedAlarmEnable=false for AccessControl entries 0 to 3 in a
                // single setConfig request.
                string commando = $"configManager.cgi?action=setConfig&AccessControl[0].DoorNotClosedAlarmEnable=false&AccessControl[1].DoorNotClosedAlarmEnable=false&AccessControl[2].DoorNotClosedAlarmEnable=false&AccessControl[3].DoorNotClosedAlarmEnable=false";
                var resultado = EnviarComando(commando, "GET");
                if (resultado.ToUpper().Contains("OK"))
                {
                    LogManager.Add(ct3000, LogTipo.Aviso, "Sucesso ao configurar sensor de porta");
                }
                else
                {
                    // A reply without "OK" is thrown so that the catch below logs it; no exception
                    // leaves this method.
                    throw new ArgumentException("Erro ao configurar sensor de porta: " + resultado);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ct3000, LogTipo.Erro, "Erro ao ativar eventos com sensor de porta: " + ex.Message + "-------" + ex.StackTrace);
            }
        }
        /// <summary>
        /// Converter vinculo com método de entrada para tipo de credencial na base de dados.
        /// </summary>
        public int GetTipoDeCredencialNoEvento(int tipoPassagem)
        {
            // Maps the device's unlock method to the credential type stored with events. Methods 6
            // and 4 give 5 and 0, the types ValidarEvento de-duplicates. Unlisted values pass
            // through unchanged, so method 5 also yields 5 and method 7 yields 7.
            switch (tipoPassagem)
            {
                //cartao
                case 6:
                    return 5;
                //botao
                case 1:
                    return (int)TiposEvento.Botao;
                //codigo
                case 15:
                    return 11;
                //Digital
                case 0:
                    return 7;
                //senha
                case 14:
                    return 8;
                //facial
                case 4:
                    return 0;
                default: return tipoPassagem;
            }
        }
        /// <summary>
        /// Gerar uma string json suave a partir de outra string json sobrecarregada com informações de cabeçalho.
        /// </summary>
        /// <param name="text">Json sobrecarregado com informações de cabeçalho.</param>
        /// <returns>Retorna Json suave apenas com informações relevantes.</returns>
        public string ObterJson(string text)
        {
            // Cuts a reply down to the text from the first "{" to the last "}", dropping the HTTP
            // headers, so "HTTP/1.1 200 OK ... {"Total":1}" gives {"Total":1}. Returns null when
            // either brace is missing.
            int jsonStart = text.IndexOf("{");
            int jsonEnd = text.LastIndexOf("}");

            if (jsonStart >= 0 && jsonEnd >= 0)
            {
                return text.Substring(jsonStart, jsonEnd - jsonStart + 1);
            }

            return null;
        }

        public void Dispose()
        {
            // Disconnects only when connected; this changes only the state flags and the logged
            // status.
            if (conectado)
                Desconectar();
        }
    }
}
