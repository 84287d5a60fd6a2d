/*
 * Keeps the device models and controllers held in GlobalVariables in step with the active modules
 * stored in the local database, so that running device connections follow configuration changes.
 * ConfigurarModulos first loads the modules of the current condominium, plus those of any extra
 * condominium ids. If equipment connection is disabled it only connects printers and QR readers.
 * Otherwise it runs two passes: the first tears down cached entries whose type and key no longer
 * match a loaded module, and the second creates or refreshes one entry per module. Most new
 * controllers start connecting on thread-pool tasks, so devices may still be offline when the
 * method returns. The removal pass must come first, so that a module whose port changed is dropped
 * under its old key and then rebuilt under the new one.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using Integrador.Controller.Impressora;
using Integrador.Controller.Monuv;
using Integrador.Model;
using Integrador.Utility;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using Integrador.Controller.Arduino;
using System.Net.Http;
using System.Net.Http.Headers;
using MiveMex.Controller;
using Integrador.Controller.Commbox;
using Integrador.Controller.Bravas;
using Integrador.Controller.COMControllers;
using System.Diagnostics.Eventing.Reader;
using FVer = System.Diagnostics.FileVersionInfo;
using AForge.Video.DirectShow;
using Integrador.Controller.Nice;
using Integrador.Controller.Sonoff;
using Integrador.Controller.CameraIPC;
using Integrador.Model.Modulo;
using MiveMex.Controller.Impressora;
using ICSharpCode.SharpZipLib.Zip;
using MiveMex.Model.Modulo.Hikvision;
using Integrador.Controller.ControlId;
using System.Security.Policy;
using Integrador.Model.Modulo.CameraIP;
using MiveMex.Controller.ForAcesso;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Motorola;
using MiveMex.Model.Modulo.Motorola;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Model.Modulo.Virdi;
using MiveMex.Model.Modulo.ForAcesso;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using IntelbrasMip1000Controller = MiveMex.Controller.Intelbras.IntelbrasMip1000Controller;
using Util = Integrador.Utility.Util;

namespace Integrador.Controller
{
    using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
    public static partial class ModuloController
    {
        /// <summary>
        /// Can be run again and again. Entries already cached under the same key are kept and only
        /// partly refreshed, so a run changes just what differs from the database. All state lives
        /// in GlobalVariables lists, which this method reads, mutates and sometimes replaces with
        /// new instances. No lock is taken, so the lists change on the calling thread while tasks
        /// started by earlier runs may already be using the controllers. An exception outside the
        /// SERVIDOR branch leaves the method and stops the modules that follow.
        /// </summary>
        public static void ConfigurarModulos()
        {

            // The empty list is only a placeholder. It is replaced by the query result below, and
            // the later passes never see it as null.
            List<Modulo> listModulos = new List<Modulo>();
            // The context is disposed at the end of this block, so the loaded Modulo entities are
            // detached. The IP rewrites made further down change only these in-memory copies and
            // are never saved.
            using (var db = new IntegradorDbContext())
            {
                // A module is kept when it is active, belongs to GlobalVariables.ID_CONDOMINIO and
                // passes the module filter. The filter passes when GlobalVariables.Modulos is
                // empty, when the module number is listed, or when condominio_id is 222. The first
                // clause already requires a match with ID_CONDOMINIO, so the 222 alternative has
                // an effect only when that id is itself 222.
                listModulos = db.Modulo.Where(x => x.ativo == true && x.condominio_id == GlobalVariables.ID_CONDOMINIO
                    && (!GlobalVariables.Modulos.Any() || GlobalVariables.Modulos.Contains(x.modulo) || x.condominio_id == 222)
                ).ToList();
                // The extra condominium ids are read only when the list is non-null and non-empty,
                // so a null LISTA_CONDOMINIO_ID is the same as having no extras.
                if (GlobalVariables.LISTA_CONDOMINIO_ID != null && GlobalVariables.LISTA_CONDOMINIO_ID.Any())
                {
                    foreach (var itemID in GlobalVariables.LISTA_CONDOMINIO_ID)
                    {
                        // Concat keeps duplicates. If an extra id repeats one already loaded, the
                        // same module appears twice in listModulos. In most add branches the
                        // second copy is then skipped by the existence check, because the first
                        // copy has already been cached under the same key.
                        var lModulos = db.Modulo.WhereCondominioId(itemID, null).Where(x => x.ativo == true).ToList();
                        listModulos = listModulos.Concat(lModulos).ToList();
                    }
                }
            }

            // With equipment connection disabled, no removal pass runs, no URI is resolved and no
            // device controller is built. The method only hands the module list to the printer
            // client and the QR connector, then returns.
            if (GlobalVariables.Conectar_equipamentos == false)
            {
                ConectarImpressoraClient(listModulos);
                foreach (Modulo itemModulo in listModulos)
                {
                    // conectarQr receives every loaded module whatever its type. Any filtering by
                    // type happens inside that method.
                    conectarQr(itemModulo);
                }
                return;
            }

            // Host names are resolved to IP addresses before the removal pass. Without this, a
            // module configured by name would never equal the IP stored in its cached entry, and
            // it would be torn down and rebuilt on every run.
            foreach (Modulo moduloItem in listModulos)
            {
                if (Util.IsUri(moduloItem.ip))
                    moduloItem.ip = Util.GetIPForUri(moduloItem.ip);
            }

            if (GlobalVariables.BiometriaIpAtiva())
            {
                // Each removal block works the same way. It finds the cached entries for which no
                // loaded module of the same type has the same key, disposes or disconnects the
                // matching controller, drops the entry and logs the removal. The port is compared
                // as text, for example porta 4370 against the stored "4370". ToList snapshots the
                // matches, because removing from listBiometrias while enumerating the lazy Where
                // would throw InvalidOperationException. If a module's port moves from 4370 to
                // 4371, the entry stored under "4370" is removed here and the add pass creates one
                // under "4371".
                foreach (BiometriaIp biometria in GlobalVariables.listBiometrias.Where(biometria => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.BIOMETRIA && modulo.ip == biometria.Ip && modulo.porta.ToString() == biometria.Porta)).ToList())
                {
                    // The controller is looked up by the same IP and port as the entry. If nothing
                    // is found, the entry is still removed below, so the model list does not keep
                    // a module that the database no longer has.
                    var biometriaController = GetBiometriaIpController(biometria.Ip, biometria.Porta);
                    if (biometriaController != null)
                    {
                        // The connection is closed before the controller is dropped from the list.
                        // Once removed from the list, nothing reachable from here could close it.
                        biometriaController.desconectar();
                        GlobalVariables.listBiometriaIpController.Remove(biometriaController);
                    }
                    GlobalVariables.listBiometrias.Remove(biometria);
                    LogManager.Add(biometria, LogTipo.CONTROLLER, $"Biometria com ip {biometria.Ip} e porta {biometria.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.ModuloGuaritaAtivo())
            {
                // Guarita entries use the same key: module type GUARITA plus IP and port as text.
                foreach (Guarita guarita in GlobalVariables.listGuaritas.Where(guarita => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.GUARITA && modulo.ip == guarita.Ip && modulo.porta.ToString() == guarita.Porta)).ToList())
                {
                    var guaritaController = GetGuaritaController(guarita.Ip, guarita.Porta);
                    if (guaritaController != null)
                    {
                        GlobalVariables.listGuaritaController.Remove(guaritaController);
                    }
                    GlobalVariables.listGuaritas.Remove(guarita);
                    LogManager.Add(guarita, LogTipo.CONTROLLER, $"Módulo Guarita com ip {guarita.Ip} e porta {guarita.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.ControladoraCatracaAtiva())
            {
                // Catraca controllers are taken out of the shared list before Dispose. Code that
                // walks listCatracaController therefore stops seeing a controller that is being
                // shut down.
                foreach (ControladoraCatraca catraca in GlobalVariables.listCatracas.Where(catraca => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.CATRACA && modulo.ip == catraca.Ip && modulo.porta.ToString() == catraca.Porta)).ToList())
                {
                    var catracaController = GetCatracaController(catraca.Ip, catraca.Porta);
                    if (catracaController != null)
                    {
                        GlobalVariables.listCatracaController.Remove(catracaController);
                        catracaController.Dispose();
                    }
                    GlobalVariables.listCatracas.Remove(catraca);
                    LogManager.Add(catraca, LogTipo.CONTROLLER, $"Catraca com ip {catraca.Ip} e porta {catraca.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.ControlIdAtiva())
            {
                // ControlID boards are keyed on module id and port, not on IP. An IP change alone
                // leaves the cached entry and its controller in place.
                foreach (var controladoraControlId in GlobalVariables.listControladoraControlId.Where(catraca => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.CONTROLADORA_CONTROLID && modulo.modulo == catraca.ModuloId && modulo.porta.ToString() == catraca.Porta)).ToList())
                {
                    // The lookup uses the same module id and port key as the filter above, so the
                    // controller found belongs to the entry being removed.
                    var controlIdController = GetControlIdController(controladoraControlId.ModuloId, controladoraControlId.Porta);
                    if (controlIdController != null)
                    {
                        GlobalVariables.listControlIdController.Remove(controlIdController);
                        controlIdController.Dispose();
                    }
                    GlobalVariables.listControladoraControlId.Remove(controladoraControlId);
                    LogManager.Add(controladoraControlId, LogTipo.CONTROLLER, $"Controladora removida", DateTime.Now);
                }
            }

            if (GlobalVariables.LeitorCodBarrasAtivo())
            {
                // Barcode readers are matched on type LEITOR_COD_BARRAS plus IP and port. In the
                // add pass the reader's controller is listed even when the reader runs as a socket
                // listener, so it is disposed here in either mode.
                foreach (LeitorCodBarras leitorVeicular in GlobalVariables.listLeitorCodBarras.Where(leitorCodBarras => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.LEITOR_COD_BARRAS && modulo.ip == leitorCodBarras.Ip && modulo.porta.ToString() == leitorCodBarras.Porta)).ToList())
                {
                    var leitorVeicularController = GetLeitorCodBarrasController(leitorVeicular.Ip, leitorVeicular.Porta);
                    if (leitorVeicularController != null)
                    {
                        GlobalVariables.listLeitorCodBarrasController.Remove(leitorVeicularController);
                        leitorVeicularController.Dispose();
                    }
                    GlobalVariables.listLeitorCodBarras.Remove(leitorVeicular);
                    LogManager.Add(leitorVeicular, LogTipo.CONTROLLER, $"Leitor de código de barras com ip {leitorVeicular.Ip} e porta {leitorVeicular.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasCameraAtiva())
            {
                // Intelbras cameras, biometric readers, controllers, CT3000 boards, facial
                // readers, Motorola cameras and MIP1000 units below all follow the same pattern:
                // type plus IP and port string, then remove and dispose the controller.
                foreach (IntelbrasCamera camera in GlobalVariables.listIntelbrasCamera.Where(intelbrasCamera => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CAMERA && modulo.ip == intelbrasCamera.Ip && modulo.porta.ToString() == intelbrasCamera.Porta)).ToList())
                {
                    var cameraController = GetIntelbrasCameraController(camera.Ip, camera.Porta);
                    if (cameraController != null)
                    {
                        GlobalVariables.listIntelbrasCameraController.Remove(cameraController);
                        cameraController.Dispose();
                    }
                    GlobalVariables.listIntelbrasCamera.Remove(camera);
                    LogManager.Add(camera, LogTipo.CONTROLLER, $"Câmera Intelbras com ip {camera.Ip} e porta {camera.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasBiometriaAtiva())
            {
                foreach (IntelbrasBiometria biometria in GlobalVariables.listIntelbrasBiometria.Where(intelbrasBiometria => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_BIOMETRIA && modulo.ip == intelbrasBiometria.Ip && modulo.porta.ToString() == intelbrasBiometria.Porta)).ToList())
                {
                    var biometriaController = GetIntelbrasBiometriaController(biometria.Ip, biometria.Porta);
                    if (biometriaController != null)
                    {
                        GlobalVariables.listIntelbrasBiometriaController.Remove(biometriaController);
                        biometriaController.Dispose();
                    }
                    GlobalVariables.listIntelbrasBiometria.Remove(biometria);
                    LogManager.Add(biometria, LogTipo.CONTROLLER, $"Biometria Intelbras com ip {biometria.Ip} e porta {biometria.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasControladoraAtiva())
            {
                foreach (IntelbrasControladora intelbrasControladora in GlobalVariables.listIntelbrasControladora.Where(intelbrasControladora => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CONTROLADORA && modulo.ip == intelbrasControladora.Ip && modulo.porta.ToString() == intelbrasControladora.Porta)).ToList())
                {
                    var controladoraController = GetIntelbrasControladoraController(intelbrasControladora.Ip, intelbrasControladora.Porta);
                    if (controladoraController != null)
                    {
                        GlobalVariables.listIntelbrasControladoraController.Remove(controladoraController);
                        controladoraController.Dispose();
                    }
                    GlobalVariables.listIntelbrasControladora.Remove(intelbrasControladora);
                    LogManager.Add(intelbrasControladora, LogTipo.CONTROLLER, $"Controladora Intelbras com ip {intelbrasControladora.Ip} e porta {intelbrasControladora.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasCt3000Ativo())
            {
                // CT3000 entries are matched here by IP and port. The add pass checks for an
                // existing CT3000 by module id and port instead, so the two passes use different
                // keys for this type.
                foreach (var ct3000 in GlobalVariables.listIntelbrasCt3000.Where(controladora => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CT3000 && modulo.ip == controladora.Ip && modulo.porta.ToString() == controladora.Porta)).ToList())
                {
                    var controladoraController = GetIntelbrasCt3000Controller(ct3000.Ip, ct3000.Porta);
                    if (controladoraController != null)
                    {
                        GlobalVariables.listIntelbrasCt3000Controller.Remove(controladoraController);
                        controladoraController.Dispose();
                    }
                    GlobalVariables.listIntelbrasCt3000.Remove(ct3000);
                    LogManager.Add(ct3000, LogTipo.CONTROLLER, $"Controladora Intelbras com ip {ct3000.Ip} e porta {ct3000.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.AlphadigiAtiva())
            {
                // Alphadigi entries have no controller. They are matched on module id alone, and
                // removing one only drops the list entry and logs it.
                foreach (var alphadigi in GlobalVariables.listAlphadigi.Where(alphadigi => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.ALPHADIGI && modulo.modulo == alphadigi.ModuloId)).ToList())
                {
                    GlobalVariables.listAlphadigi.Remove(alphadigi);
                    LogManager.Add(alphadigi, LogTipo.CONTROLLER, $"Alphadigi {alphadigi.Ip} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.ZktecoAtiva())
            {
                // ZKTeco entries work like Alphadigi: no controller, matched by module id only,
                // and removal only touches the list.
                foreach (var zkteco in GlobalVariables.listZkteco.Where(zk => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.ZKTECO && modulo.modulo == zk.ModuloId)).ToList())
                {
                    GlobalVariables.listZkteco.Remove(zkteco);
                    LogManager.Add(zkteco, LogTipo.CONTROLLER, $"Alphadigi {zkteco.Ip} removido com sucesso", DateTime.Now);
                }
            }

            if (GlobalVariables.HikvisionFacialAtivo())
            {
                // Hikvision facial readers are keyed on module id and port, like ControlID. The IP
                // is not part of the comparison.
                foreach (HikvisionFacial facial in GlobalVariables.listHikvisionFacial.Where(hikvisionFacial => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.HIKVISION_FACIAL && modulo.modulo == hikvisionFacial.ModuloId && modulo.porta.ToString() == hikvisionFacial.Porta)).ToList())
                {
                    var facialController = GetHikvisionFacialController(facial.ModuloId, facial.Porta);
                    if (facialController != null)
                    {
                        GlobalVariables.listHikvisionFacialController.Remove(facialController);
                        // Hikvision controllers are also kept in _controllers, which the add pass
                        // fills. Removing the controller from both collections keeps them in step
                        // before it is disposed.
                        _controllers.Remove(facialController);
                        facialController.Dispose();
                    }
                    GlobalVariables.listHikvisionFacial.Remove(facial);
                    LogManager.Add(facial, LogTipo.CONTROLLER, $"Facial com ip {facial.Ip} e porta {facial.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.IntelbrasFacialAtivo())
            {
                foreach (IntelbrasFacial intelbrasFacial in GlobalVariables.listIntelbrasFacial.Where(intelbrasFacial => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_FACIAL && modulo.ip == intelbrasFacial.Ip && modulo.porta.ToString() == intelbrasFacial.Porta)).ToList())
                {
                    var facialController = GetIntelbrasFacialController(intelbrasFacial.Ip, intelbrasFacial.Porta);
                    if (facialController != null)
                    {
                        GlobalVariables.listIntelbrasFacialController.Remove(facialController);
                        facialController.Dispose();
                    }
                    GlobalVariables.listIntelbrasFacial.Remove(intelbrasFacial);
                    LogManager.Add(intelbrasFacial, LogTipo.CONTROLLER, $"Facial com ip {intelbrasFacial.Ip} e porta {intelbrasFacial.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.MotorolaCameraAtiva())
            {
                foreach (MotorolaCamera motorolaCamera in GlobalVariables.listMotorolaCamera.Where(motorolaCamera => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.MOTOROLA_CAMERA && modulo.ip == motorolaCamera.Ip && modulo.porta.ToString() == motorolaCamera.Porta)).ToList())
                {
                    var cameraController = GetMotorolaCameraController(motorolaCamera.Ip, motorolaCamera.Porta);
                    if (cameraController != null)
                    {
                        GlobalVariables.listMotorolaCameraController.Remove(cameraController);
                        cameraController.Dispose();
                    }
                    GlobalVariables.listMotorolaCamera.Remove(motorolaCamera);
                    LogManager.Add(motorolaCamera, LogTipo.CONTROLLER, $"Câmera com ip {motorolaCamera.Ip} e porta {motorolaCamera.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.VirdiModuloAtivo())
            {
                // One cached Virdi entry can stand for either a VIRDI_BIOMETRIA or a
                // VIRDI_CONTROLADORA module. An entry stays as long as a module of either type has
                // its IP and port.
                foreach (var moduloVirdi in GlobalVariables.listVirdiModulo.Where(virdiModulo => !listModulos.Any(modulo => (modulo.modulo_tipo_id == (int)ModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA) && modulo.ip == virdiModulo.Ip && modulo.porta.ToString() == virdiModulo.Porta)).ToList())
                {
                    // All Virdi modules share a single controller, which is the only item in
                    // listVirdiModuloController. It is disconnected and the list is set to null
                    // only after the last Virdi module is gone, so the next Virdi module added
                    // creates a fresh controller.
                    GlobalVariables.listVirdiModulo.Remove(moduloVirdi);
                    if (!GlobalVariables.listVirdiModulo.Any() && GlobalVariables.listVirdiModuloController != null && GlobalVariables.listVirdiModuloController.Any())
                    {
                        GlobalVariables.listVirdiModuloController.FirstOrDefault().Disconnect();
                        GlobalVariables.listVirdiModuloController = null;
                    }
                    LogManager.Add(moduloVirdi, LogTipo.CONTROLLER, $"Módulo com ip {moduloVirdi.Ip} e porta {moduloVirdi.Porta} removido", DateTime.Now);
                }
            }

            if (GlobalVariables.CameraIPAtiva())
            {
                // IP cameras are matched on IP, type and module id together, but not on port. A
                // port-only change therefore keeps the running stream. In that case the add pass
                // only refreshes the frame rate.
                foreach (var cameraIP in GlobalVariables.listCameraIP.Where(cameraModulo => !listModulos.Any(modulo => modulo.ip == cameraModulo.Ip && modulo.modulo_tipo_id == (int)ModuloTipo.CAMERA_IP && modulo.modulo == cameraModulo.ModuloId)).ToList())
                {
                    var cameraIpController = GetCameraIpController(cameraIP.ModuloId);
                    if (cameraIpController != null)
                    {
                        // Dispose runs before the controller leaves the list. The stream's process
                        // stays reachable through the list until the controller has been shut
                        // down.
                        cameraIpController.Dispose();
                        GlobalVariables.listCameraIpControler.Remove(cameraIpController);
                    }
                    // Unlike the other blocks, removing an IP camera writes no log entry.
                    GlobalVariables.listCameraIP.Remove(cameraIP);
                }
            }

            if (GlobalVariables.IntelbrasMip1000Ativo())
            {
                foreach (IntelbrasMip1000 mip1000 in GlobalVariables.listIntelbrasMip1000.Where(intelbrasMip1000 => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_MIP1000 && modulo.ip == intelbrasMip1000.Ip && modulo.porta.ToString() == intelbrasMip1000.Porta)).ToList())
                {
                    var mip1000Controller = GetIntelbrasMip1000Controller(mip1000.Ip, mip1000.Porta);
                    if (mip1000Controller != null)
                    {
                        GlobalVariables.listIntelbrasMip1000Controller.Remove(mip1000Controller);
                        mip1000Controller.Dispose();
                    }
                    GlobalVariables.listIntelbrasMip1000.Remove(mip1000);
                    LogManager.Add(mip1000, LogTipo.CONTROLLER, $"Mip1000 com ip {mip1000.Ip} e porta {mip1000.Porta} removida", DateTime.Now);
                }
            }

            if (GlobalVariables.MonuvAtivo())
            {
                // Monuv entries are identified by index and digest, where the module's url_rtsp is
                // compared with the cached Digest. IP and port play no part, so a camera keeps its
                // entry while index and URL are unchanged.
                foreach (var monuv in GlobalVariables.listMonuv.Where(x => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.MONUV && modulo.indice == x.Indice && modulo.url_rtsp == x.Digest)).ToList())
                {
                    var monuvController = GetMonuvController(monuv.Indice, monuv.Digest);
                    if (monuvController != null)
                    {
                        GlobalVariables.listMonuvController.Remove(monuvController);
                        monuvController.Dispose();
                    }
                    GlobalVariables.listMonuv.Remove(monuv);
                    LogManager.Add(monuv, LogTipo.CONTROLLER, $"Camera Monuv com indice: " + monuv.Indice + " removido", DateTime.Now);
                }
            }

            if (GlobalVariables.QrCodeAtivo())
            {
                // QR servers are matched on type SERVIDOR plus IP and port. Their readers are then
                // found by module id, not by address.
                foreach (Servidor server in GlobalVariables.listQrCode.Where(x => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.SERVIDOR && modulo.ip == x.Ip && modulo.porta.ToString() == x.Porta)).ToList())
                {
                    // A module may hold one reader per QR output, and every one of them is closed.
                    foreach (var serverQrController in GlobalVariables.listQrCodeController?.Where(x => x.GetServidor().ModuloId == server.ModuloId).ToList() ?? new List<QRCodeController>())
                    {
                        // The null-conditional plus empty-list fallback above means a null
                        // listQrCodeController simply skips this loop.
                        GlobalVariables.listQrCodeController.Remove(serverQrController);
                        // The single global QrCodeController is cleared whenever any server's
                        // reader is removed. This happens even if that global pointed at a reader
                        // of another module.
                        GlobalVariables.QrCodeController = null;
                        serverQrController.Dispose();
                    }
                    // The server entry is dropped after all of its readers have been disposed. A
                    // server without readers is still removed.
                    GlobalVariables.listQrCode.Remove(server);
                    LogManager.Add(server, LogTipo.CONTROLLER, $"Servidor qr code com ip: " + server.Ip + " removido", DateTime.Now);
                }
            }

            if (GlobalVariables.XpeIntelbrasAtivo())
            {
                foreach (var xpe in GlobalVariables.listXpeIntelbras.Where(x => !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_XPE && modulo.ip == x.Ip && modulo.porta.ToString() == x.Porta)).ToList())
                {
                    var xpeController = getXpeController(xpe.Ip, xpe.Porta);
                    if (xpeController != null)
                    {
                        GlobalVariables.listXpeIntelbrasControler.Remove(xpeController);
                        xpeController.Dispose();
                    }
                    GlobalVariables.listXpeIntelbras.Remove(xpe);
                    LogManager.Add(xpe, LogTipo.CONTROLLER, $"Intelbras XPE com ip: " + xpe.Ip + " removido", DateTime.Now);
                }
            }

            if (GlobalVariables.ImpressoraAtiva())
            {
                // Only Zebra42477a and Dymo printers are checked for removal, each model in its
                // own loop. The model is part of the key, so a module whose model changes is no
                // longer a match and is removed.
                foreach (ImpressoraIp impressora in GlobalVariables.listImpressoras.Where(impressora => impressora.ImpressoraModelo == ImpressoraModelo.Zebra42477a && !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA && modulo.modelo == (int)ImpressoraModelo.Zebra42477a && modulo.ip == impressora.Ip && modulo.porta.ToString() == impressora.Porta)).ToList())
                {
                    // Zebra42477a printers are driven by ImpressoraElginL42ProController, which is
                    // why that controller list is searched here.
                    var controller = GetImpressoraElginL42ProController(impressora.Ip, impressora.Porta);
                    if (controller != null)
                    {
                        // The printer connection is closed first. Only then is the controller
                        // dropped from its list and the shared entry removed from listImpressoras.
                        controller.Desconectar();
                        GlobalVariables.listImpressoraElginL42ProController.Remove(controller);
                    }
                    GlobalVariables.listImpressoras.Remove(impressora);
                    LogManager.Add(impressora, LogTipo.CONTROLLER, $"Impressora Elgin L42 PRO com ip {impressora.Ip} e porta {impressora.Porta} removida", DateTime.Now);
                }
                // The Dymo loop runs after the Zebra loop on the already-reduced listImpressoras.
                // Each loop filters by its own model, so neither removes the other's entries.
                foreach (ImpressoraIp impressora in GlobalVariables.listImpressoras.Where(impressora => impressora.ImpressoraModelo == ImpressoraModelo.Dymo && !listModulos.Any(modulo => modulo.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA && modulo.modelo == (int)ImpressoraModelo.Dymo && modulo.ip == impressora.Ip && modulo.porta.ToString() == impressora.Porta)).ToList())
                {
                    var controller = GetImpressoraDymoController(impressora.Ip, impressora.Porta);
                    if (controller != null)
                    {
                        controller.Desconectar();
                        GlobalVariables.listImpressoraDymoController.Remove(controller);
                    }
                    GlobalVariables.listImpressoras.Remove(impressora);
                    LogManager.Add(impressora, LogTipo.CONTROLLER, $"Impressora Dymo com ip {impressora.Ip} removida", DateTime.Now);
                }
            }

            // The add pass walks the modules in database order and dispatches on modulo_tipo_id.
            // Types not listed in the branches are ignored. In most branches a module whose key is
            // already cached is only refreshed, or left alone.
            foreach (Modulo modulo in listModulos)
            {
                // The URI is resolved again for each module. The result decides the IP that the
                // new entry and its controller will use.
                if (Util.IsUri(modulo.ip))
                    modulo.ip = Util.GetIPForUri(modulo.ip);

                if (modulo.modulo_tipo_id == (int)ModuloTipo.GUARITA)
                {
                    // The first condition is checked before the list is searched. When the guarita
                    // check is false, listGuaritas is not consulted and is rebuilt as a new list
                    // just below.
                    if (!GlobalVariables.ModuloGuaritaAtivo() || !GlobalVariables.listGuaritas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // Nullable settings default to false: a guarita with no atz_receptor or
                        // validacao_online value is created with both turned off.
                        var guarita = new Guarita(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.atz_receptor.GetValueOrDefault(), modulo.validacao_online.GetValueOrDefault());
                        if (!GlobalVariables.ModuloGuaritaAtivo())
                        {
                            GlobalVariables.listGuaritas = new List<Guarita>();
                        }
                        GlobalVariables.listGuaritas.Add(guarita);
                        LogManager.Add(guarita, LogTipo.CONTROLLER, $"Módulo guarita configurado com ip {modulo.ip} e porta {modulo.porta}", DateTime.Now);
                        GuaritaController guaritaController = new GuaritaController(guarita);
                        // Conectar runs on a thread-pool task, so a device that is slow or
                        // unreachable does not hold up the loop. The controller is put in the list
                        // right after the task is queued, and may be found there before it has
                        // connected.
                        Task.Factory.StartNew(() => guaritaController.Conectar());
                        if (GlobalVariables.listGuaritaController == null)
                        {
                            GlobalVariables.listGuaritaController = new List<GuaritaController>();
                        }
                        GlobalVariables.listGuaritaController.Add(guaritaController);
                    }
                    else if (GlobalVariables.ModuloGuaritaAtivo() && GlobalVariables.listGuaritas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // For a guarita that already exists, only the online-validation flag
                        // follows the database. A change to atz_receptor takes effect only when
                        // the module's IP or port changes and the entry is rebuilt.
                        GlobalVariables.listGuaritas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault().ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.BIOMETRIA)
                {
                    if (!GlobalVariables.BiometriaIpAtiva() || !GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // id_biometria.Value throws InvalidOperationException when the column is
                        // null. That exception leaves ConfigurarModulos, and the modules after
                        // this one are not configured in that run.
                        var biometria = new BiometriaIp(modulo.id_biometria.Value, modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.cartao_virtual.GetValueOrDefault());
                        if (!GlobalVariables.BiometriaIpAtiva())
                        {
                            GlobalVariables.listBiometrias = new List<BiometriaIp>();
                        }
                        GlobalVariables.listBiometrias.Add(biometria);
                        LogManager.Add(biometria, LogTipo.CONTROLLER, $"Biometria com ip {biometria.Ip} e porta {biometria.Porta} adicionada", DateTime.Now);
                        BiometriaIpController biometriaController = new BiometriaIpController(biometria);
                        if (GlobalVariables.listBiometriaIpController == null)
                        {
                            GlobalVariables.listBiometriaIpController = new List<BiometriaIpController>();
                        }
                        GlobalVariables.listBiometriaIpController.Add(biometriaController);
                        // KeepAlive is called directly on this thread, unlike most controllers,
                        // which start on a task. It runs after the controller is listed, so the
                        // device can be found while KeepAlive is running.
                        biometriaController.KeepAlive();
                    }
                    else if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault().ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.SONOFF)
                {
                    // Sonoff devices are keyed on IP and port as text, like most types.
                    if (!GlobalVariables.SonoffAtivo() || !GlobalVariables.listSonoffs.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var sonoff = new Integrador.Model.Sonoff();


                        sonoff.Ip = modulo.ip;
                        sonoff.Porta = modulo.porta.ToString();
                        // The module's login column supplies the Sonoff device id.
                        sonoff.deviceid = modulo.login;
                        sonoff.ModuloId = modulo.modulo;

                        if (!GlobalVariables.SonoffAtivo())
                        {
                            GlobalVariables.listSonoffs = new List<Integrador.Model.Sonoff>();
                        }
                        GlobalVariables.listSonoffs.Add(sonoff);
                        LogManager.Add(sonoff, LogTipo.CONTROLLER, $"Sonoff com ip {sonoff.Ip} e porta {sonoff.Porta} adicionada", DateTime.Now);
                        Controller.Sonoff.SonoffController sonoffController = new Controller.Sonoff.SonoffController(sonoff);
                        // ConectarSonoff starts on a pool thread. Any exception it throws is not
                        // observed by this method.
                        Task.Factory.StartNew(() => sonoffController.ConectarSonoff());
                        if (GlobalVariables.listsonoffController == null)
                        {
                            GlobalVariables.listsonoffController = new List<SonoffController>();
                        }
                        GlobalVariables.listsonoffController.Add(sonoffController);
                    }
                    else if (GlobalVariables.BiometriaIpAtiva() && GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        GlobalVariables.listBiometrias.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault().ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.ARDUINO)
                {
                    // Arduino entries follow the Sonoff layout: login becomes deviceid, and the
                    // key is IP plus port.
                    if (!GlobalVariables.ArduinoAtivo() || !GlobalVariables.listArduinos.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var arduino = new Integrador.Model.Arduino();
                        arduino.Ip = modulo.ip;
                        arduino.Porta = modulo.porta.ToString();
                        arduino.deviceid = modulo.login;
                        arduino.ModuloId = modulo.modulo;

                        if (!GlobalVariables.ArduinoAtivo())
                        {
                            GlobalVariables.listArduinos = new List<Integrador.Model.Arduino>();
                        }
                        GlobalVariables.listArduinos.Add(arduino);
                        LogManager.Add(arduino, LogTipo.CONTROLLER, $"Arduino com ip {arduino.Ip} e porta {arduino.Porta} adicionado", DateTime.Now);

                        // This branch builds the controller and lists it but starts no connection.
                        // Any connect step is left to code elsewhere that uses
                        // listarduinoController.
                        Arduino.ArduinoController arduinoController = new Arduino.ArduinoController(arduino);
                        if (GlobalVariables.listarduinoController == null)
                        {
                            GlobalVariables.listarduinoController = new List<Arduino.ArduinoController>();
                        }
                        GlobalVariables.listarduinoController.Add(arduinoController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.MIO400)
                {
                    if (!GlobalVariables.Mio400Ativo() || !GlobalVariables.listMio400.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var mio400 = new Mio400();
                        mio400.Ip = modulo.ip;
                        mio400.Porta = modulo.porta.ToString();
                        // As with Sonoff and Arduino, the login column is reused as the device id.
                        mio400.deviceid = modulo.login;
                        mio400.ModuloId = modulo.modulo;

                        if (!GlobalVariables.Mio400Ativo())
                        {
                            GlobalVariables.listMio400 = new List<Mio400>();
                        }
                        GlobalVariables.listMio400.Add(mio400);
                        LogManager.Add(mio400, LogTipo.CONTROLLER, $"Mio400 com ip {mio400.Ip} e porta {mio400.Porta} adicionado", DateTime.Now);
                        var mio400controller = new Mio400Controller(mio400);
                        // Mio400 connection starts on a task. The controller is listed right
                        // after, whether or not it has connected.
                        Task.Factory.StartNew(() => mio400controller.ConectarMio400());
                        if (GlobalVariables.listMio400Controller == null)
                        {
                            GlobalVariables.listMio400Controller = new List<Mio400Controller>();
                        }
                        GlobalVariables.listMio400Controller.Add(mio400controller);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.CATRACA)
                {
                    // A turnstile is created only when no entry has this IP and port. A second
                    // module with the same address updates the first entry through the else
                    // branch.
                    if (!GlobalVariables.ControladoraCatracaAtiva() || !GlobalVariables.listCatracas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        List<ReceptorSaida> receptorSaida = null;

                        using (IntegradorDbContext db = new IntegradorDbContext())
                        {
                            // The turnstile's outputs are loaded with their own short-lived
                            // context. Only active outputs whose receptor is also active and
                            // belongs to this module are kept. Filtering through recSai.receptor
                            // is done in the database query.
                            receptorSaida = db.ReceptorSaida.Where(recSai => recSai.receptor.modulo_id == modulo.modulo && recSai.ativo == true && recSai.receptor.ativo == true).ToList();
                        }

                        // Nullable index and online-validation values default to 0 and false.
                        // Tipo_controle, modo_catraca and the outputs are fixed at creation.
                        var catraca = new ControladoraCatraca(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.indice.GetValueOrDefault(), modulo.controla_atestado, modulo.tipo_controle, modulo.modo_catraca, receptorSaida);
                        if (!GlobalVariables.ControladoraCatracaAtiva())
                        {
                            GlobalVariables.listCatracas = new List<ControladoraCatraca>();
                        }
                        GlobalVariables.listCatracas.Add(catraca);
                        LogManager.Add(catraca, LogTipo.CONTROLLER, $"Catraca com ip {catraca.Ip} e porta {catraca.Porta} adicionada", DateTime.Now);
                        // The second constructor argument is passed as null for all turnstiles
                        // built here.
                        CatracaController catracaController = new CatracaController(catraca, null);
                        Task.Factory.StartNew(() => catracaController.Conectar());
                        if (GlobalVariables.listCatracaController == null)
                        {
                            GlobalVariables.listCatracaController = new List<CatracaController>();
                        }
                        GlobalVariables.listCatracaController.Add(catracaController);
                    }
                    else if (GlobalVariables.ControladoraCatracaAtiva() && GlobalVariables.listCatracas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // For a turnstile already running, only online validation, index and
                        // certificate control are refreshed. For example, a new modo_catraca or a
                        // changed set of outputs takes effect only once the entry is rebuilt after
                        // an IP or port change.
                        var item = GlobalVariables.listCatracas.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault();
                        item.ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                        item.Indice = modulo.indice.GetValueOrDefault();
                        item.ControlaAtestados = modulo.controla_atestado;
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.SERVIDOR)
                {
                    // Failures in the server branch are caught and logged. One broken server
                    // module does not stop the modules that follow, unlike the other branches.
                    try
                    {
                        using (IntegradorDbContext db = new IntegradorDbContext())
                        {
                            // Every receptor of the module is read, active or not, because no
                            // ativo filter is applied to this query.
                            var receptores = db.Receptor.Where(x => x.modulo_id == modulo.modulo).ToList();

                            foreach (var receptor in receptores)
                            {
                                // The receptor type is stored as text and compared with the enum
                                // member's name, so the stored value must match that name exactly.
                                if (receptor.receptor_tipo == ReceptorTipo.GPS.ToString())
                                {
                                    // ConectarGPS receives the whole module once for each GPS
                                    // receptor. If the module has two GPS receptors, it is called
                                    // twice.
                                    ConectarGPS(modulo);
                                }
                                else
                                {
                                    // One QR server is kept per IP and port. If a module has three
                                    // non-GPS receptors, the first creates the server and calls
                                    // conectarQr, and the other two hit this continue. The same
                                    // happens on later runs once the server is cached.
                                    if (GlobalVariables.QrCodeAtivo() && GlobalVariables.listQrCode.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                                        continue;
                                    var server = new Servidor { Ip = modulo.ip, Porta = modulo.porta.ToString(), ModuloId = modulo.modulo };

                                    if (!GlobalVariables.QrCodeAtivo())
                                    {
                                        GlobalVariables.listQrCode = new List<Servidor>();
                                    }
                                    GlobalVariables.listQrCode.Add(server);
                                    LogManager.Add(server, LogTipo.CONTROLLER, $"Servidor QR com ip {server.Ip} e porta {server.Porta} adicionado", DateTime.Now);
                                    // conectarQr is given the module, not the Servidor entry just
                                    // created. The reader is matched to its server later through
                                    // the module id, as the removal pass shows.
                                    conectarQr(modulo);
                                }
                            }

                            // The module row is touched on every run, even when it has no
                            // receptors. Its last-interaction time is set to now and it is flagged
                            // as not synchronized. If the row no longer exists, the null
                            // dereference is caught by the handler below.
                            var dadosDB = db.Modulo.FirstOrDefault(x => x.modulo == modulo.modulo);
                            dadosDB.data_ultima_interacao = DateTime.Now;
                            dadosDB.sincronizado = false;
                            db.SaveChanges();
                        }
                    }
                    catch (Exception ex)
                    {
                        // The message and stack trace are logged with no module attached. The loop
                        // then goes on with the next module.
                        LogManager.Add(null, LogTipo.ERROR, "Erro ao configurar módulo do tipo servidor: " + ex.Message + "------" + ex.StackTrace);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.CONTROLADORA_CONTROLID)
                {
                    // The existence check uses module id and port, the same key as the removal
                    // pass for ControlID boards.
                    if (!GlobalVariables.ControlIdAtiva() || !GlobalVariables.listControladoraControlId.Where(a => a.ModuloId.Equals(modulo.modulo) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // modelo.Value throws when the module has no model, and the cast assumes
                        // the stored number is a ControlIdModelo value. Login, password and server
                        // address are passed through as stored.
                        var item = new ControladoraControlId(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.servidor_ip, modulo.servidor_porta, modulo.login, modulo.senha, (ControlIdModelo)modulo.modelo.Value);
                        if (!GlobalVariables.ControlIdAtiva())
                        {
                            GlobalVariables.listControladoraControlId = new List<ControladoraControlId>();
                        }
                        GlobalVariables.listControladoraControlId.Add(item);
                        LogManager.Add(item, LogTipo.CONTROLLER, $"Controladora adicionada", DateTime.Now);
                        // Conectar starts on a pool thread. The controller is in
                        // listControlIdController almost at once, before any connection exists.
                        ControlIdController controlIdJarvisController = new ControlIdController(item);
                        Task.Factory.StartNew(() => controlIdJarvisController.Conectar());
                        if (GlobalVariables.listControlIdController == null)
                        {
                            GlobalVariables.listControlIdController = new List<ControlIdController>();
                        }
                        GlobalVariables.listControlIdController.Add(controlIdJarvisController);
                    }
                    else if (GlobalVariables.ControlIdAtiva() && GlobalVariables.listControladoraControlId.Where(a => a.ModuloId.Equals(modulo.modulo) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var item = GlobalVariables.listControladoraControlId.Where(a => a.ModuloId.Equals(modulo.modulo) && a.Porta.Equals(modulo.porta.ToString())).FirstOrDefault();
                        // For an existing ControlID board, only online validation is refreshed
                        // from the database.
                        item.ValidacaoOnline = modulo.validacao_online.GetValueOrDefault();
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.IMPRESSORA)
                {
                    // A Dymo printer is configured only when its IP is one of this machine's own
                    // addresses, taken from the address list of the local host name. Other models
                    // are accepted whatever their IP. In both cases, no entry may already hold the
                    // same IP and port. The host lookup runs only for Dymo modules, because ||
                    // stops early for other models.
                    if ((modulo.modelo != (int)ImpressoraModelo.Dymo || Dns.GetHostEntry(Dns.GetHostName()).AddressList.Select(x => x.ToString()).ToList().Contains(modulo.ip))
                        && (!GlobalVariables.ImpressoraAtiva() || !GlobalVariables.listImpressoras.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any()))
                    {
                        // modelo.Value is required. A printer module with no model throws here,
                        // and the modules after it in this run are not configured.
                        var impressora = new ImpressoraIp(modulo.ip, modulo.porta.ToString(), modulo.modulo, (ImpressoraModelo)modulo.modelo.Value);
                        if (!GlobalVariables.ImpressoraAtiva())
                        {
                            GlobalVariables.listImpressoras = new List<ImpressoraIp>();
                        }
                        GlobalVariables.listImpressoras.Add(impressora);
                        LogManager.Add(impressora, LogTipo.CONTROLLER, $"Impressora com ip {impressora.Ip} e porta {impressora.Porta} adicionada", DateTime.Now);

                        // The controller depends on the printer model. A model other than Argox,
                        // Zebra42477a or Dymo gets a list entry but no controller.
                        if (impressora.ImpressoraModelo == ImpressoraModelo.Argox)
                        {
                            var impressoraController = new ImpressoraController(impressora);
                            // Argox printers are driven through KeepAlive on a task rather than a
                            // Conectar call.
                            Task.Factory.StartNew(() => impressoraController.KeepAlive());
                            if (GlobalVariables.listImpressoraController == null)
                            {
                                GlobalVariables.listImpressoraController = new List<ImpressoraController>();
                            }
                            GlobalVariables.listImpressoraController.Add(impressoraController);
                        }
                        else if (impressora.ImpressoraModelo == ImpressoraModelo.Zebra42477a)
                        {
                            // The second argument is true only when the module's index is exactly
                            // 2. A null index becomes 0 and gives false.
                            var impressoraController = new ImpressoraElginL42ProController(impressora, modulo.indice.GetValueOrDefault() == 2);
                            Task.Factory.StartNew(() => impressoraController.Conectar());
                            if (GlobalVariables.listImpressoraElginL42ProController == null)
                            {
                                GlobalVariables.listImpressoraElginL42ProController = new List<ImpressoraElginL42ProController>();
                            }
                            GlobalVariables.listImpressoraElginL42ProController.Add(impressoraController);
                        }
                        else if (impressora.ImpressoraModelo == ImpressoraModelo.Dymo)
                        {
                            // The Dymo controller connects on a task. The earlier host-address
                            // check ensures the printer's IP is one of this machine's addresses.
                            var impressoraController = new ImpressoraDymoController(impressora);
                            Task.Factory.StartNew(() => impressoraController.Conectar());
                            if (GlobalVariables.listImpressoraDymoController == null)
                            {
                                GlobalVariables.listImpressoraDymoController = new List<ImpressoraDymoController>();
                            }
                            GlobalVariables.listImpressoraDymoController.Add(impressoraController);
                        }
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.LEITOR_COD_BARRAS)
                {
                    // Barcode readers are created once per IP and port, with the same key the
                    // removal pass uses.
                    if (!GlobalVariables.LeitorCodBarrasAtivo() || !GlobalVariables.listLeitorCodBarras.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var leitorCodBarras = new LeitorCodBarras(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.servidor_ip, modulo.servidor_porta);
                        if (!GlobalVariables.LeitorCodBarrasAtivo())
                        {
                            GlobalVariables.listLeitorCodBarras = new List<LeitorCodBarras>();
                        }
                        GlobalVariables.listLeitorCodBarras.Add(leitorCodBarras);
                        LogManager.Add(leitorCodBarras, LogTipo.CONTROLLER, $"Leitor de código de barras com ip {leitorCodBarras.Ip} e porta {leitorCodBarras.Porta} adicionado", DateTime.Now);
                        LeitorCodBarrasController leitorCodBarrasController = new LeitorCodBarrasController(leitorCodBarras);
                        // The connection mode is decided inside the task from servidor_ip. This
                        // loop variable is captured safely, because each foreach iteration has its
                        // own variable in C# 5 and later.
                        Task.Factory.StartNew(() =>
                        {
                            // Without a server IP, the controller connects out to the reader at
                            // its own IP and port.
                            if (string.IsNullOrEmpty(modulo.servidor_ip))
                            {
                                leitorCodBarrasController.Conectar();
                            }
                            else
                            {
                                // With a server IP set, a listener is started for the reader
                                // instead, and the controller's Conectar is never called. The
                                // false argument is handed to StartListening as given.
                                var asyncSocket = new AsynchronousSocketListenerLeitorCodBarras(leitorCodBarras);
                                asyncSocket.StartListening(false);
                            }
                        });
                        // The controller is listed in both modes, so the removal pass can find and
                        // dispose it whichever way the reader was started.
                        if (GlobalVariables.listLeitorCodBarrasController == null)
                        {
                            GlobalVariables.listLeitorCodBarrasController = new List<LeitorCodBarrasController>();
                        }
                        GlobalVariables.listLeitorCodBarrasController.Add(leitorCodBarrasController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CAMERA)
                {
                    if (!GlobalVariables.IntelbrasCameraAtiva() || !GlobalVariables.listIntelbrasCamera.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // Login and password are stored on the camera model for its controller to
                        // use when connecting.
                        var camera = new IntelbrasCamera(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                        if (!GlobalVariables.IntelbrasCameraAtiva())
                        {
                            GlobalVariables.listIntelbrasCamera = new List<IntelbrasCamera>();
                        }
                        GlobalVariables.listIntelbrasCamera.Add(camera);
                        LogManager.Add(camera, LogTipo.CONTROLLER, $"Câmera com ip {camera.Ip} e porta {camera.Porta} adicionada", DateTime.Now);
                        IntelbrasCameraController intelbrasCameraController = new IntelbrasCameraController(camera);
                        Task.Factory.StartNew(() => intelbrasCameraController.Conectar());
                        if (GlobalVariables.listIntelbrasCameraController == null)
                        {
                            GlobalVariables.listIntelbrasCameraController = new List<IntelbrasCameraController>();
                        }
                        GlobalVariables.listIntelbrasCameraController.Add(intelbrasCameraController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_BIOMETRIA)
                {
                    // The stored model number is cast to IntelbrasBiometriaModelo. The Value
                    // access throws when the model is null.
                    if (!GlobalVariables.IntelbrasBiometriaAtiva() || !GlobalVariables.listIntelbrasBiometria.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var biometria = new IntelbrasBiometria(modulo.ip, modulo.porta.ToString(), modulo.modulo, (IntelbrasBiometriaModelo)modulo.modelo.Value);
                        if (!GlobalVariables.IntelbrasBiometriaAtiva())
                        {
                            GlobalVariables.listIntelbrasBiometria = new List<IntelbrasBiometria>();
                        }
                        GlobalVariables.listIntelbrasBiometria.Add(biometria);
                        LogManager.Add(biometria, LogTipo.CONTROLLER, $"Biometria com ip {biometria.Ip} e porta {biometria.Porta} adicionada", DateTime.Now);
                        IntelbrasBiometriaController biometriaController = new IntelbrasBiometriaController(biometria);
                        Task.Factory.StartNew(() => biometriaController.Conectar());
                        if (GlobalVariables.listIntelbrasBiometriaController == null)
                        {
                            GlobalVariables.listIntelbrasBiometriaController = new List<IntelbrasBiometriaController>();
                        }
                        GlobalVariables.listIntelbrasBiometriaController.Add(biometriaController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CONTROLADORA)
                {
                    if (!GlobalVariables.IntelbrasControladoraAtiva() || !GlobalVariables.listIntelbrasControladora.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var controlador = new IntelbrasControladora(modulo.ip, modulo.porta.ToString(), modulo.modulo);
                        if (!GlobalVariables.IntelbrasControladoraAtiva())
                        {
                            GlobalVariables.listIntelbrasControladora = new List<IntelbrasControladora>();
                        }
                        GlobalVariables.listIntelbrasControladora.Add(controlador);
                        LogManager.Add(controlador, LogTipo.CONTROLLER, $"Controladora com ip {controlador.Ip} e porta {controlador.Porta} adicionada", DateTime.Now);
                        IntelbrasControladoraController controller = new IntelbrasControladoraController(controlador);
                        // This controller's entry point is ConnectDevice rather than Conectar. It
                        // too runs on a pool thread.
                        Task.Factory.StartNew(() => controller.ConnectDevice());
                        if (GlobalVariables.listIntelbrasControladoraController == null)
                        {
                            GlobalVariables.listIntelbrasControladoraController = new List<IntelbrasControladoraController>();
                        }
                        GlobalVariables.listIntelbrasControladoraController.Add(controller);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_MIP1000)
                {
                    // MIP1000 units are keyed on IP and port, like the removal pass.
                    if (!GlobalVariables.IntelbrasMip1000Ativo() || !GlobalVariables.listIntelbrasMip1000.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var biometria = new IntelbrasMip1000(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                        if (!GlobalVariables.IntelbrasMip1000Ativo())
                        {
                            GlobalVariables.listIntelbrasMip1000 = new List<IntelbrasMip1000>();
                        }
                        GlobalVariables.listIntelbrasMip1000.Add(biometria);
                        LogManager.Add(biometria, LogTipo.CONTROLLER, $"Mip1000 com ip {biometria.Ip} e porta {biometria.Porta} adicionada", DateTime.Now);
                        IntelbrasMip1000Controller intelbrasBiometriaController = new IntelbrasMip1000Controller(biometria);
                        Task.Factory.StartNew(() => intelbrasBiometriaController.Conectar());
                        // After the connect task is queued, this thread waits three seconds before
                        // listing the controller. Each new MIP1000 therefore adds three seconds to
                        // the run, and the controller cannot be found in the list during that
                        // wait.
                        Thread.Sleep(3000);
                        if (GlobalVariables.listIntelbrasMip1000Controller == null)
                        {
                            GlobalVariables.listIntelbrasMip1000Controller = new List<IntelbrasMip1000Controller>();
                        }
                        GlobalVariables.listIntelbrasMip1000Controller.Add(intelbrasBiometriaController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.HIKVISION_FACIAL)
                {
                    // Hikvision facial readers use module id and port as the key, matching the
                    // removal pass.
                    if (!GlobalVariables.HikvisionFacialAtivo() || !GlobalVariables.listHikvisionFacial.Where(a => a.ModuloId.Equals(modulo.modulo) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // A null model becomes 19 before it reaches the constructor. Nullable
                        // online validation defaults to false.
                        var hikvisionFacial = new HikvisionFacial(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.login, modulo.senha, modulo.servidor_ip, modulo.servidor_porta, modulo.modelo ?? 19);
                        if (!GlobalVariables.HikvisionFacialAtivo())
                        {
                            GlobalVariables.listHikvisionFacial = new List<HikvisionFacial>();
                        }
                        GlobalVariables.listHikvisionFacial.Add(hikvisionFacial);
                        LogManager.Add(hikvisionFacial, LogTipo.CONTROLLER, $"Facial com ip {hikvisionFacial.Ip} e porta {hikvisionFacial.Porta} adicionado", DateTime.Now);
                        HikvisionFacialController hikvisionFacialController = new HikvisionFacialController(hikvisionFacial);
                        // UserCheck is the task started for a new Hikvision reader. It begins
                        // before the controller is added to either collection.
                        Task.Factory.StartNew(() => hikvisionFacialController.UserCheck());
                        if (GlobalVariables.listHikvisionFacialController == null)
                        {
                            GlobalVariables.listHikvisionFacialController = new List<HikvisionFacialController>();
                        }
                        GlobalVariables.listHikvisionFacialController.Add(hikvisionFacialController);
                        // The controller is recorded in _controllers as well as the typed list.
                        // The removal pass takes it out of both.
                        _controllers.Add(hikvisionFacialController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_FACIAL)
                {
                    if (!GlobalVariables.IntelbrasFacialAtivo() || !GlobalVariables.listIntelbrasFacial.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // Online validation is passed as the raw nullable value, unlike most other
                        // types. modelo.Value must be present for the cast to
                        // ModuloModeloIntelbras.
                        var facial = new IntelbrasFacial(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha, modulo.validacao_online, modulo.servidor_ip, modulo.servidor_porta, (ModuloModeloIntelbras)modulo.modelo.Value);
                        if (!GlobalVariables.IntelbrasFacialAtivo())
                        {
                            GlobalVariables.listIntelbrasFacial = new List<IntelbrasFacial>();
                        }
                        GlobalVariables.listIntelbrasFacial.Add(facial);
                        LogManager.Add(facial, LogTipo.CONTROLLER, $"Facial com ip {facial.Ip} e porta {facial.Porta} adicionado", DateTime.Now);
                        IntelbrasFacialController facialController = new IntelbrasFacialController(facial);
                        // SetUpConexao starts the facial reader's connection on a pool thread.
                        Task.Factory.StartNew(() => facialController.SetUpConexao());
                        if (GlobalVariables.listIntelbrasFacialController == null)
                        {
                            GlobalVariables.listIntelbrasFacialController = new List<IntelbrasFacialController>();
                        }
                        GlobalVariables.listIntelbrasFacialController.Add(facialController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.MOTOROLA_CAMERA)
                {
                    if (!GlobalVariables.MotorolaCameraAtiva() || !GlobalVariables.listMotorolaCamera.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // Motorola cameras are keyed on IP and port and carry the stored login and
                        // password.
                        var camera = new MotorolaCamera(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                        if (!GlobalVariables.MotorolaCameraAtiva())
                        {
                            GlobalVariables.listMotorolaCamera = new List<MotorolaCamera>();
                        }
                        GlobalVariables.listMotorolaCamera.Add(camera);
                        LogManager.Add(camera, LogTipo.CONTROLLER, $"Câmera com ip {camera.Ip} e porta {camera.Porta} adicionada", DateTime.Now);
                        MotorolaCameraController cameraController = new MotorolaCameraController(camera);
                        // Both calls run one after the other on the same task. GetVehiclePlate
                        // with a fixed plate text finishes, or throws, before Events starts. If it
                        // throws, Events is never reached.
                        Task.Factory.StartNew(() =>
                        {
                            cameraController.GetVehiclePlate("AAA1111");
                            cameraController.Events();
                        });
                        if (GlobalVariables.listMotorolaCameraController == null)
                        {
                            GlobalVariables.listMotorolaCameraController = new List<MotorolaCameraController>();
                        }
                        GlobalVariables.listMotorolaCameraController.Add(cameraController);
                    }
                }

                else if (modulo.modulo_tipo_id == (int)ModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA)
                {
                    // Virdi biometric readers and controllers share one cache keyed on IP and
                    // port. Both are built as VirdiBiometria, with the module type passed in to
                    // tell them apart.
                    if (!GlobalVariables.VirdiModuloAtivo() || !GlobalVariables.listVirdiModulo.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // modulo_tipo_id.Value cannot be null here, because the branch was chosen
                        // by comparing that id. A null index becomes 0.
                        var biometria = new VirdiBiometria(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.indice.GetValueOrDefault(), modulo.validacao_online ?? false, modulo.modulo_tipo_id.Value);
                        if (!GlobalVariables.VirdiModuloAtivo())
                        {
                            GlobalVariables.listVirdiModulo = new List<VirdiModulo>();
                        }
                        GlobalVariables.listVirdiModulo.Add(biometria);
                        LogManager.Add(biometria, LogTipo.CONTROLLER, $"Módulo com ip {biometria.Ip} e porta {biometria.Porta} adicionado", DateTime.Now);
                        // Only the first Virdi module of a run creates a controller. Later Virdi
                        // modules find the list non-null and only add their entry, and
                        // ConnectSetup takes no module argument.
                        if (GlobalVariables.listVirdiModuloController == null)
                        {
                            var biometriaController = new VirdiModuloController();
                            Task.Factory.StartNew(() => biometriaController.ConnectSetup());
                            if (GlobalVariables.listVirdiModuloController == null)
                            {
                                GlobalVariables.listVirdiModuloController = new List<VirdiModuloController>();
                            }
                            GlobalVariables.listVirdiModuloController.Add(biometriaController);
                        }
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.FOR_ACESSO)
                {
                    // Only one ForAcesso server exists, held in GlobalVariables.forAcesso. A
                    // module with the same IP and port as the current one is skipped.
                    if (GlobalVariables.ForAcessoAtivo() && GlobalVariables.forAcesso.Ip.Equals(modulo.ip) && GlobalVariables.forAcesso.Porta.Equals(modulo.porta.ToString()))
                    {
                        continue;
                    }

                    // Any other FOR_ACESSO module replaces the global model and controller. With
                    // two such modules at different addresses, the later one in the list is the
                    // one kept after the run.
                    GlobalVariables.forAcesso = new ForAcesso(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.login, modulo.senha);
                    LogManager.Add(GlobalVariables.forAcesso, LogTipo.CONTROLLER, $"Foracesso com servidor com ip {GlobalVariables.forAcesso.Ip} e porta {GlobalVariables.forAcesso.Porta} adicionado", DateTime.Now);
                    GlobalVariables.forAcessoController = new ForAcessoController(GlobalVariables.forAcesso);
                    // The controller is read from the global field when the task runs. If a later
                    // module replaces the field first, this task connects that newer controller.
                    Task.Factory.StartNew(() => GlobalVariables.forAcessoController.Conectar());
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.BRAVAS)
                {
                    if (!GlobalVariables.BravasControladoraAtivo() || !GlobalVariables.listBravasControladora.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // The third constructor argument is passed as null. The server IP and port
                        // are stored on the model.
                        var controller = new BravasControladora(modulo.ip, modulo.porta.ToString(), null, modulo.modulo, modulo.servidor_ip, modulo.servidor_porta);
                        if (!GlobalVariables.BravasControladoraAtivo())
                        {
                            GlobalVariables.listBravasControladora = new List<BravasControladora>();
                        }
                        GlobalVariables.listBravasControladora.Add(controller);
                        var bravasController = new BravasController(controller);
                        if (GlobalVariables.listBravasController == null)
                        {
                            GlobalVariables.listBravasController = new List<BravasController>();
                        }
                        // KeepAlive must return before ConfigurarEventosAPI runs, because both are
                        // on the same task. No log entry is written for Bravas modules.
                        Task.Factory.StartNew(() =>
                        {
                            bravasController.KeepAlive();
                            bravasController.ConfigurarEventosAPI();
                        });
                        GlobalVariables.listBravasController.Add(bravasController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.MONUV)
                {
                    // Monuv entries are found by index and digest, the same key as the removal
                    // pass. A null index never matches an existing entry.
                    if (!GlobalVariables.MonuvAtivo() || !GlobalVariables.listMonuv.Any(x => x.Indice.Equals(modulo.indice) && x.Digest.Equals(modulo.url_rtsp)))
                    {
                        // indice.Value throws for a module with no index. The entry starts marked
                        // ON_LINE before any connection is tried.
                        var controller = new Model.Monuv(modulo.ip, modulo.porta.ToString(), MiveMex.Enumeration.ModuloStatus.ON_LINE, modulo.modulo, modulo.indice.Value, modulo.url_rtsp);
                        if (!GlobalVariables.MonuvAtivo())
                        {
                            GlobalVariables.listMonuv = new List<Model.Monuv>();
                        }
                        GlobalVariables.listMonuv.Add(controller);
                        var monuvController = new MonuvController(controller);
                        if (GlobalVariables.listMonuvController == null)
                        {
                            GlobalVariables.listMonuvController = new List<MonuvController>();
                        }
                        Task.Factory.StartNew(() =>
                        {
                            // KeepAlive is the only call started for a Monuv camera. The
                            // controller is listed right after the task is queued.
                            monuvController.KeepAlive();
                        });
                        GlobalVariables.listMonuvController.Add(monuvController);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.CAMERA_IP)
                {
                    // IP cameras are checked by module id alone here, while the removal pass also
                    // compares IP and type.
                    if (!GlobalVariables.CameraIPAtiva() || !GlobalVariables.listCameraIP.Any(cameraIP => modulo.modulo == cameraIP.ModuloId))
                    {
                        // The model and controller are built before the URL check. When the URL is
                        // empty, both are discarded by the continue below.
                        var cameraIP = new Integrador.Model.Modulo.CameraIP.CameraIP(modulo.ip, modulo.porta.ToString(), modulo.modulo, modulo.servidor_ip, modulo.indice.GetValueOrDefault());
                        CameraIPController cameraDvr = new CameraIPController(cameraIP);
                        string urlVideo = modulo.url_rtsp;
                        // A camera with no stream URL is not added. The continue also skips the
                        // ffmpeg cleanup further down for this module.
                        if (string.IsNullOrEmpty(urlVideo))
                            continue;
                        // The placeholders #IP, #PORTA, #USUARIO and #SENHA are filled in order.
                        // Only the user name is URL-encoded, so a login of "op 1" becomes "op+1",
                        // while the password is inserted exactly as stored.
                        urlVideo = urlVideo.Replace("#IP", modulo.ip).Replace("#PORTA", modulo.porta.ToString()).Replace("#USUARIO", WebUtility.UrlEncode(modulo.login)).Replace("#SENHA", modulo.senha);
                        // Both lists are created only when the camera check fails and the
                        // controller list is null. When the controller list already exists,
                        // listCameraIP is used as it is.
                        if (!GlobalVariables.CameraIPAtiva() && GlobalVariables.listCameraIpControler == null)
                        {
                            GlobalVariables.listCameraIP = new List<Integrador.Model.Modulo.CameraIP.CameraIP>();
                            GlobalVariables.listCameraIpControler = new List<CameraIPController>();
                        }
                        GlobalVariables.listCameraIP.Add(cameraIP);
                        GlobalVariables.listCameraIpControler.Add(cameraDvr);
                        LogManager.Add(cameraIP, LogTipo.CONTROLLER, $"Stream de video iniciada", DateTime.Now);
                        // The stream URL is passed to the controller, and KeepAlive then runs
                        // directly on this thread, unlike most devices.
                        cameraDvr.SetImagemOriger(urlVideo);
                        cameraDvr.KeepAlive();
                    }
                    else
                    {
                        // For a camera already running, only its frame rate follows the index
                        // column. URL and credentials are not re-read.
                        CameraIPController dtDados = GetCameraIpController(modulo.modulo);
                        if (dtDados != null)
                        {
                            dtDados.AtualizarFps(modulo.indice.GetValueOrDefault());
                        }
                    }
                    if (GlobalVariables.listCameraIpControler != null && GlobalVariables.listCameraIpControler.Any())
                    {
                        // The process ids of streams owned by camera controllers are collected,
                        // skipping controllers whose camera has no process yet.
                        List<int> listPIDTransmissao = GlobalVariables.listCameraIpControler.Where(x => x.getCameraIP().Process != null).Select(x => x.getCameraIP().Process.Id).ToList();
                        // Every process named ffmpeg on the machine whose id is not in that list
                        // is killed, whatever started it. The cleanup runs after each IP camera
                        // module is handled, not once per run.
                        Process.GetProcessesByName("ffmpeg").Where(x => !listPIDTransmissao.Contains(x.Id)).ToList().ForEach(x => x.Kill());
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_XPE)
                {
                    if (!GlobalVariables.XpeIntelbrasAtivo() || !GlobalVariables.listXpeIntelbras.Where(a => a.Ip.Equals(modulo.ip) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        // The XPE entry starts OFF_LINE with the second flag false. Its server IP
                        // and port are kept on the model.
                        var xpe = new XpeIntelbras(modulo.ip, modulo.porta.ToString(), ModuloStatus.OFF_LINE, false, modulo.modulo, modulo.servidor_ip, modulo.servidor_porta);
                        if (!GlobalVariables.XpeIntelbrasAtivo())
                        {
                            GlobalVariables.listXpeIntelbras = new List<XpeIntelbras>();
                        }
                        GlobalVariables.listXpeIntelbras.Add(xpe);
                        LogManager.Add(xpe, LogTipo.CONTROLLER, $"Módulo com ip {xpe.Ip} e porta {xpe.Porta} adicionado", DateTime.Now);
                        var xpeIntelbrasControler = new XpeIntelbrasControler(xpe);
                        if (GlobalVariables.listXpeIntelbrasControler == null)
                        {
                            GlobalVariables.listXpeIntelbrasControler = new List<XpeIntelbrasControler>();
                        }
                        Task.Factory.StartNew(() =>
                        {
                            // The three calls run in this order on one task: KeepAlive, then event
                            // setup, then the firmware query. Each starts only after the one
                            // before it has returned.
                            xpeIntelbrasControler.KeepAlive();
                            xpeIntelbrasControler.ConfigurarEventos();
                            xpeIntelbrasControler.GetFirmware();
                        });
                        GlobalVariables.listXpeIntelbrasControler.Add(xpeIntelbrasControler);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CT3000)
                {
                    // The existence check here uses module id and port, unlike the IP and port key
                    // of the CT3000 removal pass.
                    if (!GlobalVariables.IntelbrasCt3000Ativo() || !GlobalVariables.listIntelbrasCt3000.Where(a => a.ModuloId.Equals(modulo.modulo) && a.Porta.Equals(modulo.porta.ToString())).Any())
                    {
                        var controladora = new IntelbrasCt3000(modulo.ip, modulo.porta.ToString(), modulo.validacao_online.GetValueOrDefault(), modulo.modulo, modulo.login, modulo.senha, modulo.servidor_ip, modulo.servidor_porta);
                        if (!GlobalVariables.IntelbrasCt3000Ativo())
                        {
                            GlobalVariables.listIntelbrasCt3000 = new List<IntelbrasCt3000>();
                        }
                        GlobalVariables.listIntelbrasCt3000.Add(controladora);
                        LogManager.Add(controladora, LogTipo.CONTROLLER, $"CT3000 com ip {controladora.Ip} e porta {controladora.Porta} adicionado", DateTime.Now);
                        IntelbrasCt3000Controller intelbrasCt3000Controller = new IntelbrasCt3000Controller(controladora);
                        // Door sensors are switched on only after Conectar returns, on the same
                        // task.
                        Task.Factory.StartNew(() =>
                        {
                            intelbrasCt3000Controller.Conectar();
                            intelbrasCt3000Controller.AtivarSensoresDePorta();
                        });
                        if (GlobalVariables.listIntelbrasCt3000Controller == null)
                        {
                            GlobalVariables.listIntelbrasCt3000Controller = new List<IntelbrasCt3000Controller>();
                        }
                        GlobalVariables.listIntelbrasCt3000Controller.Add(intelbrasCt3000Controller);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.ALPHADIGI)
                {
                    // Alphadigi modules get only a model entry, keyed on module id, with no
                    // controller and no connection step.
                    if (!GlobalVariables.AlphadigiAtiva() || !GlobalVariables.listAlphadigi.Where(a => a.ModuloId.Equals(modulo.modulo)).Any())
                    {
                        // Every Alphadigi entry is tagged ALPHADIGI_REDE_360, whatever model the
                        // module row holds.
                        var alphadigi = new Integrador.Model.Alphadigi { ModuloId = modulo.modulo, Ip = modulo.ip, Porta = modulo.porta.ToString(), Tipo = ModuloTipo.ALPHADIGI_REDE_360 };
                        if (!GlobalVariables.AlphadigiAtiva())
                        {
                            GlobalVariables.listAlphadigi = new List<Integrador.Model.Alphadigi>();
                        }
                        GlobalVariables.listAlphadigi.Add(alphadigi);
                        LogManager.Add(alphadigi, LogTipo.CONTROLLER, $"Alphadigi com ip{alphadigi.Ip} e porta {alphadigi.Porta} adicionado", DateTime.Now);
                    }
                }
                else if (modulo.modulo_tipo_id == (int)ModuloTipo.ZKTECO)
                {
                    // ZKTeco modules are handled like Alphadigi: one entry per module id and no
                    // controller.
                    if (!GlobalVariables.ZktecoAtiva() || !GlobalVariables.listZkteco.Where(a => a.ModuloId.Equals(modulo.modulo)).Any())
                    {
                        // Every ZKTeco entry is tagged ZKTECO_BL, whatever model the module row
                        // holds.
                        var zkteco = new Integrador.Model.Zkteco { ModuloId = modulo.modulo, Ip = modulo.ip, Porta = modulo.porta.ToString(), Tipo = ModuloTipo.ZKTECO_BL };
                        if (!GlobalVariables.ZktecoAtiva())
                        {
                            GlobalVariables.listZkteco = new List<Integrador.Model.Zkteco>();
                        }
                        GlobalVariables.listZkteco.Add(zkteco);
                        LogManager.Add(zkteco, LogTipo.CONTROLLER, $"Zkteco com ip{zkteco.Ip} e porta {zkteco.Porta} adicionado", DateTime.Now);
                    }
                }
            }
        }
    }
}
