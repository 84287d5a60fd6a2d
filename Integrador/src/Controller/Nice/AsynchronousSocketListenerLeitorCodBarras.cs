using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Timers;

namespace Integrador.Controller.Nice
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    // State object for reading client data asynchronously  
    public class StateObject
    {
        // Size of receive buffer.  
        public const int BufferSize = 1024;
        // Client socket.  
        public Socket workSocket = null;
        // Receive buffer.  
        public byte[] buffer = new byte[BufferSize];
        // Received data string.  
        public StringBuilder sb = new StringBuilder();
    }

    /// <summary>
    /// Server side for barcode readers: the readers connect to this listener, and a timer restarts
    /// listening if nothing arrives for 5 minutes.
    /// </summary>
    public class AsynchronousSocketListenerLeitorCodBarras
    {
        private LeitorCodBarras leitorCodBarras;
        private Socket listener;
        private System.Timers.Timer timerReconexao = new System.Timers.Timer();


        // Thread signal.  
        public ManualResetEvent allDone = new ManualResetEvent(false);

        // Incremented by each StartListening call; an older accept loop exits when it sees a newer value.
        private int geracaoEscuta;

        public AsynchronousSocketListenerLeitorCodBarras(LeitorCodBarras leitorCodBarras)
        {
            this.leitorCodBarras = leitorCodBarras;
            timerReconexao.Elapsed += new ElapsedEventHandler(OnTimedEvent);
        }

        /// <summary>
        /// The timer is stopped first so it cannot fire again during StartListening's 60-second
        /// wait.
        /// </summary>
        private void OnTimedEvent(Object source, ElapsedEventArgs e)
        {
            timerReconexao.Enabled = false;

            LogManager.Add(leitorCodBarras, LogTipo.Erro, "Erro de conexão: Timeout - O leitor não se conectou", DateTime.Now);

            StartListening(true);

        }

        /// <summary>
        /// Re-arming always disables first, so every accept or message restarts the full 5-minute
        /// countdown.
        /// </summary>
        private void IniciarTimerReconexao(bool habilitar)
        {
            timerReconexao.Enabled = false;

            if (habilitar)
            {

                var tempo_1h = 300000; //5 minutos
                timerReconexao.Interval = tempo_1h;
                timerReconexao.Enabled = true;
            }
        }

        /// <summary>
        /// Blocks the calling thread in the accept loop until a later call replaces it. With reconectar the socket is
        /// reused without Bind, because it is already bound.
        /// </summary>
        public void StartListening(bool reconectar)
        {
            IPAddress ipAddress = IPAddress.Parse(leitorCodBarras.ServidorIp);
            IPEndPoint localEndPoint = new IPEndPoint(ipAddress, leitorCodBarras.ServidorPorta.Value);

            int geracao = Interlocked.Increment(ref geracaoEscuta);
            allDone.Set();

            if (listener == null)
            {
                listener = new Socket(ipAddress.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            }

            if (reconectar)
            {
                // With reconectar the call waits 60 seconds before listening again.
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
                    // Set the event to nonsignaled state.  
                    allDone.Reset();

                    IniciarTimerReconexao(true);

                    // Start an asynchronous socket to listen for connections.  
                    Console.WriteLine("Waiting for a connection...");
                    // One pending accept at a time; allDone is set by AcceptCallback before the
                    // loop posts the next one.
                    listener.BeginAccept(new AsyncCallback(AcceptCallback), listener);

                    // Wait until a connection is made before continuing.  
                    allDone.WaitOne();

                    if (geracao != Thread.VolatileRead(ref geracaoEscuta))
                    {
                        return;
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(leitorCodBarras, LogTipo.Critico, "Erro de conexão: Não foi possível aguardar conexões no endereço configurado - " + ex.Message + " ----- " + ex.StackTrace);

                ModuloController.AddLogModuloStatus(leitorCodBarras, ModuloStatus.Offline, ex);



            }

            Console.WriteLine("\nPress ENTER to continue...");
            Console.Read();

        }

        public void AcceptCallback(IAsyncResult ar)
        {
            // Signal the main thread to continue.  
            allDone.Set();

            // Get the socket that handles the client request.  
            Socket listener = (Socket)ar.AsyncState;
            // Each accepted connection gets its own StateObject and 1024-byte buffer.
            Socket handler = listener.EndAccept(ar);

            // Create the state object.  
            StateObject state = new StateObject();
            state.workSocket = handler;
            handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);
        }

        public void ReadCallback(IAsyncResult ar)
        {
            String content = string.Empty;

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
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
                handler.Close();
                return;
            }

            // A read of zero bytes means the peer closed; no new receive is posted, and the socket
            // is closed.
            if (bytesRead > 0)
            {
                // Every read is handled as a whole message; a message split across reads, or two
                // joined in one read, is not reassembled.
                state.sb.Clear();
                state.sb.Append(Encoding.ASCII.GetString(state.buffer, 0, bytesRead));

                content = state.sb.ToString();

                IPEndPoint remoteIpEndPoint = (IPEndPoint)handler.RemoteEndPoint;

                // Messages ending in "0001" plus a NUL are keep-alives: the sender is matched by
                // remote IP and marked online.
                if (content.EndsWith("0001\0"))
                {
                    //Conexão Keepal-Alive

                    if (GlobalVariables.listLeitorCodBarras != null)
                    {
                        var leitor = GlobalVariables.listLeitorCodBarras.FirstOrDefault(x => x.Ip == remoteIpEndPoint.Address.ToString());
                        if (leitor != null)
                        {
                            LogManager.Add(leitor, LogTipo.Informacao, "Conectado ao leitor de código de barras");
                            ModuloController.AddLogModuloStatus(leitor, ModuloStatus.Online);
                        }
                    }

                }
                else if (content == "K000")
                {
                    if (GlobalVariables.listLeitorCodBarras != null)
                    {
                        var leitor = GlobalVariables.listLeitorCodBarras.FirstOrDefault(x => x.Ip == remoteIpEndPoint.Address.ToString());
                        if (leitor != null)
                        {
                            ModuloController.AddLogModuloStatus(leitor, ModuloStatus.Online);
                        }
                    }

                    Send(handler, "A00");
                }
                else if (content != null)
                {
                    if (GlobalVariables.listLeitorCodBarrasController != null)
                    {
                        // Any other content goes to the controller whose reader IP matches the
                        // sender; unknown IPs are silently ignored.
                        var leitorCodBarrasController = GlobalVariables.listLeitorCodBarrasController.FirstOrDefault(x => x.GetLeitorCodBarras().Ip == remoteIpEndPoint.Address.ToString());
                        if (leitorCodBarrasController != null)
                        {
                            leitorCodBarrasController.TratarMensagem(content);
                        }
                    }



                }

                // Any received data counts as activity and postpones the reconnect timeout.
                IniciarTimerReconexao(true);
                handler.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0, new AsyncCallback(ReadCallback), state);

            }
            else
            {
                handler.Close();
            }
        }

        private void Send(Socket handler, String data)
        {
            // Convert the string data to byte data using ASCII encoding.  
            byte[] byteData = Encoding.ASCII.GetBytes(data);

            // Begin sending the data to the remote device.  
            handler.BeginSend(byteData, 0, byteData.Length, 0, new AsyncCallback(SendCallback), handler);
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
