/*
 * Prints visitor passes on a network receipt printer by sending ESC/POS bytes over TCP. Conectar
 * opens a TcpClient to the configured IP and port and logs the module status.
 * ImprimirTemplateVisitante builds the whole ticket in a byte list and writes it in one call.
 * Desconectar closes the client and drops it. The client field is the only shared state, so
 * Conectar must succeed before printing. Failures are logged rather than thrown; only Conectar
 * reports one, through its return value.
 */
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;

namespace MiveMex.Controller.Impressora
{
    /// <summary>
    /// Network thermal printer of the Control iD line (model PRINT_ID), driven with ESC/POS over a
    /// TCP connection to Ip:Porta: Conectar opens it, ImprimirTemplateVisitante prints a visitor pass
    /// with its serial as a QR code, Desconectar closes it.
    /// </summary>
    public class ImpressoraControlIdController
    {
        private readonly ImpressoraIp impressoraIp;
        private TcpClient tcpClient;

        public ImpressoraControlIdController(ImpressoraIp impressoraIp)
        {
            this.impressoraIp = impressoraIp;
        }

        public ImpressoraIp GetImpressora()
        {
            return impressoraIp;
        }

        public bool Conectar()
        {
            try
            {
                tcpClient = new TcpClient();
                // A port that does not fit in 16 bits makes the conversion throw, which is handled
                // like a refused connection.
                tcpClient.Connect(impressoraIp.Ip, Convert.ToUInt16(impressoraIp.Porta));
                LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.CONECTADO);
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Falha ao conectar com a impressora: " + ex.Message);
                LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.DESCONECTADO, ex);
                // Clearing the client makes later print calls stop at the not-connected check.
                tcpClient = null;
                return false;
            }
        }

        public void Desconectar()
        {
            try
            {
                tcpClient?.Close();
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Falha ao encerrar conexão com a impressora: " + ex.Message);
            }
            // The client is dropped even when Close throws, so the next Conectar starts fresh.
            tcpClient = null;
        }

        public void ImprimirTemplateVisitante(string serial, string nome, string unidade, string bloco, string condominio,
            DateTime inicio, DateTime fim, string tipoVisitante = null, string pessoaLogada = null, string versao = null, string sistemaNome = null)
        {
            try
            {
                // Connected reflects the last socket operation, so a link that dropped silently
                // may only fail at the write, where the catch logs it.
                if (tcpClient == null || !tcpClient.Connected)
                {
                    LogManager.Add(impressoraIp, LogTipo.ERRO, "Impressora não conectada");
                    return;
                }
                var encoding = Encoding.GetEncoding(437);
                var dados = new List<byte> { 0x1B, 0x40, 0x1B, 0x61, 0x01 }; // reset, centred
                void Texto(string t) { dados.AddRange(encoding.GetBytes(Util.NormalizeString(t ?? "") + "\n")); }

                dados.AddRange(new byte[] { 0x1D, 0x21, 0x11 }); // double width and height
                Texto(condominio);
                // Returns to normal size, so only the condominium line is enlarged.
                dados.AddRange(new byte[] { 0x1D, 0x21, 0x00 });
                Texto("");
                // With tipoVisitante "Prestador" and nome " ana " this prints "Prestador: ANA"; a
                // null nome leaves only the prefix.
                Texto((string.IsNullOrEmpty(tipoVisitante) ? "" : tipoVisitante + ": ") + nome?.ToUpper().Trim());
                // For bloco "B" and unidade "101" this gives "Destino: B - 101".
                Texto("Destino: " + (string.IsNullOrWhiteSpace(bloco) ? "" : bloco + " - ") + unidade);
                Texto("Entrada: " + inicio.ToString("dd/MM/yyyy HH:mm"));
                Texto("Validade: " + fim.ToString("dd/MM/yyyy HH:mm"));
                Texto("");

                // QR code of the serial: model 2, module size 8, store, print
                var qr = Encoding.ASCII.GetBytes(serial ?? "");
                // The length counts the three header bytes 0x31 0x50 0x30 plus the data. A
                // 10-character serial gives 13, sent as 13, 0; a 300-character serial gives 303,
                // sent as 47, 1.
                int len = qr.Length + 3;
                dados.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x04, 0x00, 0x31, 0x41, 0x32, 0x00 });
                dados.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x43, 0x08 });
                dados.AddRange(new byte[] { 0x1D, 0x28, 0x6B, (byte)(len % 256), (byte)(len / 256), 0x31, 0x50, 0x30 });
                dados.AddRange(qr);
                dados.AddRange(new byte[] { 0x1D, 0x28, 0x6B, 0x03, 0x00, 0x31, 0x51, 0x30 });
                Texto("");

                // The footer prints if either value is set. A null versao still prints "V: ", and
                // only the first word of pessoaLogada appears.
                if (pessoaLogada != null || sistemaNome != null)
                {
                    Texto(DateTime.Now.ToString("dd/MM/yyyy HH:mm") + " - " + pessoaLogada?.Split(' ')[0]);
                    Texto(sistemaNome + " - V: " + versao);
                }
                dados.AddRange(new byte[] { 0x1B, 0x64, 0x03, 0x1D, 0x56, 0x01 }); // feed 3 lines, partial cut

                // Nothing is read back from the printer, so a logged success only means the bytes
                // were written to the socket.
                tcpClient.GetStream().Write(dados.ToArray(), 0, dados.Count);
                LogManager.Add(impressoraIp, LogTipo.INFORMACAO, "Credencial impressa");
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, LogTipo.EXCECAO, "Erro ao imprimir: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
