/*
 * Drives one networked biometric reader over TCP using a binary request/reply protocol.
 * ConectarCommandProtocol opens a non-blocking socket. OnConnect then arms the receive loop,
 * starts a 30-second keep-alive and asks for the device type and record counts, while Reconectar
 * retries every 10 seconds until connected. Each request method builds a frame (0xA5, four
 * device-id bytes, command, two length bytes, payload) that enviarComando seals with a Crc16
 * checksum, and OnReceiveData hands each reply to recepcaoRespostaAsync, which dispatches on byte
 * 5 and status byte 6. User and event downloads page through repeated requests, and user-write
 * commands queue the user id so that the matching reply or a timeout records the outcome.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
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
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Forms;

namespace MiveMex.Controller
{
    /// <summary>
    /// Holds everything for one BiometriaIp: one socket, one shared receive buffer, the paging
    /// flags and the pending-command bookkeeping, all shared by every command sent through the
    /// instance.
    /// </summary>
    public class BiometriaIpController
    {
        /// <summary>
        /// Set true only in OnConnect after a successful connect. It is cleared by desconectar, by
        /// a failed connect, by ConectarCommandProtocol's catch and by a zero-byte receive.
        /// Reconectar loops until it is true, and KeepAlive loops while it is true.
        /// </summary>
        private bool conectado = false;
        private Form form;
        private BiometriaIp biometriaIp;

        /// <summary>
        /// Single receive buffer reused by every BeginReceive. recepcaoRespostaAsync reads replies
        /// from offset 0 of it, and the next receive is armed right after that call returns, so
        /// anything used later by a background task must be copied out first.
        /// </summary>
        private byte[] gl_RecTCPBuff = new byte[2000];
        
            /// <summary>
            /// True while a user download is in progress. GetUsuarios sends 1 in byte 8 for the
            /// first page and 0 for every later page while this is set. It is cleared when a page
            /// reports zero records, and ResetDevice also sets it.
            /// </summary>
            private bool obtendoUsuarios = false;

        /// <summary>
        /// Same paging flag for events: GetEventos sends 2 in byte 8 for the first page and 0
        /// afterwards. It is cleared at the end of a download, on an error status and on a receive
        /// exception.
        /// </summary>
        private bool obtendoEventos = false;

        /// <summary>
        /// Hex strings of 40-byte user records gathered page by page. The list is created on the
        /// first page and set back to null once the background task has processed it.
        /// </summary>
        private List<string> listUsuarioBiometria = null;
        /// <summary>
        /// Hex strings of 14-byte event records gathered page by page. The list is detached and set
        /// to null before the upload task starts.
        /// </summary>
        private List<string> listEventoBiometria = null;
        /// <summary>
        /// FIFO of user ids for CadastrarUsuario, DeletarDadosUsuario and SalvarDigital commands
        /// still waiting for a reply. Each reply or timeout dequeues the oldest id, so replies are
        /// matched to commands by order only. Every access locks the queue itself.
        /// </summary>
        private Queue<uint> filaComandosDispositivosPendentes = new Queue<uint>();

        /// <summary>
        /// User whose fingerprints are being downloaded. idDigital below holds the finger: 1 means
        /// finger 1 was requested, 2 means finger 2, and 0 means idle. The 0xc4 reply handler
        /// advances this state.
        /// </summary>
        private uint usuarioDigital = 0;
        private int idDigital = 0;

        /// <summary>
        /// Generic reply timeout switched by toutComando; when it fires, its handler only logs and
        /// resets the wait cursor.
        /// </summary>
        private System.Timers.Timer gl_Timer = new System.Timers.Timer();
        /// <summary>
        /// Timeout for queued device commands. Every send that enqueues restarts it and every reply
        /// that dequeues stops it. When it fires, the oldest queued id is recorded as failed.
        /// </summary>
        private System.Timers.Timer timerComandoDispositivo = new System.Timers.Timer();

        /// <summary>
        /// Server-side command waiting for the record-count reply. GetRecordInformation sets it
        /// (calling it with no argument clears it), and the 0xbc handler reports it and then clears
        /// it.
        /// </summary>
        private ComandoModulo comandoModulo = null;

        /// <summary>
        /// Waiter supplied by the last user-write command. The 0xc5, 0xcc and 0xf3 replies call Set
        /// on it once and clear it, so a second command sent before the first reply replaces the
        /// earlier waiter.
        /// </summary>
        private WaitManager waitManager = null;

        /// <summary>
        /// Only wires up the timer handlers; no connection is made until ConectarCommandProtocol is
        /// called. Both timers start disabled. System.Timers.Timer repeats by default, so each
        /// handler disables its timer first.
        /// </summary>
        public BiometriaIpController(BiometriaIp biometriaIp)
        {
            this.biometriaIp = biometriaIp;
            gl_Timer.Elapsed += new ElapsedEventHandler(OnTimedEvent);
            timerComandoDispositivo.Elapsed += new ElapsedEventHandler(TimerComandoDispositivo_OnTimedEvent);
        }

        /// <summary>
        /// Holds the outer task from StartNew. Because the lambda is async, this task completes at
        /// the lambda's first await, not when the loop stops.
        /// </summary>
        private Task taskKeepAlive = null;

        public BiometriaIp GetBiometriaIp()
        {
            return biometriaIp;
        }

        /// <summary>
        /// Guards Reconectar so that only one retry loop runs; nested calls made from failed
        /// connects return at once.
        /// </summary>
        private bool reconectando = false;

        private Socket csTCP = null;
        
        /// <summary>
        /// Completion callback for BeginConnect in ConectarCommandProtocol; the socket arrives in
        /// AsyncState. On success the receive loop is armed before any request goes out, so their
        /// replies are caught.
        /// </summary>
        public void OnConnect(IAsyncResult ar)
        {
            Socket sock = (Socket)ar.AsyncState;
            Application.UseWaitCursor = false;
            try
            {
                if (sock.Connected)
                {
                    SetupReceiveCallback(sock);
                    conectado = true;
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Conectado à biometria " + biometriaIp.Ip, DateTime.Now);
              
                    // Started only after conectado is true, because the keep-alive loop exits once
                    // conectado is false.
                    KeepAlive();

                    LogManager.AddLogModuloStatus(biometriaIp, Enumeration.ModuloStatus.CONECTADO);
                        // The one-second pauses space out the first requests and block this
                        // callback thread for two seconds. GetRecordInformation is called with no
                        // argument, which clears any pending comandoModulo.
                        Thread.Sleep(1000);
                        GetDeviceTypeCode();
                        Thread.Sleep(1000);
                        GetRecordInformation();


                }
                else
                {
                    // A connect that completed without a connection: the socket is closed, the
                    // status is logged and a retry loop is started.
                    sock.Close();
                    conectado = false;
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Falha de conexão TCP - Impossível conectar ao equipamento!", DateTime.Now);
                    LogManager.AddLogModuloStatus(biometriaIp, Enumeration.ModuloStatus.DESCONECTADO);
                
                    // Reconectar returns immediately when a retry loop is already running, which
                    // is the case when this callback comes from an attempt inside that loop.
                    Reconectar();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, "FALHA FUNC. ONCONNECT - " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                LogManager.AddLogModuloStatus(biometriaIp, Enumeration.ModuloStatus.DESCONECTADO, ex);
                
                Reconectar();
            }
        }

        /// <summary>
        /// Arms one asynchronous receive into gl_RecTCPBuff. OnReceiveData calls this again after
        /// each non-empty read, which forms the receive loop. A failure here is only logged and
        /// leaves the loop stopped.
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
                LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, "Erro ao receber dados da biometria: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
        }

        public void OnReceiveData(IAsyncResult ar)
        {

            Socket sock = (Socket)ar.AsyncState;
            // A socket that is already disconnected ends the receive loop without logging.
            if (!sock.Connected)
                return;
            try
            {
                int nBytesRec = sock.EndReceive(ar);
                // Each read is treated as exactly one reply frame starting at offset 0; nBytesRec
                // is passed on only to count records in paged replies.
                if (nBytesRec > 0)
                {
                    recepcaoRespostaAsync(nBytesRec, gl_RecTCPBuff);
                    // Re-armed after parsing returns (at its first await or at its end), so the
                    // synchronous part of the parsing sees an unchanged buffer.
                    SetupReceiveCallback(sock);
                }
                else
                {
                    // Zero bytes means the device closed the connection. This path does not call
                    // Reconectar. The keep-alive loop ends after its current delay because
                    // conectado is now false, and the next enviarComando from any caller finds the
                    // socket closed and calls ConectarCommandProtocol.
                    toutComando(false, 1);

                    sock.Shutdown(SocketShutdown.Both);
                    sock.Close();
                    conectado = false;
                }
            }
            catch (Exception ex)
            {

                LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, "Erro ao receber dados da biometria: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                LogManager.AddLogModuloStatus(biometriaIp, Enumeration.ModuloStatus.DESCONECTADO, ex);
                // Resetting obtendoEventos makes the next GetEventos start a fresh download with 2
                // in byte 8.
                obtendoEventos = false;
                desconectar();
                
                Reconectar();
            }
        }

        /// <summary>
        /// Blocks the calling thread and calls ConectarCommandProtocol every 10 seconds until
        /// OnConnect sets conectado. Each attempt is asynchronous, so the 10-second sleep is the
        /// time a connect has to finish before the next try creates another socket.
        /// </summary>
        private void Reconectar()
        {
          

            if (reconectando)
            {
                return;
            }
            reconectando = true;

            do
            {
                ConectarCommandProtocol();
                Thread.Sleep(10000);
            } while (!conectado);

            reconectando = false;
        }

        /// <summary>
        /// Sends GetDateTime every 30 seconds, and a successful 0xb8 reply re-logs the CONECTADO
        /// status. The condition is tested after the delay, so the loop ends within 30 seconds of
        /// conectado going false, without sending again.
        /// </summary>
        public void KeepAlive()
        {
     
                taskKeepAlive = Task.Factory.StartNew(async () =>
                {
                    do
                    {
                        GetDateTime();
                        await Task.Delay(30000);
                    }
                    while (conectado);
                });
        }

        /// <summary>
        /// Dispatches a reply on its code in byte 5, which is the request's Comando value plus 0x80
        /// (GET_DATE_TIME 0x38 answers as 0xb8, DOWNLOAD_USUARIOS 0x72 as 0xf2). EVENTO is the
        /// exception: it arrives unsolicited as 0xDF. Byte 6 holds a ComandoRetorno status, and
        /// reply data is read from byte 9 on. The method is async void, so exceptions outside its
        /// inner try blocks never reach the catch in OnReceiveData.
        /// </summary>
        public async void recepcaoRespostaAsync(int tam, byte[] frameHex)
        {

            if (frameHex[5] == 0xb8)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.AddLogModuloStatus(biometriaIp, Enumeration.ModuloStatus.CONECTADO);
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Não foi possível obter data/hora da biometria", DateTime.Now);
                }
        
            
            }
            else if (frameHex[5] == 0xb9)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Definida data/hora da biometria", DateTime.Now);
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Não foi possível definir data/hora da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == 0xba)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Configuração da biometria obtida com sucesso", DateTime.Now);
                    // Bytes 9 through 35 (27 bytes) are passed unchanged to SetTcpParameteres,
                    // which copies exactly 27. Every successful read of the TCP settings therefore
                    // triggers a write of them.
                    SetTcpParameteres(Util.GetSubArray(frameHex, 9, 35));
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao obter configuração da biometria", DateTime.Now);
                }
   
            }
            else if (frameHex[5] == 0xbb)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Configuração da biometria alterada com sucesso", DateTime.Now);
                    // Shows a message box on the home form; the new settings take effect only
                    // after the device restarts.
                    Util.messageBox(GlobalVariables.formHome, "As configurações da biometria foram alteradas, reinicie a biometria", "Atenção");
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao alterar configuração da biometria", DateTime.Now);
                }
            }
            else if (frameHex[5] == 0xbc)
            {
                if (frameHex[6] == 0x00)
                {
                    // Each count is three bytes, most significant first, formatted as hex and
                    // parsed back. For example, bytes 00 01 2C give "00012c", which is 300.
                    ulong nUser = uint.Parse(frameHex[9].ToString("x2") + frameHex[10].ToString("x2") + frameHex[11].ToString("x2"), System.Globalization.NumberStyles.HexNumber);
                    ulong nFinger = uint.Parse(frameHex[12].ToString("x2") + frameHex[13].ToString("x2") + frameHex[14].ToString("x2"), System.Globalization.NumberStyles.HexNumber);
                    ulong nPassword = uint.Parse(frameHex[15].ToString("x2") + frameHex[16].ToString("x2") + frameHex[17].ToString("x2"), System.Globalization.NumberStyles.HexNumber);
                    ulong nCard = uint.Parse(frameHex[18].ToString("x2") + frameHex[19].ToString("x2") + frameHex[20].ToString("x2"), System.Globalization.NumberStyles.HexNumber);

                    // Result text sent to the server, in the form
                    // "0-users|5-fingers|7-passwords|3-cards", for example "0-300|5-120|7-0|3-45".
                    String result = "0-" + nUser.ToString() + "|" + 5.ToString() + "-" + nFinger.ToString() + "|" + 7.ToString() + "-" + nPassword.ToString() + "|" + 3.ToString() + "-" + nCard.ToString();
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.INFORMACAO, "Usuários: " + nUser.ToString() + ", Biometrias: " + nFinger.ToString() + ", Senhas: " + nPassword.ToString() + ", Cartões: " + nCard.ToString(), DateTime.Now);

                    if (comandoModulo != null)
                    {


                        // The server update runs in the background so that parsing is not held up.
                        // comandoModulo is read when the task runs and is cleared only after
                        // atualizaComandoModulo returns without throwing.
                        Task.Factory.StartNew(() =>
                        {
                            try
                            {
                                WSAcessoV3 wsAcesso = new WSAcessoV3();
                                comandoModulo.status = (int)Enumeration.ComandoModuloStatus.SUCESSO;
                                comandoModulo.resultado = result;
                                comandoModulo.dt_fim = DateTime.Now;

                                wsAcesso.atualizaComandoModulo(new Requisicao() { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa }, comandoModulo);
                          
                                comandoModulo = null;
                            }
                            catch (Exception ex)
                            {
                                LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            }
                        }).DoNotAwait();
                    }
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Não foi possível obter informações", DateTime.Now);
                }
            }
            else if (frameHex[5] == 0xc0)
            {
                if (frameHex[6] == 0x00)
                {
                    // Byte 9 is the record count of this page; zero marks the end of the download.
                    if (frameHex[9] == 0x00)
                    {
                        obtendoEventos = false;
                        if (listEventoBiometria != null)
                        {
                           
                                WSAcessoV3 wsAcesso = new WSAcessoV3();
                                // The list is detached before the upload task starts, so that a
                                // new download begins with a fresh list.
                                List<string> listaEnvio = listEventoBiometria;
                                listEventoBiometria = null;
                                Task.Factory.StartNew(() =>
                                {
                                    foreach (string linha in listaEnvio)
                                    {
                                        try
                                        {
                                            // Each record is sent in its own call; a failure is
                                            // logged and the remaining records are still sent.
                                            wsAcesso.atualizarEvento_v2(new Requisicao() { token = GlobalVariables.Token, ip = biometriaIp.Ip, usuario = GlobalVariables.PessoaLogada?.pessoa }, linha, "");
                                        }
                                        catch (Exception ex)
                                        {
                                            LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                        }
                                    }
                                }).DoNotAwait();
                            

                            // Events are marked as read as soon as the upload task is started,
                            // without waiting for it to finish.
                            MarcarEventosComoLido(0x01);

                        }
                        LogManager.Add(GetBiometriaIp(), Enumeration.LogTipo.INFORMACAO, "Finalizada leitura de eventos");
                    } else
                    {
                        if (listEventoBiometria == null)
                        {
                            listEventoBiometria = new List<string>();
                        }

                        // Records are 14 bytes starting at byte 10, and ContarRegistros caps the
                        // count at what the received length actually holds.
                        int qtdEventos = ContarRegistros(tam, frameHex, 14);
                        for (int i = 0; i < qtdEventos; i++)
                        {
                            // Takes the slice from 10+14i to 23+14i (i = 2 covers bytes 38 to 51),
                            // which becomes 28 uppercase hex characters.
                            byte[] linha = Util.GetSubArray(frameHex, 10 + (i * 14), 10 + (i * 14) + 13);
                            String strLinha = "";
                            for (int j = 0; j < 14; j++)
                            {
                                strLinha += linha[j].ToString("X2");
                            }
                            listEventoBiometria.Add(strLinha);
                        }

                        // Requests the next page. obtendoEventos is already true, so byte 8 is
                        // sent as 0.
                        GetEventos();
                    }
         
                } else
                {
                    obtendoEventos = false;
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao ler eventos da biometria", DateTime.Now);
              
                }
                

            }

            else if (frameHex[5] == 0xc4)
            {
                if (frameHex[6] == 0x00)
                {
                    // idDigital and usuarioDigital are copied before the task starts, because this
                    // handler changes them right afterwards and the user loop overwrites them.
                    int idDigitalTask = idDigital;
                    uint usuarioDigitalTask = usuarioDigital;
                    // Takes the 338 template bytes 9 through 346, the same count that
                    // SalvarDigital sends. They are copied because the next receive reuses
                    // gl_RecTCPBuff.
                    byte[] arrDigital = (byte[])Util.GetSubArray(frameHex, 9, 346).Clone();

                    Task.Factory.StartNew(() =>
                    {
                        WSAcessoV3 wsAcesso = new WSAcessoV3();
                        try
                        {

                            wsAcesso.atualizarDigital(biometriaIp.Ip, GlobalVariables.Token, usuarioDigitalTask, idDigitalTask, arrDigital);
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                    }).DoNotAwait();
                } else if (frameHex[6] == 0x06)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Erro ao ler digital " + idDigital.ToString() + " do usuário " + usuarioDigital.ToString() + ": usuário não encontrado", DateTime.Now);
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Erro ao ler digital " + idDigital.ToString() + " do usuário " + usuarioDigital.ToString() + ": " + frameHex[6].ToString(), DateTime.Now);
                }

                // After finger 1 of a user, the handler asks for finger 2 of the same user; after
                // finger 2, the state returns to idle. Failed reads advance the state just as
                // successful ones do.
                if (idDigital == 1)
                {
                    idDigital = 2;
                    GetDigital(usuarioDigital, idDigital);
                    await Task.Delay(1000);
                } else if (idDigital == 2)
                {
                    usuarioDigital = 0;
                    idDigital = 0;
                }
            }
            else if (frameHex[5] == 0xc5)
            {

                // The waiting caller is released before the result is logged and recorded,
                // whatever the status.
                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }

                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Digital vinculada com sucesso na biometria", DateTime.Now);
                    // Dequeues the oldest pending user id and records the result under command
                    // letter "U" for this device's module.
                    AtualizarDispositivoModulo("U", true);
                }
                else
                {
                    if (frameHex[6] == 0x06)
                    {
                        LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao vincular digital na biometria: Usuário não encontrado", DateTime.Now);
                    }
                    else
                    {
                        LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao vincular digital na biometria", DateTime.Now);
                    }
                    AtualizarDispositivoModulo("U", false);
                }
            }
            else if (frameHex[5] == 0xc8)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Configuração da biometria obtida com sucesso", DateTime.Now);
                    // Bytes 9 through 16 hold the model name; the NUL padding is stripped and the
                    // text is stored in biometriaIp.Modelo.
                    biometriaIp.Modelo = Encoding.UTF8.GetString(frameHex, 9, 8).Replace("\0", "");
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao obter configuração da biometria", DateTime.Now);
                }
  
            }
            else if (frameHex[5] == 0xcc)
            {

                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }

                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Usuário excluído da biometria", DateTime.Now);
                    AtualizarDispositivoModulo("D", true);
                } else
                {
                    if (frameHex[6] == 0x06)
                    {

                        LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao excluir usuário da biometria: Usuário não encontrado", DateTime.Now);
                    } else
                    {
                        LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao excluir usuário da biometria: " + frameHex[6].ToString(), DateTime.Now);
                    }
          
                    AtualizarDispositivoModulo("D", false);
                }
            }
            else if (frameHex[5] == 0xcd)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Biometria resetada com sucesso", DateTime.Now);
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao resetar biometria", DateTime.Now);
                }
   
            }
            else if (frameHex[5] == 0xce)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Eventos apagados com sucesso", DateTime.Now);
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Houve um erro ao apagar eventos", DateTime.Now);
                }
          
            }
            else if (frameHex[5] == 0xde)
            {
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Porta aberta com sucesso", DateTime.Now);
                }
                else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Houve um erro ao abrir porta", DateTime.Now);
                }
            } else if ((frameHex[5] == 0xDF) && (frameHex[6] == 0x0))
            {
                try
                {
                        LogManager.Add(biometriaIp, Enumeration.LogTipo.INFORMACAO, "Recebimento de evento em real time");

                        // The event record is bytes 9 through 22: 14 bytes giving 28 hex
                        // characters, the same record size as downloaded events.
                        String strLinha = "";
                        for (int i = 0; i < 14; i++)
                        {
                            strLinha += frameHex[i + 9].ToString("X2");
                        }

                        EventoBiometria eventoBiometria = IntegradorLib.InterpretarEventoBiometria(strLinha);

                        using (IntegradorDbContext ctx = new IntegradorDbContext())
                        {
                            // Matches the active module by IP and port. If none matches,
                            // FirstOrDefault returns null and the modulo.modulo access below
                            // throws, which lands in the catch.
                            DB.Model.Modulo modulo = ctx.Modulo.FirstOrDefault(x => x.ip == biometriaIp.Ip && x.porta.ToString() == biometriaIp.Porta && x.ativo);

                            String serial;
                            // When virtual cards are in use, the serial is written as lowercase
                            // hex ("x2": 255 gives "ff", 4660 gives "1234"); otherwise it is
                            // written in decimal.
                            if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual))
                            {
                                serial = eventoBiometria.Serial.ToString("x2");
                            } else
                            {
                                serial = eventoBiometria.Serial.ToString();

                            }
                            

                            // int.Parse of Saida throws on non-numeric text, which is also handled
                            // by the catch.
                            EventoController.Add(null, eventoBiometria.Tipo, 5, serial, modulo.modulo, eventoBiometria.Receptor, eventoBiometria.ReceptorTipo, int.Parse(eventoBiometria.Saida), eventoBiometria.Data, true, biometriaIp);
                        }

                        Util.AtualizarEventos(GlobalVariables.formHome);

                        LogManager.Add(biometriaIp, Enumeration.LogTipo.INFORMACAO, "Acesso usuário com serial " + eventoBiometria.Serial.ToString(), DateTime.Now);
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                }

            }
            else if (frameHex[5] == 0xf2)
            {
                if (frameHex[6] == 0x00)
                {
                    if (frameHex[9] == 0x00)
                    {
                        // The download has ended: all collected records are uploaded, then
                        // fingerprints are requested for each user, one user at a time.
                        obtendoUsuarios = false;
                        if (listUsuarioBiometria == null)
                        {
                            listUsuarioBiometria = new List<string>();
                        }

                        // Runs in the background. The async lambda allows a 4-second pause between
                        // users, which leaves time for both fingerprint replies that the 0xc4
                        // handler chains.
                        Task.Factory.StartNew(async () => {
                            WSAcessoV3 wsAcesso = new WSAcessoV3();

                            foreach (String linha in listUsuarioBiometria)
                            {
                                try
                                {
                                    wsAcesso.gravarDadosDispositivos(GlobalVariables.Token, biometriaIp.Ip, linha);

                                } catch (Exception ex)
                                {
                                    LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                }
                            }

                            foreach (String linha in listUsuarioBiometria)
                            {
                                UsuarioBiometria usuarioBiometria = IntegradorLib.InterpretarUsuarioBiometria(linha);

                                // The shared download state is set before the request, so the 0xc4
                                // reply knows which user and finger it belongs to.
                                usuarioDigital = usuarioBiometria.UsuarioId;
                                idDigital = 1;
                                GetDigital(usuarioBiometria.UsuarioId, 1);

                                await Task.Delay(4000);
                            }

                            // The list is set to null only after both loops finish, so the next
                            // download starts with a new list.
                            listUsuarioBiometria = null;
                            LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Leitura de usuários finalizada na biometria", DateTime.Now);

                        }).DoNotAwait();
               
                    } else
                    {
                        if (listUsuarioBiometria == null)
                        {
                            listUsuarioBiometria = new List<string>();
                        }

                        // User records are 40 bytes starting at byte 10. For example, tam 330
                        // allows (330 - 10) / 40 = 8 records.
                        int qtdUsuarios = ContarRegistros(tam, frameHex, 40);
                        for (int i = 0; i < qtdUsuarios; i++)
                        {
                            byte[] linha = Util.GetSubArray(frameHex, 10 + (i * 40), 10 + (i * 40) + 39);
                            String strLinha = "";
                            for (int j = 0; j < 40; j++)
                            {
                                strLinha += linha[j].ToString("X2");
                            }

                            listUsuarioBiometria.Add(strLinha);
                        }

                        // Requests the next page; byte 8 is sent as 0 because obtendoUsuarios is
                        // already true.
                        GetUsuarios();
                    }
                } else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao ler usuários na biometria: " + frameHex[6].ToString(), DateTime.Now);
                }

          
            }
            else if (frameHex[5] == 0xf3)
            {
    
                // The waiting caller is released first, whatever the status; the result is then
                // recorded under "I".
                if (waitManager != null)
                {
                    waitManager.Set();
                    waitManager = null;
                }
                if (frameHex[6] == 0x00)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.SUCESSO, "Usuário cadastrado na biometria", DateTime.Now);
                    AtualizarDispositivoModulo("I", true);
                }
                else
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao cadastrar usuário na biometria: " + frameHex[6].ToString(), DateTime.Now);
                    AtualizarDispositivoModulo("I", false);

                }
            }
        }

        /// <summary>
        /// Returns how many whole records a reply page holds: the smaller of the count in byte 9
        /// and the number of records that fit in the received bytes after the 10-byte header. Fewer
        /// than 10 bytes gives 0. Example: tam 150, 14-byte records and byte 9 = 24 gives min(24,
        /// 140 / 14 = 10) = 10.
        /// </summary>
        private static int ContarRegistros(int tam, byte[] frameHex, int tamRegistro)
        {
            int limite = Math.Min(tam, frameHex.Length);
            if (limite < 10)
            {
                return 0;
            }
            return Math.Min(frameHex[9], (limite - 10) / tamRegistro);
        }

        /// <summary>
        /// Records the outcome of the oldest pending user command for this device's module. The
        /// pending id is taken under the lock and the timeout timer is stopped before the database
        /// write. With an empty queue, Dequeue throws InvalidOperationException.
        /// </summary>
        private void AtualizarDispositivoModulo(String comando, bool sucesso)
        {
            using (IntegradorDbContext ctx = new IntegradorDbContext())
            {
                using (DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(ctx))
                {
                    String usuario;
                    lock (filaComandosDispositivosPendentes)
                    {
                        usuario = filaComandosDispositivosPendentes.Dequeue().ToString();
                    }
                    IniciarTimerComandoDispositivo(false);

                    // The module number is looked up by IP, port and module type; if nothing
                    // matches, FirstOrDefault passes null.
                    dispositivoModuloRepository.AtualizarDispositivoModulo(GlobalVariables.ID_CONDOMINIO, null, 5, usuario, ctx.Modulo.Where(x => x.ip == biometriaIp.Ip && x.porta.ToString() == biometriaIp.Porta && x.modulo_tipo_id == (int)biometriaIp.Tipo).Select(x => x.modulo).FirstOrDefault(), comando, sucesso);
                }
            }
        }

        /// <summary>
        /// Handler for gl_Timer: stops the timer so it fires once, clears the wait cursor and logs
        /// that no reply arrived.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            gl_Timer.Enabled = false;
             
            Application.UseWaitCursor = false;
            LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "SEM RESPOSTA do comando!", DateTime.Now);
        }

        /// <summary>
        /// Fires when no reply arrived within TEMPO_TIMEOUT_COMANDOS. It records the oldest pending
        /// id as failed with an empty command letter.
        /// </summary>
        private void TimerComandoDispositivo_OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            timerComandoDispositivo.Enabled = false;
            AtualizarDispositivoModulo("", false);
        }

        /// <summary>
        /// Always stops gl_Timer first. When habilita is true it restarts the timer for seg
        /// seconds; Interval is in milliseconds, so 5 becomes 5000.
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
        /// Always stops the device-command timer, which restarts the timeout window on each send.
        /// When habilitar is true it rearms the timer with TEMPO_TIMEOUT_COMANDOS milliseconds.
        /// </summary>
        private void IniciarTimerComandoDispositivo(Boolean habilitar)
        {
            timerComandoDispositivo.Enabled = false;

            if (habilitar)
            {
                timerComandoDispositivo.Interval = GlobalVariables.TEMPO_TIMEOUT_COMANDOS;
                timerComandoDispositivo.Enabled = true;
            }
        }

        /// <summary>
        /// Request codes written into byte 5. Replies come back with 0x80 added (OPEN_DOOR 94 =
        /// 0x5E answers as 0xde). EVENTO 223 = 0xDF is the code of unsolicited access events.
        /// </summary>
        private enum Comando : byte
        {
            GET_DATE_TIME = 56,
            SET_DATE_TIME = 57,
            GET_TCP_PARAMETERS = 58,
            SET_TCP_PARAMETERS = 59,
            GET_RECORD_INFORMATION = 60,
            SET_TIME_STAMP = 63,
            DOWNLOAD_EVENTOS = 64,
            DOWNLOAD_DIGITAL = 68,
            UPLOAD_DIGITAL = 69,
            GET_DEVICE_TYPE_CODE = 72,
            DELETE_USUARIO = 76,
            RESET_DEVICE = 77,
            MARCAR_EVENTOS_LIDOS = 78,
            OPEN_DOOR = 94,
            EVENTO = 223,
            DOWNLOAD_USUARIOS = 114,
            CADASTRAR_USUARIO = 115
        }

        /// <summary>
        /// Status values carried in byte 6 of a reply. recepcaoRespostaAsync compares against the
        /// literals 0x00 and 0x06 rather than these names.
        /// </summary>
        private enum ComandoRetorno : byte
        {
            //ACK COMMAND RESPONDS
            ACK_SUCCESS = 0x0, //Successfully manipulate something
            ACK_FAIL = 0x1, //Fail manipulate something
            ACK_FULL = 0x4, //FLASH is full, can not write data
            ACK_EMPTY = 0x5, //FLASH is empty, no fingerprint exist
            ACK_NO_USER = 0x6, //ID index does not exits
            ACK_TIME_OUT = 0x8, //No data transfered and times out
            ACK_USER_OCCUPIED = 0xa, //ID index has existed already
            ACK_FINGER_OCCUPIED = 0xb, //Fingerprint has existed already
        }

        /// <summary>
        /// Callers allocate frames with two spare bytes at the end. The CRC is computed over
        /// everything before those bytes and stored low byte first. For example, a 10-byte
        /// GetDateTime frame is checksummed over bytes 0 to 7 and gets its CRC in bytes 8 and 9.
        /// The array is modified in place.
        /// </summary>
        public void enviarComando(byte[] frameHex)
        {
            try
            {
                int tamRequisicao = frameHex.Length;
                byte[] buffer = new byte[tamRequisicao - 2];
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = frameHex[i];
                }

                ushort crc = Crc16.ComputeChecksum(buffer);
                frameHex[tamRequisicao - 2] = (byte)(crc & 0x00FF);
                frameHex[tamRequisicao - 1] = (byte)((crc & 0xFF00) >> 8);

                // When the socket is down, the frame is dropped rather than resent, and a new
                // connection is started.
                if (csTCP != null && csTCP.Connected)
                {
             
                    csTCP.Send(frameHex, tamRequisicao, SocketFlags.None);
                } else
                {
                
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.ERRO, "Conexão perdida, tentando reconectar...", DateTime.Now);

                    ConectarCommandProtocol();
                }
            } catch (Exception ex)
            {
                LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
   
        }

        /// <summary>
        /// When not connected, creates a fresh socket and starts an asynchronous connect whose
        /// result arrives in OnConnect; returning true only means the attempt started. When already
        /// connected, it disconnects first and calls itself, which then takes the first branch
        /// because desconectar cleared conectado.
        /// </summary>
        public bool ConectarCommandProtocol()
        {
            if (!conectado)
            {
                try
                {
                    // connect to TCP/IP socket....
                    csTCP = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    // IPAddress.Parse and int.Parse throw on malformed IP or port text. That goes
                    // to the catch and from there into Reconectar.
                    IPEndPoint ep = new IPEndPoint(IPAddress.Parse(biometriaIp.Ip), int.Parse(biometriaIp.Porta));

                    csTCP.Blocking = false;
                    AsyncCallback onconnect = new AsyncCallback(OnConnect);
                    csTCP.BeginConnect(ep, onconnect, csTCP);
                    return true;
                } catch (Exception ex)
                {
                    LogManager.Add(biometriaIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    LogManager.AddLogModuloStatus(biometriaIp, Enumeration.ModuloStatus.DESCONECTADO, ex);

                    conectado = false;
                    // Reconectar keeps trying every 10 seconds, and returns at once if a retry
                    // loop is already running.
                    Reconectar();
                    return false;
                }
            } else
            {
                desconectar();
                return ConectarCommandProtocol();
            }
            
        }



        /// <summary>
        /// Does nothing unless conectado is true. Otherwise it stops gl_Timer, shuts the socket
        /// down in both directions, waits one second and closes it, which blocks the caller for
        /// that second.
        /// </summary>
        public void desconectar()
        {
            if (conectado)
            {
                toutComando(false, 1);
                Application.UseWaitCursor = false;
                if (csTCP != null && csTCP.Connected)
                {
                    csTCP.Shutdown(SocketShutdown.Both);
                    Thread.Sleep(1000);
                    csTCP.Close();
                }
                conectado = false;
            }
        }

        /// <summary>
        /// Frame layout shared by every request: byte 0 is 0xA5, bytes 1 to 4 are the device id
        /// most significant first, byte 5 is the Comando, bytes 6 and 7 are the payload length high
        /// byte first, then the payload and two CRC bytes filled in by enviarComando. With no
        /// payload this is 8 + 0 + 2 = 10 bytes.
        /// </summary>
        public void GetDateTime()
        {

            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.GET_DATE_TIME;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
        }

        /// <summary>
        /// Six payload bytes, each one raw byte: year modulo 2000, month, day, hour, minute and
        /// second; 8 + 6 + 2 = 16. The reply 0xb9 is only logged.
        /// </summary>
        public void SetDateTime(DateTime dateTime)
        {

            byte[] frame = new byte[16];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.SET_DATE_TIME;
            frame[6] = 0x00;
            frame[7] = 6;
            frame[8] = (byte)(dateTime.Year % 2000);
            frame[9] = (byte)dateTime.Month;
            frame[10] = (byte)dateTime.Day;
            frame[11] = (byte)dateTime.Hour;
            frame[12] = (byte)dateTime.Minute;
            frame[13] = (byte)dateTime.Second;
            enviarComando(frame);
        }

        /// <summary>
        /// Uses the raw code 0x30 rather than a Comando value. Its reply would carry 0xb0, which
        /// recepcaoRespostaAsync has no branch for, so that reply goes unhandled.
        /// </summary>
        public void getInformation()
        {
            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = 0x30;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
        }

        /// <summary>
        /// The reply 0xba triggers SetTcpParameteres with the 27 bytes it returns.
        /// </summary>
        public void GetTcpParameteres()
        {

            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.GET_TCP_PARAMETERS;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
        }

        /// <summary>
        /// The payload length is 0x1b = 27. The 27 bytes go to frame bytes 8 to 34, then byte 33,
        /// which lies inside that block, is set to 0x01. Bytes 35 and 36 take the CRC: 8 + 27 + 2 =
        /// 37. The reply 0xbb asks the user to restart the device.
        /// </summary>
        public void SetTcpParameteres(byte[] tcpParameters)
        {

            byte[] frame = new byte[37];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.SET_TCP_PARAMETERS;
            frame[6] = 0x00;
            frame[7] = 0x1b;
            for (int i = 0; i < 27; i++)
            {
                frame[8 + i] = tcpParameters[i];
            }
            frame[33] = 0x01;
            enviarComando(frame);
        }

        /// <summary>
        /// Stores the command (or null) that the 0xbc reply will report to the server, then asks
        /// for the record counts.
        /// </summary>
        public void GetRecordInformation(ComandoModulo comandoModulo = null)
        {
            this.comandoModulo = comandoModulo;
            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.GET_RECORD_INFORMATION;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
        }

        /// <summary>
        /// Sends the seconds elapsed since the dtInicio epoch as four bytes, most significant
        /// first. One day after that epoch gives 86400 = 0x00015180, sent as 00 01 51 80. The cast
        /// to uint discards fractions of a second.
        /// </summary>
        public void SetTimeStamp(DateTime timestamp)
        {

            DateTime dtInicio = new DateTime(2000, 1, 1);
            ulong tsSec = (uint)((timestamp - dtInicio).TotalSeconds);

            byte[] frame = new byte[14];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.SET_TIME_STAMP;
            frame[6] = 0x00;
            frame[7] = 0x04;
            frame[8] = (byte)(tsSec >> 24);
            frame[9] = (byte)(tsSec >> 16);
            frame[10] = (byte)(tsSec >> 8);
            frame[11] = (byte)(tsSec);
            enviarComando(frame);
        }



        /// <summary>
        /// Two payload bytes: byte 8 is 1 for the first page and 0 for later pages, chosen by
        /// obtendoUsuarios, and byte 9 is a fixed 8. The flag is set after sending, so the 0xf2
        /// handler's next call asks for the following page.
        /// </summary>
        public void GetUsuarios()
        {
            byte[] frame = new byte[12];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.DOWNLOAD_USUARIOS;
            frame[6] = 0x00;
            frame[7] = 0x02;
            frame[8] = (byte)(obtendoUsuarios ? 0 : 1);
            frame[9] = 8;

            enviarComando(frame);
            obtendoUsuarios = true;
        }

        /// <summary>
        /// Two payload bytes: byte 8 is 2 for the first page and 0 for later pages, chosen by
        /// obtendoEventos, and byte 9 is a fixed 24. The 0xc0 handler keeps calling this until a
        /// page reports zero records.
        /// </summary>
        public void GetEventos()
        {
            byte[] frame = new byte[12];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.DOWNLOAD_EVENTOS;
            frame[6] = 0x00;
            frame[7] = 0x02;
            frame[8] = (byte)(obtendoEventos ? 0 : 2);
            frame[9] = 24;

            enviarComando(frame);
            obtendoEventos = true;
        }

        /// <summary>
        /// Six payload bytes: byte 8 is zero, bytes 9 to 12 are the user id high byte first, and
        /// byte 13 is the finger index (the code uses 1 and 2). The reply is 0xc4.
        /// </summary>
        public void GetDigital(uint usuarioId, int digital)
        {

            byte[] frame = new byte[16];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)(Comando.DOWNLOAD_DIGITAL);
            frame[6] = 0x00;
            frame[7] = 0x06;
            frame[8] = 0;
            frame[9] = (byte)(usuarioId >> 24);
            frame[10] = (byte)(usuarioId >> 16);
            frame[11] = (byte)(usuarioId >> 8);
            frame[12] = (byte)(usuarioId);
            frame[13] = (byte)(digital);
            enviarComando(frame);
        }

        /// <summary>
        /// The payload is 41 bytes for UNICODE models and 31 otherwise, because the identifier
        /// takes 20 or 10 bytes; the frame is 8 + payload + 2. The user id is queued and the
        /// timeout started, so the 0xf3 reply or the timeout records the result, and the 0xf3 reply
        /// releases waitManager.
        /// </summary>
        public void CadastrarUsuario(uint usuarioId, String senha, uint cartao, String identificador, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;

            byte[] frame;
            int tam;

            if (biometriaIp.GetModeloTipo() == BiometriaIp.ModeloTipo.UNICODE)
            {
                frame = new byte[51];
                tam = 41;
            }
            else
            {
                frame = new byte[41];
                tam = 31;
            }
            
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.CADASTRAR_USUARIO;
            frame[6] = (byte)(tam >> 8);
            frame[7] = (byte)tam;
            frame[8] = 0x01;
            frame[9] = 0x0;
            frame[10] = (byte)(usuarioId >> 24);
            frame[11] = (byte)(usuarioId >> 16);
            frame[12] = (byte)(usuarioId >> 8);
            frame[13] = (byte)(usuarioId);

            if (!String.IsNullOrWhiteSpace(senha))
            {
                // The password must be numeric: Int32.Parse throws on other text before anything
                // is queued or sent. Byte 14 packs the digit count into its high nibble, added to
                // the value shifted right by 16: "0012" gives 0x40, 0x00, 0x0C, so leading zeros
                // survive through the count.
                int senhaInt = Int32.Parse(senha);
                frame[14] = (byte)((senha.Length << 4) + (senhaInt >> 16));
                frame[15] = (byte)(senhaInt >> 8);
                frame[16] = (byte)(senhaInt);
            }
            else
            {
                // With no password, all three bytes are 0xFF, and byte 46 or 36 below is also
                // 0xFF.
                frame[14] = (byte)0xff;
                frame[15] = (byte)0xff;
                frame[16] = (byte)0xff;

            }

            frame[17] = (byte)(cartao >> 24);
            frame[18] = (byte)(cartao >> 16);
            frame[19] = (byte)(cartao >> 8);
            frame[20] = (byte)(cartao);

            if (biometriaIp.GetModeloTipo() == BiometriaIp.ModeloTipo.UNICODE)
            {
                // UNICODE layout: 20 bytes, two per character, a zero byte first and then the
                // character's low byte, for at most 10 characters. "AB" gives 00 41 00 42 followed
                // by zeros. A null identificador throws at identificador.Length.
                for (int i = 0; i < 20; i++)
                {
                    if (i / 2 < identificador.Length)
                    {
                        if (i % 2 == 1)
                        {
                            frame[21 + i] = (byte)(identificador[i / 2]);
                        }
                        else
                        {
                            frame[21 + i] = (byte)0x0;
                        }
                    }
                    else
                    {
                        frame[21 + i] = (byte)0x0;
                    }
                }

                // Fixed trailing fields in bytes 41 to 48; only byte 46 depends on the input (0xFF
                // when there is no password).
                frame[41] = 0x01;
                frame[42] = 0x01;
                frame[43] = 0x00;
                frame[44] = 0x00;
                frame[45] = 0x00;
                frame[46] = (byte)(String.IsNullOrWhiteSpace(senha) ? 0xFF : 0x00);
                frame[47] = 0x00;
                frame[48] = 0xbe;
            } else
            {
                // One byte per character, the low 8 bits of each char, at most 10 characters,
                // padded with zeros.
                for (int i = 0; i < 10; i++)
                {
                    if (i < identificador.Length)
                    {
                        frame[21 + i] = (byte)(identificador[i]);
                    }
                    else
                    {
                        frame[21 + i] = (byte)0x0;
                    }
                }

                // Fixed trailing fields in bytes 31 to 38; only byte 36 depends on the input.
                frame[31] = 0x01;
                frame[32] = 0x01;
                frame[33] = 0x00;
                frame[34] = 0x00;
                frame[35] = 0x00;
                frame[36] = (byte)(String.IsNullOrWhiteSpace(senha) ? 0xFF : 0x00);
                frame[37] = 0x00;
                frame[38] = 0xbe;
            }

            // The id is queued before the frame is sent, so even a fast reply finds it in the
            // queue.
            lock (filaComandosDispositivosPendentes)
            {
                filaComandosDispositivosPendentes.Enqueue(usuarioId);
            }

            enviarComando(frame);

            IniciarTimerComandoDispositivo(true);
        }




        /// <summary>
        /// Six payload bytes: byte 8 is zero, bytes 9 to 12 are the user id and byte 13 is tipo.
        /// The 0xcc reply releases waitManager and records "D" for the oldest queued id.
        /// </summary>
        public void DeletarDadosUsuario(uint usuarioId, byte tipo, ref WaitManager waitManager)
        {

            this.waitManager = waitManager;

            byte[] frame = new byte[16];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.DELETE_USUARIO;
            frame[6] = 0x00;
            frame[7] = 6;
            frame[8] = 0x00;
            frame[9] = (byte)(usuarioId >> 24);
            frame[10] = (byte)(usuarioId >> 16);
            frame[11] = (byte)(usuarioId >> 8);
            frame[12] = (byte)(usuarioId);
            frame[13] = tipo;

            lock (filaComandosDispositivosPendentes)
            {
                filaComandosDispositivosPendentes.Enqueue(usuarioId);
            }

            enviarComando(frame);
            IniciarTimerComandoDispositivo(true);
        }

        /// <summary>
        /// Four payload bytes: tipo followed by three zero bytes. It is called with 0x01 after an
        /// event download finishes, and its reply 0xce is only logged.
        /// </summary>
        public void MarcarEventosComoLido(byte tipo)
        {
            byte[] frame = new byte[14];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.MARCAR_EVENTOS_LIDOS;
            frame[6] = 0x00;
            frame[7] = 4;
            frame[8] = tipo;
            frame[9] = 0x0;
            frame[10] = 0x0;
            frame[11] = 0x0;

            enviarComando(frame);
        }

        /// <summary>
        /// No payload; the reply 0xde is only logged.
        /// </summary>
        public void OpenDoor()
        {
            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.OPEN_DOOR;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
        }

        /// <summary>
        /// The payload length is 0x0158 = 344: byte 8 is zero, bytes 9 to 12 are the user id, byte
        /// 13 is backupCode, and 338 template bytes follow at 14 to 351. A shorter template leaves
        /// zeros and a longer one is cut at 338; the frame is 8 + 344 + 2 = 354. The 0xc5 reply
        /// records "U".
        /// </summary>
        public void SalvarDigital(uint usuarioId, int backupCode, byte[] template, ref WaitManager waitManager)
        {
            this.waitManager = waitManager;
            byte[] frame = new byte[354];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.UPLOAD_DIGITAL;
            frame[6] = 0x01;
            frame[7] = 0x58;
            frame[8] = 0x00;
            frame[9] = (byte)(usuarioId >> 24);
            frame[10] = (byte)(usuarioId >> 16);
            frame[11] = (byte)(usuarioId >> 8);
            frame[12] = (byte)(usuarioId);
            frame[13] = (byte)backupCode;

            for (int i = 0; i < 338; i++)
            {
                if (i < template.Length)
                {
                    frame[14 + i] = template[i];
                }
            }

            lock (filaComandosDispositivosPendentes)
            {
                filaComandosDispositivosPendentes.Enqueue(usuarioId);
            }
         
            enviarComando(frame);
            IniciarTimerComandoDispositivo(true);
        }

        /// <summary>
        /// The 0xc8 reply fills biometriaIp.Modelo from bytes 9 to 16.
        /// </summary>
        public void GetDeviceTypeCode()
        {
            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.GET_DEVICE_TYPE_CODE;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
        }

        /// <summary>
        /// obtendoUsuarios is set after sending, so a later GetUsuarios sends 0 in byte 8 instead
        /// of 1 until a user download reaches its end.
        /// </summary>
        public void ResetDevice()
        {
            byte[] frame = new byte[10];
            frame[0] = 0xA5;
            frame[1] = (byte)(biometriaIp.DeviceId >> 24);
            frame[2] = (byte)(biometriaIp.DeviceId >> 16);
            frame[3] = (byte)(biometriaIp.DeviceId >> 8);
            frame[4] = (byte)biometriaIp.DeviceId;
            frame[5] = (byte)Comando.RESET_DEVICE;
            frame[6] = 0x00;
            frame[7] = 0x00;
            enviarComando(frame);
            obtendoUsuarios = true;
        }


        /// <summary>
        /// Table-driven CRC-16 using the reflected polynomial 0x8408 (0x1021 bit-reversed),
        /// starting at 0xFFFF with no final XOR. enviarComando stores the result low byte first.
        /// </summary>
        public static class Crc16
        {
            const ushort polynomial = 0x8408; //1021h
            static readonly ushort[] table = new ushort[256];

            /// <summary>
            /// Processes the bytes least significant bit first: index = (low byte of crc) XOR byte,
            /// then crc = (crc &gt;&gt; 8) XOR table[index]. An empty array returns 0xFFFF.
            /// </summary>
            public static ushort ComputeChecksum(byte[] bytes)
            {
                ushort crc = 0xFFFF;// 65535;
                for (int i = 0; i < bytes.Length; ++i)
                {
                    byte index = (byte)(crc ^ bytes[i]);
                    crc = (ushort)((crc >> 8) ^ table[index]);
                }
                return crc;
            }

            /// <summary>
            /// Builds the 256-entry table once, before first use. It shifts right and applies the
            /// polynomial whenever the low bit of value XOR temp is 1; for example, entry 0 works
            /// out to 0 and entry 1 to 0x1189.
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
    }
}
