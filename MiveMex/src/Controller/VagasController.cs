/*
 * Decides whether a resident's device may pass a gate output under parking-space control, and
 * keeps a record of which resident holds which parking space. AutorizarAcessoVaga reads the enable
 * flags, resolves the device, its resident and its unit, and calls VerificarVagaOcupante so each
 * active space of the unit has its expected number of UnidadeOcupante rows. On entry it then
 * claims or refreshes a row, and on exit it frees one. Every outcome goes to the text log, and to
 * ControleVagaLog through AddAcessoVagaLog only when ValidarEventoAcesso lets it through.
 * ValidarEventoAcesso keeps a static in-memory list of the last accepted event per resident and
 * output. Each method opens its own IntegradorDbContext, so their saves are separate rather than
 * one transaction.
 */
using MiveMex.Enumeration;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace MiveMex.Controller
{
    public class VagasController
    {
        /// <summary>
        /// In-memory record of the last accepted event for one resident at one gate output; used
        /// only by ValidarEventoAcesso to throttle ControleVagaLog rows.
        /// </summary>
        private class AcessoVaga
        {
            public int moradorId { get; set; }
            public int saidaId { get; set; }
            public DateTime data { get; set; }
            public AcessoVaga(int moradorId, int saidaId, DateTime data)
            {
                this.moradorId = moradorId;
                this.saidaId = saidaId;
                this.data = data;
            }
        }

        /// <summary>
        /// Shared by every call to ValidarEventoAcesso; concurrent callers access it under a lock
        /// on the list itself.
        /// </summary>
        private static List<AcessoVaga> ultimosAcessos = new List<AcessoVaga>();

        /// <summary>
        /// Compared with AddSeconds in ValidarEventoAcesso, and the test there is &lt;=, so an
        /// event exactly 180 seconds after the stored one is accepted.
        /// </summary>
        private const int INTERVALO = 180; //3 minutos

        /// <summary>
        /// Compared with the resident's vehicle tipo_id to let motorcycles through without taking a
        /// space when vagasIgnorarMoto is on.
        /// </summary>
        private const int TIPO_VEICULO_MOTO = 32;

        /// <summary>
        /// Returns true to open the gate. That happens when control is off, when the output is not
        /// marked for control, when a motorcycle is let through, when an entry finds or already
        /// holds a space, and on any exit. It returns false for an unknown device, a device without
        /// a resident, no free space, an action that is neither entry nor exit, or an exception.
        /// carregarParametros chooses between reading the flags from the database and using the
        /// cached GlobalVariables.
        /// </summary>
        public static bool AutorizarAcessoVaga(int dispositivo_id_local, ControleVagaAcao acao, int receptorSaidaId, bool carregarParametros = false)
        {
            try
            {
                using (var ctx = new IntegradorDbContext())
                {
                    bool vagasAtivo = false;
                    bool vagasIgnorarMoto = false;
                    // Loaded before the flags because it is needed both for the marca_acesso check
                    // and for the receptor data passed to EventoController.
                    var saida = ctx.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaidaId);
                    if (carregarParametros)
                    {
                        // Reads the first Condominio row; with no row both flags stay false, so
                        // control counts as inactive.
                        vagasAtivo = ctx.Condominio.Select(x => x.controle_vagas_ativo).FirstOrDefault();
                        vagasIgnorarMoto = ctx.Condominio.Select(x => x.vagas_ignorar_moto).FirstOrDefault();
                    }
                    else
                    {
                        vagasAtivo = GlobalVariables.CONTROLE_VAGAS_ATIVO;
                        vagasIgnorarMoto = GlobalVariables.VAGAS_IGNORAR_MOTO;
                    }

                    // With control off, passage is allowed without touching spaces or writing
                    // ControleVagaLog rows.
                    if (!vagasAtivo)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Controle de vagas - Controle de vagas inativo");
                        return true;
                    }

                    if(!saida.marca_acesso)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Controle de vagas - Saída não habilitada para controle de vagas: " + receptorSaidaId);
                        return true;
                    }
                    var dispositivo = ctx.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo_id_local);
                    // The unit is fetched by a second query that projects the device's navigation
                    // property; its unidade field is the id every space query below filters on.
                    var unidade = ctx.Dispositivo.Where(x => x.id_local == dispositivo_id_local).Select(x => x.unidade).FirstOrDefault();

                    if (dispositivo == null)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.ERRO, "Dispositivo não encontrado");
                        return false;
                    }
                    // A device with no resident cannot claim a space, so it is refused with only a
                    // text log entry.
                    if (dispositivo.morador_id_local == null)
                    {
                        LogManager.Add(null, Enumeration.LogTipo.ERRO, "Dispositivo não possui morador associado");
                        return false;
                    }

                    if(vagasIgnorarMoto)
                    {
                        // The ?. makes the comparison false when the resident has no vehicle, so
                        // such residents fall through to normal space control.
                        if(dispositivo.morador.veiculo?.tipo_id == TIPO_VEICULO_MOTO)
                        {
                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Passagem liberada para motocicleta");
                            return true;
                        }
                    }


                    if (acao == ControleVagaAcao.ENTRADA)
                    {
                        // Runs first so spaces with no UnidadeOcupante rows get empty rows saved,
                        // which the free-space query below can then find.
                        VerificarVagaOcupante(unidade.unidade, dispositivo.morador_id_local, dispositivo.morador_id, dispositivo.id_local, dispositivo.dispositivo, acao, receptorSaidaId);
                        // Occupied rows of the unit's spaces: spaces whose parent is the unit and
                        // that are not rented out, or spaces rented to the unit. The tipo filter
                        // relies on every space type being numbered at or above
                        // VAGA_ESTACIONAMENTO.
                        List<UnidadeOcupante> vagas = ctx.UnidadeOcupante.Where(x => x.unidade.ativo
                        && ((x.unidade.unidade_pai == unidade.unidade && x.unidade.unidade_locadora == null) || (x.unidade.unidade_locadora == unidade.unidade))
                        && x.unidade.tipo >= (int)UnidadeTipo.VAGA_ESTACIONAMENTO
                        && x.ocupante_id_local != null)
                        .ToList();

                        if (vagas.Any())
                        {
                            // If the resident already holds a row (an entry without a recorded
                            // exit), the row is refreshed and passage is allowed without taking a
                            // second space.
                            UnidadeOcupante vagaSelecionada = vagas.FirstOrDefault(x => x.ocupante_id_local == dispositivo.morador_id_local);

                            if (vagaSelecionada != null)
                            {
                                vagaSelecionada.ocupante_id_local = dispositivo.morador_id_local;
                                vagaSelecionada.ocupante_id = dispositivo.morador_id;
                                vagaSelecionada.dt_ocupacao = DateTime.Now;
                                vagaSelecionada.sincronizado = false;
                                vagaSelecionada.dt_update = DateTime.Now;

                                string descricao = $"Controle de vagas - Vaga {vagaSelecionada.unidade_id} já ocupada pelo morador {dispositivo.morador_id_local}, atualizando dados de uso de vaga";

                                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, descricao);
                                ctx.SaveChanges();

                                // The throttle only decides whether a ControleVagaLog row is
                                // written; the space update above is saved either way.
                                if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                                {
                                    AddAcessoVagaLog(unidade.unidade, vagaSelecionada.unidade_id, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                    acao, true, receptorSaidaId, descricao, null, null, (DateTime)vagaSelecionada.dt_ocupacao);
                                }

                                return true;
                            }

                            // Rows held by inactive residents are freed and saved here, so the
                            // free-space query that follows can hand those spaces to this resident
                            // in the same call.
                            if (vagas.Any(x => !x.ocupante.ativo))
                            {
                                foreach (var vaga in vagas.Where(x => !x.ocupante.ativo).ToList())
                                {
                                    vaga.ocupante_id_local = null;
                                    vaga.ocupante_id = null;
                                    vaga.dt_liberacao = DateTime.Now;
                                    vaga.sincronizado = false;
                                    vaga.dt_update = DateTime.Now;
                                }
                                ctx.SaveChanges();
                            }
                        }

                        // Takes the first free row the database returns; no ordering is applied,
                        // so which space is chosen is not fixed.
                        UnidadeOcupante vagaDisponivel = ctx.UnidadeOcupante.Where(x => x.unidade.ativo
                        && ((x.unidade.unidade_pai == unidade.unidade && x.unidade.unidade_locadora == null) || (x.unidade.unidade_locadora == unidade.unidade))
                        && x.unidade.tipo >= (int)UnidadeTipo.VAGA_ESTACIONAMENTO
                        && x.ocupante_id_local == null)
                        .FirstOrDefault();

                        if (vagaDisponivel != null)
                        {
                            vagaDisponivel.ocupante_id_local = dispositivo.morador_id_local;
                            vagaDisponivel.ocupante_id = dispositivo.morador_id;
                            vagaDisponivel.dt_ocupacao = DateTime.Now;
                            vagaDisponivel.sincronizado = false;
                            vagaDisponivel.dt_update = DateTime.Now;

                            string descricao = "Controle de vagas - Vaga " + vagaDisponivel.unidade_id + " ocupada por morador " + dispositivo.morador_id_local;

                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, descricao);
                            ctx.SaveChanges();

                            if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                            {
                                AddAcessoVagaLog(unidade.unidade, vagaDisponivel.unidade_id, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                acao, true, receptorSaidaId, descricao, null, null, (DateTime)vagaDisponivel.dt_ocupacao);
                            }

                            return true;
                        }

                        // Reached when the resident holds no row and no free row exists; the entry
                        // is refused.
                        string descricaoFalha = "Controle de vagas - Não há vagas disponíveis para esta unidade - Unidade: " + unidade.unidade;

                        // One refused row per occupied space, each naming the current holder in
                        // the ocupante_uso fields, all under a single throttle check. For example,
                        // two spaces both held gives two rows.
                        if (vagas.Any())
                        {
                            if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                            {
                                foreach (var vaga in vagas)
                                {
                                    AddAcessoVagaLog(unidade.unidade, null, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                    acao, false, receptorSaidaId, descricaoFalha, vaga.ocupante_id_local, vaga.ocupante_id, DateTime.Now);
                                }
                            }
                        }
                        else
                        {
                            if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                            {
                                AddAcessoVagaLog(unidade.unidade, null, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                    acao, false, receptorSaidaId, descricaoFalha, null, null, DateTime.Now);
                            }
                        }
                        LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, descricaoFalha);

                        string unidadesComVagas = "";
                        if(vagas.Count > 0)
                            unidadesComVagas = string.Join(";", vagas.Select(x => x.ocupante?.veiculo?.modelo?.nome + "-" + x.ocupante?.veiculo?.placa).ToList());
                        else
                            unidadesComVagas = "Sem vagas associadas";

                        // The refusal event is raised on every refused entry, outside the throttle
                        // check.
                        EventoController.Add(EventoController.InteratorEventoPN.CONTROLE_VAGA_ENTRADA, null, dispositivo.tipo_id, dispositivo.serial,
                        saida.receptor.modulo_id, saida.receptor.receptor_numero, saida.receptor.receptor_tipo, saida.numero, DateTime.Now, true, null, carregarParametros, null, null, null, null, null, null, unidadesComVagas);

                        return false;
                    }
                    else if (acao == ControleVagaAcao.SAIDA)
                    {
                        VerificarVagaOcupante(unidade.unidade, dispositivo.morador_id_local, dispositivo.morador_id, dispositivo.id_local, dispositivo.dispositivo, acao, receptorSaidaId);
                        // Unlike the entry queries, this one matches any space whose parent or
                        // renter is the unit, without excluding spaces rented to another unit.
                        var vaga = ctx.UnidadeOcupante.Where(x => x.unidade.ativo
                        && (x.unidade.unidade_pai == unidade.unidade || x.unidade.unidade_locadora == unidade.unidade)
                        && x.unidade.tipo >= (int)UnidadeTipo.VAGA_ESTACIONAMENTO
                        && x.ocupante_id_local == dispositivo.morador_id_local
                        ).FirstOrDefault();
                        if (vaga != null)
                        {
                            // Frees the resident's row. If the resident somehow holds several,
                            // only the first found is freed.
                            vaga.ocupante_id_local = null;
                            vaga.ocupante_id = null;
                            vaga.dt_liberacao = DateTime.Now;
                            vaga.sincronizado = false;
                            vaga.dt_update = DateTime.Now;
                            ctx.SaveChanges();

                            string descricao = "Controle de vagas - Vaga: " + vaga.unidade_id + " liberada por " + dispositivo.morador_id_local;
                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, descricao);

                            if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                            {
                                AddAcessoVagaLog(unidade.unidade, vaga.unidade_id, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                acao, true, receptorSaidaId, descricao, null, null, (DateTime)vaga.dt_liberacao);
                            }
                        }
                        else
                        {
                            // An exit with no held space is still authorized and logged as such.
                            string descricao = "Vaga liberada por " + dispositivo.morador_id_local + ", porém não havia vaga ocupada por esse morador";

                            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, descricao);

                            if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                            {
                                AddAcessoVagaLog(unidade.unidade, null, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                acao, true, receptorSaidaId, descricao, null, null, DateTime.Now);
                            }
                        }
                        return true;
                    }

                    // Reached only when acao is neither ENTRADA nor SAIDA.
                    string descricaoErro = "Controle de vagas - Direção inválida";
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, descricaoErro);

                    // Here the event is raised only inside the throttle check, so repeated reads
                    // within the interval produce neither a log row nor an event.
                    if (ValidarEventoAcesso((int)dispositivo.morador_id_local, receptorSaidaId, DateTime.Now))
                    {
                        AddAcessoVagaLog(unidade.unidade, null, (int)dispositivo.morador_id_local, dispositivo.morador_id, dispositivo_id_local, dispositivo.dispositivo,
                                acao, false, receptorSaidaId, descricaoErro, null, null, DateTime.Now);

                        EventoController.Add(EventoController.InteratorEventoPN.CONTROLE_VAGA_ENTRADA, null, dispositivo.tipo_id, dispositivo.serial,
                            saida.receptor.modulo_id, saida.receptor.receptor_numero, saida.receptor.receptor_tipo, saida.numero, DateTime.Now, true, null, carregarParametros, null, null, null, null, null, null, "Erro de configuração");
                    }

                    return false;
                }
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown. Control falls to the final log line
                // and returns false, and changes already saved by earlier SaveChanges calls stay
                // in the database.
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Controle de vagas - Exceção: " + e.Message + " ----- " + e.StackTrace);
            }

            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Controle de vagas - Nenhuma condição atendida - Dispositivo " + dispositivo_id_local +", Ação - " + acao + ", Autorização - Não autorizado");
            return false;
        }

        /// <summary>
        /// Writes one ControleVagaLog row in its own context, marked unsynchronized. vaga_utilizada
        /// is null when no space was involved, and the ocupante_uso fields identify the holder of a
        /// space on a refused entry. Errors are logged and swallowed, so callers carry on even when
        /// the row is not saved.
        /// </summary>
        public static void AddAcessoVagaLog(int unidade_id, int? vaga_utilizada, int? ocupante_id_local, int? ocupante_id,
            int dispositivo_id_local, int? dispositivo_id, ControleVagaAcao acao, bool acesso_autorizado, int receptorSaidaId, string descricao, int? ocupante_uso_id_local, int? ocupante_uso_id, DateTime dt_registro)
        {
            try
            {
                using (var ctx = new IntegradorDbContext())
                {
                    ControleVagaLog log = new ControleVagaLog();
                    log.unidade = unidade_id;
                    log.vaga_utilizada = vaga_utilizada;
                    log.ocupante_id_local = ocupante_id_local;
                    log.ocupante_id = ocupante_id;
                    log.dispositivo_id_local = dispositivo_id_local;
                    log.dispositivo_id = dispositivo_id;
                    log.acao = (int)acao;
                    log.acesso_autorizado = acesso_autorizado;
                    log.receptor_saida_id = receptorSaidaId;
                    log.descricao = descricao;
                    log.ocupante_uso_id_local = ocupante_uso_id_local;
                    log.ocupante_uso_id = ocupante_uso_id;
                    log.dt_registro = dt_registro;
                    log.sincronizado = false;
                    ctx.ControleVagaLog.Add(log);
                    ctx.SaveChanges();
                }

                // Written only after the row is saved; on failure only the exception entry
                // appears.
                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Controle de vagas - Dispositivo " + dispositivo_id_local + ", Ação - " + acao + ", Autorização - " + (acesso_autorizado ? "Autorizado" : "Não autorizado"));
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, "Controle de vagas - Erro ao salvar log: " + e.Message + " ----- " + e.StackTrace);
            }
        }

        /// <summary>
        /// Checks each active space of the unit, whether the unit is its parent or its renter,
        /// against an expected row count: one for ordinary types, two for VAGA_MOTO and three for
        /// VAGA_CARRETA. Missing rows are created only when there are none at all; any other
        /// mismatch is logged but left uncorrected. Space types not listed in the switch are
        /// skipped.
        /// </summary>
        private static void VerificarVagaOcupante(int unidade, int? morador_id_local, int? morador_id, int dispositivo_id_local, int? dispositivo, ControleVagaAcao acao, int receptorSaidaId)
        {
            using (var ctx = new IntegradorDbContext())
            {
                var unidadeVagas = ctx.Unidade.Where(x => x.ativo && 
                    (x.unidade_pai == unidade || x.unidade_locadora == unidade) && 
                    x.tipo >= (int)UnidadeTipo.VAGA_ESTACIONAMENTO).ToList();

                foreach (var vaga in unidadeVagas)
                {
                    // Queries the rows of each space separately, so a unit with n spaces costs n
                    // extra queries.
                    List<UnidadeOcupante> ocupantes = ctx.UnidadeOcupante.Where(x => x.unidade_id == vaga.unidade).ToList();

                    switch (vaga.tipo)
                    {
                        case (int)UnidadeTipo.VAGA_ESTACIONAMENTO:
                        case (int)UnidadeTipo.VAGA_DEFICIENTE:
                        case (int)UnidadeTipo.VAGA_VISITANTE:
                        case (int)UnidadeTipo.VAGA_OCIOSA:
                        case (int)UnidadeTipo.VAGA_FIXA:
                            {
                                // Zero rows gets one empty row. More than one gets an error in the
                                // text log and a ControleVagaLog row, which carries
                                // acesso_autorizado true because it does not record a refusal.
                                if (ocupantes.Count() == 0)
                                {
                                    UnidadeOcupante unidadeOcupante = new UnidadeOcupante();
                                    unidadeOcupante.unidade_id = vaga.unidade;
                                    unidadeOcupante.dt_insert = DateTime.Now;
                                    unidadeOcupante.sincronizado = false;
                                    ctx.UnidadeOcupante.Add(unidadeOcupante);
                                    ctx.SaveChanges();
                                }
                                else if (ocupantes.Count() > 1)
                                {
                                    string descricao = "Vaga " + vaga.unidade + " possui mais relações de ocupação do que deveria";
                                    LogManager.Add(null, Enumeration.LogTipo.ERRO, descricao);
                                    AddAcessoVagaLog(unidade, null, morador_id_local, morador_id, dispositivo_id_local, dispositivo,
                                         acao, true, receptorSaidaId, descricao, null, null, DateTime.Now);
                                }
                            }
                            break;
                        case (int)UnidadeTipo.VAGA_MOTO:
                            {
                                // Two empty rows, so up to two residents can hold this space at
                                // once, since entry claims the first free row of any space.
                                if (ocupantes.Count() == 0)
                                {
                                    UnidadeOcupante unidadeOcupante = new UnidadeOcupante();
                                    unidadeOcupante.unidade_id = vaga.unidade;
                                    unidadeOcupante.dt_insert = DateTime.Now;
                                    unidadeOcupante.sincronizado = false;
                                    ctx.UnidadeOcupante.Add(unidadeOcupante);

                                    UnidadeOcupante unidadeOcupante2 = new UnidadeOcupante();
                                    unidadeOcupante2.unidade_id = vaga.unidade;
                                    unidadeOcupante2.dt_insert = DateTime.Now;
                                    unidadeOcupante2.sincronizado = false;
                                    ctx.UnidadeOcupante.Add(unidadeOcupante2);
                                    ctx.SaveChanges();
                                }
                                else if (ocupantes.Count() != 2)
                                {
                                    // The message says "menos" for 1 row and "mais" for 3 or more;
                                    // 0 is handled above and 2 is correct.
                                    string descricao = "Vaga " + vaga.unidade + " possui " + (ocupantes.Count() < 2 ? "menos" : "mais") + " relações de ocupação do que deveria";
                                    LogManager.Add(null, Enumeration.LogTipo.ERRO, descricao);
                                    AddAcessoVagaLog(unidade, null, morador_id_local, morador_id, dispositivo_id_local, dispositivo,
                                         acao, true, receptorSaidaId, descricao, null, null, DateTime.Now);
                                }
                            }
                            break;
                        case (int)UnidadeTipo.VAGA_CARRETA:
                            {
                                // Three empty rows, so up to three residents can hold this space
                                // at once.
                                if (ocupantes.Count() == 0)
                                {
                                    UnidadeOcupante unidadeOcupante = new UnidadeOcupante();
                                    unidadeOcupante.unidade_id = vaga.unidade;
                                    unidadeOcupante.dt_insert = DateTime.Now;
                                    unidadeOcupante.sincronizado = false;
                                    ctx.UnidadeOcupante.Add(unidadeOcupante);

                                    UnidadeOcupante unidadeOcupante2 = new UnidadeOcupante();
                                    unidadeOcupante2.unidade_id = vaga.unidade;
                                    unidadeOcupante2.dt_insert = DateTime.Now;
                                    unidadeOcupante2.sincronizado = false;
                                    ctx.UnidadeOcupante.Add(unidadeOcupante2);

                                    UnidadeOcupante unidadeOcupante3 = new UnidadeOcupante();
                                    unidadeOcupante3.unidade_id = vaga.unidade;
                                    unidadeOcupante3.dt_insert = DateTime.Now;
                                    unidadeOcupante3.sincronizado = false;
                                    ctx.UnidadeOcupante.Add(unidadeOcupante3);
                                    ctx.SaveChanges();
                                }
                                else if (ocupantes.Count() != 3)
                                {
                                    // The message says "menos" for 1 or 2 rows and "mais" for 4 or
                                    // more.
                                    string descricao = "Vaga " + vaga.unidade + " possui " + (ocupantes.Count() < 3 ? "menos" : "mais") + " relações de ocupação do que deveria";
                                    LogManager.Add(null, Enumeration.LogTipo.ERRO, descricao);
                                    AddAcessoVagaLog(unidade, null, morador_id_local, morador_id, dispositivo_id_local, dispositivo,
                                         acao, true, receptorSaidaId, descricao, null, null, DateTime.Now);
                                }
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true and stores the time when the resident and output pair has no record, or
        /// when at least INTERVALO seconds have passed since the stored time. Otherwise it returns
        /// false and keeps the old time. For example, with acceptance at 10:00:00, a call at
        /// 10:02:00 is refused and a call at 10:03:00 is accepted and becomes the new reference, so
        /// reads every minute are accepted only every third minute.
        /// </summary>
        private static bool ValidarEventoAcesso(int moradorId, int saidaId, DateTime data)
        {
            // The list is static and shared by all calls, so reads and updates happen under this
            // lock.
            lock (ultimosAcessos)
            {
                var acesso = ultimosAcessos.FirstOrDefault(x => x.moradorId == moradorId && x.saidaId == saidaId);

                if (acesso != null)
                {
                    if (acesso.data.AddSeconds(INTERVALO) <= data)
                    {
                        // Removing and re-adding keeps at most one entry per resident and output
                        // pair.
                        ultimosAcessos.Remove(acesso);
                        ultimosAcessos.Add(new AcessoVaga(moradorId, saidaId, data));
                        return true;
                    }
                }
                else
                {
                    ultimosAcessos.Add(new AcessoVaga(moradorId, saidaId, data));
                    return true;
                }
                return false;
            }
        }
    }
}
