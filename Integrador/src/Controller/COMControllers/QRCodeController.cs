/*
 * Manages a serial QR code reader for one Servidor. Conectar reads the port settings from the
 * COMDevice and opens the port through serialport_connect, which attaches the sport_DataReceived
 * handler. KeepAlive starts a background loop that runs every minute while servidor.Ativo is true.
 * Each pass reconnects if the reader is down, or writes "1" if it is up, and records the Conectado
 * or Offline module status. ValidarEvento drops a reading that repeats the last accepted one
 * within 60 seconds. Dispose clears Ativo, which ends the loop at its next check, and closes the
 * port.
 */
using System;
using System.IO.Ports;
using Integrador;
using MiveMex.WSAcesso;
using MiveMex.Support;
using MiveMex.Enumeration;
using System.Threading.Tasks;
using MiveMex.Support.Config;
using System.Threading;
using MiveMex.Model.Modulo;
using System.Collections.Generic;
using System.Linq;

namespace Integrador.Controller.COMControllers
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public partial class QRCodeController
    {
        private SerialPort serialPort;
        private COMDevice qrcodeReader;
        private Servidor servidor;
        private Task taskKeepAlive;
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Shared between the keep-alive loop and serialport_connect, which logs the opening only
        /// while this is false.
        /// </summary>
        private bool conectado;
        /// <summary>
        /// Null until the first accepted event. GetValueOrDefault then yields DateTime.MinValue, so
        /// the first reading is always accepted.
        /// </summary>
        private DateTime? dtUltimoEvento;
        private string dadosUltimoEvento = "";

        public Servidor GetServidor()
        {
            return servidor;
        }

        public QRCodeController(Servidor servidor, COMDevice qrcodeReader)
        {
            this.servidor = servidor;
            this.qrcodeReader = qrcodeReader;
        }

        public void Dispose()
        {
            servidor.Ativo = false;
            serialPort.Close();
        }

        public void Conectar()
        {
            try
            {
                string port = qrcodeReader.Port;
                int BaudRate = qrcodeReader.BaudRate;
                Parity Parity = qrcodeReader.Parity;
                int Databits = qrcodeReader.Databits;
                StopBits stopBits = qrcodeReader.Stopbits;
                serialport_connect(port , BaudRate, Parity, Databits, stopBits);
            }
            catch (Exception e)
            {
                // Errors here are logged and not rethrown, so callers must check serialPort.IsOpen
                // to learn the outcome.
                LogManager.Add(servidor, LogTipo.Falha, "Erro ao tentar conectar com leitor de QR Code: " + e.Message + " ----- " + e.StackTrace, DateTime.Now);
            }
        }

        public async void KeepAlive()
        {
            Task.Run(async () =>
            {
                while (servidor.Ativo)
                {
                    try
                    {
                        if (!conectado)
                        {
                            Conectar();
                            // serialport_connect swallows open failures, so this check turns an
                            // unopened port into an exception for the catch below.
                            if (serialPort == null || !serialPort.IsOpen)
                            {
                                throw new InvalidOperationException("Porta serial não aberta");
                            }
                        }
                        else
                        {
                            // When connected, the liveness probe is a write of "1". If the write
                            // fails, the catch marks the reader offline.
                            serialPort.Write("1");
                        }

                        ModuloController.AddLogModuloStatus(GlobalVariables.listQrCode.FirstOrDefault(x => x.ModuloId == servidor.ModuloId), ModuloStatus.Conectado);
                        conectado = true;
                    }
                    catch (Exception e)
                    {
                        LogManager.Add(servidor, LogTipo.Falha, "Leitor de QR Code desconectado: " + e.Message + " ----- " + e.StackTrace, DateTime.Now);
                        ModuloController.AddLogModuloStatus(GlobalVariables.listQrCode.FirstOrDefault(x => x.ModuloId == servidor.ModuloId), ModuloStatus.Offline);
                        conectado = false;
                        // Reconnects right away instead of waiting for the next 60-second pass. If
                        // this also fails, the loop retries on the next pass.
                        Conectar();
                    }

                    // Waits 60 s between passes. After Dispose, the loop can therefore take up to
                    // a minute to stop.
                    await Task.Delay(60000);
                }
            });
        }

        public void serialport_connect(string port, int baudrate, Parity parity, int databits, StopBits stopbits)
        {
            // Unhooks the handler and closes the old port first, so a reconnect does not leave two
            // handlers or an open handle on the same port.
            if (serialPort != null)
            {
                serialPort.DataReceived -= sport_DataReceived;
                serialPort.Close();
            }
            serialPort = new SerialPort(port, baudrate, parity, databits, stopbits);

            try
            {
                // If Open throws, serialPort still holds the new unopened instance, and no handler
                // is attached.
                serialPort.Open();
                serialPort.DataReceived += new SerialDataReceivedEventHandler(sport_DataReceived);

                if (!conectado)
                {
                    LogManager.Add(null, LogTipo.Abertura, "QRCode - Conectado à porta " + port);
                }

                if (tokenSource != null)
                {
                    tokenSource.Cancel();
                }
            }
            catch (Exception e)
            {
                LogManager.Add(null, LogTipo.Falha, "QRCode - Erro ao conectar: " + e.Message);
            }
        }

        private bool ValidarEvento(string dados)
        {
            int segundos = 60;

            // Accepts when the data differ or 60 s have passed since the last accepted event.
            // Example: "A" at 0 s is accepted, "A" at 30 s is rejected, "A" at 61 s is accepted.
            if (dadosUltimoEvento != dados || (dtUltimoEvento.GetValueOrDefault().AddSeconds(segundos) < DateTime.Now))
            {
                dadosUltimoEvento = dados;
                dtUltimoEvento = DateTime.Now;
                return true;
            }
            else
            {
                // A rejected reading does not refresh the stored time, so the 60 s window counts
                // from the last accepted reading.
                return false;
            }
        }
    }
}
