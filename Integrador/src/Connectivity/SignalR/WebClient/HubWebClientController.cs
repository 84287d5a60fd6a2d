/*
 * Keeps a SignalR long-polling connection to the web server open for this condominium and runs the
 * commands the server pushes through it. Start launches KeepAlive, which calls
 * ConexaoEstaAtivaAsync every 30 seconds. That check builds or reuses the hub through
 * StartConnection, invokes the server's KeepAlive method, and also fails when the trace writer has
 * seen no long-poll reply for SecondsTimeOutConnection seconds. A failed check starts Reconnect,
 * whose reconectando flag pauses KeepAlive and makes StartConnection tear down and rebuild the
 * connection on each try until one succeeds. ConfigurarNovoHub routes server messages to handlers
 * that fire outputs, write devices, drive package recordings, print labels and release visits,
 * mostly writing to the local database.
 */
using Microsoft.AspNet.SignalR.Client;
using MiveMex.Enumeration;
using MiveMex.Support;
using Integrador.Utility;
using System;
using System.Collections.Generic;
using System.Text;
using System.Linq;
using System.Security.Cryptography;
using System.Collections.Concurrent;
using Integrador.Utility.Extension;
using Microsoft.AspNet.SignalR.Client.Transports;
using Microsoft.AspNet.SignalR.Client.Http;
using Integrador.Controller;
using Integrador.Controller.Intelbras;
using Integrador.Sincronismo;
using Newtonsoft.Json;
using System.Threading;
using System.Threading.Tasks;
using System.IO;
using Integrador.Controller.CameraIPC;
using System.Web.Script.Serialization;
using Integrador.Sincronismo.Models;
using MiveMex.DB;
using MiveMex.DB.Model;
using System.Data.Entity;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Request = Integrador.Sincronismo.Models.Request;
using DBModelWebServiceParser = Integrador.Utility.DBModelWebServiceParser;

namespace Integrador.Connectivity.SignalR.WebClient
{
    /// <summary>
    /// Owns the connection and hub proxy it builds; these fields are shared by the keep-alive loop,
    /// the reconnect loop, SignalR callbacks and the trace writer.
    /// </summary>
    public class HubWebClientController
    {
        /// <summary>
        /// Used three ways: as the transport connect timeout, halved to 90 seconds as the wait for
        /// connection.Start, and as the 180-second silence limit after which the long-poll watchdog
        /// fails the health check.
        /// </summary>
        private static int SecondsTimeOutConnection = 180;
        private HubConnection connection;
        private IHubProxy hub;
        /// <summary>
        /// While true, KeepAlive skips its own check and StartConnection always rebuilds the
        /// connection instead of returning the current hub.
        /// </summary>
        private bool reconectando;
        /// <summary>
        /// Set by each health check and read by the Reconnect loop as its exit condition.
        /// </summary>
        private bool conectado;
        private string url = "https://app.condominio.example/";
        private Timer watchdogLP;
        /// <summary>
        /// Starts at construction time, so a new instance gets a full timeout window before the
        /// watchdog can trip; updated from the trace writer's thread.
        /// </summary>
        private DateTime ultimaRespostaLongPolling = DateTime.Now;
        /// <summary>
        /// Lets only one caller build or reuse the connection at a time; acquired and released
        /// inside StartConnection.
        /// </summary>
        private readonly SemaphoreSlim _connectionLock = new SemaphoreSlim(1, 1);
        // Classe customizada para interceptar e analisar as mensagens de trace
        private class WatchdogTraceWriter : System.IO.TextWriter
        {
            private readonly HubWebClientController controller;
            public WatchdogTraceWriter(HubWebClientController ctrl) => controller = ctrl;
            public override System.Text.Encoding Encoding => System.Text.Encoding.UTF8;
            /// <summary>
            /// Every trace line goes to the text log and the console; a line containing "LP Poll"
            /// also counts as proof the long-poll loop still gets replies, resetting the timestamp
            /// that ConexaoEstaAtivaAsync compares against.
            /// </summary>
            public override void WriteLine(string value)
            {
                if (value.Contains("LP Poll"))
                {
                    // Atualiza o timestamp sempre que detectar uma resposta do servidor
                    controller.ultimaRespostaLongPolling = DateTime.Now;
                }

                controller.SalvarLogSaidaConnection(value);
                Console.WriteLine("SignalRWEB: " + value);
            }
        }

