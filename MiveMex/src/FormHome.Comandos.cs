/*
 * Pulls the pending module commands from the access web service and carries each one out on the
 * matching local device module. The active modules are first loaded from the local database, and
 * each command is matched to one of them by module number. The command code (SD, SE-N/SE-T, AH,
 * MC, RG, NR, AR, RS, DD, DB) and the module's modulo_tipo_id together choose the controller call.
 * Controllers come from the Get...Controller helpers, which take the module's ip and port, or from
 * the first entry of the global Virdi controller list. Some ControlId work runs on background
 * tasks that share the web service client and the request built at the start.
 */
using MiveMex.Controller.Virdi;
using MiveMex.DB;
using MiveMex.Support;
using Integrador.Utility.Extension;
using MiveMex.WSAcesso;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using MiveMex.Enumeration;

using MiveMex.Controller;
using MiveMex.Controller.Hikvision;
using MiveMex.Controller.Intelbras;
using MiveMex.Controller.ControlId;
using MiveMex.Model;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo.Virdi;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Model.Modulo.ControlId;

using MiveMex.Model.Modulo;
using System.Threading.Tasks;
using System.ServiceModel;

using Newtonsoft.Json;

using MiveMex.Model.ControlId;
using Dispositivo = MiveMex.WSAcesso.Dispositivo;
using GuaritaController = Integrador.Controller.Nice.GuaritaController;
using CatracaController = Integrador.Controller.CatracaController;
using LeitorCodBarrasController = Integrador.Controller.Nice.LeitorCodBarrasController;
using IntelbrasBiometriaController = Integrador.Controller.Intelbras.IntelbrasBiometriaController;
using IntelbrasControladoraController = Integrador.Controller.IntelbrasControladoraController;
using HikvisionFacialController = Integrador.Controller.Hikvision.HikvisionFacialController;
using IntelbrasFacialController = Integrador.Controller.Intelbras.IntelbrasFacialController;
using MotorolaCameraController = Integrador.Controller.Motorola.MotorolaCameraController;
using EModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace MiveMex
{
    public partial class FormHome : Form
    {
        /// <summary>
        /// Runs synchronously on the caller's thread, apart from the tasks it starts, and returns
        /// once every command has been dispatched. A failure in one command is logged and does not
        /// stop the ones after it. A command for an unknown or inactive module, or with a code not
        /// listed below, matches no branch and is skipped without any log entry.
        /// </summary>
        private void ExecutarComandos()
        {

            // This single client does the command fetch, the date/time lookups and the ControlId
            // SD uploads. The ControlId SD tasks capture it, so it can still be in use after this
            // method has returned.
            WSAcessoV3 wsAcesso = new WSAcessoV3();

            // The data field uses the "s" sortable pattern (yyyy-MM-ddTHH:mm:ss) in local time.
            // The result is enumerated directly by the foreach below.
            var comandos = wsAcesso.getListaComandoModulos(new Requisicao() {
                token = GlobalVariables.Token,
                versao = GlobalVariables.VERSAO,
                data = DateTime.Now.ToString("s"),
                usuario = GlobalVariables.PessoaLogada?.pessoa
            });

            // This request has no data field. It is built once and reused by every getDtHora call
            // and every ControlId card and template upload, including those made from the
            // background task.
            var requisicao = new Requisicao()
            {
                token = GlobalVariables.Token,
                versao = GlobalVariables.VERSAO,
                usuario = GlobalVariables.PessoaLogada?.pessoa
            };

            // The context is only needed to read the module table. ToList materializes the modules
            // before the loop, so nothing after this depends on the open context, and that
            // includes the background tasks.
            using (var db = new IntegradorDbContext())
            {
                // Only modules flagged ativo take part. A command aimed at an inactive module
                // finds no match and falls through every branch.
                var listaModulos = db.Modulo.Where(x => x.ativo == true).ToList();
                foreach (var comando in comandos)
                {
                    // The match is on the module number (modulo == ica_modulo). If two active rows
                    // share a number, the first one wins. Each iteration declares its own modulo,
                    // so a task started in this iteration keeps this module even after the loop
                    // moves on.
                    var modulo = listaModulos.FirstOrDefault(x => x.modulo == comando.ica_modulo);
                    if (modulo != null && comando.ica_comando == "SD") // sincronizar dispositivos para o site
                    {
                        try
                        {
                            // The module types are compared one after another. A type with no
                            // branch here does nothing for SD.
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                            {
                                // Each helper takes the port as a string. A null controller skips
                                // the module silently, without an error log.
                                GuaritaController controller = GetGuaritaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetGuarita(), LogTipo.INFORMACAO, "Iniciando leitura de usuários do módulo guarita", DateTime.Now);
                                    // Called here with false. The NR branch calls this same method
                                    // with true and the command object.
                                    controller.lerDispositivos(false);
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                            {
                                BiometriaIpController controller = GetBiometriaIpController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    // Only the log line goes through GetBiometriaIp. The read
                                    // itself is the GetUsuarios call that follows.
                                    LogManager.Add(controller.GetBiometriaIp(), LogTipo.INFORMACAO, "Iniciando leitura de usuários da biometria com ip " + controller.GetBiometriaIp().Ip, DateTime.Now);
                                    controller.GetUsuarios();
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA)
                            {
                                CatracaController controller = GetCatracaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetCatraca(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos da catraca com ip " + controller.GetCatraca().Ip, DateTime.Now);
                                    // This read runs synchronously, so the next command waits for
                                    // the turnstile read to finish.
                                    controller.LerDispositivos();
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CONTROLADORA_CONTROLID)
                            {
                                // This branch runs on a background task, so ExecutarComandos
                                // returns before the ControlId read finishes. Exceptions thrown
                                // inside the task are not caught by the surrounding try/catch, so
                                // the task logs them itself.
                                Task.Factory.StartNew(() => {
                                    try
                                    {
                                    // The controller is created inside the task, so any connection
                                    // the helper makes happens on the background thread.
                                    ControlIdController controller = GetControlIdController(modulo.ip, modulo.porta.ToString());
                                    if (controller != null)
                                    {
                                        LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos da ControlId com ip " + controller.GetControladoraControlId().Ip);
                                        // The users are loaded first because the card, template
                                        // and face steps all join against this list. A null
                                        // response ends the whole read after the "0 usuários" log,
                                        // so cards, templates and faces are skipped as well.
                                        var responseUsers = controller.LoadUsers();
                                        if (responseUsers == null)
                                        {
                                            LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, "0 usuários lidos.");
                                            return;
                                        }
                                        LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, responseUsers.users.Count() + " usuários lidos.");

                                        var usersPassword = responseUsers.users.Where(x => !String.IsNullOrWhiteSpace(x.password)).ToList();

                                        // carregar cartões
                                        var responseCards = controller.LoadCards();
                                        // A null card response skips only the card upload. The
                                        // template and face steps still run.
                                        if (responseCards != null)
                                        {
                                            LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, responseCards.cards.Count() + " cartões lidos.");
                                            // This is an inner join of users.id against
                                            // cards.user_id. Users without cards and cards without
                                            // a matching user produce no row. A user with two
                                            // cards produces two rows, for example user 7 with
                                            // cards 100 and 101 gives two Dispositivo uploads.
                                            foreach (var add in responseUsers.users.Join(responseCards.cards,
                                                    user => user.id,
                                                    card => card.user_id,
                                                    (user, card) => new { user = user, card = card }).ToList())
                                            {
                                                // Each joined pair becomes one Dispositivo. They are
                                                // sent one at a time with a blocking web service
                                                // call, so a large card list keeps the task busy for
                                                // a long time.
                                                var dispositivo = new Dispositivo();
                                                dispositivo.ativo = true;
                                                // The card value is used for both the stored serial
                                                // and the displayed serial.
                                                dispositivo.serial = add.card.value.ToString();
                                                dispositivo.serial_exibicao = add.card.value.ToString();
                                                dispositivo.tipo = 3;
                                                // The name is cut to at most 50 characters. A
                                                // 63-character name keeps its first 50 characters,
                                                // while a 20-character name is kept whole.
                                                dispositivo.identificador = add.user.name.Substring(0, add.user.name.Length > 50 ? 50 : add.user.name.Length);
                                                dispositivo.id_digital = 1;
                                                // device_id carries the card's own id, while
                                                // int_status carries the owning user's id.
                                                dispositivo.device_id = add.card.id;
                                                dispositivo.int_status = (int)add.user.id.Value;
                                                // Uses the shared requisicao that was built before
                                                // the loop, with no data field.
                                                wsAcesso.gravarDadosDispositivoLeituraControlId(requisicao, dispositivo);
                                            }
                                        }

                                        // carregar templates
                                        var responseTemplates = controller.LoadTemplates();
                                        if (responseTemplates != null)
                                        {
                                            LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, responseTemplates.templates.Count() + " digitais lidas.");
                                            // The template join works the same way as the card
                                            // join. Each template whose user_id matches a user id
                                            // gives one upload, and unmatched templates are
                                            // dropped.
                                            foreach (var add in responseUsers.users.Join(responseTemplates.templates,
                                                user => user.id,
                                                    template => template.user_id,
                                                    (user, template) => new { user = user, template = template }).ToList())
                                            {
                                                var dispositivo = new Dispositivo();
                                                dispositivo.ativo = true;
                                                // For templates the serial is the template id, not a
                                                // card value. tipo is 5 here where the card rows use
                                                // 3.
                                                dispositivo.serial = add.template.id.ToString();
                                                dispositivo.serial_exibicao = add.template.id.ToString();
                                                dispositivo.tipo = 5;
                                                // The template text is decoded from Base64 into
                                                // bytes. Text that is not valid Base64 throws
                                                // FormatException, which the task's outer catch
                                                // logs. That ends the read and skips any remaining
                                                // templates, the faces and the final log.
                                                dispositivo.fingerprint1 = Convert.FromBase64String(add.template.template);
                                                dispositivo.identificador = add.user.name.Substring(0, add.user.name.Length > 50 ? 50 : add.user.name.Length);
                                                dispositivo.id_digital = 1;
                                                dispositivo.device_id = add.template.id;
                                                dispositivo.int_status = (int)add.user.id.Value;
                                                wsAcesso.gravarDadosDispositivoLeituraControlId(requisicao, dispositivo);
                                            }
                                        }
                                        
                                        // Face images are only read when the controller reports
                                        // model IDFACE. Other models end after templates.
                                        if (controller.GetControladoraControlId().Modelo == ControlIdModelo.IDFACE)
                                        {
                                            // This is a deferred query. Count() and each Skip/Take
                                            // run the Where filter again over responseUsers.users.
                                            var listUserExisting = responseUsers.users.Where(x => x.id != null);
                                            // The user ids are requested in batches of 10. With 25
                                            // users, i takes the values 0, 10 and 20, giving
                                            // batches of 10, 10 and 5.
                                            for (int i = 0; i < listUserExisting.Count(); i += 10)
                                            {
                                                // Each batch is one blocking call to the device. The
                                                // batches run in order.
                                                var resultImageList = controller.GetFacialImageList(listUserExisting.Skip(i).Take(10).Select(x => x.id.GetValueOrDefault()).ToArray());

                                                for (int n = 0; n < resultImageList.user_images.Length; n++)
                                                {
                                                    var faceRecord = resultImageList.user_images[n];
                                                    // Records with an empty or whitespace image are
                                                    // skipped. Only records with image data start an
                                                    // upload.
                                                    if (!String.IsNullOrWhiteSpace(faceRecord.image))
                                                    {
                                                        // This finds the user whose id equals the image
                                                        // record's id, so the upload can carry that user's
                                                        // id and name.
                                                        var user = responseUsers.users.FirstOrDefault(x => x.id == faceRecord.id);
                                                        // Each face upload is fire-and-forget, so this loop
                                                        // does not wait for it. The "Finalizada" log below
                                                        // can appear before the uploads finish.
                                                        Integrador.Utility.Extension.TaskExtensions.DoNotAwait(Task.Factory.StartNew(() =>
                                                        {
                                                            try
                                                            {
                                                                var dispositivo = new Dispositivo();
                                                                dispositivo.tipo = 11;
                                                                // For faces, both the serial and the displayed
                                                                // serial are the user id. tipo is 11.
                                                                dispositivo.serial = user.id.GetValueOrDefault().ToString();
                                                                dispositivo.serial_exibicao = user.id.GetValueOrDefault().ToString();
                                                                dispositivo.Foto = faceRecord.image;
                                                                dispositivo.identificador = user.name.Substring(0, user.name.Length > 50 ? 50 : user.name.Length);
                                                                dispositivo.ativo = true;
                                                                // Face uploads go to
                                                                // gravarDadosDispositivoIntegrador with a fresh
                                                                // request holding only the token and the
                                                                // controller's ip. The card and template uploads use
                                                                // gravarDadosDispositivoLeituraControlId and the
                                                                // shared requisicao.
                                                                wsAcesso.gravarDadosDispositivoIntegrador(new Requisicao() { token = GlobalVariables.Token, ip = controller.GetControladoraControlId().Ip }, dispositivo);
                                                            }
                                                            catch (Exception ex)
                                                            {
                                                                // Errors are logged per image against the
                                                                // controller, so one failed face upload does not
                                                                // stop the others.
                                                                LogManager.Add(controller.GetControladoraControlId(), LogTipo.EXCECAO, "Erro ao enviar dispositivo para a web: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                                            }
                                                        }));
                                                    }
                                                }
                                            }
                                        }

                                        LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, "Finalizada leitura de dispositivos da Control Id");
                                    }
                                    }
                                    catch (Exception ex)
                                    {
                                        // Logged with no module attached. The surrounding
                                        // try/catch never sees this exception, because the task
                                        // ends here.
                                        LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                    }
                                });
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CAMERA)
                            {
                                IntelbrasCameraController controller = GetIntelbrasCameraController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetCamera(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos da câmera com ip " + controller.GetCamera().Ip, DateTime.Now);
                                    // Called here with false. The NR branch calls the same method
                                    // with true and the command.
                                    controller.GetTrafficListRecord(false);
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_BIOMETRIA)
                            {
                                IntelbrasBiometriaController controller = GetIntelbrasBiometriaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetBiometria(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos da biometria com ip " + controller.GetBiometria().Ip, DateTime.Now);
                                    // The read runs synchronously. Whatever GetAllUsers does with
                                    // the users happens inside the controller.
                                    controller.GetAllUsers();
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CONTROLADORA)
                            {
                                IntelbrasControladoraController controller = GetIntelbrasControladoraController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetControladora(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos da controladora com ip " + controller.GetControladora().Ip, DateTime.Now);
                                    // Passes the "user" table name. The NR branch counts the same
                                    // table through GetDeviceDataCount.
                                    controller.GetDeviceData("user");
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.HIKVISION_FACIAL)
                            {
                                HikvisionFacialController controller = GetHikvisionFacialController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetFacial(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos do leitor facial com ip " + controller.GetFacial().Ip, DateTime.Now);
                                    // The number 2000 is passed to the controller as it stands.
                                    controller.LerDispositivos(2000);
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_FACIAL)
                            {
                                IntelbrasFacialController controller = GetIntelbrasFacialController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetFacial(), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos do leitor facial com ip " + controller.GetFacial().Ip, DateTime.Now);
                                    // This is the same GetAllUsers call used for
                                    // INTELBRAS_BIOMETRIA, made on the facial controller.
                                    controller.GetAllUsers();
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_CONTROLADORA)
                            {
                                // Both Virdi types go through the first controller in the
                                // global list, passing the module number, rather than getting a
                                // controller per module.
                                if (GlobalVariables.listVirdiModuloController != null && GlobalVariables.listVirdiModuloController.Any())
                                {
                                    // The log subject is the listVirdiModulo entry whose ModuloId
                                    // equals this module's number. If there is no such entry,
                                    // FirstOrDefault passes null.
                                    LogManager.Add(GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.ModuloId == modulo.modulo), LogTipo.INFORMACAO, "Iniciando leitura de dispositivos do módulo com ip " + modulo.ip, DateTime.Now);
                                    // The module number tells the shared controller which device
                                    // to read.
                                    GlobalVariables.listVirdiModuloController.FirstOrDefault().GetListUser(modulo.modulo);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged without a module, and the loop goes on to
                            // the next command.
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && (comando.ica_comando == "SE-N" || comando.ica_comando == "SE-T"))
                    {
                        // SE-N and SE-T share one branch. Only the GUARITA type tells them apart.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                            {
                                GuaritaController controller = GetGuaritaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    // Unlike most log calls in this method, this one passes no
                                    // timestamp argument.
                                    LogManager.Add(controller.GetGuarita(), LogTipo.INFORMACAO, "Iniciando leitura de eventos");
                                    // SE-T maps to EventoMarca.Antigos and SE-N maps to
                                    // EventoMarca.Novos. The mark is set on the controller before
                                    // the read so that the read uses it.
                                    controller.eventoMarca = comando.ica_comando == "SE-T" ? EventoMarca.Antigos : EventoMarca.Novos;
                                    controller.lerEventosProgressivo();
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                            {
                                BiometriaIpController controller = GetBiometriaIpController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetBiometriaIp(), LogTipo.INFORMACAO, "Iniciando leitura de eventos");
                                    // Biometric modules ignore the SE-N/SE-T difference and always
                                    // run the same event read.
                                    controller.GetEventos();
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA)
                            {
                                CatracaController controller = GetCatracaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    // Turnstiles always read NAO_LIDOS, whether the command was
                                    // SE-N or SE-T, and this branch writes no start log.
                                    controller.LerEventos(CatracaController.LeituraEventoTipo.NAO_LIDOS);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "AH") // Acerto da data e hora
                    {
                        // Every AH branch follows the same steps: get the controller, ask the web
                        // service for its current date/time, and write it to the device only when
                        // the answer is not empty.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                            {
                                GuaritaController controller = GetGuaritaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    // The server time is fetched only after the controller is
                                    // available, so the device gets the time as close as possible
                                    // to the fetch. DateTime.Parse uses the current culture, and a
                                    // value it cannot read throws into the catch below.
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        controller.EscreverDataHora(DateTime.Parse(result));
                                    }
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                            {
                                BiometriaIpController controller = GetBiometriaIpController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        // For biometric modules the time is written with
                                        // SetDateTime, while guarita and turnstile use
                                        // EscreverDataHora.
                                        controller.SetDateTime(DateTime.Parse(result));
                                    }
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA)
                            {
                                CatracaController controller = GetCatracaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        controller.EscreverDataHora(DateTime.Parse(result));
                                    }
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CONTROLADORA_CONTROLID)
                            {
                                // Unlike SD, this ControlId branch runs synchronously inside the
                                // loop.
                                ControlIdController controller = GetControlIdController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        // The parsed server time is written with DefinirDataHora.
                                        // An empty answer from getDtHora leaves the device clock
                                        // unchanged.
                                        controller.DefinirDataHora(DateTime.Parse(result));
                                    }
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_BIOMETRIA)
                            {
                                IntelbrasBiometriaController controller = GetIntelbrasBiometriaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        controller.SetDateTime(DateTime.Parse(result));
                                    }
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CONTROLADORA)
                            {
                                IntelbrasControladoraController controller = GetIntelbrasControladoraController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        // The Intelbras controller writes the date with
                                        // SetDeviceDate.
                                        controller.SetDeviceDate(DateTime.Parse(result));
                                    }
                                }
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_FACIAL)
                            {
                                IntelbrasFacialController controller = GetIntelbrasFacialController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    var result = wsAcesso.getDtHora(requisicao);
                                    if (!String.IsNullOrWhiteSpace(result))
                                    {
                                        // The same empty-answer rule applies, so nothing is
                                        // written when getDtHora returns blank.
                                        controller.SetDateTime(DateTime.Parse(result));
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "MC") // Acerto do modo cliente da biometria
                    {
                        // Only BIOMETRIA modules act on MC. Any other type is matched but does
                        // nothing.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                            {
                                BiometriaIpController controller = GetBiometriaIpController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetBiometriaIp(), LogTipo.INFORMACAO, "Alterando configuração da biometria com ip " + controller.GetBiometriaIp().Ip, DateTime.Now);
                                    // The log says the configuration is being changed, and the
                                    // only call made is GetTcpParameteres.
                                    controller.GetTcpParameteres();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "RG") // Restart da biometria
                    {
                        try
                        {
                            // Only BIOMETRIA modules act on RG. Other types do nothing.
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                            {
                                BiometriaIpController controller = GetBiometriaIpController(modulo.ip, modulo.porta.ToString());
                                controller.ResetDevice();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "NR") // Numero de dispositivos dos modulos
                    {
                        // Each NR branch stamps dt_inicio on the command right before starting the
                        // count. The count then includes the time spent connecting.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                            {
                                comando.dt_inicio = DateTime.Now;
                                // The controller is used directly, with no null check here. A null
                                // controller throws and is logged by the catch.
                                GetGuaritaController(modulo.ip, modulo.porta.ToString()).lerDispositivos(true, comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.BIOMETRIA)
                            {
                                BiometriaIpController controller = GetBiometriaIpController(modulo.ip, modulo.porta.ToString());
                                comando.dt_inicio = DateTime.Now;
                                // The command object goes to GetRecordInformation, which is
                                // responsible for reporting the count.
                                controller.GetRecordInformation(comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA)
                            {
                                comando.dt_inicio = DateTime.Now;
                                // Passes 0, true and the command object to the turnstile count.
                                GetCatracaController(modulo.ip, modulo.porta.ToString()).LerQuantidadeDispositivos(0, true, comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.CONTROLADORA_CONTROLID)
                            {
                                // The counts are loaded synchronously in the loop. Only the status
                                // update to the server is moved to a background task.
                                comando.dt_inicio = DateTime.Now;
                                ControlIdController controller = GetControlIdController(modulo.ip, modulo.porta.ToString());

                                // Users, cards and templates are loaded one after another. The
                                // password count is taken from users whose password is not blank.
                                var responseUsers = controller.LoadUsers();
                                var responseUsersPassword = responseUsers.users.Where(x => !String.IsNullOrWhiteSpace(x.password)).ToList();
                                var responseCards = controller.LoadCards();
                                var responseTemplates = controller.LoadTemplates();

                                // The result string has the form "type-count" segments joined by
                                // "|", with type 0 for the total number of users. For example, 120
                                // users, 8 with a password, 95 cards and 200 templates give
                                // "0-120|S-8|T-95|D-200". Here S, T and D stand for the int values
                                // of TipoDispositivo.SENHA, TAG and BIOMETRIA.
                                string result = "0-" + responseUsers.users.Count().ToString() + "|" + (int)TipoDispositivo.SENHA + "-" + responseUsersPassword.Count().ToString() + "|" + (int)TipoDispositivo.TAG + "-" + responseCards.cards.Count().ToString() + "|" + (int)TipoDispositivo.BIOMETRIA + "-" + responseTemplates.templates.Count().ToString();
                                // The log repeats the four counts in readable form, using the same
                                // numbers as the result string.
                                LogManager.Add(controller.GetControladoraControlId(), LogTipo.INFORMACAO, "Usuários: " + responseUsers.users.Count().ToString() + ", Senhas: " + responseUsersPassword.Count().ToString() + ", Cartões: " + responseCards.cards.Count().ToString() + ", Biometrias: " + responseTemplates.templates.Count().ToString());
                                // The update is fire-and-forget, so the loop goes on to the next
                                // command without waiting for the server to receive the result.
                                Integrador.Utility.Extension.TaskExtensions.DoNotAwait(Task.Factory.StartNew(() => {
                                    try
                                    {
                                        var requestComando = comando;
                                        // The task creates its own WSAcessoV3 client instead of
                                        // using the shared one.
                                        var wsAcessoComando = new WSAcessoV3();
                                        // Concluido is written together with the result and dt_fim.
                                        // For the other device types, the called controller is
                                        // given the command instead.
                                        requestComando.status = (int)ComandoModuloStatus.Concluido;
                                        requestComando.resultado = result;
                                        requestComando.dt_fim = DateTime.Now;
                                        // This request carries a fresh data timestamp, unlike the
                                        // shared requisicao.
                                        wsAcessoComando.atualizaComandoModulo(new Requisicao()
                                        {
                                            token = GlobalVariables.Token,
                                            versao = GlobalVariables.VERSAO,
                                            data = DateTime.Now.ToString("s"),
                                            usuario = GlobalVariables.PessoaLogada?.pessoa
                                        }, requestComando);
                                    }
                                    catch(Exception ex)
                                    {
                                        // A failed status update is logged with no module, and
                                        // nothing is retried.
                                        LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                                    }
                                }));
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.HIKVISION_FACIAL)
                            {
                                var controller = GetHikvisionFacialController(modulo.ip, modulo.porta.ToString());
                                comando.dt_inicio = DateTime.Now;
                                // The count and its report are done inside GetRecordCount.
                                controller.GetRecordCount(comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CAMERA)
                            {
                                comando.dt_inicio = DateTime.Now;
                                // The same traffic-list read as SD, but with true and the command.
                                GetIntelbrasCameraController(modulo.ip, modulo.porta.ToString()).GetTrafficListRecord(true, comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_CONTROLADORA)
                            {
                                comando.dt_inicio = DateTime.Now;
                                // Counts the "user" table. The controller receives the command for
                                // reporting.
                                GetIntelbrasControladoraController(modulo.ip, modulo.porta.ToString()).GetDeviceDataCount("user", comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.INTELBRAS_FACIAL)
                            {
                                comando.dt_inicio = DateTime.Now;
                                // GetTotalNumberUsers receives the command object and reports the
                                // total itself.
                                GetIntelbrasFacialController(modulo.ip, modulo.porta.ToString()).GetTotalNumberUsers(comando);
                            }
                            else if (modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_CONTROLADORA)
                            {
                                // If there is no Virdi controller, the NR command is skipped with
                                // no log and dt_inicio is not set.
                                if (GlobalVariables.listVirdiModuloController != null && GlobalVariables.listVirdiModuloController.Any())
                                {
                                    comando.dt_inicio = DateTime.Now;
                                    LogManager.Add(GlobalVariables.listVirdiModulo.FirstOrDefault(x => x.ModuloId == modulo.modulo), LogTipo.INFORMACAO, "Obtendo número de dispositivos do módulo com ip " + modulo.ip, DateTime.Now);
                                    // The count goes through the first global controller, and the
                                    // module number selects the device.
                                    GlobalVariables.listVirdiModuloController.FirstOrDefault().GetUserCount(modulo.modulo, comando);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Every NR failure, including one from a controller helper returning
                            // null, ends up here.
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "AR") // Atualizar receptores
                    {
                        // Only GUARITA modules act on AR. Other types do nothing.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                            {
                                // The controller is not null-checked before AtualizarReceptores. A
                                // null throws into the catch.
                                GetGuaritaController(modulo.ip, modulo.porta.ToString()).AtualizarReceptores();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "RS") // Reset de catraca
                    {
                        // Only CATRACA modules act on RS. Restart is called directly on the
                        // helper's result.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.CATRACA)
                            {
                                GetCatracaController(modulo.ip, modulo.porta.ToString()).Restart();
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "DD") // Deletar usuarios dos modulos
                    {
                        // Only the Virdi biometric and controller types act on DD. Other types do
                        // nothing.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_BIOMETRIA || modulo.modulo_tipo_id == (int)EModuloTipo.VIRDI_CONTROLADORA)
                            {
                                // This branch, like the earlier Virdi branches, depends on the
                                // global controller list having at least one entry, but here it is
                                // used without the Any check. If the list is null or empty, the
                                // resulting exception is logged by the catch.
                                GlobalVariables.listVirdiModuloController.FirstOrDefault().DeleteAllUsers(modulo.modulo);
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                    else if (modulo != null && comando.ica_comando == "DB") // Apagar todos os registros da biometria mestre
                    {
                        // Only GUARITA modules act on DB. The log is written before the deletion
                        // starts.
                        try
                        {
                            if (modulo.modulo_tipo_id == (int)EModuloTipo.GUARITA)
                            {
                                GuaritaController controller = GetGuaritaController(modulo.ip, modulo.porta.ToString());
                                if (controller != null)
                                {
                                    LogManager.Add(controller.GetGuarita(), LogTipo.INFORMACAO, "Apagando todos os registros da biometria mestre", DateTime.Now);
                                    // Every master biometric record on the guarita is deleted in
                                    // one call.
                                    controller.ApagarTodasBiometriasMestre();
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // The exception is logged without a module, and the loop moves on to
                            // the next command.
                            LogManager.Add(null, LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                            continue;
                        }
                    }
                }
            }
        }
    }
}
