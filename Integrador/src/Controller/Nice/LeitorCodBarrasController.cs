/*
 * Keeps a TCP connection to the reader described by a LeitorCodBarras, decodes what it receives
 * into text for TratarMensagem, and reports online and offline status to ModuloController and
 * LogManager. Conectar starts an asynchronous connect. ConnectCallback then starts a read chain in
 * ReadCallback_TCP, which re-arms BeginRead after each chunk, and also starts KeepAlive. Errors on
 * these paths call Reconectar, which repeats Conectar until conectado is set or Dispose sets
 * descartado. The flags conectado, AguardandoRetornoCallback, reconectando and descartado are
 * plain fields written from the calling thread, from socket callbacks and from the keep-alive
 * task.
 */
using Integrador.Connectivity.SignalR.Hub;
using MiveMex;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Integrador.Controller.Nice
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public partial class LeitorCodBarrasController : IDisposable
    {
        private LeitorCodBarras leitorCodBarras;
        private TcpClient tcpClient;

        private IAsyncResult conexaoAsyncResult;
        /// <summary>
        /// Set true only in ConnectCallback, after the first read has started. Reads and the
        /// keep-alive loop stop once it turns false.
        /// </summary>
        private bool conectado;

        private Task taskKeepAlive;
        /// <summary>
        /// Stops a Reconectar call from starting a second retry loop while one is already running,
        /// including the nested call made from Conectar's catch.
        /// </summary>
        private bool reconectando = false;

        /// <summary>
        /// True from just before BeginConnect until ConnectCallback finishes, so a second Conectar
        /// does not close a client whose connect is still pending.
        /// </summary>
        private bool AguardandoRetornoCallback;

        /// <summary>
        /// Set by Dispose; it makes Conectar do nothing and ends the Reconectar loop.
        /// </summary>
        private bool descartado;

        public LeitorCodBarrasController(LeitorCodBarras leitorCodBarras)
        {
            this.leitorCodBarras = leitorCodBarras;
        }

        public LeitorCodBarras GetLeitorCodBarras()
        {
            return leitorCodBarras;
        }

        /// <summary>
        /// Closes any previous client and begins a connect to Ip:Porta, with the outcome handled in
        /// ConnectCallback. An Ip that IPAddress.Parse rejects, or a Porta outside 0 to 65535 for
        /// Convert.ToUInt16, throws here and lands in the catch below.
        /// </summary>
        public void Conectar()
        {
            try
            {
                if (descartado)
                {
                    return;
                }

                if (AguardandoRetornoCallback)
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, "Leitor QR - Aguardando retorno da conexão com o equipamento");
                    return;
                }

                if (tcpClient != null)
                {
                    tcpClient.Close();
                    tcpClient = null;
                }

                AguardandoRetornoCallback = true;

                tcpClient = new TcpClient(AddressFamily.InterNetwork);

                tcpClient.Client.SendTimeout = 5000;
                tcpClient.Client.ReceiveTimeout = 5000;
                tcpClient.BeginConnect(System.Net.IPAddress.Parse(leitorCodBarras.Ip), Convert.ToUInt16(leitorCodBarras.Porta), new AsyncCallback(ConnectCallback), tcpClient);
                // Blocks the caller for half a second. The connect may still be pending when this
                // method returns.
                System.Threading.Thread.Sleep(500);
            }
            catch (Exception ex)
            {
                // When Conectar runs inside Reconectar's loop, this Reconectar call returns at
                // once because of the reconectando guard, and the outer loop retries after its
                // sleep.
                AguardandoRetornoCallback = false;
                LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Erro durante a tentativa de conexão: {ex.Message}----- {ex.StackTrace}");
                ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.OFFLINE, ex);

                try
                {
                    tcpClient.Close();
                }
                catch (Exception exx)
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Erro durante a tentativa de fechar a conexão: {exx.Message}", DateTime.Now);
                }

                Reconectar();
            }
        }

        public void Desconectar()
        {
            // Clearing the flag first makes a pending ReadCallback_TCP return without
            // reconnecting, and makes the keep-alive loop exit at its next check.
            conectado = false;
            try
            {
                tcpClient.GetStream().Close();
                tcpClient.Close();
            }
            catch (Exception ex)
            {
                LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Falha ao encerrar conexão com o leitor de código de barras: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Runs on a thread-pool thread. EndConnect throws when the connection is refused or times
        /// out, which sends control to the catch and then to Reconectar.
        /// </summary>
        private void ConnectCallback(IAsyncResult result)
        {
            try
            {
                TcpClient tcpClient = (TcpClient)result.AsyncState;
                if (tcpClient != null)
                {
                    tcpClient.EndConnect(result);
                    if (tcpClient.Connected)
                    {
                        // Uses the field rather than the local client, so both refer to the same
                        // object only if Conectar has not replaced the client in the meantime.
                        NetworkStream networkStream = this.tcpClient.GetStream();

                        // One buffer, sized to the receive buffer, is reused by every read in the
                        // chain.
                        byte[] read = new byte[this.tcpClient.ReceiveBufferSize];
                        networkStream.BeginRead(read, 0, read.Length, ReadCallback_TCP, read);

                        conectado = true;
                        LogManager.Add(leitorCodBarras, LogTipo.SUCESSO, $"Leitor QR - Conectado ao leitor de código de barras");

                        // Log modulo ONLINE
                        ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.ONLINE);
                        // Called after conectado is set, because the keep-alive loop condition
                        // tests it.
                        KeepAlive();
                    }
                    else
                    {
                        conectado = false;
                        LogManager.Add(leitorCodBarras, LogTipo.INFO, $"Não foi possível conectar ao leitor de código de barras");
                        ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.OFFLINE);
                        AguardandoRetornoCallback = false;
                        Reconectar();
                    }
                }
            }
            catch (Exception ex)
            {
                // This is an exact type comparison, so subclasses of SocketException take the
                // second branch.
                if (ex.GetType() == typeof(SocketException))
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Falha na tentativa de conexão, erro relacionado a rede: {ex.Message} ----- {ex.StackTrace}");

                }
                else
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Falha na tentativa de conexão com o leitor de código de barras: {ex.Message} ----- {ex.StackTrace}");
                }
                ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.OFFLINE);
                AguardandoRetornoCallback = false;
                Reconectar();
            }
            finally
            {
                // Clears the flag on every outcome, including success, so a later Conectar can
                // proceed.
                AguardandoRetornoCallback = false;
            }
        }

        /// <summary>
        /// Each call completes one BeginRead and starts the next, so at most one read is
        /// outstanding per connection.
        /// </summary>
        private void ReadCallback_TCP(IAsyncResult result)
        {
            if (!conectado)
            {
                return;
            }

            NetworkStream networkStream = null;
            try
            {
                if (tcpClient.Connected)
                {
                    networkStream = tcpClient.GetStream();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"{ex.Message} ----- {ex.StackTrace}");
                return;
            }

            try
            {
                // This is the same buffer passed to BeginRead.
                byte[] read = result.AsyncState as byte[];
                // EndRead returns 0 when the reader closes the connection; the module is then
                // logged offline and reconnecting starts.
                int length = networkStream.EndRead(result);
                if (length == 0)
                {
                    ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.OFFLINE);
                    Reconectar();
                    return;
                }

                //Copia os dados lidos em um buffer
                byte[] buf = new byte[length];
                // Copies only the bytes of this read. Bytes past length may be left over from an
                // earlier, longer read.
                for (int i = 0; i < length; i++)
                {
                    buf[i] = read[i];
                }

                //Re-Log modulo para ele permanecer online
                ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.ONLINE);

                try
                {
                    // Each chunk is decoded with code page 437 on its own. A message split across
                    // two reads therefore reaches TratarMensagem as two strings, and an error
                    // inside it is logged without stopping the read chain.
                    TratarMensagem(Encoding.GetEncoding(437).GetString(buf));
                }
                catch (Exception ex)
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"{ex.Message} ----- {ex.StackTrace}");
                }

                if (tcpClient.Connected)
                {
                    try
                    {
                        networkStream.BeginRead(read, 0, read.Length, ReadCallback_TCP, read);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            tcpClient.Close();
                        }
                        catch (Exception exx)
                        {
                            LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Falha ao fechar o socket: {exx.Message} ----- {exx.StackTrace}", DateTime.Now);
                        }

                        conectado = false;
                        LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Falha ao abrir leitura assíncrona: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                        ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.OFFLINE, ex);
                        Reconectar();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Falha ao receber resposta do leitor de código de barras: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.OFFLINE, ex);
                Reconectar();
            }
        }

        public void KeepAlive()
        {
            // Runs as a background loop sending one byte every 10 seconds; it exits on the first
            // check after conectado turns false or the client is replaced, so up to 10 seconds
            // may pass before it stops.
            TcpClient cliente = tcpClient;
            // StartNew with an async lambda returns a Task wrapping the inner task, so
            // taskKeepAlive completes at the first await rather than when the loop ends.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    // A send error here triggers Reconectar from this task; once that reconnect
                    // replaces the client, the do-while ends this task.
                    enviarMensagem(new byte[] { 0x01 });
                    await Task.Delay(10000);
                }
                while (conectado && tcpClient == cliente);
            });
        }

        /// <summary>
        /// Writes two upper-case hex digits per byte, for example {0x01, 0xAB} gives "01AB".
        /// </summary>
        public static string BytesToHexString(byte[] bytes)
        {
            StringBuilder hexString = new StringBuilder(bytes.Length * 2);
            foreach (byte b in bytes)
            {
                try
                {
                    hexString.AppendFormat("{0:X2}", b);
                }
                catch (Exception)
                {
                }
            }

            return hexString.ToString();
        }

        /// <summary>
        /// The first block formats buf as spaced hex text. For {0x01, 0xAB}, "01AB" becomes "01 AB
        /// " because the loop inserts at positions 2 and 5. The second block sends buf
        /// synchronously, so it can block for up to the 5000 ms SendTimeout.
        /// </summary>
        public void enviarMensagem(byte[] buf)
        {
            try
            {
                int length = buf.Length;

                string temp = BytesToHexString(buf);
                temp = temp.Substring(0, length * 2);
                for (int i = 2; i < (length * 3); i += 3)
                {
                    temp = temp.Insert(i, " ");
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - erro ao montar mensagem do keepalice que vai ser mandada para o QR code: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
            }

            try
            {
                // When the client is null or not connected, nothing is sent and no error is
                // raised.
                if (tcpClient != null && tcpClient.Connected)
                {
                    tcpClient.Client.Send(buf);
                }
            }
            catch (Exception ex)
            {
                if (ex.GetType() == typeof(SocketException))
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Erro durante o keepAlive, possivel erro de rede: {ex.Message} ----- {ex.StackTrace}");
                }
                else
                {
                    LogManager.Add(leitorCodBarras, LogTipo.SENTINELLA, $"Leitor QR - Erro ao mandar mensagem durante o keepAlive" + ex.Message + " ----- " + ex.StackTrace);
                }

                // When called from the keep-alive task, this blocks that task's thread in the
                // retry loop.
                Reconectar();
            }
        }

        /// <summary>
        /// Starts an asynchronous send whose completion is handled by SendCallback, with the socket
        /// passed as the state object.
        /// </summary>
        private static void Send(Socket handler, byte[] byteData)
        {
            // Begin sending the data to the remote device.  
            handler.BeginSend(byteData, 0, byteData.Length, 0,
                new AsyncCallback(SendCallback), handler);
        }

        private static void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                int bytesSent = handler.EndSend(ar);
            }
            catch (Exception e)
            {
                // Send failures are written only to the console. They are neither logged to
                // LogManager nor followed by a reconnect.
                Console.WriteLine(e.ToString());
            }
        }

        private void Reconectar()
        {
            if (reconectando)
            {
                return;
            }

            reconectando = true;

            // Clearing the flag stops the keep-alive loop and makes pending read callbacks return
            // early while retries run.
            conectado = false;
            // Blocks the calling thread, which may be a socket callback, retrying every 10 seconds
            // until ConnectCallback sets conectado or Dispose is called. Conectar returns after its
            // 500 ms wait without awaiting the outcome, so the sleep gives the callback time to run.
            do
            {
                Conectar();
                System.Threading.Thread.Sleep(10000);
            }
            while (!conectado && !descartado);

            // Reached once a connect succeeds or the controller is disposed, so a later failure
            // can start a new loop.
            reconectando = false;
        }

        public void Dispose()
        {
            // Closes any existing client and ends a running reconnect loop.
            descartado = true;
            if (tcpClient != null)
            {
                Desconectar();
                // Desconectar has already closed this client, and this second Close is reached
                // only when Desconectar did not throw past its own catch.
                tcpClient.Close();
            }
        }
    }
}
