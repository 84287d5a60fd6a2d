/*
 * TCP server that barcode readers connect to. StartListening binds to the configured ServidorIp
 * and ServidorPorta, then loops, posting one BeginAccept at a time and blocking on allDone until
 * AcceptCallback signals. Each accepted connection runs its own chain of ReadCallback calls, one
 * per received chunk. Each call decodes ASCII text, marks readers connected, answers one message,
 * and passes other text to the LeitorCodBarrasController whose reader IP matches the sender.
 */
using Integrador.Controller.Nice;
using MiveMex.Controller;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;

namespace MiveMex.ServerListener
{
    public class AsynchronousSocketListenerLeitorCodBarras
    {

        /// <summary>
        /// Supplies the bind address and is the subject of timeout and listen-failure logs.
        /// Received messages are instead routed by remote IP through the global lists.
        /// </summary>
        private LeitorCodBarras leitorCodBarras;

        /// <summary>
        /// This is the inactivity timeout. It restarts on every pass of the accept loop and on
        /// every received chunk. When it fires, a timeout is logged and the countdown starts again.
        /// </summary>
        private System.Timers.Timer timerReconexao = new System.Timers.Timer();

        /// <summary>
        /// Reset before each BeginAccept and set by AcceptCallback, so the accept loop never has
        /// more than one accept outstanding.
        /// </summary>
        public ManualResetEvent allDone = new ManualResetEvent(false);

        /// <summary>
        /// Kept across calls, so a reconnecting StartListening reuses the socket bound earlier
        /// instead of binding again.
        /// </summary>
        private Socket listener;

        public AsynchronousSocketListenerLeitorCodBarras(LeitorCodBarras leitorCodBarras)
        {
            this.leitorCodBarras = leitorCodBarras;
            this.timerReconexao.Elapsed += new ElapsedEventHandler(this.OnTimedEvent);
        }

        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            // Disabled first so it does not fire again while the timeout is logged. The accept loop
            // already running keeps listening.
            timerReconexao.Enabled = false;
            LogManager.Add(leitorCodBarras, Enumeration.LogTipo.ERRO, "Erro de conexão: Timeout - O leitor não se conectou", DateTime.Now);
            IniciarTimerReconexao(true);
        }

        /// <summary>
        /// Disabling before enabling makes each call restart the full countdown; with false it only
        /// stops the timer.
        /// </summary>
        private void IniciarTimerReconexao(bool habilitar)
        {
            this.timerReconexao.Enabled = false;
            if (habilitar)
            {
                // 5 * 60 * 1000 = 300000 ms, which is five minutes.
                timerReconexao.Interval = 5 * 60 * 1000;
                this.timerReconexao.Enabled = true;
            }
        }

        /// <summary>
        /// With reconectar true it waits 60000 ms, skips Bind and calls Listen again on the kept
        /// socket, so a first call needs false. ServidorIp must parse as an address and
        /// ServidorPorta must have a value. Both are read before the try, so failures there reach
        /// the caller unlogged.
        /// </summary>
        public void StartListening(bool reconectar)
        {
            var ipAddress = IPAddress.Parse(leitorCodBarras.ServidorIp);            

            IPEndPoint localEndPoint = new IPEndPoint(ipAddress, (int)leitorCodBarras.ServidorPorta);            

            if (this.listener == null)
            {
                listener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }
            if (reconectar)
            {
                Thread.Sleep(60000);
            }
            
            try
            {
                if (!reconectar)
                {
                    listener.Bind(localEndPoint);
                }
                listener.Listen(100);

                while (true)
                {
                    // Reset before posting, so WaitOne waits for this accept and not for one
                    // signaled earlier.
                    allDone.Reset();
                    IniciarTimerReconexao(true);

                    
                    Console.WriteLine("Waiting for a connection...");
                    listener.BeginAccept(
                        new AsyncCallback(AcceptCallback),
                        listener);

                    allDone.WaitOne();
                }
            }
            catch (Exception e)
            {
                LogManager.Add(leitorCodBarras, Enumeration.LogTipo.EXCECAO, "Erro de conexão: Não foi possível aguardar conexões no endereço configurado - " + e.Message + " ----- " + e.StackTrace);
                LogManager.AddLogModuloStatus(leitorCodBarras, Enumeration.ModuloStatus.DESCONECTADO, e);
            }

            Console.WriteLine("\nPress ENTER to continue...");
            Console.Read();

        }

