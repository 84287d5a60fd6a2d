/*
 * Receives access events pushed by facial-reader devices and turns accepted ones into stored
 * events, optional passage releases and refresh notifications. Event finds the active module by
 * the caller's IP. It resolves the exit from the event's port and side, and the resident and
 * device from the user id. For event codes 4, 7 and 9 it calls ValidarEventoBravas to drop repeats
 * within thirty seconds, then records the event. When resident, device and exit are all known it
 * releases a passage and may ask the local pipe server to write the device. AtualizarEventos then
 * tells that server to refresh events and visitor status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel.Activation;
using System.Threading.Tasks;
using Integrador;
using Integrador.Controller;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Newtonsoft.Json;

namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// Allowed lets the service run whether or not ASP.NET compatibility mode is switched on in the
    /// host.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    public class BravasService : IBravasService
    {
        /// <summary>
        /// Static, so all requests share it; it keeps one entry per device IP holding the last
        /// accepted user id, event time and exit number. Reads and writes go through the lock in
        /// ValidarEventoBravas.
        /// </summary>
        private static Dictionary<string, Tuple<string, DateTime, int>> ultimosEventos = new Dictionary<string, Tuple<string, DateTime, int>>();

        public void Event(Request @event)
        {
            using (var context = new IntegradorDbContext())
            {
                // Starts as an empty string so the error log in the catch still has a value if
                // GetIpRequest throws.
                string ip = "";
                try
                {
                    ip = RequestHelper.GetIpRequest();

                    // The null-conditional operators keep this log line from throwing; a null
                    // event or payload throws on the next line instead and is logged by the catch.
                    LogManager.Add(ModuloTipo.ControlidFacial, ip, LogTipo.informacao, $"Evento do tipo:{@event?.Event?.type_code}, numero do evento: {@event?.Event?.name_code} , recebido de usuário: {@event?.Event?.user}");

                    // Only type code "3" is processed; any other type is logged above and
                    // otherwise ignored.
                    if (@event.Event.type_code == "3")
                    {                        
                        // Events from an IP with no active module are logged and dropped before
                        // any database writes.
                        var modulo = context.Modulo.FirstOrDefault(x => x.ip == ip && x.ativo);

                        if (modulo == null)
                        {
                            LogManager.Add(ModuloTipo.ControlidFacial, ip, LogTipo.informacao, $"Recebido evento de equipamento com ip {ip}, porém não há equipamento com este ip ativo no sistema");
                            return;
                        }

                        // Zero means no device was found; it blocks the passage release further
                        // down.
                        int dispositivoId = 0;

                        // The event's target uuid is matched as the exit's port identifier, and
                        // its detail text is mapped to a direction; the result is null when no
                        // active exit matches.
                        var saida = GetReceptorSaida(@event.Event.target.uuid, @event.Event.detail);

                        // Residents are matched on user_uuid, while the duplicate check and the
                        // log lines use the separate user field.
                        var morador = Predicate.WhereCondominioId(context.MoradorModulo, GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI, null).Where(x => x.userid == @event.Event.user_uuid).FirstOrDefault();

                        //Como a leitora não passa a placa cadastrada, então ele procura o dispositivo que tem o morador relacionando na tabela de autorização de acesso e visitante
                        if(morador != null)
                            dispositivoId = context.Dispositivo.Where(x => x.visitante_id_local == morador.visitante_id_local && x.autorizacao_acesso_id_local == morador.autorizacao_acesso_id_local).Select(y => y.id_local).FirstOrDefault();

                        // A name code that is not numeric throws FormatException, which the catch
                        // logs; numeric codes other than the three handled cases fall through with
                        // nothing recorded.
                        switch (int.Parse(@event.Event.name_code))
                        {
                            //CODIGO 4 FECHADURA DISPARADA RELE 1 - LIBERAR PASSAGEM
                            case (int)TipoEventoBravas.LIBERARPASSAGEM:
                                // The date and time fields are joined and parsed with
                                // DateTime.Parse; the same string is parsed again for the stored
                                // event. Exit number 0 is used when no exit was found, and it
                                // still takes part in the duplicate key.
                                if (ValidarEventoBravas(ip, (int)DispositivoIntegradorTipo.Visitante, @event.Event.user, DateTime.Parse($"{@event.Event.date} {@event.Event.time}"), saida?.numero ?? 0))
                                {
                                    // The passage event stores the event's data payload, whereas
                                    // the other two cases store user_uuid.
                                    EventoController.Add(null,
                                                         int.Parse(@event.Event.name_code),
                                                         (int)DispositivoIntegradorTipo.Visitante,
                                                         @event.Event.data.ToString(),
                                                         modulo.modulo,
                                                         (int)OrigemTipo.Interno,
                                                         "BR",
                                                         saida?.numero ?? 0,
                                                         DateTime.Parse($"{@event.Event.date} {@event.Event.time}"),
                                                         true);

                                    LogManager.Add(ModuloTipo.ControlidFacial, ip, LogTipo.informacao, $"Evento para o usuário {@event.Event.user.ToString()}");

                                    //Habilita uma passagem no relé selecionado - em caso de veículo, o sistema SEMPRE escreve no relé SAIDA
                                    if (morador != null && dispositivoId != 0 && morador.visitante_id_local.HasValue && saida != null)
                                    {
                                        // A non-empty return from TratarPassagem is what triggers
                                        // the request to write the device.
                                        string retorno = VisitanteController.TratarPassagem(null, saida.receptor_saida, dispositivoId, true, false);

                                        if (!string.IsNullOrWhiteSpace(retorno))
                                        {
                                            string resposta = JsonConvert.SerializeObject(new Mensagem()
                                            {
                                                tipo = "EscreverDispositivo",
                                                parametro = new EscreverDispositivo()
                                                {
                                                    DispositivoIdLocal = dispositivoId
                                                }
                                            });
                                            // Sends the serialized message through the pipe
                                            // client, addressed to ".".
                                            NamedPipes.PipeClient.Start(".", resposta);
                                        }
                                    }

                                    // Runs for every accepted event, whether or not a passage was
                                    // released.
                                    AtualizarEventos();
                                }
                                break;

                            //CODIGO 7 BIOMETRIA LIDA COM SUCESSO
                            case (int)TipoEventoBravas.BIOMETRIAOK:
                                // The duplicate check is tagged with the Biometria type, but the
                                // event below is stored with the Monitoramento type.
                                if (ValidarEventoBravas(ip, (int)DispositivoIntegradorTipo.Biometria, @event.Event.user, DateTime.Parse($"{@event.Event.date} {@event.Event.time}"), saida?.numero ?? 0))
                                {
                                    EventoController.Add(null,
                                                         int.Parse(@event.Event.name_code),                                                         
                                                         (int)DispositivoIntegradorTipo.Monitoramento,
                                                         @event.Event.user_uuid.ToString(),
                                                         modulo.modulo,
                                                         (int)OrigemTipo.Interno,
                                                         "BR",
                                                         saida?.numero ?? 0,
                                                         DateTime.Parse($"{@event.Event.date} {@event.Event.time}"),
                                                         true);

                                    LogManager.Add(ModuloTipo.ControlidFacial, ip, LogTipo.informacao, $"Evento para o usuário {@event.Event.user.ToString()}");

                                    if (morador != null && dispositivoId != 0 && morador.visitante_id_local.HasValue && saida != null)
                                    {
                                        string retorno = VisitanteController.TratarPassagem(null, saida.receptor_saida, dispositivoId, true, false);

                                        if (!string.IsNullOrWhiteSpace(retorno))
                                        {
                                            string resposta = JsonConvert.SerializeObject(new Mensagem()
                                            {
                                                tipo = "EscreverDispositivo",
                                                parametro = new EscreverDispositivo()
                                                {
                                                    DispositivoIdLocal = dispositivoId
                                                }
                                            });
                                            NamedPipes.PipeClient.Start(".", resposta);
                                        }
                                    }

                                    AtualizarEventos();
                                }
                                break;

                            //CODIGO 9 USUÁRIO VISITANTE IDENTIFICADO
                            case (int)TipoEventoBravas.USUARIOIDENTIFICADO:
                                // Here the value passed as the device type is the event code
                                // itself; ValidarEventoBravas uses it only in its log message.
                                if (ValidarEventoBravas(ip, (int)TipoEventoBravas.USUARIOIDENTIFICADO, @event.Event.user, DateTime.Parse($"{@event.Event.date} {@event.Event.time}"), saida?.numero ?? 0))
                                {                                    
                                    EventoController.Add(null,
                                                         int.Parse(@event.Event.name_code),
                                                         (int)DispositivoIntegradorTipo.Visitante,
                                                         @event.Event.user_uuid.ToString(),
                                                         modulo.modulo,
                                                         (int)OrigemTipo.Interno,
                                                         "BR",
                                                         saida?.numero ?? 0,
                                                         DateTime.Parse($"{@event.Event.date} {@event.Event.time}"),
                                                         true);

                                    LogManager.Add(ModuloTipo.ControlidFacial, ip, LogTipo.informacao, $"Evento para o usuário {@event.Event.user.ToString()}");

                                    //Habilita uma passagem no relé selecionado - em caso de veículo, o sistema SEMPRE escreve no relé SAIDA
                                    if (morador != null && dispositivoId != 0 && morador.visitante_id_local.HasValue && saida != null)
                                    {
                                        string retorno = VisitanteController.TratarPassagem(null, saida.receptor_saida, dispositivoId, true, false);

                                        if (!string.IsNullOrWhiteSpace(retorno))
                                        {
                                            string resposta = JsonConvert.SerializeObject(new Mensagem()
                                            {
                                                tipo = "EscreverDispositivo",
                                                parametro = new EscreverDispositivo()
                                                {
                                                    DispositivoIdLocal = dispositivoId
                                                }
                                            });
                                            NamedPipes.PipeClient.Start(".", resposta);
                                        }
                                    }

                                    AtualizarEventos();
                                }
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged with its message and stack trace and not rethrown,
                    // so the caller sees the call complete normally.
                    LogManager.Add(ModuloTipo.ControlidFacial, ip, LogTipo.erro, $"Erro ao receber evento: {ex.Message}------{ex.StackTrace}");
                }
            }
        }

        /// <summary>
        /// Valida se o evento recebido do mesmo usuário e saída foi a menos de 30 segundos
        /// </summary>        
        public bool ValidarEventoBravas(string ip, int tipoDispositivo, string userId, DateTime dataEvento, int saidaNumero)
        {
            // The lock makes the read-compare-write on the shared dictionary atomic across
            // concurrent requests.
            lock (ultimosEventos)
            {
            // An event is dropped only when the same IP, user id and exit number all match the
            // stored entry; a difference in any one of them counts as a new event.
            if (ultimosEventos.ContainsKey(ip))
            {
                if (ultimosEventos[ip]?.Item1 == userId)
                {
                    if (ultimosEventos[ip]?.Item3 == saidaNumero)
                    {
                        // The window is inclusive on both ends. Example: stored 10:00:00, a repeat
                        // at 10:00:30 is dropped and one at 10:00:31 is accepted.
                        if (ultimosEventos[ip]?.Item2.AddSeconds(-30) <= dataEvento && ultimosEventos[ip]?.Item2.AddSeconds(30) >= dataEvento)
                        {
                            LogManager.Add(null, LogTipo.informacao, $"Evento para dispositivo do tipo {tipoDispositivo.ToString()} e user id {userId} descartado, possível caso de evento múltiplo");
                            // A dropped event leaves the stored entry unchanged, so the window
                            // stays anchored on the last accepted event. Example: accepted
                            // 10:00:00, repeats at 10:00:20 and 10:00:35; the first is dropped,
                            // and the second is 35 s from the anchor and accepted.
                            return false;
                        }
                    }
                }
            }

            // An accepted event replaces the IP's entry, so only the most recent accepted event
            // per device is remembered.
            ultimosEventos[ip] = new Tuple<string, DateTime, int>(userId, dataEvento, saidaNumero);
            return true;
            }
        }

        /// <summary>
        /// Maps the reader's side text to a direction code and returns the first active exit on a
        /// facial-reader module with that port identifier and direction, or null if none matches.
        /// </summary>
        public MiveMex.DB.Model.ReceptorSaida GetReceptorSaida(string portaAcionada, string direcaoAcionada)
        {
            string direcao = "";

            switch (direcaoAcionada)
            {
                // The inner side maps to "S" and the outer side to "E"; any other text, including
                // null, is compared to the direction column unchanged.
                case "Lado interno":
                    direcao = "S";
                    break;
                case "Lado externo":
                    direcao = "E";
                    break;
                default:
                    direcao = direcaoAcionada;
                    break;
            }

            // Opens its own context rather than using the caller's, and disposes it before the
            // caller uses the returned exit.
            using (var context = new IntegradorDbContext())
            {
                return context.ReceptorSaida.Where(x => x.ativo && x.direcao == direcao && x.identificador == portaAcionada && x.receptor.modulo.modulo_tipo_id == (int)ModuloTipo.ControlidFacial).FirstOrDefault();
            }
        }

        public void AtualizarEventos()
        {
            // The two notifications are sent on a background task that Event does not wait for, so
            // exceptions thrown inside it are not caught by Event's catch block.
            Task.Factory.StartNew(() =>
            {
                string resposta = JsonConvert.SerializeObject(new Mensagem()
                {
                    tipo = "AtualizarEventos",
                    parametro = null
                });
                NamedPipes.PipeClient.Start(".", resposta);

                // Sent after the events refresh on the same task, so the server receives the two
                // messages in that order.
                resposta = JsonConvert.SerializeObject(new Mensagem()
                {
                    tipo = "CarregarStatusVisitantes",
                    parametro = null
                });
                NamedPipes.PipeClient.Start(".", resposta);
            });
        }
    }
}