        /// <summary>
        /// Replaces any previous connection with a fresh one, so handlers are attached once per
        /// connection; must run before connection.Start. The "grupo" value sent with the connection
        /// is, for condominium 12, "INTEGRADOR12".
        /// </summary>
        private void ConfigurarNovoHub()
        {
            DisposeHubConnection();

            connection = new HubConnection(url, new Dictionary<string, string> { { "grupo", "INTEGRADOR" + GlobalVariables.ID_CONDOMINIO } });
            hub = connection.CreateHubProxy("HubVDS");
            connection.TransportConnectTimeout = TimeSpan.FromSeconds(SecondsTimeOutConnection);

            connection.ConnectionSlow += () =>
            {
                SalvarLog(LogTipo.INFO, "Conexão lenta ou com quedas frequentes!");
            };

            connection.Error += ex =>
            {
                SalvarLog(LogTipo.FATAL, "Erro: " + ex.Message + "------" + ex.StackTrace);
            };

            connection.Received += dados =>
            {
                SalvarLog(LogTipo.INFO, "Dados recebidos da conexão com o servidor: " + dados);
            };
            // The trace writer below receives output at these levels, and the watchdog depends on
            // it seeing the long-poll trace lines.
            connection.TraceLevel = TraceLevels.StateChanges | TraceLevels.Events
                                     | TraceLevels.Messages;
            // Gravar trace em arquivo
            connection.TraceWriter = new WatchdogTraceWriter(this);
            connection.StateChanged += stateChange =>
            {
                // Only the two end states are logged here; other transitions appear only in the
                // trace file.
                if (stateChange.NewState == ConnectionState.Disconnected || stateChange.NewState == ConnectionState.Connected)
                {
                    SalvarLog(LogTipo.INFO, $"Estado de conexão alterado de {stateChange.OldState} para {stateChange.NewState}, Connection id: {connection.ConnectionId}");
                }
            };

            // AcionarSaida, PapaFila and LiberarVisita run inside the callback;
            // ProcessarEncomendaPublica and ImprimirEtiqueta are started without being awaited, so
            // recordings or printing do not hold the callback.
            hub.On<string>("AcionarSaida", chaveVirtual =>
            {
                AcionarSaida(chaveVirtual);
            });

            // The untyped handler delivers the id as an object, which PapaFila parses.
            hub.On("EscreverDispositivo", dispositivoId =>
            {
                PapaFila(dispositivoId);
            });

            //Processa encomenda publica
            hub.On<string>("ProcessarEncomendaPublica", objJson => ProcessarEncomendaPublica(objJson).DoNotAwait());

            hub.On<string>("ImprimirEtiqueta", objJson => Task.Run(() => ImprimirEtiqueta(objJson)).DoNotAwait());
            hub.On<int, int>("LiberarVisita", (visitanteDestinoId, liberacaoStatus) => LiberarVisita(visitanteDestinoId, liberacaoStatus));
        }

        /// <summary>
        /// Reply payload sent with ResponderConfirmacao; the lowercase property names go into the
        /// serialized message as written.
        /// </summary>
        private class ResultCommand
        {
            public bool sucesso { get; set; }
            public string erro { get; set; }
            public int id { get; set; }
        }


        /// <summary>
        /// Stop and Dispose errors are swallowed so a broken connection cannot block a rebuild;
        /// both connection and hub end up null, so ConfigurarNovoHub must run before hub is used
        /// again.
        /// </summary>
        private void DisposeHubConnection()
        {
            if (connection != null)
            {
                connection.ConnectionSlow -= null;
                connection.Error -= null;
                connection.Received -= null;
                connection.Closed -= null;
                connection.StateChanged -= null;
                try { connection.Stop(); } catch { }
                try { connection.Dispose(); } catch { }
                connection = null;
            }
            hub = null;
        }

