/*
 * Decides online whether a credential read at an access output is let through, and finds today's
 * approved reservation for an area. AutorizarAcesso opens one database context and loads the
 * credential, output, holder and time zones. It runs its checks in order and stops at the first
 * refusal. CreatePredicate and DIA_SEMANA turn the current weekday into a filter on the time
 * zones, RodarValidacaoCustomizada adds a condominium-specific rule on the same context, and
 * VagasController decides on parking last. Every refusal goes through Negar, which logs it and
 * returns false, while each reservation lookup opens and disposes its own context.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Data.Entity;
using System.Linq.Expressions;
using MiveMex;
using MiveMex.DB;
using MiveMex.DB.Utility;
using MiveMex.DB.Model;
using System.Reflection;
using System.DirectoryServices.AccountManagement;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;


namespace Integrador.Controller
{
    public static class AcessoController
    {

        /// <summary>
        /// Indexed by (int)DayOfWeek, so Sunday (0) gives "domingo" and Saturday (6) gives
        /// "sabado". Each entry is used as the name of a ZonaTempo property, so the order must
        /// follow DayOfWeek.
        /// </summary>
        public static readonly string[] DIA_SEMANA = new string[] {
        "domingo",
        "segunda",
        "terca",
        "quarta",
        "quinta",
        "sexta",
        "sabado"
        };

        /// <summary>
        /// Builds an expression tree x =&gt; x.columnName == searchValue that the query provider
        /// can translate, rather than a compiled delegate. When ZonaTempo has no public property of
        /// that name, the body is the constant true and the filter keeps every row. Example: on a
        /// Monday AutorizarAcesso passes "segunda" and true, giving x =&gt; x.segunda == true.
        /// </summary>
        public static Expression<Func<ZonaTempo, bool>> CreatePredicate(string columnName, object searchValue)
        {
            var param = Expression.Parameter(typeof(ZonaTempo), "x");
            Expression body;
            if (typeof(ZonaTempo).GetProperties().FirstOrDefault(p => p.Name == columnName) != null)
                body = Expression.Equal(Expression.PropertyOrField(param, columnName), Expression.Constant(searchValue));
            else
                body = Expression.Constant(true);
            return Expression.Lambda<Func<ZonaTempo, bool>>(body, param);
        }

        /// <summary>
        /// Returns null when the area does not exist or no reservation matches. A match is active,
        /// approved and has start and end days that include today. TruncateTime compares by day
        /// only, so a reservation from 10:00 to 09:00 the next day matches on both days at any
        /// hour. With several matches, FirstOrDefault returns one with no ordering given here.
        /// </summary>
        public static Reserva InferirReserva(int areaId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var hoje = DateTime.Now.Date;
                var existeArea = dbContext.Area.FirstOrDefault(x => x.area == areaId);
                if (existeArea == null)
                    return null;

                return dbContext.Reserva.FirstOrDefault(x => x.area == areaId 
                    && DbFunctions.TruncateTime(x.dt_inicio) <= hoje 
                    && DbFunctions.TruncateTime(x.dt_fim) >= hoje 
                    && x.ativo
                    && x.status == (int)Reserva.StatusReserva.Aprovado);
            }
        }

        /// <summary>
        /// Same lookup as InferirReserva, narrowed to reservations of the given unit.
        /// </summary>
        public static Reserva InferirReservaPorUnidade(int areaId, int unidadeId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var hoje = DateTime.Now.Date;
                var existeArea = dbContext.Area.FirstOrDefault(x => x.area == areaId);
                if (existeArea == null)
                    return null;

                return dbContext.Reserva.FirstOrDefault(x => x.area == areaId 
                    && x.unidade_id == unidadeId
                    && DbFunctions.TruncateTime(x.dt_inicio) <= hoje 
                    && DbFunctions.TruncateTime(x.dt_fim) >= hoje
                    && x.ativo
                    && x.status == (int)Reserva.StatusReserva.Aprovado);
            }
        }

        /// <summary>
        /// Returns (true, "Acesso liberado") unless the condominium, the output and the presence of
        /// a visitor or authorization all match the condition below. Only in that case does it
        /// check the destination unit, the visitor type's areas and whether a responsible resident
        /// is present. The first item allows passage, and the second is the reason AutorizarAcesso
        /// logs on refusal.
        /// </summary>
        public static (bool, string) RodarValidacaoCustomizada(IntegradorDbContext dbContext, ReceptorSaida saida, 
            Dispositivo dispositivo, Grupo grupo, Morador morador, Visitante visitante, AutorizacaoAcesso autorizacao, 
            VisitanteTipo visTipoVisitante, VisitanteTipo visTipoAutorizacao)
        {
            if (GlobalVariables.ID_CONDOMINIO == 125 
                && saida.receptor_saida == 8268 
                && (visitante != null || autorizacao != null))
            {
                //recuperar unidade de destino
                var unidadeDestinoId = visitante?.ultima_visita_unidade_id ?? autorizacao?.unidade_id;
                var hoje = DateTime.Now.Date;

                // The visitor's last visited unit takes precedence, and the authorization's unit
                // is used only when the visitor is absent or has none.
                if (unidadeDestinoId == null)
                    return (false, "Bloqueio por falta de unidade- Não há nenhuma unidade vinculada a essa passagem.");

                var listAreaSaida = dbContext.ReceptorSaidaArea.Where(x => x.receptor_saida_id == saida.receptor_saida).Select(x => x.area_id).ToList();

                // Areas are a comma-separated id list from the visitor's type, falling back to the
                // authorization's type only when the first yields null. Ids are compared as exact
                // strings, so "3,5" admits an output linked to area 5.
                var listaAreaVisitante = visTipoVisitante?.areas?.Split(',') ?? visTipoAutorizacao?.areas?.Split(',');
                if (listaAreaVisitante != null && listAreaSaida.Any(sai => listaAreaVisitante.Any(areaVisitante => areaVisitante.Equals(sai.ToString()))))
                {
                    //Recuperar moradores da unidade
                    var lsMoradores = dbContext.Morador.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.ativo && x.unidade_id == unidadeDestinoId && x.pessoa_id_local.HasValue).ToList();
                    // The id_local values of the unit's active residents that have
                    // pessoa_id_local, taken as the responsible residents.
                    var listMoradoresResponsavel = lsMoradores.Select(x => x.id_local).ToList();
                    // At least one of these residents must have entered one of this output's areas
                    // today, with the entry date compared by day. With no responsible residents
                    // this check refuses.
                    if (!dbContext.Passagem.Any(x => listAreaSaida.Contains(x.area_id) && x.dt_entrada.HasValue && DbFunctions.TruncateTime(x.dt_entrada) == hoje && x.morador_id_local.HasValue && listMoradoresResponsavel.Contains(x.morador_id_local.Value)))
                    {
                        return (false, "Bloqueio por falta de permissão- Não há nenhuma passagem de morador nessa área que valide a passagem do convidado");
                    }

                    // At least one device of those residents must also be flagged as inside the
                    // condominium, and a null flag counts as outside.
                    if (!dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => listMoradoresResponsavel.Contains(x.morador_id_local.Value)).ToList().Any(x => x.dentro_condominio.HasValue && x.dentro_condominio.Value))
                    {
                        return (false, "Bloqueio por falta de permissão- Nenhum morador responsável está dentro do condomínio");
                    }
                }
                else
                {
                    // Reached when neither type supplies areas or none of the listed areas belongs
                    // to this output.
                    return (false, "Bloqueio - O tipo do visitante não esta configurado para passar nessa área.");
                }
            }
            return (true, "Acesso liberado");
        }

        /// <summary>
        /// Online access decision for a credential read at an output: the credential must exist and be active,
        /// be inside its validity period, belong to a group the output lets through, and its holder must be
        /// active. When time zones apply to it (its holder's, its group's; those of another output do not
        /// count), one of them must cover this moment: date range, day of the week and hours. Then the
        /// condominium's custom rule and the parking control decide. A refusal is logged with its reason;
        /// any error refuses. carregarParametros reloads the parking settings before deciding.
        /// </summary>
        public static bool AutorizarAcesso(int dispositivoIdLocal, int receptorSaidaId, ModuloTipo moduloTipo, IModulo modulo = null, string ip = null, bool carregarParametros = false)
        {
            try
            {
                using (var dbContext = new IntegradorDbContext())
                {
                    var dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivoIdLocal);
                    var saida = dbContext.ReceptorSaida.FirstOrDefault(x => x.receptor_saida == receptorSaidaId);
                    if (dispositivo == null || saida == null)
                        return Negar(moduloTipo, modulo, ip, "Credencial ou saída não encontrada");
                    if (!dispositivo.ativo)
                        return Negar(moduloTipo, modulo, ip, "Credencial inativa: " + dispositivo.serial);

                    var agora = DateTime.Now;
                    // A null start or end leaves that side of the validity period open.
                    if ((dispositivo.dt_inicio != null && dispositivo.dt_inicio > agora) || (dispositivo.dt_fim != null && dispositivo.dt_fim < agora))
                        return Negar(moduloTipo, modulo, ip, "Credencial fora do período de validade: " + dispositivo.serial);

                    if (!dbContext.ReceptorSaidaGrupo.Any(x => x.receptor_saida_id == saida.receptor_saida && x.grupo_id == dispositivo.grupo_id))
                        return Negar(moduloTipo, modulo, ip, "Grupo da credencial sem permissão na saída " + saida.nome);

                    // Visitor and authorization are not checked here; they feed the custom
                    // validation further down.
                    var morador = dispositivo.morador_id_local != null ? dbContext.Morador.FirstOrDefault(x => x.id_local == dispositivo.morador_id_local) : null;
                    var visitante = dispositivo.visitante_id_local != null ? dbContext.Visitante.FirstOrDefault(x => x.id_local == dispositivo.visitante_id_local) : null;
                    var autorizacao = dispositivo.autorizacao_acesso_id_local != null ? dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.id_local == dispositivo.autorizacao_acesso_id_local) : null;
                    if (morador != null && !morador.ativo)
                        return Negar(moduloTipo, modulo, ip, "Morador inativo");

                    // Deferred query for zones bound to this output or to no output, since a null
                    // output id applies everywhere. Each zone must match one of the credential's
                    // holder ids or its group. Each comparison is guarded by a non-null credential
                    // field, so a null id on the credential never matches zones that also hold
                    // null there.
                    var zonas = dbContext.ZonaTempo.Where(x => x.ativo
                        && (x.receptor_saida_id == null || x.receptor_saida_id == saida.receptor_saida)
                        && ((dispositivo.morador_id_local != null && x.morador_id_local == dispositivo.morador_id_local)
                            || (dispositivo.visitante_id_local != null && x.visitante_id_local == dispositivo.visitante_id_local)
                            || (dispositivo.autorizacao_acesso_id_local != null && x.autorizacao_acesso_id_local == dispositivo.autorizacao_acesso_id_local)
                            || (dispositivo.grupo_id != null && x.grupo_id == dispositivo.grupo_id)));
                    // When no zone applies, there is no time restriction.
                    if (zonas.Any())
                    {
                        var hoje = agora.Date;
                        var hora = agora.TimeOfDay;
                        // Keeps the zones whose flag for today's weekday is true, filtered in the
                        // database through CreatePredicate.
                        var zonasDoDia = zonas.Where(CreatePredicate(DIA_SEMANA[(int)agora.DayOfWeek], true)).ToList();
                        // Dates are compared by day, and hours are inclusive at both ends.
                        // Example: Wednesday 14:30 passes a zone with quarta set, no date range
                        // and hours 08:00 to 18:00, but at 18:01 it is refused.
                        if (!zonasDoDia.Any(x => (x.dt_ini == null || x.dt_ini.Value.Date <= hoje) && (x.dt_fim == null || x.dt_fim.Value.Date >= hoje)
                            && x.inicio <= hora && hora <= x.fim))
                            return Negar(moduloTipo, modulo, ip, "Fora da zona de tempo permitida");
                    }

                    var grupo = dbContext.Grupo.FirstOrDefault(x => x.grupo == dispositivo.grupo_id);
                    var visTipoVisitante = visitante?.visitante_tipo_id != null ? dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == visitante.visitante_tipo_id) : null;
                    var visTipoAutorizacao = autorizacao?.visitante_tipo_id != null ? dbContext.VisitanteTipo.FirstOrDefault(x => x.visitante_tipo == autorizacao.visitante_tipo_id) : null;
                    var (validado, mensagem) = RodarValidacaoCustomizada(dbContext, saida, dispositivo, grupo, morador, visitante, autorizacao, visTipoVisitante, visTipoAutorizacao);
                    if (!validado)
                        return Negar(moduloTipo, modulo, ip, mensagem);

                    // Only direction "S" counts as leaving; any other value, null included, is
                    // treated as an entry for parking control.
                    var acao = saida.direcao == "S" ? ControleVagaAcao.SAIDA : ControleVagaAcao.ENTRADA;
                    // Runs only after every other check has passed, and carregarParametros is
                    // passed on so the parking settings can be reloaded first.
                    if (!VagasController.AutorizarAcessoVaga(dispositivo.id_local, acao, saida.receptor_saida, carregarParametros))
                        return Negar(moduloTipo, modulo, ip, "Sem vaga disponível");

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The logged reason carries the exception message and stack trace, while the
                // caller only receives false.
                return Negar(moduloTipo, modulo, ip, "Erro ao validar acesso: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Logs against the module instance when one is given, otherwise against the module type
        /// and IP. It always returns false, so callers can return its result directly.
        /// </summary>
        private static bool Negar(ModuloTipo moduloTipo, IModulo modulo, string ip, string motivo)
        {
            if (modulo != null)
                LogManager.Add(modulo, LogTipo.NEGADO, motivo);
            else
                LogManager.Add(moduloTipo, ip, LogTipo.NEGADO, motivo);
            return false;
        }
    }
}
