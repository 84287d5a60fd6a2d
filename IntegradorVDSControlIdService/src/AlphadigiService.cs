/*
 * Serves the two web endpoints that plate-recognition camera modules call: plate events, which are
 * matched against registered plate devices to decide access and record an event, and heartbeats,
 * whose replies carry the next pending whitelist change or module command. Plates waiting to be
 * written live in one static list shared by all cameras, and each camera IP has at most one batch
 * of up to 10 plates awaiting confirmation. A batch is sent in a heartbeat reply, then confirmed
 * or refused in a later heartbeat, or treated as lost after 60 seconds; every one of these
 * outcomes ends in RegistrarEscrita, which updates the database and removes finished plates from
 * the pending list. Commands added through IncluirComandoNaLista are handed out on heartbeats, and
 * the answer to an "NR" command is posted to the web server in the background.
 */
using Integrador;
using Integrador.Controller;
using Integrador.Model;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using IntegradorVDSControlIdService.Support;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
using Util = MiveMex.Util;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ReceptorSaida = MiveMex.DB.Model.ReceptorSaida;
using MiveMex.Model;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Text;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.ServiceProcess;
using System.Threading.Tasks;
using System.Web.Script.Serialization;
using IntegradorVDSControlIdService.NamedPipes;

namespace IntegradorVDSControlIdService
{
    partial class AlphadigiService : IAlphadigiService
    {
        /// <summary>
        /// Plates waiting to be written to cameras, for every camera at once; heartbeat picks out
        /// one camera's entries by ipModulo. Entries leave the list only in RegistrarEscrita.
        /// Always accessed under lockPlacas.
        /// </summary>
        private static List<PlateModulo> ListPlacaParaEscrever = new List<PlateModulo>();
        /// <summary>
        /// Guards both ListPlacaParaEscrever and LotesAguardandoConfirmacao; ListComandos is locked
        /// on its own instance instead.
        /// </summary>
        private static readonly object lockPlacas = new object();
        /// <summary>
        /// At most one outstanding batch per camera IP; RegistrarLoteEnviado overwrites any earlier
        /// entry for the same IP.
        /// </summary>
        private static Dictionary<string, LotePlacasEnviado> LotesAguardandoConfirmacao = new Dictionary<string, LotePlacasEnviado>();
        /// <summary>
        /// Upper bound on plates in one add or delete reply.
        /// </summary>
        private const int TAMANHO_LOTE_PLACAS = 10;
        /// <summary>
        /// Age in seconds after which an unconfirmed batch is treated as lost by PodeEnviarLote and
        /// becomes eligible for resending.
        /// </summary>
        private const int TIMEOUT_CONFIRMACAO_SEGUNDOS = 60;
        /// <summary>
        /// Items are module id, command and a flag; lookups take only entries whose flag is false,
        /// and IncluirComandoNaLista always adds false. An entry is removed only after the camera
        /// answers an "NR" query.
        /// </summary>
        private static List<System.Tuple<int, ComandoModulo, bool>> ListComandos = new List<System.Tuple<int, ComandoModulo, bool>>();
        /// <summary>
        /// Instance serializer used for every JSON reply and log payload in this class.
        /// </summary>
        JavaScriptSerializer jss = new JavaScriptSerializer();


