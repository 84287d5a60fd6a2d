/*
 * Sends JSON messages to a named-pipe server and routes its replies into shared static work lists.
 * Start connects and checks a key the server must send first. Only then does it write the message,
 * and for command or device-list requests it reads one reply and appends entries to the Zkteco or
 * Alphadigi lists. CallNamedPipes turns one access event into a queue of messages on a background
 * task and passes them to Start as a single "Lote" message. Failures during the pipe exchange and
 * during message building are logged rather than thrown.
 */
using MiveMex;
using System;
using System.IO.Pipes;
using System.Linq;
using System.Threading;
using Newtonsoft.Json;
using Integrador.Connectivity;
using Integrador.Sincronismo.Models;
using System.Web.Script.Serialization;
using IntegradorVDSControlIdService;
using System.Threading.Tasks;
using MiveMex.DB;
using MiveMex.Enumeration;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using Integrador.Controller;
using MiveMex.Support;
using MiveMex.DB.Repository;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB.Model;
using MiveMex.NamedPipeModels;
using ReceptorSaida = MiveMex.DB.Model.ReceptorSaida;

namespace IntegradorVDSControlIdService.NamedPipes
{
    public class PipeClient
    {        
        /// <summary>
        /// Upper bound for the whole exchange. When it elapses, the registered callback disposes
        /// the pipe, so a blocked read or write fails and ends in the catch below.
        /// </summary>
        private static readonly TimeSpan TIMEOUT_COMUNICACAO = TimeSpan.FromSeconds(30);

        /// <summary>
        /// Connect waits this many milliseconds for the server. If the server is absent or busy for
        /// 5 s, Connect throws TimeoutException, which is logged.
        /// </summary>
        private const int TIMEOUT_CONEXAO_MS = 5000;

