/*
 * Drives one face-recognition access terminal over HTTP. Each public method builds an ISAPI JSON
 * or XML body and sends it through Enviar with the module's login. It turns the reply into a bool,
 * a list, a base64 string or a log entry, and failures are generally caught and logged against the
 * module. Paged searches go through Buscar, and user, card and event readings and command answers
 * are forwarded to the web service through SincronizacaoDados. Apart from the cached face-library
 * flag, the only mutable state is the monitoring cancellation source, which UserCheck sets and
 * Dispose cancels.
 */
using Integrador.Model;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Integrador.Controller.Hikvision
{
    /// <summary>
    /// Hikvision facial terminal (module type 110) over its ISAPI HTTP interface (digest login):
    /// users (UserInfo), cards (CardInfo), fingerprints (FingerPrint), faces (FDLib), access events
    /// (AcsEvent), the device clock and the host the terminal posts its events to.
    /// </summary>
    public class HikvisionFacialController : ImoduloController, IDisposable
    {
        /// <summary>
        /// Derives from the base RegisterResponse, so face registration reports success, an
        /// optional error code and a message in the same shape as that base type.
        /// </summary>
        public class RegisterResponse : Intelbras.RegisterResponse
        {
            public RegisterResponse(bool sucesso) : base(sucesso) { }
            public RegisterResponse(bool sucesso, int? errorCode, string errorMessage) : base(sucesso, errorCode, errorMessage) { }
        }

        /// <summary>
        /// Target for the items of a UserInfo search. The lowercase property names match the
        /// terminal's JSON keys.
        /// </summary>
        public class UserInfo
        {
            public string employeeNo { get; set; }
            public string name { get; set; }
            public string userType { get; set; }
            public string password { get; set; }
            public int numOfCard { get; set; }
            public int numOfFP { get; set; }
            public int numOfFace { get; set; }
        }

        /// <summary>
        /// Target for the items of a CardInfo search. EmployeeNo still binds to the JSON key
        /// employeeNo, because Newtonsoft matches property names without regard to case by default.
        /// </summary>
        public class CardInfo
        {
            public string EmployeeNo { get; set; }
            public string cardNo { get; set; }
            public string cardType { get; set; }
        }

        /// <summary>
        /// Page size requested from every paged search. The terminal may return fewer items per
        /// page than this.
        /// </summary>
        private const int PAGINA = 30;
        /// <summary>
        /// Connection settings (IP, port, login, password, event server) for the terminal. It is
        /// also the owner that every log entry of this controller is recorded against.
        /// </summary>
        private readonly HikvisionFacial facial;
        /// <summary>
        /// Set by UserCheck to the source returned by ModuloConexao.Monitorar, and cancelled in
        /// Dispose.
        /// </summary>
        private CancellationTokenSource tokenSource;

        public HikvisionFacialController(HikvisionFacial facial)
        {
            this.facial = facial;
        }

        public HikvisionFacial GetFacial()
        {
            return facial;
        }

        public IModulo GetIModulo()
        {
            return facial;
        }

        /// <summary>
        /// Every ISAPI call except the multipart face upload and the face image download passes
        /// through here. XML endpoints pass application/xml; all other calls keep the JSON default.
        /// </summary>
        private string Enviar(string metodo, string caminho, string corpo = null, string contentType = "application/json")
        {
            return ModuloConexao.Enviar(facial, facial.Login, facial.Password, metodo, caminho, corpo, contentType);
        }

        /// <summary>Sends a JSON command; true when the terminal answers statusCode 1 (OK).</summary>
        private bool EnviarOk(string metodo, string caminho, object corpo)
        {
            try
            {
                // A reply that is not JSON makes Parse throw and lands in the catch. A reply with
                // no statusCode gives null, which is not 1, so it counts as a failure and its
                // error fields are logged.
                var resposta = JObject.Parse(Enviar(metodo, caminho, JsonConvert.SerializeObject(corpo)));
                var ok = (int?)resposta["statusCode"] == 1;
                if (!ok) LogManager.Add(facial, LogTipo.ERRO, "Hikvision - " + caminho + ": " + resposta["subStatusCode"] + " " + resposta["errorMsg"]);
                return ok;
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - " + caminho + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>Reads a paged search (UserInfo, CardInfo, AcsEvent) until the terminal has no more.</summary>
        private List<T> Buscar<T>(string caminho, string condicao, string resposta, string lista, JObject filtro = null)
        {
            var resultado = new List<T>();
            // One search ID is kept for all pages, so the terminal treats the successive requests
            // as a single search.
            var searchId = Guid.NewGuid().ToString("N");
            for (int posicao = 0; ; )
            {
                // Example with 70 users: position 0 returns 30 items with MORE, position 30
                // returns 30 with MORE, and position 60 returns 10 with a status other than MORE.
                // The loop then stops with 70 items.
                var cond = new JObject { ["searchID"] = searchId, ["searchResultPosition"] = posicao, ["maxResults"] = PAGINA };
                // Merge adds the caller's filter fields, such as the event time range, to the
                // paging fields in the same condition object.
                if (filtro != null) cond.Merge(filtro);
                var pagina = JObject.Parse(Enviar("POST", caminho, new JObject { [condicao] = cond }.ToString()))[resposta];
                // If the reply has no result object or no list, this yields an empty page, and the
                // empty page ends the loop below.
                var itens = pagina?[lista]?.ToObject<List<T>>() ?? new List<T>();
                resultado.AddRange(itens);
                posicao += itens.Count;
                // The loop also stops on an empty page. Without that check, a terminal that kept
                // answering MORE with no items would keep the loop at the same position forever.
                if ((string)pagina?["responseStatusStrg"] != "MORE" || itens.Count == 0) break;
            }
            return resultado;
        }

        /// <summary>Checks the terminal every 60 seconds, logs its status and keeps its event host set.</summary>
        public void UserCheck()
        {
            // The second action re-points the event host only when a server IP is configured and
            // the terminal reports a different one. A failed read returns null, which never equals
            // the configured IP, so the host is rewritten in that case too.
            tokenSource = ModuloConexao.Monitorar(tokenSource, facial, 60000, () => Enviar("GET", "/ISAPI/System/deviceInfo"),
                () => { if (!string.IsNullOrWhiteSpace(facial.ServidorIp) && GetIpHostEvento() != facial.ServidorIp) SetUpHostEvento(); });
        }

        public List<UserInfo> LerUsuarios()
        {
            try
            {
                // Returns null on failure, unlike the card read below, so callers can tell an
                // unreachable terminal from one with no users.
                return Buscar<UserInfo>("/ISAPI/AccessControl/UserInfo/Search?format=json", "UserInfoSearchCond", "UserInfoSearch", "UserInfo");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao ler usuários: " + ex.Message);
                return null;
            }
        }

        public List<CardInfo> LerTodosCartaoes()
        {
            try
            {
                return Buscar<CardInfo>("/ISAPI/AccessControl/CardInfo/Search?format=json", "CardInfoSearchCond", "CardInfoSearch", "CardInfo");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao ler cartões: " + ex.Message);
                // An empty list on failure lets a full read still send the users, just without any
                // cards.
                return new List<CardInfo>();
            }
        }

        public bool SetUpUserInfoRecord(string userId, string nome, DateTime? inicio, DateTime? fim, string senha, int idLocal, int waitManager, int? grupoId, bool pre_cadastrado = false)
        {
            // The user is written with one door and plan template 1. With no start date, the
            // validity starts one day before now, so the user is valid at once.
            var usuario = new JObject
            {
                ["employeeNo"] = userId,
                ["name"] = nome ?? userId,
                // Grupo 1599 e pré-cadastrados ficam no terminal sem passar (como na Control iD); waitManager 999: visitante
                ["userType"] = pre_cadastrado || grupoId == 1599 ? "blackList" : waitManager == 999 ? "visitor" : "normal",
                ["Valid"] = new JObject
                {
                    ["enable"] = true,
                    ["beginTime"] = (inicio ?? DateTime.Now.AddDays(-1)).ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["endTime"] = (fim ?? new DateTime(2037, 12, 31, 23, 59, 59)).ToString("yyyy-MM-ddTHH:mm:ss")
                },
                ["doorRight"] = "1",
                ["RightPlan"] = new JArray { new JObject { ["doorNo"] = 1, ["planTemplateNo"] = "1" } }
            };
            // The password key is added only when it is non-blank, so a blank value is never sent
            // as a password.
            if (!string.IsNullOrWhiteSpace(senha)) usuario["password"] = senha;
            var ok = EnviarOk("PUT", "/ISAPI/AccessControl/UserInfo/SetUp?format=json", new JObject { ["UserInfo"] = usuario });
            if (!ok) LogManager.Add(facial, LogTipo.ERRO, "Hikvision - usuário " + userId + " não gravado | IDL: " + idLocal);
            return ok;
        }

        /// <summary>Sends the photo at imagemPath as the user's face (FDLib 1, multipart request).</summary>
        public RegisterResponse CadastrarRostoSetUp(string userId, string imagemPath)
        {
            try
            {
                // A random boundary string keeps the multipart separators from appearing inside
                // the JPEG bytes.
                var limite = "----" + Guid.NewGuid().ToString("N");
                // FPID ties the face record to the user's employee number in library 1.
                // ApagarRosto deletes faces by the same FPID in the same library.
                var registro = JsonConvert.SerializeObject(new { faceLibType = "blackFD", FDID = "1", FPID = userId });
                var uri = "http://" + facial.Ip + ":" + facial.Porta + "/ISAPI/Intelligent/FDLib/FDSetUp?format=json";
                var request = (HttpWebRequest)WebRequest.Create(uri);
                request.Method = "PUT";
                request.Timeout = 20000;
                request.Credentials = new CredentialCache { { new Uri(uri), "Digest", new NetworkCredential(facial.Login, facial.Password) } };
                request.ContentType = "multipart/form-data; boundary=" + limite;
                // The whole body is built in memory first, because ContentLength has to be set
                // before GetRequestStream is called.
                using (var corpo = new MemoryStream())
                {
                    void Escrever(string t) { var b = Encoding.UTF8.GetBytes(t); corpo.Write(b, 0, b.Length); }
                    Escrever($"--{limite}\r\nContent-Disposition: form-data; name=\"FaceDataRecord\"\r\nContent-Type: application/json\r\n\r\n{registro}\r\n");
                    Escrever($"--{limite}\r\nContent-Disposition: form-data; name=\"img\"; filename=\"face.jpg\"\r\nContent-Type: image/jpeg\r\n\r\n");
                    var imagem = File.ReadAllBytes(imagemPath);
                    corpo.Write(imagem, 0, imagem.Length);
                    Escrever($"\r\n--{limite}--\r\n");
                    request.ContentLength = corpo.Length;
                    using (var s = request.GetRequestStream()) corpo.WriteTo(s);
                }
                // An HTTP error status makes GetResponse throw a WebException. Such rejections
                // therefore come back through the catch with the exception message, not with the
                // terminal's JSON error fields.
                using (var response = (HttpWebResponse)request.GetResponse())
                using (var reader = new StreamReader(response.GetResponseStream()))
                {
                    var resposta = JObject.Parse(reader.ReadToEnd());
                    // On failure, the error code is subStatusCode when it is numeric; otherwise it
                    // falls back to statusCode.
                    return (int?)resposta["statusCode"] == 1
                        ? new RegisterResponse(true)
                        : new RegisterResponse(false, (int?)resposta["subStatusCode"] is int c ? c : (int?)resposta["statusCode"], (string)resposta["errorMsg"]);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao cadastrar rosto: " + ex.Message);
                return new RegisterResponse(false, null, ex.Message);
            }
        }

        public bool CadastrarDigital(string userId, int fingerId, string templateBase64)
        {
            // The fingerprint is enabled on reader 1 only. Template data is passed through as the
            // caller's base64 string.
            return EnviarOk("POST", "/ISAPI/AccessControl/FingerPrint/SetUp?format=json", new JObject
            {
                ["FingerPrintCfg"] = new JObject
                {
                    ["employeeNo"] = userId,
                    ["enableCardReader"] = new JArray { 1 },
                    ["fingerPrintID"] = fingerId,
                    ["fingerType"] = "normalFP",
                    ["fingerData"] = templateBase64
                }
            });
        }

        public bool CadastrarCartao(string userId, string serial, bool proximidade)
        {
            return EnviarOk("POST", "/ISAPI/AccessControl/CardInfo/Record?format=json", new JObject
            {
                ["CardInfo"] = new JObject { ["employeeNo"] = userId, ["cardNo"] = serial, ["cardType"] = "normalCard" }
            });
        }

        public bool EditarCartao(string userId, string serialAntigo, string serialNovo, bool proximidade)
        {
            // When the serial changes, the old card is deleted first. If that deletion fails, the
            // method returns false before any Modify request is sent.
            if (serialAntigo != serialNovo && !DeletarCartao(serialAntigo)) return false;
            return EnviarOk("PUT", "/ISAPI/AccessControl/CardInfo/Modify?format=json", new JObject
            {
                ["CardInfo"] = new JObject { ["employeeNo"] = userId, ["cardNo"] = serialNovo, ["cardType"] = "normalCard" }
            });
        }

        public bool DeletarCartao(string serial)
        {
            // Cards are deleted by card number alone, so the employee number plays no part here.
            return EnviarOk("PUT", "/ISAPI/AccessControl/CardInfo/Delete?format=json", new JObject
            {
                ["CardInfoDelCond"] = new JObject { ["CardNoList"] = new JArray { new JObject { ["cardNo"] = serial } } }
            });
        }

        public bool ApagarRosto(string userId)
        {
            // Face library 1 of type blackFD is named in the query string. The body only lists the
            // FPIDs, which are employee numbers, to remove.
            return EnviarOk("PUT", "/ISAPI/Intelligent/FDLib/FDSearch/Delete?format=json&FDID=1&faceLibType=blackFD", new JObject
            {
                ["FPID"] = new JArray { new JObject { ["value"] = userId } }
            });
        }

        public bool DeletarBiometria(string userId)
        {
            // Deletes every fingerprint of the employee, regardless of the finger number.
            return EnviarOk("PUT", "/ISAPI/AccessControl/FingerPrint/Delete?format=json", new JObject
            {
                ["FingerPrintDelete"] = new JObject { ["mode"] = "byEmployeeNo", ["EmployeeNoDetail"] = new JObject { ["employeeNo"] = userId } }
            });
        }

        /// <summary>Removes users with everything they hold (cards, fingerprints, faces).</summary>
        public bool DeleteUsers(List<string> userIds)
        {
            // All IDs go in one request, so the result is a single true or false for the whole
            // list.
            return EnviarOk("PUT", "/ISAPI/AccessControl/UserInfo/Delete?format=json", new JObject
            {
                ["UserInfoDelCond"] = new JObject { ["EmployeeNoList"] = new JArray(userIds.Select(id => new JObject { ["employeeNo"] = id })) }
            });
        }

        public bool ApagarDispositivosEUsuario(string userId)
        {
            return DeleteUsers(new List<string> { userId });
        }

        /// <summary>
        /// Uses the UserInfoDetail endpoint in mode all, which clears every user from the terminal
        /// instead of a list.
        /// </summary>
        public bool DeleteUsers()
        {
            return EnviarOk("PUT", "/ISAPI/AccessControl/UserInfoDetail/Delete?format=json", new JObject
            {
                ["UserInfoDetail"] = new JObject { ["mode"] = "all" }
            });
        }

        public bool DefinirDataHora(DateTime dataHora)
        {
            try
            {
                // true only means the request did not throw. The reply body is not inspected. The
                // time is sent as local time with no UTC offset.
                Enviar("PUT", "/ISAPI/System/time", "<Time><timeMode>manual</timeMode><localTime>" + dataHora.ToString("yyyy-MM-ddTHH:mm:ss") + "</localTime></Time>", "application/xml");
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao definir data e hora: " + ex.Message);
                return false;
            }
        }

        /// <summary>Sends every user of the terminal, with its cards, to the web service, one reading each.</summary>
        public void LerDispositivosCompleto()
        {
            // A null result means the user read failed, and nothing is sent. An empty list still
            // leads to an empty send and a "0 usuários" log entry.
            var usuarios = LerUsuarios();
            if (usuarios == null) return;
            var cartoes = LerTodosCartaoes();
            // One reading is sent per user. It holds the user and the cards whose employee number
            // matches, compared without regard to case.
            ModuloConexao.EnviarLeituras(facial.Ip, usuarios.Select(usuario =>
                JsonConvert.SerializeObject(new { usuario, cartoes = cartoes.Where(c => string.Equals(c.EmployeeNo, usuario.employeeNo, StringComparison.OrdinalIgnoreCase)) })));
            LogManager.Add(facial, LogTipo.INFO, $"Hikvision - {usuarios.Count} usuários enviados");
        }

        /// <summary>Reads the access events between the two dates and sends them to the web service.</summary>
        public void LerEventos(DateTime inicio, DateTime fim)
        {
            try
            {
                // Only events of the given major and minor type within the local time range are
                // requested. Buscar adds the paging fields to this filter.
                var filtro = new JObject
                {
                    ["major"] = 5,
                    ["minor"] = 0,
                    ["startTime"] = inicio.ToString("yyyy-MM-ddTHH:mm:ss"),
                    ["endTime"] = fim.ToString("yyyy-MM-ddTHH:mm:ss")
                };
                var eventos = Buscar<JObject>("/ISAPI/AccessControl/AcsEvent?format=json", "AcsEventCond", "AcsEvent", "InfoList", filtro);
                // One request object is built and reused for every event post, while a token is
                // fetched again for each post.
                var request = ModuloConexao.NovaRequest(facial.Ip);
                foreach (var evento in eventos)
                {
                    // The event's serial is its employee number, or its card number when no
                    // employee number was recorded. An exception here stops the remaining posts
                    // and skips the count log.
                    SincronizacaoDados.postEventoLeitura(SincronizacaoDados.getToken(), request,
                        new EventoLeitura { evento = evento.ToString(Formatting.None), serial = (string)evento["employeeNoString"] ?? (string)evento["cardNo"] });
                }
                LogManager.Add(facial, LogTipo.INFO, $"Hikvision - {eventos.Count} eventos enviados");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao ler eventos: " + ex.Message);
            }
        }

        private int Contar(string caminho, string objeto, string campo)
        {
            try
            {
                // A missing object or field gives 0, and so does any failure. A terminal without
                // fingerprint or face support therefore counts as 0.
                return (int?)JObject.Parse(Enviar("GET", caminho))[objeto]?[campo] ?? 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>Answers the command with the terminal's counts: "0-users|3-cards|5-fingerprints|11-faces".</summary>
        public void GetRecordCount(ComandoModulo comando)
        {
            // The four counts are read one after another. Each Contar call swallows its own error,
            // so one failing count does not block the others.
            var usuarios = Contar("/ISAPI/AccessControl/UserInfo/Count?format=json", "UserInfoCount", "userNumber");
            var cartoes = Contar("/ISAPI/AccessControl/CardInfo/Count?format=json", "CardInfoCount", "cardNumber");
            var digitais = Contar("/ISAPI/AccessControl/FingerPrint/Count?format=json", "FingerPrintCount", "fingerPrintNumber");
            var faces = Contar("/ISAPI/Intelligent/FDLib/Count?format=json", "FDRecordDataInfo", "recordDataNumber");
            try
            {
                comando.status = 2;
                // Example: 12 users, 8 cards, no fingerprints and 12 faces give
                // "0-12|3-8|5-0|11-12".
                comando.resultado = $"0-{usuarios}|3-{cartoes}|5-{digitais}|11-{faces}";
                comando.dt_fim = DateTime.Now;
                SincronizacaoDados.postComandoModulo(SincronizacaoDados.getToken(), ModuloConexao.NovaRequest(facial.Ip), comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao enviar contagem: " + ex.Message);
            }
        }

        /// <summary>Has the terminal capture a face and returns it as base64 (null when it fails).</summary>
        public string ObterFacePeloTerminal()
        {
            try
            {
                var resposta = Enviar("POST", "/ISAPI/AccessControl/CaptureFaceData", "<CaptureFaceDataCond><captureInfrared>false</captureInfrared><dataType>binary</dataType></CaptureFaceDataCond>", "application/xml");
                // The XML reply is scanned as plain text, not parsed. The image itself is fetched
                // afterwards from the URL the terminal returns.
                var inicio = resposta.IndexOf("<faceDataUrl>", StringComparison.Ordinal);
                if (inicio >= 0)
                {
                    // Skips the 13 characters of the opening tag and takes everything up to the
                    // closing tag.
                    var url = resposta.Substring(inicio + 13, resposta.IndexOf("</faceDataUrl>", StringComparison.Ordinal) - inicio - 13);
                    using (var client = new WebClient { Credentials = new NetworkCredential(facial.Login, facial.Password) })
                    {
                        // The image is downloaded with the same login and returned as base64, so
                        // CadatrarRostoEquipamento can decode it again.
                        return Convert.ToBase64String(client.DownloadData(url));
                    }
                }
                LogManager.Add(facial, LogTipo.ALERTA, "Hikvision - o terminal não capturou uma face");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao capturar face: " + ex.Message);
            }
            return null;
        }

        public string GetIpHostEvento()
        {
            try
            {
                var resposta = Enviar("GET", "/ISAPI/Event/notification/httpHosts");
                // Only the first ipAddress element of the host list is read. The 11 skipped
                // characters are the opening tag.
                var inicio = resposta.IndexOf("<ipAddress>", StringComparison.Ordinal);
                return inicio < 0 ? null : resposta.Substring(inicio + 11, resposta.IndexOf("</ipAddress>", StringComparison.Ordinal) - inicio - 11);
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao ler host de eventos: " + ex.Message);
                return null;
            }
        }

        /// <summary>Points the terminal's event notifications at the service's HikvisionService (ServidorIp:ServidorPorta).</summary>
        public void SetUpHostEvento()
        {
            try
            {
                // Caminhos do HikvisionService do serviço: placas das câmeras LPR e eventos dos terminais
                var lpr = facial.ModeloId == (int)HikvisionModelo.LPR;
                // Host entry id 1 is overwritten each time. LPR cameras post XML plates to
                // EventLpr, and all other models post JSON events to AccessControllerEvent,
                // without HTTP authentication.
                Enviar("PUT", "/ISAPI/Event/notification/httpHosts",
                    $"<HttpHostNotificationList><HttpHostNotification><id>1</id><url>/HikvisionService/{(lpr ? "EventLpr" : "AccessControllerEvent")}</url><protocolType>HTTP</protocolType>" +
                    $"<parameterFormatType>{(lpr ? "XML" : "JSON")}</parameterFormatType><addressingFormatType>ipaddress</addressingFormatType>" +
                    $"<ipAddress>{facial.ServidorIp}</ipAddress><portNo>{facial.ServidorPorta}</portNo><httpAuthenticationMethod>none</httpAuthenticationMethod>" +
                    "</HttpHostNotification></HttpHostNotificationList>", "application/xml");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao definir host de eventos: " + ex.Message);
            }
        }

        /// <summary>The fingerprint readers of the terminal (1..n); empty when it has none.</summary>
        public List<int> GetLeitoresDeDigital()
        {
            try
            {
                // The maximum reader number comes from the @max attribute of enableCardReader. For
                // example, a max of 2 gives [1, 2], and a missing value gives 0 and an empty list.
                var max = (int?)JObject.Parse(Enviar("GET", "/ISAPI/AccessControl/FingerPrintCfg/capabilities?format=json"))["FingerPrintCfg"]?["enableCardReader"]?["@max"] ?? 0;
                return Enumerable.Range(1, max).ToList();
            }
            catch (Exception)
            {
                return new List<int>();
            }
        }

        /// <summary>
        /// Three states: null means not asked yet, and true or false is the cached answer.
        /// </summary>
        private bool? suportaFacial;

        /// <summary>Whether the terminal has a face library (asked once).</summary>
        public bool suportaCadastroFacial
        {
            get
            {
                if (suportaFacial == null)
                {
                    // Any exception counts as no face library, including a network error. The
                    // false result then stays cached for the life of this controller.
                    try { Enviar("GET", "/ISAPI/Intelligent/FDLib/capabilities?format=json"); suportaFacial = true; }
                    catch (Exception) { suportaFacial = false; }
                }
                return suportaFacial.Value;
            }
        }

        public void GetFDLibInformation()
        {
            try
            {
                LogManager.Add(facial, LogTipo.INFO, "Hikvision - bibliotecas faciais: " + Enviar("GET", "/ISAPI/Intelligent/FDLib?format=json"));
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao ler bibliotecas faciais: " + ex.Message);
            }
        }

        public void LerDispositivos(int intervalo = 0)
        {
            // Blocks the calling thread for the given milliseconds before the full read. Zero or
            // negative values read at once.
            if (intervalo > 0) Thread.Sleep(intervalo);
            LerDispositivosCompleto();
        }

        /// <summary>Answers an online access check the terminal asked for.</summary>
        public bool RemoteCheckAuth(string identificador, int serial, bool liberado, DateTime dataSolicitacao)
        {
            // The terminal's serial number of the request is echoed back so the answer matches
            // that pending check. A null identifier is sent as an empty string.
            return EnviarOk("PUT", "/ISAPI/AccessControl/remoteCheck?format=json", new JObject
            {
                ["RemoteCheck"] = new JObject { ["serialNo"] = serial, ["checkResult"] = liberado ? "success" : "failed", ["info"] = identificador ?? "" }
            });
        }

        /// <summary>Has the terminal read a finger and returns its template as base64 (null when it fails).</summary>
        public string CapturarDigital(int fingerId)
        {
            try
            {
                var resposta = Enviar("POST", "/ISAPI/AccessControl/CaptureFingerPrint", "<CaptureFingerPrintCond><fingerNo>" + fingerId + "</fingerNo></CaptureFingerPrintCond>", "application/xml");
                var inicio = resposta.IndexOf("<fingerData>", StringComparison.Ordinal);
                // The template is cut out of the XML reply as text. The 12 skipped characters are
                // the opening fingerData tag.
                if (inicio >= 0) return resposta.Substring(inicio + 12, resposta.IndexOf("</fingerData>", StringComparison.Ordinal) - inicio - 12);
                LogManager.Add(facial, LogTipo.ALERTA, "Hikvision - o terminal não capturou a digital");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Hikvision - erro ao capturar digital: " + ex.Message);
            }
            return null;
        }

        /// <summary>The face the terminal captures, as an image (null when it fails).</summary>
        public System.Drawing.Image CadatrarRostoEquipamento()
        {
            var base64 = ObterFacePeloTerminal();
            if (base64 == null) return null;
            // The stream is closed at the end of this block, so the image returned is a clone that
            // no longer depends on it. GDI+ images loaded with FromStream need their stream to
            // stay open.
            using (var ms = new MemoryStream(Convert.FromBase64String(base64)))
            using (var original = System.Drawing.Image.FromStream(ms))
            {
                return (System.Drawing.Image)original.Clone();
            }
        }

        public void Dispose()
        {
            // Cancelling stops the monitoring loop started by UserCheck. Nothing happens if
            // UserCheck was never called.
            tokenSource?.Cancel();
        }
    }
}
