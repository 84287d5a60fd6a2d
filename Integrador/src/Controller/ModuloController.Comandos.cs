/*
 * Fetches pending module commands through SincronizacaoDados and carries each one out on the
 * controller for the matching device. ExecutarComandos gets a token and the configuration, fetches
 * the command list, and pairs each command with an active module of the current condomínio that
 * reported within the last 180 seconds. Most command codes branch on modulo_tipo_id to a
 * controller call. Some calls run inline, some on tasks that are not awaited, and LPR and ZKTeco
 * commands are queued in ListComandosServico. Most branches log their exceptions and go on; the
 * rest reach the outer catch, which ends the run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Threading;
using Integrador.Controller.Bravas;
using Integrador.Controller.ControlId;
using Integrador.Controller.Hikvision;
using Integrador.Controller.Intelbras;
using Integrador.Controller.Motorola;
using Integrador.Controller.Nice;
using Integrador.Model;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using Integrador.Utility.Extension;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.Virdi;
using MiveMex.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Npgsql;
using Vlc.DotNet.Core;
using Xceed.Wpf.Toolkit;
using WSAcesso = MiveMex.WSAcesso;
using Modulo = MiveMex.DB.Model.Modulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Request = Integrador.Sincronismo.Models.Request;
using Util = Integrador.Utility.Util;

namespace Integrador.Controller
{
    public static partial class ModuloController
    {
        /// <summary>
        /// Runs synchronously over the whole command list and returns once every matched command
        /// has been dispatched. Work started on tasks can still be running after it returns:
        /// ControlId reads, face uploads, NR result posts and pre-cadastro writes. A command is
        /// acted on only when its module is in the recent-module list and its code and module type
        /// hit a branch below. Any other pairing does nothing.
        /// </summary>
        public static void ExecutarComandos()
        {
            // Covers setup and the whole loop. A failure in the token, configuration or command
            // fetch lands in the catch at the end and stops the remaining commands. So does any
            // exception a branch lets escape.
            try
            {
                // One web client instance serves the whole run. The ControlId read tasks and their
                // face-upload tasks capture and share it.
                WSAcesso.WSAcessoV3 wsAcesso = new WSAcesso.WSAcessoV3();
                // This request is used for the configuration, command-list and date/time calls
                // below. usuario stays null when nobody is logged in or the logged person has no
                // pessoa value. data is local time in the sortable "s" format.
                Request r = new Request() { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa != null ? GlobalVariables.PessoaLogada.pessoa : (int?)null };
                // The token is passed by ref to every SincronizacaoDados call that follows. If one
                // of them hands back a different token, the later calls on this run use it.
                string token = SincronizacaoDados.getToken();
                ResponseConfiguracao rc = SincronizacaoDados.getConfiguracao(r, ref token);
                // Copies the module and condominium configuration from the response onto r before
                // the command list is requested with it. A null response throws here and ends the
                // run through the outer catch.
                r.modulo = rc.modulo;
                r.configuracao = rc.configCondominio;

                // Cut-off for module liveness: only modules whose data_ultima_interacao is at or
                // after this instant take commands. A run at 10:03:00 gives 10:00:00, so a module
                // last seen at 09:59:59 is left out and its commands are not executed on this run.
                DateTime horaAtual = DateTime.Now.AddSeconds(-180);

                // A null command list makes the foreach below throw, and the outer catch logs it.
                List<ComandoModulo> listComando = Integrador.Utility.SincronizacaoDados.getComandoModulo(r, ref token);
                // Each ControlId read task receives this request as state and uses it for its card
                // and template uploads. It carries token, version, user and condomínio but no ip,
                // unlike the per-face request built inside those tasks. Every such task in the run
                // shares the same instance.
                MiveMex.WSAcesso.Requisicao newRequisicao = new MiveMex.WSAcesso.Requisicao() {
                    token = GlobalVariables.Token,
                    versao = GlobalVariables.VERSAO,
                    usuario = GlobalVariables.PessoaLogada?.pessoa != null ? GlobalVariables.PessoaLogada.pessoa : (int?)null,
                    cond = GlobalVariables.ID_CONDOMINIO
                };
                // The context lives only for this method, so the module query is materialized with
                // ToList. The NR tasks below open their own IntegradorDbContext because this one
                // is disposed when the block ends.
                using (IntegradorDbContext integradorDbContext = new IntegradorDbContext())
                {
                    // Takes active modules of the current condomínio with status 1 and a recent
                    // interaction. Commands for any other module find no match below and are
                    // skipped without a log.
                    List<Modulo> modulos = integradorDbContext.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.status == 1 && x.data_ultima_interacao >= horaAtual).ToList();
                    foreach (ComandoModulo comando in listComando)
                    {
                        // Matches by module number. If two active modules shared a number, only
                        // the first would receive commands.
                        Modulo m = modulos.FirstOrDefault(x => x.modulo == comando.ica_modulo);
                        if (m != null)
                        {
                            // SD and SD-T both read users and devices from the module. Only two
                            // types tell them apart: ControlId ignores SD-T, and the Intelbras
                            // board passes true to GetDeviceData for SD-T. Every other type does
                            // the same thing for both codes.
                            if (comando.ica_comando == "SD" || comando.ica_comando == "SD-T")
                            {
                                try
                                {
                                    // This global is set before dispatch, and in this file only in
                                    // this branch. It holds the code of the last SD or SD-T
                                    // command handled, whatever the module type.
                                    GlobalVariables.NOME_COMANDO = comando.ica_comando;
                                    if (m.modulo_tipo_id == (int)ModuloTipo.NC2000)
                                    {
                                        // Controller lookups take the module ip and port, except
                                        // ControlId and the Hikvision facial type, which are
                                        // looked up by module number. A null controller means
                                        // nothing is done for the command and nothing is logged.
                                        GuaritaController gc = GetGuaritaController(m.ip, m.porta.ToString());
                                        if (gc != null)
                                        {
                                            LogManager.Add(gc.GetGuarita(), LogTipo.INFO, $"Iniciando leitura de usuários do módulo guarita", DateTime.Now);
                                            gc.lerDispositivos();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BIO_BOX_IP)
                                    {
                                        BiometriaIpController bc = GetBiometriaIpController(m.ip, m.porta.ToString());
                                        if (bc != null)
                                        {
                                            LogManager.Add(bc.GetBiometriaIp(), LogTipo.INFO, $"Iniciando leitura de usuários da biometria com ip {bc.GetBiometriaIp().Ip}", DateTime.Now);
                                            bc.GetUsuarios();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BARREIRA_ARGOS_REDE)
                                    {
                                        CatracaController cc = GetCatracaController(m.ip, m.porta.ToString());
                                        if (cc != null)
                                        {
                                            LogManager.Add(cc.GetCatraca(), LogTipo.INFO, $"Iniciando leitura de dispositivos da catraca com ip {cc.GetCatraca().Ip}", DateTime.Now);
                                            cc.IniciarLeituraDeDispositivosControladora();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.CONTROL_ID)
                                    {
                                        // continue skips to the next command, so an SD-T for a
                                        // ControlId module has no effect at all.
                                        if (comando.ica_comando == "SD-T") continue;
                                        // The whole ControlId read runs on a task that is never
                                        // awaited. The loop moves on to the next command at once,
                                        // and an exception thrown inside this task is logged by the
                                        // task's own catch. The lambda captures m and
                                        // controlIdController. m is declared inside the foreach
                                        // body, so each task gets its own module.
                                        Task.Factory.StartNew(state =>
                                        {
                                            // Casts the state argument back to the request given
                                            // at StartNew. Card and template uploads use it, while
                                            // face uploads build their own request.
                                            MiveMex.WSAcesso.Requisicao req = (MiveMex.WSAcesso.Requisicao)state;
                                            try
                                            {
                                            // Looks the controller up by module number and port. A
                                            // null controller ends the task without any log.
                                            ControlIdController controlIdController = GetControlIdController(m.modulo, m.porta.ToString());
                                            if (controlIdController != null)
                                            {
                                                LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"Iniciando leitura de dispositivos da ControlId com ip {controlIdController.GetControladoraControlId().Ip}");

                                                #region usuários
                                                // If the user load returns null, the task logs zero
                                                // users and returns, so cards, templates and faces
                                                // are not read either. The return leaves only the
                                                // lambda, not ExecutarComandos.
                                                MiveMex.Model.ControlId.ResponseUser loadUsers = controlIdController.LoadUsers();
                                                if (loadUsers == null)
                                                {
                                                    LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"0 usuários lidos.");
                                                    return;
                                                }
                                                LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"{loadUsers.users.Count()} usuários lidos.");

                                                List<MiveMex.Model.ControlId.User> usersComSenha = loadUsers.users.Where(x => !string.IsNullOrWhiteSpace(x.password)).ToList();
                                                #endregion

                                                #region cartões
                                                // Cards are optional: a null result skips only this
                                                // section, and the read goes on to templates.
                                                MiveMex.Model.ControlId.ResponseCard loadCards = controlIdController.LoadCards();
                                                if (loadCards != null)
                                                {
                                                    LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"{loadCards.cards.Count()} cartões lidos.");
                                                    // Inner join of users to cards on user id. A card
                                                    // whose user_id matches no loaded user is dropped,
                                                    // and a user with three cards yields three records.
                                                    // Each record is uploaded synchronously before the
                                                    // next.
                                                    foreach (var ud in loadUsers.users.Join(loadCards.cards, u => u.id, (MiveMex.Model.ControlId.Card card) => card.user_id, (user, card) => new { user = user, card = card }).ToList())
                                                    {
                                                        #region insere o cartão em sequência
                                                        var dispSend = new MiveMex.WSAcesso.Dispositivo();
                                                        dispSend.ativo = true;
                                                        // The card value fills both serial fields, while
                                                        // device_id below keeps the card's own id.
                                                        dispSend.serial = ud.card.value.ToString();
                                                        dispSend.serial_exibicao = ud.card.value.ToString();
                                                        dispSend.tipo = 3;
                                                        // Names longer than 50 characters are cut to their
                                                        // first 50. A 62-character name sends characters 0
                                                        // to 49; a 20-character name goes whole. A null name
                                                        // throws, and the task's catch ends the read for
                                                        // this module.
                                                        dispSend.identificador = ud.user.name.Substring(0, ud.user.name.Length > 50 ? 50 : ud.user.name.Length);
                                                        dispSend.id_digital = 1;
                                                        dispSend.device_id = ud.card.id;
                                                        // int_status and LeituraIDUsuario both carry the
                                                        // device's user id; int_status holds it narrowed to
                                                        // int.
                                                        dispSend.int_status = (int)ud.user.id.Value;
                                                        dispSend.LeituraIDUsuario = ud.user.id.ToString();
                                                        // A failed upload throws out of the loop to the
                                                        // task's catch. The cards and templates after it are
                                                        // then not sent, and faces are not read.
                                                        wsAcesso.gravarDadosDispositivoLeituraControlId(req, dispSend);
                                                        #endregion
                                                    }
                                                }
                                                #endregion

                                                #region digitais
                                                // Follows the same pattern as cards: a null result
                                                // skips templates only.
                                                MiveMex.Model.ControlId.ResponseTemplate loadTemplates = controlIdController.LoadTemplates();
                                                if (loadTemplates != null)
                                                {
                                                    LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"{loadTemplates.templates.Count()} digitais lidas.");
                                                    // Joined on template.user_id, so a user with two
                                                    // fingerprints yields two uploads. Templates with no
                                                    // matching user are dropped.
                                                    foreach (var ud in loadUsers.users.Join(loadTemplates.templates, u => u.id, (MiveMex.Model.ControlId.Template template) => template.user_id, (user, template) => new { user = user, template = template }).ToList())
                                                    {
                                                        #region insere digital em sequência
                                                        var dispSend = new MiveMex.WSAcesso.Dispositivo();
                                                        dispSend.ativo = true;
                                                        // For templates the serial is the template id
                                                        // itself, not the user id.
                                                        dispSend.serial = ud.template.id.ToString();
                                                        dispSend.serial_exibicao = ud.template.id.ToString();
                                                        dispSend.tipo = 5;
                                                        // The template text is base64 and is decoded to
                                                        // bytes here. Text that is not valid base64 throws
                                                        // FormatException, which ends the read through the
                                                        // task's catch.
                                                        dispSend.fingerprint1 = Convert.FromBase64String(ud.template.template);
                                                        dispSend.identificador = ud.user.name.Substring(0, ud.user.name.Length > 50 ? 50 : ud.user.name.Length);
                                                        dispSend.id_digital = 1;
                                                        dispSend.device_id = ud.template.id;
                                                        dispSend.int_status = (int)ud.user.id.Value;
                                                        dispSend.LeituraIDUsuario = ud.user.id.ToString();
                                                        wsAcesso.gravarDadosDispositivoLeituraControlId(req, dispSend);
                                                        #endregion
                                                    }
                                                }
                                                #endregion

                                                #region imagens faciais
                                                // Keeps only users with an id. The query is
                                                // deferred, so users.Count() re-runs it on each loop
                                                // test.
                                                var users = loadUsers.users.Where(x => x.id != null);
                                                // Works in batches of ten ids: 23 users give i = 0,
                                                // 10 and 20, asking for 10, 10 and 3 images.
                                                for (int i = 0; i < users.Count(); i +=10)
                                                {
                                                    // Each batch re-filters all users, skips i of them
                                                    // and takes ten ids. If the response or its
                                                    // user_images is null, this line or the loop test
                                                    // throws, and the task's catch ends the face read.
                                                    MiveMex.Model.ControlId.ResponseFaceReadItem[] userImages = controlIdController.GetFacialImageList(loadUsers.users.Where(x => x.id != null).Skip(i).Take(10).Select(x => x.id != null ? x.id.Value : default(long)).ToArray()).user_images;
                                                    for (int j = 0; j < userImages.Length; j++)
                                                    {
                                                        var faceRecord = userImages[j];
                                                        #region inserir face separada na web
                                                        // Entries with an empty image are skipped; only
                                                        // faces with data are uploaded.
                                                        if (!string.IsNullOrWhiteSpace(faceRecord.image))
                                                        {
                                                            // The user for the face is found by id among all
                                                            // loaded users. If none matches, user is null, and
                                                            // the upload task below throws and logs.
                                                            var user = loadUsers.users.FirstOrDefault(x => x.id == faceRecord.id);
                                                            // Each face goes up on its own task handed to
                                                            // DoNotAwait, so several uploads may run at once and
                                                            // the loop does not wait for them.
                                                            Task.Factory.StartNew(() =>
                                                            {
                                                                try
                                                                {
                                                                    var dispSend = new MiveMex.WSAcesso.Dispositivo();
                                                                    // Face records use tipo 11 and carry no device_id or
                                                                    // id_digital, unlike card and template records.
                                                                    dispSend.tipo = 11;
                                                                    // The serial fields take the user id, or 0 if it is
                                                                    // null.
                                                                    dispSend.serial = user.id.GetValueOrDefault().ToString();
                                                                    dispSend.serial_exibicao = user.id.GetValueOrDefault().ToString();
                                                                    // The image string is sent as received from the
                                                                    // device, without decoding.
                                                                    dispSend.Foto = faceRecord.image;
                                                                    dispSend.identificador = user.name.Substring(0, user.name.Length > 50 ? 50 : user.name.Length);
                                                                    dispSend.ativo = true;
                                                                    dispSend.LeituraIDUsuario = user.id.ToString();
                                                                    //Organiza o objeto de requisição
                                                                    MiveMex.WSAcesso.Requisicao requisicaoFoto = new MiveMex.WSAcesso.Requisicao()
                                                                    {
                                                                        token = GlobalVariables.Token,
                                                                        ip = controlIdController.GetControladoraControlId().Ip,
                                                                        cond = GlobalVariables.ID_CONDOMINIO
                                                                    };
                                                                    //Envia o dispositivo na thread para Web
                                                                    wsAcesso.gravarDadosDispositivoLeituraControlId(requisicaoFoto, dispSend);
                                                                }
                                                                catch (Exception ex)
                                                                {
                                                                    // Each face upload catches its own error, so one
                                                                    // failure is logged and the others still go.
                                                                    LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.ERRO, $"Erro ao enviar dispositivo para a web: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                                                }
                                                            }).DoNotAwait();
                                                        }
                                                        #endregion
                                                    }
                                                }
                                                #endregion

                                                // Written after the loops but not after the
                                                // face-upload tasks, which may still be running when
                                                // this line is logged.
                                                LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"Finalizada leitura de dispositivos da Control Id");
                                            }
                                            }
                                            catch (Exception ex)
                                            {
                                                // Any other error in the read, including a failed
                                                // card or template upload, is logged with no module
                                                // source. It ends this task only.
                                                LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                            }
                                        }, newRequisicao);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_CAMERA)
                                    {
                                        // Intelbras cameras read with GetTrafficListRecord(false).
                                        // The NR branch calls the same method with true and the
                                        // command.
                                        IntelbrasCameraController cic = GetIntelbrasCameraController(m.ip, m.porta.ToString());
                                        if (cic != null)
                                        {
                                            LogManager.Add(cic.GetCamera(), LogTipo.INFO, $"Iniciando leitura de dispositivos da câmera com ip {cic.GetCamera().Ip}", DateTime.Now);
                                            cic.GetTrafficListRecord(false);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_BIOMETRIA)
                                    {
                                        Intelbras.IntelbrasBiometriaController ibc = GetIntelbrasBiometriaController(m.ip, m.porta.ToString());
                                        if (ibc != null)
                                        {
                                            LogManager.Add(ibc.GetBiometria(), LogTipo.INFO, $"Iniciando leitura de dispositivos da biometria com ip {ibc.GetBiometria().Ip}", DateTime.Now);
                                            ibc.LerDispositivoToVDS();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_PLACA)
                                    {
                                        IntelbrasControladoraController icc = GetIntelbrasControladoraController(m.ip, m.porta.ToString());
                                        if (icc != null)
                                        {
                                            LogManager.Add(icc.GetControladora(), LogTipo.INFO, $"Iniciando leitura de dispositivos da controladora com ip {icc.GetControladora().Ip}", DateTime.Now);
                                            // The second argument is true only for SD-T; the
                                            // ternary is just the comparison result.
                                            icc.GetDeviceData("user", comando.ica_comando == "SD-T" ? true : false);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL)
                                    {
                                        // The INTELBRAS_IP_FACIAL type is driven by the Hikvision
                                        // facial controller, looked up by module number.
                                        HikvisionFacialController hfc = GetHikvisionFacialController(m.modulo, m.porta.ToString());
                                        if (hfc != null)
                                        {
                                            LogManager.Add(hfc.GetFacial(), LogTipo.INFO, $"Iniciando leitura de dispositivos do leitor facial com ip {hfc.GetFacial().Ip}", DateTime.Now);
                                            hfc.LerDispositivosCompleto();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL_19_2)
                                    {
                                        IntelbrasFacialController facialController = GetIntelbrasFacialController(m.ip, m.porta.ToString());
                                        if (facialController != null)
                                        {
                                            LogManager.Add(facialController.GetFacial(), LogTipo.INFO, $"Iniciando leitura de dispositivos do leitor facial com ip {facialController.GetFacial().Ip}", DateTime.Now);
                                            facialController.LerDispositivosToWeb();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_MIP1000)
                                    {
                                        MiveMex.Controller.Intelbras.IntelbrasMip1000Controller ic = GetIntelbrasMip1000Controller(m.ip, m.porta.ToString());
                                        if (ic != null)
                                        {
                                            LogManager.Add(ic.GetMip1000(), LogTipo.INFO, $"Iniciando leitura de dispositivos do mip1000 com ip {ic.GetMip1000().Ip}", DateTime.Now);
                                            // waitManager is a field of DispositivoController
                                            // passed by ref. Every MIP1000 call in this method
                                            // receives that same field, so those calls work on one
                                            // shared value. The read runs inline, so the
                                            // completion log appears only after it returns.
                                            ic.LerDispositivos(ref DispositivoController.waitManager, true);
                                            LogManager.Add(ic.GetMip1000(), LogTipo.INFO, $"Finalizado leitura de dispositivos do mip1000 com ip {ic.GetMip1000().Ip}", DateTime.Now);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA || m.modulo_tipo_id == (int)ModuloTipo.X_SECURITY)
                                    {
                                        // Virdi and X-Security modules all go through the first
                                        // controller in the global list, passing the module
                                        // number. With a null or empty list the command is skipped
                                        // without a log.
                                        if (GlobalVariables.listVirdiModuloController != null && GlobalVariables.listVirdiModuloController.Any())
                                        {
                                            // The log source is the Virdi entry whose ModuloId
                                            // matches, or null if none does.
                                            LogManager.Add(GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.ModuloId == m.modulo), LogTipo.INFO, $"Iniciando leitura de dispositivos do módulo com ip {m.ip}", DateTime.Now);
                                            GlobalVariables.listVirdiModuloController.FirstOrDefault().GetListUser(m.modulo);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BRAVAS_CONTROLADORA)
                                    {
                                        Integrador.Controller.Bravas.BravasController bc = GetBravasController(m.ip, m.porta.ToString());
                                        // The start time is stamped before the null check, so it
                                        // is set even when no controller is found.
                                        // GetDispositivosBravas receives the command itself.
                                        comando.dt_inicio = DateTime.Now;
                                        if (bc != null)
                                        {
                                            LogManager.Add(bc.GetControladora(), LogTipo.INFO, $"Iniciando leitura de usuários no modulo Bravas {bc.GetControladora().Ip}", DateTime.Now);
                                            bc.GetDispositivosBravas(comando);
                                            LogManager.Add(bc.GetControladora(), LogTipo.INFO, $"Finalizado leitura de usuários no modulo Bravas{bc.GetControladora().Ip}", DateTime.Now);
                                        }

                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.XPE_IDFLEX_IP)
                                    {
                                        Intelbras.XpeIntelbrasControler ibc = getXpeController(m.ip, m.porta.ToString());
                                        // XPE stamps the start time but does not pass the command
                                        // to LerDispositivosParaWeb.
                                        comando.dt_inicio = DateTime.Now;
                                        if (ibc != null)
                                        {
                                            LogManager.Add(ibc.GetXpeIntelbras(), LogTipo.INFO, $"Iniciando leitura de usuários no modulo XPE {ibc.GetXpeIntelbras().Ip}", DateTime.Now);
                                            ibc.LerDispositivosParaWeb();
                                            LogManager.Add(ibc.GetXpeIntelbras(), LogTipo.INFO, $"Finalizado leitura de usuários no modulo XPE{ibc.GetXpeIntelbras().Ip}", DateTime.Now);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.XPE_IDFLEX_LPR_IP || m.modulo_tipo_id == (int)ModuloTipo.CAMERA_LPR_XPE || m.modulo_tipo_id == (int)ModuloTipo.ZKTECO)
                                    {
                                        // The start time is stamped at queueing, not when the
                                        // queued entry is later handled.
                                        comando.dt_inicio = DateTime.Now;
                                        // LPR and ZKTeco modules are not contacted here. The command is
                                        // queued with its module number for ListComandosServico to
                                        // handle elsewhere.
                                        ListComandosServico.Add(Tuple.Create(m.modulo, comando));
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CT3000)
                                    {
                                        Intelbras.IntelbrasCt3000Controller ic = GetIntelbrasCt3000Controller(m.ip, m.porta.ToString());
                                        if (ic != null)
                                        {
                                            LogManager.Add(ic.GetIntelbrasCt3000(), LogTipo.INFO, $"Iniciando leitura de dispositivos do equipamento com ip {ic.GetIntelbrasCt3000().Ip}", DateTime.Now);
                                            // CT3000 receives the command itself in its read.
                                            ic.LerDispositivosDaControladora(comando);
                                        }
                                    }                                    
                                }
                                catch (Exception ex)
                                {
                                    // Catch for one SD or SD-T command: the error is logged with
                                    // no module source and the loop goes on. The ControlId read
                                    // runs on its own task, so its errors never reach here.
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//leitura de ids e dispositivos
                            else if (comando.ica_comando == "SE-T" || comando.ica_comando == "SE-N")
                            {
                                // Event reads. Only NC2000 tells SE-T from SE-N; the other types
                                // read events the same way for both codes.
                                try
                                {
                                    if (m.modulo_tipo_id == (int)ModuloTipo.NC2000)
                                    {
                                        GuaritaController gc = GetGuaritaController(m.ip, m.porta.ToString());
                                        if (gc != null)
                                        {
                                            LogManager.Add(gc.GetGuarita(), LogTipo.INFO, $"Iniciando leitura de eventos");
                                            // eventoMarca must be set before
                                            // lerEventosProgressivo, which runs with whatever mark
                                            // the controller holds: Antigos for SE-T, Novos for
                                            // SE-N.
                                            gc.eventoMarca = comando.ica_comando == "SE-T" ? EventoMarca.Antigos : EventoMarca.Novos;
                                            gc.lerEventosProgressivo();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BIO_BOX_IP)
                                    {
                                        BiometriaIpController bc = GetBiometriaIpController(m.ip, m.porta.ToString());
                                        if (bc != null)
                                        {
                                            LogManager.Add(bc.GetBiometriaIp(), LogTipo.INFO, $"Iniciando leitura de eventos");
                                            bc.GetEventos();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BARREIRA_ARGOS_REDE)
                                    {
                                        CatracaController cc = GetCatracaController(m.ip, m.porta.ToString());
                                        if (cc != null)
                                        {
                                            // Argos barriers always read unread events, for SE-T
                                            // and SE-N alike.
                                            cc.LerEventos(CatracaController.LeituraEventoTipo.NAO_LIDOS);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL)
                                    {
                                        HikvisionFacialController hfc = GetHikvisionFacialController(m.modulo, m.porta.ToString());
                                        if (hfc != null)
                                        {
                                            // parametro must hold exactly two yyyy-MM-dd parts
                                            // separated by a pipe. Any other count of parts skips
                                            // the read without a log. A null parametro throws, and
                                            // the catch below logs it.
                                            string[] datas = comando.parametro.Split(new char[] { '|' });
                                            if (datas.Length == 2)
                                            {
                                                // ParseExact with the invariant culture gives
                                                // midnight of each day. A malformed part throws
                                                // FormatException, caught below.
                                                DateTime dataInicio = DateTime.ParseExact(datas[0], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None);
                                                DateTime dataFim = DateTime.ParseExact(datas[1], "yyyy-MM-dd", CultureInfo.InvariantCulture, DateTimeStyles.None);

                                                hfc.LerEventos(dataInicio, dataFim);
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.CONTROL_ID)
                                    {
                                        // Nothing is read when the controller is null.
                                        var controlIdController = GetControlIdController(m.modulo, m.porta.ToString());
                                        if (controlIdController != null)
                                        {
                                            //Carrega os eventos off line da ControlId
                                            controlIdController.CarregarEventosOff();
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL_19_2)
                                    {
                                        IntelbrasFacialController facialController = GetIntelbrasFacialController(m.ip, m.porta.ToString());
                                        if (facialController != null)
                                        {
                                            facialController.ObterEventos();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Errors in one event read are logged and the loop moves on.
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//leitura de eventos
                            else if (comando.ica_comando == "AH")
                            {
                                // Clock sync. Every type follows one pattern: find the controller,
                                // fetch the date and time with getDataHora only once it exists,
                                // and write it to the device. A null controller or null response
                                // skips the module. Each AH command makes its own request, so two
                                // AH commands fetch the time twice.
                                try
                                {
                                    if (m.modulo_tipo_id == (int)ModuloTipo.NC2000)
                                    {
                                        GuaritaController gc = GetGuaritaController(m.ip, m.porta.ToString());
                                        if (gc != null)
                                        {
                                            // Uses r and the shared ref token, so a token replaced
                                            // by an earlier call is the one sent here.
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                // DateTime.Parse reads dataHora with the machine's
                                                // current culture. Text it cannot parse throws, and
                                                // the catch at the end of this branch logs it.
                                                gc.EscreverDataHora(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BIO_BOX_IP)
                                    {
                                        BiometriaIpController bc = GetBiometriaIpController(m.ip, m.porta.ToString());
                                        if (bc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                bc.SetDateTime(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BARREIRA_ARGOS_REDE)
                                    {
                                        CatracaController cc = GetCatracaController(m.ip, m.porta.ToString());
                                        if (cc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                cc.EscreverDataHora(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.CONTROL_ID)
                                    {
                                        var controlIdController = GetControlIdController(m.modulo, m.porta.ToString());
                                        if (controlIdController != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                controlIdController.DefinirDataHora(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_BIOMETRIA)
                                    {
                                        Intelbras.IntelbrasBiometriaController ibc = GetIntelbrasBiometriaController(m.ip, m.porta.ToString());
                                        if (ibc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                ibc.SetDateTime(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_PLACA)
                                    {
                                        IntelbrasControladoraController icc = GetIntelbrasControladoraController(m.ip, m.porta.ToString());
                                        if (icc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                icc.SetDeviceDate(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL_19_2)
                                    {
                                        IntelbrasFacialController facialController = GetIntelbrasFacialController(m.ip, m.porta.ToString());
                                        if (facialController != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                facialController.SetDateTime(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_CAMERA)
                                    {
                                        IntelbrasCameraController cic = GetIntelbrasCameraController(m.ip, m.porta.ToString());
                                        if (cic != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                cic.SetCurrentTime(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL)
                                    {
                                        HikvisionFacialController hfc = GetHikvisionFacialController(m.modulo, m.porta.ToString());
                                        if (hfc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                hfc.DefinirDataHora(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BRAVAS_CONTROLADORA)
                                    {
                                        BravasController bc = GetBravasController(m.ip, m.porta.ToString());
                                        if (bc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                bc.DefinirDataHora(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }

                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.MOTOROLA_CAMERA)
                                    {
                                        MotorolaCameraController mcc = GetMotorolaCameraController(m.ip, m.porta.ToString());
                                        if (mcc != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                mcc.SetDateAndTime(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CT3000)
                                    {
                                        Intelbras.IntelbrasCt3000Controller ic = GetIntelbrasCt3000Controller(m.ip, m.porta.ToString());
                                        if (ic != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                ic.DefinirDtHora(DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_MIP1000)
                                    {
                                        MiveMex.Controller.Intelbras.IntelbrasMip1000Controller ic = GetIntelbrasMip1000Controller(m.ip, m.porta.ToString());
                                        if (ic != null)
                                        {
                                            DataHora dtHora = SincronizacaoDados.getDataHora(r, ref token);
                                            if (dtHora != null)
                                            {
                                                // MIP1000 sets its clock through the same shared
                                                // waitManager field as its reads.
                                                ic.AtualizarDataEHora(ref DispositivoController.waitManager, DateTime.Parse(dtHora.dataHora));
                                            }
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // One catch covers every AH type: a failure is logged and the
                                    // next command runs.
                                    LogManager.Add(null, LogTipo.ERRO, $"Ero ao atualizar data e hora: {ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//data e hora
                            else if (comando.ica_comando == "MC")
                            {
                                try
                                {
                                    // MC acts only on BIO_BOX_IP modules, through
                                    // GetTcpParameteres; other types ignore it.
                                    if (m.modulo_tipo_id == (int)ModuloTipo.BIO_BOX_IP)
                                    {
                                        BiometriaIpController bc = GetBiometriaIpController(m.ip, m.porta.ToString());
                                        if (bc != null)
                                        {
                                            LogManager.Add(bc.GetBiometriaIp(), LogTipo.INFO, $"Alterando configuração da biometria com ip {bc.GetBiometriaIp().Ip}", DateTime.Now);
                                            bc.GetTcpParameteres();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//muda configuração do módulo
                            else if (comando.ica_comando == "RG")
                            {
                                try
                                {
                                    // RG calls ResetDevice only for BIO_BOX_IP. There is no null
                                    // check, so a missing controller throws and the catch below
                                    // logs it.
                                    if (m.modulo_tipo_id == (int)ModuloTipo.BIO_BOX_IP)
                                    {
                                        BiometriaIpController bc = GetBiometriaIpController(m.ip, m.porta.ToString());
                                        bc.ResetDevice();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//reinicia equipamento
                            else if (comando.ica_comando == "NR")
                            {
                                // NR asks for record counts, and each type stamps dt_inicio first.
                                // Most hand the command to the controller with the call. ControlId
                                // and the 19.2 facial build the result here and post it from a
                                // task.
                                try
                                {
                                    if (m.modulo_tipo_id == (int)ModuloTipo.NC2000)
                                    {
                                        // The guarita reuses lerDispositivos, called with true and
                                        // the command.
                                        comando.dt_inicio = DateTime.Now;
                                        GetGuaritaController(m.ip, m.porta.ToString()).lerDispositivos(true, comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BIO_BOX_IP)
                                    {
                                        BiometriaIpController bc = GetBiometriaIpController(m.ip, m.porta.ToString());
                                        comando.dt_inicio = DateTime.Now;
                                        bc.GetRecordInformation(comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BARREIRA_ARGOS_REDE)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        GetCatracaController(m.ip, m.porta.ToString()).TratarNumeroDeRegistro(comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.CONTROL_ID)
                                    {
                                        // ControlId counts come from four full loads: users,
                                        // cards, templates and the user image list. A null
                                        // controller throws at LoadUsers, and the catch below logs
                                        // it.
                                        comando.dt_inicio = DateTime.Now;

                                        ControlIdController controlIdController = GetControlIdController(m.modulo, m.porta.ToString());
                                        var loadUsers = controlIdController.LoadUsers();
                                        // Users with a non-blank password are counted as an entry
                                        // of their own.
                                        List<MiveMex.Model.ControlId.User> usersComSenha = loadUsers != null ? loadUsers.users.Where(x => !string.IsNullOrWhiteSpace(x.password)).ToList() : null;

                                        var loadCards = controlIdController.LoadCards();
                                        var loadTemplates = controlIdController.LoadTemplates();
                                        var loadUserImages = controlIdController.GetUserListImages();

                                        // The result pairs a code with a count, joined by pipes: 0
                                        // is users and 7 is users with a password. 3, 5 and 11 are
                                        // the tipo values the SD read sets on card, template and
                                        // face records. Ten users, four with a password, six
                                        // cards, eight templates and five images give
                                        // "0-10|7-4|3-6|5-8|11-5". A null load counts as 0.
                                        String result = $"0-{loadUsers?.users?.Count() ?? 0}|{7}-{usersComSenha?.Count() ?? 0}|{3}-{loadCards?.cards?.Count() ?? 0}|{5}-{loadTemplates?.templates?.Count() ?? 0}|{11}-{loadUserImages?.user_ids?.Count() ?? 0}";

                                        LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"Usuários: {loadUsers?.users?.Count() ?? 0}, Senhas: {usersComSenha?.Count() ?? 0}, Cartões: {loadCards?.cards?.Count() ?? 0}, Biometrias: {loadTemplates?.templates?.Count() ?? 0}");
                                        // The result is posted on a task handed to DoNotAwait, so
                                        // the loop goes on before the post is sent. The lambda
                                        // captures comando and result.
                                        Task.Factory.StartNew(() =>
                                        {
                                            // Opens its own context, since the method's context
                                            // may already be disposed when the task runs.
                                            using (IntegradorDbContext dbContext = new IntegradorDbContext())
                                            {
                                                try
                                                {
                                                    // status, resultado and dt_fim are set inside the
                                                    // task, just before the post.
                                                    comando.status = (int)ComandoModuloStatus.Concluido;
                                                    comando.resultado = result;
                                                    comando.dt_fim = DateTime.Now;
                                                    // A fresh token from getToken is used here, not the
                                                    // ref token of the main loop.
                                                    string tokenComando = SincronizacaoDados.getToken();
                                                    Request rComando = new Request() { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa != null ? GlobalVariables.PessoaLogada.pessoa : (int?)null };
                                                    // The condominium comes from the first Condominio
                                                    // row, read twice. An empty table throws, the catch
                                                    // logs it and the command is not posted.
                                                    rComando.configuracao = new List<ConfigCondominio>() { new ConfigCondominio() { condominio = dbContext.Condominio.FirstOrDefault().condominio, controle_vagas = dbContext.Condominio.FirstOrDefault().controle_vagas_ativo, principal = true } };
                                                    SincronizacaoDados.postComandoModulo(tokenComando, rComando, comando);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                                }
                                            }
                                        }).DoNotAwait();
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        HikvisionFacialController hfc = GetHikvisionFacialController(m.modulo, m.porta.ToString());
                                        // With visitor pre-registration on, the counts come from a
                                        // full user read passed to EnviarQuantidadesHik. Otherwise
                                        // the device's own record count is requested. The
                                        // controller has no null check in either case.
                                        if (GlobalVariables.PRE_CADASTRA_VISITANTE == true)
                                        {
                                            EnviarQuantidadesHik(hfc.LerUsuarios(), comando);
                                        }
                                        else
                                        {
                                            hfc.GetRecordCount(comando);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_CAMERA)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        // Camera counts use GetTrafficListRecord with true and the
                                        // command.
                                        GetIntelbrasCameraController(m.ip, m.porta.ToString()).GetTrafficListRecord(true, comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_PLACA)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        GetIntelbrasControladoraController(m.ip, m.porta.ToString()).GetDeviceDataCount("user", comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL_19_2)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        IntelbrasFacialController facialController = GetIntelbrasFacialController(m.ip, m.porta.ToString());
                                        // Makes four count calls one after another on this thread
                                        // before the post task starts.
                                        int qtdFaces = facialController.GetTotalNumberFaces();
                                        int qtdCartoes = facialController.GetTotalNumberCards();
                                        int qtdImpressoesDigitais = facialController.GetTotalNumberFingerprints();
                                        int qtdUsuarios = facialController.GetTotalNumberUsers();

                                        // Same layout as the ControlId result but with no 7 entry.
                                        // 12 users, 9 cards, 4 fingerprints and 11 faces give
                                        // "0-12|3-9|5-4|11-11".
                                        String result = $"0-{qtdUsuarios}|{3}-{qtdCartoes}|{5}-{qtdImpressoesDigitais}|{11}-{qtdFaces}";

                                        // Posted the same way as the ControlId counts: on a task
                                        // with its own context and a fresh token.
                                        Task.Factory.StartNew(() =>
                                        {
                                            using (IntegradorDbContext dbContext = new IntegradorDbContext())
                                            {
                                                try
                                                {
                                                    comando.status = (int)ComandoModuloStatus.Concluido;
                                                    comando.resultado = result;
                                                    comando.dt_fim = DateTime.Now;
                                                    string tokenComando = SincronizacaoDados.getToken();
                                                    Request rComando = new Request() { token = GlobalVariables.Token, versao = GlobalVariables.VERSAO, data = DateTime.Now.ToString("s"), usuario = GlobalVariables.PessoaLogada?.pessoa != null ? GlobalVariables.PessoaLogada.pessoa : (int?)null };
                                                    rComando.configuracao = new List<ConfigCondominio>() { new ConfigCondominio() { condominio = dbContext.Condominio.FirstOrDefault().condominio, controle_vagas = dbContext.Condominio.FirstOrDefault().controle_vagas_ativo, principal = true } };
                                                    SincronizacaoDados.postComandoModulo(tokenComando, rComando, comando);
                                                }
                                                catch (Exception ex)
                                                {
                                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                                }
                                            }
                                        }).DoNotAwait();
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_BIOMETRIA)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        Intelbras.IntelbrasBiometriaController facialController = GetIntelbrasBiometriaController(m.ip, m.porta.ToString());
                                        facialController.ReadAllUsers(comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA || m.modulo_tipo_id == (int)ModuloTipo.X_SECURITY)
                                    {
                                        // Same guard as in SD: a null or empty Virdi list means no
                                        // counts are read.
                                        if (GlobalVariables.listVirdiModuloController != null && GlobalVariables.listVirdiModuloController.Any())
                                        {
                                            comando.dt_inicio = DateTime.Now;
                                            LogManager.Add(GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.ModuloId == m.modulo), LogTipo.INFO, $"Obtendo número de dispositivos do módulo com ip {m.ip}", DateTime.Now);
                                            GlobalVariables.listVirdiModuloController.FirstOrDefault().GetUserCount(m.modulo, comando);
                                        }
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.BRAVAS_CONTROLADORA)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        BravasController bc = GetBravasController(m.ip, m.porta.ToString());
                                        // The log source comes from listBravasControladora by
                                        // ModuloId. The controller itself is not null-checked
                                        // before the read.
                                        LogManager.Add(GlobalVariables.listBravasControladora.FirstOrDefault(x => x.ModuloId == m.modulo), LogTipo.INFO, $"Iniciando leitura de dispositivos do módulo com ip {m.ip}", DateTime.Now);
                                        bc.GetDispositivosBravas(comando);
                                        LogManager.Add(GlobalVariables.listBravasControladora.FirstOrDefault(x => x.ModuloId == m.modulo), LogTipo.INFO, $"Finalizado Leitura de dispositivos do módulo com ip {m.ip}", DateTime.Now);

                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.XPE_IDFLEX_IP)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        Intelbras.XpeIntelbrasControler ibc = getXpeController(m.ip, m.porta.ToString());
                                        ibc.getUserNumber(comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.XPE_IDFLEX_LPR_IP || m.modulo_tipo_id == (int)ModuloTipo.CAMERA_LPR_XPE || m.modulo_tipo_id == (int)ModuloTipo.ZKTECO)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        // Queued as in SD, with the start time stamped here.
                                        ListComandosServico.Add(Tuple.Create(m.modulo, comando));
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_MIP1000)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        MiveMex.Controller.Intelbras.IntelbrasMip1000Controller ic = GetIntelbrasMip1000Controller(m.ip, m.porta.ToString());
                                        // Counts go through the shared waitManager field as well.
                                        ic.LerNumeroDeRegistros(ref DispositivoController.waitManager, comando);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CT3000)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        Intelbras.IntelbrasCt3000Controller ic = GetIntelbrasCt3000Controller(m.ip, m.porta.ToString());
                                        ic.LerNumeroDeRegistros(comando);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//obtém a quantidade de dispositivos
                            else if (comando.ica_comando == "AR")
                            {
                                try
                                {
                                    // AR applies only to NC2000; other types ignore it.
                                    if (m.modulo_tipo_id == (int)ModuloTipo.NC2000)
                                    {
                                        GetGuaritaController(m.ip, m.porta.ToString()).AtualizarReceptores();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//atualiza receptores
                            else if (comando.ica_comando == "RS")
                            {
                                try
                                {
                                    // RS restarts only Argos barriers.
                                    if (m.modulo_tipo_id == (int)ModuloTipo.BARREIRA_ARGOS_REDE)
                                    {
                                        GetCatracaController(m.ip, m.porta.ToString()).Restart();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                            }//reinicializa módulo
                            else if (comando.ica_comando == "DD")
                            {
                                #region apaga dispositivos do módulo
                                try
                                {
                                    // ControlId deletion removes all facial images first, then all
                                    // objects of type "users".
                                    if (m.modulo_tipo_id == (int)ModuloTipo.CONTROL_ID)
                                    {
                                        var controlIdController = GetControlIdController(m.modulo, m.porta.ToString());
                                        LogManager.Add(controlIdController.GetControladoraControlId(), LogTipo.INFO, $"Apagando todos os dispositivos");
                                        controlIdController.DestroyAllFacialImage();
                                        controlIdController.DestroyAllObjects("users");
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL)
                                    {
                                        HikvisionFacialController hfc = GetHikvisionFacialController(m.modulo, m.porta.ToString());
                                        LogManager.Add(hfc.GetFacial(), LogTipo.INFO, $"Apagando todos os dispositivos");
                                        hfc.DeleteUsers();
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.X_SECURITY || m.modulo_tipo_id == (int)ModuloTipo.VIRDI_CONTROLADORA)
                                    {
                                        // There is no guard on the Virdi list here, unlike SD and
                                        // NR. A null list or a null first entry throws, and the
                                        // catch below logs it. The log source is
                                        // VirdiControladora.Empty.
                                        LogManager.Add(VirdiControladora.Empty, LogTipo.INFO, $"Apagando todos os dispositivos");
                                        GlobalVariables.listVirdiModuloController.FirstOrDefault().DeleteAllUsers(m.modulo);
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_BIOMETRIA)
                                    {
                                        Intelbras.IntelbrasBiometriaController facialController = GetIntelbrasBiometriaController(m.ip, m.porta.ToString());
                                        LogManager.Add(facialController.GetBiometria(), LogTipo.INFO, $"Apagando todos os dispositivos");
                                        facialController.DeleteAllUsers();
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL_19_2)
                                    {
                                        // dt_inicio is set for the 19.2 facial, XPE and CT3000
                                        // deletions only. No call in this branch receives the
                                        // command.
                                        comando.dt_inicio = DateTime.Now;
                                        IntelbrasFacialController facialController = GetIntelbrasFacialController(m.ip, m.porta.ToString());
                                        LogManager.Add(facialController.GetFacial(), LogTipo.INFO, $"Apagando todos os dispositivos");
                                        facialController.DeleteAllUsers();
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.XPE_IDFLEX_IP)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        Intelbras.XpeIntelbrasControler facialController = getXpeController(m.ip, m.porta.ToString());
                                        LogManager.Add(facialController.GetXpeIntelbras(), LogTipo.INFO, $"Apagando todos os dispositivos");
                                        facialController.DeleteAllUser();
                                    }
                                    else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_CT3000)
                                    {
                                        comando.dt_inicio = DateTime.Now;
                                        Intelbras.IntelbrasCt3000Controller ic = GetIntelbrasCt3000Controller(m.ip, m.porta.ToString());
                                        LogManager.Add(ic.GetIntelbrasCt3000(), LogTipo.INFO, $"Apagando todos os usuários e dispositivos");
                                        ic.ExcluirTodosUsuarios();
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Logged and skipped like the other branches.
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                                #endregion
                            }
                            else if (comando.ica_comando == "DB")
                            {
                                #region apaga biometria mestre do módulo
                                try
                                {
                                    // DB erases master biometrics only on NC2000.
                                    if (m.modulo_tipo_id == (int)ModuloTipo.NC2000)
                                    {
                                        Controller.Nice.GuaritaController gc = GetGuaritaController(m.ip, m.porta.ToString());
                                        if (gc != null)
                                        {
                                            LogManager.Add(gc.GetGuarita(), LogTipo.INFO, $"Apagando todos os registros da biometria mestre", DateTime.Now);
                                            gc.ApagarTodasBiometriasMestre();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                                }
                                #endregion
                            }
                            else if (comando.ica_comando == "AU" || comando.ica_comando == "AU-S")
                            {
                                // The second argument is true for AU-S and false for AU, and the
                                // third is always false. This call has no try of its own, so an
                                // exception ends the run through the outer catch.
                                AuditoriaController.Auditar(m, comando.ica_comando != "AU" ? true : false, false);
                            }
                            else if (comando.ica_comando == "SD-A")
                            {
                                #region Lê os usuários da controladora e grava em um arquivo
                                // SD-A writes device reads to a file. The MIP1000 and biometria
                                // cases have no try of their own, so their exceptions end the run
                                // through the outer catch.
                                if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_MIP1000)
                                {
                                    MiveMex.Controller.Intelbras.IntelbrasMip1000Controller ic = GetIntelbrasMip1000Controller(m.ip, m.porta.ToString());
                                    if (ic != null)
                                    {
                                        ic.LerQuantidadeDispositivosArquivo(ref DispositivoController.waitManager);
                                    }
                                }
                                else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_BIOMETRIA)
                                {
                                    Intelbras.IntelbrasBiometriaController iBioC = GetIntelbrasBiometriaController(m.ip, m.porta.ToString());
                                    if (iBioC != null)
                                    {
                                        iBioC.LerQuantidadeDispositivosArquivo();
                                    }
                                }
                                else if (m.modulo_tipo_id == (int)ModuloTipo.INTELBRAS_IP_FACIAL)
                                {
                                    try
                                    {
                                        // For the INTELBRAS_IP_FACIAL type, the dispositivos read
                                        // from the device go into the report as its second list,
                                        // with an empty first list.
                                        var dispsDevice = AuditoriaController.GetDispFromDevice(m, false);
                                        // The file name is a leading backslash, then the module
                                        // ip, then _Leitura_credencial.txt.
                                        AuditoriaController.EscreverRelatorioAuditoria("\\" + m.ip + "_Leitura_credencial.txt", new List<AuditoriaController.DispositivoAuditoria>(), dispsDevice);
                                    }
                                    catch (Exception ex)
                                    {
                                        // This log uses NAO_ESPECIFICADO and the machine ip as its
                                        // source, not the module.
                                        LogManager.Add(ModuloTipo.NAO_ESPECIFICADO, Util.GetIPMachine(), LogTipo.ERRO, $"Erro ao ler dispositivos para arquivo: {ex.Message} ---- {ex.StackTrace}");
                                    }
                                }
                                #endregion
                            }
                            else if (comando.ica_comando == "AI")
                            {
                                // AI triggers the server update for any module type once the
                                // command has matched a module. It has no try of its own.
                                UpdateController.ExecutarAtualizacaoServer();
                            }
                            else if (comando.ica_comando == "PR")
                            {
                                // PR starts the pre-cadastro write for this module through the
                                // local function below and moves on.
                                DoProcessPre(m.modulo);
                            }
                        }
                    }
                    // The local function is declared after the loop but can be called from it. It
                    // hands the task from GerenciarEscritaPreCadastro to DoNotAwait, so the loop
                    // does not wait for the write.
                    void DoProcessPre(int? moduloId)
                    {
                        AuditoriaController.GerenciarEscritaPreCadastro(moduloId).DoNotAwait();
                    }
                }
            }
            catch (Exception ex)
            {
                // Last-resort catch: it logs with no module source, and the commands after the
                // failing one are not processed on this run.
                LogManager.Add(null, LogTipo.ERRO, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
            }
        }
    }
}
