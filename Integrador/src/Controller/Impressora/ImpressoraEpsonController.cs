/*
 * Drives an Epson receipt printer through the native InterfaceEpsonNF calls, choosing the 32-bit
 * or 64-bit entry point on each call from the bitness of the running process. Conectar opens a
 * port and reports module status. ImprimirTemplateVisitanteQRCode prints a visitor ticket as a
 * fixed sequence of tagged-text calls, with a QR code in the middle and a cut tag at the end.
 * Desconectar closes the port. Every printing step's return code is logged and not acted on, so
 * one failed step does not stop the steps after it. All text is first reduced to printable ASCII
 * by TextoSeguroEpson.
 */
using System;
using System.Linq;
using System.Text;
using Integrador.Model;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;

namespace Integrador.Controller.Impressora
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class ImpressoraEpsonController
    {
        private readonly ImpressoraIp impressoraIp;

        public ImpressoraEpsonController(ImpressoraIp impressoraIp)
        {
            this.impressoraIp = impressoraIp;
        }

        /// <summary>
        /// Read again on every call. A process can only load a native library of its own bitness,
        /// which is why each wrapper below switches between the _32 and _64 entry points.
        /// </summary>
        private bool Is64 => Environment.Is64BitProcess;

        private int IniciaPorta(string porta)
        {
            if (!Is64)
                return InterfaceEpsonNF.IniciaPorta_32(porta);
            else
                return InterfaceEpsonNF.IniciaPorta_64(porta);
        }

        private int FechaPorta()
        {
            if (!Is64)
                return InterfaceEpsonNF.FechaPorta_32();
            else
                return InterfaceEpsonNF.FechaPorta_64();
        }

        private int ImprimeTexto(string texto)
        {
            if (!Is64)
                return InterfaceEpsonNF.ImprimeTexto_32(texto);
            else
                return InterfaceEpsonNF.ImprimeTexto_64(texto);
        }

        private int ImprimeTextoTag(string texto)
        {
            if (!Is64)
                return InterfaceEpsonNF.ImprimeTextoTag_32(texto);
            else
                return InterfaceEpsonNF.ImprimeTextoTag_64(texto);
        }

        // FormataTX recebe a fonte e as opções de itálico, sublinhado, expandido e enfatizado.
        private int FormataTX(string texto, int fonte, int italico, int sublinhado, int expandido, int enfatizado)
        {
            if (!Is64)
                return InterfaceEpsonNF.FormataTX_32(texto, fonte, italico, sublinhado, expandido, enfatizado);
            else
                return InterfaceEpsonNF.FormataTX_64(texto, fonte, italico, sublinhado, expandido, enfatizado);
        }

        /// <summary>
        /// Feeds paper by printing newline characters. A negative count is clamped to zero, so an
        /// empty string is sent. For example, AvancaPapel(3) prints "\n\n\n".
        /// </summary>
        private int AvancaPapel(int linhas)
        {
            return ImprimeTexto(new string('\n', Math.Max(0, linhas)));
        }

        private int AcionarGuilhotina(int tipo = 1)
        {
            if (!Is64)
                return InterfaceEpsonNF.AcionaGuilhotina_32(tipo);
            else
                return InterfaceEpsonNF.AcionaGuilhotina_64(tipo);
        }

        private int ImprimeImagem(string caminho)
        {
            if (!Is64)
                return InterfaceEpsonNF.ImprimeBmpEspecial_32(caminho, 0, 0, 0);
            else
                return InterfaceEpsonNF.ImprimeBmpEspecial_64(caminho, 0, 0, 0);
        }

        /// <summary>
        /// Only the data varies. The other arguments are passed to the native call unchanged on
        /// every call.
        /// </summary>
        private int ImprimeQRCode(string dados)
        {
            if (!Is64)
                return InterfaceEpsonNF.ImprimeCodigoQRCODE_32(2, 12, 0, 1, 1, dados);
            else
                return InterfaceEpsonNF.ImprimeCodigoQRCODE_64(2, 12, 0, 1, 1, dados);
        }

        private int LerStatus()
        {
            if (!Is64)
                return InterfaceEpsonNF.Le_Status_32();
            else
                return InterfaceEpsonNF.Le_Status_64();
        }

        /// <summary>
        /// Calls the native tag function directly, with the same bitness switch as ImprimeTextoTag.
        /// A return of 1 is logged as Info and anything else as Alerta. Printing continues in both
        /// cases.
        /// </summary>
        private void ImprimirTag(string etapa, string tag)
        {
            int retorno = Is64 ? InterfaceEpsonNF.ImprimeTextoTag_64(tag) : InterfaceEpsonNF.ImprimeTextoTag_32(tag);
            LogManager.Add(impressoraIp, retorno == 1 ? LogTipo.Info : LogTipo.Alerta, $"Retorno Etapa: { etapa } | Retorno: { retorno } | Conteudo: { tag }");
        }

        public bool Conectar()
        {
            try
            {
                // The configured address is used as the port name, unless it is blank or this
                // machine's own address, in which case the printer is opened on USB.
                string porta = impressoraIp.Ip;

                if (string.IsNullOrEmpty(porta) || Util.GetIPMachine() == porta)
                    porta = "USB";

                int retorno = IniciaPorta(porta);

                LogManager.Add(impressoraIp, LogTipo.Info, $"Epson IniciaPorta retorno: { retorno } | Porta: { porta } | Is64: { Environment.Is64BitProcess }");

                // Only a return of exactly 1 counts as connected. The Le_Status result is logged
                // but does not affect what Conectar returns.
                if (retorno == 1)
                {
                    LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.Conectado);

                    int strret = LerStatus();
                    LogManager.Add(impressoraIp, LogTipo.Info, $"Epson Le_Status retorno: { strret }");
                }
                else
                {
                    LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.Desconectado);
                }

                return retorno == 1;
            }
            catch (Exception ex)
            {
                LogManager.Add(impressoraIp, LogTipo.Erro, "Falha ao conectar com a impressora Epson: " + ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(impressoraIp, ModuloStatus.Desconectado, ex);

                return false;
            }
        }

        public void Desconectar()
        {
            // The return code of FechaPorta is ignored, so Desconectar gives no sign of whether
            // the port actually closed.
            FechaPorta();
        }

        /// <summary>
        /// Null or whitespace input gives "". Otherwise the text is normalized, only characters 32
        /// through 126 are kept, and the result is trimmed. For example, "A\tB " drops the tab
        /// (code 9) and becomes "AB " and then "AB".
        /// </summary>
        private string TextoSeguroEpson(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return "";

            texto = MiveMex.Util.NormalizeString(texto);
            StringBuilder textoSeguro = new StringBuilder();

            foreach (char c in texto)
            {
                if (c >= 32 && c <= 126)
                    textoSeguro.Append(c);
            }

            return textoSeguro.ToString().Trim();
        }

        public void ImprimirTemplateVisitanteQRCode(string serial, string condominioNome, string visitanteNome, DateTime? validade, string tipoVisitante, string destino, string pessoaLogada, string versao, string nomeSistema)
        {
            try
            {
                LogManager.Add(null, LogTipo.Info, $"Imprimindo visitante qr code Epson");

                serial = TextoSeguroEpson(serial);
                condominioNome = TextoSeguroEpson(condominioNome);
                visitanteNome = TextoSeguroEpson(visitanteNome).ToUpper().Trim();
                tipoVisitante = TextoSeguroEpson(tipoVisitante);

                destino = TextoSeguroEpson(destino);
                nomeSistema = TextoSeguroEpson(nomeSistema);
                versao = TextoSeguroEpson(versao);

                // Keeps only the first space-separated word, so "Portaria Norte" becomes
                // "Portaria". Input that is empty after filtering yields null, which prints as
                // nothing in the footer line.
                string pessoaLogadaCurta =
                    TextoSeguroEpson(pessoaLogada)
                    .Split(
                        new[] { ' ' },
                        StringSplitOptions.RemoveEmptyEntries)
                    .FirstOrDefault();

                string etapa = "Condominio";
                ImprimirTag(
                    etapa,
                    $"<ce><xl><b>{condominioNome}</b></xl></ce><l>");
                etapa = "Espaco apos condominio";
                ImprimirTag(
                etapa,
                    $"<l><l><l>");

                etapa = "Visitante";
                ImprimirTag(
                    etapa,
                    $"<ce><b>{tipoVisitante}: {visitanteNome}</b></ce><l>");
                etapa = "Espaco apos visitante";
                ImprimirTag(
                    etapa,
                    $"<l>");

                // When the filtered destination is blank, the condominium name is printed as the
                // destination instead.
                if (!string.IsNullOrWhiteSpace(destino))
                {
                    etapa = "Destino";
                    ImprimirTag(
                        etapa,
                        $"<ce>Destino: {destino}</ce><l>");
                }
                else
                {
                    etapa = "Destino";
                    ImprimirTag(
                        etapa,
                        $"<ce>Destino: {condominioNome}</ce><l>");
                }

                // The validity line and the blank line before it are printed only when a date is
                // given and it falls before the cutoff in this condition. Later dates leave both
                // lines out.
                if (validade.HasValue && validade.Value < new DateTime(2030, 12, 31))
                {
                    etapa = "Espaco antes validade";
                    ImprimirTag(
                        etapa,
                        $"<l>");
                    etapa = "Validade";
                    ImprimirTag(
                        etapa,
                        $"<ce>Validade: {validade.Value:dd/MM/yyyy HH:mm}</ce><l>");
                }

                // The QR code goes through the dedicated native call, not through a tag. Its
                // return value and the serial are logged, and the ticket goes on printing even if
                // this call fails.
                int retornoQr = ImprimeQRCode(serial);
                ValidarRetornoImpressao("ImprimeQRCode", retornoQr, serial);

                etapa = "Espaco apos QRCode";
                ImprimirTag(
                    etapa,
                    $"<l><l>");

                etapa = "Data e operador";
                ImprimirTag(
                    etapa,
                    $"<ce>{DateTime.Now:dd/MM/yyyy HH:mm} - {pessoaLogadaCurta}</ce><l>");

                etapa = "Espaco antes versao";
                ImprimirTag(
                    etapa,
                    $"<l>");

                etapa = "Sistema e versao";
                ImprimirTag(
                    etapa,
                    $"<ce><c>{nomeSistema} - V: {versao}</c></ce><l>");

                etapa = "Espaco antes corte";
                ImprimirTag(
                    etapa,
                    $"<l><l><l>");
                // The cut is sent as a <gui> tag through ImprimirTag, so it is logged like the
                // other steps and AcionarGuilhotina is not called here.
                etapa = "Guilhotina";

                ImprimirTag(
                    etapa,
                    $"<gui></gui>");
            }
            catch (Exception ex)
            {
                // Exceptions are logged and swallowed. Because the method returns void, the caller
                // cannot tell whether the ticket was printed.
                LogManager.Add(impressoraIp, LogTipo.Erro, "Erro ao imprimir na Epson: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs at Info for every return value, success or not. The content is appended only when
        /// it is non-null.
        /// </summary>
        private void ValidarRetornoImpressao(string etapa, int retorno, string conteudo = null)
        {
            LogManager.Add(impressoraIp, LogTipo.Info, $"Retorno Etapa: { etapa } | Retorno: { retorno }{ (conteudo != null ? " | Conteúdo: " + conteudo : "") }");
        }

        /// <summary>
        /// Sends formatted text through FormataTX and logs its return code together with the text.
        /// </summary>
        private void ImprimirTextoLogado(string etapa, string texto, int fonte, int italico, int sublinhado, int expandido, int enfatizado)
        {
            int retorno = FormataTX(texto, fonte, italico, sublinhado, expandido, enfatizado);
            ValidarRetornoImpressao(etapa, retorno, texto);
        }

        /// <summary>
        /// Feeds paper with AvancaPapel and logs its return code together with the requested line
        /// count.
        /// </summary>
        private void AvancarPapelLogado(string etapa, int linhas)
        {
            int retorno = AvancaPapel(linhas);
            ValidarRetornoImpressao(etapa, retorno, "Linhas: " + linhas);
        }
    }
}
