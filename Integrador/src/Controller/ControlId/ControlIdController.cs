/*
 * Talks to a ControlId access controller over its JSON HTTP API. Conectar builds the base URL from
 * SSL, Ip and Porta and logs in for a session token. It then reads system information into the
 * Modulo row (record limit, model name, device identifier, firmware), starts the keep-alive loop,
 * registers the integrator as online server and monitor, and makes sure the admin user exists.
 * Most other calls send the session through WebJson and pass a failure's message to
 * TratarExcecaoControlId, which logs in again when the device reports an invalid session.
 * Credential writes record their outcome through TratarRespostaGravarEditarApagar, and
 * CarregarEventosOff pages access logs newer than the last read into Evento.
 */
using Integrador.Utility;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.ControlId;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Support;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller.ControlId
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class ControlIdController : IDisposable
    {
        /// <summary>
        /// Source of every setting used here: address, port, SSL, login, password, module id,
        /// online validation and server address.
        /// </summary>
        private ControladoraControlId controladora;
        private string urlDevice;
        /// <summary>
        /// Set true after a successful login and false on failure or Dispose; the keep-alive loop
        /// runs while it stays true and Reconectar loops until it is true.
        /// </summary>
        private bool conectado = false;
        /// <summary>
        /// Set while a Reconectar loop runs, so a second caller returns at once and Conectar does
        /// not start another keep-alive loop.
        /// </summary>
        private bool reconectando = false;
        private readonly object lockReconexao = new object();
        /// <summary>
        /// Wait handle of the write in progress; only CreateObject and CreateFacialImage store it,
        /// and TratarRespostaGravarEditarApagar signals it and then clears it.
        /// </summary>
        private WaitManager waitManager = null;
        /// <summary>
        /// Token from the login answer, sent with every request; null until a login succeeds.
        /// </summary>
        private string session = null;
        private Task taskKeepAlive;
        /// <summary>
        /// Page size for access log reads in CarregarEventosOff.
        /// </summary>
        private const int LIMITE_EVENTOS_POR_REQUISICAO = 100;

        public ControlIdController(ControladoraControlId controladora)
        {
            this.controladora = controladora;
        }

        public ControladoraControlId GetControladoraControlId()
        {
            return this.controladora;
        }

        public void Conectar()
        {
            try
            {
                // Cleared first so a failed login leaves no token from an earlier session.
                this.session = null;

                if (this.controladora.SSL)
                {
                    this.urlDevice = "https://" + this.controladora.Ip;
                    if (this.controladora.Porta != "443")
                        this.urlDevice += ":" + this.controladora.Porta;
                }
                else
                {
                    this.urlDevice = "http://" + this.controladora.Ip;
                    if (this.controladora.Porta != "80")
                        this.urlDevice += ":" + this.controladora.Porta;

                }

                this.urlDevice += "/";

                // The login body is built by string concatenation, so Login and Password are
                // inserted into the JSON text unescaped.
                string resp = WebJson.Send(this.urlDevice + "login", "{\"login\":\"" + this.controladora.Login + "\",\"password\":\"" + this.controladora.Password + "\"}", null);
                if (resp.Contains("session"))
                {
                    // Splitting on double quotes puts the first value at index 3:
                    // {"session":"abc"} splits into "{", "session", ":", "abc", "}" and gives
                    // "abc".
                    this.session = resp.Split('"')[3];
                    LogManager.Add(controladora, LogTipo.Info, $"Conectado à controladora com IP {this.controladora.Ip}");
                    this.conectado = true;
                    ModuloController.AddLogModuloStatus(this.controladora, ModuloStatus.Online);
                    
                    // Called with conectar true, so it also logs Online, and on a request failure
                    // it marks the module offline and calls Reconectar.
                    ResponseSystemInformation resp_obj = LerInformacoes(true);

                    // When the device reports biometrics, its maximum record count is stored as
                    // limite_registros and the row is marked as not synchronized.
                    if (resp_obj != null && resp_obj.biometrics != null)
                    {
                        using (var dbContext = new IntegradorDbContext())
                        {
                            var modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == controladora.ModuloId);
                            // A missing Modulo row makes this throw, which the outer catch treats
                            // as a failed connection and retries.
                            modulo.limite_registros = resp_obj.biometrics.max_num_records;
                            modulo.sincronizado = false;
                            modulo.dt_update = DateTime.Now;
                            dbContext.SaveChanges();
                        }
                    }

                    try
                    {
                        if (resp_obj != null)
                        using (var dbContext = new IntegradorDbContext())
                        {
                            // Stores the model name derived from the serial (see TratarModelo).
                            if(!string.IsNullOrWhiteSpace(resp_obj.serial))
                                TratarModelo(resp_obj.serial);

                            var modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == controladora.ModuloId);

                            // For iDFlex and iDFace with no device_id, the identifier is computed
                            // from the serial as a base-36 number (CalculateDeviceId); otherwise
                            // device_id is stored as reported, even when empty.
                            if (String.IsNullOrWhiteSpace(resp_obj.device_id) &&
                                (modulo.modelo == (int)ControlIdModelo.iDFlex || modulo.modelo == (int)ControlIdModelo.iDFace))
                            {
                                try
                                {
                                    modulo.identificador_equipamento = CalculateDeviceId(resp_obj.serial).ToString();
                                }
                                catch (Exception e)
                                {
                                    LogManager.Add(
                                        controladora,
                                        LogTipo.Error,
                                        $"Erro ao converter serial para identificador do modulo: {e.Message} ----- {e.StackTrace}"
                                    );
                                    // Rethrown so the surrounding catch logs it too and rethrows
                                    // again.
                                    throw;
                                }
                            }
                            else
                            {
                                modulo.identificador_equipamento = resp_obj.device_id;
                            }

                            if (!string.IsNullOrWhiteSpace(resp_obj?.version))
                            {
                                modulo.firmware = resp_obj?.version;
                            }

                            dbContext.SaveChanges();
                        }
                    }
                    catch (Exception e)
                    {
                        LogManager.Add(
                            controladora,
                            LogTipo.Error,
                            $"Erro ao salvar identificador do modulo: {e.Message} ----- {e.StackTrace}"
                        );
                        // Rethrown to the outer catch, so failing to save the identifier marks the
                        // module offline and starts Reconectar.
                        throw;
                    }

                    // Starts the polling loop only outside a Reconectar loop and when no earlier
                    // loop is still running.
                    if (!this.reconectando && (this.taskKeepAlive == null || this.taskKeepAlive.IsCompleted))
                        KeepAlive();

                    // Online mode and the monitor are configured only when the server device is
                    // registered on the controller.
                    if (VerificarServidor())
                    {
                        if (controladora.ValidacaoOnline)
                        {
                            // With online validation the device is set to online mode with
                            // contingency on, template extraction and local identification off,
                            // and, for iDFaceMax, QR legacy mode 0.
                            this.AtivarModoOnline(true);
                            this.AtivarModoContingencia(true);
                            this.AtivarExtracaoTemplate(false);
                            this.AtivarIdentificacaoLocal(false);
                            if (controladora.Modelo == ControlIdModelo.iDFaceMax)
                                this.SetQRLegacyMode(0);
                        }
                        else
                        {
                            this.AtivarModoOnline(false);
                        }
                        // Points the device's notifications, with a 5000 request timeout, at
                        // ServidorIp:ServidorPorta under ControlIdService/api/notifications.
                        this.AtivarMonitor(true, 5000, controladora.ServidorIp, (int)controladora.ServidorPorta);
                    }

                    // Runs after every successful login, reconnections included.
                    this.CreateAdmin();
                    
                }
                else
                {
                    // A login answer without "session" counts as a failed connection and starts
                    // the retry loop.
                    ModuloController.AddLogModuloStatus(this.controladora, ModuloStatus.Offline);
                    this.conectado = false;
                    Reconectar();
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Não foi possível conectar: {e.Message} ----- {e.StackTrace}");
                ModuloController.AddLogModuloStatus(this.controladora, ModuloStatus.Offline, e);
                this.conectado = false;
                // Reconectar blocks this thread until a later login succeeds, unless another loop
                // is already running.
                Reconectar();
            }
        }

        private void Reconectar()
        {
            try
            {
                // Only the test and set of the flag is locked; the retry loop itself runs outside
                // the lock.
                lock (this.lockReconexao)
                {
                    if (this.reconectando)
                        return;

                    this.reconectando = true;
                }

                do
                {
                    // Waits 10 seconds before every attempt, including the first.
                    Thread.Sleep(10000);
                    // A failing Conectar calls Reconectar again, which returns at once because the
                    // flag is set, so this loop keeps retrying until conectado is true.
                    Conectar();
                } while (!conectado);

                // Cleared only after a successful login.
                this.reconectando = false;

            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Erro ao tentar reconectar: {e.Message} ----- {e.StackTrace}");
            }
        }

        public void KeepAlive()
        {
            try
            {
                // StartNew with an async lambda returns a Task of a Task; Unwrap makes
                // taskKeepAlive complete when the loop ends, which Conectar checks with
                // IsCompleted.
                this.taskKeepAlive = Task.Factory.StartNew(async () =>
                {
                    do
                    {
                        // Polls system information every 10 seconds; a failure inside calls
                        // Reconectar synchronously, so this loop waits until the device is back.
                        this.LerInformacoes(true);
                        await Task.Delay(10000);
                    } while (this.conectado);
                }).Unwrap();
                
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Erro no keep alive: {e.Message} ----- {e.StackTrace}");
            }
        }

        public bool VerificarServidor()
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // Finds the active ControlId module with this address, comparing the stored port
                // as a string with Porta.
                var moduloCc = dbContext.Modulo.FirstOrDefault(x => x.ativo && x.ip == controladora.Ip && x.porta.ToString() == controladora.Porta && x.modulo_tipo_id == (int)ModuloTipo.ControlId);
                if (moduloCc != null)
                {
                    // GetDevices rethrows request errors it catches, and a null from LoadObjects
                    // makes this method return false.
                    var devicesRtn = this.GetDevices();

                    if (devicesRtn == null || devicesRtn.devices == null)
                        return false;

                    if (!moduloCc.servidor_id.HasValue || !devicesRtn.devices.Any(x => x.id == moduloCc.servidor_id.Value && x.ip == "http://" + moduloCc.servidor_ip + ":" + moduloCc.servidor_porta + "/ControlIdService"))
                    {

                        // The module's public_key is sent with the new server device; CriarDevice
                        // turns a null key into an empty string.
                        var resp = CriarDevice("Servidor " + moduloCc.servidor_ip, moduloCc.servidor_ip, (int)moduloCc.servidor_porta, moduloCc.public_key);

                        if (resp != null && resp.ids.Any())
                        {
                            LogManager.Add(controladora, LogTipo.Info, $"Configurando modo online novo com id {resp.ids.FirstOrDefault()}");
                            DefinirServidor(resp.ids.FirstOrDefault());
                            // The first id the device returns becomes the server id and is saved
                            // on the module.
                            moduloCc.servidor_id = resp.ids.FirstOrDefault();
                            dbContext.SaveChanges();
                            LogManager.Add(controladora, LogTipo.Info, $"Sucesso ao verificar servidor");
                            return true;
                        }
                        else
                        {
                            LogManager.Add(controladora, LogTipo.Info, $"Falha ao verificar servidor");
                            return false;
                        }
                    }
                    else
                    {
                        LogManager.Add(controladora, LogTipo.Info, $"Configurando modo online já existente com id {moduloCc.servidor_id.Value}");
                        DefinirServidor(moduloCc.servidor_id.Value);
                        LogManager.Add(controladora, LogTipo.Info, $"Sucesso ao verificar servidor");
                        return true;
                    }
                }
                else
                {
                    LogManager.Add(controladora, LogTipo.Info, $"Falha ao verificar servidor");
                    return false;
                }
            }
        }

        public string AcionarRele(short rele)
        {
            try
            {
                // The relay number goes into the door parameter, so rele 2 sends "door=2"; the raw
                // answer, or the exception text, is returned.
                string cmd = "{\"actions\":[{\"action\": \"door\", \"parameters\":\"door=" + rele + "\"}]}";
                return WebJson.Send(urlDevice + "execute_actions", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                return $"{e.Message} ----- {e.StackTrace}";
            }
        }
        
        public string AcionarSecBox(short rele)
        {
            try
            {
                // Sends the sec_box action with fixed parameters and returns the raw answer or the
                // exception text.
                string cmd = "{\"actions\":[{\"action\": \"sec_box\", \"parameters\":\"id=65793, reason=3\"}]}";
                return WebJson.Send(urlDevice + "execute_actions", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                return $"{e.Message} ----- {e.StackTrace}";
            }
        }

        public void LiberarGiroCatraca(short sentido)
        {
            try
            {
                // 1 allows clockwise turns, 2 anticlockwise, 0 both; any other value sends
                // nothing.
                if (sentido == 1)
                {
                    string cmd = "{\"actions\":[{\"action\": \"catra\", \"parameters\":\"allow=clockwise\"}]}";
                    WebJson.Send(urlDevice + "execute_actions", cmd, session);
                }
                else if (sentido == 2)
                {
                    string cmd = "{\"actions\":[{\"action\": \"catra\", \"parameters\":\"allow=anticlockwise\"}]}";
                    WebJson.Send(urlDevice + "execute_actions", cmd, session);
                }
                else if (sentido == 0)
                {
                    string cmd = "{\"actions\":[{\"action\": \"catra\", \"parameters\":\"allow=both\"}]}";
                    WebJson.Send(urlDevice + "execute_actions", cmd, session);
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void DefinirDataHora(DateTime dataHora)
        {
            try
            {
                // Sends the fields of dataHora as they are, with no time zone conversion.
                string cmd = "{\"day\":" + dataHora.Day + ",\"month\":" + dataHora.Month + ",\"year\":" + dataHora.Year + ",\"hour\":" + dataHora.Hour + ",\"minute\":" + dataHora.Minute + ",\"second\":" + dataHora.Second + "}";
                WebJson.Send(urlDevice + "set_system_time", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void Reiniciar()
        {
            try
            {
                WebJson.Send(urlDevice + "reboot", null, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public ResponseSystemInformation LerInformacoes(bool conectar)
        {
            try
            {
                // A null answer returns null without changing the module status.
                string resp = WebJson.Send(urlDevice + "system_information", null, session);
                if (resp != null)
                {
                    var retorno = (ResponseSystemInformation)JsonConvert.DeserializeObject(resp, typeof(ResponseSystemInformation));
                    if (conectar)
                        ModuloController.AddLogModuloStatus(this.controladora, ModuloStatus.Online);
                    return retorno;
                }
            }
            catch (Exception e)
            {
                LogManager.Add(this.controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                // Only the keep-alive and connection callers (conectar true) mark the module
                // offline and start the blocking reconnection.
                if (conectar)
                {
                    ModuloController.AddLogModuloStatus(this.controladora, ModuloStatus.Offline, e);
                    this.conectado = false;
                    Reconectar();
                }
            }

            return null;
        }

        public void AtivarMonitor(bool ativar, int timeout, string hostname, int port)
        {
            try
            {
                string cmd = "";
                // Enabling sets timeout, host, port and path; disabling sends empty hostname and
                // port.
                if (ativar)
                    cmd = "{\"monitor\":{\"request_timeout\":\"" + timeout + "\", \"hostname\":\"" + hostname + "\", \"port\":\"" + port + "\", \"path\":\"ControlIdService/api/notifications\"}}";
                else
                    cmd = "{\"monitor\":{\"hostname\":\"\", \"port\":\"\"}}";

                WebJson.Send(urlDevice + "set_configuration", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public RtnLoadDevices GetDevices()
        {
            try
            {
                // LoadObjects logs request errors and returns null itself, so callers usually see
                // null rather than an exception.
                return this.LoadObjects<RtnLoadDevices>("devices");
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Erro ao carregar devices cadastrados: {e.Message} ----- {e.StackTrace}");
                throw e;
            }
        }

        public void AtivarExtracaoTemplate(bool ativar)
        {
            try
            {
                // The flag is sent as the string "1" or "0", as in the other set_configuration
                // calls.
                string cmd = "{\"online_client\":{\"extract_template\":\"" + (ativar ? "1" : "0") + "\"}}";
                WebJson.Send(urlDevice + "set_configuration", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }
        
        public void AtivarIdentificacaoLocal(bool ativar)
        {
            try
            {
                string cmd = "{\"general\":{\"local_identification\":\"" + (ativar ? "1" : "0") + "\"}}";
                WebJson.Send(urlDevice + "set_configuration", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void SetQRLegacyMode(int mode)
        {
            try
            {
                string faceIdOuBarras = "";

                // The QR code setting lives under face_id on iDFaceMax and under barras on other
                // models.
                if (controladora.Modelo == ControlIdModelo.iDFaceMax)
                    faceIdOuBarras = "face_id";
                else
                    faceIdOuBarras = "barras";

                string cmd = "{\"" + faceIdOuBarras + "\":{\"qrcode_legacy_mode_enabled\":\"" + mode + "\"}}";
                WebJson.Send(urlDevice + "set_configuration", cmd, session);
                LogManager.Add(controladora, LogTipo.Info, $"Sucesso ao definir formato de qrcode");
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void AtivarModoOnline(bool ativar)
        {
            try
            {
                string cmd = "{\"general\":{\"online\":\"" + (ativar ? "1" : "0") + "\"}}";
                WebJson.Send(urlDevice + "set_configuration", cmd, session);
                LogManager.Add(controladora, LogTipo.Info, $"Sucesso ao configurar modo {(ativar ? "online" : "offline")}");
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void AtivarModoContingencia(bool ativar)
        {
            try
            {
                string cmd = "{\"online_client\":{\"contingency_enabled\":\"" + (ativar ? "1" : "0") + "\"}}";
                WebJson.Send(urlDevice + "set_configuration", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void UpgradeEnterprise(string chave)
        {
            try
            {
                // The key is sent as the password field, and the device's raw answer is logged.
                string cmd = "{\"password\":\"" + chave + "\"}";
                string resp = WebJson.Send(urlDevice + "idflex_upgrade_enterprise", cmd, session);
                LogManager.Add(controladora, LogTipo.Info, $"Upgrade Enterprise: {resp}");
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void DefinirServidor(long serverId)
        {
            try
            {
                // Makes the device use the given registered server id for online requests.
                string cmd = "{\"online_client\":{\"server_id\":\"" + serverId + "\"}}";
                WebJson.Send(urlDevice + "set_configuration", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public Response CriarDevice(string name, string hostname, int port, string publicKey)
        {
            try
            {
                string cmd = "{\"object\": \"devices\",\"values\": [{\"name\": \"" + name + "\",\"ip\": \"http://" + hostname + ":" + port + "/ControlIdService\",\"public_key\": \"" + (publicKey == null ? "" : publicKey) + "\"}]}";
                var resp = WebJson.Send(urlDevice + "create_objects", cmd, session);
                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }

            return null;
        }

        #region Cadastro user/card/template

        public Response CreateCard(Card card, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            // Passing dispositivoIdLocal makes CreateObject record an insert ("I") for that
            // credential in DispositivoModulo.
            return this.CreateObject("cards", card, ref waitManager, dispositivoIdLocal);
        }

        public Response CreateDevice(string name, string hostname, int port, string publicKey, ref WaitManager waitManager)
        {
            var device = new Device()
            {
                name = name,
                ip = "http://" + hostname + ":" + port + "/ControlIdService",
                public_key = publicKey
            };

            return this.CreateObject("devices", device, ref waitManager);
        }

        public Response CreateTemplate(Template template, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return this.CreateObject("templates", template, ref waitManager, dispositivoIdLocal);
        }

        public Response CreateUser(User user, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            // A null dispositivoIdLocal creates the user without recording anything in
            // DispositivoModulo.
            return this.CreateObject("users", user, ref waitManager, dispositivoIdLocal);
        }

        public Response CreateUserRole(UserRole userRole, ref WaitManager waitManager)
        {
            return this.CreateObject("user_roles", userRole, ref waitManager);
        }

        public Response CreateTimeSpans(TimeSpans timeSpan, ref WaitManager waitManager)
        {
            return this.CreateObject("time_spans", timeSpan, ref waitManager);

        }

        public Response CreateTimeZones(TimeZones timeZone, ref WaitManager waitManager)
        {
            return this.CreateObject("time_zones", timeZone, ref waitManager);
        }

        public Response CreateAccessRules(AccessRules accessRule, ref WaitManager waitManager)
        {
            return this.CreateObject("access_rules", accessRule, ref waitManager);
        }

        public Response CreateAccessRulesTimeZones(AccessRuleTimeZones accessRuleTimeZone, ref WaitManager waitManager)
        {
            return this.CreateObject("access_rule_time_zones", accessRuleTimeZone, ref waitManager);
        }

        public Response CreateUserAccessRules(UserAccessRules userAccessRules, ref WaitManager waitManager)
        {
            return this.CreateObject("user_access_rules", userAccessRules, ref waitManager);
        }
        
        public Response CreateUserGroup(UserGroup userGroup, ref WaitManager waitManager)
        {
            return this.CreateObject("user_groups", userGroup, ref waitManager);
        }

        public Response CreateUserImage(long user_id, String image_path, ref WaitManager waitManager)
        {
            string resp = null;
            try
            {
                byte[] imageBinaryData = null;
                // Reads a local file when the path exists; otherwise the path is treated as a URL
                // and downloaded with every "p-" replaced by "g-".
                if (File.Exists(image_path))
                {
                    imageBinaryData = File.ReadAllBytes(image_path);
                }
                else
                {
                    HttpWebRequest request = (HttpWebRequest)WebRequest.Create(image_path.Replace("p-", "g-"));
                    request.AllowWriteStreamBuffering = true;
                    // The download is given 30 seconds before it fails.
                    request.Timeout = 30000;
                    
                    using (var responseStream = request.GetResponse().GetResponseStream())
                    {
                        using (var memoryStream = new MemoryStream())
                        {
                            responseStream.CopyTo(memoryStream);
                            imageBinaryData = memoryStream.ToArray();
                        }
                    }
                }
                
                // Sends the image base64-encoded in a user_images list with match false.
                string cmd = "{\"match\": false, \"user_images\": [{\"user_id\": " + user_id + ", \"image\": \"" + Convert.ToBase64String(imageBinaryData) + "\"}]}";
                resp = WebJson.Send(urlDevice + "user_set_image_list", cmd, session);
                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");

                // Lets an "Invalid session" error trigger a new login.
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public ResponseFace CreateFacialImage(long user_id, string image_path, bool cadastroFacial, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            // Stored so TratarRespostaGravarEditarApagar can release the caller once the result is
            // recorded.
            this.waitManager = waitManager;
            string resp = null;
            try
            {
                // Image bytes come from ImageUtils prepared for the ControlId module type.
                byte[] imageBinaryData = ImageUtils.GetImgFacialFromModel(ModuloTipo.ControlId ,image_path);

                string cmd = $"user_id={user_id}";

                if (cadastroFacial)
                {
                    // A facial enrolment adds the current Unix time in seconds and match=0, giving
                    // for example "user_id=15&timestamp=...&match=0".
                    cmd += $"&timestamp=" + ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds).ToString() + $"&match=0";
                }

                resp = WebJson.SendImage(urlDevice + "user_set_image", cmd, imageBinaryData, session);
                // The answer is parsed as ResponseFace; an exception here falls to the general
                // catch, which records a failed insert.
                var retorno = (ResponseFace)JsonConvert.DeserializeObject(resp, typeof(ResponseFace));
                
                if (dispositivoIdLocal.HasValue)
                {
                    if (retorno != null)
                    {
                        if (retorno.success)
                        {
                            TratarRespostaGravarEditarApagar(true, "I", dispositivoIdLocal.Value);
                        }
                        else
                        {
                            string err = "";
                            // Joins the errors as "code - message", adding ", user_id N" when
                            // match info is present and "; " between errors; a single code 3 error
                            // with match 42 gives "3 - Face exists, user_id 42".
                            foreach (var item in retorno.errors)
                                err += $"{item.code} - {item.message}{(item.info != null ? $", user_id {item.info.match_user_id}" : "")}{(item != retorno.errors.Last() ? "; " : "")}";

                            LogManager.Add(controladora, LogTipo.Warning, $"Erro ao escrever facial: {err}");

                            if (err.Contains("Face exists"))
                            {
                                // Stripping the prefix leaves the id of the user that already
                                // holds the face, e.g. "42"; only a single-error text reduces to
                                // the bare id.
                                string userId = err.Replace("3 - Face exists, user_id ", "");

                                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                                {
                                    MoradorModulo moradorModulo = dbContext.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.userid == userId);
                                    Dispositivo dispositivoBanco = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                                    DateTime dtNow = DateTime.Now;

                                    // The face's current holder is removed and the write retried
                                    // when it has no MoradorModulo, has no person link, has an
                                    // authorization for the same visitor as this credential, or
                                    // has an authorization whose start and end both lie in the
                                    // past or both in the future.
                                    if (moradorModulo == null || (
                                        (moradorModulo.morador_id_local == null && moradorModulo.visitante_id_local == null && moradorModulo.autorizacao_acesso_id_local == null) ||
                                        (moradorModulo.autorizacao_acesso_id_local != null && moradorModulo.autorizacao_acesso.visitante_id_local != null &&
                                            (moradorModulo.autorizacao_acesso.visitante_id_local == dispositivoBanco.visitante_id_local)) ||
                                        (moradorModulo.autorizacao_acesso_id_local != null &&
                                            ((moradorModulo.autorizacao_acesso.dt_inicio < dtNow && moradorModulo.autorizacao_acesso.dt_fim < dtNow) ||
                                            (moradorModulo.autorizacao_acesso.dt_inicio > dtNow && moradorModulo.autorizacao_acesso.dt_fim > dtNow)))))
                                    {
                                        // Recursive retry with the same waitManager after deleting
                                        // the other user's face.
                                        DestroyFacialImage(long.Parse(userId), null, ref waitManager);
                                        return CreateFacialImage(user_id, image_path, cadastroFacial, ref waitManager, dispositivoIdLocal);
                                    }
                                }
                            }

                            // If any returned error code is in this list, the write is recorded
                            // with marcarErro set.
                            int[] lstCodErros = { 2, 1, 4, 5, 6, 7, 8, 9 };

                            // The first error's code is recorded as the DispositivoErroEscrita.
                            TratarRespostaGravarEditarApagar(false, "I", dispositivoIdLocal.Value, (DispositivoErroEscrita)retorno.errors.FirstOrDefault().code, err,
                                lstCodErros.Intersect(retorno.errors.Select(x => x.code).ToArray()).Any());
                        }
                    }
                    else
                    {
                        // A null answer records a failed insert with no error detail.
                        TratarRespostaGravarEditarApagar(false, "I", dispositivoIdLocal.Value);
                        LogManager.Add(controladora, LogTipo.Warning, $"Erro ao escrever facial: erro desconhecido");
                    }
                }

                if (retorno != null)
                    return retorno;
                else
                    return null;
            }
            catch (Exception e) when (e.Message.Contains("Face exists"))
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} - Erro ao cadastrar facial - já há outro usuário com a mesma face, apagando usuário e tentando novamente");

                string userId = e.Message.Replace("3 - Face exists, user_id ", "");

                DestroyFacialImage(long.Parse(userId), null, ref waitManager);

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var moradorModulo = dbContext.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.userid == userId);

                    if (moradorModulo != null)
                    {
                        var dispositivoAntigo = dbContext.Dispositivo.Where(x => x.tipo_id == (int)TipoDispositivo.Facial &&
                            x.ativo && (x.morador_id_local == moradorModulo.morador_id_local) && (x.visitante_id_local == moradorModulo.visitante_id_local)).FirstOrDefault();

                        if (dispositivoAntigo != null)
                        {
                            // The old credential is deactivated, marked as not synchronized and
                            // stamped with the automatic-registration person and current time.
                            dispositivoAntigo.ativo = false;
                            dispositivoAntigo.sincronizado = false;
                            dispositivoAntigo.pessoa_exclusao = GlobalVariables.PESSOA_REGISTRO_AUTOMATICO;
                            dispositivoAntigo.dt_update = DateTime.Now;
                            dbContext.SaveChanges();
                        }
                    }
                }

                return CreateFacialImage(user_id, image_path, cadastroFacial, ref waitManager, dispositivoIdLocal);
            }
            catch (Exception e) when (e.Message.Contains("Image too short"))
            {
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(false, "I", dispositivoIdLocal.Value, DispositivoErroEscrita.TamanhoFacialCurto, "Image too short. Minimum size expected is 160x160.", true);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"CreateFacialImage gerou uma exception, retorno: {resp} ----- {e.Message} ----- {e.StackTrace}");
                // Any other failure records a failed insert without detail.
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(false, "I", dispositivoIdLocal.Value);
                    
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public void TratarModelo(String serial)
        {
            try
            {
                string model = "";

                // Serials with "/" use the part before it with its fifth character replaced by
                // "X": "0A0510/..." becomes "0A0X10", which maps to "iDFlex Pro"; other serials
                // use only their first character.
                if (serial.Contains("/"))
                {
                    model = serial.Split('/')[0];
                    model = model.Substring(0, 3) + "X" + model.Substring(4);
                }
                else
                {
                    model = serial.Substring(0, 1);
                }

                string model_name;

                switch (model)
                {
                    case "0M0X00":
                        model_name = "iDFace";
                        break;
                    case "A":
                        model_name = "iDAccess Bio ASK";
                        break;
                    case "B":
                        model_name = "iDAccess Bio";
                        break;
                    case "E":
                        model_name = "iDAccess Bio MIFARE";
                        break;
                    case "F":
                        model_name = "iDAccess Prox ASK";
                        break;
                    case "I":
                        model_name = "iDAccess Prox MIFARE";
                        break;
                    case "K":
                        model_name = "iDBlock";
                        break;
                    case "L":
                        model_name = "iDBox Controller";
                        break;
                    case "M":
                        model_name = "iDFit Bio ASK";
                        break;
                    case "N":
                        model_name = "iDFit Bio";
                        break;
                    case "Q":
                        model_name = "iDFit Bio MIFARE";
                        break;
                    case "S":
                        model_name = "iDBlock Plus (PNE, BQC, etc)";
                        break;
                    case "0A0X10":
                        model_name = "iDFlex Pro";
                        break;
                    case "0A0X11":
                        model_name = "iDFlex Lite";
                        break;
                    case "0A0X20":
                        model_name = "iDFlex IP65 Pro";
                        break;
                    case "0A0X21":
                        model_name = "iDFlex IP65 Lite";
                        break;
                    case "0A0X12":
                        model_name = "iDFlex Pro Ponto";
                        break;
                    case "0A0X13":
                        model_name = "iDFlex Lite Ponto";
                        break;
                    case "0A0X22":
                        model_name = "iDFlex IP65 Pro Ponto";
                        break;
                    case "0A0X23":
                        model_name = "iDFlex IP65 Lite Ponto";
                        break;
                    case "0E0X00":
                        model_name = "iDAccess Pro";
                        break;
                    case "0F0X00":
                        model_name = "iDAccess Nano";
                        break;
                    case "0G0X00":
                        model_name = "iDFlex H2 Pro";
                        break;
                    case "0G0X01":
                        model_name = "iDFlex H2 Lite";
                        break;
                    case "0G0X10":
                        model_name = "iDFlex H2 IP65 Pro";
                        break;
                    case "0G0X11":
                        model_name = "iDFlex H2 IP65 Lite";
                        break;
                    case "0G0X02":
                        model_name = "iDFlex H2 Pro Ponto";
                        break;
                    case "0G0X03":
                        model_name = "iDFlex H2 Lite Ponto";
                        break;
                    case "0G0X12":
                        model_name = "iDFlex H2 IP65 Pro Ponto";
                        break;
                    case "0G0X13":
                        model_name = "iDFlex H2 IP65 Lite Ponto";
                        break;
                    case "0I0X00":
                        model_name = "iDAccess H2";
                        break;
                    case "0J0X00":
                        model_name = "iDFit H2";
                        break;
                    case "0K0X00":
                        model_name = "iDBlock H2 Inox";
                        break;
                    case "0K0X10":
                        model_name = "iDBlock H2 Preta";
                        break;
                    case "0K1X00":
                        model_name = "iDBlock H2 PNE Inox";
                        break;
                    case "0K2X00":
                        model_name = "iDBlock H2 Balcao Inox";
                        break;
                    case "0K2X10":
                        model_name = "iDBlock H2 Balcao Preta";
                        break;
                    case "0K3X00":
                        model_name = "iDBlock H2 BQC Inox";
                        break;
                    case "0K3X10":
                        model_name = "iDBlock H2 BQC Preta";
                        break;
                    case "0K4X10":
                        model_name = "iDBlock H2 Simulador";
                        break;
                    default:
                        // An unknown code stores null, clearing any earlier modelo_nome.
                        model_name = null;
                        break;
                }

                using (var dbContext = new IntegradorDbContext())
                {
                    var modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == this.controladora.ModuloId);
                    modulo.modelo_nome = model_name;
                    dbContext.SaveChanges();
                }
            }
            catch(Exception e)
            {
                // A serial too short for Substring, or a missing Modulo row, ends here and only
                // logs.
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- Erro ao obter modelo da controladora{e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }
        }

        public Response DestroyFacialImage(long? id, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            string resp = null;
            try
            {
                string cmd = "{\"user_id\": " + id + "}";
                resp = WebJson.Send(urlDevice + "user_destroy_image", cmd, session);

                // Success is recorded as soon as the request returns without an exception, before
                // its answer is read.
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(true, "D", dispositivoIdLocal.Value);

                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                var erro = this.TratarExcecaoControlId(e.Message);

                if (dispositivoIdLocal.HasValue)
                {
                    // An error with code 1 from the device is still recorded as a successful
                    // deletion; any other error as a failure.
                    if (erro != null && erro.code == 1)
                        TratarRespostaGravarEditarApagar(true, "D", dispositivoIdLocal.Value);
                    else
                        TratarRespostaGravarEditarApagar(false, "D", dispositivoIdLocal.Value);
                }
            }

            return null;
        }

        public Response DestroyAllFacialImage()
        {
            string resp = null;
            try
            {
                string cmd = "{\"all\": true}";
                resp = WebJson.Send(urlDevice + "user_destroy_image", cmd, session);
                if (!string.IsNullOrWhiteSpace(resp))
                {
                    LogManager.Add(controladora, LogTipo.Info, $"Retorno do comando de excluir todas as fotos: {resp}");
                    return JsonConvert.DeserializeObject<Response>(resp);
                }
                else
                {
                    // An empty answer is thrown so that it is logged as an error and null is
                    // returned.
                    throw new ArgumentException(resp);
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Erro ao destruir todas as fotos: {e.Message} ----- {e.StackTrace}");
            }

            return null;
        }

        public ResponseFaceRead GetFacialImageList(long[] ids)
        {
            string resp = null;
            string cmd = null;
            try
            {
                // Builds the id list, e.g. ids {1, 2} give {"user_ids": [1, 2]}.
                cmd = "{\"user_ids\": [" + string.Join(", ", ids) + "]}";
                resp = WebJson.Send(urlDevice + "user_get_image_list", cmd, session);

                if (resp != null)
                {
                    return (ResponseFaceRead)JsonConvert.DeserializeObject(resp, typeof(ResponseFaceRead));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- \n\ncmd: {cmd} ----- \n\nresponse: {resp} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public ResponseUserListImage GetUserListImages()
        {
            string resp = null;
            try
            {
                // get_timestamp 0 is sent with the image list request.
                string cmd = "{\"get_timestamp\": 0}";
                resp = WebJson.Send(urlDevice + "user_list_images", cmd, session);
                if (resp != null)
                {
                    return (ResponseUserListImage)JsonConvert.DeserializeObject(resp, typeof(ResponseUserListImage));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        private Response CreateObject(string tipo, object obj, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            // Stored so TratarRespostaGravarEditarApagar can release the caller once the result is
            // recorded.
            this.waitManager = waitManager;
            string resp = null;
            try
            {
                // Wraps the object in a one-item values array with null properties left out, e.g.
                // a card becomes {"object": "cards","values": [{...}]}.
                string cmd = "{\"object\": \"" + tipo + "\",\"values\": [" + JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) + "]}";
                LogManager.Add(controladora, LogTipo.Info, $"CreateObject object: {tipo}");
                resp = WebJson.Send(urlDevice + "create_objects", cmd, session);

                // An insert counts as successful whenever the request returns without an
                // exception, whatever the answer says.
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(true, "I", dispositivoIdLocal.Value);

                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                // On an exception only the log and session check run; no failed write is recorded
                // in DispositivoModulo here.
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                    
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public Response ModifyUser(User user, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            // user.id.Value throws for a user without an id, before ModifyObject is reached.
            return this.ModifyObject("users", user, user.id.Value, ref waitManager, dispositivoIdLocal);
        }

        public Response ModifyCard(Card card, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return this.ModifyObject("cards", card, card.id.Value, ref waitManager, dispositivoIdLocal);
        }

        public Response ModifyTemplate(Template template, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return this.ModifyObject("templates", template, template.id.Value, ref waitManager, dispositivoIdLocal);
        }

        private Response ModifyObject(string tipo, object obj, long id, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            string resp = null;
            try
            {
                // Sends the new values with a where clause on the object's id.
                string cmd = "{\"object\": \"" + tipo + "\",\"values\": " + JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) + ", \"where\": {\"" + tipo + "\": {\"id\": " + id + " }}}";
                resp = WebJson.Send(urlDevice + "modify_objects", cmd, session);

                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(true, "U", dispositivoIdLocal.Value);

                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                // A failure is recorded as a failed update ("U").
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(false, "U", dispositivoIdLocal.Value);
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public Response DestroyUser(User user, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            return this.DestroyObject("users", user.id, ref waitManager, dispositivoIdLocal);
        }

        public Response DestroyCard(Card card, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            LogManager.Add(controladora, LogTipo.Info, $"DestroyCard - userID: {card.user_id}| CardId: {card.id}");
            return this.DestroyObject("cards", card.id, ref waitManager, dispositivoIdLocal);
        }

        public Response DestroyTemplate(Template template, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            return this.DestroyObject("templates", template.id, ref waitManager, dispositivoIdLocal);
        }

        private Response DestroyObject(string tipo, long? id, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            string resp = null;
            try
            {
                // A null id is sent as 0.
                string cmd = "{\"object\": \"" + tipo + "\", \"where\": {\"" + tipo + "\": {\"id\": " + id.GetValueOrDefault() + " }}}";
                resp = WebJson.Send(urlDevice + "destroy_objects", cmd, session);
                LogManager.Add(controladora, LogTipo.Info, $"Destroy response: {resp}");

                if (resp != null)
                {
                    var retorno = (Response)JsonConvert.DeserializeObject(resp, typeof(Response));

                    if (dispositivoIdLocal.HasValue)
                        TratarRespostaGravarEditarApagar(retorno.changes >= 0, "D", dispositivoIdLocal.Value);

                    return retorno;
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(false, "D", dispositivoIdLocal.Value);
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public Response DestroyCardByNumber(Card card, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            string resp = null;
            try
            {
                // Deletes by the card's number instead of its id, inserted into the JSON as a raw
                // number.
                string cmd = "{\"object\": \"cards\", \"where\": {\"cards\": {\"value\": " + card.value + " }}}";
                resp = WebJson.Send(urlDevice + "destroy_objects", cmd, session);
                if (resp != null)
                {
                    var retorno = (Response)JsonConvert.DeserializeObject(resp, typeof(Response));

                    if (dispositivoIdLocal.HasValue)
                        TratarRespostaGravarEditarApagar(retorno.changes > 0, "D", dispositivoIdLocal.Value);

                    return retorno;
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                if (dispositivoIdLocal.HasValue)
                    TratarRespostaGravarEditarApagar(false, "D", dispositivoIdLocal.Value);
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }


        public ResponseCard LoadCards()
        {
            return this.LoadObjects<ResponseCard>("cards");
        }

        public ResponseTemplate LoadTemplates()
        {
            return this.LoadObjects<ResponseTemplate>("templates");
        }

        public ResponseUserAccessRules LoadUserAccessRules()
        {
            return this.LoadObjects<ResponseUserAccessRules>("user_access_rules");
        }

        public ResponseTimeSpans LoadTimeSpans()
        {
            return this.LoadObjects<ResponseTimeSpans>("time_spans");
        }

        public ResponseTimeZones LoadTimeZones()
        {
            return this.LoadObjects<ResponseTimeZones>("time_zones");
        }

        public ResponseAccessRules LoadAccessRules()
        {
            return this.LoadObjects<ResponseAccessRules>("access_rules");
        }

        public ResponseAccessRuleTimeZones LoadAccessRuleTimeZones()
        {
            return this.LoadObjects<ResponseAccessRuleTimeZones>("access_rule_time_zones");
        }

        public ResponseUser LoadUsers()
        {
            return this.LoadObjects<ResponseUser>("users");
        }

        public ResponseAccessLogs LoadEventosFromDate(DateTime date, int limit = 100, int offset = 0)
        {
            try
            {
                // DateTime subtraction ignores Kind, so the given clock time is turned into Unix
                // seconds as if it were UTC.
                DateTime unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                TimeSpan elapsedTime = date - unixStart;
                long dataUltimoEvento = (long)elapsedTime.TotalSeconds;

                return this.LoadEvents<ResponseAccessLogs>("access_logs", dataUltimoEvento, limit, offset);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Erro ao ler eventos: {e.Message} ----- {e.StackTrace}");
            }

            return null;
        }

        private T LoadEvents<T>(string tipo, long? dataUltimoEvento, int limit, int offset)
        {
            string resp = null;
            // Asks for logs with time greater than or equal to the given seconds, ascending by id,
            // one page of limit entries starting at offset; errors propagate to
            // LoadEventosFromDate, which logs them and returns null.
            string cmd = "{\"object\": \"" + tipo + "\", \"where\": {\"access_logs\": {\"time\": {\">=\":" + dataUltimoEvento + "} }}, \"order\": [\"ascending\", \"id\"], \"limit\": " + limit + ", \"offset\": " + offset + "}";
            resp = WebJson.Send(urlDevice + "load_objects", cmd, session);
            if (resp != null)
            {
                return (T)JsonConvert.DeserializeObject(resp, typeof(T));
            }

            return default(T);
        }

        /// <summary>
        /// Loads every object of the given type in one request; on failure it logs, checks the
        /// session and returns null.
        /// </summary>
        private T LoadObjects<T>(string tipo)
        {
            string resp = null;
            try
            {
                string cmd = "{\"object\": \"" + tipo + "\"}";
                resp = WebJson.Send(urlDevice + "load_objects", cmd, session);
                if (resp != null)
                {
                    return (T)JsonConvert.DeserializeObject(resp, typeof(T));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return default(T);
        }


        public ResponseSenhaHash GerarSenhaHash(string senha)
        {
            try
            {
                string json = "{\"password\": \"" + senha + "\"}";
                // The device computes the password hash; the answer holds the hash and the salt
                // that CreateAdmin stores on the user.
                string resp = WebJson.Send(urlDevice + "user_hash_password", json, session);
                return (ResponseSenhaHash)JsonConvert.DeserializeObject(resp, typeof(ResponseSenhaHash));
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }

            return null;
        }

        public string GetOrigemEvento(int identifier_id)
        {
            byte[] bytes = new byte[4];

            // Splits the identifier into its four bytes, high byte first.
            bytes[0] = (byte)(identifier_id >> 24);
            bytes[1] = (byte)(identifier_id >> 16);
            bytes[2] = (byte)(identifier_id >> 8);
            bytes[3] = (byte)(identifier_id);

            // The three high bytes are read as ASCII and the low byte appended as a decimal
            // number: 0x62696F01 gives "bio" and 1, so "bio1".
            string cod_fab = Encoding.ASCII.GetString(new byte[] { bytes[0], bytes[1], bytes[2] });
            int cod_dev = bytes[3];

            return cod_fab + cod_dev;
        }

        public TipoDispositivo? GetTipoDispositivoFromIdentifierId(string origem, long identifierId)
        {
            TipoDispositivo? tipoDispositivo = null;

            // Maps the origin's prefix to a credential type; an unmatched origin returns null,
            // which CarregarEventosOff skips.
            if (origem.StartsWith("gui"))
            {
                tipoDispositivo = TipoDispositivo.Teclado;
            }
            else if (origem.StartsWith("bio"))
            {
                tipoDispositivo = TipoDispositivo.Biometria;
            }
            else if (origem.StartsWith("rfi") || origem.StartsWith("win"))
            {
                tipoDispositivo = TipoDispositivo.Rfid;
            }
            else if (origem.StartsWith("uhf"))
            {
                tipoDispositivo = TipoDispositivo.Uhf;
            }
            else if (origem.StartsWith("bar") || origem.StartsWith("qrc"))
            {
                tipoDispositivo = TipoDispositivo.Qrcode;
            }
            else if (origem.StartsWith("fac"))
            {
                tipoDispositivo = TipoDispositivo.Facial;
            }
            else if (origem == (char)0 + "" + (char)0 + "" + (char)0 + "0")
            {
                tipoDispositivo = TipoDispositivo.Push;
            }

            return tipoDispositivo;
        }

        public Response RemoteCaptureFingerprint(long idCapturaBiometria)
        {
            return this.RemoteCapture("biometry", idCapturaBiometria);
        }

        public Response RemoteCapture(string tipo, long user_id)
        {
            string resp = null;
            try
            {

                // Starts a remote enrolment of the given type for user_id with save set to false.
                string cmd = "{\"type\": \"" + tipo + "\", \"save\": false, \"user_id\": " + user_id + " }";
                resp = WebJson.Send(urlDevice + "remote_enroll", cmd, session);

                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public DateTime GetDate(long unixTimestamp)
        {
            // Converts Unix seconds into a UTC DateTime.
            TimeSpan timeSpan = TimeSpan.FromSeconds(unixTimestamp);
            DateTime dateAsUtc = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            return dateAsUtc.AddTicks(timeSpan.Ticks);
        }

        public Bitmap SaveScreenshot()
        {
            byte[] resp = null;
            try
            {

                string cmd = "{\"frame_type\": \"camera\", \"camera\": \"rgb\" }";

                // The screenshot request returns the image bytes instead of JSON text.
                resp = WebJson.SendGetBytes(urlDevice + "save_screenshot", cmd, session);

            

                if (resp != null)
                {
                    using (var ms = new MemoryStream(resp))
                    using (var img = Image.FromStream(ms))
                    {
                        // Copied into a new Bitmap so the result does not depend on the stream,
                        // which is disposed on return.
                        return new Bitmap(img);
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }

        public Response CancelRemoteCapture()
        {
            string resp = null;
            try
            {
                string cmd = "";
                resp = WebJson.Send(urlDevice + "cancel_remote_enroll", cmd, session);

                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return null;
        }
        /// <summary>
        /// One credential of a user: Tipo holds a TipoDispositivo value and Valor its text.
        /// </summary>
        public class Credencial
        {
            public int Tipo { get; set; }
            public string Valor { get; set; }
        }

        /// <summary>
        /// A device user with its credentials as built by getListaUsuarios.
        /// </summary>
        public class Usuario
        {
            public string Serial { get; set; }
            public long? IDUsuario { get; set; }

            public string Identificador { get; set; }

            public List<ControlIdController.Credencial> Credencial { get; set; }
        }

        public List<ControlIdController.Usuario> getListaUsuarios()
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    var dispoControlId = new DispositivoModuloRepository(dbContext);

                    // Returns null if users, cards or templates fail to load, so partial lists are
                    // never returned.
                    var resultado = this.LoadUsers();
                    if (resultado == null)
                        return null;

                    // Users that have a password, used to add a keypad credential.
                    var usuarios = resultado.users.Where(x => !string.IsNullOrWhiteSpace(x.password)).ToList();

                    var cartoes = this.LoadCards();

                    var templates = this.LoadTemplates();

                    if (cartoes == null || templates == null)
                        return null;

                    var listaUsuarios = new List<ControlIdController.Usuario>();

                    foreach (var item in resultado.users)
                    {
                        var usr = new ControlIdController.Usuario();

                        usr.IDUsuario = item.id;
                        usr.Identificador = item.name;
                        usr.Credencial = new List<ControlIdController.Credencial>();

                        var senhaUsuario = usuarios.FirstOrDefault(x => x.id == usr.IDUsuario);
                        if (senhaUsuario != null)
                        {
                            var crPass = new ControlIdController.Credencial();
                            crPass.Tipo = (int)TipoDispositivo.Teclado;
                            // The keypad credential carries the password field exactly as loaded
                            // from the device.
                            crPass.Valor = senhaUsuario.password;
                            usr.Credencial.Add(crPass);
                        }

                        var cards = cartoes.cards.Where(x => x.user_id == usr.IDUsuario).ToList();
                        foreach (var card in cards)
                        {
                            ControlIdController.Credencial cr = new ControlIdController.Credencial();
                            cr.Tipo = (int)TipoDispositivo.Rfid;
                            // A card credential carries the card number.
                            cr.Valor = card.value.ToString();
                            usr.Credencial.Add(cr);
                        }

                        var tmpls = templates.templates.Where(x => x.user_id == usr.IDUsuario).ToList();
                        foreach (var tmpl in tmpls)
                        {
                            ControlIdController.Credencial cr = new ControlIdController.Credencial();
                            cr.Tipo = (int)TipoDispositivo.Biometria;
                            // A biometric credential carries the template id, not the template
                            // data.
                            cr.Valor = tmpl.id.ToString();
                            usr.Credencial.Add(cr);
                        }

                        listaUsuarios.Add(usr);
                    }

                    return listaUsuarios;
                }

            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Erro ao obter lista de usuários: {e.Message} ----- {e.StackTrace}");
            }

            return null;
        }

        public void CarregarObjetos()
        {
            try
            {
                string cmd = "{\"object\": \"devices\"}";
                var resp = WebJson.Send(urlDevice + "load_objects", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public void AbrirCofre()
        {
            try
            {
                string cmd = "{\"actions\":[{\"action\": \"open_collector\", \"parameters\":\"\"}]}";
                WebJson.Send(urlDevice + "execute_actions", cmd, session);
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
            }
        }

        public Response DestroyAllObjects(string tipo)
        {
            string resp = null;
            try
            {
                // The condition id != 0 matches every object of the given type.
                string cmd = "{\"object\": \"" + tipo + "\", \"where\": {\"" + tipo + "\": {\"id\": {\"!=\": 0} }}}";
                resp = WebJson.Send(urlDevice + "destroy_objects", cmd, session);

                if (resp != null)
                {
                    return (Response)JsonConvert.DeserializeObject(resp, typeof(Response));
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"{e.Message} ----- {e.StackTrace}");
                TratarExcecaoControlId(e.Message);
            }

            return null;

        }

        #endregion

        private void TratarRespostaGravarEditarApagar(bool sucesso, string comando, int dispositivoIdLocal, DispositivoErroEscrita? erroId = null, string erroMensagem = null, bool marcarErro = false)
        {
            // The waiting caller is released first, so it resumes even if the database update
            // below throws.
            if (this.waitManager != null)
            {
                this.waitManager.Set();
                this.waitManager = null;
            }

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            using (var dispositivoRepositorio = new DispositivoModuloRepository(dbContext))
            {
                // The module is found by address, port and type; when none matches moduloId is 0.
                int moduloId = dbContext.Modulo.Where(x => x.ip == controladora.Ip && x.porta.ToString() == controladora.Porta && x.modulo_tipo_id == (int?)controladora.Tipo).Select(x => x.modulo).FirstOrDefault();
                dispositivoRepositorio.AtualizarDispositivoModulo(dispositivoIdLocal, moduloId, comando, sucesso, (int?)erroId, erroMensagem, marcarErro);
            }

            if (sucesso)
            {
                if (comando == "I")
                {
                    LogManager.Add(controladora, LogTipo.Info, $"Dispositivo cadastrado com sucesso");
                }
                else if (comando == "U")
                {
                    LogManager.Add(controladora, LogTipo.Info, $"Dispositivo editado com sucesso");
                }
                else if (comando == "D")
                {
                    LogManager.Add(controladora, LogTipo.Info, $"Dispositivo apagado com sucesso");
                }
            }
            else
            {
                if (comando == "I")
                    LogManager.Add(controladora, LogTipo.Warning, $"Não foi possível cadastrar o dispositivo");
                else if (comando == "U")
                    LogManager.Add(controladora, LogTipo.Warning, $"Não foi possível editar o dispositivo");
                else if (comando == "D")
                    LogManager.Add(controladora, LogTipo.Warning, $"Não foi possível apagar o dispositivo");

                using (var dbContext = new IntegradorDbContext())
                {
                    var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    // Ids of the condominium's groups whose equipamento_fabricante is 2.
                    var gruposControlID = dbContext.Grupo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(y => y.equipamento_fabricante == 2).Select(x => x.grupo).ToList();

                    // When the failed credential's person has no other active credential in those
                    // groups, the person's device user (found through MoradorModulo) is deleted.
                    if (!dbContext.Dispositivo.Any(x => x.morador_id_local == dispositivo.morador_id_local && x.visitante_id_local == dispositivo.visitante_id_local && x.autorizacao_acesso_id_local == dispositivo.autorizacao_acesso_id_local && x.ativo && x.id_local != dispositivoIdLocal && gruposControlID.Contains((int)x.grupo_id)))
                    {
                        // The userid is parsed as a number; when no row matches, usuarioId is 0.
                        long? usuarioId = dbContext.MoradorModulo.Where(x => (dispositivo.morador_id_local != null ? x.morador_id_local == dispositivo.morador_id_local : false) ||
                        (dispositivo.visitante_id_local != null ? x.visitante_id_local == dispositivo.visitante_id_local : false)).ToList().Select(x => long.Parse(x.userid)).FirstOrDefault();

                        LogManager.Add(controladora, LogTipo.Info, $"Apagando usuário de morador_modulo userid {usuarioId}, dispositivo_id_local {dispositivoIdLocal}");
                        // this.waitManager was cleared above, so this deletion has no caller to
                        // release.
                        this.DestroyUser(new User() { id = usuarioId }, null, ref this.waitManager);
                    }
                }
            }
        }

        /// <summary>
        /// Parses the exception message as a device error; a non-JSON message gives null.
        /// </summary>
        private ResponseError TratarExcecaoControlId(string excecao)
        {
            if (excecao != null)
            {
                try
                {
                     ResponseError retorno = (ResponseError)JsonConvert.DeserializeObject(excecao, typeof(ResponseError));
                    if (retorno != null && retorno.error == "Invalid session")
                    {
                        // An "Invalid session" error runs the whole Conectar sequence again, login
                        // and configuration included.
                        this.Conectar();
                    }
                    return retorno;

                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        public void CarregarEventosOff()
        {
            try
            {
                DateTime dataIntegrador = DateTime.Now;

                using (var dbContext = new IntegradorDbContext())
                {
                    var modulo = dbContext.Modulo.Where(x => x.modulo == controladora.ModuloId).FirstOrDefault();

                    // Reading starts at the last read time, else at the module's earliest stored
                    // event, else at the module's insert date.
                    DateTime? data = modulo.data_ultima_leitura;

                    if (!data.HasValue)
                        data = dbContext.Evento.Where(x => x.modulo == modulo.modulo).Select(x => (DateTime?)x.data).OrderBy(x => x).ToList().FirstOrDefault();

                    LogManager.Add(controladora, LogTipo.Info, $"Evento - Iniciando leitura de evento com data superior a {data}");

                    data = data ?? modulo.dt_insert;

                    List<AccessLogs> eventos = new List<AccessLogs>();
                    int offset = 0;

                    // Reads pages of 100 logs: with 250 logs the offsets are 0, 100 and 200, and
                    // the 50-entry third page ends the loop.
                    while (true)
                    {
                        var returnEvents = this.LoadEventosFromDate(data.Value, LIMITE_EVENTOS_POR_REQUISICAO, offset);
                        
                        if (returnEvents == null || returnEvents.access_logs == null)
                        {
                            // A failed page stops the whole import before SaveChanges, so nothing
                            // is stored and the last read time stays as it was.
                            return;
                        }

                        eventos.AddRange(returnEvents.access_logs);

                        if (returnEvents.access_logs.Count() < LIMITE_EVENTOS_POR_REQUISICAO)
                            break;

                        offset += LIMITE_EVENTOS_POR_REQUISICAO;
                    }

                    LogManager.Add(controladora, LogTipo.Info, $"Evento -  quantidade de eventos encontrados: {eventos.Count()}");

                    int contEnviarEventos = 1;

                    if (eventos.Count() != 0)
                    {
                        // Logs whose device id is already stored as id_equipamento for this module
                        // are skipped.
                        var eventosBanco = dbContext.Evento.Where(x => x.modulo == modulo.modulo).Select(x => x.id_equipamento).ToList();
                        var eventosASeremSalvos = eventos.Where(x => !eventosBanco.Contains(x.id)).ToList();

                        foreach (AccessLogs evento in eventosASeremSalvos)
                        {
                            int portal_id = 1;

                            if (!String.IsNullOrWhiteSpace(evento.portal_id.ToString()))
                                portal_id = evento.portal_id;

                            // Events 11 and 12 are not stored.
                            if (evento.@event != 11 && evento.@event != 12)
                            {
                                String origem = this.GetOrigemEvento(evento.identifier_id);
                                TipoDispositivo? tipoOrigem = this.GetTipoDispositivoFromIdentifierId(origem, evento.identifier_id);
                                if (!tipoOrigem.HasValue)
                                    continue;
                                int tipoDispositivo = (int)tipoOrigem.Value;

                                if (tipoDispositivo != (int)TipoDispositivo.Push)
                                {
                                    string serial;

                                    // Event 3 uses the logged card number as the serial; other
                                    // events look up the user's credential of the same type
                                    // through MoradorModulo, and "0" is stored when none is found.
                                    if (evento.@event == 3)
                                    {
                                        serial = evento.card_value.ToString();
                                    }
                                    else
                                    {
                                        var dispositivo = (from disp in dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                                                           from dispControlId in dbContext.MoradorModulo
                                                           where ((dispControlId.morador_id_local != null && disp.morador_id_local == dispControlId.morador_id_local) ||
                                                                   (dispControlId.visitante_id_local != null && disp.visitante_id_local == dispControlId.visitante_id_local) ||
                                                                   (dispControlId.autorizacao_acesso_id_local != null && disp.autorizacao_acesso_id_local == dispControlId.autorizacao_acesso_id_local)) &&
                                                                   dispControlId.userid == evento.user_id.ToString() &&
                                                                   disp.tipo_id == tipoDispositivo
                                                           select disp).FirstOrDefault();
                                        if (dispositivo != null)
                                        {
                                            serial = dispositivo.serial;
                                        }
                                        else
                                        {
                                            serial = "0";
                                        }
                                    }

                                    LogManager.Add(controladora, LogTipo.Info, $"Evento -  salvando evento com data {this.GetDate(evento.time)} - {contEnviarEventos} de {eventosASeremSalvos.Count()} eventos");
                                    contEnviarEventos++;

                                    // Stored with receptor 1, receptor type "FC" for iDFaceMax and
                                    // "STR" for others, and the log's portal as output.
                                    EventoController.Add
                                    (
                                        null,
                                        evento.@event,
                                        tipoDispositivo,
                                        serial,
                                        controladora.ModuloId,
                                        1,
                                        modulo.modelo == (int)ControlIdModelo.iDFaceMax ? "FC" : "STR",
                                        portal_id,
                                        this.GetDate(evento.time),
                                        false,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null,
                                        null
                                    );
                                }
                            }
                        }

                        // The next read starts at the newest fetched log, skipped events included;
                        // because the filter is ">=", that log is read again and then dropped by
                        // the id check.
                        modulo.data_ultima_leitura = new DateTime?(this.GetDate(eventos.Max(x => x.time)));
                    }
                    else
                    {
                        // With no new logs only the last interaction time is updated.
                        modulo.data_ultima_interacao = new DateTime?(dataIntegrador);
                    }

                    dbContext.SaveChanges();
                }
            }
            catch (Exception e)
            {
                LogManager.Add(controladora, LogTipo.Error, $"Evento - Erro ao carregar eventos off: {e.Message} ----- {e.StackTrace}");
            }
        }

        public void CreateAdmin()
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    // Role 1 for every condominium except the one with id 948, which gets role 0.
                    int role = 1;
                    if (GlobalVariables.ID_CONDOMINIO == 948)
                        role = 0;

                    var pessoa = dbContext.Pessoa.FirstOrDefault(x => x.pessoa == GlobalVariables.PESSOA_ADMINCA);
                    // A missing admin person makes this throw, which is only logged.
                    var nomePessoa = pessoa.nome;

                    var user = new User()
                    {
                        id = GlobalVariables.MORADOR_MODULO_ADMINCA,
                        name = nomePessoa,
                        registration = "",
                        password = "",
                        salt = ""
                    };

                    // The device hashes a fixed password; on failure the user is sent with empty
                    // password and salt.
                    var resp = this.GerarSenhaHash("0000");

                    if (resp == null)
                        LogManager.Add(this.controladora, LogTipo.Warning, $"Erro ao gerar senha para usuário admin");
                    else
                    {
                        user.password = resp.password;
                        user.salt = resp.salt;
                    }

                    // ManualReset handle wrapped in a WaitManager with the command timeout, passed
                    // to the create calls.
                    EventWaitHandle waitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
                    var _waitManager = new WaitManager(ref waitHandle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);

                    // A failed create, e.g. when the admin id already exists on the device, falls
                    // back to updating that user.
                    if (CreateUser(user, null, ref _waitManager) == null)
                        ModifyUser(user, null, ref _waitManager);

                    CreateUserRole(new UserRole()
                    {
                        user_id = GlobalVariables.MORADOR_MODULO_ADMINCA,
                        role = role
                    }, ref _waitManager);
                }
            }
            catch (Exception e)
            {
                LogManager.Add(this.controladora, LogTipo.Error, $"Erro ao criar usuário admin: {e.Message} ----- {e.StackTrace}");
            }
        }

        public long CalculateDeviceId(string serial)
        {
            // Reads the serial as a base-36 number: "1A" gives 1 × 36 + 10 = 46; long serials can
            // overflow silently, since the arithmetic is unchecked by default.
            long result = 0;

            // Itera pelos caracteres do serial
            foreach (char current_char in serial)
            {
                // Converte o caractere para valor numérico
                long value = ConvertCharToDigit(current_char);

                // Multiplica o resultado acumulado por 36 e adiciona o valor do caractere atual
                result = (result * 36) + value;
            }

            return result;
        }

        public int ConvertCharToDigit(char c)
        {
            // Digits map to 0–9 and letters, upper or lower case, to 10 and up ('A' is 10, 'Z' is
            // 35); any other character throws.
            if (char.IsDigit(c))
            {
                return c - '0';
            }
            else if (char.IsLetter(c))
            {
                return char.ToUpper(c) - ('A' - 10);
            }
            else
            {
                throw new ArgumentException("Invalid character in serial");
            }
        }

        #region IDisposable Members

        public void Dispose()
        {
            // Stops the keep-alive loop after its current 10-second wait; the session is left as
            // it is.
            this.conectado = false;
        }
        #endregion

        /// <summary>
        /// A devices object on the controller, as loaded by GetDevices.
        /// </summary>
        public class Device
        {
            public long id { get; set; }

            public string name { get; set; }

            public string ip { get; set; }

            public string public_key { get; set; }

        }

        public class RtnLoadDevices
        {
            public List<Device> devices { get; set; }
        }
    }
}
