/*
 * Polls a remote plate-recognition HTTP API for one camera and turns new readings of registered,
 * active plates into stored events, reporting connection status as it goes. KeepAlive starts two
 * background loops. ConsultarEventos calls ConsultarPlacas about every 10 seconds and records
 * events. The other loop reports status from `conectado` every minute and prunes the list of
 * recent readings. `conectado` is written by ConsultarPlacas and read by the status loop. The
 * static `ultimosEventos` list, guarded by a lock, filters repeated readings of the same plate.
 * Dispose sets a flag that ends both loops after their current pass.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Model;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Support;
using Npgsql;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Script.Serialization;

namespace Integrador.Controller.Monuv
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public class MonuvController
    {
        private Model.Monuv monuv { get; set; }
        private bool conectado;

        /// <summary>
        /// Static, so it is shared by every instance: the same plate read by two cameras within 15
        /// seconds is recorded once.
        /// </summary>
        private static List<Tuple<string, DateTime>> ultimosEventos = new List<Tuple<string, DateTime>>();

        private static readonly object ultimosEventosLock = new object();

        private bool encerrarConsulta = false;

        /// <summary>
        /// Makes the connected or disconnected log line appear once per change; it starts true, so
        /// the first connected pass logs.
        /// </summary>
        private bool mostrarLog = true;

        public MonuvController(Model.Monuv monuv)
        {
            this.monuv = monuv;
        }

        /// <summary>
        /// Filled by JavaScriptSerializer from the snake_case JSON names; every field is a string,
        /// and created_at is parsed later.
        /// </summary>
        public class Message
        {
            public string camera_id { get; set; }
            public string created_at { get; set; }
            public string confidence { get; set; }
            public string plate_number { get; set; }
        }

        public class ResponsePlate
        {
            public List<Message> message { get; set; }
        }

        public Model.Monuv GetMonuv()
        {
            return monuv;
        }
        
        private void ConsultarEventos()
        {
            Task.Factory.StartNew(async () =>
            {
                while (!encerrarConsulta)
                {
                    ResponsePlate eventos = await ConsultarPlacas();

                    // Null means the request failed or returned a non-success status.
                    if (eventos == null)
                    {
                        LogManager.Add(GetMonuv(), LogTipo.Warning, $"Não foi possivel obter eventos do Monuv", DateTime.Now);                        
                    }
                    else if (eventos.message != null && eventos.message.Any())
                    {
                        using (var db = new IntegradorDbContext())
                        {
                            foreach (var eventoMonuv in eventos.message)
                            {
                                // created_at is parsed here with DateTime.Parse, and with
                                // DateTimeOffset.Parse for dataOcorrencia, so the duplicate check
                                // and the stored event time can differ when the string carries an
                                // offset. A malformed value skips the event.
                                DateTime dataEvento;
                                if (DateTime.TryParse(eventoMonuv.created_at, out dataEvento) && ValidarEvento(eventoMonuv.plate_number, dataEvento))
                                {
                                    // ValidarEvento has already run, so an unregistered plate is
                                    // still added to the recent list, and its "descartado" log
                                    // appears once per 15-second window. Only active devices of
                                    // type 9 filtered by WhereCondominioId for ID_CONDOMINIO and
                                    // COND_PAI whose serial equals the plate produce an event.
                                    if (db.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Any(x => x.ativo && x.tipo_id == 9 && x.serial == eventoMonuv.plate_number))
                                    {
                                        // Each event uses device type 9 and fixed receptor and
                                        // output 1, is flagged for web delivery, and is followed
                                        // by its own hub refresh.
                                        EventoController.Add(
                                            tipoEventoGeral: 1,
                                            tipoEvento: null,
                                            tipoDispositivo: 9,
                                            serial: eventoMonuv.plate_number,
                                            moduloId: GetMonuv().ModuloId,
                                            numReceptor: 1,
                                            tipoReceptor: "CAM 1",
                                            numSaida: 1,
                                            data: DateTimeOffset.Parse(eventoMonuv.created_at).DateTime,
                                            enviarEventoWeb: true,
                                            modulo: GetMonuv()
                                        );

                                        IntegradorHub.AtualizarEventos();
                                    }
                                    else
                                    {
                                        LogManager.Add(GetMonuv(), LogTipo.KeepAlive, "Evento para placa: " + eventoMonuv.plate_number + " descartado", DateTime.Now);
                                    }
                                }
                            }
                        }
                    }
                    // The pause starts after processing, so polls are 10 seconds plus the request
                    // and database time apart.
                    Thread.Sleep(10000);
                }
            });
        }

        public async Task<ResponsePlate> ConsultarPlacas()
        {
            // The query window runs from 3 minutes before to 3 minutes after now, and is polled
            // every 10 seconds, so the same detection is returned many times; ValidarEvento
            // filters the repeats. The date part is taken from the same shifted time, so a window
            // crossing midnight spans two dates. %20 is the encoded space between
            // date and time.
            string dataInicio = $"{DateTime.Now.AddMinutes(-3).ToString("yyyy-MM-dd")}%20{DateTime.Now.AddMinutes(-3).ToString("HH:mm")}";

            string dataFim = $"{DateTime.Now.AddMinutes(3).ToString("yyyy-MM-dd")}%20{DateTime.Now.AddMinutes(3).ToString("HH:mm")}";

            try
            {
                using (HttpClient client = new HttpClient())
                {
                    JavaScriptSerializer jss = new JavaScriptSerializer();

                    // The camera is chosen by Indice and the request is authorised by Digest, both
                    // sent as query parameters.
                    string url = $"https://ai-results.api.monuv.com.br/api/v1/get_lpr_by_camid_date?camID={GetMonuv().Indice}&date={dataInicio}&digest={GetMonuv().Digest}&end_date={dataFim}";

                    HttpResponseMessage response = await client.GetAsync(url);

                    if (response.IsSuccessStatusCode)
                    {                         
                        string responseContent = await response.Content.ReadAsStringAsync();
                        var ResponsePlate = jss.Deserialize<ResponsePlate>(responseContent);
                        // A successful status alone marks the service as connected, even if the
                        // body deserialises to null; a null message list is then skipped in the loop.
                        conectado = true;
                        return ResponsePlate;
                    }
                    else
                    {
                        LogManager.Add(GetMonuv(), LogTipo.Warning, $"Erro ao enviar requisição: {response.StatusCode}");
                        conectado = false;
                        return null;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(GetMonuv(), LogTipo.Warning, $"Erro ao obter evento do Movit: {ex.Message} ----- {ex.StackTrace}");
                conectado = false;
                return null;
            }
        }

        /// <summary>
        /// Polling is started first. The status loop checks `conectado` at once, so its first pass
        /// can report Reconectando before any poll has finished.
        /// </summary>
        public void KeepAlive()
        {
            ConsultarEventos();
            Task.Factory.StartNew(async () =>
            {
                do
                {
                    if (conectado)
                    {
                        ModuloController.AddLogModuloStatus(GetMonuv(), ModuloStatus.Conectado);

                        if (mostrarLog)
                        {
                            mostrarLog = false;
                            LogManager.Add(GetMonuv(), LogTipo.Info, "Conectado a API Monuv");
                        }
                    }
                    else
                    {
                        ModuloController.AddLogModuloStatus(GetMonuv(), ModuloStatus.Reconectando);

                        if (!mostrarLog)
                        {
                            mostrarLog = true;
                            LogManager.Add(GetMonuv(), LogTipo.Error, "Não foi possível conectar a API Monuv");
                        }
                    }
                    await Task.Delay(60000);

                    // A cada minuto expurgar lista so ultimos eventos para eventos com mais de 5 minutos
                    lock (ultimosEventosLock)
                    {
                        // Readings whose API time is more than 5 minutes before local now are
                        // dropped. ValidarEvento also removes entries older than 4 minutes, but
                        // only when it is called, so this pass keeps the list small when no
                        // readings arrive.
                        ultimosEventos = ultimosEventos.Where(x => x.Item2 >= DateTime.Now.AddMinutes(-5)).ToList();
                    }

                } while (!encerrarConsulta);
            });
        }

        public void Dispose()
        {
            encerrarConsulta = true;
        }

        /// <summary>
        /// Accepts a reading unless the same plate is already stored within 15 seconds either side.
        /// Only accepted readings are stored. With readings every 10 s, the one at 0 s is stored,
        /// the one at 10 s is rejected, and the one at 20 s is accepted because it is 20 s from the
        /// stored 0 s.
        /// </summary>
        private bool ValidarEvento(string placa, DateTime dateTime)
        {
            bool valid = false;
            lock (ultimosEventosLock)
            {
                if (!ultimosEventos.Any(x => (x.Item1 == placa) && (x.Item2.AddSeconds(-15) <= dateTime) && (x.Item2.AddSeconds(15) >= dateTime)))
                {
                    ultimosEventos.Add(new Tuple<string, DateTime>(placa, dateTime));
                    valid = true;
                }

                // Pruning runs after the check, against local now, so a reading whose API time is
                // more than 4 minutes old is stored and then removed again at once.
                foreach (var item in ultimosEventos.Where(x => x.Item2 <= DateTime.Now.AddMinutes(-4)).ToList())
                {
                    ultimosEventos.Remove(item);
                }
            }
            return valid;
        }
    }
}
