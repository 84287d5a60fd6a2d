using Integrador.Connectivity.SignalR.Hub;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.IO.Ports;
using System.Linq;

namespace Integrador.Controller.COMControllers
{
    public partial class QRCodeController
    {
        /// <summary>
        /// A code read on the serial port: a repeat of the last code within a minute is dropped; otherwise the code
        /// is decrypted as the condominium's setting says and recorded as a QR code passage (device type 8) on the
        /// module of this server's ip.
        /// </summary>
        private void sport_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            DateTime dtData = DateTime.Now;

            string dados = serialPort.ReadExisting().Trim();

            if (!ValidarEvento(dados))
                return;

            var codigo = Security.DecryptQRCode(dados);

            LogManager.Add(null, LogTipo.INFORMACAO, "QRCode - Dados recebidos: " + codigo);

            using (var db = new IntegradorDbContext())
            {
                var moduloId = db.Modulo.Where(x => x.ip == servidor.Ip).Select(x => x.modulo).FirstOrDefault();

                EventoController.Add(null, 1, 8, codigo, moduloId, 1, "QR", 1, dtData, true, servidor);
            }

            IntegradorHub.AtualizarEventos();
        }
    }
}
