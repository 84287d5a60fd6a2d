/*
 * Writes pending credential changes (face, fingerprint, card or QR code) to an Intelbras facial
 * reader module and records each outcome in the DispositivoModulo table. For each record it
 * branches on ultima_operacao. "I" or "U" creates or updates the user on the device, copies the
 * device's record number (RecNo) into equipamento_dispositivo_id, then registers the credential
 * for its type. "D" removes the credential, and removes the user too when the same owner has no
 * other active credential left on the module. One IntegradorDbContext is shared by the repository
 * and the direct entity edits, and every failure is caught and recorded per record.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        #region Bio t

        /// <summary>
        /// Each item carries three parts: dispositivo (the credential), dispMod (its row linking it
        /// to the module) and dispositivoControlId (the userid used on the device). moduloId picks
        /// the controller. When sincronizar is true, each processed record is pushed to the web in
        /// the finally block.
        /// </summary>
        private static void EscreverDispositivosIntelbrasBioT(List<DispositivoEscrita> listaDispositivosEscrita,
            int moduloId, bool sincronizar = false)
        {
            var bioT = GlobalVariables.listIntelbrasFacialController.
                FirstOrDefault(x => x.GetFacial().ModuloId == moduloId);

            // When no controller has a facial with this moduloId, the method returns before
            // opening a context, so no record is marked or synchronized.
            if (bioT is null)
                return;

            // A single context serves the whole batch: the repository and the entity edits read
            // and save through it.
            using var ctx = new IntegradorDbContext();

            var repoDispMod = new DispositivoModuloRepository(ctx);

            foreach (var dispositivoIntegrar in listaDispositivosEscrita)
            {
                // The summary is built outside the try so that the catch block can still put it in
                // the error log.
                var integrarDispositivoInfo = $"{dispositivoIntegrar.dispositivo?.identificador} | ST: {
                        ((TipoDispositivo)dispositivoIntegrar.dispositivo?.tipo_id)} | S: {
                    dispositivoIntegrar.dispositivo?.serial} | IDL: {
                        dispositivoIntegrar.dispositivo?.id_local} | IDR: {dispositivoIntegrar.dispositivo?.dispositivo}";

                try
                {
                    // Connection is checked once per record. Losing it partway through ends the
                    // whole batch at the return below.
                    if (bioT.IsConnected())
                    {
                        LogManager.Add(ModuloTipo.StationIntelbras, bioT.GetFacial()?.Ip,
                            LogTipo.Info, $"Processando: {integrarDispositivoInfo}");

                        if (dispositivoIntegrar.dispositivoControlId is null)
                        {
                            //Se não há userid na tabela de relacionamento entre a pessoa e o dispositivo
                            //marca como falha na escrita, porque não há como escrever na bio.
                            repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                dispositivoIntegrar.dispMod.modulo_id,
                                dispositivoIntegrar.dispMod.ultima_operacao,
                                false, 100, "Não há relacionamento entre usuário e equipamento", true);
                            LogManager.Add(null, LogTipo.Warning,
                                $"Não foi possível cadastrar o dispositivo, não há relacionamento entre usuário e equipamento");
                            // continue still runs the finally block, so a record marked failed
                            // here is synchronized when sincronizar is set.
                            continue;
                        }

                        //INSERT
                        if (dispositivoIntegrar.dispMod.ultima_operacao == "I"
                            || dispositivoIntegrar.dispMod.ultima_operacao == "U")
                        {
                            // Stays null if CreateUser returns nothing or throws the 400 error. It
                            // is one of the two success signals tested before the credential is
                            // registered.
                            int? userRecNo = null;

                            try
                            {
                                // A non-null return is the record number the device assigned to
                                // the new user.
                                userRecNo = bioT.CreateUser(dispositivoIntegrar.dispositivoControlId.userid.ToString(), "0",
                                  dispositivoIntegrar.dispositivo.identificador,
                                  dispositivoIntegrar.dispositivoControlId.userid.ToString(), ref waitManager, "",
                                  dispositivoIntegrar.dispositivo.dt_inicio, dispositivoIntegrar.dispositivo.dt_fim);

                                if (userRecNo.HasValue)
                                {
                                    // The row is fetched by id_local and edited through the
                                    // context so SaveChanges persists it. The value is also copied
                                    // to the in-memory dispMod because UpdateUser below reads it
                                    // from there.
                                    var dispMod = ctx.DispositivoModulo.FirstOrDefault(x =>
                                        x.id_local == dispositivoIntegrar.dispMod.id_local);

                                    dispMod.equipamento_dispositivo_id = userRecNo;
                                    dispositivoIntegrar.dispMod.equipamento_dispositivo_id = userRecNo;
                                    dispMod.dt_update = DateTime.Now;
                                    // Clearing sincronizado flags the row as changed since its
                                    // last synchronization.
                                    dispMod.sincronizado = false;
                                    ctx.SaveChanges();
                                }
                            }
                            catch (WebException e) when (e.Message.Contains("400"))
                            {
                                LogManager.Add(bioT.GetFacial(), LogTipo.Error,
                                    $"Bad Request: Usuário possivelmente já cadastrado: {e.Message} ----- {e.StackTrace}");
                            }

                            var updateSucess = false;

                            // Only the bioT model does RecNo reconciliation and UpdateUser. Other
                            // models set updateSucess to true and go straight to credential
                            // registration.
                            if (bioT.GetFacial().model == ModuloModeloIntelbras.bioT)
                            {
                                // The lookup is by the trimmed userid text. When it yields no
                                // RecNo, the code falls back to a search by card that uses the
                                // same userid.
                                var response = bioT.GetUserInfo(
                                    dispositivoIntegrar.dispositivoControlId.userid.ToString().TrimEnd().TrimStart(), false);

                                if (string.IsNullOrWhiteSpace(response?.RecNo))
                                {
                                    LogManager.Add(bioT.GetFacial(), LogTipo.Error, "Não foi possivel obter o recno", DateTime.Now);
                                    // This line runs only when RecNo is blank. That includes the
                                    // case where response itself is null, and then an empty user
                                    // is used so the RecNo found by card is kept.
                                    response ??= new FacialUser();
                                    response.RecNo = bioT.GetRecnoByCard(
                                        dispositivoIntegrar.dispositivoControlId.userid.ToString());

                                    LogManager.Add(bioT.GetFacial(), LogTipo.Error,
                                        $"Tentativa de obter o recno pelo cartao: {response?.RecNo}", DateTime.Now);
                                }

                                // The RecNo is stored only when it differs from the saved one. For
                                // example, a saved 12 and a device "15" rewrite the row to 15,
                                // while a saved 15 and a device "15" write nothing.
                                if (!string.IsNullOrWhiteSpace(response?.RecNo)
                                    && (dispositivoIntegrar.dispMod.equipamento_dispositivo_id is null
                                    || dispositivoIntegrar.dispMod.equipamento_dispositivo_id.ToString() != response.RecNo))
                                {
                                    LogManager.Add(bioT.GetFacial(), LogTipo.Error, $"UserRec:{response?.RecNo.ToString()}", DateTime.Now);

                                    if (response != null && !string.IsNullOrWhiteSpace(response.RecNo))
                                    {
                                        var dispMod = ctx.DispositivoModulo.FirstOrDefault(x =>
                                            x.id_local == dispositivoIntegrar.dispMod.id_local);

                                        // int.Parse throws on a non-numeric RecNo. The outer catch
                                        // then marks the record failed.
                                        dispMod.equipamento_dispositivo_id = int.Parse(response.RecNo);
                                        dispositivoIntegrar.dispMod.equipamento_dispositivo_id = int.Parse(response.RecNo);
                                        dispMod.dt_update = DateTime.Now;
                                        dispMod.sincronizado = false;
                                        ctx.SaveChanges();
                                    }
                                }



                                // A grupo_id of 1599 sends "5" as the second user field, and any
                                // other group sends "0".
                                var adm = dispositivoIntegrar.dispositivo.grupo_id == 1599 ? "5" : "0";

                                // The cast throws if equipamento_dispositivo_id is still null,
                                // meaning creation returned nothing and no RecNo was found. The
                                // outer catch then marks the record failed.
                                updateSucess = bioT.UpdateUser((int)dispositivoIntegrar.dispMod.equipamento_dispositivo_id,
                                    dispositivoIntegrar.dispositivoControlId.userid.ToString(), adm,
                                    dispositivoIntegrar.dispositivo.identificador,
                                    dispositivoIntegrar.dispositivoControlId.userid.ToString(), ref waitManager, "",
                                    dispositivoIntegrar.dispositivo.dt_inicio, dispositivoIntegrar.dispositivo.dt_fim);
                            }
                            else
                            {
                                updateSucess = true;
                            }

                            //Se em algum momento na inserção o usuário foi criado ou atualizado,
                            //então significa que a integração pôde ser realizada
                            if ((userRecNo.HasValue || updateSucess))
                            {
                                if (dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.Face)
                                {
                                    // The three owner ids are passed to look up the stored photo.
                                    // A blank path means no photo is associated.
                                    var path = GaleriaRepository.GetImagePath(dispositivoIntegrar.dispositivo.morador_id_local,
                                        dispositivoIntegrar.dispositivo.visitante_id_local,
                                        dispositivoIntegrar.dispositivo.autorizacao_acesso_id_local, true);

                                    if (!string.IsNullOrWhiteSpace(path))
                                    {
                                        LogManager.Add(bioT.GetFacial(), LogTipo.Warning, $"Cadastrando foto para {dispositivoIntegrar.dispositivo.identificador
                                        } com caminho {path}");

                                        var response = bioT.CadatrarFoto(dispositivoIntegrar.dispositivoControlId.userid,
                                            path, dispositivoIntegrar.dispositivo.identificador, false);

                                        // The photo upload result (Sucesso, ErrorCode,
                                        // ErrorMessage) is written to the row as is.
                                        repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                            dispositivoIntegrar.dispMod.modulo_id,
                                            dispositivoIntegrar.dispMod.ultima_operacao,
                                            response.Sucesso, response.ErrorCode, response.ErrorMessage);

                                        if (!response.Sucesso)
                                        {
                                            LogManager.Add(bioT.GetFacial(), LogTipo.Warning,
                                                $"Não foi possível cadastrar foto no leitor facial: {response.ErrorMessage}");
                                        }
                                    }

                                    else
                                    {
                                        // With no photo the face credential is marked failed, with
                                        // no error code or message.
                                        repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                            dispositivoIntegrar.dispMod.modulo_id,
                                            dispositivoIntegrar.dispMod.ultima_operacao, false, null, null, false);
                                        LogManager.Add(bioT.GetFacial(), LogTipo.Warning,
                                            $"Não foi possível realizar o cadastro facial: Não há foto associada");
                                    }
                                }
                                else if (dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.Digital)
                                {
                                    // The fingerprint is tied to the device userid and the
                                    // credential's id_local. Failure is recorded with code 1 and
                                    // "ErroCadastro".
                                    var sucesso = bioT.CadastrarBiometria(dispositivoIntegrar.dispositivoControlId.userid,
                                        dispositivoIntegrar.dispositivo.id_local);
                                    repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                        dispositivoIntegrar.dispMod.modulo_id,
                                        dispositivoIntegrar.dispMod.ultima_operacao,
                                        sucesso, sucesso ? null : 1, sucesso ? null : "ErroCadastro");
                                }
                                else if (dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.Mifare ||
                                    dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.QRCode)
                                {
                                    // Cards and QR codes are registered by the credential serial
                                    // and linked to the userid. Failure is recorded the same way
                                    // as for fingerprints.
                                    var sucesso = bioT.CadastrarCartao(dispositivoIntegrar.dispositivo.serial,
                                        dispositivoIntegrar.dispositivoControlId.userid.ToString(), ref waitManager);
                                    repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                        dispositivoIntegrar.dispMod.modulo_id,
                                        dispositivoIntegrar.dispMod.ultima_operacao,
                                        sucesso, sucesso ? null : 1, sucesso ? null : "ErroCadastro");
                                }
                                else
                                {
                                    // Any other credential type needs nothing beyond the user
                                    // record, so it is marked successful.
                                    repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                        dispositivoIntegrar.dispMod.modulo_id,
                                        dispositivoIntegrar.dispMod.ultima_operacao, true, null, null, false);
                                }
                            }
                            else
                            {
                                // Reached when neither creation returned a record number nor the
                                // update succeeded.
                                LogManager.Add(bioT.GetFacial(), LogTipo.Warning,
                                   "Não foi possível cadastrar o usuário no leitor facial");
                                repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                    dispositivoIntegrar.dispMod.modulo_id,
                                    dispositivoIntegrar.dispMod.ultima_operacao, false, null, null, false);
                            }
                        }
                        //Delete
                        else if (dispositivoIntegrar.dispMod.ultima_operacao == "D")
                        {
                            // Only the Face and Mifare/QRCode branches below set result. Other
                            // types, Digital included, get no row update here and never reach the
                            // user removal step.
                            var result = false;
                            //remove da bio as telas
                            LogManager.Add(bioT.GetFacial(), LogTipo.Info,
                                $"Iniciando remoção de {dispositivoIntegrar?.dispositivo?.identificador}, com Recno {dispositivoIntegrar.dispMod?.equipamento_dispositivo_id}, e userid: {dispositivoIntegrar?.dispositivoControlId?.userid}");

                            //Se não tiver idr, busca o recno no equipamento
                            //e grava no relacionamento antes de excluir
                            if(dispositivoIntegrar.dispMod.equipamento_dispositivo_id is null
                                &&  bioT.GetFacial().model == ModuloModeloIntelbras.bioT)
                            {
                                // Filling in the RecNo here lets DeleteUser at the end of this
                                // branch address the user by record number.
                                FacialUser user = bioT.GetUserInfo(dispositivoIntegrar.dispositivoControlId.userid.ToString(), false);

                                if (string.IsNullOrWhiteSpace(user?.RecNo))
                                {
                                    LogManager.Add(bioT.GetFacial(), LogTipo.Error, "Não foi possivel obter o recno", DateTime.Now);
                                    // Same as in the insert path: a null user is replaced by an
                                    // empty one so the RecNo found by card is kept.
                                    user ??= new FacialUser();
                                    user.RecNo = bioT.GetRecnoByCard(
                                        dispositivoIntegrar.dispositivoControlId.userid.ToString());
                                    LogManager.Add(bioT.GetFacial(), LogTipo.Error,
                                        $"Tentativa de obter o recno pelo cartao: {user?.RecNo}", DateTime.Now);
                                }

                                if (user != null && !string.IsNullOrWhiteSpace(user.RecNo))
                                {
                                    LogManager.Add(bioT.GetFacial(), LogTipo.Info, $"RecNo obtido durante a delecao: {user.RecNo}");

                                    var dispMod = ctx.DispositivoModulo.FirstOrDefault(x =>
                                        x.id_local == dispositivoIntegrar.dispMod.id_local);

                                    // The value is set both in the tracked row and in the
                                    // in-memory dispMod, because the later steps of this record
                                    // read the in-memory copy.
                                    dispMod.equipamento_dispositivo_id = int.Parse(user.RecNo);
                                    dispMod.dt_update = DateTime.Now;
                                    dispMod.sincronizado = false;
                                    dispositivoIntegrar.dispMod.equipamento_dispositivo_id = int.Parse(user.RecNo);
                                    dispositivoIntegrar.dispMod.dt_update = DateTime.Now;
                                    dispositivoIntegrar.dispMod.sincronizado = false;
                                    ctx.SaveChanges();
                                }
                            }

                            if (dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.Face)
                            {
                                // The face is deleted by userid, not by record number.
                                result = bioT.DeleteFacial(dispositivoIntegrar.dispositivoControlId.userid.ToString());

                                repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                    dispositivoIntegrar.dispMod.modulo_id,
                                    dispositivoIntegrar.dispMod.ultima_operacao, result);
                            }
                            else if (dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.Mifare ||
                                dispositivoIntegrar.dispositivo.tipo_id == (int)TipoDispositivo.QRCode)
                            {
                                // Only the serial identifies the card on the device.
                                result = bioT.DeleteCartao(dispositivoIntegrar.dispositivo.serial);

                                repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                    dispositivoIntegrar.dispMod.modulo_id,
                                    dispositivoIntegrar.dispMod.ultima_operacao, result);

                                // After a card is removed, the owner's other active credentials in
                                // the same grupo_id on this module are re-queued and written
                                // again. The visitor query takes precedence, and with neither id
                                // set the list stays empty.
                                if (result)
                                {
                                    var dispMods = new List<DispositivoModulo>();

                                    if (dispositivoIntegrar.dispositivo.visitante_id_local is not null)
                                    {
                                        dispMods = (from disp in ctx.Dispositivo
                                                    join dispMod in ctx.DispositivoModulo
                                                    on disp.id_local equals dispMod.dispositivo_id_local
                                                    where disp.grupo_id == dispositivoIntegrar.dispositivo.grupo_id
                                                    &&
                                                      disp.visitante_id_local != null
                                                      && disp.visitante_id_local == dispositivoIntegrar.dispositivo.visitante_id_local
                                                      && disp.ativo
                                                      && dispMod.modulo_id == dispositivoIntegrar.dispMod.modulo_id
                                                    select dispMod).ToList();
                                    }
                                    else if (dispositivoIntegrar.dispositivo.morador_id_local is not null)
                                    {
                                        dispMods = (from disp in ctx.Dispositivo
                                                    join dispMod in ctx.DispositivoModulo
                                                    on disp.id_local equals dispMod.dispositivo_id_local
                                                    where
                                                        disp.grupo_id == dispositivoIntegrar.dispositivo.grupo_id
                                                    &&
                                                        disp.morador_id_local != null
                                                        && disp.morador_id_local == dispositivoIntegrar.dispositivo.morador_id_local
                                                        && disp.ativo
                                                        && dispMod.modulo_id == dispositivoIntegrar.dispMod.modulo_id
                                                    select dispMod).ToList();
                                    }

                                    foreach (var dispModRepo in dispMods)
                                    {
                                        // Each row is re-queued with its own stored
                                        // ultima_operacao, then written again through
                                        // EscreverDispositivos using its credential id.
                                        repoDispMod.InsertOrUpdate(dispModRepo.dispositivo_id_local,
                                            dispModRepo.modulo_id, dispModRepo.ultima_operacao);
                                        EscreverDispositivos(dispModRepo.dispositivo_id_local);
                                    }
                                }
                            }

                            // Reached only after a successful face or card removal. The check
                            // looks for any other credential of this exact owner on the same
                            // module that is active, not expired, not status 4 and not a Placa.
                            if (result)
                            {
                                LogManager.Add(bioT.GetFacial(), LogTipo.Info, "Sucesso ao remover credencial");
                                var disps = (from disp in ctx.Dispositivo
                                             join dispMod in ctx.DispositivoModulo
                                                 on disp.id_local equals dispMod.dispositivo_id_local
                                             where disp.dt_fim >= DateTime.Now
                                                 && disp.ativo
                                                 && disp.id_local != dispositivoIntegrar.dispositivo.id_local
                                                 && dispMod.modulo_id_local == dispositivoIntegrar.dispMod.modulo_id_local
                                                 && dispMod.status != 4
                                                 && disp.tipo_id != (int)TipoDispositivo.Placa
                                                 && disp.morador_id_local == dispositivoIntegrar.dispositivo.morador_id_local
                                                 && disp.visitante_id_local == dispositivoIntegrar.dispositivo.visitante_id_local
                                                 && disp.autorizacao_acesso_id_local == dispositivoIntegrar.dispositivo.autorizacao_acesso_id_local
                                             select disp.id_local).ToList().Any();

                                //Se há algum dispostivo cadastrado ainda no leitor facial
                                //não remove do leitor por causa O.O
                                //se usa digital a mesma pis, no leitor facial tem questões 
                                //que precisa remover o rosto para remover o usuário do equipamento
                                if (!disps)
                                {
                                    // For example, deleting someone's face while their card is
                                    // still active finds the card, so the user stays on the
                                    // device. .Value throws when no record number could be found,
                                    // and the outer catch marks the record failed.
                                    var removido = bioT.DeleteUser(dispositivoIntegrar.dispMod.equipamento_dispositivo_id.Value.ToString());
                                    LogManager.Add(bioT.GetFacial(), LogTipo.Info, "Sucesso ao remover usuário");
                                    // The row's final status becomes the result of the user
                                    // removal, replacing the status recorded for the credential
                                    // removal.
                                    repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                                        dispositivoIntegrar.dispMod.modulo_id,
                                        dispositivoIntegrar.dispMod.ultima_operacao, removido);
                                }
                            }
                        }
                    }
                    else
                    {
                        // The return leaves this and all remaining records untouched, though
                        // finally still synchronizes the current record.
                        LogManager.Add(bioT.GetFacial(), LogTipo.Warning,
                            "Não foi possível executar escrita de dispositivos pois o modulo não estava conectado!");
                        return;
                    }
                }
                catch (System.Exception e)
                {
                    // Any exception while processing a record is logged with its summary and marks
                    // that record failed, and the loop moves on to the next record.
                    LogManager.Add(bioT.GetFacial(), LogTipo.Error, $"Erro ao tentar gravar dispositivo: {integrarDispositivoInfo} ----{e.Message} ----- {e.StackTrace}");
                    repoDispMod.AtualizarDispositivoModulo(dispositivoIntegrar.dispMod.dispositivo_id_local,
                        dispositivoIntegrar.dispMod.modulo_id,
                        dispositivoIntegrar.dispMod.ultima_operacao, false, null, null, false);
                }
                finally
                {
                    // Runs after success, after failure, after the continue and after the
                    // disconnected return alike.
                    if (sincronizar)
                    {
                        SincronizarDispositivoModuloComWeb(dispositivoIntegrar.dispMod, moduloId);
                    }
                }


            }
        }

        #endregion
    }
}
