/*
 * Drives a network receipt printer over raw TCP, sending short byte commands and text to print a
 * visitor pass with a barcode. The keep-alive loop, the single-command methods and the template
 * printer share one TcpClient field, and lockCliente serialises opening, closing and sending on
 * it. Conectar connects asynchronously, and ConnectCallback logs the module status and starts a
 * read. ImprimirTemplateVisitante connects synchronously when no connection is open and closes
 * only a connection it opened itself. Every send goes through EnviarComando, which drops the bytes
 * when the client is not connected.
 */
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using MiveMex.Enumeration;

namespace MiveMex.Controller
{
    public class ImpressoraController
    {
        private ImpressoraIp impressoraIp;
        /// <summary>
        /// Replaced by Conectar and by ImprimirTemplateVisitante, and read by the send and callback
        /// methods.
        /// </summary>
        private TcpClient tcpClient;

        private IAsyncResult conexaoAsyncResult;

        private Task taskKeepAlive;

        /// <summary>
        /// Held across a whole template print, so the keep-alive loop cannot close or replace the
        /// client part way through a pass. C# locks are re-entrant, so the nested EnviarComando
        /// calls inside that print do not block.
        /// </summary>
        private readonly object lockCliente = new object();

        public ImpressoraController(ImpressoraIp impressoraIp)
        {
            this.impressoraIp = impressoraIp;
        }

        public ImpressoraIp GetImpressora()
        {
            return impressoraIp;
        }

