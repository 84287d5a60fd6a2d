/*
 * Reads QR codes from a serial reader and records each one as an access event. Conectar takes the
 * port settings from the COMDevice and passes them to serialport_connect. That method replaces any
 * previous port, attaches sport_DataReceived and restarts the KeepAlive loop. KeepAlive writes "1"
 * to the port every 60 seconds and calls Conectar again if the write throws. Each payload that
 * passes the duplicate filter is decrypted, logged and saved through EventoController, and then
 * the home form's event list is refreshed.
 */
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMex.Support.Config;
using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace MiveMex.Controller.COMControllers
{
    public class QRCodeController
    {
        private SerialPort serialPort;

        private COMDevice qrcodeReader;

        private Servidor servidor;

        private Task taskKeepAlive;
        /// <summary>
        /// Cancellation source of the KeepAlive loop that is running. serialport_connect cancels it
        /// before it starts the next loop.
        /// </summary>
        CancellationTokenSource tokenSource;

        /// <summary>
        /// The last accepted payload and its time. Successive DataReceived calls share them to
        /// filter out repeated reads.
        /// </summary>
        private string dadosUltimoEvento = "";
        DateTime? dtUltimoEvento;

        public QRCodeController(Servidor servidor, COMDevice qrcodeReader)
        {
            this.servidor = servidor;
            this.qrcodeReader = qrcodeReader;
        }

        #region Métodos privados

        public void Conectar()
        {
            try
            {
                var port = qrcodeReader.Port;
                var baud = qrcodeReader.BaudRate;
                var parity = qrcodeReader.Parity;
                var dataBits = qrcodeReader.Databits;
                var stopbits = qrcodeReader.Stopbits;

                serialport_connect(port, baud, parity, dataBits, stopbits);
            }
            catch (Exception ex)
            {
                LogManager.Add(servidor, Enumeration.LogTipo.EXCECAO, "Erro ao tentar conectar com leitor de QR Code: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }                     
        }

        /// <summary>
        /// Declared async void, so callers cannot await it or see its exceptions. Control returns
        /// to the caller at the first await while the loop keeps running.
        /// </summary>
        public async void KeepAlive()
        {
            // The local cts lets the finally block dispose this loop's own source, even after a
            // newer call has replaced tokenSource.
            var cts = tokenSource = new CancellationTokenSource();
            CancellationToken ct = tokenSource.Token;
            var task = Task.Run(async () =>
            {
                // Were we already canceled?
                ct.ThrowIfCancellationRequested();

                bool moreToDo = true;
                while (moreToDo)
                {
                    if (ct.IsCancellationRequested)
                    {
                        ct.ThrowIfCancellationRequested();
                    }

                    try
                    {
                        serialPort.Write("1");
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(servidor, Enumeration.LogTipo.EXCECAO, "Leitor de QR Code desconectado: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);

                        // Reconnecting cancels this loop's token and starts a new loop. This loop
                        // stops at its next cancellation check.
                        this.Conectar();
                    }


                    // The delay does not receive the token. A cancelled loop therefore stops only
                    // after its current 60-second wait has ended.
                    await Task.Delay(60000);

                }
            }, tokenSource.Token);

            try
            {
                await task;
            }
            catch (OperationCanceledException e)
            {
                System.Console.WriteLine($"{nameof(OperationCanceledException)} thrown with message: {e.Message}");
            }
            finally
            {
                cts.Dispose();
            }
        }

        public void serialport_connect(string port, int baudrate, Parity parity, int databits, StopBits stopbits)
        {
            if (serialPort != null)
            {
                serialPort.DataReceived -= this.sport_DataReceived;
                serialPort.Dispose();
            }
            serialPort = new System.IO.Ports.SerialPort(port, baudrate, parity, databits, stopbits);
            try
            {

                // If Open throws, the handler is not attached and no new KeepAlive starts. The
                // error is only logged, and a loop that is already running retries on its next
                // pass.
                serialPort.Open();
                serialPort.DataReceived += new SerialDataReceivedEventHandler(this.sport_DataReceived);

                LogManager.Add(null, Enumeration.LogTipo.SUCESSO, "QRCode - Conectado à porta " + port);

                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                }

                this.KeepAlive();

            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "QRCode - Erro ao conectar: " + ex.Message);
            }
        }

        private void sport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            DateTime dtData = DateTime.Now;

            // ReadExisting returns whatever is buffered at that moment. A code that arrives in two
            // chunks is therefore handled as two separate payloads.
            string dados = serialPort.ReadExisting().Trim();

            if (!ValidarEvento(dados))
                return;

            var codigo = Support.Security.Decrypt(dados, false);

            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "QRCode - Dados recebidos: " + codigo);

            using (var db = new DB.IntegradorDbContext())
            {
                var moduloId = db.Modulo.Where(x => x.ip == servidor.Ip).Select(x => x.modulo).FirstOrDefault();

                // Uses the servidor of the instance held in GlobalVariables.QrCodeController, not
                // this instance's field.
                EventoController.Add(null, 1, 8, codigo, moduloId, 1, "QR", 1, dtData, true, GlobalVariables.QrCodeController.servidor);
            }

            Util.AtualizarEventos(GlobalVariables.formHome);
        }

        private bool ValidarEvento(string dados)
        {
            int segundos = 60; //usado para evitar qrcode lidos repetidos com o mesmo valor no intervalo de até 1 minuto

            // Example with the 60-second window: a payload accepted at 10:00:00 is rejected at
            // 10:00:30 and accepted again at 10:01:01. A different payload is accepted at once. A
            // rejected repeat does not restart the window. A null time reads as DateTime.MinValue,
            // so the first read always passes.
            if (dadosUltimoEvento != dados || (dtUltimoEvento.GetValueOrDefault().AddSeconds(segundos) < DateTime.Now))
            {
                this.dadosUltimoEvento = dados;
                this.dtUltimoEvento = DateTime.Now;
                return true;
            }
            else
            {
                return false;
            }


        }

        #endregion
    }
}
