/*
 * Drives one access-control device through its HTTP JSON API. It logs in and keeps a session
 * alive, configures online and monitor modes, and sends actions such as door, turnstile and
 * reboot. It also creates, modifies, deletes and loads objects such as users, cards, templates and
 * face images. Conectar must run first, because it builds urlDevice and gets the session token
 * that every later request sends. A background loop polls system information and, when a poll
 * fails, goes back into the login cycle through Reconectar. Writes tied to a local device record
 * report their outcome through TratarRespostaGravarEditarApagar, which updates the database,
 * releases any stored WaitManager and may delete the user on the device when a write fails.
 */
using MiveMex.Enumeration;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Model;
using MiveMex.Model.ControlId;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Support;
using MiveMex.Support.ControlId;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.CompilerServices;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace MiveMex.Controller.ControlId
{
    /// <summary>
    /// All state lives in instance fields, so each instance keeps its own session, base URL and
    /// polling loop for the controladora passed to its constructor.
    /// </summary>
    public class ControlIdController : IDisposable
    {
        /// <summary>
        /// Connection settings read by every method: IP, port, SSL flag, credentials, model and
        /// server address. The field is only assigned in the constructor.
        /// </summary>
        private ControladoraControlId controladora;
        /// <summary>
        /// Base address ending in a slash, built by Conectar. Each endpoint name is appended to it,
        /// so urlDevice + "login" is the full login URL.
        /// </summary>
        private string urlDevice;

        /// <summary>
        /// True after a successful login. It is cleared on a refused or failed login, on a failed
        /// poll and in Dispose. The keep-alive loop stops once it reads false.
        /// </summary>
        private bool conectado;

        /// <summary>
        /// WaitManager most recently handed to CreateObject or CreateFacialImage.
        /// TratarRespostaGravarEditarApagar signals it once and then sets the field to null, so one
        /// stored waiter is never signalled twice.
        /// </summary>
        private WaitManager waitManager;

        /// <summary>
        /// Only stores the configuration. No request is sent until Conectar is called.
        /// </summary>
        public ControlIdController(ControladoraControlId controladora)
        {
            this.controladora = controladora;
        }

        public ControladoraControlId GetControladoraControlId()
        {
            return controladora;
        }

        /// <summary>
        /// Session token taken from the login reply and sent with every request. Conectar sets it
        /// to null at the start of each attempt, and Reconectar keeps retrying while it stays null.
        /// </summary>
        private string session;

        private Task taskKeepAlive;

        /// <summary>
        /// True while a Reconectar retry loop is running. Nested or concurrent calls then return at
        /// once instead of starting a second loop.
        /// </summary>
        private bool reconectando;

        /// <summary>
        /// Guards only the test-and-set of reconectando, not the retry loop itself.
        /// </summary>
        private readonly object lockReconexao = new object();

        /// <summary>
        /// Counter raised by every KeepAlive call and by Dispose. A polling loop keeps going only
        /// while the value it captured is still the latest, so after each increment every older
        /// loop exits at its next check.
        /// </summary>
        private int geracaoKeepAlive;

        /// <summary>
        /// Builds the base URL, logs in and, on success, starts polling and pushes configuration to
        /// the device. Every failure path, whether a refused login or an exception, ends in
        /// Reconectar.
        /// </summary>
        public void Conectar()
        {
            try
            {
                // Cleared first so that a failed attempt leaves session null, which is the
                // condition Reconectar loops on.
                session = null;

                if (controladora.SSL)
                {
                    urlDevice = "https://" + controladora.Ip;
                    if (controladora.Porta != "443")
                    {
                        urlDevice += ":" + controladora.Porta;
                    }
                }
                else
                {
                    urlDevice = "http://" + controladora.Ip;
                    if (controladora.Porta != "80")
                    {
                        urlDevice += ":" + controladora.Porta;
                    }
                }
                urlDevice += "/";

                // Posts the stored credentials to the login endpoint. The string that comes back
                // is then searched for the session key.
                string strResponse = WebJson.Send(urlDevice + "login", "{\"login\":\"" + controladora.Login + "\",\"password\":\"" + controladora.Password + "\"}");

                // A reply without the word "session" counts as a refused login and takes the retry
                // path without throwing.
                if (strResponse.Contains("session"))
                {
                    // Splits the reply on double quotes and takes the fourth piece. For
                    // {"session":"abc"} the pieces are {, session, :, abc and }, so index 3 is
                    // abc. This works only while session is the first key with a quoted value.
                    session = strResponse.Split('"')[3];

                    LogManager.Add(controladora, LogTipo.INFORMACAO, "Conectado à controladora com IP " + controladora.Ip);

                    // Set before KeepAlive so the new polling loop's while condition holds from
                    // its first check.
                    conectado = true;

                    LogManager.AddLogModuloStatus(controladora, ModuloStatus.CONECTADO);

                    // Starts a fresh polling loop. Its generation number retires any loop left
                    // from an earlier session.
                    KeepAlive();

                    // Online mode and the event monitor are configured only when the device could
                    // be given a server id. Otherwise these settings are not sent at all.
                    if (VerificarServidor())
                    {
                        if (controladora.ValidacaoOnline)
                        {
                            // In online validation mode the device goes online with template
                            // extraction and local identification turned off, and IDFACE models
                            // also get legacy QR mode 0.
                            AtivarModoOnline(true);
                            AtivarExtracaoTemplate(false);
                            AtivarIdentificacaoLocal(false);
                            if (controladora.Modelo == ControlIdModelo.IDFACE)
                            {
                                SetQRLegacyMode(0);
                            }
                        }
                        else
                        {
                            // Without online validation, only the online flag is turned off.
                            // Template extraction, local identification and the QR mode are not
                            // sent.
                            AtivarModoOnline(false);
                        }

                        // Points the device's event monitor at the configured server with a
                        // timeout of 5000. ServidorPorta must have a value: if it is null, .Value
                        // throws here in Conectar, and the catch below marks the device
                        // disconnected and starts reconnecting.
                        AtivarMonitor(true, 5000, controladora.ServidorIp, controladora.ServidorPorta.Value);
                    }

                    // Runs on every successful login, reconnects included, so the admin user is
                    // created or updated each time.
                    CreateAdmin();
                }
                else
                {
                    // Refused login: the status and the flag are set to disconnected before
                    // retrying.
                    LogManager.AddLogModuloStatus(controladora, ModuloStatus.DESCONECTADO);
                    conectado = false;
                    // Blocks this thread in the retry loop, unless another loop already owns it,
                    // in which case it returns at once.
                    Reconectar();
                }
            }
            catch (Exception ex)
            {
                // Any exception from the login request or from the configuration calls after it is
                // logged with its stack trace and leads to a reconnect.
                LogManager.Add(controladora, LogTipo.EXCECAO, "Não foi possível conectar: " + ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(controladora, ModuloStatus.DESCONECTADO, ex);
                conectado = false;
                Reconectar();
            }
        }

        /// <summary>
        /// Retries login every 10 seconds until a session exists. When Conectar fails inside this
        /// loop it calls Reconectar again, which returns at once because reconectando is already
        /// true, so only this outer loop retries. The do-while always waits and calls Conectar at
        /// least once.
        /// </summary>
        private void Reconectar()
        {
            lock (lockReconexao)
            {
                if (reconectando)
                {
                    return;
                }

                reconectando = true;
            }

            do
            {
                Thread.Sleep(10000);
                Conectar();
            } while (session == null);
            
            // Cleared only after a login has succeeded. Until then, any other call to Reconectar
            // returns without waiting for the retry to finish.
            reconectando = false;
        }

        public void KeepAlive()
        {
            // StartNew with an async lambda returns a Task<Task>. taskKeepAlive holds the outer
            // task, which completes at the first await, not when polling stops. The loop polls
            // every 10 seconds while conectado is true. A failed poll clears conectado and
            // reconnects, and that successful Conectar starts a new KeepAlive loop, which ends
            // this one.
            int geracao = Interlocked.Increment(ref geracaoKeepAlive);
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    // Polls first and then waits, so the first check happens as soon as the loop
                    // starts. A failed poll runs Reconectar on this loop's thread, which can hold
                    // the thread for the whole retry period.
                    LerInformacoes();
                    await Task.Delay(10000);
                } while (conectado && geracao == Volatile.Read(ref geracaoKeepAlive));
            });
        }

        /// <summary>
        /// Returns true only when the device ends up told which server id to use. With no stored
        /// server id, it registers the server as a device object, uses the first id returned and
        /// saves it. If no active module record matches, or the registration fails, it returns
        /// false.
        /// </summary>
        private bool VerificarServidor()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                // The match uses active state, IP, the port compared as text and the controller
                // module type. The port text must equal the configured string exactly, so 8080
                // matches "8080" but not " 8080".
                Modulo modulo = dbContext.Modulo.FirstOrDefault(x => x.ativo && x.ip == controladora.Ip && x.porta.ToString() == controladora.Porta && x.modulo_tipo_id == (int)Enumeration.ModuloTipo.CONTROLADORA_CONTROLID);

                if (modulo != null)
                {
                    if (!modulo.servidor_id.HasValue)
                    {
                        //Registra o servidor na controladora
                        Model.ControlId.Response response = CriarDevice("Servidor " + modulo.servidor_ip, modulo.servidor_ip, modulo.servidor_porta.Value, modulo.public_key);
                        // A null reply or an empty id list means the server could not be
                        // registered. Nothing is saved and no server id is sent.
                        if (response != null && response.ids.Any())
                        {
                            DefinirServidor(response.ids.FirstOrDefault());
                            // Stores the id so that later logins take the else branch and reuse it
                            // instead of registering again.
                            modulo.servidor_id = response.ids.FirstOrDefault();
                            dbContext.SaveChanges();
                            return true;
                        }

                        return false;
                    }
                    else
                    {
                        // A server id already stored is simply re-sent on every login.
                        DefinirServidor(modulo.servidor_id.Value);
                        return true;
                    }
                }

                return false;
                
            }
        }

        public void AcionarRele(short rele)
        {
            try
            {
                // Builds the door action with the relay number as its door parameter, for example
                // door=2 for rele 2.
                string jsonObject = $"{{\"actions\":[{{\"action\": \"door\", \"parameters\":\"door={rele}\"}}]}}";

                WebJson.Send(urlDevice + "execute_actions", jsonObject, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public void AcionarSecBox(short rele)
        {
            try
            {
                // Posts a sec_box action to the same execute_actions endpoint. Failures are only
                // logged.
                string jsonObject = $"{{\"actions\":[{{\"action\": \"sec_box\", \"parameters\":\"id=65793, reason=3\"}}]}}";

                WebJson.Send(urlDevice + "execute_actions", jsonObject, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Libera um sentido ou ambos para catracas Control iD
        /// </summary>
        /// <param name="sentido">0=Ambos, 1=Horário, 2=Anti-horário</param>
        public void LiberarGiroCatraca(short sentido)
        {
            try
            {
                // Values other than 0, 1 and 2 send nothing and raise no error.
                if (sentido == 1) //CLOCKWISE
                {
                    WebJson.Send(urlDevice + "execute_actions", "{\"actions\":[{\"action\": \"catra\", \"parameters\":\"allow=clockwise\"}]}", session: session);
                }
                else if (sentido == 2) //ANTICLOCKWISE
                {
                    WebJson.Send(urlDevice + "execute_actions", "{\"actions\":[{\"action\": \"catra\", \"parameters\":\"allow=anticlockwise\"}]}", session: session);
                }
                else if (sentido == 0) //Ambos
                {
                    WebJson.Send(urlDevice + "execute_actions", "{\"actions\":[{\"action\": \"catra\", \"parameters\":\"allow=both\"}]}", session: session);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public void DefinirDataHora(DateTime dataHora)
        {
            try
            {
                // Sends the DateTime's own parts with no time-zone conversion, so the device is
                // set to the clock dataHora is expressed in. Numbers are written without padding,
                // for example 5 for May.
                string date = "{" +
                    "\"day\":" + dataHora.Day + ""
                    + ",\"month\":" + dataHora.Month + ""
                    + ",\"year\":" + dataHora.Year + ""
                    + ",\"hour\":" + dataHora.Hour + ""
                    + ",\"minute\":" + dataHora.Minute + ""
                    + ",\"second\":" + dataHora.Second + ""
                    + "}";

                WebJson.Send(urlDevice + "set_system_time", date, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Failures are logged and conectado is left as it is. A reboot that drops the link is
        /// picked up by the next poll.
        /// </summary>
        public void Reiniciar()
        {
            try
            {
                WebJson.Send(urlDevice + "reboot", session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Called by the keep-alive loop. Any reply that reaches the deserializer marks the module
        /// connected, and the parsed content is not used further. An exception from the request or
        /// from parsing marks it disconnected and enters Reconectar. A null reply changes nothing.
        /// </summary>
        public void LerInformacoes()
        {
            try
            {
                string strResponse = WebJson.Send(urlDevice + "system_information", session: session);

                if (strResponse != null)
                {
                    var response = (ResponseSystemInformation)JsonConvert.DeserializeObject(strResponse, typeof(ResponseSystemInformation));

                    LogManager.AddLogModuloStatus(controladora, ModuloStatus.CONECTADO);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(controladora, ModuloStatus.DESCONECTADO, ex);
                conectado = false;
                Reconectar();
            }
        }

        /// <summary>
        /// Enabling writes request_timeout, hostname, port and the fixed notifications path, all as
        /// JSON strings. For example, port 8080 is sent as "8080".
        /// </summary>
        public void AtivarMonitor(bool ativar, int timeout, string hostname, int port)
        {
            try
            {
                string monitorActive = "";
                if (ativar)
                {
                    monitorActive = "{\"monitor\":{\"request_timeout\":\"" + timeout + "\", \"hostname\":\"" + hostname + "\", \"port\":\"" + port + "\", \"path\":\"ControlIdService/api/notifications\"}}";
                }
                else
                {
                    // Disabling sends empty hostname and port values and no timeout or path.
                    monitorActive = "{\"monitor\":{\"hostname\":\"\", \"port\":\"\"}}";
                }

                WebJson.Send(urlDevice + "set_configuration", monitorActive, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public void AtivarExtracaoTemplate(bool ativar)
        {
            try
            {
                // Sets online_client.extract_template to "1" or "0". The flag is sent as a string,
                // not a boolean.
                string onlineClient = "{\"online_client\":{\"extract_template\":\""+ (ativar ? "1" : "0") + "\"}}";

                WebJson.Send(urlDevice + "set_configuration", onlineClient, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        
        public void AtivarIdentificacaoLocal(bool ativar)
        {
            try
            {
                // Sets general.local_identification. Conectar turns it off in online validation
                // mode.
                string localIdentification = "{\"general\":{\"local_identification\":\"" + (ativar ? "1" : "0") + "\"}}";

                WebJson.Send(urlDevice + "set_configuration", localIdentification, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The setting lives in a different configuration section depending on the model: face_id
        /// for IDFACE and barras for every other model.
        /// </summary>
        public void SetQRLegacyMode(int mode)
        {
            try
            {
                string config = "";
                if (controladora.Modelo == ControlIdModelo.IDFACE)
                {
                    config = "face_id";
                }
                else
                {
                    config = "barras";
                }

                // mode is written as text inside the section, so 0 becomes
                // "qrcode_legacy_mode_enabled":"0".
                string legacyClient = "{\""+ config + "\":{\"qrcode_legacy_mode_enabled\":\"" + mode + "\"}}";

                WebJson.Send(urlDevice + "set_configuration", legacyClient, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sets general.online. Conectar calls it with true only when online validation is
        /// configured, and with false otherwise.
        /// </summary>
        public void AtivarModoOnline(bool ativar)
        {
            try
            {
                string onlineMode = "{\"general\":{\"online\":\"" + (ativar ? "1" : "0") + "\"}}";

                WebJson.Send(urlDevice + "set_configuration", onlineMode, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Sends the key as the password field and logs the raw reply, so the upgrade result can be
        /// read in the log. Nothing is parsed.
        /// </summary>
        public void UpgradeEnterprise(string chave)
        {
            try
            {
                string jsonChave = $"{{\"password\":\"{chave}\"}}";
                string result = WebJson.Send(urlDevice + "idflex_upgrade_enterprise", jsonChave, session: session);
                LogManager.Add(controladora, LogTipo.INFORMACAO, "Upgrade Enterprise: " + result);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tells the device which registered device object is the server. VerificarServidor calls
        /// it on each login with either the stored id or a newly created one.
        /// </summary>
        public void DefinirServidor(long serverId)
        {
            try
            {
                string serverParams = $"{{\"online_client\":{{\"server_id\":\"{serverId}\"}}}}";
                WebJson.Send(urlDevice + "set_configuration", serverParams, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Registers the server as a devices object whose ip field points at hostname:port under
        /// /ControlIdService. A null publicKey is sent as an empty string. It returns null on
        /// failure, and unlike CreateObject it does not check for an expired session or update any
        /// local record.
        /// </summary>
        public Model.ControlId.Response CriarDevice(string name, string hostname, int port, string publicKey)
        {
            try
            {
                string serverObject = "{" +
                "\"object\": \"devices\"," +
                "\"values\": [" +
                "{" +
                "\"name\": \"" + name + "\"," +
                "\"ip\": \"http://" + hostname + ":" + port + "/ControlIdService\"," +
                "\"public_key\": \"" + (publicKey == null ? "" : publicKey) + "\"" +
                "}]}";

                string responseServer = WebJson.Send(urlDevice + "create_objects", serverObject, session: session);

                if (responseServer != null)
                {
                    // The returned ids are what VerificarServidor uses as the server id.
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(responseServer, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Each Create* wrapper only picks the object type name the device API expects and forwards
        /// to CreateObject, where the request and outcome rules live.
        /// </summary>
        public Model.ControlId.Response CreateCard(Card card, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return CreateObject("cards", card, ref waitManager, dispositivoIdLocal);
        }

        /// <summary>
        /// Builds the same devices object as CriarDevice but through CreateObject. A null public
        /// key is therefore left out of the JSON instead of being sent as an empty string.
        /// </summary>
        public Model.ControlId.Response CreateDevice(string name, string hostname, int port, string publicKey, ref WaitManager waitManager)
        {
            var tipo = "devices";
            var obj = new Device
            {
                name = name,
                ip = "http://" + hostname + ":" + port + "/ControlIdService",
                public_key = publicKey
            };

            return CreateObject(tipo, obj, ref waitManager);
        }

        public Model.ControlId.Response CreateTemplate(Template template, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return CreateObject("templates", template, ref waitManager, dispositivoIdLocal);
        }

        /// <summary>
        /// dispositivoIdLocal may be null, as in CreateAdmin. In that case no local record is
        /// updated.
        /// </summary>
        public Model.ControlId.Response CreateUser(User user, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            return CreateObject("users", user, ref waitManager, dispositivoIdLocal);
        }

        public Model.ControlId.Response CreateUserRole(UserRole userRole, ref WaitManager waitManager)
        {
            return CreateObject("user_roles", userRole, ref waitManager);
        }

        public Model.ControlId.Response CreateTimeSpans(Model.ControlId.TimeSpans timeSpan, ref WaitManager waitManager)
        {
            return CreateObject("time_spans", timeSpan, ref waitManager);
        }

        public Model.ControlId.Response CreateTimeZones(Model.ControlId.TimeZones timeZone, ref WaitManager waitManager)
        {
            return CreateObject("time_zones", timeZone, ref waitManager);
        }

        public Model.ControlId.Response CreateAccessRules(AccessRules accessRule, ref WaitManager waitManager)
        {
            return CreateObject("access_rules", accessRule, ref waitManager);
        }

        public Model.ControlId.Response CreateAccessRulesTimeZones(AccessRuleTimeZones accessRuleTimeZone, ref WaitManager waitManager)
        {
            return CreateObject("access_rule_time_zones", accessRuleTimeZone, ref waitManager);
        }

        public Model.ControlId.Response CreateUserAccessRules(UserAccessRules userAccessRules, ref WaitManager waitManager)
        {
            return CreateObject("user_access_rules", userAccessRules, ref waitManager);
        }

        public Model.ControlId.Response CreateUserGroup(UserGroup userGroup, ref WaitManager waitManager)
        {
            return CreateObject("user_groups", userGroup, ref waitManager);
        }

        /// <summary>
        /// Downloads the image from the image server and sends it base64-encoded in a one-item
        /// user_images list. waitManager is not stored here, so this call releases no waiter.
        /// </summary>
        public Model.ControlId.Response CreateUserImage(long user_id, string image_path, ref WaitManager waitManager)
        {
            string strResponse = null;

            try
            {
                // Replace swaps every "p-" in the path for "g-", not only the first one. The
                // download times out after 30 seconds.
                var webRequest = (HttpWebRequest)WebRequest.Create(GlobalVariables.URL_VDS + image_path.Replace("p-", "g-"));
                webRequest.AllowWriteStreamBuffering = true;
                webRequest.Timeout = 30 * 1000;

                using (var stream = webRequest.GetResponse().GetResponseStream())
                {
                    using (var ms = new MemoryStream())
                    {
                        stream.CopyTo(ms);
                        // The whole image is encoded into the JSON body, so the body is about four
                        // thirds of the image size.
                        string jsonObject = "{\"user_images\": [{\"user_id\": " + user_id + ", \"image\": \""+ Convert.ToBase64String(ms.ToArray()) + "\"}]}";

                        strResponse = WebJson.Send(urlDevice + "user_set_image_list", jsonObject, session: session);
                        if (strResponse != null)
                        {
                            return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Uploads one face image for user_id. With dispositivoIdLocal set, the device's reply is
        /// recorded straight away. The caller's waitManager is stored first so that recording the
        /// result releases it.
        /// </summary>
        public ResponseFace CreateFacialImage(long user_id, string image_path, bool cadastroFacial, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            this.waitManager = waitManager;

            try
            {
                byte[] fileBytes = null;
                // An existing local file is read directly. Any other path is treated as a path on
                // the image server.
                if (File.Exists(image_path)) //caminho local
                {
                    fileBytes = File.ReadAllBytes(image_path);
                }
                else //path para ImageServer
                {
                    // The version parameter carries the current time to the second, so every
                    // request URL is different. The download times out after 5 seconds.
                    var webRequest = (HttpWebRequest)WebRequest.Create(GlobalVariables.URL_VDS + image_path.Replace("p-", "g-") + "?version=" + DateTime.Now.ToString("yyyyMMddHHmmss"));
                    webRequest.AllowWriteStreamBuffering = true;
                    webRequest.Timeout = 5 * 1000;

                    using (var stream = webRequest.GetResponse().GetResponseStream())
                    {
                        using (var ms = new MemoryStream())
                        {
                            stream.CopyTo(ms);
                            fileBytes = ms.ToArray();
                        }
                    }
                }

                string parameter = "user_id=" + user_id;

                if (cadastroFacial)
                {
                    // Appends the Unix time in whole seconds: ticks since the epoch divided by
                    // 10,000,000, truncated. For example, 15,000,000 ticks gives 1.
                    parameter += "&timestamp=" + (DateTime.UtcNow.Subtract(new DateTime(1970, 1, 1))).Ticks / 10000000 + "&match=1";
                }

                string strResponse = WebJson.SendImage(urlDevice + "user_set_image", parameter, fileBytes, session: session);

                // A null reply reaches the deserializer here and throws, which sends control to
                // the general catch below.
                var response = (ResponseFace)JsonConvert.DeserializeObject(strResponse, typeof(ResponseFace));

                if (dispositivoIdLocal != null)
                {
                    // Success is read from the reply's success flag, not from whether the request
                    // returned.
                    if (response != null && response.success)
                    {
                        TratarRespostaGravarEditarApagar(true, "I", (int)dispositivoIdLocal); //Para facial, a resposta é imediata (síncrona)
                    }
                    else
                    {
                        // Errors are joined as "code - message", with the matched user id added
                        // when info is present, and separated by "; ". Two errors, 3 and 7, give
                        // "3 - a; 7 - b". The first error code becomes erroId, and marcarErro is
                        // true when any code lies between 2 and 9.
                        string erro = "";
                        foreach (var e in response.errors)
                        {
                            erro += e.code + " - " + e.message + (e.info != null ? ", user_id " + e.info.match_user_id : "") + (e != response.errors.Last() ? "; " : "");
                        }
                        TratarRespostaGravarEditarApagar(false, "I", (int)dispositivoIdLocal, (DispositivoErroEscrita)response.errors.FirstOrDefault().code, erro, (new int[]{ 2,3,4,5,6,7,8,9}).Intersect(response.errors.Select(x => x.code).ToArray()).Any());
                        LogManager.Add(controladora, LogTipo.ERRO, "Erro ao escrever facial: " + erro);
                    }
                }                

                if (response != null)
                {                    
                    return response;
                }
            }
            catch (Exception ex) when (ex.Message.Contains("Image too short"))
            {
                // An "Image too short" reply is recorded as IMAGE_TOO_SHORT with marcarErro set.
                // It is not written to the exception log and does not trigger a session check.
                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(false, "I", (int)dispositivoIdLocal, DispositivoErroEscrita.IMAGE_TOO_SHORT,
                        "Image too short. Minimum size expected is 160x160.", true);
                }
            }
            catch (Exception ex)
            {
                // Any other failure is recorded as a plain failure. TratarExcecaoControlId then
                // logs in again if the session has expired.
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(false, "I", (int)dispositivoIdLocal);
                }
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Deletes the face image of user id. Success is recorded as soon as the request returns,
        /// before the reply is parsed.
        /// </summary>
        public Model.ControlId.Response DestroyFacialImage(long? id, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            string strResponse = null;

            try
            {
                // A null id is written as nothing, which leaves "user_id": with no value in the
                // JSON.
                string jsonObject = "{\"user_id\": " + id + "}";

                strResponse = WebJson.Send(urlDevice + "user_destroy_image", jsonObject, session: session);

                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(true, "D", (int)dispositivoIdLocal);
                }

                if (strResponse != null)
                {
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                // The error body is parsed before the outcome is recorded, so that code 1 can be
                // counted as a successful deletion.
                var exbody = TratarExcecaoControlId(ex.Message);
                if (dispositivoIdLocal != null)
                {
                    if(exbody != null && exbody.code == 1) //imagem já removida da controladora
                    {
                        TratarRespostaGravarEditarApagar(true, "D", (int)dispositivoIdLocal);
                    }
                    else
                    {
                        TratarRespostaGravarEditarApagar(false, "D", (int)dispositivoIdLocal);
                    }
                }
            }

            return null;
        }

        public ResponseFaceRead GetFacialImageList(long[] ids)
        {
            string strResponse = null;

            try
            {
                // ids are joined with ", ", so {3, 7} becomes [3, 7]. An empty array sends an
                // empty list.
                var sids = string.Join(", ", ids); //{"user_ids": [0, 1, 2] }

                string jsonObject = "{\"user_ids\": ["+ sids + "]}";

                strResponse = WebJson.Send(urlDevice + "user_get_image_list", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (ResponseFaceRead)JsonConvert.DeserializeObject(strResponse, typeof(ResponseFaceRead));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Returns the parsed user image list, or null when the reply is null or any step throws.
        /// </summary>
        public ResponseUserListImage GetUserListImages()
        {
            string strResponse = null;

            try
            {
                string jsonObject = "{\"get_timestamp \": 0}";

                strResponse = WebJson.Send(urlDevice + "user_list_images", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (ResponseUserListImage)JsonConvert.DeserializeObject(strResponse, typeof(ResponseUserListImage));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Shared by every Create* wrapper. It posts obj as the only element of values, leaving out
        /// null properties. With dispositivoIdLocal set, success is recorded as soon as the request
        /// returns without throwing, whatever the reply says. On an exception it logs and checks
        /// the session but records no outcome for the local record.
        /// </summary>
        private Model.ControlId.Response CreateObject(string tipo, object obj, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            // Stored so that a later TratarRespostaGravarEditarApagar can release the caller's
            // waiter. When dispositivoIdLocal is null, nothing in this call releases it.
            this.waitManager = waitManager;

            string strResponse = null;

            try
            {
                // For a card the body looks like {"object": "cards","values": [{...}]}, with the
                // serialized card inside the brackets.
                var jsonObject = "{" +
                    "\"object\": \"" + tipo + "\"," +
                    "\"values\": [" + JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) + "]" +
                    "}";

                strResponse = WebJson.Send(urlDevice + "create_objects", jsonObject, session: session);

                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(true, "I", (int)dispositivoIdLocal);
                }

                if (strResponse != null)
                {
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// (long) on a null id throws before ModifyObject's try is entered, so the exception
        /// reaches the caller. This applies to all three Modify wrappers.
        /// </summary>
        public Model.ControlId.Response ModifyUser(User user, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            return ModifyObject("users", user, (long)user.id, ref waitManager, dispositivoIdLocal);
        }

        public Model.ControlId.Response ModifyCard(Card card, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return ModifyObject("cards", card, (long)card.id, ref waitManager, dispositivoIdLocal);
        }

        public Model.ControlId.Response ModifyTemplate(Template template, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return ModifyObject("templates", template, (long)template.id, ref waitManager, dispositivoIdLocal);
        }

        /// <summary>
        /// values is a single object, not an array as in CreateObject, and the where clause selects
        /// by id. Users with id 5 give {"object": "users","values": {...}, "where": {"users":
        /// {"id": 5 }}}. Success is recorded once the request returns. Unlike CreateObject, this
        /// method does not store waitManager.
        /// </summary>
        private Model.ControlId.Response ModifyObject(string tipo, object obj, long id, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            string strResponse = null;

            try
            {
                var jsonObject = "{" +
                    "\"object\": \"" + tipo + "\"," +
                    "\"values\": " + JsonConvert.SerializeObject(obj, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }) +
                    ", \"where\": {\"" + tipo + "\": {\"id\": " + id + " }}" +
                    "}";

                strResponse = WebJson.Send(urlDevice + "modify_objects", jsonObject, session: session);

                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(true, "U", (int)dispositivoIdLocal);
                }

                if (strResponse != null)
                {
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                if (dispositivoIdLocal != null)
                {
                    // A failed update is recorded as a failure, and that can delete the user on
                    // the device through the clean-up in TratarRespostaGravarEditarApagar.
                    TratarRespostaGravarEditarApagar(false, "U", (int)dispositivoIdLocal);
                }
                TratarExcecaoControlId(ex.Message);
            }

            return null;

        }

        /// <summary>
        /// Each Destroy wrapper passes the object's id. DestroyObject sends a null id as 0.
        /// </summary>
        public Model.ControlId.Response DestroyUser(User user, int? dispositivoIdLocal, ref WaitManager waitManager)
        {
            return DestroyObject("users", user.id, ref waitManager, dispositivoIdLocal);
        }

        public Model.ControlId.Response DestroyCard(Card card, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return DestroyObject("cards", card.id, ref waitManager, dispositivoIdLocal);
        }

        public Model.ControlId.Response DestroyTemplate(Template template, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            return DestroyObject("templates", template.id, ref waitManager, dispositivoIdLocal);
        }

        /// <summary>
        /// Success means changes &gt; 0 in the reply, so deleting an object that is already gone is
        /// recorded as a failure and can run the user clean-up. A null id is sent as 0.
        /// </summary>
        private Model.ControlId.Response DestroyObject(string tipo, long? id, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            string strResponse = null;

            try
            {
                var jsonObject = "{" +
                    "\"object\": \"" + tipo + "\"," +
                    "\"where\": {\"" + tipo + "\": {\"id\": " + id.GetValueOrDefault() + " }}" +
                    "}";

                strResponse = WebJson.Send(urlDevice + "destroy_objects", jsonObject, session: session);

                if (strResponse != null)
                {
                    var response = (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));

                    if (dispositivoIdLocal != null)
                    {
                        // The outcome is recorded only after a non-null reply is parsed. A null
                        // reply records nothing and returns null.
                        TratarRespostaGravarEditarApagar(response.changes > 0, "D", (int)dispositivoIdLocal);                        
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(false, "D", (int)dispositivoIdLocal);
                }
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Deletes cards by their value instead of their id. The value is written without quotes,
        /// so the device matches it as a number. Outcomes are recorded as in DestroyObject.
        /// </summary>
        public Model.ControlId.Response DestroyCardByNumber(Card card, ref WaitManager waitManager, int? dispositivoIdLocal = null)
        {
            string strResponse = null;

            try
            {
                var jsonObject = "{" +
                    "\"object\": \"cards\"," +
                    "\"where\": {\"cards\": {\"value\": " + card.value + " }}" +
                    "}";

                strResponse = WebJson.Send(urlDevice + "destroy_objects", jsonObject, session: session);

                if (strResponse != null)
                {
                    var response = (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));

                    if (dispositivoIdLocal != null)
                    {
                        TratarRespostaGravarEditarApagar(response.changes > 0, "D", (int)dispositivoIdLocal);
                    }

                    return response;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                if (dispositivoIdLocal != null)
                {
                    TratarRespostaGravarEditarApagar(false, "D", (int)dispositivoIdLocal);
                }
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Each Load* wrapper fetches every object of one type through LoadObjects. The type name
        /// picks the table and T picks the shape of the reply.
        /// </summary>
        public ResponseCard LoadCards()
        {
            return LoadObjects<ResponseCard>("cards");
        }

        public ResponseTemplate LoadTemplates()
        {
            return LoadObjects<ResponseTemplate>("templates");
        }

        public ResponseUserAccessRules LoadUserAccessRules()
        {
            return LoadObjects<ResponseUserAccessRules>("user_access_rules");
        }

        public ResponseTimeSpans LoadTimeSpans()
        {
            return LoadObjects<ResponseTimeSpans>("time_spans");
        }

        public ResponseTimeZones LoadTimeZones()
        {
            return LoadObjects<ResponseTimeZones>("time_zones");
        }

        public ResponseAccessRules LoadAccessRules()
        {
            return LoadObjects<ResponseAccessRules>("access_rules");
        }

        public ResponseAccessRuleTimeZones LoadAccessRuleTimeZones()
        {
            return LoadObjects<ResponseAccessRuleTimeZones>("access_rule_time_zones");
        }

        public ResponseUser LoadUsers()
        {
            return LoadObjects<ResponseUser>("users");
        }

        /// <summary>
        /// Loads access logs from the module's last event time onward, and returns null when the
        /// module has no last event time. The module is looked up by controladora.ModuloId, not by
        /// IP and port.
        /// </summary>
        public ResponseAccessLogs LoadEventos()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                Modulo modulo = dbContext.Modulo.Where(x => x.modulo == controladora.ModuloId).FirstOrDefault();

                if (modulo.data_ultimo_evento != null)
                {
                    var dataUltimoEvento = modulo.data_ultimo_evento.Value;
                    var unixStart = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
                    // The DateTime subtraction ignores Kind, so the stored value is treated as
                    // UTC. A value 100 seconds past the epoch gives timestamp 100.
                    var timestamp = (long)(dataUltimoEvento - unixStart).TotalSeconds;

                    return LoadEvents<ResponseAccessLogs>("access_logs", timestamp);
                }
            }
                    
            return null;
        }

        /// <summary>
        /// The filter uses &gt;=, so the log stamped exactly at the last event time is returned
        /// again. The where clause always names access_logs, whatever tipo is.
        /// </summary>
        private T LoadEvents<T>(string tipo, long? dataUltimoEvento)
        {
            string strResponse = null;

            try
            {
                var jsonObject = "{\"object\": \"" + tipo + "\", \"where\": {\"access_logs\": {\"time\": {\">=\":" + dataUltimoEvento +"} }}}";

                strResponse = WebJson.Send(urlDevice + "load_objects", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (T)JsonConvert.DeserializeObject(strResponse, typeof(T));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return default(T);
        }

        /// <summary>
        /// With no where clause the device returns every object of the type. A null reply or any
        /// error gives default(T), which is null for reference types.
        /// </summary>
        private T LoadObjects<T>(string tipo)
        {
            string strResponse = null;

            try
            {
                var jsonObject = "{\"object\": \"" + tipo + "\"}";

                strResponse = WebJson.Send(urlDevice + "load_objects", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (T)JsonConvert.DeserializeObject(strResponse, typeof(T));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return default(T);
        }

        /// <summary>
        /// Asks the device to hash senha and returns the password and salt from its reply. Any
        /// failure, including a null reply that ArgumentNullException stops from being parsed,
        /// gives null.
        /// </summary>
        public ResponseSenhaHash GerarSenhaHash(string senha)
        {
            try
            {
                var jsonObject = "{" +
                    "\"password\": \"" + senha + "\"" +
                    "}";

                string strResponse = WebJson.Send(urlDevice + "user_hash_password", jsonObject, session: session);

                return (ResponseSenhaHash)JsonConvert.DeserializeObject(strResponse, typeof(ResponseSenhaHash));
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Splits identifier_id big-endian. The top three bytes are read as ASCII text and the
        /// lowest byte is appended as a decimal number. For 0x62696F01, the bytes 0x62, 0x69 and
        /// 0x6F spell bio and 0x01 adds 1, giving bio1. Bytes above 0x7F decode as '?'.
        /// </summary>
        public string GetOrigemEvento(int identifier_id)
        {
            byte[] bytes = new byte[4];
            bytes[0] = (byte)(identifier_id >> 24);
            bytes[1] = (byte)(identifier_id >> 16);
            bytes[2] = (byte)(identifier_id >> 8);
            bytes[3] = (byte)identifier_id;

            var descricao = ASCIIEncoding.ASCII.GetString(new byte[] { bytes[0], bytes[1], bytes[2] });
            var id = bytes[3];

            return descricao + id;
        }

        /// <summary>
        /// Maps the text prefix from GetOrigemEvento to a credential type, testing prefixes in the
        /// order shown. An unknown prefix returns null, and a null origem throws.
        /// </summary>
        public TipoDispositivo? GetTipoDispositivoFromIdentifierId(string origem, long identifierId)
        {
            TipoDispositivo? t = null;

            if (origem.StartsWith("gui"))
            {
                t = TipoDispositivo.TECLADO;
            }
            else if (origem.StartsWith("bio"))
            {
                t = TipoDispositivo.BIOMETRIA;
            }
            else if (origem.StartsWith("rfi") || origem.StartsWith("win"))
            {
                t = TipoDispositivo.RFID;
            }
            else if (origem.StartsWith("uhf"))
            {
                t = TipoDispositivo.UHF;
            }
            else if (origem.StartsWith("bar") || origem.StartsWith("qrc"))
            {
                t = TipoDispositivo.LEITOR_CODIGO_BARRAS;
            }
            else if (origem.StartsWith("fac"))
            {
                t = TipoDispositivo.FINGERPRINT;
            }

            return t;
        }
        
        /// <summary>
        /// The capture id is sent as the user_id of the remote enroll request.
        /// </summary>
        public Model.ControlId.Response RemoteCaptureFingerprint(long idCapturaBiometria)
        {
            return RemoteCapture("biometry", idCapturaBiometria);
        }

        /// <summary>
        /// Starts a remote enrollment of the given type with save set to false. The result is the
        /// device's immediate reply, or null on failure.
        /// </summary>
        public Model.ControlId.Response RemoteCapture(string tipo, long user_id)
        {
            string strResponse = null;

            try
            {
                var jsonObject = "{\"type\": \"" + tipo + "\", \"save\": false, \"user_id\": " + user_id + " }";

                strResponse = WebJson.Send(urlDevice + "remote_enroll", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Converts Unix seconds to a UTC DateTime. For example, 86,400 gives midnight one day
        /// after the epoch, and negative values give times before it.
        /// </summary>
        public DateTime GetDate(long unixTimestamp)
        {
            var span = TimeSpan.FromSeconds(unixTimestamp);
            var dateTime = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return dateTime.AddTicks(span.Ticks);
        }

        /// <summary>
        /// Asks for an RGB camera frame and returns it as a Bitmap, or null if no bytes arrive or
        /// anything throws.
        /// </summary>
        public Bitmap SaveScreenshot()
        {
            byte[] responseBytes = null;

            try
            {
                var jsonObject = "{\"frame_type\": \"camera\", \"camera\": \"rgb\" }";

                responseBytes = WebJson.SendGetBytes(urlDevice + "save_screenshot", jsonObject, session: session);

                if (responseBytes != null)
                {
                    // Copies the decoded image into a new Bitmap before the stream is disposed. An
                    // Image from FromStream needs its stream open for as long as the image lives,
                    // and the copy does not. Bytes that cannot be decoded throw inside the try,
                    // and the method returns null.
                    using (var ms = new MemoryStream(responseBytes))
                    using (var img = Image.FromStream(ms))
                    {
                        return new Bitmap(img);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        public Model.ControlId.Response CancelRemoteCapture()
        {
            string strResponse = null;

            try
            {
                string jsonObject = "";

                // Sends an empty body.
                strResponse = WebJson.Send(urlDevice + "cancel_remote_enroll", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Builds the device's user list from three loads. If any load fails, the whole result is
        /// null. Each user gets a password credential when the device has a non-blank password for
        /// it, one card credential per card with its value as text, and one biometry credential per
        /// template that holds the template id, not its data. A user with a password and two cards
        /// gets three credentials.
        /// </summary>
        public List<Usuario> getListaUsuarios()
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(dbContext);

                ResponseUser users = LoadUsers();
                if (users == null)
                {
                    return null;
                }
                // Keeps only users with a non-blank password. The loop below uses this list to
                // decide who gets a password credential.
                List<Model.ControlId.User> usersControlId = users.users.Where(x => !string.IsNullOrWhiteSpace(x.password)).ToList();
                ResponseCard cards = LoadCards();
                ResponseTemplate templates = LoadTemplates();
                if (cards == null || templates == null)
                {
                    return null;
                }

                List<Usuario> listaUsuarios = new List<Usuario>();

                foreach (var u in users.users)
                {
                    Usuario usr = new Usuario();
                    usr.IDUsuario = u.id;
                    usr.Identificador = u.name;

                    Model.ControlId.User userControlId = usersControlId.FirstOrDefault(x => x.id == usr.IDUsuario);
                    if (userControlId != null) //Só adiciona senha se houver uma no controlId
                    {
                        Credencial credSenha = new Credencial();
                        credSenha.Tipo = (int)TipoDispositivo.SENHA;
                        credSenha.Valor = userControlId.password;

                        usr.Credencial.Add(credSenha);
                    }


                    // Cards are matched to the user through user_id. A card whose user_id matches
                    // no user is left out.
                    foreach (var c in cards.cards.Where(x => x.user_id == usr.IDUsuario).ToList())
                    {
                        Credencial cred = new Credencial();
                        cred.Tipo = (int)TipoDispositivo.CARTAO;
                        cred.Valor = c.value.ToString();

                        usr.Credencial.Add(cred);
                    }

                    foreach (var t in templates.templates.Where(x => x.user_id == usr.IDUsuario).ToList())
                    {
                        Credencial cred = new Credencial();
                        cred.Tipo = (int)TipoDispositivo.BIOMETRIA;
                        cred.Valor = t.id.ToString();

                        usr.Credencial.Add(cred);
                    }

                    listaUsuarios.Add(usr);
                }

                return listaUsuarios; //Todos os usuários (não importa se estão ativos ou não)
            }
        }

        /// <summary>
        /// Loads device objects but discards the reply. Only a thrown error has any effect, and
        /// that error is only logged.
        /// </summary>
        public void CarregarObjetos()
        {
            try
            {
                string jsonObject = "{\"object\": \"devices\"}";

                WebJson.Send(urlDevice + "load_objects", jsonObject, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public void AbrirCofre()
        {
            try
            {
                // Runs the open_collector action with empty parameters. Failures are only logged.
                string jsonObject = "{\"actions\":[{\"action\": \"open_collector\", \"parameters\":\"\"}]}";

                WebJson.Send(urlDevice + "execute_actions", jsonObject, session: session);
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public Model.ControlId.Response DestroyAllObjects(string tipo)
        {
            string strResponse = null;

            try
            {
                // Filters on id != 0, which matches every object of the type that has a nonzero
                // id.
                var jsonObject = "{\"object\": \"" + tipo + "\", \"where\": {\"" + tipo + "\": {\"id\": {\"!=\": 0} }}}";

                strResponse = WebJson.Send(urlDevice + "destroy_objects", jsonObject, session: session);

                if (strResponse != null)
                {
                    return (Model.ControlId.Response)JsonConvert.DeserializeObject(strResponse, typeof(Model.ControlId.Response));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                TratarExcecaoControlId(ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Records the outcome of a write for local record dispositivoIdLocal. comando is "I", "U"
        /// or "D", matching the cadastrado, editado and apagado log messages. The stored waiter is
        /// released before any database work, so the waiting caller resumes without waiting on that
        /// work.
        /// </summary>
        private void TratarRespostaGravarEditarApagar(bool sucesso, string comando, int dispositivoIdLocal, DispositivoErroEscrita? erroId = null, string erroMensagem = null, bool marcarErro = false)
        {
            if(waitManager != null)
            {
                waitManager.Set();
                waitManager = null;
            }

            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                using (var repo = new DispositivoModuloRepository(dbContext))
                {
                    // Finds the module by IP, port text and controller type. With no match,
                    // FirstOrDefault returns null and reading modulo throws, and this method does
                    // not catch it.
                    int moduloId = dbContext.Modulo.Where(x => x.ip == controladora.Ip && x.porta.ToString() == controladora.Porta && x.modulo_tipo_id == (int)controladora.Tipo).FirstOrDefault().modulo;
                    repo.AtualizarDispositivoModulo(dispositivoIdLocal, moduloId, comando, sucesso, (int?)erroId, erroMensagem, marcarErro);
                }
            }

            if (sucesso)
            {
                if (comando == "I")
                {
                    LogManager.Add(controladora, LogTipo.INFORMACAO, "Dispositivo cadastrado com sucesso");
                }
                else if (comando == "U")
                {
                    LogManager.Add(controladora, LogTipo.INFORMACAO, "Dispositivo editado com sucesso");
                }
                else if (comando == "D")
                {
                    LogManager.Add(controladora, LogTipo.INFORMACAO, "Dispositivo apagado com sucesso");
                }
            }
            else
            {
                // A comando other than I, U or D writes no log line, but the clean-up below still
                // runs.
                if (comando == "I")
                {
                    LogManager.Add(controladora, LogTipo.ERRO, "Não foi possível cadastrar o dispositivo");
                }
                else if (comando == "U")
                {
                    LogManager.Add(controladora, LogTipo.ERRO, "Não foi possível editar o dispositivo");
                }
                else if (comando == "D")
                {
                    LogManager.Add(controladora, LogTipo.ERRO, "Não foi possível apagar o dispositivo");
                }

                //Deletar user se não conseguiu gravar dispositivo e não há outros dispositivos com dono igual cadastrados
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    var gruposControlID = dbContext.Grupo.Where(y => y.equipamento_fabricante == (int)Enumeration.EquipamentoFabricante.CONTROL_ID).Select(y => y.grupo).ToList();
                    // An owner matches only if morador_id_local, visitante_id_local and
                    // autorizacao_acesso_id_local are all equal. Only active devices in groups
                    // whose equipamento_fabricante is this manufacturer count.
                    if (!dbContext.Dispositivo.Any(x => x.morador_id_local == dispositivo.morador_id_local && x.visitante_id_local == dispositivo.visitante_id_local
                        && x.autorizacao_acesso_id_local == dispositivo.autorizacao_acesso_id_local && x.ativo && x.id_local != dispositivoIdLocal
                        && gruposControlID.Contains((int)x.grupo_id)))
                    {
                        // The owner's userid is stored as text in MoradorModulo and parsed to a
                        // number.
                        long? userid = dbContext.MoradorModulo.Where(x => x.morador_id_local == dispositivo.morador_id_local && x.visitante_id_local == dispositivo.visitante_id_local).Select(x => Int64.Parse(x.userid)).FirstOrDefault();

                        // The delete passes a null dispositivoIdLocal, so it does not come back
                        // into this method. waitManager is null here because it was cleared above.
                        DestroyUser(new User() { id = (long)userid }, null, ref waitManager);
                    }
                }
            }
        }

        //Tratar exceções que forem retornadas de ControlId, ex.: Invalid session
        private ResponseError TratarExcecaoControlId(string excecao)
        {
            // Parses the exception message as a JSON error from the device. Text that is not such
            // JSON is ignored and gives null. An Invalid session error runs Conectar
            // synchronously, which can block in Reconectar until login succeeds.
            if (excecao != null)
            {
                try
                {
                    var response = (ResponseError)JsonConvert.DeserializeObject(excecao, typeof(ResponseError));

                    if (response != null && response.error == "Invalid session")
                    {
                        Conectar();
                    }

                    return response;
                }
                catch (Exception)
                {
                }
            }

            return null;
        }

        /// <summary>
        /// Makes sure the admin user exists on the device with role 1, by creating it or modifying
        /// it when the create returns null. The name comes from the PESSOA_ADMINCA person record,
        /// and if that record is absent the exception is caught and logged.
        /// </summary>
        public void CreateAdmin()
        {
            try
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    Pessoa p = dbContext.Pessoa.FirstOrDefault(x => x.pessoa == GlobalVariables.PESSOA_ADMINCA);

                    var user = new User()
                    {
                        id = GlobalVariables.MORADOR_MODULO_ADMINCA,
                        name = p.nome,
                        registration = "",
                        password = "",
                        salt = ""
                    };

                    // The device computes the hash and salt. If hashing fails, the user is still
                    // written, with the empty password and salt set above.
                    var senha = GerarSenhaHash("ADMIN_PASSWORD_PLACEHOLDER");

                    if (senha == null)
                    {
                        LogManager.Add(controladora, LogTipo.ERRO, "Erro ao gerar senha para usuário admin");
                    }
                    else
                    {
                        user.password = senha.password;
                        user.salt = senha.salt;
                    }

                    // The event starts unsignalled, with timeout TEMPO_TIMEOUT_COMANDOS.
                    // CreateUser stores it in the waitManager field, and with a null
                    // dispositivoIdLocal none of these calls signals it.
                    EventWaitHandle handle = new ManualResetEvent(false);
                    var waitManager = new WaitManager(ref handle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);

                    // CreateObject returns null for any failure, not only for an existing user,
                    // and every null result leads to the modify.
                    if (CreateUser(user, null, ref waitManager) == null) //Já existe, update
                    {
                        ModifyUser(user, null, ref waitManager);
                    }

                    // The role link is created on every call, whether the user was just created or
                    // modified.
                    CreateUserRole(new UserRole()
                    {
                        user_id = GlobalVariables.MORADOR_MODULO_ADMINCA, //Admin
                        role = 1 //Administrator
                    }, ref waitManager);
                }                 
            }
            catch (Exception ex)
            {
                LogManager.Add(controladora, LogTipo.EXCECAO, "Erro ao criar usuário admin: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }
        
        /// <summary>
        /// Stops polling by clearing conectado and raising the generation, so the loop exits at its
        /// next check after the current delay. The session on the device is not closed.
        /// </summary>
        public void Dispose()
        {
            conectado = false;
            Interlocked.Increment(ref geracaoKeepAlive);
        }
    }
}
