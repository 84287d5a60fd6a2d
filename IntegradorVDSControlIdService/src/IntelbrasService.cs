/*
 * Receives HTTP event callbacks from access-control equipment, identifies the sending module by
 * the request IP, resolves the credential and exit, records events through EventoController on
 * background tasks, and reports each handled decision to the named-pipe client. The XPE endpoint
 * maps textual event types to event kinds. The CT3000 and BioT endpoints pull a JSON object out of
 * the raw body and pass AccessControl codes to trataEventoAcessControll; for BioT, that method's
 * boolean becomes the HTTP reply. A static per-IP record of loan exits (identification, door open,
 * door close) is seeded when the type loads, advanced by AdicionarEventoCarrinho, and checked
 * before a new identification on a loan exit is authorized.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Text;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Net;
using System.Threading.Tasks;
using System.Text.RegularExpressions;
using System.Data.Entity;
using System.Globalization;
using System.Web;
using static Integrador.GlobalVariables;
using System.Web.Script.Serialization;

using Integrador.Controller;
using IntegradorVDSControlIdService.NamedPipes;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using MiveMex.Support;

namespace IntegradorVDSControlIdService
{
    public class IntelbrasService : IIntelbrasService
    {
        JavaScriptSerializer jss = new JavaScriptSerializer();
        /// <summary>
        /// Keyed by device IP; ValidarEvento writes the user id into the first and third slots and
        /// the event time into the second, and reads them back to reject repeats.
        /// </summary>
        private static Dictionary<string, Tuple<string, DateTime, string>> ultimosEventos = new Dictionary<string, Tuple<string, DateTime, string>>();
        /// <summary>
        /// Keyed by module IP, holding the latest loan-related event (identification or door
        /// status) for that device; static, so it persists across requests and is shared by every
        /// service instance.
        /// </summary>
        private static Dictionary<string, EventoCarrinho> eventosCarrinho = new Dictionary<string, EventoCarrinho>();
        /// <summary>
        /// Set only by the static constructor: true when at least one active loan exit exists on an
        /// active facial module; EventoFacialBioT forwards DoorStatus events only when it is true.
        /// </summary>
        private static bool usaCarrinho = false;

        /// <summary>
        /// Seconds after a recorded door close during which authorized identifications on a loan
        /// exit are refused; e.g. close stored at 10:00:00 and identification at 10:00:45 is
        /// refused because 10:01:00 is still later than now.
        /// </summary>
        private const int CARRINHO_TEMPO_POS_FECHAMENTO = 60;

        /// <summary>
        /// Runs once before the type is first used and rebuilds the loan state from the database so
        /// that a door left open before a restart is still tracked.
        /// </summary>
        static IntelbrasService()
        {
            eventosCarrinho = new Dictionary<string, EventoCarrinho>();

            try
            {
                using (var db = new IntegradorDbContext())
                {
                    // Only active loan exits whose receptor and module are active and whose module
                    // is of the facial type take part in loan tracking.
                    var query = from x in db.ReceptorSaida where x.emprestimo == true && x.ativo == true
                                && x.receptor.ativo == true && x.receptor.modulo.ativo == true
                                && x.receptor.modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_FACIAL select x;

                    // Projects each exit to its id, its number and its module IP; the IP later
                    // becomes the dictionary key.
                    var list = query.Select(x => new { saida = x.receptor_saida, numero = x.numero, ip = x.receptor.modulo.ip }).ToList();

                    usaCarrinho = list.Any();

                    foreach (var saida in list)
                    {
                        // Latest stored event for this exit by event date.
                        var lastEvento = db.Evento.Where(x => x.receptor_saida_id == saida.saida).OrderByDescending(x => x.data).FirstOrDefault();

                        if (lastEvento != null)
                        {
                            // Only a last event of door-open is restored; any other last event
                            // leaves no entry, so the next identification starts a fresh cycle. A
                            // null dispositivo_tipo or modulo makes .Value throw into the catch
                            // below, which stops seeding of the remaining exits.
                            if (lastEvento.tipo == (int)EventoTipoGeral.PORTA_ABERTA)
                            {
                                // If two loan exits share one module IP, the one processed later
                                // overwrites the earlier entry.
                                eventosCarrinho[saida.ip] = new EventoCarrinho("DoorStatus", "Open", lastEvento.data, lastEvento.dispositivo_tipo.Value, 
                                    lastEvento.serial, lastEvento.modulo.Value, saida.numero, lastEvento.dispositivo_id_local, 
                                    lastEvento.dispositivo_id, lastEvento.morador_id_local, lastEvento.morador_id);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Failure is only logged; usaCarrinho keeps the value set before the exception.
                LogManager.Add(null, LogTipo.EXCECAO, "Erro ao carregar eventosCarrinho: " + ex.Message);
            }
        }

        /// <summary>
        /// Handles a DoorLog from an XPE controller: validates the sender, classifies the event,
        /// resolves resident or visitor and credential, records the event unless the exit drives a
        /// linked turnstile, and always notifies the named pipe in the finally block.
        /// </summary>
        [HttpPost]
        public void EventXpe(DoorLog xpeEvent)
        {
            // The caller's IP is the only link between the request and a configured module; an
            // unknown IP gets 400 and nothing is recorded.
            var ip = RequestHelper.GetIpRequest();
            MiveMex.DB.Model.MoradorModulo moradorModulo = null;
            MiveMex.DB.Model.ReceptorSaida receptorSaida = null;
            MiveMex.DB.Model.Dispositivo dispositivo = null;
            var acessoAutorizado = false;

            try
            {
                using (var db = new IntegradorDbContext())
                {
                    var modulo = db.Modulo.FirstOrDefault(x => x.ativo && x.ip == ip && x.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_XPE);
                    if (modulo == null)
                    {
                        WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                        LogManager.Add(ModuloTipo.INTELBRAS_XPE, ip, LogTipo.APP, "Recebido evento de equipamento com ip " + ip + ", porém não há equipamento com este ip ativo no sistema");
                        return;
                    }

                    LogManager.Add(ModuloTipo.INTELBRAS_XPE, ip, LogTipo.APP, "Evento recebido: " + JsonConvert.SerializeObject(xpeEvent));

                    // e.g. Type "Card" with UseId "12" gives CARTAO and PASSAGEM; Type "Face" with
                    // UseId "-" gives FACIAL and SEM_ACESSO.
                    int tipoDispositivo = GetTipoDispositivo(xpeEvent.Type);
                    int tipoEvento = GetTipoEvento(xpeEvent.Type, xpeEvent.UseId);

                    // Matches the device's user id against resident-module links restricted to the
                    // configured condominium and its parent.
                    moradorModulo = db.MoradorModulo.WhereCondominioId(Integrador.GlobalVariables.ID_CONDOMINIO, COND_PAI).FirstOrDefault(x => x.userid == xpeEvent.UseId);
                    // Takes the module's first active exit with no door-number filter; when none
                    // exists, receptorSaida is null and the dereference below throws into the
                    // catch.
                    receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.receptor.modulo_id == modulo.modulo && x.receptor.ativo && x.ativo);
                    if (moradorModulo?.morador_id_local.HasValue == true)
                    {
                        dispositivo = db.Dispositivo.FirstOrDefault(x => x.morador_id_local == moradorModulo.morador_id_local && x.ativo && x.tipo_id == tipoDispositivo);
                    }
                    // Runs after the resident lookup, so when both ids are set the visitor's
                    // credential replaces the resident's.
                    if (moradorModulo?.visitante_id_local.HasValue == true)
                    {
                        dispositivo = db.Dispositivo.FirstOrDefault(x => x.visitante_id_local == moradorModulo.visitante_id_local && x.ativo && x.tipo_id == tipoDispositivo);
                    }

                    // PASSAGEM and FORCANDO_ABERTURA count as authorized, SEM_ACESSO as refused;
                    // OUTROS is logged and returned, though the finally block still calls the pipe
                    // with false.
                    if (tipoEvento == (int)EventoTipoGeral.PASSAGEM)
                    {
                        acessoAutorizado = true;
                    }
                    else if (tipoEvento == (int)EventoTipoGeral.SEM_ACESSO)
                    {
                        acessoAutorizado = false;
                    }
                    else if (tipoEvento == (int)EventoTipoGeral.FORCANDO_ABERTURA)
                    {
                        acessoAutorizado = true;
                    }
                    else
                    {
                        LogManager.Add(ModuloTipo.INTELBRAS_XPE, ip, LogTipo.APP,
                            $"Evento recebido não tratado ou descartado, evento tipo:  {xpeEvent.Type}");
                        return;
                    }

                    // Records only when the exit has no linked actuation, or when the linked
                    // module is neither BENNER nor in turnstile mode "c" (compared
                    // case-insensitively).
                    if (receptorSaida.receptor_saida_acionamento_id == null || (
                        receptorSaida.receptor_saida_acionamento.receptor?.modulo?.modulo_tipo_id != (int)ModuloTipo.BENNER &&
                        receptorSaida.receptor_saida_acionamento.receptor?.modulo?.modo_catraca?.ToLower() != "c"))
                    {
                        // Fire-and-forget: the request returns without waiting, and exceptions
                        // inside the task are not caught by the surrounding try.
                        _ = Task.Run(() =>
                        {
                            // For a password credential the device serial is stored; otherwise the
                            // XPE user id. The timestamp is Date and Time joined by a space and
                            // parsed with the current culture.
                            EventoController.Add(null, tipoEvento, tipoDispositivo, dispositivo?.tipo_id == (int)TipoDispositivo.SENHA ? dispositivo?.serial : xpeEvent.UseId, 
                                modulo.modulo, (int)ModoPassagem.ENTRADA, $"FC", 1, DateTime.Parse(xpeEvent.Date + " " + xpeEvent.Time), true);
                            LogManager.Add(ModuloTipo.INTELBRAS_XPE, ip, LogTipo.APP, "Evento para o usuário " + xpeEvent.Name);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.INTELBRAS_XPE, ip, LogTipo.APP, "Erro ao receber evento: " + ex.Message + "-------------" + ex.StackTrace);
            }
            finally
            {
                // Executes on every exit path, including early returns and caught exceptions; an
                // unparsable Date/Time pair throws here, outside the try.
                PipeClient.CallNamedPipes(DateTime.Parse(xpeEvent?.Date + " " + xpeEvent?.Time), xpeEvent?.UseId, acessoAutorizado,
                    dispositivo, receptorSaida);
            }
        }

        /// <summary>
        /// Answers 200 up front; the body is decoded as ASCII, so non-ASCII bytes become '?'.
        /// </summary>
        public void EventoCt3000(Stream eventoCt3000)
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            string ipRequest = RequestHelper.GetIpRequest();
            string evento = Encoding.ASCII.GetString(RequestHelper.ReadToEnd(eventoCt3000));

            LogManager.Add(null, LogTipo.APP, "Evento recebido do ip: " + ipRequest + ": " + evento.TrimStart());

            
            // Balanced-group regex returning the first brace-balanced {...} block: Nested is
            // pushed on each '{' and popped on each '}', and (?(Nested)(?!)) fails if any remain
            // open. e.g. a multipart body "--b\r\n{"Events":[{"Code":"AccessControl"}]}\r\n--b"
            // yields the whole outer object.
            string jsonString = Regex.Match(evento, @"(?<json>{(?:[^{}]|(?<Nested>{)|(?<-Nested>}))*(?(Nested)(?!))})").Value;

            // .Value is the entire match including the key, e.g. "Code" : "AccessControl", and
            // comes from the first Code key in the JSON; with no match it is empty and the
            // Contains check fails.
            string code = Regex.Match(jsonString, @"""Code""\s*:\s*""([^""]+)""").Value;
            if (code.Contains("AccessControl"))
            {
                // The boolean result is discarded here; the status stays 200 unless
                // trataEventoAcessControll sets 400.
                trataEventoAcessControll(jsonString);
            }

        }

        /// <summary>
        /// Same extraction as EventoCt3000, but the access decision is returned to the device as a
        /// ResponseBioT; other codes yield null.
        /// </summary>
        public ResponseBioT EventoFacialBioT(Stream eventBioT)
        {
            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;
            string ipRequest = RequestHelper.GetIpRequest();
            string evento = Encoding.ASCII.GetString(RequestHelper.ReadToEnd(eventBioT));

            LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ipRequest, LogTipo.APP, "Evento recebido do ip: " + ipRequest + ": " + evento.TrimStart());

            // Regex para pegar apenas o json do evento
            string jsonString = Regex.Match(evento, @"(?<json>{(?:[^{}]|(?<Nested>{)|(?<-Nested>}))*(?(Nested)(?!))})").Value;

            string code = Regex.Match(jsonString, @"""Code""\s*:\s*""([^""]+)""").Value;
            if (code.Contains("AccessControl"))
            {
                bool acessoAutorizado = trataEventoAcessControll(jsonString);
                return RetornoBioT(acessoAutorizado, (int)ModuloTipo.INTELBRAS_FACIAL);
            }
            else if (usaCarrinho && code.Contains("DoorStatus"))
            {
                // Door-status events carry no credential, so all credential arguments are null; on
                // this path AdicionarEventoCarrinho reads them only when forwarding a stored
                // identification.
                AdicionarEventoCarrinho(ipRequest, jsonString, null, null, null, null, null, null, null, null);
            }

            return null;
        }

        /// <summary>
        /// Advances the per-IP loan cycle. Identification is stored when nothing, a prior
        /// identification, or a closed door precedes it, and ignored after an open door. Door open
        /// after an identification records event 161; door close after an identification or after
        /// any door status records event 162; door open after a door status is ignored.
        /// </summary>
        private void AdicionarEventoCarrinho(string ip, string evento, int? dispositivoTipo, string dispositivoSerial, int? moduloId, int? receptorSaidaNumero, int? dispositivoIdLocal,
            int? dispositivoId, int? moradorIdLocal, int? moradorId)
        {
            // Leaves eventoPrevio null when the IP has no entry yet.
            eventosCarrinho.TryGetValue(ip, out var eventoPrevio);
            // Groups[1] yields just the value, e.g. "AccessControl", so the comparisons below are
            // exact, unlike the Contains checks in the endpoints.
            string code = Regex.Match(evento, @"""Code""\s*:\s*""([^""]+)""").Groups[1].Value;

            if (eventoPrevio == null)
            {
                if (code == "AccessControl")
                {
                    // Uses the top-level Time string, not the UTC field; a failed parse leaves
                    // DateTime.MinValue.
                    _ = DateTime.TryParse(JsonConvert.DeserializeObject<EventBioT<DataAccessControl>>(evento).Time, out DateTime eventTime);
                    // The .Value reads require the caller to pass credential type, module id and
                    // exit number on the identification path.
                    eventosCarrinho[ip] = new EventoCarrinho(code, null, eventTime, dispositivoTipo.Value, dispositivoSerial, moduloId.Value, receptorSaidaNumero.Value,
                        dispositivoIdLocal, dispositivoId, moradorIdLocal, moradorId);
                }
                else
                    LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO,
                        "Empréstimo - Evento tipo " + JsonConvert.DeserializeObject<EventBioT<DataDoorStatus>>(evento).Events.FirstOrDefault().Code +
                        " e subtipo " + JsonConvert.DeserializeObject<EventBioT<DataDoorStatus>>(evento).Events.FirstOrDefault().Data.Status +
                        " sem um evento de identificação prévio");
                // Without a prior entry, a door-status event creates no state.
                return;
            }

            if (code == "AccessControl")
            {
                var eventoAccessControl = JsonConvert.DeserializeObject<EventBioT<DataAccessControl>>(evento);
                if (eventoPrevio.EventoTipo == "AccessControl")
                {
                    // Replaces the earlier identification, so the loan is attributed to the latest
                    // user.
                    LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Empréstimo - Evento de identificação porém já havia um evento de identificação prévio sem evento de abertura de porta. Atualizando identificação");

                    DateTime.TryParse(eventoAccessControl.Time, out DateTime eventTime);                    
                    eventosCarrinho[ip] = new EventoCarrinho(code, null, eventTime, dispositivoTipo.Value, dispositivoSerial, moduloId.Value,
                        receptorSaidaNumero.Value, dispositivoIdLocal, dispositivoId, moradorIdLocal, moradorId);
                }
                else if (eventoPrevio.EventoTipo == "DoorStatus")
                {
                    // An identification while the door is recorded open does not change who holds
                    // the loan.
                    if (eventoPrevio.EventoSubTipo == "Open")
                    {
                        LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Empréstimo - Evento de identificação porém havia um evento prévio de porta aberta. Ignorando identificação");
                    }
                    else
                    {
                        DateTime.TryParse(eventoAccessControl.Time, out DateTime eventTime);
                        eventosCarrinho[ip] = new EventoCarrinho(code, null, eventTime, dispositivoTipo.Value, dispositivoSerial, moduloId.Value,
                            receptorSaidaNumero.Value, dispositivoIdLocal, dispositivoId, moradorIdLocal, moradorId);
                    }
                }
                else
                {
                    LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Empréstimo - Evento de identificação com evento prévio inválido");
                }
            }
            else if (code == "DoorStatus")
            {
                var eventoDoor = JsonConvert.DeserializeObject<EventBioT<DataDoorStatus>>(evento);
                if (eventoPrevio.EventoTipo == "AccessControl")
                {
                    // Only the first entry of Events is read; an empty array makes FirstOrDefault
                    // null and the .Data access throws.
                    if (eventoDoor.Events.FirstOrDefault().Data.Status == "Open")
                    {
                        _ = DateTime.TryParse(eventoDoor.Time, out DateTime dataEvento);
                        // Mutates the stored object in place; the dictionary assignment rewrites
                        // the same reference.
                        eventoPrevio.EventoTipo = code;
                        eventoPrevio.EventoSubTipo = eventoDoor.Events.FirstOrDefault().Data.Status;
                        eventoPrevio.DataEvento = dataEvento;
                        eventosCarrinho[ip] = eventoPrevio;

                        // Records the loan opening with code 161 and the identified user's
                        // credential data from the stored record.
                        _ = Task.Run(() => EventoController.Add(161, null, eventoPrevio.DispositivoTipo,
                            eventoPrevio.DispositivoSerial, eventoPrevio.ModuloId, (int)ModoPassagem.ENTRADA, $"FC", eventoPrevio.ReceptorSaidaNumero,
                            dataEvento, true, null, null, null, eventoPrevio.DispositivoIdLocal, eventoPrevio.DispositivoId, eventoPrevio.MoradorIdLocal,
                            eventoPrevio.MoradorId));
                    }
                    else if (eventoDoor.Events.FirstOrDefault().Data.Status == "Close")
                    {
                        _ = DateTime.TryParse(eventoDoor.Time, out DateTime dataEvento);
                        // A close right after identification still ends the cycle and records code
                        // 162.
                        LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Empréstimo - Evento de porta fechada sem evento prévio de porta aberta. Finalizando empréstimo");
                        eventoPrevio.EventoTipo = code;
                        eventoPrevio.EventoSubTipo = eventoDoor.Events.FirstOrDefault().Data.Status;
                        eventoPrevio.DataEvento = dataEvento;
                        eventosCarrinho[ip] = eventoPrevio;

                        _ = Task.Run(() => EventoController.Add(162, null, eventoPrevio.DispositivoTipo,
                            eventoPrevio.DispositivoSerial, eventoPrevio.ModuloId, (int)ModoPassagem.ENTRADA, $"FC", eventoPrevio.ReceptorSaidaNumero,
                            dataEvento, true, null, null, null, eventoPrevio.DispositivoIdLocal, eventoPrevio.DispositivoId, eventoPrevio.MoradorIdLocal,
                            eventoPrevio.MoradorId));
                    }
                }
                else if (eventoPrevio.EventoTipo == "DoorStatus")
                {
                    if (eventoDoor.Events.FirstOrDefault().Data.Status == "Open")
                    {
                        // A second open leaves the stored time unchanged.
                        LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO,
                            "Empréstimo - Novo evento de porta aberta para um evento prévio também de porta aberta. Ignorando evento");
                    }
                    else if (eventoDoor.Events.FirstOrDefault().Data.Status == "Close")
                    {
                        // Also matches a prior DoorStatus of "Close", so a repeated close records
                        // 162 again with the old credential data.
                        _ = DateTime.TryParse(eventoDoor.Time, out DateTime dataEvento);
                        eventoPrevio.EventoTipo = code;
                        eventoPrevio.EventoSubTipo = eventoDoor.Events.FirstOrDefault().Data.Status;
                        eventoPrevio.DataEvento = dataEvento;
                        eventosCarrinho[ip] = eventoPrevio;

                        _ = Task.Run(() => EventoController.Add(162, null, eventoPrevio.DispositivoTipo,
                            eventoPrevio.DispositivoSerial, eventoPrevio.ModuloId, (int)ModoPassagem.ENTRADA, $"FC", eventoPrevio.ReceptorSaidaNumero,
                            dataEvento, true, null, null, null, eventoPrevio.DispositivoIdLocal, eventoPrevio.DispositivoId, eventoPrevio.MoradorIdLocal,
                            eventoPrevio.MoradorId));
                    }
                }
            }
        }

        /// <summary>
        /// Only answers 200; the IP is read solely for the error log.
        /// </summary>
        public void KeepAlive()
        {
            string ip = "";
            try
            {
                ip = RequestHelper.GetIpRequest();
                WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.OK;

            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.INTELBRAS_XPE, ip, LogTipo.APP, "Erro ao responder keepAlive intelbras: " + ex.Message + "-------------" + ex.StackTrace);
            }
        }

        /// <summary>
        /// Decides and records an AccessControl event from a facial or compact module: parse,
        /// convert time, find module and exit by IP and door, resolve the credential, apply online
        /// validation and loan rules when enabled, record, notify the pipe, and return the
        /// decision. Any exception is logged and yields false.
        /// </summary>
        public bool trataEventoAcessControll(string evento)
        {
            DateTime dataEvento;
            string ip = RequestHelper.GetIpRequest();
            try
            {
                EventBioT<DataAccessControl> eventBioT = JsonConvert.DeserializeObject<EventBioT<DataAccessControl>>(evento);
                try
                {
                    // Converts the event's UTC seconds to the configured offset; any failure, such
                    // as an invalid FUSO_HORARIO, falls back to the top-level Time string.
                    dataEvento = ObterDataNoFusoCliente(eventBioT.Events.FirstOrDefault().Data.UTC);
                }
                catch
                {
                    LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Não foi possível obter a data do evento pelo UTC");
                    DateTime.TryParse(eventBioT.Time, out DateTime eventTime);
                    dataEvento = eventTime;
                }


                if (eventBioT != null)
                {
                    using (var db = new IntegradorDbContext())
                    {

                        // Both facial and compact modules are accepted from the same IP lookup.
                        var tipoPermitidos = new List<int> { (int)ModuloTipo.INTELBRAS_FACIAL, (int)ModuloTipo.INTELBRAS_COMPACTO };

                        var modulo = db.Modulo.FirstOrDefault(x => x.ativo == true && x.ip == ip && x.modulo_tipo_id.HasValue && tipoPermitidos.Contains(x.modulo_tipo_id.Value));

                        if (modulo == null)
                        {
                            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                            LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Modulo com ip: " + ip + " não está " +
                                        "cadastrado no sistema ou está com configuração incorreta, erro no evento: " + evento);
                            return false;
                        }

                        // Uses the first AccessControl entry; if none exists e is null and the
                        // next line throws into the catch.
                        var e = eventBioT.Events.Where(x => x.Code.Equals("AccessControl")).Select(x => x.Data).FirstOrDefault();
                        // Device-side decision; on the online-validation path it is recomputed
                        // below.
                        bool acessoAutorizado = (e.Status == 1);

                        // Chosen before the hex conversion below, so the recorded serial keeps the
                        // card text as the device sent it.
                        string serialEvento = string.IsNullOrWhiteSpace(e.CardNo) ? e.UserID : e.CardNo;


                        // Device door indexes start at zero while exit numbers start at one; e.g.
                        // Door 0 or DoorIndex 0 matches exit numero 1.
                        var receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.receptor.modulo_id == modulo.modulo 
                                                            && x.receptor.ativo && x.ativo && (x.numero == e.Door + 1 || x.numero == e.DoorIndex + 1));


                        if (receptorSaida == null)
                        {
                            WebOperationContext.Current.OutgoingResponse.StatusCode = HttpStatusCode.BadRequest;
                            LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.ERRO, "Modulo com ip: " + ip + " não está " +
                                       "configurado corretamente pois não tem nenhum receptorSaida associado, erro no evento: " + evento);
                            return false;
                        }

                        // Method 5 returns before any lookup, recording or pipe notification.
                        if (e.Method == 5)
                        {
                            return false;
                        }

                        // For compact modules and facial model 3 the card number arrives as hex
                        // and is replaced by its decimal form; e.g. "1A2B" becomes "6699". Text
                        // that is not valid hex is left unchanged.
                        if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_COMPACTO ||
                            (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_FACIAL && modulo.modelo == 3))
                        {
                            if (long.TryParse(e.CardNo, System.Globalization.NumberStyles.HexNumber, null, out long cardno))
                            {
                                e.CardNo = cardno.ToString(); 
                            }
                        }


                        // A non-numeric UserID makes long.Parse throw, which ends in the outer
                        // catch with false.
                        var dispositivoValidacao = DispositivoController.GetDispositivoDB((ModuloTipo)modulo.modulo_tipo_id, 
                            GetTipoDeCredencialNoEvento(e.Method), e.CardNo,
                            string.IsNullOrEmpty(e.UserID) ? (long?)null : long.Parse(e.UserID));
                        
                        
                        if (dispositivoValidacao == null)
                        {
                           
                            string cardnoTran = "";
                            // Fallback that treats CardNo as a QR payload: the text before the
                            // first '-' is decrypted with the routine selected by the first
                            // condominium's qr_code_cript value, 3 choosing one routine and any
                            // other value the other.
                            switch (db.Condominio.Select(x => x.qr_code_cript).FirstOrDefault())
                            {
                                case 3:
                                    cardnoTran = e.CardNo != null ? Security.WeakDecrypt(e.CardNo.Split('-')[0]) : null;
                                    break;
                                default:
                                    cardnoTran = e.CardNo != null ? Security.Decrypt(e.CardNo.Split('-')[0]) : null;
                                    break;
                            }

                            dispositivoValidacao = DispositivoController.GetDispositivoDB((ModuloTipo)modulo.modulo_tipo_id,
                            TipoDispositivo.QRCODE, cardnoTran,
                            string.IsNullOrEmpty(e.UserID) ? (long?)null : long.Parse(e.UserID));

                            // Processing continues with no credential; online validation then
                            // refuses, while offline mode still records the device's status.
                            if (dispositivoValidacao == null)
                            {
                                LogManager.Add((ModuloTipo)modulo.modulo_tipo_id, ip, LogTipo.ERRO, $"Não foi possível encontrar credencial para morador/visitante com ID {e.UserID ?? "??????"} " +
                                    $"ou cartão com serial: {e.CardNo ?? "??????"}");
                            }
                        }

                        // With online validation only events carrying ErrorCode 96 are processed;
                        // others return false without recording or notifying the pipe.
                        if (modulo.validacao_online == true)
                        {
                            if (e.ErrorCode != 96) // Se está entrando em um evento que não é de falha na validação
                            {
                                LogManager.Add((ModuloTipo)modulo.modulo_tipo_id, ip, LogTipo.APP, "Evento descartado, não possui parametro de validação remota");
                                return false;
                            }
                            else  // Se o evento é de falha na validação
                            {
                                // The server, not the device, decides here, and only when a
                                // credential was found.
                                acessoAutorizado = dispositivoValidacao != null && AcessoController.AutorizarAcesso(dispositivoValidacao.id_local, receptorSaida.receptor_saida, ModuloTipo.INTELBRAS_FACIAL, ip: ip);
                                if (acessoAutorizado == true)
                                {
                                    if (receptorSaida.emprestimo == true)
                                    {
                                        // Loan checks depend on the last door status for this
                                        // device IP; with no entry, or a stored identification,
                                        // the new identification is simply stored.
                                        if (eventosCarrinho.TryGetValue(ip, out var eventoPrevio) && eventoPrevio?.EventoTipo == "DoorStatus")
                                        {
                                            if (eventoPrevio?.EventoSubTipo == "Open")
                                            {
                                                // Door still recorded open: access is refused while
                                                // VerificarEmprestimoEmAndamento reports a loan in
                                                // progress; otherwise this user's identification
                                                // replaces the stored state.
                                                if (VerificarEmprestimoEmAndamento(receptorSaida.receptor_saida, eventoPrevio.DataEvento, eventoPrevio.EventoTipo, eventoPrevio.EventoSubTipo) == true)
                                                {
                                                    LogManager.Add((ModuloTipo)modulo.modulo_tipo_id, ip, LogTipo.APP, $"Empréstimo em andamento, acesso recusado");
                                                    acessoAutorizado = false;
                                                }
                                                else
                                                {
                                                    AdicionarEventoCarrinho(ip, evento, (int)GetTipoDeCredencialNoEvento(e.Method), serialEvento, modulo.modulo,
                                                        receptorSaida.numero, dispositivoValidacao?.id_local, dispositivoValidacao?.dispositivo, dispositivoValidacao?.morador_id_local,
                                                        dispositivoValidacao?.morador_id);
                                                }
                                            }
                                            else if (eventoPrevio?.EventoSubTipo == "Close" && eventoPrevio?.DataEvento.AddSeconds(CARRINHO_TEMPO_POS_FECHAMENTO) > DateTime.Now)
                                            {
                                                // Door closed less than
                                                // CARRINHO_TEMPO_POS_FECHAMENTO seconds ago, so the
                                                // next loan is refused.
                                                LogManager.Add((ModuloTipo)modulo.modulo_tipo_id, ip, LogTipo.APP, $"Empréstimo finalizado recentemente, aguardando alguns segundos");
                                                acessoAutorizado = false;
                                            }
                                            else
                                            {
                                                // Door closed long enough ago, so this
                                                // identification starts a new cycle.
                                                AdicionarEventoCarrinho(ip, evento, (int)GetTipoDeCredencialNoEvento(e.Method), serialEvento, modulo.modulo,
                                                        receptorSaida.numero, dispositivoValidacao?.id_local, dispositivoValidacao?.dispositivo, dispositivoValidacao?.morador_id_local,
                                                        dispositivoValidacao?.morador_id);
                                            }
                                        }
                                        else
                                        {
                                            AdicionarEventoCarrinho(ip, evento, (int)GetTipoDeCredencialNoEvento(e.Method), serialEvento, modulo.modulo, 
                                                receptorSaida.numero, dispositivoValidacao?.id_local, dispositivoValidacao?.dispositivo, dispositivoValidacao?.morador_id_local, 
                                                dispositivoValidacao?.morador_id);
                                        }
                                    }
                                }

                                if (acessoAutorizado)
                                {
                                    // Condição final para salvar o evento: passou por tudo e não é uma catraca ligada a um XMenu de benner
                                    if (receptorSaida.receptor_saida_acionamento_id == null || (
                                        receptorSaida.receptor_saida_acionamento.receptor?.modulo?.modulo_tipo_id != (int)ModuloTipo.BENNER &&
                                        receptorSaida.receptor_saida_acionamento.receptor?.modulo?.modo_catraca?.ToLower() != "c"))
                                    {
                                        // Inside this branch acessoAutorizado is true, so the
                                        // event is always PASSAGEM.
                                        int tipoEvento = acessoAutorizado ? (int)EventoTipoGeral.PASSAGEM : (int)EventoTipoGeral.SEM_ACESSO;

                                        _ = Task.Run(() => EventoController.Add(tipoEvento, null, (int)GetTipoDeCredencialNoEvento(e.Method), 
                                            serialEvento, modulo.modulo, (int)ModoPassagem.ENTRADA, $"FC", receptorSaida.numero, dataEvento, true, null,
                                                null, null, dispositivoValidacao?.id_local, dispositivoValidacao?.dispositivo, dispositivoValidacao?.morador_id_local,
                                                dispositivoValidacao?.morador_id));
                                    }
                                }
                            }
                        }
                        else
                        {
                            // Offline mode: the device's own Status is passed through as the event
                            // code and recorded regardless of the turnstile link.
                            _ = Task.Run(() => EventoController.Add(null, e.Status, (int)GetTipoDeCredencialNoEvento(e.Method),
                                    serialEvento, modulo.modulo, (int)ModoPassagem.ENTRADA, $"FC", receptorSaida.numero, dataEvento, true, null,
                                    null, null, dispositivoValidacao?.id_local, dispositivoValidacao?.dispositivo, dispositivoValidacao?.morador_id_local,
                                    dispositivoValidacao?.morador_id));
                        }

                        // Reached on both validation paths with the final decision, even when no
                        // credential was found.
                        global::IntegradorVDSControlIdService.NamedPipes.PipeClient.CallNamedPipes(dataEvento, serialEvento, acessoAutorizado,
                        dispositivoValidacao, receptorSaida);
                        return acessoAutorizado;
                    }
                }
                throw new ArgumentException("Evento recebido nao teve tratamento!");
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, ip, LogTipo.APP, "Erro ao tratar evento: " + evento + "------" + ex.Message
                    + "------" + ex.StackTrace);
                return false;
            }
        }

        /// <summary>
        /// Decides whether the resource behind a loan exit is still out. The latest reservation is
        /// compared with the last sync time and the previous door event; e.g. reservation start
        /// 09:00, sync 10:00, door opened 10:05: 10:02 &lt;= 10:05, so false. Door opened 09:30:
        /// the reservation status decides. No reservation: true whenever the previous event was
        /// door open.
        /// </summary>
        private bool VerificarEmprestimoEmAndamento(int saidaId, DateTime dtEventoAnterior, string tipoEventoAnterior, string subtipoEventoAnterior)
        {
            using (var db = new IntegradorDbContext())
            {
                // The area with agrupador_tipo "3" linked to the exit; without one, the default id
                // is used and no reservation is expected to match.
                var recursoId = db.ReceptorSaidaArea.Where(x => x.receptor_saida_id == saidaId && x.area.agrupador_tipo == "3").Select(x => x.area_id).FirstOrDefault();

                var reservasRecurso = db.Reserva.Where(x => x.area == recursoId).OrderByDescending(x => x.dt_inicio);

                var reservaAtual = reservasRecurso.Select(x => new { x.status, x.dt_inicio }).FirstOrDefault();

                // The "s" format is the sortable pattern yyyy-MM-ddTHH:mm:ss; a missing parameter
                // row throws, which the caller's catch turns into a refused access.
                var lastConn = DateTime.ParseExact(db.Parametro.FirstOrDefault(x => x.chave == "ultima_sincronizacao").valor,
                    "s", CultureInfo.InvariantCulture);

                // The door event came more than two minutes after a sync that already covered this
                // reservation, so the synced status is treated as stale.
                if (reservaAtual != null && reservaAtual.dt_inicio <= lastConn && lastConn.AddMinutes(2) <= dtEventoAnterior)
                {
                    return false;
                }

                if (reservaAtual != null && reservaAtual.dt_inicio <= dtEventoAnterior && dtEventoAnterior <= lastConn)
                {
                    // The event lies between reservation start and last sync, so the synced status
                    // is current: still lent or overdue means in progress.
                    return reservaAtual != null && (reservaAtual.status == (int)ReservaStatus.EMPRESTADO || reservaAtual.status == (int)ReservaStatus.DEVOLUCAO_ATRASADA);
                }

                // The only caller passes DoorStatus/Open, so reaching here returns true.
                if (tipoEventoAnterior == "DoorStatus" && subtipoEventoAnterior == "Open")
                {
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Builds the device reply: "Seja bem vindo!" with 200 and "true" when authorized,
        /// otherwise "Usuário não autorizado" with 500 and "false"; each reply is logged.
        /// </summary>
        private ResponseBioT RetornoBioT(bool liberadoAcesso, int INTELBRAS_FACIAL)
        {
            ResponseBioT responseBioT;

            if (liberadoAcesso)
            {
                responseBioT = new ResponseBioT("Seja bem vindo!", 200, "true");
            }
            else
            {
                responseBioT = new ResponseBioT("Usuário não autorizado", 500, "false");
            }

            LogManager.Add(ModuloTipo.INTELBRAS_FACIAL, null, LogTipo.APP, $"Retorno: " + JsonConvert.SerializeObject(responseBioT));
            return responseBioT;
        }

        /// <summary>
        /// Maps the device's Method code to a credential type; unlisted codes are cast directly, so
        /// any integer becomes a TipoDispositivo of the same value.
        /// </summary>
        private TipoDispositivo GetTipoDeCredencialNoEvento(int tipoPassagem)
        {
            switch (tipoPassagem)
            {
                case 6:
                    return TipoDispositivo.BIOMETRIA;
                case 1:
                    return TipoDispositivo.TAG_PASSIVO;
                case 15:
                    return TipoDispositivo.FACIAL;
                case 0:
                    return TipoDispositivo.SENHA;
                case 14:
                    return TipoDispositivo.QRCODE;
                case 4:
                    return TipoDispositivo.ANONIMA;
                default:
                    return (TipoDispositivo)tipoPassagem;
            }
        }

        /// <summary>
        /// Rejects a repeat from the same IP and user within 30 seconds either side of the last
        /// accepted time; e.g. last 10:00:00, new 10:00:20 is discarded and 10:00:31 is accepted. A
        /// discarded event does not move the stored time.
        /// </summary>
        private bool ValidarEvento(string ip, string userId, DateTime dataEvento)
        {
            if (ultimosEventos.ContainsKey(ip))
            {

                if (ultimosEventos[ip]?.Item1 == userId)
                {
                    if (ultimosEventos[ip]?.Item3 == userId)
                    {
                        if (ultimosEventos[ip]?.Item2.AddSeconds(-30) <= dataEvento && ultimosEventos[ip]?.Item2.AddSeconds(30) >= dataEvento)
                        {
                            LogManager.Add(null, LogTipo.APP, "Evento para usuário: " + userId + " descartado, possível caso de evento múltiplo");
                            return false;
                        }
                    }
                }
            }

            ultimosEventos[ip] = new Tuple<string, DateTime, string>(userId, dataEvento, userId);

            return true;
        }

        /// <summary>
        /// Unrecognized types, including an empty or null string, fall back to ANONIMA.
        /// </summary>
        private int GetTipoDispositivo(string dispositivoDoEvento)
        {
            switch (dispositivoDoEvento)
            {
                case "Face":
                    return (int)TipoDispositivo.FACIAL;
                case "Card":
                    return (int)TipoDispositivo.CARTAO;
                case "PIN":
                    return (int)TipoDispositivo.SENHA;
                default:
                    return (int)TipoDispositivo.ANONIMA;
            }
        }

        /// <summary>
        /// Order matters: known credential types with an empty, "Desconhecido" or "-" user are
        /// refused first. e.g. ("Face","7") gives PASSAGEM, ("Desconhecido","7") falls through
        /// every check to OUTROS, and ("HTTP", anything) gives FORCANDO_ABERTURA.
        /// </summary>
        private int GetTipoEvento(string typeEvent, string userid)
        {
            // Caso não conheça o usuario em algum desses tipos de acesso, grava como acesso negado
            if (typeEvent == "Desconhecido" || typeEvent == "Card" || typeEvent == "Face" || typeEvent == "PIN")
            {
                if (string.IsNullOrEmpty(userid)
                    || userid == "Desconhecido"
                    || userid == "-")
                {
                    return (int)EventoTipoGeral.SEM_ACESSO;
                }
            }

            // Caso seja das opção de acesso e a identificação esteja ok grava acesso deferido
            if ((typeEvent == "Card" || typeEvent == "Face" || typeEvent == "PIN")
                && !string.IsNullOrEmpty(userid))
            {
                return (int)EventoTipoGeral.PASSAGEM;
            }

            if (typeEvent == "Break-in intrusion")
            {
                return (int)EventoTipoGeral.SEM_ACESSO;
            }
            else if (typeEvent == "Door Open Alarm" || typeEvent == "HTTP")
            {
                return (int)EventoTipoGeral.FORCANDO_ABERTURA;
            }
            else if (typeEvent == "Tamper Alarm")
            {
                return (int)EventoTipoGeral.SEM_ACESSO;
            }
            else
            {
                return (int)EventoTipoGeral.OUTROS;
            }
        }

        /// <summary>
        /// Converts Unix seconds to wall-clock time at the configured FUSO_HORARIO offset; e.g. 0
        /// with "-03:00" gives 1969-12-31 21:00:00 with Kind Unspecified. An unparsable offset
        /// throws ArgumentException, which trataEventoAcessControll catches to fall back to the
        /// event's Time string.
        /// </summary>
        public static DateTime ObterDataNoFusoCliente(long unixUtc)
        {
            var dateTime = DateTimeOffset.FromUnixTimeSeconds(unixUtc);

            if (!TimeSpan.TryParse(Integrador.GlobalVariables.FUSO_HORARIO, out var offset))
                throw new ArgumentException("Fuso horário inválido: " + Integrador.GlobalVariables.FUSO_HORARIO);

            return dateTime.ToOffset(offset).DateTime;
        }
    }
}
