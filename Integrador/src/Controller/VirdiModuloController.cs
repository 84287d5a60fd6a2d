/*
 * Runs the server side for Virdi access terminals through the UCSAPI COM object. It starts
 * listening for terminals, tracks their connection and keep-alive, switches online validation on
 * or off, and sends user add/edit/delete, door-opening and query commands. Replies arrive later as
 * COM events: add/edit/delete commands are paired with their replies through a FIFO queue and a
 * single timeout timer, which together update the device-module record with success or failure.
 * Real-time access logs and online verification requests become access events through
 * EventoController, with card and keyfob events filtered by a 180-second duplicate window.
 * ConnectSetup must run first, because it creates ucsAPI and the helper objects every other call
 * uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using System.Windows;
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Virdi;
using MiveMex.Support;
using MiveMex.WSAcesso;
using Newtonsoft.Json;
using Dispositivo = MiveMex.WSAcesso.Dispositivo;
using Request = Integrador.Sincronismo.Models.Request;
using UserInfo = MiveMex.Controller.Virdi.UserInfo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Most public methods only send a request to a terminal and return. The result comes back on
    /// an SDK event handler in this class, so any state a request needs later, such as the
    /// pending-command queue, the wait handle or the stored ComandoModulo, lives in fields.
    /// </summary>
    public class VirdiModuloController : IDisposable
    {
        private const int WAITING_REMOTE_VERIFICATION = 96;

        /// <summary>
        /// Set by AddEdit, AddEditUserToTerminal and DeleteUser. ucsAPI_EventAddUser signals it
        /// once and then clears it, so only the first add/edit confirmation after a call releases
        /// the waiter.
        /// </summary>
        private WaitManager waitManager;

        // Virdi
        // Endereco do arquivo para armazenar os templates de todas as digitais de uma
        // pessoa (usado em classificacao de faces com cadastro de localizacao de faces)
        private const String fileFaceData = @"C:\FaceCS.dat";

        // Objeto para comunicacao com dispositivo

        public UCSAPICOMLib.UCSAPI ucsAPI;

        // (ServerUserData) Informacoes do usuario registradas no servidor
        // Usado para enviar informacoes para terminal localmente

        private UCSAPICOMLib.IServerUserData serveruserData;

        // (ServerUserData) Informacoes do usuario registradas no terminal  
        // Usado para ler informacoes do usuario registradas no servidor

        private UCSAPICOMLib.ITerminalUserData terminalUserData;

        // Objeto para autenticacao de dispositivo
        private UCSAPICOMLib.IServerAuthentication serverAuthentication;

        // logs de acesso devidos terminal
        private UCSAPICOMLib.IAccessLogData accessLogData;

        // Propriedades de controle geral do terminal
        private UCSAPICOMLib.ITerminalOption terminalOption;

        /// <summary>
        /// Created on the first KeepAlive call. It gains one task per connected terminal, and
        /// completed tasks are pruned when a terminal disconnects.
        /// </summary>
        private List<Task> listTaskKeepAlive;

        private bool bGetUserInfo = false;
        private string sGetUserInfo;
        /// <summary>
        /// Turns a numeric authentication mode into the AuthMode names written with a slash, for
        /// example 3 gives "S/O" and 0 gives "N/S". Any value outside 0 to 4 comes back as its
        /// decimal text, so 7 gives "7".
        /// </summary>
        private static string MapModo(int m)
        {
            switch (m)
            {
                case 0: return "N/S";
                case 1: return "S/N";
                case 2: return "N/O";
                case 3: return "S/O";
                case 4: return "S/S";
                default: return m.ToString();
            }
        }

        /// <summary>
        /// Pending terminal commands, each stored as (local device id, operation code, terminal
        /// id). Entries are added just before a user add/edit or delete is sent, and
        /// AtualizarDispositivoModulo removes the oldest one. A reply or a timeout is therefore
        /// always matched to the earliest command still waiting, which relies on terminals
        /// answering in the order the commands were sent. Every access takes a lock on the queue
        /// itself.
        /// </summary>
        Queue<Tuple<int, string, int>> filaComandosDispositivosPendentes = new Queue<Tuple<int, string, int>>();
        /// <summary>
        /// A single timeout covers every command in the queue. Each new command restarts it, and
        /// each reply or expiry stops it.
        /// </summary>
        System.Timers.Timer timerComandoDispositivo = new System.Timers.Timer();

        /// <summary>
        /// Module commands that wait for a user-count reply. GetUserCount adds to the list, and
        /// ucsAPI_EventGetUserCount takes out the first entry whose ica_modulo matches the
        /// answering module. The list object doubles as its own lock.
        /// </summary>
        List<Integrador.Sincronismo.Models.ComandoModulo> listComandoModulo = new List<Integrador.Sincronismo.Models.ComandoModulo>();

        /// <summary>
        /// Holds at most one entry per (output, serial, device type) for ValidarEvento, which
        /// replaces that entry when a newer event for the same key is accepted.
        /// </summary>
        List<Evento> listUltimosEventos = new List<Evento>();

        /// <summary>
        /// Identifies an access event for duplicate checking: module, device type as an int, serial
        /// or user id, output number and event time.
        /// </summary>
        class Evento
        {
            public int ModuloId { get; set; }
            public int TipoDispositivo { get; set; }
            public string Serial { get; set; }
            public int Saida { get; set; }
            public DateTime Data { get; set; }

            public Evento(int moduloId, int tipoDispositivo, string serial, int saida, DateTime data)
            {
                this.ModuloId = moduloId;
                this.TipoDispositivo = tipoDispositivo;
                this.Serial = serial;
                this.Saida = saida;
                this.Data = data;
            }
        }

        /// <summary>
        /// Template type passed to both fpData.Export and AddFingerData, so the exported samples
        /// and the records sent to the terminal use the same format.
        /// </summary>
        public readonly long nTemplateType400 = 400;

        /// <summary>
        /// Only wires up the timeout handler. The interval is set each time
        /// IniciarTimerComandoDispositivo enables the timer, and no SDK object exists until
        /// ConnectSetup runs.
        /// </summary>
        public VirdiModuloController()
        {
            timerComandoDispositivo.Elapsed += TimerComandoDispositivo_OnTimedEvent;
        }

        /// <summary>
        /// Starts the server the Virdi terminals connect to: creates the COM server object and its user, terminal,
        /// authentication, access log and option objects, registers the terminal event handlers and listens on
        /// the port of the first Virdi module for as many terminals as there are Virdi modules.
        /// </summary>
        public void ConnectSetup()
        {
            try
            {
                // The user, authentication, access-log and option objects all come from this one
                // UCSAPI instance. The fields therefore share its state, and a property read after
                // a call or event reflects that instance's last data.
                ucsAPI = new UCSAPICOMLib.UCSAPI();
                serveruserData = ucsAPI.ServerUserData as UCSAPICOMLib.IServerUserData;
                terminalUserData = ucsAPI.TerminalUserData as UCSAPICOMLib.ITerminalUserData;
                serverAuthentication = ucsAPI.ServerAuthentication as UCSAPICOMLib.IServerAuthentication;
                accessLogData = ucsAPI.AccessLogData as UCSAPICOMLib.IAccessLogData;
                terminalOption = ucsAPI.TerminalOption as UCSAPICOMLib.ITerminalOption;

                // Every handler is attached before ServerStart, so no terminal connection or event
                // can arrive before its handler exists. Where a handler name is overloaded in this
                // class, the event's delegate type decides which overload the subscription binds
                // to.
                ucsAPI.EventTerminalConnected += UCSCOMObj_EventTerminalConnected;
                ucsAPI.EventTerminalDisconnected += UCSCOMObj_EventTerminalDisconnected;
                ucsAPI.EventGetTerminalOption += UCSCOMObj_EventGetTerminalOption;
                ucsAPI.EventSetTerminalOption += UCSCOMObj_EventSetTerminalOption;
                ucsAPI.EventGetUserData += ucsAPI_EventGetUserData;
                ucsAPI.EventRealTimeAccessLog += ucsAPI_EventRealTimeAccessLog;
                ucsAPI.EventVerifyCard += ucsAPI_EventVerifyCard;
                ucsAPI.EventVerifyFinger1toN += ucsAPI_EventVerifyFinger1toN;
                ucsAPI.EventVerifyPassword += ucsAPI_EventVerifyPassword;
                ucsAPI.EventVerifyFinger1to1 += ucsAPI_EventVerifyFinger1to1;
                ucsAPI.EventTerminalStatus += ucsAPI_EventTerminalStatus;
                ucsAPI.EventACUStatus += ucsAPI_EventACUStatus;
                ucsAPI.EventSetTATime += ucsAPI_EventSetTATime;
                ucsAPI.EventSetTAFunction += ucsAPI_EventSetTAFunction;
                ucsAPI.EventSetAccessControlData += ucsAPI_EventSetAccessControlData;
                ucsAPI.EventPictureLog += ucsAPI_EventPictureLog;
                ucsAPI.EventOpenDoor += ucsAPI_EventOpenDoor;
                ucsAPI.EventGetUserInfoList += ucsAPI_EventGetUserInfoList;
                ucsAPI.EventGetUserCount += ucsAPI_EventGetUserCount;
                ucsAPI.EventGetTAFunction += ucsAPI_EventGetTAFunction;
                ucsAPI.EventGetAccessLogCount += ucsAPI_EventGetAccessLogCount;
                ucsAPI.EventGetAccessLog += ucsAPI_EventGetAccessLog;
                ucsAPI.EventFirmwareVersion += ucsAPI_EventFirmwareVersion;
                ucsAPI.EventFirmwareUpgrading += ucsAPI_EventFirmwareUpgrading;
                ucsAPI.EventFirmwareUpgraded += ucsAPI_EventFirmwareUpgraded;
                ucsAPI.EventFingerImageData += ucsAPI_EventFingerImageData;
                ucsAPI.EventDeleteUser += ucsAPI_EventDeleteUser;
                ucsAPI.EventDeleteAllUser += ucsAPI_EventDeleteAllUser;
                ucsAPI.EventControlPeripheralDevice += ucsAPI_EventControlPeripheralDevice;
                ucsAPI.EventAuthTypeWithUserID += ucsAPI_EventAuthTypeWithUserID;
                ucsAPI.EventAuthTypeWithUniqueID += ucsAPI_EventAuthTypeWithUniqueID;
                ucsAPI.EventAntipassback += ucsAPI_EventAntipassback;
                ucsAPI.EventAddUser += ucsAPI_EventAddUser;
                ucsAPI.EventUserFileUpgrading += ucsAPI_EventUserFileUpgrading;
                ucsAPI.EventUserFileUpgraded += ucsAPI_EventUserFileUpgraded;
                ucsAPI.EventPrivateMessage += ucsAPI_EventPrivateMessage;
                ucsAPI.EventPublicMessage += ucsAPI_EventPublicMessage;
                ucsAPI.EventEmergency += ucsAPI_EventEmergency;
                ucsAPI.EventSetEmergency += ucsAPI_EventSetEmergency;
                ucsAPI.EventTerminalControl += ucsAPI_EventTerminalControl;
                ucsAPI.EventRegistFace += ucsAPI_EventRegistFace;
                ucsAPI.EventGetOptionFromACU += ucsAPI_EventGetOptionFromACU;
                ucsAPI.EventSetOptionToACU += ucsAPI_EventSetOptionToACU;
                ucsAPI.EventGetLockScheduleFromACU += ucsAPI_EventGetLockScheduleFromACU;
                ucsAPI.EventSetLockScheduleToACU += ucsAPI_EventSetLockScheduleToACU;
                ucsAPI.EventAlarmFromACU += ucsAPI_EventAlarmFromACU;
                ucsAPI.EventAuthTypeWithUserID2 += ucsAPI_EventAuthTypeWithUserID2;
                ucsAPI.EventAuthTypeWithUniqueID2 += ucsAPI_EventAuthTypeWithUniqueID2;

                // ServerStart takes the number of Virdi modules as the terminal count, and the
                // port of the first module in the list, which all terminals share. An empty list
                // makes First throw, and the catch below logs it without starting the server.
                var modulos = GlobalVariables.listVirdiModulo;
                ucsAPI.ServerStart(modulos.Count, int.Parse(modulos.First().Porta));
                // ErrorCode is written as four uppercase hex digits, so a successful start shows
                // "0000".
                LogManager.Add(null, LogTipo.INFO, $"Iniciada escuta de conexões: {ucsAPI.ErrorCode.ToString("X4")}");
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, $"Erro ao iniciar escuta de conexões Virdi: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Stops listening for terminals and logs the resulting ErrorCode in the same hex form as
        /// ConnectSetup. Keep-alive loops end on their own once their module is no longer ONLINE.
        /// </summary>
        public void Disconnect()
        {
            ucsAPI.ServerStop();
            LogManager.Add(null, LogTipo.INFO, $"Encerrada escuta de conexões: {ucsAPI.ErrorCode.ToString("X4")}");
        }

        /// <summary>
        /// Starts one background loop for the given module. The loop asks the terminal for its
        /// firmware version every 60 seconds, and each reply reaches ucsAPI_EventFirmwareVersion,
        /// which records the module as ONLINE again.
        /// </summary>
        public void KeepAlive(VirdiModulo virdiModulo)
        {
            // The list is created lazily, so the prune in UCSCOMObj_EventTerminalDisconnected uses
            // ?. because it can run before any connection.
            if (listTaskKeepAlive == null)
            {
                listTaskKeepAlive = new List<Task>();
            }
            listTaskKeepAlive.Add(Task.Factory.StartNew(async () =>
            {
                try
                {
                    // The module is looked up again by IP and port in the global list, so the loop
                    // polls the list's own entry and sees its current Status rather than a copy
                    // taken when the call was made.
                    var taskVirdiModulo = GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.Ip == virdiModulo.Ip && x.Porta == virdiModulo.Porta);

                    // A do/while sends at least one request even if Status is not ONLINE yet.
                    // Status is checked only after each 60-second wait, so the loop can run up to
                    // one more interval after the module goes offline.
                    do
                    {
                        ucsAPI.GetFirmwareVersionFromTerminal(0, taskVirdiModulo.TerminalId);

                        await Task.Delay(60000);
                    } while (taskVirdiModulo.Status == ModuloStatus.ONLINE);
                }
                catch (Exception ex)
                {
                    // Any failure, including a missing module, ends the loop for good. It is
                    // logged and recorded as OFFLINE against VirdiModulo.Empty rather than the
                    // real module, and a later reconnection starts a new loop.
                    LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"Erro em keep alive módulo Virdi: {ex.Message} ----- {ex.StackTrace}");
                    ModuloController.AddLogModuloStatus(VirdiModulo.Empty, ModuloStatus.OFFLINE);
                }
            }));
        }

        public void Dispose()
        {
        }

        /// <summary>
        /// Handles a terminal connecting. The terminal is accepted only when exactly one configured
        /// module has this terminal id and IP, and no other module shares the terminal id. Only
        /// then is it marked ONLINE, given a keep-alive loop and set up for online validation.
        /// Every other case just logs a warning or info.
        /// </summary>
        private void UCSCOMObj_EventTerminalConnected(int TerminalID, string TerminalIP)
        {
            try
            {
                // Example: two modules configured with terminal id 5 and the same IP make this
                // list hold two entries, so the first warning fires and the terminal is left
                // unmarked.
                List<VirdiModulo> listaVirdiModuloComIdTerminalIp = GlobalVariables.listVirdiModulo.
                Where(x => x.TerminalId == TerminalID && x.Ip == TerminalIP).ToList();

                if (listaVirdiModuloComIdTerminalIp.Any())
                {
                    if (listaVirdiModuloComIdTerminalIp.Count > 1)
                    {
                        LogManager.Add(VirdiModulo.Empty, LogTipo.WARNING, $"Módulo com ip {TerminalIP} e terminal com id {TerminalID} conectado, porém há {listaVirdiModuloComIdTerminalIp.Count} configurados no sistema com o mesmo ip e id de terminal");
                    }
                    else
                    {
                        VirdiModulo virdiModulo = listaVirdiModuloComIdTerminalIp.FirstOrDefault();

                        // A single IP match is still rejected when the terminal id is reused on
                        // another IP, because GetVirdiModuloByTerminalId and every event handler
                        // look modules up by terminal id alone and would pick whichever entry
                        // comes first.
                        int modulosComTerminalId = GlobalVariables.listVirdiModulo.Where(x => x.TerminalId == TerminalID).ToList().Count;

                        if (modulosComTerminalId > 1)
                        {
                            LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com ip {TerminalIP} e terminal com id {TerminalID} conectado, porém há {modulosComTerminalId} configurados no sistema com o mesmo id de terminal");
                        }
                        else
                        {
                            LogManager.Add(virdiModulo, LogTipo.INFO, $"Módulo com ip {TerminalIP} e terminal com id {TerminalID} conectado");
                            ModuloController.AddLogModuloStatus(virdiModulo, ModuloStatus.ONLINE);

                            // Lookup by terminal id is unambiguous here, because the branch is
                            // only reached when exactly one module has this id.
                            VirdiModulo virdiModuloByTerminalIdAndTerminalIp = GetVirdiModuloByTerminalId(TerminalID);

                            KeepAlive(virdiModuloByTerminalIdAndTerminalIp);

                            // Runs on every successful connection, so the terminal's
                            // authentication options are written again each time it reconnects.
                            VerificarModoOnline(TerminalID);

                        }

                    }
                }
                else
                {
                    // An unknown terminal stays connected at the SDK level. It is only logged and
                    // is neither marked ONLINE nor polled.
                    LogManager.Add(VirdiModulo.Empty, LogTipo.INFO, $"Módulo com ip {TerminalIP} e terminal com id {TerminalID} conectado, porém não há módulo com estes dados configurado no sistema");
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Marks the module OFFLINE. If no module has this terminal id, the lookup gives null and
        /// that null is passed to the log and status calls. Removing completed keep-alive tasks
        /// here stops the list from growing with every reconnection.
        /// </summary>
        private void UCSCOMObj_EventTerminalDisconnected(int TerminalID)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
            LogManager.Add(virdiModulo, LogTipo.INFO, $"Módulo desconectado {TerminalID}");
            ModuloController.AddLogModuloStatus(virdiModulo, ModuloStatus.OFFLINE);
            // Only finished tasks are dropped; a loop still waiting in its delay stays in the list
            // until it ends.
            listTaskKeepAlive?.RemoveAll(x => x.IsCompleted);
        }

        /// <summary>
        /// The get and set option events only log the terminalOption values cached by the SDK. The
        /// AuthMode cast prints the enum name, for example 1 prints SN.
        /// </summary>
        private void UCSCOMObj_EventGetTerminalOption(int TerminalID, int TerminalIP)
        {
            LogManager.Add(null, LogTipo.INFO, $"Modo de autenticacao: {(AuthMode)terminalOption.Authentication}, flagAuthentication: {terminalOption.flagAuthentication}, " +
                $"flagserver: {terminalOption.flagServer}" +
                $", flagApplication = {terminalOption.flagApplicaction}, application = {terminalOption.Application}");
        }

        private void UCSCOMObj_EventSetTerminalOption(int TerminalID, int TerminalIP)
        {
            LogManager.Add(null, LogTipo.INFO, $"Modo de autenticacao: {(AuthMode)terminalOption.Authentication}, flagAuthentication: {terminalOption.flagAuthentication}, " +
                $"flagserver: {terminalOption.flagServer}" +
                $", flagApplication = {terminalOption.flagApplicaction}, application = {terminalOption.Application}");

        }

        /// <summary>
        /// Reads the terminal's options, then writes the authentication mode that matches the
        /// module's ValidacaoOnline flag, then reads the options again and logs them, so the log
        /// shows what the terminal actually accepted.
        /// </summary>
        public void VerificarModoOnline(int terminalId)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(terminalId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, LogTipo.WARNING, "Erro");
                return;
            }
            try
            {
                // Fills terminalOption with the terminal's current settings. The temp copies below
                // are taken from it for the first log line.
                terminalOption.GetOptionFromTerminal(0, terminalId);

                var authenticationTemp = terminalOption.Authentication;
                var flagAuthenticationTemp = terminalOption.flagAuthentication;
                var flagServerTemp = terminalOption.flagServer;
                var flagApplicactionTemp = terminalOption.flagApplicaction;
                var applicationTemp = terminalOption.Application;

                LogManager.Add(virdiModulo, LogTipo.INFO, $"Modo de autenticacao: {(AuthMode)authenticationTemp}, flagserver: {terminalOption.flagServer}" +
                    $", flagApplication = {terminalOption.flagApplicaction}, application = {terminalOption.Application}, {terminalOption.AccessLevel}");

                // Each flag property is set to 1 next to its value, which marks the value to be
                // sent by SetOptionToTerminal. Example: with ValidacaoOnline true, Authentication
                // becomes 2 (AuthMode.NO) and Antipassback becomes 2.
                if (virdiModulo.ValidacaoOnline)
                {
                    terminalOption.flagAuthentication = 1;

                    // AuthMode.NO is the mode used when validation is done on the server. Card and
                    // fingerprint requests then arrive as EventVerifyCard and
                    // EventVerifyFinger1toN and are decided in TratarEventoOnline.
                    terminalOption.Authentication = (int)AuthMode.NO;
                    terminalOption.flagAntipassback = 1;
                    terminalOption.Antipassback = 2;
                    terminalOption.SetOptionToTerminal(0, terminalId);
                    LogManager.Add(virdiModulo, LogTipo.SUCCESS, $"Sucesso ao configurar validacao remota, status: ativo");

                }
                else if (!virdiModulo.ValidacaoOnline)
                {
                    // The else-if is the exact opposite of the first test, so exactly one branch
                    // runs. With ValidacaoOnline false, Authentication becomes 1 (AuthMode.SN) and
                    // antipassback is not touched, so a value set earlier in online mode stays on
                    // the terminal.
                    terminalOption.flagAuthentication = 1;

                    terminalOption.Authentication = (int)AuthMode.SN;
                    terminalOption.SetOptionToTerminal(0, terminalId);
                    LogManager.Add(virdiModulo, LogTipo.SUCCESS, $"Sucesso ao configurar validacao remota, status: inativo");
                }

                // The options are read back so the last log line reports the terminal's values
                // after the write, not the values this code asked for.
                terminalOption.GetOptionFromTerminal(0, terminalId);

                LogManager.Add(virdiModulo, LogTipo.INFO, $"Modo de autenticacao: {(AuthMode)terminalOption.Authentication}, flagAuthentication: {terminalOption.flagAuthentication}, " +
                    $"flagserver: {terminalOption.flagServer}, flagApplication = {terminalOption.flagApplicaction}, application = {terminalOption.Application}");

            }
            catch (Exception ex)
            {
                LogManager.Add(virdiModulo, LogTipo.ERROR, $"Falha ao tratar modo online: {ex.Message} ----- {ex.StackTrace}");
            }

        }

        /// <summary>
        /// This attribute lets the catch block also catch process-corrupted-state exceptions, such
        /// as access violations from the COM layer, on .NET Framework. Without it, those would end
        /// the process from the timer thread.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        void TimerComandoDispositivo_OnTimedEvent(Object source, System.Timers.ElapsedEventArgs e)
        {
            try
            {
                // The timer is a System.Timers.Timer, which repeats by default, so it is disabled
                // first to get a single timeout per waiting command.
                timerComandoDispositivo.Enabled = false;
                LogManager.Add(VirdiModulo.Empty, LogTipo.WARNING, $"Timeout na escrita de dispositivo");
                // Passing null as TerminalID makes AtualizarDispositivoModulo take the module from
                // the queued command. The oldest pending command is marked failed, even if its
                // reply is only late.
                AtualizarDispositivoModulo(false, null);
            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"Erro no controle de timeout - TimerComandoDispositivo_OnTimedEvent: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Returns the first configured module with this terminal id, or null. The connection
        /// handler warns when ids are duplicated, because this lookup would then quietly pick one
        /// of them.
        /// </summary>
        public VirdiModulo GetVirdiModuloByTerminalId(int terminalId)
        {
            return GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.TerminalId == terminalId);
        }

        public VirdiModulo GetVirdiModuloByModuloId(int moduloId)
        {
            return GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.ModuloId == moduloId);
        }

        /// <summary>
        /// The result is reported on ucsAPI_EventDeleteAllUser. Nothing is queued, so the
        /// device-module records are not updated by this call.
        /// </summary>
        public void DeleteAllUsers(int moduloId)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

                if (virdiModulo == null)
                {
                    LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                    return;
                }

                LogManager.Add(virdiModulo, LogTipo.INFO, $"Apagando todos os usuários do módulo com id {moduloId}");

                terminalUserData.DeleteAllUserFromTerminal(0, virdiModulo.TerminalId);

            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Sends the terminal's open-door command. The confirmation event (ucsAPI_EventOpenDoor)
        /// does nothing further.
        /// </summary>
        public void AcionarSaida(int moduloId)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

                if (virdiModulo == null)
                {
                    LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                    return;
                }

                ucsAPI.OpenDoorToTerminal(0, virdiModulo.TerminalId);

            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Drives one output of an access control unit, with the output number passed through as
        /// the last argument of SetDoorStatusToACU.
        /// </summary>
        public void AcionarSaidaMCP(int moduloId, int saidaNumero)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

                if (virdiModulo == null)
                {
                    LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                    return;
                }

                ucsAPI.SetDoorStatusToACU(0, virdiModulo.TerminalId, 0, saidaNumero);

            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Starts the walk over the terminal's user list. Each entry raises
        /// ucsAPI_EventGetUserInfoList, which asks for that user's full data, and that data is
        /// uploaded in ucsAPI_EventGetUserData.
        /// </summary>
        public void GetListUser(int moduloId)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

                if (virdiModulo == null)
                {
                    LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                    return;
                }

                terminalUserData.GetUserInfoListFromTerminal(0, virdiModulo.TerminalId);


            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// The command is stored before the request is sent, so it is already in the list when the
        /// count event arrives. If the module is unknown, the request is not sent, but the command
        /// stays in the list.
        /// </summary>
        public void GetUserCount(int moduloId, Integrador.Sincronismo.Models.ComandoModulo comandoModulo = null)
        {
            lock (listComandoModulo)
            {
                if (comandoModulo != null)
                    listComandoModulo.Add(comandoModulo);
            }
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                return;
            }

            // The count comes back through ucsAPI_EventGetUserCount, which posts the result for
            // the stored command.
            terminalUserData.GetUserCountFromTerminal(0, virdiModulo.TerminalId);
        }

        public void GetLogs(int moduloId)
        {
            // Lendo log de acesso de uma pessoa
            // Carrega logs de acesso do cartao especificado. 1-N, 1-1
            // Obtem logs de acesso apos ter lido de um terminal 
            // Dependendo da opcao de processar informacoes de usuario, logs de acesso de todos os usuarios podem ser lidos
            // O conteudo do log de acesso contem informacoes de pessoa (ID do usuario, tipo de autenticacao) e não de acesso
            // A qualidade de leitura de digitais depende da leitura de imagem do log de acesso do terminal
            // Assim, se a informacao de digital é verificada antes da imagem do log de acesso ser lida completamente a informacao de digital pode ser incorreta
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                return;
            }

            // Requests the terminal's access log. Its reply events (ucsAPI_EventGetAccessLogCount
            // and ucsAPI_EventGetAccessLog) take no action here.
            accessLogData.GetAccessLogFromTerminal(0, virdiModulo.TerminalId, 2);
        }

        /// <summary>
        /// Asks the terminal for one user's full record. It is answered by ucsAPI_EventGetUserData,
        /// which uploads that user's fingerprints and cards.
        /// </summary>
        public void GetUserInfo(int IDUser, int moduloId)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                return;
            }
            bGetUserInfo = true;
            sGetUserInfo = "";

            terminalUserData.GetUserDataFromTerminal(0, virdiModulo.TerminalId, IDUser);

        }

        /// <summary>
        /// Turns the user record just read from a terminal into Dispositivo records and sends them
        /// to the WSAcessoV3 service. All fingers go into one biometric record, and each card index
        /// gets its own card record.
        /// </summary>
        private void ucsAPI_EventGetUserData(int ClientID, int TerminalID)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                // An unknown terminal still has its data uploaded, but VirdiModulo.Empty supplies
                // the IP sent with the request.
                if (virdiModulo == null)
                {
                    virdiModulo = VirdiModulo.Empty;
                    LogManager.Add(virdiModulo, LogTipo.WARNING, $"EventGetUserData no módulo com id de terminal {TerminalID}, porém não há módulo com estes dados configurado no sistema");
                }

                WSAcessoV3 wsAcesso = new WSAcessoV3();
                // With no fingers, the biometric record is skipped entirely and only the card loop
                // runs.
                int count = terminalUserData.TotalFingerCount;

                if (count > 0)
                {
                    var fpData = new UCBioBSPCOMLib.UCBioBSP().FPData as UCBioBSPCOMLib.IFPData;
                    // Start and end dates are the terminal's date strings. Text that
                    // DateTime.TryParse cannot read becomes null rather than failing the upload.
                    Dispositivo d = new Dispositivo
                    {
                        serial = terminalUserData.UserID.ToString(),
                        device_id = terminalUserData.UserID,
                        identificador = terminalUserData.UserName,
                        dt_ini = DateTime.TryParse(terminalUserData.StartAccessDate, out DateTime output) ? (DateTime?)output : null,
                        dt_fim = DateTime.TryParse(terminalUserData.EndAccessDate, out DateTime output2) ? (DateTime?)output2 : null,
                        senha = terminalUserData.Password,
                        card_number = terminalUserData.CardNumber.ToString(),
                        sem_tipo_dispositivo = 99,
                    };

                    // Each finger's first sample is imported into one FPData object, so TextFIR
                    // below holds a single FIR covering every finger, for example three fingers
                    // giving one record with three templates.
                    for (int i = 0; i < count; ++i)
                    {
                        int index = terminalUserData.get_FingerID(i);

                        // get_FingerID(i) maps the position i to the finger id used to fetch that
                        // finger's sample.
                        fpData.Import(1, index, 1, 400, 400, terminalUserData.get_FPSampleData(index, 0));
                    }

                    // TextFIR is Base64 text, and decoding it stores the raw FIR bytes in
                    // fingerprint1.
                    d.fingerprint1 = Convert.FromBase64String(fpData.TextFIR);
                    d.tipo = 5;
                    d.ativo = true;

                    // A failed upload is logged and the card loop below still runs, so one bad
                    // record does not stop the rest.
                    try
                    {
                        wsAcesso.gravarDadosDispositivoIntegrador(new MiveMex.WSAcesso.Requisicao { token = GlobalVariables.Token, ip = virdiModulo.Ip }, d);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(virdiModulo, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }

                // The loop bound is CardNumber itself, and each pass reads terminalUserData[i] as
                // the card serial. Every record shares the user id, name, dates and password of
                // the biometric record.
                for (int i = 0; i < terminalUserData.CardNumber; ++i) //Uid card
                {
                    Dispositivo d = new Dispositivo
                    {
                        serial = terminalUserData[i],
                        device_id = terminalUserData.UserID,
                        identificador = terminalUserData.UserName,
                        dt_ini = DateTime.TryParse(terminalUserData.StartAccessDate, out DateTime output) ? (DateTime?)output : null,
                        dt_fim = DateTime.TryParse(terminalUserData.EndAccessDate, out DateTime output2) ? (DateTime?)output2 : null,
                        senha = terminalUserData.Password,
                        card_number = terminalUserData.CardNumber.ToString(),
                        sem_tipo_dispositivo = 99,
                        tipo = (int)TipoDispositivo.CARTAO,
                        ativo = true
                    };

                    try
                    {
                        wsAcesso.gravarDadosDispositivoIntegrador(new MiveMex.WSAcesso.Requisicao { token = GlobalVariables.Token, ip = virdiModulo.Ip }, d);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(virdiModulo, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
            }
            catch (Exception ex)
            {
                // The module is looked up again because the one found in the try block is out of
                // scope here. A null lookup means no log is written, and the inner catch only
                // covers a failure while logging.
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);

                try
                {
                    if (virdiModulo != null)
                    {
                        LogManager.Add(virdiModulo, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
            }
        }

        /// <summary>
        /// Builds the default user settings and passes them on to AddEditUserToTerminal. Card use
        /// is enabled when cardNumber differs from "", fingerprint use when the FIR text is not
        /// blank, and access runs from now until 50 years from now. Password is off, and "" is
        /// passed for it.
        /// </summary>
        public void AddEdit(int moduloId, string name, string userId, string cardNumber, string szTextEnrolledFIR, int AuthType, int fingerId, string operacao, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;

            UCBioBSPCOMLib.UCBioBSP virdiFingerPrintController = new UCBioBSPCOMLib.UCBioBSP();
            var fpData = virdiFingerPrintController.FPData as UCBioBSPCOMLib.IFPData;

            // A fresh UCBioBSP FPData object is created for each call, so the fingerprint export
            // below does not share state with other captures.
            AddEditUserToTerminal(moduloId, new UserInfo.BasicInfo { name = name, userID = userId },
                new UserInfo.Properties { isAdmin = false, isAndOperation = false, isCard = cardNumber != "", isCardID = false, isFingerprint = !String.IsNullOrWhiteSpace(szTextEnrolledFIR), isFPCard = false, isIdentify = true, isPassword = false },
                new UserInfo.AccessFlag { isBlacklist = false, isExceptPassback = false, isFace1toN = false },
                AuthType, new UserInfo.AccessAuthority { startDate = DateTime.Now, endtDate = DateTime.Now.AddYears(50) },
                cardNumber, "",
                new UserInfo.FingerPrint { securityLevel = 5 },
                szTextEnrolledFIR, fpData, dispositivoIdLocal, operacao, ref waitManager);
        }

        /// <summary>
        /// Fills serveruserData from the given parts and sends it to the terminal as one
        /// add-or-update command. It queues the command and starts the timeout, and the terminal's
        /// reply later completes it in ucsAPI_EventAddUser or through the timer.
        /// </summary>
        public void AddEditUserToTerminal(int moduloId, UserInfo.BasicInfo basicInfo, UserInfo.Properties properties,
            UserInfo.AccessFlag accessFlag, int AuthType, UserInfo.AccessAuthority accessAuthority,
            string RFID, string Password, UserInfo.FingerPrint fingerPrint,
            string szTextEnrolledFIR, UCBioBSPCOMLib.IFPData fpData, int dispositivoIdLocal, string operacao, ref WaitManager waitManager)
        {
            // Stored before the module check, so even an unknown module replaces the waiter that
            // the next add/edit reply will signal.
            this.waitManager = waitManager;

            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                return;
            }

            try
            {
                byte[] b1 = null;
                byte[] b2 = null;

                // After inserting the user's informaton, you can send it to the terminal. 
                // You must configure and send the Finger Template, if you use any Fingerprint.

                // serveruserData - Object to reflect information of Server User. 
                // Even though you send it to the terminal, it will not be inserted in Terminal's user DB.
                serveruserData.InitUserData();

                // InitUserData just above clears the previous user's data. Every field is then set
                // again, because serveruserData is one object shared by all calls.
                serveruserData.IsBlacklist = 0;

                int m_EncryptKey = 0;

                // A non-numeric userID throws FormatException here. The catch logs it before
                // anything is queued or sent, so no pending entry is left for the timer.
                serveruserData.UserID = Convert.ToInt32(basicInfo.userID);
                serveruserData.UniqueID = basicInfo.uniqueID;
                serveruserData.UserName = basicInfo.name;

                //as pessoas são acesso ou admins
                serveruserData.IsAdmin = Convert.ToInt32(properties.isAdmin);
                serveruserData.IsIdentify = Convert.ToInt32(properties.isIdentify);
                serveruserData.IsFace1toN = Convert.ToInt32(accessFlag.isFace1toN);

                serveruserData.AuthType = AuthType;

                // The access period is sent only when start is before end. A null accessAuthority
                // or equal dates leave the terminal's default period.
                if (accessAuthority != null && accessAuthority.startDate < accessAuthority.endtDate)
                {
                    serveruserData.SetAccessDate(1, accessAuthority.startDate.Year, accessAuthority.startDate.Month, accessAuthority.startDate.Day, accessAuthority.endtDate.Year, accessAuthority.endtDate.Month, accessAuthority.endtDate.Day);
                }

                // Each boolean becomes 0 or 1 in the argument order AND-operation, fingerprint, FP
                // card, password, card, card ID. For example, a card-only user sends 0,0,0,0,1,0.
                serveruserData.SetAuthType(Convert.ToInt32(properties.isAndOperation), Convert.ToInt32(properties.isFingerprint), Convert.ToInt32(properties.isFPCard), Convert.ToInt32(properties.isPassword), Convert.ToInt32(properties.isCard), Convert.ToInt32(properties.isCardID));

                // The RFID text goes into card slot 1, which only happens when card use was
                // enabled.
                if (properties.isCard)
                {
                    serveruserData.SetCardData(1, RFID);
                }

                if (properties.isPassword)
                {
                    // If you don't send password (but did set as using password), the password will be deleted from terminal.
                    serveruserData.Password = Password;
                }

                // Export unpacks the FIR text into per-finger samples of the 400 template type.
                // For each finger, samples 0 and 1 (m_EncryptKey and m_EncryptKey + 1) are read
                // and sent together as one finger record.
                if (properties.isFingerprint)
                {
                    serveruserData.IsCheckSimilarFinger = 0;

                    fpData.Export(szTextEnrolledFIR, (int)nTemplateType400);

                    for (int i = 0; i < fpData.TotalFingerCount; i++)
                    {
                        int fingerId = fpData[i];

                        // The length calls come before each sample read, and their return values
                        // are not used.
                        fpData.get_FPSampleDataLength(fingerId, m_EncryptKey);
                        b1 = fpData.get_FPSampleData(fingerId, m_EncryptKey) as byte[];
                        fpData.get_FPSampleDataLength(fingerId, m_EncryptKey + 1);
                        b2 = fpData.get_FPSampleData(fingerId, m_EncryptKey + 1) as byte[];

                        serveruserData.AddFingerData(fingerId, (int)nTemplateType400, b1, b2);
                    }
                }

                // The command is queued before AddUserToTerminal, so a reply that comes back
                // quickly already finds its entry. The operation code comes from the caller.
                lock (filaComandosDispositivosPendentes) { filaComandosDispositivosPendentes.Enqueue(new Tuple<int, string, int>(dispositivoIdLocal, operacao, virdiModulo.TerminalId)); }

                serveruserData.SetDuressFinger(1, 1);

                // Only sends the command. Success is known only when ucsAPI_EventAddUser arrives,
                // which is why the log line below says "sent" and not "saved".
                serveruserData.AddUserToTerminal(1, virdiModulo.TerminalId, 1);
                // Starts or restarts the shared timeout after each command, so with several queued
                // commands the timeout counts from the newest send.
                IniciarTimerComandoDispositivo(true);

                LogManager.Add(virdiModulo, LogTipo.INFO, $"Dispositivo enviado para o módulo");
            }
            catch (Exception ex)
            {
                LogManager.Add(virdiModulo, LogTipo.ERROR, $"Erro ao adicionar/editar dispositivo: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Queues the delete with operation code "D", sends it and starts the timeout. The queue
        /// entry is completed by ucsAPI_EventDeleteUser or by the timer.
        /// </summary>
        public void DeleteUser(int moduloId, int UserID, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);

            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, LogTipo.WARNING, $"Módulo com id {moduloId} não configurado");
                return;
            }

            this.waitManager = waitManager;

            // As in AddEditUserToTerminal, the queue entry comes before the send so the reply can
            // always find it.
            lock (filaComandosDispositivosPendentes) { filaComandosDispositivosPendentes.Enqueue(new Tuple<int, string, int>(dispositivoIdLocal, "D", virdiModulo.TerminalId)); }
            terminalUserData.DeleteUserFromTerminal(0, virdiModulo.TerminalId, UserID);
            IniciarTimerComandoDispositivo(true);

            // Logged as soon as the command is sent. The terminal's confirmation comes later
            // through ucsAPI_EventDeleteUser.
            LogManager.Add(virdiModulo, LogTipo.INFO, $"Dispositivo excluído com sucesso");
        }

        /// <summary>
        /// Turns a terminal's real-time access log into an access event, and catches
        /// corrupted-state exceptions from the COM reads as well as ordinary ones.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void ucsAPI_EventRealTimeAccessLog(int TerminalID)
        {
            try
            {
                VirdiModulo moduloVirdi = GetVirdiModuloByTerminalId(TerminalID);

                if (moduloVirdi == null)
                {
                    moduloVirdi = VirdiModulo.Empty;
                    LogManager.Add(moduloVirdi, LogTipo.WARNING, $"Recebimento de evento na módulo com id de terminal {TerminalID}, porém não há módulo com estes dados configurado no sistema");
                }

                // The database module row is matched by IP, port and active flag. The port is
                // compared as text because VirdiModulo.Porta is a string.
                using (IntegradorDbContext _i = new IntegradorDbContext())
                {
                    var modulo = _i.Modulo.FirstOrDefault(x => x.ip == moduloVirdi.Ip && x.porta.ToString() == moduloVirdi.Porta && x.ativo);

                    // Device type order: a VIRDI_CONTROLADORA module always gives CHAVEIRO.
                    // Otherwise a finger image gives BIOMETRIA, else a non-blank RFID gives
                    // CARTAO, and with neither the type stays BIOMETRIA.
                    TipoDispositivo tipoDispositivo = TipoDispositivo.BIOMETRIA;

                    if (modulo.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA)
                    {
                        tipoDispositivo = TipoDispositivo.CHAVEIRO;
                    }
                    else
                    {
                        if (accessLogData.FingerImageData != null)
                        {
                            tipoDispositivo = TipoDispositivo.BIOMETRIA;
                        }
                        else if (!String.IsNullOrWhiteSpace(accessLogData.RFID))
                        {
                            tipoDispositivo = TipoDispositivo.CARTAO;
                        }
                    }

                    JavaScriptSerializer js = new JavaScriptSerializer();

                    LogManager.Add(moduloVirdi, LogTipo.INFO, $"Evento recebido:" + js.Serialize(accessLogData) + $", porta: {accessLogData.ReaderID}, authtype {accessLogData.AuthType},");

                    // IsAuthorized 0 means the terminal denied access. A denial is recorded only
                    // when there is an RFID serial to record it under.
                    if (accessLogData.IsAuthorized == 0) //Sem Permissão
                    {
                        LogManager.Add(moduloVirdi, LogTipo.INFO, $"Usuário não identificado: Id {accessLogData.UserID}, Serial {accessLogData.RFID}");

                        // The duplicate check uses the device type found above, but the event is
                        // always recorded as CARTAO. On a controller module the check therefore
                        // uses CHAVEIRO while the stored event says CARTAO.
                        if (!String.IsNullOrWhiteSpace(accessLogData.RFID) &&
                        ValidarEvento(new Evento(modulo.modulo, (int)tipoDispositivo, accessLogData.RFID, 1, DateTime.Parse(accessLogData.DateTime))))
                        {
                            // The event time is the terminal's own DateTime string. If it cannot
                            // be parsed, DateTime.Parse throws and the outer catch logs it, so
                            // nothing is recorded.
                            EventoController.Add(
                                (int)EventoStatus.ACESSO_NAO_AUTORIZADO, null, (int)TipoDispositivo.CARTAO, accessLogData.RFID,
                                modulo.modulo, 1, "BIO", accessLogData.ReaderID,
                                DateTime.Parse(accessLogData.DateTime), true, moduloVirdi);
                        }
                    }
                    else
                    {
                        // Authorized events are keyed by user id. Biometric events always pass
                        // ValidarEvento, so only card and keyfob events can be dropped as
                        // duplicates.
                        if (ValidarEvento(new Evento(modulo.modulo, (int)tipoDispositivo, accessLogData.UserID.ToString(), 1, DateTime.Parse(accessLogData.DateTime))))
                        {
                            LogManager.Add(moduloVirdi, LogTipo.INFO, $"Passagem de pessoa com id {accessLogData.UserID} na saída {accessLogData.ReaderID} e auth {accessLogData.AuthType}");

                            EventoController.Add(
                                (int)EventoStatus.ACESSO_AUTORIZADO, null, (int)tipoDispositivo, accessLogData.UserID.ToString(),
                                modulo.modulo, 1, "BIO", accessLogData.ReaderID,
                                DateTime.Parse(accessLogData.DateTime), true, moduloVirdi);
                        }
                        // Clients are refreshed after every authorized log, even when the event
                        // was dropped as a duplicate. Denials never refresh them.
                        IntegradorHub.AtualizarEventos();
                    }
                }
            }
            catch (Exception ex)
            {
                // All failures are logged with a null module, including ones for a known terminal.
                LogManager.Add(null, LogTipo.ERROR, "Erro ao receber evento: " + ex.Message + "------" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Returns true when the event should be recorded. Anything other than CARTAO or CHAVEIRO
        /// is always accepted. A card or keyfob event is rejected when the last accepted event with
        /// the same output, serial and type lies within 180 seconds on either side. Example: last
        /// at t, new at t+120 s gives false and keeps the list unchanged; new at t+200 s gives true
        /// and replaces the stored entry.
        /// </summary>
        private bool ValidarEvento(Evento evento)
        {
            if (evento.TipoDispositivo != (int)TipoDispositivo.CARTAO && evento.TipoDispositivo != (int)TipoDispositivo.CHAVEIRO)
            {
                return true;
            }

            // At most one entry exists per key, because an accepted event always removes the
            // previous one first.
            Evento ultimoEvento = listUltimosEventos.FirstOrDefault(x => x.Saida == evento.Saida &&
            x.Serial == evento.Serial && x.TipoDispositivo == evento.TipoDispositivo);

            // The window is checked on both sides, so an event stamped earlier than the stored one
            // but within 180 seconds is also rejected.
            bool podeAdicionar = ultimoEvento == null || !(ultimoEvento.Data.AddSeconds(-180) <= evento.Data
                && ultimoEvento.Data.AddSeconds(180) >= evento.Data);

            if (podeAdicionar)
            {
                if (ultimoEvento != null)
                {
                    listUltimosEventos.Remove(ultimoEvento);
                }
                listUltimosEventos.Add(evento);
            }

            return podeAdicionar;
        }

        /// <summary>
        /// Online card check, raised when the terminal is in server-validation mode. A module whose
        /// Tipo value is 140 treats the serial as CARTAO, any other as CHAVEIRO, and door 1 is
        /// always used.
        /// </summary>
        private void ucsAPI_EventVerifyCard(int TerminalID, int AuthMode, int AntipassbackLevel, string TextRFID)
        {
            try
            {
                LogManager.Add(GetVirdiModuloByTerminalId(TerminalID), LogTipo.INFO, $"Evento recebido - nova cartao modo online com serial {TextRFID}");

                // If no module has this terminal id, the lookup gives null and the member access
                // throws, so the catch logs the error and no result is sent to the terminal.
                if ((int)GetVirdiModuloByTerminalId(TerminalID).Tipo == 140)
                {
                    TratarEventoOnline(TerminalID, TipoDispositivo.CARTAO, TextRFID, null, 1);
                }
                else
                {
                    TratarEventoOnline(TerminalID, TipoDispositivo.CHAVEIRO, TextRFID, null, 1);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(GetVirdiModuloByTerminalId(TerminalID), LogTipo.ERROR, $"Erro ao tratar evento no modo online: {ex.Message} --- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Online fingerprint check. The raw finger data goes to TratarEventoOnline, which finds
        /// the matching person among stored biometric records.
        /// </summary>
        private void ucsAPI_EventVerifyFinger1toN(int TerminalID, int AuthMode,
            int InputIDLength, int SecurityLevel, int AntipassbackLevel, object fingerData)
        {
            try
            {
                LogManager.Add(GetVirdiModuloByTerminalId(TerminalID), LogTipo.INFO, $"Evento recebido - nova biotria");
                // fingerData must be a byte[]. Anything else throws InvalidCastException and is
                // only logged, with no answer to the terminal.
                TratarEventoOnline(TerminalID, TipoDispositivo.BIOMETRIA, "", (byte[])fingerData, 1);

            }
            catch (Exception ex)
            {
                LogManager.Add(GetVirdiModuloByTerminalId(TerminalID), LogTipo.ERROR, $"Erro ao tratar evento de biomtria no modo online: {ex.Message} --- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Decides an online access request and always answers the terminal. Missing data gets code
        /// 770. An unknown device, a missing output or a denied authorization gets 769. An allowed
        /// access records event status 0 and sends -1,1,1,1 with code 0.
        /// </summary>
        private void TratarEventoOnline(int terminalId, TipoDispositivo tipoDispositivo, string carNo = "", byte[] fingerData = null, int door = 1)
        {
            VirdiModulo moduloVirdi = GetVirdiModuloByTerminalId(terminalId);

            // && binds tighter than ||, so this reads as (card or keyfob with a blank serial) or
            // (biometric without finger data).
            if ((tipoDispositivo == TipoDispositivo.CARTAO || tipoDispositivo == TipoDispositivo.CHAVEIRO) && String.IsNullOrWhiteSpace(carNo) ||
                        (tipoDispositivo == TipoDispositivo.BIOMETRIA && fingerData == null))
            {
                // Every reply carries the current local time formatted as "yyyy-MM-dd HH:mm:ss".
                serverAuthentication.SendAuthResultToTerminal(terminalId, 0, 0, 0, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 770);
                LogManager.Add(GetVirdiModuloByTerminalId(terminalId), LogTipo.WARNING, "Evento descartado, tipo de dispositivo nao havia dados complementares");
                return;
            }

            MiveMex.DB.Model.Dispositivo dispositivoDB = null;

            // Biometric requests are resolved by matching the finger data, and the others by the
            // module type, device type and serial text.
            if (tipoDispositivo == TipoDispositivo.BIOMETRIA)
            {
                dispositivoDB = DispositivoController.GetBiometroDB(moduloVirdi.Tipo, fingerData);
            }
            else
            {
                dispositivoDB = DispositivoController.GetDispositivoDB(moduloVirdi.Tipo, tipoDispositivo, carNo.ToString());
            }

            // An unregistered card or finger is answered here, before the database lookup for the
            // output.
            if (dispositivoDB == null)
            {
                serverAuthentication.SendAuthResultToTerminal(terminalId, 0, 0, 0, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 769);
                LogManager.Add(GetVirdiModuloByTerminalId(terminalId), LogTipo.WARNING, "Evento descartado, dispositivo nao encontrado");
                return;
            }

            using (MiveMex.DB.IntegradorDbContext _i = new MiveMex.DB.IntegradorDbContext())
            {
                // The output must be active, have the given number and belong to an active
                // receptor on an active module with this module's id. Any inactive link in that
                // chain rejects the request with 769.
                var receptorSaida = _i.ReceptorSaida.FirstOrDefault(x => x.ativo && x.numero == door && x.receptor.ativo && x.receptor.modulo.ativo && x.receptor.modulo_id == moduloVirdi.ModuloId);

                if (receptorSaida == null)
                {
                    serverAuthentication.SendAuthResultToTerminal(terminalId, 0, 0, 0, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 769);
                    LogManager.Add(moduloVirdi, LogTipo.WARNING, "Evento descartado, saida nao encontrada");
                    return;
                }

                // AutorizarAcesso makes the decision. Only an allowed access is recorded as an
                // event, with the device's person, visitor and authorization ids attached, and a
                // denial only answers the terminal.
                if (AcessoController.AutorizarAcesso(dispositivoDB.id_local, receptorSaida.receptor_saida, moduloVirdi.Tipo, moduloVirdi, moduloVirdi.Ip, true))
                {
                    EventoController.Add(
                        0, null, (int)tipoDispositivo, dispositivoDB.serial, moduloVirdi.ModuloId, 1, "BIO", receptorSaida.numero,
                        DateTime.Now, true, moduloVirdi, dispositivoIdLocal: dispositivoDB.id_local,
                        dispositivoId: dispositivoDB.dispositivo, moradorIdLocal: dispositivoDB.morador_id_local, moradorId: dispositivoDB.morador_id,
                        visitanteId: dispositivoDB.visitante_id, visitanteIdLocal: dispositivoDB.visitante_id_local,
                        AutorizacaoId: dispositivoDB.autorizacao_acesso_id, AutorizacaoIdLocal: dispositivoDB.autorizacao_acesso_id_local);

                    // This is the only reply that lets the terminal open, and it is sent after the
                    // event has been recorded.
                    serverAuthentication.SendAuthResultToTerminal(terminalId, -1, 1, 1, 1, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0);
                }
                else
                {
                    serverAuthentication.SendAuthResultToTerminal(terminalId, 0, 0, 0, 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 769);
                }

                // Reached only after the device and output lookups succeed, so rejections for
                // missing data or an unknown device do not refresh clients.
                IntegradorHub.AtualizarEventos();
            }
        }

        private void ucBioBSP_OnEnrollEvent(int EventID)
        {
        }

        private void ucBioBSP_OnCaptureEvent(int Quality)
        {
        }

        private void ucsAPI_EventVerifyPassword(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, string Password)
        {
        }

        private void ucsAPI_EventVerifyFinger1to1(int TerminalID, int UserID, int AuthMode,
            int SecurityLevel, int AntipassbackLevel, object FingerData)
        {
        }

        private void ucsAPI_EventTerminalStatus(int ClientID, int TerminalID, int TerminalStatus, int DoorStatus, int CoverStatus)
        {
        }

        private void ucsAPI_EventACUStatus(int ClientID, int TerminalID, int Notice, object binStatus, string strStatus)
        {
        }

        private void ucsAPI_EventSetTATime(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventSetTAFunction(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventSetAccessControlData(int ClientID, int TerminalID, int DataType)
        {
        }

        private void ucsAPI_EventPictureLog(int TerminalID)
        {
        }

        private void ucsAPI_EventOpenDoor(int ClientID, int TerminalID)
        {
        }

        /// <summary>
        /// Called once per user while the list from GetListUser is read. Each call requests that
        /// user's full data, which arrives in ucsAPI_EventGetUserData.
        /// </summary>
        private void ucsAPI_EventGetUserInfoList(int ClientID, int TerminalID)
        {
            try
            {
                // Uses the UserID the SDK currently holds for this list entry.
                terminalUserData.GetUserDataFromTerminal(0, TerminalID, terminalUserData.UserID);

                // Equal index and total means this was the last entry. Only then is the end of the
                // read logged.
                if (terminalUserData.CurrentIndex == terminalUserData.TotalNumber)
                {
                    VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                    if (virdiModulo == null)
                    {
                        virdiModulo = VirdiModulo.Empty;
                        LogManager.Add(virdiModulo, LogTipo.WARNING, $"EventGetUserInfoList na módulo com id de terminal {TerminalID}, porém não há módulo com estes dados configurado no sistema");
                    }
                    LogManager.Add(virdiModulo, LogTipo.INFO, $"Finalizada leitura de dispositivos");
                }
            }
            catch (Exception ex)
            {
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);

                try
                {
                    if (virdiModulo != null)
                    {
                        LogManager.Add(virdiModulo, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
            }
        }

        public void SetDataUserToLv(UCSAPICOMLib.ITerminalUserData terminal, bool isFinger, int nFingerID, bool isCard, int nCard)
        {
        }

        /// <summary>
        /// Answers a GetUserCount request. The count is logged, then posted as the result of the
        /// oldest stored command for this module, if one exists.
        /// </summary>
        private void ucsAPI_EventGetUserCount(int ClientID, int TerminalID, int AdminCount, int UserCount)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
            if (virdiModulo == null)
            {
                virdiModulo = VirdiModulo.Empty;
                LogManager.Add(virdiModulo, LogTipo.WARNING, $"EventGetUserCount na biometria com id de terminal {TerminalID}, porém não há biometria com estes dados configurada no sistema");
            }
            LogManager.Add(virdiModulo, LogTipo.INFO, $"{UserCount} dispositivos cadastrados", DateTime.Now);

            // The posted result is "99-" followed by the user count, so 42 users give "99-42".
            string mensagem = $"99-{UserCount}";

            // ENVIAR DADOS
            bool possuiComando;
            // The check is taken under the lock so that the background task is started only when
            // there is a command to answer.
            lock (listComandoModulo)
            {
                possuiComando = listComandoModulo.Any(x => x.ica_modulo == virdiModulo.ModuloId);
            }
            if (possuiComando)
            {
                // The web calls run on a thread-pool task, so the SDK event thread is not held up
                // while the token is fetched and the result is posted.
                Task.Factory.StartNew(() =>
                {
                    try
                    {
                        Integrador.Sincronismo.Models.ComandoModulo comandoModulo;
                        lock (listComandoModulo)
                        {
                            // Removing the command before posting means a failed post is only
                            // logged and is not retried.
                            comandoModulo = listComandoModulo.FirstOrDefault(x => x.ica_modulo == virdiModulo.ModuloId);
                            listComandoModulo.Remove(comandoModulo);
                        }

                        new WSAcessoV3();

                        // Status 2, the count text and the end time are set on the command before
                        // posting.
                        comandoModulo.status = 2;
                        comandoModulo.resultado = mensagem;
                        comandoModulo.dt_fim = DateTime.Now;

                        string token = SincronizacaoDados.getToken();

                        SincronizacaoDados.postComandoModulo(token,
                           new Request { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa },
                           comandoModulo);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            LogManager.Add(virdiModulo, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                        catch (Exception exc)
                        {
                            LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                    }
                });
            }
        }

        private void ucsAPI_EventGetTAFunction(int ClientID, int TerminalID, int TAMode)
        {
        }

        private void ucsAPI_EventGetAccessLogCount(int ClientID, int TerminalID, int LogCount)
        {
        }

        private void ucsAPI_EventGetAccessLog(int ClientID, int TerminalID)
        {
        }

        /// <summary>
        /// Reply to the keep-alive firmware request. Each reply records the module as ONLINE,
        /// whatever version is returned.
        /// </summary>
        private void ucsAPI_EventFirmwareVersion(int ClientID, int TerminalID, string Version)
        {

            ModuloController.AddLogModuloStatus(GetVirdiModuloByTerminalId(TerminalID), ModuloStatus.ONLINE);
        }

        private void ucsAPI_EventFirmwareUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber)
        {
        }

        private void ucsAPI_EventFirmwareUpgraded(int ClientID, int TerminalID)
        {
        }

        /// <summary>
        /// Writes the finger image from the current access log to a fixed file, which is replaced
        /// on every event.
        /// </summary>
        private void ucsAPI_EventFingerImageData(int TerminalID)
        {
            using (FileStream fstream = new FileStream(@"C:\foto.jpg", FileMode.Create))
            {
                int nLength = accessLogData.FingerImageLength;
                var bytes = new byte[nLength];

                // The image object is serialized with BinaryFormatter, so the buffer holds the
                // formatter's own framing around the data, not only the raw image bytes.
                byte[] fullArr = ObjectToByteArray(accessLogData.FingerImageData);

                // Copies FingerImageLength bytes starting at offset 27 of the serialized buffer.
                fstream.Write(fullArr, 27, nLength);
                fstream.Close();
            }
        }

        /// <summary>
        /// Returns null for null input. Otherwise it returns the BinaryFormatter serialization of
        /// the object, so the bytes only come from objects the formatter can serialize.
        /// </summary>
        private byte[] ObjectToByteArray(Object obj)
        {
            if (obj == null)
                return null;
            var bf = new BinaryFormatter();
            var ms = new MemoryStream();
            bf.Serialize(ms, obj);
            return ms.ToArray();
        }

        /// <summary>
        /// A delete confirmation completes the oldest queued command as a success, whatever UserID
        /// was deleted.
        /// </summary>
        private void ucsAPI_EventDeleteUser(int ClientID, int TerminalID, int UserID)
        {
            AtualizarDispositivoModulo(true, TerminalID);
        }

        /// <summary>
        /// Reports the result of DeleteAllUsers from the SDK ErrorCode, 0 meaning success. Nothing
        /// is queued for this command, so nothing is dequeued.
        /// </summary>
        private void ucsAPI_EventDeleteAllUser(int ClientID, int TerminalID)
        {
            if (ucsAPI.ErrorCode == 0)
                LogManager.Add(VirdiModulo.Empty, LogTipo.INFO, $"Todos os dispositivos foram apagados com sucesso");
            else
                LogManager.Add(VirdiModulo.Empty, LogTipo.WARNING, $"Erro ao apagar todos os dispositivos: {ucsAPI.ErrorCode.ToString()}");
        }

        private void ucsAPI_EventControlPeripheralDevice(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand)
        {
        }

        private void ucsAPI_EventAuthTypeWithUserID(int TerminalID, int UserID)
        {
        }

        private void ucsAPI_EventAuthTypeWithUniqueID(int TerminalID, string UniqueID)
        {
        }

        private void ucsAPI_EventAntipassback(int TerminalID, int UserID)
        {
        }

        /// <summary>
        /// Add/edit confirmation from a terminal. It releases any caller waiting on waitManager and
        /// then completes the oldest queued command as a success.
        /// </summary>
        private void ucsAPI_EventAddUser(int ClientID, int TerminalID, int UserID)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                if (virdiModulo == null)
                {
                    virdiModulo = VirdiModulo.Empty;
                    LogManager.Add(virdiModulo, LogTipo.WARNING, $"EventAddUser módulo com id de terminal {TerminalID}, porém não há módulo com estes dados configurado no sistema");
                    // For an unknown terminal, the return leaves both the waiter and the queued
                    // command untouched. The command is then marked failed only when the timeout
                    // fires.
                    return;
                }
                LogManager.Add(virdiModulo, LogTipo.INFO, $"Dispositivo adicionado/editado com sucesso no terminal com id {TerminalID}");

                // Clearing the field after Set means a second confirmation does not signal a
                // waiter that belongs to the next call.
                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }

                // The terminal id from the event picks the module, while the local device id and
                // operation come from the head of the queue.
                AtualizarDispositivoModulo(true, TerminalID);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Restarts the timeout when habilitar is true, or just stops it when false. The interval
        /// comes from GlobalVariables.TEMPO_TIMEOUT_COMANDOS.
        /// </summary>
        [System.Runtime.ExceptionServices.HandleProcessCorruptedStateExceptions]
        private void IniciarTimerComandoDispositivo(bool habilitar)
        {
            try
            {
                // Disabling first and then enabling resets the countdown, so each new command gets
                // the full interval.
                timerComandoDispositivo.Enabled = false;

                if (habilitar)
                {
                    timerComandoDispositivo.Interval = GlobalVariables.TEMPO_TIMEOUT_COMANDOS;
                    timerComandoDispositivo.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, LogTipo.ERROR, $"Erro no controle de timeout - IniciarTimerComandoDispositivo: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Completes the oldest pending command. It dequeues it, stops the timeout, and writes the
        /// success flag for that device on the module to the repository. With an empty queue it
        /// only stops the timer.
        /// </summary>
        private void AtualizarDispositivoModulo(bool sucesso, int? TerminalID = 0, bool marcarErro = false)
        {
            using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
            {
                using (DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(integradorDbContext))
                {
                    Tuple<int, string, int> comandoFila;
                    lock (filaComandosDispositivosPendentes)
                    {
                        // The command is dequeued before the timer is stopped. A reply and a
                        // timeout racing each other each take a different entry, so no entry is
                        // handled twice.
                        comandoFila = filaComandosDispositivosPendentes.Count > 0 ? filaComandosDispositivosPendentes.Dequeue() : null;
                    }
                    // The timer is stopped even when there are more queued commands. Those wait
                    // until the next command restarts it.
                    IniciarTimerComandoDispositivo(false);

                    if (comandoFila != null)
                    {

                        // The default of 0 is not null, so only the timeout path (null) falls back
                        // to the terminal id stored with the command.
                        VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID.HasValue ? TerminalID.Value : comandoFila.Item3);
                        if (virdiModulo == null)
                        {
                            LogManager.Add(virdiModulo, LogTipo.INFO, $"Modulo null");
                        }
                        LogManager.Add(virdiModulo, LogTipo.INFO, $"{comandoFila.Item1.ToString()}|{comandoFila.Item2}|{comandoFila.Item3.ToString()}");

                        LogManager.Add(virdiModulo, LogTipo.INFO, $"Atualizando dispositivo modulo do modulo {virdiModulo.ModuloId.ToString()} dados: {comandoFila.Item1.ToString()}|{comandoFila.Item2}|{comandoFila.Item3.ToString()}");
                        // The arguments are the local device id, module id, operation code ("D"
                        // for delete or the caller's code for add/edit), success flag and
                        // marcarErro.
                        dispositivoModuloRepository.AtualizarDispositivoModulo(comandoFila.Item1, virdiModulo.ModuloId, comandoFila.Item2, sucesso, null, null, marcarErro);
                    }
                }
            }
        }

        private void ucsAPI_EventUserFileUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber)
        {
        }

        private void ucsAPI_EventUserFileUpgraded(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventPrivateMessage(int TerminalID, int Reserved)
        {
        }

        private void ucsAPI_EventPublicMessage(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventEmergency(int TerminalID, int SignalType, int SignalValue, int Reserved1, int Reserved2)
        {
        }

        private void ucsAPI_EventSetEmergency(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventTerminalControl(int ClientID, int TerminalID, int lockStatus, int lockType)
        {
        }

        private void ucsAPI_EventRegistFace(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber, object EventData)
        {
        }

        private void ucsAPI_EventGetOptionFromACU(int ClientID, int TerminalID, int lenOption, object binOption, string strOption)
        {
        }

        private void ucsAPI_EventSetOptionToACU(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventGetLockScheduleFromACU(int ClientID, int TerminalID, int LockIndex)
        {
        }

        private void ucsAPI_EventSetLockScheduleToACU(int ClientID, int TerminalID)
        {
        }

        private void ucsAPI_EventAlarmFromACU(int TerminalID, int Account, int Qualifier, int Event, int Partition, int TargetID)
        {
        }

        /// <summary>
        /// Sets all six server authentication flags to 1, then sends auth info for the user with
        /// both trailing arguments 0.
        /// </summary>
        private void CallSetAuthTypeAndSendAuthInfoToTerminal(int terminalId, int userID)
        {
            int flagIdentifyCancel = 1;
            int faceFlagIdentifyTry = 1;
            int nFPPriority = 1;
            int n1toNStartID = 1;
            int nFaceAuthMode = 1;
            int nStartFlagAuthType = 1;

            serverAuthentication.SetAuthType(nStartFlagAuthType, flagIdentifyCancel, faceFlagIdentifyTry, nFPPriority, n1toNStartID, nFaceAuthMode);
            serverAuthentication.SendAuthInfoToTerminal(terminalId, userID, 0, 0);
        }

        /// <summary>
        /// Takes a terminal id and card id, and approves every time. With denyCard false, each
        /// conditional argument becomes 0, so both the info and the result are sent with 0 flags
        /// and code 0.
        /// </summary>
        private void ucsAPI_EventVerifyCard(int terminalId, int cardId)
        {
            LogManager.Add(null, LogTipo.INFO, $"[VERIFY-CARD] term={terminalId} card={cardId}");
            bool denyCard = false; 
            // The auth info is sent before the result, and the same pattern is used by the
            // fingerprint 1:1 and password handlers below.
            serverAuthentication.SendAuthInfoToTerminal(terminalId, cardId, denyCard ? 1 : 0, 0);
            serverAuthentication.SendAuthResultToTerminal(terminalId, cardId, denyCard ? 1 : 0, 0, denyCard ? 1 : 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0);
        }

        private void ucsAPI_EventVerifyFinger1to1(int terminalId, int userId, int fingerIndex)
        {
            LogManager.Add(null, LogTipo.INFO, $"[VERIFY-FINGER-1:1] term={terminalId} userId={userId} finger={fingerIndex}");
            bool denyFinger = false;
            serverAuthentication.SendAuthInfoToTerminal(terminalId, userId, denyFinger ? 1 : 0, 0);
            serverAuthentication.SendAuthResultToTerminal(terminalId, userId, denyFinger ? 1 : 0, 0, denyFinger ? 1 : 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0);
        }

        private void ucsAPI_EventVerifyPassword(int terminalId, int userId)
        {
            LogManager.Add(null, LogTipo.INFO, $"[VERIFY-PASS] term={terminalId} userId={userId}");
            bool denyPass = false; 
            serverAuthentication.SendAuthInfoToTerminal(terminalId, userId, denyPass ? 1 : 0, 0);
            serverAuthentication.SendAuthResultToTerminal(terminalId, userId, denyPass ? 1 : 0, 0, denyPass ? 1 : 0, DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"), 0);
        }

        private void ucsAPI_EventAuthTypeWithUserID2(int terminalId, int userId)
        {
        }

        private void ucsAPI_EventAuthTypeWithUniqueID2(int terminalId, string uniqueId)
        {
        }

        /// <summary>
        /// Try-pattern lookup. It returns true with the module's terminal id, or false with
        /// terminalId 0, a null module and a message naming the module id.
        /// </summary>
        private bool TryGetTerminalIdFromModulo(int moduloId, out int terminalId, out VirdiModulo modulo, out string err)
        {
            err = null;
            modulo = GetVirdiModuloByModuloId(moduloId);
            if (modulo == null) { terminalId = 0; err = $"Módulo {moduloId} não configurado"; return false; }
            terminalId = modulo.TerminalId; return true;
        }

        /// <summary>
        /// Numeric authentication modes used for terminalOption.Authentication, with 1 (SN) set
        /// when validation is off and 2 (NO) when it is on. Casting a value to this enum prints its
        /// name in the option logs.
        /// </summary>
        public enum AuthMode
        {
            NS = 0,
            SN = 1,
            NO = 2,
            SO = 3,
            SS = 4,
        }
    }
}
