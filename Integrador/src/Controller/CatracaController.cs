/*
 * Drives a turnstile controller over one TCP connection. Conectar opens the socket and starts a
 * long-running reader task, which splits incoming lines into event lines, each handled on its own
 * task, and answer lines, queued in a blocking collection. Enviar sends one command at a time
 * under a lock, empties stale answers, writes the line and waits up to five seconds for one
 * answer; the public commands wrap it and either test for an "OK" prefix or log the raw answer. An
 * event line is checked against the database for a credential and an output, may be authorized
 * online, and is stored as event 1 or 30 before the hub is told to refresh. Fechar cancels the
 * reader and drops the client, reader and writer, so the next Enviar reconnects.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMexLibrary;
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
    using Request = Integrador.Sincronismo.Models.Request;

    /// <summary>
    /// Turnstile controller (module type 20) on a TCP connection to Ip:Porta. Commands go out as
    /// text lines ("COMANDO;arg;arg"); the controller answers each with one line, and reports a
    /// credential it read as "EVT;tipo;serial;contador" at any time. A read goes to the access decision
    /// and the events as the Guarita's do; an unknown credential also raises EventoDispositivoNaoCadastrado.
    /// </summary>
    public class CatracaController : IDisposable
    {
        /// <summary>
        /// The integer value of the chosen member is sent as the argument of LER_EVENTOS.
        /// </summary>
        public enum LeituraEventoTipo
        {
            NAO_LIDOS = 0,
            TODOS = 1
        }

        /// <summary>
        /// Raised with the parsed event when no Dispositivo row matches the read serial and type;
        /// it fires on the task that handles the event line, not on the caller's thread.
        /// </summary>
        public event EventoDispositivoNaoCadastrado EventoDispositivoNaoCadastrado;

        private readonly ControladoraCatraca catraca;
        private readonly object formHome;
        /// <summary>
        /// Serializes Enviar so that the single answer the reader queues always pairs with the
        /// command that was just written.
        /// </summary>
        private readonly object sendLock = new object();
        /// <summary>
        /// Replaced by each Conectar and set to null by Fechar; Enviar reconnects when this is null
        /// or no longer connected.
        /// </summary>
        private TcpClient client;
        private StreamReader reader;
        /// <summary>
        /// Stays null when Conectar fails, which Enviar uses to return null without writing.
        /// </summary>
        private StreamWriter writer;
        /// <summary>
        /// Cancelled by Fechar so that the old reader stops without logging DESCONECTADO.
        /// </summary>
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// One instance for the controller's whole lifetime, shared across reconnections: the
        /// reader adds every non-event line and Enviar takes them, which is why Enviar empties it
        /// before each command.
        /// </summary>
        private readonly BlockingCollection<string> respostas = new BlockingCollection<string>();
        /// <summary>
        /// Milliseconds Enviar waits for an answer line.
        /// </summary>
        private const int TIMEOUT_RESPOSTA = 5000;

        public CatracaController(ControladoraCatraca catraca, object formHome)
        {
            this.catraca = catraca;
            this.formHome = formHome;
        }

        public ControladoraCatraca GetCatraca()
        {
            return catraca;
        }

        public void Conectar()
        {
            try
            {
                // Closes any previous connection first, so the old reader is cancelled and the old
                // socket released before the fields are replaced.
                Fechar();
                client = new TcpClient();
                // A non-numeric Porta makes int.Parse throw; the catch below logs DESCONECTADO and
                // leaves writer null.
                client.Connect(catraca.Ip, int.Parse(catraca.Porta));
                var stream = client.GetStream();
                reader = new StreamReader(stream, Encoding.ASCII);
                // AutoFlush sends each command as soon as WriteLine returns, and NewLine ends it
                // with a single line feed.
                writer = new StreamWriter(stream, Encoding.ASCII) { AutoFlush = true, NewLine = "\n" };
                tokenSource = new CancellationTokenSource();
                // Copied into locals so the reader task keeps this connection's reader and token
                // even after a later Conectar replaces the fields.
                var leitor = reader;
                var token = tokenSource.Token;
                // LongRunning because Ler blocks on ReadLine for as long as the connection stays
                // open.
                Task.Factory.StartNew(() => Ler(leitor, token, respostas, TratarEvento, catraca), TaskCreationOptions.LongRunning);
                LogManager.AddLogModuloStatus(catraca, ModuloStatus.CONECTADO, null);
            }
            catch (Exception ex)
            {
                LogManager.AddLogModuloStatus(catraca, ModuloStatus.DESCONECTADO, ex);
            }
        }

        /// <summary>Reads the connection while it stays open: event lines are handled apart, the others answer the command sent.</summary>
        internal static void Ler(StreamReader leitor, CancellationToken token, BlockingCollection<string> respostas, Action<string> tratarEvento, IModulo modulo)
        {
            try
            {
                string lida;
                // Ends on cancellation (checked only between lines), on end of stream (ReadLine
                // returns null) or, through the empty catch, on a read error from a closed socket.
                while (!token.IsCancellationRequested && (lida = leitor.ReadLine()) != null)
                {
                    // A fresh variable per line so each event task captures its own line.
                    var linha = lida;
                    // Events run on their own task so this loop keeps reading answers; this
                    // matters because TratarEvento can call Enviar (through
                    // AcionarSaidaComIdentificacao), which waits for an answer only this loop can
                    // deliver.
                    if (linha.StartsWith("EVT;"))
                        Task.Run(() => tratarEvento(linha));
                    else
                        respostas.Add(linha);
                }
            }
            catch (Exception) { }
            // A cancelled token means Fechar closed the connection on purpose, so only an
            // unexpected end is logged as a disconnection.
            if (!token.IsCancellationRequested)
                LogManager.AddLogModuloStatus(modulo, ModuloStatus.DESCONECTADO, null);
        }

        /// <summary>Sends one command line and returns the answer line, or null when the controller can't be reached.</summary>
        private string Enviar(string comando)
        {
            lock (sendLock)
            {
                try
                {
                    // Connects lazily on the first command, or again after Fechar dropped the
                    // client; this runs inside the lock.
                    if (client == null || !client.Connected) Conectar();
                    if (writer == null) return null;
                    // uma resposta atrasada de um comando anterior não responde a este
                    while (respostas.TryTake(out _)) { }
                    writer.WriteLine(comando);
                    // Waits up to TIMEOUT_RESPOSTA for the reader to queue an answer; an answer
                    // that arrives later stays queued and is discarded by the next call's emptying
                    // loop.
                    if (respostas.TryTake(out var resposta, TIMEOUT_RESPOSTA)) return resposta;
                    LogManager.Add(catraca, LogTipo.ALERTA, "Catraca - sem resposta a " + comando);
                    return null;
                }
                catch (Exception ex)
                {
                    LogManager.Add(catraca, LogTipo.EXCECAO, "Catraca - erro ao enviar " + comando + ": " + ex.Message);
                    LogManager.AddLogModuloStatus(catraca, ModuloStatus.DESCONECTADO, ex);
                    // Any write or connect error closes the connection so the next command starts
                    // with a fresh Conectar.
                    Fechar();
                    return null;
                }
            }
        }

        private bool EnviarOk(string comando)
        {
            // True only for an answer starting with "OK"; a null (no answer) or any other text
            // gives false.
            return Enviar(comando)?.StartsWith("OK") == true;
        }

        /// <summary>
        /// A credential read: decided online (ValidarAcionamentoDispositivo) and stored as an event, 1 when
        /// the passage was released and 30 otherwise, as the Guarita stores its reads.
        /// </summary>
        private void TratarEvento(string linha)
        {
            // A line such as "EVT;2;12345;7" yields tipo 2, serial "12345" and contador "7"; lines
            // with fewer than four fields are ignored.
            var partes = linha.Split(';');
            if (partes.Length < 4) return;
            var evento = new EventoCatraca
            {
                TipoDispositivo = byte.TryParse(partes[1], out var tipo) ? tipo : (byte)0,
                Serial = partes[2],
                Contador = partes[3]
            };
            try
            {
                bool liberado = ValidarAcionamentoDispositivo(evento, out MiveMex.DB.Model.ReceptorSaida receptorSaida);
                // Event 1 when released, 30 otherwise; without an output the receptor number,
                // receptor type and output number fall back to 1, "STR" and 1.
                EventoController.Add(null, liberado ? 1 : 30, evento.TipoDispositivo, evento.Serial, catraca.ModuloId, receptorSaida?.receptor?.receptor_numero ?? 1,
                    receptorSaida?.receptor?.receptor_tipo ?? "STR", receptorSaida?.numero ?? 1, DateTime.Now, true, catraca);
                IntegradorHub.AtualizarEventos();
            }
            catch (Exception ex)
            {
                LogManager.Add(catraca, LogTipo.ERRO, "Erro ao interpretar evento: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The credential and the turnstile's output for its direction (exit when it is inside, else entry,
        /// else the two-way output); with online validation the access decision releases the passage.
        /// An unknown credential raises EventoDispositivoNaoCadastrado.
        /// </summary>
        private bool ValidarAcionamentoDispositivo(EventoCatraca evento, out MiveMex.DB.Model.ReceptorSaida receptorSaida)
        {
            receptorSaida = null;
            // One short-lived context per event, disposed before the method returns.
            using (var dbContext = new IntegradorDbContext())
            {
                // Looks the credential up by serial and type among the condominium's devices
                // (scoped by ID_CONDOMINIO and COND_PAI).
                var dispositivo = dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                    .FirstOrDefault(x => x.serial == evento.Serial && x.tipo_id == evento.TipoDispositivo);
                // A credential marked as inside uses the exit output, any other (including an
                // unknown one) the entry output; when that output or its id is null, the two-way
                // output's id is used instead.
                var saidaId = (dispositivo?.dentro_condominio == true ? catraca.ReceptorSaidaSaida : catraca.ReceptorSaidaEntrada)?.receptor_saida ?? catraca.ReceptorSaidaAmbos?.receptor_saida;
                // Loaded before the unknown-credential check so the event stored by TratarEvento
                // still carries this turnstile's receptor and output.
                receptorSaida = dbContext.ReceptorSaida.Include("receptor").FirstOrDefault(x => x.receptor_saida == saidaId);
                if (dispositivo == null)
                {
                    LogManager.Add(catraca, LogTipo.ALERTA, "Dispositivo não cadastrado: " + evento.Serial);
                    EventoDispositivoNaoCadastrado?.Invoke(evento);
                    return false;
                }
                if (receptorSaida == null)
                {
                    LogManager.Add(catraca, LogTipo.ALERTA, "Catraca sem saída configurada para a passagem de " + evento.Serial);
                    return false;
                }
                // Sem validação online a própria catraca decide, e o evento fica como não liberado
                if (!catraca.ValidacaoOnline || !AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.CATRACA, catraca, null))
                    return false;
                // After authorization, the release goes out as ACIONAR_ID with the turnstile's
                // Indice and the output's relay; the read counts as released only if the
                // controller answers OK.
                return AcionarSaidaComIdentificacao(dispositivo, (byte)catraca.Indice, (byte)receptorSaida.rele);
            }
        }

        public void IniciarLeituraDeDispositivosControladora()
        {
            // Only the controller's answer line is logged here.
            var resposta = Enviar("LER_DISPOSITIVOS");
            LogManager.Add(catraca, LogTipo.INFO, "Leitura de dispositivos da catraca: " + (resposta ?? "sem resposta"));
        }

        /// <summary>Asks for the stored events; the answer is their count, and they follow as event lines.</summary>
        public void LerEventos(LeituraEventoTipo tipo)
        {
            var resposta = Enviar("LER_EVENTOS;" + (int)tipo);
            LogManager.Add(catraca, LogTipo.INFO, "Eventos da catraca: " + (resposta ?? "sem resposta"));
        }

        public bool EscreverDataHora(DateTime dataHora)
        {
            // Date and time in 24-hour form down to seconds, with no time zone conversion.
            return EnviarOk("DATA_HORA;" + dataHora.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        /// <summary>Answers the "NR" command with the controller's counts ("0-users|3-cards|...").</summary>
        public void TratarNumeroDeRegistro(ComandoModulo comando)
        {
            var resposta = Enviar("NUMERO_REGISTROS");
            LogManager.Add(catraca, LogTipo.INFO, "Número de registros da catraca: " + (resposta ?? "sem resposta"));
            try
            {
                // Status 3 when the controller did not answer, 2 otherwise; the "OK;" prefix is
                // stripped from the stored result.
                comando.status = resposta == null ? 3 : 2;
                comando.resultado = resposta?.Replace("OK;", "") ?? "Sem resposta da catraca";
                comando.dt_fim = DateTime.Now;
                // Posts the updated command back through SincronizacaoDados with the turnstile's
                // Ip in the request.
                SincronizacaoDados.postComandoModulo(SincronizacaoDados.getToken(), new Request { token = GlobalVariables.Token, data = DateTime.Now.ToString("s"), versao = GlobalVariables.VERSAO, usuario = GlobalVariables.PessoaLogada?.pessoa, ip = catraca.Ip }, comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(catraca, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public bool Restart()
        {
            return EnviarOk("REINICIAR");
        }

        public bool DefinirModoRemoto()
        {
            // Sends 1 when ValidacaoOnline is set and 0 otherwise.
            return EnviarOk("MODO_REMOTO;" + (catraca.ValidacaoOnline ? 1 : 0));
        }

        public bool AcionarSaida(byte indice, byte rele, int tempo)
        {
            // For example AcionarSaida(1, 2, 5) sends "ACIONAR;1;2;5".
            return EnviarOk($"ACIONAR;{indice};{rele};{tempo}");
        }

        public bool AcionarSaidaComIdentificacao(MiveMex.DB.Model.Dispositivo dispositivo, byte indice, byte rele)
        {
            // A null dispositivo leaves the serial field empty.
            return EnviarOk($"ACIONAR_ID;{indice};{rele};{dispositivo?.serial}");
        }

        /// <summary>Reads the controller's setup (mode, relays) into the log.</summary>
        public void LerSetup()
        {
            var resposta = Enviar("LER_SETUP");
            LogManager.Add(catraca, LogTipo.INFO, "Setup da catraca: " + (resposta ?? "sem resposta"));
        }

        public void LerDispositivos()
        {
            IniciarLeituraDeDispositivosControladora();
        }

        /// <summary>Answers the command with the number of credentials of the given type stored in the controller.</summary>
        public void LerQuantidadeDispositivos(int tipo, bool responderComando, MiveMex.WSAcesso.ComandoModulo comando)
        {
            // The count is requested even when no command is to be answered.
            var resposta = Enviar("NUMERO_REGISTROS;" + tipo);
            if (!responderComando || comando == null) return;
            try
            {
                comando.status = resposta == null ? 3 : 2;
                comando.resultado = resposta?.Replace("OK;", "") ?? "Sem resposta da catraca";
                comando.dt_fim = DateTime.Now;
                // Unlike TratarNumeroDeRegistro, this result is reported through
                // WSAcessoV3.atualizaComandoModulo.
                new MiveMex.WSAcesso.WSAcessoV3().atualizaComandoModulo(new MiveMex.WSAcesso.Requisicao { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa }, comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(catraca, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private void Fechar()
        {
            // Cancelled before closing so the reader sees the token set and does not log the close
            // as a disconnection.
            tokenSource?.Cancel();
            // Errors while closing are ignored, since the fields are cleared anyway.
            try { client?.Close(); } catch { }
            client = null;
            reader = null;
            writer = null;
        }

        public void Dispose()
        {
            tokenSource?.Cancel();
            Fechar();
        }
    }
}
