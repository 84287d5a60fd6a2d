using Integrador.Connectivity.SignalR.Hub;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Linq;
using Dispositivo = MiveMex.DB.Model.Dispositivo;
using DispositivoModulo = MiveMex.DB.Model.DispositivoModulo;
using Modulo = MiveMex.DB.Model.Modulo;
using MoradorModulo = MiveMex.DB.Model.MoradorModulo;

namespace Integrador.Controller
{
    public static partial class DispositivoController
    {
        /// <summary>
        /// Module types whose credentials are written by this class, each by its own writer.
        /// </summary>
        private static readonly int[] TIPOS_MODULO_ESCRITA = { 1, 10, 40, 110, 130, 204 };

        /// <summary>
        /// Module types whose credentials the service writes (ZKTeco terminals, Alphadigi cameras).
        /// </summary>
        private static readonly int[] TIPOS_MODULO_ESCRITA_SERVICO = { 203, 205 };

        /// <summary>
        /// Writes the pending credential entries to their modules: every pending entry, or only those of one
        /// credential. Each module's entries go to the writer of the module's type, one module after another;
        /// _syncLock keeps two calls from writing the same entries at once and guards dispositivosEscritaService.
        /// </summary>
        public static void EscreverDispositivos(int? dispositivoIdLocal = null, bool sincronizar = false)
        {
            lock (_syncLock)
            {
                try
                {
                    // Entries that failed are retried once their last attempt is three minutes old.
                    var dataMin = DateTime.Now.AddSeconds(-(3 * 60));
                    List<Modulo> modulos;
                    using (var db = new IntegradorDbContext())
                    {
                        modulos = db.Modulo.Where(mod => mod.condominio_id == GlobalVariables.ID_CONDOMINIO && mod.ativo
                            && mod.modulo_tipo_id != null && TIPOS_MODULO_ESCRITA.Contains(mod.modulo_tipo_id.Value)).ToList();
                    }

                    var dispositivosEscrita = GetDispositivoEscrita(dataMin, modulos.Select(x => x.modulo).ToList(), dispositivoIdLocal);

                    // ZKTeco terminals and Alphadigi cameras are written by the service: the ids of their pending
                    // credentials are handed to it (the pipe server gives them out on request).
                    List<int> modulosServico;
                    using (var db = new IntegradorDbContext())
                    {
                        modulosServico = db.Modulo.Where(mod => mod.condominio_id == GlobalVariables.ID_CONDOMINIO && mod.ativo
                            && mod.modulo_tipo_id != null && TIPOS_MODULO_ESCRITA_SERVICO.Contains(mod.modulo_tipo_id.Value)).Select(mod => mod.modulo).ToList();
                    }
                    if (modulosServico.Any())
                    {
                        foreach (var id in GetDispositivoEscrita(dataMin, modulosServico, dispositivoIdLocal).Select(x => x.dispositivo.id_local).Distinct())
                        {
                            if (!dispositivosEscritaService.Contains(id))
                                dispositivosEscritaService.Add(id);
                        }
                    }
                    foreach (var modulo in modulos)
                    {
                        var listDispositivoEscrita = dispositivosEscrita.Where(x => x.dispMod.modulo_id == modulo.modulo).ToList();
                        if (!listDispositivoEscrita.Any())
                            continue;
                        try
                        {
                            switch (modulo.modulo_tipo_id)
                            {
                                case 1:
                                    if (GlobalVariables.ModuloGuaritaAtivo())
                                        EscreverDispositivosGuarita(listDispositivoEscrita, modulo.modulo, GetModuloEscrita(modulo.modulo), sincronizar);
                                    break;
                                case 10:
                                    if (GlobalVariables.BiometriaIpAtiva())
                                        EscreverDispositivosBiometriaNice(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                                case 40:
                                    if (GlobalVariables.ControlIdAtiva())
                                        EscreverDispositivosControlId(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                                case 110:
                                    // Plates (tipo_id 9) are not written to facial terminals.
                                    if (GlobalVariables.HikvisionFacialAtivo())
                                        EscreverDispositivosHikvision(listDispositivoEscrita.Where(x => x.dispositivo.tipo_id != 9).ToList(), modulo.modulo, sincronizar);
                                    break;
                                case 130:
                                    if (GlobalVariables.IntelbrasFacialAtivo())
                                        EscreverDispositivosIntelbrasBioT(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                                case 204:
                                    if (GlobalVariables.XpeIntelbrasAtivo())
                                        EscreverDispositivosXPE(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                            }
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace);
                        }
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace);
                }
            }
        }

        /// <summary>
        /// The pending entries of the given modules, with their credential and the person's user on the module
        /// (null when the module has none). Without a credential id, an entry already tried is taken again only
        /// once its last attempt is older than dataMin; a credential id takes its entries at once.
        /// </summary>
        private static List<DispositivoEscrita> GetDispositivoEscrita(DateTime dataMin, List<int> modulosIds, int? dispositivoIdLocal)
        {
            using (var db = new IntegradorDbContext())
            {
                int pendente = (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE;
                var consulta = db.DispositivoModulo.Include("dispositivo")
                    .Where(dm => modulosIds.Contains(dm.modulo_id) && dm.status == pendente);
                if (dispositivoIdLocal != null)
                    consulta = consulta.Where(dm => dm.dispositivo_id_local == dispositivoIdLocal);
                else
                    consulta = consulta.Where(dm => dm.numero_tentativas == 0 || dm.dt_update == null || dm.dt_update <= dataMin);

                return consulta.ToList().Select(dm => new DispositivoEscrita
                {
                    dispMod = dm,
                    dispositivo = dm.dispositivo,
                    dispositivoControlId = GetMoradorModulo(db, dm.dispositivo, dm.modulo_id)
                }).ToList();
            }
        }

        private static MoradorModulo GetMoradorModulo(IntegradorDbContext db, Dispositivo dispositivo, int moduloId)
        {
            if (dispositivo.morador_id_local != null)
                return db.MoradorModulo.FirstOrDefault(x => x.modulo_id == moduloId && x.morador_id_local == dispositivo.morador_id_local);
            if (dispositivo.visitante_id_local != null)
                return db.MoradorModulo.FirstOrDefault(x => x.modulo_id == moduloId && x.visitante_id_local == dispositivo.visitante_id_local);
            if (dispositivo.autorizacao_acesso_id_local != null)
                return db.MoradorModulo.FirstOrDefault(x => x.modulo_id == moduloId && x.autorizacao_acesso_id_local == dispositivo.autorizacao_acesso_id_local);
            return null;
        }

        /// <summary>
        /// The module's receivers, outputs and the groups each output lets through, as the gatehouse writer
        /// matches them against the credential's group.
        /// </summary>
        private static List<ModuloEscrita> GetModuloEscrita(int moduloId)
        {
            using (var db = new IntegradorDbContext())
            {
                return (from mod in db.Modulo
                        join rec in db.Receptor on mod.modulo equals rec.modulo_id
                        join recSai in db.ReceptorSaida on rec.receptor equals recSai.receptor_id
                        join recSaiGrupo in db.ReceptorSaidaGrupo on recSai.receptor_saida equals recSaiGrupo.receptor_saida_id
                        where mod.modulo == moduloId && recSai.ativo
                        select new { mod, rec, recSai, recSaiGrupo }).ToList()
                        .Select(x => new ModuloEscrita { mod = x.mod, rec = x.rec, recSai = x.recSai, recSaiGrupo = x.recSaiGrupo }).ToList();
            }
        }

        /// <summary>
        /// Queues the credential for writing on the modules it belongs to: those whose active outputs let its
        /// group through, plus the extra modules chosen for it (listModulosIdsIntegracao), or only moduloId
        /// when given. An inactive, expired or excluded credential is queued for deletion ("D") on the modules
        /// that hold it (whose last operation is not a deletion); a module it no longer belongs to gets "D" too.
        /// </summary>
        public static void GerenciarDispositivoModulo(int dispositivoIdLocal, bool excluir, int? moduloId = null, List<int> listModulosIdsIntegracao = null)
        {
            try
            {
                using (var db = new IntegradorDbContext())
                {
                    var dispositivo = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    if (dispositivo == null)
                        return;

                    var modulosGrupo = (from recSaiGrupo in db.ReceptorSaidaGrupo
                                        join recSai in db.ReceptorSaida on recSaiGrupo.receptor_saida_id equals recSai.receptor_saida
                                        join rec in db.Receptor on recSai.receptor_id equals rec.receptor
                                        join mod in db.Modulo on rec.modulo_id equals mod.modulo
                                        where recSaiGrupo.grupo_id == dispositivo.grupo_id && recSai.ativo && rec.ativo && mod.ativo
                                              && mod.modulo_tipo_id != null && (TIPOS_MODULO_ESCRITA.Contains(mod.modulo_tipo_id.Value) || TIPOS_MODULO_ESCRITA_SERVICO.Contains(mod.modulo_tipo_id.Value))
                                        select mod.modulo).Distinct().ToList();
                    var extras = (listModulosIdsIntegracao ?? new List<int>()).Where(x => !modulosGrupo.Contains(x)).ToList();
                    var destinos = modulosGrupo.Concat(extras).Where(x => moduloId == null || x == moduloId).ToList();

                    int removido = (int)MiveMex.Enumeration.DispositivoStatusEscrita.REMOVIDO;
                    var gravados = db.DispositivoModulo.Where(x => x.dispositivo_id_local == dispositivoIdLocal && x.status != removido && x.ultima_operacao != "D")
                        .Select(x => x.modulo_id).Distinct().ToList();

                    bool remover = excluir || !dispositivo.ativo || (dispositivo.dt_fim != null && dispositivo.dt_fim < DateTime.Now);
                    var repositorio = new DispositivoModuloRepository(db);
                    foreach (var destino in destinos)
                    {
                        if (remover && !gravados.Contains(destino))
                            continue;
                        string operacao = remover ? "D" : (gravados.Contains(destino) ? "U" : "I");
                        repositorio.InsertOrUpdate(dispositivoIdLocal, destino, operacao, dispositivo.dispositivo, extras.Contains(destino));
                    }
                    if (moduloId == null)
                    {
                        foreach (var antigo in gravados.Where(x => !destinos.Contains(x)))
                        {
                            repositorio.InsertOrUpdate(dispositivoIdLocal, antigo, "D", dispositivo.dispositivo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERROR, "Erro ao gerenciar os módulos do dispositivo " + dispositivoIdLocal + ": " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Deactivates the credential, queues its deletion on every module that holds it and has it written.
        /// </summary>
        public static void ExcluirDispositivo(int dispositivoIdLocal)
        {
            using (var db = new IntegradorDbContext())
            {
                var dispositivo = db.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                if (dispositivo == null)
                    return;
                dispositivo.ativo = false;
                dispositivo.dt_update = DateTime.Now;
                dispositivo.sincronizado = false;
                db.SaveChanges();
            }
            GerenciarDispositivoModulo(dispositivoIdLocal, true);
            IntegradorHub.EscreverDispositivo(dispositivoIdLocal);
        }
    }
}