        public static void Start(string machine, string message)
        {
            // For NamedPipeClientStream "." denotes the local machine, so a null, empty or blank
            // name connects locally.
            if (string.IsNullOrWhiteSpace(machine))
                machine = ".";

            try
            {
                // The pipe name is fixed, so client and server must agree on it. Impersonation
                // allows the server to act with this client's identity.
                using (var pipeClient = new NamedPipeClientStream(machine, "IntegradorPipeComunicacao", PipeDirection.InOut, PipeOptions.Asynchronous, System.Security.Principal.TokenImpersonationLevel.Impersonation))
                {
                    using (var cts = new CancellationTokenSource(TIMEOUT_COMUNICACAO))
                    {
                        // Disposing the pipe from the timer is the only way this method cancels,
                        // because ReadString and WriteString are called without a token.
                        CancellationTokenRegistration ctr = cts.Token.Register(() =>
                        {
                            pipeClient.Dispose();
                        });

                        try
                        {
                            Console.WriteLine("Connecting to server...\n");
                            pipeClient.Connect(TIMEOUT_CONEXAO_MS);

                            StreamString ss = new StreamString(pipeClient);
                            // The server must speak first with the shared key. Any other first
                            // string means nothing is sent, and the method only prints a message.
                            if (ss.ReadString() == Integrador.GlobalVariables.CHAVE_NAMED_PIPES)
                            {
                                // The raw text is sent before it is parsed locally. Parsing only
                                // decides whether a reply must be read next.
                                ss.WriteString(message);

                                var parser = new JavaScriptSerializer();
                                var msg = parser.Deserialize<Mensagem>(message);

                                if (msg.tipo == "BuscarComandos")
                                {
                                    // The reply is a Mensagem whose tipo field holds a second JSON
                                    // document, the ComandoModulo, which is deserialized again
                                    // just below.
                                    var resp = ss.ReadString();

                                    var msgResp = parser.Deserialize<Mensagem>(resp);

                                    if (msgResp.tipo != null)
                                    {
                                        var comandoModulo = parser.Deserialize<ComandoModulo>(msgResp?.tipo);
                                        // Only these four command codes are dispatched; a reply
                                        // with any other code is read and dropped.
                                        if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T" || comandoModulo.ica_comando == "NR" || comandoModulo.ica_comando == "BOTOEIRA")
                                        {
                                            using (IntegradorDbContext db = new IntegradorDbContext())
                                            {
                                                // The module is found by ica_modulo. An unknown
                                                // module, or a type other than Alphadigi or Zkteco,
                                                // gets no command.
                                                var modulo = db.Modulo.FirstOrDefault(x => x.modulo == comandoModulo.ica_modulo);

                                                if (modulo != null)
                                                {
                                                    if (modulo.modulo_tipo_id == (int)GlobalVariables.TipoModulos.Alphadigi)
                                                    {
                                                        var serviceAlpha = new AlphadigiService();
                                                        // For Alphadigi, the reply's parametro, unboxed as
                                                        // int, is passed along with the command.
                                                        serviceAlpha.IncluirComandoNaLista((int)msgResp.parametro, comandoModulo);
                                                    }
                                                    else if (modulo.modulo_tipo_id == (int)GlobalVariables.TipoModulos.Zkteco)
                                                    {
                                                        // A missing Zkteco record is logged, and nothing is
                                                        // queued for that command.
                                                        var zkTecoRegistro = OperacoesZkteco.GetZkTecoFromModuloId(comandoModulo.ica_modulo);

                                                        if (zkTecoRegistro == null)
                                                        {
                                                            LogManager.Add(null, LogTipo.Error, "modulo nullo, comando: " + comandoModulo?.ica_modulo.ToString());
                                                        }
                                                        else
                                                        {
                                                            if (comandoModulo.ica_comando == "BOTOEIRA")
                                                            {
                                                                // BOTOEIRA maps to ACIONAR_SAIDA and passes null
                                                                // instead of the ComandoModulo. NR maps to
                                                                // NUMERO_REGISTROS and SD/SD-T both map to
                                                                // LER_CARTOES, and these carry the command.
                                                                OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.ACIONAR_SAIDA, zkTecoRegistro, null, 0, 0, ""));
                                                            }
                                                            else if (comandoModulo.ica_comando == "NR")
                                                            {
                                                                OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.NUMERO_REGISTROS, zkTecoRegistro, comandoModulo, 0, 0, ""));
                                                            }
                                                            else if (comandoModulo.ica_comando == "SD" || comandoModulo.ica_comando == "SD-T")
                                                            {
                                                                OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.LER_CARTOES, zkTecoRegistro, comandoModulo, 0, 0, ""));
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                                else if (msg.tipo == "BuscarDispositivosParaEscrever")
                                {
                                    // The reply lists local device ids. Each id not already in
                                    // dispositivosParaEscrever is appended once, so repeats within
                                    // a reply or across calls are skipped. A null or empty list
                                    // adds nothing.
                                    var resp = ss.ReadString();

                                    var msgResp = parser.Deserialize<MensagemDispositivoEscrita>(resp);
                                    if (msgResp != null && msgResp.list_escrita != null && msgResp.list_escrita.Any())
                                    {
                                        foreach (var id_local in msgResp.list_escrita)
                                        {
                                            if (!OperacoesZkteco.dispositivosParaEscrever.Any(x => x.Equals(id_local)))
                                            {
                                                OperacoesZkteco.dispositivosParaEscrever.Add(id_local);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // Other messages, such as the "Lote" batch, expect no reply.
                                    // Waiting for drain keeps the pipe open until the server has
                                    // read everything written.
                                    pipeClient.WaitForPipeDrain();
                                }
                            }
                            else
                            {
                                System.Console.WriteLine("Server could not be verified.");
                            }
                        }
                        finally
                        {
                            // Unregisters the timeout callback before cts and the pipe are
                            // disposed, so the timer cannot dispose the pipe after this point.
                            ctr.Dispose();
                        }
                    }
                }
            }
            catch(Exception ex)
            {
                // Catches connect timeouts, disposal by the timer and parse errors alike; none is
                // rethrown.
                LogManager.Add(null, LogTipo.Error, "Erro na comunicação entre processos: " + ex.Message + "------" + ex.StackTrace);

                // The loop starts at ex itself, so the top exception is logged twice. An exception
                // with one inner exception produces three log entries.
                Exception innerException = ex;

                while (innerException != null)
                {
                    LogManager.Add(null, LogTipo.Error, "Erro na comunicação entre processos innerException: " + innerException.Message + "------" + innerException.StackTrace);

                    innerException = innerException.InnerException;
                }
            }
        }

        /// <summary>
        /// Returns at once. The work runs on a thread-pool task that the caller does not await, so
        /// its outcome shows only in the log or on the pipe.
        /// </summary>
        public static void CallNamedPipes(DateTime dataEvento, string userIdEvento, bool autorizado, Dispositivo dispositivoValidacao, ReceptorSaida receptorSaida) {
            if (dispositivoValidacao == null || receptorSaida == null)
                return;

            // Accepts only events under 15 minutes old. An event at 10:00 is sent at 10:14 but
            // dropped at 10:15 or later.
            if (dataEvento.AddMinutes(15) > DateTime.Now)
            {
                Task.Run(() => {
                    // Messages collect here and are sent together in the finally, so any built
                    // before an exception still go out in one Lote.
                    var ListMessage = new System.Collections.Generic.Queue<Mensagem>();

                    try
                    {
                        using (IntegradorDbContext db = new IntegradorDbContext())
                        {
                            // Reloads the receptor by key in this context. The caller's object
                            // supplies only receptor_saida, and every field read below comes from
                            // this copy, including som_evento after the using.
                            receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaida.receptor_saida);

                            //promocao
                            if (!autorizado && dispositivoValidacao.pre_cadastrado && receptorSaida.pre_cadastra_visitante)
                            {
                                // The promotion case is not authorized, a pre-registered device
                                // and a receptor that pre-registers visitors. It queues only
                                // EventoPreCadastro, and a missing visitante_id_local becomes 0.
                                ListMessage.Enqueue(new Mensagem() { tipo = "EventoPreCadastro", parametro = new EventoPreCadastro() { ReceptorSaidaId = receptorSaida.receptor_saida, VisitanteIdLocal = dispositivoValidacao.visitante_id_local.GetValueOrDefault() } });
                            }
                            else
                            {
                                // Opening by authorization covers a pre-registered visitor at a
                                // pre-registering receptor, or any device with an authorization
                                // id. It does not depend on whether the event was authorized.
                                if ((dispositivoValidacao.visitante_id_local != null && dispositivoValidacao.pre_cadastrado && receptorSaida != null && receptorSaida.pre_cadastra_visitante) || dispositivoValidacao.autorizacao_acesso_id_local != null)
                                {
                                    ListMessage.Enqueue(new Mensagem() { tipo = "AbrirAcessoAutorizacao", parametro = new AberturaAcessoAutorizacao() { AutorizacaoIdLocal = dispositivoValidacao.autorizacao_acesso_id_local, VisitanteIdLocal = dispositivoValidacao.visitante_id_local } });
                                }

                                //terminais do receptor
                                if (autorizado && receptorSaida.receptor_saida_acionamento_id == null)
                                {
                                    // For an authorized passage at a receptor with no output to
                                    // trigger, TratarPassagem runs with excluirDispositivo set.
                                    // EscreverDispositivo is queued only when TratarPassagem
                                    // returns a non-empty string.
                                    if (!string.IsNullOrEmpty(VisitanteController.TratarPassagem(null, receptorSaida.receptor_saida, dispositivoValidacao.id_local, excluirDispositivo: true)))
                                        ListMessage.Enqueue(new Mensagem() { tipo = "EscreverDispositivo", parametro = new EscreverDispositivo() { DispositivoIdLocal = dispositivoValidacao.id_local } });
                                }
                                //saida
                                else if (autorizado && !receptorSaida.avisa_correspondencia)
                                {
                                    // Reached only when the event is authorized and
                                    // receptor_saida_acionamento_id is set, because the branch
                                    // above took the null case. So the .Value below cannot fail.
                                    // Receptors that announce correspondence skip this branch.
                                    var receptorDestino = db.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaida.receptor_saida_acionamento_id);

                                    if (receptorDestino != null)
                                    {
                                        if (dispositivoValidacao != null)
                                        {
                                            // Starts true and is cleared for either of the two
                                            // destination kinds checked next.
                                            bool salvarEvento = true;

                                            if (receptorDestino.receptor.modulo.modulo_tipo_id == (int)GlobalVariables.TipoModulos.Zkteco && receptorDestino.receptor.modulo.modelo == (int)GlobalVariables.ModelosZkteco.InbioSeries)
                                            {
                                                long cardNo;
                                                // For a Zkteco InbioSeries destination whose
                                                // identificador_equipamento parses as a long, the
                                                // device is stored in the shared NotificationManager
                                                // table under that number. This replaces any earlier
                                                // entry with the same key. A non-numeric identifier
                                                // leaves salvarEvento true.
                                                if (long.TryParse(receptorDestino.receptor.modulo.identificador_equipamento, out cardNo))
                                                {
                                                    Support.NotificationManager.Instance.items[cardNo] = new Tuple<long, Dispositivo>(0, dispositivoValidacao);

                                                    salvarEvento = false;
                                                }
                                            }

                                            // A ControlId destination with modo_catraca "c", in
                                            // either case, also clears the flag. A null
                                            // modo_catraca compares as null and keeps it.
                                            if (receptorDestino.receptor.modulo.modulo_tipo_id == (int)GlobalVariables.TipoModulos.ControlId && receptorDestino.receptor.modulo.modo_catraca?.ToLower() == "c")
                                            {
                                                salvarEvento = false;
                                            }

                                            // saida names the destination receptor, not the
                                            // receptor that read the device.
                                            ListMessage.Enqueue(new Mensagem() { tipo = "AcionarSaida", parametro = new AcionarSaida() { saida = receptorSaida.receptor_saida_acionamento_id.Value, dispositivo_id_local = dispositivoValidacao.id_local, salvar_evento = salvarEvento } });
                                        }
                                    }
                                }

                                //aviso pa recepcao
                                if (receptorSaida.direcao != "A" && ((dispositivoValidacao.autorizacao_acesso_id_local != null) || (dispositivoValidacao.visitante_id_local != null && !dispositivoValidacao.pre_cadastrado)))
                                {
                                    // Sends a status refresh when direcao is not "A" and the
                                    // device has an authorization, or a visitor who is not
                                    // pre-registered. The controle-de-acesso query count goes out
                                    // as qtdExpirados and the active-visitor count as
                                    // qtdDentroCond.
                                    var relatorioCA = VisitanteRepository.QueryControleAcesso(db, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI).Count();
                                    var qtdVisitanteAtivos = VisitanteController.GetVisitanteAtivos();
                                    ListMessage.Enqueue(new Mensagem() { tipo = "CarregarStatusVisitantes", parametro = new MiveMex.NamedPipeModels.RelatoriControleDeAcesso() { qtdDentroCond = qtdVisitanteAtivos, qtdExpirados = relatorioCA } });
                                }

                                //correspondencia
                                if (receptorSaida.avisa_correspondencia && dispositivoValidacao.morador_id_local != null && long.TryParse(userIdEvento, out long UserIdLong))
                                {
                                    // Queued only for a resident's device at a correspondence
                                    // receptor whose userIdEvento parses as a long. "123" gives
                                    // UserID 123, while "A12" or null skips it.
                                    ListMessage.Enqueue(new Mensagem() { tipo = "TratarCorrespondecia", parametro = new TratarCorrespondecia() { SaidaId = receptorSaida.receptor_saida, UserID = UserIdLong } });
                                }
                            }
                        }

                        //som evento
                        if (receptorSaida.som_evento) {
                            // Requested whenever som_evento is set, including in the promotion
                            // case.
                            ListMessage.Enqueue(new Mensagem() { tipo = "TocarSomEvento", parametro = null });
                        }
                    }
                    catch (Exception ex)
                    {
                        // The error is only logged; the finally still sends whatever was queued.
                        LogManager.Add(null, LogTipo.Error, "Erro ao montar fila de mensagens do NamedPipe: " + ex.Message + "------" + ex.StackTrace);
                    }
                    finally
                    {
                        // An empty queue sends nothing, so no pipe connection is opened.
                        if (ListMessage.Count > 0)
                        {
                            // The queue is serialized with Newtonsoft as the parametro of a Lote
                            // message to the local pipe. Start parses only the tipo, finds Lote,
                            // and waits for drain without reading a reply.
                            PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem() { tipo = "Lote", parametro = ListMessage }));
                        }
                    }
                });
            }
        }
    }
}
