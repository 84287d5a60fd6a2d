/*
 * Sends pending credential changes for residents, visitors and access authorizations to an
 * Intelbras XPE module, and records each outcome in the local database. The module controller is
 * found by module id. Each write item is expanded into all of its owner's active credentials,
 * because the module stores one user that holds the cards, the password and the face together.
 * Inserts and updates add that user, and fall back to an update when the module reports that the
 * user already exists. Deletes remove the user and add it back with whatever credentials remain.
 */
using MiveMex.Enumeration;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using MiveMex.DB.Repository;
using NPOI.HSSF.Record;
using NPOI.SS.Formula.Functions;
using System.Drawing.Printing;
using System.Security.Policy;
using MiveMex.Support;
using MiveMex.DB.Model;
using MiveMex.DB;
using Integrador.Controller.Intelbras;
using System.Diagnostics;
using System.Net.Http;
using MiveMex.Model.Modulo;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        /// <summary>
        /// Processes the items in order against the controller whose ModuloId matches moduloId. One
        /// database context serves the whole loop, so the group lookups and the id updates share
        /// it. When sincronizar is true, each item is synced with the web in the finally block, so
        /// this also happens after a skip, a failure or the early return on disconnection.
        /// </summary>
        private static void EscreverDispositivosXPE(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {

            var xpe = GlobalVariables.listXpeIntelbrasControler.FirstOrDefault(x => x.GetXpeIntelbras().ModuloId == moduloId);
            // With no controller registered for the module, the list is dropped without logging or
            // recording any result.
            if (xpe == null)
            {
                return;
            }
            using (var dbContext = new IntegradorDbContext())
            {
                var dispositivoRepo = new DispositivoModuloRepository(dbContext);

                foreach (var dispositivoIntegrar in listaDispositivosEscrita)
                {
                    try
                    {
                        // Connection is checked for each item, and the first failed check ends the
                        // whole call, leaving the later items unwritten.
                        if (xpe.IsConnected())
                        {
                            LogManager.Add(ModuloTipo.XPE, xpe.GetXpeIntelbras()?.Ip, LogTipo.INFORMATIVO, $"Processando: {dispositivoIntegrar.dispositivo?.identificador} | ST: {(TipoDispositivo?)dispositivoIntegrar.dispositivo?.tipo_id}" +
                                                   $" | S: {dispositivoIntegrar.dispositivo?.serial} | IDL: {dispositivoIntegrar.dispositivo?.id_local}" +
                                                   $" | IDR: {dispositivoIntegrar.dispositivo?.dispositivo}");

                            // Without the module-side user id, nothing can be addressed on the
                            // module, so the item is marked as an error and skipped.
                            if (dispositivoIntegrar.dispositivoControlId == null)
                            {
                                MarcarErroMoradorModuloInexistente(dbContext, dispositivoIntegrar);
                                continue;
                            }

                            // The group is every active credential with the same resident, visitor
                            // and authorization ids, so writing one credential sends the owner's
                            // complete set.
                            var dispositivosGroup = dbContext.Dispositivo.Where(x =>
                                x.morador_id_local == dispositivoIntegrar.dispositivo.morador_id_local &&
                                x.visitante_id_local == dispositivoIntegrar.dispositivo.visitante_id_local &&
                                x.autorizacao_acesso_id_local == dispositivoIntegrar.dispositivo.autorizacao_acesso_id_local &&
                                x.ativo).ToList();

                            // Only one password is kept: if there are two active password rows,
                            // the first one returned is used. Cards contribute every serial, so
                            // two active cards give a two-element array.
                            string senha = dispositivosGroup.Where(x => x.tipo_id == (int)TipoDispositivo.SENHA).Select(x => x.senha).FirstOrDefault() ?? string.Empty;
                            List<string> cartoes = dispositivosGroup.Where(x => x.tipo_id == (int)TipoDispositivo.CARTAO).Select(y => y.serial).ToList() ?? new List<string>();
                            string facial = string.Empty;
                            // The face image path is looked up only when the group holds an active
                            // facial credential. Otherwise facial stays empty and no face is sent.
                            if ((dispositivosGroup.Any(x => x.tipo_id == (int)TipoDispositivo.FACIAL)))
                            {
                                facial = GaleriaRepository.GetImagePath(dispositivoIntegrar.dispositivo.morador_id_local, dispositivoIntegrar.dispositivo.visitante_id_local, dispositivoIntegrar.dispositivo.autorizacao_acesso_id_local, true);
                            }

                            if (dispositivoIntegrar.dispMod.ultima_operacao == "I" || dispositivoIntegrar.dispMod.ultima_operacao == "U")
                            {
                                // A facial credential with no image found is recorded as a failed
                                // write and the item is skipped, instead of adding the user
                                // without a face.
                                if ((dispositivosGroup.Any(x => x.tipo_id == (int)TipoDispositivo.FACIAL))
                                    && String.IsNullOrEmpty(facial))
                                {
                                    LogManager.Add(null, LogTipo.ERRO, "Falha ao cadastrar facial para o xpe, não foi possivel obter a foto para cadastro do usuário");
                                    dispositivoRepo.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local, dispositivoIntegrar.dispMod.modulo_id, dispositivoIntegrar.dispMod.ultima_operacao, false, null, "Falha ao cadastrar facial para o xpe, não foi possivel obter a foto para cadastro do usuário", false);
                                    continue;
                                }

                                var registerResponse = xpe.AddUser(dispositivoIntegrar.dispositivo.identificador, cartoes.ToArray(), senha, dispositivoIntegrar.dispositivoControlId.userid, facial);
                                // The module's own id for the user is read back after the add and
                                // stored when it differs, which also clears sincronizado. Zero is
                                // treated as not found and leaves the stored id unchanged.
                                var equipamentoDispositivoId = xpe.GetDispositivoIdByUserID(dispositivoIntegrar.dispositivoControlId.userid);
                                if (equipamentoDispositivoId != 0 && dispositivoIntegrar.dispMod.equipamento_dispositivo_id != equipamentoDispositivoId)
                                {
                                    var d = dbContext.DispositivoModulo.FirstOrDefault(x => x.id_local == dispositivoIntegrar.dispMod.id_local);
                                    d.equipamento_dispositivo_id = equipamentoDispositivoId;
                                    d.dt_update = DateTime.Now;
                                    d.sincronizado = false;
                                    dbContext.SaveChanges();
                                    // The in-memory copy is updated because SetUser below reads
                                    // equipamento_dispositivo_id from it. A null id there throws,
                                    // and the catch records that as a failure.
                                    dispositivoIntegrar.dispMod.equipamento_dispositivo_id = equipamentoDispositivoId;
                                }

                                // Only the exact message "User already exist" triggers the update
                                // fallback. Any other failure is recorded as returned.
                                if (!registerResponse.Sucesso
                                    && registerResponse.ErrorMessage != null
                                    && registerResponse.ErrorMessage.Equals("User already exist"))
                                {
                                    registerResponse = xpe.SetUser(dispositivoIntegrar.dispMod.equipamento_dispositivo_id.Value, dispositivoIntegrar.dispositivo.identificador, cartoes.ToArray(), senha, dispositivoIntegrar.dispositivoControlId.userid, facial);
                                }

                                dispositivoRepo.AtualizarDispositivoModulo(
                                        dispositivoIntegrar.dispMod.dispositivo_id_local,
                                        dispositivoIntegrar.dispMod.modulo_id,
                                        dispositivoIntegrar.dispMod.ultima_operacao,
                                        registerResponse.Sucesso,
                                        registerResponse.ErrorCode,
                                        registerResponse.ErrorMessage
                                );
                            }

                            // Deleting one credential removes the whole user. If the owner still
                            // has other active credentials, the user is added back without the
                            // removed one. For example, with two cards where one is deleted, the
                            // user is re-added with the other card only. Only the removed card's
                            // serial is left out of the card array. For other types, only the
                            // removed type is left out.
                            if (dispositivoIntegrar.dispMod.ultima_operacao == "D")
                            {
                                // The delete is addressed by user id and by the stored module id,
                                // passed as a string, or null when none is stored.
                                var resultDeleteUser = xpe.DeleteUser(dispositivoIntegrar.dispositivoControlId.userid, dispositivoIntegrar.dispMod.equipamento_dispositivo_id?.ToString());
                                // When the user is added back, the recorded result is that of the
                                // re-add. Otherwise it is the delete's result.
                                if (dispositivosGroup.Where(disp => disp.id_local != dispositivoIntegrar.dispositivo.id_local).ToList().Count > 0)
                                {
                                    if (resultDeleteUser.Sucesso)
                                    {
                                        resultDeleteUser = xpe.AddUser(dispositivoIntegrar.dispositivo.identificador,
                                            cartoes.Where(x => x != dispositivoIntegrar.dispositivo.serial).ToArray(),
                                            dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.SENHA ? string.Empty : senha,
                                            dispositivoIntegrar.dispositivoControlId.userid,
                                            dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.FACIAL ? string.Empty : facial);
                                    }
                                }

                                dispositivoRepo.AtualizarDispositivoModulo(
                                        dispositivoIntegrar.dispMod.dispositivo_id_local,
                                        dispositivoIntegrar.dispMod.modulo_id,
                                        dispositivoIntegrar.dispMod.ultima_operacao,
                                        resultDeleteUser.Sucesso,
                                        resultDeleteUser.ErrorCode,
                                        resultDeleteUser.ErrorMessage
                                );
                            }
                        }
                        else
                        {
                            // The return skips all remaining items, while the finally block still
                            // runs for the current one.
                            LogManager.Add(xpe.GetXpeIntelbras(), LogTipo.ALERTA, "Não foi possível executar escrita de dispositivos pois o modulo não estava conectado!");
                            return;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception, including those from the module calls or SaveChanges, is
                        // logged and recorded as a failure with no error code or message. The loop
                        // then continues with the next item.
                        LogManager.Add(xpe.GetXpeIntelbras(), LogTipo.ERRO, "Erro ao tentar gravar dispositivo: " +
                                                                            ex.Message + " ----- " + ex.StackTrace);
                        dispositivoRepo.AtualizarDispositivoModulo(
                                dispositivoIntegrar.dispMod.dispositivo_id_local,
                                dispositivoIntegrar.dispMod.modulo_id,
                                dispositivoIntegrar.dispMod.ultima_operacao,
                                false,
                                null,
                                null
                        );
                    }
                    finally
                    {
                        if (sincronizar)
                        {
                            // Runs after a success, a failure, a skip or the early return alike,
                            // so the web side receives the state just written for this item.
                            SincronizarDispositivoModuloComWeb(dispositivoIntegrar.dispMod, moduloId);
                        }
                    }
                }
            }
        }
    }
}
