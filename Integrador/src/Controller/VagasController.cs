/*
 * Decides whether a credential may pass a reader output under parking-space control, and records
 * which space it occupies. AutorizarAcessoVaga loads the settings, resolves the credential to a
 * resident or visitor and a unit, and lets several cases through early. It then assigns a free
 * space row on entry, or releases the occupant's row on exit, through GerenciarPassagem and
 * SalvarOcupante. With vehicle-based control, an output that does not mark access only stores a
 * pending decision in the static AcessosPendentes, keyed by unit and direction; a later marking
 * output applies it within INTERVALO seconds. Space-log rows and denial events are throttled per
 * resident, visitor and output through the static ultimosAcessos list.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace Integrador.Controller
{
    public class VagasController
    {
        /// <summary>
        /// Used with AddSeconds, so the window is 180 seconds. It bounds both how long a pending
        /// access stays valid and how often ValidarEventoAcesso lets the same access be logged
        /// again.
        /// </summary>
        const int INTERVALO = 60 * 3;

        /// <summary>
        /// One throttling entry: the resident id, visitor id and output of the last access that was
        /// allowed to be logged, plus the time it was logged.
        /// </summary>
        private class AcessoVaga
        {
            public int? moradorIdLocal { get; set; }
            public int? visitanteIdLocal { get; set; }
            public int saidaId { get; set; }
            public DateTime data { get; set; }

            public AcessoVaga(int? moradorIdLocal, int? visitanteIdLocal, int saidaId, DateTime data)
            {
                this.moradorIdLocal = moradorIdLocal;
                this.visitanteIdLocal = visitanteIdLocal;
                this.saidaId = saidaId;
                this.data = data;
            }
        }
        /// <summary>
        /// Static and never cleared by age, so it holds one entry per morador/visitante/output
        /// combination for the life of the process. Concurrent calls access it under a lock on the
        /// list itself.
        /// </summary>
        private static List<AcessoVaga> ultimosAcessos = new List<AcessoVaga>();


        /// <summary>
        /// A space decision made at an output that does not mark access, held until an output that
        /// does mark access confirms it. It stores the chosen occupancy row, which may be null on
        /// an exit, the unit, the device and the direction.
        /// </summary>
        private class AcessoPendente
        {
            public int? UnidadeOcupanteIdLocal { get; set; } = null;
            public int? UnidadeOcupanteVisitanteIdLocal { get; set; } = null;
            public int UnidateId { get; set; } = 0;
            public int DispositivoIdLocal { get; set; } = 0;
            public ControleVagaAcao Acao { get; set; }
            public DateTime Data { get; set; } = DateTime.MinValue;
            public AcessoPendente()
            {
            }

            public AcessoPendente(int? unidadeOcupanteIdLocal, int unidateId, int dispositivoIdLocal, ControleVagaAcao acao, DateTime data)
            {
                UnidadeOcupanteIdLocal = unidadeOcupanteIdLocal;
                UnidateId = unidateId;
                DispositivoIdLocal = dispositivoIdLocal;
                Acao = acao;
                Data = data;
            }
        }
        /// <summary>
        /// There is one pending record per unit and direction, so a newer pass on the same unit and
        /// direction overwrites an older one. After confirmation the value is set to null rather
        /// than removed. Later lookups then return null without throwing, and the caller treats
        /// null as nothing pending.
        /// </summary>
        private static Dictionary<(int, ControleVagaAcao), AcessoPendente> AcessosPendentes = new Dictionary<(int, ControleVagaAcao), AcessoPendente>();

        /// <summary>
        /// Returns true to let the credential pass and false to deny it. Any exception is caught,
        /// logged, and falls through to the final false. carregarParametros selects whether
        /// settings come from the database or from GlobalVariables.
        /// </summary>
        public static bool AutorizarAcessoVaga(int dispositivoIdLocal, ControleVagaAcao acao, int receptorSaidaId, bool carregarParametros = false)
        {
            Dispositivo dispositivo = null;
            try
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    (bool on, 
                        ControleVagasTipoAtivacao? controleVagasTipoAtivacao, 
                        ControleVagasTipo? controleVagasTipo,
                        bool vagasIgnorarMoto) = CarregarVariaveisConfiguracao(dbContext, carregarParametros);

                    // With space control switched off, every credential passes before any lookup
                    // is made.
                    if (!on)
                        return true;

                    ReceptorSaida receptorSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaidaId);
                    // The output is skipped, with passage allowed, only when it does not control
                    // spaces and either the activation is not SAIDA_ESPECIFICA or SAIDA_PADRAO, or
                    // the output does not mark access. So a marking output under one of those two
                    // activations is checked even if controla_vaga is false.
                    if (!(controleVagasTipoAtivacao == ControleVagasTipoAtivacao.SAIDA_ESPECIFICA || controleVagasTipoAtivacao == ControleVagasTipoAtivacao.SAIDA_PADRAO) || !receptorSaida.marca_acesso)
                        if (!receptorSaida.controla_vaga)
                            return true;

                    dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);

                    // An unknown credential is denied and writes no space log or event.
                    if (dispositivo == null)
                    {
                        AddLog(LogTipo.WARN, "Credencial não encontrada");
                        return false;
                    }

                    if (dispositivo.morador_id_local == null && dispositivo.visitante_id_local == null)
                    {
                        AddLog(LogTipo.WARN, "Credencial não possui morador ou visitante associado");
                        return false;
                    }

                    // Credentials whose unit has type CONDOMINIO are let through as staff, before
                    // any space check.
                    if (dispositivo?.unidade?.tipo == (int)UnidadeTipo.CONDOMINIO)
                    {
                        AddLog(LogTipo.INFO, "Passagem liberada para Funcionário");
                        return true;
                    }

                    Morador morador = null;
                    Visitante visitante = null;
                    // For a resident credential with no vehicle, the code tries to find a vehicle
                    // to charge the space to. If that fails, it falls back to the resident itself.
                    if (dispositivo.morador_id_local != null)
                    {
                        if(dispositivo.morador.veiculo_id_local == null)
                        {
                            AddLog(LogTipo.WARN, "Credencial não associada à um veículo, procurando veículo na mesma unidade");
                            // Only vehicle-based control looks for another credential. On success
                            // the device itself is replaced, so the rest of the method, including
                            // the pending lookup and the logs, uses the vehicle's credential.
                            if (controleVagasTipo == ControleVagasTipo.MORADOR_COM_VEICULO || controleVagasTipo == ControleVagasTipo.VISITANTE_COM_VEICULO)
                            {
                                // OrderByDescending on a bool puts true first. Candidates that are
                                // not bicycles, and not motorcycles when motorcycles are ignored,
                                // come first. If only a bicycle qualifies it is still returned,
                                // and the bicycle check further down then lets it through.
                                Dispositivo dispositivoVeiculo = dbContext.Dispositivo.Where(x => x.ativo && x.unidade_id == dispositivo.unidade_id && x.morador.veiculo_id_local != null)
                                        .OrderByDescending(x => (!vagasIgnorarMoto || !(x.morador.veiculo.tipo_id == (int)TipoVeiculo.MOTOCICLETA || x.morador.veiculo.tipo_id == (int)TipoVeiculo.MOTO_ELETRICA)) && x.morador.veiculo.tipo_id != (int)TipoVeiculo.BICICLETA).FirstOrDefault();
                                
                                if (dispositivoVeiculo != null)
                                {
                                    dispositivo = dispositivoVeiculo;
                                    morador = dispositivo.morador;
                                }
                            }

                            if(morador == null)
                            {
                                // The fallback looks for an active resident of the same unit whose
                                // vehicle is owned by the credential's resident, with the same
                                // vehicle-type preference. If none exists, the credential's own
                                // resident, still without a vehicle, is used.
                                IQueryable<Morador> moradorQuery = dbContext.Morador.Where(x => x.ativo && x.unidade_id == dispositivo.unidade_id && x.veiculo_id_local != null);
                                morador = moradorQuery.Where(x => x.veiculo.proprietario_morador_id_local == dispositivo.morador_id_local)
                                        .OrderByDescending(x => (!vagasIgnorarMoto || !(x.veiculo.tipo_id == (int)TipoVeiculo.MOTOCICLETA || x.veiculo.tipo_id == (int)TipoVeiculo.MOTO_ELETRICA)) && x.veiculo.tipo_id != (int)TipoVeiculo.BICICLETA).FirstOrDefault();

                                AddLog(LogTipo.WARN, "Não encontrada credencial para veículo, usando credencial do morador");

                                if (morador == null)
                                    morador = dbContext.Morador.FirstOrDefault(x => x.id_local == dispositivo.morador_id_local);
                            }
                        }
                        else
                        {
                            // A credential with a resident that has a vehicle keeps both links,
                            // because a device may carry a resident and a visitor at the same
                            // time.
                            morador = dispositivo.morador;
                            visitante = dispositivo.visitante;
                        }

                    }
                    else
                    {
                        // No resident on the credential, so it is treated as a visitor credential.
                        morador = dispositivo.morador;
                        visitante = dispositivo.visitante;   
                    }


                    // Visitors pass freely unless the control type is one of the two VISITANTE_
                    // types.
                    if (visitante != null && !(controleVagasTipo == ControleVagasTipo.VISITANTE_SEM_VEICULO || controleVagasTipo == ControleVagasTipo.VISITANTE_COM_VEICULO))
                    {
                        AddLog(LogTipo.INFO, "Passagem liberada para visitante - Controle de vagas não ativado para visitante");
                        return true;
                    }
                    
                    // A visitor without a last visited unit is not treated as tipo 4 here.
                    if (visitante != null && (visitante.ultima_visita_condominio_id != null || visitante.ultima_visita_unidade?.tipo == (int)UnidadeTipo.CONDOMINIO))
                    {
                        AddLog(LogTipo.INFO, "Passagem liberada para visitante do condomínio");
                        return true;
                    }

                    // The motorcycle and electric motorcycle exemption applies only when
                    // vagasIgnorarMoto is set. Bicycles below pass regardless of that flag.
                    if (vagasIgnorarMoto && ((morador != null && morador.veiculo != null && morador.veiculo.tipo_id == (int)TipoVeiculo.MOTOCICLETA) || (morador != null && morador.veiculo != null && morador.veiculo.tipo_id == (int)TipoVeiculo.MOTO_ELETRICA)))
                    {
                        AddLog(LogTipo.INFO, "Passagem liberada para motocicleta");
                        return true;
                    }

                    if (morador != null && morador.veiculo != null && morador.veiculo.tipo_id == (int)TipoVeiculo.BICICLETA)
                    {
                        AddLog(LogTipo.INFO, "Passagem liberada para bicicleta");
                        return true;
                    }

                    // The unit comes from the credential, falling back to the visitor's last
                    // visited unit. The same id keys AcessosPendentes and selects the spaces.
                    int unidadeId = dispositivo.unidade_id ?? (visitante?.ultima_visita_unidade_id).Value;
                    string unidadeNome = dispositivo.unidade?.nome ?? visitante?.ultima_visita_unidade?.nome;

                    // Only vehicle-based control at an output that marks access can confirm a
                    // pending decision. Other combinations go straight to direct validation.
                    if (controleVagasTipo == ControleVagasTipo.MORADOR_COM_VEICULO || controleVagasTipo == ControleVagasTipo.VISITANTE_COM_VEICULO)
                    {
                        if (receptorSaida.marca_acesso)
                        {
                            AcessoPendente acessoPendente = null;
                            try
                            {
                                // The indexer throws when the key was never stored, and that is
                                // caught here as "nothing pending". A key whose value was set to
                                // null returns null instead, and the null check below handles it.
                                acessoPendente = AcessosPendentes[(unidadeId, acao)];
                            }
                            catch (Exception)
                            {
                                AddLog(LogTipo.INFO, $"Nenhum acesso pendenete encontrado para unidade {unidadeNome}({unidadeId}), prosseguindo para validação direta");
                            }

                            if (acessoPendente != null)
                            {
                                // Example: a pending record stored at 10:00:00 is honored up to
                                // 10:03:00. At 10:03:01, Data plus 180 seconds is earlier than
                                // now, so it is ignored and the pass is validated directly.
                                if (acessoPendente.Data.AddSeconds(INTERVALO) < DateTime.Now)
                                {
                                    AddLog(LogTipo.INFO, $"Acesso pendente para unidade {unidadeNome}({unidadeId}) de {acessoPendente.Data} ignorado, prosseguindo para validação direta");
                                }
                                else
                                {
                                    // The stored row and the device from the first reader are
                                    // loaded again in this context. SalvarOcupante can then save
                                    // the row here, and the log names the device seen when the
                                    // space was chosen.
                                    UnidadeOcupante unidadeOcupante = dbContext.UnidadeOcupante.FirstOrDefault(x => x.id_local == acessoPendente.UnidadeOcupanteIdLocal);
                                    dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == acessoPendente.DispositivoIdLocal);

                                    string nome = (morador != null) ? $"morador {GetNome(morador)}({morador.id_local})" : $"visitante {visitante.nome}({visitante.id_local})";

                                    string mensagem = $"Confirmando acesso para {nome}";

                                    // Because the output marks access, GerenciarPassagem saves the
                                    // stored occupancy. If the stored row is null, as on an exit
                                    // with no space, SalvarOcupante does nothing and only the log
                                    // is written.
                                    GerenciarPassagem(dbContext, controleVagasTipo, unidadeOcupante, unidadeId, mensagem, dispositivo, morador, visitante, acao, receptorSaida);

                                    // The entry is cleared so a second pass at the marking output
                                    // does not reuse the same decision.
                                    AcessosPendentes[(unidadeId, acao)] = null;

                                    return true;
                                }
                            }
                        }
                    }

                    // The identifier reported in the denial event: for device type 11, the userid
                    // of the MoradorModulo row with the same resident, visitor and authorization;
                    // for any other type, the device serial.
                    string identificador = dispositivo.tipo_id == 11 ?
                        dbContext.MoradorModulo.Where(x => x.morador_id_local == dispositivo.morador_id_local
                                && x.visitante_id_local == dispositivo.visitante_id_local
                                && x.autorizacao_acesso_id_local == dispositivo.autorizacao_acesso_id_local)
                        .Select(x => x.userid)
                        .FirstOrDefault() :
                        dispositivo.serial;

                    if (acao == ControleVagaAcao.ENTRADA)
                    {
                        // Runs first so that every space of the unit has its expected occupancy
                        // rows before free rows are searched. It works in its own context and
                        // saves its rows, so the queries below see them.
                        VerificarVagaOcupante(unidadeId, morador?.id_local, morador?.morador, visitante?.id_local, visitante?.visitante, dispositivo.id_local, dispositivo.dispositivo, acao, receptorSaidaId);

                        // Spaces are active units of tipo 5 or higher that are either children of
                        // the unit with no lessee, or leased to the unit. Only rows that currently
                        // hold a resident or a visitor are kept.
                        List<UnidadeOcupante> unidadeOcupantesGeral = dbContext.UnidadeOcupante.Where(x => x.unidade.ativo && ((x.unidade.unidade_pai == unidadeId && x.unidade.unidade_locadora == null) || x.unidade.unidade_locadora == unidadeId) && x.unidade.tipo >= 5 && (x.ocupante_id_local != null || x.ocupante_visitante_id_local != null)).ToList();

                        if (unidadeOcupantesGeral.Any())
                        {
                            // A match needs both ids equal, with null equal to null in this
                            // in-memory comparison. A resident with a vehicle matches only rows
                            // holding that resident and no visitor.
                            UnidadeOcupante unidadeOcupanteOcupadaMesmoVeiculo = unidadeOcupantesGeral.FirstOrDefault(x => x.ocupante_id_local == morador?.id_local && x.ocupante_visitante_id_local == visitante?.id_local);

                            if (unidadeOcupanteOcupadaMesmoVeiculo != null)
                            {
                                string nomePassagem = (morador != null) ? $"morador {GetNome(morador)}({morador.id_local})" : $"visitante {visitante.nome}({visitante.id_local})";

                                string mensagem = $"Vaga {unidadeOcupanteOcupadaMesmoVeiculo.unidade?.nome}({unidadeOcupanteOcupadaMesmoVeiculo.unidade_id}) já ocupada pelo {nomePassagem}, atualizando dados de uso de vaga";

                                // A re-entry by the same occupant refreshes its current row
                                // instead of taking a second space, and passage is allowed.
                                GerenciarPassagem(dbContext, controleVagasTipo, unidadeOcupanteOcupadaMesmoVeiculo, unidadeId, mensagem, dispositivo, morador, visitante, acao, receptorSaida);
                                
                                return true;
                            }
                            else
                            {
                                // Occupants whose resident or visitor is no longer active are
                                // released as a SAIDA before looking for a free row.
                                // A visitor whose active flag is null is not released.
                                if (unidadeOcupantesGeral.Any(x => (x.ocupante_id_local != null && !x.ocupante.ativo) || (x.ocupante_visitante_id_local != null && x.ocupante_visitante.ativo == false)))
                                {
                                    foreach (UnidadeOcupante ocupanteInvalido in unidadeOcupantesGeral.Where(x => (x.ocupante_id_local != null && !x.ocupante.ativo) || (x.ocupante_visitante_id_local != null && x.ocupante_visitante.ativo == false)).ToList())
                                    {
                                        // Each stale row is cleared as a SAIDA and saved at once,
                                        // so the free-space query below can pick it.
                                        SalvarOcupante(dbContext, ocupanteInvalido, null, null, null, null, ControleVagaAcao.SAIDA);
                                    }
                                }
                            }
                        }


                        // Takes the first row of the unit's spaces that holds neither a resident
                        // nor a visitor. The space filter is the same one used for
                        // unidadeOcupantesGeral.
                        UnidadeOcupante unidadeOcupanteLivre = dbContext.UnidadeOcupante.FirstOrDefault(x => x.unidade.ativo && ((x.unidade.unidade_pai == unidadeId && x.unidade.unidade_locadora == null) || x.unidade.unidade_locadora == unidadeId) && x.unidade.tipo >= 5 && (x.ocupante_id_local == null && x.ocupante_visitante_id_local == null));

                        if (unidadeOcupanteLivre != null)
                        {
                            string nome = (morador != null) ? $"morador {GetNome(morador)}({morador.id_local})" : $"visitante {visitante.nome}({visitante.id_local})";

                            string mensagem = $"Vaga {unidadeOcupanteLivre.unidade?.nome}({unidadeOcupanteLivre.unidade_id}) ocupada por {nome}";

                            // Under vehicle-based control at an output that does not mark access,
                            // GerenciarPassagem only records a pending decision. Passage is still
                            // allowed and the row stays free until confirmation.
                            GerenciarPassagem(dbContext, controleVagasTipo, unidadeOcupanteLivre, unidadeId, mensagem, dispositivo, morador, visitante, acao, receptorSaida);

                            return true;
                        }

                        // Reaching here means no free row exists, so entry is denied.
                        string mensagemErro = $"Não há vagas disponíveis para unidade {dispositivo.unidade?.nome}({unidadeId})";

                        if (unidadeOcupantesGeral.Any())
                        {
                            // The throttle is checked once, then one space-log row is written per
                            // occupied row, recording who holds each space in the ocupante_uso
                            // fields.
                            if (ValidarEventoAcesso(morador?.id_local, visitante?.id_local, receptorSaidaId, DateTime.Now))
                            {
                                foreach (UnidadeOcupante unidadeOcupante in unidadeOcupantesGeral)
                                {
                                    AddAcessoVagaLog(unidadeId, null, morador?.id_local, morador?.morador, visitante?.id_local, visitante?.visitante, dispositivoIdLocal, dispositivo.dispositivo, acao, false, receptorSaidaId, mensagemErro, unidadeOcupante.ocupante_id_local, unidadeOcupante.ocupante_id, unidadeOcupante.ocupante_visitante_id_local, unidadeOcupante.ocupante_visitante_id, DateTime.Now);
                                }
                            }
                        }
                        else
                        {
                            if (ValidarEventoAcesso(morador?.id_local, visitante?.id_local, receptorSaidaId, DateTime.Now))
                            {
                                AddAcessoVagaLog(unidadeId, null, morador?.id_local, morador?.morador, visitante?.id_local, visitante?.visitante, dispositivoIdLocal, dispositivo.dispositivo, acao, false, receptorSaidaId, mensagemErro, null, null, null, null, DateTime.Now);
                            }
                        }

                        AddLog(LogTipo.INFO, mensagemErro);

                        string ocupantes = "";
                        if (unidadeOcupantesGeral.Count > 0)
                        {
                            // Each occupied row becomes "name-document" for a visitor or
                            // "model-plate" for a resident's vehicle, joined with ";". Example:
                            // two rows give "name-document;model-plate".
                            ocupantes = string.Join(";", unidadeOcupantesGeral.Select(x => x.ocupante_id_local == null ? x.ocupante_visitante?.nome + "-" + x.ocupante_visitante?.documento : x.ocupante?.veiculo?.modelo?.nome + "-" + x.ocupante?.veiculo?.placa).ToList());
                        }
                        else
                        {
                            ocupantes = "Sem vagas associadas";
                        }

                        // Reports event code 152 with the occupant list as text, then denies.
                        // Unlike the space log, this event is not throttled on this path.
                        EventoController.Add(152, null, dispositivo.tipo_id, identificador, receptorSaida.receptor.modulo_id, receptorSaida.receptor.receptor_numero, receptorSaida.receptor.receptor_tipo, receptorSaida.numero, DateTime.Now, true, null, null, null, null, null, null, null, ocupantes, null, null, null, null, null, null, null);
                        return false;
                    }
                    else if (acao == ControleVagaAcao.SAIDA)
                    {
                        // An exit runs the same row-count check as an entry before the occupant's
                        // row is searched.
                        VerificarVagaOcupante(unidadeId, morador?.id_local, morador?.morador, visitante?.id_local, visitante?.visitante, dispositivo.id_local, dispositivo.dispositivo, acao, receptorSaidaId);

                        // Explicit int? values, so the query compares nulls for the absent
                        // resident or visitor.
                        int? moradorIdLocal = morador == null ? null : (int?)morador.id_local;
                        int? visitanteIdLocal = visitante == null ? null : (int?)visitante.id_local;

                        // Finds the space row held by exactly this resident and visitor pair among
                        // active units of tipo 5 or higher that are children of the unit or leased
                        // to it.
                        UnidadeOcupante unidadeOcupanteSaida = dbContext.UnidadeOcupante.FirstOrDefault(x => x.unidade.ativo && (x.unidade.unidade_pai == unidadeId || x.unidade.unidade_locadora == unidadeId) && x.unidade.tipo >= 5 && (x.ocupante_id_local == moradorIdLocal && x.ocupante_visitante_id_local == visitanteIdLocal));

                        string nome = (morador != null) ? $"{GetNome(morador)}({morador.id_local})" : $"{visitante.nome}({visitante.id_local})";

                        if (unidadeOcupanteSaida != null)
                        {
                            string mensagem = $"Vaga: {unidadeOcupanteSaida.unidade?.nome}({unidadeOcupanteSaida.unidade_id}) liberada por {nome}";
                            GerenciarPassagem(dbContext, controleVagasTipo, unidadeOcupanteSaida, unidadeId, mensagem, dispositivo, morador, visitante, acao, receptorSaida);
                        }
                        else
                        {
                            // When no row is held, GerenciarPassagem still logs and may store a
                            // pending record, but SalvarOcupante has nothing to clear. Exit
                            // passage is allowed either way.
                            string mensagemErro = $"Vaga liberada por {nome}, porém não havia vaga ocupada por esse morador/visitante";

                            GerenciarPassagem(dbContext, controleVagasTipo, unidadeOcupanteSaida, unidadeId, mensagemErro, dispositivo, morador, visitante, acao, receptorSaida);
                        }

                        return true;
                    }
                    else
                    {
                        // Any direction other than ENTRADA or SAIDA is denied. The space log and
                        // the event are written only when the throttle allows.
                        string mensagem = "Direção inválida";

                        AddLog(LogTipo.INFO, "Direção inválida");

                        if (ValidarEventoAcesso(morador?.id_local, visitante?.id_local, receptorSaidaId, DateTime.Now))
                        {
                            AddAcessoVagaLog(unidadeId, null, morador?.id_local, morador?.morador, visitante?.id_local, visitante?.visitante, dispositivo.id_local, dispositivo.dispositivo, acao, false, receptorSaidaId, mensagem, null, null, null, null, DateTime.Now);
                            EventoController.Add(152, null, dispositivo.tipo_id, identificador, receptorSaida.receptor.modulo_id, receptorSaida.receptor.receptor_numero, receptorSaida.receptor.receptor_tipo, receptorSaida.numero, DateTime.Now, true, null, null, null, null, null, null, null, "Erro de configuração", null, null, null, null, null, null, null);
                        }


                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and the method continues to the
                // final denial below.
                AddLog(MiveMex.Enumeration.LogTipo.ERROR, "Exceção: " + ex.Message + " ----- " + ex.StackTrace);
            }

            // Also reached after an exception. The device may still be null then, which leaves the
            // identifier empty in the message.
            AddLog(MiveMex.Enumeration.LogTipo.INFO, $"Nenhuma condição atendida - Dispositivo {dispositivo?.identificador}({dispositivoIdLocal}), Ação - {acao}, Autorização - Não autorizado");
            return false;
        }

        /// <summary>
        /// Returns the on flag, activation, control type and motorcycle flag. With
        /// carregarDeArquivo they come from the first Condominio row; otherwise they come from
        /// GlobalVariables. A null control type matches none of the types checked later.
        /// </summary>
        private static (bool, ControleVagasTipoAtivacao?, ControleVagasTipo?, bool) CarregarVariaveisConfiguracao(IntegradorDbContext dbContext, bool carregarDeArquivo)
        {
            bool on = false;
            ControleVagasTipoAtivacao? controleVagasTipoAtivacao = null;
            ControleVagasTipo? controleVagasTipo = null;
            bool vagasIgnorarMoto = false;

            if (carregarDeArquivo)
            {
                var config = dbContext.Condominio.Select(x => new { x.controle_vagas_ativo, x.controle_vagas_ativacao, x.controle_vagas_tipo_n, x.vagas_ignorar_moto }).FirstOrDefault();
                on = config.controle_vagas_ativo;
                controleVagasTipoAtivacao = (ControleVagasTipoAtivacao)config.controle_vagas_ativacao;
                controleVagasTipo = config.controle_vagas_tipo_n == null ? (ControleVagasTipo?)null : (ControleVagasTipo)config.controle_vagas_tipo_n;
                vagasIgnorarMoto = config.vagas_ignorar_moto;
            }
            else
            {
                on = GlobalVariables.CONTROLE_VAGAS_ATIVO;
                controleVagasTipoAtivacao = GlobalVariables.CONTROLE_VAGAS_ATIVACAO == null ? (ControleVagasTipoAtivacao?)null : (ControleVagasTipoAtivacao)GlobalVariables.CONTROLE_VAGAS_ATIVACAO;
                controleVagasTipo = GlobalVariables.CONTROLE_VAGAS_TIPO == null ? (ControleVagasTipo?)null : (ControleVagasTipo)GlobalVariables.CONTROLE_VAGAS_TIPO;
                vagasIgnorarMoto = GlobalVariables.VAGAS_IGNORAR_MOTO;
            }

            return (on, controleVagasTipoAtivacao, controleVagasTipo, vagasIgnorarMoto);
        }

        /// <summary>
        /// Applies a space decision and logs it. The Morador parameter named veiculo is the
        /// resident whose vehicle occupies the space. Under the SEM_VEICULO types, only an output
        /// that marks access changes occupancy; other outputs just log. Under the COM_VEICULO
        /// types, a marking output saves occupancy and appends " - Confirmada", and any other
        /// output stores a pending record and appends " - Aguardando confirmação".
        /// </summary>
        private static void GerenciarPassagem(IntegradorDbContext dbContext, ControleVagasTipo? controleVagasTipo, UnidadeOcupante unidadeOcupante, int unidadeId, string mensagem, Dispositivo dispositivo, Morador veiculo, Visitante visitante, ControleVagaAcao acao, ReceptorSaida receptorSaida)
        {
            if (controleVagasTipo == ControleVagasTipo.MORADOR_SEM_VEICULO || controleVagasTipo == ControleVagasTipo.VISITANTE_SEM_VEICULO)
            {
                if (receptorSaida.marca_acesso)
                {
                    if (unidadeOcupante != null)
                    {
                        // A null row here, such as an exit with no held space, skips the save but
                        // still logs.
                        SalvarOcupante(dbContext, unidadeOcupante, veiculo?.id_local, veiculo?.morador, visitante?.id_local, visitante?.visitante, acao);
                    }

                    AddLog(LogTipo.INFO, mensagem);

                    if (ValidarEventoAcesso(veiculo?.id_local, visitante?.id_local, receptorSaida.receptor_saida, DateTime.Now))
                    {
                        AddAcessoVagaLog(unidadeId, unidadeOcupante?.unidade_id, veiculo?.id_local, veiculo?.morador, visitante?.id_local, visitante?.visitante, dispositivo.id_local, dispositivo.dispositivo, acao, true, receptorSaida.receptor_saida, mensagem, null, null, null, null, DateTime.Now);
                    }
                }
                else
                {
                    // This branch writes no ControleVagaLog row, only the process log.
                    AddLog(LogTipo.INFO, $"Saída {receptorSaida.nome}({receptorSaida.receptor_saida}) não marca acesso");
                }
            }
            else if (controleVagasTipo == ControleVagasTipo.MORADOR_COM_VEICULO || controleVagasTipo == ControleVagasTipo.VISITANTE_COM_VEICULO)
            {
                if (receptorSaida.marca_acesso)
                {
                    SalvarOcupante(dbContext, unidadeOcupante, veiculo?.id_local, veiculo?.morador, visitante?.id_local, visitante?.visitante, acao);

                    mensagem += " - Confirmada";

                    AddLog(LogTipo.INFO, mensagem);

                    if (ValidarEventoAcesso(veiculo?.id_local, visitante?.id_local, receptorSaida.receptor_saida, DateTime.Now))
                    {
                        AddAcessoVagaLog(unidadeId, unidadeOcupante?.unidade_id, veiculo?.id_local, veiculo?.morador, visitante?.id_local, visitante?.visitante, dispositivo.id_local, dispositivo.dispositivo, acao, true, receptorSaida.receptor_saida, mensagem, null, null, null, null, DateTime.Now);
                    }
                }
                else
                {
                    // The key uses unidadeId, the same key the marking reader looks up. The
                    // pending record stores the chosen space, or null on an exit with no space.
                    AcessosPendentes[(unidadeId, acao)] = new AcessoPendente(unidadeOcupante?.id_local, unidadeId, dispositivo.id_local, acao, DateTime.Now);

                    mensagem += " - Aguardando confirmação";

                    AddLog(LogTipo.INFO, mensagem);

                    if (ValidarEventoAcesso(veiculo?.id_local, visitante?.id_local, receptorSaida.receptor_saida, DateTime.Now))
                    {
                        AddAcessoVagaLog(unidadeId, unidadeOcupante?.unidade_id, veiculo?.id_local, veiculo?.morador, visitante?.id_local, visitante?.visitante, dispositivo.id_local, dispositivo.dispositivo, acao, true, receptorSaida.receptor_saida, mensagem, null, null, null, null, DateTime.Now);
                    }
                }
            }
            else
            {
                AddLog(LogTipo.WARN, "Tipo de controle de vagas inválido");
            }
        }


        /// <summary>
        /// Prefixes every message so that space-control lines can be told apart in the shared log.
        /// </summary>
        private static void AddLog(LogTipo logTipo, string mensagem)
        {
            LogManager.Add(null, logTipo, $"Controle de vagas - " + mensagem, null);
        }


        /// <summary>
        /// Fills the occupant ids and dt_ocupacao on ENTRADA. Any other action clears all four ids
        /// and sets dt_liberacao. The row is then flagged as not synchronized and saved on the
        /// given context, which must be the one that loaded it.
        /// </summary>
        public static void SalvarOcupante(IntegradorDbContext dbContext, UnidadeOcupante unidadeOcupante, int? ocupanteIdLocal, int? ocupanteId, int? ocupanteVisitanteIdLocal, int? ocupanteVisitanteId, ControleVagaAcao acao)
        {
            if (unidadeOcupante == null)
                return;

            if (acao == ControleVagaAcao.ENTRADA)
            {
                unidadeOcupante.ocupante_id_local = ocupanteIdLocal;
                unidadeOcupante.ocupante_id = ocupanteId;
                unidadeOcupante.ocupante_visitante_id_local = ocupanteVisitanteIdLocal;
                unidadeOcupante.ocupante_visitante_id = ocupanteVisitanteId;
                unidadeOcupante.dt_ocupacao = DateTime.Now;
            }
            else
            {
                unidadeOcupante.ocupante_id_local = null;
                unidadeOcupante.ocupante_id = null;
                unidadeOcupante.ocupante_visitante_id_local = null;
                unidadeOcupante.ocupante_visitante_id = null;
                unidadeOcupante.dt_liberacao = DateTime.Now;
            }

            unidadeOcupante.sincronizado = false;
            unidadeOcupante.dt_update = DateTime.Now;
            dbContext.SaveChanges();
        }


        /// <summary>
        /// Writes one ControleVagaLog row in its own context, so a failure here does not touch the
        /// caller's pending changes. Errors are logged and not rethrown. The device is read after
        /// saving only to name it in the log line.
        /// </summary>
        public static void AddAcessoVagaLog(int unidade_id, int? vaga_utilizada, int? ocupante_id_local, int? ocupante_id, int? ocupante_visitante_id_local, int? ocupante_visitante_id, int? dispositivo_id_local, int? dispositivo_id, ControleVagaAcao acao, bool acesso_autorizado, int receptorSaidaId, 
            string descricao, int? ocupante_uso_id_local, int? ocupante_uso_id, int? ocupante_uso_visitante_id_local, int? ocupante_uso_visitante_id, DateTime dt_registro)
        {
            Dispositivo dispositivo = null;
            try
            {
                using (IntegradorDbContext dbContext = new IntegradorDbContext())
                {
                    ControleVagaLog controleVagaLog = new ControleVagaLog();
                    controleVagaLog.unidade = unidade_id;
                    controleVagaLog.vaga_utilizada = vaga_utilizada;
                    controleVagaLog.ocupante_id_local = ocupante_id_local;
                    controleVagaLog.ocupante_id = ocupante_id;
                    controleVagaLog.ocupante_visitante_id_local = ocupante_visitante_id_local;
                    controleVagaLog.ocupante_visitante_id = ocupante_visitante_id;
                    controleVagaLog.dispositivo_id_local = dispositivo_id_local;
                    controleVagaLog.dispositivo_id = dispositivo_id;
                    controleVagaLog.acao = (int)acao;
                    controleVagaLog.acesso_autorizado = acesso_autorizado;
                    controleVagaLog.receptor_saida_id = receptorSaidaId;
                    controleVagaLog.descricao = descricao;
                    controleVagaLog.ocupante_uso_id_local = ocupante_uso_id_local;
                    controleVagaLog.ocupante_uso_id = ocupante_uso_id;
                    controleVagaLog.ocupante_uso_visitante_id_local = ocupante_uso_visitante_id_local;
                    controleVagaLog.ocupante_uso_visitante_id = ocupante_uso_visitante_id;
                    controleVagaLog.dt_registro = dt_registro;
                    controleVagaLog.sincronizado = false;

                    dbContext.ControleVagaLog.Add(controleVagaLog);
                    dbContext.SaveChanges();

                    dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo_id_local);
                }

                AddLog(LogTipo.INFO, $"Dispositivo {dispositivo?.identificador}({dispositivo_id_local}), Ação - {acao}, Autorização - {(acesso_autorizado ? "Autorizado" : "Não autorizado")}");
            }
            catch (Exception ex)
            {
                AddLog(MiveMex.Enumeration.LogTipo.ERROR, "Erro ao salvar log: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }


        /// <summary>
        /// Makes sure each active space of tipo 5 or higher under the unit, as a child or lessee,
        /// has its occupancy rows. Tipo 7 expects 2 rows, tipo 8 expects 3, and any other tipo
        /// expects 1. Rows are created only when a space has none; any other wrong count is
        /// reported and left unchanged.
        /// </summary>
        private static void VerificarVagaOcupante(int unidade, int? ocupante_id_local, int? ocupante_id, int? ocupante_visitante_id_local, int? ocupante_visitante_id, int dispositivo_id_local, int? dispositivo, ControleVagaAcao acao, int receptorSaidaId)
        {
            using (IntegradorDbContext dbContext = new IntegradorDbContext())
            {
                foreach (Unidade vaga in dbContext.Unidade.Where(x => x.ativo && (x.unidade_pai == unidade || x.unidade_locadora == unidade) && x.tipo >= 5).ToList())
                {
                    List<UnidadeOcupante> ocupantes = dbContext.UnidadeOcupante.Where(x => x.unidade_id == vaga.unidade).ToList();

                    switch (vaga.tipo)
                    {
                        case 7:
                            if (ocupantes.Count() == 0)
                            {
                                var novoUnidadeOcupanteCarro = new UnidadeOcupante();
                                novoUnidadeOcupanteCarro.unidade_id = vaga.unidade;
                                novoUnidadeOcupanteCarro.dt_insert = DateTime.Now;
                                novoUnidadeOcupanteCarro.sincronizado = false;
                                dbContext.UnidadeOcupante.Add(novoUnidadeOcupanteCarro);
                                var novoUnidadeOcupanteVisitante = new UnidadeOcupante();
                                novoUnidadeOcupanteVisitante.unidade_id = vaga.unidade;
                                novoUnidadeOcupanteVisitante.dt_insert = DateTime.Now;
                                novoUnidadeOcupanteVisitante.sincronizado = false;
                                dbContext.UnidadeOcupante.Add(novoUnidadeOcupanteVisitante);

                                dbContext.SaveChanges();
                            }
                            else if (ocupantes.Count() != 2)
                            {
                                // Example: a tipo 7 space with 1 row reports "menos", and one with
                                // 3 rows reports "mais". The space log is written with
                                // acesso_autorizado true, since it records data state, not a
                                // denial.
                                string mensagemErro = "Vaga " + vaga.unidade.ToString() + " possui " + ((ocupantes.Count() < 2) ? "menos" : "mais") + " relações de ocupação do que deveria";
                                AddLog(LogTipo.WARN, mensagemErro);

                                AddAcessoVagaLog(unidade, null, ocupante_id_local, ocupante_id, ocupante_visitante_id_local, ocupante_visitante_id, dispositivo_id_local, dispositivo, acao, true, receptorSaidaId, mensagemErro, null, null, null, null, DateTime.Now);
                            }
                            break;
                        case 8:
                            if (ocupantes.Count() == 0)
                            {
                                var novoUnidadeOcupanteCarro = new UnidadeOcupante();
                                novoUnidadeOcupanteCarro.unidade_id = vaga.unidade;
                                novoUnidadeOcupanteCarro.dt_insert = DateTime.Now;
                                novoUnidadeOcupanteCarro.sincronizado = false;
                                dbContext.UnidadeOcupante.Add(novoUnidadeOcupanteCarro);
                                var novoUnidadeOcupanteMoto = new UnidadeOcupante();
                                novoUnidadeOcupanteMoto.unidade_id = vaga.unidade;
                                novoUnidadeOcupanteMoto.dt_insert = DateTime.Now;
                                novoUnidadeOcupanteMoto.sincronizado = false;
                                dbContext.UnidadeOcupante.Add(novoUnidadeOcupanteMoto);
                                var novoUnidadeOcupanteVisitante = new UnidadeOcupante();
                                novoUnidadeOcupanteVisitante.unidade_id = vaga.unidade;
                                novoUnidadeOcupanteVisitante.dt_insert = DateTime.Now;
                                novoUnidadeOcupanteVisitante.sincronizado = false;
                                dbContext.UnidadeOcupante.Add(novoUnidadeOcupanteVisitante);

                                dbContext.SaveChanges();
                            }
                            else if (ocupantes.Count() != 3)
                            {
                                string mensagemErro = "Vaga " + vaga.unidade.ToString() + " possui " + ((ocupantes.Count() < 3) ? "menos" : "mais") + " relações de ocupação do que deveria";
                                AddLog(LogTipo.WARN, mensagemErro);

                                AddAcessoVagaLog(unidade, null, ocupante_id_local, ocupante_id, ocupante_visitante_id_local, ocupante_visitante_id, dispositivo_id_local, dispositivo, acao, true, receptorSaidaId, mensagemErro, null, null, null, null, DateTime.Now);
                            }
                            break;
                        default:
                            if (ocupantes.Count() == 0)
                            {
                                var novoUnidadeOcupanteOutros = new UnidadeOcupante();
                                novoUnidadeOcupanteOutros.unidade_id = vaga.unidade;
                                novoUnidadeOcupanteOutros.dt_insert = DateTime.Now;
                                novoUnidadeOcupanteOutros.sincronizado = false;
                                dbContext.UnidadeOcupante.Add(novoUnidadeOcupanteOutros);
                                dbContext.SaveChanges();
                            }
                            else if (ocupantes.Count() > 1)
                            {
                                string mensagemErro = "Vaga " + vaga.unidade.ToString() + " possui mais relações de ocupação do que deveria";
                                AddLog(LogTipo.WARN, mensagemErro);

                                AddAcessoVagaLog(unidade, null, ocupante_id_local, ocupante_id, ocupante_visitante_id_local, ocupante_visitante_id, dispositivo_id_local, dispositivo, acao, true, receptorSaidaId, mensagemErro, null, null, null, null, DateTime.Now);
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Evitar loop na validação movido para cá para poder compartilhar entre mais de uma tabela
        /// </summary>
        private static bool ValidarEventoAcesso(int? moradorIdLocal, int? visitanteIdLocal, int saidaId, DateTime data)
        {
            // The first access for a resident, visitor and output pair returns true and is
            // recorded. Later calls within 180 seconds return false without refreshing the time,
            // so the window counts from the last true. Example: true at 10:00:00, false at
            // 10:02:00, true again at 10:03:00, because the comparison is inclusive.
            lock (ultimosAcessos)
            {
                AcessoVaga acessoVaga = ultimosAcessos.FirstOrDefault(x => x.moradorIdLocal == moradorIdLocal && x.visitanteIdLocal == visitanteIdLocal && x.saidaId == saidaId);
                if (acessoVaga != null)
                {
                    if (acessoVaga.data.AddSeconds(INTERVALO) <= data)
                    {
                        ultimosAcessos.Remove(acessoVaga);

                        ultimosAcessos.Add(new AcessoVaga(moradorIdLocal, visitanteIdLocal, saidaId, data));

                        return true;
                    }
                }
                else
                {
                    ultimosAcessos.Add(new AcessoVaga(moradorIdLocal, visitanteIdLocal, saidaId, data));
                    return true;
                }

                return false;
            }
        }

        /// <summary>
        /// Prefers the vehicle plate and falls back to the person's name. Returns null when neither
        /// exists, which leaves that part of a message empty.
        /// </summary>
        private static string GetNome(Morador morador)
        {
            return morador?.veiculo?.placa ?? morador?.pessoa?.nome;
        }
    }
}