        /// <summary>
        /// Returns at once; the keep-alive loop runs in the background from then on.
        /// </summary>
        public void Start()
        {
            Task.Run(async () => KeepAlive());
        }

        /// <summary>
        /// Returns the live hub proxy, or null on timeout or any error; callers treat null as not
        /// connected.
        /// </summary>
        private async Task<IHubProxy> StartConnection()
        {
            try
            {
                await _connectionLock.WaitAsync();
                // Outside a reconnect an existing hub is reused as is, even if its last start
                // attempt timed out; during a reconnect every call builds a new connection.
                if (hub != null && !reconectando)
                {
                    return hub;
                }

                ConfigurarNovoHub();

                // Long polling is chosen explicitly instead of being negotiated; its poll trace
                // lines are what feed the watchdog.
                var longPolling = new LongPollingTransport(new DefaultHttpClient());
                Task taskConnection = connection.Start(longPolling);
                // Races the start task against a 90-second delay (180 / 2); if the delay wins,
                // null is returned and the start task is not cancelled.
                if (await Task.WhenAny(taskConnection, Task.Delay(TimeSpan.FromSeconds(SecondsTimeOutConnection / 2))) == taskConnection)
                {
                    // Awaiting the finished task rethrows any start failure into the catch below.
                    await taskConnection;
                    return hub;
                }
                else
                {
                    SalvarLog(LogTipo.FATAL, "Timeout ao iniciar a conexão.");
                    return null;
                }
            }
            catch (Exception e)
            {
                SalvarLog(LogTipo.FATAL, "Erro ao iniciar conexão: " + e.Message + "-----" + e.StackTrace);
                return null;
            }
            finally
            {
                // Runs on every path, including the early return of the existing hub.
                _connectionLock.Release();
            }
        }

        /// <summary>
        /// The reconectando guard stops a second failure from starting another loop. Each pass
        /// rebuilds the connection through ConexaoEstaAtivaAsync and then waits 30 seconds, so the
        /// loop ends about 30 seconds after the first successful check.
        /// </summary>
        private async void Reconnect()
        {
            if (reconectando)
            {
                return;
            }
            reconectando = true;
            conectado = false;
            SalvarLog(LogTipo.INFO, "Iniciando Reconexão!");
            do
            {
                if (!conectado)
                {
                    await ConexaoEstaAtivaAsync();
                }
                await Task.Delay(30000);

            } while (!conectado);
            // Clearing the flag hands control back to KeepAlive, whose next check reuses the newly
            // built hub.
            reconectando = false;
            conectado = true;
        }
        /// <summary>
        /// Loops forever with one check every 30 seconds and only sleeps while a reconnect runs.
        /// Reconnect is not awaited, so this loop keeps its own 30-second rhythm.
        /// </summary>
        public async void KeepAlive()
        {
            while (true)
            {
                if (!reconectando)
                {
                    if (!await ConexaoEstaAtivaAsync())
                    {
                        Reconnect();
                    }
                }
                await Task.Delay(30000);
            }
        }

