/*
 * Pushes pending device changes for one module to its ControlId controller. For each queued write
 * it builds the controller-side user from the local resident, visitor or authorization record. It
 * then creates, updates or removes that user and the device's credential: a keypad password, a
 * card, fingerprint templates or a face image. Data flows from the DispositivoEscrita list,
 * through lookups in IntegradorDbContext, into ControlIdController calls that all receive the
 * shared waitManager by reference. Writes run when ultima_operacao is "I" or "U" and removals when
 * it is "D"; failed items are logged and their DispositivoModulo row updated, and with sincronizar
 * set each processed item is then synchronized with the web side.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MiveMexLibrary;
using Newtonsoft.Json;
using MiveMex.Support;
using System.Net.Http;
using MiveMex.Model;
using MiveMex.Model.ControlId;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.DB.Repository;
using MiveMex.DB;
using MiveMex.Model.Modulo.ControlId;
using MiveMex;
using Integrador.Controller.ControlId;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        /// <summary>
        /// Processes the items in list order, one at a time, against the single controller whose
        /// module id matches moduloId. Exceptions are caught per item, so later items are still
        /// written after one fails.
        /// </summary>
        private static void EscreverDispositivosControlId(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            // Finds the controller by comparing moduloId with the ModuloId returned by each
            // entry's GetControladoraControlId(). If several entries match, FirstOrDefault takes
            // the first one in GlobalVariables.listControlIdController.
            ControlIdController controladoraControlId = GlobalVariables.listControlIdController
                .FirstOrDefault(x => moduloId == x.GetControladoraControlId().ModuloId);

            // With no matching controller, nothing is written, logged or synchronized for any item
            // in the list.
            if (controladoraControlId == null)
                return;

            // One context serves every item in the batch, including the error updates made through
            // DispositivoModuloRepository, and it is disposed when the loop ends.
            using (var integradorDbContext = new IntegradorDbContext())
            {
                // Collects the non-null owner ids so the queries below can filter with Contains.
                // An item without a resident id adds nothing to listMoradorId.
                var listMoradorId = listaDispositivosEscrita
                    .Where(x => x.dispositivo.morador_id_local != null)
                    .Select(x => (int)x.dispositivo.morador_id_local).ToList();
                var listVisitanteId = listaDispositivosEscrita
                    .Where(x => x.dispositivo.visitante_id_local != null)
                    .Select(x => (int)x.dispositivo.visitante_id_local).ToList();
                var listAutorizacaoId = listaDispositivosEscrita
                    .Where(x => x.dispositivo.autorizacao_acesso_id_local != null)
                    .Select(x => (int)x.dispositivo.autorizacao_acesso_id_local).ToList();

                // The projection is left as a query rather than a list, so every FirstOrDefault on
                // listaMorador inside the loop runs against the database again. veiculoNome joins
                // model name, color name and plate with " - ", for example "M - C - P".
                var listaMorador = integradorDbContext.Morador
                        .Where(mor => listMoradorId.Contains(mor.id_local))
                        .Select(mor => new
                        {
                            id_local = mor.id_local,
                            veiculo_id_local = mor.veiculo_id_local,
                            pessoa_id_local = mor.pessoa_id_local,
                            pessoaNome = mor.pessoa.nome,
                            veiculoNome = mor.veiculo.modelo.nome + " - " + mor.veiculo.cor.nome + " - " + mor.veiculo.placa
                        });

                var listaVisitante = integradorDbContext.Visitante
                        .Where(vis => listVisitanteId.Contains(vis.id_local))
                        .Select(vis => new
                        {
                            id_local = vis.id_local,
                            Nome = vis.nome
                        });

                var listaAutorizacao = integradorDbContext.AutorizacaoAcesso
                        .Where(aut => listAutorizacaoId.Contains(aut.id_local))
                        .Select(aut => new
                        {
                            id_local = aut.id_local,
                            nome = aut.nome,
                            foto = aut.foto
                        });

                // Items that reach the try block always pass through the finally block, including
                // those cut short by continue.
                foreach (var dispositivoEscrita in listaDispositivosEscrita)
                {
                    // Logs the item's identifier, type name, serial, local id and device number
                    // before any write. tipo_id is cast through byte to TipoDispositivo only so
                    // the enum name can be printed.
                    LogManager.Add(ModuloTipo.ModuloIntegrador, controladoraControlId.GetControladoraControlId()?.Ip, LogTipo.Aviso,
                        "Processando: " + dispositivoEscrita.dispositivo?.identificador + 
                        " | ST: " + ((TipoDispositivo)(byte)dispositivoEscrita.dispositivo?.tipo_id).ToString() + 
                        " | S: " + dispositivoEscrita.dispositivo?.serial + 
                        " | IDL: " + dispositivoEscrita.dispositivo?.id_local.ToString() + 
                        " | IDR: " + dispositivoEscrita.dispositivo?.dispositivo.ToString());

                    // An item without ControlId data is marked as an error and skipped. Because
                    // this happens before the try, the finally block does not run, and the item is
                    // not synchronized even when sincronizar is true.
                    if (dispositivoEscrita.dispositivoControlId == null)
                    {
                        MarcarErroMoradorModuloInexistente(integradorDbContext, dispositivoEscrita);
                        continue;
                    }

                    try
                    {
                        // Looked up for every item, but it is read only on the resident paths
                        // below, where morador_id_local is set.
                        var dispositivoDados = listaMorador.FirstOrDefault(x => x.id_local == dispositivoEscrita.dispositivo.morador_id_local);

                        // "I" and "U" share one path because each controller write below first
                        // tries to create and then falls back to modify.
                        if (dispositivoEscrita.dispMod.ultima_operacao == "I" || dispositivoEscrita.dispMod.ultima_operacao == "U")
                        {
                            #region Criar ou Alterar
                            LogManager.Add(controladoraControlId.GetControladoraControlId(), LogTipo.Aviso, "Tentando gravar dispositivo no equipamento com ip " + controladoraControlId.GetControladoraControlId().Ip + "...", DateTime.Now);

                            // The controller-side user id is the userid string from
                            // dispositivoControlId. Int64.Parse throws on a non-numeric value, and
                            // the item then ends in the catch block.
                            User usuarioControlId = null;

                            // The photo path is resolved from whichever owner id is set. It is
                            // used below as the user image or, for facial devices, as the face
                            // image.
                            var fotoPath = GaleriaRepository.GetImagePath(dispositivoEscrita.dispositivo.morador_id_local, dispositivoEscrita.dispositivo.visitante_id_local, dispositivoEscrita.dispositivo.autorizacao_acesso_id_local, true);

                            // A resident tied to a person is named by the device identifier alone,
                            // and the person case is checked first. A resident tied to a vehicle
                            // gets the identifier plus veiculoNome: identificador "A1" with
                            // veiculoNome "M - C - P" gives "A1 - M - C - P".
                            if (dispositivoEscrita.dispositivo.morador_id_local != null)
                            {
                                if (dispositivoDados.pessoa_id_local != null)
                                    usuarioControlId = new User()
                                    {
                                        id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                        name = dispositivoEscrita.dispositivo.identificador,
                                        registration = "",
                                        password = "",
                                        salt = ""
                                    };
                                else if (dispositivoDados.veiculo_id_local != null)
                                    usuarioControlId = new User()
                                    {
                                        id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                        name = dispositivoEscrita.dispositivo.identificador + " - " + dispositivoDados.veiculoNome,
                                        registration = "",
                                        password = "",
                                        salt = ""
                                    };
                            }
                            else if (dispositivoEscrita.dispositivo.visitante_id_local != null || dispositivoEscrita.dispositivo.autorizacao_acesso_id_local != null)
                            {
                                // Visitor and authorization users differ from residents only in
                                // carrying "Visitante" as their registration.
                                usuarioControlId = new User()
                                {
                                    id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                    name = dispositivoEscrita.dispositivo.identificador,
                                    registration = "Visitante",
                                    password = "",
                                    salt = ""
                                };
                            }

                            // Keypad-code devices take their password hash and salt from
                            // GerarSenhaHash. Every other type keeps the empty password and salt
                            // set above.
                            if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.CodigoTeclado)
                            {
                                var hash = controladoraControlId.GerarSenhaHash(dispositivoEscrita.dispositivo.senha);

                                // When no hash comes back, the item stops here: the
                                // DispositivoModulo row is updated with the final argument true
                                // and an error is logged without controller data. The continue
                                // still lets the finally block synchronize the item.
                                if (hash == null)
                                {
                                    var dispositivoModuloRepositorio = new DispositivoModuloRepository(integradorDbContext);
                                    dispositivoModuloRepositorio.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false, null, null, true);
                                    LogManager.Add(null, LogTipo.Erro, "Não foi possível cadastrar o dispositivo, não foi possível gerar hash da senha");
                                    continue;
                                }
                                else
                                {
                                    usuarioControlId.password = hash.password;
                                    usuarioControlId.salt = hash.salt;
                                }
                            }

                            // Devices with grupo_id 1599, or flagged pre_cadastrado, get the fixed
                            // window 0 to 1 instead of their own dates.
                            if (dispositivoEscrita.dispositivo.grupo_id == 1599 || dispositivoEscrita.dispositivo.pre_cadastrado)
                            {
                                usuarioControlId.begin_time = 0;
                                usuarioControlId.end_time = 1;
                            }
                            else
                            {
                                // Dates become whole seconds since 1970-01-01. Ticks are 100 ns,
                                // so dividing by 10,000,000 gives seconds: 1970-01-02 00:00 gives
                                // 86,400. A null date gives 0.
                                usuarioControlId.begin_time = (int)(dispositivoEscrita.dispositivo.dt_inicio == null ? 0 : dispositivoEscrita.dispositivo.dt_inicio.Value.Subtract(new DateTime(1970, 1, 1)).Ticks / 10000000);
                                var dtMax = new DateTime(2038, 1, 1);
                                // Any end date on or after 2038-01-01 is capped at 2037-12-31,
                                // which is 2,145,830,400 seconds. This keeps the value below
                                // int.MaxValue (2,147,483,647, reached on 2038-01-19) before the
                                // cast to int.
                                usuarioControlId.end_time = (int)(dispositivoEscrita.dispositivo.dt_fim == null ? 0 : (dispositivoEscrita.dispositivo.dt_fim >= dtMax ? new DateTime(2037, 12, 31) : dispositivoEscrita.dispositivo.dt_fim.Value).Subtract(new DateTime(1970, 1, 1)).Ticks / 10000000);
                            }

                            // A null result from CreateUser leads to ModifyUser with the same
                            // user. Only keypad-code devices pass their id_local as the extra
                            // argument; all other types pass null.
                            if (controladoraControlId.CreateUser(usuarioControlId, dispositivoEscrita.dispositivo.tipo_id != (byte)TipoDispositivo.CodigoTeclado ? (int?)null : dispositivoEscrita.dispositivo.id_local, ref waitManager) == null)
                            {
                                controladoraControlId.ModifyUser(usuarioControlId, dispositivoEscrita.dispositivo.tipo_id != (byte)TipoDispositivo.CodigoTeclado ? (int?)null : dispositivoEscrita.dispositivo.id_local, ref waitManager);
                            }

                            // Every written user is then linked to group_id 1, whether it was
                            // created or modified.
                            controladoraControlId.CreateUserGroup(new MiveMex.Model.ControlId.UserGroup
                            {
                                group_id = 1,
                                user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid)
                            }, ref waitManager);

                            // Facial devices are left out here because their photo goes through
                            // CreateFacialImage below. Nothing is sent when the path is null or
                            // blank.
                            if (!string.IsNullOrWhiteSpace(fotoPath) && dispositivoEscrita.dispositivo.tipo_id != (byte)TipoDispositivo.Facial)
                            {
                                controladoraControlId.CreateUserImage(Int64.Parse(dispositivoEscrita.dispositivoControlId.userid), fotoPath, ref waitManager);
                            }

                            if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Cartao
                                || dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.WiegandControlId
                                || dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Wiegand)
                            {
                                // Wiegand serials are parsed as stored. Cartao and
                                // WiegandControlId serials go through ConverterParaWiegand and
                                // then ConverterDeWiegandControlId only when the device's Grupo
                                // row has ControlId as equipamento_fabricante; otherwise they are
                                // parsed unchanged. ulong.Parse throws on a non-numeric serial,
                                // which sends the item to the catch block.
                                ulong cardSerial = 0;
                                if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Wiegand)
                                    cardSerial = ulong.Parse(dispositivoEscrita.dispositivo.serial);
                                else
                                {
                                    if ((dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Cartao
                                        || dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.WiegandControlId)
                                        && integradorDbContext.Grupo
                                            .Where(x => x.grupo == dispositivoEscrita.dispositivo.grupo_id)
                                            .Select(x => x.equipamento_fabricante)
                                            .FirstOrDefault() == (int)FabricanteEquipamento.ControlId)
                                    {
                                        cardSerial = ulong.Parse(IntegradorLib.ConverterDeWiegandControlId(IntegradorLib.ConverterParaWiegand(dispositivoEscrita.dispositivo.serial)).ToString());
                                    }
                                    else
                                        cardSerial = ulong.Parse(dispositivoEscrita.dispositivo.serial);
                                }

                                // The card uses the local device_id as its id. A null CreateCard
                                // result falls back to ModifyCard with an identical card.
                                if (controladoraControlId.CreateCard(new MiveMex.Model.ControlId.Card
                                {
                                    id = dispositivoEscrita.dispositivo.device_id,
                                    user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                    value = cardSerial
                                }, dispositivoEscrita.dispositivo.id_local, ref waitManager) == null)
                                {
                                    controladoraControlId.ModifyCard(new MiveMex.Model.ControlId.Card
                                    {
                                        id = dispositivoEscrita.dispositivo.device_id,
                                        user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                        value = cardSerial
                                    }, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                }
                            }
                            else if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Biometria)
                            {
                                // Each stored fingerprint is Base64-encoded and written as its own
                                // template, with the same device_id and user. A null slot is
                                // skipped, so zero, one or two templates are sent.
                                if (dispositivoEscrita.dispositivo.fingerprint1 != null)
                                {
                                    var template = new MiveMex.Model.ControlId.Template()
                                    {
                                        id = dispositivoEscrita.dispositivo.device_id,
                                        user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                        template = Convert.ToBase64String(dispositivoEscrita.dispositivo.fingerprint1)
                                    };
                                    if (controladoraControlId.CreateTemplate(template, dispositivoEscrita.dispositivo.id_local, ref waitManager) == null)
                                    {
                                        controladoraControlId.ModifyTemplate(template, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                    }
                                }

                                if (dispositivoEscrita.dispositivo.fingerprint2 != null)
                                {
                                    var template = new MiveMex.Model.ControlId.Template()
                                    {
                                        id = dispositivoEscrita.dispositivo.device_id,
                                        user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                        template = Convert.ToBase64String(dispositivoEscrita.dispositivo.fingerprint2)
                                    };
                                    if (controladoraControlId.CreateTemplate(template, dispositivoEscrita.dispositivo.id_local, ref waitManager) == null)
                                    {
                                        controladoraControlId.ModifyTemplate(template, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                    }
                                }
                            }
                            else if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Facial)
                            {
                                // The face image is sent in a single CreateFacialImage call, with
                                // true and the local id as extra arguments and no modify fallback.
                                controladoraControlId.CreateFacialImage(Int64.Parse(dispositivoEscrita.dispositivoControlId.userid), fotoPath, true, ref waitManager, dispositivoEscrita.dispositivo.id_local);
                            }
                            #endregion
                        }
                        else if (dispositivoEscrita.dispMod.ultima_operacao == "D")
                        {
                            #region Excluir
                            // Visitor and authorization users are removed entirely with
                            // DestroyUser, whatever the device type.
                            if (dispositivoEscrita.dispositivo.visitante_id_local != null || dispositivoEscrita.dispositivo.autorizacao_acesso_id_local != null)
                            {
                                var usuarioControlId = new User()
                                {
                                    id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                    registration = "",
                                    password = "",
                                    salt = ""
                                };
                                controladoraControlId.DestroyUser(usuarioControlId, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                            }
                            else if (dispositivoEscrita.dispositivo.morador_id_local != null)
                            {
                                // A resident's user is removed entirely only when the resident has
                                // no other active device in a group whose manufacturer is Guarita.
                                // Otherwise only this device's credential is taken off, chosen by
                                // its type.
                                if(!integradorDbContext.Dispositivo.Any(
                                    x => x.ativo == true
                                        && x.id_local != dispositivoEscrita.dispositivo.id_local
                                        && x.morador_id_local == dispositivoEscrita.dispositivo.morador_id_local
                                        && x.grupo.equipamento_fabricante == (int)FabricanteEquipamento.Guarita))
                                {
                                    User usuarioControlId = null;
                                    // The name comes from the person name or the vehicle
                                    // description, with the person checked first, the same
                                    // precedence as on the write path.
                                    if (dispositivoDados.pessoa_id_local != null)
                                        usuarioControlId = new User()
                                        {
                                            id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            name = dispositivoDados.pessoaNome,
                                            registration = "",
                                            password = "",
                                            salt = ""
                                        };
                                    else if (dispositivoDados.veiculo_id_local != null)
                                        usuarioControlId = new User()
                                        {
                                            id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            name = dispositivoDados.veiculoNome,
                                            registration = "",
                                            password = "",
                                            salt = ""
                                        };

                                    controladoraControlId.DestroyUser(usuarioControlId, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                }
                                else if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.CodigoTeclado)
                                {
                                    // Here the user is kept on the controller and only the keypad
                                    // code is cleared.
                                    User usuarioControlId = null;
                                    if (dispositivoEscrita.dispositivo.morador_id_local != null)
                                    {
                                        usuarioControlId = new User()
                                        {
                                            id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            name = dispositivoDados.pessoaNome,
                                            registration = "",
                                            password = "",
                                            salt = ""
                                        };
                                    }
                                    else if (dispositivoEscrita.dispositivo.visitante_id_local != null)
                                    {
                                        usuarioControlId = new User()
                                        {
                                            id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            name = dispositivoEscrita.dispositivo.visitante.nome,
                                            registration = "",
                                            password = "",
                                            salt = ""
                                        };
                                    }

                                    // Sends the user again through ModifyUser with the empty
                                    // password and salt from its initializer.
                                    controladoraControlId.ModifyUser(usuarioControlId, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                }
                                else if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Cartao 
                                    || dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.WiegandControlId
                                    || dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Wiegand)
                                {
                                    // The card is addressed by device_id. Its value is the stored
                                    // serial parsed directly, without the Wiegand conversion
                                    // applied when writing.
                                    var response = controladoraControlId.DestroyCard(new MiveMex.Model.ControlId.Card
                                    {
                                        id = dispositivoEscrita.dispositivo.device_id,
                                        user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                        value = ulong.Parse(dispositivoEscrita.dispositivo.serial)
                                    }, ref waitManager, dispositivoEscrita.dispositivo.id_local);

                                    // A null response, or zero changes from DestroyCard, triggers
                                    // DestroyCardByNumber with the same card data.
                                    if ((response?.changes ?? 0) == 0)
                                    {
                                        controladoraControlId.DestroyCardByNumber(new MiveMex.Model.ControlId.Card
                                        {
                                            id = dispositivoEscrita.dispositivo.device_id,
                                            user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            value = ulong.Parse(dispositivoEscrita.dispositivo.serial)
                                        }, ref waitManager, dispositivoEscrita.dispositivo.id_local);
                                    }
                                }
                                else if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Biometria)
                                {
                                    // Each non-null fingerprint slot is destroyed separately,
                                    // matching the one-template-per-slot writes above.
                                    if (dispositivoEscrita.dispositivo.fingerprint1 != null)
                                    {
                                        controladoraControlId.DestroyTemplate(new MiveMex.Model.ControlId.Template()
                                        {
                                            id = dispositivoEscrita.dispositivo.device_id,
                                            user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            template = Convert.ToBase64String(dispositivoEscrita.dispositivo.fingerprint1)
                                        }, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                    }

                                    if (dispositivoEscrita.dispositivo.fingerprint2 != null)
                                    {
                                        controladoraControlId.DestroyTemplate(new MiveMex.Model.ControlId.Template()
                                        {
                                            id = dispositivoEscrita.dispositivo.device_id,
                                            user_id = Int64.Parse(dispositivoEscrita.dispositivoControlId.userid),
                                            template = Convert.ToBase64String(dispositivoEscrita.dispositivo.fingerprint2)
                                        }, dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                    }
                                }
                                else if (dispositivoEscrita.dispositivo.tipo_id == (byte)TipoDispositivo.Facial)
                                {
                                    // Removing the face image needs only the user id and the
                                    // device's local id.
                                    controladoraControlId.DestroyFacialImage(Int64.Parse(dispositivoEscrita.dispositivoControlId.userid), dispositivoEscrita.dispositivo.id_local, ref waitManager);
                                }
                            }
                            #endregion
                        }
                    }
                    catch (Exception ex)
                    {
                        // Any exception from parsing, the database or a controller call ends up
                        // here. The message and stack trace are logged against the controller.
                        LogManager.Add(controladoraControlId.GetControladoraControlId(), LogTipo.CatchError, "Erro ao tentar gravar dispositivo: " + ex.Message + " ----- " + ex.StackTrace);
                        // Signals the shared waitManager before the error is stored; this is the
                        // same handle every controller call above receives by reference.
                        waitManager.Set();
                        var dispositivoModuloRepositorio = new DispositivoModuloRepository(integradorDbContext);
                        // Records the failure on the DispositivoModulo row with the final argument
                        // false, whereas the hash failure path passes true.
                        dispositivoModuloRepositorio.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false, null, null, false);
                        continue;
                    }
                    finally
                    {
                        // Runs for every item that entered the try block, whether it succeeded,
                        // failed or was cut short by continue. Synchronization with the web side
                        // therefore also covers failed items.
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
