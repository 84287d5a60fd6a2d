/*
 * Keeps the per-module write state of each device credential in `DispositivoModulo` rows, tracking
 * whether a write is pending, done or failed. `InsertOrUpdate` queues a write by resetting or
 * creating one row per device and module. The two `AtualizarDispositivoModulo` overloads record
 * the outcome, either by local device id or by matching a serial or password reported back.
 * `BuscarStatusDispositivoModulo` lists a device's live rows for active modules. Most methods open
 * and save their own `IntegradorDbContext` rather than the injected one, so each call commits on
 * its own.
 */
namespace MiveMex.DB.Repository
{
    using MiveMex.DB.Model;
    using MiveMex.DB.Utility;
    using MiveMex.Support;
    using System;
    using System.Collections.Generic;
    using System.Data.Entity;
    using System.Linq;

    public class DispositivoModuloRepository : BaseRepository<DispositivoModulo>
    {
        public DispositivoModuloRepository(IntegradorDbContext dbContext) : base(dbContext)
        {
        }
        /// <summary>
        /// Records the result of a write attempt on the single PENDENTE row for this device and
        /// module; if there is no such row, nothing changes. It uses its own context, so the save
        /// at the end does not include changes pending in the repository's injected context.
        /// </summary>
        public void AtualizarDispositivoModulo(int dispositivoIdLocal, int moduloId, string comando, bool sucesso, int? erroId = null, string erroMensagem = null, bool marcarErro = false, int? idEquipamento = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var dispositivoModulo = dbContext.DispositivoModulo.FirstOrDefault(x => x.dispositivo_id_local == dispositivoIdLocal && x.modulo_id == moduloId && x.status == (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE);

                if (dispositivoModulo != null)
                {
                    // The status is chosen before the retry counter moves. If the limit were 3, a
                    // failure with 2 attempts keeps the row PENDENTE and then raises attempts to
                    // 3. The next failure sees 3 >= 3, sets ERRO and stops counting.
                    dispositivoModulo.status = sucesso
                                               ? (int)MiveMex.Enumeration.DispositivoModuloStatus.PROCESSADO
                                               : (dispositivoModulo.numero_tentativas >= GlobalVariables.MaxTentativasEscritaDispositivo)
                                                   ? (int)MiveMex.Enumeration.DispositivoModuloStatus.ERRO
                                                   : (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE;

                    if (sucesso)
                    {
                        // Only an "I" or "U" command marks the data as saved on the module, so a
                        // successful delete leaves `salvo_modulo` false. The save timestamp is
                        // still set.
                        dispositivoModulo.salvo_modulo = comando == "I" || comando == "U";
                        dispositivoModulo.dt_salvo_modulo = DateTime.Now;
                    }
                    else if (marcarErro)
                    {
                        // Overrides the retry decision above, so the row ends in ERRO however many
                        // attempts remain.
                        dispositivoModulo.status = (int)MiveMex.Enumeration.DispositivoModuloStatus.ERRO;
                    }
                    else if (dispositivoModulo.numero_tentativas < GlobalVariables.MaxTentativasEscritaDispositivo)
                    {
                        dispositivoModulo.numero_tentativas++;
                    }
                    // A device error code is passed through `GetErroGeral` according to the
                    // module's type. If the module is missing, the code is stored untranslated and
                    // only a log entry is written.
                    if (erroId != null)
                    {
                        var modulo = dbContext.Modulo.FirstOrDefault(x => x.modulo == moduloId);
                        if (modulo != null)
                        {
                            erroId = GetErroGeral((MiveMex.Enumeration.ModuloTipo)modulo.modulo_tipo_id.Value, erroId.Value);
                        }
                        else
                        {
                            LogManager.Add(null, Enumeration.LogTipo.ERRO, "Erro ao atualizar relacionamento entre credencial e equipamento: Módulo não encontrado");
                        }
                    }
                    // These fields are written on success too, so a successful call with no error
                    // arguments clears any earlier error. `sincronizado` is reset on every update.
                    dispositivoModulo.erro_id = erroId;
                    dispositivoModulo.erro_mensagem = erroMensagem;
                    dispositivoModulo.dt_update = DateTime.Now;
                    dispositivoModulo.sincronizado = false;
                    // A null `idEquipamento` leaves any stored equipment link unchanged rather
                    // than clearing it.
                    if(idEquipamento != null)
                    {
                        dispositivoModulo.equipamento_dispositivo_id = idEquipamento;
                    }
                    dbContext.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Resolves a device from what the hardware reported and forwards to the id-based overload
        /// above. That overload is called without `idEquipamento`, so the equipment link is left as
        /// is.
        /// </summary>
        public void AtualizarDispositivoModulo(int condominioId, int? condPaiId, int tipoId, string serial, int moduloId, string comando, bool sucesso, int? erroId = null, string erroMensagem = null, bool marcarErro = false)
        {
            // Parses the serial as hexadecimal, so "1A" gives 26. A serial with non-hex characters
            // does not take part in the userid route below.
            long serialLong;
            bool serialHexValido = long.TryParse(serial, System.Globalization.NumberStyles.HexNumber, System.Globalization.CultureInfo.InvariantCulture, out serialLong);
            string serialHex = "";
            int serialNumber = 0;
            // A decimal serial is also tried in lowercase hex with at least two digits. For
            // example, "26" gives "1a" and "5" gives "05". A non-numeric serial leaves this empty.
            if (Int32.TryParse(serial, out serialNumber))
            {
                serialHex = serialNumber.ToString("x2");
            }
            
            using (var dbContext = new IntegradorDbContext())
            {
                // A device matches in any of four ways, all within the condominium. Its serial
                // equals the reported one, ignoring case. Its serial equals the hex form. It is a
                // Control iD biometric device whose resident's first `userid` equals the serial
                // read as hex and written in decimal, so "1A" matches userid "26". Or it is a
                // password device whose `senha` equals the serial. It must also have a PENDENTE
                // row for this module, and be active or have a last operation of "D". With no
                // match, `disp` is 0 and is passed on as is.
                int disp = dbContext.Dispositivo.WhereCondominioId(condominioId, condPaiId, null)
                    .Where(x => ((x.tipo_id == tipoId && x.serial.ToUpper() == serial.ToUpper()) || (x.tipo_id == tipoId && x.serial.ToUpper() == serialHex.ToUpper()) || (serialHexValido && x.tipo_id == (int)Enumeration.TipoDispositivo.BIOMETRIA && x.grupo.equipamento_fabricante == (int)Enumeration.EquipamentoFabricante.CONTROL_ID && dbContext.MoradorModulo.Where(y => y.morador_id_local == x.morador_id_local).Select(y => y.userid).FirstOrDefault() == serialLong.ToString()) || (x.tipo_id == (int)Enumeration.TipoDispositivo.SENHA && serial.ToUpper() == x.senha.ToUpper())) && dbContext.DispositivoModulo.Any(dispMod => dispMod.dispositivo_id_local == x.id_local && dispMod.modulo_id == moduloId && dispMod.status == (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE && (x.ativo || dispMod.ultima_operacao == "D"))).Select(x => x.id_local).FirstOrDefault();
                AtualizarDispositivoModulo(disp, moduloId, comando, sucesso, erroId, erroMensagem, marcarErro);
            }
        }
        /// <summary>
        /// Queues a write of the device to the module. It leaves exactly one non-removed row for
        /// the pair, reset to a fresh state with zero attempts and no error. `dispositivo` is used
        /// only when a new row is created.
        /// </summary>
        public void InsertOrUpdate(int dispositivoIdLocal, int modulo, string operacao, int? dispositivo = null, bool extra = false, Enumeration.DispositivoStatusEscrita? status = null)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                // `mod` is dereferenced when a row has to be created, so the module must exist in
                // that case.
                var mod = dbContext.Modulo.FirstOrDefault(x => x.modulo == modulo);
                var dispConsulta = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);

                var lstDispositivoModulo = dbContext.DispositivoModulo.Where(x => x.dispositivo_id_local == dispositivoIdLocal && x.modulo_id == modulo && x.status != (int)Enumeration.DispositivoStatusEscrita.REMOVIDO).ToList();

                DispositivoModulo dispositivoModulo = null;

                // A single existing row is reused. When several are found, all are marked REMOVIDO
                // and saved first, and a new row is then created, so duplicates collapse to one.
                if (lstDispositivoModulo.Count == 1)
                {
                    dispositivoModulo = lstDispositivoModulo.FirstOrDefault();
                }
                else if (lstDispositivoModulo.Count > 1)
                {
                    foreach (var dm in lstDispositivoModulo)
                    {
                        dm.status = (int)Enumeration.DispositivoStatusEscrita.REMOVIDO;
                        dm.sincronizado = false;
                    }
                    dbContext.SaveChanges();
                }

                if (dispositivoModulo == null)
                {
                    dispositivoModulo = new DispositivoModulo();
                    dispositivoModulo.modulo_id = modulo;
                    dispositivoModulo.modulo_id_local = mod.id_local;
                    dispositivoModulo.dispositivo_id_local = dispositivoIdLocal;
                    dispositivoModulo.dispositivo_id = dispositivo;
                }
                dispositivoModulo.salvo_modulo = false;
                // With no `status` given, the row becomes PENDENTE, which is the state the update
                // methods above look for.
                if (status.HasValue)
                {
                    dispositivoModulo.status = (int)status.Value;
                }
                else
                {
                    dispositivoModulo.status = (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE;
                }
                dispositivoModulo.ultima_operacao = operacao;
                dispositivoModulo.numero_tentativas = 0;
                dispositivoModulo.sincronizado = false;
                dispositivoModulo.erro_id = null;
                dispositivoModulo.erro_mensagem = null;
                dispositivoModulo.extra = extra;
                // A zero `id_local` means the row was created here and is not yet in the database,
                // so it gets an insert date and is added. A reused row only gets an update date.
                if (dispositivoModulo.id_local == 0)
                {
                    dispositivoModulo.dt_insert = DateTime.Now;
                    dbContext.DispositivoModulo.Add(dispositivoModulo);
                }
                else
                {
                    dispositivoModulo.dt_update = DateTime.Now;
                }
                dbContext.SaveChanges();
            }
        }

        /// <summary>
        /// Turns a device error code into the code stored on the row, based on the module type.
        /// Every branch returns the input unchanged except `HIKVISION_FACIAL`, which maps 200 to 2,
        /// 202 to 11 and 203 to 12. For example, a Hikvision facial module reporting 202 stores 11.
        /// Any other value, for any type, passes through as is.
        /// </summary>
        private int GetErroGeral(MiveMex.Enumeration.ModuloTipo moduloTipo, int facialErro)
        {
            switch (moduloTipo)
            {
                case MiveMex.Enumeration.ModuloTipo.GUARITA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.BIOMETRIA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.CATRACA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.SERVIDOR:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.CONTROLADORA_CONTROLID:
                    switch (facialErro)
                    {
                        case 1:
                            return 1;
                        case 2:
                            return 2;
                        case 3:
                            return 3;
                        case 4:
                            return 4;
                        case 5:
                            return 5;
                        case 6:
                            return 6;
                        case 7:
                            return 7;
                        case 8:
                            return 8;
                        case 9:
                            return 9;
                        case 10:
                            return 10;
                        default:
                            return facialErro;
                    }
                case MiveMex.Enumeration.ModuloTipo.IMPRESSORA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.LEITOR_COD_BARRAS:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.ACURA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.INTELBRAS_CAMERA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.INTELBRAS_BIOMETRIA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.INTELBRAS_CONTROLADORA:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL:
                    switch (facialErro)
                    {
                        case 200:
                            return 2;
                        case 202:
                            return 11;
                        case 203:
                            return 12;
                        default:
                            return facialErro;
                    }
                case MiveMex.Enumeration.ModuloTipo.ARQUIVO:
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.INTELBRAS_FACIAL:
                    if (facialErro == 1)
                        return 1;
                    return facialErro;
                case MiveMex.Enumeration.ModuloTipo.VIRDI_BIOMETRIA:
                case MiveMex.Enumeration.ModuloTipo.VIRDI_CONTROLADORA:
                case MiveMex.Enumeration.ModuloTipo.MOTOROLA_CAMERA:
                case MiveMex.Enumeration.ModuloTipo.INTELBRAS_MIP1000:
                default:
                    return facialErro;
            }
        }

        /// <summary>
        /// Reads through the caller's context and saves nothing. It returns the device's
        /// non-removed rows whose module is active in the given condominium, narrowed to
        /// `filtro_modulos` when that list is non-empty.
        /// </summary>
        public List<DispositivoModulo> BuscarStatusDispositivoModulo(int dispositivoIdLocal, IntegradorDbContext dbContext, object id_cond, object cond_pai, List<int> filtro_modulos = null)
        {
            // The device's `ativo` and `dt_fim` values are read here and used as fixed values
            // inside the query below. An inactive device therefore yields an empty list.
            var dispConsulta = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
            var modulos = dbContext.Modulo.WhereCondominioId(id_cond, cond_pai, id_cond).Where(m => m.ativo == true);
            if (filtro_modulos != null && filtro_modulos.Any())
                modulos = modulos.Where(x => filtro_modulos.Contains(x.modulo));

            var dispositivoModulos = (from disMod in dbContext.DispositivoModulo join m in modulos on disMod.modulo_id equals m.modulo
                                      where disMod.dispositivo_id_local == dispositivoIdLocal
                                      && disMod.status != (int)Enumeration.DispositivoStatusEscrita.REMOVIDO
                                      && dispConsulta.ativo
                                      /*E a credencial ainda estiver no período válido*/
                                      && (dispConsulta.dt_fim != null && dispConsulta.dt_fim >= DateTime.Now 
                                          ? (disMod.ultima_operacao.ToLower() == "i" || disMod.ultima_operacao.ToLower() == "u")
                                          : true)
                                      select disMod).ToList();

            return dispositivoModulos;
        }

        /// <summary>
        /// Finds the block of the unit linked to the device. A resident's device uses its own
        /// `unidade_id`. A visitor uses the unit of its last visit. An access authorization uses
        /// its unit. It returns null when none of these gives a unit.
        /// </summary>
        private int? getBlocoId(ref IntegradorDbContext dbContext, Dispositivo disp)
        {
            int? blocoId = null;
            if (disp.morador_id_local != null)
            {
                // For a resident, the device's `unidade_id` is used directly, even if it is null.
                // In that case the query simply finds no row and the result stays null.
                blocoId = dbContext.Unidade.Where(x => x.unidade == disp.unidade_id).Select(x => x.bloco_id).FirstOrDefault();
            }
            else
            {
                int? unidadeId = null;
                if (disp.visitante_id_local != null)
                {
                    unidadeId = dbContext.Visitante.Where(x => x.id_local == disp.visitante_id_local).Select(x => x.ultima_visita_unidade_id).FirstOrDefault();
                }
                else if (disp.autorizacao_acesso_id_local != null)
                {
                    unidadeId = dbContext.AutorizacaoAcesso.Where(x => x.id_local == disp.autorizacao_acesso_id_local).Select(x => x.unidade_id).FirstOrDefault();
                }
                if (unidadeId != null)
                {
                        // A unit that is not found yields the default of `bloco_id`, which is null
                        // when that column is nullable.
                        blocoId = dbContext.Unidade.Where(x => x.unidade == unidadeId).Select(x => x.bloco_id).FirstOrDefault();
                }
            }
            return blocoId;
        }
    }
}
