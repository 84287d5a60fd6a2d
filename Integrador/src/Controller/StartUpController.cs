/*
 * Starts and supervises the integrator's background loops: a main synchronization cycle, a
 * remote-validation loop, a version-check loop, an event worker with an empty body, and a watchdog
 * timer. Each main cycle syncs data, handles optional settings on the UI thread, and drives the
 * hub, modules and devices when equipment connection is enabled. It then schedules the nightly
 * maintenance tasks and waits out the rest of the interval. Every step refreshes the shared tick
 * through UpdateInteracao, and the watchdog cancels the sync worker when that tick is more than 30
 * minutes old. A cancelled sync worker is disposed and recreated by its completion handler, so the
 * cycle starts again.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;

namespace Integrador.Controller
{
    public static class StartUpController
    {

        #region ATTRIBUTES

        /// <summary>
        /// Watchdog period in minutes, so the timer checks the tick once a minute.
        /// </summary>
        private static int _minuteWatchDog = 1;
        /// <summary>
        /// Stopwatch timestamp of the last sign of life. Worker threads write it and the timer
        /// thread reads it, so both sides go through Interlocked.
        /// </summary>
        private static long _ultimoTick;
        private static Timer _watchdog;
        /// <summary>
        /// Tolerance in minutes before the watchdog acts. The wait loop refreshes the tick every
        /// second, so only a single step that stays busy for over 30 minutes trips it.
        /// </summary>
        private const int _minuteToleranciaWatchDog = 30;
        /// <summary>
        /// Name of the step in progress, quoted in the watchdog notification. It becomes "Fim do
        /// ciclo" when the cycle ends.
        /// </summary>
        private static string _ultimoTarefaIniciada;
        /// <summary>
        /// Date (midnight) of the last run of each nightly task. A task is skipped when its stored
        /// date is already today.
        /// </summary>
        private static DateTime? _ultimaExecucaoBackup;
        private static DateTime? _ultimaExecucaoLimpeza;
        private static DateTime? _ultimaVeirificacaoDiscoCheio;

        /// <summary>
        /// Not readonly because worker_RunWorkerCompleted replaces this instance with a new worker.
        /// </summary>
        private static BackgroundWorker bgwSincronismo = new BackgroundWorker();
        private static readonly BackgroundWorker bgwValidacaoRemota = new BackgroundWorker();
        private static readonly BackgroundWorker bgwEventos = new BackgroundWorker();
        private static readonly BackgroundWorker bgwVerificarVersao = new BackgroundWorker();

        #endregion

        /// <summary>
        /// Metodo para iniciar os processos dos modulos
        /// </summary>
        public static void StartBackGroundWorker()
        {
            // Only the sync worker supports cancellation and has a completion handler that
            // restarts it; the other three workers stop for good if their loop ever exits.
            bgwSincronismo.DoWork += new DoWorkEventHandler(worker_DoWork);
            bgwSincronismo.WorkerSupportsCancellation = true;
            bgwSincronismo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);

            bgwValidacaoRemota.DoWork += new DoWorkEventHandler(bgwValidacaoRemota_DoWork);
            bgwEventos.DoWork += new DoWorkEventHandler(bgwPuxarEventos_DoWork);
            bgwVerificarVersao.DoWork += new DoWorkEventHandler(bgwVerificarVersao_DoWork);

            // Calling this method a second time would make RunWorkerAsync throw, since the static
            // workers would already be busy.
            bgwSincronismo.RunWorkerAsync();
            bgwValidacaoRemota.RunWorkerAsync();
            bgwEventos.RunWorkerAsync();
            bgwVerificarVersao.RunWorkerAsync();

            // The watchdog is started only after the sync worker is running, because it relies on
            // that worker refreshing the tick.
            StartWatchDog();
        }

        #region BACKGROUNDWORKER_DO_WORK

        /// <summary>
        /// Metodo para enviar os eventos de acesso para os modulos conectados
        /// </summary>
        /// <param name="sender">BackGround Sender</param>
        /// <param name="e">Argumento do evento</param>
        private static void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var bw = (BackgroundWorker)sender;

            // The loop exits only through the cancellation break below. Exceptions are caught
            // inside, so one failed step just ends that cycle.
            while (true)
            {
                // The stopwatch starts at the beginning of the cycle, so the wait afterwards
                // covers the remainder of the interval rather than a full interval.
                var sw = Stopwatch.StartNew();

                UpdateInteracao();

                try
                {
                    //Faz o cancelamento do worker caso necessite ( Motivo: Alguma falha na primeira execução ) 
                    if (bw.CancellationPending)
                    {
                        LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.INFORMATION, "Do work do integrador parou!!", DateTime.Now);
                        // Marks the result as cancelled. RunWorkerCompleted still fires and builds
                        // a fresh worker, so cancelling means a restart rather than a stop.
                        e.Cancel = true;
                        break;
                    }

                    if (GlobalVariables.Sincronizar_dados)
                    {
                        SetStackStrace("Iniciando Sincronismo");
                        SincronizacaoDados.Sincronizar();
                    }

                    if (GlobalVariables.SERVIDOR) { SetStackStrace("Inicio de tratamento das configurações opcionais"); }

                    // Dispatcher.Invoke runs TratarOpcionais on the WPF UI thread and blocks until
                    // it finishes. It runs every cycle, whatever the flags are.
                    Application.Current.Dispatcher.Invoke(() => { GlobalVariables.MainWindow.TratarOpcionais(); });

                    // With equipment connection on, the hub starts before modules are configured,
                    // and commands are executed only after monitoring is refreshed.
                    if (GlobalVariables.Conectar_equipamentos)
                    {
                        SetStackStrace("Iniciando Hub");
                        HubStarter.Start();

                        SetStackStrace("Configurando modulos");
                        ModuloController.ConfigurarModulos();

                        SetStackStrace("Atualizando Monitoramento");
                        GlobalVariables.MainWindow.AtualizarMonitoramento(true);

                        SetStackStrace("Executando Comandos");
                        ModuloController.ExecutarComandos();

                        SetStackStrace("Escrevendo Dispositivos");
                        DispositivoController.EscreverDispositivos(null, false);

                        SetStackStrace("Verificando ip do servidor");
                        ModuloController.VerificarServicoEventos();

                        SetStackStrace("Processando comandos perdidos");
                        ProcessarComandoPerdidosController.ProcessarComandosPerdidos();

                        // An empty message stores "Fim do ciclo" as the last task and writes no
                        // log.
                        SetStackStrace("", false);
                    }
                    else
                    {
                        SetStackStrace("Exibindo modulos do servidor", false);

                        using (IntegradorDbContext context = new IntegradorDbContext())
                        {

                            // ToList loads the active modules of this condominium before
                            // iterating, so the context query is closed before the loop body runs.
                            foreach (var mod in context.Modulo.Where(x => x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.ativo).ToList())
                            {
                                // The host's addresses are looked up again for every module.
                                // ConfigurarModulos runs once per active module whose ip is local,
                                // so two matching modules mean two calls.
                                List<string> localIPs = Dns.GetHostEntry(Dns.GetHostName()).AddressList
                                    .Select(x => x.ToString())
                                    .ToList();

                                if (localIPs.Contains(mod.ip))
                                {
                                    ModuloController.ConfigurarModulos();
                                }
                            }
                        }

                        SetStackStrace("", false);
                    }
                }
                catch (Exception ex)
                {
                    // After logging, the finally block still schedules the nightly tasks and
                    // waits, and the loop continues.
                    LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"Erro do work: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                }
                finally
                {
                    // Nightly tasks run on a separate task, so the wait that follows is not
                    // delayed by them.
                    ProcessarDemandasNoturnas();
                    // The wait is wrapped in its own try so an error there is logged instead of
                    // ending the loop.
                    try { AguardarIntervaloDoCiclo(bw, sw); } catch (Exception ex2) { LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"Erro ao esperar processo: {ex2.Message} ----- {ex2.StackTrace}", DateTime.Now); }
                }
            }
        }

        private static void AguardarIntervaloDoCiclo(BackgroundWorker bw, Stopwatch duracaoCiclo)
        {
            //  aguarda exatamente Intervalo_execucao minutos a partir do inicio do ciclo,
            //  fatiando em 1s para responder ao CancellationPending (watchdog / restart).
            var intervalo = TimeSpan.FromMinutes(GlobalVariables.Intervalo_execucao);

            // Example: Intervalo_execucao is 5 and the cycle took 2m10s, so about 170 one-second
            // sleeps follow. If the cycle took longer than the interval, the method returns at
            // once. On cancellation it returns early and the next iteration breaks.
            while (!bw.CancellationPending)
            {
                var restante = intervalo - duracaoCiclo.Elapsed;
                if (restante <= TimeSpan.Zero) return;

                UpdateInteracao();
                // Sleeps at most one second, and the last slice uses the exact remainder.
                // Refreshing the tick in each slice keeps the watchdog from firing during the
                // wait.
                Thread.Sleep((int)Math.Min(restante.TotalMilliseconds, 1000));
            }
        }

        /// <summary>
        /// Empty body, so this worker finishes as soon as it starts.
        /// </summary>
        private static void bgwPuxarEventos_DoWork(object sender, DoWorkEventArgs e)
        {
        }

        /// <summary>
        /// Every 20 seconds, unless running offline, calls DefinirModoRemoto on each turnstile and
        /// gatehouse controller that has online validation. Each list is copied with ToList before
        /// looping.
        /// </summary>
        private static void bgwValidacaoRemota_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (!GlobalVariables.OPERAR_OFFLINE)
                {
                    try
                    {
                        if (GlobalVariables.ControladoraCatracaAtiva() && GlobalVariables.listCatracaController != null)
                        {
                            foreach (var item in GlobalVariables.listCatracaController.Where(x => x.GetCatraca().ValidacaoOnline).ToList())
                            {
                                item.DefinirModoRemoto();
                            }
                        }

                        if (GlobalVariables.ModuloGuaritaAtivo() && GlobalVariables.listGuaritaController != null)
                        {
                            foreach (var item in GlobalVariables.listGuaritaController.Where(x => x.GetGuarita().ValidacaoOnline).ToList())
                            {
                                item.DefinirModoRemoto();
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                    }
                }

                // The sleep is outside the offline check, so an offline instance still polls the
                // flag every 20 seconds.
                Thread.Sleep(20 * 1000);
            }
        }

        /// <summary>
        /// Every 60 seconds a client compares its version with the server. Every instance, server
        /// included, then saves its application record.
        /// </summary>
        private static void bgwVerificarVersao_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    if (!GlobalVariables.SERVIDOR) UpdateController.VerificarVersaoClienteComServidor(true);

                    UpdateController.SalvarRegistroDaAplicacao(null);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"Erro ao executar verificação de versão com o servidor: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                }
                finally
                {
                    try { Thread.Sleep(60000); } catch (Exception ex) { LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"Erro ao esperar processo: {ex.Message} ----- {ex.StackTrace}", DateTime.Now); }
                }
            }
        }

        #endregion

        #region BACKGROUNDWORKER_WORK_COMPLETED

        /// <summary>
        /// Metodo que reinicia o processo de sincronismo caso ele finalize por algum erro
        /// </summary>
        /// <param name="sender"></param>
        private static void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // The worker runs this whenever its DoWork returns, which worker_DoWork does only
            // after cancellation. The old worker is disposed and a new one gets its handlers
            // attached again.
            bgwSincronismo.Dispose();

            bgwSincronismo = new BackgroundWorker();
            bgwSincronismo.DoWork += worker_DoWork;
            bgwSincronismo.RunWorkerAsync();
            bgwSincronismo.WorkerSupportsCancellation = true;
            bgwSincronismo.RunWorkerCompleted += new RunWorkerCompletedEventHandler(worker_RunWorkerCompleted);
        }

        #endregion

        #region WATCHDOG
        
        /// <summary>
        /// Com base no último tick registrado verifica se o processo de sincronismo travou
        /// </summary>
        private static void StartWatchDog()
        {
            // Refreshing the tick first gives the watchdog a fresh baseline.
            UpdateInteracao();

            TimerCallback tcb = _ =>
            {
                // Converts the tick gap to milliseconds as (now - last) * 1000 / Frequency. With a
                // frequency of 10,000,000 and a gap of 18,000,000,000 ticks, that is 1,800,000 ms,
                // exactly 30 minutes: not greater, so nothing happens yet.
                if ((Stopwatch.GetTimestamp() - GetUltimoTick()) * 1000d / Stopwatch.Frequency > TimeSpan.FromMinutes(_minuteToleranciaWatchDog).TotalMilliseconds)
                {
                    LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"Work parou, erro pego pelo watchdog, iniciando novo cliclo de vida", DateTime.Now);

                    // CancelAsync only sets CancellationPending. The loop sees it at the top of a
                    // cycle or in a wait slice, so a call that is stuck is not interrupted and
                    // this check repeats each minute while the tick stays old.
                    if (bgwSincronismo != null)
                        bgwSincronismo.CancelAsync();

                    ExceptionController.NotificarWeb(new ArgumentException($"Integrador parou de funcionar. Ultima tarefa iniciada foi: {_ultimoTarefaIniciada}" ), "WORK_PAROU");
                }
            };

            // First check after 10 seconds, then once a minute. The timer is kept in a static
            // field so it stays referenced.
            _watchdog = new Timer(tcb, null, 10 * 1000, (int)TimeSpan.FromMinutes(_minuteWatchDog).TotalMilliseconds);
        }

        /// <summary>
        /// Faz o cancelamento de o reinicio do worker de sincronismo de dados
        /// </summary>
        public static void RestartWorker()
        {
            // Only requests cancellation. The restart itself is done by worker_RunWorkerCompleted
            // once the loop breaks.
            if (bgwSincronismo != null) bgwSincronismo.CancelAsync();
        }

        #endregion

        /// <summary>
        /// Salva o tick atual do cronometro
        /// </summary>
        public static void UpdateInteracao()
        {
            Interlocked.Exchange(ref _ultimoTick, Stopwatch.GetTimestamp());
        }

        /// <summary>
        /// Retorna o ultimo tick salvo
        /// </summary>
        private static long GetUltimoTick()
        {
            return Interlocked.Read(ref _ultimoTick);
        }

        /// <summary>
        /// Exibe na UI a tarefa iniciada e salva a data atual para usar de base caso o processo tenha que ser interrompido
        /// </summary>
        /// <param name="msg"></param>
        private static void SetStackStrace(string msg, bool registra_log = true)
        {
            UpdateInteracao();

            Interlocked.Exchange(ref _ultimoTarefaIniciada, string.IsNullOrWhiteSpace(msg) ? "Fim do ciclo" : msg);

            // The UI gets the raw message, which may be empty, while the stored task name uses the
            // fallback text.
            GlobalVariables.MainWindow.AtualizarStatusRotina(msg);

            if (registra_log)
                LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.INFORMATION, $"WORK - {msg}");
        }

        /// <summary>
        /// Métodos de limpeza, espaço em disco e backup de pacotes. Roda fora do work principal pra não atrasar o relógio do ciclo de catraca/guarita.
        /// </summary>
        public static void ProcessarDemandasNoturnas()
        {
            // The task is started and not awaited, so the caller never sees its errors. They are
            // logged in the catch below.
            Task.Run(() =>
            {
                try
                {
                    // Each check reads its own DateTime.Now because the task before it may have
                    // taken a long time.
                    DateTime agoraLimpeza = DateTime.Now;
                    if (DeveExecutarLimpeza(agoraLimpeza))
                    {
                        // The date is recorded before the task runs, so a run that fails is not
                        // retried the same day.
                        _ultimaExecucaoLimpeza = agoraLimpeza.Date;
                        FileController.ApagarArquivosAntigos();
                    }

                    DateTime agoraBackup = DateTime.Now;
                    // Cleanup runs on every instance. Backup and the disk check run only on the
                    // server.
                    if (GlobalVariables.SERVIDOR && DeveExecutarBackup(agoraBackup))
                    {
                        _ultimaExecucaoBackup = agoraBackup.Date;
                        FileController.ExecutarRotinaBackupAutomatico();
                    }

                    DateTime agoraDisco = DateTime.Now;
                    if (GlobalVariables.SERVIDOR && DeveExecutarVerificacaoDeDisco(agoraDisco))
                    {
                        _ultimaVeirificacaoDiscoCheio = agoraDisco.Date;
                        FileController.VerificarDiscoCheio();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(ModuloTipo.SERVIDOR, Util.GetIPMachine(), LogTipo.ERROR, $"Erro ao processar demandas pós-work: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                }
            });
        }

        private static bool DeveExecutarLimpeza(DateTime agora)
        {
            // The window is 01:00 to 01:58, since minute 59 is excluded. If no cycle ends inside
            // this window, cleanup is skipped that day.
            if (agora.Hour == 1 && agora.Minute >= 0 && agora.Minute < 59)
                return _ultimaExecucaoLimpeza == null || _ultimaExecucaoLimpeza.Value.Date < agora.Date;
            return false;
        }

        private static bool DeveExecutarBackup(DateTime agora)
        {
            // The backup window is 03:00 to 03:58 and follows the same once-per-date rule as
            // cleanup.
            if (agora.Hour == 3 && agora.Minute >= 0 && agora.Minute < 59)
                return _ultimaExecucaoBackup == null || _ultimaExecucaoBackup.Value.Date < agora.Date;
            return false;
        }

        private static bool DeveExecutarVerificacaoDeDisco(DateTime agora)
        {
            // The disk check window is 15:00 to 15:58, also limited to one run per calendar date.
            if (agora.Hour == 15 && agora.Minute >= 0 && agora.Minute < 59)
                return _ultimaVeirificacaoDiscoCheio == null || _ultimaVeirificacaoDiscoCheio.Value.Date < agora.Date;
            return false;
        }

    }
}
