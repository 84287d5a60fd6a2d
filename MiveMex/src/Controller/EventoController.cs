/*
 * Records access events from hardware modules in the local integration database and then acts on
 * each one. Add works out the event's general type, receptor, output, device and resident from
 * whatever the caller supplied, and looks up the rest. It saves the Evento and stamps the module's
 * last-event time. Afterwards it calls RegistrarPassagem to open or close an area stay,
 * TocarSomEvento to play an alert and, when asked, EnviarEvento to push the event to the web
 * service on a background task. GetEventoTipoGeral maps each module type's own event codes onto
 * the shared general codes, and each method opens its own IntegradorDbContext.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using MiveMex.WSAcesso;
using System;
using System.Linq;
using System.Collections.Concurrent;
using MiveMex.Model;
using System.Threading.Tasks;
using static MiveMex.Configuracoes;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using Evento = MiveMex.DB.Model.Evento;
using Modulo = MiveMex.DB.Model.Modulo;
using Ocorrencia = MiveMex.DB.Model.Ocorrencia;
using ReceptorSaida = MiveMex.DB.Model.ReceptorSaida;
using Visitante = MiveMex.DB.Model.Visitante;

namespace MiveMex.Controller
{
    /// <summary>
    /// Static entry point for storing events; it holds no state of its own beyond the serial-length
    /// constant and reads global settings from GlobalVariables.
    /// </summary>
    public static class EventoController
    {
        /// <summary>
        /// Length of the user ids that DispositivoControlIdRepository.GerarId hands out (from 5000000 on).
        /// </summary>
        private const int BIOMETRIC_L_UID_LENGTH = 7;

        /// <summary>
        /// Builds and stores one event. Optional ids passed by the caller skip their lookups. Any
        /// exception in the body is caught and logged against the module, so a caller never sees a
        /// failure and cannot tell whether the event was saved.
        /// </summary>
        public static void Add(int? tipoEventoGeral, int? tipoEvento, int tipoDispositivo, string serial, int moduloId, int numReceptor, string tipoReceptor,
            int numSaida, DateTime data, bool enviarEvento, IModulo modulo, bool carregarParametros = false, int? receptorId = null, int? receptorSaidaId = null,
            int? dispositivoIdLocal = null, int? dispositivoId = null, int? moradorIdLocal = null, int? moradorId = null, string descricao = null, long? idEventoEquipamento = null)
        {
            try
            {
                using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
                {
                    // The stored module row is loaded even when a live module is passed, because
                    // its type filters the receptor lookup and its last-event time is updated
                    // after the save.
                    Modulo moduloDB = integradorDbContext.Modulo.FirstOrDefault(x => x.modulo == moduloId);
                    Visitante visitante = null;
                    int moduloTipo = 0;
                    // The live module's type wins over the stored modulo_tipo_id. A stored null
                    // becomes 0.
                    if (modulo != null)
                    {
                        moduloTipo = (int)modulo.Tipo;
                    }
                    else
                    {
                        moduloTipo = moduloDB.modulo_tipo_id ?? 0;
                    }

                    Evento evento = new Evento();
                    // Events from an undefined device type are always classed as system events.
                    // Otherwise an explicit tipoEventoGeral wins, and only when it is null is the
                    // module-specific code translated, with a null tipoEvento passed as 0.
                    if(tipoDispositivo == (int)Enumeration.TipoDispositivo.NAO_DEFINIDO)
                    {
                        evento.tipo = (int)Enumeration.EventoTipoGeral.SISTEMA;
                    }
                    else
                    {
                        evento.tipo = tipoEventoGeral ?? GetEventoTipoGeral((Enumeration.ModuloTipo)moduloTipo, tipoEvento ?? 0);
                    }
                    evento.id_equipamento = idEventoEquipamento;
                    evento.dispositivo_tipo = tipoDispositivo;
                    evento.serial = serial;
                    evento.modulo = moduloId;
                    evento.receptor = numReceptor;
                    evento.receptor_tipo = tipoReceptor;
                    evento.saida = numSaida;
                    evento.chave = descricao;
                    // Only for condominium 404, a device timestamp more than five hours away from
                    // the server time in either direction is replaced by the server time. For
                    // example, with a server time of 10:00 a device time of 16:00 becomes 10:00,
                    // while 14:00 is kept. Without a server time the device time is always kept.
                    if (GlobalVariables.ID_CONDOMINIO == 404)
                    {
                        if ((GlobalVariables.DATA_SERVIDOR.HasValue && GlobalVariables.DATA_SERVIDOR.Value.AddHours(5) < data) || (GlobalVariables.DATA_SERVIDOR.HasValue && GlobalVariables.DATA_SERVIDOR.Value.AddHours(-5) > data))
                        {
                            evento.data = GlobalVariables.DATA_SERVIDOR.Value;
                        }
                        else
                        {
                            evento.data = data;
                        }
                    }
                    else
                    {
                        evento.data = data;
                    }
                    // A caller-supplied receptor id is kept. Otherwise the first active receptor
                    // on this module with this number is used, and only catraca modules also
                    // require the receptor type to match.
                    receptorId = receptorId ?? integradorDbContext.Receptor.Where(
                        x => x.ativo &&
                        x.modulo_id == moduloId &&
                        x.receptor_numero == numReceptor &&
                        (moduloDB.modulo_tipo_id != (int)Enumeration.ModuloTipo.CATRACA || x.receptor_tipo == tipoReceptor)
                        ).Select(x => x.receptor).FirstOrDefault();
                    // The output is searched only under the receptor resolved above, so this
                    // lookup depends on that step.
                    receptorSaidaId = receptorSaidaId ?? integradorDbContext.ReceptorSaida.Where(
                        x => x.ativo &&
                        x.receptor_id == receptorId &&
                        x.numero == numSaida
                        ).Select(x => x.receptor_saida).FirstOrDefault();

                    // The device search runs when either id is missing. If it finds a device, it
                    // overwrites both device ids and the resident ids with that device's values.
                    // If it finds nothing, the caller's values stay.
                    if (!dispositivoIdLocal.HasValue || !dispositivoId.HasValue)
                    {
                        // Consulta quando não informados dispositivo
                        System.Linq.IQueryable<Dispositivo> dispositivos = integradorDbContext.Dispositivo.AsQueryable();

                        // Intelbras controllers, and Intelbras facial readers reading a card,
                        // treat Rfid and Mifare as interchangeable, so a stored device of either
                        // type can match.
                        if (moduloTipo == (int)MiveMex.Enumeration.ModuloTipo.INTELBRAS_CONTROLADORA ||
                            (moduloTipo == (int)MiveMex.Enumeration.ModuloTipo.INTELBRAS_FACIAL && (tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.Rfid || tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.Mifare))
                            )
                        {
                            dispositivos = dispositivos.Where(x => x.tipo_id == (int)MiveMex.Enumeration.TipoDispositivo.Rfid ||
                                                                   x.tipo_id == (int)MiveMex.Enumeration.TipoDispositivo.Mifare);
                        }
                        else
                        {
                            dispositivos = dispositivos.Where(x => x.tipo_id == tipoDispositivo);
                        }

                        // Outside Hikvision facial modules, a facial read or a 7-character serial
                        // is taken as a MoradorModulo user id rather than a device serial. For
                        // example, serial "5000123" takes this path even for a card read. The
                        // device is then found through that user's resident or visitor.
                        if ((tipoDispositivo == (int)Enumeration.TipoDispositivo.FACIAL || serial.Length == BIOMETRIC_L_UID_LENGTH) && moduloTipo != (int)Enumeration.ModuloTipo.HIKVISION_FACIAL)
                        {
                            MoradorModulo morMod = integradorDbContext.MoradorModulo.FirstOrDefault(x => x.userid.ToString() == serial.ToLower());

                            if (morMod == null)
                            {
                                // An always-false filter empties the query, so an unknown user id
                                // yields no device here instead of falling back to matching by
                                // serial.
                                dispositivos = dispositivos.Where(x => false);
                            }
                            else
                            {
                                dispositivos = dispositivos.Where(x => (morMod.morador_id_local.HasValue && morMod.morador_id_local == x.morador_id_local) || (morMod.visitante_id_local.HasValue && morMod.visitante_id_local == x.visitante_id_local));
                            }
                        }
                        else if (moduloTipo == (int)MiveMex.Enumeration.ModuloTipo.CONTROLADORA_CONTROLID && tipoDispositivo == (int)Enumeration.TipoDispositivo.FACIAL)
                        {
                            var seriaAux = serial.TrimStart('0');
                            dispositivos = dispositivos.Where(x => x.serial.EndsWith(seriaAux.ToLower()));
                        }
                        else
                        {
                            // Default match: case-insensitive serial equality, where a stored
                            // serial of the form "<serial>-suffix" also counts as equal. For
                            // example, stored "1234-2" matches a read of "1234", but stored
                            // "12345" does not.
                            dispositivos = dispositivos.Where(x => (x.serial.Contains("-") && x.serial.StartsWith(serial + "-") ? serial : x.serial).ToLower() == serial.ToLower());
                        }

                        // Active devices sort first, so an inactive record is returned only when
                        // no active one matches.
                        Dispositivo dispositivoAux = dispositivos.OrderBy(x => x.ativo ? 0 : 1).FirstOrDefault();

                        Dispositivo dispositivoAux2 = null;
                        // Second candidate, for facial and card reads outside Hikvision: an active
                        // device whose resident has a MoradorModulo user id equal to the serial.
                        // Card reads again accept Rfid or Mifare. The join goes through
                        // morador_id_local only, and the serial is compared as given, without the
                        // ToLower used above.
                        if (tipoDispositivo == (int)Enumeration.TipoDispositivo.FACIAL || tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.Rfid || tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.Mifare)
                        {
                            if (moduloTipo != (int)Enumeration.ModuloTipo.HIKVISION_FACIAL)
                            {
                                dispositivoAux2 = (from disp in integradorDbContext.Dispositivo
                                                   join dispControlId in integradorDbContext.MoradorModulo on disp.morador_id_local equals dispControlId.morador_id_local
                                                   where (tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.Rfid || tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.Mifare ? (disp.tipo_id == (int)MiveMex.Enumeration.TipoDispositivo.Mifare || disp.tipo_id == (int)MiveMex.Enumeration.TipoDispositivo.Rfid) : disp.tipo_id == tipoDispositivo) && dispControlId.userid.ToString() == serial && disp.ativo
                                                   select disp
                                       ).FirstOrDefault();
                            }
                        }

                        // Bravas, Intelbras controller and Guarita modules prefer the serial/type
                        // match and fall back to the user-id join. Every other module type prefers
                        // the join result and falls back to the serial/type match.
                        dispositivoAux = moduloTipo == (int)MiveMex.Enumeration.ModuloTipo.BRAVAS || moduloTipo == (int)MiveMex.Enumeration.ModuloTipo.INTELBRAS_CONTROLADORA || moduloTipo == (int)MiveMex.Enumeration.ModuloTipo.GUARITA ? dispositivoAux ?? dispositivoAux2 : dispositivoAux2 ?? dispositivoAux;

                        if (dispositivoAux != null)
                        {
                            dispositivoIdLocal = dispositivoAux.id_local;
                            dispositivoId = dispositivoAux.dispositivo;

                            moradorIdLocal = dispositivoAux.morador_id_local;
                            moradorId = dispositivoAux.morador_id;
                        }
                    }

                    // The device is reloaded by local id to check for a visitor. When no id was
                    // passed and the search found nothing, no device loads and the visitor step is
                    // skipped.
                    Dispositivo dispositivo = integradorDbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    if (dispositivo != null && dispositivo.visitante_id_local.HasValue)
                    {
                        visitante = integradorDbContext.Visitante.Where(x => x.id_local == dispositivo.visitante_id_local).FirstOrDefault();
                    }
                    // A visitor with an occurrence that is not finalized links the event to that
                    // occurrence's local and server ids. If several are open, FirstOrDefault takes
                    // one with no ordering.
                    if (visitante != null)
                    {
                        Ocorrencia ocor = integradorDbContext.Ocorrencia.Where(x => x.visitante_id_local == visitante.id_local && !x.finalizada).FirstOrDefault();
                        if (ocor != null)
                        {
                            evento.ocorrencia_id_local = ocor.id_local;
                            evento.ocorrencia_id = ocor.ocorrencia;
                        }
                    }

                    evento.receptor_id = receptorId;
                    evento.receptor_saida_id = receptorSaidaId;
                    // Exit-button events always use the configured button device, ignoring any
                    // device passed in or found by the search.
                    if (tipoDispositivo == (int)MiveMex.Enumeration.TipoDispositivo.BOTOEIRA)
                    {
                        evento.dispositivo_id_local = integradorDbContext.Dispositivo.FirstOrDefault(x => x.dispositivo == GlobalVariables.DISPOSITIVO_BOTOEIRA).id_local;
                        evento.dispositivo_id = GlobalVariables.DISPOSITIVO_BOTOEIRA;
                    }
                    else
                    {
                        evento.dispositivo_id_local = dispositivoIdLocal;
                        evento.dispositivo_id = dispositivoId;
                    }

                    // Resident ids come from the device search when it ran and found a device,
                    // otherwise from the caller. New events start unsynchronized and real-time;
                    // EnviarEvento flags them as synchronized once the web service accepts them.
                    evento.morador_id_local = moradorIdLocal;
                    evento.morador_id = moradorId;
                    evento.sincronizado = false;
                    evento.tempo_real = true;

                    integradorDbContext.Evento.Add(evento);
                    // The event is saved on its own before the module update, so it is already
                    // committed if the second save fails. EnviarEvento later reloads it by its
                    // id_local.
                    integradorDbContext.SaveChanges();

                    // The module's last-event time uses the local clock, not the event's possibly
                    // corrected data, and the module is marked for sync.
                    moduloDB.data_ultimo_evento = DateTime.Now;
                    moduloDB.sincronizado = false;
                    integradorDbContext.SaveChanges();

                    // The stay is registered with the stored event time and resident, which may be
                    // the server-corrected time and the resident found by the device search.
                    RegistrarPassagem(evento.morador_id_local, evento.morador_id, receptorSaidaId, evento.data);

                    // A missing output is passed as 0, which plays a sound only if an output row
                    // with id 0 has som_evento set.
                    TocarSomEvento(receptorSaidaId ?? 0, carregarParametros);

                    // Sending runs on a background task after everything is saved, so Add returns
                    // without waiting for the web service.
                    if (enviarEvento)
                    {
                        EnviarEvento(evento, modulo, carregarParametros);
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(modulo, Enumeration.LogTipo.EXCECAO, "Erro ao salvar evento " + LogManager.GetExceptionDetails(ex), DateTime.Now);
            }
        }

        /// <summary>
        /// Sends one event to the web service, fire-and-forget. The work runs inside
        /// Task.Factory.StartNew and the Task is not returned, so callers cannot await it or see
        /// its errors; exceptions inside are logged with the module.
        /// </summary>
        public static void EnviarEvento(Evento evento, IModulo modulo = null, bool carregarParametros = false)
        {
            Task.Factory.StartNew(() =>
            {
                using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
                {
                    WSAcessoV3 ws = new WSAcessoV3();
                    try
                    {
                        // The token is read from the config file on every send, so a changed token
                        // takes effect without a restart.
                        string token = Util.ReadFromJsonFile<Config>(GlobalVariables.CONFIG_PATH).Token;

                        using (IntegradorDbContext dbContext = new IntegradorDbContext())
                        {
                            string ip = null;
                            // The request IP comes from the live module when one is passed.
                            // Otherwise it comes from the stored module with the event's module
                            // number.
                            if (modulo == null)
                            {
                                ip = integradorDbContext.Modulo.Where(x => x.modulo == evento.modulo).Select(x => x.ip).FirstOrDefault();
                            }
                            else
                            {
                                ip = modulo.Ip;
                            }

                            // Only when salvaEvento returns true is the row reloaded by id_local
                            // in this task's own context and flagged as synchronized. The evento
                            // passed in may belong to a context that is already disposed, as it
                            // does when Add calls this. On false the row stays unsynchronized.
                            if (ws.salvaEvento(new Requisicao()
                            {
                                token = token,
                                ip = ip
                            }, DBModelWebServiceParser.ParseEvento(evento)))
                            {
                                evento = integradorDbContext.Evento.FirstOrDefault(x => x.id_local == evento.id_local);
                                evento.sincronizado = true;
                                integradorDbContext.SaveChanges();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(modulo, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                    }
                }
            });
        }

        /// <summary>
        /// Plays the alert sound for an output only when the sound setting is on, that output's
        /// som_evento flag is set, and equipment connection is enabled. Every error is logged,
        /// never thrown.
        /// </summary>
        public static void TocarSomEvento(int saidaId, bool carregarParametros)
        {
            try
            {
                bool somEvento = false;
                // With carregarParametros set, Som_Evento is read fresh from the config file
                // instead of the cached global value.
                if (carregarParametros)
                {
                    somEvento = Util.ReadFromJsonFile<Config>(GlobalVariables.CONFIG_PATH).Som_Evento;
                }
                else
                {
                    somEvento = GlobalVariables.Som_Evento;
                }

                if (!somEvento)
                {
                    return;
                }

                using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
                {
                    // When no output row has this id, the projected flag defaults to false and
                    // nothing plays.
                    if (integradorDbContext.ReceptorSaida.Where(x => x.receptor_saida == saidaId).Select(x => x.som_evento).FirstOrDefault() && GlobalVariables.Conectar_equipamentos)
                    {
                        try
                        {
                            // The wave file is expected in a Resources folder beside the entry
                            // assembly. SoundPlayer.Play plays on its own thread, so this call
                            // does not wait for the sound to finish.
                            System.Media.SoundPlayer player = new System.Media.SoundPlayer(System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetEntryAssembly().Location) + "\\Resources\\alerta_evento.wav");
                            player.Play();
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Tracks a resident's stay in an area. An entry output opens a Passagem and an exit output
        /// closes the latest open one. Each missing prerequisite (resident, output, area, access
        /// marking) logs an information entry and returns without writing.
        /// </summary>
        private static void RegistrarPassagem(int? moradorIdLocal, int? moradorId, int? saidaId, DateTime dtEvento)
        {
            if (!moradorIdLocal.HasValue)
            {
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Registro de passagem - Evento sem morador");
                return;
            }

            if (!saidaId.HasValue)
            {
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Registro de passagem - Evento sem saída");
                return;
            }

            using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
            {
                ReceptorSaida receptorSaida = integradorDbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == saidaId);

                // Only outputs linked to an area and flagged marca_acesso record stays.
                if (!receptorSaida.area_id.HasValue)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Registro de passagem - Evento sem área");
                    return;
                }

                if (!receptorSaida.marca_acesso)
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Registro de passagem - Saída não marca acesso");
                    return;
                }

                // Direction "E" always opens a new stay without checking for an open one, so two
                // entries in a row leave two open records.
                if (receptorSaida.direcao == "E")
                {
                    Passagem passagem = new Passagem();
                    passagem.area_id = receptorSaida.area_id.Value;
                    passagem.morador_id_local = moradorIdLocal;
                    passagem.morador_id = moradorId;
                    passagem.dt_entrada = dtEvento;
                    passagem.dt_insert = DateTime.Now;
                    passagem.sincronizado = false;

                    integradorDbContext.Passagem.Add(passagem);
                    integradorDbContext.SaveChanges();
                }
                else if (receptorSaida.direcao == "S")
                {
                    // Direction "S" closes this resident's most recent open stay by entry time, in
                    // any area, because the query does not filter by area_id. For example, with
                    // open stays entered at 08:00 in area 1 and 09:00 in area 2, an exit closes
                    // the 09:00 one.
                    Passagem passagem = integradorDbContext.Passagem.Where(x => x.morador_id_local == moradorIdLocal && !x.dt_saida.HasValue).OrderByDescending(x => x.dt_entrada).FirstOrDefault();

                    if (passagem == null)
                    {
                        // The log message reads the area name through the output's area navigation
                        // property.
                        LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Registro de passagem - Saída do morador " + moradorIdLocal.ToString() + " da área " + receptorSaida.area.nome + ", porém não há registro de entrada.");
                        return;
                    }

                    passagem.dt_saida = dtEvento;
                    passagem.dt_update = DateTime.Now;
                    passagem.sincronizado = false;

                    integradorDbContext.SaveChanges();
                }
                else
                {
                    // Any direction other than "E" or "S" is only logged; no stay changes.
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Registro de passagem - Direção da saída " + saidaId.ToString() + " inválida");
                }
            }
        }

        /// <summary>
        /// Translates a module type's own event code into a general event code. Codes not listed,
        /// and module types without their own table, pass through with their numeric value
        /// unchanged. A result therefore names an EventoTipoGeral only when it is listed here or
        /// happens to share that number.
        /// </summary>
        public static int GetEventoTipoGeral(Enumeration.ModuloTipo moduloTipo, int eventoTipo)
        {
            switch (moduloTipo)
            {
                // Guarita maps entry, exit, button and release codes one-to-one.
                case Enumeration.ModuloTipo.GUARITA:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.ENTRADA:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        case (int)Enumeration.EventoTipo.SAIDA:
                            return (int)Enumeration.EventoTipoGeral.SAIDA;
                        case (int)Enumeration.EventoTipo.BOTAO:
                            return (int)Enumeration.EventoTipoGeral.BOTAO;
                        case (int)Enumeration.EventoTipo.LIBERACAO:
                            return (int)Enumeration.EventoTipoGeral.LIBERACAO;
                        default:
                            return eventoTipo;
                    }
                // Biometria maps unreleased biometric reads and entries. Its other codes pass
                // through.
                case Enumeration.ModuloTipo.BIOMETRIA:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.BIOMETRIA_SEM_LIBERACAO:
                            return (int)Enumeration.EventoTipoGeral.BIOMETRIA_SEM_LIBERACAO;
                        case (int)Enumeration.EventoTipo.ENTRADA:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        default:
                            return eventoTipo;
                    }
                // For catracas an ambiguous biometric event is counted as an exit.
                case Enumeration.ModuloTipo.CATRACA:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.ENTRADA:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        case (int)Enumeration.EventoTipo.LIBERACAO:
                            return (int)Enumeration.EventoTipoGeral.LIBERACAO;
                        case (int)Enumeration.EventoTipo.BOTAO:
                            return (int)Enumeration.EventoTipoGeral.BOTAO;
                        case (int)Enumeration.EventoTipo.CATRACA_BIOMETRIA_AMBIGUO:
                            return (int)Enumeration.EventoTipoGeral.SAIDA;
                        default:
                            return eventoTipo;
                    }
                // These module types have no table, and their codes pass through unchanged.
                case Enumeration.ModuloTipo.SERVIDOR:
                    return eventoTipo;
                // ControlId: an HTTP notification counts as an entry, an invalid biometric read as
                // an unreleased read, and an invalid card type as antipassback.
                case Enumeration.ModuloTipo.CONTROLADORA_CONTROLID:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.CONTROLID_HTTP_NOTIFICATION_EVENT:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        case (int)Enumeration.EventoTipo.BIOMETRIA_INVALIDA:
                            return (int)Enumeration.EventoTipoGeral.BIOMETRIA_SEM_LIBERACAO;
                        case (int)Enumeration.EventoTipo.TIPO_CARTAO_INVALIDO:
                            return (int)Enumeration.EventoTipoGeral.ANTIPASSBACK;
                        default:
                            return eventoTipo;
                    }
                case Enumeration.ModuloTipo.IMPRESSORA:
                    return eventoTipo;
                case Enumeration.ModuloTipo.LEITOR_COD_BARRAS:
                    return eventoTipo;
                case Enumeration.ModuloTipo.ACURA:
                    return eventoTipo;
                case Enumeration.ModuloTipo.INTELBRAS_CAMERA:
                    return eventoTipo;
                case Enumeration.ModuloTipo.INTELBRAS_BIOMETRIA:
                    return eventoTipo;
                // Intelbras controller: every entry variant counts as ENTRADA, including the
                // aborted, invalid and unrecognised-biometric ones.
                case Enumeration.ModuloTipo.INTELBRAS_CONTROLADORA:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.ACESSO_LIBERADO:
                        case (int)Enumeration.EventoTipo.ENTRADA_CARTAO_ABORTADA:
                        case (int)Enumeration.EventoTipo.ENTRADA_CARTAO_MATIVO:
                        case (int)Enumeration.EventoTipo.ENTRADA_CARTAO_NIVEL_SEGURANCA:
                        case (int)Enumeration.EventoTipo.ENTRADA_CARTAO_SENHA:
                        case (int)Enumeration.EventoTipo.ENTRADA_INVALIDO:
                        case (int)Enumeration.EventoTipo.ENTRADA_LIBERADO:
                        case (int)Enumeration.EventoTipo.ENTRADA_PINDURESS:
                        case (int)Enumeration.EventoTipo.ENTRADA_SENHA_APENAS:
                        case (int)Enumeration.EventoTipo.ENTRADA_SENSOR_BIOMETRIA:
                        case (int)Enumeration.EventoTipo.MANIFESTACAO_TOCARANDO:
                        case (int)Enumeration.EventoTipo.ACESSO_TOPACART_LIBERADO:
                        case (int)Enumeration.EventoTipo.ENTRADA_HTTP_NOTIFICATION_EVENT:
                        case (int)Enumeration.EventoTipo.ENTRADA_BIOMETRIA_N_RECONHECIDA:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        // Only an aborted exit card and an exit access count as SAIDA.
                        case (int)Enumeration.EventoTipo.SAIDA_CARTAO_ABORTADA:
                        case (int)Enumeration.EventoTipo.ACESSO_PARA_SAIDA:
                            return (int)Enumeration.EventoTipoGeral.SAIDA;
                        case (int)Enumeration.EventoTipo.BIOMETRIA_N_RECONHECIDA:
                            return (int)Enumeration.EventoTipoGeral.BIOMETRIA_SEM_LIBERACAO;
                        default:
                            return eventoTipo;
                    }
                // Hikvision facial codes fall into three groups: accepted reads and button or
                // remote openings are entries, rejected or unregistered reads are unreleased
                // reads, and exit codes are exits.
                case Enumeration.ModuloTipo.HIKVISION_FACIAL:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.EVENTO_CARTAO_LEGAL:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_LEGAL:
                        case (int)Enumeration.EventoTipo.EVENTO_SENHA_LEGAL:
                        case (int)Enumeration.EventoTipo.EVENTO_ACESSO_LIBERADO:
                        case (int)Enumeration.EventoTipo.EVENTO_NAO_INDEVIDO:
                        case (int)Enumeration.EventoTipo.EVENTO_MOBILE_LIBERADO:
                        case (int)Enumeration.EventoTipo.EVENTO_ACESSO_COM_CARTAO_LEGAL:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_COM_CARTAO_LEGAO:
                        case (int)Enumeration.EventoTipo.EVENTO_EXCECAO_FRANCA_PORTA:
                        case (int)Enumeration.EventoTipo.EVENTO_MOBILE_NFC:
                        case (int)Enumeration.EventoTipo.EVENTO_BOTAO_PRESSIONADO:
                        case (int)Enumeration.EventoTipo.EVENTO_COMERCIAL_LEGAL:
                        case (int)Enumeration.EventoTipo.EVENTO_CARTAO_LEGAL_NAO_DOMICILIADO:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_LEGAL_NAO_DOMICILIADO:
                        case (int)Enumeration.EventoTipo.EVENTO_DIGITAL_LEGAL:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        case (int)Enumeration.EventoTipo.EVENTO_SENHA_INVALIDA:
                        case (int)Enumeration.EventoTipo.EVENTO_CARTAO_INVALIDO:
                        case (int)Enumeration.EventoTipo.EVENTO_ACESSO_COM_CARTAO_INVALIDO:
                        case (int)Enumeration.EventoTipo.EVENTO_PRIMEIRO_ACESSO_NECESSITA_AUTORIZACAO:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_INVALIDA:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_COM_CARTAO_INVALIDO:
                        case (int)Enumeration.EventoTipo.EVENTO_CARTAO_VENCIDO:
                        case (int)Enumeration.EventoTipo.EVENTO_DICOTOMICO:
                        case (int)Enumeration.EventoTipo.EVENTO_DIGITAL_INVALIDA:
                        case (int)Enumeration.EventoTipo.EVENTO_CARTAO_SEM_PERMISSAO:
                        case (int)Enumeration.EventoTipo.EVENTO_CARTAO_FORA_HORARIO:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_FORA_HORARIO:
                        case (int)Enumeration.EventoTipo.EVENTO_SENHA_COM_CARTAO_INVALIDA:
                        case (int)Enumeration.EventoTipo.EVENTO_DIGITAL_COM_CARTAO_INVALIDA:
                        case (int)Enumeration.EventoTipo.EVENTO_FACE_NAO_CADASTRADA:
                            return (int)Enumeration.EventoTipoGeral.BIOMETRIA_SEM_LIBERACAO;
                        // Exit button, remote exit and a valid exit read count as SAIDA.
                        case (int)Enumeration.EventoTipo.EVENTO_SAIDA_LEGAL:
                        case (int)Enumeration.EventoTipo.EVENTO_BOTAO_SAIDA:
                        case (int)Enumeration.EventoTipo.EVENTO_SAIDA_REMOTA:
                            return (int)Enumeration.EventoTipoGeral.SAIDA;
                        default:
                            return eventoTipo;
                    }
                case Enumeration.ModuloTipo.ARQUIVO:
                    return eventoTipo;
                case Enumeration.ModuloTipo.INTELBRAS_FACIAL:
                    return eventoTipo;
                case Enumeration.ModuloTipo.VIRDI_BIOMETRIA:
                    return eventoTipo;
                case Enumeration.ModuloTipo.VIRDI_CONTROLADORA:
                    return eventoTipo;
                case Enumeration.ModuloTipo.MOTOROLA_CAMERA:
                    return eventoTipo;
                // Intelbras MIP1000: the irregular and reverse passage codes count as entries,
                // line changes as exits, and invalid or blocked biometrics as unreleased reads.
                case Enumeration.ModuloTipo.INTELBRAS_MIP1000:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.PASSADO_IRREGULAR:
                        case (int)Enumeration.EventoTipo.UNI_MAIS_15_SEG:
                        case (int)Enumeration.EventoTipo.UNI_REVERSO:
                        case (int)Enumeration.EventoTipo.DUPLO_MAIS_20_SEG:
                        case (int)Enumeration.EventoTipo.DUPLO_MAIS_5_MIN_REV:
                        case (int)Enumeration.EventoTipo.DUPLO_MAIS_30_SEG:
                        case (int)Enumeration.EventoTipo.DUPLO_REVERSO:
                        case (int)Enumeration.EventoTipo.MAIS_UM_ITEM_PASSADO:
                        case (int)Enumeration.EventoTipo.TRIPLO_REVERSO:
                        case (int)Enumeration.EventoTipo.QUADRUPLO_REVERSO:
                        case (int)Enumeration.EventoTipo.TRIPLO_MAIS_20_SEG:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        case (int)Enumeration.EventoTipo.ALTERACOES_LINHA:
                        case (int)Enumeration.EventoTipo.ALTERACOES_LINHA2:
                            return (int)Enumeration.EventoTipoGeral.SAIDA;
                        case (int)Enumeration.EventoTipo.BIOMETRIA_INVALIDA_SEM_LIBERACAO:
                        case (int)Enumeration.EventoTipo.BIOMETRIA_INVALIDA_BLOQUEADO:
                            return (int)Enumeration.EventoTipoGeral.BIOMETRIA_SEM_LIBERACAO;
                        default:
                            return eventoTipo;
                    }
                // Bravas: the irregular, multi-passage and reverse codes count as entries, an
                // invalid biometric read as an unreleased read, and a valid badge as an exit.
                case Enumeration.ModuloTipo.BRAVAS:
                    switch (eventoTipo)
                    {
                        case (int)Enumeration.EventoTipo.ELEVADOR_IRREGULAR:
                        case (int)Enumeration.EventoTipo.DUPLO_MAIS_20s:
                        case (int)Enumeration.EventoTipo.TRIPLO_MAIS_20s:
                        case (int)Enumeration.EventoTipo.MAIS_UM_EM_ITEM_PASSADO:
                        case (int)Enumeration.EventoTipo.ELEVADOR_IRREGULARES:
                        case (int)Enumeration.EventoTipo.UNI_REVERSO:
                            return (int)Enumeration.EventoTipoGeral.ENTRADA;
                        case (int)Enumeration.EventoTipo.BIOMETRIA_INVALIDA:
                            return (int)Enumeration.EventoTipoGeral.BIOMETRIA_SEM_LIBERACAO;
                        case (int)Enumeration.EventoTipo.CRACHA_LEGAL:
                            return (int)Enumeration.EventoTipoGeral.SAIDA;
                        default:
                            return eventoTipo;
                    }
                // Module types not listed, including unknown values such as a stored type of 0,
                // return the code unchanged.
                default:
                    return eventoTipo;
            }
        }
    }
}
