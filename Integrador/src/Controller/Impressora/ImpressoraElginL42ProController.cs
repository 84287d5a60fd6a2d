/*
 * Drives an Elgin L42 PRO label printer through two channels: a native DLL, called only inside
 * ChamarDll, for the status text, feed, reset and buffer clearing, and short TCP connections for
 * driver settings, the raw printer_status bytes, calibration and the ZPL label. Conectar checks
 * the printer and keeps it in one of two background loops. After a good check it starts a
 * keep-alive loop that calls Conectar every 60 s. After a failed check it starts a reconnect loop
 * that calls Conectar every 20 s. The first time the printer reports ready, it applies the default
 * settings, calibrates once per module row and feeds a label. The fields conectado, reconectando
 * and parado are shared by these loops and by outside callers. Desconectar sets parado, which
 * stops both loops after their next wake. ImprimirEtiqueta builds a ZPL label from the label width
 * and height, each multiplied by 8, and sends it without reading a reply.
 */
using Integrador.Model;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Runtime.ExceptionServices;
using System.Runtime.InteropServices;
using System.Security;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller.Impressora
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    /// <summary>
    /// Controller da impressora térmica Elgin L42 PRO. A consulta de status e os comandos básicos
    /// usam a E1_Etiqueta01.dll; a configuração, a calibragem e a etiqueta em ZPL são enviadas
    /// direto pelo socket TCP/IP.
    /// </summary>
    public class ImpressoraElginL42ProController
    {
        // Código de retorno de sucesso da DLL
        private const int SUCESSO = 0;

        private const int RETRATO = 1;

        private const int FONTE_PEQUENA = 1;

        private const int FONTE_MEDIA = 2;
        /// <summary>
        /// Stays false until PrepararEtiquetaNaPrimeiraConexao returns true. While it is false,
        /// every Conectar that finds the printer Pronta tries the preparation again. The
        /// constructor that takes an ElginL42Pro leaves it false.
        /// </summary>
        private bool etiquetaPreparada;
        /// <summary>
        /// The lock is static, so it is shared by every controller in the process. Native calls are
        /// therefore serialized across all printers, not only within one instance.
        /// </summary>
        private static readonly object lockDll = new object();
        /// <summary>
        /// Serializes Conectar for each instance, because the keep-alive loop, the reconnect loop
        /// and outside callers can all call it at the same time.
        /// </summary>
        private readonly object lockConexao = new object();

        // Timeouts de comunicação direta com a impressora
        private const int TIMEOUT_TCP_MS = 3000;
        /// <summary>
        /// Longest wait for the first byte of a reply after a command is written.
        /// </summary>
        private const int TIMEOUT_RESPOSTA_MS = 2000;
        /// <summary>
        /// Pause after each chunk is read, so a reply that arrives in pieces is gathered. A sixth
        /// of this value (50 ms) is the polling step while waiting for the first byte.
        /// </summary>
        private const int INTERVALO_FIM_RESPOSTA_MS = 300;

        // Keep Alive com a impressora e reconexão automática
        private const int INTERVALO_KEEP_ALIVE_MS = 60000;
        /// <summary>
        /// Sleep between attempts in the reconnect loop.
        /// </summary>
        private const int INTERVALO_RECONEXAO_MS = 20000;
        /// <summary>
        /// True from the first good check until a failed check or Desconectar. It decides when the
        /// keep-alive and reconnect loops end.
        /// </summary>
        private bool conectado = false;
        /// <summary>
        /// Set while a reconnect loop is running, so a failed Conectar inside that loop does not
        /// start a second one.
        /// </summary>
        private bool reconectando = false;
        /// <summary>
        /// Once set by Desconectar it is never cleared here, so every later Conectar returns false
        /// at once.
        /// </summary>
        private volatile bool parado = false;
        /// <summary>
        /// Holds the task from the most recent KeepAlive call and is overwritten each time.
        /// </summary>
        private Task taskKeepAlive;
        /// <summary>
        /// Last DLL status text, so status logs and alerts are written only when the text changes.
        /// </summary>
        private string ultimoStatus;
        private string ultimoPrinterStatus;

        /// <summary>
        /// Prefixo dos comandos rápidos de configuração do driver da impressora, enviados direto pelo
        /// socket TCP/IP (não usam as funções da E1_Etiqueta01.dll).
        /// </summary>
        private const string PREFIXO_CONFIGURACAO = "\u001B\u001C& V1 ";

        /// <summary>
        /// Configurações aplicadas na primeira conexão da etiqueta: impressão térmica direta, sensor
        /// de marca preta, offsets da impressora e avanço da etiqueta ao fechar a tampa.
        /// </summary>
        private KeyValuePair<string, string>[] ConfiguracaoPadrao
        {
            get
            {
                // A new array is built on each read, so the offsets always come from the current
                // impressora values.
                return new[]
                {
                    new KeyValuePair<string, string>("print_method", "direct_thermal"),
                    new KeyValuePair<string, string>("print_mode", "tear"),
                    new KeyValuePair<string, string>("media_sensor", "black_mark"),
                    new KeyValuePair<string, string>("sns_lock", "on"),
                    new KeyValuePair<string, string>("tear_off", "0"),
                    new KeyValuePair<string, string>("heat_sw", "no"),
                    new KeyValuePair<string, string>("speed_sw", "no"),
                    new KeyValuePair<string, string>("max_length", "180"),
                    new KeyValuePair<string, string>("column_offset", this.impressora.OffsetColuna.ToString()),
                    new KeyValuePair<string, string>("row_offset", this.impressora.OffsetLinha.ToString()),
                    new KeyValuePair<string, string>(CHAVE_ACAO_AO_LIGAR, ACAO_NENHUMA),
                    new KeyValuePair<string, string>(CHAVE_ACAO_AO_FECHAR_TAMPA, ACAO_FEED)
                };
            }
        }
        /// <summary>
        /// Keys for the action on power-up and the action on head close. The defaults set power-up
        /// to none and head close to feed.
        /// </summary>
        private const string CHAVE_ACAO_AO_LIGAR = "media_power_up";
        private const string CHAVE_ACAO_AO_FECHAR_TAMPA = "head_close";
        private const string ACAO_CALIBRAR = "calibation";
        private const string ACAO_FEED = "feed";
        private const string ACAO_NENHUMA = "none";

        // paper_height do driver é em passos de 1/8 mm
        private const string CHAVE_ALTURA_ETIQUETA = "paper_height";
        /// <summary>
        /// Read as raw bytes by LerPrinterStatus, not as text.
        /// </summary>
        private const string CHAVE_STATUS_IMPRESSORA = "printer_status";

        private const int MARGEM = 30;
        /// <summary>
        /// Source of the connection type, host and port, offsets, label size and module id used
        /// throughout the class.
        /// </summary>
        private readonly ElginL42Pro impressora;

        /// <summary>
        /// Wrappers return this when the native call throws. Because it is not 0,
        /// ValidarRetornoImpressao and the boolean helpers treat it as a failure.
        /// </summary>
        private const int ERRO_CHAMADA_DLL = -9999;

        // Bits do primeiro byte do printer_status
        private const byte BITS_TAMPA_FECHADA = 3;
        /// <summary>
        /// Mask 12 tests bits 2 and 3 of the first status byte. A result of 0 means no label.
        /// </summary>
        private const byte BITS_COM_ETIQUETA = 12;
        /// <summary>
        /// When bit 6 is clear, the label is reported as badly positioned.
        /// </summary>
        private const byte BIT_ETIQUETA_POSICIONADA = 64;
        /// <summary>
        /// When bit 7 is clear, the printer is reported as paused.
        /// </summary>
        private const byte BIT_NAO_PAUSADA = 128;

        // Medidas da etiqueta ZPL em pontos
        private const int MARGEM_ZPL = 8;
        /// <summary>
        /// Used in two ways: as the horizontal width reserved from the label, and as the vertical
        /// gap above the unit and between the unit and the footer.
        /// </summary>
        private const int ESPACO_ENTRE_TEXTOS_ZPL = 16;
        private const int ESPACO_ENTRE_LINHAS_RODAPE_ZPL = 4;
        /// <summary>
        /// Caps the height of the unit text at 60% of the label height.
        /// </summary>
        private const double PROPORCAO_MAXIMA_UNIDADE = 0.6;
        /// <summary>
        /// Estimated width of one A0 character as a fraction of its width parameter, used to fit
        /// the unit into the usable width.
        /// </summary>
        private const double FATOR_LARGURA_A0 = 0.62;
        /// <summary>
        /// Smallest width-to-height ratio allowed for the unit font before its height is reduced as
        /// well.
        /// </summary>
        private const double LARGURA_MINIMA_UNIDADE = 0.45;

        /// <summary>
        /// The connection type comes from the configured address string, through
        /// ResolverTipoConexao.
        /// </summary>
        public ImpressoraElginL42ProController(MiveMex.Model.Modulo.ImpressoraIp impressoraIp, bool etiquetaPreparada)
        {
            this.impressora = new ElginL42Pro(impressoraIp, ResolverTipoConexao(impressoraIp.Ip));
            this.etiquetaPreparada = etiquetaPreparada;
        }

        /// <summary>
        /// Uses a ready-built printer object. etiquetaPreparada keeps its default of false, so
        /// preparation runs on the first ready connection.
        /// </summary>
        public ImpressoraElginL42ProController(ElginL42Pro impressora)
        {
            this.impressora = impressora;
        }

        public ElginL42Pro GetImpressora
        {
            get
            {
                return impressora;
            }
        }

        /// <summary>
        /// On .NET Framework, these attributes let the catch below receive corrupted-state
        /// exceptions, such as access violations raised inside native code. The lock sits inside
        /// the try, so a throwing call still releases it, and the caller gets valorErro instead of
        /// an exception.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        [SecurityCritical]
        private T ChamarDll<T>(string funcao, Func<T> chamada, T valorErro)
        {
            try
            {
                lock (lockDll)
                {
                    return chamada();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, "Erro na E1_Etiqueta01.dll (" + funcao + "): " + ex.GetType().Name + " - " + ex.Message + " ----- " + ex.StackTrace);
                return valorErro;
            }
        }

        /// <summary>
        /// Selects the _64 or _32 entry point so it matches the bitness of the process.
        /// </summary>
        private bool Is64 => Environment.Is64BitProcess;

        /// <summary>
        /// Checked in this order: blank or "USB" gives USB, text starting with "COM" gives RS232,
        /// the machine's own address gives USB, and anything else gives TCP_IP. For example, "com3"
        /// matches case-insensitively and gives RS232. Surrounding spaces are ignored in every
        /// test.
        /// </summary>
        private static ElginL42Pro.TipoConexaoL42 ResolverTipoConexao(string ip)
        {
            if (string.IsNullOrWhiteSpace(ip) || ip.Trim().Equals("USB", System.StringComparison.OrdinalIgnoreCase))
            {
                return ElginL42Pro.TipoConexaoL42.USB;
            }
            if (ip.Trim().StartsWith("COM", System.StringComparison.OrdinalIgnoreCase))
            {
                return ElginL42Pro.TipoConexaoL42.RS232;
            }
            var ipDaMaquina = Integrador.Utility.Util.GetIPMachine();
            // Whole-address test against the machine's own IP. A configured address equal to it
            // is treated as a local USB printer.
            if (!string.IsNullOrEmpty(ipDaMaquina) && ipDaMaquina == ip.Trim())
            {
                return ElginL42Pro.TipoConexaoL42.USB;
            }
            return ElginL42Pro.TipoConexaoL42.TCP_IP;
        }

        /// <summary>
        /// Returns null when the DLL returns a null pointer or the call throws. It is used only in
        /// the status log.
        /// </summary>
        private string GetVersaoDLL()
        {
            return ChamarDll("GetVersaoDLL", () =>
            {
                var ponteiro = Is64 ? InterfaceElginL42Pro.GetVersaoDLL_64() : InterfaceElginL42Pro.GetVersaoDLL_32();
                return ponteiro == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(ponteiro);
            }, null);
        }

        /// <summary>
        /// These four values identify the printer in every DLL call that talks to it. Conexao and
        /// Param are also the host and port for the TCP commands.
        /// </summary>
        private int Tipo => (int)impressora.TipoConexao;
        private string Modelo => "L42PRO";
        private string Conexao => impressora.Conexao;
        private int Param => impressora.Param;

        /// <summary>
        /// The status text is copied out of native memory with PtrToStringAnsi. It is null when the
        /// pointer is null or the call fails.
        /// </summary>
        private string LerStatus()
        {
            return ChamarDll("Status", () =>
            {
                var ponteiro = Is64 ? InterfaceElginL42Pro.Status_64(Tipo, Modelo, Conexao, Param) : InterfaceElginL42Pro.Status_32(Tipo, Modelo, Conexao, Param);
                return ponteiro == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(ponteiro);
            }, null);
        }

        /// <summary>
        /// Like the other wrappers below, this picks the entry point for the process bitness inside
        /// ChamarDll. It returns the DLL's own code, where 0 means success, or ERRO_CHAMADA_DLL if
        /// the call throws.
        /// </summary>
        private int Limpa(int manterPropriedades)
        {
            return ChamarDll("Limpa", () => Is64 ? InterfaceElginL42Pro.Limpa_64(manterPropriedades) : InterfaceElginL42Pro.Limpa_32(manterPropriedades), ERRO_CHAMADA_DLL);
        }

        private int SetMedidas(int medida)
        {
            return ChamarDll("SetMedidas", () => Is64 ? InterfaceElginL42Pro.SetMedidas_64(medida) : InterfaceElginL42Pro.SetMedidas_32(medida), ERRO_CHAMADA_DLL);
        }

        private int SetLength(int comprimento)
        {
            return ChamarDll("SetLength", () => Is64 ? InterfaceElginL42Pro.SetLength_64(comprimento) : InterfaceElginL42Pro.SetLength_32(comprimento), ERRO_CHAMADA_DLL);
        }

        private int SetOffsetColuna(int offset)
        {
            return ChamarDll("SetOffsetColuna", () => Is64 ? InterfaceElginL42Pro.SetOffsetColuna_64(offset) : InterfaceElginL42Pro.SetOffsetColuna_32(offset), ERRO_CHAMADA_DLL);
        }

        private int SetOffsetLinha(int offset)
        {
            return ChamarDll("SetOffsetLinha", () => Is64 ? InterfaceElginL42Pro.SetOffsetLinha_64(offset) : InterfaceElginL42Pro.SetOffsetLinha_32(offset), ERRO_CHAMADA_DLL);
        }

        private int SetCalor(int calor)
        {
            return ChamarDll("SetCalor", () => Is64 ? InterfaceElginL42Pro.SetCalor_64(calor) : InterfaceElginL42Pro.SetCalor_32(calor), ERRO_CHAMADA_DLL);
        }

        private int SetVelImpressao(int velocidade)
        {
            return ChamarDll("SetVelImpressao", () => Is64 ? InterfaceElginL42Pro.SetVelImpressao_64(velocidade) : InterfaceElginL42Pro.SetVelImpressao_32(velocidade), ERRO_CHAMADA_DLL);
        }

        private int SetQtde(int quantidade)
        {
            return ChamarDll("SetQtde", () => Is64 ? InterfaceElginL42Pro.SetQtde_64(quantidade) : InterfaceElginL42Pro.SetQtde_32(quantidade), ERRO_CHAMADA_DLL);
        }

        /// <summary>
        /// Coordinates are passed Y first and then X. The first argument is always the constant 1.
        /// </summary>
        private int GerarTexto(int fonte, int multH, int multV, int coordY, int coordX, string texto)
        {
            return ChamarDll("GerarTexto", () => Is64 ? InterfaceElginL42Pro.GerarTexto_64(1, fonte, multH, multV, coordY, coordX, texto) : InterfaceElginL42Pro.GerarTexto_32(1, fonte, multH, multV, coordY, coordX, texto), ERRO_CHAMADA_DLL);
        }

        private int GerarQRCode(int mult, int coordY, int coordX, string dados)
        {
            return ChamarDll("GerarQRCodeAuto", () => Is64 ? InterfaceElginL42Pro.GerarQRCodeAuto_64(1, mult, coordY, coordX, dados) : InterfaceElginL42Pro.GerarQRCodeAuto_32(1, mult, coordY, coordX, dados), ERRO_CHAMADA_DLL);
        }

        private int GerarLinha(int coordY, int coordX, int comprimento, int altura)
        {
            return ChamarDll("GerarLinha", () => Is64 ? InterfaceElginL42Pro.GerarLinha_64(coordY, coordX, comprimento, altura) : InterfaceElginL42Pro.GerarLinha_32(coordY, coordX, comprimento, altura), ERRO_CHAMADA_DLL);
        }

        /// <summary>
        /// Imprime, Feed and Reset take the connection parameters, so they act on the printer
        /// itself. The Gerar and Set wrappers take none.
        /// </summary>
        private int Imprime()
        {
            return ChamarDll("Imprime", () => Is64 ? InterfaceElginL42Pro.Imprime_64(Tipo, Modelo, Conexao, Param) : InterfaceElginL42Pro.Imprime_32(Tipo, Modelo, Conexao, Param), ERRO_CHAMADA_DLL);
        }

        private int Feed()
        {
            return ChamarDll("Feed", () => Is64 ? InterfaceElginL42Pro.Feed_64(Tipo, Modelo, Conexao, Param) : InterfaceElginL42Pro.Feed_32(Tipo, Modelo, Conexao, Param), ERRO_CHAMADA_DLL);
        }

        private int Reset()
        {
            return ChamarDll("Reset", () => Is64 ? InterfaceElginL42Pro.Reset_64(Tipo, Modelo, Conexao, Param) : InterfaceElginL42Pro.Reset_32(Tipo, Modelo, Conexao, Param), ERRO_CHAMADA_DLL);
        }

        /// <summary>
        /// Returns true only when the status check passes. A failure, whether a bad check or an
        /// exception, sets conectado to false and hands retrying over to Reconectar.
        /// </summary>
        public bool Conectar()
        {
            if (parado)
            {
                return false;
            }

            // The lock covers the whole try/catch, so an exception raised during the check still
            // releases it.
            lock (lockConexao)
            try
            {
                // Called on every attempt, before any DLL wrapper runs in this attempt.
                InterfaceElginL42Pro.CarregarBiblioteca();

                var status = StatusImpressora.Desconhecido;
                // For TCP, the status comes from the printer_status bytes and is kept in status.
                // For USB and RS232, only the DLL text is checked and status stays Desconhecido.
                // On those links the preparation branch below therefore only logs, and
                // etiquetaPreparada is not set through this path.
                bool statusOk = impressora.TipoConexao == ElginL42Pro.TipoConexaoL42.TCP_IP
                    ? (status = GetPrinterStatus()) != StatusImpressora.Desconhecido
                    : VerificarStatusDll();

                if (statusOk)
                {
                    LogManager.AddLogModuloStatus(impressora, ModuloStatus.Ativo);
                    if (!etiquetaPreparada)
                    {
                        // Preparation runs only when the printer is Pronta. Its result is stored,
                        // so a failed preparation is tried again on the next good check.
                        if (status == StatusImpressora.Pronta)
                        {
                            etiquetaPreparada = PrepararEtiquetaNaPrimeiraConexao();
                        }
                        else
                        {
                            LogManager.Add(impressora, LogTipo.Info, "O sistema não pode configurar a impressora pois a mesma esta: " + status.ToString());
                        }
                    }
                    // A keep-alive loop starts only on the change from disconnected to connected.
                    // When the loop later calls Conectar, conectado is already true, so no second
                    // loop starts.
                    if (!conectado)
                    {
                        conectado = true;
                        KeepAlive();
                        LogManager.Add(impressora, LogTipo.Info, "Conectado à impressora Elgin L42 PRO");
                    }
                }
                else
                {
                    // Setting conectado to false makes any running keep-alive loop leave after its
                    // current pass, and Reconectar takes over.
                    LogManager.AddLogModuloStatus(impressora, ModuloStatus.Desativado);
                    conectado = false;
                    Reconectar();
                }
                return statusOk;
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, "Falha ao conectar com a impressora Elgin L42 PRO: " + ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(impressora, ModuloStatus.Desativado, ex);
                conectado = false;
                Reconectar();
                return false;
            }
        }

        /// <summary>
        /// Devolve true quando a DLL retorna o texto de status com 8 posições 'Y'/'N' ou o retorno -81.
        /// Os alertas do status são registrados apenas quando o texto muda.
        /// </summary>
        private bool VerificarStatusDll()
        {
            // A null status counts as a change against a non-null previous value, so the first
            // null and every recovery are both logged.
            var status = LerStatus();
            var mudou = status != ultimoStatus;
            ultimoStatus = status;

            if (mudou)
            {
                LogManager.Add(impressora, LogTipo.Info, "Elgin L42 PRO Status retorno: " + (status ?? "null") + " | " + impressora?.ToString() + " | DLL: " + GetVersaoDLL() + " | Is64: " + Is64.ToString());
            }

            // Valid when the first 8 characters are all 'Y' or 'N', or when the whole text is
            // "-81". For example, "NYNNNNNN" passes, and because position 1 is 'Y' it triggers the
            // no-label alert.
            var statusOk = (status != null && status.Length >= 8 && status.Take(8).All(c => c == 'Y' || c == 'N'))
                || status == "-81";

            // Alerts are raised only for a changed Y/N text, never for "-81".
            if (statusOk && status != "-81" && mudou)
            {
                ValidarStatus(status);
            }
            return statusOk;
        }

        /// <summary>
        /// Keep alive com a impressora: enquanto estiver conectada, consulta novamente o status a
        /// cada intervalo.
        /// </summary>
        public void KeepAlive()
        {
            // The loop waits before each check, so the first re-check comes 60 s after connecting.
            // It ends once a Conectar leaves conectado false, or once parado is set.
            taskKeepAlive = Task.Factory.StartNew(async () =>
                {
                    do
                    {
                        await Task.Delay(INTERVALO_KEEP_ALIVE_MS);
                        if (!parado)
                        {
                            Conectar();
                        }

                    } while (conectado && !parado);
                }
            );
        }

        /// <summary>
        /// Envia novas tentativas, a cada 20 segundos, enquanto a impressora estiver indisponivel.
        /// O flag reconectando impede que respostas simultaneas disparem varias tarefas.
        /// </summary>
        private void Reconectar()
        {
            // Returns at once while a loop is already running. This is how a failed Conectar
            // inside the loop avoids starting another task.
            if (reconectando || parado)
            {
                return;
            }
            // Called only from Conectar while it holds lockConexao, so the check and the set are
            // not interleaved between threads.
            reconectando = true;
            // Each pass blocks a pool thread for 20 s before calling Conectar. A successful
            // Conectar sets conectado to true, which ends this loop and starts the keep-alive
            // loop.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    do
                    {
                        Thread.Sleep(INTERVALO_RECONEXAO_MS);
                        if (!parado)
                        {
                            Conectar();
                        }
                    } while (!conectado && !parado);
                }
                finally
                {
                    // Runs even if the loop ends by an exception, so a later failure can start a
                    // new reconnect loop.
                    reconectando = false;
                }
            });
        }

        public void Desconectar()
        {
            // parado is set before anything else, so both loops and any new Conectar stop.
            parado = true;
            conectado = false;
            try
            {
                // Argument 0 is passed to Limpa as manterPropriedades.
                Limpa(0);
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, "Erro ao limpar buffer da Elgin L42 PRO: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Roda apenas na primeira conexão do sistema com a impressora: aplica a configuração padrão
        /// e, se o módulo ainda não tiver o indice 2, calibra e grava o indice 2.
        /// </summary>
        private bool PrepararEtiquetaNaPrimeiraConexao()
        {
            // The settings come first, so the power-up action read next already reflects the
            // default value of none.
            AplicarConfiguracaoPadrao();
            // True only when the printer still reports feed on power-up, for example because the
            // setval did not take effect. In that case no extra feed is sent below.
            bool avancouEtiqueta = ACAO_FEED.Equals(LerConfiguracao(CHAVE_ACAO_AO_LIGAR), System.StringComparison.OrdinalIgnoreCase);
            using (var dbContext = new IntegradorDbContext())
            {
                // If no module row matches, modulo is null and the next line throws. Conectar's
                // catch logs that and starts reconnecting.
                Modulo modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == this.GetImpressora.ModuloId);
                // Index 2 marks a module already calibrated here. After a successful ~JC the row
                // is set to 2 and marked as not synchronized, so calibration runs at most once per
                // module.
                if (modulo.indice != 2)
                {
                    LogManager.Add(impressora, LogTipo.Info, "Elgin L42 PRO nunca foi calibrada pelo nosso sistema, iniciando calibragem");
                    if (Calibrar())
                    {
                        modulo.indice = 2;
                        modulo.sincronizado = false;
                        modulo.dt_update = DateTime.Now;
                        dbContext.SaveChanges();
                    }
                }
            }
            // True when the power-up feed is set, or when the DLL Feed returns 0.
            return avancouEtiqueta || AvancarEtiqueta();
        }

        /// <summary>
        /// Aplica as configurações padrão que estiverem diferentes e, por último, a altura da etiqueta.
        /// </summary>
        private void AplicarConfiguracaoPadrao()
        {
            // Each key is read before it is written. Unreadable keys are logged and skipped, and
            // values that already match, ignoring case, are left alone. Write failures are only
            // logged.
            foreach (var item in ConfiguracaoPadrao)
            {
                string anterior = LerConfiguracao(item.Key);
                if (anterior == null)
                {
                    LogManager.Add(impressora, LogTipo.Alerta, "Não foi possível ler a configuração \"" + item.Key + "\" da Elgin L42 PRO.");
                    continue;
                }
                if (!anterior.Equals(item.Value, System.StringComparison.OrdinalIgnoreCase))
                {
                    GravarConfiguracao(item.Key, item.Value, anterior);
                }
            }

            // On a non-TCP link every read returns null, so each key above and the height here
            // only log an alert.
            string alturaAtual = LerConfiguracao(CHAVE_ALTURA_ETIQUETA);
            if (alturaAtual == null)
            {
                LogManager.Add(impressora, LogTipo.Alerta, "Não foi possível ler a configuração \"paper_height\" da Elgin L42 PRO.");
                return;
            }
            // The comparison uses integer division. A stored 403 gives 50 and matches a label
            // height of 50, so it is not rewritten. A value that cannot be parsed is always
            // rewritten.
            if (!int.TryParse(alturaAtual, out int alturaAtualInt) || alturaAtualInt / 8 != impressora.AlturaEtiqueta)
            {
                // For example, a label height of 50 is written as "400".
                GravarConfiguracao(CHAVE_ALTURA_ETIQUETA, (impressora.AlturaEtiqueta * 8).ToString(), alturaAtual);
            }
        }

        /// <summary>
        /// Envia um comando de configuração rápida (setval) e confirma, lendo de novo, se o valor
        /// ficou gravado.
        /// </summary>
        private bool GravarConfiguracao(string chave, string valor, string valorAnterior)
        {
            // Key and value are quoted as given into the setval command, and no reply is read.
            // Null here means the send failed, which EnviarComandoTcpBytes has already logged.
            if (EnviarComandoTcp(PREFIXO_CONFIGURACAO + "setval \"" + chave + "\" \"" + valor + "\"\r\n", false) == null)
            {
                return false;
            }
            // A second connection reads the value back to confirm it. A null read counts as not
            // applied and is logged as "sem resposta".
            string resposta = LerConfiguracao(chave);
            bool gravou = valor.Equals(resposta, System.StringComparison.OrdinalIgnoreCase);

            LogManager.Add(impressora, gravou ? LogTipo.Sucesso : LogTipo.Alerta, "Configuração Elgin L42 PRO \"" + chave + "\": " + valorAnterior + " -> " + valor + (gravou ? " (aplicada)" : " (não aplicada, valor atual: " + (resposta ?? "sem resposta") + ")"));
            return gravou;
        }

        /// <summary>
        /// Lê uma configuração rápida do driver (getval) e devolve o valor sem NUL, espaços e quebras de linha.
        /// </summary>
        private string LerConfiguracao(string chave)
        {
            // Every call opens its own TCP connection. An empty reply, or no reply, becomes null.
            string resposta = EnviarComandoTcp(PREFIXO_CONFIGURACAO + "getval \"" + chave + "\"\r\n", true);
            // Trim removes these characters only at the ends, not inside the value.
            return string.IsNullOrEmpty(resposta) ? null : resposta.Trim('\0', ' ', '\r', '\n');
        }

        /// <summary>
        /// Only trailing zero bytes are removed. A reply made only of zero bytes becomes an empty
        /// array, not null.
        /// </summary>
        private byte[] LerPrinterStatus()
        {
            byte[] resposta = EnviarComandoTcpBytes(PREFIXO_CONFIGURACAO + "getval \"" + CHAVE_STATUS_IMPRESSORA + "\"\r\n", true);
            if (resposta == null || resposta.Length == 0)
            {
                return null;
            }
            int fim = resposta.Length;
            while (fim > 0 && resposta[fim - 1] == 0)
            {
                fim--;
            }
            return resposta.Take(fim).ToArray();
        }

        /// <summary>
        /// Only the first byte is examined. Mask 3 reports the cover as open when bits 0 and 1 are
        /// both clear. For example, 0xCF passes all four tests and gives Pronta, while 0x4F has bit
        /// 7 clear and gives Pausada.
        /// </summary>
        public StatusImpressora GetPrinterStatus()
        {
            byte[] ps = LerPrinterStatus();
            bool tampaAberta = ps != null && (ps[0] & BITS_TAMPA_FECHADA) == 0;
            bool semEtiqueta = ps != null && (ps[0] & BITS_COM_ETIQUETA) == 0;
            bool etiquetaMalPosicionada = ps != null && (ps[0] & BIT_ETIQUETA_POSICIONADA) == 0;
            bool pausada = ps != null && (ps[0] & BIT_NAO_PAUSADA) == 0;
            bool prontaParaImprimir = ps != null && !tampaAberta && !semEtiqueta && !etiquetaMalPosicionada && !pausada;
            // The bytes are logged as hex pairs separated by spaces.
            string descrito = ps == null ? "sem resposta" : BitConverter.ToString(ps).Replace("-", " ");
            if (ps == null)
            {
                LogManager.Add(impressora, LogTipo.Alerta, "Elgin L42 PRO não retornou nenhuma resposta, verifique o ip e porta da impressora!");
                return StatusImpressora.Desconhecido;
            }
            else if (!prontaParaImprimir)
            {
                LogManager.Add(impressora, prontaParaImprimir ? LogTipo.Info : LogTipo.Alerta, "Elgin L42 PRO printer_status: " + descrito + " | " + (prontaParaImprimir ? "Pronta" : "Não está pronta") + " | Tampa: " + (tampaAberta ? "aberta" : "fechada") + " | Etiqueta: " + (semEtiqueta ? "sem etiqueta" : (etiquetaMalPosicionada ? "mal encaixada" : "ok")) + " | Pausada: " + (pausada ? "sim" : "não"));
                // When several problems are present, only one is reported, in this order: open
                // cover, no label, badly positioned label (reported as ProblemaRibbon), paused.
                if (tampaAberta)
                {
                    return StatusImpressora.PortaAberta;
                }
                else if (semEtiqueta)
                {
                    return StatusImpressora.SemPapel;
                }
                else if (etiquetaMalPosicionada)
                {
                    return StatusImpressora.ProblemaRibbon;
                }
                else if (pausada)
                {
                    return StatusImpressora.Pausada;
                }
                else
                {
                    return StatusImpressora.Desconhecido;
                }
            }
            
            return StatusImpressora.Pronta;
        }

        /// <summary>
        /// Solicita a calibragem da etiqueta enviando o comando ~JC pela conexão TCP/IP.
        /// </summary>
        public bool Calibrar()
        {
            // The ZPL ~JC command is only written, with no reply read. True means the bytes were
            // sent, not that calibration finished. On non-TCP links it returns false.
            string resposta = EnviarComandoTcp("~JC", false);
            LogManager.Add(impressora, resposta != null ? LogTipo.Info : LogTipo.Alerta, "Calibragem " + (resposta != null ? "solicitada" : "não solicitada"));
            return resposta != null;
        }

        private string EnviarComandoTcp(string comando, bool lerResposta)
        {
            var bytes = EnviarComandoTcpBytes(comando, lerResposta);
            // ASCII decoding turns any byte above 127 into '?'.
            return bytes != null ? System.Text.Encoding.ASCII.GetString(bytes) : null;
        }

        /// <summary>
        /// Returns null when the link is not TCP, when the connection takes more than 3 s, or when
        /// an exception occurs. Returns an empty array when no reply is requested, and callers
        /// treat that as success.
        /// </summary>
        private byte[] EnviarComandoTcpBytes(string comando, bool lerResposta)
        {
            if (impressora.TipoConexao != ElginL42Pro.TipoConexaoL42.TCP_IP)
            {
                LogManager.Add(impressora, LogTipo.Alerta, "Comando só é enviado com a impressora em rede (TCP/IP). Conexão atual: " + impressora.TipoConexao);
                return null;
            }
            try
            {
                using (var tcpClient = new TcpClient())
                {
                    // ConnectAsync combined with Wait limits the connect time to 3 s.
                    if (!tcpClient.ConnectAsync(impressora.Conexao, impressora.Param).Wait(TIMEOUT_TCP_MS))
                    {
                        LogManager.Add(impressora, LogTipo.Alerta, "Tempo esgotado ao conectar em " + impressora.Conexao + ":" + impressora.Param);
                        return null;
                    }
                    using (var stream = tcpClient.GetStream())
                    {
                        stream.WriteTimeout = TIMEOUT_TCP_MS;
                        var envio = Encoding.ASCII.GetBytes(comando);
                        stream.Write(envio, 0, envio.Length);
                        stream.Flush();

                        if (!lerResposta)
                        {
                            return new byte[0];
                        }
                        var recebido = new List<byte>();
                        var buffer = new byte[4096];
                        var limite = DateTime.Now.AddMilliseconds(TIMEOUT_RESPOSTA_MS);
                        // Polls in 50 ms steps for up to 2 s. If nothing arrives, the read loop is
                        // skipped and an empty array is returned, which LerConfiguracao turns into
                        // null.
                        while (!stream.DataAvailable && DateTime.Now < limite)
                        {
                            Thread.Sleep(INTERVALO_FIM_RESPOSTA_MS / 6);
                        }
                        // The reply is treated as complete once 300 ms pass after a chunk with no
                        // more bytes pending.
                        while (stream.DataAvailable)
                        {
                            var lidos = stream.Read(buffer, 0, buffer.Length);
                            recebido.AddRange(buffer.Take(lidos));
                            Thread.Sleep(INTERVALO_FIM_RESPOSTA_MS);
                        }
                        return recebido.ToArray();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, "Erro ao enviar comando para a Elgin L42 PRO: " + ex.Message + " ----- " + ex.StackTrace);
                return null;
            }
        }

        /// <summary>
        /// Avança a mídia para a próxima etiqueta pelo Feed da DLL.
        /// </summary>
        public bool AvancarEtiqueta()
        {
            // Uses the DLL Feed, not TCP, so it also runs on USB and RS232. True only for return
            // code 0.
            int retorno = Feed();
            ValidarRetornoImpressao("Feed", retorno);
            return retorno == SUCESSO;
        }

        /// <summary>
        /// Reinício da impressora pelo Reset da DLL.
        /// </summary>
        public bool Reiniciar()
        {
            // Goes through the DLL Reset. True only for return code 0.
            int retorno = Reset();
            ValidarRetornoImpressao("Reset", retorno);
            return retorno == SUCESSO;
        }

        /// <summary>
        /// Converte o status da DLL em alertas: posição 1 indica falta de etiqueta/papel e posição 5
        /// indica impressora pausada.
        /// </summary>
        private void ValidarStatus(string status)
        {
            // Indices start at zero. VerificarStatusDll calls this only for texts of at least 8
            // characters, so indices 1 and 5 always exist.
            if (status[1] == 'Y')
            {
                LogManager.Add(impressora, LogTipo.Alerta, "Elgin L42 PRO sem etiqueta/papel. Status: " + status);
            }
            if (status[5] == 'Y')
            {
                LogManager.Add(impressora, LogTipo.Alerta, "Elgin L42 PRO pausada. Status: " + status);
            }
        }

        /// <summary>
        /// Normaliza o texto e mantém apenas os caracteres ASCII imprimíveis (de ' ' a '~').
        /// </summary>
        private string TextoSeguroElgin(string texto)
        {
            // Null, empty or whitespace-only input gives an empty string before normalization
            // runs.
            if (string.IsNullOrWhiteSpace(texto))
            {
                return "";
            }

            texto = MiveMex.Util.NormalizeString(texto);
            var resultado = new StringBuilder();
            foreach (char letra in texto)
            {
                // Keeps codes 32 to 126. Characters outside that range that remain after
                // NormalizeString are dropped, not replaced. The '~' character is kept here.
                if (letra >= ' ' && letra <= '~')
                {
                    resultado.Append(letra);
                }
            }
            return resultado.ToString().Trim();
        }

        /// <summary>
        /// Null or empty text is returned unchanged. A maximum of 0 gives an empty string.
        /// </summary>
        private static string Truncar(string texto, int maximo)
        {
            if (string.IsNullOrEmpty(texto) || texto.Length <= maximo)
            {
                return texto;
            }
            return texto.Substring(0, maximo);
        }

        /// <summary>
        /// Monta a etiqueta em ZPL (unidade em destaque, nome e data no rodapé) e envia pela conexão TCP/IP.
        /// </summary>
        public bool ImprimirEtiqueta(string unidade, string nome_pessoa, string data)
        {
            try
            {
                LogManager.Add(null, LogTipo.Info, "Imprimindo teste Elgin L42 PRO (ZPL)");
                unidade = TextoSeguroZpl(unidade);
                // Uppercasing happens after sanitizing, so the result stays within the characters
                // already filtered.
                nome_pessoa = TextoSeguroZpl(nome_pessoa).ToUpper();
                data = TextoSeguroZpl(data);
                // Example: a 50 x 30 label gives largura 400, altura 240 and larguraUtil 384.
                int largura = impressora.LarguraEtiqueta * 8;
                int altura = impressora.AlturaEtiqueta * 8;
                int larguraUtil = largura - ESPACO_ENTRE_TEXTOS_ZPL;

                var linhas = new List<string>();
                if (!string.IsNullOrEmpty(nome_pessoa)) linhas.Add(nome_pessoa);
                if (!string.IsNullOrEmpty(data)) linhas.Add(data);
                // With no footer lines this is 0. The first font then fits, and both the footer
                // height and the gap are 0.
                int maiorLinha = linhas.Count == 0 ? 0 : linhas.Max(l => l.Length);
                // maior fonte que cabe inteira na largura útil da etiqueta (ordem da maior para a menor)
                var fonte = FONTES_RODAPE.FirstOrDefault(f => f.LarguraTexto(maiorLinha) <= larguraUtil)
                    ?? FONTES_RODAPE.Last();
                // Example: an 11-character name with font D needs 132 ≤ 384, so D is chosen and
                // holds 384 / 12 = 32 characters per line.
                int maximoCaracteres = larguraUtil / (fonte.Largura + fonte.Espaco);
                // trunca as linhas do rodapé que ultrapassam a capacidade da fonte
                linhas = linhas.Select(l => Truncar(l, maximoCaracteres)).ToList();
                // altura do rodapé: altura da fonte por linha mais o espaço entre as linhas.
                // A unidade não passa da proporção máxima da altura total.
                int alturaRodape = linhas.Count == 0 ? 0 : linhas.Count * fonte.Altura + (linhas.Count - 1) * ESPACO_ENTRE_LINHAS_RODAPE_ZPL;
                int blocoUnidade = linhas.Count == 0 ? 0 : ESPACO_ENTRE_TEXTOS_ZPL;
                // Example: min(240 - 16 - 16 - 40, (int)(240 * 0.6)) = min(168, 144) = 144.
                int alturaMaximaUnidade = Math.Min(altura - ESPACO_ENTRE_TEXTOS_ZPL - blocoUnidade - alturaRodape, (int)(altura * PROPORCAO_MAXIMA_UNIDADE));
                // Returns {height, width} for ^A0. For a 3-character unit this gives {144, 144}.
                int[] fonteUnidade = AjustarFonteA0(unidade, larguraUtil, alturaMaximaUnidade, LARGURA_MINIMA_UNIDADE);

                // bloco inteiro centralizado verticalmente, com espaço entre a unidade e o rodapé
                int blocoTotal = fonteUnidade[0] + blocoUnidade + alturaRodape;
                // Example: blocoTotal = 144 + 16 + 40 = 200, so yInicio = 20 and the footer starts
                // at 180. A block taller than the label gives a negative start, which
                // CampoCentralizadoZpl raises to 0.
                int yInicio = (altura - blocoTotal) / 2;
                int yRodape = yInicio + fonteUnidade[0] + blocoUnidade;

                var zpl = new StringBuilder();
                zpl.Append("^XA");
                zpl.Append("^PW").Append(largura);
                zpl.Append("^LL").Append(altura);

                zpl.Append(CampoCentralizadoZpl(unidade, yInicio, largura, "^A0N," + fonteUnidade[0] + "," + fonteUnidade[1]));
                foreach (string l in linhas)
                {
                    // LarguraTexto counts a gap after the last character, so Espaco is added back
                    // before halving. Example: the 11-character line gives (400 - 132 + 2) / 2 =
                    // 135.
                    int x = Math.Max(0, (largura - fonte.LarguraTexto(l.Length) + fonte.Espaco) / 2);
                    zpl.Append("^FO" + x + "," + yRodape + fonte.Comando + "^FD" + l + "^FS");
                    // Each next line moves down by the font height plus 4. In the example that is
                    // 22, so the second line starts at 202.
                    yRodape += fonte.Altura + ESPACO_ENTRE_LINHAS_RODAPE_ZPL;
                }

                zpl.Append("^XZ");
                LogManager.Add(impressora, LogTipo.Info, "Etiqueta ZPL: unidade ^A0 " + fonteUnidade[0] + "x" + fonteUnidade[1] + ", nome/data fonte " + fonte.Nome + " | " + zpl);
                // The label is only written, with no reply read, so true means it was sent, not
                // that it was printed.
                if (EnviarComandoTcp(zpl.ToString(), false) == null)
                {
                    LogManager.Add(impressora, LogTipo.Alerta, "Elgin L42 PRO não recebeu a etiqueta ZPL.");
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(impressora, LogTipo.Erro, "Erro ao imprimir na Elgin L42 PRO: " + ex.Message + " ----- " + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Unidade prioriza altura e reduz a largura para caber na etiqueta. A largura mínima
        /// preserva a legibilidade.
        /// </summary>
        private static int[] AjustarFonteA0(string texto, int larguraMaxima, int alturaMaxima, double larguraMinima)
        {
            // Empty text counts as one character, and the height never goes below 10. For example,
            // 20 characters in 384 dots give a width limit of (int)(384 / 12.4) = 30. That is
            // below 144 * 0.45, so the result is {66, 30}.
            int caracteres = Math.Max(1, (texto ?? "").Length);
            int altura = Math.Max(10, alturaMaxima);
            int larguraLimite = (int)(larguraMaxima / (caracteres * FATOR_LARGURA_A0));
            int largura = Math.Min(altura, larguraLimite);
            // When the fitted width falls below the minimum ratio, the height is lowered to keep
            // the ratio, rather than narrowing the font further.
            if (largura < altura * larguraMinima)
            {
                altura = Math.Max(10, (int)(larguraLimite / larguraMinima));
                largura = Math.Max(10, larguraLimite);
            }
            return new[] { altura, largura };
        }

        /// <summary>
        /// ^FO posiciona o bloco de texto e ^FB alinha a linha no centro da largura da etiqueta.
        /// </summary>
        private static string CampoCentralizadoZpl(string texto, int y, int largura, string comandoFonte)
        {
            // The field starts at the left edge, and a one-line ^FB block as wide as the label
            // centers the text with justification C. A negative y is raised to 0.
            return "^FO0," + Math.Max(0, y).ToString() + comandoFonte
                + "^FB" + largura + ",1,0,C,0^FD" + texto + "^FS";
        }

        /// <summary>
        /// Remove os prefixos de comando ZPL e caracteres não ASCII para impedir que o texto vire um comando.
        /// </summary>
        private string TextoSeguroZpl(string texto)
        {
            // Removes '^' and '~', which TextoSeguroElgin keeps, so label text cannot begin a ZPL
            // command.
            return TextoSeguroElgin(texto).Replace("^", "").Replace("~", "");
        }

        /// <summary>
        /// Registra o retorno de uma etapa da DLL: 0 é sucesso, qualquer outro valor é falha.
        /// </summary>
        private void ValidarRetornoImpressao(string etapa, int retorno, string conteudo = null)
        {
            // Only logs. The optional content is appended when it is given.
            LogManager.Add(impressora, retorno == SUCESSO ? LogTipo.Info : LogTipo.Alerta, "Retorno Etapa: " + etapa + " | Retorno: " + (retorno == SUCESSO ? "SUCESSO" : "FALHOU") + (conteudo != null ? " | Conteúdo: " + conteudo : ""));
        }

        /// <summary>
        /// Gera um texto pela DLL e registra o retorno.
        /// </summary>
        private void ImprimirTextoLogado(string etapa, int fonte, int multH, int multV, int coordY, int coordX, string texto)
        {
            // A negative Y is raised to 0, and null text is sent as empty.
            int retorno = GerarTexto(fonte, multH, multV, Math.Max(0, coordY), coordX, texto ?? "");
            ValidarRetornoImpressao(etapa, retorno, texto);
        }

        /// <summary>
        /// Gera uma linha pela DLL e registra o retorno.
        /// </summary>
        private void ImprimirLinhaLogado(string etapa, int coordY, int coordX, int comprimento, int altura)
        {
            // A negative Y is raised to 0 before the line is generated.
            int retorno = GerarLinha(Math.Max(0, coordY), coordX, comprimento, altura);
            ValidarRetornoImpressao(etapa, retorno, "Comprimento: " + comprimento);
        }

        // Fonte de bitmap ZPL usada no rodapé da etiqueta.
        private class FonteBitmapZpl
        {
            /// <summary>
            /// Letter used in the ^A font command.
            /// </summary>
            public string Nome { get; set; }
            public int Altura { get; set; }
            public int Largura { get; set; }
            /// <summary>
            /// Gap counted after each character when estimating width. It is not sent to the
            /// printer.
            /// </summary>
            public int Espaco { get; set; }
            /// <summary>
            /// Example: font D gives 11 * (10 + 2) = 132 dots for 11 characters.
            /// </summary>
            public int LarguraTexto(int caracteres)
            {
                return caracteres * (Largura + Espaco);
            }

            public string Comando
            {
                get
                {
                    // Example: font D gives "^ADN,18,10".
                    return "^A" + Nome + "N," + Altura + "," + Largura;
                }
            }
        }

        /// <summary>
        /// Fontes de bitmap disponíveis na impressora, da maior para a menor. O rodapé usa a maior
        /// fonte cujo bloco inteiro de textos cabe na etiqueta; se nenhuma serve, usa a menor.
        /// </summary>
        private static readonly FonteBitmapZpl[] FONTES_RODAPE = new[]
        {
            new FonteBitmapZpl { Nome = "D", Altura = 18, Largura = 10, Espaco = 2 },
            new FonteBitmapZpl { Nome = "A", Altura = 9, Largura = 5, Espaco = 1 }
        };
    }
}
