/*
 * Records visitor visits as Ocorrencia rows in the local database and keeps the visitor's
 * last-visit fields in step with them. Each method opens its own IntegradorDbContext and disposes
 * it before returning, so any entity it returns is no longer tracked. Every write sets
 * sincronizado to false, and dt_update to now where the code sets it, which flags the row as
 * changed. Creating a visit stamps the visitor's last-visit start, and finalizing one can close
 * that last visit too. The lookups find a visitor's open visit, its latest visit, or the visit
 * that matches a destination.
 */
using Integrador.Utility;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using System;
using System.Linq;

namespace Integrador.Controller
{
    public class OcorrenciaController
    {
        /// <summary>
        /// Finds the visit by id_local and returns silently if none exists. The visit is saved on
        /// its own before the visitor is touched, so it stays finalized even when the visitor step
        /// is skipped or finds no visitor.
        /// </summary>
        public static void FinalizarOcorrencia(int ocorrenciaIdLocal, int? pessoaFinalizacao, DateTime? dataSaida = null,
            bool notificar = false, bool baixarVisitante = true)
        {
            // The default is computed once, so the visit's dt_saida and the visitor's
            // ult_visita_dt_fim get exactly the same timestamp.
            if (dataSaida == null) dataSaida = DateTime.Now;
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                Ocorrencia ocorrencia = db.Ocorrencia.FirstOrDefault(x => x.id_local == ocorrenciaIdLocal);
                if (ocorrencia == null)
                {
                    return;
                }
                ocorrencia.finalizada = true;
                ocorrencia.pessoa_finalizacao = pessoaFinalizacao;
                ocorrencia.dt_saida = dataSaida;
                ocorrencia.notificar = notificar;
                ocorrencia.sincronizado = false;
                ocorrencia.dt_update = DateTime.Now;
                db.SaveChanges();
                // With baixarVisitante false, or with no visitante_id_local on the visit, only the
                // visit itself is closed.
                if (baixarVisitante)
                {
                    if (ocorrencia.visitante_id_local.HasValue)
                    {
                        Visitante visitante = db.Visitante.FirstOrDefault(x => x.id_local == ocorrencia.visitante_id_local);
                        if (visitante == null)
                        {
                            return;
                        }
                        visitante.ult_visita_finalizada = true;
                        visitante.ult_visita_dt_fim = dataSaida;
                        // The resident's note is cleared along with closing the last visit.
                        visitante.obs_morador = null;
                        visitante.sincronizado = false;
                        visitante.dt_update = DateTime.Now;
                        db.SaveChanges();

                        Util.LogVisitanteIfDataIgual(visitante.ult_visita_dt_ini, visitante.ult_visita_dt_fim, visitante.id_local, visitante.visitante, "FinalizarOcorrencia");
                        LogManager.Add(null, MiveMex.Enumeration.LogTipo.INFO, $"Finalizada visita de visitante {visitante.nome}, id_local {visitante.id_local}, dt_saida = {visitante.ult_visita_dt_fim}, c:1");
                    }
                }
            }
        }

