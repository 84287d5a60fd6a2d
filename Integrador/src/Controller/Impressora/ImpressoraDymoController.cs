using System;
using System.Collections.Generic;
using System.Linq;
using System.Management;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Integrador.Model;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using DymoSDK;
using DymoSDK.Implementations;
using DymoSDK.Interfaces;
using DYMO.CrossPlatform.Common;
using DYMO.CrossPlatform.Common.Interfaces;

namespace Integrador.Controller.Impressora
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Keeps one label printer connected: checks it every minute while it is online, retries every
    /// 20 seconds while it is offline, and stops both loops after Desconectar.
    /// </summary>
    public class ImpressoraDymoController
    {
        /// <summary>
        /// Shared by every instance, because the Dymo SDK objects (DymoPrinter.Instance,
        /// DymoLabel.Instance) are singletons; every call into them is made under this lock.
        /// </summary>
        private static readonly object lockSdk = new object();
        // Última impressão enviada ao SDK; pode seguir rodando depois que a espera esgota.
        private static Task<bool> tarefaImpressaoPendente = null;
        private static bool sdkIniciado = false;
        private static bool skiaSharpCarregado = false;
        private bool conectado = false;
        private bool reconectando = false;
        /// <summary>
        /// Volatile because the keep-alive and reconnect tasks read it from other threads; once set
        /// it is never cleared, so a stopped controller never reconnects.
        /// </summary>
        private volatile bool parado = false;
        private Task taskKeepAlive;
        private StatusImpressora? ultimoStatus = null;
        private const int INTERVALO_KEEP_ALIVE_MS = 60000;
        private const int INTERVALO_RECONEXAO_MS = 20000;
        // Toda chamada ao SDK da Dymo roda numa task em segundo plano: se ela não responder
        // em TIMEOUT_SDK_MS, estoura TimeoutException sem prender o restante do programa.
        private const int TIMEOUT_SDK_MS = 10000;

        // A impressão desenha a etiqueta com a SkiaSharp e a envia para a impressora:
        // pode demorar mais que uma simples consulta de impressoras.
        private const int TIMEOUT_IMPRESSAO_MS = 30000;
        /// <summary>
        /// Paper name written into the label XML; the twip measurements below are for this paper.
        /// </summary>
        private const string PAPEL_ETIQUETA = "30252 Address";
        // Medidas da etiqueta 30252 (28mm x 89mm), em twips (1/1440 de polegada), em paisagem.
        private const int LARGURA_ETIQUETA = 5040; // 89mm no sentido de avanço do papel
        private const int ALTURA_ETIQUETA = 1581;  // 27,9mm perpendicular ao avanço
        private const int RAIO_CANTO_ETIQUETA = 270;
        private const int MARGEM_LATERAL = 331;
        private const int MARGEM_VERTICAL = 86;  // 1,5mm
        private const int ESPACO_ENTRE_TEXTOS = 113;  // 2mm entre a unidade e o rodapé
        /// <summary>
        /// With 9pt text this leaves about 35 twips for descenders.
        /// </summary>
        private const int ALTURA_LINHA_RODAPE = 215; // 9pt (180 twips) mais ~20% para nomes com letras descendentes
        private const int TAMANHO_FONTE_RODAPE = 9;
        // Limitam a altura da caixa da unidade e o tamanho da fonte dentro dela.
        private const double PROPORCAO_MAXIMA_UNIDADE = 0.6;
        /// <summary>
        /// Example with two footer lines: the unit box is 866 twips high, so its font is (int)(866
        /// * 0.8 / 20) = 34pt.
        /// </summary>
        private const double PROPORCAO_FONTE_UNIDADE = 0.8;
        // O tamanho de fonte no XML da etiqueta é em pontos: 1pt equivale a 20 twips.
        private const int TWIPS_POR_PONTO = 20;

        private readonly Integrador.Model.Dymo impressora;

        public ImpressoraDymoController(ImpressoraIp impressoraIp)
        {
            impressora = new Integrador.Model.Dymo(impressoraIp);
        }

        public Integrador.Model.Dymo GetImpressora
        {
            get { return impressora; }
        }

        /// <summary>
        /// Returns whether the printer is online now. On the offline-to-online change it clears
        /// stale jobs and starts the keep-alive loop once. While offline it starts the reconnect
        /// loop.
        /// </summary>
        public bool Conectar()
        {
            if (parado)
                return false;

            try
            {
                StatusImpressora status = GetPrinterStatus();
                bool impressoraConectada = status == StatusImpressora.Online;

                if (impressoraConectada)
                {
                    LogManager.AddLogModuloStatus(impressora, ModuloStatus.Conectado);
                    // Only acts on a change of state, so repeated keep-alive checks do not start
                    // another loop or clear the queue again.
                    if (!conectado)
                    {
                        conectado = true;
                        // Jobs queued while the printer was away would otherwise print all at once
                        // when it comes back.
                        LimparFilaImpressao("impressora conectada");
                        KeepAlive();
                        LogManager.Add(impressora, LogTipo.Info, $"Conectado à impressora Dymo: { impressora.NomeImpressora }");
                    }
                }
                else
                {
                    LogManager.AddLogModuloStatus(impressora, ModuloStatus.Desconectado);
                    conectado = false;
                    Reconectar();
                }

                return impressoraConectada;
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, $"Falha ao conectar com a impressora Dymo: { ex.Message } ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(impressora, ModuloStatus.Desconectado, ex);
                conectado = false;
                // An SDK timeout or exception counts as offline and goes through the same retry
                // path.
                Reconectar();
                return false;
            }
        }

        /// <summary>
        /// The loop ends as soon as a check finds the printer offline; Conectar then hands over to
        /// Reconectar. StartNew with an async lambda returns the outer task, so taskKeepAlive
        /// completes at the first await, not when the loop ends.
        /// </summary>
        public void KeepAlive()
        {
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                do
                {
                    await Task.Delay(INTERVALO_KEEP_ALIVE_MS);
                    if (!parado)
                        Conectar();
                }
                while (conectado && !parado);
            });
        }

        /// <summary>
        /// At most one reconnect loop runs, guarded by the reconectando flag; the finally block
        /// clears it even if Conectar throws out of the loop.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando || parado)
                return;

            reconectando = true;
            Task.Factory.StartNew(() =>
            {
                try
                {
                    do
                    {
                        Thread.Sleep(INTERVALO_RECONEXAO_MS);
                        if (!parado)
                            Conectar();
                    }
                    while (!conectado && !parado);
                }
                finally
                {
                    reconectando = false;
                }
            });
        }

        public void Desconectar()
        {
            // Only sets flags: running loops exit after their current sleep, and the printer is
            // never contacted.
            parado = true;
            conectado = false;
        }

        /// <summary>
        /// Also copies the SDK's printer name into the model, because the print call and the queue
        /// cleanup look the printer up by that name.
        /// </summary>
        public StatusImpressora GetPrinterStatus()
        {
            IPrinter impressora = BuscarImpressora();
            bool conectada = impressora != null && impressora.IsConnected;

            if (impressora != null)
                this.impressora.NomeImpressora = impressora.Name;

            StatusImpressora status = conectada ? StatusImpressora.Online : StatusImpressora.Offline;

            // Só registra quando o estado da impressora mudar, senão o log enche de linhas idênticas.
            if (status != ultimoStatus && !conectada)
            {
                LogManager.Add(this.impressora, LogTipo.Alerta, impressora == null
                    ? "Nenhuma impressora Dymo instalada no Windows. Verifique se o DYMO Connect está instalado."
                    : $"Impressora Dymo {impressora.Name} instalada, mas não conectada. Verifique se ela está ligada e com o cabo USB conectado.");
            }

            ultimoStatus = status;
            return status;
        }

        // Devolve a primeira impressora conectada ou, se nenhuma estiver, a primeira encontrada.
        private IPrinter BuscarImpressora()
        {
            // The SDK must be initialised before the first GetPrinters call.
            IniciarSdk();

            lock (lockSdk)
            {
                // Runs on the thread pool so the wait below can give up. A call that times out
                // keeps running in the background while the lock is released.
                Task<IEnumerable<IPrinter>> tarefaListagem = Task.Run(() => DymoPrinter.Instance.GetPrinters());

                if (!tarefaListagem.Wait(TIMEOUT_SDK_MS))
                    throw new TimeoutException("O SDK da Dymo não retornou a lista de impressoras.");

                // A null list from the SDK is treated as no printers installed.
                List<IPrinter> impressoras = tarefaListagem.Result?.ToList() ?? new List<IPrinter>();

                return impressoras.FirstOrDefault(x => x.IsConnected) ?? impressoras.FirstOrDefault();
            }
        }

        /// <summary>
        /// Double-checked init: the outer check skips the lock on the common path, and the inner
        /// check stops two threads from running App.Init twice.
        /// </summary>
        private static void IniciarSdk()
        {
            if (sdkIniciado)
                return;

            lock (lockSdk)
            {
                if (sdkIniciado)
                    return;

                DYMOLog.AddListener(new LogSdkDymo());
                DymoSDK.App.Init();
                sdkIniciado = true;
            }
        }

        private static bool SkiaSharpDisponivel(out string erro)
        {
            erro = null;

            if (skiaSharpCarregado)
                return true;

            try
            {
                // Checking before printing turns a missing native DLL into a clear log message,
                // not a failure deep in the SDK. A failed check is not cached, so it is tried
                // again on the next print.
                SkiaSharp.SkiaSharpVersion.CheckNativeLibraryCompatible(true);
                skiaSharpCarregado = true;
                return true;
            }
            catch (Exception ex)
            {
                erro = ex.GetBaseException().Message;
                return false;
            }
        }

        // Monta a etiqueta XML, carrega no SDK e manda o desenho final (o SDK desenha com a SkiaSharp)
        // para a impressora, sem passar pela janela de visualização da Dymo.
        public bool ImprimirEtiqueta(string unidade, string nome_pessoa, string data)
        {
            try
            {
                // Text is filtered to printable ASCII before layout; the name is printed in upper
                // case.
                string conteudo = MontarEtiquetaXml(
                    TextoSeguroDymo(unidade),
                    TextoSeguroDymo(nome_pessoa).ToUpper(),
                    TextoSeguroDymo(data));

                IniciarSdk();

                if (!SkiaSharpDisponivel(out string erroSkiaSharp))
                {
                    // A libSkiaSharp.dll é nativa: o SDK da Dymo só desenha a etiqueta depois de carregá-la.
                    LogManager.Add(impressora, LogTipo.Alerta, "Não foi possível carregar a libSkiaSharp.dll, usada pela Dymo para desenhar a etiqueta. Confira se as pastas x86 e x64 com a libSkiaSharp.dll estão junto do Integrador.exe. Erro: " + erroSkiaSharp);
                    return false;
                }

                // Load, preview and print share the single DymoLabel instance, so they must all
                // run under the lock, or another print could replace the loaded XML in between.
                lock (lockSdk)
                {
                    // A previous print that timed out may still be using the shared label.
                    if (tarefaImpressaoPendente != null && Task.WaitAny(new Task[] { tarefaImpressaoPendente }, TIMEOUT_IMPRESSAO_MS) < 0)
                    {
                        LogManager.Add(impressora, LogTipo.Alerta, "A impressão anterior na Dymo ainda não terminou.");
                        return false;
                    }

                    IDymoLabel etiqueta = DymoLabel.Instance;
                    etiqueta.LoadLabelFromXML(conteudo);

                    // GetPreviewLabel desenha a etiqueta com a SkiaSharp antes da impressão.
                    etiqueta.GetPreviewLabel();

                    Task<bool> tarefaImpressao = Task.Run(() =>
                        DymoPrinter.Instance.PrintLabel(etiqueta, impressora.NomeImpressora, 1, false, false, 0, false, false));
                    tarefaImpressaoPendente = tarefaImpressao;

                    // Se o DYMO Connect travar, o PrintLabel trava junto: a espera tem limite
                    // para o programa seguir vivo.
                    if (!tarefaImpressao.Wait(TIMEOUT_IMPRESSAO_MS))
                    {
                        LogManager.Add(impressora, LogTipo.Alerta, "Tempo esgotado ao imprimir na Dymo.");
                        // Clears the queue so a late job does not print after the timeout has
                        // already been reported as a failure.
                        LimparFilaImpressao("tempo esgotado na impressão");
                        return false;
                    }

                    if (!tarefaImpressao.Result)
                    {
                        LogManager.Add(impressora, LogTipo.Alerta, "A Dymo não confirmou a impressão da etiqueta.");
                        LimparFilaImpressao("impressão não confirmada");
                    }
                    else
                    {
                        LogManager.Add(impressora, LogTipo.Info, $"Etiqueta impressa na Dymo: { unidade } - { nome_pessoa } - { data }");
                    }

                    // Returns false when the Dymo did not confirm the print, even though no
                    // exception was thrown.
                    return tarefaImpressao.Result;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, "Erro ao imprimir na Dymo: " + ex.GetBaseException().Message + " ----- " + ex.StackTrace);
                LimparFilaImpressao("erro na impressão");
                return false;
            }
        }

        // Cancela na fila do Windows os trabalhos pendentes desta impressora.
        private void LimparFilaImpressao(string motivo)
        {
            // Without a name from GetPrinterStatus the job cannot be matched to this printer, so
            // nothing is deleted.
            if (string.IsNullOrEmpty(impressora.NomeImpressora))
                return;

            try
            {
                int removidas = 0;

                // ManagementObject implementa IDisposable: descartar cada um e a coleção depois devolve na hora o handle de
                // COM, que até então ficava preso até o GC passar.
                using (ManagementObjectSearcher filas = new ManagementObjectSearcher("SELECT * FROM Win32_PrintJob"))
                using (ManagementObjectCollection trabalhos = filas.Get())
                {
                    foreach (ManagementObject trabalho in trabalhos)
                    using (trabalho)
                    {
                        string nome = trabalho["Name"] as string; // "Impressora, 42": sempre termina no número
                        // Splits at the last comma, so a printer name that contains commas still
                        // matches.
                        int separador = nome?.LastIndexOf(',') ?? -1;

                        // Name match ignores case; jobs of other printers are left alone.
                        if (separador < 0 || !nome.Substring(0, separador).Equals(impressora.NomeImpressora, StringComparison.OrdinalIgnoreCase))
                            continue;

                        trabalho.Delete();
                        removidas++;
                    }
                }

                if (removidas > 0)
                    LogManager.Add(impressora, LogTipo.Info, $"Cancelada(s) {removidas} etiqueta(s) antiga(s) na fila do Windows da Dymo ({motivo}).");
            }
            catch (Exception ex)
            {
                // A failed cleanup is only logged, so it never changes the print result.
                LogManager.Add(impressora, LogTipo.Alerta, "Não foi possível limpar a fila do Windows da Dymo: " + ex.Message);
            }
        }

        /// <summary>
        /// Stacks the unit and then up to two footer lines (name, date), centred vertically. Two
        /// lines: usable height = 1581 - 172 - 113 - 430 = 866, under the 948 cap, and the top is
        /// (1581 - 1409) / 2 = 86. No lines: no gap, the unit height is capped at 948 with a 37pt
        /// font, and the top is 316.
        /// </summary>
        private static string MontarEtiquetaXml(string unidade, string nome_pessoa, string data)
        {
            List<string> linhas = new List<string>();
            // Empty lines are left out so they take no space and the unit can grow.
            if (!string.IsNullOrEmpty(nome_pessoa))
                linhas.Add(nome_pessoa);
            if (!string.IsNullOrEmpty(data))
                linhas.Add(data);

            int alturaRodape = linhas.Count * ALTURA_LINHA_RODAPE;
            int espacoEntreTextos = linhas.Count == 0 ? 0 : ESPACO_ENTRE_TEXTOS;
            int alturaUtilRestante = ALTURA_ETIQUETA - 2 * MARGEM_VERTICAL - espacoEntreTextos - alturaRodape;
            int alturaUnidade = Math.Min(alturaUtilRestante, (int)(ALTURA_ETIQUETA * PROPORCAO_MAXIMA_UNIDADE));
            int tamanhoFonteUnidade = (int)(alturaUnidade * PROPORCAO_FONTE_UNIDADE / TWIPS_POR_PONTO);
            // Integer division: an odd leftover loses one twip at the bottom.
            int yAtual = (ALTURA_ETIQUETA - (alturaUnidade + espacoEntreTextos + alturaRodape)) / 2;

            StringBuilder objetosTexto = new StringBuilder();
            objetosTexto.Append(ObjetoTextoXml("UNIDADE", unidade, yAtual, alturaUnidade, tamanhoFonteUnidade, negrito: true));
            yAtual += alturaUnidade + espacoEntreTextos;

            for (int i = 0; i < linhas.Count; i++)
            {
                objetosTexto.Append(ObjetoTextoXml($"LINHA{i + 1}", linhas[i], yAtual, ALTURA_LINHA_RODAPE, TAMANHO_FONTE_RODAPE, negrito: false));
                yAtual += ALTURA_LINHA_RODAPE;
            }

            return
                $"<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                $"<DieCutLabel Version=\"8.0\" Units=\"twips\">" +
                $"<PaperOrientation>Landscape</PaperOrientation>" +
                $"<Id>Address</Id>" +
                $"<PaperName>{ PAPEL_ETIQUETA }</PaperName>" +
                $"<DrawCommands><RoundRectangle X=\"0\" Y=\"0\" Width=\"{ ALTURA_ETIQUETA }\" Height=\"{ LARGURA_ETIQUETA }\" Rx=\"{ RAIO_CANTO_ETIQUETA }\" Ry=\"{ RAIO_CANTO_ETIQUETA }\"/></DrawCommands>" +
                objetosTexto.ToString() +
                $"</DieCutLabel>";
        }

        // Caixa de texto que ocupa a largura útil da etiqueta, com o texto centralizado e reduzido para caber.
        private static string ObjetoTextoXml(string nome, string texto, int y, int altura, int tamanhoFonte, bool negrito)
        {
            return
                $"<ObjectInfo><TextObject><Name>{ nome }</Name>" +
                $"<ForeColor Alpha=\"255\" Red=\"0\" Green=\"0\" Blue=\"0\"/><BackColor Alpha=\"0\" Red=\"255\" Green=\"255\" Blue=\"255\"/>" +
                $"<LinkedObjectName></LinkedObjectName><Rotation>Rotation0</Rotation><IsMirrored>False</IsMirrored><IsVariable>False</IsVariable>" +
                $"<HorizontalAlignment>Center</HorizontalAlignment><VerticalAlignment>Middle</VerticalAlignment>" +
                $"<TextFitMode>ShrinkToFit</TextFitMode><UseFullFontHeight>True</UseFullFontHeight>" +
                $"<Verticalized>False</Verticalized>" +
                $"<StyledText><Element><String>{ System.Security.SecurityElement.Escape(texto) }</String>" +
                $"<Attributes><Font Family=\"Arial\" Size=\"{ tamanhoFonte }\" Bold=\"{ (negrito ? "True" : "False") }\" Italic=\"False\" Underline=\"False\" Strikeout=\"False\"/>" +
                $"<ForeColor Alpha=\"255\" Red=\"0\" Green=\"0\" Blue=\"0\"/></Attributes></Element></StyledText></TextObject>" +
                $"<Bounds X=\"{ MARGEM_LATERAL }\" Y=\"{ y }\" Width=\"{ LARGURA_ETIQUETA - 2 * MARGEM_LATERAL }\" Height=\"{ altura }\"/></ObjectInfo>";
        }

        // Mantém só os caracteres ASCII imprimíveis do texto normalizado.
        private static string TextoSeguroDymo(string texto)
        {
            if (string.IsNullOrWhiteSpace(texto))
                return "";

            return new string(MiveMex.Util.NormalizeString(texto)
                .Where(c => c >= ' ' && c <= '~')
                .ToArray())
                .Trim();
        }

        // Registra no log do programa os erros internos do SDK da Dymo.
        private class LogSdkDymo : IDYMOLoggingProvider
        {
            public void Error(Exception ex, string sourceFile, string callingMethod, int lineNumber)
            {
                // Uma falha ao registrar o log não pode derrubar o SDK.
                try
                {
                    LogManager.Add(
                        ModuloTipo.Outro,
                        Integrador.Utility.Util.GetIPMachine(),
                        LogTipo.Erro,
                        $"Erro interno do SDK da Dymo em {callingMethod}: {ex?.GetBaseException().GetType().Name}: {ex?.GetBaseException().Message} ----- {ex?.StackTrace}");
                }
                catch
                {
                }
            }

            public void Log(string info, string sourceFile, string callingMethod, int lineNumber) { }
            public void Save(string info, string sourceFile, string callingMethod, int lineNumber) { }
            public void Flush() { }
        }
    }
}
