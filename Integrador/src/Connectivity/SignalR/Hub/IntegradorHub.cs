/*
 * Defines the SignalR hub that links this application's instances and its clients in both
 * directions. Clients call instance methods to fire outputs, capture fingerprints or faces,
 * generate ids, report their machine data and confirm label prints. Static methods run inside this
 * process and use GetHubContext to broadcast to every connected client. Most of them also refresh
 * the local WPF window through the dispatcher. Most broadcasts are gated by GlobalVariables flags
 * (Conectar_equipamentos or SERVIDOR), and the device controllers come from shared static lists in
 * GlobalVariables. Label printing is a round trip: ImprimirEtiquetaNoClient parks a
 * TaskCompletionSource under a fresh GUID, broadcasts the job, then blocks until a client calls
 * ConfirmarResposta with that GUID or the timeout expires.
 */
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using Integrador.Connectivity.SignalR.Client;
using Integrador.Controller;
using Integrador.Controller.Commbox;
using Integrador.Controller.ControlId;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Intelbras;
using System.Windows;
using MiveMex.Enumeration;
using Integrador.Utility;
using MiveMex.Controller;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using Integrador.Utility.Extension;
using MiveMex.Support;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Media;
using System.Reflection;
using System.Runtime.Remoting;
using static Integrador.GlobalVariables;
using Util = Integrador.Utility.Util;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using AcionamentoController = Integrador.Controller.AcionamentoController;
using DispositivoController = Integrador.Controller.DispositivoController;

namespace Integrador.Connectivity.SignalR.Hub
{
    [HubName("IntegradorHub")]
    // ReSharper disable once InconsistentNaming
    public class IntegradorHub : Microsoft.AspNet.SignalR.Hub
    {
        /// <summary>
        /// How long ImprimirEtiquetaNoClient blocks, 45 seconds, waiting for a client's
        /// ConfirmarResposta before it reports that the printer machine did not answer.
        /// </summary>
        private const int TIMEOUT_IMPRESSAO_CLIENT_MS = 45000;

        #region Servidor chama client
        public void AcionarSaida(int saidaId)
        {
            AcionamentoController.AcionarSaida(saidaId);
        }
        /// <summary>
        /// Looks up the ReceptorSaida row whose receptor_saida equals the given id. If no row
        /// matches, it returns without firing anything and without telling the caller. Otherwise it
        /// forwards the matched id and the remaining arguments unchanged.
        /// </summary>
        public void AcionarBotaoVirtual(int receptor_saida_id, int? dispositivoIdLocal, bool salvaEvento,int? tempoAcionamento, int? moradorIdLocal, int? visitanteIdLocal, int? AutorizacaoIdLocal, int AcionadoPorPessoaIdLocal)
        {
            using (var context = new IntegradorDbContext())
            {
                var receptor = context.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptor_saida_id);
                if (receptor == null) return;
                AcionamentoController.AcionarSaida(receptor.receptor_saida, dispositivoIdLocal, salvaEvento, tempoAcionamento, moradorIdLocal, visitanteIdLocal, AutorizacaoIdLocal, AcionadoPorPessoaIdLocal);
            }
        }
        public void SalvarImagemString64(string nome, string imagemString64)
        {
            MiveMex.Util.SalvarImagemString64(nome, imagemString64);
        }
        public void CadastrarDispositivo(Dispositivo dispositivo)
        {
            // Only id_local is read from the object the client sends; no other field of it is used
            // here.
            DispositivoController.EscreverDispositivos(dispositivo.id_local, false);
        }

        public BiometriaControlId GetTemplateControlId(byte[] imageBuf, uint width, uint height)
        {
            // The width and height arrive as uint and are cast to int for the template call. The
            // quality score is computed from the template just produced, not from the raw image.
            var fingerTemplate = FenlazaIDKitController.GetTemplate(imageBuf, (int)width, (int)height);
            var quality = FenlazaIDKitController.GetTemplateQuality(fingerTemplate);
            var bmpEncoded = MiveMex.Util.ImageBufferToBitmap(imageBuf, width, height);

            // The result carries the raw image buffer, a null second argument, the template and
            // its quality.
            return new BiometriaControlId(imageBuf, null, fingerTemplate, quality);
        }
        public int MatchTemplates(byte[] template1, byte[] template2)
        {
            // The score from the library is returned unchanged to the calling client.
            var match = FenlazaIDKitController.MatchTemplates(template1, template2);
            return match;
        }