        /// <summary>
        /// Reports healthy only when the server's KeepAlive returns 1 and a long-poll reply was
        /// traced within the last 180 seconds. Example: a last "LP Poll" 200 seconds ago gives
        /// false even when the invoke returned 1. Any exception, including a failed invoke, counts
        /// as unhealthy.
        /// </summary>
        private async Task<bool> ConexaoEstaAtivaAsync()
        {
            try
            {
                var hubProxy = await StartConnection();
                if (hubProxy != null)
                {
                    // Sends this connection's id and the condominium id to the server.
                    var result = await hubProxy.Invoke<int>("KeepAlive",
                        connection.ConnectionId,
                        GlobalVariables.ID_CONDOMINIO);

                    var timeconexao = false;
                    if ((DateTime.Now - ultimaRespostaLongPolling).TotalSeconds > SecondsTimeOutConnection)
                    {
                        SalvarLog(LogTipo.FATAL, "LongPolling aparentemente travado! Reiniciando conexão...");
                        // Reset so the rebuilt connection gets a fresh 180-second window instead
                        // of failing again at once.
                        ultimaRespostaLongPolling = DateTime.Now;
                        timeconexao = false;
                    }
                    else
                    {
                        timeconexao = true;
                    }

                    if (result == 1 && timeconexao)
                    {
                        conectado = true;
                    }
                    else
                    {
                        conectado = false;
                    }
                    return conectado;
                }
                conectado = false;
                return conectado;
            }
            catch (Exception)
            {
                conectado = false;
                return conectado;
            }
        }

        /// <summary>
        /// Appends a timestamped line to the trace file. Before writing, it reads the date in the
        /// first line, the text before "***". If that date is older than 7 days and 12 hours, the
        /// whole file is deleted and a new one starts with this entry. Example: a first line dated
        /// 8 days ago deletes the file, while one dated 7 days ago keeps it.
        /// </summary>
        private void SalvarLogSaidaConnection(string mensagem)
        {
            string logPath = Path.Combine(GlobalVariables.LOG_PATH, "siganlR_web.txt");
            try
            {
                if (File.Exists(logPath))
                {
                    string firstLine = File.ReadLines(logPath).FirstOrDefault();
                    if (!string.IsNullOrWhiteSpace(firstLine))
                    {
                        string[] parts = firstLine.Split(new[] { "***" }, StringSplitOptions.None);
                        // A first line that does not parse as a date leaves the file in place, so
                        // it keeps growing.
                        if (parts.Length > 0 && DateTime.TryParse(parts[0].Trim(), out DateTime firstDate))
                        {
                            if (firstDate < DateTime.Now.AddDays(-7).AddHours(-12))
                            {
                                File.Delete(logPath);
                            }
                        }
                    }
                }

                using (StreamWriter writer = File.AppendText(logPath))
                {
                    // Uses the same "date *** message" layout that the rotation check above
                    // parses.
                    string logEntry = string.Format("{0:yyyy-MM-dd HH:mm:ss} *** {1}", DateTime.Now, mensagem);

                    writer.WriteLine(logEntry);
                }
            }
            catch (Exception e)
            {
                // Failures go to the main log instead of being thrown back into the trace writer.
                SalvarLog(LogTipo.FATAL, "Erro ao salvar log txt: " + e.Message + "------" + e.StackTrace);
            }
        }

        /// <summary>
        /// Shared by static and instance code; logs under the SIGNALR module with no machine
        /// address and a fixed prefix.
        /// </summary>
        public static void SalvarLog(LogTipo logTipo, string msg)
        {
            LogManager.Add(ModuloTipo.SIGNALR, null, logTipo, "SignalR Web - " + msg);
        }

        /// <summary>
        /// Takes a SignalRChaveVirtual JSON object. Commands for another condominium are logged and
        /// then ignored. Otherwise the new status is posted to the server before the output fires
        /// locally, with the resident's local id when a resident matches the person id.
        /// </summary>
        private void AcionarSaida(string chaveVirtual)
        {
            Integrador.Sincronismo.Models.SignalRChaveVirtual acionamentoVirtual = null;
            try
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                acionamentoVirtual = ser.Deserialize<Integrador.Sincronismo.Models.SignalRChaveVirtual>(chaveVirtual);

                LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.INFO,
                    $"SignalR WEB - Acionando Saída: {acionamentoVirtual.SaidaId}, acionamento enviado por pessoa: {acionamentoVirtual.PessoaId}, número da chave: {acionamentoVirtual.ChaveVirtualLogId}");

                // Processa chave virtual apenas se for executada no condominio certo.
                if (GlobalVariables.ID_CONDOMINIO != acionamentoVirtual.CondId)
                {
                    return;
                }

