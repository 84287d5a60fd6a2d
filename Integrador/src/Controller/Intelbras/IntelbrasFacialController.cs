/*
 * Drives the facial terminal through single HTTP calls made by Enviar with the module's
 * credentials; no session is held, so Conectar and IsConnected only probe the clock endpoint.
 * Buscar runs the terminal's token searches page by page and stops the token at the end, and Total
 * uses startFind only for the count. Access records go through recordUpdater and recordFinder,
 * whose key=value text answers are parsed line by line. Faces, cards and fingerprints use JSON
 * multi-item calls. ObterEventos keeps ultimoEvento as the start of the next record window, and
 * Dispose cancels only the monitor started by SetUpConexao.
 */
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;

namespace Integrador.Controller.Intelbras
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;

    /// <summary>
    /// Intelbras facial terminal (module type 130) over its HTTP API (digest login): users, cards,
    /// faces and fingerprints are read through the AccessUser/AccessCard/AccessFace/AccessFingerprint
    /// services (search by startFind/doFind/stopFind, with the models in FacialDevice.cs and
    /// FacialUser.cs), the access records through recordFinder.
    /// </summary>
    public class IntelbrasFacialController : IDisposable
    {
        /// <summary>
        /// Number of records asked for in each doFind call. With Total 250, Buscar asks at offsets
        /// 0, 100 and 200.
        /// </summary>
        private const int PAGINA = 100;
        private readonly IntelbrasFacial facial;
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Start of the next record window. It begins one day before construction, so the first
        /// ObterEventos call covers that day.
        /// </summary>
        private DateTime ultimoEvento = DateTime.Now.AddDays(-1);

        public IntelbrasFacialController(IntelbrasFacial facial)
        {
            this.facial = facial;
        }

        public IntelbrasFacial GetFacial()
        {
            return facial;
        }

        private string Enviar(string metodo, string caminho, string corpo = null)
        {
            // Every request carries the module's own login and password and the JSON content type.
            return ModuloConexao.Enviar(facial, facial.Login, facial.Password, metodo, caminho, corpo, "application/json");
        }

        private bool EnviarOk(string caminho, string corpo = null)
        {
            try
            {
                // No body means GET and a body means POST. Success is an "OK" text answer or any
                // JSON object. Any exception is logged with the path and gives false.
                var resposta = Enviar(corpo == null ? "GET" : "POST", caminho, corpo);
                return resposta.Trim().StartsWith("OK") || resposta.Trim().StartsWith("{");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - " + caminho + ": " + ex.Message);
                return false;
            }
        }

        /// <summary>Reads every record of a service through a search token, PAGINA at a time.</summary>
        private List<T> Buscar<T>(string servico, JObject condicao = null)
        {
            // This call sits outside the try, so when it fails there is no token to stop and the
            // exception goes to the caller.
            var inicio = JsonConvert.DeserializeObject<ReturnStartFind>(Enviar("POST", "/cgi-bin/" + servico + ".cgi?action=startFind", new JObject { ["Condition"] = condicao ?? new JObject() }.ToString()));
            var lista = new List<T>();
            try
            {
                // Paging stops when Total is covered or the terminal returns an empty page,
                // whichever comes first.
                for (int offset = 0; offset < inicio.Total; offset += PAGINA)
                {
                    var pagina = JObject.Parse(Enviar("GET", $"/cgi-bin/{servico}.cgi?action=doFind&Token={inicio.Token}&Offset={offset}&Count={PAGINA}"));
                    var info = pagina["Info"]?.ToObject<List<T>>();
                    if (info == null || info.Count == 0) break;
                    lista.AddRange(info);
                }
            }
            finally
            {
                // stopFind runs even when a page fails, so the token is released. Its own failure
                // is ignored, and any page error still propagates.
                try { Enviar("GET", $"/cgi-bin/{servico}.cgi?action=stopFind&Token={inicio.Token}"); } catch { }
            }
            return lista;
        }

        private int Total(string servico)
        {
            try
            {
                // Counting needs no pages: the token is stopped right away and only Total is kept.
                // Any failure gives -1.
                var inicio = JsonConvert.DeserializeObject<ReturnStartFind>(Enviar("POST", "/cgi-bin/" + servico + ".cgi?action=startFind", "{\"Condition\":{}}"));
                try { Enviar("GET", $"/cgi-bin/{servico}.cgi?action=stopFind&Token={inicio.Token}"); } catch { }
                return inicio.Total;
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao contar " + servico + ": " + ex.Message);
                return -1;
            }
        }

        /// <summary>Checks the terminal every 60 seconds and logs its status.</summary>
        public void SetUpConexao()
        {
            // Monitorar receives the previous source and returns the one kept here, which Dispose
            // later cancels. The probe is the same clock read IsConnected uses.
            tokenSource = ModuloConexao.Monitorar(tokenSource, facial, 60000, () => Enviar("GET", "/cgi-bin/global.cgi?action=getCurrentTime"));
        }

        public bool SetDateTime(DateTime dataHora)
        {
            // Month and day are not zero-padded, so the 5th of March prints as "-3-5". Escaping
            // turns the space into %20 and the colons into %3A.
            return EnviarOk("/cgi-bin/global.cgi?action=setCurrentTime&time=" + Uri.EscapeDataString(dataHora.ToString("yyyy-M-d HH:mm:ss")));
        }

        public List<FacialUser> GetAllUsers()
        {
            try
            {
                // null on failure, so callers can tell a failed read apart from a terminal with no
                // users.
                return Buscar<FacialUser>("AccessUser");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao ler usuários: " + ex.Message);
                return null;
            }
        }

        public int GetTotalNumberUsers() { return Total("AccessUser"); }

        /// <summary>Answers the command with the terminal's counts: "0-users|3-cards|5-fingerprints|11-faces".</summary>
        public void GetTotalNumberUsers(MiveMex.WSAcesso.ComandoModulo comando)
        {
            try
            {
                // Status 2 is set even when a count failed, in which case that slot shows -1, as
                // in "3--1".
                comando.status = 2;
                // Runs four separate startFind/stopFind rounds, one per service.
                comando.resultado = $"0-{GetTotalNumberUsers()}|3-{GetTotalNumberCards()}|5-{GetTotalNumberFingerprints()}|11-{GetTotalNumberFaces()}";
                comando.dt_fim = DateTime.Now;
                // The result goes through WSAcessoV3 with the global token and the logged-in user,
                // not through SincronizacaoDados.
                new MiveMex.WSAcesso.WSAcessoV3().atualizaComandoModulo(new MiveMex.WSAcesso.Requisicao { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa }, comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao enviar contagem: " + ex.Message);
            }
        }
        public int GetTotalNumberCards() { return Total("AccessCard"); }
        public int GetTotalNumberFaces() { return Total("AccessFace"); }
        public int GetTotalNumberFingerprints() { return Total("AccessFingerprint"); }

        /// <summary>The user's face photo as base64, or "" when the user has none.</summary>
        public string GetUserFoto(string userId)
        {
            try
            {
                // Asks with a one-item UserIDList. An error, a missing key or an empty list all
                // give "".
                var faces = JObject.Parse(Enviar("GET", "/cgi-bin/AccessFace.cgi?action=list&UserIDList[0]=" + Uri.EscapeDataString(userId)))["FaceList"]?.ToObject<List<FaceList>>();
                return faces?.FirstOrDefault()?.PhotoData?.FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>The user's first fingerprint packet as base64, or "" when the user has none.</summary>
        public string GetUserBio(string userId)
        {
            try
            {
                // Errors give "" just like a user with no fingerprint, so callers cannot tell the
                // two apart.
                var bio = JsonConvert.DeserializeObject<Cadastrar_Template_bio>(Enviar("GET", "/cgi-bin/AccessFingerprint.cgi?action=list&UserID=" + Uri.EscapeDataString(userId)));
                return bio?.vecPackets?.FirstOrDefault() ?? "";
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>The cards of a user (a search on AccessCard with the user's id).</summary>
        public ReturnSearchCardFromToken BuscarCartaoFromUser(string userId)
        {
            try
            {
                // Same paged search as GetAllUsers, filtered by UserID. On failure it returns an
                // empty list rather than null, so LerDispositivosToWeb still sends the user.
                return new ReturnSearchCardFromToken { Info = Buscar<CardFromToken>("AccessCard", new JObject { ["UserID"] = userId }) };
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao ler cartões: " + ex.Message);
                return new ReturnSearchCardFromToken { Info = new List<CardFromToken>() };
            }
        }

        /// <summary>Removes the user's access record by the RecNo that CreateUser returned (as its callers keep it).</summary>
        public bool DeleteUser(string recNo) { return EnviarOk("/cgi-bin/recordUpdater.cgi?action=remove&name=AccessControlCard&recno=" + Uri.EscapeDataString(recNo)); }
        /// <summary>
        /// Each remove sends a one-item list at index 0 with the id escaped, and is true on "OK" or
        /// a JSON answer.
        /// </summary>
        public bool DeleteFacial(string userId) { return EnviarOk("/cgi-bin/AccessFace.cgi?action=removeMulti&UserIDList[0]=" + Uri.EscapeDataString(userId)); }
        public bool DeleteCartao(string serial) { return EnviarOk("/cgi-bin/AccessCard.cgi?action=removeMulti&CardNoList[0]=" + Uri.EscapeDataString(serial)); }
        public bool DeleteBiometria(string userId) { return EnviarOk("/cgi-bin/AccessFingerprint.cgi?action=removeMulti&UserIDList[0]=" + Uri.EscapeDataString(userId)); }
        /// <summary>
        /// removeAll clears all of AccessUser in one call.
        /// </summary>
        public bool DeleteAllUsers() { return EnviarOk("/cgi-bin/AccessUser.cgi?action=removeAll"); }

        /// <summary>Sends every user of the terminal, with its cards, to the web service, one reading each.</summary>
        public void LerDispositivosToWeb()
        {
            var usuarios = GetAllUsers();
            if (usuarios == null) return;
            // Each user costs one more card search, so N users mean N extra search rounds. Each
            // reading is sent as {usuario, cartoes}.
            ModuloConexao.EnviarLeituras(facial.Ip, usuarios.Select(usuario => JsonConvert.SerializeObject(new { usuario, cartoes = BuscarCartaoFromUser(usuario.UserID).Info })));
            LogManager.Add(facial, LogTipo.INFO, $"Intelbras facial - {usuarios.Count} usuários enviados");
        }

        /// <summary>Reads the access records since the last read and sends them to the web service.</summary>
        public void ObterEventos()
        {
            try
            {
                // ultimoEvento is local time, so it is converted to UTC before taking Unix
                // seconds, matching the UTC end.
                var desde = ((DateTimeOffset)ultimoEvento.ToUniversalTime()).ToUnixTimeSeconds();
                var ate = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                var resposta = Enviar("GET", $"/cgi-bin/recordFinder.cgi?action=find&name=AccessControlCardRec&StartTime={desde}&EndTime={ate}");
                // Example: "records[0].CardNo=1" and "records[0].UserID=2\r" group under
                // "records[0]" and become "CardNo=1&UserID=2"; Trim drops the "\r".
                var eventos = new List<string>();
                // one record per index: records[N].Field=value
                foreach (var grupo in resposta.Split('\n').Where(l => l.StartsWith("records[")).GroupBy(l => l.Substring(0, l.IndexOf(']') + 1)))
                    eventos.Add(string.Join("&", grupo.Select(l => l.Substring(l.IndexOf('.') + 1).Trim())));
                // Set after parsing but before posting. A failed request leaves the window
                // unchanged, so the next call repeats it, while a post that throws still moves the
                // window forward.
                ultimoEvento = DateTime.Now;
                // One request object is shared by all posts, and each post fetches a token from
                // getToken.
                var request = ModuloConexao.NovaRequest(facial.Ip);
                foreach (var evento in eventos)
                {
                    SincronizacaoDados.postEventoLeitura(SincronizacaoDados.getToken(), request,
                        new EventoLeitura { evento = evento, serial = facial.Ip });
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao obter eventos: " + ex.Message);
            }
        }

        public bool IsConnected()
        {
            try
            {
                // Any answer counts as connected; only an exception means not connected.
                Enviar("GET", "/cgi-bin/global.cgi?action=getCurrentTime");
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public void Conectar()
        {
            // No session is kept, so connecting only logs the probe's result as the module status.
            LogManager.AddLogModuloStatus(facial, IsConnected() ? ModuloStatus.CONECTADO : ModuloStatus.DESCONECTADO, null);
        }

        private static string Parametros(string userId, string nome, string cartao, string senha, DateTime? inicio, DateTime? fim, string tipo)
        {
            // Defaults: CardNo falls back to the user id, name and password to "", and type to
            // "0". The start defaults to one day ago and the end to the fixed date in the code.
            // Dates use "yyyyMMdd HHmmss", every value is escaped, and CardStatus is always 0.
            return "&CardNo=" + Uri.EscapeDataString(cartao ?? userId) + "&UserID=" + Uri.EscapeDataString(userId) + "&CardName=" + Uri.EscapeDataString(nome ?? "")
                + "&CardStatus=0&CardType=" + Uri.EscapeDataString(tipo ?? "0") + "&Password=" + Uri.EscapeDataString(senha ?? "")
                + "&ValidDateStart=" + Uri.EscapeDataString((inicio ?? DateTime.Now.AddDays(-1)).ToString("yyyyMMdd HHmmss"))
                + "&ValidDateEnd=" + Uri.EscapeDataString((fim ?? new DateTime(2037, 12, 31, 23, 59, 59)).ToString("yyyyMMdd HHmmss"));
        }

        /// <summary>Creates the user's record; returns its RecNo, or null when the terminal refuses it.
        /// An HTTP error (400 for a user already there) goes to the caller as a WebException.</summary>
        public int? CreateUser(string userId, string tipo, string nome, string cartao, ref WaitManager waitManager, string senha, DateTime? inicio, DateTime? fim)
        {
            try
            {
                // The insert is sent as a GET with all fields in the query.
                var resposta = Enviar("GET", "/cgi-bin/recordUpdater.cgi?action=insert&name=AccessControlCard" + Parametros(userId, nome, cartao, senha, inicio, fim, tipo));
                var linha = resposta.Split('\n').FirstOrDefault(l => l.StartsWith("RecNo="));
                // Example: "RecNo=15\r" gives 15. No RecNo line, or a non-numeric value, gives
                // null.
                return int.TryParse(linha?.Substring(6).Trim(), out int recNo) ? recNo : (int?)null;
            }
            catch (Exception ex) when (!(ex is WebException))
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao criar usuário: " + ex.Message);
                return null;
            }
        }

        public bool UpdateUser(int recNo, string userId, string tipo, string nome, string cartao, ref WaitManager waitManager, string senha, DateTime? inicio, DateTime? fim)
        {
            // Sends the same fields as CreateUser plus the RecNo, and is true on "OK" or a JSON
            // answer.
            return EnviarOk("/cgi-bin/recordUpdater.cgi?action=update&name=AccessControlCard&recno=" + recNo + Parametros(userId, nome, cartao, senha, inicio, fim, tipo));
        }

        /// <summary>Finds the access record of a user (condition on UserID) or of a card (condition on CardNo).</summary>
        private FacialUser BuscarRegistro(string campo, string valor)
        {
            // Only records[0] is read, so the first matching record is used.
            var resposta = Enviar("GET", "/cgi-bin/recordFinder.cgi?action=find&name=AccessControlCard&condition." + campo + "=" + Uri.EscapeDataString(valor));
            // Example: "records[0].UserID=12" becomes key "UserID" (after the 11-character prefix)
            // and value "12". A repeated field would make ToDictionary throw, which the callers
            // catch.
            var campos = resposta.Split('\n').Where(l => l.StartsWith("records[0].") && l.Contains("="))
                .ToDictionary(l => l.Substring(11, l.IndexOf('=') - 11), l => l.Substring(l.IndexOf('=') + 1).Trim());
            if (campos.Count == 0) return null;
            // Keys are mapped onto FacialUser by property name through JSON.
            return JObject.FromObject(campos).ToObject<FacialUser>();
        }

        public FacialUser GetUserInfo(string userId, bool comFoto)
        {
            try
            {
                var usuario = BuscarRegistro("UserID", userId);
                // The photo costs another request and is fetched only for a user that was found,
                // and only when asked for.
                if (usuario != null && comFoto) usuario.Picture = GetUserFoto(userId);
                return usuario;
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao ler usuário: " + ex.Message);
                return null;
            }
        }

        public string GetRecnoByCard(string cartao)
        {
            try
            {
                // Returns null both when no record has the card and on any error.
                return BuscarRegistro("CardNo", cartao)?.RecNo;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public RegisterResponse CadatrarFoto(string userId, string caminhoFoto, string nome, bool substituir)
        {
            try
            {
                // The file is read and encoded whole. A missing file falls into the catch and
                // becomes a failed response carrying its message.
                var corpo = JsonConvert.SerializeObject(new InsertMultiFace { FaceList = new List<FaceList> { new FaceList { UserID = userId, PhotoData = new List<string> { Convert.ToBase64String(File.ReadAllBytes(caminhoFoto)) } } } });
                var resposta = Enviar("POST", "/cgi-bin/AccessFace.cgi?action=" + (substituir ? "updateMulti" : "insertMulti"), corpo);
                // Unlike EnviarOk, a JSON answer does not count as success here; only "OK" does,
                // and anything else is returned as the error text.
                return resposta.Trim().StartsWith("OK") ? new RegisterResponse(true) : new RegisterResponse(false, null, resposta.Trim());
            }
            catch (Exception ex)
            {
                return new RegisterResponse(false, null, ex.Message);
            }
        }

        /// <summary>Sends the fingerprint templates stored for the credential (Dispositivo id_local) to the user.</summary>
        public bool CadastrarBiometria(string userId, int dispositivoIdLocal)
        {
            try
            {
                MiveMex.DB.Model.Dispositivo dispositivo;
                using (var db = new MiveMex.DB.IntegradorDbContext())
                {
                    dispositivo = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                }
                // Packets are kept in the order fingerprint1, fingerprint2 when stored. With none
                // stored, false is returned without any request.
                var pacotes = new[] { dispositivo?.fingerprint1, dispositivo?.fingerprint2 }.Where(f => f != null).ToList();
                if (pacotes.Count == 0) return false;
                // Length is the byte length of the first packet and Count is the number of
                // packets, so two stored packets give Count 2.
                var corpo = new Cadastrar_Template_bio
                {
                    vecPackets = pacotes.Select(Convert.ToBase64String).ToList(),
                    AccessFingerprints = new List<AccessFingerprint> { new AccessFingerprint { UserID = userId, FingerprintPacket = new FingerprintPacket { Length = pacotes[0].Length, Count = pacotes.Count, DuressIndex = 0 } } }
                };
                return EnviarOk("/cgi-bin/AccessFingerprint.cgi?action=insertMulti", JsonConvert.SerializeObject(corpo));
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro ao cadastrar biometria: " + ex.Message);
                return false;
            }
        }

        public bool CadastrarCartao(string serial, string userId, ref WaitManager waitManager)
        {
            return EnviarOk("/cgi-bin/AccessCard.cgi?action=insertMulti", JsonConvert.SerializeObject(new RequestAddCard { CardList = new List<CardList> { new CardList { UserID = userId, CardNo = serial, CardType = 0, CardStatus = 0 } } }));
        }

        /// <summary>Points the terminal's event upload at the service's IntelbrasService/IntelbrasBioTEvent (ServidorIp:ServidorPorta).</summary>
        public bool ConfigurarServicoEvento()
        {
            // Sent as a GET. The address is escaped but the port is inserted as is, and HTTPS
            // upload is turned off.
            return EnviarOk("/cgi-bin/configManager.cgi?action=setConfig&PictureHttpUpload.Enable=true&PictureHttpUpload.UploadServerList[0].Address="
                + Uri.EscapeDataString(facial.ServidorIp ?? "") + "&PictureHttpUpload.UploadServerList[0].Port=" + facial.ServidorPorta
                + "&PictureHttpUpload.UploadServerList[0].Uploadpath=/IntelbrasService/IntelbrasBioTEvent&PictureHttpUpload.UploadServerList[0].HttpsEnable=false");
        }

        /// <summary>Has the terminal capture a fingerprint and returns it as base64 (null when the capture fails).</summary>
        public string RemoteBioCapture(int idCaptura)
        {
            try
            {
                var inicio = new data_start_capture_bio_template { Type = "Fingerprint", info = new info { ReaderID = "1", UserID = idCaptura.ToString(), FingerPrintName = "finger" + idCaptura } };
                // The start answer is not checked; success is judged only by polling.
                Enviar("POST", "/cgi-bin/AccessFingerprint.cgi?action=startCapture", JsonConvert.SerializeObject(inicio));
                // Polls once a second, up to 30 times, so the call blocks for about 30 s when no
                // finger is read.
                for (int tentativa = 0; tentativa < 30; tentativa++)
                {
                    Thread.Sleep(1000);
                    var estado = JsonConvert.DeserializeObject<Integrador.Controller.data>(Enviar("GET", "/cgi-bin/AccessFingerprint.cgi?action=captureStatus"));
                    // A null status simply waits for the next poll.
                    if (estado?.CollectResult == true) return estado.FingerprintData;
                }
                LogManager.Add(facial, LogTipo.ALERTA, "Intelbras facial - a captura da digital não terminou");
            }
            catch (Exception ex)
            {
                LogManager.Add(facial, LogTipo.EXCECAO, "Intelbras facial - erro na captura da digital: " + ex.Message);
            }
            return null;
        }

        public void Dispose()
        {
            // Only the monitor is stopped; there is no socket to close.
            tokenSource?.Cancel();
        }
    }
}
