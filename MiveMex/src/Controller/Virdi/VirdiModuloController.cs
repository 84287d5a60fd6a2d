/*
 * Connects Virdi access terminals to the rest of the integrator by running a UCSAPI COM server
 * that the terminals join, then writing user records (name, card, fingerprint templates, access
 * dates) to them, reading those records back to the web service, and turning real-time access logs
 * into events. Modules are looked up in GlobalVariables.listVirdiModulo by terminal id or by
 * module id. Add, edit and delete are asynchronous: each request enqueues a (local device id,
 * operation, terminal id) tuple and arms a timeout timer. The terminal's confirmation event, or
 * the timer if it fires first, dequeues the oldest tuple and records success or failure through
 * DispositivoModuloRepository. Connect must run first, because it creates the COM objects that
 * every other request uses.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading.Tasks;
using System.Timers;
using UCBioBSPCOMLib;
using UCSAPICOMLib;

using MiveMex.Model.Modulo.Virdi;
using MiveMex.Support;
using MiveMex.WSAcesso;
using MiveMex.DB;
using MiveMex.DB.Repository;
using System.Runtime.ExceptionServices;

namespace MiveMex.Controller.Virdi
{
    public class VirdiModuloController : IDisposable
    {
        /// <summary>
        /// Caller's WaitManager from the latest AddEditUserToTerminal or DeleteUser call, so a
        /// newer request replaces an older one. ucsAPI_EventAddUser is the handler that calls Set
        /// on it and then clears it.
        /// </summary>
        WaitManager waitManager;
        const string fileFaceData = @"C:\FaceCS.dat";
        /// <summary>
        /// Created in Connect and null before it, so Disconnect and KeepAlive need a prior Connect.
        /// </summary>
        public UCSAPICOMLib.UCSAPI ucsAPI;

        /// <summary>
        /// Data objects taken from ucsAPI in Connect. They are shared by every request, so the
        /// fields set on serveruserData for one user stay there until the next InitUserData.
        /// </summary>
        private UCSAPICOMLib.IServerUserData serveruserData;
        private UCSAPICOMLib.ITerminalUserData terminalUserData;
        private UCSAPICOMLib.IServerAuthentication serverAuthentication;
        private UCSAPICOMLib.IAccessLogData accessLogData;
        private UCSAPICOMLib.ITerminalOption terminalOption;

        /// <summary>
        /// Pending writes in FIFO order. Item1 is the local device id, Item2 the operation code
        /// ("D" for delete, otherwise the operacao given to AddEdit), and Item3 the terminal id.
        /// Each confirmation or timeout dequeues the oldest entry, whichever terminal answered, so
        /// results match their commands only when replies come back in request order.
        /// </summary>
        private Queue<Tuple<int, string, int>> filaComandosDispositivosPendentes = new Queue<Tuple<int, string, int>>();
        /// <summary>
        /// One timeout shared by all pending writes. It is armed after each write with
        /// GlobalVariables.TEMPO_TIMEOUT_COMANDOS, and when it elapses the oldest pending write is
        /// recorded as failed.
        /// </summary>
        private Timer timerComandoDispositivo = new Timer();

        /// <summary>
        /// Keep-alive tasks, created lazily by KeepAlive; finished ones are removed when a terminal
        /// disconnects.
        /// </summary>
        private List<Task> listTaskKeepAlive;
        /// <summary>
        /// Commands waiting for a user-count reply, matched to the reply through ica_modulo against
        /// the module id.
        /// </summary>
        private List<ComandoModulo> listComandoModulo = new List<ComandoModulo>();

        /// <summary>
        /// Set by GetUserInfo just before it requests a user's data.
        /// </summary>
        private bool bGetUserInfo;
        private string sGetUserInfo;
        /// <summary>
        /// Template type passed, cast to int, both to FPData.Export and to AddFingerData, so the
        /// decoded samples and the stored finger data use the same format.
        /// </summary>
        public readonly long nTemplateType400 = 400;

        /// <summary>
        /// Last accepted card or tag events, at most one per (Saida, Serial, TipoDispositivo) key;
        /// ValidarEvento reads and replaces them to drop repeats.
        /// </summary>
        private List<Evento> listUltimosEventos = new List<Evento>();

        /// <summary>
        /// Only wires the timeout handler; the timer stays disabled until
        /// IniciarTimerComandoDispositivo(true) arms it after a write.
        /// </summary>
        public VirdiModuloController()
        {
            timerComandoDispositivo.Elapsed += TimerComandoDispositivo_OnTimedEvent;
        }

        /// <summary>
        /// Disables the timer first; System.Timers.Timer repeats by default, so without this step
        /// it would keep failing further queued entries every interval. Passing null as TerminalID
        /// makes AtualizarDispositivoModulo take the terminal id from the dequeued tuple. The
        /// oldest pending write is then stored as unsuccessful.
        /// </summary>
        private void TimerComandoDispositivo_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            timerComandoDispositivo.Enabled = false;
            LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.ERRO, "Timeout na escrita de dispositivo");
            AtualizarDispositivoModulo(false, null);
        }

        /// <summary>
        /// Returns the first configured module with that terminal id, or null. Duplicate terminal
        /// ids are detected only when a terminal connects.
        /// </summary>
        public VirdiModulo GetVirdiModuloByTerminalId(int terminalId)
        {
            return GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.TerminalId == terminalId);
        }

        /// <summary>
        /// Returns the first configured module with that module id, or null when none is
        /// configured.
        /// </summary>
        public VirdiModulo GetVirdiModuloByModuloId(int moduloId)
        {
            return GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.ModuloId == moduloId);
        }

        /// <summary>
        /// Starts the UCSAPI server that the Virdi terminals connect to, on the port of the first
        /// Virdi module, and takes the server's data objects; Disconnect stops it.
        /// </summary>
        public void Connect()
        {
            try
            {
                // Each data object is read once from the server instance and cast to its
                // interface; the later requests and event handlers go through these cached
                // references.
                ucsAPI = new UCSAPICOMLib.UCSAPI();
                serveruserData = ucsAPI.ServerUserData as UCSAPICOMLib.IServerUserData;
                terminalUserData = ucsAPI.TerminalUserData as UCSAPICOMLib.ITerminalUserData;
                serverAuthentication = ucsAPI.ServerAuthentication as UCSAPICOMLib.IServerAuthentication;
                accessLogData = ucsAPI.AccessLogData as UCSAPICOMLib.IAccessLogData;
                terminalOption = ucsAPI.TerminalOption as UCSAPICOMLib.ITerminalOption;
                // the terminals' events reach the handlers of this controller
                ucsAPI.EventVerifyPassword += ucsAPI_EventVerifyPassword;
                ucsAPI.EventVerifyFinger1toN += ucsAPI_EventVerifyFinger1toN;
                ucsAPI.EventVerifyFinger1to1 += ucsAPI_EventVerifyFinger1to1;
                ucsAPI.EventVerifyCard += ucsAPI_EventVerifyCard;
                ucsAPI.EventTerminalStatus += ucsAPI_EventTerminalStatus;
                ucsAPI.EventACUStatus += ucsAPI_EventACUStatus;
                ucsAPI.EventSetTATime += ucsAPI_EventSetTATime;
                ucsAPI.EventSetTAFunction += ucsAPI_EventSetTAFunction;
                ucsAPI.EventSetAccessControlData += ucsAPI_EventSetAccessControlData;
                ucsAPI.EventRealTimeAccessLog += ucsAPI_EventRealTimeAccessLog;
                ucsAPI.EventPictureLog += ucsAPI_EventPictureLog;
                ucsAPI.EventOpenDoor += ucsAPI_EventOpenDoor;
                ucsAPI.EventGetUserInfoList += ucsAPI_EventGetUserInfoList;
                ucsAPI.EventGetUserData += ucsAPI_EventGetUserData;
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
                // The listening port is parsed from the Porta of the first configured module. An
                // empty module list (First) or a non-numeric port (int.Parse) throws, and the
                // catch below logs it. The log line prints the library's ErrorCode as four hex
                // digits.
                ucsAPI.ServerStart(255, int.Parse(GlobalVariables.listVirdiModulo.First().Porta));
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Iniciada escuta de conexões: " + ucsAPI.ErrorCode.ToString("X4"));
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao iniciar escuta de conexões: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public void Disconnect()
        {
            // Uses the ucsAPI instance created by Connect and logs the resulting ErrorCode in hex.
            ucsAPI.ServerStop();
            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Encerrada escuta de conexões: " + ucsAPI.ErrorCode.ToString("X4"));
        }

        /// <summary>
        /// Only requests the user list. The terminal answers through ucsAPI_EventGetUserInfoList,
        /// which asks for each user's full record in turn. Exceptions are logged against
        /// VirdiModulo.Empty.
        /// </summary>
        public void GetListUser(int moduloId)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
                if (virdiModulo == null)
                {
                    LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                    return;
                }

                terminalUserData.GetUserInfoListFromTerminal(0, virdiModulo.TerminalId);
            }
            catch (Exception e)
            {
                LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        /// <summary>
        /// The command is added to listComandoModulo before the module lookup, so it stays queued
        /// even when the module id is unknown. It is answered later in ucsAPI_EventGetUserCount.
        /// This method has no try/catch, so exceptions reach the caller.
        /// </summary>
        public void GetUserCount(int moduloId, ComandoModulo comandoModulo = null)
        {
            if (comandoModulo != null)
                listComandoModulo.Add(comandoModulo);
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                return;
            }

            terminalUserData.GetUserCountFromTerminal(0, virdiModulo.TerminalId);
        }

        /// <summary>
        /// Sends the access-log request to the module's terminal with the arguments 0 and 2 as
        /// written. An unknown module id is only logged.
        /// </summary>
        public void GetLogs(int moduloId)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                return;
            }

            accessLogData.GetAccessLogFromTerminal(0, virdiModulo.TerminalId, 2);
        }

        /// <summary>
        /// Clears the collected text and raises the flag, then requests the record. The reply
        /// arrives through ucsAPI_EventGetUserData, which sends the user's fingers and cards to the
        /// web service.
        /// </summary>
        public void GetUserInfo(int IDUser, int moduloId)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                return;
            }

            bGetUserInfo = true;
            sGetUserInfo = "";
            terminalUserData.GetUserDataFromTerminal(0, virdiModulo.TerminalId, IDUser);
        }

        /// <summary>
        /// Accepts a connection only when exactly one configured module matches both the terminal
        /// id and the IP, and no other module shares that terminal id. For example, with two
        /// modules on terminal id 5 at different IPs, the first check finds one match but the
        /// second counts 2, so the connection is only logged as an error. Only a fully unique match
        /// is marked CONECTADO and gets a keep-alive loop.
        /// </summary>
        private void UCSCOMObj_EventTerminalConnected(Int32 TerminalID, string TerminalIP)
        {
            try
            {
                List<VirdiModulo> listVirdiModulo = GlobalVariables.listVirdiModulo.Where(x => x.TerminalId == TerminalID && x.Ip == TerminalIP).ToList();
                if (listVirdiModulo.Any())
                {
                    if (listVirdiModulo.Count > 1)
                        LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.ERRO, "Módulo com ip " + TerminalIP + " e terminal com id " + TerminalID + " conectado, porém há " + listVirdiModulo.Count + " configurados no sistema com o mesmo ip e id de terminal");
                    else
                    {
                        VirdiModulo virdiModulo = listVirdiModulo.FirstOrDefault();
                        int qntModulosComMesmoId = GlobalVariables.listVirdiModulo.Where(x => x.TerminalId == TerminalID).ToList().Count;
                        if (qntModulosComMesmoId > 1)
                            LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com ip " + TerminalIP + " e terminal com id " + TerminalID + " conectado, porém há " + qntModulosComMesmoId + " configurados no sistema com o mesmo id de terminal");
                        else
                        {
                            LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Módulo com ip " + TerminalIP + " e terminal com id " + TerminalID + " conectado");
                            LogManager.AddLogModuloStatus(virdiModulo, Enumeration.ModuloStatus.CONECTADO);

                            // The count check above guarantees that this lookup by terminal id
                            // returns the same module that matched by id and IP.
                            KeepAlive(GetVirdiModuloByTerminalId(TerminalID));
                        }
                    }
                }
                else
                    LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.INFORMACAO, "Módulo com ip " + TerminalIP + " e terminal com id " + TerminalID + " conectado, porém não há módulo com estes dados configurado no sistema");
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// virdiModulo is null for an unknown terminal id and is passed to the logger as it is.
        /// Only keep-alive tasks already marked completed are removed from the list.
        /// </summary>
        private void UCSCOMObj_EventTerminalDisconnected(int TerminalID)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
            LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Módulo desconectado " + TerminalID);
            LogManager.AddLogModuloStatus(virdiModulo, Enumeration.ModuloStatus.DESCONECTADO);
            listTaskKeepAlive?.RemoveAll(x => x.IsCompleted);
        }

        /// <summary>
        /// Task.Factory.StartNew with an async lambda returns an outer task that completes when the
        /// lambda reaches its first await. The stored task therefore reads as completed soon after
        /// start, while the polling loop keeps running on its own.
        /// </summary>
        public void KeepAlive(VirdiModulo virdiModulo)
        {
            if (listTaskKeepAlive == null)
                listTaskKeepAlive = new List<Task>();

            listTaskKeepAlive.Add(Task.Factory.StartNew(async () =>
            {
                try
                {
                    // Looks up the configured module by Ip and Porta, and the loop condition reads
                    // Status from that same instance. If no module matches, the null dereference
                    // on the next line lands in the catch, which logs and marks VirdiModulo.Empty
                    // as disconnected.
                    VirdiModulo taskVirdiModulo = GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.Ip == virdiModulo.Ip && x.Porta == virdiModulo.Porta);
                    // do/while sends at least one request, and Status is checked only after each
                    // wait. A disconnected terminal therefore gets one more poll before the loop
                    // ends. ucsAPI_EventFirmwareVersion turns each reply into a CONECTADO status
                    // record.
                    do
                    {
                        ucsAPI.GetFirmwareVersionFromTerminal(0, taskVirdiModulo.TerminalId);

                        // 60000 ms makes the firmware-version request a once-a-minute heartbeat.
                        await Task.Delay(60000);
                    }
                    while (taskVirdiModulo.Status == Enumeration.ModuloStatus.CONECTADO);
                }
                catch (Exception ex)
                {
                    LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.EXCECAO, "Erro em keep alive módulo Virdi: " + ex.Message + " ----- " + ex.StackTrace);
                    LogManager.AddLogModuloStatus(VirdiModulo.Empty, Enumeration.ModuloStatus.DESCONECTADO);
                }
            }));
        }

        /// <summary>
        /// Fills the user description with fixed defaults: not an admin, identify enabled, no
        /// blacklist, access from now until fifty years ahead, and fingerprint security level 5. It
        /// then delegates to AddEditUserToTerminal. Card authentication depends only on cardNumber
        /// not being "", and fingerprint authentication on szTextEnrolledFIR not being blank.
        /// </summary>
        public void AddEdit(int moduloId, string name, string userId, string cardNumber, string szTextEnrolledFIR, int AuthType, int fingerId,
                            string operacao, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            // Creates the UCBioBSP COM object from its class id and takes its FPData.
            // AddEditUserToTerminal uses that object to decode the enrolled FIR text into
            // per-finger samples.
            IFPData fpData = ((UCBioBSPCOMLib.UCBioBSP)(Activator.CreateInstance(System.Runtime.InteropServices.Marshal.GetTypeFromCLSID(new Guid("7BB8A242-8662-40D0-A0E0-D796BF2162E7")))))
                .FPData as UCBioBSPCOMLib.IFPData;

            AddEditUserToTerminal(
                                 moduloId,
                                 new UserInfo.BasicInfo
                                 { name = name, userID = userId }
                                , new UserInfo.Properties
                                {
                                    isAdmin = false,
                                    isAndOperation = false,
                                    isCard = cardNumber != "" ? true : false,
                                    isCardID = false,
                                    isFingerprint = !string.IsNullOrWhiteSpace(szTextEnrolledFIR),
                                    isFPCard = false,
                                    isIdentify = true,
                                    isPassword = false
                                }
                                , new UserInfo.AccessFlag
                                {
                                    isBlacklist = false,
                                    isExceptPassback = false,
                                    isFace1toN = false
                                }
                                , AuthType
                                , new UserInfo.AccessAuthority { startDate = DateTime.Now, endtDate = DateTime.Now.AddYears(50) }
                                , cardNumber
                                , ""
                                , new UserInfo.FingerPrint
                                {
                                    securityLevel = 5
                                }
                                , szTextEnrolledFIR
                                , fpData
                                , dispositivoIdLocal
                                , operacao
                                , ref waitManager
                            );
        }

        /// <summary>
        /// Builds the whole record on the shared serveruserData, then enqueues the pending tuple,
        /// sends the record and arms the timeout. Success is reported later by ucsAPI_EventAddUser,
        /// and silence by the timer. An unknown module id returns before waitManager is used
        /// further and before anything is queued.
        /// </summary>
        public void AddEditUserToTerminal(
        int moduloId,
        UserInfo.BasicInfo basicInfo,
        UserInfo.Properties properties,
        UserInfo.AccessFlag accessFlag,
        int AuthType,
        UserInfo.AccessAuthority accessAuthority,
        string RFID,
        string Password,
        UserInfo.FingerPrint fingerPrint,
        string szTextEnrolledFIR,
        IFPData fpData,
        int dispositivoIdLocal,
        string operacao,
        ref WaitManager waitManager)
        {
            this.waitManager = waitManager;

            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                return;
            }

            try
            {
                byte[] srcBuf = null;
                byte[] bmpBuf = null;
                // Starts a fresh record on the shared object, then sets blacklist off before the
                // fields below are filled.
                serveruserData.InitUserData();
                serveruserData.IsBlacklist = 0;
                long iniPos = 0;

                //Basic

                serveruserData.UserID = System.Convert.ToInt32(basicInfo.userID);

                serveruserData.UniqueID = basicInfo.uniqueID;

                serveruserData.UserName = basicInfo.name;

                //Properties
                serveruserData.IsAdmin = System.Convert.ToInt32(properties.isAdmin);

                serveruserData.IsIdentify = System.Convert.ToInt32(properties.isIdentify);

                //AccessFlags
                serveruserData.IsFace1toN = System.Convert.ToInt32(accessFlag.isFace1toN);

                serveruserData.AuthType = AuthType;

                if (accessAuthority != null)
                {
                    // The access period is written only when the start precedes the end. Otherwise
                    // no date range is set on the record.
                    if (accessAuthority.startDate < accessAuthority.endtDate)
                        serveruserData.SetAccessDate(1, accessAuthority.startDate.Year, accessAuthority.startDate.Month, accessAuthority.startDate.Day,
                                      accessAuthority.endtDate.Year, accessAuthority.endtDate.Month, accessAuthority.endtDate.Day);
                }

                // Each boolean becomes 0 or 1 via Convert.ToInt32, in the order
                // and/fingerprint/FP-card/password/card/card-ID.
                serveruserData.SetAuthType(System.Convert.ToInt32(properties.isAndOperation),
                                     System.Convert.ToInt32(properties.isFingerprint),
                                     System.Convert.ToInt32(properties.isFPCard),
                                     System.Convert.ToInt32(properties.isPassword),
                                     System.Convert.ToInt32(properties.isCard),
                                     System.Convert.ToInt32(properties.isCardID));

                if (properties.isCard)
                {
                    // Card slot 1 receives the RFID text as given; this runs only when card
                    // authentication was enabled in properties.
                    serveruserData.SetCardData(1, RFID);
                }

                if (properties.isPassword)
                {
                    serveruserData.Password = Password;
                }

                if (properties.isFingerprint)
                {
                    // Runs before the samples are added, so the similar-finger check is set off
                    // while this user's fingers are loaded.
                    serveruserData.IsCheckSimilarFinger = 0;

                    // Decodes the FIR text into fpData with template type 400; TotalFingerCount
                    // and the indexer below read the decoded result.
                    fpData.Export(szTextEnrolledFIR, (int)nTemplateType400);

                    // For each decoded finger, fpData[i] gives its finger id, sample 0 (iniPos)
                    // becomes the template buffer and sample 1 the image buffer. For example, a
                    // FIR holding fingers 1 and 6 produces two AddFingerData calls, each with both
                    // samples of that finger.
                    for (int i = 0; i < fpData.TotalFingerCount; i++)
                    {
                        int nFingerId = fpData[i];

                        fpData.get_FPSampleDataLength(nFingerId, (int)iniPos);
                        srcBuf = fpData.get_FPSampleData(nFingerId, (int)iniPos) as byte[];

                        fpData.get_FPSampleDataLength(nFingerId, (int)(iniPos + 1));
                        bmpBuf = fpData.get_FPSampleData(nFingerId, (int)(iniPos + 1)) as byte[];

                        serveruserData.AddFingerData(nFingerId, (int)nTemplateType400, srcBuf, bmpBuf);
                    }
                }

                // Enqueued before the record is sent, so the tuple is already in the queue when
                // the terminal's add confirmation dequeues it.
                filaComandosDispositivosPendentes.Enqueue(new Tuple<int, string, int>(dispositivoIdLocal, operacao, virdiModulo.TerminalId));
                serveruserData.SetDuressFinger(1, 1);
                serveruserData.AddUserToTerminal(1, virdiModulo.TerminalId, 1);
                // Arming restarts the shared countdown, so it now measures time from this write
                // even when older writes are still queued.
                IniciarTimerComandoDispositivo(true);

                // Logged once the record has been sent; confirmation from the terminal comes later
                // in ucsAPI_EventAddUser.
                LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Dispositivo enviado para o módulo");
            }
            catch (Exception ex)
            {
                LogManager.Add(virdiModulo, Enumeration.LogTipo.EXCECAO, "Erro ao adicionar/editar dispositivo: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Same queue-then-send-then-arm order as an add, with "D" as the operation.
        /// ucsAPI_EventDeleteUser confirms it, and there is no try/catch, so COM exceptions reach
        /// the caller.
        /// </summary>
        public void DeleteUser(int moduloId, int UserID, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
            if (virdiModulo == null)
            {
                LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                return;
            }

            this.waitManager = waitManager;
            filaComandosDispositivosPendentes.Enqueue(new Tuple<int, string, int>(dispositivoIdLocal, "D", virdiModulo.TerminalId));

            terminalUserData.DeleteUserFromTerminal(0, virdiModulo.TerminalId, UserID);
            IniciarTimerComandoDispositivo(true);

            // Written right after the request is sent, before the terminal has confirmed the
            // deletion.
            LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Dispositivo excluído com sucesso");
        }

        /// <summary>
        /// Neither queues a tuple nor arms the timer. The result is only logged by
        /// ucsAPI_EventDeleteAllUser from ucsAPI.ErrorCode.
        /// </summary>
        public void DeleteAllUsers(int moduloId)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByModuloId(moduloId);
                if (virdiModulo == null)
                {
                    LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "Módulo com id " + moduloId + " não configurado");
                    return;
                }

                LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Apagando todos os usuários do módulo com id " + moduloId);
                terminalUserData.DeleteAllUserFromTerminal(0, virdiModulo.TerminalId);
            }
            catch (Exception ex)
            {
                LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        ///////////////////////////// VIRDI EVENTS ////////////////////////////

        #region Eventos
        private void ucBioBSP_OnEnrollEvent(int EventID)
        {

        }
        private void ucBioBSP_OnCaptureEvent(int Quality)
        {

        }
        private void ucsAPI_EventVerifyPassword(int TerminalID, int UserID, int AuthMode, int AntipassbackLevel, string Password)
        {

        }
        private void ucsAPI_EventVerifyFinger1toN(int TerminalID, int AuthMode, int InputIDLength, int SecurityLevel, int AntipassbackLevel, object FingerData)
        {

        }
        private void ucsAPI_EventVerifyFinger1to1(int TerminalID, int UserID, int AuthMode, int SecurityLevel, int AntipassbackLevel, object FingerData)
        {

        }
        private void ucsAPI_EventVerifyCard(int TerminalID, int AuthMode, int AntipassbackLevel, string TextRFID)
        {
            int DeviceId = serverAuthentication.DeviceID;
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
        /// <summary>
        /// On .NET Framework this attribute lets the catch below also receive corrupted-state
        /// exceptions, such as access violations raised inside the COM layer, instead of the
        /// process ending.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        private void ucsAPI_EventRealTimeAccessLog(int TerminalID)
        {
            try
            {
                // The log data is read from accessLogData when this event fires. An unknown
                // terminal is only logged, and processing continues with VirdiModulo.Empty.
                VirdiModulo moduloVirdi = GetVirdiModuloByTerminalId(TerminalID);
                if (moduloVirdi == null)
                {
                    moduloVirdi = VirdiModulo.Empty;
                    LogManager.Add(moduloVirdi, Enumeration.LogTipo.ERRO, "Recebimento de evento na módulo com id de terminal " + TerminalID + ", porém não há módulo com estes dados configurado no sistema");
                }

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    // Matches the active database module by IP, comparing the numeric port as a
                    // string. When no row matches, model is null and the next line throws into the
                    // catch.
                    var model = dbContext.Modulo.FirstOrDefault(x => x.ip == moduloVirdi.Ip && x.porta.ToString() == moduloVirdi.Porta && x.ativo);
                    // Device type: a Virdi controller module always gives TAG_PASSIVO; otherwise
                    // present finger image data gives BIOMETRIA, and a non-blank RFID gives
                    // CARTAO. In any other case the value stays BIOMETRIA.
                    Enumeration.TipoDispositivo tipoDispositivo = Enumeration.TipoDispositivo.BIOMETRIA;
                    if (model.modulo_tipo_id == (int)Enumeration.ModuloTipo.VIRDI_CONTROLADORA)
                    {
                        tipoDispositivo = Enumeration.TipoDispositivo.TAG_PASSIVO;
                    }
                    else if (accessLogData.FingerImageData != null)
                    {
                        tipoDispositivo = Enumeration.TipoDispositivo.BIOMETRIA;
                    }
                    else if (!string.IsNullOrWhiteSpace(accessLogData.RFID))
                    {
                        tipoDispositivo = Enumeration.TipoDispositivo.CARTAO;
                    }

                    // Unauthorized passes are recorded only when an RFID was read, and they use
                    // the literal codes 30 and 3. Authorized passes use 1 and the computed device
                    // type.
                    if (accessLogData.IsAuthorized == 0)
                    {
                        LogManager.Add(moduloVirdi, Enumeration.LogTipo.INFORMACAO, "Usuário não identificado: Id " + accessLogData.UserID + ", Serial " + accessLogData.RFID);

                        //para não duplicar registros. O controlador Virdi possui duas entradas de usuário identificado
                        if (!string.IsNullOrWhiteSpace(accessLogData.RFID) && ValidarEvento(new Evento(model.modulo, (byte)tipoDispositivo, accessLogData.RFID, 1, DateTime.Parse(accessLogData.DateTime))))
                        {
                            EventoController.Add(
                                30,
                                null,
                                3,
                                accessLogData.RFID,
                                model.modulo,
                                1,
                                "BIO",
                                accessLogData.ReaderID,
                                DateTime.Parse(accessLogData.DateTime),
                                true,
                                moduloVirdi
                            );
                        }
                        // Returning here skips Util.AtualizarEventos, so the home form is
                        // refreshed only after the authorized branch.
                        return;
                    }
                    else
                    {
                        //para não duplicar registros. O controlador Virdi possui duas entradas de usuário identificado
                        if (ValidarEvento(new Evento(model.modulo, (byte)tipoDispositivo, accessLogData.UserID.ToString(), 1, DateTime.Parse(accessLogData.DateTime))))
                        {
                            LogManager.Add(moduloVirdi, Enumeration.LogTipo.INFORMACAO, "Passagem de pessoa com id " + accessLogData.UserID + " na saída " + accessLogData.ReaderID + " e auth " + accessLogData.AuthType + "");
                            EventoController.Add(
                                1,
                                null,
                                (byte)tipoDispositivo,
                                accessLogData.UserID.ToString(),
                                model.modulo,
                                1,
                                "BIO",
                                accessLogData.ReaderID,
                                DateTime.Parse(accessLogData.DateTime),
                                true,
                                moduloVirdi
                            );
                        }
                    }

                    // Refreshes the events shown on GlobalVariables.formHome once the authorized
                    // event has been handled.
                    Util.AtualizarEventos(GlobalVariables.formHome);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Erro ao receber evento: " + ex.Message + "------" + ex.StackTrace);
            }
        }
        private void ucsAPI_EventPictureLog(int TerminalID)
        {

        }
        private void ucsAPI_EventOpenDoor(int ClientID, int TerminalID)
        {

        }
        /// <summary>
        /// Each list entry triggers a full-data request for its user id, and the finish message is
        /// logged when CurrentIndex reaches TotalNumber. For example, with TotalNumber 3, three
        /// data requests are sent and the third event logs the end of the read.
        /// </summary>
        private void ucsAPI_EventGetUserInfoList(int ClientID, int TerminalID)
        {
            try
            {
                terminalUserData.GetUserDataFromTerminal(0, TerminalID, terminalUserData.UserID);

                if (terminalUserData.CurrentIndex == terminalUserData.TotalNumber)
                {
                    VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                    if (virdiModulo == null)
                    {
                        virdiModulo = VirdiModulo.Empty;
                        LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "EventGetUserInfoList na módulo com id de terminal " + TerminalID + ", porém não há módulo com estes dados configurado no sistema");
                    }

                    LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Finalizada leitura de dispositivos");
                }
            }
            catch (Exception ex)
            {
                // The error is logged against the module when it is known. If that log call itself
                // throws, the inner catch logs it again against VirdiModulo.Empty.
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                try
                {
                    if (virdiModulo != null)
                        LogManager.Add(virdiModulo, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
                catch (Exception)
                {
                    LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
            }
        }
        /// <summary>
        /// Turns the record just received into web-service devices: one per finger and one per
        /// card. A failed upload is logged and the loop moves on to the next device, so one
        /// rejected item does not stop the rest.
        /// </summary>
        private void ucsAPI_EventGetUserData(int ClientID, int TerminalID)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                if (virdiModulo == null)
                {
                    virdiModulo = VirdiModulo.Empty;
                    LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "EventGetUserData no módulo com id de terminal " + TerminalID + ", porém não há módulo com estes dados configurado no sistema");
                }

                WSAcessoV3 wsAcesso = new WSAcessoV3();

                // Each finger becomes a biometric device with serial "userId-fingerId" and its two
                // samples. For example, user 12 with fingers 1 and 6 produces serials "12-1" and
                // "12-6".
                int totalFingerCount = terminalUserData.TotalFingerCount;
                for (int i = 0; i < totalFingerCount; i++)
                {
                    int fingerId = terminalUserData.get_FingerID(i);
                    Dispositivo dispositivo = new Dispositivo();
                    dispositivo.serial = terminalUserData.UserID + "-" + fingerId;
                    dispositivo.device_id = terminalUserData.UserID;
                    dispositivo.identificador = terminalUserData.UserName;
                    DateTime dataInicio;
                    // Access dates the terminal reports in a form DateTime.TryParse cannot read
                    // are stored as null instead of throwing.
                    dispositivo.dt_ini = DateTime.TryParse(terminalUserData.StartAccessDate, out dataInicio) ? dataInicio : (DateTime?)null;
                    DateTime dataFim;
                    dispositivo.dt_fim = DateTime.TryParse(terminalUserData.EndAccessDate, out dataFim) ? dataFim : (DateTime?)null;
                    dispositivo.senha = terminalUserData.Password;
                    dispositivo.card_number = terminalUserData.CardNumber.ToString();
                    dispositivo.id_digital = fingerId;
                    dispositivo.fingerprint1 = terminalUserData.get_FPSampleData(fingerId, 0) as byte[];
                    dispositivo.fingerprint2 = terminalUserData.get_FPSampleData(fingerId, 1) as byte[];
                    dispositivo.tipo = (int)Enumeration.TipoDispositivo.BIOMETRIA;
                    dispositivo.ativo = true;

                    try
                    {
                        wsAcesso.gravarDadosDispositivoIntegrador(new Requisicao { token = GlobalVariables.Token, ip = virdiModulo.Ip }, dispositivo);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(virdiModulo, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }

                // CardNumber is used here as the number of cards, and terminalUserData[i] supplies
                // each card's serial; the same count is also written as card_number on every
                // device.
                for (int i = 0; i < terminalUserData.CardNumber; i++)
                {
                    Dispositivo dispositivo = new Dispositivo();
                    dispositivo.serial = terminalUserData[i];
                    dispositivo.device_id = terminalUserData.UserID;
                    dispositivo.identificador = terminalUserData.UserName;
                    DateTime dataInicio;
                    dispositivo.dt_ini = DateTime.TryParse(terminalUserData.StartAccessDate, out dataInicio) ? dataInicio : (DateTime?)null;
                    DateTime dataFim;
                    dispositivo.dt_fim = DateTime.TryParse(terminalUserData.EndAccessDate, out dataFim) ? dataFim : (DateTime?)null;
                    dispositivo.senha = terminalUserData.Password;
                    dispositivo.card_number = terminalUserData.CardNumber.ToString();
                    dispositivo.tipo = (int)Enumeration.TipoDispositivo.CARTAO;
                    dispositivo.ativo = true;

                    try
                    {
                        wsAcesso.gravarDadosDispositivoIntegrador(new Requisicao { token = GlobalVariables.Token, ip = virdiModulo.Ip }, dispositivo);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(virdiModulo, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
            }
            catch (Exception ex)
            {
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                try
                {
                    if (virdiModulo != null)
                        LogManager.Add(virdiModulo, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
                catch (Exception)
                {
                    LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
            }
        }
        public void SetDataUserToLv(ITerminalUserData terminal, bool isFinger, int nFingerID, bool isCard, int nCard)
        {

        }
        /// <summary>
        /// Logs the count, then answers the first pending command for this module with result
        /// "99-&lt;count&gt;" and status SUCESSO. For example, UserCount 42 sends "99-42". For an
        /// unknown terminal, the match uses VirdiModulo.Empty's ModuloId.
        /// </summary>
        private void ucsAPI_EventGetUserCount(int ClientID, int TerminalID, int AdminCount, int UserCount)
        {
            VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
            if (virdiModulo == null)
            {
                virdiModulo = VirdiModulo.Empty;
                LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "EventGetUserCount na biometria com id de terminal " + TerminalID + ", porém não há biometria com estes dados configurada no sistema");
            }

            LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, UserCount + " dispositivos cadastrados", DateTime.Now);
            string mensagem = "99-" + UserCount;

            if (listComandoModulo.Any(x => x.ica_modulo == virdiModulo.ModuloId))
            {
                Task tarefa = Task.Factory.StartNew(() =>
                {
                    try
                    {
                        // The command is taken and removed inside the background task, so the
                        // web-service call does not block the COM event.
                        ComandoModulo comandoModulo = listComandoModulo.FirstOrDefault(x => x.ica_modulo == virdiModulo.ModuloId);
                        listComandoModulo.Remove(comandoModulo);
                        WSAcessoV3 wsAcesso = new WSAcessoV3();
                        comandoModulo.status = (int)Enumeration.ComandoModuloStatus.SUCESSO;
                        comandoModulo.resultado = mensagem;
                        comandoModulo.dt_fim = DateTime.Now;
                        wsAcesso.atualizaComandoModulo(
                            new Requisicao
                            {
                                token = GlobalVariables.Token,
                                versao = GlobalVariables.VERSAO,
                                data = DateTime.Now.ToString("s"),
                                usuario = GlobalVariables.PessoaLogada?.pessoa
                            }, comandoModulo);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            LogManager.Add(virdiModulo, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                        catch (Exception)
                        {
                            LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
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
        /// Every firmware-version reply, including the keep-alive polls, is recorded as a CONECTADO
        /// status for the module.
        /// </summary>
        private void ucsAPI_EventFirmwareVersion(int ClientID, int TerminalID, string Version)
        {
            LogManager.AddLogModuloStatus(GetVirdiModuloByTerminalId(TerminalID), Enumeration.ModuloStatus.CONECTADO);
        }
        private void ucsAPI_EventFirmwareUpgrading(int ClientID, int TerminalID, int CurrentIndex, int TotalNumber)
        {

        }
        private void ucsAPI_EventFirmwareUpgraded(int ClientID, int TerminalID)
        {

        }
        private void ucsAPI_EventFingerImageData(int TerminalID)
        {
            // FileMode.Create replaces C:\foto.jpg each time, so only the latest finger image is
            // kept.
            FileStream fileStream = new FileStream(@"C:\foto.jpg", FileMode.Create);

            int dataLength = accessLogData.FingerImageLength;

            //Skips the first 27 bytes of the serialized data
            byte[] somarioBytes = ObjectToByteArray(accessLogData.FingerImageData);
            // Writes FingerImageLength bytes starting at offset 27. FileStream.Write throws if
            // offset plus length exceeds the buffer, or if the buffer is null because no image
            // data was present.
            fileStream.Write(somarioBytes, 27, dataLength);

            fileStream.Close();
        }

        /// <summary>
        /// BinaryFormatter writes its own header ahead of the payload, which is why the caller
        /// skips a fixed prefix. A null input returns null.
        /// </summary>
        private byte[] ObjectToByteArray(object obj)
        {
            if (obj == null)
                return null;

            BinaryFormatter bf = new BinaryFormatter();
            using (var ms = new MemoryStream())
            {
                bf.Serialize(ms, obj);
                return ms.ToArray();
            }
        }

        private void ucsAPI_EventDeleteUser(int ClientID, int TerminalID, int UserID)
        {
            // A delete confirmation dequeues the oldest pending write and records it as
            // successful.
            AtualizarDispositivoModulo(true, TerminalID);
        }
        private void ucsAPI_EventDeleteAllUser(int ClientID, int TerminalID)
        {
            // ucsAPI.ErrorCode 0 means the delete-all succeeded; any other code is logged as an
            // error, and no module record is updated.
            if (ucsAPI.ErrorCode == 0)
                LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.INFORMACAO, "Todos os dispositivos foram apagados com sucesso");
            else
                LogManager.Add(VirdiModulo.Empty, Enumeration.LogTipo.ERRO, "Erro ao apagar todos os dispositivos: " + ucsAPI.ErrorCode);
        }
        private void ucsAPI_EventControlPeripheralDevice(int Handle, int TerminalID, int PeripheralDeviceID, int ControlCommand)
        {

        }
        private void ucsAPI_EventAuthTypeWithUserID(int TerminalID, int UserID)
        {
            CallSetAuthTypeAndSendAuthInfoToTerminal();
        }
        private void ucsAPI_EventAuthTypeWithUniqueID(int TerminalID, string UniqueID)
        {
            CallSetAuthTypeAndSendAuthInfoToTerminal();
        }
        private void ucsAPI_EventAntipassback(int TerminalID, int UserID)
        {

        }
        /// <summary>
        /// For an unknown terminal the method returns before releasing waitManager or dequeuing, so
        /// the pending timeout later records that write as failed.
        /// </summary>
        private void ucsAPI_EventAddUser(int ClientID, int TerminalID, int UserID)
        {
            try
            {
                VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID);
                if (virdiModulo == null)
                {
                    virdiModulo = VirdiModulo.Empty;
                    LogManager.Add(virdiModulo, Enumeration.LogTipo.ERRO, "EventAddUser módulo com id de terminal " + TerminalID + ", porém não há módulo com estes dados configurado no sistema");
                    return;
                }

                LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Dispositivo adicionado/editado com sucesso no terminal com id " + TerminalID);

                if (waitManager != null)
                {
                    // Setting then clearing releases the waiting caller once; a later add
                    // confirmation without a new request finds null and skips this step.
                    waitManager.Set();
                    waitManager = null;
                }

                AtualizarDispositivoModulo(true, TerminalID);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Always stops the timer first. Re-arming then restarts the full interval from zero, while
        /// false just leaves it stopped.
        /// </summary>
        private void IniciarTimerComandoDispositivo(bool habilitar)
        {
            timerComandoDispositivo.Enabled = false;
            if (habilitar)
            {
                timerComandoDispositivo.Interval = GlobalVariables.TEMPO_TIMEOUT_COMANDOS;
                timerComandoDispositivo.Enabled = true;
            }
        }

        /// <summary>
        /// Dequeues the oldest pending write and stops the timeout, then resolves the module from
        /// TerminalID, or from the tuple's terminal id when TerminalID is null. It then stores the
        /// outcome for that local device and operation. When the queue is empty, only the timer is
        /// stopped. None of the calls in this class passes marcarErro, so it stays false.
        /// </summary>
        private void AtualizarDispositivoModulo(bool sucesso, int? TerminalID = 0, bool marcarErro = false)
        {
            using (var dbContext = new IntegradorDbContext())
            using (DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(dbContext))
            {
                Tuple<int, string, int> tuplaFila = filaComandosDispositivosPendentes.Count > 0 ? filaComandosDispositivosPendentes.Dequeue() : null;
                IniciarTimerComandoDispositivo(false);
                if (tuplaFila != null)
                {
                    VirdiModulo virdiModulo = GetVirdiModuloByTerminalId(TerminalID.HasValue ? TerminalID.Value : tuplaFila.Item3);
                    if (virdiModulo == null)
                    {
                        LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Modulo null");
                    }
                    // Logs the raw tuple as "deviceId|operation|terminalId" before the repository
                    // update.
                    LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, tuplaFila.Item1 + "|" + tuplaFila.Item2 + "|" + tuplaFila.Item3);
                    LogManager.Add(virdiModulo, Enumeration.LogTipo.INFORMACAO, "Atualizando dispositivo modulo do modulo " + virdiModulo.ModuloId + " dados: " + tuplaFila.Item1 + "|" + tuplaFila.Item2 + "|" + tuplaFila.Item3);
                    dispositivoModuloRepository.AtualizarDispositivoModulo(tuplaFila.Item1, virdiModulo.ModuloId, tuplaFila.Item2, sucesso, null, marcarErro: marcarErro);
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
        #endregion Eventos


        /////////////////////////////////////// FUNCTIONAL METHODS /////////////////////////////////

        private void CallSetAuthTypeAndSendAuthInfoToTerminal()
        {
        }

        /// <summary>
        /// Only passive tags and cards are filtered; all other types return true. An event passes
        /// when no earlier event shares its Saida, Serial and type, or when the earlier one is more
        /// than 180 seconds away in either direction. ModuloId is stored but is not part of the
        /// match.
        /// </summary>
        private bool ValidarEvento(Evento evento)
        {
            //para não duplicar registros. O controlador Virdi possui duas entradas de usuário identificado
            if (evento.TipoDispositivo == (int)Enumeration.TipoDispositivo.TAG_PASSIVO || evento.TipoDispositivo == (int)Enumeration.TipoDispositivo.CARTAO)
            {
                Evento ultimoEvento = listUltimosEventos.FirstOrDefault(x =>
                x.Saida == evento.Saida && x.Serial == evento.Serial && x.TipoDispositivo == evento.TipoDispositivo);

                // The comparisons are strict, so an event exactly 180 seconds from the stored one
                // is still a duplicate. For example, with one accepted at 10:00:00, a repeat at
                // 10:01:00 is dropped and one at 10:03:01 passes.
                bool enviarEvento = ultimoEvento == null
                    || (ultimoEvento.Data.AddSeconds(-180) > evento.Data || ultimoEvento.Data.AddSeconds(180) < evento.Data);

                //tem que deixar na lista para aguardar a segunda chegada do evento
                if (enviarEvento)
                {
                    // Rejected repeats leave the stored event unchanged, so the 180-second window
                    // stays anchored to the last accepted event and not to the latest arrival.
                    if (ultimoEvento != null)
                    {
                        listUltimosEventos.Remove(ultimoEvento);
                    }
                    listUltimosEventos.Add(evento);
                }

                return enviarEvento;
            }
            return true;

        }

        /// <summary>
        /// Releases nothing; the listening server is stopped only by Disconnect.
        /// </summary>
        public void Dispose()
        {
        }

        /// <summary>
        /// Snapshot of one accepted access event, kept in listUltimosEventos for duplicate checks.
        /// TipoDispositivo holds the enum value that callers cast to byte.
        /// </summary>
        private class Evento
        {
            public int ModuloId { get; set; }
            public int TipoDispositivo { get; set; }
            public string Serial { get; set; }
            public int Saida { get; set; }
            public DateTime Data { get; set; }

            public Evento(int moduloId, int tipoDispositivo, string serial, int saida, DateTime data)
            {
                ModuloId = moduloId;
                TipoDispositivo = tipoDispositivo;
                Serial = serial;
                Saida = saida;
                Data = data;
            }
        }
    }
}
