/*
 * Keeps one line-based TCP session with the reader and turns its answers and reads into data and
 * events. Conectar opens the socket and starts a long-running task that is handed the reader, the
 * respostas queue and TratarEvento. Enviar writes one command under sendLock and takes the answer
 * lines from that queue, waiting up to 5 s for each line. GetAllUsers parses the USUARIOS answer,
 * which the export, audit and count methods all reuse. A failed exchange marks the module
 * disconnected and closes the socket, and the next Enviar reconnects. TratarEvento resolves a read
 * to a credential and an output, decides whether it is released and stores an event.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace Integrador.Controller.Intelbras
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

    /// <summary>
    /// Intelbras fingerprint/card reader (module type 90, models SS311/SS420) on a TCP connection to
    /// Ip:Porta. Commands go out as text lines and the reader answers "OK[;n]" or "ERRO;message";
    /// USUARIOS is answered with one line per user:
    /// "enroll;name;card;enabled(0/1);type(3 card, 5 fingerprint);template(base64)".
    /// A read is reported at any time as "EVT;enroll;type;card" (enroll 0 when the reader did not
    /// recognize the credential and so did not release it); it goes to the events as the Catraca's do.
    /// </summary>
    public class IntelbrasBiometriaController : IDisposable
    {
        /// <summary>
        /// One row of the USUARIOS answer, filled field by field by GetAllUsers.
        /// LerDispositivoToVDS serializes it unchanged, so these property names become the JSON
        /// keys that are sent.
        /// </summary>
        public class UsuarioBiometria
        {
            public int idwEnrollNumber { get; set; }
            public string sName { get; set; }
            public string sCardNumber { get; set; }
            public bool bEnabled { get; set; }
            public int tipoDispositivo { get; set; }
            public string template { get; set; }
        }

        private readonly IntelbrasBiometria biometria;
        /// <summary>
        /// Guards the socket fields and each send-then-receive exchange, so the answers to two
        /// commands never interleave. A C# lock is reentrant, so Enviar can call Conectar while it
        /// holds the lock.
        /// </summary>
        private readonly object sendLock = new object();
        private TcpClient client;
        private StreamReader reader;
        private StreamWriter writer;
        private CancellationTokenSource tokenSource;
        /// <summary>
        /// Holds answer lines queued by the reading task started in Conectar. Receber takes lines
        /// from it, and Enviar empties it before each command.
        /// </summary>
        private readonly BlockingCollection<string> respostas = new BlockingCollection<string>();
        /// <summary>
        /// Milliseconds Receber waits for each single line, so an "OK;n" answer can take up to
        /// (n+1) × 5 s.
        /// </summary>
        private const int TIMEOUT_RESPOSTA = 5000;

        public IntelbrasBiometriaController(IntelbrasBiometria biometria)
        {
            this.biometria = biometria;
        }

        public IntelbrasBiometria GetBiometria()
        {
            return biometria;
        }

        public bool Conectar()
        {
            lock (sendLock)
            {
                try
                {
                    // Closing first cancels the previous reading task's token and drops the old
                    // socket before a new one is opened.
                    Fechar();
                    client = new TcpClient();
                    // A non-numeric Porta throws here and is handled like a failed connect.
                    client.Connect(biometria.Ip, int.Parse(biometria.Porta));
                    reader = new StreamReader(client.GetStream(), Encoding.UTF8);
                    // Writes no BOM and ends lines with a bare "\n". AutoFlush sends each
                    // WriteLine at once, so Receber never waits on a command still sitting in a
                    // buffer.
                    writer = new StreamWriter(client.GetStream(), new UTF8Encoding(false)) { AutoFlush = true, NewLine = "\n" };
                    tokenSource = new CancellationTokenSource();
                    // Locals are captured rather than fields, so the task keeps this session's
                    // reader and token even after Fechar nulls the fields or a reconnect replaces
                    // them.
                    var leitor = reader;
                    var token = tokenSource.Token;
                    Task.Factory.StartNew(() => CatracaController.Ler(leitor, token, respostas, TratarEvento, biometria), TaskCreationOptions.LongRunning);
                    LogManager.AddLogModuloStatus(biometria, ModuloStatus.CONECTADO, null);
                    return true;
                }
                catch (Exception ex)
                {
                    LogManager.AddLogModuloStatus(biometria, ModuloStatus.DESCONECTADO, ex);
                    Fechar();
                    return false;
                }
            }
        }

        private string Receber()
        {
            // TryTake blocks until a line arrives or the timeout passes. The IOException is caught
            // by Enviar, which then closes the session.
            if (respostas.TryTake(out var linha, TIMEOUT_RESPOSTA)) return linha;
            throw new IOException("sem resposta");
        }

        /// <summary>Sends a command; returns the answer line and, for "OK;n", the n lines that follow.</summary>
        private List<string> Enviar(string comando)
        {
            lock (sendLock)
            {
                try
                {
                    // Reconnects on demand. A failed reconnect returns null, which every caller
                    // reads as failure.
                    if ((client == null || !client.Connected) && !Conectar()) return null;
                    // uma resposta atrasada de um comando anterior não responde a este
                    while (respostas.TryTake(out _)) { }
                    writer.WriteLine(comando);
                    var resposta = Receber();
                    var linhas = new List<string> { resposta };
                    var partes = resposta.Split(';');
                    // Examples: "OK;2" reads two more lines and returns three. "OK" or "OK;x"
                    // returns only that line. "ERRO;msg" is logged under the command's name and
                    // still returned.
                    if (partes[0] == "OK" && partes.Length > 1 && int.TryParse(partes[1], out int total))
                    {
                        for (int i = 0; i < total; i++) linhas.Add(Receber());
                    }
                    else if (partes[0] != "OK")
                    {
                        LogManager.Add(biometria, LogTipo.ERRO, "Biometria Intelbras - " + comando.Split(';')[0] + ": " + resposta);
                    }
                    return linhas;
                }
                catch (Exception ex)
                {
                    // Every failure, including the receive timeout, marks the module disconnected
                    // and closes the socket, so the next call starts a fresh session.
                    LogManager.Add(biometria, LogTipo.EXCECAO, "Biometria Intelbras - " + ex.Message);
                    LogManager.AddLogModuloStatus(biometria, ModuloStatus.DESCONECTADO, ex);
                    Fechar();
                    return null;
                }
            }
        }

        private bool EnviarOk(string comando)
        {
            // A null result from a failed send compares as false.
            return Enviar(comando)?[0].StartsWith("OK") == true;
        }

        public List<UsuarioBiometria> GetAllUsers()
        {
            var linhas = Enviar("USUARIOS");
            // null means the exchange failed, while an empty list means the reader answered with
            // no users.
            if (linhas == null || !linhas[0].StartsWith("OK")) return null;
            var usuarios = new List<UsuarioBiometria>();
            foreach (var linha in linhas.Skip(1).Where(l => !string.IsNullOrEmpty(l)))
            {
                var c = linha.Split(';');
                // Rows with fewer than six fields or a non-numeric enroll number are skipped, and
                // an unreadable type becomes 0. For example, "7;X;123;1;3;AB==" gives enroll 7,
                // card 123, enabled, type 3.
                if (c.Length < 6 || !int.TryParse(c[0], out int enroll)) continue;
                usuarios.Add(new UsuarioBiometria
                {
                    idwEnrollNumber = enroll,
                    sName = c[1],
                    sCardNumber = c[2],
                    bEnabled = c[3] == "1",
                    tipoDispositivo = int.TryParse(c[4], out int tipo) ? tipo : 0,
                    template = c[5]
                });
            }
            return usuarios;
        }

        public bool SetDateTime(DateTime dataHora)
        {
            return EnviarOk("DATA_HORA;" + dataHora.ToString("yyyy-MM-dd HH:mm:ss"));
        }

        public bool DeleteAllUsers()
        {
            return EnviarOk("APAGAR_TODOS");
        }

        /// <summary>Sends every credential of the reader to the web service, one reading each.</summary>
        public void LerDispositivoToVDS()
        {
            var usuarios = GetAllUsers();
            if (usuarios == null) return;
            // Sends one JSON reading per parsed row, tagged with the reader's IP.
            ModuloConexao.EnviarLeituras(biometria.Ip, usuarios.Select(usuario => JsonConvert.SerializeObject(usuario)));
            LogManager.Add(biometria, LogTipo.INFO, $"Biometria Intelbras - {usuarios.Count} credenciais enviadas");
        }

        /// <summary>Writes the reader's credentials to the audit file "ip_Leitura_credencial.txt".</summary>
        public void LerQuantidadeDispositivosArquivo()
        {
            var usuarios = GetAllUsers();
            if (usuarios == null) return;
            // Type 3 rows are listed by card number. Any other type is listed by enroll number as
            // a fingerprint, which is the same serial rule TratarEvento uses.
            var lista = usuarios.Select(u => new AuditoriaController.DispositivoDevice
            {
                ativo = u.bEnabled,
                nome = u.sName,
                serial = u.tipoDispositivo == 3 ? u.sCardNumber : u.idwEnrollNumber.ToString(),
                user_id = u.idwEnrollNumber.ToString(),
                tipo_id = u.tipoDispositivo == 3 ? (int)TipoDispositivo.Tag : (int)TipoDispositivo.Biometria
            }).ToList();
            // No DispositivoAuditoria entries are passed, only the reader's credentials.
            AuditoriaController.EscreverRelatorioAuditoria("\\" + biometria.Ip + "_Leitura_credencial.txt", new List<AuditoriaController.DispositivoAuditoria>(), lista);
        }

        /// <summary>Answers the command with the reader's counts: "0-users|3-cards|5-fingerprints".</summary>
        public void ReadAllUsers(ComandoModulo comando)
        {
            var usuarios = GetAllUsers();
            try
            {
                // Status is 3 on a failed read and 2 otherwise. Users are counted by distinct
                // enroll number. For example, enroll 7 with a card and a fingerprint plus enroll 8
                // with a fingerprint gives "0-2|3-1|5-2".
                comando.status = usuarios == null ? 3 : 2;
                comando.resultado = usuarios == null ? "Não foi possível ler os usuários"
                    : $"0-{usuarios.Select(u => u.idwEnrollNumber).Distinct().Count()}|3-{usuarios.Count(u => u.tipoDispositivo == 3)}|5-{usuarios.Count(u => u.tipoDispositivo == 5)}";
                comando.dt_fim = DateTime.Now;
                SincronizacaoDados.postComandoModulo(SincronizacaoDados.getToken(), ModuloConexao.NovaRequest(biometria.Ip), comando);
            }
            catch (Exception ex)
            {
                LogManager.Add(biometria, LogTipo.EXCECAO, "Biometria Intelbras - erro ao enviar contagem: " + ex.Message);
            }
        }

        /// <summary>
        /// A read: the credential (a card by its serial, a fingerprint by the module's user) is stored as an
        /// event for its holder, 1 when the passage was released and 30 otherwise, as the Catraca stores its reads.
        /// </summary>
        private void TratarEvento(string linha)
        {
            var partes = linha.Split(';');
            // Lines with fewer than three fields or a non-numeric enroll are ignored.
            if (partes.Length < 3 || !int.TryParse(partes[1], out int enroll)) return;
            int tipo = int.TryParse(partes[2], out int t) ? t : 0;
            var cartao = partes.Length > 3 ? partes[3] : "";
            // Example: "EVT;0;3;123456" gives serial 123456 for an unrecognized card. "EVT;12;5"
            // gives serial 12 and no card.
            var serial = tipo == 3 ? cartao : enroll.ToString();
            try
            {
                // Cards are looked up by number with no enroll. Other types are looked up by
                // enroll, with the raw type value cast directly.
                var dispositivo = DispositivoController.GetDispositivoDB(ModuloTipo.INTELBRAS_BIOMETRIA, tipo == 3 ? TipoDispositivo.TAG : (TipoDispositivo)tipo, cartao, tipo == 3 ? (long?)null : enroll, moduloId: biometria.ModuloId);
                MiveMex.DB.Model.ReceptorSaida receptorSaida;
                using (var dbContext = new IntegradorDbContext())
                    receptorSaida = dbContext.ReceptorSaida.Include("receptor").FirstOrDefault(x => x.receptor.modulo_id == biometria.ModuloId && x.receptor.ativo && x.ativo);
                bool liberado = ValidarAcionamentoDispositivo(enroll, serial, dispositivo, receptorSaida);
                EventoController.Add(null, liberado ? 1 : 30, dispositivo?.tipo_id ?? tipo, serial, biometria.ModuloId, receptorSaida?.receptor?.receptor_numero ?? 1,
                    receptorSaida?.receptor?.receptor_tipo ?? "BIO", receptorSaida?.numero ?? 1, DateTime.Now, true, biometria,
                    dispositivoIdLocal: dispositivo?.id_local, dispositivoId: dispositivo?.dispositivo, moradorIdLocal: dispositivo?.morador_id_local, moradorId: dispositivo?.morador_id);
                IntegradorHub.AtualizarEventos();
            }
            catch (Exception ex)
            {
                // The exception is handled here, so a bad event is only logged and never reaches
                // the reading task.
                LogManager.Add(biometria, LogTipo.ERRO, "Erro ao interpretar evento: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        private bool ValidarAcionamentoDispositivo(int enroll, string serial, MiveMex.DB.Model.Dispositivo dispositivo, MiveMex.DB.Model.ReceptorSaida receptorSaida)
        {
            // An unregistered credential is never released, whatever the reader itself did.
            if (dispositivo == null)
            {
                LogManager.Add(biometria, LogTipo.ALERTA, "Dispositivo não cadastrado: " + serial);
                return false;
            }
            // Sem validação online a própria leitora decide: liberou quem ela reconheceu
            if (!biometria.ValidacaoOnline)
                return enroll != 0;
            // Online validation needs both an output to drive and the access rule to allow it.
            if (receptorSaida == null || !AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.INTELBRAS_BIOMETRIA, biometria, null))
                return false;
            // The output is driven from here, so with online validation a true result means the
            // integrator opened the passage, not the reader.
            AcionamentoController.AcionarSaida(receptorSaida.receptor_saida_acionamento_id, biometria, dispositivo.id_local, receptorSaida.baixa_visitante);
            return true;
        }

        private void Fechar()
        {
            // Cancel stops the reading task's token. Close errors are ignored so that Fechar also
            // works on a broken socket.
            tokenSource?.Cancel();
            try { client?.Close(); } catch { }
            client = null;
            reader = null;
            writer = null;
        }

        public void Dispose()
        {
            // Taking the lock waits for any command in progress to finish before closing.
            lock (sendLock) Fechar();
        }
    }
}
