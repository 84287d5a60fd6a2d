/*
 * Writes a batch of pending credential changes to the Hikvision facial reader bound to one module
 * and records each outcome in the local database. Entries the reader cannot accept are filtered
 * out first: fingerprints when it reports no fingerprint readers, faces when it lacks facial
 * registration support, and entries with no user mapping. Each remaining entry is then inserted,
 * updated or deleted on the reader according to its last pending operation, and the result is
 * stored through DispositivoModuloRepository. A single IntegradorDbContext is shared by the
 * filters, the repositories and the duplicate-user queries for the whole batch. When sincronizar
 * is true, each processed entry is also pushed to the web side, whatever its outcome.
 */
using Integrador.Controller.Hikvision;
using Integrador.Utility;
using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using MiveMex.Model.Modulo;
using System.Data.Entity;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        /// <summary>
        /// The list passed in is changed in place: entries rejected by the filters below are
        /// removed from it before the write loop runs.
        /// </summary>
        private static void EscreverDispositivosHikvision(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            // The controller is found by matching the module id of its facial device. With no
            // matching controller, or an empty list, the method returns before touching the
            // database, so no status changes.
            var hikvisionFacialController = GlobalVariables.listHikvisionFacialController.FirstOrDefault(x => moduloId == x.GetFacial().ModuloId);
            if (hikvisionFacialController == null || !listaDispositivosEscrita.Any())
            {
                return;
            }

            // One context serves every query, SaveChanges call and repository below, so all of
            // them work against the same tracked entities until it is disposed at the end of the
            // batch.
            using (var factory = new IntegradorDbContext())
            {
                // Dispositivos Digitais
                if (listaDispositivosEscrita.Any(x => x.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA) && hikvisionFacialController.GetLeitoresDeDigital().Count() < 1)
                {
                    // Entry ids are collected first so the same set drives both the database
                    // update and the removal from the list. For example, three fingerprint entries
                    // on a reader with no fingerprint readers are all marked as errors, saved, and
                    // dropped, and the other entries go on.
                    var listDispModBiometrias = listaDispositivosEscrita.Where(x => x.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA).Select(x => x.dispMod.id_local).ToList();
                    foreach (var dispMod in factory.DispositivoModulo.Where(x => listDispModBiometrias.Contains(x.id_local)).ToList())
                    {
                        dispMod.status = Constants.ESCRITA_DISPOSITIVO_STATUS_ERRO;
                        dispMod.dt_update = DateTime.Now;
                        dispMod.sincronizado = false;
                        dispMod.erro_mensagem = "Equipamento nao suporta cadastro de biometria";
                    }
                    // Saved before the entries leave the list, so the error status is stored even
                    // though the loop below never sees these entries.
                    factory.SaveChanges();
                    listaDispositivosEscrita.RemoveAll(x => listDispModBiometrias.Contains(x.dispMod.id_local));
                }

                // Dispositivos Faciais
                if (listaDispositivosEscrita.Any(x => x.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_FACIAL) && !hikvisionFacialController.suportaCadastroFacial)
                {
                    // Same pattern as the fingerprint filter: collect ids, flag the matching
                    // DispositivoModulo rows, save, then drop the entries from the list.
                    var listDispModFacial = listaDispositivosEscrita.Where(x => x.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_FACIAL).Select(x => x.dispMod.id_local).ToList();
                    foreach (var dispMod in factory.DispositivoModulo.Where(x => listDispModFacial.Contains(x.id_local)).ToList())
                    {
                        dispMod.status = 3;
                        dispMod.dt_update = DateTime.Now;
                        dispMod.sincronizado = false;
                        dispMod.erro_mensagem = "Equipamento não possui biblioteca de imagens para cadastro facial";
                    }
                    factory.SaveChanges();
                    listaDispositivosEscrita.RemoveAll(x => listDispModFacial.Contains(x.dispMod.id_local));
                }

                // Proteção
                if (listaDispositivosEscrita.Any(x => x.dispositivoControlId == null))
                {
                    // Iterating over a ToList copy lets entries be removed from the original list
                    // inside the loop without invalidating the enumeration. Later steps read
                    // dispositivoControlId.userid, so entries without it must not reach the write
                    // loop.
                    foreach (var dispSemDispControl in listaDispositivosEscrita.Where(x => x.dispositivoControlId == null).ToList())
                    {
                        MarcarErroMoradorModuloInexistente(factory, dispSemDispControl);
                        listaDispositivosEscrita.Remove(dispSemDispControl);
                    }
                }

                foreach (var dispositivoEscrita in listaDispositivosEscrita)
                {
                    // The serial is copied so that a converted form can be used for card writes
                    // and deletes while the stored serial stays unchanged and is still the one
                    // logged.
                    string dispositivoSerial = dispositivoEscrita.dispositivo.serial;
                    // The pattern accepts a whole string made only of hex digits, so "1A2B"
                    // matches and "12-34" or an empty serial does not. The conversion happens only
                    // for RFID entries and only when the condominium id is 1254.
                    if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_RFID && Regex.IsMatch(dispositivoEscrita.dispositivo.serial, @"\A\b[0-9a-fA-F]+\b\Z") && GlobalVariables.ID_CONDOMINIO == 1254)
                    {
                        dispositivoSerial = Util.GetSerialDecimalDeHexInvertido(dispositivoEscrita.dispositivo.serial);
                    }

                    // Logged before the try block, so every entry that reaches the loop leaves a
                    // processing line even if its write then throws.
                    LogManager.Add(Constants.MODULO_HIKVISION_FACIAL, hikvisionFacialController.GetFacial()?.Ip, LogTipo.Processando, "Processando: " + dispositivoEscrita.dispositivo?.identificador + " | ST: " + ((TipoDispositivo)dispositivoEscrita.dispositivo?.tipo_id) + " | S: " + dispositivoEscrita.dispositivo?.serial + " | IDL: " + dispositivoEscrita.dispositivo?.id_local + " | IDR: " + dispositivoEscrita.dispositivo?.dispositivo);
                    try
                    {
                        // Created per entry over the shared context, and every outcome below,
                        // success or failure, is recorded through it.
                        DispositivoModuloRepository deviceModuleRepo = new DispositivoModuloRepository(factory);
                        // Insert and update take the same path: the user record is written first,
                        // then the credential for the device type.
                        if (dispositivoEscrita.dispMod.ultima_operacao == Constants.ESCRITA_DISPOSITIVO_INSERIR || dispositivoEscrita.dispMod.ultima_operacao == Constants.ESCRITA_DISPOSITIVO_ATUALIZAR)
                        {
                            // Visitor devices pass 999 to SetUpUserInfoRecord and all others pass
                            // 0.
                            var waitManager = dispositivoEscrita.dispositivo.visitante_id_local != null ? 999 : 0;
                            bool userStatus = false;
                            // Both results start as failures, so any type not handled below ends
                            // up recorded as not written.
                            HikvisionFacialController.RegisterResponse faceStatus = new HikvisionFacialController.RegisterResponse(false);
                            // A type outside this set skips SetUpUserInfoRecord, leaves userStatus
                            // false and falls to the else branch at the end, which records a
                            // failure. SENHA is in the set but has no credential branch below, so
                            // its entry counts as written once the user record succeeds.
                            if (new[] { Constants.DISPOSITIVO_TIPO_FACIAL, Constants.DISPOSITIVO_TIPO_BIOMETRIA, Constants.DISPOSITIVO_TIPO_RFID, (int)TipoDispositivo.SENHA, Constants.DISPOSITIVO_TIPO_PROX }.Contains(dispositivoEscrita.dispositivo.tipo_id))
                            {
                                userStatus = hikvisionFacialController.SetUpUserInfoRecord(dispositivoEscrita.dispositivoControlId.userid.ToString(), dispositivoEscrita.dispositivo.identificador, dispositivoEscrita.dispositivo.dt_inicio,
                                    dispositivoEscrita.dispositivo.dt_fim, dispositivoEscrita.dispositivo.senha, dispositivoEscrita.dispositivo.id_local, waitManager, dispositivoEscrita.dispositivo.grupo_id, pre_cadastrado: dispositivoEscrita.dispositivo.pre_cadastrado);
                            }

                            if (userStatus)
                            {
                                if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_FACIAL)
                                {
                                    // An empty or whitespace path means no photo is linked to the
                                    // resident, visitor or access authorisation of the device.
                                    var imgPath = GaleriaRepository.GetImagePath(dispositivoEscrita.dispositivo.morador_id_local, dispositivoEscrita.dispositivo.visitante_id_local, dispositivoEscrita.dispositivo.autorizacao_acesso_id_local, true);
                                    if (!string.IsNullOrWhiteSpace(imgPath))
                                    {
                                        faceStatus = hikvisionFacialController.CadastrarRostoSetUp(dispositivoEscrita.dispositivoControlId.userid.ToString(), imgPath);
                                    }
                                    else
                                    {
                                        // Recorded as a failure with an explanatory message. The
                                        // continue skips the shared status update further down,
                                        // but the finally block still runs, so synchronisation
                                        // still happens.
                                        deviceModuleRepo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false,
                                            null, "Não foi possível realizar o cadastro facial: Não há foto associada");
                                        LogManager.Add(hikvisionFacialController.GetFacial(), LogTipo.Alerta, "Não foi possível realizar o cadastro facial: Não há foto associada");
                                        continue;
                                    }
                                }
                                else if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA)
                                {
                                    // A missing fingerprint id is sent as 0.
                                    // Convert.ToBase64String throws on a null template, which
                                    // lands in the catch block and is recorded as a failure.
                                    faceStatus = new HikvisionFacialController.RegisterResponse(hikvisionFacialController.CadastrarDigital(dispositivoEscrita.dispositivoControlId.userid, dispositivoEscrita.dispositivo.fingerprint_id.GetValueOrDefault(), Convert.ToBase64String(dispositivoEscrita.dispositivo.fingerprint1)));
                                    if (!faceStatus.Sucesso)
                                    {
                                        LogManager.Add(hikvisionFacialController.GetFacial(), LogTipo.Alerta, "Não foi possível cadastrar digital");
                                    }
                                }
                                else if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_RFID || dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_PROX)
                                {
                                    // The card is first added for the user. If that fails, it is
                                    // edited instead, passing the same serial as both the old and
                                    // the new number. The last argument is true only for PROX
                                    // cards.
                                    var responseCadastro = hikvisionFacialController.CadastrarCartao(dispositivoEscrita.dispositivoControlId.userid.ToString(), dispositivoSerial, dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_PROX);
                                    if (!responseCadastro)
                                    {
                                        responseCadastro = hikvisionFacialController.EditarCartao(dispositivoEscrita.dispositivoControlId.userid.ToString(), dispositivoSerial, dispositivoSerial, dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_PROX);
                                    }
                                    faceStatus = new HikvisionFacialController.RegisterResponse(responseCadastro);
                                }
                                else
                                {
                                    // Reached by types that need only the user record, such as
                                    // SENHA, so the write is recorded as successful without any
                                    // credential call.
                                    LogManager.Add(hikvisionFacialController.GetFacial(), LogTipo.Processando, "Dispositivo cadastrado com sucesso");
                                    deviceModuleRepo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, true);
                                    continue;
                                }

                                // Inside this branch userStatus is already true, so only a failed
                                // face, fingerprint or card write enters here.
                                if (!userStatus || !faceStatus.Sucesso)
                                {
                                    // Cleanup happens only after the retry count for this entry
                                    // has reached the configured maximum. Earlier failures leave
                                    // the user on the reader so a later retry can add the
                                    // credential.
                                    if (dispositivoEscrita.dispMod.numero_tentativas >= GlobalVariables.MaxTentativasEscritaDispositivo)
                                    {
                                        // Looks for another active, unexpired, non-error,
                                        // non-LOCACAO device of the same resident, visitor and
                                        // access authorisation on the same module. For example, if
                                        // the face write keeps failing but the same resident has
                                        // an active RFID card there, the query finds it and the
                                        // user is kept. With no such device, the user record
                                        // created above is removed from the reader.
                                        if (!factory.Dispositivo.Join(factory.DispositivoModulo, disp => disp.id_local,
                                                    dispMod => dispMod.dispositivo_id_local,
                                                    (disp,
                                                        dispMod) => new
                                                    { disp, dispMod }).Where(h =>
                                                    h.disp.dt_fim >= DateTime.Now && h.disp.ativo &&
                                                    h.disp.id_local != dispositivoEscrita.dispositivo.id_local &&
                                                    h.dispMod.modulo_id_local ==
                                                    dispositivoEscrita.dispMod.modulo_id_local &&
                                                    h.dispMod.status !=
                                                    Constants.ESCRITA_DISPOSITIVO_STATUS_ERRO &&
                                                    h.disp.tipo_id != Constants.DISPOSITIVO_TIPO_LOCACAO &&
                                                    h.disp.morador_id_local == dispositivoEscrita.dispositivo.morador_id_local &&
                                                               h.disp.visitante_id_local ==
                                                               dispositivoEscrita.dispositivo.visitante_id_local && 
                                                               h.disp.autorizacao_acesso_id_local ==
                                                               dispositivoEscrita.dispositivo
                                                    .autorizacao_acesso_id_local)
                                            .Select(h1 => 1).Any())
                                        {
                                            hikvisionFacialController.DeleteUsers(new List<string>()
                                            {  dispositivoEscrita.dispositivoControlId.userid.ToString() });
                                        }                                       
                                    }
                                }

                                // The stored error code is derived from the reader's code through
                                // GetErroEscritaGeral. The final flag is true only when the reader
                                // returned 0x60000037.
                                deviceModuleRepo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, faceStatus.Sucesso, GetErroEscritaGeral((int)Constants.MODULO_HIKVISION_FACIAL, faceStatus.ErrorCode), faceStatus.ErrorMessage, faceStatus.ErrorCode == 0x60000037);
                            }
                            else
                            {
                                // The user record itself was not written, so no credential call
                                // was attempted and the entry is recorded as a failure with this
                                // message.
                                LogManager.Add(hikvisionFacialController.GetFacial(), LogTipo.Alerta, "Não foi possível cadastrar o usuário no leitor facial");
                                deviceModuleRepo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false,
                                    null, "Não foi possível cadastrar o usuário no leitor facial");
                            }
                        }
                        else if (dispositivoEscrita.dispMod.ultima_operacao == Constants.ESCRITA_DISPOSITIVO_DELETAR)
                        {
                            // Starts as a failure, so a delete is recorded as successful only when
                            // the branch for its type reports success.
                            HikvisionFacialController.RegisterResponse deleteStatus = new HikvisionFacialController.RegisterResponse(false);
                            // Cards are deleted by their serial, using the converted form when the
                            // RFID rule above applied, rather than by user id.
                            if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_RFID || dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_PROX)
                            {
                                deleteStatus = new HikvisionFacialController.RegisterResponse(hikvisionFacialController.DeletarCartao(dispositivoSerial));

                                if (!deleteStatus.Sucesso)
                                {
                                    LogManager.Add(hikvisionFacialController.GetFacial(), LogTipo.Alerta, "Não foi possivel deletar o cartao");
                                }
                            }
                            else if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_FACIAL)
                            {
                                deleteStatus = new HikvisionFacialController.RegisterResponse(hikvisionFacialController.ApagarRosto(dispositivoEscrita.dispositivoControlId.userid.ToString()));
                            }
                            else if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA)
                            {
                                deleteStatus = new HikvisionFacialController.RegisterResponse(hikvisionFacialController.DeletarBiometria(dispositivoEscrita.dispositivoControlId.userid.ToString()));
                            }
                            else
                            {
                                // Types without a specific branch, such as SENHA, remove both the
                                // user's devices and the user through ApagarDispositivosEUsuario.
                                deleteStatus = new HikvisionFacialController.RegisterResponse(hikvisionFacialController.ApagarDispositivosEUsuario(dispositivoEscrita.dispositivoControlId.userid.ToString()));
                            }

                            if (deleteStatus.Sucesso)
                            {
                                // Checar se o usuario não foi cadastrado novamente antes da deleção ser executada (pois na deleção sao apagados todos os dispositivos do modulo que estiverem mapeados com o userId)
                                if (!factory.Dispositivo.Join(factory.DispositivoModulo, disp => disp.id_local,
                                            dispMod => dispMod.dispositivo_id_local,
                                            (disp,
                                                dispMod) => new
                                            { disp, dispMod }).Where(h =>
                                            h.disp.dt_fim >= DateTime.Now && h.disp.ativo &&
                                            h.disp.id_local != dispositivoEscrita.dispositivo.id_local &&
                                            h.dispMod.modulo_id_local ==
                                            dispositivoEscrita.dispMod.modulo_id_local &&
                                            h.dispMod.status !=
                                            Constants.ESCRITA_DISPOSITIVO_STATUS_ERRO &&
                                            h.disp.tipo_id != Constants.DISPOSITIVO_TIPO_LOCACAO &&
                                                       h.disp.morador_id_local == dispositivoEscrita.dispositivo.morador_id_local &&
                                                       h.disp.visitante_id_local ==
                                                       dispositivoEscrita.dispositivo.visitante_id_local &&
                                                       h.disp.autorizacao_acesso_id_local ==
                                                       dispositivoEscrita.dispositivo
                                            .autorizacao_acesso_id_local)
                                    .Select(h1 => 1).ToList().Any())
                                {
                                    hikvisionFacialController.DeleteUsers(new List<string>()
                                    {  dispositivoEscrita.dispositivoControlId.userid.ToString() });
                                }
                            }
                            // Only the delete result decides the stored status. The result of
                            // DeleteUsers is not checked.
                            deviceModuleRepo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, deleteStatus.Sucesso);
                        }

                    }
                    catch (Exception e)
                    {
                        // Any exception from the reader calls or the database is logged with its
                        // stack trace and recorded as a failed write, and the loop continues with
                        // the next entry.
                        LogManager.Add(hikvisionFacialController.GetFacial(), LogTipo.Erro, "Erro ao tentar gravar dispositivo: " + e.Message + " ----- " + e.StackTrace);
                        // A new repository is needed because the one created in the try block is
                        // not in scope here. It still uses the shared context.
                        DispositivoModuloRepository deviceModuleRepo = new DispositivoModuloRepository(factory);
                        deviceModuleRepo.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false);
                    }
                    finally
                    {
                        // The finally block runs after normal completion, after a continue and
                        // after a caught exception, so with sincronizar true every entry in the
                        // loop is sent to the web side.
                        if (sincronizar)
                        {
                            SincronizarDispositivoModuloComWeb(dispositivoEscrita.dispMod, moduloId);
                        }
                    }
                }
            }
        }
    }
}
