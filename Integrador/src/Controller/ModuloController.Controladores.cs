/*
 * Keeps the process-wide device registries in GlobalVariables in step with the configured modules,
 * and looks entries up in them. ConectarImpressoraClient reconciles Dymo printers in two passes.
 * First it disconnects and drops registered printers that no module describes any more. Then it
 * registers configured printers attached to this host and connects them in the background.
 * AddLogModuloStatus writes a module's status to the database, and on a change it also adds a
 * history row and triggers a SignalR refresh. The Get*Controller lookups return the first
 * registered controller that matches a key, or null; an NMEA handler copies GPS fields into the
 * shared GPS controller, and VerificarServicoEventos runs one background IP check at a time behind
 * a semaphore.
 */
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Controller.Bravas;
using Integrador.Controller.CameraIPC;
using Integrador.Controller.ControlId;
using Integrador.Controller.COMControllers;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Impressora;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Monuv;
using Integrador.Controller.Nice;
using Integrador.Sincronismo.Models;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.ControlId;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using Newtonsoft.Json;
using NmeaParser;
using NmeaParser.Nmea;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Management;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using static Integrador.Controller.Hikvision.HikvisionFacialController;
using Modulo = MiveMex.DB.Model.Modulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using ImoduloController = Integrador.Model.ImoduloController;
using IntelbrasMip1000Controller = MiveMex.Controller.Intelbras.IntelbrasMip1000Controller;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public static partial class ModuloController
    {

        /// <summary>
        /// The removal pass runs only when ImpressoraAtiva reports true. The add pass runs either
        /// way. Printers are identified by IP plus port text, so a module with porta 9100 matches a
        /// registry entry whose Porta is "9100".
        /// </summary>
        public static void ConectarImpressoraClient(List<Modulo> modulos)
        {
            if (GlobalVariables.ImpressoraAtiva())
            {
                // A registered Dymo printer survives only if some module of type IMPRESSORA and
                // model Dymo has the same ip and a porta whose string form equals its Porta. All
                // others are collected for removal. ToList fixes the set before the loop, so
                // removing items from listImpressoras inside the foreach does not disturb an
                // enumeration over that same list.
                List<ImpressoraIp> removerimpressorasWindows = GlobalVariables.listImpressoras.Where(impressora => impressora.ImpressoraModelo == ImpressoraModelo.ImpressoraDymo && !modulos.Any(modulo =>
                {
                    if (modulo.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA)
                    {
                        if (modulo.modelo == (int)MiveMex.Enumeration.ImpressoraModelo.ImpressoraDymo && modulo.ip == impressora.Ip)
                        {
                            return modulo.porta.ToString() == impressora.Porta;
                        }
                    }
                    return false;
                })).ToList();

                foreach (ImpressoraIp ImpressoraIp in removerimpressorasWindows)
                {
                    // The controller may not exist, for example when listImpressoraDymoController
                    // was never created and the lookup returns null. In that case only the
                    // ImpressoraIp entry is removed and logged.
                    ImpressoraDymoController impressoraDymoController = GetImpressoraDymoController(ImpressoraIp.Ip, ImpressoraIp.Porta);
                    if (impressoraDymoController != null)
                    {
                        impressoraDymoController.Desconectar();
                        GlobalVariables.listImpressoraDymoController.Remove(impressoraDymoController);
                    }
                    GlobalVariables.listImpressoras.Remove(ImpressoraIp);
                    LogManager.Add(ImpressoraIp, LogTipo.Info, "Impressora Dymo com ip " + ImpressoraIp.Ip + " removida", DateTime.Now);
                }
            }

            foreach (Modulo modulo in modulos)
            {
                if (modulo.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA)
                {
                    // A Dymo module is handled only when its ip is one of the addresses this
                    // machine resolves for its own host name. Modules for printers on other hosts
                    // are skipped. The DNS lookup is repeated for every printer module in the
                    // list.
                    if (modulo.modelo == (int)MiveMex.Enumeration.ImpressoraModelo.ImpressoraDymo
                        && Dns.GetHostEntry(Dns.GetHostName()).AddressList.Select(x => x.ToString()).ToList().Contains(modulo.ip))
                    {
                        // A printer is added when the registry is inactive, or when no entry has
                        // the same ip and port text. Calling this again with the same modules
                        // therefore adds no duplicates.
                        if (!GlobalVariables.ImpressoraAtiva() || !GlobalVariables.listImpressoras.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString()))
                            .Any())
                        {
                            ImpressoraIp impressora = new ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, (ImpressoraModelo)modulo.modelo);
                            // When ImpressoraAtiva reports false, the registry is replaced with a
                            // new empty list before the add.
                            if (!GlobalVariables.ImpressoraAtiva())
                                GlobalVariables.listImpressoras = new List<ImpressoraIp>();

                            GlobalVariables.listImpressoras.Add(impressora);
                            LogManager.Add(impressora, LogTipo.Info, "Impressora com ip " + impressora.Ip + " e porta " + impressora.Porta + " adicionada", DateTime.Now);

                            if (impressora.ImpressoraModelo == ImpressoraModelo.ImpressoraDymo)
                            {
                                ImpressoraDymoController impressoraElginL42ProController = new ImpressoraDymoController(impressora);
                                // Conectar runs on a thread-pool task that is not awaited. The
                                // controller is added to listImpressoraDymoController straight
                                // away, so GetImpressoraDymoController can find it while the
                                // connection is still in progress.
                                Task.Factory.StartNew(() => { impressoraElginL42ProController.Conectar(); });
                                if (GlobalVariables.listImpressoraDymoController == null)
                                    GlobalVariables.listImpressoraDymoController = new List<ImpressoraDymoController>();
                                GlobalVariables.listImpressoraDymoController.Add(impressoraElginL42ProController);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// The in-memory Status is set before the database is touched, so it changes even if the
        /// save fails. The message pairs the innermost exception's text with the outer exception's
        /// stack trace, prefixed by erroDescricaoInicial when given. For example, "Falha" yields
        /// "Falha - Message: ...". With no exception the message stays empty and status_mensagem
        /// keeps its previous value.
        /// </summary>
        public static void AddLogModuloStatus(IModulo modulo, ModuloStatus status, Exception exception = null, string erroDescricaoInicial = null)
        {
            try
            {
                // The previous status is captured before overwriting it, because the history and
                // hub steps below depend on comparing it with the new one.
                var ultimoStatus = modulo.Status;
                modulo.Status = status;

                string mensagem = "";
                if (exception != null)
                {
                    mensagem = "";

                    Exception ex = exception;
                    // Walks the InnerException chain down to the deepest exception, whose ToString
                    // forms the "Message" part.
                    while (ex.InnerException != null)
                    {
                        ex = ex.InnerException;
                    }

                    mensagem += "Message: " + ex;
                    mensagem += Environment.NewLine;

                    mensagem += "Stack Trace: " + exception.StackTrace;

                    mensagem = (!string.IsNullOrWhiteSpace(erroDescricaoInicial) ? erroDescricaoInicial + " - " : "") + mensagem;
                }

                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    // The row is found by its modulo column matching ModuloId. If no row matches,
                    // FirstOrDefault gives null, the next line throws, and the outer catch logs
                    // it.
                    var entity = dbContext.Modulo.FirstOrDefault(x => x.modulo == modulo.ModuloId);
                    entity.status = (int)status;
                    // Only an Online status refreshes data_ultima_interacao, so the column records
                    // the last time the module was seen online.
                    if (status == ModuloStatus.Online)
                        entity.data_ultima_interacao = DateTime.Now;
                    if (!string.IsNullOrWhiteSpace(mensagem))
                        entity.status_mensagem = mensagem;
                    // Every call marks the row as not synchronised, even when the status is
                    // unchanged.
                    entity.sincronizado = false;
                    dbContext.SaveChanges();

                    // History rows and the monitoring refresh happen only on a transition.
                    // Repeated reports of the same status update the module row alone.
                    if (ultimoStatus != status)
                    {
                        dbContext.ModuloHistorico.Add(new ModuloHistorico { modulo_id = entity.modulo,
                            modulo_id_local = entity.id_local,
                            status = (int)status, 
                            dt_hora = DateTime.Now });
                        // The status row was already saved by the first SaveChanges, so it stays
                        // persisted even if this history insert or the hub call fails.
                        dbContext.SaveChanges();
                        IntegradorHub.AtualizarMonitoramentoDeModulo();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure is swallowed and logged here, including a database error, a missing
                // row or a hub error. The caller never sees an exception.
                LogManager.Add(modulo, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Each lookup below follows the same pattern. It returns null when its registry list was
        /// never created, and otherwise returns the first controller whose device matches the key,
        /// or null if none does. Ip and porta are compared as exact strings.
        /// </summary>
        public static BiometriaIpController GetBiometriaIpController(string ip, string porta)
        {
            if (GlobalVariables.listBiometriaIpController == null)
                return null;

            return GlobalVariables.listBiometriaIpController.FirstOrDefault(a => a.GetBiometriaIp().Ip == ip
                                                                            && a.GetBiometriaIp().Porta == porta);
        }

        public static GuaritaController GetGuaritaController(string ip, string porta)
        {
            if (GlobalVariables.listGuaritaController == null)
                return null;

            return GlobalVariables.listGuaritaController.FirstOrDefault(a => a.GetGuarita().Ip == ip
                                                                       && a.GetGuarita().Porta == porta);
        }

        public static CatracaController GetCatracaController(string ip, string porta)
        {
            if (GlobalVariables.listCatracaController == null)
                return null;

            return GlobalVariables.listCatracaController.FirstOrDefault(a => a.GetCatraca().Ip == ip
                                                                        && a.GetCatraca().Porta == porta);
        }

        /// <summary>
        /// ControlId controllers are keyed by module id and port rather than by IP.
        /// </summary>
        public static ControlIdController GetControlIdController(int moduloId, string porta)
        {
            if (GlobalVariables.listControlIdController == null)
                return null;

            return GlobalVariables.listControlIdController.FirstOrDefault(a => a.GetControladoraControlId().ModuloId == moduloId
                                                                               && a.GetControladoraControlId().Porta == porta);
        }

        public static LeitorCodBarrasController GetLeitorCodBarrasController(string ip, string porta)
        {
            if (GlobalVariables.listLeitorCodBarrasController == null)
                return null;

            return GlobalVariables.listLeitorCodBarrasController.FirstOrDefault(a => a.GetLeitorCodBarras().Ip == ip
                                                                           && a.GetLeitorCodBarras().Porta == porta);
        }

        public static IntelbrasCameraController GetIntelbrasCameraController(string ip, string porta)
        {
            if (GlobalVariables.listIntelbrasCameraController == null)
                return null;

            return GlobalVariables.listIntelbrasCameraController.FirstOrDefault(a => a.GetCamera().Ip == ip
                                                                          && a.GetCamera().Porta == porta);
        }

        public static IntelbrasBiometriaController GetIntelbrasBiometriaController(string ip, string porta)
        {
            if (GlobalVariables.listIntelbrasBiometriaController == null)
                return null;

            return GlobalVariables.listIntelbrasBiometriaController.FirstOrDefault(a => a.GetBiometria().Ip == ip
                                                                                && a.GetBiometria().Porta == porta);
        }

        public static IntelbrasControladoraController GetIntelbrasControladoraController(string ip, string porta)
        {
            if (GlobalVariables.listIntelbrasControladoraController == null)
                return null;

            return GlobalVariables.listIntelbrasControladoraController.FirstOrDefault(a => a.GetControladora().Ip == ip
                                                                            && a.GetControladora().Porta == porta);
        }

        public static ImpressoraElginL42ProController GetImpressoraElginL42ProController(string ip, string porta)
        {
            if (GlobalVariables.listImpressoraElginL42ProController == null)
                return null;

            // On the printer controllers, GetImpressora is read as a property, not called as a
            // method.
            return GlobalVariables.listImpressoraElginL42ProController.FirstOrDefault(a => a.GetImpressora.Ip == ip
                                                                            && a.GetImpressora.Porta == porta);
        }

        public static ImpressoraDymoController GetImpressoraDymoController(string ip, string porta)
        {
            if (GlobalVariables.listImpressoraDymoController == null)
                return null;

            return GlobalVariables.listImpressoraDymoController.FirstOrDefault(a => a.GetImpressora.Ip == ip
                                                                            && a.GetImpressora.Porta == porta);
        }

        /// <summary>
        /// Hikvision facial controllers are keyed by module id and port rather than by IP.
        /// </summary>
        public static HikvisionFacialController GetHikvisionFacialController(int moduloId, string porta)
        {
            if (GlobalVariables.listHikvisionFacialController == null)
                return null;

            return GlobalVariables.listHikvisionFacialController.FirstOrDefault(a => a.GetFacial().ModuloId == moduloId && a.GetFacial().Porta == porta);
        }

        public static IntelbrasFacialController GetIntelbrasFacialController(string ip, string porta)
        {
            if (GlobalVariables.listIntelbrasFacialController == null)
                return null;

            return GlobalVariables.listIntelbrasFacialController.FirstOrDefault(a => a.GetFacial().Ip == ip
                                                                            && a.GetFacial().Porta == porta);
        }

        public static Motorola.MotorolaCameraController GetMotorolaCameraController(string ip, string porta)
        {
            if (GlobalVariables.listMotorolaCameraController == null)
                return null;

            return GlobalVariables.listMotorolaCameraController.FirstOrDefault(a => a.GetCamera().Ip == ip
                                                                           && a.GetCamera().Porta == porta);
        }

        public static IntelbrasMip1000Controller GetIntelbrasMip1000Controller(string ip, string porta)
        {
            if (GlobalVariables.listIntelbrasMip1000Controller == null)
                return null;

            return GlobalVariables.listIntelbrasMip1000Controller.FirstOrDefault(a => a.GetMip1000().Ip == ip
                                                                                && a.GetMip1000().Porta == porta);
        }

        public static IntelbrasCt3000Controller GetIntelbrasCt3000Controller(string ip, string porta)
        {
            if (GlobalVariables.listIntelbrasCt3000Controller == null)
                return null;

            return GlobalVariables.listIntelbrasCt3000Controller.FirstOrDefault(a => a.GetIntelbrasCt3000().Ip == ip
                                                                                && a.GetIntelbrasCt3000().Porta == porta);
        }

        /// <summary>
        /// Monuv controllers are found by the pair of digest and indice. No IP or port is involved.
        /// </summary>
        public static MonuvController GetMonuvController(int indice, string digest)
        {
            if (GlobalVariables.listMonuvController == null)
                return null;

            return GlobalVariables.listMonuvController.FirstOrDefault(a => a.GetMonuv().Digest == digest
                                                                            && a.GetMonuv().Indice == indice);
        }

        /// <summary>
        /// The porta argument is not used. The first controller whose server IP matches is
        /// returned.
        /// </summary>
        public static QRCodeController getServidorController(string ip, string porta)
        {
            if (GlobalVariables.listQrCodeController == null)
                return null;

            return GlobalVariables.listQrCodeController
                .FirstOrDefault(a => a.GetServidor().Ip == ip);
        }

        /// <summary>
        /// As with the server lookup, only the IP is compared and porta is ignored.
        /// </summary>
        public static XpeIntelbrasControler getXpeController(string ip, string porta)
        {
            if (GlobalVariables.listXpeIntelbrasControler == null)
                return null;
            return GlobalVariables.listXpeIntelbrasControler.FirstOrDefault(a => a.GetXpeIntelbras().Ip == ip);
        }
        /// <summary>
        /// GSV and GSA sentences change nothing here. RMC updates latitude, longitude and speed,
        /// GGA updates latitude, longitude and altitude, and GLL updates latitude and longitude.
        /// Each value is stored as its ToString text. A field whose text is "NaN" leaves the
        /// previous value in place, so a sentence without a fix does not erase the last known
        /// position.
        /// </summary>
        static void device_NmeaMessageReceived(object sender, NmeaMessageReceivedEventArgs args)
        {
            if (args.Message is Gsv)
            {
                //não usa
            }
            else if (args.Message is Rmc)
            {
                Rmc newRMCmessage = args.Message as Rmc;

                #region GPS
                //aqui ajuste GPS
                if (!string.IsNullOrWhiteSpace(newRMCmessage.Latitude.ToString()))
                {
                    // The check works on the text form of the value. The stored string therefore
                    // follows the formatting of the current culture.
                    if (newRMCmessage.Latitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.latitude = (newRMCmessage.Latitude.ToString());

                    }
                }
                if (!string.IsNullOrWhiteSpace(newRMCmessage.Longitude.ToString()))
                {
                    if (newRMCmessage.Longitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.longitude = (newRMCmessage.Longitude.ToString());
                    }
                }

                if (!string.IsNullOrWhiteSpace(newRMCmessage.Speed.ToString()))
                {
                    if (newRMCmessage.Speed.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.velocidade = (newRMCmessage.Speed.ToString());

                    }
                }

                #endregion
            }
            else if (args.Message is Gga)
            {
                Gga newGGAmessage = args.Message as Gga;
                #region GPS
                if (!string.IsNullOrWhiteSpace(newGGAmessage.Latitude.ToString()))
                {
                    if (newGGAmessage.Latitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.latitude = (newGGAmessage.Latitude.ToString());
                    }
                }
                if (!string.IsNullOrWhiteSpace(newGGAmessage.Longitude.ToString()))
                {
                    if (newGGAmessage.Longitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.longitude = (newGGAmessage.Longitude.ToString());
                    }
                }
                if (!string.IsNullOrWhiteSpace(newGGAmessage.Altitude.ToString()))
                {
                    if (newGGAmessage.Altitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.altitude = (newGGAmessage.Altitude.ToString());

                    }
                }
                #endregion
            }

            else if (args.Message is Gsa)
            {
            }
            else if (args.Message is Gll)
            {
                Gll newGLLmessage = args.Message as Gll;
                #region GPS
                if (!string.IsNullOrWhiteSpace(newGLLmessage.Latitude.ToString()))
                {
                    if (newGLLmessage.Latitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.latitude = (newGLLmessage.Latitude.ToString());

                    }
                }
                if (!string.IsNullOrWhiteSpace(newGLLmessage.Longitude.ToString()))
                {
                    if (newGLLmessage.Longitude.ToString().Trim() != "NaN")
                    {
                        GlobalVariables.GpsController.longitude = (newGLLmessage.Longitude.ToString());
                    }
                }
                #endregion
            }
            // EnviarGPS runs after every message, including ignored sentence types. Unchanged
            // values are sent again each time.
            GlobalVariables.GpsController.EnviarGPS();
        }

        public static BravasController GetBravasController(string ip, string porta)
        {
            if (GlobalVariables.listBravasController == null)
                return null;

            return GlobalVariables.listBravasController.FirstOrDefault(a => a.GetControladora().Ip == ip && a.GetControladora().Porta == porta);
        }
        /// <summary>
        /// A process-wide list of pairs of an integer and a ComandoModulo. It starts empty.
        /// </summary>
        public static List<Tuple<int, ComandoModulo>> ListComandosServico = new List<Tuple<int, ComandoModulo>>();

        /// <summary>
        /// Camera IP controllers are matched by module id only. The result is null when none
        /// matches.
        /// </summary>
        public static CameraIPController GetCameraIpController(int moduloId)
        {
            return GlobalVariables.listCameraIpControler.FirstOrDefault(x => x.getCameraIP().ModuloId == moduloId);
        }

        /// <summary>
        /// Initial and maximum count of 1, so at most one VerificarIpUtilizado run is in progress
        /// at any time.
        /// </summary>
        private static readonly SemaphoreSlim _evSem = new SemaphoreSlim(1, 1);
        private static readonly List<ImoduloController> _controllers = new List<ImoduloController>();

        /// <summary>
        /// Does nothing unless GlobalVariables.SERVIDOR is set. Wait(0) does not block, so a call
        /// that arrives while a check is still running is dropped, not queued.
        /// </summary>
        public static void VerificarServicoEventos()
        {
            if (!GlobalVariables.SERVIDOR)
                return;

            if (!_evSem.Wait(0))
                return;

            // roda fora da UI thread
            _ = Task.Run(() =>
            {
                try { VerificarIpUtilizado(); }
                finally { _evSem.Release(); }
            });
        }

        /// <summary>
        /// A plain snapshot of one module: its id, the IP and optional port of its server, its
        /// type, and its own ip and port. servidorPorta is nullable, so a missing server port stays
        /// distinct from zero.
        /// </summary>
        private class ModuloMemoria
        {
            public int moduloId { get; set; }
            public string servidorIp { get; set; }
            public int? servidorPorta { get; set; }
            public ModuloTipo tipo { get; set; }
            public string ip { get; set; }
            public string porta { get; set; }

            /// <summary>
            /// Copies the six arguments into the matching properties, in order.
            /// </summary>
            public ModuloMemoria(int moduloId, string servidorIp, int? servidorPorta, ModuloTipo tipo, string ip, string porta)
            {
                this.moduloId = moduloId;
                this.servidorIp = servidorIp;
                this.servidorPorta = servidorPorta;
                this.tipo = tipo;
                this.ip = ip;
                this.porta = porta;
            }
        }


    }
}
