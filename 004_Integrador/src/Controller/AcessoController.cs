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


namespace Integrador.Controller
{
    public static class AcessoController
    {

        /// <summary>
        /// Indexed by DayOfWeek as an int, so Sunday (0) maps to "domingo" and Saturday (6) to
        /// "sabado"; the order must not change.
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
        /// Builds x =&gt; x.columnName == searchValue. An unknown column name yields x =&gt; true,
        /// so the filter matches every row instead of throwing.
        /// </summary>
        public static Expression<Func<ZonaTempo, bool>> CreatePredicate(string columnName, object searchValue)
        {
            var param = Expression.Parameter(typeof(ZonaTempo), "x");
            Expression body;
            // The lookup is case-sensitive and only sees public properties, so a field name or a
            // differently cased name falls back to the always-true filter.
            if (typeof(ZonaTempo).GetProperties().FirstOrDefault(p => p.Name == columnName) != null)
                body = Expression.Equal(Expression.PropertyOrField(param, columnName), Expression.Constant(searchValue));
            else
                body = Expression.Constant(true);
            return Expression.Lambda<Func<ZonaTempo, bool>>(body, param);
        }

        /// <summary>
        /// Returns null both when the area does not exist and when it has no booking, so callers
        /// cannot tell the two apart.
        /// </summary>
        public static Reserva InferirReserva(int areaId)
        {
            using (var dbContext = new IntegradorDbContext())
            {
                var hoje = DateTime.Now.Date;
                var existeArea = dbContext.Area.FirstOrDefault(x => x.area == areaId);
                if (existeArea == null)
                    return null;

                // Dates are compared by calendar day, so a booking from 10 to 12 matches on 10, 11
                // and 12. With no ordering, overlapping bookings return an arbitrary one.
                return dbContext.Reserva.FirstOrDefault(x => x.area == areaId 
                    && DbFunctions.TruncateTime(x.dt_inicio) <= hoje 
                    && DbFunctions.TruncateTime(x.dt_fim) >= hoje 
                    && x.ativo
                    && x.status == (int)Reserva.StatusReserva.Aprovado);
            }
        }

        /// <summary>
        /// Same rules as InferirReserva, restricted to bookings of the given unit.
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

        public static (bool, string) RodarValidacaoCustomizada(IntegradorDbContext dbContext, ReceptorSaida saida, 
            Dispositivo dispositivo, Grupo grupo, Morador morador, Visitante visitante, AutorizacaoAcesso autorizacao, 
            VisitanteTipo visTipoVisitante, VisitanteTipo visTipoAutorizacao)
        {
            // Only this condominium and exit take the extra rule. Residents and every other exit
            // always get (true, "Acesso liberado").
            if (GlobalVariables.ID_CONDOMINIO == 125 
                && saida.receptor_saida == 8268 
                && (visitante != null || autorizacao != null))
            {
                //recuperar unidade de destino
                var unidadeDestinoId = visitante?.ultima_visita_unidade_id ?? autorizacao?.unidade_id;
                var hoje = DateTime.Now.Date;

                if (unidadeDestinoId == null)
                    return (false, "Bloqueio por falta de unidade- Não há nenhuma unidade vinculada a essa passagem.");

                var listAreaSaida = dbContext.ReceptorSaidaArea.Where(x => x.receptor_saida_id == saida.receptor_saida).Select(x => x.area_id).ToList();

                // The area lists are comma-separated ids compared as text, so a value with spaces
                // such as "1, 2" will not match " 2".
                var listaAreaVisitante = visTipoVisitante?.areas?.Split(',') ?? visTipoAutorizacao?.areas?.Split(',');
                if (listaAreaVisitante != null && listAreaSaida.Any(sai => listaAreaVisitante.Any(areaVisitante => areaVisitante.Equals(sai.ToString()))))
                {
                    //Recuperar moradores da unidade
                    var lsMoradores = dbContext.Morador.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => x.ativo && x.unidade_id == unidadeDestinoId && x.pessoa_id_local.HasValue).ToList();
                    var listMoradoresResponsavel = lsMoradores.Select(x => x.id_local).ToList();
                    // A resident entry today into any area of this exit is enough. Leaving
                    // afterwards is checked by the next step.
                    if (!dbContext.Passagem.Any(x => listAreaSaida.Contains(x.area_id) && x.dt_entrada.HasValue && DbFunctions.TruncateTime(x.dt_entrada) == hoje && x.morador_id_local.HasValue && listMoradoresResponsavel.Contains(x.morador_id_local.Value)))
                    {
                        return (false, "Bloqueio por falta de permissão- Não há nenhuma passagem de morador nessa área que valide a passagem do convidado");
                    }

                    // Filtered in memory after ToList, because the dentro_condominio check runs on
                    // the loaded devices.
                    if (!dbContext.Dispositivo.WhereCondominioId(GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Where(x => listMoradoresResponsavel.Contains(x.morador_id_local.Value)).ToList().Any(x => x.dentro_condominio.HasValue && x.dentro_condominio.Value))
                    {
                        return (false, "Bloqueio por falta de permissão- Nenhum morador responsável está dentro do condomínio");
                    }
                }
                else
                {
                    return (false, "Bloqueio - O tipo do visitante não esta configurado para passar nessa área.");
                }
            }
            return (true, "Acesso liberado");
        }
    }
}