        public void KeepAlive()
        {
            // Every 5 minutes the loop opens a connection, holds it for 10 seconds and then closes
            // it. EnviarComando drops bytes when there is no connection, so a template printed
            // outside that 10-second window opens a connection of its own.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    try
                    {
                        // Conectar only starts the connection; the result arrives later in
                        // ConnectCallback, and the sleep below gives it time to complete.
                        Conectar();
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Falha na tentativa de conexão com impressora: " + ex.Message + " ----- " + ex.StackTrace);
                    }
                    Thread.Sleep(10000);
                    Desconectar();
                    // The loop never ends, and each call to KeepAlive starts a further loop of its
                    // own.
                    await Task.Delay(300000).ConfigureAwait(false);
                }
            });
        }

        /// <summary>
        /// Creates a new client on each call and begins an asynchronous connect to the configured
        /// address and port. A malformed address makes IPAddress.Parse throw here, in the caller,
        /// and not in the callback.
        /// </summary>
        public void Conectar()
        {
            lock (lockCliente)
            {
                tcpClient = new TcpClient(AddressFamily.InterNetwork);
                tcpClient.BeginConnect(System.Net.IPAddress.Parse(impressoraIp.Ip), Convert.ToUInt16(impressoraIp.Porta), new AsyncCallback(ConnectCallback), tcpClient);
            }
        }

        /// <summary>
        /// Closes the stream only when the client is connected, then closes the client. Errors are
        /// logged and not thrown.
        /// </summary>
        public void Desconectar()
        {
            lock (lockCliente)
            {
                try
                {
                    if (tcpClient.Connected)
                    {
                        tcpClient.GetStream().Close();
                    }
                    tcpClient.Close();
                }
                catch (Exception ex)
                {
                    LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Falha ao encerrar conexão com a impressora: " + ex.Message + " ----- " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// Completes the connect on the client passed as state to BeginConnect. On success it logs
        /// the CONECTADO status and starts an asynchronous read into a buffer sized to the client's
        /// receive buffer. On failure it logs DESCONECTADO, with the exception when one was thrown.
        /// </summary>
        private void ConnectCallback(IAsyncResult result)
        {
            conexaoAsyncResult = result;
            try
            {
                ((TcpClient)result.AsyncState).EndConnect(result);
                if (tcpClient != null && tcpClient.Connected)
                {
                    LogManager.Add(impressoraIp, LogTipo.INFORMACAO, "Impressora conectada");
                    LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.CONECTADO);

                    NetworkStream stream = tcpClient.GetStream();
                    byte[] bufferResposta = new byte[tcpClient.ReceiveBufferSize];
                    stream.BeginRead(bufferResposta, 0, bufferResposta.Length, new AsyncCallback(ReadCallback_TCP1), bufferResposta);
                }
                else
                {
                    LogManager.Add(impressoraIp, LogTipo.ERRO, "Não foi possível conectar à impressora");
                    LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.DESCONECTADO);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Falha na tentativa de conexão com impressora: " + ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.DESCONECTADO, ex);
            }
        }

        /// <summary>
        /// Completes the read started by ConnectCallback. It returns quietly when the client is no
        /// longer connected, and a failure while ending the read is logged as DESCONECTADO.
        /// </summary>
        private void ReadCallback_TCP1(IAsyncResult result)
        {
            NetworkStream stream = null;
            try
            {
                if (tcpClient.Connected)
                {
                    stream = tcpClient.GetStream();
                }
                else
                {
                    return;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                return;
            }

            try
            {
                byte[] bytes = result.AsyncState as byte[];
                int numberOfReadBytes = stream.EndRead(result);
                byte[] newBytes = new byte[numberOfReadBytes];
                for (int i = 0; i < numberOfReadBytes; i++)
                {
                    newBytes[i] = bytes[i];
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Falha ao receber resposta da impressora: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.DESCONECTADO, ex);
            }
        }

        public void AvancarLinha()
        {
            byte[] comando = new byte[1];
            comando[0] = 0x0a;
            EnviarComando(comando);
        }

        public void CortarParcial()
        {
            byte[] comando = new byte[1];
            comando[0] = 0x10;
            EnviarComando(comando);
        }

        public void CortarTotal()
        {
            byte[] comando = new byte[1];
            comando[0] = 0x11;
            EnviarComando(comando);
        }

        public void Resetar()
        {
            byte[] comando = new byte[2];
            comando[0] = 0x1b;
            comando[1] = 0x40;
            EnviarComando(comando);
        }

        public void AtivarExpandido()
        {
            byte[] comando = new byte[2];
            comando[0] = 0x1b;
            comando[1] = 0x41;
            EnviarComando(comando);
        }

        public void AtivarLinhaDupla()
        {
            byte[] comando = new byte[2];
            comando[0] = 0x1b;
            comando[1] = 0x43;
            EnviarComando(comando);
        }

        public void AtivarEnfatizado()
        {
            byte[] comando = new byte[2];
            comando[0] = 0x1b;
            comando[1] = 0x45;
            EnviarComando(comando);
        }

        public void CancelarAtributosImpressao()
        {
            byte[] comando = new byte[2];
            comando[0] = 0x1b;
            comando[1] = 0x47;
            EnviarComando(comando);
        }

        /// <summary>
        /// Encodes the text with code page 437, sends it, then sends a line feed through
        /// AvancarLinha, so each call prints one line.
        /// </summary>
        public void ImprimirTexto(string texto)
        {
            var bytes = Encoding.GetEncoding(437).GetBytes(texto);
            EnviarComando(bytes);
            AvancarLinha();
        }

        public void ImprimirCodigoBarras_EAN13(string conteudo)
        {
            // Longer content is logged and nothing is printed; shorter content is left-padded with
            // zeros to 12 characters. Example: "123" becomes "000000000123".
            if (conteudo.Length > 12)
            {
                LogManager.Add(impressoraIp, LogTipo.ERRO, "Tentativa de impressão de código de barras \"EAN-13\" com mais de 12 caracteres");
                return;
            }
            for (int i = conteudo.Length; i < 12; i++)
            {
                conteudo = conteudo.Insert(0, "0");
            }

            // Holds a 6-byte header followed by the 12 ASCII digits, so the padded content fills
            // the array exactly: 6 + 12 = 18.
            var comando = new byte[18];
            comando[0] = 0x1b;
            comando[1] = 0x49;
            comando[2] = 0x04;
            comando[3] = 0x02;
            comando[4] = 0x78; //Largura da barra (Px)
            comando[5] = 0x0C; //Altura do código de barras

            var conteudoBytes = Encoding.ASCII.GetBytes(conteudo);
            for (int i = 0; i < conteudoBytes.Length; i++)
            {
                comando[i + 6] = conteudoBytes[i];
            }
            EnviarComando(comando);
        }

        /// <summary>
        /// Sends only when a client exists and is connected, and otherwise drops the bytes without
        /// logging. After each send it pauses 30 ms. Exceptions are logged, not thrown.
        /// </summary>
        public void EnviarComando(byte[] comando)
        {
            lock (lockCliente)
            {
                try
                {
                    if (tcpClient != null && tcpClient.Connected)
                    {
                        tcpClient.Client.Send(comando);
                        Thread.Sleep(30);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(impressoraIp, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                }
            }
        }

        public void ImprimirTemplateVisitante(string codigoBarras, string nomeVisitante, string unidadeNome, string blocoNome, string condominioNome, DateTime data)
        {
            // The whole pass is printed under the lock, so its commands reach the printer as one
            // uninterrupted sequence.
            lock (lockCliente)
            {
                // Records whether this call opened the connection, so that only that connection is
                // closed at the end and a keep-alive connection is left open.
                bool conectadoAqui = false;
                if (tcpClient == null || !tcpClient.Connected)
                {
                    try
                    {
                        tcpClient = new TcpClient(AddressFamily.InterNetwork);
                        tcpClient.Connect(System.Net.IPAddress.Parse(impressoraIp.Ip), Convert.ToUInt16(impressoraIp.Porta));
                        conectadoAqui = true;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(impressoraIp, LogTipo.ERRO, "Impressora não conectada, código de barras não impresso: " + ex.Message);
                        // With no connection there is nothing to send, so the pass is abandoned
                        // after logging.
                        return;
                    }
                }
                CancelarAtributosImpressao();
                AtivarExpandido();
                AtivarLinhaDupla();
                AtivarEnfatizado();
                ImprimirTexto("     Visitante");
                CancelarAtributosImpressao();
                AvancarLinha();
                AtivarEnfatizado();
                ImprimirTexto(nomeVisitante);
                CancelarAtributosImpressao();
                // Uses block and unit when a unit name is given, otherwise the condominium.
                // Example: block "A" with unit "101" prints "Destino: A - 101".
                if (unidadeNome != null)
                {
                    ImprimirTexto("Destino: " + blocoNome + " - " + unidadeNome);
                }
                else
                {
                    ImprimirTexto("Destino: " + condominioNome);
                }
                AvancarLinha();
                AtivarEnfatizado();
                // The "G" format prints the date and the time in the current culture's general
                // form.
                ImprimirTexto(data.ToString("G"));
                AvancarLinha();
                ImprimirCodigoBarras_EAN13(codigoBarras);
                CortarParcial();
                LogManager.Add(impressoraIp, LogTipo.INFORMACAO, "Finalização de impressão de código de barras.");
                if (conectadoAqui)
                {
                    Desconectar();
                }
            }
        }
    }
}
