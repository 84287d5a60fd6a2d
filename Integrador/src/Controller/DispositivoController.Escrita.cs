using Integrador.Connectivity.SignalR.Hub;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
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
        private static readonly int[] TIPOS_MODULO_ESCRITA = { 1, 10, 40, 100, 101, 102, 110, 130, 140, 141, 160, 180, 204 };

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
                                case 100:
                                    // The controller keeps cards.
                                    if (GlobalVariables.IntelbrasControladoraAtiva())
                                        EscreverDispositivosIntelbrasControladora(listDispositivoEscrita.Where(x => x.dispositivo.tipo_id == (int)TipoDispositivo.CARTAO || x.dispositivo.tipo_id == (int)TipoDispositivo.TAG_PASSIVA).ToList(), modulo.modulo, sincronizar);
                                    break;
                                case 101:
                                    // The panel keeps passwords and cards (as tags).
                                    if (GlobalVariables.IntelbrasMip1000Ativo())
                                        EscreverDispositivosMip1000(listDispositivoEscrita.Where(x => x.dispositivo.tipo_id == (int)TipoDispositivo.SENHA || x.dispositivo.tipo_id == (int)TipoDispositivo.CARTAO || x.dispositivo.tipo_id == (int)TipoDispositivo.TAG_PASSIVA).ToList(), modulo.modulo, sincronizar);
                                    break;
                                case 102:
                                    // The controller keeps cards and fingerprints.
                                    if (GlobalVariables.IntelbrasCt3000Ativo())
                                        EscreverDispositivosCt3000(listDispositivoEscrita.Where(x => x.dispositivo.tipo_id == (int)TipoDispositivo.CARTAO || x.dispositivo.tipo_id == (int)TipoDispositivo.TAG_PASSIVA || x.dispositivo.tipo_id == (int)TipoDispositivo.BIOMETRIA).ToList(), modulo.modulo, sincronizar);
                                    break;
                                case 110:
                                    // Plates (tipo_id 9) are not written to facial terminals.
                                    if (GlobalVariables.HikvisionFacialAtivo())
                                        EscreverDispositivosHikvision(listDispositivoEscrita.Where(x => x.dispositivo.tipo_id != Constants.DISPOSITIVO_TIPO_LOCACAO).ToList(), modulo.modulo, sincronizar);
                                    break;
                                case 130:
                                    if (GlobalVariables.IntelbrasFacialAtivo())
                                        EscreverDispositivosIntelbrasBioT(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                                case 140:
                                case 141:
                                    if (GlobalVariables.VirdiModuloAtivo())
                                        EscreverDispositivosVirdi(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                                case 160:
                                    if (GlobalVariables.ForAcessoAtivo() && GlobalVariables.forAcessoController != null)
                                        EscreverDispositivosForAcesso(listDispositivoEscrita, modulo.modulo, sincronizar);
                                    break;
                                case 180:
                                    if (GlobalVariables.BravasControladoraAtivo())
                                        EscreverDispositivosBravas(listDispositivoEscrita, modulo.modulo, sincronizar);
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
        /// (else the person's user without a module; null when neither). Without a credential id, an entry already tried is taken again only
        /// once its last attempt is older than dataMin; a credential id takes its entries at once.
        /// </summary>
        private static List<DispositivoEscrita> GetDispositivoEscrita(DateTime dataMin, List<int> modulosIds, int? dispositivoIdLocal)
        {
            using (var db = new IntegradorDbContext())
            {
                int pendente = (int)MiveMex.Enumeration.DispositivoModuloStatus.PENDENTE;
                // os escritores leem a unidade e o visitante da credencial depois que o contexto fecha
                var consulta = db.DispositivoModulo.Include("dispositivo.unidade").Include("dispositivo.visitante")
                    .Where(dm => modulosIds.Contains(dm.modulo_id) && dm.status == pendente);
                if (dispositivoIdLocal != null)
                    consulta = consulta.Where(dm => dm.dispositivo_id_local == dispositivoIdLocal);
                else
                    consulta = consulta.Where(dm => dm.numero_tentativas == 0 || dm.dt_update == null || dm.dt_update <= dataMin);

                return consulta.ToList().Select(dm => new DispositivoEscrita
                {
                    dispMod = dm,
                    dispositivo = dm.dispositivo,
                    // o usuário da pessoa no próprio módulo (o MIP 1000 guarda os seus ids), senão o seu usuário sem módulo
                    dispositivoControlId = GetMoradorModulo(db, dm.dispositivo, dm.modulo_id) ?? GetMoradorModulo(db, dm.dispositivo, null)
                }).ToList();
            }
        }

        private static MoradorModulo GetMoradorModulo(IntegradorDbContext db, Dispositivo dispositivo, int? moduloId)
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
        /// The loop of the per-type writers below: each entry goes to escrever with one context and its repository.
        /// An exception is logged against the module and records the entry as failed; depois runs after each entry,
        /// then, with sincronizar, the entry goes to the web. escrever answers false to stop (module not connected).
        /// </summary>
        private static void EscreverEntradas(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar, IModulo modulo,
            Func<IntegradorDbContext, DispositivoModuloRepository, DispositivoEscrita, bool> escrever, Action<DispositivoEscrita> depois = null)
        {
            using (var db = new IntegradorDbContext())
            {
                var repositorio = new DispositivoModuloRepository(db);
                foreach (var escrita in listaDispositivosEscrita)
                {
                    try
                    {
                        if (!escrever(db, repositorio, escrita))
                            return;
                    }
                    catch (Exception ex)
                    {
                        LogManager.Add(modulo, LogTipo.ERRO, "Erro ao tentar gravar dispositivo: " + ex.Message + " ----- " + ex.StackTrace);
                        repositorio.AtualizarDispositivoModulo(escrita.dispMod.dispositivo_id_local, moduloId, escrita.dispMod.ultima_operacao, false);
                    }
                    finally
                    {
                        depois?.Invoke(escrita);
                        if (sincronizar)
                            SincronizarDispositivoModuloComWeb(escrita.dispMod, moduloId);
                    }
                }
            }
        }

        /// <summary>
        /// Writes the entries to the module's MIP 1000. The panel keeps one user per person (its id on the panel is
        /// the userid of the person's MoradorModulo for the module) holding the password, and each card as a tag of
        /// that user. The controller records the panel's answer on the entry, with the panel's id of the user or tag.
        /// </summary>
        private static void EscreverDispositivosMip1000(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var mip = GlobalVariables.listIntelbrasMip1000Controller?.FirstOrDefault(x => x.GetMip1000().ModuloId == moduloId);
            if (mip == null)
                return;

            EscreverEntradas(listaDispositivosEscrita, moduloId, sincronizar, mip.GetMip1000(), (db, repositorio, escrita) =>
            {
                var dispositivo = escrita.dispositivo;
                var dispMod = escrita.dispMod;
                // Operations on the MIP take turns with the audit's.
                mip.AddOperacaoNaFila(dispositivo.id_local);
                if (!mip.Conectado)
                {
                    LogManager.Add(mip.GetMip1000(), LogTipo.ALERTA, "Não foi possível executar escrita de dispositivos pois o modulo não estava conectado!");
                    return false;
                }
                mip.ObterPermissaoParaOperar(dispositivo.id_local);

                bool senha = dispositivo.tipo_id == (int)TipoDispositivo.SENHA;
                var unidade = db.Unidade.Include("bloco").FirstOrDefault(x => x.unidade == dispositivo.unidade_id);
                string nome = dispositivo.identificador ?? "", bloco = unidade?.bloco?.nome ?? "", apto = unidade?.nome ?? "";
                // read again: an earlier entry of the same person may have just given it a user
                int? usuarioMip = int.TryParse(GetMoradorModulo(db, dispositivo, moduloId)?.userid, out int id) ? id : (int?)null;
                var wait = NovoWaitManager();

                if (dispMod.ultima_operacao == "D")
                {
                    if (dispMod.equipamento_dispositivo_id == null)
                    {
                        // never reached the panel: nothing to delete
                        repositorio.AtualizarDispositivoModulo(dispMod.dispositivo_id_local, moduloId, "D", true);
                        return true;
                    }
                    if (senha)
                    {
                        // the password leaves the user, who stays on the panel with the person's tags
                        mip.ManutenirUsuarioAlterar(FlagMip1000.ALTERAR_RECURSO, dispMod.equipamento_dispositivo_id.Value, nome, bloco, apto, 0, 0, ref wait, "", 0);
                        repositorio.AtualizarDispositivoModulo(dispMod.dispositivo_id_local, moduloId, "D", wait.Wait());
                        return true;
                    }
                    mip.ManutenirTagExcluir(dispMod.equipamento_dispositivo_id.Value, ref wait, dispositivo.id_local);
                }
                else if (usuarioMip == null)
                {
                    // A person with no user on the panel gets one (holding the password when that is the credential).
                    SincronizarMip1000(mip);
                    mip.idUsuarioMip = 0;
                    mip.ManutenirUsuarioAlterar(FlagMip1000.INCLUIR_RECURSO, 0, nome, bloco, apto, 0, 0, ref wait, senha ? dispositivo.senha : "", senha ? dispositivo.id_local : 0);
                    if (!wait.Wait() || mip.idUsuarioMip == 0)
                    {
                        if (!senha)
                            repositorio.AtualizarDispositivoModulo(dispMod.dispositivo_id_local, moduloId, dispMod.ultima_operacao, false, null, "Não foi possível cadastrar o usuário no MIP 1000");
                        return true;
                    }
                    usuarioMip = mip.idUsuarioMip;
                    db.MoradorModulo.Add(new MoradorModulo(null, dispositivo.condominio_id, dispositivo.morador_id, dispositivo.morador_id_local, dispositivo.visitante_id, dispositivo.visitante_id_local,
                        usuarioMip.ToString(), DateTime.Now, DateTime.Now, false, null, moduloId, db.Modulo.Where(x => x.modulo == moduloId).Select(x => (int?)x.id_local).FirstOrDefault(),
                        dispositivo.autorizacao_acesso_id, dispositivo.autorizacao_acesso_id_local));
                    db.SaveChanges();
                    if (senha)
                        return true;
                    wait = NovoWaitManager();
                }
                else if (senha)
                {
                    mip.ManutenirUsuarioAlterar(FlagMip1000.ALTERAR_RECURSO, usuarioMip.Value, nome, bloco, apto, 0, 0, ref wait, dispositivo.senha, dispositivo.id_local);
                }
                if (!senha && dispMod.ultima_operacao != "D")
                {
                    // a new tag takes the id after the panel's tag count
                    bool incluir = dispMod.equipamento_dispositivo_id == null;
                    if (incluir)
                        SincronizarMip1000(mip);
                    mip.ManutenirTagAlterar(incluir ? FlagMip1000.INCLUIR_RECURSO : FlagMip1000.ALTERAR_RECURSO, dispMod.equipamento_dispositivo_id ?? 0, usuarioMip.Value, dispositivo.serial, dispositivo.id_local, ref wait);
                }
                if (!wait.Wait())
                    repositorio.AtualizarDispositivoModulo(dispMod.dispositivo_id_local, moduloId, dispMod.ultima_operacao, false, null, "Sem resposta do MIP 1000");
                return true;
            }, escrita => mip.RemoverOperacaoDaFila(escrita.dispositivo.id_local));
        }

        private static WaitManager NovoWaitManager()
        {
            var handle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
            return new WaitManager(ref handle, GlobalVariables.TEMPO_TIMEOUT_COMANDOS);
        }

        /// <summary>
        /// Reads the panel's counts: a new user or tag takes the id after them.
        /// </summary>
        private static void SincronizarMip1000(MiveMex.Controller.Intelbras.IntelbrasMip1000Controller mip)
        {
            var wait = NovoWaitManager();
            mip.VerificarSincronismo(ref wait);
            wait.Wait();
        }

        /// <summary>
        /// Writes the entries to the module's CT3000: the person as the controller's user (the userid of its
        /// MoradorModulo for the module, with the doors its group opens) and the card or fingerprint under it.
        /// A deletion removes the card or the fingerprints; the user stays.
        /// </summary>
        private static void EscreverDispositivosCt3000(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var ct3000 = GlobalVariables.listIntelbrasCt3000Controller?.FirstOrDefault(x => x.GetIntelbrasCt3000().ModuloId == moduloId);
            if (ct3000 == null)
                return;

            EscreverEntradas(listaDispositivosEscrita, moduloId, sincronizar, ct3000.GetIntelbrasCt3000(), (db, repositorio, escrita) =>
            {
                var dispositivo = escrita.dispositivo;
                var dispMod = escrita.dispMod;
                if (!ct3000.IsConnected())
                {
                    LogManager.Add(ct3000.GetIntelbrasCt3000(), LogTipo.ALERTA, "Não foi possível executar escrita de dispositivos pois o modulo não estava conectado!");
                    return false;
                }
                if (escrita.dispositivoControlId == null)
                {
                    MarcarErroMoradorModuloInexistente(db, escrita);
                    return true;
                }
                string userId = escrita.dispositivoControlId.userid;
                bool biometria = dispositivo.tipo_id == (int)TipoDispositivo.BIOMETRIA;
                bool sucesso;
                if (dispMod.ultima_operacao == "D")
                {
                    sucesso = biometria ? ct3000.DeletarBiometria(userId) : ct3000.ExcluirCartao(dispositivo.serial);
                }
                else
                {
                    sucesso = ct3000.InserirAlterarUsuario(dispositivo.identificador, userId, dispMod.ultima_operacao == "I", dispositivo.id_local, dispositivo.dt_inicio, dispositivo.dt_fim);
                    if (sucesso)
                    {
                        sucesso = biometria
                            ? ct3000.EscreverBiometria(userId, new[] { dispositivo.fingerprint1, dispositivo.fingerprint2 }.Where(x => x != null).ToList())
                            : ct3000.EscreverCartao(dispositivo.serial, userId);
                    }
                }
                repositorio.AtualizarDispositivoModulo(dispMod.dispositivo_id_local, moduloId, dispMod.ultima_operacao, sucesso);
                return true;
            });
        }

        /// <summary>
        /// The numbers of the module's outputs that let the credential's group through.
        /// </summary>
        private static int[] GetNumerosSaidas(List<ModuloEscrita> saidas, Dispositivo dispositivo)
        {
            return saidas.Where(x => x.recSaiGrupo.grupo_id == dispositivo.grupo_id).Select(x => x.recSai.numero).Distinct().ToArray();
        }

        /// <summary>
        /// Writes the entries to the ForAcesso server: each credential as a resident ("matriculado") with its tag and
        /// the numbers of the module's outputs that let its group through. The controller records the server's answer
        /// on the entry, a refusal is recorded here. The server has no deletion: a deletion is left pending with the reason.
        /// </summary>
        private static void EscreverDispositivosForAcesso(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var forAcesso = GlobalVariables.forAcessoController;
            var saidas = GetModuloEscrita(moduloId);
            EscreverEntradas(listaDispositivosEscrita, moduloId, sincronizar, GlobalVariables.forAcesso, (db, repositorio, escrita) =>
            {
                var dispositivo = escrita.dispositivo;
                if (escrita.dispMod.ultima_operacao == "D")
                {
                    repositorio.AtualizarDispositivoModulo(dispositivo.id_local, moduloId, "D", false, null, "O ForAcesso não permite excluir o dispositivo");
                    return true;
                }
                var pessoaId = db.Morador.Where(x => x.id_local == dispositivo.morador_id_local).Select(x => x.pessoa_id_local).FirstOrDefault();
                var pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == pessoaId);
                var wait = NovoWaitManager();
                // a refusal (an error status) comes back as no answer, which the controller leaves unrecorded
                if (forAcesso.CadastrarMorador(pessoa?.cpf, GetNumerosSaidas(saidas, dispositivo), dispositivo.morador_id_local?.ToString(), pessoa?.nome ?? dispositivo.identificador,
                    null, pessoa?.rg, dispositivo.serial, pessoa?.telefone1, null, dispositivo.id_local, ref wait) == null)
                    repositorio.AtualizarDispositivoModulo(dispositivo.id_local, moduloId, escrita.dispMod.ultima_operacao, false, null, "O ForAcesso recusou o dispositivo");
                return true;
            });
        }

        /// <summary>
        /// Writes the entries to the module's Bravas controller: the person (resident, visitor or authorisation) with
        /// the unit, block, condominium and cards, or the deletion of the person. The answer is recorded on the entry.
        /// </summary>
        private static void EscreverDispositivosBravas(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var bravas = GlobalVariables.listBravasController?.FirstOrDefault(x => x.GetControladora().ModuloId == moduloId);
            if (bravas == null)
                return;

            EscreverEntradas(listaDispositivosEscrita, moduloId, sincronizar, bravas.GetControladora(), (db, repositorio, escrita) =>
            {
                var dispositivo = escrita.dispositivo;
                var dispMod = escrita.dispMod;
                var pessoaId = db.Morador.Where(x => x.id_local == dispositivo.morador_id_local).Select(x => x.pessoa_id_local).FirstOrDefault();
                var pessoa = db.Pessoa.FirstOrDefault(x => x.id_local == pessoaId);
                var visitante = db.Visitante.FirstOrDefault(x => x.id_local == dispositivo.visitante_id_local);
                var autorizacao = db.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == dispositivo.autorizacao_acesso_id_local);
                var unidade = db.Unidade.Include("bloco").FirstOrDefault(x => x.unidade == dispositivo.unidade_id);
                // a deletion leaves the user when it still holds other cards: the edit sends it without this one
                var resposta = dispMod.ultima_operacao == "D" && !Bravas.BravasController.Config.Tags(pessoa, visitante, autorizacao).Any()
                    ? bravas.DeletarUsuario(dispMod, pessoa, null, visitante, autorizacao)
                    : bravas.CadastrarOuEditarUsuario(dispMod, db.Condominio.FirstOrDefault(x => x.condominio == dispositivo.condominio_id), unidade, unidade?.bloco, pessoa, null, visitante, autorizacao,
                        dispMod.ultima_operacao == "I" ? "addUser" : "editUser");
                repositorio.AtualizarDispositivoModulo(dispMod.dispositivo_id_local, moduloId, dispMod.ultima_operacao, resposta.Sucesso, resposta.ErrorCode, resposta.ErrorMessage);
                return true;
            });
        }

        /// <summary>
        /// Writes the entries to the Virdi terminal through the shared controller: the person as the terminal's user
        /// (the userid of its MoradorModulo for the module) with the card or fingerprint, or the user's deletion.
        /// The controller records the terminal's answer on the entry; each command waits for it.
        /// </summary>
        private static void EscreverDispositivosVirdi(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var virdi = GlobalVariables.listVirdiModuloController?.FirstOrDefault();
            if (virdi == null)
                return;

            EscreverEntradas(listaDispositivosEscrita, moduloId, sincronizar, null, (db, repositorio, escrita) =>
            {
                var dispositivo = escrita.dispositivo;
                if (escrita.dispositivoControlId == null)
                {
                    MarcarErroMoradorModuloInexistente(db, escrita);
                    return true;
                }
                string userId = escrita.dispositivoControlId.userid;
                bool biometria = dispositivo.tipo_id == (int)TipoDispositivo.BIOMETRIA;
                var wait = NovoWaitManager();
                if (escrita.dispMod.ultima_operacao == "D")
                    virdi.DeleteUser(moduloId, int.Parse(userId), dispositivo.id_local, ref wait);
                else
                    virdi.AddEdit(moduloId, dispositivo.identificador, userId, biometria ? "" : dispositivo.serial, biometria && dispositivo.fingerprint1 != null ? Convert.ToBase64String(dispositivo.fingerprint1) : null, 0, 1, escrita.dispMod.ultima_operacao, dispositivo.id_local, ref wait);
                wait.Wait();
                return true;
            });
        }

        /// <summary>
        /// Writes the entries to the module's Intelbras controller: each card as a user of the controller under the
        /// credential's device_id (the pin that the audit reads back for it), authorised at the numbers of the
        /// module's outputs that let its group through; a deletion removes that user. The controller records its
        /// answer on the entry.
        /// </summary>
        private static void EscreverDispositivosIntelbrasControladora(List<DispositivoEscrita> listaDispositivosEscrita, int moduloId, bool sincronizar = false)
        {
            var controladora = GlobalVariables.listIntelbrasControladoraController?.FirstOrDefault(x => x.GetControladora().ModuloId == moduloId);
            if (controladora == null)
                return;

            var saidas = GetModuloEscrita(moduloId);
            EscreverEntradas(listaDispositivosEscrita, moduloId, sincronizar, controladora.GetControladora(), (db, repositorio, escrita) =>
            {
                var dispositivo = escrita.dispositivo;
                var wait = NovoWaitManager();
                if (escrita.dispMod.ultima_operacao == "D")
                    controladora.DeleteCardNumber(dispositivo.device_id.ToString(), dispositivo.id_local, "D");
                else
                    controladora.CreateCardNumber(dispositivo.device_id.ToString(), dispositivo.serial, GetNumerosSaidas(saidas, dispositivo), dispositivo.id_local, escrita.dispMod.ultima_operacao, ref wait, moduloId);
                return true;
            });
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
