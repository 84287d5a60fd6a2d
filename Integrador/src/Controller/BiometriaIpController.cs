/*
 * Drives a TCP link to a biometric access terminal: it builds binary command frames, sends them
 * and decodes the reply frames the terminal sends back. Each frame built here starts with 0xA5,
 * then the device id in four big-endian bytes, a command byte, a two-byte big-endian data length
 * and the data; enviarComando then writes a CRC-16 into the two trailing bytes. Replies come
 * through an async receive loop (OnConnect, then SetupReceiveCallback and OnReceiveData), which
 * rebuilds whole frames and passes each to recepcaoRespostaAsync, which branches on the reply
 * command byte and status byte. Downloads of events and users run in chunks: each reply asks for
 * the next chunk, and flags pick between a first request and a follow-up. Commands that change
 * users are matched to their replies or timeouts through a FIFO of user ids, and KeepAlive polls
 * every 30 seconds, reconnecting when the link is down.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Integrador.Utility.Extension;
using MiveMex.WSAcesso;
using MiveMexLibrary;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using Request = Integrador.Sincronismo.Models.Request;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Members run on socket callback threads, timer threads and background tasks, and they share
    /// the connection flags, the receive buffers and the pending-command queue declared at the end
    /// of the class.
    /// </summary>
    public class BiometriaIpController
    {
        /// <summary>
        /// Command codes go in byte 5 of an outgoing frame. Members with no explicit value take the
        /// previous value plus one: SET_DATE_TIME is 0x39, GET_RECORD_INFORMATION 0x3C,
        /// UPLOAD_DIGITAL 0x45, RESET_DEVICE 0x4D, MARCAR_EVENTOS_LIDOS 0x4E and CADASTRAR_USUARIO
        /// 0x73. EVENTO is matched as it stands against incoming byte 5 and is never sent.
        /// </summary>
        private enum Comando : byte
        {
            GET_DATE_TIME = 0x38,
            SET_DATE_TIME,
            GET_TCP_PARAMETERS,
            SET_TCP_PARAMETERS,
            GET_RECORD_INFORMATION,
            SET_TIME_STAMP = 0x3F,
            DOWNLOAD_EVENTOS = 0x40,
            DOWNLOAD_DIGITAL = 0x44,
            UPLOAD_DIGITAL,
            GET_DEVICE_TYPE_CODE = 0x48,
            DELETE_USUARIO = 0x4C,
            RESET_DEVICE,
            MARCAR_EVENTOS_LIDOS,
            OPEN_DOOR = 0x5E,
            EVENTO = 0xDF,
            DOWNLOAD_USUARIOS = 0x72,
            CADASTRAR_USUARIO
        }

        /// <summary>
        /// Status codes read from byte 6 of a reply. The handlers branch only on ACK_SUCCESS and
        /// ACK_NO_USER; any other status is logged as a raw number or treated as a plain failure.
        /// </summary>
        private enum ComandoRetorno : byte
        {
            ACK_SUCCESS = 0x00,
            ACK_FAIL = 0x01,
            ACK_FULL = 0x04,
            ACK_EMPTY = 0x05,
            ACK_NO_USER = 0x06,
            ACK_TIME_OUT = 0x08,
            ACK_USER_OCCUPIED = 0x0A,
            ACK_FINGER_OCCUPIED = 0x0B
        }

        /// <summary>
        /// A reply carries the request code with the high bit set, so GET_DATE_TIME (0x38) is
        /// answered as 0xB8 and DOWNLOAD_USUARIOS (0x72) as 0xF2. Comparing byte 5 against this
        /// value tells which request a frame answers.
        /// </summary>
        private static int Resposta(Comando comando)
        {
            return (int)comando | 0x80;
        }

        /// <summary>
        /// Table-driven CRC-16, bit-reflected, with start value 0xFFFF and no final XOR.
        /// enviarComando uses it to sign each outgoing frame over every byte except the two CRC
        /// slots.
        /// </summary>
        public static class Crc16
        {
            /// <summary>
            /// 0x8408 is the CCITT polynomial 0x1021 with its bits reversed, which suits the
            /// least-significant-bit-first shifting used below.
            /// </summary>
            const ushort polynomial = 0x8408;
            static readonly ushort[] table = new ushort[256];

            /// <summary>
            /// Each byte is XORed into the low byte of the running CRC to pick a table entry, and
            /// the CRC shifted right by 8 is XORed with that entry. An empty array returns the
            /// start value 0xFFFF unchanged.
            /// </summary>
            public static ushort ComputeChecksum(byte[] bytes)
            {
                ushort crc = 0xFFFF;
                for (var i = 0; i < bytes.Length; ++i)
                {
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ table[index]);
                }

                return crc;
            }

            /// <summary>
            /// The static constructor fills the 256 entries before ComputeChecksum first runs. Each
            /// entry is byte value i pushed through eight reflected shift-and-XOR steps.
            /// </summary>
            static Crc16()
            {
                ushort value;
                ushort temp;
                for (ushort i = 0; i < table.Length; ++i)
                {
                    value = 0;
                    temp = i;
                    for (byte j = 0; j < 8; ++j)
                    {
                        // The low bit of value XOR data decides whether the polynomial is applied
                        // on this shift, which is bitwise reflected CRC for a single byte starting
                        // from zero.
                        if (((value ^ temp) & 0x0001) != 0)
                        {
                            value = (ushort)((value >> 1) ^ polynomial);
                        }
                        else
                        {
                            value >>= 1;
                        }
                        temp >>= 1;
                    }
                    table[i] = value;
                }
            }
        }
        
        /// <summary>
        /// Response timeout handler for gl_Timer. System.Timers.Timer repeats by default, so
        /// disabling it here makes each arming fire once; it clears the wait cursor and logs that
        /// no reply arrived.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            gl_Timer.Enabled = false;
            Application.UseWaitCursor = false;
            LogManager.Add(biometriaIp, LogTipo.Warn, "SEM RESPOSTA do comando!", DateTime.Now);
        }

        /// <summary>
        /// Fires when a user command sent through EnviarComandoDispositivo gets no reply in time.
        /// It records a failure with an empty command letter against the oldest pending user id, as
        /// AtualizarDispositivoModulo dequeues it.
        /// </summary>
        private void TimerComandoDispositivo_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            timerComandoDispositivo.Enabled = false;
            AtualizarDispositivoModulo("", false);
        }

        /// <summary>
        /// Arms or disarms the response timeout. It first disables the timer, so calling with
        /// habilita false simply cancels it, and calling with true restarts the countdown from
        /// zero; seg is in seconds and becomes milliseconds for Interval, for example 5 becomes
        /// 5000.
        /// </summary>
        public void toutComando(bool habilita, int seg)
        {
            gl_Timer.Enabled = false;
            if (habilita)
            {
                gl_Timer.Interval = seg * 1000;
                gl_Timer.Enabled = true;
            }
        }

        /// <summary>
        /// Sends a command whose reply must be recorded against a user id. The id joins the FIFO
        /// that AtualizarDispositivoModulo consumes, and the command timeout is armed once the send
        /// succeeds.
        /// </summary>
        private void EnviarComandoDispositivo(uint usuarioId, byte[] frameHex)
        {
            // The id is queued before sending, so a reply handled on the receive thread right
            // after the send already finds it. Otherwise AtualizarDispositivoModulo would see an
            // empty queue and record nothing.
            lock (filaComandosDispositivosPendentes)
            {
                filaComandosDispositivosPendentes.Enqueue(usuarioId);
            }
            try
            {
                this.enviarComando(frameHex);
            }
            catch
            {
                // On a failed send the entry just added is withdrawn. Queue<T> has no removal by
                // index, so it is copied to a list, the last occurrence of this id is removed, and
                // the queue is rebuilt in the same order. Earlier entries for the same id stay in
                // place.
                lock (filaComandosDispositivosPendentes)
                {
                    var pendentes = filaComandosDispositivosPendentes.ToList();
                    int indice = pendentes.LastIndexOf(usuarioId);
                    if (indice >= 0)
                    {
                        pendentes.RemoveAt(indice);
                        filaComandosDispositivosPendentes.Clear();
                        pendentes.ForEach(filaComandosDispositivosPendentes.Enqueue);
                    }
                }
                // The exception still reaches the caller, and no timeout is armed, because the
                // command never left.
                throw;
            }
            IniciarTimerComandoDispositivo(true);
        }

        /// <summary>
        /// Restarts or stops the per-command timeout. Each send restarts the countdown and each
        /// handled reply stops it, whatever the number of ids still queued.
        /// </summary>
        private void IniciarTimerComandoDispositivo(bool habilitar)
        {
            timerComandoDispositivo.Enabled = false;
            if (habilitar)
            {
                // Timer.Interval is in milliseconds, so TEMPO_TIMEOUT_COMANDOS is read as
                // milliseconds here.
                timerComandoDispositivo.Interval = GlobalVariables.TEMPO_TIMEOUT_COMANDOS;
                timerComandoDispositivo.Enabled = true;
            }
        }

        /// <summary>
        /// The caller must size frameHex with two spare trailing bytes: the CRC of everything
        /// before them is written there and the whole array goes out on the socket. The caller's
        /// array is modified in place.
        /// </summary>
        public void enviarComando(byte[] frameHex)
        {
            try
            {
                int tamb = frameHex.Length;
                // Copies everything except the two CRC slots, since ComputeChecksum runs over a
                // whole array. A frame of 10 bytes is checksummed over its first 8.
                byte[] b = new byte[tamb - 2];
                for (int i = 0; i < b.Length; i++)
                {
                    b[i] = frameHex[i];
                }
                ushort crc = Crc16.ComputeChecksum(b);
                // The CRC goes in little-endian order, low byte first, unlike the big-endian
                // device id and length fields. A CRC of 0x1234 is written as 0x34 then 0x12.
                frameHex[tamb - 2] = (byte)(crc & 0xFF);
                frameHex[tamb - 1] = (byte)((crc & 0xFF00) >> 8); ;

                // When there is no socket or it is not connected, the throw below sends the
                // failure to the same logging path as a socket error.
                if (csTCP != null && csTCP.Connected)
                {
                    var count = csTCP.Send(frameHex, tamb, SocketFlags.None);
                }
                else
                {
                    throw new ArgumentException("Conexão perdida");
                }
            }
            catch (Exception e)
            {
                LogManager.Add(biometriaIp, LogTipo.Erro, "Erro ao enviar comando para biometria: " + e.Message + " ----- " + e.StackTrace, DateTime.Now);
                // Every send error is logged here and then rethrown, so callers such as KeepAlive
                // and EnviarComandoDispositivo can react.
                throw e;
            }
        }

        /// <summary>
        /// Both timers come from the field initializers and start disabled; only their Elapsed
        /// handlers are attached here.
        /// </summary>
        public BiometriaIpController(BiometriaIp biometriaIp)
        {
            this.biometriaIp = biometriaIp;
            gl_Timer.Elapsed += OnTimedEvent;

            timerComandoDispositivo.Elapsed += TimerComandoDispositivo_OnTimedEvent;
        }
        public BiometriaIp GetBiometriaIp()
        {
            return biometriaIp;
        }

        /// <summary>
        /// Completion callback for BeginConnect, with the socket in AsyncState. EndConnect throws
        /// when the connection failed, which sends control to the catch block.
        /// </summary>
        public void OnConnect(IAsyncResult ar)
        {
            Socket lsTCP = (Socket)ar.AsyncState;
            try
            {
                lsTCP.EndConnect(ar);
                csTCP = lsTCP;
                conectado = true;
                // Bytes left from an earlier connection would shift the frame boundaries, so the
                // reassembly buffer is emptied before the first read.
                gl_RecTCPPendente.Clear();
                SetupReceiveCallback(lsTCP);
                LogManager.Add(biometriaIp, LogTipo.Info, "Conectado à biometria " + biometriaIp.Ip, DateTime.Now);
                ModuloController.AddLogModuloStatus(biometriaIp, ModuloStatus.Conectado);

                // The first two requests after connecting read the model string and the record
                // counts. Their replies are handled in recepcaoRespostaAsync.
                this.GetDeviceTypeCode();


                // With no argument this also clears any comandoModulo left from before, so the
                // record-count reply after connecting is only logged and not posted.
                this.GetRecordInformation();
            }
            catch (Exception ex)
            {
                // A failure here, including a send error from either initial request, marks the
                // link as down and disposes the socket. Dispose errors are ignored so that logging
                // still happens.
                conectado = false;
                try
                {
                    lsTCP.Dispose();
                }
                catch { }
                LogManager.Add(biometriaIp, LogTipo.Erro, "FALHA FUNC. ONCONNECT - " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                ModuloController.AddLogModuloStatus(biometriaIp, ModuloStatus.Desconectado, ex);
            }
            finally
            {
                // Clearing conectando in every outcome lets ConectarCommandProtocol start a new
                // attempt on the next KeepAlive pass.
                conectando = false;
            }
        }

        /// <summary>
        /// Starts one asynchronous read into the shared 2000-byte buffer. Only one read is pending
        /// at a time, because OnReceiveData copies the bytes out before calling this again.
        /// </summary>
        public void SetupReceiveCallback(Socket sock)
        {
            try
            {
                AsyncCallback recieveData = new AsyncCallback(OnReceiveData);
                sock.BeginReceive(gl_RecTCPBuff, 0, gl_RecTCPBuff.Length, SocketFlags.None, recieveData, sock);
            }
            catch (Exception ex)
            {
                LogManager.Add(biometriaIp, LogTipo.Erro, "Erro ao receber dados da biometria: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }

        }

        /// <summary>
        /// Handles one completed read. Bytes are added to gl_RecTCPPendente, each complete frame is
        /// cut off and dispatched, and the next read is armed.
        /// </summary>
        public void OnReceiveData(IAsyncResult ar)
        {
            Socket sock = (Socket)ar.AsyncState;
            // A socket already closed by desconectar still completes its pending read; leaving
            // here skips EndReceive and does not arm another read.
            if (!sock.Connected)
                return;

            try
            {
                int nBytesRec = sock.EndReceive(ar);
                if (nBytesRec > 0)
                {
                    // Uma leitura pode trazer várias respostas ou só parte de uma: trata cada quadro completo
                    // (9 bytes de cabeçalho, os dados com o tamanho dos bytes 7 e 8, 2 de CRC) e guarda o resto
                    gl_RecTCPPendente.AddRange(gl_RecTCPBuff.Take(nBytesRec));
                    int tamQuadro;
                    // Bytes 7 and 8 are only read once 9 bytes are present. For example, with 20
                    // bytes pending and a length of 0x0006 the frame is 11 + 6 = 17 bytes: it is
                    // dispatched and the other 3 bytes wait for the next read.
                    while (gl_RecTCPPendente.Count >= 9 && gl_RecTCPPendente.Count >= (tamQuadro = 11 + (gl_RecTCPPendente[7] << 8 | gl_RecTCPPendente[8])))
                    {
                        // The copy is at least as large as the receive buffer, so handlers that
                        // read fixed offsets past the real frame end (up to 346 for a fingerprint
                        // template) get zeros instead of an index error.
                        var quadro = new byte[Math.Max(tamQuadro, gl_RecTCPBuff.Length)];
                        gl_RecTCPPendente.CopyTo(0, quadro, 0, tamQuadro);
                        gl_RecTCPPendente.RemoveRange(0, tamQuadro);
                        // The real frame length goes along as tam, since the array may be larger.
                        // The handler runs synchronously up to its first await, so frames are
                        // handled in arrival order.
                        recepcaoRespostaAsync(tamQuadro, quadro);
                    }
                    // A new read is armed only after every complete frame in hand has been
                    // handled.
                    SetupReceiveCallback(sock);

                }
                else
                {
                    // A zero-byte read means the terminal closed the connection. The timeout is
                    // cancelled, the socket closed and conectado cleared, no further read is
                    // armed, and KeepAlive notices on its next pass.
                    toutComando(false, 1);
                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                    conectado = false;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(biometriaIp, LogTipo.Erro, "Erro ao receber dados da biometria: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                ModuloController.AddLogModuloStatus(biometriaIp, ModuloStatus.Desconectado, ex);
                // Clearing obtendoEventos makes the next GetEventos send the first-request flag
                // instead of a follow-up. No new read is armed on this path.
                obtendoEventos = false;
            }

        }

        /// <summary>
        /// Blocks the calling thread until a connection succeeds. Each round closes any open link,
        /// starts an asynchronous connect, then waits 10 seconds for OnConnect to set conectado.
        /// </summary>
        private void Reconectar()
        {
            // The flag stops KeepAlive from starting a second reconnect loop while one is already
            // running.
            if (reconectando)
            {
                return;
            }

            reconectando = true;

            do
            {
                desconectar();
                ConectarCommandProtocol();
                Thread.Sleep(10000);
            }
            while (!conectado);

            reconectando = false;
        }

        /// <summary>
        /// Starts the background supervision loop. Because the loop condition is always true, the
        /// loop repeats every 30 seconds for the life of the process.
        /// </summary>
        public void KeepAlive()
        {
            // Given an async lambda, StartNew returns an outer task that completes at the lambda's
            // first await. taskKeepAlive therefore holds that outer task and does not follow the
            // loop.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    try
                    {
                        // On a live link this sends GetDateTime as a heartbeat; otherwise it
                        // starts an asynchronous connect. If neither the link is up nor a connect
                        // is pending afterwards, the connect failed at once and the blocking
                        // Reconectar takes over.
                        this.ConectarCommandProtocol();
                        if (!conectado && !conectando)
                        {
                            this.Reconectar();
                        }
                    }
                    catch (Exception)
                    {
                        // A heartbeat send that throws, for example when the socket dropped, lands
                        // here and starts the reconnect loop.
                        this.Reconectar();
                    }

                    await Task.Delay(30000);
                } while (this != null);
            });
        }

        /// <summary>
        /// Decodes one reply frame. Byte 5 is the request code with the high bit set, byte 6 the
        /// status, bytes 7 and 8 the data length, and data starts at byte 9. Being async void, it
        /// returns to OnReceiveData at its first await.
        /// </summary>
        public async void recepcaoRespostaAsync(int tam, byte[] frameHex)
        {
            // The heartbeat reply from GetDateTime is what marks the link as connected again; its
            // date and time data is not read.
            if (frameHex[5] == Resposta(Comando.GET_DATE_TIME))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    ModuloController.AddLogModuloStatus(biometriaIp, ModuloStatus.Conectado);
                    conectado = true;
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Não foi possível obter data/hora da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.SET_DATE_TIME))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Definida data/hora da biometria", DateTime.Now);
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Não foi possível definir data/hora da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.GET_TCP_PARAMETERS))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Configuração da biometria obtida com sucesso", DateTime.Now);
                    // A successful read of the TCP parameters is sent straight back through
                    // SetTcpParameteres, which copies 27 bytes from this slice and forces one byte
                    // to 0x01. Each GetTcpParameteres call therefore ends in a write.
                    this.SetTcpParameteres(MiveMex.Util.GetSubArray(frameHex, 9, 35));
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao obter configuração da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.SET_TCP_PARAMETERS))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Configuração da biometria alterada com sucesso", DateTime.Now);
                    // The dialog asks for a terminal restart after a parameter write; it opens on
                    // whatever thread is handling the reply.
                    MessageBoxPersonalizada.Show(GlobalVariables.MainWindow, "As configurações da biometria foram alteradas, reinicie a biometria.", "Atenção", "warning", "OK");
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao alterar configuração da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.GET_RECORD_INFORMATION))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    // Each count is a 24-bit big-endian number rebuilt through a hex string. Bytes
                    // 0x00, 0x01, 0x2C give "00012c", which parses as 300.
                    ulong dataUsuario = uint.Parse(frameHex[9].ToString("x2") + frameHex[10].ToString("x2") + frameHex[11].ToString("x2"), System.Globalization.NumberStyles.HexNumber);
                    ulong dataDispositivo = uint.Parse(frameHex[12].ToString("x2") + frameHex[13].ToString("x2") + frameHex[14].ToString("x2"), System.Globalization.NumberStyles.HexNumber);
                    ulong dataSenha = uint.Parse(frameHex[15].ToString("x2") + frameHex[16].ToString("x2") + frameHex[17].ToString("x2"), System.Globalization.NumberStyles.HexNumber);
                    ulong dataCartao = uint.Parse(frameHex[18].ToString("x2") + frameHex[19].ToString("x2") + frameHex[20].ToString("x2"), System.Globalization.NumberStyles.HexNumber);

                    // The result string has four "type-count" pairs joined by "|": users under
                    // type 0, then fingerprints, passwords and cards under their TipoDispositivo
                    // values.
                    string dados =
                        "0-" + dataUsuario.ToString() + "|" +
                        ((int)TipoDispositivo.IntegradorBiometria).ToString() + "-" + dataDispositivo.ToString() + "|" +
                        ((int)TipoDispositivo.IntegradorSenha).ToString() + "-" + dataSenha.ToString() + "|" +
                        ((int)TipoDispositivo.IntegradorCartao).ToString() + "-" + dataCartao.ToString();

                    LogManager.Add(biometriaIp, LogTipo.Debug, "Usuários: " + dataUsuario + ", Biometrias: " + dataDispositivo +
                        ", Senhas: " + dataSenha + ", Cartões: " + dataCartao, DateTime.Now);

                    // comandoModulo is set only when GetRecordInformation was called with a module
                    // command. The result is then posted on a background task, so the receive
                    // thread does not wait on the network.
                    if (comandoModulo != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                var wsAcesso = new WSAcessoV3();

                                // The command is marked with status 2 and given the result and end
                                // time. It is cleared after posting, so the same record is not
                                // posted twice; a failed post keeps it set.
                                comandoModulo.status = 2;
                                comandoModulo.resultado = dados;
                                comandoModulo.dt_fim = DateTime.Now;
                                var token = SincronizacaoDados.getToken();
                                var request = new Request
                                {
                                    token = GlobalVariables.Token,
                                    versao = GlobalVariables.VERSAO,
                                    data = DateTime.Now.ToString("s"),
                                    usuario = GlobalVariables.PessoaLogada?.pessoa
                                };
                                SincronizacaoDados.postComandoModulo(token, request, comandoModulo);
                                comandoModulo = null;
                            }
                            catch (Exception ex) { LogManager.Add(biometriaIp, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace, DateTime.Now); }
                        }).DoNotAwait();
                    }

                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Não foi possível obter informações", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.DOWNLOAD_EVENTOS))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    // A chunk with a count of zero ends the event download. Collection stops and
                    // whatever was gathered is sent.
                    if (frameHex[9] == 0)
                    {
                        obtendoEventos = false;

                        if (listEventoBiometria != null)
                        {
                            WSAcessoV3 wsAcesso = new WSAcessoV3();
                            // The list is moved to a local and the field nulled before the task
                            // starts, so a new download started meanwhile builds a separate list.
                            var listaEnvio = listEventoBiometria;
                            listEventoBiometria = null;
                            Task.Factory.StartNew(() =>
                            {
                                bool todosEnviados = true;
                                foreach (var evento in listaEnvio)
                                {
                                    try
                                    {
                                        wsAcesso.atualizarEvento_v2(new Requisicao { token = GlobalVariables.Token, ip = biometriaIp.Ip, usuario = GlobalVariables.PessoaLogada?.pessoa }, evento, "");
                                    }
                                    catch (Exception ex)
                                    {
                                        todosEnviados = false;
                                        LogManager.Add(biometriaIp, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                    }
                                }

                                // The terminal's events are marked as read only when every event
                                // was posted; after any failure they stay unread and come back on
                                // the next download.
                                if (todosEnviados)
                                {
                                    try
                                    {
                                        this.MarcarEventosComoLido(1);
                                    }
                                    catch (Exception ex)
                                    {
                                        LogManager.Add(biometriaIp, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                    }
                                }
                            }).DoNotAwait();

                        }

                        LogManager.Add(GetBiometriaIp(), LogTipo.Debug, "Finalizada leitura de eventos");
                    }
                    else
                    {
                        if (listEventoBiometria == null)
                        {
                            listEventoBiometria = new List<string>();
                        }

                        // The count in byte 9 is capped by the 14-byte records that fit after
                        // offset 10 in the real frame. With tam 54, (54 - 10) / 14 = 3, so a byte
                        // 9 of 24 still reads 3 events. A short frame gives 0, not a negative
                        // number.
                        int quantidadeEventos = Math.Min((int)frameHex[9], Math.Max(0, Math.Min(tam, frameHex.Length) - 10) / 14);
                        for (int i = 0; i < quantidadeEventos; i++)
                        {
                            // Each 14-byte event becomes a 28-character upper-case hex string, the
                            // form IntegradorLib.InterpretarEventoBiometria takes for real-time
                            // events.
                            var item = MiveMex.Util.GetSubArray(frameHex, 10 + (i * 14), 23 + (i * 14));
                            var stringEventoBiometria = "";
                            for (int j = 0; j < 14; j++)
                            {
                                stringEventoBiometria += item[j].ToString("X2");
                            }
                            listEventoBiometria.Add(stringEventoBiometria);
                        }
                        // Each non-empty chunk asks for the next one. obtendoEventos is already
                        // true, so the request carries the follow-up flag.
                        this.GetEventos();
                    }
                }
                else
                {
                    // On a failed status the download ends with no upload and no marking, and the
                    // next GetEventos starts over with the first-request flag.
                    obtendoEventos = false;
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao ler eventos da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.DOWNLOAD_DIGITAL))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    // The fields are copied before the task starts, because the state machine
                    // below changes them right away for the next finger.
                    int idDigitalTask = idDigital;
                    uint usuarioDigitalTask = usuarioDigital;
                    // The template slice from offset 9 to 346 is cloned, so the background upload
                    // keeps its own copy whatever happens to the frame buffer.
                    byte[] arrDigital = (byte[])MiveMex.Util.GetSubArray(frameHex, 9, 346).Clone();
                    Task.Factory.StartNew(() =>
                    {

                        WSAcessoV3 wsAcesso = new WSAcessoV3();
                        try
                        {
                            wsAcesso.atualizarDigital(biometriaIp.Ip, GlobalVariables.Token, usuarioDigitalTask, idDigitalTask, arrDigital);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(biometriaIp, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }

                    }).DoNotAwait();

                }
                else if (frameHex[6] == (int)ComandoRetorno.ACK_NO_USER)
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Erro ao ler digital " + idDigital + " do usuário " + usuarioDigital + ": usuário não encontrado", DateTime.Now);
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Erro ao ler digital " + idDigital + " do usuário " + usuarioDigital + ": " + frameHex[6], DateTime.Now);
                }

                // Each user has two fingers read in turn: a reply for finger 1, successful or not,
                // requests finger 2 for the same user, and the reply for finger 2 resets both
                // fields to 0. A reply received while idDigital is 0 changes nothing.
                if (idDigital == 1)
                {
                    idDigital = 2;
                    this.GetDigital(usuarioDigital, idDigital);
                    await Task.Delay(1000);
                }
                else if (idDigital == 2)
                {
                    usuarioDigital = 0;
                    idDigital = 0;
                }

            }
            else if (frameHex[5] == Resposta(Comando.UPLOAD_DIGITAL))
            {

                // The WaitManager from the caller is signalled so that caller can go on, then
                // dropped so a later reply cannot signal it a second time.
                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }

                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Digital vinculada com sucesso na biometria", DateTime.Now);
                    // "U" is the command letter stored for a template upload.
                    // AtualizarDispositivoModulo applies the result to the oldest pending user id.
                    this.AtualizarDispositivoModulo("U", true);
                }
                else
                {
                    if (frameHex[6] == (int)ComandoRetorno.ACK_NO_USER)
                    {
                        LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao vincular digital na biometria: Usuário não encontrado", DateTime.Now);
                    }
                    else
                    {
                        LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao vincular digital na biometria", DateTime.Now);
                    }

                    this.AtualizarDispositivoModulo("U", false);
                }
            }
            else if (frameHex[5] == Resposta(Comando.GET_DEVICE_TYPE_CODE))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Configuração da biometria obtida com sucesso", DateTime.Now);
                    // The model name is the 8 bytes from offset 9 decoded as UTF-8, with NUL
                    // padding removed, so "ABC" followed by five zero bytes becomes "ABC".
                    biometriaIp.Modelo = System.Text.Encoding.UTF8.GetString(frameHex, 9, 8).Replace("\0", "");
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao obter configuração da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.DELETE_USUARIO))
            {
                // The delete reply releases the caller the same way as the upload reply, then
                // records "D" against the oldest pending id.
                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }

                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Usuário excluído da biometria", DateTime.Now);
                    this.AtualizarDispositivoModulo("D", true);
                }
                else
                {
                    if (frameHex[6] == (int)ComandoRetorno.ACK_NO_USER)
                    {
                        LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao excluir usuário da biometria: Usuário não encontrado", DateTime.Now);
                    }
                    else
                    {
                        LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao excluir usuário da biometria: " + frameHex[6], DateTime.Now);
                    }

                    this.AtualizarDispositivoModulo("D", false);
                }
            }
            else if (frameHex[5] == Resposta(Comando.RESET_DEVICE))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Biometria resetada com sucesso", DateTime.Now);
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao resetar biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.MARCAR_EVENTOS_LIDOS))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Eventos apagados com sucesso", DateTime.Now);
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Houve um erro ao apagar eventos", DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.OPEN_DOOR))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Porta aberta com sucesso", DateTime.Now);
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Houve um erro ao abrir porta", DateTime.Now);
                }
            }
            else if (frameHex[5] == (int)Comando.EVENTO)
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    try
                    {
                        LogManager.Add(biometriaIp, LogTipo.Debug, "Recebimento de evento em real time");

                        string stringEventoBiometria = "";
                        for (int i = 0; i < 14; i++)
                        {
                            // Here the 14 event bytes start at offset 9, since no count byte comes
                            // first as in the chunked event download.
                            stringEventoBiometria += frameHex[i + 9].ToString("X2");
                        }

                        EventoBiometria eventoBiometria = IntegradorLib.InterpretarEventoBiometria(stringEventoBiometria);

                        using (var db = new IntegradorDbContext())
                        {
                            // The event belongs to the active module with this IP and port. With
                            // no match, modulo is null, reading modulo.modulo throws, the catch
                            // logs it and the event is not recorded.
                            var modulo = db.Modulo.FirstOrDefault(x => x.ip == biometriaIp.Ip && x.porta.ToString() == biometriaIp.Porta && x.ativo);

                            string serial;
                            // The serial is written in hex only when integrated biometrics are
                            // active and some terminal uses virtual cards, so 255 becomes "ff" and
                            // 10 becomes "0a"; otherwise it is written in decimal.
                            if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual == true))
                            {
                                serial = eventoBiometria.Serial.ToString("x2");
                            }
                            else
                            {
                                serial = eventoBiometria.Serial.ToString();
                            }

                            EventoController.Add(null, eventoBiometria.Tipo, (int)TipoDispositivo.IntegradorBiometria,
                                serial, modulo.modulo, eventoBiometria.Receptor,
                                eventoBiometria.ReceptorTipo, int.Parse(eventoBiometria.Saida), eventoBiometria.Data, true, biometriaIp);

                        }

                        // Clients of the SignalR hub are told to reload events only after the
                        // event was stored.
                        IntegradorHub.AtualizarEventos();
                        LogManager.Add(this.GetBiometriaIp(), LogTipo.Debug, "Acesso usuário com serial " + eventoBiometria.Serial.ToString(), DateTime.Now);
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
            }
            else if (frameHex[5] == Resposta(Comando.DOWNLOAD_USUARIOS))
            {
                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    // A count of zero ends the user download. Users are sent first, and then each
                    // user's fingerprints are requested.
                    if (frameHex[9] == 0)
                    {
                        obtendoUsuarios = false;
                        Task.Factory.StartNew(async () =>
                        {
                            WSAcessoV3 wsAcesso = new WSAcessoV3();
                            // A failed post for one user is logged and the loop moves on to the
                            // next; a null list counts as empty.
                            foreach (var usuario in listUsuarioBiometria ?? new List<string>())
                            {
                                try
                                {
                                    wsAcesso.gravarDadosDispositivos(GlobalVariables.Token, biometriaIp.Ip, usuario);
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(biometriaIp, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                }
                            }

                            // Each user starts the two-finger read by setting usuarioDigital and
                            // idDigital before requesting finger 1. The 4-second pause gives the
                            // terminal time to answer both fingers before the shared fields are
                            // overwritten for the next user.
                            foreach (var usuario in listUsuarioBiometria ?? new List<string>())
                            {
                                var usuarioBiometria = IntegradorLib.InterpretarUsuarioBiometria(usuario);
                                usuarioDigital = usuarioBiometria.UsuarioId;
                                idDigital = 1;
                                this.GetDigital(usuarioBiometria.UsuarioId, 1);

                                await Task.Delay(4000);
                            }

                            listUsuarioBiometria = null;
                            LogManager.Add(biometriaIp, LogTipo.Info, "Leitura de usuários finalizada na biometria", DateTime.Now);
                        }).DoNotAwait();
                    }
                    else
                    {
                        if (listUsuarioBiometria == null)
                        {
                            listUsuarioBiometria = new List<string>();
                        }
                        // Same capping as for events, with 40-byte records: a frame of tam 90
                        // holds (90 - 10) / 40 = 2 users whatever byte 9 says.
                        int quantidadeUsuarios = Math.Min((int)frameHex[9], Math.Max(0, Math.Min(tam, frameHex.Length) - 10) / 40);
                        for (int i = 0; i < quantidadeUsuarios; i++)
                        {
                            var item = MiveMex.Util.GetSubArray(frameHex, 10 + (i * 40), 49 + (i * 40));
                            var stringUsuarioBiometria = "";
                            for (int j = 0; j < 40; j++)
                            {
                                stringUsuarioBiometria += item[j].ToString("X2");
                            }
                            listUsuarioBiometria.Add(stringUsuarioBiometria);
                        }
                        // Asks for the next chunk. obtendoUsuarios is true now, so the request
                        // carries the follow-up flag.
                        this.GetUsuarios();
                    }
                }
                else
                {
                    obtendoUsuarios = false;
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao ler usuários na biometria: " + frameHex[6], DateTime.Now);
                }
            }
            else if (frameHex[5] == Resposta(Comando.CADASTRAR_USUARIO))
            {
                // The register reply releases the waiting caller, then records "I" against the
                // oldest pending id.
                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }

                if (frameHex[6] == (int)ComandoRetorno.ACK_SUCCESS)
                {
                    LogManager.Add(biometriaIp, LogTipo.Info, "Usuário cadastrado na biometria", DateTime.Now);
                    AtualizarDispositivoModulo("I", true);
                }
                else
                {
                    LogManager.Add(biometriaIp, LogTipo.Warn, "Ocorreu um problema ao cadastrar usuário na biometria: " + frameHex[6], DateTime.Now);

                    AtualizarDispositivoModulo("I", false);
                }
            }
        }

        /// <summary>
        /// Records one command result in the database against the oldest id in the pending FIFO,
        /// assuming replies arrive in send order. If the queue is empty, as after a reply whose
        /// timeout already fired, nothing is written.
        /// </summary>
        private void AtualizarDispositivoModulo(string comando, bool sucesso)
        {
            using (var db = new IntegradorDbContext())
            {
                using (var dispositivoDbRepository = new DispositivoModuloRepository(db))
                {
                    uint usuarioPendente;
                    lock (filaComandosDispositivosPendentes)
                    {
                        if (filaComandosDispositivosPendentes.Count == 0)
                        {
                            return;
                        }
                        // The id is taken under the lock, and the database work below runs after
                        // the lock is released.
                        usuarioPendente = filaComandosDispositivosPendentes.Dequeue();
                    }
                    int usuarioId = Convert.ToInt32(usuarioPendente);

                    // The timeout stops on every handled reply; the next EnviarComandoDispositivo
                    // arms it again.
                    IniciarTimerComandoDispositivo(false);

                    // The module is found by IP, port and terminal type; with no match, moduloId
                    // takes the default value from FirstOrDefault.
                    var moduloId = db.Modulo.Where(x => x.ip == biometriaIp.Ip && x.porta.ToString() == biometriaIp.Porta &&
                                    x.modulo_tipo_id == (int)biometriaIp.Tipo).Select(x => x.modulo).FirstOrDefault();

                    dispositivoDbRepository.AtualizarDispositivoModulo(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, (int)TipoModuloSistema.ModuloIntegrador,
                                            usuarioId.ToString(), moduloId, comando, sucesso);
                }
            }
        }

        //Comando operacionais - início
        public void GetDateTime()
        {
            // A request with no data is 10 bytes: 8 header bytes with a length of zero in bytes 6
            // and 7, and the two CRC bytes that enviarComando fills.
            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            // DeviceId goes out in big-endian order: id 0x00000102 is sent as 00 00 01 02.
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.GET_DATE_TIME; ;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);
        }
        public void SetDateTime(DateTime dateTime)
        {
            // Six data bytes at offsets 8 to 13 make the frame 8 + 6 + 2 = 16 bytes.
            byte[] frameHex = new byte[16];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.SET_DATE_TIME;
            frameHex[6] = 0x00;
            frameHex[7] = 0x06;
            // Only the last two digits of the year are sent, so a year of 2000 + n becomes n.
            frameHex[8] = (byte)(dateTime.Year % 2000);
            frameHex[9] = (byte)(dateTime.Month);
            frameHex[10] = (byte)(dateTime.Day);
            frameHex[11] = (byte)(dateTime.Hour);
            frameHex[12] = (byte)(dateTime.Minute);
            frameHex[13] = (byte)(dateTime.Second);

            this.enviarComando(frameHex);
        }
        /// <summary>
        /// Command 0x30 is sent raw; it is not in Comando, so recepcaoRespostaAsync has no branch
        /// for its reply.
        /// </summary>
        public void getInformation()
        {
            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = 0x30;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);
        }
        public void GetTcpParameteres()
        {
            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.GET_TCP_PARAMETERS;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);
        }
        /// <summary>
        /// The 27 parameter bytes fill data offsets 8 to 34 and the CRC takes 35 and 36, so
        /// tcpParameters needs at least 27 bytes or the copy throws.
        /// </summary>
        public void SetTcpParameteres(byte[] tcpParameters)
        {
            byte[] frameHex = new byte[37];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.SET_TCP_PARAMETERS;
            frameHex[6] = 0x00;
            frameHex[7] = 0x1B;

            for (int i = 0; i < 27; i++)
            {
                frameHex[8 + i] = tcpParameters[i];
            }

            // Byte 33, which held tcpParameters[25] after the copy, is set to 0x01 before sending.
            frameHex[33] = 0x01;

            this.enviarComando(frameHex);
        }
        public void GetRecordInformation(ComandoModulo comandoModulo = null)
        {
            // The stored command is what the GET_RECORD_INFORMATION reply later completes and
            // posts. A call without an argument replaces any earlier one with null.
            this.comandoModulo = comandoModulo;

            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.GET_RECORD_INFORMATION;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);
        }
        /// <summary>
        /// The time goes out as whole seconds since the base date in the code, cast to 32 bits, in
        /// big-endian order. One day after the base gives 86400 = 0x00015180, sent as 00 01 51 80.
        /// </summary>
        public void SetTimeStamp(DateTime timestamp)
        {
            DateTime dateTimeBaseBiometriaIp = new DateTime(2000, 1, 1);
            ulong segundosBiometriaIp = (UInt32)(timestamp - dateTimeBaseBiometriaIp).TotalSeconds;

            byte[] frameHex = new byte[14];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.SET_TIME_STAMP;
            frameHex[6] = 0x00;
            frameHex[7] = 0x04;
            frameHex[8] = (byte)(segundosBiometriaIp >> 24);
            frameHex[9] = (byte)(segundosBiometriaIp >> 16);
            frameHex[10] = (byte)(segundosBiometriaIp >> 8);
            frameHex[11] = (byte)(segundosBiometriaIp >> 0);

            this.enviarComando(frameHex);
        }
        /// <summary>
        /// Byte 8 is 0x01 for the first request of a download and 0x00 for follow-ups, chosen by
        /// obtendoUsuarios; byte 9 is always 8.
        /// </summary>
        public void GetUsuarios()
        {
            byte[] frameHex = new byte[12];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.DOWNLOAD_USUARIOS;
            frameHex[6] = 0x00;
            frameHex[7] = 0x02;
            frameHex[8] = (byte)(obtendoUsuarios == false ? 0x01 : 0x00);
            frameHex[9] = 8;

            this.enviarComando(frameHex);
            // The flag is set only after a send that did not throw, so a failed first request is
            // retried with the first-request flag.
            obtendoUsuarios = true;
        } 
        /// <summary>
        /// Byte 8 is 0x02 on the first request of a download and 0x00 on follow-ups, chosen by
        /// obtendoEventos; byte 9 is always 24.
        /// </summary>
        public void GetEventos()
        {
            byte[] frameHex = new byte[12];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.DOWNLOAD_EVENTOS;
            frameHex[6] = 0x00;
            frameHex[7] = 0x02;
            frameHex[8] = (byte)(obtendoEventos == false ? 0x02 : 0x00);
            frameHex[9] = 24;

            this.enviarComando(frameHex);
            // Set after sending, so the replies that ask for more chunks send the follow-up flag.
            // It is cleared on the terminating empty chunk, on an error status or on a receive
            // error.
            obtendoEventos = true;
        }
        /// <summary>
        /// Requests one stored template: user id big-endian at offsets 9 to 12, finger number at
        /// offset 13. The caller sets usuarioDigital and idDigital first, since the reply handler
        /// reads them to tag the template.
        /// </summary>
        public void GetDigital(
            uint usuarioId,
            int digital
            )
        {
            byte[] frameHex = new byte[16];
            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.DOWNLOAD_DIGITAL;
            frameHex[6] = 0x00;
            frameHex[7] = 0x06;
            frameHex[8] = 0x00;
            frameHex[9] = (byte)(usuarioId >> 24);
            frameHex[10] = (byte)(usuarioId >> 16);
            frameHex[11] = (byte)(usuarioId >> 8);
            frameHex[12] = (byte)(usuarioId >> 0);
            frameHex[13] = (byte)digital;

            this.enviarComando(frameHex);
        }
        /// <summary>
        /// Registers a user. The frame size depends on the model type: face terminals take a
        /// 20-byte identifier field and others 10 bytes. The WaitManager is stored so the reply can
        /// release the caller, and the user id goes through the pending FIFO.
        /// </summary>
        public void CadastrarUsuario(uint usuarioId, string senha, uint cartao, string identificador, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;

            byte[] frameHex;
            int tamanho;
            // Face frames carry 41 data bytes (8 + 41 + 2 = 51) and other frames 31 (8 + 31 + 2 =
            // 41), and the length bytes below are filled from tamanho.
            if (this.biometriaIp.GetModeloTipo().HasValue && this.biometriaIp.GetModeloTipo().Value == BiometriaIp.ModeloTipo.Face)
            {
                frameHex = new byte[51];
                tamanho = 41;
            }
            else
            {
                frameHex = new byte[41];
                tamanho = 31;
            }
            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.CADASTRAR_USUARIO;
            frameHex[6] = (byte)(tamanho >> 8);
            frameHex[7] = (byte)(tamanho >> 0);
            frameHex[8] = 0x01;
            frameHex[9] = 0x00;
            frameHex[10] = (byte)(usuarioId >> 24);
            frameHex[11] = (byte)(usuarioId >> 16);
            frameHex[12] = (byte)(usuarioId >> 8);
            frameHex[13] = (byte)(usuarioId >> 0);
            if (!String.IsNullOrWhiteSpace(senha))
            {
                // The PIN has to be numeric or int.Parse throws before anything is queued or sent.
                // The high nibble of byte 14 holds the digit count and the value fills the
                // remaining 20 bits: "1234" is 0x04D2, sent as 40 04 D2.
                int senhaNumerica = int.Parse(senha);
                frameHex[14] = (byte)((senha.Length << 4) + (senhaNumerica >> 16));
                frameHex[15] = (byte)(senhaNumerica >> 8);
                frameHex[16] = (byte)(senhaNumerica >> 0);
            }
            else
            {
                // With no PIN the three bytes are 0xFF, and the matching byte near the end of the
                // frame is also 0xFF.
                frameHex[14] = 0xFF;
                frameHex[15] = 0xFF;
                frameHex[16] = 0xFF;
            }
            
            // The card number goes out big-endian at offsets 17 to 20; 0 sends four zero bytes.
            frameHex[17] = (byte)(cartao >> 24);
            frameHex[18] = (byte)(cartao >> 16);
            frameHex[19] = (byte)(cartao >> 8);
            frameHex[20] = (byte)(cartao >> 0);
            if (this.biometriaIp.GetModeloTipo().HasValue && this.biometriaIp.GetModeloTipo().Value == BiometriaIp.ModeloTipo.Face)
            {
                // On face terminals each of the first 10 characters takes two bytes, a zero byte
                // and then the character truncated to one byte, so "AB" becomes 00 41 00 42
                // followed by zeros. Characters past 10 are dropped.
                for (int i = 0; i < 20; i++)
                {
                    if ((i / 2) < identificador.Length)
                    {
                        if ((i % 2) == 1)
                        {
                            frameHex[21 + i] = (byte)identificador[i / 2];
                        }
                        else
                        {
                            frameHex[21 + i] = 0x00;
                        }
                    }
                    else
                    {
                        frameHex[21 + i] = 0x00;
                    }
                }

                frameHex[41] = 0x01;
                frameHex[42] = 0x01;
                frameHex[43] = 0x00;
                frameHex[44] = 0x00;
                frameHex[45] = 0x00;
                frameHex[46] = (byte)(!String.IsNullOrWhiteSpace(senha) ? 0x00 : 0xFF);
                frameHex[47] = 0x00;
                frameHex[48] = 0xBE;
            }
            else
            {
                // Other terminals take one byte per character for up to 10 characters and zero-pad
                // the rest; longer identifiers are cut at 10.
                for (int i = 0; i < 10; i++)
                {
                    if (i < identificador.Length)
                    {
                        frameHex[21 + i] = (byte)identificador[i];
                    }
                    else
                    {
                        frameHex[21 + i] = 0x00;
                    }
                }
                
                frameHex[31] = 0x01;
                frameHex[32] = 0x01;
                frameHex[33] = 0x00;
                frameHex[34] = 0x00;
                frameHex[35] = 0x00;
                frameHex[36] = (byte)(!String.IsNullOrWhiteSpace(senha) ? 0x00 : 0xFF);
                frameHex[37] = 0x00;
                frameHex[38] = 0xBE;
            }

            EnviarComandoDispositivo(usuarioId, frameHex);
        }

        /// <summary>
        /// Deletes data for a user. tipo goes in byte 13, and as with registration the caller is
        /// released and the result recorded when the reply arrives.
        /// </summary>
        public void DeletarDadosUsuario(uint usuarioId, byte tipo, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            byte[] frameHex = new byte[16];
            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.DELETE_USUARIO;
            frameHex[6] = 0x00;
            frameHex[7] = 0x06;
            frameHex[8] = 0x00;
            frameHex[9] = (byte)(usuarioId >> 24);
            frameHex[10] = (byte)(usuarioId >> 16);
            frameHex[11] = (byte)(usuarioId >> 8);
            frameHex[12] = (byte)(usuarioId >> 0);
            frameHex[13] = tipo;

            EnviarComandoDispositivo(usuarioId, frameHex);
        }
        /// <summary>
        /// Sends tipo at offset 8 followed by three zero bytes. After a complete event download it
        /// is called with 1 once every event has been posted.
        /// </summary>
        public void MarcarEventosComoLido(byte tipo)
        {
            byte[] frameHex = new byte[14];
            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.MARCAR_EVENTOS_LIDOS;
            frameHex[6] = 0x00;
            frameHex[7] = 0x04;
            frameHex[8] = tipo;
            frameHex[9] = 0x00;
            frameHex[10] = 0x00;
            frameHex[11] = 0x00;

            this.enviarComando(frameHex);
        }
        public void OpenDoor()
        {
            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.OPEN_DOOR;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);
        }
        /// <summary>
        /// Uploads one template. The length 0x0158 is 344 data bytes: offset 8, a 4-byte user id, a
        /// backup code byte and 338 template bytes, which with header and CRC make 354.
        /// </summary>
        public void SalvarDigital(uint usuarioId, int backupCode, byte[] template, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            byte[] frameHex = new byte[354];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.UPLOAD_DIGITAL;
            frameHex[6] = 0x01;
            frameHex[7] = 0x58;
            frameHex[8] = 0x00;
            frameHex[9] = (byte)(usuarioId >> 24);
            frameHex[10] = (byte)(usuarioId >> 16);
            frameHex[11] = (byte)(usuarioId >> 8);
            frameHex[12] = (byte)(usuarioId >> 0);
            frameHex[13] = (byte)backupCode;

            // Templates shorter than 338 bytes leave the rest zero, and bytes after the first 338
            // are not sent.
            for (int i = 0; i < 338; i++)
            {
                if (i < template.Length)
                {
                    frameHex[14 + i] = template[i];
                }
            }

            EnviarComandoDispositivo(usuarioId, frameHex);
        }
        public void GetDeviceTypeCode()
        {
            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.GET_DEVICE_TYPE_CODE;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);
        }
        public void ResetDevice()
        {
            byte[] frameHex = new byte[10];

            frameHex[0] = 0xA5;
            frameHex[1] = (byte)(this.biometriaIp.DeviceId >> 24);
            frameHex[2] = (byte)(this.biometriaIp.DeviceId >> 16);
            frameHex[3] = (byte)(this.biometriaIp.DeviceId >> 8);
            frameHex[4] = (byte)(this.biometriaIp.DeviceId >> 0);
            frameHex[5] = (byte)Comando.RESET_DEVICE;
            frameHex[6] = 0x00;
            frameHex[7] = 0x00;

            this.enviarComando(frameHex);

            // After a reset the next GetUsuarios sends the first-request flag instead of
            // continuing an earlier download.
            obtendoUsuarios = false;
        }
        //Comando operacionais - fim




        public void ConectarCommandProtocol()
        {
            // On a live link this only sends the heartbeat, and a send error propagates to the
            // caller (KeepAlive catches it).
            if (conectado && csTCP != null && csTCP.Connected)
            {
                this.GetDateTime();
                return;
            }

            // A pending connect is not doubled; OnConnect clears this flag when the attempt ends.
            if (conectando)
            {
                return;
            }

            conectando = true;
            try
            {
                // Each attempt uses a new socket; OnConnect stores the same socket again once it
                // connects.
                csTCP = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                IPEndPoint endPointTrava = new IPEndPoint(IPAddress.Parse(biometriaIp.Ip), int.Parse(biometriaIp.Porta));
                // Non-blocking mode with BeginConnect keeps the caller from waiting; the result
                // comes through OnConnect on a pool thread.
                csTCP.Blocking = false;
                AsyncCallback OnconnectCB = new AsyncCallback(OnConnect);
                csTCP.BeginConnect(endPointTrava, OnconnectCB, csTCP);
            }
            catch (Exception ex)
            {
                // An invalid IP or port string, or a synchronous connect failure, is handled here.
                // Both flags are cleared so the next pass can try again.
                LogManager.Add(biometriaIp, LogTipo.Erro, "Erro ao abrir conexão TCP com o terminal: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                ModuloController.AddLogModuloStatus(biometriaIp, ModuloStatus.Desconectado, ex);
                conectado = false;
                conectando = false;
            }
        }

        /// <summary>
        /// Only acts while conectado is true. It cancels the response timeout, shuts the socket
        /// down both ways and waits a second before closing it.
        /// </summary>
        public void desconectar()
        {
            if (conectado)
            {
                toutComando(false, 1);
                Application.UseWaitCursor = false;
                if (csTCP != null)
                {
                    if (csTCP.Connected)
                    {
                        csTCP.Shutdown(SocketShutdown.Both);
                        Thread.Sleep(1000);
                    }
                    csTCP.Close();
                }
                conectado = false;
            }
        }

        /// <summary>
        /// Chunked downloads fill these lists as hex strings; they are null between downloads and
        /// created on the first non-empty chunk.
        /// </summary>
        private List<string> listUsuarioBiometria;
        private List<string> listEventoBiometria;

        /// <summary>
        /// conectado is set by OnConnect and by heartbeat replies, and cleared on disconnect or
        /// failure; conectando is true only while BeginConnect is pending.
        /// </summary>
        private bool conectado;
        private bool conectando;
        private Form form;
        /// <summary>
        /// Target of each BeginReceive. Its length also sets the smallest size of the frame arrays
        /// passed to recepcaoRespostaAsync.
        /// </summary>
        private byte[] gl_RecTCPBuff = new byte[2000];
        /// <summary>
        /// Holds received bytes across reads until a whole frame can be cut off; it is cleared on
        /// each new connection.
        /// </summary>
        private List<byte> gl_RecTCPPendente = new List<byte>();
        /// <summary>
        /// gl_Timer is the response timeout driven by toutComando; timerComandoDispositivo times
        /// out commands queued through EnviarComandoDispositivo.
        /// </summary>
        private System.Timers.Timer gl_Timer = new System.Timers.Timer();
        private System.Timers.Timer timerComandoDispositivo = new System.Timers.Timer();
        private MiveMex.Model.Modulo.BiometriaIp biometriaIp;
        /// <summary>
        /// True while a chunked download is in progress; they choose the first-request or follow-up
        /// flag in GetUsuarios and GetEventos.
        /// </summary>
        private bool obtendoUsuarios;
        private bool obtendoEventos;
        /// <summary>
        /// The user and finger (1 or 2) whose template was last requested; 0 means no fingerprint
        /// read is in progress.
        /// </summary>
        private uint usuarioDigital;
        private int idDigital;
        private ComandoModulo comandoModulo;
        /// <summary>
        /// Set by the commands that take a WaitManager and signalled then nulled by the matching
        /// reply handler.
        /// </summary>
        private WaitManager waitManager;
        private Task taskKeepAlive;
        private bool reconectando = false;
        private Socket csTCP;
        /// <summary>
        /// User ids of commands waiting for a reply or timeout, oldest first. Access is locked
        /// because senders and the receive and timer threads use it at the same time.
        /// </summary>
        private Queue<uint> filaComandosDispositivosPendentes = new Queue<uint>();
    }


}
