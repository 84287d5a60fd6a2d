/*
 * Pushes pending device changes, each a DispositivoEscrita pairing a device with its per-module
 * record, to the equipment registered for one module id: a guarita controller or a biometric IP
 * reader. Each device call takes the shared static waitManager by ref and is followed by Wait, so
 * calls go out one at a time. Insert and update ("I"/"U") write the device, and delete ("D")
 * removes it. On an exception the module record is flagged with false through the repository, and
 * when sincronizar is set every handled device is then synced with the web. The shared fields
 * idVago and waitManager tie the guarita steps together.
 */
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Threading;
using SkiaSharp;
using System.Diagnostics;
using MiveMex.Enumeration;
using Integrador.Utility.Extension;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {

        /// <summary>
        /// Does nothing when no guarita controller is registered for moduloId. Every device is
        /// handled in its own try, so one failure only affects that device and the loop goes on.
        /// </summary>
        private static void EscreverDispositivosGuarita(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, List<ModuloEscrita> listMod, bool sincronizar = false)
        {
            var guaritaController = GlobalVariables.listGuaritaController.FirstOrDefault(x => x.GetGuarita().ModuloId == moduloId);

            if (guaritaController == null)
            {
                return;
            }

            // A single context serves the whole batch, so the DispositivoModulo entities loaded
            // below are tracked and later SaveChanges calls persist edits made to them.
            using (var db = new IntegradorDbContext())
            {
                var listDispositivoModuloIdLocal = listaDispositivosEscrita.Select(x => x.dispMod.id_local).ToList();

                // One query loads the stored module records for all devices in the batch, matched
                // by id_local, instead of one query per device.
                var listDispositivoModulo = db.DispositivoModulo.Where(x => listDispositivoModuloIdLocal.Contains(x.id_local)).ToList();

                foreach (var dispositivoEscrita in listaDispositivosEscrita)
                {
                    try
                    {
                        // Uses the generated first-and-last-name identifier when one is produced
                        // and keeps the original when the generator returns null.
                        dispositivoEscrita.dispositivo.identificador = Integrador.Utility.Dispositivo.GerarIdentificadorPrimeiroUltimoNome(dispositivoEscrita.dispositivo.identificador) ?? dispositivoEscrita.dispositivo.identificador;

                        // Identifiers longer than 18 characters are cut to their first 17
                        // characters; for example, a 20-character name becomes 17 characters.
                        if (dispositivoEscrita.dispositivo.identificador.Length > 18)
                        {
                            dispositivoEscrita.dispositivo.identificador = dispositivoEscrita.dispositivo.identificador.Substring(0, 17);
                        }

                        // Parses the nome_ca of the unit's bloco and passes it as the Bloco
                        // argument below. If no unit matches, int.Parse gets null and throws, and
                        // the catch block handles it.
                        var unidade = int.Parse(db.Unidade.Where(x => x.unidade == dispositivoEscrita.dispositivo.unidade_id).Select(x => x.bloco.nome_ca).FirstOrDefault());

                        // Takes the first vehicle linked to the device's resident through
                        // Morador.veiculo_id. A null result makes the writes below fall back to
                        // marca 31, cor 0 and an empty placa.
                        var veiculo = (from veic in db.Veiculo
                                       join mor in db.Morador on veic.veiculo equals mor.veiculo_id
                                       where mor.morador == dispositivoEscrita.dispositivo.morador_id
                                       select veic).FirstOrDefault();

                        // Eight access slots start as 'N'. Each one is set to 'S' when a matching
                        // receptor allows access.
                        var acessos = new[] { 'N', 'N', 'N', 'N', 'N', 'N', 'N', 'N' };

                        // Keeps the active receptors of the module entries whose ip and port match
                        // this guarita and whose output group matches the device's group.
                        var recs = listMod.Where(x => x.mod.ip == guaritaController.GetGuarita().Ip && x.mod.porta.ToString() == guaritaController.GetGuarita().Porta && dispositivoEscrita.dispositivo.grupo_id == x.recSaiGrupo.grupo_id && x.rec.ativo).Select(x => x.rec).ToList();
                        foreach (var rec in recs)
                        {
                            // receptor_numero is 1-based. Receptors 1 and 3 give "SNSNNNNN". A
                            // number outside 1..8 throws, and the catch block handles it.
                            acessos[rec.receptor_numero - 1] = 'S';
                        }
                        // Both insert and update go through the same path, which sends "I" and
                        // then "U" to the guarita.
                        if (dispositivoEscrita.dispMod.ultima_operacao == "I" || dispositivoEscrita.dispMod.ultima_operacao == "U")
                        {
                            MiveMex.Support.LogManager.Add(guaritaController.GetGuarita(), LogTipo.INFO, "Tentando gravar/editar dispositivo no guarita...", DateTime.Now);
                            // Biometric devices use this path when IP biometrics are off or no
                            // biometric reader has CartaoVirtual. The device is stored in the
                            // guarita as type 5, keyed by an equipment slot id.
                            if (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA && (!GlobalVariables.BiometriaIpAtiva() || !GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual)))
                            {
                                // Resets the shared idVago before use. An id already stored on the
                                // module record is reused; otherwise the controller is asked for a
                                // free one.
                                idVago = 0;
                                if (dispositivoEscrita.dispMod.equipamento_dispositivo_id != null)
                                {
                                    idVago = dispositivoEscrita.dispMod.equipamento_dispositivo_id.Value;
                                }
                                else
                                {
                                    guaritaController.ObterIdVago(ref waitManager);
                                    waitManager.Wait();
                                }

                                // An id still at zero or below after the request means no slot was
                                // obtained. The device is skipped, and the finally block still
                                // runs.
                                if(idVago <= 0)
                                {
                                    continue;
                                }

                                // cadastrar's result decides whether to wait. Wait is only called
                                // when the request was sent, which avoids blocking on a request
                                // that never went out.
                                if (guaritaController.cadastrar(
                                "I",
                                (byte)5, // Tipo
                                dispositivoEscrita.dispositivo.serial, // Número cartão
                                $"{idVago}", // Contador
                                int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca), // Unidades
                                unidade, // Bloco
                                permissao: 0,
                                string.Join("", acessos),
                                dispositivoEscrita.dispositivo.identificador,
                                marca: 31,
                                cor: 0,
                                placa: "",
                                ref waitManager
                            )) { waitManager.Wait(); };


                                if (guaritaController.cadastrar(
                                "U",
                                (byte)5, // Tipo
                                dispositivoEscrita.dispositivo.serial, // Número cartão
                                $"{idVago}", // Contador
                                int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca), // Unidades
                                unidade, // Bloco
                                permissao: 0,
                                string.Join("", acessos),
                                dispositivoEscrita.dispositivo.identificador,
                                marca: 31,
                                cor: 0,
                                placa: "",
                                ref waitManager
                            )) { waitManager.Wait(); };

                                // Pauses three seconds between the "I"/"U" writes and linking the
                                // fingerprints to the slot id.
                                System.Threading.Thread.Sleep(3000);

                                // Links both stored fingerprint templates to the slot id used as
                                // the contador above.
                                guaritaController.VincularBiometria(idVago, dispositivoEscrita.dispositivo.fingerprint1, dispositivoEscrita.dispositivo.fingerprint2, ref waitManager);
                                waitManager.Wait();

                                // Stores the slot id on the tracked module record so later writes
                                // and deletes reuse it. A missing record would throw here and go
                                // to the catch block.
                                var dispMod = listDispositivoModulo.FirstOrDefault(x => x.id_local == dispositivoEscrita.dispMod.id_local);

                                dispMod.equipamento_dispositivo_id = idVago;
                                dispMod.dt_update = DateTime.Now;
                                dispMod.sincronizado = false;

                                db.SaveChanges();

                                // Clears idVago so the next device does not pick up this slot. The
                                // continue skips the generic write, and the finally block still
                                // runs.
                                idVago = 0;

                                continue;
                            }

                            // Generic write for every other type. Password devices send senha as
                            // the card number, and all other types send serial. The device's own
                            // contador is sent, and vehicle data is included when found.
                            if (guaritaController.cadastrar(
                                "I",
                                (byte)dispositivoEscrita.dispositivo.tipo_id, // Tipo
                                dispositivoEscrita.dispositivo.tipo_id == (int)TipoDispositivo.SENHA ? dispositivoEscrita.dispositivo.senha : dispositivoEscrita.dispositivo.serial, // Número cartão
                                dispositivoEscrita.dispositivo.contador, // Contador
                                int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca), // Unidades
                                unidade, // Bloco
                                permissao: 0,
                                string.Join("", acessos),
                                dispositivoEscrita.dispositivo.identificador,
                                marca: veiculo != null ? byte.Parse(veiculo.marca.nome_ca) : (byte)31,
                                cor: veiculo != null ? byte.Parse(veiculo.cor.nome_ca) : (byte)0,
                                placa: veiculo != null ? veiculo.placa : "",
                                ref waitManager
                            )) { waitManager.Wait(); };

                            if (guaritaController.cadastrar(
                                "U",
                                (byte)dispositivoEscrita.dispositivo.tipo_id, // Tipo
                                dispositivoEscrita.dispositivo.tipo_id == (int)TipoDispositivo.SENHA ? dispositivoEscrita.dispositivo.senha : dispositivoEscrita.dispositivo.serial, // Número cartão
                                dispositivoEscrita.dispositivo.contador, // Contador
                                int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca), // Unidades
                                unidade, // Bloco
                                permissao: 0,
                                string.Join("", acessos),
                                dispositivoEscrita.dispositivo.identificador,
                                marca: veiculo != null ? byte.Parse(veiculo.marca.nome_ca) : (byte)31,
                                cor: veiculo != null ? byte.Parse(veiculo.cor.nome_ca) : (byte)0,
                                placa: veiculo != null ? veiculo.placa : "",
                                ref waitManager
                            )) { waitManager.Wait(); };

                            // For the condominium whose id equals 1251, an RFID device also gets a
                            // type-5 entry with its own slot id and fingerprints, following the
                            // same steps as the biometric path above.
                            if(GlobalVariables.ID_CONDOMINIO == 1251 && dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_RFID)
                            {
                                // Looks up the resident's active biometric device to reuse its
                                // fingerprint templates for the RFID card's type-5 entry.
                                var disp = db.Dispositivo.FirstOrDefault(x => x.ativo && x.morador_id_local == dispositivoEscrita.dispositivo.morador_id_local && x.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA);
                                idVago = 0;
                                if (dispositivoEscrita.dispMod.equipamento_dispositivo_id != null)
                                {
                                    idVago = dispositivoEscrita.dispMod.equipamento_dispositivo_id.Value;
                                }
                                else
                                {
                                    guaritaController.ObterIdVago(ref waitManager);
                                    waitManager.Wait();
                                }
                                if (idVago > 0)
                                {
                                    if (guaritaController.cadastrar(
                                        "I",
                                        (byte)5, // Tipo
                                        dispositivoEscrita.dispositivo.serial, // Número cartão
                                        $"{idVago}", // Contador
                                        int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca), // Unidades
                                        unidade, // Bloco
                                        permissao: 0,
                                        string.Join("", acessos),
                                        dispositivoEscrita.dispositivo.identificador,
                                        marca: veiculo != null ? byte.Parse(veiculo.marca.nome_ca) : (byte)31,
                                        cor: veiculo != null ? byte.Parse(veiculo.cor.nome_ca) : (byte)0,
                                        placa: veiculo != null ? veiculo.placa : "",
                                        ref waitManager
                                    )) { waitManager.Wait(); };


                                    if (guaritaController.cadastrar(
                                        "U",
                                        (byte)5, // Tipo
                                        dispositivoEscrita.dispositivo.serial, // Número cartão
                                        $"{idVago}", // Contador
                                        int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca), // Unidades
                                        unidade, // Bloco
                                        permissao: 0,
                                        string.Join("", acessos),
                                        dispositivoEscrita.dispositivo.identificador,
                                        marca: veiculo != null ? byte.Parse(veiculo.marca.nome_ca) : (byte)31,
                                        cor: veiculo != null ? byte.Parse(veiculo.cor.nome_ca) : (byte)0,
                                        placa: veiculo != null ? veiculo.placa : "",
                                        ref waitManager
                                    )) { waitManager.Wait(); };

                                    System.Threading.Thread.Sleep(3000);

                                    // If the resident has no active biometric device, a fixed
                                    // built-in template is linked instead.
                                    if (disp != null)
                                    {
                                        guaritaController.VincularBiometria(idVago, disp.fingerprint1, disp.fingerprint2, ref waitManager);
                                    } else
                                    {
                                        // Each two-character piece of the hex string is parsed as
                                        // one byte. The same array is sent for both fingerprints.
                                        var bytePadrao = "1781188EE17F0E10416FB220A15D21A38153A0E3211993D1C1039C95416E2F21625DB220025DA821A2598CCD824E254842491E51623BA81E62381B5042380CA48230120F6226A055021AB6C582170E902214AADAA212B2DBC2079467E2000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000001673B0A04162B1A081569FA3C1519DE4C14E1FA4611F1211811AA89AA1089A54A176AF21A260A6E1625F20E2A25E0BCCE252A3C8624D1D11E240A6DE423D8B63823C1A50A236104F422B1ED4A21E0C0FA20F1167A2069453020000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000000".SplitInParts(2).Select(x => byte.Parse(x, System.Globalization.NumberStyles.HexNumber)).ToArray();

                                        guaritaController.VincularBiometria(idVago, bytePadrao, bytePadrao, ref waitManager);
                                    }
                                    waitManager.Wait();

                                    // As in the biometric path, the slot id is saved on the module
                                    // record and marked unsynchronized, and idVago is cleared.
                                    var dispMod = listDispositivoModulo.FirstOrDefault(x => x.id_local == dispositivoEscrita.dispMod.id_local);

                                    dispMod.equipamento_dispositivo_id = idVago;
                                    dispMod.dt_update = DateTime.Now;
                                    dispMod.sincronizado = false;

                                    db.SaveChanges();
                                    idVago = 0;
                                }
                                else
                                {
                                    MiveMex.Support.LogManager.Add(guaritaController.GetGuarita(), MiveMex.Enumeration.LogTipo.INFO, "Não foi possível obter id da biometria");
                                }
                            }
                        }

                        // Deletion sends the type and card number to the guarita. It runs after
                        // the insert/update block, but the "I"/"U" and "D" checks never both match
                        // one operation.
                        if (dispositivoEscrita.dispMod.ultima_operacao == "D")
                        {
                            MiveMex.Support.LogManager.Add(guaritaController.GetGuarita(), LogTipo.INFO, "Tentando apagar dispositivo no guarita...", DateTime.Now);
                            // Biometric devices with a stored slot id are deleted by that id;
                            // every other device uses its contador.
                            if (guaritaController.apagar(
                                (byte)dispositivoEscrita.dispositivo.tipo_id,
                                dispositivoEscrita.dispositivo.tipo_id == (int)TipoDispositivo.SENHA ? dispositivoEscrita.dispositivo.senha : dispositivoEscrita.dispositivo.serial,
                                (dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_BIOMETRIA && dispositivoEscrita.dispMod.equipamento_dispositivo_id != null) ? dispositivoEscrita.dispMod.equipamento_dispositivo_id.ToString() : dispositivoEscrita.dispositivo.contador,
                                int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca),
                                ref waitManager
                            )) { waitManager.Wait(); };

                            // Because of the &&, the extra type-5 delete is only sent for RFID
                            // devices of condominium 1251. It uses the stored slot id when present
                            // and falls back to the contador otherwise.
                            if (GlobalVariables.ID_CONDOMINIO == 1251 && dispositivoEscrita.dispositivo.tipo_id == Constants.DISPOSITIVO_TIPO_RFID && guaritaController.apagar(
                                5,
                                dispositivoEscrita.dispositivo.serial,
                                dispositivoEscrita.dispMod.equipamento_dispositivo_id != null ? dispositivoEscrita.dispMod.equipamento_dispositivo_id.ToString() : dispositivoEscrita.dispositivo.contador,
                                int.Parse(dispositivoEscrita.dispositivo.unidade.nome_ca),
                                ref waitManager
                            )) { waitManager.Wait(); };
                        }
                    }
                    catch (Exception ex)
                    {
                        // The log keeps both the message and the stack trace of any failure for
                        // this device, including parse errors and missing records.
                        MiveMex.Support.LogManager.Add(guaritaController.GetGuarita(), LogTipo.ERRO, "Erro ao tentar gravar dispositivo: " + ex.Message + " ----- " + ex.StackTrace);

                        // Signals waitManager so it is released if the exception happened between
                        // a device call and its Wait.
                        waitManager.Set();

                        // Records the device/module operation again with false as the last
                        // argument, the value this file passes on every failure.
                        DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(db);
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false);

                        continue;
                    }
                    finally
                    {
                        // finally runs even after continue, so when sincronizar is true every
                        // device is synced, whether it was written, skipped or failed.
                        if (sincronizar)
                        {
                            SincronizarDispositivoModuloComWeb(dispositivoEscrita.dispMod, moduloId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends biometric devices to the IP biometric reader registered for moduloId, and does
        /// nothing when none is registered. Devices are handled one at a time with the same wait,
        /// catch and sync pattern as the guarita method.
        /// </summary>
        private static void EscreverDispositivosBiometriaNice(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var biometriaIpController = GlobalVariables.listBiometriaIpController.FirstOrDefault(x => x.GetBiometriaIp().ModuloId == moduloId);

            if (biometriaIpController == null)
            {
                return;
            }

            using (var db = new IntegradorDbContext())
            {
                foreach (var dispositivoEscrita in listaDispositivosEscrita)
                {
                    // Non-biometric devices are logged as a warning and flagged with false. This
                    // check sits outside the try, so these devices are never synced.
                    if (dispositivoEscrita.dispositivo.tipo_id != Constants.DISPOSITIVO_TIPO_BIOMETRIA)
                    {
                        MiveMex.Support.LogManager.Add(biometriaIpController.GetBiometriaIp(), LogTipo.ADVERTENCIA, "Tentativa de escrita de dispositivo de tipo inválido na biometria", DateTime.Now);

                        DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(db);
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false);

                        continue;
                    }

                    try
                    {

                        // The reader's user number comes from the serial. It is read as decimal
                        // when IP biometrics are off or no reader has CartaoVirtual, and as
                        // hexadecimal otherwise; for example, serial "1A" gives 26 in hex mode.
                        // Text that does not parse throws and is handled by the catch block.
                        uint numeroDispositivo;

                        if (!GlobalVariables.BiometriaIpAtiva() || !GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual))
                        {
                            numeroDispositivo = uint.Parse(dispositivoEscrita.dispositivo.serial);
                        }
                        else
                        {
                            numeroDispositivo = uint.Parse(dispositivoEscrita.dispositivo.serial, System.Globalization.NumberStyles.HexNumber);
                        }

                        // Identifiers longer than 10 characters are cut to their first 9
                        // characters.
                        if (dispositivoEscrita.dispositivo.identificador.Length > 10)
                        {
                            dispositivoEscrita.dispositivo.identificador = dispositivoEscrita.dispositivo.identificador.Substring(0, 9);
                        }

                        if (dispositivoEscrita.dispMod.ultima_operacao == "I" || dispositivoEscrita.dispMod.ultima_operacao == "U")
                        {
                            MiveMex.Support.LogManager.Add(biometriaIpController.GetBiometriaIp(), LogTipo.INFO, "Tentando gravar dispositivo na biometria com ip " + biometriaIpController.GetBiometriaIp().Ip + "...", DateTime.Now);
                            uint cartaoNumero;
                            // The card number prefers cartao_numero, which is always parsed as
                            // decimal. Without it, the serial is used, parsed as decimal or as hex
                            // depending on the same mode check as the user number.
                            if (!GlobalVariables.BiometriaIpAtiva() || !GlobalVariables.listBiometrias.Any(x => x.CartaoVirtual))
                            {
                                cartaoNumero = uint.Parse(!string.IsNullOrWhiteSpace(dispositivoEscrita.dispositivo.cartao_numero) ? dispositivoEscrita.dispositivo.cartao_numero : dispositivoEscrita.dispositivo.serial);
                            }
                            else
                            {
                                cartaoNumero = !string.IsNullOrWhiteSpace(dispositivoEscrita.dispositivo.cartao_numero) ? uint.Parse(dispositivoEscrita.dispositivo.cartao_numero) : uint.Parse(dispositivoEscrita.dispositivo.serial, System.Globalization.NumberStyles.HexNumber);
                            }
                            // The user record is created before its fingerprints. Each call is
                            // followed by Wait so the fingerprints are sent only after the user
                            // write completes.
                            biometriaIpController.CadastrarUsuario(
                                numeroDispositivo,
                                dispositivoEscrita.dispositivo.senha,
                                cartaoNumero,
                                dispositivoEscrita.dispositivo.identificador,
                                ref waitManager
                            );
                            waitManager.Wait();

                            // Fingerprint slot 1 and slot 2 are each written only when their
                            // template is non-null. A device with no templates still gets its user
                            // record.
                            if ((byte)dispositivoEscrita.dispositivo.tipo_id == 5 && dispositivoEscrita.dispositivo.fingerprint1 != null)
                            {
                                biometriaIpController.SalvarDigital(
                                    numeroDispositivo,
                                    1,
                                    dispositivoEscrita.dispositivo.fingerprint1,
                                    ref waitManager);
                                waitManager.Wait();
                            }

                            if ((byte)dispositivoEscrita.dispositivo.tipo_id == 5 && dispositivoEscrita.dispositivo.fingerprint2 != null)
                            {
                                biometriaIpController.SalvarDigital(
                                    numeroDispositivo,
                                    2,
                                    dispositivoEscrita.dispositivo.fingerprint2,
                                    ref waitManager);
                                waitManager.Wait();
                            }
                        }
                        else if (dispositivoEscrita.dispMod.ultima_operacao == "D")
                        {
                            // Deletion removes the user by the same number used for writing,
                            // passing 255 as given.
                            biometriaIpController.DeletarDadosUsuario(
                                 numeroDispositivo,
                                 255,
                                ref waitManager
                            );
                            waitManager.Wait();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Failures are logged with message and stack trace, waitManager is
                        // released, and the module record is flagged with false before moving on.
                        MiveMex.Support.LogManager.Add(biometriaIpController.GetBiometriaIp(), LogTipo.ERRO, "Erro ao tentar gravar dispositivo: " + ex.Message + " ----- " + ex.StackTrace);

                        waitManager.Set();

                        DispositivoModuloRepository dispositivoModuloRepository = new DispositivoModuloRepository(db);
                        dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoEscrita.dispMod.dispositivo_id_local, dispositivoEscrita.dispMod.modulo_id, dispositivoEscrita.dispMod.ultima_operacao, false);

                        continue;
                    }
                    finally
                    {
                        // As in the guarita method, the sync runs in finally for every biometric
                        // device that entered the try.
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
