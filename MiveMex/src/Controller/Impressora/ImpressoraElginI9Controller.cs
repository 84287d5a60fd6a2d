/*
 * Drives a networked receipt printer through a native library to print a visitor pass: a centred
 * header, the visitor details, a QR code of a serial, and a footer, then a paper cut. Conectar
 * opens the library's connection to the configured IP and port and logs the module status.
 * Desconectar closes that connection, and KeepAlive repeats the pair in a background loop. Every
 * print and every keep-alive check takes the same static lock, so they run one at a time across
 * all instances. Exceptions raised while printing are logged, not rethrown.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MiveMex.Model.Modulo;
using System.Runtime.InteropServices;
using System.Runtime.ExceptionServices;
using MiveMex.Support;
using MessagingToolkit.QRCode.Codec;
using System.Drawing.Imaging;
using System.IO;
using System.Diagnostics;

namespace MiveMex.Controller.Impressora
{
    public class ImpressoraElginI9Controller
    {
        #region StructureDll

        public enum Posicao
        {

            ESQUERDA = 0,
            CENTRO = 1,
            DIREITA = 2
        }

        /// <summary>
        /// These are bit flags and can be ORed together; for example SUBLINHADO | NEGRITO = 2 | 8 =
        /// 10. The print passes only 0 and 1 (FONTE_B).
        /// </summary>
        public enum Stilo
        {

            FONTE_A = 0,
            FONTE_B = 1,
            SUBLINHADO = 2,
            MODO_REVERSO = 4,
            NEGRITO = 8
        }

        /// <summary>
        /// The height multiplier sits in the low bits (0–7) and the width multiplier in multiples
        /// of 16, so one of each can be ORed: ALTURA_X2 | LARGURA_X2 = 1 | 16 = 17 gives double
        /// height and double width.
        /// </summary>
        public enum Tamanho
        {

            ALTURA_LARGURA_X1 = 0,
            ALTURA_X2 = 1,
            ALTURA_X3 = 2,
            ALTURA_X4 = 3,
            ALTURA_X5 = 4,
            ALTURA_X6 = 5,
            ALTURA_X7 = 6,
            ALTURA_X8 = 7,
            LARGURA_X2 = 16,
            LARGURA_X3 = 32,
            LARGURA_X4 = 48,
            LARGURA_X5 = 64,
            LARGURA_X6 = 80,
            LARGURA_X7 = 96,
            LARGURA_X8 = 112
        }

        #endregion

        /// <summary>
        /// Supplies the IP and port for the connection and is the module attached to the status and
        /// error logs.
        /// </summary>
        private ImpressoraIp impressoraIp;
        private Task taskKeepAlive;
        /// <summary>
        /// Because this lock is static, it serialises printing and keep-alive checks across every
        /// controller instance, not just this one.
        /// </summary>
        private static readonly object lockImpressao = new object();

        public ImpressoraElginI9Controller(ImpressoraIp impressoraIp)
        {
            this.impressoraIp = impressoraIp;
        }

        public void KeepAlive()
        {
            // Each call starts another endless loop, and only the latest task is kept in this
            // field.
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                while (true)
                {
                    // Opens and immediately closes a connection only to log CONECTADO or
                    // DESCONECTADO; the lock keeps it from closing a connection a print is using.
                    lock (lockImpressao)
                    {
                        Conectar();
                        Desconectar();
                    }
                    // Waits 300,000 ms (five minutes) between checks, outside the lock, so prints
                    // are not blocked during the wait.
                    await Task.Delay(300000);
                }
            });
        }

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int AbreConexaoImpressora(int tipo, string modelo, string conexao, int parametro);

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int FechaConexaoImpressora();

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int AvancaPapel(int linhas);

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int Corte(int avanco);

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int ModoPadrao();

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int ImpressaoTexto(String dados, int posicao, int stilo, int tamanho);

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int DefinePosicao(int posicao);

        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int ImpressaoQRCode(String dados, int tamanho, int nivelCorrecao);


        [DllImport(@"\Lib\Impressora\ElginI9\E1_Impressora01.dll")]
        private static extern int ImprimeImagem(String path);

        public void Conectar()
        {

            try
            {
                // A return of 0 is logged as CONECTADO and any other value as DESCONECTADO. A
                // non-numeric Porta makes int.Parse throw, which the catch logs as DESCONECTADO
                // with the exception.
                if (AbreConexaoImpressora(3, "i9", impressoraIp.Ip, int.Parse(impressoraIp.Porta)) == 0)
                {
                    LogManager.AddLogModuloStatus(impressoraIp, Enumeration.ModuloStatus.CONECTADO, null, null);
                }
                else
                {
                    LogManager.AddLogModuloStatus(impressoraIp, Enumeration.ModuloStatus.DESCONECTADO, null, null);
                }
            }
            catch (Exception e)
            {
                LogManager.Add(impressoraIp, Enumeration.LogTipo.EXCECAO, "Falha ao conectar com a impressora: " + e.Message + " ----- " + e.StackTrace);
                LogManager.AddLogModuloStatus(impressoraIp, Enumeration.ModuloStatus.DESCONECTADO, e, null);
            }

        }

        public void Desconectar()
        {
            FechaConexaoImpressora();
        }

        /// <summary>
        /// Lets the catch below also receive corrupted-state exceptions, such as access violations
        /// from the native calls, so they are logged instead of ending the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public void ImprimirTemplateVisitanteQRCode(string serial, string condominioNome, string visitanteNome, DateTime? validade, string tipoVisitante, string destino
            ,string pessoaLogada, string versao, string nomeSistema)
        {
            // The lock wraps the whole try, so the catch logs while the lock is still held, and
            // the lock is released even on failure.
            lock (lockImpressao)
            try
            {
                // Opens no connection itself; the library's connection must already be open when
                // this runs.
                LogManager.Add(null, Enumeration.LogTipo.INFO, "Imprimindo visitante");
                
                DefinePosicao(1);

                ImpressaoTexto(Util.NormalizeString(condominioNome), 1, 0, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_X2 | (int)ImpressoraElginI9Controller.Tamanho.LARGURA_X2);
                AvancaPapel(3);
                // A null visitanteNome or tipoVisitante throws here and is only logged by the
                // catch, after the header has already printed.
                visitanteNome = visitanteNome.ToUpper().Trim();

                visitanteNome = Integrador.Utility.Dispositivo.GerarIdentificador(visitanteNome);
                ImpressaoTexto(Util.NormalizeString(tipoVisitante.ToString() + ": " + visitanteNome), 1, 0, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_LARGURA_X1);
                AvancaPapel(1);
                // A null destino falls back to the condominium name, so a Destino line is always
                // printed.
                if (destino != null)
                {
                    ImpressaoTexto(Util.NormalizeString("Destino: " + destino), 1, 0, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_LARGURA_X1);
                }
                else
                {
                    ImpressaoTexto(Util.NormalizeString("Destino: " + condominioNome), 1, 0, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_LARGURA_X1);
                }

                // The date is printed only when it is before 31/12/2030; a null or later date
                // skips both the line and its extra feed.
                if (validade != null && validade < new DateTime(2030, 12, 31))
                {
                    AvancaPapel(1);
                    ImpressaoTexto(Util.NormalizeString("Validade: " + validade.Value.ToString("dd/MM/yyyy HH:mm tt")), 1, 0, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_LARGURA_X1);
                }

                AvancaPapel(2);
                
                QRCodeEncoder encoder = new QRCodeEncoder();
                encoder.QRCodeScale = 14;
                encoder.QRCodeVersion = 2;

                // Has no effect when the folder already exists, so it can run on every print.
                Directory.CreateDirectory(GlobalVariables.QR_CODE_TEMP_PATH);
                // The image is overwritten at the same file each time; the lock keeps two prints
                // from running at once on it.
                using (var imagemQr = encoder.Encode(serial))
                    imagemQr.Save(GlobalVariables.QR_CODE_TEMP_PATH + "\\qr.jpeg", ImageFormat.Jpeg);
                // The library reads the image from this path, so the file must already be saved
                // and closed, which the using block above ensures.
                ImprimeImagem(GlobalVariables.QR_CODE_TEMP_PATH + "\\qr.jpeg");


                AvancaPapel(1);
                ImpressaoTexto("", 1, 0, 0);
                AvancaPapel(1);

                // Keeps only the first space-separated word, so "first last" becomes "first". A
                // null name stays null, and the line then ends with " - ".
                var pessoaLogadaFormated = pessoaLogada?.Split(' ')?.FirstOrDefault();

                
                ImpressaoTexto(Util.NormalizeString(DateTime.Now.ToString("dd/MM/yyyy HH:mm tt") + " - " + pessoaLogadaFormated), 1, 0, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_LARGURA_X1);
                AvancaPapel(1);
                // Style 1 is FONTE_B, so the system name and version print in the second font.
                ImpressaoTexto(Util.NormalizeString(nomeSistema + " - V: " + versao), 1, 1, (int)ImpressoraElginI9Controller.Tamanho.ALTURA_LARGURA_X1);
                AvancaPapel(0);
                AvancaPapel(1);
                ImpressaoTexto("", 1, 0, 0);
                AvancaPapel(3);
                Corte(1);
            }
            catch (Exception e)
            {
                // Logs against the printer module, unlike the INFO entry at the start, which
                // passes null.
                LogManager.Add(impressoraIp, Enumeration.LogTipo.EXCECAO, "Erro ao imprimir: " + e.Message + " ----- " + e.StackTrace);
            }

        }
    }
}
