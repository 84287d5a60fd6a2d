/*
 * Exchanges binary request and reply frames with a device the code calls the MIP over one TCP
 * socket. Each frame has a 22-byte header and a 16-bit byte-sum trailer, and each reply is decoded
 * by its command byte at offset 4 and its status flag at offset 5. Public methods send a request
 * and usually store a WaitManager that the reply handler releases, while shared fields such as
 * flagInicial, contador, dados and the numeroDe* counts carry each request's context into
 * TratarResposta. Connecting sends a login and a sync, then starts a one-second event poll and a
 * 60-second keep-alive, which both stop once their socket is replaced or Conectado clears. Bulk
 * reads chain one request per record from the reply handler, and write outcomes are stored in the
 * database and logged. A locked id queue lets callers take turns on record operations.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace MiveMex.Controller.Intelbras
{
    public class IntelbrasMip1000Controller : IDisposable
    {
        #region Variáveis
        /// <summary>
        /// Set by OnConnect once the socket reports connected, and cleared on each failure path and
        /// by Dispose. The event poll and the keep-alive loop run only while it is true.
        /// </summary>
        public bool Conectado { get; private set; }
        /// <summary>
        /// Id the MIP returned, from frame bytes 22..25, in its reply to a successful user
        /// inclusion.
        /// </summary>
        public int idUsuarioMip;
        /// <summary>
        /// Set true by a tag or remote search reply and cleared by the delete requests and by an
        /// invalid-id tag reply. It decides whether a delete reply is recorded and which message an
        /// inclusion logs.
        /// </summary>
        public bool existeDispositivo;
        /// <summary>
        /// Code of the last tag or remote returned by a search reply: lowercase hex text for a tag,
        /// decimal text for a remote.
        /// </summary>
        public string serialDispositivo;
        /// <summary>
        /// Remote counter from the last LER_CONTROLE_RF reply: the four bytes at frame offset 26,
        /// read little-endian and turned into decimal text.
        /// </summary>
        public string contadorMip;
        /// <summary>
        /// Waiter of the request in flight. The reply handler calls Set on it and clears the field
        /// in the same step, so a later reply does not release it again.
        /// </summary>
        private WaitManager waitManager;
        /// <summary>
        /// Local device id stored with the database update when a write reply arrives; the audit's
        /// delete calls pass 0.
        /// </summary>
        private int dispositivoIdLocal;
        /// <summary>
        /// Id on the MIP of the record being written, set by the include and alter methods: the
        /// given id, or the synced count + 1 for an inclusion. It is stored with the database
        /// update.
        /// </summary>
        private int idEquipamento;
        /// <summary>
        /// The current socket. Loops started for a connection compare their own socket with this
        /// field and stop once a reconnect replaces it.
        /// </summary>
        private System.Net.Sockets.Socket csTCP;
        /// <summary>
        /// Record counts from the last sync reply, at frame offsets 34 (tags), 26 (users), 38
        /// (remotes) and 22 (events). They bound the chained reads and give the id of a new record
        /// as count + 1. For events, count + 1 is the id the poll asks for next.
        /// </summary>
        private int numeroDeChaveiros;
        private int numeroDeUsuarios;
        private int numeroDeControles;
        private int numeroDeEventos;
        /// <summary>
        /// Four code bytes copied from frame offset 22 of a LER_CONTROLE_RF reply. LerControleRf
        /// turns them into text and then clears the field.
        /// </summary>
        public byte[] arrayCodigo;
        private byte[] timestamp;
        /// <summary>
        /// Id of the next record in a chained read, starting at 1. The search methods write it into
        /// dados as the requested id.
        /// </summary>
        private int contador = 1;
        /// <summary>
        /// When false, tag and remote search replies do not request the next record, so a single
        /// read stops after one reply.
        /// </summary>
        private bool contar = true;
        /// <summary>
        /// Kept true by LerControleRf's polling loop until a successful LER_CONTROLE_RF reply or
        /// the loop's 10-second limit clears it.
        /// </summary>
        private bool lendo;
        /// <summary>
        /// Records accumulated by search replies. LerDispositivos clears all three lists first and
        /// returns copies of them.
        /// </summary>
        private List<Controle> listControle = new List<Controle>();
        private List<Tag> listTag = new List<Tag>();
        private List<Usuario> listUsuario = new List<Usuario>();
        /// <summary>
        /// Operation of the last request: search, include, alter or delete. The reply's flag byte
        /// carries only a status, so this field decides how a MANUTENIR_* reply is read.
        /// </summary>
        private FlagMip1000 flagInicial;
        /// <summary>
        /// Four-byte request buffer reused by each chained search. VerificarEBuscar or
        /// BuscarDispositivos must allocate it before a search method writes into it.
        /// </summary>
        private byte[] dados;
        /// <summary>
        /// Set by a successful sync reply. Callers clear it before sending and then poll it with a
        /// 10-second limit.
        /// </summary>
        private bool leu;
        /// <summary>
        /// Receive buffer for each BeginReceive. Its 2000 bytes match the upper bound that
        /// recepcaoResposta accepts.
        /// </summary>
        private byte[] gl_RecTCPBuff = new byte[2000];
        private System.Threading.Tasks.Task taskKeepAlive;
        /// <summary>
        /// Keeps a second Reconectar call from starting another retry loop while one runs,
        /// including the call Conectar makes from its own catch block.
        /// </summary>
        private bool reconectando;
        // o controlador foi parado (módulo removido): nenhuma reconexão começa mais
        private bool encerrado;
        /// <summary>
        /// Connection settings (Ip, Porta, Login, Senha, Tipo, ModuloId), also passed as the module
        /// to every log entry.
        /// </summary>
        private IntelbrasMip1000 intelbrasMip1000;
        #endregion

        #region Model
        /// <summary>
        /// A user record decoded from a MANUTENIR_USUARIO search reply. Fields filled through
        /// BitConverter.ToString hold hyphen-separated hex pairs of the reversed bytes, so bytes 01
        /// 02 become "02-01".
        /// </summary>
        public class Usuario
        {
            public int id { get; set; }
            public string cpf { get; set; }
            public string rg { get; set; }
            public int nivelAcesso { get; set; }
            /// <summary>
            /// True when the reply's status byte is 0.
            /// </summary>
            public bool statusUser { get; set; }
            public string nome { get; set; }
            public string email { get; set; }
            public string telRes { get; set; }
            public byte[] telResC { get; set; }
            public string telCel { get; set; }
            public byte[] telCelC { get; set; }
            public string senhaUsuario { get; set; }
            public DateTime? data { get; set; }
            public string apto { get; set; }
            public byte[] aptoC { get; set; }
            public string loginMenu { get; set; }
            public string senhaMenu { get; set; }
            public byte[] dispositivosLiberados { get; set; }
            public string bloco { get; set; }
            public int categoria { get; set; }
            public byte diasSemana { get; set; }
            /// <summary>
            /// Stays DateTime.MinValue when the reply's year byte is 0, and the same holds for
            /// dataFinal. horaInicial and horaFinal stay TimeSpan.Zero when their hour byte is 0.
            /// </summary>
            public DateTime dataInicial { get; set; }
            public DateTime dataFinal { get; set; }
            public TimeSpan horaInicial { get; set; }
            public TimeSpan horaFinal { get; set; }
            public string rgComplemento { get; set; }
            public string senhaSecundaria { get; set; }
        }
        /// <summary>
        /// A tag record from a MANUTENIR_TAG search reply. codigo is the four-byte little-endian
        /// code as lowercase hex, so 0x00AB12CD gives "ab12cd".
        /// </summary>
        public class Tag
        {
            public int id { get; set; }
            public int idUsuario { get; set; }
            public string codigo { get; set; }
            public bool statusTag { get; set; }
            public DateTime? data { get; set; }
            public string modeloVeiculo { get; set; }
            public string marcaVeiculo { get; set; }
            public string placaVeiculo { get; set; }
            public string corVeiculo { get; set; }
        }
        /// <summary>
        /// A remote record from a MANUTENIR_RF search reply. codigo keeps the raw integer and
        /// codigo_hexadecimal formats it.
        /// </summary>
        public class Controle
        {
            public int id { get; set; }
            public int idUsuario { get; set; }
            public int codigo { get; set; }
            /// <summary>
            /// Lowercase hex with at least two digits: 5 gives "05" and 4660 gives "1234".
            /// </summary>
            public string codigo_hexadecimal => codigo.ToString("x2");
            public bool statusRf { get; set; }
            public DateTime? data { get; set; }
            /// <summary>
            /// Read big-endian from frame bytes 41..44, unlike the little-endian ids.
            /// </summary>
            public int timestamp { get; set; }
            public bool bateriaBaixa { get; set; }
            public string modeloVeiculo { get; set; }
            public string marcaVeiculo { get; set; }
            public string placaVeiculo { get; set; }
            public string corVeiculo { get; set; }
        }
        /// <summary>
        /// An event decoded from a MANUTENIR_EVENTOS reply. Its text fields have NUL bytes removed,
        /// and codigo is the four bytes at 168..171 in reverse order, written as hex.
        /// </summary>
        public class Evento
        {
            public int id { get; set; }
            public int idUsuario { get; set; }
            public int idDispositivo { get; set; }
            public int idRecurso { get; set; }
            public int tipoRecurso { get; set; }
            public int status { get; set; }
            public DateTime? data { get; set; }
            public int idAcionamento { get; set; }
            public int tipoEvento { get; set; }
            public int categoria { get; set; }
            public string nome { get; set; }
            public string apto { get; set; }
            public string bloco { get; set; }
            public string cpf { get; set; }
            public string rg { get; set; }
            public string modelo { get; set; }
            public string marca { get; set; }
            public string placa { get; set; }
            public string cor { get; set; }
            public string rgComplemento { get; set; }
            public string codigo { get; set; }
            public int timestamp { get; set; }
            public int bateriaBaixa { get; set; }
            public int leitorEscravo { get; set; }
        }
        #endregion

        /// <summary>The users, tags and remotes read from the MIP by LerDispositivos.</summary>
        public class RelacaoDeDadosCadastrado
        {
            /// <summary>
            /// LerDispositivos fills these with copies of the controller's lists, so a later read
            /// that clears those lists does not change a result already returned.
            /// </summary>
            public List<Usuario> listUsuario { get; set; } = new List<Usuario>();
            public List<Tag> listTag { get; set; } = new List<Tag>();
            public List<Controle> listControle { get; set; } = new List<Controle>();
        }

        /// <summary>
        /// Carries the id of a tag on the MIP into ExcluirTag.
        /// </summary>
        public class DispositivoManutencao
        {
            public int IdDispositivoNoMip { get; set; }
        }

        /// <summary>
        /// Carries the id of a remote on the MIP into ExcluirControle.
        /// </summary>
        public class DispositivoManutencaoRF
        {
            public int IdRf { get; set; }
        }

        /// <summary>Serial of a tag or remote presented at the MIP that the MIP has no record of.</summary>
        public event Action<string> EventoDispositivoNaoCadastradoMip;

        /// <summary>
        /// Ids of operations waiting for their turn, in arrival order. The list is also the lock
        /// and Monitor object for the three queue methods.
        /// </summary>
        private readonly List<int> filaOperacoes = new List<int>();
        /// <summary>
        /// Time of the last reply other than an event poll. LerDispositivos treats 3 s without one
        /// as the end of a chain of reads.
        /// </summary>
        private DateTime ultimaResposta;
        /// <summary>
        /// Capture id given to LerTemplateBiometrico, passed on with the template when its reply
        /// arrives.
        /// </summary>
        private int idCapturaBiometria;

        /// <summary>
        /// Only stores the settings; nothing is sent until Conectar is called.
        /// </summary>
        public IntelbrasMip1000Controller(IntelbrasMip1000 intelbrasMip1000)
        {
            this.intelbrasMip1000 = intelbrasMip1000;
        }

        public IntelbrasMip1000 GetMip1000()
        {
            return intelbrasMip1000;
        }

        /// <summary>
        /// Starts a non-blocking connect that OnConnect finishes on a pool thread. An Ip or Porta
        /// that does not parse throws from Parse and lands in the catch, which logs the error and
        /// enters the retry loop.
        /// </summary>
        public void Conectar()
        {
            if (!Conectado)
            {
                try
                {
                    csTCP = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork, System.Net.Sockets.SocketType.Stream, System.Net.Sockets.ProtocolType.Tcp);
                    System.Net.IPEndPoint endPoint = new System.Net.IPEndPoint(System.Net.IPAddress.Parse(intelbrasMip1000.Ip), int.Parse(intelbrasMip1000.Porta));

                    csTCP.Blocking = false;
                    csTCP.SendTimeout = 5000;
                    csTCP.ReceiveTimeout = 5000;

                    AsyncCallback onconnect = new AsyncCallback(OnConnect);
                    // The socket itself is the async state, so OnConnect and the receive callbacks
                    // work on the connection they were started for, even after csTCP changes.
                    csTCP.BeginConnect(endPoint, onconnect, csTCP);
                }
                catch (Exception ex)
                {
                    Conectado = false;
                    LogManager.Add(intelbrasMip1000, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    LogManager.AddLogModuloStatus(intelbrasMip1000, ModuloStatus.DESCONECTADO, ex);

                    // Blocks this thread in the retry loop, or returns at once if a loop is
                    // already running.
                    Reconectar();
                }
            }
            else
            {
                Conectado = false;
                LogManager.Add(this.intelbrasMip1000, LogTipo.ERRO, "Não foi possível conectar");
                LogManager.AddLogModuloStatus(intelbrasMip1000, ModuloStatus.DESCONECTADO, null, "Não foi possível conectar");

                Reconectar();
            }
        }

        /// <summary>
        /// Runs when BeginConnect completes, and the order of its steps matters. Receiving starts
        /// before anything is sent so no reply is missed. The sync reply sets numeroDeEventos,
        /// which the event loop uses for its first request, and the 3-second sleep gives that reply
        /// time to arrive first.
        /// </summary>
        public void OnConnect(IAsyncResult ar)
        {
            // Socket was the passed in object
            System.Net.Sockets.Socket sock = (System.Net.Sockets.Socket)ar.AsyncState;

            try
            {
                // Connected is false when the attempt failed. That case is logged and enters the
                // retry loop on this callback thread.
                if (sock.Connected)
                {
                    SetupReceiveCallback(sock);
                    Conectado = true;
                    SolicitarLogin();
                    VerificarSincronismo();
                    System.Threading.Thread.Sleep(3000);
                    // The loop gets this socket so it ends once a reconnect replaces csTCP.
                    System.Threading.Tasks.Task.Factory.StartNew(() => ManutenirEventos(sock));
                    LogManager.Add(this.intelbrasMip1000, LogTipo.INFORMACAO, "Conectado ao Mip 1000");
                    LogManager.AddLogModuloStatus(intelbrasMip1000, ModuloStatus.CONECTADO);
                    KeepAlive(sock);
                }
                else
                {
                    Conectado = false;
                    LogManager.Add(this.intelbrasMip1000, LogTipo.ERRO, "Não foi possível conectar");
                    LogManager.AddLogModuloStatus(intelbrasMip1000, ModuloStatus.DESCONECTADO, null, "Não foi possível conectar");

                    Reconectar();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(this.intelbrasMip1000, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
        }

        /// <summary>
        /// Arms one receive into gl_RecTCPBuff. OnReceiveData re-arms after each chunk, so only one
        /// receive is pending at a time.
        /// </summary>
        public void SetupReceiveCallback(System.Net.Sockets.Socket sock)
        {
            try
            {
                AsyncCallback recieveData = new AsyncCallback(OnReceiveData);
                sock.BeginReceive(gl_RecTCPBuff, 0, gl_RecTCPBuff.Length, System.Net.Sockets.SocketFlags.None, recieveData, sock);
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Each completed receive is handed to recepcaoResposta as one frame, and the next receive
        /// is armed after it. A zero-byte read means the MIP closed the connection, which leads to
        /// shutdown, close and the retry loop.
        /// </summary>
        public void OnReceiveData(IAsyncResult ar)
        {
            // Socket was the passed in object
            System.Net.Sockets.Socket sock = (System.Net.Sockets.Socket)ar.AsyncState;

            // A socket closed by Dispose or by a failure returns here without arming a new
            // receive, which ends this chain of callbacks.
            if (!sock.Connected)
            {
                return;
            }

            try
            {
                int nBytesRec = sock.EndReceive(ar);

                if (nBytesRec > 0)
                {
                    recepcaoResposta(nBytesRec, gl_RecTCPBuff);
                    SetupReceiveCallback(sock);
                }
                else
                {
                    sock.Shutdown(System.Net.Sockets.SocketShutdown.Both);
                    sock.Close();
                    Conectado = false;
                    LogManager.AddLogModuloStatus(intelbrasMip1000, ModuloStatus.DESCONECTADO);
                    Reconectar();
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);

                // These exception types end the link: Conectado is cleared and the retry loop
                // starts on this callback thread. Any other exception keeps the connection and
                // only re-arms the receive.
                if (ex is ArgumentNullException ||
                    ex is ArgumentException ||
                    ex is InvalidOperationException ||
                    ex is System.Net.Sockets.SocketException ||
                    ex is ObjectDisposedException ||
                    ex is ArgumentOutOfRangeException)
                {
                    Conectado = false;
                    Reconectar();
                }
                else
                {
                    SetupReceiveCallback(sock);
                }
            }
        }

        /// <summary>
        /// Sends a UID request every 60 seconds while this connection is the current one. A
        /// successful reply re-logs the module as connected.
        /// </summary>
        public void KeepAlive(System.Net.Sockets.Socket sock)
        {
            // The loop checks its condition only after each 60-second delay, so one more request
            // can go out after the link drops. Because the lambda is async, the stored task
            // completes at the first await while the loop goes on.
            taskKeepAlive = System.Threading.Tasks.Task.Factory.StartNew(async () =>
            {
                do
                {
                    // Sent before the first delay, so the first keep-alive goes out as soon as the
                    // connection is up.
                    ManutenirUid();
                    await System.Threading.Tasks.Task.Delay(60000);
                }
                while (Conectado && sock == csTCP);
            });
        }

        /// <summary>
        /// Retries Conectar every 60 s until OnConnect sets Conectado or Dispose sets encerrado. It
        /// runs on the caller's thread and blocks it the whole time.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando || encerrado)
            {
                return;
            }

            reconectando = true;

            do
            {
                Conectar();
                // BeginConnect completes on another thread, so Conectado can only be checked after
                // this wait. Each attempt therefore costs at least 60 s.
                System.Threading.Thread.Sleep(60000);

            } while (!Conectado && !encerrado);

            reconectando = false;
        }

        /// <summary>
        /// Accepts at least the 22-byte header and no more than the 2000-byte work buffer or the
        /// source array holds. Copying into a fresh zeroed array lets TratarResposta read fixed
        /// offsets up to 183 even for a short frame, because bytes past the received length read as
        /// 0.
        /// </summary>
        public void recepcaoResposta(int tam, byte[] frameHex)
        {
            byte[] dado = new byte[2000];
            byte[] codigo = new byte[16];

            if (tam < 22 || tam > dado.Length || tam > frameHex.Length)
            {
                LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Frame recebido com tamanho inválido: " + tam);
                return;
            }

            Buffer.BlockCopy(frameHex, 0, dado, 0, tam);

            // Tratar a resposta
            TratarResposta(dado);
        }

        /// <summary>
        /// Dispatches on the command byte at offset 4; the flag at offset 5 is a status that
        /// TratarFlag logs. For most commands a waiting caller is released at the end of its case.
        /// Replies in a chained search send the next request from here, on the receive thread.
        /// </summary>
        public void TratarResposta(byte[] frame)
        {
            FlagMip1000 resposta = TratarFlag(frame[5], frame[4]);
            // o que espera por este pedido; o que já foi liberado pode ter dado lugar ao da próxima operação
            WaitManager aguardando = waitManager;
            // the event polling answers every second, so it does not count as activity of a read
            if (frame[4] != (byte)ComandoMip1000.MANUTENIR_EVENTOS)
            {
                ultimaResposta = DateTime.Now;
            }

            switch (frame[4])
            {
                case (byte)ComandoMip1000.CONFIGURAR_DATA_HORA:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Data e hora atualizadas");
                    }
                    // Released whether or not the flag is SUCESSO; a failure shows only in the log
                    // written by TratarFlag.
                    if (waitManager != null)
                    {
                        waitManager.Set();
                        waitManager = null;
                    }
                    break;
                // On failure no template is sent, but the waiter is still released.
                case (byte)ComandoMip1000.LER_TEMPLATE_BIO_REMOTAMENTE:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        // The template follows the header; its size is the frame's data size.
                        int tamanhoTemplate = frame[18] | (frame[19] << 8);
                        // The index pairs given to Util.GetSubArray are inclusive throughout, as
                        // the four-byte ids at 22..25 show. A size of 512 (byte 18 = 0x00, byte 19
                        // = 0x02) therefore takes bytes 22..533 into the Base64 text.
                        EnviarTemplateCapturado(Convert.ToBase64String(Util.GetSubArray(frame, 22, 22 + tamanhoTemplate - 1)));
                    }
                    if (waitManager != null)
                    {
                        waitManager.Set();
                        waitManager = null;
                    }
                    break;
                // No waiter is released here, because SolicitarLogin is sent from OnConnect
                // without one.
                case (byte)ComandoMip1000.SOLICITAR_LOGIN:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Login efetuado com sucesso");
                    }
                    break;
                case (byte)ComandoMip1000.LER_CONTROLE_RF:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Controle lido com sucesso");

                        // Clearing lendo ends LerControleRf's polling loop before its 10-second
                        // limit.
                        lendo = false;
                        arrayCodigo = new byte[4];
                        timestamp = new byte[4];
                        Buffer.BlockCopy(frame, 22, arrayCodigo, 0, 4);
                        Buffer.BlockCopy(frame, 26, timestamp, 0, 4);
                        // GetSubArray 0..3 is the whole four-byte counter, read little-endian, so
                        // bytes 10 00 00 00 give "16".
                        contadorMip = BitConverter.ToInt32(Util.GetSubArray(timestamp, 0, 3), 0).ToString();
                    }
                    break;
                case (byte)ComandoMip1000.MANUTENIR_USUARIO:
                    // Letter passed to TratarRespostaGravarEditarApagar for a failed write. It
                    // stays empty for a search, so a failed user search records nothing.
                    string flagUsuario = "";
                    if (flagInicial == FlagMip1000.EXCLUIR_RECURSO)
                    {
                        flagUsuario = "D";
                    }
                    else if (flagInicial == FlagMip1000.ALTERAR_RECURSO)
                    {
                        flagUsuario = "U";
                    }
                    else if (flagInicial == FlagMip1000.INCLUIR_RECURSO)
                    {
                        flagUsuario = "I";
                    }

                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        if (flagInicial == FlagMip1000.BUSCAR_RECURSO)
                        {
                            Usuario user = new Usuario();
                            // The record starts at frame offset 22, right after the header, and
                            // each field is a fixed inclusive slice of it.
                            user.id = BitConverter.ToInt32(Util.GetSubArray(frame, 22, 25), 0);
                            user.cpf = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 26, 31)).ToArray(), 0);
                            user.rg = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 32, 35)).ToArray(), 0);
                            user.nivelAcesso = frame[36];
                            user.statusUser = frame[37] == 0;
                            // Only nome has its NUL padding removed; the other ASCII fields keep
                            // their padding bytes.
                            user.nome = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 38, 71)).Replace("\0", "");
                            user.email = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 72, 105));
                            user.telRes = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 106, 110)).ToArray(), 0);
                            user.telResC = Enumerable.Reverse(Util.GetSubArray(frame, 111, 113)).ToArray();
                            user.telCel = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 114, 119)).ToArray(), 0);
                            user.telCelC = Enumerable.Reverse(Util.GetSubArray(frame, 120, 122)).ToArray();
                            user.senhaUsuario = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 123, 124)).ToArray(), 0);
                            // The year byte guards each date. DateTime rejects year 0, so an unset
                            // all-zero date is left null instead of throwing.
                            if (frame[127] != 0)
                            {
                                user.data = new DateTime(frame[127], frame[126], frame[125], frame[128], frame[129], frame[130]);
                            }
                            user.apto = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 131, 135));
                            user.aptoC = Enumerable.Reverse(Util.GetSubArray(frame, 136, 136)).ToArray();
                            user.loginMenu = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 137, 146));
                            user.senhaMenu = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 147, 152));
                            user.dispositivosLiberados = Enumerable.Reverse(Util.GetSubArray(frame, 153, 156)).ToArray();
                            user.bloco = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 157, 161));
                            user.categoria = frame[162];
                            user.diasSemana = frame[163];
                            if (frame[166] != 0)
                            {
                                user.dataInicial = new DateTime(frame[166], frame[165], frame[164]);
                            }
                            if (frame[169] != 0)
                            {
                                user.dataFinal = new DateTime(frame[169], frame[168], frame[167]);
                            }
                            if (frame[170] != 0)
                            {
                                user.horaInicial = new TimeSpan(frame[170], frame[171], frame[172]);
                            }
                            if (frame[173] != 0)
                            {
                                user.horaFinal = new TimeSpan(frame[173], frame[174], frame[175]);
                            }
                            user.rgComplemento = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 176, 179)).ToArray(), 0);
                            user.senhaSecundaria = BitConverter.ToString(Enumerable.Reverse(Util.GetSubArray(frame, 180, 183)).ToArray(), 0);
                            listUsuario.Add(user);
                            // Chained read: with numeroDeUsuarios = 3 and contador starting at 1,
                            // the replies for ids 1, 2 and 3 each request the next id, so ids 1 to
                            // 4 are asked for, one past the count. After a reply for id 4,
                            // contador becomes 5 > 4 and the chain stops. Only a successful reply
                            // advances the chain, so an id with no record ends it there.
                            contador++;
                            if (contador <= (numeroDeUsuarios + 1))
                            {
                                ManutenirUsuarioBuscar();
                            }
                        }
                        else if (flagInicial == FlagMip1000.INCLUIR_RECURSO)
                        {
                            LogManager.Add(GetMip1000(), LogTipo.INFORMACAO, "Usuário cadastrado com sucesso");

                            this.idUsuarioMip = BitConverter.ToInt32(Util.GetSubArray(frame, 22, 25), 0);
                            TratarRespostaGravarEditarApagar(true, "I", dispositivoIdLocal, idEquipamento);
                        }
                        else if (flagInicial == FlagMip1000.EXCLUIR_RECURSO)
                        {
                            LogManager.Add(GetMip1000(), LogTipo.INFORMACAO, "Usuário excluido com sucesso");

                            TratarRespostaGravarEditarApagar(true, "D", dispositivoIdLocal, idEquipamento);
                        }
                        else if (flagInicial == FlagMip1000.ALTERAR_RECURSO)
                        {
                            LogManager.Add(GetMip1000(), LogTipo.INFORMACAO, "Usuário alterado com sucesso");
                            TratarRespostaGravarEditarApagar(true, "U", dispositivoIdLocal, idEquipamento);
                        }
                    }
                    else if (flagUsuario != "")
                    {
                        // A failed include, alter or delete is recorded as failed under the same
                        // letter.
                        TratarRespostaGravarEditarApagar(false, flagUsuario, dispositivoIdLocal, idEquipamento);
                    }
                    // Releases the caller blocked on this operation, unless already released.
                    if (waitManager != null && waitManager == aguardando)
                    {
                        // For a write, TratarRespostaGravarEditarApagar has already cleared the
                        // field, so this release only fires for searches and unmatched replies.
                        // The comparison also keeps this older reply from releasing a waiter that
                        // the next operation stored after the early release.
                        waitManager.Set();
                        waitManager = null;
                    }
                    break;
                case (byte)ComandoMip1000.MANUTENIR_TAG:
                    // Same letter mapping as for users. Here it is passed on failures of every
                    // kind, including the empty letter of a failed search.
                    string comando = "";
                    if (flagInicial == FlagMip1000.EXCLUIR_RECURSO)
                    {
                        comando = "D";
                    }
                    else if (flagInicial == FlagMip1000.ALTERAR_RECURSO)
                    {
                        comando = "U";
                    }
                    else if (flagInicial == FlagMip1000.INCLUIR_RECURSO)
                    {
                        comando = "I";
                    }

                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        if (flagInicial == FlagMip1000.BUSCAR_RECURSO)
                        {
                            Tag tag = new Tag();

                            // With contar false (a single read from BuscarDispositivos), the
                            // success is not logged and no next id is requested.
                            if (contar)
                            {
                                LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Leitura de tag realizada com sucesso");
                            }

                            tag.id = BitConverter.ToInt32(Util.GetSubArray(frame, 22, 25), 0);
                            tag.idUsuario = BitConverter.ToInt32(Util.GetSubArray(frame, 26, 29), 0);
                            tag.codigo = BitConverter.ToInt32(Util.GetSubArray(frame, 30, 33), 0).ToString("x2");
                            tag.statusTag = frame[34] == 0;
                            if (frame[37] != 0)
                            {
                                tag.data = new DateTime(frame[37], frame[36], frame[35], frame[38], frame[39], frame[40]);
                            }
                            tag.modeloVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 41, 58));
                            tag.marcaVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 59, 76));
                            tag.placaVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 77, 83));
                            tag.corVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 84, 101));
                            listTag.Add(tag);
                            existeDispositivo = true;
                            serialDispositivo = tag.codigo;
                            if (contar)
                            {
                                contador++;
                                // Same bound as the user chain: ids 1 to numeroDeChaveiros + 1 are
                                // requested.
                                if (contador <= (numeroDeChaveiros + 1))
                                {
                                    ManutenirTagBuscar();
                                }
                            }
                        }
                        else if (flagInicial == FlagMip1000.EXCLUIR_RECURSO)
                        {
                            // Exclusion is recorded only when existeDispositivo is false. Sending
                            // the delete clears it, so a lookup made before does not block it.
                            if (!existeDispositivo)
                            {
                                TratarRespostaGravarEditarApagar(true, "D", dispositivoIdLocal, idEquipamento);
                            }
                        }
                        else if (flagInicial == FlagMip1000.ALTERAR_RECURSO)
                        {
                            TratarRespostaGravarEditarApagar(true, "U", dispositivoIdLocal, idEquipamento);
                        }
                        else if (flagInicial == FlagMip1000.INCLUIR_RECURSO)
                        {
                            TratarRespostaGravarEditarApagar(true, "I", dispositivoIdLocal, idEquipamento);
                        }

                    }
                    else if (resposta == FlagMip1000.IDENTIFICADOR_INVALIDO)
                    {
                        // The failure is recorded before existeDispositivo is cleared, so an
                        // inclusion's message still reflects the earlier search.
                        LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Cartão inválido: " + resposta.ToString());

                        TratarRespostaGravarEditarApagar(false, comando, dispositivoIdLocal, idEquipamento);

                        existeDispositivo = false;
                    }
                    else
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Erro ao cadastrar dispositivo, flag: " + resposta.ToString());

                        TratarRespostaGravarEditarApagar(false, comando, dispositivoIdLocal, idEquipamento);
                    }
                    // The aguardando check keeps this reply from releasing, or resetting the
                    // counters of, a waiter that the next operation set up after
                    // TratarRespostaGravarEditarApagar released this one early.
                    if (waitManager != null && waitManager == aguardando)
                    {
                        waitManager.Set();
                        waitManager = null;
                        // Releasing the waiter also restores what a single read changed: chaining
                        // is switched back on and the counter returns to 1.
                        contar = true;
                        contador = 1;
                    }
                    break;
                // Follows the tag case, but keeps the code as an integer and also decodes the
                // counter and the battery flag.
                case (byte)ComandoMip1000.MANUTENIR_RF:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        if (flagInicial == FlagMip1000.BUSCAR_RECURSO)
                        {
                            Controle rf = new Controle();

                            LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Leitura de tag realizada com sucesso");

                            rf.id = BitConverter.ToInt32(Util.GetSubArray(frame, 22, 25), 0);
                            rf.idUsuario = BitConverter.ToInt32(Util.GetSubArray(frame, 26, 29), 0);
                            rf.codigo = BitConverter.ToInt32(Util.GetSubArray(frame, 30, 33), 0);
                            rf.statusRf = frame[34] == 0;
                            if (frame[37] != 0)
                            {
                                rf.data = new DateTime(frame[37], frame[36], frame[35], frame[38], frame[39], frame[40]);
                            }
                            rf.timestamp = BitConverter.ToInt32(Enumerable.Reverse(Util.GetSubArray(frame, 41, 44)).ToArray(), 0);
                            // True only for a byte of exactly 1.
                            rf.bateriaBaixa = frame[45] == 1;
                            rf.modeloVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 46, 63));
                            rf.marcaVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 64, 81));
                            rf.placaVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 82, 88));
                            rf.corVeiculo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 89, 106));
                            listControle.Add(rf);
                            existeDispositivo = true;
                            // Decimal text of the code here, while tag searches store hex.
                            serialDispositivo = rf.codigo.ToString();
                            if (contar)
                            {
                                contador++;
                                if (contador <= (numeroDeControles + 1))
                                {
                                    ManutenirRfBuscar();
                                }
                            }
                        }
                        // INCLUIR RECURSO
                        else if (flagInicial == FlagMip1000.INCLUIR_RECURSO)
                        {
                            TratarRespostaGravarEditarApagar(true, "I", dispositivoIdLocal, idEquipamento);
                        }
                        // ALTERAR RECURSO
                        else if (flagInicial == FlagMip1000.ALTERAR_RECURSO)
                        {
                            TratarRespostaGravarEditarApagar(true, "U", dispositivoIdLocal, idEquipamento);
                        }
                        // EXCLUIR RECURSO
                        else if (flagInicial == FlagMip1000.EXCLUIR_RECURSO)
                        {
                            // As with tags, a delete is recorded only when existeDispositivo is
                            // false; ManutenirRfExcluir clears it before sending.
                            if (!existeDispositivo)
                            {
                                TratarRespostaGravarEditarApagar(true, "D", dispositivoIdLocal, idEquipamento);
                            }
                        }
                    }
                    else if (resposta == FlagMip1000.IDENTIFICADOR_INVALIDO)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "ID inválido, não existe nenhum recurso cadastrado que corresponde ao ID informado");
                    }
                    if (waitManager != null)
                    {
                        waitManager.Set();
                        waitManager = null;
                        contar = true;
                        contador = 1;
                    }
                    break;
                case (byte)ComandoMip1000.VERIFICAR_SINCRONISMO:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Verificação de sincronismo retornou com sucesso");

                        // Each count is a four-byte little-endian integer, read in this order:
                        // events, users, biometric users, tags, remotes, then further counts. Only
                        // events, users, tags and remotes are kept in fields.
                        numeroDeEventos = BitConverter.ToInt32(Util.GetSubArray(frame, 22, 25), 0);
                        numeroDeUsuarios = BitConverter.ToInt32(Util.GetSubArray(frame, 26, 29), 0);
                        System.Int32 numeroUsuarioBio = BitConverter.ToInt32(Util.GetSubArray(frame, 30, 33), 0);
                        numeroDeChaveiros = BitConverter.ToInt32(Util.GetSubArray(frame, 34, 37), 0);
                        numeroDeControles = BitConverter.ToInt32(Util.GetSubArray(frame, 38, 41), 0);
                        System.Int32 numeroDeConfigSnapShot = BitConverter.ToInt32(Util.GetSubArray(frame, 42, 45), 0);
                        System.Int32 numeroDeCameras = BitConverter.ToInt32(Util.GetSubArray(frame, 46, 49), 0);
                        System.Int32 numeroMergeSet = BitConverter.ToInt32(Util.GetSubArray(frame, 50, 53), 0);
                        System.Int32 numeroSenhas = BitConverter.ToInt32(Util.GetSubArray(frame, 54, 57), 0);
                        System.Int32 numeroSecurityGroup = BitConverter.ToInt32(Util.GetSubArray(frame, 58, 61), 0);
                        System.Int32 numeroAutomacoes = BitConverter.ToInt32(Util.GetSubArray(frame, 62, 65), 0);
                        System.Int32 numeroEquipamentosAdicionais = BitConverter.ToInt32(Util.GetSubArray(frame, 66, 69), 0);
                        Console.WriteLine();
                        // leu is what VerificarEBuscar and LerNumeroDeRegistros poll for.
                        leu = true;
                    }
                    if (waitManager != null)
                    {
                        waitManager.Set();
                        waitManager = null;
                    }
                    break;
                case (byte)ComandoMip1000.BUSCAR_ULTIMOS_EVENTOS:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "Busca de eventos retornou com sucesso");

                        // This total is read big-endian from bytes 23..26 and is only logged.
                        int total = BitConverter.ToInt32(Enumerable.Reverse(Util.GetSubArray(frame, 23, 26)).ToArray(), 0);
                        LogManager.Add(this.GetMip1000(), LogTipo.INFORMACAO, "O dispositivo tem um total de " + total + " Eventos");
                    }
                    break;
                // Answers the once-per-second poll from ManutenirEventos, which asks for event
                // numeroDeEventos + 1.
                case (byte)ComandoMip1000.MANUTENIR_EVENTOS:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        Evento e = new Evento();
                        List<Evento> listaEventos = new List<Evento>();

                        e.id = BitConverter.ToInt32(Util.GetSubArray(frame, 22, 25), 0);
                        e.idUsuario = BitConverter.ToInt32(Util.GetSubArray(frame, 26, 29), 0);
                        e.idDispositivo = BitConverter.ToInt32(Util.GetSubArray(frame, 30, 33), 0);
                        e.idRecurso = BitConverter.ToInt32(Util.GetSubArray(frame, 34, 37), 0);
                        e.tipoRecurso = frame[38];
                        e.status = frame[39];
                        if (frame[40] != 0)
                        {
                            // Event dates carry a two-digit year, so 2000 is added: a year byte of
                            // 30 gives 2030. With a zero day byte the date stays null, and the
                            // current time is used when the event is stored.
                            e.data = new DateTime(2000 + frame[42], frame[41], frame[40], frame[43], frame[44], frame[45]);
                        }
                        e.idAcionamento = frame[46];
                        e.tipoEvento = frame[47];
                        e.categoria = frame[48];
                        e.nome = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 49, 82)).Replace("\0", "");
                        e.apto = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 83, 87)).Replace("\0", "");
                        e.bloco = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 88, 92)).Replace("\0", "");
                        e.cpf = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 93, 98)).Replace("\0", "");
                        e.rg = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 99, 102)).Replace("\0", "");
                        e.modelo = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 103, 120)).Replace("\0", "");
                        e.marca = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 121, 138)).Replace("\0", "");
                        e.placa = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 139, 145)).Replace("\0", "");
                        e.cor = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 146, 163)).Replace("\0", "");
                        e.rgComplemento = System.Text.Encoding.ASCII.GetString(Util.GetSubArray(frame, 164, 167)).Replace("\0", "");
                        // Bytes 78 56 34 12 give "12345678"; "00000000" means the event has no
                        // code.
                        e.codigo = String.Join("", Enumerable.Reverse(Util.GetSubArray(frame, 168, 171)).ToArray().Select(x => x.ToString("x2")));
                        e.timestamp = BitConverter.ToInt32(Util.GetSubArray(frame, 172, 175), 0);
                        e.bateriaBaixa = frame[176];
                        e.leitorEscravo = frame[177];

                        // A device id of 0 with a nonzero code raises
                        // EventoDispositivoNaoCadastradoMip, passing that code to subscribers.
                        if (e.idDispositivo == 0 && !string.IsNullOrEmpty(e.codigo) && e.codigo != "00000000")
                        {
                            EventoDispositivoNaoCadastradoMip?.Invoke(e.codigo);
                        }

                        // File-update and call events are not stored. Every other type goes to
                        // EventoController, with the MIP's resource type mapped by
                        // GetTipoDispositivo.
                        if (e.tipoEvento != (int)EventoTipoMip1000.EVENTO_ATUALIZACAO_ARQUIVO && e.tipoEvento != (int)EventoTipoMip1000.EVENTO_CHAMADA)
                        {
                            LogManager.Add(intelbrasMip1000, LogTipo.INFORMACAO, "Evento com id " + e.id + ", tipo " + e.tipoEvento + " e serial " + e.codigo);
                            int? idQuaviTix = null;
                            EventoController.Add(idQuaviTix, e.tipoEvento, GetTipoDispositivo(e.tipoRecurso), e.codigo, intelbrasMip1000.ModuloId, 1, "CTW", e.idDispositivo, e.data ?? DateTime.Now, true, intelbrasMip1000);
                        }

                        // Advancing only on success makes the next poll ask for the following id.
                        // After a failed poll the same id is asked for again a second later.
                        numeroDeEventos++;
                    }
                    break;
                case (byte)ComandoMip1000.MANUTENIR_UID:
                    if (resposta == FlagMip1000.SUCESSO)
                    {
                        // A keep-alive answer refreshes the module's connected status.
                        LogManager.AddLogModuloStatus(intelbrasMip1000, ModuloStatus.CONECTADO);
                    }
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Maps the MIP's resource-type byte to the program's TipoDispositivo. 1, 2, 4 and 0 are
        /// translated, and any other value passes through unchanged, so 3 stays 3.
        /// </summary>
        private static int GetTipoDispositivo(int tipoDispositivo)
        {
            switch (tipoDispositivo)
            {
                case 1:
                    return (int)TipoDispositivo.BIOMETRIA;
                case 2:
                    return (int)TipoDispositivo.TAG;
                case 4:
                    return (int)TipoDispositivo.SENHA;
                case 0:
                    return (int)TipoDispositivo.CONTROLE;
                default:
                    return tipoDispositivo;
            }
        }

        /// <summary>
        /// Logs a message for each error flag and returns the byte as FlagMip1000 unchanged,
        /// including values with no enum member. IDENTIFICADOR_INVALIDO is not logged for event
        /// polls, which repeat every second and would otherwise fill the log.
        /// </summary>
        public FlagMip1000 TratarFlag(byte flag, byte comando)
        {
            switch ((FlagMip1000)flag)
            {
                case FlagMip1000.TIMEOUT:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Timeout");
                    break;
                case FlagMip1000.FALHA:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Houve uma falha na solicitação realizada");
                    break;
                case FlagMip1000.ERRO_DADOS:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Houve uma falha de validação em algum dado interno");
                    break;
                case FlagMip1000.ERRO_CHKS:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Houve uma falha na recepção dos dados");
                    break;
                case FlagMip1000.COMANDO_INV:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "O Enumeration.Comando recebido é invalido");
                    break;
                case FlagMip1000.ESPACO_INSUFICIENTE:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "O campo de dados não possui espaço suficiente para armazenar os dados fornecidos");
                    break;
                case FlagMip1000.IDENTIFICADOR_INVALIDO:
                    if (comando != (byte)ComandoMip1000.MANUTENIR_EVENTOS)
                    {
                        LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Não existe nenhum recurso cadastrado para este ID");
                    }
                    break;
                case FlagMip1000.IDENTIFICADOR_RECUSADO:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Já existe um recurso cadastrado no sistema com o mesmo ID");
                    break;
                case FlagMip1000.AUTENTICACAO_INVALIDA:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "Usuário ou senha informados para autenticação são invalidos");
                    break;
                case FlagMip1000.IDENTIFICADOR_MIP_INVALIDO:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "O valor informado não corresponde ao ID do MIP");
                    break;
                case FlagMip1000.FLAG_INVALIDO:
                    LogManager.Add(this.GetMip1000(), LogTipo.ERRO, "O flag informado é inválido para o Enumeration.Comando solicitado");
                    break;
                case FlagMip1000.INCLUIR_RECURSO:
                    break;
                case FlagMip1000.EXCLUIR_RECURSO:
                    break;
                case FlagMip1000.ALTERAR_RECURSO:
                    break;
                case FlagMip1000.BUSCAR_RECURSO:
                    break;
                case FlagMip1000.SUCESSO:
                    break;
                case FlagMip1000.SEM_SOLICITACAO:
                    break;
                default:
                    break;
            }
            return (FlagMip1000)flag;
        }

        /// <summary>
        /// Releases the waiter first and clears the field, then writes the outcome to the database
        /// and logs it. The released caller can therefore continue while the database work is still
        /// running, and TratarResposta's later release check finds the field null.
        /// </summary>
        private void TratarRespostaGravarEditarApagar(bool sucesso, string comando, int dispositivoIdLocal, int idEquipamento)
        {
            WaitManager liberar = waitManager;
            waitManager = null;
            liberar?.Set();

            using (var dbIntegrador = new IntegradorDbContext())
            {
                // Finds the module row by Ip, by Porta compared as text, and by module type. With
                // no match, FirstOrDefault yields 0 and the update is made with module id 0.
                int moduloId = dbIntegrador.Modulo.Where(x => x.ip == this.intelbrasMip1000.Ip && x.porta.ToString() == this.intelbrasMip1000.Porta && x.modulo_tipo_id == (int)this.intelbrasMip1000.Tipo).Select(x => x.modulo).FirstOrDefault();

                using (var dispositivoModuloRepository = new DispositivoModuloRepository(dbIntegrador))
                {
                    // Records the outcome letter (I, U or D, or empty after a failed search) and
                    // the result for this device on this module, along with the MIP record id.
                    dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, moduloId, comando, sucesso, idEquipamento: idEquipamento);
                }

                if (sucesso)
                {
                    if (comando == "I")
                    {
                        // For an inclusion, existeDispositivo left true by an earlier search makes
                        // the message read as an edit.
                        if (existeDispositivo)
                        {
                            LogManager.Add(this.intelbrasMip1000, LogTipo.INFORMACAO, "Dispositivo editado com sucesso");
                        }
                        else
                        {
                            LogManager.Add(this.intelbrasMip1000, LogTipo.INFORMACAO, "Dispositivo cadastrado com sucesso");
                        }
                    }
                    else if (comando == "U")
                    {
                        LogManager.Add(this.intelbrasMip1000, LogTipo.INFORMACAO, "Dispositivo editado com sucesso");
                    }
                    else if (comando == "D")
                    {
                        LogManager.Add(this.intelbrasMip1000, LogTipo.INFORMACAO, "Dispositivo apagado com sucesso");

                        // A successful delete clears the panel id held for this device. The
                        // audit's deletes (dispositivoIdLocal 0) have no row.
                        DispositivoModulo dispositivoModulo = dbIntegrador.DispositivoModulo.FirstOrDefault(x => x.dispositivo_id_local == dispositivoIdLocal && x.modulo_id == moduloId);
                        if (dispositivoModulo != null)
                        {
                            dispositivoModulo.equipamento_dispositivo_id = null;
                            dbIntegrador.SaveChanges();
                        }
                    }
                }
                else
                {
                    if (comando == "I")
                    {
                        if (existeDispositivo)
                        {
                            LogManager.Add(this.intelbrasMip1000, LogTipo.ERRO, "Não foi possível editar o dispositivo");
                        }
                        else
                        {
                            LogManager.Add(this.intelbrasMip1000, LogTipo.ERRO, "Não foi possível cadastrar o dispositivo");
                        }
                    }
                    else if (comando == "U")
                    {
                        LogManager.Add(this.intelbrasMip1000, LogTipo.ERRO, "Não foi possível editar o dispositivo");
                    }
                    else if (comando == "D")
                    {
                        LogManager.Add(this.intelbrasMip1000, LogTipo.ERRO, "Não foi possível apagar o dispositivo");
                    }
                }
            }
        }

        /// <summary>
        /// Appends a 16-bit checksum: the plain sum of all frame bytes, low byte then high byte.
        /// Sums above 65535 keep only their low 16 bits. A frame whose bytes add up to 0x01F3 gets
        /// the trailer F3 01.
        /// </summary>
        public void EnviarComando(byte[] frameHex)
        {
            try
            {
                int tam = frameHex.Length;
                byte[] frameLRC = new byte[tam + 2];
                frameLRC[tam] = 0; // Byte0
                int somaByte = 0;
                for (int i = 0; i < tam; i++)
                {
                    frameLRC[i] = frameHex[i];
                    somaByte = somaByte + frameHex[i];
                }
                // Frames from MontarPacote are at least 22 bytes, so the whole buffer is sent: the
                // frame plus both trailer bytes. Only a frame of 0 or 1 byte would send one byte
                // fewer.
                if (tam > 1)
                {
                    tam = tam + 1;
                }
                tam = tam + 1;
                frameLRC[frameLRC.Length - 1] = (byte)((somaByte & 0xff00) >> 8);
                frameLRC[frameLRC.Length - 2] = (byte)(somaByte & 0x00ff);
                // Without a connected socket the frame is not sent, and this thread enters the
                // retry loop.
                if (csTCP != null && csTCP.Connected)
                {
                    csTCP.Send(frameLRC, tam, System.Net.Sockets.SocketFlags.None);
                }
                else
                {
                    Conectado = false;
                    Reconectar();
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(intelbrasMip1000, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
        }

        /// <summary>
        /// Builds the 22-byte header in a fresh array, so every byte not written stays 0. The id is
        /// copied from offset 6 and the password from offset 10, both as ASCII. For 162 bytes of
        /// data, the size bytes at 18..19 are A2 00.
        /// </summary>
        public void MontarPacote(ComandoMip1000 Comando, FlagMip1000 flag, string id, string senha, byte[] dados)
        {
            byte[] buff = new byte[22 + dados.Length];
            byte LSB = 0;
            byte MSB = 0;

            int tamanho = dados.Length;

            buff[0] = 0xA6; //START
            buff[1] = (byte)2; //VERSION

            //DESTINATION ADDRESS
            buff[2] = 0;
            buff[3] = 1;

            buff[4] = (byte)Comando;        //COMMAND
            buff[5] = (byte)flag;           //FLAG

            //SOURCE ADDRESS
            buff[13] = 0;
            buff[14] = 0;
            buff[15] = 0;
            buff[16] = 0;
            buff[17] = 0;

            //DATA SIZE
            LSB = (byte)(tamanho & 0xff);
            MSB = (byte)((tamanho & 0xff00) >> 8);
            buff[18] = LSB;
            buff[19] = MSB;

            buff[20] = 0; //CHKD
            buff[21] = 0; //CHKH

            byte[] Id = System.Text.Encoding.ASCII.GetBytes(id);
            byte[] Senha = System.Text.Encoding.ASCII.GetBytes(senha);

            //DATA
            Buffer.BlockCopy(Id, 0, buff, 6, Id.Length);
            Buffer.BlockCopy(Senha, 0, buff, 10, Senha.Length);
            Buffer.BlockCopy(dados, 0, buff, 22, dados.Length);

            EnviarComando(buff);
        }

        /// <summary>
        /// Sends SOLICITAR_LOGIN with one data byte of 0x01 and the configured login and password
        /// in the header.
        /// </summary>
        public void LerTagRfid(FlagMip1000 flag)
        {
            Console.WriteLine("Iniciando leitura da tag");
            byte[] dados = new byte[1]; //Buff[22]
            dados[0] = (byte)0x01;

            string id = intelbrasMip1000.Login;
            string senha = intelbrasMip1000.Senha;

            MontarPacote(ComandoMip1000.SOLICITAR_LOGIN, FlagMip1000.URGENTE, id, senha, dados);
        }

        /// <summary>
        /// First blocks on a message box, then sends LER_CONTROLE_RF every 100 ms for up to 10 s,
        /// until the reply handler clears lendo. Returns the four code bytes reversed as hex (78 56
        /// 34 12 gives "12345678"), or null when no reply arrived.
        /// </summary>
        public string LerControleRf()
        {
            byte[] dados = new byte[0];
            MessageBox.Show("Iniciando leitura do controle, pressione e segure a tecla 'B'");
            DateTime dataHora = DateTime.Now;
            lendo = true;
            while (lendo)
            {
                MontarPacote(ComandoMip1000.LER_CONTROLE_RF, FlagMip1000.URGENTE, intelbrasMip1000.Login, intelbrasMip1000.Senha, dados);
                System.Threading.Thread.Sleep(100);

                DateTime dataHoraComparacao = DateTime.Now;
                if (dataHoraComparacao >= dataHora.AddSeconds(10))
                {
                    lendo = false;
                }
            }
            string arrayControle = null;
            if (arrayCodigo != null)
            {
                arrayControle = String.Join("", Enumerable.Reverse(Util.GetSubArray(arrayCodigo, 0, 3)).ToArray().Select(x => x.ToString("x2")));
                // Cleared so a later read that times out returns null instead of this code.
                arrayCodigo = null;
            }
            return arrayControle;
        }

        public void SolicitarLogin()
        {
            // Data block of 16 bytes: the login as ASCII from offset 0 and the password as ASCII
            // from offset 10.
            byte[] dados = new byte[16]; //Buff[22]

            byte[] id = System.Text.Encoding.ASCII.GetBytes(intelbrasMip1000.Login);
            byte[] senha = System.Text.Encoding.ASCII.GetBytes(intelbrasMip1000.Senha);
            Buffer.BlockCopy(id, 0, dados, 0, id.Length);
            Buffer.BlockCopy(senha, 0, dados, 10, senha.Length);

            MontarPacote(ComandoMip1000.SOLICITAR_LOGIN, FlagMip1000.URGENTE, "1", intelbrasMip1000.Senha, dados);
        }

        /// <summary>
        /// The ref only passes the caller's WaitManager in; the sync reply releases it.
        /// </summary>
        public void VerificarSincronismo(ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            VerificarSincronismo();
        }

        public void VerificarSincronismo()
        {
            // The sync request carries 18 zero bytes of data.
            byte[] dados = new byte[18];

            MontarPacote(ComandoMip1000.VERIFICAR_SINCRONISMO, FlagMip1000.URGENTE, "", "", dados);
        }

        /// <summary>
        /// Sent by KeepAlive every 60 s with 18 zero bytes; its success reply is handled in the
        /// MANUTENIR_UID case.
        /// </summary>
        public void ManutenirUid()
        {
            byte[] dados = new byte[18];

            MontarPacote(ComandoMip1000.MANUTENIR_UID, FlagMip1000.BUSCAR_RECURSO, "", "", dados);
        }

        /// <summary>
        /// Sync must complete before the read starts, because the loop bound comes from the counts
        /// it returns. The wait lasts until the sync reply sets leu, for at most 10 seconds; with no
        /// successful reply nothing is read. The shared four-byte dados buffer is reused by every
        /// chained read.
        /// </summary>
        public void VerificarEBuscar(string tipo)
        {
            // Chains start at id 1, and with BUSCAR_RECURSO the replies are read as search
            // results.
            contador = 1;
            FlagMip1000 flagAux = FlagMip1000.BUSCAR_RECURSO;
            flagInicial = flagAux;
            // Cleared before sending so a true left by an earlier sync does not end the wait.
            leu = false;
            VerificarSincronismo();

            var limite = DateTime.Now.AddSeconds(10);
            while (!leu && DateTime.Now < limite)
            {
                System.Threading.Thread.Sleep(50);
            }
            if (!leu)
            {
                return;
            }
            leu = false;
            // A fresh buffer for this chain, since the search methods write the requested id into
            // dados.
            dados = new byte[4];
            if (tipo == "usuario")
            {
                ManutenirUsuarioBuscar();
            }
            else if (tipo == "tag")
            {
                ManutenirTagBuscar();
            }
            else if (tipo == "controle")
            {
                ManutenirRfBuscar();
            }
        }

        public void BuscarUltimosEventos()
        {
            Console.WriteLine("Buscando eventos");
            // Eight zero bytes of data; the reply's total is only logged.
            byte[] dados = new byte[8]; //Buff[22]

            byte[] id = System.Text.Encoding.ASCII.GetBytes("admin");
            byte[] senha = System.Text.Encoding.ASCII.GetBytes("123456");

            MontarPacote(ComandoMip1000.BUSCAR_ULTIMOS_EVENTOS, FlagMip1000.URGENTE, "", "", dados);
        }

        public void ManutenirUsuarioBuscar()
        {
            Console.WriteLine("Lendo usuários");

            // contador is written as four little-endian bytes (3 gives 03 00 00 00), so dados must
            // already be allocated.
            byte[] id = BitConverter.GetBytes(contador);

            Buffer.BlockCopy(id, 0, dados, 0, id.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_USUARIO, FlagMip1000.BUSCAR_RECURSO, "", "", dados);
        }

        /// <summary>
        /// Sets flagInicial so the reply is read as a delete. The id goes out little-endian, so 7
        /// gives 07 00 00 00.
        /// </summary>
        public void ManutenirUsuarioExcluir(int id)
        {
            Console.WriteLine("Iniciando exclusão de usuário");
            flagInicial = FlagMip1000.EXCLUIR_RECURSO;
            byte[] dados = new byte[4];
            byte[] idUsuario = BitConverter.GetBytes(id);

            Buffer.BlockCopy(idUsuario, 0, dados, 0, idUsuario.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_USUARIO, FlagMip1000.EXCLUIR_RECURSO, "", "", dados);
        }

        /// <summary>
        /// The reply is recorded on dispositivoIdLocal's entry (0 for a user that holds only tags).
        /// The password must parse as an integer to be written at offset
        /// 158, and anything else leaves that field zero. Inclusion uses the synced user count + 1
        /// as the new id.
        /// </summary>
        public void ManutenirUsuarioAlterar(FlagMip1000 flag, int idUsuario, string nomeUsuario, string blocoUsuario, string aptoUsuario, int nivelAcessoUsuario, int categoriaUsuario, ref WaitManager waitManager, string senha, int dispositivoIdLocal)
        {
            this.dispositivoIdLocal = dispositivoIdLocal;

            this.waitManager = waitManager;

            Console.WriteLine("Pegando informações do usuário");
            flagInicial = flag;
            byte[] dados = new byte[162]; //Buff[22]
            byte[] id = new byte[4];
            // An inclusion takes the synced count + 1 as the new id, so 40 users gives id 41. Any
            // other operation uses the given id.
            if (flag == FlagMip1000.INCLUIR_RECURSO)
            {
                id = BitConverter.GetBytes(numeroDeUsuarios + 1);
                idEquipamento = numeroDeUsuarios + 1;
            }
            else
            {
                id = BitConverter.GetBytes(idUsuario);
                idEquipamento = idUsuario;
            }
            byte[] nivelAcesso = BitConverter.GetBytes(nivelAcessoUsuario);
            byte[] status = BitConverter.GetBytes(0);
            byte[] nome = System.Text.Encoding.ASCII.GetBytes(nomeUsuario);
            byte[] apto = System.Text.Encoding.ASCII.GetBytes(aptoUsuario);
            byte[] diasSemana = BitConverter.GetBytes(0);
            byte[] bloco = System.Text.Encoding.ASCII.GetBytes(blocoUsuario);

            int senhaGerada;
            bool resultado = Int32.TryParse(senha, out senhaGerada);
            byte[] senhaByte = null;
            if (resultado)
            {
                // "1234" gives D2 04 00 00, which fills 158..161, the last four bytes of dados.
                senhaByte = BitConverter.GetBytes(senhaGerada);
            }
            dados[101] = 0xff;
            dados[102] = 0xff;
            dados[103] = 0xff;
            dados[131] = 0xff;
            dados[132] = 0xff;
            dados[133] = 0xff;
            dados[134] = 0xff;
            dados[140] = (byte)categoriaUsuario;
            byte telCelC = 0xff;
            dados[141] = telCelC;
            // Data offsets are the search reply's frame offsets minus 22: nome at 16 is read back
            // from frame 38, apto at 109 from 131, and bloco at 135 from 157. Each int is copied
            // as four bytes, so later copies overwrite the upper bytes of earlier ones. That
            // leaves nivelAcesso's low byte at 14 and status at 15, with nome starting at 16.
            Buffer.BlockCopy(id, 0, dados, 0, id.Length);
            Buffer.BlockCopy(nivelAcesso, 0, dados, 14, nivelAcesso.Length);
            Buffer.BlockCopy(status, 0, dados, 15, status.Length);
            Buffer.BlockCopy(nome, 0, dados, 16, nome.Length);
            Buffer.BlockCopy(apto, 0, dados, 109, apto.Length);
            Buffer.BlockCopy(diasSemana, 0, dados, 114, diasSemana.Length);
            Buffer.BlockCopy(bloco, 0, dados, 135, bloco.Length);
            if (resultado)
            {
                Buffer.BlockCopy(senhaByte, 0, dados, 158, senhaByte.Length);
            }

            MontarPacote(ComandoMip1000.MANUTENIR_USUARIO, flag, "", "", dados);
        }

        #region chaveiroTag
        /// <summary>
        /// Reads one record. The given id is requested, contar false keeps tag and remote replies
        /// from chaining, and the stored waiter is released by the reply, which also restores
        /// contar and contador.
        /// </summary>
        public void BuscarDispositivos(int contador, ref WaitManager waitManager, string tipo)
        {
            this.waitManager = waitManager;
            this.contador = contador;
            contar = false;
            flagInicial = FlagMip1000.BUSCAR_RECURSO;

            dados = new byte[4];

            if (tipo == "usuario")
            {
                ManutenirUsuarioBuscar();
            }
            else if (tipo == "tag")
            {
                ManutenirTagBuscar();
            }
            else if (tipo == "controle")
            {
                ManutenirRfBuscar();
            }
        }

        public void ManutenirTagBuscar()
        {
            Console.WriteLine("Buscando tags");

            // Same encoding as the user search: contador as four little-endian bytes in the shared
            // dados buffer.
            byte[] id = BitConverter.GetBytes(contador);

            Buffer.BlockCopy(id, 0, dados, 0, id.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_TAG, FlagMip1000.BUSCAR_RECURSO, "", "", dados);
        }

        /// <summary>
        /// Stores the waiter and local id for the reply and marks the request as a delete. The id
        /// goes out little-endian, so 7 gives 07 00 00 00.
        /// </summary>
        public void ManutenirTagExcluir(int id, ref WaitManager waitManager, int dispositivoIdLocal)
        {
            this.waitManager = waitManager;
            this.dispositivoIdLocal = dispositivoIdLocal;
            Console.WriteLine("Excluindo tag");
            flagInicial = FlagMip1000.EXCLUIR_RECURSO;
            existeDispositivo = false;
            byte[] dados = new byte[4]; //Buff[22]
            byte[] idTag = BitConverter.GetBytes(id);

            Buffer.BlockCopy(idTag, 0, dados, 0, idTag.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_TAG, FlagMip1000.EXCLUIR_RECURSO, "", "", dados);
        }

        public void ManutenirTagAlterar(FlagMip1000 flag, int id, int idUsuario, string codigo, int dispositivoIdLocal, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            this.dispositivoIdLocal = dispositivoIdLocal;

            Console.WriteLine("Pegando informações da tag");
            flagInicial = flag;
            byte[] dados = new byte[80]; //Buff[22]
            byte[] idTag = new byte[4];
            // An inclusion uses the synced tag count + 1 as the id; other operations use the given
            // id.
            if (flag == FlagMip1000.INCLUIR_RECURSO)
            {
                idTag = BitConverter.GetBytes(numeroDeChaveiros + 1);
                idEquipamento = numeroDeChaveiros + 1;
            }
            else
            {
                idTag = BitConverter.GetBytes(id);
                idEquipamento = id;
            }

            byte[] idUser = BitConverter.GetBytes(idUsuario);
            // The hex code is parsed as a 64-bit value and copied as eight bytes at 8..15, but
            // status is then copied over 12..15, so only the low four bytes remain. "1A2B3C4D"
            // leaves 4D 3C 2B 1A at 8..11, where a search reply reads it from frame 30. A non-hex
            // codigo throws FormatException out of this method before anything is sent.
            byte[] cod = BitConverter.GetBytes(Int64.Parse(codigo, System.Globalization.NumberStyles.HexNumber));
            byte[] status = BitConverter.GetBytes(0);
            DateTime date = DateTime.Now;
            dados[13] = (byte)date.Day;
            dados[14] = (byte)date.Month;
            dados[15] = (byte)date.Year;
            dados[16] = (byte)date.Hour;
            dados[17] = (byte)date.Minute;
            dados[18] = (byte)date.Second;

            Buffer.BlockCopy(idTag, 0, dados, 0, idTag.Length);
            // idUsuario goes to 4..7, which a search reply reads back from frame 26.
            Buffer.BlockCopy(idUser, 0, dados, 4, idUser.Length);
            Buffer.BlockCopy(cod, 0, dados, 8, cod.Length);
            Buffer.BlockCopy(status, 0, dados, 12, status.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_TAG, flag, "", "", dados);
        }
        #endregion

        #region controleRf
        /// <summary>
        /// Runs while its connection is the current one: it ends when the link drops (a reconnect
        /// starts a new loop) or the controller is disposed. It requests event numeroDeEventos + 1
        /// once per second; the reply handler advances the counter on success.
        /// </summary>
        public void ManutenirEventos(System.Net.Sockets.Socket sock)
        {
            Console.WriteLine("Lendo evento");
            byte[] dados = new byte[4]; //Buff[22]

            while (Conectado && sock == csTCP)
            {
                // With numeroDeEventos at 41, this asks for event 42. Each successful reply
                // increments the count, so the next pass asks for 43.
                byte[] id = BitConverter.GetBytes(numeroDeEventos + 1);

                Buffer.BlockCopy(id, 0, dados, 0, id.Length);

                MontarPacote(ComandoMip1000.MANUTENIR_EVENTOS, FlagMip1000.BUSCAR_RECURSO, "", "", dados);

                System.Threading.Thread.Sleep(1000);
            }
        }

        /// <summary>
        /// Same encoding as the tag search: contador as four little-endian bytes in dados, which
        /// VerificarEBuscar or BuscarDispositivos must have allocated.
        /// </summary>
        public void ManutenirRfBuscar()
        {
            Console.WriteLine("Lendo controles");

            byte[] id = BitConverter.GetBytes(contador);

            Buffer.BlockCopy(id, 0, dados, 0, id.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_RF, FlagMip1000.BUSCAR_RECURSO, "", "", dados);
        }

        /// <summary>
        /// Like ManutenirTagExcluir. existeDispositivo is cleared so the MANUTENIR_RF reply records
        /// the delete, and the waiter and local id are stored for that reply.
        /// </summary>
        public void ManutenirRfExcluir(int id, ref WaitManager waitManager, int dispositivoIdLocal)
        {
            this.waitManager = waitManager;
            this.dispositivoIdLocal = dispositivoIdLocal;
            flagInicial = FlagMip1000.EXCLUIR_RECURSO;
            existeDispositivo = false;
            byte[] dados = new byte[4]; //Buff[22]
            byte[] idRf = BitConverter.GetBytes(id);

            Buffer.BlockCopy(idRf, 0, dados, 0, idRf.Length);

            MontarPacote(ComandoMip1000.MANUTENIR_RF, FlagMip1000.EXCLUIR_RECURSO, "", "", dados);
        }

        public void ManutenirRfAlterar(FlagMip1000 flag, int idRf, int idUser, string modelo, string marca, string placa, string cor, string codigo, int dispositivoIdLocal, string timestamp, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            this.dispositivoIdLocal = dispositivoIdLocal;

            flagInicial = flag;
            byte[] dados = new byte[84]; //Buff[22]
            byte[] id = new byte[4];
            if (flag == FlagMip1000.INCLUIR_RECURSO)
            {
                id = BitConverter.GetBytes(numeroDeControles + 1);
                idEquipamento = numeroDeControles + 1;
            }
            else
            {
                id = BitConverter.GetBytes(idRf);
                idEquipamento = idRf;
            }

            byte[] idUsuario = BitConverter.GetBytes(idUser);
            byte[] status = BitConverter.GetBytes(0);
            // The code is parsed as hex and the counter as decimal. Text that does not parse
            // throws FormatException to the caller, and nothing is sent.
            byte[] cod = BitConverter.GetBytes(Int32.Parse(codigo, System.Globalization.NumberStyles.HexNumber));
            byte[] time = BitConverter.GetBytes(Int32.Parse(timestamp));

            DateTime date = DateTime.Now;
            dados[13] = (byte)date.Day;
            dados[14] = (byte)date.Month;
            dados[15] = (byte)date.Year;
            dados[16] = (byte)date.Hour;
            dados[17] = (byte)date.Minute;
            dados[18] = (byte)date.Second;
            byte[] naoInformado = BitConverter.GetBytes(1);
            byte[] modeloVeiculo = System.Text.Encoding.ASCII.GetBytes(modelo);
            byte[] marcaVeiculo = System.Text.Encoding.ASCII.GetBytes(marca);
            byte[] placaVeiculo = System.Text.Encoding.ASCII.GetBytes(placa);
            byte[] corVeiculo = System.Text.Encoding.ASCII.GetBytes(cor);

            // Each offset plus 22 gives the frame offset a search reply reads: code 8 to 30,
            // counter 19 to 41, modelo 24 to 46, marca 42 to 64, placa 60 to 82, cor 67 to 89.
            Buffer.BlockCopy(id, 0, dados, 0, id.Length);
            Buffer.BlockCopy(idUsuario, 0, dados, 4, idUsuario.Length);
            Buffer.BlockCopy(cod, 0, dados, 8, cod.Length);
            Buffer.BlockCopy(status, 0, dados, 12, status.Length);
            Buffer.BlockCopy(time, 0, dados, 19, time.Length);
            // The four-byte value 1 is copied to 23..26 and modelo is then copied from 24, so only
            // 01 at offset 23 is certain to remain.
            Buffer.BlockCopy(naoInformado, 0, dados, 23, naoInformado.Length);
            Buffer.BlockCopy(modeloVeiculo, 0, dados, 24, modeloVeiculo.Length);
            Buffer.BlockCopy(marcaVeiculo, 0, dados, 42, marcaVeiculo.Length);
            Buffer.BlockCopy(placaVeiculo, 0, dados, 60, placaVeiculo.Length);
            Buffer.BlockCopy(corVeiculo, 0, dados, 67, corVeiculo.Length);
            System.Threading.Thread.Sleep(2000);
            MontarPacote(ComandoMip1000.MANUTENIR_RF, flag, "", "", dados);
        }
        #endregion

        /// <summary>
        /// Reads every user, tag and remote of the MIP (a sync, then each chain of reads) and returns
        /// them; with enviarWeb each record also goes to the web service. A chain counts as finished
        /// once the MIP has been quiet for 3 s.
        /// </summary>
        public RelacaoDeDadosCadastrado LerDispositivos(ref WaitManager waitManager, bool enviarWeb)
        {
            listUsuario.Clear();
            listTag.Clear();
            listControle.Clear();
            foreach (var tipo in new[] { "usuario", "tag", "controle" })
            {
                // Each type starts with chaining switched on and a fresh quiet window.
                contar = true;
                ultimaResposta = DateTime.Now;
                VerificarEBuscar(tipo);
                var limite = DateTime.Now.AddSeconds(60);
                // Waits while replies keep coming less than 3 s apart, for at most 60 s per type.
                // Event polls do not move ultimaResposta, so they cannot keep this wait open.
                while (DateTime.Now < limite && (DateTime.Now - ultimaResposta).TotalMilliseconds < 3000)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            // The caller's waiter is released once, after all three types and before the web
            // upload.
            waitManager?.Set();
            // ToList copies are returned, so the next read's Clear does not empty this result.
            var relacao = new RelacaoDeDadosCadastrado
            {
                listUsuario = listUsuario.ToList(),
                listTag = listTag.ToList(),
                listControle = listControle.ToList()
            };
            if (enviarWeb)
            {
                EnviarDispositivosWeb(relacao);
            }
            return relacao;
        }

        private void EnviarDispositivosWeb(RelacaoDeDadosCadastrado relacao)
        {
            try
            {
                var ws = new MiveMex.WSAcesso.WSAcessoV3();
                // One call per record (users first, then tags, then remotes), each sent as its own
                // JSON object. An exception ends the remaining uploads and is logged.
                foreach (var registro in relacao.listUsuario.Cast<object>().Concat(relacao.listTag).Concat(relacao.listControle))
                {
                    ws.gravarDadosDispositivos(GlobalVariables.Token, intelbrasMip1000.Ip, Newtonsoft.Json.JsonConvert.SerializeObject(registro));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(intelbrasMip1000, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
        }

        /// <summary>Writes the MIP's tags and remotes to the audit file "ip_Leitura_credencial.txt".</summary>
        public void LerQuantidadeDispositivosArquivo(ref WaitManager waitManager)
        {
            var relacao = LerDispositivos(ref waitManager, false);
            EscreverArquivoAuditoria(relacao);
        }

        private void EscreverArquivoAuditoria(RelacaoDeDadosCadastrado relacao)
        {
            // Tags and remotes become audit entries. The owner's name comes from the user with a
            // matching id, or is null when no read user matches. Remotes use their hex code, and
            // their counter as contador_controle.
            var lista = relacao.listTag.Select(tag => new Integrador.Controller.AuditoriaController.DispositivoDevice
            {
                serial = tag.codigo,
                tipo_id = (int)TipoDispositivo.Tag,
                user_id = tag.idUsuario.ToString(),
                identificador_equipamento_id = tag.id,
                ativo = tag.statusTag,
                nome = relacao.listUsuario.FirstOrDefault(x => x.id == tag.idUsuario)?.nome
            }).Concat(relacao.listControle.Select(rf => new Integrador.Controller.AuditoriaController.DispositivoDevice
            {
                serial = rf.codigo_hexadecimal,
                contador_controle = rf.timestamp.ToString(),
                tipo_id = (int)TipoDispositivo.RF,
                user_id = rf.idUsuario.ToString(),
                identificador_equipamento_id = rf.id,
                ativo = rf.statusRf,
                nome = relacao.listUsuario.FirstOrDefault(x => x.id == rf.idUsuario)?.nome
            })).ToList();
            // The file name is a single backslash, the Ip and the suffix. The first list passed is
            // empty.
            Integrador.Controller.AuditoriaController.EscreverRelatorioAuditoria("\\" + intelbrasMip1000.Ip + "_Leitura_credencial.txt",
                new List<Integrador.Controller.AuditoriaController.DispositivoAuditoria>(), lista);
        }

        /// <summary>Answers the command with the MIP's counts: "0-users|6-tags|1-remotes".</summary>
        public void LerNumeroDeRegistros(ref WaitManager waitManager, Integrador.Sincronismo.Models.ComandoModulo comando)
        {
            leu = false;
            VerificarSincronismo(ref waitManager);
            var limite = DateTime.Now.AddSeconds(10);
            while (!leu && DateTime.Now < limite)
            {
                System.Threading.Thread.Sleep(50);
            }
            // Status 2 follows a sync reply within 10 s, 3 follows no reply. With 12 users, 30
            // tags and 4 remotes the result is "0-12|6-30|1-4".
            comando.status = leu ? 2 : 3;
            comando.resultado = leu ? "0-" + numeroDeUsuarios + "|6-" + numeroDeChaveiros + "|1-" + numeroDeControles : "Sem resposta do MIP 1000";
            comando.dt_fim = DateTime.Now;
            // Cleared again so a later caller's wait starts from false.
            leu = false;
            EnviarComandoWeb(comando);
        }

        private void EnviarComandoWeb(Integrador.Sincronismo.Models.ComandoModulo comando)
        {
            try
            {
                // Fetches a token, then posts the command with this module's Ip and the program
                // version. A failure is logged and not retried.
                Integrador.Utility.SincronizacaoDados.postComandoModulo(Integrador.Utility.SincronizacaoDados.getToken(), new Integrador.Sincronismo.Models.Request
                {
                    token = Integrador.GlobalVariables.Token,
                    data = DateTime.Now.ToString("s"),
                    versao = Integrador.GlobalVariables.VERSAO,
                    ip = intelbrasMip1000.Ip
                }, comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(intelbrasMip1000, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
        }

        /// <summary>Sets the MIP's clock: day, month, year - 2000, hour, minute, second (the layout of its event dates).</summary>
        public void AtualizarDataEHora(ref WaitManager waitManager, DateTime dataHora)
        {
            this.waitManager = waitManager;
            // A year of 2031 is sent as 31. DayOfWeek adds a seventh byte, from 0 for Sunday to 6
            // for Saturday.
            byte[] dados = new byte[] { (byte)dataHora.Day, (byte)dataHora.Month, (byte)(dataHora.Year - 2000), (byte)dataHora.Hour, (byte)dataHora.Minute, (byte)dataHora.Second, (byte)dataHora.DayOfWeek };
            MontarPacote(ComandoMip1000.CONFIGURAR_DATA_HORA, FlagMip1000.URGENTE, "", "", dados);
        }

        /// <summary>Asks reader leitora for a fingerprint; the template it returns goes to the capture idCaptura.</summary>
        public void LerTemplateBiometrico(ref WaitManager waitManager, int leitora, int idCaptura)
        {
            this.waitManager = waitManager;
            idCapturaBiometria = idCaptura;
            // The data is the reader number as a single byte. The reply's template is passed to
            // EnviarTemplateCapturado together with idCapturaBiometria.
            MontarPacote(ComandoMip1000.LER_TEMPLATE_BIO_REMOTAMENTE, FlagMip1000.URGENTE, "", "", new byte[] { (byte)leitora });
        }

        private void EnviarTemplateCapturado(string templateBase64)
        {
            // Forwards the capture id and the Base64 template to the SignalR hub.
            Integrador.Connectivity.SignalR.Hub.IntegradorHub.BiometriaCapturada(idCapturaBiometria, templateBase64);
        }

        public void ExcluirTag(ref WaitManager waitManager, DispositivoManutencao dispositivo)
        {
            // Deletes by the MIP's own id, with local device id 0.
            ManutenirTagExcluir(dispositivo.IdDispositivoNoMip, ref waitManager, 0);
        }

        /// <summary>
        /// Deletes a remote by its MIP id, with local device id 0.
        /// </summary>
        public void ExcluirControle(ref WaitManager waitManager, DispositivoManutencaoRF controle)
        {
            ManutenirRfExcluir(controle.IdRf, ref waitManager, 0);
        }

        /// <summary>
        /// Operations on MIP records take turns: an id joins the queue, waits until it is first
        /// (at most TEMPO_TIMEOUT_COMANDOS), and leaves the queue when its operation ends.
        /// </summary>
        public void AddOperacaoNaFila(int id)
        {
            lock (filaOperacoes)
            {
                // Duplicates are allowed. List.Remove takes out one occurrence, so each Add needs
                // its own Remove.
                filaOperacoes.Add(id);
            }
        }

        /// <summary>
        /// Returns true at once when the queue is empty or id is at its head, even when id was
        /// never added. Monitor.Wait releases the lock while waiting, and each PulseAll wakes this
        /// loop to check the head again against the time left.
        /// </summary>
        public bool ObterPermissaoParaOperar(int id)
        {
            var limite = DateTime.Now.AddMilliseconds(GlobalVariables.TEMPO_TIMEOUT_COMANDOS);
            lock (filaOperacoes)
            {
                while (filaOperacoes.Count > 0 && filaOperacoes[0] != id)
                {
                    var restante = limite - DateTime.Now;
                    // A timeout returns false but leaves id queued. It blocks later ids until
                    // RemoverOperacaoDaFila takes it out.
                    if (restante <= TimeSpan.Zero) return false;
                    System.Threading.Monitor.Wait(filaOperacoes, restante);
                }
                return true;
            }
        }

        public void RemoverOperacaoDaFila(int id)
        {
            lock (filaOperacoes)
            {
                filaOperacoes.Remove(id);
                // Wakes every waiter, since only the one whose id is now first may go on.
                System.Threading.Monitor.PulseAll(filaOperacoes);
            }
        }

        /// <summary>
        /// encerrado is set before the close, so the receive callback and any Reconectar reached
        /// through it return without a retry. Clearing Conectado ends the event and keep-alive
        /// loops at their next check.
        /// </summary>
        public void Dispose()
        {
            // Para o controlador: o laço de eventos e o KeepAlive terminam e não há reconexão.
            encerrado = true;
            Conectado = false;
            csTCP?.Close();
        }
    }
}
