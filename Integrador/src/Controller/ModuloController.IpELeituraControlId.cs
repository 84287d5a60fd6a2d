/*
 * Keeps the host address that terminals use to deliver events in line with the address that
 * reaches them now, and reads users, cards, fingerprints and face images from a Control iD
 * controller for upload. IntervalVerificaIpUtilizado starts a one-minute timer whose handler runs
 * VerificarIpUtilizado while holding the shared _evSem semaphore, so a pass never runs alongside
 * other holders of it. Each pass takes modules from the global in-memory lists, updates the
 * database row and the in-memory module, then has the module's controller register events again.
 * LerDispositivosControlId joins users to cards and templates and sends each match through
 * WSAcessoV3, with face images fetched in batches of ten and sent on background tasks.
 */
using Integrador.Controller.ControlId;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Virdi;
using Integrador.Model;
using Integrador.Sincronismo;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using Integrador.Utility.Extension;
using Integrador.View;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.ControlId;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using MiveMex.WSAcesso;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Dispositivo = MiveMex.WSAcesso.Dispositivo;
using Modulo = MiveMex.DB.Model.Modulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    public static partial class ModuloController
    {
        /// <summary>
        /// Has no await, so it returns as soon as the timer is started. The timer is local, repeats
        /// every 60 000 ms and is never stopped or disposed here, so it keeps firing for as long as
        /// it stays alive.
        /// </summary>
        static async Task IntervalVerificaIpUtilizado()
        {
            var tmr = new System.Timers.Timer(60 * 1000)
            {
                AutoReset = true
            };

            // Elapsed fires on a pool thread whether or not the last tick has finished; waiting on
            // the semaphore makes a slow pass delay the next one rather than overlap it.
            tmr.Elapsed += async (_, __) =>
            {
                await _evSem.WaitAsync();
                try
                {
                    // The release in finally frees the semaphore even if this call throws, so
                    // later ticks are not blocked.
                    VerificarIpUtilizado();
                }
                finally { _evSem.Release(); }
            };

            tmr.Start();

            return;
        }

        /// <summary>
        /// One pass of the event host check: each facial or Control iD terminal, and each XPE, whose local address
        /// used to reach it differs from its stored server address gets the new address stored and its event
        /// delivery registered again. A failure is only logged.
        /// </summary>
        private static void VerificarIpUtilizado()
        {
            try
            {
                // Hikvision facial units and Intelbras facial units only count when a server
                // address is already set, and Intelbras units only for the FacialIntelbras model;
                // Control iD controllers and XPEs are taken with or without one.
                var hikvisions = GlobalVariables.listHikvisionFacial?.Where(x => !string.IsNullOrWhiteSpace(x.ServidorIp))?.Select(x => new ModuloMemoria(x.ModuloId, x.ServidorIp, x.ServidorPorta, x.Tipo, x.Ip, x.Porta)).ToList();
                var controlIds = GlobalVariables.listControladoraControlId?.Select(x => new ModuloMemoria(x.ModuloId, x.ServidorIp, x.ServidorPorta, x.Tipo, x.Ip, x.Porta)).ToList();
                var intelbras = GlobalVariables.listIntelbrasFacial?.Where(x => !string.IsNullOrWhiteSpace(x.ServidorIp) && x.model == ModuloModeloIntelbras.FacialIntelbras).Select(x => new ModuloMemoria(x.ModuloId, x.ServidorIp, x.ServidorPorta, x.Tipo, x.Ip, x.Porta)).ToList();
                var xpes = GlobalVariables.listXpeIntelbras?.Select(x => new ModuloMemoria(x.ModuloId, x.ServidorIp, x.ServidorPorta, x.Tipo, x.Ip, x.Porta)).ToList();

                // A list that is null or empty adds nothing; when every list is empty the loop
                // below does no work.
                var modulos = new List<ModuloMemoria>();
                if (hikvisions != null && hikvisions.Any())
                    modulos.AddRange(hikvisions);
                if (controlIds != null && controlIds.Any())
                    modulos.AddRange(controlIds);
                if (intelbras != null && intelbras.Any())
                    modulos.AddRange(intelbras);
                if (xpes != null && xpes.Any())
                    modulos.AddRange(xpes);

                if (modulos != null)
                {
                    // One context serves the whole pass; changes are saved per module, so modules
                    // handled before a failure keep their updates.
                    using (var db = new IntegradorDbContext())
                    {
                        foreach (var mod in modulos)
                        {
                            // A null port string falls back to "80"; a port that is not numeric
                            // makes int.Parse throw, which ends the pass in the outer catch.
                            // Reading Result blocks the timer thread until the address is
                            // resolved, and an invalid result skips the module.
                            var task = InternetConnectivity.GetIpComunication(mod.ip, int.Parse(mod.porta ?? "80"));
                            if (task != null && InternetConnectivity.CheckIPValid(task.Result))
                            {
                                // First throws when the module has no row, which also ends the
                                // pass, so modules later in the list wait for the next tick.
                                var moduloDb = db.Modulo.First(x => x.modulo == mod.moduloId);

                                if (mod.servidorIp != task.Result)
                                {
                                    moduloDb.servidor_ip = task.Result;
                                    moduloDb.servidor_porta = 2845;
                                    moduloDb.sincronizado_edicao = false;
                                    moduloDb.sincronizado = false;
                                    db.SaveChanges();
                                }

                                // The general controller lookup comes first; the type-specific
                                // branches below run only when it finds nothing.
                                var controllerModule = GetImoduloController(mod.moduloId);
                                if (controllerModule != null)
                                {
                                    var modulo = controllerModule.GetIModulo();
                                    if (modulo.ServidorIp != task.Result)
                                    {
                                        modulo.ServidorIp = task.Result;
                                        // When the address did not change this pass, the row's
                                        // existing port is used, or 2845 if that is null.
                                        modulo.ServidorPorta = moduloDb.servidor_porta ?? 2845;
                                    }

                                    // Events are registered again only when the controller's
                                    // current event host differs, so a terminal with an unchanged
                                    // address is not set up again each minute.
                                    if (controllerModule.GetIpHostEvento() != task.Result)
                                    {
                                        controllerModule.SetUpHostEvento();
                                    }
                                }
                                else if (mod.tipo == ModuloTipo.ControlIDIDFlex)
                                {
                                    // Unlike the general path, this branch and the Intelbras and
                                    // XPE branches below overwrite the address and set up events
                                    // on every pass with a valid result, even when nothing
                                    // changed.
                                    var controllerModuleControlId = GlobalVariables.listControlIdController.FirstOrDefault(x => x.GetControladoraControlId().ModuloId == mod.moduloId);
                                    if (controllerModuleControlId != null)
                                    {
                                        var modulo = controllerModuleControlId.GetControladoraControlId();
                                        modulo.ServidorIp = task.Result;
                                        modulo.ServidorPorta = moduloDb.servidor_porta ?? 2845;
                                        // The monitor is turned on again at the new address and
                                        // port only when VerificarServidor returns true; otherwise
                                        // the new address is stored but not applied.
                                        if (controllerModuleControlId.VerificarServidor()) controllerModuleControlId.AtivarMonitor(true, 5000, modulo.ServidorIp, modulo.ServidorPorta.Value);
                                    }
                                }
                                else if (mod.tipo == ModuloTipo.FacialIntelbras)
                                {
                                    var controllerModuleIntelbras = GlobalVariables.listIntelbrasFacialController.FirstOrDefault(x => x.GetFacial().ModuloId == mod.moduloId);
                                    if (controllerModuleIntelbras != null)
                                    {
                                        var modulo = controllerModuleIntelbras.GetFacial();
                                        modulo.ServidorIp = task.Result;
                                        modulo.ServidorPorta = moduloDb.servidor_porta ?? 2845;
                                        controllerModuleIntelbras.ConfigurarServicoEvento();
                                    }
                                }
                                else if (mod.tipo == ModuloTipo.XPEIntelbras)
                                {
                                    var controllerModuleXpeIntelbras = GlobalVariables.listXpeIntelbrasControler.FirstOrDefault(x => x.GetXpeIntelbras().ModuloId == mod.moduloId);
                                    if (controllerModuleXpeIntelbras != null)
                                    {
                                        var modulo = controllerModuleXpeIntelbras.GetXpeIntelbras();
                                        modulo.ServidorIp = task.Result;
                                        modulo.ServidorPorta = moduloDb.servidor_porta ?? 2845;
                                        controllerModuleXpeIntelbras.ConfigurarEventos();
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure in the pass ends here, logged with its message and stack trace, and
                // the next tick starts fresh.
                LogManager.Add(ModuloTipo.Integrador, Util.GetIPMachine(), LogTipo.Erro, "Erro ao verificar o ip utilizado no serviço de eventos: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }
        }

        /// <summary>
        /// The request arrives as object and is cast to Requisicao. The controller is found by
        /// module id and port; when none matches, the method returns without reading or logging.
        /// </summary>
        internal static void LerDispositivosControlId(Modulo modulo, WSAcessoV3 wsAcesso, object newRequisicao)
        {
            var requisicao = (Requisicao)newRequisicao;
            var controller = ModuloController.GetControlIdController(modulo.modulo, modulo.porta.ToString());
            if (controller != null)
            {
                LogManager.Add(controller.GetControladoraControlId(), LogTipo.Mensagem, "Iniciando leitura de dispositivos da ControlId com ip " + controller.GetControladoraControlId().Ip);
                // When no users come back, it logs zero and returns before cards, templates or
                // faces are read.
                var users = controller.LoadUsers();

                if (users == null)
                {
                    LogManager.Add(controller.GetControladoraControlId(), LogTipo.Mensagem, "0 usuários lidos.");
                    return;
                }

                LogManager.Add(controller.GetControladoraControlId(), LogTipo.Mensagem, users.users.Count() + " usuários lidos.");

                var nameUsers = users.users.Where(x => !string.IsNullOrWhiteSpace(x.password)).ToList();

                var usersCards = controller.LoadCards();
                if (usersCards != null)
                {
                    LogManager.Add(controller.GetControladoraControlId(), LogTipo.Mensagem, usersCards.cards.Count() + " cartões lidos.");

                    // Inner join on user id: cards with no matching user and users with no card
                    // are dropped, and a user with two cards gives two records. LINQ Join never
                    // matches a null key, so every joined user has an id.
                    var joinCard = users.users.Join(usersCards.cards, user => user.id, card => card.user_id, (user, card) => new { user, card }).ToList();

                    foreach (var item in joinCard)
                    {
                        Dispositivo dispositivo = new Dispositivo();
                        dispositivo.ativo = true;
                        // The card value is both the serial and the shown serial; the card id
                        // becomes device_id.
                        dispositivo.serial = item.card.value.ToString();
                        dispositivo.serial_exibicao = item.card.value.ToString();
                        dispositivo.tipo = 3;
                        // The name is cut to its first 50 characters; a 60-character name keeps 50
                        // and a 12-character name stays whole.
                        dispositivo.identificador = item.user.name.Substring(0, item.user.name.Length > 50 ? 50 : item.user.name.Length);
                        dispositivo.id_digital = 1;
                        dispositivo.device_id = item.card.id;
                        dispositivo.int_status = (int)item.user.id.Value;
                        dispositivo.LeituraIDUsuario = item.user.id.ToString();
                        // Each record is sent in turn, on the calling thread, with the request
                        // passed in.
                        wsAcesso.gravarDadosDispositivoLeituraControlId(requisicao, dispositivo);
                    }

                }

                var tmplate = controller.LoadTemplates();
                if (tmplate != null)
                {
                    LogManager.Add(controller.GetControladoraControlId(), LogTipo.Mensagem, tmplate.templates.Count() + " digitais lidas.");
                    // Same join rule as for cards: each template with a matching user gives one
                    // record.
                    var join = users.users.Join(tmplate.templates, user => user.id, template => template.user_id, (user, template) => new { user, template }).ToList();
                    foreach (var item in join)
                    {
                        Dispositivo dispositivo = new Dispositivo();
                        dispositivo.ativo = true;
                        dispositivo.serial = item.template.id.ToString();
                        dispositivo.serial_exibicao = item.template.id.ToString();
                        dispositivo.tipo = 5;
                        // Template text is decoded as base64; text that is not valid base64
                        // throws, and since this method has no catch the exception reaches the
                        // caller and the read stops.
                        dispositivo.fingerprint1 = Convert.FromBase64String(item.template.template);
                        dispositivo.identificador = item.user.name.Substring(0, item.user.name.Length > 50 ? 50 : item.user.name.Length);
                        dispositivo.id_digital = 1;
                        dispositivo.device_id = item.template.id;
                        dispositivo.int_status = (int)item.user.id.Value;
                        dispositivo.LeituraIDUsuario = item.user.id.ToString();
                        wsAcesso.gravarDadosDispositivoLeituraControlId(requisicao, dispositivo);
                    }

                }
                // Only users with an id are asked for face images, ten ids per request. Example:
                // 25 such users give i = 0, 10 and 20, with requests for 10, 10 and 5 ids.
                var faceUsers = users.users.Where(x => x.id.HasValue).ToList();
                for (int i = 0; i < faceUsers.Count(); i += 10)
                {
                    // The filter is rerun on users.users instead of reusing faceUsers; both give
                    // the same order, so the pages line up.
                    var facialImages = controller.GetFacialImageList(users.users.Where(x => x.id.HasValue).Skip(i).Take(10).Select(x => x.id.GetValueOrDefault()).ToArray()).user_images;

                    for (int j = 0; j < facialImages.Length; j++)
                    {
                        var faceRecord = facialImages[j];

                        if (!string.IsNullOrWhiteSpace(faceRecord.image))
                        {
                            // The user is matched by the face record's id; records with an empty
                            // image are skipped above.
                            var user = users.users.FirstOrDefault(x => x.id == faceRecord.id);

                            // Each upload runs on its own task that is not awaited, so the
                            // finishing log below can come before uploads end. A failed upload is
                            // only logged, and each task builds its own request from the global
                            // token, the controller's IP and the global condominium id instead of
                            // reusing requisicao.
                            Task.Factory.StartNew(() =>
                            {
                                try
                                {
                                    Dispositivo dispositivo = new Dispositivo();
                                    dispositivo.tipo = 11;
                                    dispositivo.serial = user.id.GetValueOrDefault().ToString();
                                    dispositivo.serial_exibicao = user.id.GetValueOrDefault().ToString();
                                    dispositivo.Foto = faceRecord.image;
                                    dispositivo.identificador = user.name.Substring(0, user.name.Length > 50 ? 50 : user.name.Length);
                                    dispositivo.ativo = true;
                                    dispositivo.LeituraIDUsuario = user.id.ToString();
                                    wsAcesso.gravarDadosDispositivoLeituraControlId(new Requisicao()
                                    {
                                        token = GlobalVariables.Token,
                                        ip = controller.GetControladoraControlId().Ip,
                                        cond = GlobalVariables.ID_CONDOMINIO
                                    }, dispositivo);
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(controller.GetControladoraControlId(), LogTipo.Erro, "Erro ao enviar dispositivo para a web: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                }
                            }).DoNotAwait();
                        }
                    }
                }

                // Logged once cards, templates and face requests have been processed on this
                // thread; face uploads may still be in progress.
                LogManager.Add(controller.GetControladoraControlId(), LogTipo.Mensagem, "Finalizada leitura de dispositivos da Control Id");
            }
        }
    }
}
