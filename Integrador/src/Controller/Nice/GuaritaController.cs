/*
 * Drives one access-control module over a TCP socket. Conectar opens a non-blocking connection,
 * and OnConnect then starts the receive loop and the keep-alive. Every received frame goes to
 * recepcaoResposta, which picks a handler from the frame's second byte and its length. Commands
 * are built by methods such as cadastrar, apagar, lerDispositivo and VincularBiometria, and are
 * sent through enviaComando, which appends a one-byte sum checksum. Device writes are queued in
 * filaComandosDispositivosPendentes, so each reply or timeout settles the oldest pending write in
 * the database. Bulk reads of events and stored devices advance one record per reply until a
 * counter reaches the total the module reported first.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Model;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Utility.Extension;
using MiveMex.WSAcesso;
using MiveMexLibrary;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Forms;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller.Nice
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public partial class GuaritaController
    {
        /// <summary>
        /// One remembered tipo 6 event, kept by ValidarEvento in listUltimosEventos so that repeats
        /// inside the 180-second window can be suppressed.
        /// </summary>
        public class EventoValidacao
        {
            public string tipoEvento { get; set; }
            public int tipoDispositivo { get; set; }
            public string serial { get; set; }
            public DateTime? data { get; set; }
            public int saida { get; set; }
        }
        /// <summary>
        /// The module this controller talks to; its Ip, Porta and ModuloId key every database
        /// lookup below.
        /// </summary>
        MiveMex.Model.Modulo.Guarita guarita;
        /// <summary>
        /// A single pending device read. The frame 67 sub-type 3 reply consumes it only when both
        /// the serial and the counter match.
        /// </summary>
        private LeituraDispositivoCallback callbackLeituraDispositivo;

        /// <summary>
        /// Native fingerprint feature matcher. The enrollment flow in recepcaoResposta treats a
        /// return value of 0 as a match.
        /// </summary>
        [DllImport("AvzScanner.dll")]
        public static extern int AvzMatch(byte[] pFeature0, byte[] pFeature1, ushort level, ushort rotate);

        public event EventoDispositivoNaoCadastradoGuarita EventoDispositivoNaoCadastradoGuarita;

        /// <summary>
        /// Shared receive buffer for BeginReceive. It is safe to reuse because OnReceiveData
        /// processes each chunk before re-arming the receive.
        /// </summary>
        private byte[] gl_RecTCPBuff = new byte[2000];
        private Socket csTCP;
        /// <summary>
        /// Command timer driven by toutComando; most commands start it and most replies stop it.
        /// </summary>
        private System.Timers.Timer gl_Timer = new System.Timers.Timer();
        /// <summary>
        /// Number of device records received so far in the current read started by lerDispositivos.
        /// </summary>
        private int gl_contaDisp;
        /// <summary>
        /// Number of event records received so far in the current read started by
        /// lerEventosProgressivo.
        /// </summary>
        private int gl_contaEvento;
        /// <summary>
        /// Device total reported by the frame 7 reply; the read stops when gl_contaDisp reaches it.
        /// </summary>
        private int gl_qtDisp;
        /// <summary>
        /// Event total reported by the frame 6 reply; the read stops when gl_contaEvento reaches
        /// it.
        /// </summary>
        private int gl_qtEvt;
        private System.Timers.Timer gl_ToutSerialPort = new System.Timers.Timer();
        /// <summary>
        /// Biometric ID written into bytes 2 and 3 of the 0x4A frame that the enrollment flow sends
        /// after the second finger is confirmed.
        /// </summary>
        private int gl_idBio;
        /// <summary>
        /// Guards the frame 57 enrollment handler, which acts only while this timer is enabled and
        /// disables it on entry.
        /// </summary>
        private System.Timers.Timer gl_ToutComando57 = new System.Timers.Timer();
        /// <summary>
        /// Enrollment step: 0 while the first template is being captured, 1 while the second is.
        /// </summary>
        private byte gl_TemplNum;
        /// <summary>
        /// Which capture of the current template is expected: 0 fills gl_Feature0 and 1 fills
        /// gl_Feature1.
        /// </summary>
        private byte gl_FeatNum;
        /// <summary>
        /// Each raw template holds two 169-byte features placed back to back (169 + 169 = 338).
        /// </summary>
        private byte[] gl_RawTemplate0 = new byte[338];
        private byte[] gl_RawTemplate1 = new byte[338];
        /// <summary>
        /// Feature buffers; only the first 169 bytes of each are filled from frame 57.
        /// </summary>
        private byte[] gl_Feature0 = new byte[256];
        private byte[] gl_Feature1 = new byte[256];
        /// <summary>
        /// Once true it stays set: it routes each frame 70 device record into listaDispositivos
        /// instead of the web service.
        /// </summary>
        private bool auditar = false;
        public EventoMarca eventoMarca;

        /// <summary>
        /// Event records in hex joined by '|', posted to the web service in batches of 100 and at
        /// the end of the read.
        /// </summary>
        string leituraEventos = "";
        /// <summary>
        /// Device records collected during an audit or a count-only read; CriarListaDispModulo
        /// fills it and replaces it.
        /// </summary>
        private List<MiveMexLibrary.Dispositivo> listaDispositivos = new List<MiveMexLibrary.Dispositivo>();
        /// <summary>
        /// Recent tipo 6 events, pruned and checked by ValidarEvento.
        /// </summary>
        private List<EventoValidacao> listUltimosEventos = new List<EventoValidacao>();
        public bool Conectado { get; private set; }

        /// <summary>
        /// When true, device records are only counted and the totals are posted back through
        /// comandoModulo.
        /// </summary>
        private bool leituraDispositivosApenasQuantidade = false;

        /// <summary>
        /// Remote command that requested a count-only read. Its result is posted and the field is
        /// cleared when the read completes.
        /// </summary>
        private ComandoModulo comandoModulo;

        private const int TIMEOUT_GUARITA = 3000;

        /// <summary>
        /// FIFO of device writes awaiting a reply, holding action ("U", "D" or another value),
        /// device type and the serial as the caller passed it. AtualizarDispositivoModulo dequeues
        /// the head for every reply or timeout, so replies are assumed to come back in send order.
        /// </summary>
        private Queue<Tuple<string, int, string>> filaComandosDispositivosPendentes = new Queue<Tuple<string, int, string>>();

        /// <summary>
        /// Write timeout; when it fires the oldest pending write is marked as failed.
        /// </summary>
        private System.Timers.Timer timerComandoDispositivo = new System.Timers.Timer();
        /// <summary>
        /// One waiter slot shared by cadastrar, apagar, ObterIdVago and VincularBiometria. A later
        /// call replaces the previous waiter, and the matching reply sets it and then clears it.
        /// </summary>
        private WaitManager waitManager;
        private WaitManager waitManagerApagar;
        private EventWaitHandle eventWaitHandle = new EventWaitHandle(false, EventResetMode.ManualReset);
        private int envioLogErroConexao;

        /// <summary>
        /// Only stores the module and wires the write-timeout handler; no connection is opened
        /// until Conectar is called.
        /// </summary>
        public GuaritaController(MiveMex.Model.Modulo.Guarita guarita)
        {
            this.guarita = guarita;
            waitManagerApagar = new WaitManager(ref eventWaitHandle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);
            timerComandoDispositivo.Elapsed += TimerComandoDispositivo_OnTimedEvent;
        }

        public MiveMex.Model.Modulo.Guarita GetGuarita()
        {
            return this.@guarita;
        }


        private Task taskKeepAlive;

        /// <summary>
        /// Set while a Reconectar loop runs, so that concurrent callers return at once instead of
        /// starting a second loop.
        /// </summary>
        bool reconectando = false;
        private readonly object travaReconectar = new object();
        /// <summary>
        /// Starts a background loop that calls LerDataHora every 60 s. The frame 12 reply to it
        /// logs the module as online. The loop checks Conectado only after each delay, so it ends
        /// up to a minute after a disconnect, and each successful OnConnect starts a new loop.
        /// </summary>
        public void KeepAlive()
        {
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    LerDataHora();
                    await Task.Delay(60000);
                } while (Conectado);
            });
        }
        #region BCD
        /// <summary>
        /// Packs a value from 0 to 99 into two BCD digits, tens in the high nibble: 45 gives 0x45
        /// and 7 gives 0x07.
        /// </summary>
        public byte int2bcd(int val)
        {
            return ((byte)((val / 10) << 4 | (val % 10)));
        }
        /// <summary>
        /// Inverse of int2bcd: the high nibble gives tens and the low nibble gives units, so 0x59
        /// gives 59.
        /// </summary>
        public int bcd2int(byte bcd)
        {
            int saida = 0;
            int tenth = (bcd >> 4) & 0b00001111;
            saida = saida * 10 + tenth;
            int units = bcd & 0b00001111;
            return saida * 10 + units;
        }
        /// <summary>
        /// Extracts bits lsb..msb of B as a number, or returns -1 for a bad range. For example, B =
        /// 0xB4, msb = 5 and lsb = 2 give the mask 0x3C; 0xB4 &amp; 0x3C = 0x34, and shifting right
        /// by 2 gives 13.
        /// </summary>
        public int bits2int(byte B, byte msb, byte lsb)
        {
            byte msk = 0;
            if (msb < lsb || msb > 7 || lsb > 7) return (-1);
            for (byte i = lsb; i <= msb; i++)
            {
                msk = (byte)(msk | ((byte)(1 << i)));
            }
            return ((byte)(B & msk) >> lsb);
        }
        #endregion
        #region strings marca/cor veiculo
        /// <summary>
        /// Maps a vehicle make code from 0 to 31 to its name; any other code gives "EDITAVEL".
        /// </summary>
        public String retorna_marcav(byte valor)
        {
            switch (valor)
            {
                case 0:
                    return "AUDI";
                case 1:
                    return "BMW";
                case 2:
                    return "CHEVROLET";
                case 3:
                    return "CHRYSLER";
                case 4:
                    return "CITROEN";
                case 5:
                    return "FERRARI";
                case 6:
                    return "FIAT";
                case 7:
                    return "FORD";
                case 8:
                    return "GM";
                case 9:
                    return "HONDA";
                case 10:
                    return "HYUNDAI";
                case 11:
                    return "IMPORTADO";
                case 12:
                    return "JAGUAR";
                case 13:
                    return "JEEP";
                case 14:
                    return "KIA";
                case 15:
                    return "LAMBORGHINI";
                case 16:
                    return "LAND ROVER";
                case 17:
                    return "MAZDA";
                case 18:
                    return "MERCEDES";
                case 19:
                    return "MITSUBISHI";
                case 20:
                    return "MOTO";
                case 21:
                    return "NISSAN";
                case 22:
                    return "VEICULO";
                case 23:
                    return "PEUGEOT";
                case 24:
                    return "PORSCHE";
                case 25:
                    return "RENAULT";
                case 26:
                    return "SUBARU";
                case 27:
                    return "SUZUKI";
                case 28:
                    return "TOYOTA";
                case 29:
                    return "VOLKSWAGEN";
                case 30:
                    return "VOLVO";
                case 31:
                    return "SEM VEICULO";
                default:
                    return "EDITAVEL";
            }
        }

        /// <summary>
        /// Maps a vehicle colour code from 0 to 15 to its name; any other code gives "???".
        /// </summary>
        public String retorna_corv(byte valor)
        {
            switch (valor)
            {
                case 0:
                    return "AMARELO";
                case 1:
                    return "AZUL";
                case 2:
                    return "BEGE";
                case 3:
                    return "BRANCO";
                case 4:
                    return "CINZA";
                case 5:
                    return "DOURADO";
                case 6:
                    return "FANTASIA";
                case 7:
                    return "GRENA";
                case 8:
                    return "LARANJA";
                case 9:
                    return "MARROM";
                case 10:
                    return "PRATA";
                case 11:
                    return "PRETO";
                case 12:
                    return "ROSA";
                case 13:
                    return "ROXO";
                case 14:
                    return "VERDE";
                case 15:
                    return "VERMELHO";
                default:
                    return "???";
            }
        }
        #endregion

        #region Convert Dispositivo Guarita Enum
        /// <summary>
        /// Converts a combo box index from 0 to 5 into the device type byte; any other index falls
        /// back to senha.
        /// </summary>
        public byte cbDispTotipoDisp(Int32 cbValor)
        {
            switch (cbValor)
            {
                case 0:
                    return ((byte)Guarita.Dispositivo.senha);
                case 1:
                    return ((byte)Guarita.Dispositivo.ficha);
                case 2:
                    return ((byte)Guarita.Dispositivo.tag);
                case 3:
                    return ((byte)Guarita.Dispositivo.biometria);
                case 4:
                    return ((byte)Guarita.Dispositivo.controleRemoto);
                case 5:
                    return ((byte)Guarita.Dispositivo.tagMoto);
                default:
                    return ((byte)Guarita.Dispositivo.senha);

            }
        }
        #endregion
        #region Timer Comunicacao
        /// <summary>
        /// Disabling first makes a new call restart the countdown rather than keep the old one; seg
        /// is in seconds, so toutComando(true, 5) arms 5000 ms.
        /// </summary>
        public void toutComando(Boolean habilita, int seg)
        {
            gl_Timer.Enabled = false;
            if (habilita)
            {
                gl_Timer.Interval = seg * 1000;
                gl_Timer.Enabled = true;
            }
        }
        /// <summary>
        /// One-shot: the timer disables itself, logs, and fails the oldest pending device write.
        /// </summary>
        private void TimerComandoDispositivo_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            timerComandoDispositivo.Enabled = false;

            LogManager.Add(guarita, LogTipo.Alerta, $"Timeout na escrita de dispositivo");
            AtualizarDispositivoModulo(false);
        }

        /// <summary>
        /// Restarts or stops the write timeout. It is started after each cadastrar or apagar send
        /// and stopped by AtualizarDispositivoModulo.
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
        #endregion

        #region Conexão Módulo
        /// <summary>
        /// Begins a connection and returns "sucesso" as soon as BeginConnect is issued; the real
        /// outcome arrives in OnConnect. An invalid Ip or Porta throws here, is logged, and enters
        /// Reconectar; the exception text is returned only after that call returns.
        /// </summary>
        public String Conectar()
        {
            if (!this.Conectado)
            {
                try
                {
                    // Any previous socket is closed before a new one is created, so each attempt
                    // starts from a fresh socket.
                    csTCP?.Close();
                    csTCP = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    IPEndPoint remoteEP = new IPEndPoint(IPAddress.Parse(guarita.Ip), Int32.Parse(guarita.Porta));
                    csTCP.Blocking = false;
                    csTCP.SendTimeout = TIMEOUT_GUARITA;
                    csTCP.ReceiveTimeout = TIMEOUT_GUARITA;
                    AsyncCallback onconnect = new AsyncCallback(OnConnect);
                    // The socket itself is the async state, so OnConnect can recover it from
                    // ar.AsyncState.
                    IAsyncResult result = csTCP.BeginConnect(remoteEP, onconnect, csTCP);
                    return "sucesso";
                }
                catch (Exception exc)
                {
                    LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}", DateTime.Now);
                    ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Offline, exc);
                    Conectado = false;
                    Reconectar();

                    return exc.Message + " ----- " + exc.StackTrace;
                }
            }
            else
            {
                // Called while already connected, it drops the flag and runs Reconectar, whose own
                // Conectar call then opens a new socket.
                Conectado = false;
                Reconectar();
                return null;
            }
        }

        /// <summary>
        /// Does nothing unless Conectado. It stops the command timer, closes the socket after a 10
        /// ms pause, and logs the module offline without starting a reconnect.
        /// </summary>
        public void Desconectar()
        {
            if (Conectado)
            {
                toutComando(false, 1);
                System.Windows.Forms.Application.UseWaitCursor = false;
                if (csTCP != null && csTCP.Connected)
                {
                    csTCP.Shutdown(SocketShutdown.Both);
                    System.Threading.Thread.Sleep(10);
                    csTCP.Close();
                }
                Conectado = false;

                ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Offline);
            }
        }

        /// <summary>
        /// Completion of BeginConnect. On success it arms the receive loop before setting Conectado
        /// and starting KeepAlive. On failure it starts Reconectar, which blocks this callback
        /// thread between attempts.
        /// </summary>
        public void OnConnect(IAsyncResult ar)
        {
            // Get the socket from the state object.  
            Socket client = (Socket)ar.AsyncState;
            System.Windows.Forms.Application.UseWaitCursor = false;
            try
            {
                if (client.Connected)
                {
                    SetupReceiveCallback(client);
                    Conectado = true;

                    KeepAlive();

                    LogManager.Add(guarita, LogTipo.Sucesso, "Conectado ao módulo guarita", DateTime.Now);

                    ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Online);

                }
                else
                {
                    LogManager.Add(guarita, LogTipo.Alerta, "Falha de conexão TCP - Impossível conectar ao equipamento!", DateTime.Now);

                    ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Offline);

                    Conectado = false;

                    Reconectar();

                }
            }
            catch (Exception e)
            {
                LogManager.Add(guarita, LogTipo.Erro, "FALHA FUNC. ONCONNECT - " + e.Message + " ----- " + e.StackTrace, DateTime.Now);

                ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Offline, e);
            }
        }

        /// <summary>
        /// Arms one asynchronous receive into gl_RecTCPBuff. OnReceiveData calls this again after
        /// each chunk, so exactly one receive is outstanding.
        /// </summary>
        public void SetupReceiveCallback(Socket sock)
        {
            try
            {
                AsyncCallback recieveData = new AsyncCallback(OnReceiveData);
                sock.BeginReceive(gl_RecTCPBuff, 0, gl_RecTCPBuff.Length, SocketFlags.None, recieveData, sock);

            }
            catch (Exception e)
            {
                LogManager.Add(guarita, LogTipo.Erro, $"Erro ao receber dados do guarita: {e.Message} ----- {e.StackTrace}", DateTime.Now);
            }
        }

        /// <summary>
        /// Receive completion. A socket that is no longer connected ends the loop silently.
        /// </summary>
        public void OnReceiveData(IAsyncResult ar)
        {
            Socket sock = (Socket)ar.AsyncState;
            if (!sock.Connected)
                return;
            try
            {
                int nBytesRec = sock.EndReceive(ar);
                // The received bytes are parsed before the receive is re-armed, so gl_RecTCPBuff
                // cannot be overwritten while recepcaoResposta reads it.
                if (nBytesRec > 0)
                {
                    recepcaoResposta(nBytesRec, gl_RecTCPBuff);
                    // If the connection is still usable, restablish the callback.
                    SetupReceiveCallback(sock);

                }
                else
                {
                    // Zero bytes means the remote side closed the connection: the socket is torn
                    // down, the module is logged offline and reconnection begins.
                    toutComando(false, 1);
                    System.Windows.Forms.Application.UseWaitCursor = false;
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                    Conectado = false;

                    ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Offline);

                    Reconectar();
                }
            }
            catch (Exception exc)
            {

                LogManager.Add(guarita, LogTipo.Erro, $"Erro ao receber dados do guarita: {exc.Message} ----- {exc.StackTrace}", DateTime.Now);

                // Socket, disposal and argument errors are treated as a lost connection; any other
                // exception, for example one thrown while parsing a frame, only re-arms the
                // receive.
                if (exc is ArgumentNullException || exc is ArgumentException || exc is InvalidOperationException || exc is SocketException || exc is ObjectDisposedException || exc is ArgumentOutOfRangeException)
                {
                    Conectado = false;
                    Reconectar();
                }
                else
                    SetupReceiveCallback(sock);
            }

        }
        /// <summary>
        /// Loops Conectar with a 60 s pause until OnConnect sets Conectado. Because connecting is
        /// asynchronous, the flag is first checked after the first pause. The calling thread is
        /// blocked for the whole loop.
        /// </summary>
        void Reconectar()
        {
            lock (travaReconectar)
            {
                if (reconectando)
                    return;
                reconectando = true;
            }
            // A Conectar that throws calls back into Reconectar, which returns at once because
            // reconectando is already set, so the loop here continues.
            do
            {
                Conectar();
                Thread.Sleep(60000);
            } while (!Conectado);
            reconectando = false;
        }
        #endregion
        #region RECEPCAO DO FRAME TCP
        /// <summary>
        /// Parses one received chunk. The handler is chosen by frameAux[1] together with the chunk
        /// length tam, and a chunk that matches no branch is ignored. Most branches stop the
        /// command timer, log, update the database or the web service, and some send the next
        /// request.
        /// </summary>
        public void recepcaoResposta(int tam, byte[] frameHex)
        {
            byte[] frameAux = new byte[2000];
            byte[] dadosEvento = new byte[16];
            String aux = "";
            ushort res = 0;


            // The chunk is copied before parsing so that the shared receive buffer can be
            // refilled.
            Buffer.BlockCopy(frameHex, 0, frameAux, 0, tam);

            // Live access event: 16 event bytes start at offset 3 and become 32 hex characters in
            // aux, which IntegradorLib.interpretarEvento decodes.
            if ((frameAux[1] == 4) && (tam == 20)) // Leitoras, Biometria, Ficha, TAG
            {
                for (int i = 0; i < 16; i++)
                {
                    aux += frameAux[i + 3].ToString("X2");
                    dadosEvento[i] = frameAux[i + 3];
                }

                // The device type is the high nibble of event byte 10.
                Byte t_disp = (Byte)((dadosEvento[10] >> 4) & 0x0F);

                String leitorAux;

                leitorAux = "";

                // For type 1 the reader serial is hex characters 4 to 10, that is bytes 2 to 4
                // plus the high nibble of byte 5. For type 3 with low nibble 5 in byte 0, bytes 6,
                // 5 and 4 are read in reverse order. Otherwise bytes 1 to 3 are used.
                if (t_disp == 1)
                {
                    leitorAux = aux.Substring(4, 7);
                }
                else if ((t_disp == 3) && ((dadosEvento[0] & 0x0F) == 5))
                {
                    leitorAux = $"{dadosEvento[6]:X2}{dadosEvento[5]:X2}{dadosEvento[4]:X2}";
                }
                else
                {
                    leitorAux = $"{ dadosEvento[1]:X2}{ dadosEvento[2]:X2}{ dadosEvento[3]:X2}";
                }

                MiveMexLibrary.Evento ev;
                using (var dbContext = new IntegradorDbContext())
                {
                    ev = IntegradorLib.interpretarEvento(aux);

                    DateTime dt;
                    // A null ev.Data gives an empty string, so the parse fails and the event is
                    // stamped with the local time.
                    if (!DateTime.TryParse(ev.Data.ToString(), out dt))
                    {
                        LogManager.Add(guarita, LogTipo.Alerta, "Erro ao obter horario guarita: " + ev.Data.ToString());
                        ev.Data = DateTime.Now;
                    }

                    LogManager.Add(guarita, LogTipo.Alerta, $"Controle de vagas - Evento: {ev.Tipo.ToString()}, Receptor:{ev.Receptor.ToString()}, Receptor Tipo: {ev.ReceptorTipo}, Saída: {ev.Saida}");

                    try
                    {
                        // A serial containing "000000" skips the whole validation below; only the
                        // final log line is written for it.
                        var indexOfValue = leitorAux.IndexOf("000000");
                        // ValidarEvento suppresses repeats only for device type 6; for other types
                        // it returns true.
                        var validacaoEvento = ValidarEvento(ev.Tipo, Int32.Parse(ev.Dispositivo), ev.Serial, Int32.Parse(ev.Saida), ev.Data);

                        if (indexOfValue == -1)
                        {
                            // Unless online validation is on, events rejected as repeats are not
                            // processed.
                            if (validacaoEvento || this.guarita.ValidacaoOnline)
                            {
                                // Only event types 0 and 1, parsed as hex, go through device
                                // identification and output validation.
                                if ((Int32.Parse(ev.Tipo, NumberStyles.HexNumber) == 0) || (Int32.Parse(ev.Tipo, NumberStyles.HexNumber) == 1))
                                {
                                    int saida;
                                    if (t_disp == 7) //senha
                                    {
                                        var senha = ev.Serial.TrimStart('0');
                                        // A device matches when its senha equals either the
                                        // trimmed password or the raw serial.
                                        var dispositivo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.ativo && x.tipo_id == t_disp && (x.senha == senha || x.senha == ev.Serial));
                                        if (dispositivo != null)
                                            ev.Serial = dispositivo.serial;
                                        else
                                            LogManager.Add(guarita, LogTipo.Alerta, "Não foi possível identificar dispositivo do tipo Senha");
                                    }
                                    else if (t_disp == 3) //bio
                                    {
                                        // For biometrics the event serial is the hex ID stored in
                                        // the module, so it is mapped back to the registered
                                        // device through DispositivoModulo.
                                        var bioId = int.Parse(ev.Serial, System.Globalization.NumberStyles.HexNumber);
                                        var dispositivo = dbContext.DispositivoModulo.Where(x => x.equipamento_dispositivo_id == bioId && x.modulo_id == guarita.ModuloId).Where(x => x.dispositivo.ativo).Select(x => x.dispositivo).FirstOrDefault();
                                        if (dispositivo != null)
                                        {
                                            ev.Dispositivo = ((int)TipoDispositivo.biometria).ToString();
                                            ev.Serial = dispositivo.serial;
                                        }
                                        else
                                            LogManager.Add(guarita, LogTipo.Alerta, "Não foi possível identificar dispositivo do tipo biometria");
                                    }
                                    // A Saida that does not parse skips output validation; saida
                                    // then stays 0 for the lookup below.
                                    if (int.TryParse(ev.Saida, out saida))
                                    {
                                        ValidarAcionamentoDispositivo((TipoDispositivo)t_disp, ev.Serial, saida, ev.Receptor, ev.ReceptorTipo);
                                    }

                                    // With baixa_visitante set on the matched receptor output, a
                                    // pass by a visitor's device closes that visitor's open
                                    // occurrence automatically.
                                    if (validacaoEvento)
                                    {
                                        var receptorSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor.modulo.ip == guarita.Ip && x.receptor.modulo.porta.ToString() == guarita.Porta && x.receptor.receptor_numero == ev.Receptor && x.numero == saida);
                                        if (receptorSaida == null)
                                        {
                                            LogManager.Add(guarita, LogTipo.Alerta, $"Saída não configurada: Saída {ev.Saida}, Receptor:{ev.Receptor.ToString()}, Receptor Tipo: {ev.ReceptorTipo}");

                                        }
                                        else
                                        {
                                            if (receptorSaida.baixa_visitante)
                                            {
                                                var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.tipo_id == t_disp && x.serial == ev.Serial && x.ativo);
                                                if (dispositivo != null)
                                                {
                                                    var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(dispositivo.visitante_id_local.GetValueOrDefault());
                                                    if (ocorrencia != null)
                                                    {
                                                        OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, GlobalVariables.PESSOA_REGISTRO_AUTOMATICO, DateTime.Now, true, true);
                                                        LogManager.Add(guarita, LogTipo.Sucesso, $"Finalizado acesso do dispositivo do tipo {t_disp.ToString()} e serial {ev.Serial}");
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                // The event is stored and pushed to clients only when it is not a
                                // suppressed repeat, even if online validation let the processing
                                // above run.
                                if (validacaoEvento)
                                {
                                    var modulo = dbContext.Modulo.FirstOrDefault(x => x.ip == guarita.Ip && x.porta.ToString() == guarita.Porta && x.ativo);
                                    // For senha devices the stored serial is resolved by the
                                    // password together with the unit and block reported in the
                                    // event; if nothing matches, the serial becomes null.
                                    if (ev.Dispositivo == (7).ToString())
                                    {
                                        ev.Serial = ev.Serial.TrimStart('0');
                                        ev.Serial = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.ativo && x.tipo_id == 7 && x.senha == ev.Serial && x.unidade.nome_ca == ev.Unidade && x.unidade.bloco.nome_ca == ev.Bloco).Select(x => x.serial).FirstOrDefault();
                                    }

                                    EventoController.Add(null, Int32.Parse(ev.Tipo, NumberStyles.HexNumber), int.Parse(ev.Dispositivo), ev.Serial, modulo.modulo, ev.Receptor, ev.ReceptorTipo, int.Parse(ev.Saida), ev.Data.GetValueOrDefault(), true, guarita);
                                    Integrador.Connectivity.SignalR.Hub.IntegradorHub.AtualizarEventos();
                                }
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        LogManager.Add(guarita, LogTipo.Erro, $"Erro ao validar evento/passagem/visitante {e.Message} ----- {e.StackTrace}");
                    }
                }
                LogManager.Add(guarita, LogTipo.Alerta, $"Acesso de usuário usando dispositivo com serial {leitorAux}");
            }
            else if ((frameAux[1] == 6) && (tam == 6)) //total de eventos registrados em memória
            {
                // Reply with the stored-event count, big-endian in bytes 3 and 4; 0x01, 0x2C gives
                // 300. A non-zero count starts reading from the first record, with eventoMarca in
                // the request.
                toutComando(false, 1);
                var res_aux = 0;
                res_aux = frameAux[3] << 8;
                gl_qtEvt = res_aux + frameAux[4];
                LogManager.Add(guarita, LogTipo.Alerta, $"Número de eventos em memória {gl_qtEvt.ToString()}");

                if (gl_qtEvt > 0)
                {
                    gl_contaEvento = 0;
                    toutComando(true, 5);
                    leituraEventos = "";
                    enviaComando(new byte[] { 0x00, 0x11, (byte)eventoMarca });
                }
            }
            else if ((frameAux[1] == 7) && (tam == 5)) //lista dispositivos gravados na memoria
            {
                // Reply with the stored-device count in bytes 2 and 3, big-endian. A non-zero
                // count resets gl_contaDisp and requests the first record; the frame 70 replies
                // follow.
                toutComando(false, 1);
                System.Windows.Forms.Application.UseWaitCursor = false;
                res = 0;
                res = (ushort)(frameAux[2] << 8);
                var contador = res + frameAux[3];

                LogManager.Add(guarita, LogTipo.Alerta, $"{contador.ToString()} dispositivos cadastrados");
                gl_qtDisp = contador;
                if (gl_qtDisp > 0)
                {
                    gl_contaDisp = 0;
                    toutComando(true, 5);
                    enviaComando(new byte[] { 0x00, 0x46 });
                }
            }
            else if ((frameAux[1] == 11) && (tam == 3))
            {
                // Acknowledgement of EscreverDataHora.
                toutComando(false, 1);
                System.Windows.Forms.Application.UseWaitCursor = false;
                LogManager.Add(guarita, LogTipo.Sucesso, $"Data e Hora enviadas com sucesso");
            }
            else if ((frameAux[1] == 12) && (tam == 9))
            {
                // Reply to LerDataHora; the periodic KeepAlive call relies on it to log the module
                // as online.
                ModuloController.AddLogModuloStatus(guarita, ModuloStatus.Online);
            }
            else if ((frameAux[1] == 17) && (tam == 20)) // EVENTO DE MARCAÇÃO DO DISPOSITIVO
            {
                // One stored event record; its 16 bytes from offset 3 are appended as hex to
                // leituraEventos.
                toutComando(false, 1);

                aux = "";
                for (var i = 0; i < 16; i++)
                {
                    aux += frameAux[i + 3].ToString("X2");
                }

                try
                {
                    leituraEventos += aux + "|";

                    // The web service gets events in batches of 100, joined by '|'. The check
                    // counts the current event, so each full batch holds 100 events.
                    if ((gl_contaEvento + 1) % 100 == 0)
                    {
                        // The batch is taken into a local before leituraEventos is reset, so the
                        // background post sends exactly these events.
                        var leituraEventosTask = leituraEventos.Clone().ToString();
                        Task.Factory.StartNew(() =>
                        {
                            WSAcessoV3 ws = new WSAcessoV3();
                            try
                            {
                                ws.atualizarEvento_v2(new Requisicao() { token = GlobalVariables.Token, ip = guarita.Ip, usuario = GlobalVariables.PessoaLogada?.pessoa }, leituraEventosTask, "");
                            }
                            catch (Exception exc)
                            {
                                LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}");
                            }
                        }).DoNotAwait();
                        leituraEventos = "";
                    }
                }
                catch (Exception exc)
                {
                    LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}");
                }
                // With 250 events, batches go out after events 100 and 200, and the last 50 are
                // sent here; with 200 events nothing is left, so no extra post is made.
                gl_contaEvento++;
                if (gl_contaEvento == gl_qtEvt)
                {
                    if (gl_contaEvento % 100 != 0)
                    {
                        var leituraEventosTask = leituraEventos.Clone().ToString();
                        Task.Factory.StartNew(() =>
                        {
                            WSAcessoV3 ws = new WSAcessoV3();
                            try
                            {
                                ws.atualizarEvento_v2(new Requisicao() { token = GlobalVariables.Token, ip = guarita.Ip, usuario = GlobalVariables.PessoaLogada?.pessoa }, leituraEventosTask, "");
                            }
                            catch (Exception exc)
                            {
                                LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}");
                            }
                        }).DoNotAwait();
                        leituraEventos = "";
                    }
                    // After the last record this sends 0x00 0x2B, which enviaComando completes
                    // with its checksum.
                    enviaComando(new byte[] { 0x00, 0x2B });
                    LogManager.Add(guarita, LogTipo.Sucesso, $"Finalizada leitura de eventos");
                }
                else
                {
                    // The next record is requested with a single 0x00 byte; one-byte frames go out
                    // without a checksum.
                    toutComando(true, 5);
                    enviaComando(new byte[] { 0x00 });
                }
            }
            else if ((frameAux[1] == 29) && (tam == 4))
            {
                // Reply to AtualizarReceptores; a zero in byte 2 means success.
                toutComando(false, 1);
                System.Windows.Forms.Application.UseWaitCursor = false;
                if (frameAux[2] == 0)
                {
                    LogManager.Add(guarita, LogTipo.Sucesso, $"Receptores Atualizados com sucesso");

                }
                else
                {
                    LogManager.Add(guarita, LogTipo.Alerta, $"Falha na Atualização dos Receptores");

                }
            }
            else if ((frameAux[1] == 42) && (tam == 11))
            {
                String t_evt, senha;
                {
                    // Unregistered device read while the programming key is on. Type 1 yields
                    // seven hex digits (the low nibble of byte 3 plus bytes 4 to 6), other types
                    // yield six. Bytes 7 and 8 become the senha, and both are raised to local
                    // subscribers and to SignalR clients.
                    if (frameAux[2] == 1) // BIO PROX
                        t_evt = $"{(frameAux[3] & 0x0F):X1}{frameAux[4]:X2}{frameAux[5]:X2}{frameAux[6]:X2}";
                    else
                        t_evt = $"{frameAux[4]:X2}{frameAux[5]:X2}{frameAux[6]:X2}";

                    senha = $"{frameAux[7]:X2}{frameAux[8]:X2}";
                    LogManager.Add(guarita, LogTipo.Alerta, $"Dispositivo não cadastrado com chave prog. ativada: {frameAux[2]} - {t_evt} {$"{frameAux[7]:X2}{frameAux[8]:X2}"}");
                    EventoDispositivoNaoCadastradoGuarita?.Invoke((TipoDispositivo)frameAux[2], t_evt, senha);
                    IntegradorHub.EnviarSerialControleTXParaClient((TipoDispositivo)frameAux[2], t_evt, senha);
                }
            }
            else if ((frameAux[1] == 46) && (tam == 10))
            {
                // Unregistered device passage; byte 2 is the device type and picks the receptor
                // type code, and unknown types use an empty code.
                var ReceptorTipoId = "";

                switch (frameAux[2])
                {
                    case 0x02:
                        ReceptorTipoId = "TA";
                        break;
                    case 0x03:
                        ReceptorTipoId = "CTW";
                        break;
                    case 0x06:
                        ReceptorTipoId = "TP";
                        break;
                    default:
                        ReceptorTipoId = "";
                        break;
                }

                aux = $"{frameAux[5]:X2}{frameAux[6]:X2}{frameAux[7]:X2}";

                LogManager.Add(guarita, LogTipo.Alerta, $"Dispositivo não cadastrado: {aux}");

                // Receptor (byte 3) and output (byte 8) are zero-based in the frame, so every
                // lookup and record below adds 1.
                int t_disp = frameAux[2];
                int numReceptor = frameAux[3];
                string serial = $"{frameAux[5]:X2}{frameAux[6]:X2}{frameAux[7]:X2}";
                int saida = frameAux[8];
                // This runs before the tipo 7 lookup below, so it receives the serial exactly as
                // read from the frame.
                bool acionamentoSaidaOk = ValidarAcionamentoDispositivo((TipoDispositivo)((byte)t_disp), serial, (saida + 1), (numReceptor + 1), ReceptorTipoId); // receptor e saida comecam em zero

                using (var dbContext = new IntegradorDbContext())
                {
                    var receptor = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor.modulo.ip == guarita.Ip && x.receptor.modulo.porta.ToString() == guarita.Porta && x.receptor.receptor_numero == (numReceptor + 1) && x.numero == (saida + 1));
                    if (receptor != null && receptor.baixa_visitante)
                    {
                        var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.tipo_id == t_disp && x.serial == serial && x.ativo);
                        if (dispositivo != null)
                        {
                            var ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(dispositivo.visitante_id_local.GetValueOrDefault());
                            if (ocorrencia != null)
                            {
                                OcorrenciaController.FinalizarOcorrencia(ocorrencia.id_local, GlobalVariables.PESSOA_REGISTRO_AUTOMATICO, DateTime.Now, true, true);
                                LogManager.Add(guarita, LogTipo.Sucesso, $"Finalizado acesso do dispositivo do tipo {t_disp.ToString()} e serial {serial}");
                            }
                        }
                    }
                }

                MiveMex.Support.LogManager.AddErroPassagem(guarita, MiveMex.Enumeration.LogTipo.Alerta, "T:" + t_disp.ToString() + " D:" + serial + " R:" + (numReceptor + 1).ToString() + " S:" + (saida + 1).ToString());

                using (var dbContext = new IntegradorDbContext())
                {
                    try
                    {
                        var modulo = dbContext.Modulo.FirstOrDefault(x => x.ip == guarita.Ip && x.porta.ToString() == guarita.Porta);
                        // For senha devices the serial is replaced by the registered device's
                        // serial when a password matches; otherwise the raw value is kept.
                        if (t_disp == 7)
                        {
                            var serialAux = serial.TrimStart('0');
                            serial = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.ativo && x.tipo_id == 7 && x.senha == serialAux).Select(x => x.serial).FirstOrDefault() ?? serial;
                        }

                        // The repeat check always uses event type "30", while the stored type is 1
                        // when the output was validated and 30 otherwise.
                        if (ValidarEvento((30).ToString(), t_disp, serial, saida + 1, DateTime.Now))
                        {
                            EventoController.Add(null, (acionamentoSaidaOk ? 1 : 30), t_disp, serial, modulo.modulo, (numReceptor + 1), ReceptorTipoId, (saida + 1), DateTime.Now, true, guarita);
                            IntegradorHub.AtualizarEventos();
                        }
                    }
                    catch (Exception exc)
                    {
                        LogManager.Add(guarita, LogTipo.Erro, "Erro ao interpretar evento: " + exc.Message + " ----- " + exc.StackTrace);
                    }
                }

                EventoDispositivoNaoCadastradoGuarita?.Invoke((TipoDispositivo)((byte)t_disp), serial, "");
            }
            else if (frameAux[1] == 57)
            {
                // Fingerprint enrollment. A length of 7 reports that the finger is already
                // registered, with the ID in bytes 4 and 5. A length of 174 carries a 169-byte
                // feature from offset 4. Frames of any other length, or those arriving while
                // gl_ToutComando57 is off, are ignored.
                if ((tam == 7) || (tam == 174))
                {
                    if (gl_ToutComando57.Enabled)
                    {
                        gl_ToutComando57.Enabled = false;
                        if (tam == 7) // JA CADASTRADA
                        {
                            System.Windows.Forms.Application.UseWaitCursor = false;
                            aux = $"Digital já cadastrada no ID {((frameAux[4] << 8) + (frameAux[5]))}";
                            LogManager.Add(guarita, LogTipo.Alerta, aux);
                        }
                        else
                        {
                            // gl_FeatNum chooses the buffer: the first capture of a finger goes to
                            // gl_Feature0 and the confirming capture to gl_Feature1.
                            if (gl_FeatNum == 0)
                                Buffer.BlockCopy(frameAux, 4, gl_Feature0, 0, 169);
                            else
                                Buffer.BlockCopy(frameAux, 4, gl_Feature1, 0, 169);


                            // Steps: first capture of finger 1, then its confirmation, which on a
                            // match fills gl_RawTemplate0; then first capture of finger 2, then
                            // its confirmation, which fills gl_RawTemplate1 and sends the link
                            // frame. Each step rearms the 10 s guard and asks the module for
                            // another capture with 0x39.
                            if (gl_TemplNum == 0)
                            {
                                if (gl_FeatNum == 0)  //PRIMEIRA LEITURA OK
                                {
                                    gl_FeatNum = 1;

                                    LogManager.Add(guarita, LogTipo.Sucesso, $"Confirme Dedo 1 na Bio. Mestre...");
                                    gl_ToutComando57.Interval = 10000;
                                    gl_ToutComando57.Enabled = true;
                                    enviaComando(new byte[] { 0x00, 0x39 });
                                }
                                else   //SEGUNDA LEITURA OK
                                {
                                    // Both captures of the same finger must match before they are
                                    // kept; on a mismatch the flow stops here with the guard off.
                                    if (AvzMatch(gl_Feature0, gl_Feature1, 9, 60) == 0)  //Features 1 a 2
                                    {
                                        Buffer.BlockCopy(gl_Feature0, 0, gl_RawTemplate0, 0, 169);
                                        Buffer.BlockCopy(gl_Feature1, 0, gl_RawTemplate0, 169, 169);
                                        gl_TemplNum = 1;
                                        gl_FeatNum = 0;
                                        LogManager.Add(guarita, LogTipo.Sucesso, $"Coloque Dedo 2 na Bio. Mestre...");
                                        gl_ToutComando57.Interval = 10000;
                                        gl_ToutComando57.Enabled = true;
                                        enviaComando(new byte[] { 0x00, 0x39 });
                                    }
                                    else
                                    {
                                        System.Windows.Forms.Application.UseWaitCursor = false;
                                        LogManager.Add(guarita, LogTipo.Alerta, $"Digitais não compatíveis");
                                    }
                                }
                            }
                            else //SEGUNDA LEITURA
                            {
                                if (gl_FeatNum == 0)
                                {
                                    gl_FeatNum = 1;
                                    LogManager.Add(guarita, LogTipo.Alerta, $"Confirme Dedo 2 na Bio. Mestre...");
                                    gl_ToutComando57.Interval = 10000;
                                    gl_ToutComando57.Enabled = true;
                                    enviaComando(new byte[] { 0x00, 0x39 });
                                }
                                else   //SEGUNDA LEITURA OK
                                {
                                    if (AvzMatch(gl_Feature0, gl_Feature1, 9, 60) == 0)  //Features 1 a 2
                                    {
                                        Buffer.BlockCopy(gl_Feature0, 0, gl_RawTemplate1, 0, 169);
                                        Buffer.BlockCopy(gl_Feature1, 0, gl_RawTemplate1, 169, 169);

                                        LogManager.Add(guarita, LogTipo.Sucesso, $"Vinculando Digitais...");
                                        // Link frame: 6 header bytes followed by the two 338-byte
                                        // templates at offsets 6 and 344, 682 bytes in total. The
                                        // reply arrives as frame 74.
                                        Byte[] frame = new Byte[682];
                                        frame[0] = 0x00;
                                        frame[1] = 0x4A;
                                        frame[2] = (byte)((gl_idBio & 0xFF00) >> 8);  // Guarda ID da digital
                                        frame[3] = (byte)(gl_idBio & 0x00FF);
                                        frame[4] = 0x02;
                                        frame[5] = 0xA4;
                                        Buffer.BlockCopy(gl_RawTemplate0, 0, frame, 6, 338);  //Template 1
                                        Buffer.BlockCopy(gl_RawTemplate1, 0, frame, 344, 338); //Template 2

                                        toutComando(true, 10);
                                        enviaComando(frame);

                                    }
                                    else
                                    {
                                        System.Windows.Forms.Application.UseWaitCursor = false;
                                        LogManager.Add(guarita, LogTipo.Alerta, $"Digitais não compatíveis");
                                    }
                                }

                            }
                        }
                        return;
                    }
                }
            }
            else if ((frameAux[1] == 59) && (tam == 6)) // PEGA ID VAGO p/ LEITURA DIGITAIS
            {
                // Reply to ObterIdVago, with the free ID big-endian in bytes 3 and 4; 65535 means
                // no free slot, and idVago then keeps its old value.
                toutComando(false, 1);
                Int32 id = (frameAux[3] << 8) + frameAux[4];

                if (id == 65535)
                {
                    LogManager.Add(guarita, LogTipo.Alerta, $"Biometria cheia");
                }
                else
                {
                    DispositivoController.idVago = id;
                }

                // Releases the caller blocked on the WaitManager and clears the slot, so the same
                // waiter cannot be signalled twice.
                if (this.waitManager != null)
                {
                    this.waitManager.Set();
                    this.waitManager = null;
                }
            }
            else if ((frameAux[1] == 100) && (tam == 38))
            {
                try
                {
                    LogManager.Add(guarita, LogTipo.Sucesso, $"Dados de QR Code recebidos");
                    String osW = "";
                    var qrCodeLibA = frameAux[2].ToString();
                    var qrCodeLibB = frameAux[4].ToString();
                    for (var i = 0; i < 32; i++)
                    {
                        osW += (Convert.ToChar(frameAux[5 + i])).ToString();
                    }

                    ValidarQRCode(qrCodeLibA, qrCodeLibB, osW.Replace("\0", ""));
                }
                catch (Exception e)
                {
                    LogManager.Add(guarita, LogTipo.Erro, $"Erro ao processar QR Code: {e.Message} ----- {e.StackTrace}");
                }
            }
            else if (frameAux[1] == 67)
            {
                // Byte 2 echoes the write action (0 register, 1 edit, 4 delete) and byte 3 carries
                // the status. A status not listed leaves the pending write queued until its
                // timeout fails it.
                if ((frameAux[2] == 0) || (frameAux[2] == 1) || (frameAux[2] == 4))
                {
                    toutComando(false, 1);
                    if (this.waitManager != null)
                    {
                        this.waitManager.Set();
                        this.waitManager = null;
                    }
                    switch (frameAux[3])
                    {
                        case 0x00:
                            if (frameAux[2] == 0)
                                LogManager.Add(guarita, LogTipo.Sucesso, $"Dispositivo cadastrado com sucesso");
                            else if (frameAux[2] == 1)
                                LogManager.Add(guarita, LogTipo.Sucesso, $"Dispositivo editado com sucesso");
                            else if (frameAux[2] == 4)
                                LogManager.Add(guarita, LogTipo.Sucesso, $"Dispositivo apagado com sucesso");

                            // A success finishes the queued write only when idVago is 0. With a
                            // free biometric ID in idVago the entry stays queued, so the frame 74
                            // reply can store that ID with it.
                            if (DispositivoController.idVago == 0)
                            {
                                AtualizarDispositivoModulo(true);
                            }
                            break;
                        case 0x01:
                            LogManager.Add(guarita, LogTipo.Alerta, $"Memória do Guarita cheia");
                            AtualizarDispositivoModulo(false);
                            break;
                        case 0x02:
                            LogManager.Add(guarita, LogTipo.Alerta, $"Dispositivo já existe na memória");
                            AtualizarDispositivoModulo(false);
                            break;
                        case 0x03:
                            LogManager.Add(guarita, LogTipo.Alerta, $"Dispositivo não encontrado");
                            AtualizarDispositivoModulo(false);
                            break;
                        case 0xF1:
                            LogManager.Add(guarita, LogTipo.Alerta, $"Memória de biometria cheia");
                            AtualizarDispositivoModulo(false);
                            break;

                        case 0xFE:
                            LogManager.Add(guarita, LogTipo.Alerta, $"Frame de cadastro inválido");
                            AtualizarDispositivoModulo(false);
                            break;
                    }
                }
                else if (frameAux[2] == 3)     //BIOMETRIA MESTRE - RESP. LEITURA DISPOSITIVO!!!!
                {
                    // Reply to lerDispositivo: 39 record bytes from offset 4 become 78 hex
                    // characters.
                    aux = "";
                    for (var i = 0; i < 39; i++)
                    {
                        aux += frameAux[i + 4].ToString("X2");
                    }

                    /*  
                     * Array [1] = Tipo registro(1 = bio, 2 = dig/ficha, 3 = TAG, 4 = controle remoto, 5 = TAG Moto)
                     * Array [2] a [4] = serial
                     * Array [5] = (bit 7 e 6 = unid. habit, bit 3 a 5 = m bloco, bit 0 a 2 = grupo acesso)
                     * Array [6] = grupo habit
                     * Array [7] = receptores
                     * Array [8] a [25] = identificação (18 bytes)
                     * Array [26] = devolução
                     * Array [27] = reser
                     * Array [28] = veic Marca (2 a 32), refere-se a tabela acima (2 a 255)
                     * Array [29] = cor do Veiculo
                     * Array [30] a [36] = placa do veiculo
                     */
                    try
                    {
                        var dispositivoInterpretado = IntegradorLib.interpretarDadosDispositivo(aux);
                        // The reply completes the pending read only if both serial and counter
                        // match; otherwise it is just logged as an access.
                        if (callbackLeituraDispositivo != null && callbackLeituraDispositivo.Serial == dispositivoInterpretado.Serial && callbackLeituraDispositivo.IdBiometria == Convert.ToInt32(dispositivoInterpretado.Contador))
                        {
                            callbackLeituraDispositivo.Callback.Invoke(aux, callbackLeituraDispositivo.IdMorador, callbackLeituraDispositivo.BiometriaFeature);
                            callbackLeituraDispositivo = null;
                        }
                        else
                        {
                            var identificacao = dispositivoInterpretado.Identificacao.Trim();
                            var automovel = $"{dispositivoInterpretado.Marca} - {dispositivoInterpretado.Cor} - {dispositivoInterpretado.Placa}";
                            LogManager.Add(this.guarita, LogTipo.Alerta, $"Acesso: {identificacao} - {automovel}");
                        }
                    }
                    catch (Exception exc)
                    {
                        LogManager.Add(guarita, LogTipo.Alerta, $"{exc.Message} ----- {exc.StackTrace}");
                    }
                }
            }
            else if (frameAux[1] == 70)  //CONSULTA DE DISPOSITIVOS
            {
                if (tam == 42)
                {

                    // One stored device record: 39 bytes from offset 2 in hex.
                    toutComando(false, 1);
                    aux = "";
                    for (var i = 0; i < 39; i++)
                    {
                        aux += frameAux[i + 2].ToString("X2");
                    }

                    // The record is handed to a task as state. Wait(1000) blocks the receive
                    // thread for at most one second, after which the loop goes on whether or not
                    // the task has finished.
                    Task.Factory.StartNew((object dispositivoChave) =>
                    {
                        try
                        {
                            WSAcessoV3 ws = new WSAcessoV3();
                            if (auditar || leituraDispositivosApenasQuantidade)
                            {
                                CriarListaDispModulo((string)dispositivoChave);
                            }
                            else
                            {
                                ws.gravarDadosDispositivos(GlobalVariables.Token, guarita.Ip, (string)dispositivoChave);
                            }
                        }
                        catch (Exception exc)
                        {
                            LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}");
                        }

                    }, aux).Wait(1000);
                    // After a 100 ms pause the next record is requested, or at the last one the
                    // read is closed with 0x2B and the collected list is finalized.
                    gl_contaDisp++;

                    Thread.Sleep(100);
                    if (gl_contaDisp == gl_qtDisp)
                    {
                        enviaComando(new byte[] { 0x00, 0x2B });
                        LogManager.Add(guarita, LogTipo.Sucesso, $"Leitura finalizada");
                        // The finalize flag only completes the list; the final record was already
                        // added above.
                        CriarListaDispModulo(aux, true);
                    }
                    else
                    {
                        toutComando(true, 5);
                        enviaComando(new byte[] { 0x00 });
                    }
                }
            }
            else if (frameAux[1] == 74)  //  VINCULO ID->REFERENCIA BIOMETRICA
            {

                // Reply to a 0x4A biometric link frame, from VincularBiometria, the enrollment
                // flow or ApagarTodasBiometriasMestre. idVago is read before the waiter is
                // released.
                toutComando(false, 1);
                Int32 idV = DispositivoController.idVago;

                if (this.waitManager != null)
                {
                    this.waitManager.Set();
                    this.waitManager = null;
                }
                switch (frameAux[2])
                {
                    case 0x00:
                        // Success with no queued write and no pending read is taken as the reply
                        // to ApagarTodasBiometriasMestre, which queues nothing. Otherwise it
                        // completes the oldest write with the biometric ID and, if a read callback
                        // waits, reads that ID back as type 5.
                        if (!filaComandosDispositivosPendentes.Any() && callbackLeituraDispositivo == null)
                        {
                            LogManager.Add(guarita, LogTipo.Sucesso, $"Sucesso ao apagar registros da biometria mestre");
                        }
                        else
                        {
                            LogManager.Add(guarita, LogTipo.Sucesso, $"Digital vinculada com sucesso");

                            AtualizarDispositivoModulo(true, false, idV);

                            if (callbackLeituraDispositivo != null)
                            {
                                lerDispositivo(5, "000000", callbackLeituraDispositivo.IdBiometria);
                            }
                        }

                        break;

                    case 0x03:
                        LogManager.Add(guarita, LogTipo.Alerta, $"ID não encontrado");

                        AtualizarDispositivoModulo(false);
                        break;

                    case 0x04:
                        LogManager.Add(guarita, LogTipo.Alerta, $"Sem resposta da Bio. Mestre");
                        AtualizarDispositivoModulo(false);
                        break;

                    case 0x05:
                        LogManager.Add(guarita, LogTipo.Alerta, $"ID inválido");

                        AtualizarDispositivoModulo(false);
                        break;

                    case 0xFE:
                        LogManager.Add(guarita, LogTipo.Alerta, $"Frame de digital inválido");

                        AtualizarDispositivoModulo(false);
                        break;

                    case 0xFF:
                        LogManager.Add(guarita, LogTipo.Alerta, $"Tamanho do Frame Digital inválido");

                        AtualizarDispositivoModulo(false);
                        break;
                    // Unknown codes are only logged; the queued write stays until its timeout.
                    default:
                        LogManager.Add(guarita, LogTipo.Alerta, $"Erro desconhecido: {frameAux[2].ToString("x2")}");

                        break;
                }
            }
        }
        #endregion


        /// <summary>
        /// Collects device records for an audit or a count-only read. A call with finalizado adds
        /// nothing and closes the read: a count-only read posts the totals per type, and an audit
        /// only replaces the list.
        /// </summary>
        public void CriarListaDispModulo(string dispositivo, bool finalizado = false)
        {
            if (!finalizado)
                listaDispositivos.Add(IntegradorLib.interpretarDadosDispositivo(dispositivo));
            // A progress line is logged each time the list size reaches a multiple of 100.
            if (listaDispositivos.Count % 100 == 0)
            {
                LogManager.Add(ModuloTipo.Guarita, guarita.Ip, LogTipo.Informacao, $"Processando leitura de usuários, usuários lidos: {listaDispositivos.Count().ToString()}", DateTime.Now);
            }
            if (finalizado)
            {
                if (leituraDispositivosApenasQuantidade)
                {

                    if (comandoModulo != null)
                    {
                        // Result format is type-count pairs joined by '|', ending with 99 and the
                        // total: two type 1 and three type 3 records give
                        // "1-2|2-0|3-3|4-0|5-0|6-0|7-0|99-5".
                        var mensagem = $"1-{listaDispositivos.Where(x => x.Tipo == (1).ToString()).Count()}|" +
                        $"2-{listaDispositivos.Where(x => x.Tipo == (2).ToString()).Count()}|" +
                        $"3-{listaDispositivos.Where(x => x.Tipo == (3).ToString()).Count()}|" +
                        $"4-{listaDispositivos.Where(x => x.Tipo == (4).ToString()).Count()}|" +
                        $"5-{listaDispositivos.Where(x => x.Tipo == (5).ToString()).Count()}|" +
                        $"6-{listaDispositivos.Where(x => x.Tipo == (6).ToString()).Count()}|" +
                        $"7-{listaDispositivos.Where(x => x.Tipo == (7).ToString()).Count()}|" +
                        $"99-{listaDispositivos.Count}";

                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                // Status 2, the result and the end time are set on the command
                                // before it is posted through SincronizacaoDados.
                                comandoModulo.status = 2;
                                comandoModulo.resultado = mensagem;
                                comandoModulo.dt_fim = DateTime.Now;


                                var token = SincronizacaoDados.getToken();
                                var request = new Integrador.Sincronismo.Models.Request
                                {
                                    token = GlobalVariables.Token,
                                    versao = GlobalVariables.VERSAO,
                                    data = DateTime.Now.ToString("s"),
                                    usuario = GlobalVariables.PessoaLogada?.pessoa,
                                    configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO
                                };

                                SincronizacaoDados.postComandoModulo(token, request, comandoModulo);

                                comandoModulo = null;
                            }
                            catch (Exception exc)
                            {
                                LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}", DateTime.Now);
                            }
                        }).DoNotAwait();
                    }
                    // The list is replaced right away; the posting task keeps only the message
                    // string it captured.
                    listaDispositivos = new List<MiveMexLibrary.Dispositivo>();
                }
                else
                {
                    // For an audit the list is replaced on a background task.
                    if (auditar)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            listaDispositivos = new List<MiveMexLibrary.Dispositivo>();
                        }).DoNotAwait();
                    }
                }
            }
        }

        /// <summary>
        /// Copies the command into a 2000-byte buffer and builds a checksum in the byte after it as
        /// the byte sum of all command bytes (wrapping at 256). For example, 0x00 0x0C gets 0x0C,
        /// and 3 bytes go out.
        /// </summary>
        public void enviaComando(Byte[] frameHex)
        {
            try
            {
                Byte[] frame = new Byte[2000];
                int tamanho = frameHex.Length;
                frame[tamanho] = 0x00;

                for (int i = 0; i < tamanho; i++)
                {
                    frame[i] = frameHex[i];
                    frame[tamanho] += frameHex[i];
                }

                // Single-byte commands, the 0x00 that requests the next record, are sent without
                // the checksum byte.
                if (tamanho > 1)
                    tamanho++;

                // A missing or disconnected socket starts Reconectar, which blocks this caller
                // until the link is back; the command itself is not resent.
                if (csTCP != null && csTCP.Connected)
                    csTCP.Send(frame, tamanho, System.Net.Sockets.SocketFlags.None);
                else
                {
                    LogManager.Add(guarita, LogTipo.Alerta, $"Conexão perdida, tentando reconectar...", DateTime.Now);
                    Conectado = false;
                    Reconectar();
                }
            }
            catch (Exception exc)
            {
                LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}", DateTime.Now);
            }
        }
        /// <summary>
        /// Registers (acao "U" edits, anything else registers) a device with a 42-byte 0x43 frame
        /// carrying 39 data bytes. It returns false without sending when the serial is zero, or,
        /// for type 5, when the counter is zero.
        /// </summary>
        public bool cadastrar(string acao, byte tipoDispositivo, string serial, string contador, int unidade, int bloco, int permissao, string receptor, string identificacao, byte marca, byte cor, string placa, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            byte[] dados = new byte[39];
            byte tipoEnviado = tipoDispositivo;
            // Type 5 goes out as type 3 when IP biometrics are active with a virtual card, but the
            // queue keeps the caller's type so the database update matches the stored device.
            if (tipoDispositivo == 5 && GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual))
            {
                tipoEnviado = 3;
            }
            string auxSerialHex = serial.Clone().ToString();
            // The serial is left-padded to 7 hex digits. For tipo 1, bits 24 to 27 go into the low
            // nibble of dados[0], and bits 0 to 23 go into dados[1..3].
            while (serial.Length < 7)
            {
                serial = "0" + serial;
            }
            // For example, tipo 1 with serial "1234567" gives 0x1234567, so dados[0] gets low
            // nibble 1 and dados[1..3] get 0x23, 0x45, 0x67.
            long serialNumero = long.Parse(serial, System.Globalization.NumberStyles.HexNumber);
            if (contador != null)
            {
                while (contador.Length < 4)
                {
                    contador = "0" + contador;
                }
            }
            else
            {
                // A null counter becomes "000", which parses as 0.
                contador = "000";
            }
            int contadorNumero;
            // The counter is decimal for type 5 and hex for every other type, so "0012" means 12
            // or 18 respectively.
            if (tipoEnviado == 5)
            {
                contadorNumero = Int32.Parse(contador);
            }
            else
            {
                contadorNumero = Int32.Parse(contador, System.Globalization.NumberStyles.HexNumber);
            }
            // Type 5 is identified by its counter and every other type by its serial, so the one
            // that identifies the device must be non-zero.
            if ((tipoEnviado != 5 && serialNumero != 0) || (tipoEnviado == 5 && contadorNumero != 0))
            {
                dados[0] = (byte)(((uint)tipoEnviado << 4) & 0xF0u);
                if (tipoEnviado == 5 || tipoEnviado == 7)
                {
                    dados[0] |= 0x03;
                }
                else if (tipoEnviado == 1)
                {
                    dados[0] |= (byte)((serialNumero & 0x0F000000) >> 24);
                }
                else
                {
                    dados[0] |= 0x00;
                }
                dados[1] = (byte)((serialNumero & 0x00FF0000) >> 16);
                dados[2] = (byte)((serialNumero & 0x0000FF00) >> 8);
                dados[3] = (byte)(serialNumero & 0x000000FF);
                dados[4] = (byte)((contadorNumero & 0xFF00) >> 8);
                dados[5] = (byte)(contadorNumero & 0xFF);
                // The unit number is split into hundreds and remainder: 1203 gives 12 and 3.
                dados[6] = (byte)(unidade / 100);
                dados[7] = (byte)(unidade % 100);
                // bloco is decremented before sending, so block 1 goes out as 0.
                bloco -= 1;
                dados[8] = (byte)bloco;
                dados[9] = (byte)permissao;

                // Each 'S' in receptor sets one bit, the first character being bit 0; "SNSN" gives
                // 0x05.
                var recptorArray = new BitArray(receptor.Select(x => x == 'S').ToArray());

                byte[] receptorByte = new byte[1];
                recptorArray.CopyTo(receptorByte, 0);

                dados[10] = receptorByte[0];
                if (identificacao != null)
                {
                    identificacao = identificacao.Replace("- ", "");
                }
                // Identification fills 18 bytes, padded with spaces (32) and with every "- "
                // removed first; each character is stored as its low byte.
                for (int i = 0; i < 18; i++)
                {
                    if (identificacao != null && i < identificacao.Length)
                    {
                        dados[11 + i] = (byte)identificacao[i];
                    }
                    else
                    {
                        dados[11 + i] = 32;
                    }
                }
                dados[29] = 0x00;

                dados[30] = marca;
                dados[31] = cor;
                // The plate takes 7 bytes with dashes removed, padded with spaces.
                if (placa != null)
                    placa = placa.Replace("-", "");
                for (int i = 0; i < 7; i++)
                {
                    if (placa != null && i < placa.Length)
                    {
                        dados[32 + i] = (byte)placa[i];
                    }
                    else
                    {
                        dados[32 + i] = 32;
                    }
                }
                Byte[] frame = new Byte[42];
                frame[0] = 0x00;
                frame[1] = 0x43;
                if (acao == "U")
                {
                    frame[2] = 0x01;  //ALTERAR
                }
                else
                {
                    frame[2] = 0x00;  //CADASTRAR
                }
                Buffer.BlockCopy(dados, 0, frame, 3, 39);


                // The write is queued before sending, so the reply or the timeout can always find
                // it at the head of the queue.
                filaComandosDispositivosPendentes.Enqueue(new Tuple<string, int, string>(acao, tipoDispositivo, auxSerialHex));
                toutComando(true, 5);
                enviaComando(frame);
                // The write timeout starts after the send; AtualizarDispositivoModulo stops it
                // when a reply arrives.
                IniciarTimerComandoDispositivo(true);
                return true;
            }
            else
            {
                LogManager.Add(guarita, LogTipo.Alerta, "Campo SERIAL/SENHA/ID inválido: Tipo " + tipoDispositivo.ToString() + " e serial " + serial + " e contador " + contador, DateTime.Now);
                return false;
            }
        }

        /// <summary>
        /// Requests one stored record with action 3 of the 0x43 frame. The reply is parsed in frame
        /// 67 sub-type 3, where a matching callbackLeituraDispositivo receives it.
        /// </summary>
        public bool lerDispositivo(byte tipoDispositivo, String serial, int idBiometria = 0)
        {
            Byte[] dados = new Byte[39];
            byte lTipo = tipoDispositivo;
            dados[0] = (byte)((lTipo << 4) & 0xF0);

            while (serial.Length < 7)
                serial = "0" + serial;

            long serialNumero = long.Parse(serial, System.Globalization.NumberStyles.HexNumber);
            // Types 5 and 7 set low nibble 3 in the first byte, type 1 puts serial bits 24 to 27
            // there, and other types leave it 0.
            if (lTipo == 5 || lTipo == 7)
            {
                dados[0] |= 0x03;
            }
            else if (lTipo == 1)
            {
                dados[0] |= (byte)((serialNumero & 0x0F000000) >> 24);
            }
            else
            {
                dados[0] |= 0;
            }

            dados[1] = (byte)((serialNumero & 0x00FF0000) >> 16);
            dados[2] = (byte)((serialNumero & 0x0000FF00) >> 8);
            dados[3] = (byte)(serialNumero & 0x000000FF);

            // For biometric reads the ID goes in bytes 4 and 5, big-endian.
            dados[4] = (byte)((idBiometria & 0xFF00) >> 8);
            dados[5] = (byte)(idBiometria & 0xFF);
            Byte[] frame = new Byte[42];
            frame[0] = 0x00;
            frame[1] = 0x43;
            frame[2] = 0x03;
            Buffer.BlockCopy(dados, 0, frame, 3, 39);

            toutComando(true, 5);
            enviaComando(frame);

            return true;
        }

        /// <summary>
        /// Asks for the stored-event count with eventoMarca; the frame 6 reply starts the
        /// record-by-record read.
        /// </summary>
        public void lerEventosProgressivo()
        {
            toutComando(true, 5);
            enviaComando(new byte[] { 0x00, 0x06, (byte)eventoMarca });
        }

        /// <summary>
        /// Deletes a device with action 4 of the 0x43 frame. The unit goes in bytes 6 and 7, the
        /// receptor mask is zero, and the bytes for block, permission, name and plate stay 0.
        /// </summary>
        public bool apagar(byte tipoDispositivo, String serial, string contador, int unidade, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;

            Byte[] dados = new Byte[39];
            byte tipoEnviado = tipoDispositivo;
            if (tipoDispositivo == 5 && GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual))
            {
                tipoEnviado = 3;
            }
            string auxSerialHex = serial.Clone().ToString();
            // A type 7 serial is parsed as decimal without padding; other types are padded to 7
            // hex digits. Both are parsed into an int.
            while (serial.Length < 7 && tipoDispositivo != 7)
            {
                serial = "0" + serial;
            }
            int serialNumero;
            if (tipoDispositivo != 7)
            {
                serialNumero = int.Parse(serial, System.Globalization.NumberStyles.HexNumber);
            }
            else
            {
                serialNumero = int.Parse(serial);
            }

            // A blank counter is padded to "0000", so for type 5 a blank counter fails the check
            // below.
            if (string.IsNullOrWhiteSpace(contador))
                contador = "";

            while (contador.Length < 4)
                contador = "0" + contador;

            int contadorNumero;
            if (tipoEnviado == 5)
            {
                contadorNumero = Int32.Parse(contador);
            }
            else
            {
                contadorNumero = Int32.Parse(contador, System.Globalization.NumberStyles.HexNumber);
            }

            if ((tipoEnviado != 5 && serialNumero != 0) || (tipoEnviado == 5 && contadorNumero != 0))
            {
                dados[0] = (byte)(((uint)tipoEnviado << 4) & 0xF0u);
                if (tipoEnviado == 5 || tipoEnviado == 7)
                {
                    dados[0] |= 0x03;
                }
                else if (tipoEnviado == 1)
                {
                    dados[0] |= (byte)((serialNumero & 0x0F000000) >> 24);
                }
                else
                {
                    dados[0] |= 0x00;
                }
                dados[1] = (byte)((serialNumero & 0x00FF0000) >> 16);
                dados[2] = (byte)((serialNumero & 0x0000FF00) >> 8);
                dados[3] = (byte)(serialNumero & 0x000000FF);
                dados[4] = (byte)((contadorNumero & 0xFF00) >> 8);
                dados[5] = (byte)(contadorNumero & 0xFF);
                dados[6] = (byte)(unidade / 100);
                dados[7] = (byte)(unidade % 100);
                dados[10] = 0;  //RECEPTORES = 0 PARA APAGAR

                Byte[] frame = new Byte[42];
                frame[0] = 0x00;
                frame[1] = 0x43;
                frame[2] = 0x04;  //  APAGAR CREDEN
                Buffer.BlockCopy(dados, 0, frame, 3, 39);

                // Queued as "D" before sending, for the same reply pairing as in cadastrar.
                filaComandosDispositivosPendentes.Enqueue(new Tuple<string, int, string>("D", tipoDispositivo, auxSerialHex));
                toutComando(true, 5);
                enviaComando(frame);
                IniciarTimerComandoDispositivo(true);
                return true;
            }
            else
            {
                LogManager.Add(guarita, LogTipo.Alerta, "Campo SERIAL/SENHA/ID inválido: Tipo " + tipoDispositivo.ToString() + " e serial " + serial + " e contador " + contador, DateTime.Now);
                return false;
            }
        }

        /// <summary>
        /// Starts a full read of stored devices with 0x07; the frame 7 reply reports the total. An
        /// audit flag passed here stays set on the controller for later reads.
        /// </summary>
        public void lerDispositivos(bool apenasQuantidade = false, ComandoModulo comandoModulo = null, bool auditoria = false)
        {
            if (auditoria)
            {
                auditar = true;
            }
            leituraDispositivosApenasQuantidade = apenasQuantidade;

            this.comandoModulo = comandoModulo;

            // A fresh list is made so records from an earlier read are not counted twice.
            listaDispositivos = new List<MiveMexLibrary.Dispositivo>();

            toutComando(true, 5);
            enviaComando(new byte[] { 0x00, 0x07 });
        }

        /// <summary>
        /// Asks for a free biometric ID. The frame 59 reply stores it in
        /// DispositivoController.idVago and releases this waiter.
        /// </summary>
        public void ObterIdVago(ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            {
                Byte[] frame = new Byte[4] { 0x00, 0x3B, 0x00, 0x00 };
                toutComando(true, 5);
                enviaComando(frame);
            }
        }

        /// <summary>
        /// Sends two 338-byte templates to be linked to idBiometria, using the same 682-byte layout
        /// as the enrollment flow; a null template leaves its 338 bytes as zeros. The frame 74
        /// reply releases the waiter.
        /// </summary>
        public void VincularBiometria(int idBiometria, byte[] fingerprint1, byte[] fingerprint2, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;

            Byte[] frame = new Byte[682];
            frame[0] = 0x00;
            frame[1] = 0x4A;
            frame[2] = (Byte)((idBiometria & 0xFF00) >> 8);  // Guarda ID da digital
            frame[3] = (Byte)(idBiometria & 0x00FF);
            frame[4] = 0x02;
            frame[5] = 0xA4;
            if (fingerprint1 != null)
                Buffer.BlockCopy(fingerprint1, 0, frame, 6, 338);  //Template 1
            if (fingerprint2 != null)
                Buffer.BlockCopy(fingerprint2, 0, frame, 344, 338); //Template 2

            toutComando(true, 10);
            enviaComando(frame);
        }

        /// <summary>
        /// Sends a 0x4A frame with ID 0xFFFF and zero size and no templates. The frame 74 success
        /// reply, with nothing queued, logs the erase.
        /// </summary>
        public void ApagarTodasBiometriasMestre()
        {
            var fim = new byte[682];
            fim[0] = 0x00;
            fim[1] = 0x4A;
            fim[2] = 0xFF;  // FFFF apaga todas digitais
            fim[3] = 0xFF;
            fim[4] = 0x00;  //zero 
            fim[5] = 0x00;  //zero 

            toutComando(true, 10);
            enviaComando(fim);

            return;
        }

        /// <summary>
        /// Asks the module for the stored fingerprint at idBiometria, using a 0x4B frame with the
        /// ID big-endian.
        /// </summary>
        public void LerDigital(int idBiometria)
        {
            Byte[] frame = new Byte[5];
            frame[0] = 0x00;
            frame[1] = 0x4B;
            frame[2] = 0x00;
            frame[3] = (Byte)((idBiometria & 0xFF00) >> 8);  // Guarda ID da digital
            frame[4] = (Byte)(idBiometria & 0x00FF);

            toutComando(true, 5);
            enviaComando(frame);
        }

        /// <summary>
        /// Gives the command timer 180 s, since the reply to this update arrives later than for
        /// other commands.
        /// </summary>
        public void AtualizarReceptores()
        {
            Byte[] frame = new Byte[2] { 0x00, 0x1D };
            toutComando(true, 3 * 60);
            enviaComando(frame);
        }

        /// <summary>
        /// Suppresses repeats of tipo 6 devices only. It drops remembered events more than 180 s
        /// from data, then rejects the event if the same serial, type and output is still
        /// remembered.
        /// </summary>
        private bool ValidarEvento(string tipoEvento, int tipoDispositivo, string serial, int saida, DateTime? data)
        {
            if (tipoDispositivo != 6)
            {
                return true;
            }

            // With an event at 10:00:00 remembered, the same one at 10:02:00 is 120 s away and is
            // rejected; at 10:04:00 the old entry is 240 s away, is pruned, and the new event is
            // accepted. A null data fails every comparison, so all entries are pruned.
            foreach (var ultimoEvento in listUltimosEventos.Where(x => !(x.data.GetValueOrDefault().AddSeconds(-180) <= data && x.data.GetValueOrDefault().AddSeconds(180) >= data)).ToList())
            {
                listUltimosEventos.Remove(ultimoEvento);
            }

            var listUltimosEventosComparacao = listUltimosEventos.Where(x => x.serial == serial && x.tipoEvento == tipoEvento && x.saida == saida).ToList();


            if (GlobalVariables.ID_CONDOMINIO == 40)
            {
                if (saida == 1 || saida == 2)
                {
                    if (listUltimosEventosComparacao.Any(x => x.saida == 1 || saida == 2))
                    {
                        return false;
                    }
                }
            }

            // Accepted events are remembered so that the next repeat inside the window is
            // rejected.
            var response = !listUltimosEventosComparacao.Any(x => x.saida == saida);

            if (response)
            {
                listUltimosEventos.Add(new EventoValidacao()
                {
                    tipoEvento = tipoEvento,
                    tipoDispositivo = tipoDispositivo,
                    serial = serial,
                    saida = saida,
                    data = data
                });
            }

            return response;
        }
        /// <summary>
        /// Sends 0x23 with 0xFF 0xFF and does not arm the command timer.
        /// </summary>
        public void DefinirModoRemoto()
        {
            Byte[] frame = new Byte[4] { 0x00, 0x23, 0xFF, 0xFF };
            enviaComando(frame);
        }
        /// <summary>
        /// Triggers an output. The receptor number is zero-based here, which is why
        /// ValidarAcionamentoDispositivo subtracts 1. The last byte asks the module to log an
        /// event.
        /// </summary>
        public void AcionarSaida(TipoDispositivo tipoDispositivo, Int32 recepetorNum, Int32 saida, Boolean gerarEvento)
        {
            Byte[] frame = new Byte[6];
            frame[0] = 0x00;
            frame[1] = 0x0D;
            frame[2] = (Byte)tipoDispositivo;
            frame[3] = (Byte)recepetorNum;  // RECEPTOR:  0 A 3
            frame[4] = (Byte)saida;
            if (gerarEvento)
            {
                frame[5] = 0x01;
            }
            else
            {

                frame[5] = 0x00;
            }
            enviaComando(frame);
        }

        /// <summary>
        /// Same as AcionarSaida with an extra time byte, using command 0x5C.
        /// </summary>
        public void AcionarSaidaAvancado(TipoDispositivo tipoDispositivo, Int32 recepetorNum, Int32 saida, Boolean gerarEvento, Byte tempo)
        {
            Byte[] frame = new Byte[7];
            frame[0] = 0x00;
            frame[1] = 0x5C;
            frame[2] = (Byte)tipoDispositivo;
            frame[3] = (Byte)recepetorNum;  // RECEPTOR:  0 A 3
            frame[4] = (Byte)saida;
            if (gerarEvento)
            {
                frame[5] = 0x01;
            }
            else
            {

                frame[5] = 0x00;
            }
            frame[6] = tempo;
            enviaComando(frame);
        }
        /// <summary>
        /// Request whose frame 12 reply marks the module online; KeepAlive sends it every minute.
        /// </summary>
        public void LerDataHora()
        {
            enviaComando(new byte[] { 0x00, 0x0C });
        }
        /// <summary>
        /// Writes day, month, year, hour, minute and second as BCD; 23:59:07 becomes 0x23, 0x59,
        /// 0x07. The frame 11 reply stops the 3 s timer.
        /// </summary>
        public void EscreverDataHora(DateTime? dateTime = null)
        {
            Byte[] frame = new Byte[8];
            if (dateTime == null)
            {
                dateTime = DateTime.Now;
            }

            frame[0] = 0x00;
            frame[1] = 0x0B;
            frame[2] = int2bcd(dateTime.Value.Day);
            frame[3] = int2bcd(dateTime.Value.Month);
            // The year goes as two BCD digits after subtracting 2000, so only years 2000 through
            // 2099 fit.
            frame[4] = int2bcd(dateTime.Value.Year - 2000);
            frame[5] = int2bcd(dateTime.Value.Hour);
            frame[6] = int2bcd(dateTime.Value.Minute);
            frame[7] = int2bcd(dateTime.Value.Second);
            toutComando(true, 3);
            enviaComando(frame);
        }

        /// <summary>
        /// Looks up the device by serial and type and the output by module, number, receptor number
        /// and receptor type. It returns true only when online validation is on and
        /// AcessoController authorizes; offline mode and any exception give false.
        /// </summary>
        private bool ValidarAcionamentoDispositivo(TipoDispositivo tipoDispositivo, string serial, int saida, int receptorNumero, string receptorTipo)
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {

                    var dispositivo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.serial == serial && x.tipo_id == (int)tipoDispositivo);
                    if (dispositivo == null)
                    {
                        MiveMex.Support.LogManager.Add(guarita, LogTipo.Alerta, $"Dispositivo não encontrado");
                        return false;
                    }

                    var receptorSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor.modulo_id == guarita.ModuloId && x.numero == saida && x.receptor.receptor_numero == receptorNumero && x.receptor.receptor_tipo == receptorTipo);
                    if (receptorSaida == null)
                    {
                        LogManager.Add(guarita, LogTipo.Alerta, $"Saída número {saida}, receptor tipo {receptorTipo} e número {receptorNumero} não encontrada");
                        return false;
                    }

                    var validado = false;
                    if (guarita.ValidacaoOnline)
                    {
                        validado = AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.Guarita, guarita, null);
                        if (!validado)
                            return false;

                        if (receptorSaida.aciona_rele)
                        {
                            // The relay is fired without asking the module for an event, since the
                            // caller records the event itself.
                            AcionarSaida(tipoDispositivo, receptorSaida.receptor.receptor_numero - 1, receptorSaida.rele, false);
                            LogManager.Add(guarita, LogTipo.Informacao, $"Modo online - {receptorSaida.nome}, receptor {receptorSaida.receptor.receptor_numero}, saída {receptorSaida.rele}");
                        }
                        else
                        {
                            LogManager.Add(guarita, LogTipo.Informacao, $"Modo online - Saída não aciona rele - {receptorSaida.nome}, receptor {receptorSaida.receptor.receptor_numero}, saída {receptorSaida.rele}");
                        }
                    }

                    //Alerta de visitante
                    if (dispositivo.visitante_id_local != null)
                    {
                        // A visitor device passing an output that does not close visits opens the
                        // visitor window in the main window.
                        if (!receptorSaida.baixa_visitante)
                        {
                            GlobalVariables.MainWindow.ShowNovoVisitanteWith(null, dispositivo.visitante.id_local);
                        }
                    }

                    if (guarita.ValidacaoOnline && validado)
                    {
                        return true;
                    }
                }

            }
            catch (Exception exc)
            {
                MiveMex.Support.LogManager.Add(null, LogTipo.Erro, "Erro ao validar acionamento do dispositivo: " + exc.Message + " ----- " + exc.StackTrace);
            }
            return false;
        }

        /// <summary>
        /// Settles the oldest pending device write in the database as success or failure and stops
        /// the write timeout. For a biometric write with a positive idBiometria, the module's
        /// stored ID is saved first and marked unsynchronized.
        /// </summary>
        private void AtualizarDispositivoModulo(bool sucesso, bool marcarErro = false, int idBiometria = 0)
        {
            using (var dbContext = new IntegradorDbContext())
            using (var rep = new DispositivoModuloRepository(dbContext))
            {
                // An empty queue, for example a late reply after the timeout already dequeued,
                // gives null and nothing is updated.
                var dispositivo = filaComandosDispositivosPendentes.Count > 0 ? filaComandosDispositivosPendentes.Dequeue() : null;
                IniciarTimerComandoDispositivo(false);

                if (dispositivo != null)
                {
                    // The module row is found by Ip, Porta and module type; its value is the
                    // module id used by both updates below.
                    var moduloId = dbContext.Modulo.Where(x => x.ip == this.guarita.Ip && x.porta.ToString() == this.guarita.Porta && x.modulo_tipo_id == (int?)this.guarita.Tipo).Select(x => x.modulo).FirstOrDefault();
                    if (dispositivo.Item2 == (int)TipoDispositivo.biometria && idBiometria > 0)
                    {
                        var dispositivoModulo = dbContext.DispositivoModulo.FirstOrDefault(x => x.dispositivo.ativo && x.dispositivo.tipo_id == dispositivo.Item2 && x.dispositivo.serial == dispositivo.Item3 && x.modulo_id == moduloId);
                        if (dispositivoModulo != null)
                        {
                            dispositivoModulo.equipamento_dispositivo_id = idBiometria;
                            dispositivoModulo.sincronizado = false;
                            dispositivoModulo.dt_update = DateTime.Now;
                            dbContext.SaveChanges();
                        }
                    }
                    // Item1 is the queued action, Item2 the device type and Item3 the serial as
                    // originally passed.
                    rep.AtualizarDispositivoModulo(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, dispositivo.Item2, dispositivo.Item3, moduloId, dispositivo.Item1, sucesso, null, null, marcarErro);
                }
            }
        }

        /// <summary>
        /// Pending read set up for lerDispositivo. Callback receives the record's hex text,
        /// IdMorador and BiometriaFeature when the reply matches Serial and IdBiometria.
        /// </summary>
        private class LeituraDispositivoCallback
        {
            public Action<string /*ordem buffer->leituraBiometriaLeitora*/, int /*idMorador*/, byte[] /*bioLeituraDigital*/> Callback { get; set; }
            public string Serial { get; set; }
            public int IdBiometria { get; set; }
            public int IdMorador { get; set; }
            public byte[] BiometriaFeature { get; set; }
        }
        /// <summary>
        /// Same routing as the task in the frame 70 handler: audit and count-only reads collect the
        /// record locally, and other reads send it to the web service. Exceptions are logged.
        /// </summary>
        private void GravarDadosDispositivo(object dispositivoChave)
        {
            try
            {
                WSAcessoV3 wSAcessoV3 = new WSAcessoV3();
                if (auditar || leituraDispositivosApenasQuantidade)
                {
                    CriarListaDispModulo((string)dispositivoChave);
                }
                else
                {
                    wSAcessoV3.gravarDadosDispositivos(GlobalVariables.Token, guarita.Ip, (string)dispositivoChave);
                }
            }
            catch (Exception exc)
            {
                LogManager.Add(guarita, LogTipo.Erro, $"{exc.Message} ----- {exc.StackTrace}", DateTime.Now);
            }
        }
    }
}