        public static Ocorrencia GetOcorrenciaAbertaVisitante(int visitante_id_local)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // Only a visit with no exit date and not finalized counts as open; with several
                // open visits, the latest by dt_chegada (dt_insert when arrival is null) returns.
                return db.Ocorrencia.Where(x => x.visitante_id_local == visitante_id_local && x.dt_saida == null && x.finalizada == false).OrderByDescending(x => x.dt_chegada ?? x.dt_insert).ThenByDescending(x => x.id_local).FirstOrDefault();
            }
        }

        /// <summary>
        /// Saves a new visit with notificar set to true and pessoa taken from the logged-in person,
        /// or null when nobody is logged in, then updates the visitor's last-visit fields in a
        /// second save.
        /// </summary>
        public static Ocorrencia CriarOcorrenciaVisitante(int visitante_id_local, int? unidade_id, int? condominio_id,
            int? dispositivo_id_local, int? dispositivo_id, string identificador, string autorizadoPor,
            int? condominioOrigem, DateTime? data_inicio = null)
        {
            Ocorrencia ocorrencia = null;
            bool salva = false;
            try
            {
                // Arrival defaults to now, while dt_insert is always now, so the two differ only
                // when data_inicio is passed.
                if (data_inicio == null) data_inicio = DateTime.Now;
                ocorrencia = new Ocorrencia()
                {
                    dt_chegada = data_inicio,
                    visitante_id_local = visitante_id_local,
                    dt_insert = DateTime.Now,
                    sincronizado = false,
                    unidade_id = unidade_id,
                    condominio_id = condominio_id,
                    dispositivo_id_local = dispositivo_id_local,
                    dispositivo_id = dispositivo_id,
                    pessoa = GlobalVariables.PessoaLogada?.pessoa,
                    identificador = identificador,
                    autorizado_por = autorizadoPor,
                    notificar = true,
                    condominio_origem = condominioOrigem
                };
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    db.Ocorrencia.Add(ocorrencia);
                    db.SaveChanges();
                    // Set right after the first save, so the catch block can tell a saved visit
                    // from a failed insert.
                    salva = true;
                    Visitante x = db.Visitante.FirstOrDefault(q => q.id_local == visitante_id_local);
                    if (x != null)
                    {
                        // Unit and condominium destinations are kept mutually exclusive, and the
                        // condominium check runs second so it wins. For example, with unidade_id 5
                        // and condominio_id 2 the visitor ends with unit null and condominium 2.
                        if (ocorrencia.unidade_id != null)
                        {
                            x.ultima_visita_unidade_id = ocorrencia.unidade_id.Value;
                            x.ultima_visita_condominio_id = null;
                        }
                        if (ocorrencia.condominio_id != null)
                        {
                            x.ultima_visita_condominio_id = ocorrencia.condominio_id.Value;
                            x.ultima_visita_unidade_id = null;
                        }
                        x.ult_visita_dt_ini = ocorrencia.dt_chegada;
                        // A new visit reopens the visitor's last visit by clearing its end date
                        // and finalized flag.
                        x.ult_visita_dt_fim = null;
                        x.ult_visita_finalizada = false;
                        x.sincronizado = false;
                        x.dt_update = DateTime.Now;
                        db.SaveChanges();
                    }
                }
                return ocorrencia;
            }
            catch (Exception ex)
            {
                // Any failure is logged; once the visit was saved it is still returned, otherwise
                // the result is null.
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERROR, $"{ex.Message} ----- {ex.StackTrace}", DateTime.Now);
                if (salva) return ocorrencia;
            }

            return null;
        }


        /// <summary>
        /// Prefers rows whose ocorrencia is null, taking the highest id_local. Only when none exist
        /// does it take the row with the highest ocorrencia value. With no rows for the visitor it
        /// returns null.
        /// </summary>
        public static Ocorrencia GetUltimaOcorrenciaVisitante(int visitante_id_local)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                Ocorrencia o = db.Ocorrencia.Where(x => x.visitante_id_local == visitante_id_local && x.ocorrencia == null).OrderByDescending(x => x.id_local).FirstOrDefault();
                if (o == null)
                {
                    o = db.Ocorrencia.Where(x => x.visitante_id_local == visitante_id_local && x.ocorrencia != null).OrderByDescending(x => x.ocorrencia).FirstOrDefault();
                }
                return o;
            }

        }


        /// <summary>
        /// Each filter applies only when its argument is given, and a visitante_id_local of zero or
        /// less skips the visitor filter. With no filters at all, every visit is searched.
        /// </summary>
        public static Ocorrencia GetOcorrenciaFromDestino(int visitante_id_local, int? unidade_id, int? condominio_id, int? morador_id_local)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                // The Where calls compose into a single query that runs only at FirstOrDefault, so
                // each given filter is combined with AND.
                var check = db.Ocorrencia.AsQueryable();
                if (visitante_id_local > 0)
                {
                    check = check.Where(x => x.visitante_id_local == visitante_id_local);
                }
                if (unidade_id != null)
                {
                    check = check.Where(x => x.unidade_id == unidade_id.Value);
                }
                if (condominio_id != null)
                {
                    check = check.Where(x => x.condominio_id == condominio_id.Value);
                }
                if (morador_id_local != null)
                {
                    check = check.Where(x => x.morador_id_local == morador_id_local.Value);
                }
                // An unfinalized visit is preferred, taking the latest by arrival or, when arrival
                // is null, by insert time.
                Ocorrencia o = check.Where(x => x.finalizada == false).OrderByDescending(x => x.dt_chegada ?? x.dt_insert).FirstOrDefault();
                if (o == null)
                {
                    // If no match is unfinalized, it falls back to the latest matching visit of
                    // any state, and returns null only when nothing matches.
                    o = check.OrderByDescending(x => x.dt_chegada ?? x.dt_insert).FirstOrDefault();
                }
                return o;
            }
        }
    }
}
