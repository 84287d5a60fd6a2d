/*
 * Keeps one shared SignalR connection to the server's IntegradorHub and offers static methods that
 * call hub methods and wait for them to finish. ConnectAsync builds the connection on first use,
 * registers handlers for messages the server pushes, and waits up to 30 seconds for Start. Most
 * handlers pass the message to the main window through the WPF dispatcher; label printing runs on
 * a worker task. When the connection closes or drops, or a connect attempt fails, Reconnect runs a
 * loop that tries again every 60 seconds until StateChanged reports Connected. Each wrapper calls
 * Connect, returns null, 0 or nothing when there is no proxy, and logs exceptions instead of
 * throwing them.
 */
using Integrador.Controller.Impressora;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model;
using MiveMex.Support;
using Integrador.Utility;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using static Integrador.GlobalVariables;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Connectivity.SignalR.Client
{
    public class HubClientController
    {
        /// <summary>
        /// The single live connection, shared by every caller; ConnectAsync replaces it each time
        /// it builds a new one.
        /// </summary>
        private static HubConnection connection;
        /// <summary>
        /// Proxy for IntegradorHub. Once it is set and no reconnect loop is running, ConnectAsync
        /// returns it as is, without checking the connection state.
        /// </summary>
        private static IHubProxy hub;
        /// <summary>
        /// True while Reconnect's loop runs. It stops a second loop from starting, and it makes
        /// ordinary ConnectAsync calls return null.
        /// </summary>
        private static bool reconectando = false;
        /// <summary>
        /// Only Connection_Closed and Connection_StateChanged set this flag; the Reconnect loop
        /// keeps going until it becomes true.
        /// </summary>
        private static bool conectado = false;

        /// <summary>
        /// reconexao is true only when the Reconnect loop calls this method, which lets that loop
        /// build a connection while ordinary callers are turned away.
        /// </summary>
        public static async Task<IHubProxy> ConnectAsync(bool reconexao = false)
        {
            try
            {
                // Fast path: after the first successful build, callers get the cached proxy.
                if (hub != null && !reconectando)
                    return hub;

                // Enquanto o laço de reconexão roda, só ele abre uma nova conexão
                if (reconectando && !reconexao)
                    return null;

                string serverIp = GlobalVariables.Ip_servidor; // seu IP

                // With no server set, or with localhost, the method returns null without throwing,
                // so no reconnect loop starts.
                if (serverIp == null || serverIp == "localhost")
                {
                    // Se não tiver servidor configurado, não tenta conectar
                    // Retorna nulo para indicar que não há conexão
                    return null;
                }

                // The old connection's handlers are removed before it is disposed, so events it
                // raises no longer reach Connection_Closed or Connection_StateChanged.
                if (connection != null)
                {
                    connection.Closed -= Connection_Closed;
                    connection.StateChanged -= Connection_StateChanged;
                    connection.Dispose();
                }

                // The URL is built from the configured server IP with plain http and the fixed
                // port 10057.
                connection = new HubConnection("http://" + GlobalVariables.Ip_servidor + ":10057/");

                hub = connection.CreateHubProxy("IntegradorHub");
                // Ignoring reference loops lets objects with cyclic references, such as database
                // models, be serialized instead of raising an error.
                hub.JsonSerializer.ReferenceLoopHandling = ReferenceLoopHandling.Ignore;

                // The handlers are attached before Start, so the switch to Connected during Start
                // sets conectado.
                connection.Closed += Connection_Closed;
                connection.StateChanged += Connection_StateChanged;

                // Opens the new-visitor screen for the pushed authorization only when automatic
                // opening is enabled and the main window exists. Unlike most handlers below, it
                // calls the window directly rather than through the dispatcher.
                hub.On<int?, int?>("AbrirAcessoAutorizacao", (autorizacaoAcesso, visitante) =>
                {
                    MiveMex.Support.LogManager.Add(null, MiveMex.Enumeration.LogTipo.Informativo, "Recebendo autorização");

                    if (!GlobalVariables.Abertura_Automatica_Cadastro)
                    {
                        return;
                    }

                    // Se a janela MainWindow estiver acessível
                    if (GlobalVariables.MainWindow == null)
                    {
                        return;
                    }

                    GlobalVariables.MainWindow.ShowNovoVisitanteWith(autorizacaoAcesso, visitante);
                });

                // Logs the machine IP, the capture id, the logged-in person and the base64 length.
                // It then passes the capture to the main window on the UI thread;
                // Dispatcher.Invoke blocks this handler until the window call returns.
                hub.On<long, string>("BiometriaCapturada", (user_id, image64) =>
                {
                    string ipMachine = Util.GetIPMachine();
                    MiveMex.Support.LogManager.Add(null, MiveMex.Enumeration.LogTipo.Informativo,
                        $"Captura de digital, status: template recebido na Client com ip: {ipMachine}, id da captura :{user_id}, cadastrado por {GlobalVariables.PessoaLogada?.nome}, tamanho base 64: {image64?.Length}");

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        GlobalVariables.MainWindow.BiometriaCapturada(user_id, image64);
                    });
                });

                // Evento que nao foi enviado para a classe que pediu a captura na requisição sincrona especifica, este evento é para enviar para a janela principal atualizar os componentes que capturaram uma biometria em modo assincrono
                hub.On<long, string, bool?>("AtualizarStatusBiometriaCapturada", (user_id, image64, erro) =>
                {
                    // Marshalled to the UI thread; a null erro is passed on as false.
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        GlobalVariables.MainWindow.AtualizarStatusBiometriaCapturada(user_id, image64, erro.GetValueOrDefault());
                    });
                });

                hub.On<int, string>("CartaoNaoIdentificado", (tipo, serial) =>
                {
                });

                // Asks the main window to refresh its monitoring view, passing false.
                hub.On("AtualizarMonitoramento", () =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        GlobalVariables.MainWindow.AtualizarMonitoramento(false);
                    });
                });

                hub.On<int?, int?>("CarregarStatusVisitantes", (visitantesExpirados, visitanteDentroCond) =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // The null-conditional chain means only a main window that is showing
                        // Monitoramento reloads its counters; any other view ignores the push.
                        GlobalVariables.MainWindow?.nvControl.GetCurrentView<Monitoramento>()?.CarregarStatusVisitantes(false, visitantesExpirados, visitanteDentroCond);
                    });
                });


                hub.On("AtualizarEventos", () =>
                {
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        // Same pattern as above: events are reloaded only while Monitoramento is
                        // the current view.
                        GlobalVariables.MainWindow?.nvControl.GetCurrentView<Monitoramento>()?.CarregarEventos(false);
                    });
                });

                hub.On<int, int>("EventoPreCadastro", (visitanteIdLocal, receptorSaidaIdLocal) =>
                {
                    // Called directly on the SignalR thread, with no dispatcher.
                    GlobalVariables.MainWindow.EventoPreCadastro(visitanteIdLocal, receptorSaidaIdLocal);
                });

                // The serial is passed on only while the new-device screen is open; otherwise the
                // push is dropped after being logged.
                hub.On<TipoDispositivo, string, string>("EnviarSerialControleTXParaClient", (tipoDispositivo, serial, contador) =>
                {
                    MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo,
                        $"SignalR - Recebido codigo de cadastro de controle de guarita por chave prog ativada no client, serial recebido: {serial}");

                    // Both MainWindow and novoDispositivo are checked for null, so the push has no
                    // effect when either is missing.
                    GlobalVariables.MainWindow?.novoDispositivo?.GuaritaController_EventoDispositivoNaoCadastrado(tipoDispositivo, serial, contador);
                });

                // The label is ignored unless a Dymo printer controller exists for this moduloId.
                // Printing runs on Task.Run, so this handler returns at once while the print and
                // its confirmation to the server happen apart.
                hub.On<string, int, string, string, string>("ImprimirEtiqueta", (solicitacaoId, moduloId, unidade, pessoa_nome, data) =>
                {
                    // Se não tiver instancias da impressora ignora o evento
                    if (GlobalVariables.listImpressoraDymoController == null || !GlobalVariables.listImpressoraDymoController.Any(x => x.GetImpressora.ModuloId == moduloId))
                    {
                        return;
                    }

                    Task.Run(() =>
                    {
                        ImprimirEtiquetaDymo(solicitacaoId, moduloId, unidade, pessoa_nome, data);
                    });
                });


                // The sound plays only when Som_Evento is set. The wav file is looked up under
                // Resources next to the entry assembly.
                hub.On("TocarSomPassagem", () =>
                {

                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        if (GlobalVariables.Som_Evento)
                        {
                            // Tocando som de novo evento
                            var soundPlayer = new System.Media.SoundPlayer(Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "\\Resources\\alerta_evento.wav");
                            // SoundPlayer.Play returns at once and plays the sound in the
                            // background, so the dispatcher call does not wait for the sound.
                            soundPlayer.Play();
                        }
                    });
                });

                // The 30-second limit applies only to the wait for Start below.
                using (var cancellationToken = new CancellationTokenSource(TimeSpan.FromSeconds(30)))
                {
                    // The token passed to Task.Run cancels only a task that has not started yet.
                    // The time limit itself comes from the WhenAny race that follows.
                    Task connectTask = Task.Run(async () => await connection.Start(), cancellationToken.Token);

                    try
                    {
                        MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo, "SignalR client - Iniciando nova conexão");

                        // Task.Delay(Infinite, token) ends, cancelled, when the token fires at 30
                        // seconds. For example, if Start takes 45 seconds, the delay wins at 30
                        // seconds and the cancellation is thrown while Start keeps running.
                        if (await Task.WhenAny(connectTask, Task.Delay(Timeout.Infinite, cancellationToken.Token)) != connectTask)
                            throw new OperationCanceledException(cancellationToken.Token);

                        // Awaiting the finished task raises any exception Start threw, so a failed
                        // start goes to the outer catch.
                        await connectTask;
                    }
                    catch (OperationCanceledException)
                    {
                        MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo, $"SignalR client - connection.Start() cancelado pois atingiu o tempo limite de conexão em CancellationToken.");

                        // The rethrow reaches the outer catch, which logs it, starts Reconnect and
                        // returns null.
                        throw; // Lançar a exceção novamente sem alterar o stack trace original
                    }
                }

                // Reached only after Start has finished without error.
                return hub;
            }
            catch (Exception ex)
            {
                MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, "SignalR client - erro durante tentativa de conexão: " + ex.Message + " ----- " + ex.StackTrace);
                // Reconnect is async void, so this call returns at its first await and does not
                // wait for the loop. When the caller is the loop itself, Reconnect returns at once
                // because reconectando is already set.
                Reconnect();

                return null;
            }
        }

        /// <summary>
        /// Blocks the calling thread until ConnectAsync finishes, up to about 30 seconds on a new
        /// connection. ConnectAsync catches its own exceptions, so this returns either the proxy or
        /// null.
        /// </summary>
        public static IHubProxy Connect()
        {
            return ConnectAsync().GetAwaiter().GetResult();
        }

        /// <summary>
        /// Raised by the connection when it closes. It clears conectado and starts the reconnect
        /// loop; Reconnect's guard prevents a duplicate loop when StateChanged also reports
        /// Disconnected.
        /// </summary>
        private static async void Connection_Closed()
        {
            MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo, "SignalR  client - Conexão fechada");

            conectado = false;
            Reconnect();
        }

        /// <summary>
        /// Only one loop runs at a time. It stops the current connection, waits one second, then
        /// calls ConnectAsync(true) until the connection reports Connected.
        /// </summary>
        private static async void Reconnect()
        {
            if (reconectando)
                return;

            reconectando = true;

            if (connection != null)
            {
                // The handlers are detached right after Stop so the events it raises do not
                // re-enter these handlers.
                connection.Stop();
                connection.Closed -= Connection_Closed;
                connection.StateChanged -= Connection_StateChanged;
            }

            await Task.Delay(1000);

            do
            {
                MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo, "SignalR client - Tentando reconectar");
                // Because reconectando is true here, ConnectAsync skips the cached hub and always
                // builds a fresh connection.
                await ConnectAsync(true);
                // conectado is set by StateChanged when Start reaches Connected. For example, if
                // the server comes back after three minutes, attempts run at about 1, 61, 121 and
                // 181 seconds.
                if (!conectado)
                    await Task.Delay(60000);
            } while (!conectado);

            // Clearing the flag lets ordinary callers reach the cached hub again and lets a later
            // disconnect start a new loop.
            reconectando = false;
        }

        private static void Connection_StateChanged(StateChange stateChange)
        {
            MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo, 
                $"SignalR client - Estado de conexão alterado de {stateChange.OldState} para {stateChange.NewState}");


            // Only Disconnected and Connected change the flag; other states, such as Reconnecting,
            // are just logged.
            if (stateChange.NewState == ConnectionState.Disconnected)
            {
                conectado = false;
                Reconnect();
            }
            else if (stateChange.NewState == ConnectionState.Connected)
                conectado = true;
        }

        /// <summary>
        /// Every wrapper below follows the same pattern: get the proxy through Connect, which may
        /// block, give up with a log entry when it is null, then invoke. Here Wait blocks until the
        /// server finishes the call, and any error, including the AggregateException from Wait, is
        /// logged and not passed on.
        /// </summary>
        public static void AcionarBotaoVirtual(int receptor_saida_id, int? dispositivoIdLocal, bool salvaEvento, int? tempoAcionamento, int? moradorIdLocal, int? visitanteIdLocal, int? AutorizacaoIdLocal, int AcionadoPorPessoaIdLocal)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro no acionamento de botão virtual - Não foi possível conectar ao servidor");
                    return;
                }

                proxy.Invoke("AcionarBotaoVirtual", receptor_saida_id, dispositivoIdLocal, salvaEvento, tempoAcionamento, moradorIdLocal, visitanteIdLocal, AutorizacaoIdLocal, AcionadoPorPessoaIdLocal).Wait();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void AcionarSaida(int saidaId)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro no acionamento da saída - Não foi possível conectar ao servidor");
                    return;
                }

                proxy.Invoke("AcionarSaida", saidaId).Wait();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void SalvarImagemString64(string nome, string imagemString64)
        {
            try
            {
                IHubProxy proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao salvar imagem - Não foi possível conectar ao servidor");
                    return;
                }

                proxy.Invoke("SalvarImagemString64", nome, imagemString64).Wait();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void CadastrarDispositivo(Dispositivo dispositivo)
        {
            try
            {
                IHubProxy proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro no cadastramento de dispositivo - Não foi possível conectar ao servidor");
                    return;
                }

                // Wait returns after 30 seconds at most and its result is discarded, so a slow
                // registration ends here without notice.
                proxy.Invoke("CadastrarDispositivo", dispositivo).Wait(30_000);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// The server builds the template from the raw image buffer. The image is then rebuilt
        /// locally from the same buffer, width and height and attached to the result.
        /// </summary>
        public static BiometriaControlId GetTemplateControlId(byte[] imageBuf, uint width, uint height)
        {
            try
            {
                IHubProxy proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro na geração de template de biometria ControlId - Não foi possível conectar ao servidor");
                    return null;
                }

                var task = proxy.Invoke<BiometriaControlId>("GetTemplateControlId", imageBuf, width, height);
                task.Wait();

                BiometriaControlId result = task.Result;
                // If the server sends back no object, the exception from this line is caught below
                // and the method returns null.
                result.DigitalImage = MiveMex.Util.ImageBufferToBitmap(imageBuf, width, height);

                return result;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Returns 0 when there is no connection, after the 3-second timeout, or on error, so
        /// callers cannot tell these cases from a real server score of 0.
        /// </summary>
        public static int MatchTemplates(byte[] template1, byte[] template2, string log)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro na comparação de templates da ControlId - Não foi possível conectar ao servidor");
                    return 0;
                }

                var taskAux = proxy.Invoke<int>("MatchTemplates", template1, template2);

                // The call is raced against a 3-second delay; the server's reply is used only if
                // it arrives first.
                var timeOutTask = Task.WhenAny(new Task[] { taskAux, Task.Delay(3000) });
                timeOutTask.Wait();

                if (timeOutTask.Result == taskAux)
                {
                    return taskAux.Result;
                }
                else // TimeOut
                {
                    return 0;
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return 0;
        }

        public static void TocarSomEvento()
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro na comparação de templates da ControlId - Não foi possível conectar ao servidor");
                    return;
                }

                // The server's integer reply is waited for but not used.
                proxy.Invoke<int>("TocarSomEvento").Wait();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void BiometriaCapturada(long user_id, string templateImage64)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro após capturar biometria - Não foi possível conectar ao servidor");
                    return;
                }

                // Blocks until the server has taken the captured template for user_id.
                proxy.Invoke("BiometriaCapturada", user_id, templateImage64).Wait();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void CartaoNaoIdentificado(int tipo, string serial)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao enviar cartão não identificado - Não foi possível conectar ao servidor");
                    return;
                }

                proxy.Invoke("CartaoNaoIdentificado", tipo, serial).Wait();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the server for a fingerprint capture on the given module. Wait(5_000) may time out,
        /// but Result then waits again until the call finishes, so this method returns only when
        /// the server replies or the call fails.
        /// </summary>
        public static string CapturarBiometria(ModuloTipo moduloTipo, int moduloId, int fingerprintId, long idCapturaBiometria)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao capturar biometria - Não foi possível conectar ao servidor");
                    return null;
                }

                // The module type is sent as its integer value.
                var task = proxy.Invoke<string>("CapturarBiometria", (int)moduloTipo, moduloId, fingerprintId, idCapturaBiometria);
                task.Wait(5_000);

                return task.Result;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// The server replies with the face image as base64. It is decoded, loaded and cloned so
        /// the returned Image does not depend on the stream, which is disposed on return.
        /// </summary>
        public static Image CapturarFacial(ModuloTipo moduloTipo, int moduloId)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao capturar facial - Não foi possível conectar ao servidor");
                    return null;
                }

                var task = proxy.Invoke<string>("CapturarFacial", (int)moduloTipo, moduloId);
                task.Wait();



                using (MemoryStream ms = new MemoryStream(Convert.FromBase64String(task.Result)))
                {
                    using (Image imagem = Image.FromStream(ms))
                    {
                        // The clone is returned because both the stream and the loaded image are
                        // disposed when the using blocks end.
                        return imagem.Clone() as Image;
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        public static string ObterVersao()
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao obter versão - Não foi possível conectar ao servidor");
                    return null;
                }

                // Blocks with no time limit until the server replies.
                var task = proxy.Invoke<string>("ObterVersao");
                task.Wait();

                return task.Result;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        public static string GerarId(string tipo)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao gerar id - Não foi possível conectar ao servidor");
                    return null;
                }

                // The id is generated on the server for the given type and returned as a string.
                var task = proxy.Invoke<string>("GerarId", tipo);
                task.Wait();

                return task.Result;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }      

        public static string GerarMoradorModulo(int? morador_id_local, int? morador_id, int? visitante_id_local, int? visitante_id)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao gerar morador_modulo - Não foi possível conectar ao servidor");
                    return null;
                }

                // Blocks with no time limit; the local and server ids of the resident or visitor
                // are passed unchanged.
                var task = proxy.Invoke<string>("GerarMoradorModulo", morador_id_local, morador_id, visitante_id_local, visitante_id);
                task.Wait();

                return task.Result;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Reads a remote-control serial through the server with a 10-second limit. A timeout
        /// returns an empty string, while no connection or an error returns null, so callers can
        /// tell the two apart.
        /// </summary>
        public static string LerControleMip1000IP()
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao ler serial do controle no modulo MIP1000IP - Não foi possível conectar ao servidor");
                    return null;
                }

                // The hub method is named LerControleMip, not after this wrapper.
                var taskAux = proxy.Invoke<string>("LerControleMip");

                var timeOutTask = Task.WhenAny(new Task[] { taskAux, Task.Delay(10_000) });
                timeOutTask.Wait();

                if (timeOutTask.Result == taskAux)
                {
                    return taskAux.Result;
                }
                else // TimeOut
                {
                    return "";
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, $"SignalR - Erro ao ler serial do controle no modulo MIP1000IP: " + ex.Message + " ----- " + ex.StackTrace);
            }

            return null;
        }

        /// <summary>
        /// Tries up to three times, but only an exception leads to another attempt. No connection
        /// or a 10-second timeout returns null at once, and a reply returns the list the server
        /// filled in.
        /// </summary>
        public static SortableBindingList<GlobalVariables.BotaoRow> PegarStatusPortaMio(SortableBindingList<GlobalVariables.BotaoRow> listaBotoes)
        {
            int tentativas = 3;
            for (int i = 0; i < tentativas; i++)
            {
                try
                {
                    var proxy = Connect();

                    if (proxy == null)
                    {
                        LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Erro ao ler status das saidas do MIO400 - Não foi possível conectar ao servidor");
                        return null;
                    }

                    var taskAux = proxy.Invoke<SortableBindingList<GlobalVariables.BotaoRow>>("PegarStatusPortaMio", listaBotoes);

                    var timeOutTask = Task.WhenAny(new Task[] { taskAux, Task.Delay(10_000) });
                    timeOutTask.Wait();

                    if (timeOutTask.Result == taskAux)
                    {
                        return taskAux.Result;
                    }
                    else // TimeOut
                    {
                        return null;
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.Erro, $"SignalR - Erro ao ler status das saidas do MIO400: " + ex.Message + " ----- " + ex.StackTrace);
                }

                // The 500 ms pause comes between attempts only, not after the last one.
                if (i < tentativas - 1)
                {
                    Task.Delay(500).Wait();
                }
            }

            return null;
        }

        /// <summary>
        /// Asks the server to pre-register the given device id.
        /// </summary>
        public static void PreCadastrarVisitante(int dispositivo_id_local)
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR - Não foi possível pré-cadastrar dispositivo, signalr não conectou com o servidor!");
                    return;
                }

                // The invoke is not waited on, so the method returns at once and a failure of the
                // call on the server side never reaches this catch.
                proxy.Invoke("PreCadastrar", dispositivo_id_local);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, $"SignalR - Erro ao ler serial do controle no modulo MIP1000IP: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Runs on a worker task started by the ImprimirEtiqueta handler. It prints through
        /// ProcessarComandoPerdidosController, then reports the success flag and message back with
        /// the solicitacaoId, waiting up to 10 seconds. When no proxy is available the print still
        /// happens but is not confirmed.
        /// </summary>
        private static void ImprimirEtiquetaDymo(string solicitacaoId, int moduloId, string unidade, string pessoa_nome, string data)
        {
            try
            {
                MiveMex.Support.LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Informativo,
                    $"SignalR client - Recebida etiqueta do servidor, módulo: {moduloId}, solicitação: {solicitacaoId}");

                var result = Controller.ProcessarComandoPerdidosController.ImprimirEtiquetaDymo(moduloId, unidade, pessoa_nome, data, out string mensagem);

                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR client - Erro ao confirmar a etiqueta - Não foi possível conectar ao servidor");
                    return;
                }

                proxy.Invoke("ConfirmarResposta", solicitacaoId, result.Item1, mensagem).Wait(10_000);
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, $"SignalR client - Erro ao imprimir etiqueta do servidor: " + ex.Message + " -- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Asks the server to run AtualizarEventosSignalR without waiting for it to finish; only
        /// errors raised before the call is sent are logged here.
        /// </summary>
        public static void AtualizarEventos()
        {
            try
            {
                var proxy = Connect();

                if (proxy == null)
                {
                    LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Alerta, "SignalR client- Erro ao solicitar evento para o servidor");
                    return;
                }

                proxy.Invoke("AtualizarEventosSignalR");
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, $"SignalR client- Erro ao solicitar evento para o servidor: " + ex.Message + " -- " + ex.StackTrace);
            }
        }
    }
}