        /// <summary>
        /// Static and meant for server-side code. It does nothing unless Conectar_equipamentos is
        /// true. The broadcast has its own try, so a SignalR failure is logged and the local
        /// new-visitor window can still open. The window opens only when
        /// Abertura_Automatica_Cadastro is on and MainWindow exists.
        /// </summary>
        public static void AbrirAcessoAutorizacao(int? autorizacao_id_local, int? visitante_id_local = null)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(ModuloTipo.TipoModulo0, Util.GetIPMachine(), LogTipo.LogGeral, "Abrindo autorização");
                    try
                    {
                        var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.AbrirAcessoAutorizacao(autorizacao_id_local, visitante_id_local);

                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }

                    if (GlobalVariables.Abertura_Automatica_Cadastro && GlobalVariables.MainWindow != null)
                        GlobalVariables.MainWindow.ShowNovoVisitanteWith(autorizacao_id_local, visitante_id_local);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public static void TocarSomEvento()
        {
            try
            {
                // The flag check and playback run on the WPF UI thread. Dispatcher.Invoke blocks
                // until they finish, and SoundPlayer.Play then plays the file asynchronously.
                Application.Current.Dispatcher.Invoke(delegate
                {
                    if (GlobalVariables.Som_Evento)
                    {
                        var diretorio = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
                        // The file is looked up next to the entry assembly. For example,
                        // C:\App\Integrador.exe gives C:\App\Resources\alerta_evento.wav.
                        var caminhoSomdeAlerta = diretorio + "\\Resources\\alerta_evento.wav";

                        SoundPlayer soundPlayer = new SoundPlayer(@caminhoSomdeAlerta);
                        soundPlayer.Play();
                    }
                });


                // Clients are told to play their sound whether or not Som_Evento is on locally.
                var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();

                context.Clients.All.TocarSomPassagem();

            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ($"{ex.Message} ----- {ex.StackTrace}"));
            }

        }

        /// <summary>
        /// Sends the captured fingerprint to every client and then to the local window. A broadcast
        /// failure is caught separately, so the window update still runs. An error in the window
        /// update is caught by the outer handler.
        /// </summary>
        public static void BiometriaCapturada(long user_id, string image64)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, LogTipo.LogGeral, "Biometria capturada");
                    try
                    {
                        var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.BiometriaCapturada(user_id, image64);

                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        GlobalVariables.MainWindow.BiometriaCapturada(user_id, image64);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Unlike the biometric notifications, this one is gated by SERVIDOR, so only the server
        /// instance broadcasts the pre-registration event and shows it locally.
        /// </summary>
        public static void EventoPreCadastro(int visitanteIdLocal, int receptorSaida)
        {
            try
            {
                if (GlobalVariables.SERVIDOR)
                {
                    try
                    {

                        var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();

                        context.Clients.All.EventoPreCadastro(visitanteIdLocal, receptorSaida);


                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }

                    GlobalVariables.MainWindow.EventoPreCadastro(visitanteIdLocal, receptorSaida);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// Same flow as BiometriaCapturada, with the erro flag passed through to every client and
        /// to the local window.
        /// </summary>
        public static void AtualizarStatusBiometriaCapturada(long user_id, string image64, bool erro = false)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    try
                    {
                        //Envia para TODOS os integradores
                        var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.AtualizarStatusBiometriaCapturada(user_id, image64, erro);

                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }

                    Application.Current.Dispatcher.Invoke(delegate
                    {
                        GlobalVariables.MainWindow.AtualizarStatusBiometriaCapturada(user_id, image64, erro);
                    });
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// There is no inner try here, so a broadcast failure jumps straight to the outer log.
        /// </summary>
        public static void CartaoNaoIdentificado(int tipo, string serial)
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, LogTipo.LogGeral, "Cartão não identificado: " + serial);

                    var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                    context.Clients.All.CartaoNaoIdentificado(tipo, serial);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Dispatches on the numeric moduloTipo. Each branch first checks that its controller
        /// family is active, then finds the controller whose ModuloId matches. Either failure logs
        /// an alert and returns null. The 40 branch starts a remote capture with idCapturaBiometria
        /// and then falls through to the final null. The 110 branch returns
        /// CapturarDigital(fingerprintId). The 130 branch returns
        /// RemoteBioCapture(idCapturaBiometria). The 102 branch returns an empty string once its
        /// controller is found. Any other type, a disconnected instance or an exception all give
        /// null.
        /// </summary>
        public string CapturarBiometria(int moduloTipo, int moduloId, int fingerprintId, int idCapturaBiometria)
        {
            dynamic IdBiometria = null;
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    LogManager.Add(null, LogTipo.LogGeral, "Capturando biometria");
                    try
                    {
                        if (moduloTipo == 40)
                        {
                            if (!GlobalVariables.ControlIdAtiva())
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Não há terminais Control Id ativos no sistema");
                                return null;
                            }

                            var controladora = GlobalVariables.listControlIdController.FirstOrDefault(x => x.GetControladoraControlId().ModuloId == moduloId);
                            if (controladora == null)
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Terminal Control Id selecionado não está ativo no sistema");
                                return null;
                            }

                            controladora.RemoteCaptureFingerprint(idCapturaBiometria);
                        }
                        else if (moduloTipo == 110)
                        {
                            if (!GlobalVariables.HikvisionFacialAtivo())
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Não há terminais Hikvision ativos no sistema");
                                return null;
                            }

                            var controladora = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == moduloId);
                            if (controladora == null)
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Terminal Hikvision selecionado não está ativo no sistema");
                                return null;
                            }

                            return controladora.CapturarDigital(fingerprintId);
                        }
                        else if (moduloTipo == 130)
                        {
                            if(!GlobalVariables.IntelbrasFacialAtivo())
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Não há terminais intelbras ativos no sistema");
                                return null;
                            }
                            var controladora = GlobalVariables.listIntelbrasFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == moduloId);
                            if (controladora == null)
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Terminal intelbras selecionado não está ativo no sistema");
                                return null;
                            }
                            return controladora.RemoteBioCapture(idCapturaBiometria);
                        }
                        else if (moduloTipo == 102)
                        {
                            if (!GlobalVariables.IntelbrasCt3000Ativo())
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "Cliente solicitou cadastro biometrico pela ct 3000, mas não há ct300 ativos no sistema para fazer a coleta de digital");
                                return null;
                            }
                            var controladora = GlobalVariables.listIntelbrasCt3000Controller.FirstOrDefault(x => x.GetIntelbrasCt3000().ModuloId == moduloId);
                            if (controladora == null)
                            {
                                LogManager.Add(null, LogTipo.LogAlerta, "ct3000 selecionado não está ativo no sistema, cadastro biometrico cancelado!");
                                return null;
                            }

                            long.TryParse(idCapturaBiometria.ToString(), out var captutaBio);
                            return "";
                        }
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }

            return IdBiometria;
        }

        /// <summary>
        /// Only moduloTipo 110 does any work. It returns the face obtained from the matching
        /// Hikvision terminal. Type 40 has an empty branch, and it and every other type end at the
        /// final null, as do a disconnected instance and any exception.
        /// </summary>
        public string CapturarFacial(int moduloTipo, int moduloId)
        {
            dynamic IdBiometria = null;
            try
            {
                if (!GlobalVariables.Conectar_equipamentos)
                {
                    return null;
                }

                LogManager.Add(null, LogTipo.LogGeral, "Capturando biometria");
                try
                {
                    if (moduloTipo == 40)
                    {
                    }
                    else if (moduloTipo == 110)
                    {
                        if (!GlobalVariables.HikvisionFacialAtivo())
                        {
                            LogManager.Add(null, LogTipo.LogAlerta, "Não há terminais Hikvision ativos no sistema");
                            return null;
                        }

                        var controladora = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == moduloId);
                        if (controladora == null)
                        {
                            LogManager.Add(null, LogTipo.LogAlerta, "Terminal Hikvision selecionado não está ativo no sistema");
                            return null;
                        }

                        return controladora.ObterFacePeloTerminal();
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                }

            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }

            return IdBiometria;
        }

        public string ObterVersao()
        {
            // VERSAO comes from the static import of GlobalVariables.
            return VERSAO;
        }

        public string LerControleMip()
        {
            using (var context = new IntegradorDbContext())
            {
                LogManager.Add(ModuloTipo.TipoModulo0, Util.GetIPMachine(), LogTipo.LogGeral, "SignalR - Recebido Leitura de controle");

                // Takes the first module of type TipoIntelbrasMip1000 in this condominium. If
                // there are several, the others are ignored.
                var modulo = context.Modulo.FirstOrDefault(x => x.condominio_id == ID_CONDOMINIO && x.modulo_tipo_id == (int)ModuloTipo.TipoIntelbrasMip1000);
                if (modulo != null)
                {
                    // Matches the running controller to the database row by IP and by port. The
                    // numeric port is compared as text against the controller's Porta string.
                    var mip = GlobalVariables.listIntelbrasMip1000Controller.FirstOrDefault(x => modulo.ip == x.GetMip1000().Ip && modulo.porta.ToString() == x.GetMip1000().Porta);
                    if (mip != null)
                    {
                        var serial = mip.LerControleRf();
                        var contador = mip.contadorMip;
                        // The counter is cleared after each read, so a later call does not return
                        // the same value again.
                        mip.contadorMip = "";
                        // The serial and counter are joined with a semicolon. For example, serial
                        // "1234" and counter "5" give "1234;5". If no module or controller is
                        // found, the method returns an empty string.
                        return serial + ";" + contador;
                    }
                }

                return string.Empty;
            }
        }

        /// <summary>
        /// Only the first Mio400 controller is queried. The method returns null when the list is
        /// null or empty.
        /// </summary>
        public SortableBindingList<BotaoRow> PegarStatusPortaMio(SortableBindingList<BotaoRow> listaBotoes)
        {
            using (var context = new IntegradorDbContext())
            {
                LogManager.Add(ModuloTipo.TipoModulo0, Util.GetIPMachine(), LogTipo.LogGeral, "SignalR - Recebido Leitura status das portas do mio");

                var mio = GlobalVariables.listMio400Controller?.FirstOrDefault();
                if (mio == null) return null;

                foreach (BotaoRow row in listaBotoes)
                {
                    // Each row's colour is set in place on the list the client sent: green when
                    // its output reports active, grey otherwise. That same list object is
                    // returned.
                    if (mio.PegarStatusSaidas(row.saida_numero)) row.ellipse_color = "#1BA21B";
                    else row.ellipse_color = "#DBDBDB";
                }
                return listaBotoes;
            }
        }
        /// <summary>
        /// Gated by SERVIDOR. It broadcasts the visitor counts and then updates the local
        /// Monitoramento view, but only when that view is the one on screen, because of the
        /// null-conditional call.
        /// </summary>
        public static void CarregarStatusVisitantes(int? visitantesExpirados = null, int? visitantesDentroCond = null)
        {
            try
            {
                if (GlobalVariables.SERVIDOR)
                {
                    try
                    {
                        var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.CarregarStatusVisitantes(visitantesExpirados, visitantesDentroCond);

                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }

                    if (GlobalVariables.MainWindow != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(delegate
                        {
                            GlobalVariables.MainWindow.nvControl.GetCurrentView<Monitoramento>()?.CarregarStatusVisitantes(visitantesExpirados: visitantesExpirados, visitantesDentroCond: visitantesDentroCond);
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// An instance with Conectar_equipamentos broadcasts the refresh and reloads its own
        /// Monitoramento view if it is showing. Otherwise it forwards the request through
        /// HubClientController instead.
        /// </summary>
        public static void AtualizarEventos()
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    try
                    {
                        var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                        context.Clients.All.AtualizarEventos();

                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
                    }

                    if (GlobalVariables.MainWindow != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(delegate
                        {
                            GlobalVariables.MainWindow.nvControl.GetCurrentView<Monitoramento>()?.CarregarEventos();
                        });
                    }
                }
                else
                {
                    HubClientController.AtualizarEventos();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        /// <summary>
        /// This refresh is local only; unlike the other notifications, no broadcast is sent.
        /// </summary>
        public static void AtualizarMonitoramentoDeModulo()
        {
            try
            {
                if (GlobalVariables.Conectar_equipamentos)
                {
                    if (GlobalVariables.MainWindow != null)
                    {
                        System.Windows.Application.Current.Dispatcher.Invoke(delegate
                        {
                            GlobalVariables.MainWindow.nvControl.GetCurrentView<Monitoramento>()?.CarregarModuloErro();
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        #endregion

        #region Usado por client para chamar servidor cadastrado no banco
        /// <summary>
        /// Serialises GerarMoradorModulo, so its repository writes from concurrent calls happen one
        /// at a time.
        /// </summary>
        private static readonly object LockObject = new object();
        /// <summary>
        /// A one-slot semaphore, so concurrent GerarId calls from different clients generate ids
        /// one at a time.
        /// </summary>
        private static SemaphoreSlim semaphore = new SemaphoreSlim(1);
        public string GerarId(string tipo)
        {
            // Release sits in the finally block, so the slot is freed on every return path,
            // including the default case and exceptions.
            semaphore.Wait();
            try
            {
                // Each key selects one id generator. For example, "qr" returns the new QR code id
                // as text. An unrecognised key returns null.
                switch (tipo)
                {
                    case "bio_ger":
                        var bio_id_ger = Integrador.Utility.Dispositivo.GerarIdBiometriaGeral();
                        return bio_id_ger.ToString();
                    case "bio_lin":
                        var bio_id_lin = Integrador.Utility.Dispositivo.GerarIdBiometriaLinear();
                        return bio_id_lin.ToString();
                    case "disp_id":
                        return Integrador.Utility.Dispositivo.GerarIdVirtual().ToString();
                    case "qr":
                        return Integrador.Utility.Dispositivo.GerarIdQrCode().ToString();
                    default:
                        return null;
                }
            }
            finally
            {
                semaphore.Release();
            }
        }

        /// <summary>
        /// Adds the record under the condominium identifiers ID_CONDOMINIO and COND_PAI.
        /// </summary>
        public static void GerarMoradorModulo(int? morador_id_local, int? morador_id, int? visitante_id_local, int? visitante_id)
        {
            lock (LockObject)
            {
                DispositivoControlIdRepository.Add(
                    morador_id_local,
                    morador_id,
                    visitante_id_local,
                    visitante_id,
                    ID_CONDOMINIO,
                    COND_PAI);
            }
        }

        public static void EscreverDispositivo(int dispositivoIdLocal)
        {
            // An id of 0 is treated as "no device" and ignored.
            if (dispositivoIdLocal == 0)
            {
                return;
            }

            if (GlobalVariables.Conectar_equipamentos)
            {
                // The write runs on a background task that no caller waits for. The hub call
                // returns before writing finishes, and errors are not reported back.
                _ = Task.Factory.StartNew(async () =>
                  {
                      DispositivoController.EscreverDispositivos(dispositivoIdLocal, false);
                  });
            }
            else
            {
                // An instance without Conectar_equipamentos reloads the device from its own
                // database and forwards it through HubClientController, also on a task nobody
                // waits for.
                Task.Factory.StartNew(() =>
                {
                    using (var context = new IntegradorDbContext())
                    {
                        var dispositivo = context.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                        HubClientController.CadastrarDispositivo(dispositivo);
                    }
                });
            }
        }

        /// <summary>
        /// Broadcasts a captured remote-control serial and counter to every client, but only on an
        /// instance with Conectar_equipamentos. Failures are logged with their own message and not
        /// rethrown.
        /// </summary>
        public static void EnviarSerialControleTXParaClient(TipoDispositivo tipoDispositivo, string serial, string contador)
        {
            if (GlobalVariables.Conectar_equipamentos)
            {
                try
                {
                    //envia
                    var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                    context.Clients.All.EnviarSerialControleTXParaClient(tipoDispositivo, serial, contador);

                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.LogErro, ("Erro ao enviar serial de controle capturado por chave prog para as clients:" + ex.Message + " ----- " + ex.StackTrace));
                }
            }
        }
        #endregion

        public void EnviarInformacoesDesktop(string nome_da_maquina, string serial_number, string ip, string tipo_adaptador, string versao, string anydesk, bool server)
        {
            // The record is stamped with the local DateTime.Now at the moment it is received.
            UpdateController.SalvarRegistroDaAplicacao(new MiveMex.DB.Model.Client(nome_da_maquina, serial_number, ip, tipo_adaptador, versao, DateTime.Now, server, anydesk, null));
        }

        public void PreCadastrar(int dispositivo_id_local)
        {
            // DoNotAwait starts the pre-registration write without waiting, so the client's call
            // returns at once.
            AuditoriaController.GerenciarEscritaPreCadastro(null, dispositivo_id_local).DoNotAwait();
        }

        public void AtualizarEventosSignalR()
        {
            // A client-callable entry point to the static AtualizarEventos, letting any client
            // trigger the broadcast and local refresh.
            AtualizarEventos();
        }

        /// <summary>
        /// Open print requests keyed by GUID. ImprimirEtiquetaNoClient adds an entry and removes it
        /// in its finally block; ConfirmarResposta looks entries up to complete them.
        /// </summary>
        private static readonly ConcurrentDictionary<string, TaskCompletionSource<(bool sucesso, string erro)>> impressoesPendentes
            = new ConcurrentDictionary<string, TaskCompletionSource<(bool, string)>>();

        /// <summary>
        /// Blocks the calling thread for up to 45 seconds. The request goes to every client. The
        /// first ConfirmarResposta with the matching id supplies the result, because later
        /// TrySetResult calls have no effect. If none arrives in time, it returns false with a
        /// timeout message. If the broadcast throws, it returns false with a generic failure
        /// message.
        /// </summary>
        public static (bool, string) ImprimirEtiquetaNoClient(int moduloId, string unidade, string pessoa_nome, string data)
        {
            var solicitacaoId = Guid.NewGuid().ToString();
            var tcs = new TaskCompletionSource<(bool sucesso, string erro)>();
            // The entry is registered before the broadcast, so a client that answers very quickly
            // still finds it.
            impressoesPendentes[solicitacaoId] = tcs;

            try
            {
                LogManager.Add(ModuloTipo.TipoModulo0, Util.GetIPMachine(), LogTipo.LogGeral,
                    $"SignalR - Repassando etiqueta para os clients, módulo: {moduloId}, solicitação: {solicitacaoId}");

                var context = GlobalHost.ConnectionManager.GetHubContext<IntegradorHub>();
                context.Clients.All.ImprimirEtiqueta(solicitacaoId, moduloId, unidade, pessoa_nome, data);

                // Aguarda confirmação do client
                if (!tcs.Task.Wait(TIMEOUT_IMPRESSAO_CLIENT_MS))
                {
                    return (false, "O computador da impressora de etiquetas não respondeu. Verifique se o Integrador está aberto nele e tente novamente.");
                }

                return tcs.Task.Result;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.LogErro,
                    $"Erro ao repassar etiqueta para os clients: {ex.Message} ----- {ex.StackTrace}");
                return (false, "Falha na impressão, entre em contato com o suporte do sistema");
            }
            finally
            {
                // Removing the entry on every path means a confirmation that arrives after a
                // timeout or error finds nothing and is dropped.
                impressoesPendentes.TryRemove(solicitacaoId, out _);
            }
        }

        /// <summary>
        /// Chamado pelo client quando termina de tentar imprimir a etiqueta.
        /// Completa a solicitação pendente correspondente.
        /// </summary>
        public void ConfirmarResposta(string solicitacaoId, bool sucesso, string erro)
        {
            LogManager.Add(ModuloTipo.TipoModulo0, Util.GetIPMachine(), LogTipo.LogGeral,
                $"SignalR - Client respondeu a etiqueta, solicitação: {solicitacaoId}, sucesso: {sucesso} {erro}");

            // Unknown or already removed ids are ignored. TrySetResult lets only the first
            // confirmation count, so later duplicates do not change the result.
            if (impressoesPendentes.TryGetValue(solicitacaoId, out var tcs))
            {
                tcs.TrySetResult((sucesso, erro));
            }
        }
    }
}
