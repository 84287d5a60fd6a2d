/*
 * Connects to one access controller over TCP through the native plcommpro library and keeps that
 * connection usable while other code sends card, timezone and authorization writes and relay
 * commands. The handle h is the state they all share: ConnectDevice opens it, enables the event
 * timer and starts a keep-alive loop that probes the device every 10 seconds, and a failed probe
 * closes the handle and blocks in Reconectar until a new connect succeeds. Every 5 seconds the
 * timer reads one real-time log record, filters it by event type and repeats, finds the active
 * module row by IP and port, stores the event and notifies hub clients. Card writes and deletes
 * report their outcome to the local device-module repository and release the caller's WaitManager.
 */
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using Integrador.Connectivity.SignalR.Hub;
using MiveMex.DB;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using MiveMexLibrary;
using MiveMexLibrary.Model;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Linq;
using Integrador.Controller;
using MiveMex.DB.Model;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Owns one native connection handle for one controller; Dispose closes it if it is still open.
    /// </summary>
    public class IntelbrasControladoraController : IDisposable
    {
        /// <summary>
        /// Supplies Ip, Porta and Tipo, used both to build the connection string and to find the
        /// matching module rows in the database.
        /// </summary>
        private IntelbrasControladora intelbrasControladora;
        /// <summary>
        /// Native connection handle; IntPtr.Zero means not connected, and most methods check it
        /// before any native call and do nothing, or only log, when it is zero.
        /// </summary>
        private IntPtr h = IntPtr.Zero;
        /// <summary>
        /// Stored by CreateCardNumber and released by TratarRespostaGravarEditarApagar, which calls
        /// Set on it and then clears the field so it is signaled at most once.
        /// </summary>
        private WaitManager waitManager;
        /// <summary>
        /// Read by the keep-alive loop and by Reconectar to decide whether to keep looping; set by
        /// connect, disconnect and a failed probe.
        /// </summary>
        private bool conectado;
        /// <summary>
        /// Enabled only while a handle is open; its ticks call GetRTLogs.
        /// </summary>
        private Timer timerEventos = new Timer();
        /// <summary>
        /// Holds the outer Task from StartNew in KeepAlive; nothing in this class waits on it.
        /// </summary>
        private Task taskKeepAlive;
        /// <summary>
        /// Guards Reconectar so the ConnectDevice call inside its loop, which calls Reconectar
        /// again on failure, returns at once instead of nesting another retry loop.
        /// </summary>
        private bool reconectando;
        /// <summary>
        /// Shared by the timer handler and the disconnect inside GetDeviceParam, so the handle is
        /// not closed while an event read is using it.
        /// </summary>
        private readonly object lockEventos = new object();
        /// <summary>
        /// Generation counter for keep-alive loops; each KeepAlive call increments it, and a loop
        /// that sees a different value stops.
        /// </summary>
        private int keepAliveGeracao;
        /// <summary>
        /// Last event that ValidarEvento accepted; rejected repeats do not replace it, so the
        /// 20-second window stays anchored to the accepted event.
        /// </summary>
        private EventoIntelbrasControladora ultimoEvento;                               

        /// <summary>
        /// Only stores the controller and wires the timer; nothing connects and the timer stays
        /// disabled until ConnectDevice succeeds.
        /// </summary>
        public IntelbrasControladoraController(IntelbrasControladora intelbrasControladora)
        {
            this.intelbrasControladora = intelbrasControladora;
            this.timerEventos.Elapsed += new ElapsedEventHandler(timerEventos_OnTimedEvent);
            // Timer.AutoReset defaults to true, so once enabled the handler fires repeatedly every
            // 5 seconds rather than once.
            this.timerEventos.Interval = 5000;  //configuração do tempo de intervalo para o evento executar [milessegundos]

        }

        /// <summary>
        /// System.Timers.Timer raises Elapsed on a pool thread every 5 seconds even while a
        /// previous read is still running; a tick that finds a read in progress is skipped, but
        /// GetRTLogs can still run concurrently with the command methods using the same handle.
        /// </summary>
        private void timerEventos_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
           // TryEnter does not wait: a tick arriving while a read or a disconnect holds the lock
           // returns immediately instead of queueing behind it.
           if (!System.Threading.Monitor.TryEnter(lockEventos))
               return;
           try { GetRTLogs(); }
           finally { System.Threading.Monitor.Exit(lockEventos); }
        }   
        
        /// <summary>
        /// Used by GetDeviceData to put the controller IP into each request sent to the web
        /// service.
        /// </summary>
        public IntelbrasControladora GetControladora()
        {
            return this.intelbrasControladora;
        }




        /// <summary>
        /// Native entry points of plcommpro.dll. The callers treat a negative return as failure and
        /// fetch the device error code with PullLastError, and Connect returns IntPtr.Zero on
        /// failure.
        /// </summary>
        [DllImport("plcommpro.dll")]
        public static extern IntPtr Connect(string Parameters);

        [DllImport("plcommpro.dll")]
        public static extern int PullLastError();

        [DllImport("plcommpro.dll")]
        public static extern void Disconnect(IntPtr h);

        [DllImport("plcommpro.dll")]
        public static extern int SetDeviceData(IntPtr h, string tablename, string data, string options);

        [DllImport("plcommpro.dll")]
        public static extern int DeleteDeviceData(IntPtr h, string tablename, string data, string options);

        /// <summary>
        /// Callers pass ref buffer[0], so the native code writes into the managed array; buffersize
        /// must not exceed the array length. tablename selects the device table, filename the
        /// fields (callers pass "*") and filter a condition such as "Pin=123".
        /// </summary>
        [DllImport("plcommpro.dll")]
        public static extern int GetDeviceData(IntPtr h, ref byte buffer, int buffersize, string tablename, string filename, string filter, string options);

        [DllImport("plcommpro.dll")]
        public static extern int GetDeviceDataCount(IntPtr h, string tablename, string filter, string options);       

        /// <summary>
        /// Reads real-time log records into the buffer; GetRTLogs passes a 256-byte array with len
        /// 256.
        /// </summary>
        [DllImport("plcommpro.dll")]
        public static extern int GetRTLog(IntPtr h, ref byte buffer, int buffersize);

        /// <summary>
        /// operationid and param1 to param4 are explained by the inline comments in ControlDevice
        /// and AcionarRele below.
        /// </summary>
        [DllImport("plcommpro.dll")]
        public static extern int ControlDevice(IntPtr h, int operationid, int param1, int param2, int param3, int param4, string options);

        [DllImport("plcommpro.dll")]
        public static extern int GetDeviceParam(IntPtr h, ref byte buffer, int buffersize, string itemvalues);

        /// <summary>
        /// itemvalues is a "Name=value" string; SetDeviceDate sends "DateTime=&lt;seconds&gt;".
        /// </summary>
        [DllImport("plcommpro.dll")]
        public static extern int SetDeviceParam(IntPtr h, string itemvalues);        

        

        /// <summary>
        /// Conecta a controladora do modulo Intelbras
        /// </summary>
        public void ConnectDevice()
        {
            // Comma-separated key=value options: TCP to the controller's IP and port, a 2000 ms
            // timeout and an empty password.
            string opstr = "protocol=TCP,ipaddress=" + intelbrasControladora.Ip + ",port=" + intelbrasControladora.Porta + ",timeout=2000,passwd=";                   //IP address of the attendance machine

            // When a handle is already open the call does nothing, so repeated calls never open a
            // second connection or start a second keep-alive loop.
            if (IntPtr.Zero == h)
            {
                h = Connect(opstr);

                if (h != IntPtr.Zero)
                {
                    conectado = true;
                    // Event polling starts only after a successful connect.
                    this.timerEventos.Enabled = true;
                    // KeepAlive is started on every successful connect; a loop left over from an
                    // earlier connection stops at its next check.
                    KeepAlive();

                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Conectado à controladora");
                    // Each successful connect writes a CONECTADO status row for the module.
                    ModuloController.AddLogModuloStatus(intelbrasControladora, ModuloStatus.CONECTADO);

                }
                else
                {
                    conectado = false;
                    h = IntPtr.Zero;
                    this.timerEventos.Enabled = false;

                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível conectar: Erro com código " + PullLastError().ToString());
                    ModuloController.AddLogModuloStatus(intelbrasControladora, ModuloStatus.ERRO_CONEXAO, null, "Não foi possível conectar: Erro com código " + PullLastError().ToString());
                    // Blocks the calling thread: Reconectar sleeps 10 seconds and calls
                    // ConnectDevice again until one succeeds. When this failure happens inside
                    // Reconectar's own loop, the nested call returns at once because reconectando
                    // is already true.
                    Reconectar();
                }
            }
        }

        /// <summary>
        /// Does nothing when no handle is open; otherwise closes it and records the module status
        /// as ERRO_CONEXAO.
        /// </summary>
        public void DisconnectDevice()
        {

            if (IntPtr.Zero != h)
            {
                // conectado and the timer are cleared here, so the keep-alive loop and the event
                // timer stop until the next connect.
                Disconnect(h);
                h = IntPtr.Zero;
                conectado = false;
                // Disabling the timer stops further ticks, but a tick already running may still be
                // inside GetRTLogs.
                this.timerEventos.Enabled = false;

                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Desconectado da controladora");
                ModuloController.AddLogModuloStatus(intelbrasControladora, ModuloStatus.ERRO_CONEXAO);
            }
        }

        /// <summary>
        /// Sends operation 1 with door 0, duration 0 and output 9 on the open handle. A negative
        /// return is not logged; only success is.
        /// </summary>
        private void ControlDevice()
        {

            int ret = 0;
            int operationid = 1;    //1.远程开门3-远程关门4-远程正常开门状态5-恢复正常关门状态(/Remote Opening 3=Remote Closing 4=Normal Open 5=Cancel Normal Open)
            int param1 = 0;         //门号(Door Number)
            int param2 = 0;         //远程开门持续时间(门锁货丝将继电器断开的时间,单位是秒)(Duration of Remote Opening (How long the LOCK relay will be switched off). The unit is second)
            int param3 = 9;         //扩展继电器输出号()(The number of extending relay output)
            int param4 = 0;          //扩展继电器输出断开时间(The duration of extending relay output last)
            if (IntPtr.Zero != h)
            {
                ret = ControlDevice(h, operationid, param1, param2, param3, param4, "");
            }
            else
            {
                // This path logs PullLastError although no native call was made in this method, so
                // the code reflects whatever the library last recorded.
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Falha de conexão: " + PullLastError().ToString());
                return;
            }
            if (ret >= 0)
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Sucesso ControlDevice");
            }

        }

        /// <summary>
        /// Sends operation 1 for the door numPort with a 1-second duration and output 10, then logs
        /// the result. Both success and a negative return are logged at INFO level.
        /// </summary>
        public void AcionarRele(int numPort)
        {

            int ret = 0;
            int operationid = 1;            //1.远程开门3-远程关门4-远程正常开门状态5-恢复正常关门状态(/Remote Opening 3=Remote Closing 4=Normal Open 5=Cancel Normal Open)
            int param1 = numPort;           //门号(Door Number)
            int param2 = 1;                 //远程开门持续时间(门锁货丝将继电器断开的时间,单位是秒)(Duration of Remote Opening (How long the LOCK relay will be switched off). The unit is second)
            int param3 = 10;                //扩展继电器输出号()(The number of extending relay output)
            int param4 = 0;                 //扩展继电器输出断开时间(The duration of extending relay output last)
            // With no handle the relay is not driven and only a log line is written; no reconnect
            // is attempted here.
            if (IntPtr.Zero != h)
            {
                ret = ControlDevice(h, operationid, param1, param2, param3, param4, "");
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Não foi possivel acionar o relé. Falha de conexão: " + PullLastError().ToString());
                return;
            }
            if (ret >= 0)
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Sucesso ao acionar rele");
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Não foi possivel acionar o relé. erro: " + ret.ToString());
            }

        }

        /// <summary>
        /// Health probe run by the keep-alive loop every 10 seconds. A successful parameter read
        /// records CONECTADO; a failed one logs the error, records ERRO_CONEXAO, closes the handle
        /// and blocks in Reconectar.
        /// </summary>
        private void GetDeviceParam()
        {

            int ret = 0;
            

            if (IntPtr.Zero != h)
            {
                
                {
                    // 10 MiB (10,485,760 bytes), allocated anew on every probe.
                    int BufferLength = 10 * 1024 * 1024;
                    byte[] buffer = new byte[BufferLength];
                    string itemvalues = "DeviceID,Door1SensorType,Door1Drivertime,Door1Intertime";
                    ret = GetDeviceParam(h, ref buffer[0], BufferLength, itemvalues);
                    if (ret >= 0)
                    {
                        // Encoding.Default decodes the whole array, trailing zero bytes included.
                        string result = System.Text.Encoding.Default.GetString(buffer);
                        ModuloController.AddLogModuloStatus(intelbrasControladora, ModuloStatus.CONECTADO);
                    }
                    else
                    {
                        LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Desconectado da controladora: Erro com código " + PullLastError().ToString());
                        ModuloController.AddLogModuloStatus(intelbrasControladora, ModuloStatus.ERRO_CONEXAO, null, "Desconectado da controladora: Erro com código " + PullLastError().ToString());

                        // Cleared before Reconectar so that the loop this call runs in exits on
                        // its next check. Reconectar's successful ConnectDevice starts a new
                        // keep-alive generation; for example, generation 1 fails, the reconnect
                        // starts generation 2, and the old loop then sees 1 != 2 and ends after
                        // its current delay.
                        conectado = false;

                        // The handle is released with Disconnect, after any event read that is
                        // still using it, then Reconectar runs on the keep-alive task thread, so
                        // that loop stays blocked until reconnection succeeds.
                        lock (lockEventos)
                        {
                            Disconnect(h);
                            h = IntPtr.Zero;
                        }
                        // Runs on the keep-alive thread; while it loops, no probes run and
                        // conectado stays false.
                        Reconectar();
                    }
                }
            }
        }

        /// <summary>
        /// Does nothing without a handle; a failed write is only logged.
        /// </summary>
        public void SetDeviceDate(DateTime dateTime)
        {
            if (IntPtr.Zero != h)             
            {
                // minutes holds a day count in which every year is 12*31 days and every month 31
                // days, counted from 2000-01-01. For 2024-03-05 10:20:30: 24*372 + 2*31 + 4 =
                // 8994, then 8994*86400 + 36000 + 1200 + 30 = 777,118,830.
                int minutes = (dateTime.Year - 2000) * 12 * 31 + (dateTime.Month - 1) * 31 + (dateTime.Day - 1);
                // The product stays within int range for years up to 2065; past that, seconds
                // exceeds int.MaxValue (2,147,483,647).
                int seconds = minutes * 24 * 3600 + dateTime.Hour * 60 * 60 + dateTime.Minute * 60 + dateTime.Second;
                
                var test = SetDeviceParam(h, "DateTime=" + seconds.ToString());

                if (test < 0)
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Ocorreu um problema ao atualizar data/hora:  Erro com código " + PullLastError().ToString());
            }
        }

        /// <summary>
        /// Writes a user row with Pin and CardNo, rewrites timezone 2, then writes the
        /// authorization row that links that Pin to timezone 2 and the chosen outputs. The order
        /// matters because the authorization refers to both. With no handle the method returns
        /// without calling TratarRespostaGravarEditarApagar, so the stored waitManager is not set.
        /// </summary>
        public void CreateCardNumber(string idwEnrollNumber, string sCardnumber, int[] saidas, int dispositivoIdLocal, string comando, ref WaitManager waitManager, int moduloID)
        {

            this.waitManager = waitManager;
            string tablename = "user";
            // Tab-separated Field=value pairs; the validity period written for every card is the
            // fixed range from 20210101 to 20500101.
            string data = "Pin=" + idwEnrollNumber +
                          "\tCardNo=" + sCardnumber +
                          "\tStartTime=20210101" +
                          "\tEndTime=20500101";
            string options = "";
            

            if (IntPtr.Zero != h)
            {
                if(SetDeviceData(h, tablename, data, options) >= 0) // Criar um cartão
                {
                    bool autorizacaoSucesso = false;
                    // Its result is not checked, so a failed timezone write still lets
                    // authorization proceed.
                    SetTimeZone(); // Criar o intervalo
                    // GetAuthorizeDoorId may return null, and then no request is sent and the
                    // authorization counts as failed. The flag is set when
                    // authorization fails and then negated, so sucesso is true only when
                    // SetUserauthorize returned true.
                    var saida = GetAuthorizeDoorId(saidas);
                    if (saida == null || !SetUserauthorize(idwEnrollNumber, (int)saida, moduloID)) // Autorizar consumidor nas saidas
                        autorizacaoSucesso = true;
                    TratarRespostaGravarEditarApagar(!autorizacaoSucesso, comando, dispositivoIdLocal);
                }
                else
                {
                    // A failed user-row write is reported as a failure for the command, and
                    // timezone and authorization are not attempted.
                    TratarRespostaGravarEditarApagar(false, comando, dispositivoIdLocal);
                }                    
            }            
        }

        //Como mostrado abaixo, funciona tanto com 1 saída como duas
        private ControladoraIntelbrasSaida? GetAuthorizeDoorId(int[] saidas)
        {
            // An empty array or one with more than four entries falls through to the final null; a
            // null array throws on Length.
            switch (saidas.Length)
            {
                case 1:
                    // A single value outside 1 to 4 breaks out of the switch and returns null.
                    switch (saidas[0])
                    {
                        case 1:
                            return ControladoraIntelbrasSaida.SAIDA_1;
                        case 2:
                            return ControladoraIntelbrasSaida.SAIDA_2;
                        case 3:
                            return ControladoraIntelbrasSaida.SAIDA_3;
                        case 4:
                            return ControladoraIntelbrasSaida.SAIDA_4;
                    }
                    break;
                case 2:
                    // Each pair sum identifies one pair except 5: {1,3} sums to 4 and gives
                    // SAIDA_1_3, {2,4} sums to 6 and gives SAIDA_2_4, and sum 5 can be {2,3} or
                    // {1,4}, so Contains decides between them.
                    switch (saidas.Sum())
                    {
                        case 3:
                            return ControladoraIntelbrasSaida.SAIDA_1_2;
                        case 4:
                            return ControladoraIntelbrasSaida.SAIDA_1_3;
                        case 5:
                            if (saidas.Contains(2) && saidas.Contains(3))
                                return ControladoraIntelbrasSaida.SAIDA_2_3;
                            else if (saidas.Contains(1) && saidas.Contains(4))
                                return ControladoraIntelbrasSaida.SAIDA_1_4;
                            else
                                return null;
                        case 6:
                            return ControladoraIntelbrasSaida.SAIDA_2_4;
                        case 7:
                            return ControladoraIntelbrasSaida.SAIDA_3_4;
                    }
                    break;
                case 3:
                    // Each sum of three distinct values from 1 to 4 is unique: 6 = {1,2,3}, 7 =
                    // {1,2,4}, 8 = {1,3,4} and 9 = {2,3,4}.
                    switch (saidas.Sum())
                    {
                        case 6:
                            return ControladoraIntelbrasSaida.SAIDA_1_2_3;
                        case 7:
                            return ControladoraIntelbrasSaida.SAIDA_1_2_4;
                        case 8:
                            return ControladoraIntelbrasSaida.SAIDA_1_3_4;
                        case 9:
                            return ControladoraIntelbrasSaida.SAIDA_2_3_4;
                    }
                    break;
                case 4:
                    // Any array of length 4 maps to all four outputs without its contents being
                    // checked.
                    return ControladoraIntelbrasSaida.SAIDA_1_2_3_4;
            }
            return null;
        }

        /// <summary>
        /// Writes the row for TimezoneId 2, which SetUserauthorize refers to. CreateCardNumber
        /// calls this on every card write, so the same row is rewritten each time. Returns false
        /// without a handle or on a negative return.
        /// </summary>
        private bool SetTimeZone()
        {
            int ret;
            string tablename = "timezone";
            // Time 2359 in slot 1 of each weekday, with slots 2 and 3 zero, stands for access all
            // day; holiday slots are all zero.
            string data = "TimezoneId=2" + 
                          "\tSunTime1=2359" +
                          "\tSunTime2=0" +
                          "\tSunTime3=0" +
                          "\tMonTime1=2359" +
                          "\tMonTime2=0" +
                          "\tMonTime3=0" +
                          "\tTueTime1=2359" +
                          "\tTueTime2=0" +
                          "\tTueTime3=0" +
                          "\tWedTime1=2359" +
                          "\tWedTime2=0" +
                          "\tWedTime3=0" +
                          "\tThuTime1=2359" +
                          "\tThuTime2=0" +
                          "\tThuTime3=0" +
                          "\tFriTime1=2359" +
                          "\tFriTime2=0" +
                          "\tFriTime3=0" +
                          "\tSatTime1=2359" +
                          "\tSatTime2=0" +
                          "\tSatTime3=0" +
                          "\tHol1Time1=0" +
                          "\tHol1Time2=0" +
                          "\tHol1Time3=0" +
                          "\tHol2Time1=0" +
                          "\tHol2Time2=0" +
                          "\tHol2Time3=0" +
                          "\tHol3Time1=0" +
                          "\tHol3Time2=0" +
                          "\tHol3Time3=0";
            string options = "";
            

            if (IntPtr.Zero != h)
            {
                ret = SetDeviceData(h, tablename, data, options);
                if (ret >= 0)
                {
                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Timezone criada com sucesso");
                    return true;
                }
                else
                {
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível criar timezone: " + ret.ToString());
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Writes one userauthorize row: the Pin, timezone 2 and AuthorizeDoorId set to the integer
        /// value of the output enum that CreateCardNumber computed. Returns false without a handle
        /// or when the write fails.
        /// </summary>
        private bool SetUserauthorize(string pin, int saida, int moduloId)
        {
            string tablename = "userauthorize";
            string data = "";
            
            {
                data = "Pin=" + pin +
                       "\tAuthorizeTimezoneId=2" +  // mesmo que tenha só um definimos o intervalo de horário como 2, ou 15 (como comentado no manual da controladora).
                       "\tAuthorizeDoorId="+ saida; 
            }
            string options = "";
            if (IntPtr.Zero != h)
            {
                if (SetDeviceData(h, tablename, data, options) >= 0)
                {
                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Dispositivo autorizado com sucesso");
                    return true;
                }
                else
                {
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível autorizar dispositivo");
                    return false;
                }
            }
            return false;
        }

      

        /// <summary>
        /// Filters event repeats. An event is rejected when its card is null, blank or shorter than
        /// 4 characters, or when card, event type and door match the last accepted event and its
        /// date is within 20 seconds either way. For example, with one accepted at 10:00:00, a
        /// repeat at 10:00:15 is rejected and one at 10:00:25 is accepted and becomes the new
        /// reference.
        /// </summary>
        private bool ValidarEvento(EventoIntelbrasControladora evento)
        {

            if (string.IsNullOrWhiteSpace(evento.card) || evento.card.Length < 4)
            {
                return false;
            }

            bool retorno;         

            if (ultimoEvento != null)
            {
                if (ultimoEvento.card == evento.card && ultimoEvento.eventType == evento.eventType && ultimoEvento.doorNumber == evento.doorNumber)
                {
                    // DateTime.Parse uses the current culture and throws on an unparsable date;
                    // GetRTLogs catches that and logs it, and the event is not stored.
                    retorno = DateTime.Parse(ultimoEvento.date).AddSeconds(-20) <= DateTime.Parse(evento.date) && DateTime.Parse(ultimoEvento.date).AddSeconds(20) >= DateTime.Parse(evento.date) ? false : true;
                }
                else
                {
                    retorno = true;
                }
            }
            else
            {
                retorno = true;
            }            
            if (retorno)
                ultimoEvento = evento;

            return retorno;
        }

        /// <summary>
        /// Reads the user row for one Pin into a 1 MiB buffer and only logs the decoded text;
        /// nothing is returned.
        /// </summary>
        public void GetDeviceUser(string IDUser)
        {
            int ret = 0;
            int BufferLength = 1024 * 1024;
            byte[] buffer = new byte[BufferLength];
            string tablename = "user";
            string filename = "*";
            string filter = "Pin=" + IDUser;
            string options = "";

            if (IntPtr.Zero != h)
            {
                ret = GetDeviceData(h, ref buffer[0], BufferLength, tablename, filename, filter, options);
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Falha de conexão");
                return;
            }

            if (ret >= 0)
            {
                string result = System.Text.Encoding.Default.GetString(buffer);
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Leitura de Usuário: " + result);
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Erro ao ler dados doa controladora: Erro com código " + ret.ToString());
            }
        }

        /// <summary>
        /// Reads the timezone row with the given id and, like GetDeviceUser, only logs it.
        /// </summary>
        public void GetTimeZone(string timezoneId)
        {
            int ret = 0;
            int BufferLength = 1024 * 1024;
            byte[] buffer = new byte[BufferLength];
            string tablename = "timezone";
            string filename = "*";
            string filter = "TimezoneId=" + timezoneId;
            string options = "";

            if (IntPtr.Zero != h)
            {
                ret = GetDeviceData(h, ref buffer[0], BufferLength, tablename, filename, filter, options);
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Falha de conexão");
                return;
            }

            if (ret >= 0)
            {
                string result = System.Text.Encoding.Default.GetString(buffer);
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Leitura de Timezone: " + result);

            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Erro ao ler dados doa controladora: Erro com código " + ret.ToString());

            }
        }

        /// <summary>
        /// Deletes the user row by Pin and reports the result through
        /// TratarRespostaGravarEditarApagar, which signals any stored waitManager and updates the
        /// repository. Without a handle nothing is reported.
        /// </summary>
        public void DeleteCardNumber(string IDUser, int dispositivoIdLocal, string comando)
        {
            int ret = 0;
            string tablename = "user";
            string data = "Pin=" + IDUser;
            string options = "";

            if (IntPtr.Zero != h)
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Iniciando exclusão de cartão com IDUser " + IDUser + ", dispositivoIdLocal " + dispositivoIdLocal + ", comando " + comando);
                ret = DeleteDeviceData(h, tablename, data, options);
                TratarRespostaGravarEditarApagar(ret >= 0, comando, dispositivoIdLocal);
            }
        }

        /// <summary>
        /// Deletes by Pin and only logs the result; no repository update or waiter signal is
        /// involved.
        /// </summary>
        public void DeleteCardNumber(string IDUser)
        {
            string tablename = "user";
            string data = "Pin=" + IDUser;
            string options = "";

            if (IntPtr.Zero != h)
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Iniciando exclusão de cartão com IDUser " + IDUser);
                if (DeleteDeviceData(h, tablename, data, options) >= 0)
                {
                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Suceso ao excluir cartao!");
                    return;
                }
                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Erro ao excluir cartao!");

            }
        }

        /// <summary>
        /// Public overload that shares the native import's name; C# picks the managed one for a
        /// (string, bool) argument list. Reads a whole table into 1 MiB and, for the user table,
        /// posts each returned row to the web service; timezone, userauthorize and firstcard rows
        /// are only logged. Any exception is caught and logged as FATAL_ERROR.
        /// </summary>
        public void GetDeviceData(string tableName, bool tmp = false)
        {
            try
            {
                int ret = 0;

                int BufferLength = 1024 * 1024;
                byte[] buffer = new byte[BufferLength];

                string filename = "*";
                string filter = "";
                string options = "";
                int contador = 0;

                if (IntPtr.Zero != h)
                {
                    ret = GetDeviceData(h, ref buffer[0], BufferLength, tableName, filename, filter, options);
                }
                else
                {
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível conectar");
                    return;
                }

                if (ret >= 0)
                {
                    // Removing \r and turning \n into | lets one Split break the text into lines;
                    // a return like "L0\r\nL1\r\nL2\r\n" becomes ["L0","L1","L2", trailing text].
                    var clearString = System.Text.Encoding.Default.GetString(buffer).Replace("\r", string.Empty).Replace("\n", "|");
                    var columns = clearString.Split('|');   
                    
                    if (tableName == "user")
                    {
                        // One Request is built for the whole table and reused for every row
                        // posted.
                        Request request = new Request{
                            token = GlobalVariables.Token,
                            data = DateTime.Now.ToString("s"),
                            versao = GlobalVariables.VERSAO,
                            usuario = GlobalVariables.PessoaLogada?.pessoa,
                            ip = this.GetControladora().Ip
                        };                        

                        int i = 0;
                        foreach (var column in columns)
                        {
                            if (i > 0 && i < ret + 1)
                            {
                                DispositivoLeitura leitura = new DispositivoLeitura {
                                    token = SincronizacaoDados.getToken(),
                                    ip = request.ip,
                                    dados = column
                                };
                                if(tmp)
                                    leitura.tmp = true;
                                else
                                    leitura.tmp = false;

                                // One web call per row, made synchronously inside the loop.
                                SincronizacaoDados.postDispositivoLeitura(SincronizacaoDados.getToken(), request, leitura);
                                contador++;
                            }
                            i++;
                        }
                    }
                    else if (tableName == "timezone")
                    {
                        LogManager.Add(intelbrasControladora, LogTipo.INFO, "Lendo timezones");
                        int i = 0;
                        foreach (var column in columns)
                        {
                            if (i > 0 && i < ret + 1)
                            {
                                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Timezone: " + column);
                            }
                            i++;
                        }
                    }
                    else if (tableName == "userauthorize")
                    {
                        LogManager.Add(intelbrasControladora, LogTipo.INFO, "Lendo autorizações");
                        int i = 0;
                        foreach (var column in columns)
                        {
                            if (i > 0 && i < ret + 1)
                            {
                                LogManager.Add(intelbrasControladora, LogTipo.INFO, "User Authorize: " + column);
                            }
                            i++;
                        }
                    }
                    else if (tableName == "firstcard")
                    {
                        LogManager.Add(intelbrasControladora, LogTipo.INFO, "Lendo firstcard");
                        int i = 0;
                        foreach (var column in columns)
                        {
                            if (i > 0 && i < ret + 1)
                            {
                                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Firstcard: " + column);
                            }
                            i++;
                        }
                    }
                    // Only the user branch increments contador, so this line is written only after
                    // user rows were posted.
                    if(contador != 0)
                        LogManager.Add(intelbrasControladora, LogTipo.INFO, "Numero de usuários enviados para web: " + contador);
                }
                else
                {
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Falha ao ler dados do dispositivo: " + ret.ToString());
                }
            }
            catch(Exception ex)
            {
                LogManager.Add(intelbrasControladora, LogTipo.FATAL_ERROR, "Erro ao ler dispositivos: "+ ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the device how many rows the table holds and logs it. When a ComandoModulo is
        /// given, a background task marks it with status 2, the count as its result and an end
        /// time, and posts it with the first Condominio's configuration; failures in that task are
        /// only logged.
        /// </summary>
        public void GetDeviceDataCount(string tableName, ComandoModulo comandoModulo = null)
        {
            int ret = 0;
            string filter = "";
            string options = "";

            if (IntPtr.Zero != h)
            {
                ret = GetDeviceDataCount(h, tableName, filter, options);
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível conectar");
                return;
            }

            if (ret >= 0)
            {
                LogManager.Add(intelbrasControladora, LogTipo.INFO, ret + " dispositivos cadastrados");
                if (comandoModulo != null) {
                    // The task is not awaited, so this method returns before the command is
                    // posted.
                    Task.Factory.StartNew(() =>
                    {
                        try { 
                            comandoModulo.status = 2;
                            comandoModulo.resultado = ret.ToString();
                            comandoModulo.dt_fim = DateTime.Now;
                            string token = SincronizacaoDados.getToken();
                            Request request = new Request { 
                                token = GlobalVariables.Token, 
                                versao = GlobalVariables.VERSAO, 
                                data = DateTime.Now.ToString("s"),
                                usuario = GlobalVariables.PessoaLogada?.pessoa
                            };
                            using (var db = new IntegradorDbContext())
                            {
                                List<ConfigCondominio> config = new List<ConfigCondominio>();
                                // With no Condominio row, c is null and the next line throws; the
                                // catch below logs it and the command is not posted.
                                var c = db.Condominio.FirstOrDefault();
                                config.Add(new ConfigCondominio { condominio = c.condominio, controle_vagas = c.controle_vagas_ativo, principal = true });
                                request.configuracao = config;
                            }

                            SincronizacaoDados.postComandoModulo(token, request, comandoModulo);
                            comandoModulo = null;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(intelbrasControladora, LogTipo.FATAL_ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                    });                        
                }
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Falha ao ler número de dispositivos: " + ret);
            }
        }

        /// <summary>
        /// Reads one log record per call into 256 bytes and acts on it by event type. Codes in the
        /// first list pass ValidarEvento and are stored with value 3 and the card; code 202 is
        /// stored with value 0 and no card; 23, 27 and 29 are stored with value 3 and the card
        /// without the repeat filter. Other codes are only logged.
        /// </summary>
        public void GetRTLogs()
        {
                try
                {
                    int len = 256;
                    string returndatastr = "";
                    byte[] returndata = new byte[256];

                        if (IntPtr.Zero != h)
                        {
                            if (GetRTLog(h, ref returndata[0], len) >= 0)
                            {
                                // The whole 256-byte array is decoded, including zero bytes after
                                // the record text.
                                returndatastr = System.Text.Encoding.Default.GetString(returndata);
                                string[] valuepairs = returndatastr.Split(',');

                                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Evento: " + returndatastr);

                                // Parsing is done by IntegradorLib; eventType, card, doorNumber
                                // and date are read from the returned object.
                                EventoIntelbrasControladora evento = IntegradorLib.InterpretarEventoIntelbrasControladora(returndatastr);

                                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Evento chegou com tipo: " + evento.eventType + ", e com serial: " + evento.card);


                                //casos: 0 Normal Punch Open / 1 Punch during Normal Open Time Zone/  / 2 First Card Normal Open(Punch Card)/3 MultiCard Open(Punching Card)/4 Emergency Password Open/5 Open during Normal Open TimeZone/6 Linkage Event Triggered/
                                //14 Press Fingerprint Open/15 MultiCard Open(Press Fingerprint)/17 Card plus Fingerprint Open/32 Multi-Card Authentication(Press Fingerprint)
                                if (new int[] { 0, 1, 2, 3, 4, 5, 14, 15, 17, 18, 19, 26, 32, 203}.Contains(int.Parse(evento.eventType)))
                                {
                                    if (ValidarEvento(evento))
                                    {
                                        MiveMex.DB.Model.Modulo dispositivo = null;

                                        using (var db = new IntegradorDbContext())
                                        {
                                            // Finds the active module by IP and by port compared
                                            // as text. If none matches, dispositivo stays null,
                                            // reading dispositivo.modulo below throws, and the
                                            // catch logs it without storing the event.
                                            dispositivo = db.Modulo.FirstOrDefault(x => x.ip == this.intelbrasControladora.Ip && x.porta.ToString() == this.intelbrasControladora.Porta && x.ativo == true);
                                        }

                                        
                                        LogManager.Add(intelbrasControladora, LogTipo.INFO, "Salvando evento de cartão com número " + evento.card + " na porta " + evento.doorNumber + " e status " + evento.entryStatus);
                                        // The time stored is DateTime.Now, while ValidarEvento
                                        // compares the date carried by the device record.
                                        EventoController.Add(null, int.Parse(evento.eventType), 3, evento.card, dispositivo.modulo, 1, "CTW", int.Parse(evento.doorNumber), DateTime.Now, true, intelbrasControladora);
                                        // Tells connected hub clients to refresh their event view
                                        // after each stored event.
                                        IntegradorHub.AtualizarEventos();

                                    }
                                }
                                //Botoeira
                                else if (int.Parse(evento.eventType) == 202)
                                {
                                    MiveMex.DB.Model.Modulo dispositivo = null;

                                    using (var db = new IntegradorDbContext())

                                    {
                                        dispositivo = db.Modulo.FirstOrDefault(x => x.ip == this.intelbrasControladora.Ip && x.porta.ToString() == this.intelbrasControladora.Porta && x.ativo == true);
                                    }

                                    

                                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Salvando evento de botoeira na porta " + evento.doorNumber);
                                    EventoController.Add(null, int.Parse(evento.eventType), 0, "", dispositivo.modulo, 1, "CTW", int.Parse(evento.doorNumber), DateTime.Now, true, intelbrasControladora);
                                    IntegradorHub.AtualizarEventos();

                                }
                                //baixo: 23 Door Inactive Time Zone (Punch Card)/ 27 Unregistered Card/29 Card Expired/
                                else if (new int[] { 23, 27, 29}.Contains(int.Parse(evento.eventType)))
                                {
                                    MiveMex.DB.Model.Modulo dispositivo = null;

                                    using (var db = new IntegradorDbContext())

                                    {
                                        dispositivo = db.Modulo.FirstOrDefault(x => x.ip == this.intelbrasControladora.Ip && x.porta.ToString() == this.intelbrasControladora.Porta && x.ativo == true);
                                    }
                                    
                                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Salvando evento de cartão com número " + evento.card + " na porta " + evento.doorNumber + " e status " + evento.entryStatus);
                                    EventoController.Add(null, int.Parse(evento.eventType), 3, evento.card, dispositivo.modulo, 1, "CTW", int.Parse(evento.doorNumber), DateTime.Now, true, intelbrasControladora);
                                    IntegradorHub.AtualizarEventos();

                                }
                            }
                            else
                            {
                                LogManager.Add(intelbrasControladora, LogTipo.INFO, "Leitura não retornou eventos");
                            }
                        }
                }
                catch (Exception ex)
                {
                    LogManager.Add(intelbrasControladora, LogTipo.FATAL_ERROR, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }
        }

        /// <summary>
        /// Maps a verification code string to a readable label; any other code yields a "não
        /// encontrada" message containing the input.
        /// </summary>
        string GetVerificationMode(string sVerification)
        {
            switch (sVerification)
            {
                case "1":
                    return "1:Fingerprint";
                case "4":
                    return "4:Card";
                case "6":
                    return "6:Card or fingerprint";
                case "10":
                    return "10:Card and fingerprint";
                case "11":
                    return "11: Card and password";
                default:
                    return "sVerification: " + sVerification + " não encontrada";
            }
        }
        /// <summary>
        /// Maps an event code string to a readable label; unknown codes return a "não encontrado"
        /// message with the input. GetRTLogs does not call it and logs the raw code instead.
        /// </summary>
        string GetEventTypeCode(string sEvent)
        {
            switch (sEvent)
            {
                case "0":
                    return "0:Normal Punch Open";
                case "1":
                    return "1:Punch during Normal Open Time Zone";
                case "2":
                    return "2:First Card Normal Open(Punch Card)";
                case "3":
                    return "3:MultiCard Open(Punching Card)";
                case "4":
                    return "4:Emergency Password Open";
                case "5":
                    return "5:Open during Normal Open TimeZone";
                case "6":
                    return "6:Linkage Event Triggered";
                case "7":
                    return "7:Cancel Alarm";
                case "8":
                    return "8:Remote Opening";
                case "9":
                    return "9:Remote Closing";
                case "10":
                    return "10:Disable Intraday Normal Open TimeZone";
                case "11":
                    return "11:Enable Intraday Normal Open TimeZone";
                case "12":
                    return "12:Open Auxiliary Output";
                case "13":
                    return "13:Close Auxiliary Output";
                case "14":
                    return "14:Press Fingerprint Open";
                case "15":
                    return "15:MultiCard Open(Press Fingerprint)";
                case "16":
                    return "16:Press Fingerprint during Normal Open Time Zone";
                case "17":
                    return "17:Card plus Fingerprint Open";
                case "18":
                    return "18:First Card Normal Open (Press Fingerprint)";
                case "19":
                    return "19:First Card Normal Open (Card plus Fingerprint)";
                case "20":
                    return "20:Too Short Punch Interval";
                case "21":
                    return "21:Door Inactive Time Zone (Punch Card)";
                case "22":
                    return "22:Illegal Time Zone";
                case "23":
                    return "23:Access Denied";
                case "24":
                    return "24:Anti-Passback";
                case "25":
                    return "25:Interlock";
                case "26":
                    return "26:Multi-Card Authentication(Punching Card)";
                case "27":
                    return "27:Unregistered Card";
                case "28":
                    return "28:Opening Timeout:";
                case "29":
                    return "29:Card Expired";
                case "30":
                    return "30:Password Error";
                case "31":
                    return "31:Too Short Fingerprint Pressing Interval";
                case "32":
                    return "32:Multi-Card Authen tication(Press Fingerprint)";
                case "33":
                    return "33:Fingerprint Expired";
                case "34":
                    return "34:Unregistered Fingerprint";
                case "35":
                    return "35:Door Inactive Time Zone (Press Fingerprint)";
                case "36":
                    return "36:Door Inactive Time Zone (Exit Button)";
                case "37":
                    return "37:Failed to Close during Normal Open Time Zone";
                case "101":
                    return "101:Duress Password Open";
                case "102":
                    return "102:Opened Accidentally";
                case "103":
                    return "103:Duress Fingerprint Open";
                case "200":
                    return "200:Door Opened Correctly";
                case "201":
                    return "201:Door Closed Correctly";
                case "202":
                    return "202:Exit button Open";
                case "203":
                    return "203:Multi-Card Open(Card plus Fingerprint)";
                case "204":
                    return "204:Normal Open Time Zone Over";
                case "205":
                    return "205:Remote Normal Opening";
                case "206":
                    return "206:Device Start";
                case "220":
                    return "220:Auxiliary Input Disconnected";
                case "221":
                    return "221:Auxiliary Input Shorted";
                case "255":
                    return "255:Actual ly that obtain door status and alarm status";

                default:
                    return "sEvent: " + sEvent + " não encontrado";
            }
        }

        /// <summary>
        /// Finishes a write or delete: it signals the waiting caller first, then records the
        /// outcome for dispositivoIdLocal in the repository, then logs by command. Commands other
        /// than "I", "U" and "D" get a repository update but no log line.
        /// </summary>
        private void TratarRespostaGravarEditarApagar(bool sucesso, string comando, int dispositivoIdLocal)
        {
            if (waitManager != null)
            {
                // Set runs before the database work, so the waiting caller can resume before the
                // repository row is updated.
                waitManager.Set();
                waitManager = null;
            }
            using (var db = new IntegradorDbContext())
            {
                using (var dispositivoRepository = new DispositivoModuloRepository(db))
                {
                    // Matches IP, port text and module type; the (int?) cast lets Tipo be compared
                    // with the nullable column. With no match FirstOrDefault yields 0 as moduloId.
                    int moduloId = db.Modulo.Where(x => x.ip == this.intelbrasControladora.Ip && x.porta.ToString() == this.intelbrasControladora.Porta && x.modulo_tipo_id == (int?)this.intelbrasControladora.Tipo).Select(x => x.modulo).FirstOrDefault();
                    dispositivoRepository.AtualizarDispositivoModulo(dispositivoIdLocal, moduloId, comando, sucesso);
                }             
            }

            if (sucesso)
            {
                if (comando == "I")
                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Dispositivo cadastrado com sucesso");
                else if (comando == "U")
                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Dispositivo editado com sucesso");
                else if (comando == "D")
                    LogManager.Add(intelbrasControladora, LogTipo.INFO, "Dispositivo apagado com sucesso");
            }
            else
            {
                if (comando == "I")
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível cadastrar o dispositivo");
                else if (comando == "U")
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível editar o dispositivo");
                else if (comando == "D")
                    LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível apagar o dispositivo");
            }
        }

        /// <summary>
        /// The lambda is async, so StartNew returns a Task&lt;Task&gt; and taskKeepAlive completes
        /// as soon as the first await is reached, not when the loop ends. The loop runs at least
        /// one probe and stops once conectado becomes false or a newer loop has been started.
        /// </summary>
        public void KeepAlive()
        {
            // Taking the new generation before starting the task means any older loop fails its
            // next while check and stops.
            int geracao = ++keepAliveGeracao;
            // StartNew runs the lambda on a pool thread; each GetDeviceParam call runs there and
            // may block in Reconectar.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {

                do
                {
                    GetDeviceParam();
                    // 10 seconds between probes; the condition is checked only after the delay, so
                    // a loop outlives a disconnect by up to one delay.
                    await Task.Delay(10000);
                } while (conectado && geracao == keepAliveGeracao);
            });
        }

        /// <summary>
        /// Blocks the caller, sleeping 10 seconds before each ConnectDevice attempt, until a
        /// connect succeeds. It returns immediately when a reconnection is already running, as it
        /// is for the ConnectDevice call inside its own loop.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando)
                return;

            reconectando = true;

            do
            {
                System.Threading.Thread.Sleep(10000);
                // On success ConnectDevice sets conectado, enables the timer and starts a new
                // keep-alive generation, which ends this loop.
                ConnectDevice();

            } while (!conectado);

            reconectando = false;
        }

        /// <summary>
        /// Dispose closes the device handle, which also stops the event timer and the keep-alive
        /// loop.
        /// </summary>
        public void Dispose()
        {
            // With no handle open Dispose does nothing; otherwise DisconnectDevice also writes its
            // log and status rows.
            if (IntPtr.Zero != h)
                DisconnectDevice();
        }

        /// <summary>
        /// Reads every row of the user table and parses each line after the first, up to ret lines,
        /// into DispositivoIntelbrasControladora objects. Throws ArgumentException when there is no
        /// handle; a negative native return yields an empty list with nothing logged.
        /// </summary>
        public List<DispositivoIntelbrasControladora> GetAllCredencial()
        {
            var tablename = "user";
            List<DispositivoIntelbrasControladora> dispositivoIntelbrasControladoraLista;
            int ret = 0;
            int BufferLength = 1024 * 1024;
            byte[] buffer = new byte[BufferLength];
            string filter = "*";
            string options = "";

            dispositivoIntelbrasControladoraLista = new List<DispositivoIntelbrasControladora>();
            

            if (IntPtr.Zero != h)
            {
                // "*" goes into the filename position and "" into filter, which matches the field
                // and filter values that GetDeviceData(string, bool) sends.
                ret = GetDeviceData(h, ref buffer[0], BufferLength, tablename, filter, "", options);

                if (ret >= 0)
                {
                    var clearString = System.Text.Encoding.Default.GetString(buffer).Replace("\r", string.Empty).Replace("\n", "|");
                    var columns = clearString.Split('|');   

                    // tablename is fixed to "user", so this branch is the one that runs.
                    if (tablename == "user")
                    {
                        int i = 0;

                        foreach (var column in columns)
                        {
                            if (i > 0 && i < ret + 1)
                            {
                                dispositivoIntelbrasControladoraLista.Add(IntegradorLib.InterpretarDispositivoIntelbrasControladora(column));
                            }
                            i++;
                        }
                    }

                    
                }
            }
            else
            {
                LogManager.Add(intelbrasControladora, LogTipo.ERROR, "Não foi possível conectar");
                throw new ArgumentException("Não foi possível ler a controladora, modulo desconectado!!!");
            }

            return dispositivoIntelbrasControladoraLista;
        }
    }
}
