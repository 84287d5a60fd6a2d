using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using System.Collections.Generic;
using System.Linq;

namespace Integrador.Controller
{
    public static partial class AuditoriaController
    {
        /// <summary>
        /// Active modules of this condominium that keep pre-registered visitors (a pre-registration margin is set).
        /// </summary>
        private static List<Modulo> GetModulosPreCadastradosAtual()
        {
            using (var dbContext = new IntegradorDbContext())
            {
                return dbContext.Modulo.Where(x => x.ativo && x.condominio_id == GlobalVariables.ID_CONDOMINIO && x.pre_cadastro_margem != null).ToList();
            }
        }

        /// <summary>
        /// What the system holds for the module: every active credential whose last operation on the module is an
        /// insert or update (status 4 left out), with the user id the module knows its holder by, the id the
        /// equipment knows the credential by and, on a COM5R, the fingerprint template.
        /// </summary>
        private static List<DispositivoAuditoria> GetDispFromSystem(Modulo modulo)
        {
            return GetDispSistema(modulo, false);
        }

        /// <summary>
        /// As GetDispFromSystem, for the pre-registered visitors' credentials only.
        /// </summary>
        private static List<DispositivoAuditoria> GetDispPreCadastroFromSytem(Modulo modulo)
        {
            return GetDispSistema(modulo, true);
        }

        private static List<DispositivoAuditoria> GetDispSistema(Modulo modulo, bool somentePreCadastro)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var entradas = (from dispMod in dbContext.DispositivoModulo
                                join disp in dbContext.Dispositivo on dispMod.dispositivo_id_local equals disp.id_local
                                where dispMod.modulo_id == modulo.modulo && disp.ativo && dispMod.status != 4
                                      && (dispMod.ultima_operacao == "I" || dispMod.ultima_operacao == "U")
                                      && (!somentePreCadastro || disp.pre_cadastrado)
                                select new { disp, dispMod.equipamento_dispositivo_id, unidade = disp.unidade }).ToList();

                // o usuário da pessoa no próprio módulo antes do seu usuário sem módulo
                var usuarios = dbContext.MoradorModulo.Where(x => x.modulo_id == modulo.modulo || x.modulo_id == null).ToList().OrderBy(x => x.modulo_id == null).ToList();

                var lista = entradas.Select(x =>
                {
                    var disp = x.disp;
                    var usuario = usuarios.FirstOrDefault(u => (disp.morador_id_local != null && u.morador_id_local == disp.morador_id_local)
                        || (disp.visitante_id_local != null && u.visitante_id_local == disp.visitante_id_local)
                        || (disp.autorizacao_acesso_id_local != null && u.autorizacao_acesso_id_local == disp.autorizacao_acesso_id_local));
                    int unidadeCa;
                    int.TryParse(x.unidade?.nome_ca, out unidadeCa);
                    return new DispositivoAuditoria
                    {
                        dispositivo_id_local = disp.id_local,
                        id_local_dono_dispositivo = disp.morador_id_local ?? disp.visitante_id_local ?? disp.autorizacao_acesso_id_local ?? 0,
                        tipo_dono = disp.morador_id_local != null ? DispositivoAuditoriaDono.MORADOR
                            : disp.visitante_id_local != null ? DispositivoAuditoriaDono.VISITANTE : DispositivoAuditoriaDono.AUTORIZACAO_ACESSO,
                        user_id = usuario?.userid,
                        nome = disp.identificador,
                        foto = GaleriaRepository.GetImagePath(disp.morador_id_local, disp.visitante_id_local, disp.autorizacao_acesso_id_local, true),
                        tipo_id = disp.tipo_id,
                        serial = disp.serial,
                        dispositivoId_web = disp.dispositivo,
                        identificador_equipamento_id = x.equipamento_dispositivo_id,
                        unidade_id = x.unidade?.unidade ?? 0,
                        bloco_id = x.unidade?.bloco_id ?? 0,
                        unidade_ca = unidadeCa,
                        unidade_tipo = x.unidade?.tipo
                    };
                }).ToList();
                GetIdentificadorEquipamentoId(modulo, ref lista);
                GetTemplateBiometria(modulo, ref lista);
                return lista;
            }
        }
    }
}