                acionamentoVirtual.Status = 2; // Processando acionamento...
                var token = SincronizacaoDados.getToken();
                var request = new Request()
                {
                    token = GlobalVariables.Token,
                    versao = GlobalVariables.VERSAO,
                    data = DateTime.Now.ToString("s"),
                    usuario = GlobalVariables.PessoaLogada?.pessoa,
                    configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO
                };

                // Posts with the token from getToken, plus a request carrying the global token,
                // version and condominium settings.
                SincronizacaoDados.postSignalRChaveVirtual(token, request, acionamentoVirtual);

                using (var _integradorDbContext = new IntegradorDbContext())
                {
                    // A person who is not a resident gives null, and the output still fires with a
                    // null local id.
                    var mor = _integradorDbContext.Morador.FirstOrDefault(x => x.pessoa_id == acionamentoVirtual.PessoaId);
                    AcionamentoController.AcionarSaida(acionamentoVirtual.SaidaId, null, true, null, mor?.id_local);
                }
            }
            catch (Exception e)
            {
                // acionamentoVirtual is still null when deserialization itself failed, so the id
                // in the message is empty.
                LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.FATAL, $"SignalR Web - erro durante acionamento remoto, id da chave com erro de acionamento: {acionamentoVirtual?.ChaveVirtualLogId}. " + e.Message + " ----- " + e.StackTrace);
            }
        }

        /// <summary>
        /// The id may arrive wrapped in double quotes; these become spaces, and TryParse accepts
        /// surrounding whitespace, so a quoted 42 gives 42. An unparsable value, or 0 itself,
        /// yields 0 and is rejected before the device write.
        /// </summary>
        private void PapaFila(object dispositivoId)
        {
            LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.INFO, $"SignalR WEB - Escrevendo dispositivo enviado pela web, dispositivo id: {dispositivoId}");
            int dispId;
            Int32.TryParse(Convert.ToString(dispositivoId).Replace('"', ' '), out dispId);
            if (dispId == 0)
            {
                LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.ERROR, "EscreverDispositivoWeb - DispositivoId " + dispositivoId + " inválido");
                return;
            }
            DispositivoController.EscreverDispositivoWeb(dispId);
        }

        /// <summary>
        /// Confirms receipt to the server before any processing, so the confirmation goes out even
        /// if later steps fail. Nothing else runs unless an IP camera is active. The status picks
        /// the step: 1 opens the output and starts recording, 2 stops recording, and 3 stops,
        /// uploads and stores the result. Returns false only on an exception.
        /// </summary>
        private async Task<bool> ProcessarEncomendaPublica(string objJson)
        {
            try
            {
                JavaScriptSerializer ser = new JavaScriptSerializer();
                var encomenda = ser.Deserialize<Integrador.Sincronismo.Models.EncomendaPublica>(objJson);

                hub.Invoke("ResponderConfirmacao", new ResultCommand()
                {
                    sucesso = true,
                    id = encomenda.encomenda_publica
                }).DoNotAwait();

                using (var _integradorDbContext = new IntegradorDbContext())
                {
                    // Picks the first active output of an active receptor on an active module in
                    // this package's condominium that is flagged for public packages; null means
                    // no output is fired.
                    var saidas = _integradorDbContext.ReceptorSaida.Where(r => r.ativo && r.receptor.ativo && r.receptor.modulo.ativo
                        && r.encomenda_publica && r.receptor.modulo.condominio_id == encomenda.cond).FirstOrDefault();
                    // Gets the camera module id of the first active virtual button flagged for
                    // public packages; the camera controller with that module id is chosen below.
                    var idBotaoVirtual = _integradorDbContext.BotaoVirtual.Where(x => x.ativo && x.encomenda_publica && x.modulo_camera_id != null).Select(x => x.modulo_camera_id).FirstOrDefault();
                    CameraIPController camera = null;

                    if (GlobalVariables.CameraIPAtiva())
                    {
                        camera = GlobalVariables.listCameraIpControler
                        .FirstOrDefault(x => x.getCameraIP().ModuloId == idBotaoVirtual);

                        if (encomenda.status == 1)
                        {
                            if (saidas != null)
                                AcionamentoController.AcionarSaida(saidas.receptor_saida);
                            // The recording is named after the package id so that the later stop
                            // and upload handle the same package.
                            camera?.IniciarGravacao(GlobalVariables.PATH_RECORDS, encomenda.encomenda_publica.ToString()).DoNotAwait();
                            // The local record is inserted only once; a repeated status 1 for the
                            // same package still fires the output and starts recording.
                            if (_integradorDbContext.EncomendaPublica.FirstOrDefault(x => x.encomenda_publica == encomenda.encomenda_publica) == null)
                            {
                                var enco = new MiveMex.DB.Model.EncomendaPublica
                                {
                                    cond = encomenda.cond,
                                    encomenda_publica = encomenda.encomenda_publica,
                                    dt_insert = DateTime.Now,
                                    status = 1,
                                    sincronizado = false
                                };
                                _integradorDbContext.EncomendaPublica.Add(enco);
                                _integradorDbContext.SaveChanges();
                            }
                        }
                        else if (encomenda.status == 2)
                        {
                            // Stopping with false is not awaited; only status 3 waits for its stop
                            // (with true) before reading the processed file.
                            camera.StopGravacao(false).DoNotAwait();
                        }
                        else if (encomenda.status == 3)
                        {
                            await camera.StopGravacao(true);
                            // Without a processed file, no upload and no record update take place.
                            if (File.Exists(camera.getCameraIP().ProcessRerordPath))
                            {
                                using (var fileStream = File.OpenRead(camera.getCameraIP().ProcessRerordPath))
                                {
                                    // Replaces the "id_condominio" placeholder in the bucket
                                    // template with this condominium's id, then appends the
                                    // package id and the recording's extension: id 57 with ".mp4"
                                    // gives template + "57.mp4".
                                    string pathvideo = GlobalVariables.PATH_CLOUDFLARE_BUCKET.Replace("id_condominio", GlobalVariables.ID_CONDOMINIO.ToString()) + encomenda.encomenda_publica + Path.GetExtension(camera.getCameraIP().ProcessRerordPath);
                                    var resultRegistroCameraEnviado = await SincronizacaoDados.SendRecordCloudAsync(pathvideo, fileStream);

                                    var encom = _integradorDbContext.EncomendaPublica.FirstOrDefault(x => x.encomenda_publica == encomenda.encomenda_publica);
                                    if (encom != null)
                                    {
                                        // Status 3 when the upload succeeded, otherwise 2; marked
                                        // unsynchronized before the immediate post below.
                                        encom.status = resultRegistroCameraEnviado ? 3 : 2;
                                        encom.path_gravacao = pathvideo;
                                        encom.sincronizado = false;
                                        encom.dt_update = DateTime.Now;
                                        encom.dt_fim = encomenda.dt_fim;
                                        encom.cond = encomenda.cond;
                                        // A missing occurrence id is stored as 0.
                                        encom.ocorrencia_id = encomenda.ocorrencia ?? 0;
                                        _integradorDbContext.SaveChanges();
                                        var request = new Request()
                                        {
                                            token = GlobalVariables.Token,
                                            versao = GlobalVariables.VERSAO,
                                            data = DateTime.Now.ToString("s"),
                                            usuario = GlobalVariables.PessoaLogada?.pessoa,
                                        };

                                        // Sends only this updated record to the server right away.
                                        SincronizacaoDados.postEncomendaPublica(SincronizacaoDados.getToken(), request, DBModelWebServiceParser.ParseEncomendaPublica(new List<MiveMex.DB.Model.EncomendaPublica>() { encom }));

                                    }
                                }
                            }
                        }
                        camera = null;
                    }
                }

                return true;
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.ERROR, $"Erro ao receber boca de lobo web " +
                   ex.Message + " ---- " + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Deserializes with dates converted to local time and prints through
        /// ProcessarComandoPerdidosController. It always answers with ResponderConfirmacao carrying
        /// success, error text and label id. The label is stored locally whether or not printing
        /// worked, but print time and sincronizado=false are set only on success.
        /// </summary>
        private async Task<bool> ImprimirEtiqueta(string objJson)
        {
            try
            {
                var settings = new JsonSerializerSettings
                {
                    DateTimeZoneHandling = Newtonsoft.Json.DateTimeZoneHandling.Local // Converte para horário local
                };
                Integrador.Sincronismo.Models.EntregaEtiqueta etiqueta = JsonConvert.DeserializeObject<Integrador.Sincronismo.Models.EntregaEtiqueta>(objJson, settings);

                using (var _integradorDbContext = new IntegradorDbContext())
                {
                    var resul = ProcessarComandoPerdidosController.ImprimirEtiqueta(_integradorDbContext, etiqueta.ica_modulo, etiqueta.bloco_nome, etiqueta.unidade_nome, etiqueta.pessoa_nome, etiqueta.dthora, out string erro);

                    var r = new ResultCommand() { sucesso = resul.success, erro = erro, id = etiqueta.entregas_etiqueta };
                    hub.Invoke("ResponderConfirmacao", r).DoNotAwait();

                    if (!resul.success)
                    {
                        LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.FATAL,
                            $"SignalR Web - erro ao imprimir etiqueta: {etiqueta.entregas_etiqueta}, módulo: {etiqueta.ica_modulo} - {erro}");
                    }

                    var et = _integradorDbContext.EntregaEtiqueta.FirstOrDefault(x => x.entregas_etiqueta == etiqueta.entregas_etiqueta);
                    if (et == null)
                    {
                        // A label not yet known locally is created from the payload, so a failed
                        // print is also kept.
                        et = new MiveMex.DB.Model.EntregaEtiqueta(etiqueta.entregas_etiqueta, etiqueta.bloco_nome, etiqueta.unidade_nome, etiqueta.pessoa_nome, etiqueta.dthora, null, etiqueta.ica_modulo, true);
                        _integradorDbContext.EntregaEtiqueta.Add(et);
                    }

                    if (resul.success)
                    {
                        et.dthora_impressao = DateTime.Now;
                        et.sincronizado = false;
                    }
                    _integradorDbContext.SaveChanges();

                    return resul.success;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.ERROR, "Erro ao receber boca de lobo web " +
                    ex.Message + " ---- " + ex.StackTrace);
            }

            return false;
        }

        /// <summary>
        /// Saves the new release status first, then calls the totem release only when the
        /// destination has a local visitor id; otherwise it logs and stops, and the saved status
        /// stays.
        /// </summary>
        private void LiberarVisita(int visitanteDestinoId, int liberacaoStatus)
        {
            try
            {
                using (var _integradorDbContext = new IntegradorDbContext())
                {
                    MiveMex.DB.Model.VisitanteDestino destino = _integradorDbContext.VisitanteDestino.FirstOrDefault(x => x.visitante_destino == visitanteDestinoId);
                    destino.liberacao_status = liberacaoStatus;
                    _integradorDbContext.SaveChanges();

                    // Reads the local visitor id back from the database after the save instead of
                    // from destino.
                    if (_integradorDbContext.VisitanteDestino.Where(x => x.visitante_destino == visitanteDestinoId).Select(x => x.visitante_id_local).FirstOrDefault() == null)
                    {
                        LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.FATAL,
                        $"SignalR Web - erro ao liberar visita: {visitanteDestinoId}, liberação status: {liberacaoStatus} - Visitante não encontrado.");
                        return;
                    }

                    VisitanteController.LiberarVisitaTotem(destino);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.SIGNALR, Util.GetIPMachine(), LogTipo.FATAL, $"SignalR Web - erro ao liberar visita: {visitanteDestinoId}, liberação status: {liberacaoStatus}. " +
                    ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