        /// <summary>
        /// Runs when a client connects. Signaling first lets the loop post the next accept while
        /// this one is set up, and each connection gets its own StateObject, so buffers are never
        /// shared.
        /// </summary>
        public void AcceptCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.  
            allDone.Set();

            // Get the socket that handles the client request.  
            Socket listener = (Socket)ar.AsyncState;
            Socket handler = listener.EndAccept(ar);

            // Create the state object.  
            StateObject state = new StateObject();
            state.workSocket = handler;
            // ReadCallback posts this same receive again after each handled chunk, forming the
            // per-connection read chain.
            handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                new AsyncCallback(ReadCallback), state);
        }

        /// <summary>
        /// Handles one received chunk. When 0 bytes arrive (peer closed) or the connection drops,
        /// no new BeginReceive is posted and the socket is closed.
        /// </summary>
        public void ReadCallback(IAsyncResult ar)
        {
            String content = String.Empty;
            // Retrieve the state object and the handler socket  
            // from the asynchronous state object.  
            StateObject state = (StateObject)ar.AsyncState;
            Socket handler = state.workSocket;
            // Read data from the client socket.
            int bytesRead;
            try
            {
                bytesRead = handler.EndReceive(ar);
            }
            catch (SocketException)
            {
                handler.Close();
                return;
            }
            if (bytesRead > 0)
            {
                // Clearing makes each chunk stand alone: text split across two receives is handled
                // as two separate messages, each at most StateObject.BufferSize bytes.
                state.sb.Clear();

                state.sb.Append(Encoding.ASCII.GetString(
                    state.buffer, 0, bytesRead));
                content = state.sb.ToString();
                IPEndPoint iPEndPoint = (IPEndPoint)handler.RemoteEndPoint;

                // A suffix test ending in a NUL character. It only logs success and marks the
                // matching reader CONECTADO; nothing is sent back.
                if (content.EndsWith("0001\0"))
                {
                    if (GlobalVariables.listLeitorCodBarras != null)
                    {
                        // Matched by exact string equality between Ip and the remote address text.
                        // An Ip written in another form finds nothing, and the chunk is then
                        // ignored.
                        var leitorCodBarras = GlobalVariables.listLeitorCodBarras.FirstOrDefault(x => x.Ip == iPEndPoint.Address.ToString());
                        if (leitorCodBarras != null)
                        {
                            LogManager.Add(leitorCodBarras, Enumeration.LogTipo.SUCESSO, "Conectado ao leitor de código de barras");
                            LogManager.AddLogModuloStatus(leitorCodBarras, Enumeration.ModuloStatus.CONECTADO);
                        }
                    }

                }
                else if (content == "K000")
                {
                    // A chunk of exactly "K000" marks the matching reader CONECTADO without a log
                    // line. The "A00" reply below is sent even when no reader matched.
                    if (GlobalVariables.listLeitorCodBarras != null)
                    {
                        var leitorCodBarras = GlobalVariables.listLeitorCodBarras.FirstOrDefault(x => x.Ip == iPEndPoint.Address.ToString());
                        if (leitorCodBarras != null)
                        {
                            LogManager.AddLogModuloStatus(leitorCodBarras, Enumeration.ModuloStatus.CONECTADO);
                        }
                    }

                    Send(handler, "A00");                    
                }
                else
                {
                    // Any other text goes to the controller whose reader IP matches; with no list
                    // or no match it is dropped.
                    if (GlobalVariables.listLeitorCodBarrasController != null)
                    {
                        var leitorCodBarrasController = GlobalVariables.listLeitorCodBarrasController.FirstOrDefault(x => x.GetLeitorCodBarras().Ip == iPEndPoint.Address.ToString());

                        if (leitorCodBarrasController != null)
                        {
                            leitorCodBarrasController.TratarMensagem(content);
                        }
                    }
                }

                // Reached for every chunk with data, even dropped text, so the connection keeps
                // reading and the timeout restarts.
                IniciarTimerReconexao(true);
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);                
            }
            else
            {
                handler.Close();
            }
        }

        /// <summary>
        /// Returns once the send is posted. SendCallback only writes the byte count or the
        /// exception to the console, so a failed reply is neither logged through LogManager nor
        /// retried.
        /// </summary>
        private void Send(Socket handler, String data)
        {
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            handler.BeginSend(byteData, 0, byteData.Length, 0,
                new AsyncCallback(SendCallback), handler);
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket handler = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                int bytesSent = handler.EndSend(ar);
                Console.WriteLine("Sent {0} bytes to client.", bytesSent);

            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }
}