        /// <summary>
        /// Finds the active camera module by caller IP, normalizes the reported plate, looks up a
        /// plate device by serial and replies with "ok" or "no". Three outcomes: an active device
        /// goes through access authorization, an inactive device records denied event 167, and an
        /// unknown plate records event 30. An empty plate or "sem placa" skips all of this and gets
        /// a plain "OK". The finally block notifies the named pipe on every path, including error
        /// replies.
        /// </summary>
        public Stream Event(RequestAlpha AlphaEvent)
        {
            // The caller's IP is the only thing that identifies the module; it is also the key for
            // every log line.
            var ip = RequestHelper.GetIpRequest();
            bool liberado = false;
            DateTime? dtEvt = null;
            Dispositivo dispositivo = null;
            ReceptorSaida receptorSaida = null;
            try
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    // Logged on a background task so the camera reply is not delayed by the log
                    // write.
                    Task.Factory.StartNew(() =>
                    {
                        LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Evento recebido da lpr: \n" + jss.Serialize(AlphaEvent), DateTime.Now);
                    });


                    var modulo = db.Modulo.FirstOrDefault(x => x.ip == ip && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.ALPHADIGI);

                    if (modulo != null)
                    {
                        // A null or empty plate, or the "sem placa" marker in any letter case,
                        // skips every lookup; the request then ends with the plain "OK" reply
                        // after the using block.
                        if (!string.IsNullOrEmpty(AlphaEvent.AlarmInfoPlate.result.PlateResult.license) && AlphaEvent.AlarmInfoPlate.result.PlateResult.license.ToLower() != "sem placa")
                        {


                            var placaBruta = AlphaEvent.AlarmInfoPlate.result.PlateResult.license;
                            // Example: " abc-1d23 " becomes "ABC1D23" here and "ABC-1D23" on the
                            // next line.
                            var placaSemTraco = PadronizarPlaca(placaBruta);

                            var placaComTraco = FormatarPlacaComTraco(placaSemTraco);

                            // Serials are compared after removing spaces and uppercasing but keep
                            // their dashes, so both the dashed and undashed plate forms are tried.
                            // Ordering by ativo puts active devices first, so an active device
                            // wins over an inactive one with the same plate.
                            dispositivo = db.Dispositivo.WhereCondominioId(Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, null).Where(disp => disp.tipo_id == (int)TipoDispositivo.PLACA && (disp.serial.Trim().Replace(" ", "").ToUpper() == placaSemTraco || disp.serial.Trim().Replace(" ", "").ToUpper() == placaComTraco)).OrderBy(x => x.ativo ? 0 : 1).FirstOrDefault();
                            // The camera reports Unix seconds; GetTimeEvent turns them into local
                            // time.
                            dtEvt = GetTimeEvent(AlphaEvent.AlarmInfoPlate.result.PlateResult.timeStamp.Timeval.sec);
                            if (dispositivo != null && dispositivo.ativo)
                            {
                                // Exit number 1 of receptor 1 on this module, with both exit and
                                // receptor active. It must exist: its fields are read below
                                // without a null check, so a missing exit ends in the catch block
                                // with a 400 reply.
                                var receptor = db.ReceptorSaida.Where(x => x.numero == 1 && x.receptor.receptor_numero == 1 && x.receptor.modulo_id == modulo.modulo && x.receptor.ativo && x.ativo);
                                receptorSaida = receptor.FirstOrDefault();

                                // AcessoController makes the decision; its result becomes the
                                // reply's "ok" or "no".
                                liberado = AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.ALPHADIGI, null, ip, true);

                                if (liberado)
                                {
                                    // An access event is recorded only when access was granted.
                                    Integrador.Controller.EventoController.Add(0, null, 9, dispositivo.serial, modulo.modulo, 1, "CAM", 1, dtEvt.GetValueOrDefault(), true);
                                }

                                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Lpr - acesso autorizado: " + dispositivo.serial + ", receptor direcao " + receptorSaida.direcao + ", receptor_id: " + receptorSaida.receptor_saida, DateTime.Now);

                                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                                return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(RetornaAcesso(liberado))));
                            }
                            else if (dispositivo != null && !dispositivo.ativo)
                            {
                                // Event 167 carries the device, resident, visitor and access
                                // authorization ids so the denied attempt is tied to the plate's
                                // owner; liberado stays false, so the camera receives "no".
                                Integrador.Controller.EventoController.Add(167, null, 9, AlphaEvent.AlarmInfoPlate.result.PlateResult.license, modulo.modulo, 1, "CAM", 1, dtEvt.GetValueOrDefault(), true,
                                    null, null, null, dispositivo.id_local, dispositivo.dispositivo, dispositivo.morador_id_local, dispositivo.morador_id, null, null, default, default, dispositivo.visitante_id, dispositivo.visitante_id_local, dispositivo.autorizacao_acesso_id, dispositivo.autorizacao_acesso_id_local);

                                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Lpr - acesso negado: " + dispositivo.serial + " - dispositivo inativo", DateTime.Now);

                                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                                return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(RetornaAcesso(liberado))));
                            }

                            // Plate not registered as any device: event 30 is recorded, and since
                            // liberado is still false the camera receives "no".
                            Integrador.Controller.EventoController.Add(30, null, 9, AlphaEvent.AlarmInfoPlate.result.PlateResult.license, modulo.modulo, 1, "CAM", 1, dtEvt.GetValueOrDefault(), true);
                            LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Lpr - acesso autorizado: " + jss.Serialize(RetornaAcesso(liberado)), DateTime.Now);

                            WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                            return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(RetornaAcesso(liberado))));
                        }
                    }
                    else
                    {
                        // Requests from an IP with no active module of this type are refused with
                        // 400.
                        LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Recebido evento de modulo Alphadigi porém não existe um modulo com esse ip ativo no sistema.", DateTime.Now);
                        WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                        return new MemoryStream(Encoding.UTF8.GetBytes("Bad Request"));
                    }
                }

                // Reached only when the plate was empty or "sem placa".
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;
                return new MemoryStream(Encoding.UTF8.GetBytes("OK"));

            }
            catch (Exception ex)
            {
                // Any exception, including a failed time zone lookup or a missing exit, produces a
                // 400 reply.
                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.ERRO, "Erro ao Receber evento: " + ex.Message + "-----" + ex.StackTrace, DateTime.Now);
                WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                return new MemoryStream(Encoding.UTF8.GetBytes("Bad Request"));
            }
            finally
            {
                // Runs on every path; dispositivo and receptorSaida may still be null, and dtEvt
                // becomes DateTime.MinValue when the event time was never read.
                PipeClient.CallNamedPipes(dtEvt.GetValueOrDefault(), "", liberado, dispositivo, receptorSaida);
            }
        }

        /// <summary>
        /// Handles any confirmation in the heartbeat first. If the heartbeat carries no
        /// whitelist-query answer, it sends this camera's next plate batch, or, when no plates are
        /// pending, the first queued "NR" command. If it does carry that answer, it reports the
        /// count for the queued command. Every other path ends with the default reply.
        /// </summary>
        public Stream heartbeat(ReceiveHeartbeat Heartbeat)
        {
            var ip = RequestHelper.GetIpRequest();
            try
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    var moduloDb = db.Modulo.FirstOrDefault(x => x.ip == ip && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.ALPHADIGI);
                    if (moduloDb != null)
                    {
                        Task.Factory.StartNew(() =>
                        {
                            // Marks the module online on a background task.
                            LogManager.AddLogModuloStatus(new Alphadigi((ModuloTipo)moduloDb.modulo_tipo_id.Value, moduloDb.ip, moduloDb.porta.ToString(), ModuloStatus.ONLINE, moduloDb.validacao_online.GetValueOrDefault(), moduloDb.modulo), ModuloStatus.ONLINE);
                        });

                        // Must come before batch selection: a confirmation clears this IP's
                        // outstanding batch and removes finished plates, so this same heartbeat
                        // can already carry the next batch.
                        TratarConfirmacaoEscrita(ip, Heartbeat);

                        // Response_whiteList is present only when the camera is answering an
                        // earlier whitelist query.
                        if (Heartbeat.Response_whiteList == null)
                        {
                            BuscarUsuariosParaEscrever();
                            List<PlateModulo> placasParaModificar;
                            lock (lockPlacas)
                            {
                                // Snapshot taken under the lock; ordering by dt_referencia and
                                // then dispositivo_id_local sends the oldest changes first in a
                                // stable order.
                                placasParaModificar = ListPlacaParaEscrever
                                    .Where(x => x.ipModulo == ip)
                                    .OrderBy(x => x.dt_referencia)
                                    .ThenBy(x => x.dispositivo_id_local)
                                    .ToList();
                            }

                            if (placasParaModificar.Any())
                            {
                                // A batch sent less than 60 seconds ago is still awaited, so only
                                // the default reply goes out. While plates are pending, no command
                                // is handed out either.
                                if (!PodeEnviarLote(ip))
                                {
                                    return RespostaPadraoHeartbeat();
                                }

                                // Inserts and updates share one add message, and deletes go out
                                // only when no inserts or updates remain. Example: with 13 "I"/"U"
                                // and 4 "D" pending, replies carry 10 adds, then 3 adds, and then
                                // the 4 deletes, each after the previous batch is confirmed or
                                // times out.
                                var placasAdicionadasOuAlteradas = placasParaModificar.Where(x => x.ultima_operacao == "I" || x.ultima_operacao == "U").Take(TAMANHO_LOTE_PLACAS).ToList();
                                if (placasAdicionadasOuAlteradas.Any())
                                {
                                    var adicionarPlacas = placasAdicionadasOuAlteradas.Select(x => new AddPlate { carnum = x.carnum, endtime = x.endtime, startime = x.startime }).ToList();
                                    ObjectAddPlate add = new ObjectAddPlate
                                    {
                                        addWhiteList = new AddWhiteList
                                        {
                                            add_Data = adicionarPlacas
                                        }
                                    };

                                    // Recorded before replying so that the next heartbeat's
                                    // confirmation can be matched to this batch.
                                    RegistrarLoteEnviado(ip, placasAdicionadasOuAlteradas, false);
                                    return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(add)));
                                }

                                var placasDeletadas = placasParaModificar.Where(x => x.ultima_operacao == "D").Take(TAMANHO_LOTE_PLACAS).ToList();
                                if (placasDeletadas.Any())
                                {
                                    var deletarPlacas = placasDeletadas.Select(x => new DelDatum { carnum = x.carnum }).ToList();
                                    ObjectDeletePlate del = new ObjectDeletePlate
                                    {
                                        deleteWhiteList = new DeleteWhiteList
                                        {
                                            del_data = deletarPlacas
                                        }
                                    };

                                    RegistrarLoteEnviado(ip, placasDeletadas, true);
                                    return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(del)));
                                }
                            }
                            else
                            {
                                // Reached only when this camera has no plates pending; takes the
                                // first unflagged command for this module.
                                System.Tuple<int, ComandoModulo, bool> comandoNaListaGeral;
                                lock (ListComandos) { comandoNaListaGeral = ListComandos.FirstOrDefault(x => x.Item1 == moduloDb.modulo && x.Item3.Equals(false)); }

                                if (comandoNaListaGeral != null)
                                {
                                    // Asks the camera for its whitelist from position 0, 10
                                    // entries at a time; the camera's answer carries totalList,
                                    // which the else branch below reports. Only "NR" commands get
                                    // this reply; any other command stays queued and the default
                                    // reply is sent.
                                    RequestWhiteList resp = new RequestWhiteList();
                                    resp.whiteList = new WhiteList();
                                    resp.whiteList.listPosition = 0;
                                    resp.whiteList.queryNumList = 10;

                                    ComandoModulo comandoGeral = comandoNaListaGeral.Item2;

                                    if (comandoGeral.ica_comando == "NR")
                                    {
                                        Task.Factory.StartNew(() =>
                                        {
                                            LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Iniciado comando para obter numero de registros no modulo.", DateTime.Now);

                                        });
                                        return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(resp)));
                                    }
                                }
                                else
                                {
                                    // With nothing queued, asks the other process over the local
                                    // named pipe to look up commands for this module; this runs in
                                    // the background and the reply does not wait for it.
                                    BuscarComandos(moduloDb.modulo);
                                }
                            }


                        }
                        else
                        {
                            // The camera is answering the whitelist query sent for an "NR"
                            // command.
                            System.Tuple<int, ComandoModulo, bool> comandoNaListaGeral;
                            lock (ListComandos) { comandoNaListaGeral = ListComandos.FirstOrDefault(x => x.Item1 == moduloDb.modulo && x.Item3.Equals(false)); }
                            if (comandoNaListaGeral != null)
                            {
                                String retornoMult = "";
                                ComandoModulo comandoGeral = comandoNaListaGeral.Item2;

                                if (comandoGeral.ica_comando == "NR")
                                {
                                    // Example: totalList 250 gives "0-250|9-250".
                                    retornoMult = String.Format("0-{0}|9-{1}", Heartbeat.Response_whiteList.totalList, Heartbeat.Response_whiteList.totalList);


                                    // The post runs on a background task with its own database
                                    // context, so the heartbeat reply is not held up by the web
                                    // call.
                                    Task.Factory.StartNew(() =>
                                    {
                                        using (var ctx = new IntegradorDbContext())
                                        {
                                            try
                                            {
                                                var cmd = comandoGeral;
                                                var comando = new MiveMex.WSAcesso.WSAcessoV3();
                                                // Status 2, the count text and the end time are set
                                                // on the queued command object itself before it is
                                                // posted.
                                                cmd.status = 2;
                                                cmd.resultado = retornoMult;
                                                cmd.dt_fim = DateTime.Now;

                                                var token = SincronizacaoDados.getToken();
                                                var config = Util.ReadFromJsonFile<Configuracoes.Config>(MiveMex.GlobalVariables.CONFIG_PATH);
                                                var input = new Integrador.Sincronismo.Models.Request
                                                {
                                                    token = config.Token,
                                                    versao = Integrador.GlobalVariables.VERSAO,
                                                    data = DateTime.Now.ToString("s"),
                                                    usuario = Integrador.GlobalVariables.PessoaLogada?.pessoa,
                                                    configuracao = new List<ConfigCondominio>()
                                                    {
                                                        new ConfigCondominio()
                                                        {
                                                            // Condominium id and parking control flag both come
                                                            // from the first Condominio row.
                                                            condominio = ctx.Condominio.FirstOrDefault().condominio,
                                                            controle_vagas = ctx.Condominio.FirstOrDefault().controle_vagas_ativo,
                                                            principal = true
                                                        }
                                                    }
                                                };
                                                SincronizacaoDados.postComandoModulo(token, input, cmd);
                                            }
                                            catch (Exception ex)
                                            {

                                                try
                                                {
                                                    if (ex.GetType() == typeof(System.Net.WebException))
                                                    {
                                                        var resp = (System.Net.HttpWebResponse)((System.Net.WebException)ex).Response;

                                                        using (var stream = new StreamReader(resp.GetResponseStream()))
                                                        {
                                                            var s = stream.ReadToEnd();
                                                        }
                                                    }

                                                }
                                                catch (Exception exError)
                                                {
                                                    // A failure while reading the error response is
                                                    // logged as an alert; the original error is still
                                                    // logged below.
                                                    LogManager.Add(null, LogTipo.ALERTA, "Erro ao decodificar resposta do servidor: " + exError.Message + " ----- " + exError.StackTrace);
                                                }

                                                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Erro ao enviar numero de registro para web: " + ex.Message + "------" + ex.StackTrace, DateTime.Now);
                                            }
                                        }


                                    });

                                    // Removed as soon as the post is started, whether or not the
                                    // post later succeeds; a failed post is not retried from here.
                                    lock (ListComandos) { ListComandos.Remove(comandoNaListaGeral); }

                                }

                            }
                        }

                    }
                    else
                    {
                        LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Recebido evento de modulo Alphadigi porém não existe um modulo com esse ip ativo no sistema.", DateTime.Now);
                        WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.BadRequest;
                        return new MemoryStream(Encoding.UTF8.GetBytes("Bad Request"));
                    }


                }

            }
            catch (Exception ex)
            {
                // After an error the camera still gets the default heartbeat reply instead of an
                // error status.
                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.ERRO, "Erro ao Receber Heartbeat: " + ex.Message + "-----" + ex.StackTrace, DateTime.Now);
            }

            return RespostaPadraoHeartbeat();
        }

        /// <summary>
        /// Reply that asks nothing of the camera: every flag is "no" and it holds a single empty
        /// serial channel entry.
        /// </summary>
        private Stream RespostaPadraoHeartbeat()
        {
            ResponseHeartbeat response = new ResponseHeartbeat();
            response.info = "no";
            response.serialData = new List<SerialDatum>() { new SerialDatum() { data = "", dataLen = 0, serialChannel = 0 } };
            response.shutoff = "no";
            response.snapnow = "no";
            ObjectResponserHeartbeat resp = new ObjectResponserHeartbeat() { Response_Heartbeat = response };
            return new MemoryStream(Encoding.UTF8.GetBytes(jss.Serialize(resp)));
        }

        /// <summary>
        /// Asks the other process over the local named pipe to reload events and visitor status,
        /// without waiting for either call.
        /// </summary>
        public void AtualizarEventos()
        {
            Task.Factory.StartNew(() =>
            {
                PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "AtualizarEventos", parametro = null }));
                PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "CarregarStatusVisitantes", parametro = null }));
            });
        }

        /// <summary>
        /// Fire-and-forget request; the commands it leads to are not returned here.
        /// </summary>
        public void BuscarComandos(int modulo_id)
        {
            Task.Factory.StartNew(() =>
            {
                PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "BuscarComandos", parametro = modulo_id }));

            });
        }

        /// <summary>
        /// Builds the plate-event reply; only info depends on the decision, while content, is_pay
        /// and the empty serial entry are fixed.
        /// </summary>
        private ReturnEvent RetornaAcesso(Boolean liberado = true)
        {
            return new ReturnEvent
            {
                Response_AlarmInfoPlate = new ResponseAlarmInfoPlate
                {
                    info = liberado ? "ok" : "no",
                    content = "retransfer_Stop",
                    is_pay = "true",
                    serialData = new List<SerialDatum>() { new SerialDatum() { data = "", dataLen = 0, serialChannel = 0 } }
                }
            };
        }

        /// <summary>
        /// Operacoes stores each plate's ultima_operacao at send time, index-aligned with Itens, so
        /// RegistrarEscrita can spot plates whose operation changed while the batch was waiting.
        /// Exclusao decides which kind of confirmation will be accepted.
        /// </summary>
        private void RegistrarLoteEnviado(string ip, List<PlateModulo> lote, bool exclusao)
        {
            lock (lockPlacas)
            {
                LotesAguardandoConfirmacao[ip] = new LotePlacasEnviado
                {
                    Itens = lote,
                    Operacoes = lote.Select(x => x.ultima_operacao).ToList(),
                    Exclusao = exclusao,
                    DtEnvio = DateTime.Now
                };
            }
        }

        /// <summary>
        /// True when no batch is outstanding for the IP, false while one is younger than 60
        /// seconds. Otherwise the batch is dropped, logged and recorded as failed, and sending may
        /// proceed. Example: sent at 10:00:00, a heartbeat at 10:00:45 returns false and one at
        /// 10:01:05 returns true.
        /// </summary>
        private bool PodeEnviarLote(string ip)
        {
            LotePlacasEnviado loteEnviado;
            lock (lockPlacas)
            {
                if (!LotesAguardandoConfirmacao.TryGetValue(ip, out loteEnviado))
                {
                    return true;
                }

                if ((DateTime.Now - loteEnviado.DtEnvio).TotalSeconds < TIMEOUT_CONFIRMACAO_SEGUNDOS)
                {
                    return false;
                }

                LotesAguardandoConfirmacao.Remove(ip);
            }

            LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.ERRO, $"Câmera não confirmou a {(loteEnviado.Exclusao ? "exclusão" : "inclusão")} das placas {string.Join(", ", loteEnviado.Itens.Select(x => x.carnum))} em {TIMEOUT_CONFIRMACAO_SEGUNDOS} segundos. Será feita nova tentativa.", DateTime.Now);
            // Called after the lock is released because it opens a database context and takes
            // lockPlacas again.
            RegistrarEscrita(loteEnviado.Itens, loteEnviado.Operacoes, false);
            return true;
        }

        /// <summary>
        /// A confirmation is matched only by caller IP and message kind; the delete confirmation
        /// may arrive under either of two field names.
        /// </summary>
        private void TratarConfirmacaoEscrita(string ip, ReceiveHeartbeat heartbeat)
        {
            var respostaAdicionarOuAlterar = heartbeat.Response_AddWhiteList;
            var respostaDeletar = heartbeat.Response_DelWhiteList ?? heartbeat.Response_DeleteWhiteList;

            if (respostaAdicionarOuAlterar == null && respostaDeletar == null)
            {
                return;
            }

            LotePlacasEnviado loteCorrespondente;
            lock (lockPlacas)
            {
                if (!LotesAguardandoConfirmacao.TryGetValue(ip, out loteCorrespondente))
                {
                    loteCorrespondente = null;
                }
                else
                {
                    // The reply kind must match the batch kind; an add reply while a delete batch
                    // is outstanding is ignored and that batch stays waiting.
                    var respostaRecebida = loteCorrespondente.Exclusao ? respostaDeletar : respostaAdicionarOuAlterar;
                    if (respostaRecebida != null)
                    {
                        LotesAguardandoConfirmacao.Remove(ip);
                    }
                    else
                    {
                        loteCorrespondente = null;
                    }
                }
            }

            // An unmatched confirmation is only logged, and nothing is written.
            if (loteCorrespondente == null)
            {
                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.INFORMACAO, "Recebida confirmação de escrita de placas sem lote correspondente aguardando confirmação.", DateTime.Now);
                return;
            }

            var respostaLote = loteCorrespondente.Exclusao ? respostaDeletar : respostaAdicionarOuAlterar;
            // A refusal is logged with its text, which may arrive in reponse or response; in both
            // cases the batch is no longer outstanding and the result is recorded.
            if (!respostaLote.Sucesso)
            {
                LogManager.Add(ModuloTipo.ALPHADIGI, ip, LogTipo.ERRO, $"Câmera recusou a {(loteCorrespondente.Exclusao ? "exclusão" : "inclusão")} das placas {string.Join(", ", loteCorrespondente.Itens.Select(x => x.carnum))}. Resposta: {respostaLote.reponse ?? respostaLote.response}", DateTime.Now);
            }

            RegistrarEscrita(loteCorrespondente.Itens, loteCorrespondente.Operacoes, respostaLote.Sucesso);
        }

        /// <summary>
        /// For each plate in the batch, compares its current ultima_operacao with the operation
        /// that was sent. If they match, it writes the outcome to the device-module record, adding
        /// an error text on failure. The finally block removes every plate except changed ones from
        /// the pending list, even when the database update throws.
        /// </summary>
        private void RegistrarEscrita(List<PlateModulo> loteEnviado, List<string> operacoesEnviadas, bool sucesso)
        {
            var placasConcorrentes = new List<PlateModulo>();

            try
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    var PlacasRepository = new DispositivoModuloRepository(db);

                    for (var i = 0; i < loteEnviado.Count; i++)
                    {
                        var dis = loteEnviado[i];
                        // Example: a plate sent with "I" whose operation became "D" before
                        // confirmation is skipped and stays pending, so its delete goes out in a
                        // later batch.
                        if (dis.ultima_operacao != operacoesEnviadas[i])
                        {
                            placasConcorrentes.Add(dis);
                            continue;
                        }

                        PlacasRepository.AtualizarDispositivoModulo(
                            dis.dispositivo_id_local,
                            dis.modulo_id,
                            operacoesEnviadas[i],
                            sucesso,
                            null,
                            sucesso ? null : "Câmera Alphadigi não confirmou a escrita da placa");
                    }
                }
            }
            catch (Exception e)
            {
                // Logged against the first plate's camera IP, or a null IP for an empty batch.
                LogManager.Add(ModuloTipo.ALPHADIGI, loteEnviado.FirstOrDefault()?.ipModulo, LogTipo.ERRO, "Erro ao registrar escrita de placas: " + e.Message + "-----" + e.StackTrace, DateTime.Now);
            }
            finally
            {
                lock (lockPlacas)
                {
                    // Plates whose operation changed stay in the list so their newer operation is
                    // still sent.
                    foreach (var placaConcorrente in loteEnviado.Except(placasConcorrentes))
                    {
                        ListPlacaParaEscrever.Remove(placaConcorrente);
                    }
                }
            }
        }

        /// <summary>
        /// Queued with flag false, which makes it visible to the heartbeat lookups.
        /// </summary>
        public void IncluirComandoNaLista(int modulo_id, ComandoModulo comando)
        {
            lock (ListComandos) { ListComandos.Add(Tuple.Create<int, ComandoModulo, Boolean>(modulo_id, comando, false)); }
        }

        /// <summary>
        /// Converts Unix seconds to a UTC DateTime and then to the clock time of the named Windows
        /// time zone. FindSystemTimeZoneById throws if that zone is not installed; in Event this
        /// ends in the catch block with a 400 reply.
        /// </summary>
        public DateTime GetTimeEvent(int seconds)
        {
            var startEpoch = new DateTime(1970, 1, 1, 0, 0, 0, System.DateTimeKind.Utc);
            var date = startEpoch.AddSeconds(seconds);
            TimeZoneInfo timeZoneInfo;
            timeZoneInfo = TimeZoneInfo.FindSystemTimeZoneById("E. South America Standard Time");

            return TimeZoneInfo.ConvertTime(date, timeZoneInfo);
        }

        /// <summary>
        /// Normalizes first and then inserts a dash after the third character. Example: "abc1234"
        /// gives "ABC-1234". Plates of three characters or fewer come back undashed, and null or
        /// blank input gives an empty string.
        /// </summary>
        private static string FormatarPlacaComTraco(string placa)
        {
            if (string.IsNullOrWhiteSpace(placa))
            {
                return string.Empty;
            }

            placa = PadronizarPlaca(placa);

            if (placa.Length <= 3)
            {
                return placa;
            }

            return placa.Insert(3, "-");
        }

        /// <summary>
        /// Null or blank input gives an empty string; otherwise trims, removes dashes and spaces
        /// and uppercases with invariant culture, so " ab-c 12 " gives "ABC12".
        /// </summary>
        private static string PadronizarPlaca(string placa)
        {
            if (string.IsNullOrWhiteSpace(placa))
            {
                return string.Empty;
            }

            return placa.Trim().Replace("-", "").Replace(" ", "").ToUpperInvariant();
        }
    }
}
