/*
 * Records access-control events reported by many device and controller types into the local
 * database and passes them on to the features that depend on them. Add is the main path: it
 * resolves the module, receptor, output and device behind an event, picks an event type (mapping
 * vendor codes through GetEventoTipoGeral), rejects repeats through ValidarEvento and filtered
 * types through FiltrarEvento, then saves the event. After saving it updates area presence, the
 * totem queue and the alert sound, may post the event to the web service, and builds a display row
 * in the background before notifying the UI. Static state shared by all callers holds a short
 * history of recent events for repeat detection, guarded by one lock, and the last user whose
 * correspondence alert fired an Arduino output. Separate entry points handle correspondence alerts
 * and access events registered by a logged-in person.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Controller.Arduino;
using Integrador.Controller.Commbox;
using Integrador.Controller.Sonoff;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using Integrador.Utility.Extension;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Media;
using System.Net.Mime;
using System.Reflection;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using AutorizacaoAcesso = MiveMex.DB.Model.AutorizacaoAcesso;
using DBModelWebServiceParser = Integrador.Utility.DBModelWebServiceParser;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using Modulo = MiveMex.DB.Model.Modulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Ocorrencia = MiveMex.DB.Model.Ocorrencia;
using ReceptorSaida = MiveMex.DB.Model.ReceptorSaida;
using Request = Integrador.Sincronismo.Models.Request;
using Visitante = MiveMex.DB.Model.Visitante;

namespace Integrador.Controller
{
    using EventoExibicao = MiveMex.DB.Model.EventoExibicao;
    public static class EventoController
    {
        /// <summary>
        /// Width in seconds of the repeat window that ValidarEvento applies on each side of an
        /// event's time. GetEventoTipoGeral also returns this same constant, 30, as the general
        /// code for several vendor events, so changing it changes both uses.
        /// </summary>
        public const int INTERVALO = 30;
        /// <summary>
        /// Guards listHistoricoEvento; every read and write of that list in ValidarEvento happens
        /// while this lock is held.
        /// </summary>
        private static readonly object _lockEvents = new object();

        /// <summary>
        /// Identity of one accepted event as ValidarEvento compares it: device type, serial,
        /// module, output and event type, plus the timestamp the device reported rather than the
        /// time the event arrived.
        /// </summary>
        public class HistoricoEvento
        {
            public DateTime Horario { get; set; }
            public int? TipoDispositivo { get; set; }
            public string Serial { get; set; }
            public int Modulo { get; set; }
            public int? Saida { get; set; }
            public int TipoEvento { get; set; }

            public HistoricoEvento(DateTime horario, int? tipoDispositivo, string serial, int modulo, int? saida, int tipoEvento)
            {
                Horario = horario;
                TipoDispositivo = tipoDispositivo;
                Serial = serial;
                Modulo = modulo;
                Saida = saida;
                TipoEvento = tipoEvento;
            }
        }

        /// <summary>
        /// Recent accepted events across all modules. Entries are pruned per output in
        /// ValidarEvento, so the list only shrinks for an output when a new event on that same
        /// output is accepted.
        /// </summary>
        static List<HistoricoEvento> listHistoricoEvento = new List<HistoricoEvento>();

        /// <summary>
        /// Holds the user whose correspondence alert last fired an Arduino output and the time
        /// until which a repeat by that same user is suppressed.
        /// </summary>
        public class UltimoEvento
        {
            public DateTime HorarioValidacao { get; set; }
            public long UserId { get; set; }

            public UltimoEvento()
            {

            }
        }

        /// <summary>
        /// Single shared instance read and written by TratarCorrespondecia and AcionarArduino. It
        /// starts with UserId 0 and the minimum DateTime, so the first alert always fires whatever
        /// the user id.
        /// </summary>
        static UltimoEvento ultimoEvento = new UltimoEvento();

        /// <summary>
        /// Optional ids, when supplied, skip the matching lookup: receptorId and receptorSaidaId
        /// skip the receptor and output queries, and supplying both dispositivoIdLocal and
        /// dispositivoId skips the device search. A passed modulo supplies the module type instead
        /// of the stored row. enviarEventoWeb only permits the web post; further conditions below
        /// decide it. The whole body runs inside one try, so any exception is logged and the
        /// remaining steps are skipped.
        /// </summary>
        public static void Add(int? tipoEventoGeral, int? tipoEvento, int tipoDispositivo, string serial, int moduloId, int numReceptor, string tipoReceptor, int numSaida, DateTime data, bool enviarEventoWeb, IModulo modulo = null, int? receptorId = null, int? receptorSaidaId = null, int? dispositivoIdLocal = null, int? dispositivoId = null, int? moradorIdLocal = null, int? moradorId = null, string descricao = null, long? idEventoEquipamento = null, int? moradorAcionadorId = null, int? moradorAcionadorIdLocal = null, int? visitanteId = null, int? visitanteIdLocal = null, int? AutorizacaoId = null, int? AutorizacaoIdLocal = null)
        {
            try
            {
                using (var db = new IntegradorDbContext())
                {
                    // The stored module row is needed later: ValidarEvento reads its type and its
                    // last-event time is updated, so an unknown moduloId ends in the catch block
                    // before any event is saved.
                    var moduloDB = db.Modulo.FirstOrDefault(x => x.modulo == moduloId);

                    Dispositivo disp = null;
                    ReceptorSaida receptorSaida = null;

                    // The passed IModulo's type takes precedence over the stored module type; this
                    // value drives device matching, the vendor code mapping and the
                    // pre-registration check.
                    int moduloTipo = 0;
                    if (modulo != null)
                        moduloTipo = (int)modulo.Tipo;
                    else
                        moduloTipo = moduloDB.modulo_tipo_id.GetValueOrDefault();

                    if (!receptorId.HasValue)
                    {
                        // The receptor is chosen by module and receptor number among active
                        // receptors; the receptor type string only has to match when the module is
                        // a GUARITA module. With no match receptorId stays null.
                        receptorId = db.Receptor.Where(x => x.ativo == true && x.modulo_id == moduloId && x.receptor_numero == numReceptor && (moduloDB.modulo_tipo_id != (int)ModuloTipo.GUARITA || x.receptor_tipo == tipoReceptor)).Select(x => x.receptor).FirstOrDefault();
                    }

                    if (!receptorSaidaId.HasValue)
                    {
                        // The output is looked up by its number on that receptor, active ones
                        // only; a supplied output id is loaded directly, active or not.
                        // receptorSaida may remain null, and every later use of it checks for
                        // null.
                        receptorSaida = db.ReceptorSaida.Where(x => x.ativo && x.receptor_id == receptorId && x.numero == numSaida).FirstOrDefault();

                        receptorSaidaId = receptorSaida?.receptor_saida;
                    }
                    else
                    {
                        receptorSaida = db.ReceptorSaida.Where(x => x.receptor_saida == receptorSaidaId).FirstOrDefault();
                    }

                    // These fields are copied straight from the device report; chave receives the
                    // free-text descricao.
                    var evento = new MiveMex.DB.Model.Evento();
                    evento.id_equipamento = idEventoEquipamento;
                    evento.dispositivo_tipo = tipoDispositivo;
                    evento.serial = serial;
                    evento.modulo = moduloId;
                    evento.receptor = numReceptor;
                    evento.receptor_tipo = tipoReceptor;
                    evento.saida = numSaida;
                    evento.chave = descricao;
                    // For condominium id 404 only, a device time more than five hours away from
                    // the known server time is replaced by the server time. Example: server time
                    // 12:00 and device time 06:00; 06:00 is earlier than 07:00, so 12:00 is
                    // stored. A device time of 15:00 lies inside 07:00 to 17:00 and is kept.
                    // Without a server time the device value is always used.
                    if (GlobalVariables.ID_CONDOMINIO == 404)
                    {
                        evento.data = GlobalVariables.DATA_SERVIDOR.HasValue && (GlobalVariables.DATA_SERVIDOR.Value.AddHours(5) < data || GlobalVariables.DATA_SERVIDOR.Value.AddHours(-5) > data) ? GlobalVariables.DATA_SERVIDOR.Value : data;
                    }
                    else
                    {
                        evento.data = data;
                    }

                    // The device search runs unless both device ids were supplied; when it finds a
                    // device, its values overwrite the device and resident id arguments.
                    if (dispositivoIdLocal == null || dispositivoId == null)
                    {
                        // Starts from all devices; the type filter and then the serial or user-id
                        // filter below narrow the query before it runs.
                        var disps = db.Dispositivo.AsQueryable();

                        // For these four controller types, an RFID or proximity event matches
                        // devices of either card type; every other combination needs the exact
                        // device type.
                        if (moduloTipo == (int)ModuloTipo.INTELBRAS_CONTROLADORA || moduloTipo == (int)ModuloTipo.CONTROLADORA_CONTROLID || moduloTipo == (int)ModuloTipo.INTELBRAS_MIP1000 || moduloTipo == (int)ModuloTipo.INTELBRAS_CT3000)
                        {
                            if (tipoDispositivo == Constants.DISPOSITIVO_TIPO_RFID || tipoDispositivo == Constants.DISPOSITIVO_TIPO_PROX)
                            {
                                disps = disps.Where(x => x.tipo_id == Constants.DISPOSITIVO_TIPO_RFID || x.tipo_id == Constants.DISPOSITIVO_TIPO_PROX);
                            }
                            else
                            {
                                disps = disps.Where(x => x.tipo_id == tipoDispositivo);
                            }
                        }
                        else
                        {
                            disps = disps.Where(x => x.tipo_id == tipoDispositivo);
                        }

                        // Facial events (outside Control iD controllers and turnstiles), and
                        // biometric or RFID events from Hikvision facial modules, match serial
                        // against MoradorModulo.userid rather than a device serial. The matched
                        // row's resident, visitor or authorization local id then selects the
                        // devices. An unknown user id forces an empty result.
                        if ((tipoDispositivo == Constants.DISPOSITIVO_TIPO_FACIAL && moduloTipo != (int)ModuloTipo.CONTROLADORA_CONTROLID && moduloTipo != (int)ModuloTipo.CATRACA) || ((tipoDispositivo == Constants.DISPOSITIVO_TIPO_BIOMETRIA || tipoDispositivo == Constants.DISPOSITIVO_TIPO_RFID) && moduloTipo == (int)ModuloTipo.HIKVISION_FACIAL))
                        {
                            var morMod = db.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).FirstOrDefault(x => x.userid.ToString() == serial.ToLower());
                            if (morMod == null)
                            {
                                disps = disps.Where(x => false);
                            }
                            else
                                disps = disps.Where(x => (morMod.morador_id_local.HasValue && morMod.morador_id_local == x.morador_id_local) || (morMod.visitante_id_local.HasValue && morMod.visitante_id_local == x.visitante_id_local) || (morMod.autorizacao_acesso_id_local.HasValue && morMod.autorizacao_acesso_id_local == x.autorizacao_acesso_id_local));
                        }
                        else if(moduloTipo == (int)ModuloTipo.CATRACA && tipoDispositivo == Constants.DISPOSITIVO_TIPO_FACIAL)
                        {
                            // Turnstile facial serials are compared after stripping leading zeros,
                            // ignoring case. Example: reported "000123" matches a stored "123",
                            // but a stored "0123" does not match.
                            var seriaAux = serial.TrimStart('0');
                             disps = disps.Where(x => x.serial.ToLower().Equals(seriaAux.ToLower())) ;
                        }
                        else
                        {
                            // A stored serial of the form "<reported>-<suffix>" matches the bare
                            // reported serial; any other stored serial must equal it ignoring
                            // case. Example: reported "1234" matches stored "1234-2" and "1234",
                            // but not "12345".
                            disps = disps.Where(x => (x.serial.Contains("-") && x.serial.StartsWith(serial + "-") ? serial : x.serial).ToLower() == serial.ToLower());
                        }

                        // Active devices sort first, so an inactive device is returned only when
                        // no active one matches.
                        disp = disps.OrderBy(x => x.ativo ? 0 : 1).FirstOrDefault();

                        Dispositivo dispControlId = null;
                        // For biometric and card events a second candidate is found by treating
                        // serial as a module user id and joining through morador_id_local to that
                        // resident's active devices of a matching type.
                        if (tipoDispositivo == Constants.DISPOSITIVO_TIPO_BIOMETRIA || tipoDispositivo == Constants.DISPOSITIVO_TIPO_RFID || tipoDispositivo == Constants.DISPOSITIVO_TIPO_PROX)
                        {
                            dispControlId = (from disp1 in db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI)
                                 join moradorModulo in db.MoradorModulo
                                 on disp1.morador_id_local equals moradorModulo.morador_id_local
                         where (tipoDispositivo == Constants.DISPOSITIVO_TIPO_RFID || tipoDispositivo == Constants.DISPOSITIVO_TIPO_PROX ? disp1.tipo_id == Constants.DISPOSITIVO_TIPO_RFID || disp1.tipo_id == Constants.DISPOSITIVO_TIPO_PROX : disp1.tipo_id == tipoDispositivo)
                                 && (moradorModulo.userid.ToString() == serial && disp1.ativo == true)
                                 select disp1).FirstOrDefault();
                        }

                        // Virdi biometric, Virdi controller and Intelbras biometric modules prefer
                        // the user-id match and fall back to the serial match; all other module
                        // types prefer the serial match.
                        disp = moduloTipo != (int)ModuloTipo.VIRDI_BIOMETRIA && moduloTipo != (int)ModuloTipo.VIRDI_CONTROLADORA && moduloTipo != (int)ModuloTipo.INTELBRAS_BIOMETRIA ? (disp ?? dispControlId) : (dispControlId ?? disp);

                        // The id arguments are replaced only when a device was found; otherwise
                        // the caller's values stay.
                        if (disp != null)
                        {
                            dispositivoIdLocal = disp.id_local;
                            dispositivoId = disp.dispositivo;
                            moradorIdLocal = disp.morador_id_local;
                            moradorId = disp.morador_id;
                        }
                    }

                    // When both ids were supplied the search above was skipped, so the device is
                    // loaded by its local id to feed the visitor, group and pre-registration
                    // checks below.
                    if (disp == null)
                    {
                        disp = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    }


                    // A visitor's device links the event to that visitor's latest occurrence; that
                    // link later decides whether a visitor event may be posted to the web.
                    if (disp != null && disp.visitante_id_local != null)
                    {
                        var ocorrencia = OcorrenciaController.GetUltimaOcorrenciaVisitante((int)disp.visitante_id_local);
                        if (ocorrencia != null)
                        {
                            evento.ocorrencia_id_local = ocorrencia.id_local;
                            evento.ocorrencia_id = ocorrencia.ocorrencia;
                        }
                    }

                    // Type priority: device type 0 gives DispositivoNaoReconhecido; a device in
                    // group 1599 gives AcessoNegadoPorGrupo; a pre-registered device on an output
                    // that pre-registers visitors, on Hikvision facial or Control iD controller
                    // modules, gives VisitanteAguardandoAtualizacao; otherwise the caller's
                    // general type is used, or the vendor code mapped through GetEventoTipoGeral.
                    // Example: a Linear module reporting code 27 with no general type becomes 30.
                    if (tipoDispositivo == 0)
                    {
                        evento.tipo = (int)EventoTipo.DispositivoNaoReconhecido;
                    }
                    else if(disp != null && disp.grupo_id == 1599)
                    {
                        evento.tipo = (int)EventoTipo.AcessoNegadoPorGrupo;
                    }
                    else if (receptorSaida != null && receptorSaida.pre_cadastra_visitante == true && disp != null && disp.pre_cadastrado == true && (moduloTipo == (int)ModuloTipo.HIKVISION_FACIAL || moduloTipo == (int)ModuloTipo.CONTROLADORA_CONTROLID))
                    {
                        evento.tipo = (int)EventoTipo.VisitanteAguardandoAtualizacao;
                    }
                    else
                    {
                        // A null tipoEvento is mapped as code 0, which several vendor tables treat
                        // as a real code: authorized for Topdata, denied for Comunc.
                        evento.tipo = tipoEventoGeral ?? GetEventoTipoGeral((ModuloTipo)moduloTipo, tipoEvento.GetValueOrDefault());
                    }

                    // Repeats are rejected before anything is saved; accepting the event also
                    // records it in the repeat history.
                    if (!ValidarEvento(data, tipoDispositivo, serial, moduloDB, receptorSaidaId, evento.tipo.Value))
                        return;

                    // The output's filter list drops chosen event types before they are stored.
                    // The event has already entered the repeat history by this point, so a copy
                    // arriving within the window is still treated as a repeat.
                    if (FiltrarEvento(evento.tipo.Value, receptorSaida?.filtro_evento))
                    {
                        LogManager.Add(null, LogTipo.Geral, $"Evento do tipo {evento.tipo} para dispositivo do tipo {tipoDispositivo}, serial {serial} descartado, tipo de evento filtrado");
                        return;
                    }

                    // The ids resolved above are written only now, after both rejection checks
                    // have passed.
                    evento.receptor_id = receptorId;
                    evento.receptor_saida_id = receptorSaidaId;
                    evento.dispositivo_id_local = dispositivoIdLocal;
                    evento.dispositivo_id = dispositivoId;
                    evento.morador_id_local = moradorIdLocal;
                    evento.morador_id = moradorId;

                    // VisitanteAguardandoAtualizacao events are stored already flagged as
                    // synchronized; all other types start unsynchronized, and EnviarEventoWeb sets
                    // the flag once the web service accepts the event.
                    if (evento.tipo == (int)EventoTipo.VisitanteAguardandoAtualizacao)
                        evento.sincronizado = true;
                    else
                        evento.sincronizado = false;

                    // Marks rows produced by this path; RegistrarEventoAcesso does not set this
                    // field.
                    evento.tempo_real = true;
                    evento.morador_acionador_id = moradorAcionadorId;
                    evento.morador_acionador_id_local = moradorAcionadorIdLocal;
                    evento.visitante_id = visitanteId;
                    evento.visitante_id_local = visitanteIdLocal;
                    evento.autorizacao_acesso_id = AutorizacaoId;
                    evento.autorizacao_acesso_id_local = AutorizacaoIdLocal;
                    // emprestimo is copied from the output, or null when no output was resolved.
                    evento.emprestimo = receptorSaida?.emprestimo;

                    // The first save stores the event and gives it the id_local later read by the
                    // web post and the background display task. The second save stamps the
                    // module's last-event time and flags the module as unsynchronized.
                    db.Evento.Add(evento);
                    db.SaveChanges();

                    moduloDB.data_ultimo_evento = DateTime.Now;
                    moduloDB.sincronizado = false;

                    db.SaveChanges();

                    // Only permitted-access events, including reception ones, update area presence
                    // and the totem queue.
                    if (evento.tipo == (int)EventoTipo.AcessoPermitido || evento.tipo == (int)EventoTipo.AcessoPermitidoRecepcao)
                    {
                        RegistrarPassagem(evento.morador_id_local, evento.morador_id, receptorSaida, evento.data);
                        AtualizarTotemTV(evento.visitante_id_local, evento.ocorrencia_id_local, receptorSaida);
                    }

                    // Sound is attempted for every stored event; TocarSomEvento itself checks the
                    // output and the global switches.
                    TocarSomEvento(receptorSaida);

                    // The web post needs a device with a server id, not pre-registered, and, for a
                    // visitor's device, a linked occurrence; otherwise the event stays
                    // unsynchronized locally.
                    if (enviarEventoWeb && disp != null)
                    {
                        if (disp.dispositivo != null && !disp.pre_cadastrado && (disp.visitante_id_local == null || evento.ocorrencia_id != null))
                        {
                            EnviarEventoWeb(evento, modulo);
                        }
                    }

                    // The id is copied to a local so the background task reads the stored key
                    // after this context has been disposed.
                    var eventoIdLocalExibicao = evento.id_local;
                    // The display row and the UI notification run in the background; Add returns
                    // without waiting, and both called methods catch and log their own errors.
                    Task.Run(() =>
                    {
                        Stopwatch sw = Stopwatch.StartNew();
                        AtualizarEventoExibicao(eventoIdLocalExibicao);

                        LogManager.Add(null, LogTipo.Geral, $"Tempo atualizar evento exibição (evento {eventoIdLocalExibicao}): {sw.ElapsedMilliseconds}ms");
                        NotificarAtualizacaoEventos();
                    });
                }

            }
            catch (Exception e)
            {
                // The error is logged against the passed module object, which may be null.
                LogManager.Add(modulo, LogTipo.Erro, $"Erro ao salvar evento {LogManager.GetExceptionDetails(e)}", DateTime.Now);
            }
        }

        /// <summary>
        /// Posts one event to the web service on a background task and, on success, marks the local
        /// row synchronized and stores the server's event id. The call returns at once; failures
        /// are only logged and leave the row unsynchronized.
        /// </summary>
        public static void EnviarEventoWeb(MiveMex.DB.Model.Evento evento, IModulo modulo = null)
        {
            Task.Factory.StartNew(() =>
            {
                using (var db = new IntegradorDbContext())
                {
                    try
                    {
                        // The configuration file is read on every call to get the token placed in
                        // the request body; the post call also receives the token returned by
                        // SincronizacaoDados.getToken.
                        var config = MiveMex.Util.ReadFromJsonFile<Configuracoes.Config>(GlobalVariables.CONFIG_PATH);

                        var tokenAt = config.Token;

                        using (var db1 = new IntegradorDbContext())
                        {
                            int cond = 0;
                            if (modulo == null)
                            {
                                var ipModulo = db.Modulo.Where(x => x.modulo == evento.modulo).Select(x => x.ip).FirstOrDefault();
                            }
                            else
                            {
                                var ipModulo = modulo.Ip;
                            }
                            // The condominium sent is the first row of the local Condominio table.
                            cond = db.Condominio.Select(x => x.condominio).FirstOrDefault();

                            var reqAt = new Request()
                            {
                                token = tokenAt,
                                modulo = new IcaModulo()
                                {
                                    cond = cond,
                                    modulo = evento.modulo.GetValueOrDefault()
                                }
                            };

                            // The event is converted to the web-service model by
                            // DBModelWebServiceParser before posting; retornoAt.result tells
                            // whether the server accepted it.
                            var retornoAt = Utility.SincronizacaoDados.postEvento(Utility.SincronizacaoDados.getToken(), reqAt, DBModelWebServiceParser.ParseEvento(evento));

                            if (retornoAt.result)
                            {
                                // The row is reloaded through this task's own context so the
                                // update is tracked and saved here; the instance passed in came
                                // from the caller's context.
                                evento = db.Evento.FirstOrDefault(x => x.id_local == evento.id_local);
                                evento.sincronizado = true;
                                evento.evento = retornoAt.EventoID;
                                db.SaveChanges();
                            }
                        }

                    }
                    catch (Exception e)
                    {
                        LogManager.Add(modulo, LogTipo.Erro, e.Message + " ----- " + e.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Plays the alert sound for an event only when an output is given, that output has
        /// som_evento set, the global sound switch is on, equipment connection is enabled and the
        /// process is not running as a service.
        /// </summary>
        public static void TocarSomEvento(ReceptorSaida receptorSaida)
        {
            try
            {
                if (receptorSaida == null || !receptorSaida.som_evento || !GlobalVariables.Som_Evento)
                    return;

                if (GlobalVariables.Conectar_equipamentos)
                {
                    if (!GlobalVariables.IS_SERVICE)
                    {
                        // The wave file is resolved under Resources next to the entry assembly;
                        // SoundPlayer.Play returns without waiting for playback. Any exception is
                        // logged by the catch below.
                        SoundPlayer player = new SoundPlayer(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Resources\\alerta_evento.wav");
                        player.Play();
                    }
                }
            }
            catch (Exception e)
            {
                LogManager.Add(null, LogTipo.Erro, e.Message + " ----- " + e.StackTrace);
            }
        }

        /// <summary>
        /// Maps a vendor event code to the general event code for a module type. Only listed codes
        /// are translated; any other code, and every code from a module type without a table
        /// (Urmet, Waggon, VDS, MHS, Ragazzo, ControlID, ControllEquipments, SIP, Idteck and
        /// unlisted types), is returned unchanged. Some results are the literal 1 or INTERVALO (30)
        /// rather than enum members.
        /// </summary>
        public static int GetEventoTipoGeral(ModuloTipo moduloTipo, int eventoTipo)
        {
            switch (moduloTipo)
            {
                // Topdata: 0 is authorized and 5 and 6 are consultations; 1 maps to 1 and 30 maps
                // to INTERVALO, which is also 30, so those two behave like the default.
                case ModuloTipo.Topdata:
                    switch (eventoTipo)
                    {
                        case 0:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 1:
                            return 1;
                        case 5:
                        case 6:
                            return (int)EventoTipoGeral.Consulta;
                        case 30:
                            return INTERVALO;
                        default:
                            return eventoTipo;
                    }
                // Comunc uses 1 for authorized and 0 for denied, the reverse of the Topdata and
                // Eletromatica tables.
                case ModuloTipo.Comunc:
                    switch (eventoTipo)
                    {
                        case 1:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 0:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        default:
                            return eventoTipo;
                    }
                // Eletromatica: 0 is authorized, 6 is a consultation and 15 becomes 30.
                case ModuloTipo.Eletromatica:
                    switch (eventoTipo)
                    {
                        case 0:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 1:
                            return 1;
                        case 6:
                            return (int)EventoTipoGeral.Consulta;
                        case 15:
                            return INTERVALO;
                        default:
                            return eventoTipo;
                    }
                case ModuloTipo.Urmet:
                    return eventoTipo;
                // Diebold: 7 is authorized, 6 is denied and 3 becomes 30.
                case ModuloTipo.Diebold:
                    switch (eventoTipo)
                    {
                        case 7:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 3:
                            return INTERVALO;
                        case 6:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        default:
                            return eventoTipo;
                    }
                case ModuloTipo.Waggon:
                    return eventoTipo;
                case ModuloTipo.VDS:
                    
                     return eventoTipo;
                case ModuloTipo.MHS:
                   return eventoTipo;
                case ModuloTipo.Ragazzo:
                    return eventoTipo;
                case ModuloTipo.ControlID:
                    return eventoTipo;
                // Linear: fourteen codes map to authorized, 27 and 34 become 30, and 23 and 29 are
                // denied.
                case ModuloTipo.Linear:
                    switch (eventoTipo)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 14:
                        case 15:
                        case 17:
                        case 18:
                        case 19:
                        case 26:
                        case 32:
                        case 203:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 27:
                        case 34:
                            return INTERVALO;
                        case 23:
                        case 29:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        default:
                            return eventoTipo;
                    }
                // Arni: besides the authorized, denied and 30 groups, code 104 maps to
                // EventoArniFinanceiro.Inadiplencia, a value from a different enum than the other
                // results.
                case ModuloTipo.Arni:
                    switch (eventoTipo)
                    {
                        case 1:
                        case 2:
                        case 16:
                        case 34:
                        case 38:
                        case 40:
                        case 43:
                        case 46:
                        case 69:
                        case 72:
                        case 75:
                        case 77:
                        case 101:
                        case 153:
                        case 181:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 3:
                        case 8:
                        case 39:
                        case 41:
                        case 44:
                        case 47:
                        case 70:
                        case 73:
                        case 76:
                        case 78:
                        case 80:
                        case 102:
                        case 117:
                        case 118:
                        case 139:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        case 9:
                        case 49:
                        case 162:
                            return INTERVALO;
                        case 104:
                            return (int)EventoArniFinanceiro.Inadiplencia;
                        default:
                            return eventoTipo;
                    }
                case ModuloTipo.ControllEquipments:
                    return eventoTipo;
                case ModuloTipo.SIP:
                    return eventoTipo;
                case ModuloTipo.Idteck:
                    return eventoTipo;
                // Control iD facial: exit-button codes are 8, 10 and the odd numbers 25 to 35;
                // entry-button codes are 9, 11 and the even numbers 26 to 36.
                case ModuloTipo.ControlidFacial:
                    switch (eventoTipo)
                    {
                        case 0:
                        case 7:
                        case 12:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 3:
                        case 5:
                            return INTERVALO;
                        case 1:
                        case 2:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        case 8:
                        case 10:
                        case 25:
                        case 27:
                        case 29:
                        case 31:
                        case 33:
                        case 35:
                            return (int)EventoTipoGeral.BotaoLivreSaida;
                        case 9:
                        case 11:
                        case 26:
                        case 28:
                        case 30:
                        case 32:
                        case 34:
                        case 36:
                            return (int)EventoTipoGeral.BotaoLivreEntrada;
                        default:
                            return eventoTipo;
                    }
                // Garen: 28 is a consultation, 25 is denied and 9 becomes 30.
                case ModuloTipo.Garen:
                    switch (eventoTipo)
                    {
                        case 4:
                        case 5:
                        case 7:
                        case 8:
                        case 21:
                        case 27:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 25:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        case 9:
                            return INTERVALO;
                        case 28:
                            return (int)EventoTipoGeral.Consulta;
                        default:
                            return eventoTipo;
                    }
                // Anviz: 202 is a consultation and 34 becomes 30; the two longer groups split
                // authorized from denied.
                case ModuloTipo.Anviz:
                    switch (eventoTipo)
                    {
                        case 0:
                        case 1:
                        case 2:
                        case 3:
                        case 4:
                        case 5:
                        case 6:
                        case 12:
                        case 14:
                        case 16:
                        case 17:
                        case 18:
                        case 19:
                        case 32:
                        case 103:
                        case 207:
                        case 208:
                        case 215:
                        case 216:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        case 23:
                        case 27:
                        case 29:
                        case 33:
                        case 35:
                        case 39:
                        case 53:
                        case 59:
                        case 62:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        case 34:
                            return INTERVALO;
                        case 202:
                            return (int)EventoTipoGeral.Consulta;
                        default:
                            return eventoTipo;
                    }
                // Proprietary and development modules follow the Comunc convention: 1 authorized,
                // 0 denied.
                case ModuloTipo.Proprietaria:
                case ModuloTipo.Desenvolvimento:
                    switch (eventoTipo)
                    {
                        case 0:
                            return (int)EventoTipoGeral.NegadoOuNaoReconhecido;
                        case 1:
                            return (int)EventoTipoGeral.AutorizadoOuAcionado;
                        default:
                            return eventoTipo;
                    }
                default:
                    return eventoTipo;
            }
        }

        /// <summary>
        /// Fires the correspondence alert when a resident's user id is validated on an output set
        /// to announce correspondence; it runs as an unawaited background task. The chain is module
        /// user id, resident, unit with correspondence active, event output with a linked
        /// activation output, and the module owning that output. A missing resident or inactive
        /// unit ends quietly; a missing output or module throws and the error is logged.
        /// </summary>
        public static void TratarCorrespondecia(long userId, int saidaId)
        {
            Task.Factory.StartNew(async () =>
            {
                using (var db = new IntegradorDbContext())
                {
                    try
                    {
                        // userId is compared as text with the module user id column, limited to
                        // the current condominium and its parent.
                        var moradorModulo = db.MoradorModulo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.userid == userId.ToString()).FirstOrDefault();

                        if (moradorModulo != null)
                        {
                            var aceitaCorrespondencia = db.Unidade.Where(x => x.unidade == moradorModulo.morador.unidade_id && x.correspondencia_ativa == true).Any();

                            if (aceitaCorrespondencia)
                            {
                                var saidaEvento = db.ReceptorSaida.Where(x => x.receptor_saida == saidaId).FirstOrDefault();

                                // The event's output must point to an activation output and have
                                // avisa_correspondencia set.
                                if (saidaEvento.receptor_saida_acionamento_id != null && saidaEvento.avisa_correspondencia)
                                {
                                    // The activation output must be active; the type of its
                                    // receptor's module decides which controller list handles it.
                                    var moduloLampada = db.ReceptorSaida.Where(x => x.ativo == true && x.receptor_saida == saidaEvento.receptor_saida_acionamento_id).Select(x => x.receptor.modulo).FirstOrDefault();
                                    // Module type 190 is driven through the Sonoff controller
                                    // list: switched on, held for five seconds, then switched off.
                                    // Thread.Sleep blocks this background thread for those five
                                    // seconds.
                                    if (moduloLampada.modulo_tipo_id.GetValueOrDefault() == 190)
                                    {
                                        var sonoff = GlobalVariables.listsonoffController.Where(x => x.sonoff.ModuloId == moduloLampada.modulo).FirstOrDefault();
                                        if (sonoff != null)
                                        {
                                            sonoff.SonoffAcionar(true);
                                            Thread.Sleep(5000);
                                            sonoff.SonoffAcionar(false);
                                        }
                                        else
                                            LogManager.Add(null, LogTipo.Alerta, "Não há Sonoff ativo");
                                    }
                                    else if (moduloLampada.modulo_tipo_id.GetValueOrDefault() == 202)
                                    {

                                        // Module type 202 is driven through the Arduino list with
                                        // the per-user throttle held in ultimoEvento. Example:
                                        // user 42 fires at 10:00:00, blocking repeats until
                                        // 10:01:00; user 42 again at 10:00:40 is skipped; user 7
                                        // at 10:00:50 fires and takes over the slot until
                                        // 10:01:50; user 42 at 10:00:55 then fires because it
                                        // differs from user 7.
                                        var arduino = GlobalVariables.listarduinoController.Where(x => x.arduino.ModuloId == moduloLampada.modulo).FirstOrDefault();
                                        ReceptorSaida saidaAcionamento = db.ReceptorSaida.Where(x => x.receptor_saida == saidaEvento.receptor_saida_acionamento_id).FirstOrDefault();
                                        if (arduino != null)
                                        {
                                            if(userId != ultimoEvento.UserId)
                                            {
                                                AcionarArduino(arduino, saidaAcionamento, userId);
                                                
                                            }
                                            else if (ultimoEvento.HorarioValidacao < DateTime.Now)
                                            {
                                                AcionarArduino(arduino, saidaAcionamento, userId);
                                            }
                                        }
                                        else
                                            LogManager.Add(null, LogTipo.Alerta, "Não há arduino ativo");
                                    }
                                    else if (moduloLampada.modulo_tipo_id.GetValueOrDefault() == 206)
                                    {
                                        // Module type 206 is driven through the MIO400 list,
                                        // passing 5 and the activation output's number to
                                        // Mio400Acionar; a missing controller is only logged as an
                                        // alert.
                                        var saida = db.ReceptorSaida.Where(x => x.receptor_saida == saidaEvento.receptor_saida_acionamento_id).FirstOrDefault();

                                        var commbox = GlobalVariables.listMio400Controller.Where(x => x.mio400.ModuloId == moduloLampada.modulo).FirstOrDefault();
                                        if (commbox != null)
                                            commbox.Mio400Acionar(5, saida.numero);
                                        else
                                            LogManager.Add(null, LogTipo.Alerta, "Não há MIO400 ativo");

                                    }

                                }

                            }

                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(ModuloTipo.NaoDefinido, Utility.Util.GetIPMachine(), LogTipo.Erro, $"Erro ao tratar correspondência: {ex.Message} ----- {ex.StackTrace}");

                    }
                }
            }).DoNotAwait();
        }

        /// <summary>
        /// Fires the Arduino output by number and only then records the user and a one-minute
        /// window, so if the trigger throws, the throttle is not updated.
        /// </summary>
        private static void AcionarArduino(ArduinoController arduinoController, ReceptorSaida saidaAcionamento, long userId)
        {
            arduinoController.ArduinoAcionar(saidaAcionamento.numero);
            ultimoEvento.UserId = userId;
            ultimoEvento.HorarioValidacao = DateTime.Now.AddMinutes(1);
        }

        /// <summary>
        /// Repeat guard used by Add. It returns false when an equivalent event was already accepted
        /// within INTERVALO seconds; otherwise it records this event and returns true. modulo must
        /// not be null, because its type is read first.
        /// </summary>
        public static bool ValidarEvento(DateTime horario, int? tipoDispositivo, string serial, Modulo modulo, int? saida, int tipoEvento)
        {
            // Only these ten module types are checked for repeats; every other type is accepted
            // without touching the history.
            if (modulo.modulo_tipo_id != (int)ModuloTipo.HIKVISION_FACIAL
                && modulo.modulo_tipo_id != (int)ModuloTipo.INTELBRAS_MIP1000
                && modulo.modulo_tipo_id != (int)ModuloTipo.ALPHADIGI
                && modulo.modulo_tipo_id != (int)ModuloTipo.INTELBRAS_FACIAL
                && modulo.modulo_tipo_id != (int)ModuloTipo.INTELBRAS_XPE
                && modulo.modulo_tipo_id != (int)ModuloTipo.INTELBRAS_CT3000
                && modulo.modulo_tipo_id != (int)ModuloTipo.ZKTECO
                && modulo.modulo_tipo_id != (int)ModuloTipo.VIRDI_BIOMETRIA
                && modulo.modulo_tipo_id != (int)ModuloTipo.CONTROLADORA_CONTROLID
                && modulo.modulo_tipo_id != (int)ModuloTipo.VIRDI_CONTROLADORA)
            {
                return true;
            }

            // Events without a resolved output are also always accepted and are not recorded.
            if (!saida.HasValue)
                return true;

            // The window is symmetric: an event counts as a duplicate when an earlier record
            // matches device type, serial, module, output and event type and lies within INTERVALO
            // (30) seconds either side. Example: a record at 10:00:00 rejects matches stamped from
            // 09:59:30 through 10:00:30 inclusive. The scan and the add run under the same lock,
            // so two threads cannot both accept the same event.
            lock (_lockEvents)
            {
            // A snapshot array is scanned. The serial comparison is exact and case-sensitive, and
            // horario is the device timestamp, so the window compares reported times, not arrival
            // times.
            if (listHistoricoEvento.ToArray().Any(x => x.TipoDispositivo == tipoDispositivo && x.Serial == serial && x.Modulo == modulo.modulo && x.Saida == saida && (x.Horario.AddSeconds(-INTERVALO) <= horario && x.Horario.AddSeconds(INTERVALO) >= horario) && x.TipoEvento == tipoEvento))
            {
                LogManager.Add(null, LogTipo.Geral, $"Evento para dispositivo do tipo {tipoDispositivo}, serial {serial} descartado, possível caso de evento múltiplo");
                return false;
            }
            else
            {
                lock (_lockEvents)
                {
                    try
                    {
                        // The accepted event enters the history, then entries for the same output
                        // older than INTERVALO seconds before this event are removed. Example:
                        // accepting an event at 10:05:00 on output 3 drops output-3 entries before
                        // 10:04:30; entries for other outputs stay. Any exception here is ignored
                        // and the event is still accepted.
                        listHistoricoEvento.Add(new HistoricoEvento(horario, tipoDispositivo, serial, modulo.modulo, saida, tipoEvento));

                        listHistoricoEvento.RemoveAll(x => x.Saida == saida && x.Horario < horario.AddSeconds(-INTERVALO));
                    }
                    catch (Exception)
                    {

                    }
                }
            }
            }

            return true;
        }

        /// <summary>
        /// Returns true when the event type is listed in the output's filter, a semicolon-separated
        /// list of integer codes. Example: "3;7;;12" with type 7 gives true; blank entries are
        /// skipped. A null or blank filter never filters. A non-numeric entry makes int.Parse
        /// throw, which Add's catch logs, so the event is not saved.
        /// </summary>
        private static bool FiltrarEvento(int tipoEvento, string filtroEvento)
        {
            if (!string.IsNullOrWhiteSpace(filtroEvento))
                return filtroEvento.Split(';').Where(x => !string.IsNullOrWhiteSpace(x)).Select(x => int.Parse(x))
                    .Contains(tipoEvento);

            return false;
        }

        /// <summary>
        /// Maintains per-area presence rows (Passagem) for a resident on permitted access. It needs
        /// a resident local id and an output; the output's linked areas, its marca_acesso flag and
        /// its direction "E" or "S" decide what happens, and any other direction changes nothing.
        /// </summary>
        private static void RegistrarPassagem(int? moradorIdLocal, int? moradorId, ReceptorSaida receptorSaida, DateTime dtEvento)
        {
            if (moradorIdLocal == null || receptorSaida == null)
                return;

            using (var db = new IntegradorDbContext())
            {
                var listSaidaAreas = db.ReceptorSaidaArea.Where(rec => rec.receptor_saida_id == receptorSaida.receptor_saida);
                // Area names and ids are loaded once; the names are used only in log text.
                var listAreas = listSaidaAreas.Select(x => new { Name = x.area.nome, id = x.area_id }).ToList();
                var listAreaId = listAreas.Select(x => x.id).ToList();
                var textoAreas = string.Join(",", listAreas.Select(x => x.Name).ToList());

                // An output without linked areas does nothing and logs nothing.
                if (!listAreas.Any())
                    return;

                if (!receptorSaida.marca_acesso)
                {
                    LogManager.Add(null, LogTipo.Geral, $@"Registro de passagem ignoradora para as seguintes áreas: {textoAreas} - Motivo: Saída não ""marca acesso""");
                    return;
                }

                // Open rows are this resident's rows with no exit time in the output's areas,
                // newest entry first.
                var listPassagem = db.Passagem.Where(x => x.morador_id_local == moradorIdLocal && x.dt_saida == null && listAreaId.Contains(x.area_id)).OrderByDescending(x => x.dt_entrada).ToList();

                // Entry: with no open row, one new row per area is created; with any open rows,
                // only their entry time moves to this event. Example: areas A and B with an open
                // row only in A, so A's entry time is updated and nothing is created for B.
                if (receptorSaida.direcao == "E")
                {
                    if (!listPassagem.Any())
                    {
                        foreach (var area in listAreas)
                        {
                            var passagem = new Passagem();
                            passagem.area_id = area.id;
                            passagem.morador_id_local = moradorIdLocal;
                            passagem.morador_id = moradorId;
                            passagem.dt_entrada = dtEvento;
                            passagem.dt_insert = DateTime.Now;
                            passagem.sincronizado = false;
                            db.Passagem.Add(passagem);
                            // Each row is saved as it is added, so an exception partway leaves the
                            // earlier rows saved; the exception reaches Add's catch.
                            db.SaveChanges();
                        }
                    }
                    else
                    {
                        foreach (var passagem in listPassagem)
                        {
                            passagem.dt_entrada = dtEvento;
                            passagem.dt_update = DateTime.Now;
                            passagem.sincronizado = false;
                            db.SaveChanges();
                        }
                    }
                }
                else if (receptorSaida.direcao == "S")
                {
                    if (!listPassagem.Any())
                    {
                        var nomeMorador = db.Morador.Where(x => x.id_local == moradorIdLocal).Select(x => x.pessoa.nome).FirstOrDefault();

                        LogManager.Add(null, LogTipo.Geral, $@"Registro de passagem para morador ""{nomeMorador}""foi ignorado pois não tem nenhuma entrada registrada nas áreas: {textoAreas}");
                        return;
                    }
                    else
                    {

                        foreach (var passagem in listPassagem)
                        {
                            passagem.dt_saida = dtEvento;
                            passagem.dt_update = DateTime.Now;
                            passagem.sincronizado = false;
                            db.SaveChanges();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Notifies the totem hub that a visitor's queue changed, only for entry outputs that mark
        /// access. The visitor comes from visitanteIdLocal or, failing that, from the occurrence's
        /// visitor; with neither resolvable nothing is sent.
        /// </summary>
        private static void AtualizarTotemTV(int? visitanteIdLocal, int? ocorrenciaIdLocal, ReceptorSaida receptorSaida)
        {
            if ((visitanteIdLocal == null && ocorrenciaIdLocal == null) || receptorSaida == null || !receptorSaida.marca_acesso || receptorSaida.direcao != "E")
                return;

            if (visitanteIdLocal == null)
            {
                using (var db = new IntegradorDbContext())
                {
                    visitanteIdLocal = db.Ocorrencia.Where(x => x.id_local == ocorrenciaIdLocal).Select(x => x.visitante_id_local).FirstOrDefault();
                }

            }

            if (visitanteIdLocal == null)
                return;

            TotemTVHub.VisitaFilaAtualizada((int)visitanteIdLocal);
        }

        /// <summary>
        /// Tells the UI that events changed. Outside service mode it calls the SignalR hub
        /// directly; as a service it sends an "AtualizarEventos" message over the local named pipe
        /// instead. Errors are logged.
        /// </summary>
        private static void NotificarAtualizacaoEventos()
        {
            try
            {
                if (!GlobalVariables.IS_SERVICE)
                {
                    IntegradorHub.AtualizarEventos();
                }
                else
                {
                    var mensagem = new Mensagem()
                    {
                        tipo = "AtualizarEventos",
                        parametro = null
                    };

                    string msg = JsonConvert.SerializeObject(mensagem);
                    // Opens the pipe on this machine; Connect(5000) throws a TimeoutException
                    // after five seconds without a server, and the catch logs it.
                    using (NamedPipeClientStream pipeClient = new NamedPipeClientStream(".", "IntegradorPipeComunicacao",
                                               PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation))
                    {
                        // Connect to the pipe or wait until the pipe is available.
                        pipeClient.Connect(5000);

                        Connectivity.StreamString ss = new Connectivity.StreamString(pipeClient);
                        // Validate the server's signature string.
                        if (ss.ReadString() == Integrador.GlobalVariables.CHAVE_NAMED_PIPES)
                        {
                            // The JSON message is written only after the signature matches, and
                            // the server's reply is read and discarded before the pipe is
                            // disposed.
                            ss.WriteString(msg);
                            ss.ReadString();
                        }
                        else
                        {
                            LogManager.Add(null, LogTipo.Alerta, "EventoController - Não foi possível validar o servidor do NamedPipe");
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, $"EventoController - Erro ao notificar atualização de eventos: {ex.Message} ----- {ex.StackTrace}");
            }
        }

        /// <summary>
        /// Builds the display row for one stored event. It asks EventoRepository.GetEventos for at
        /// most one record filtered by eventoIdLocal within the currently loaded modules, then
        /// copies its fields into a new EventoExibicao. If no record comes back, the null result
        /// throws and the error is logged without saving a row.
        /// </summary>
        private static void AtualizarEventoExibicao(int eventoIdLocal)
        {
            try
            {
                using (var db = new IntegradorDbContext())
                {
                    EventoRepository eventoRepository = new EventoRepository(db);

                    // Paging is fixed at start 0 and length 1; the other filters stay null or
                    // empty, so eventoIdLocal and the module list are what narrow the query.
                    var retornoModulos = GlobalVariables.Modulos;
                    var origemMobile = false;
                    var start = 0;
                    var length = 1;
                    string search = string.Empty;
                    string orderName = string.Empty;
                    int? orderIndex = null;
                    int? orderBy = null;

                    int? tipoEvento = null;
                    int? dispositivoTipo = null;
                    int? nucleoId = null;
                    int? moduloGrupoId = null;
                    int? blocoId = null;
                    int? unidadeId = null;

                    DateTime? dataInicial = null;
                    DateTime? dataFinal = null;

                    var eventos = eventoRepository.GetEventos(start, length, null, null, blocoId, unidadeId, null, null, null, dispositivoTipo, dataInicial, dataFinal, retornoModulos, true, null, null, null, eventoIdLocal: eventoIdLocal).listaEventos;
                    var eventoConsulta= eventos.FirstOrDefault();
                    EventoExibicao evento = new EventoExibicao();
                    evento.IdLocal = eventoConsulta.IdLocal;
                    evento.EventoTipo = eventoConsulta.EventoTipo;
                    evento.DipositivoID = eventoConsulta.DipositivoID;
                    evento.DispositivoTipoNome = eventoConsulta.DispositivoTipoNome;
                    evento.DispositivoTipo = eventoConsulta.DispositivoTipo;
                    evento.DispositivoSerial = eventoConsulta.DispositivoSerial;
                    evento.DispositivoStatus = eventoConsulta.DispositivoStatus;
                    evento.EventoSerial = eventoConsulta.EventoSerial;
                    evento.BlocoId = eventoConsulta.BlocoId;
                    evento.UnidadeID = eventoConsulta.UnidadeID;
                    evento.ModuloNome = eventoConsulta.ModuloNome;
                    evento.Modulo = eventoConsulta.Modulo;
                    evento.ModuloTipo = eventoConsulta.ModuloTipo;
                    evento.ReceptorNome = eventoConsulta.ReceptorNome;
                    evento.Receptor = eventoConsulta.Receptor;
                    evento.SaidaNome = eventoConsulta.SaidaNome;
                    evento.Saida = eventoConsulta.Saida;
                    evento.Data = eventoConsulta.Data;
                    evento.Pessoa = eventoConsulta.Pessoa;
                    evento.Veiculo = eventoConsulta.Veiculo;
                    evento.VisitanteIdLocal = eventoConsulta.VisitanteIdLocal;
                    evento.Visitante = eventoConsulta.Visitante;
                    evento.VisitanteFoto = eventoConsulta.VisitanteFoto;
                    evento.VisitanteNome = eventoConsulta.VisitanteNome;
                    evento.VisitanteDocumento = eventoConsulta.VisitanteDocumento;
                    evento.VisitanteTipoNome = eventoConsulta.VisitanteTipoNome;
                    evento.VisitanteUnidadeNome = eventoConsulta.VisitanteUnidadeNome;
                    evento.VisitanteBlocoNome = eventoConsulta.VisitanteBlocoNome;
                    evento.VeiculoMarcaNome = eventoConsulta.VeiculoMarcaNome;
                    evento.VeiculoModeloNome = eventoConsulta.VeiculoModeloNome;
                    evento.VeiculoCorNome = eventoConsulta.VeiculoCorNome;
                    evento.VeiculoPlaca = eventoConsulta.VeiculoPlaca;
                    evento.VeiculoFoto = eventoConsulta.VeiculoFoto;
                    evento.BlocoNome = eventoConsulta.BlocoNome;
                    evento.UnidadeNome = eventoConsulta.UnidadeNome;
                    evento.MoradorGrupo = eventoConsulta.MoradorGrupo;
                    evento.PessoaFoto = eventoConsulta.PessoaFoto;
                    evento.AutorizacaoIdLocal = eventoConsulta.AutorizacaoIdLocal;
                    evento.Autorizacao = eventoConsulta.Autorizacao;
                    evento.AutorizacaoNome = eventoConsulta.AutorizacaoNome;
                    evento.AutorizacaoDocumento = eventoConsulta.AutorizacaoDocumento;
                    evento.AutorizacaoFoto = eventoConsulta.AutorizacaoFoto;
                    evento.AutorizacaoBlocoID = eventoConsulta.AutorizacaoBlocoId;
                    evento.AutorizacaoBlocoNome = eventoConsulta.AutorizacaoBlocoNome;
                    evento.AutorizacaoUnidadeID = eventoConsulta.AutorizacaoUnidadeID;
                    evento.AutorizacaoUnidadeNome = eventoConsulta.AutorizacaoUnidadeNome;
                    evento.CorrespondenciaAtiva = eventoConsulta.CorrespondenciaAtiva;
                    evento.MoradorTipoNome = eventoConsulta.MoradorTipoNome;
                    // Person fields come from the resident when there is one. With no resident,
                    // visitor or authorization, the resident who triggered the event fills them,
                    // with MoradorAcionadorNome used for both names. Otherwise they stay unset,
                    // and the visitor or authorization fields copied above identify the person.
                    if (eventoConsulta.MoradorIdLocal != null)
                    {
                        evento.MoradorIdLocal = eventoConsulta.MoradorIdLocal;
                        evento.Morador = eventoConsulta.Morador;
                        evento.MoradorNome = eventoConsulta.MoradorNome;
                        evento.PessoaNome = eventoConsulta.PessoaNome;
                    }
                    else
                    {
                        if (eventoConsulta.VisitanteIdLocal == null)
                        {
                            if (eventoConsulta.AutorizacaoIdLocal == null)
                            {
                                if (eventoConsulta.MoradorAcionadorIdLocal != null)
                                {
                                    evento.MoradorIdLocal = eventoConsulta.MoradorAcionadorIdLocal;
                                    evento.Morador = eventoConsulta.MoradorAcionadorId;
                                    evento.MoradorNome = eventoConsulta.MoradorAcionadorNome;
                                    evento.PessoaNome = eventoConsulta.MoradorAcionadorNome;
                                }
                            }
                        }
                    }
                    evento.PessoaCPF = eventoConsulta.PessoaCPF;
                    evento.PessoaRG = eventoConsulta.PessoaRG;
                    evento.AcionamentoNome = eventoConsulta.AcionamentoNome;
                    evento.UnidadeInadiplente = eventoConsulta.UnidadeInadiplente;
                    // A missing condominium id is stored as 0.
                    evento.CondominioId = eventoConsulta.CondominioId.GetValueOrDefault();
                    evento.CondominioNome = eventoConsulta.CondominioNome;
                    db.EventoExibicao.Add(evento);
                    db.SaveChanges();

                }

            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.NaoDefinido, Utility.Util.GetIPMachine(), LogTipo.Erro, $"Erro ao atualizar eventos exibição: {ex.Message} --- {ex.StackTrace}");

            }
        }

        /// <summary>
        /// Records an access event registered by a logged-in person, looked up as a resident by
        /// pessoa_id_local, on a background task; the caller gets no result, and failures are only
        /// logged with the given ids.
        /// </summary>
        public static void RegistrarEventoAcesso(EventoTipoGeral eventoTipo, int pessoaIdLocalRegistrou, int? ocorrenciaIdLocal = null, int? visitanteIdLocal = null, int? autoIdLocal = null)
        {
            Task.Run(() =>
            {
                try
                {
                    using (var db = new IntegradorDbContext())
                    {
                        // When no resident has that person id, the acionador fields stay null and
                        // the event is still stored.
                        var morador = db.Morador.FirstOrDefault(x => x.pessoa_id_local == pessoaIdLocalRegistrou);
                        Visitante visitante = null;
                        AutorizacaoAcesso autorizacao = null;
                        Ocorrencia ocorrencia = null;

                        // The visitor takes precedence: an authorization id is looked up only when
                        // no visitor id is given.
                        if (visitanteIdLocal != null)
                        {
                            visitante = db.Visitante.FirstOrDefault(x => x.id_local == visitanteIdLocal);
                        }
                        else if (autoIdLocal != null)
                        {
                            autorizacao = db.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == autoIdLocal);
                        }

                        // An explicit occurrence id takes precedence; otherwise a found visitor's
                        // open occurrence is attached, and authorization-only events get none.
                        if (ocorrenciaIdLocal != null)
                        {
                            ocorrencia = db.Ocorrencia.FirstOrDefault(x => x.id_local == ocorrenciaIdLocal);
                        }
                        else if (ocorrenciaIdLocal == null && visitante != null)
                        {
                            ocorrencia = OcorrenciaController.GetOcorrenciaAbertaVisitante(visitante.id_local);
                        }

                        // The event carries no module, device or output and is stamped with the
                        // current time; it skips the repeat check, the filtering and the web post
                        // that Add performs.
                        var evento = new MiveMex.DB.Model.Evento();
                        evento.tipo = (int)eventoTipo;
                        evento.morador_acionador_id_local = morador?.id_local;
                        evento.morador_acionador_id = morador?.morador;
                        evento.visitante_id_local = visitante?.id_local;
                        evento.visitante_id = visitante?.visitante;
                        evento.autorizacao_acesso_id_local = autorizacao?.id_local;
                        evento.autorizacao_acesso_id = autorizacao?.autorizacao_acesso;
                        evento.data = DateTime.Now;
                        evento.sincronizado = false;
                        evento.ocorrencia_id_local = ocorrencia?.id_local;
                        evento.ocorrencia_id = ocorrencia?.ocorrencia;
                        db.Evento.Add(evento);

                        db.SaveChanges();
                        // Unlike Add, the display row is built synchronously here and the hub is
                        // called directly, without the named-pipe route that Add uses when running
                        // as a service.
                        AtualizarEventoExibicao(evento.id_local);
                        IntegradorHub.AtualizarEventos();
                    }
                }
                catch (Exception e)
                {
                    LogManager.Add(ModuloTipo.NaoDefinido, Utility.Util.GetIPMachine(), LogTipo.Erro, $"Erro ao salvar evento de registro. Evento: {eventoTipo.ToString()} Pessoa logada: {pessoaIdLocalRegistrou}, visitante id local: {visitanteIdLocal}" + $", autorizacao id local: {autoIdLocal}: " + e.Message + " ----- " + e.StackTrace);
                }
            });
        }
    }
}
