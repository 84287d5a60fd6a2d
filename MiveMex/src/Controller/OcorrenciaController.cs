/*
 * Records visit occurrences in the local database: creating one for a visitor, finding a visitor's
 * latest open one, and closing one. Each method opens and disposes its own IntegradorDbContext, so
 * an Ocorrencia it returns is no longer tracked by any context. Every write clears sincronizado
 * and stamps dt_update. Closing an occurrence also closes the linked visitor's last visit, using
 * the same exit time.
 */
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Support;
using System;
using System.Linq;

namespace MiveMex.Controller
{
    public class OcorrenciaController
    {
        /// <summary>
        /// finaliza uma ocorrência atráves do id local
        /// </summary>
        /// <param name="ocorrenciaIdLocal"></param>
        /// <param name="pessoaFinalizacao"></param>
        public static void FinalizarOcorrencia(int ocorrenciaIdLocal, int? pessoaFinalizacao, DateTime? dataSaida = null)
        {
            // A missing exit time becomes the current time, and that one value goes to both the
            // occurrence's dt_saida and the visitor's ult_visita_dt_fim.
            if (dataSaida == null)
                dataSaida = DateTime.Now;

            using (var ctx = new IntegradorDbContext())
            {
                Ocorrencia ocorrencia = ctx.Ocorrencia.FirstOrDefault(x => x.id_local == ocorrenciaIdLocal);


                // An unknown id returns without saving anything.
                if (ocorrencia == null) return;

                ocorrencia.finalizada = true; 
                ocorrencia.pessoa_finalizacao = pessoaFinalizacao;
                ocorrencia.dt_saida = dataSaida;

                ocorrencia.sincronizado = false;
                ocorrencia.dt_update = DateTime.Now;
                // The occurrence is committed before the visitor is looked up, so if no visitor
                // with that id is found, the occurrence stays finalized while the visitor is left
                // unchanged.
                ctx.SaveChanges();

                if (ocorrencia.visitante_id_local != null)
                {
                    Visitante visitante = ctx.Visitante.FirstOrDefault(x => x.id_local == ocorrencia.visitante_id_local);

                    if (visitante == null) return;

                    visitante.ult_visita_finalizada = true;
                    // Closing the visit also clears the resident's observation on the visitor.
                    visitante.obs_morador = null;
                    visitante.ult_visita_dt_fim = dataSaida;

                    visitante.sincronizado = false;
                    visitante.dt_update = DateTime.Now;
                    ctx.SaveChanges();


                    // Logs an alert when the visit's start equals its end, for example when the
                    // dataSaida passed in matches ult_visita_dt_ini.
                    if (visitante.ult_visita_dt_ini != null && visitante.ult_visita_dt_fim != null && visitante.ult_visita_dt_ini == visitante.ult_visita_dt_fim)
                        LogManager.Add(null, Enumeration.LogTipo.ALERTA, $"Visitante com data de início e fim iguais {visitante.id_local}/{visitante.visitante} - FinalizarOcorrencia antigo");

                    // This alert is logged every time a linked visitor is found and closed.
                    LogManager.Add(null, Enumeration.LogTipo.ALERTA, $"Finalizada visita de visitante {visitante.nome}, id_local {visitante.id_local}, dt_saida = {visitante.ult_visita_dt_fim}, c:5");

                }


            }
        }


        /// <summary>
        /// retorna a ultima ocorrencia aberta (que não tem data de saida) pelo visitante
        /// </summary>
        /// <param name="visitanteIdLocal"></param>
        /// <returns></returns>
        public static Ocorrencia GetOcorrenciaAbertaVisitante(int visitanteIdLocal)
        {
            using (var ctx = new IntegradorDbContext())
            {
                // Open means both no exit time and not finalized. With several matches, the one
                // with the latest arrival (insert time when arrival is null, then highest id_local)
                // is returned.
                return ctx.Ocorrencia.Where(x => x.visitante_id_local == visitanteIdLocal && x.dt_saida == null && x.finalizada == false).OrderByDescending(x => x.dt_chegada ?? x.dt_insert).ThenByDescending(x => x.id_local).FirstOrDefault();
            }

        }

        public  static Ocorrencia CriarOcorrenciaVisitante(int visitante_id_local, int? unidade_id, int? condominio_id, int? dispositivo_id_local, int? dispositivo_id, string identificador)
        {
            try
            {
                // dt_chegada and dt_insert come from separate DateTime.Now reads, so they can
                // differ slightly. pessoa is null when nobody is logged in.
                Ocorrencia oc = new Ocorrencia()
                {
                    dt_chegada = DateTime.Now,
                    visitante_id_local = visitante_id_local,
                    dt_insert = DateTime.Now,
                    sincronizado = false,
                    unidade_id = unidade_id,
                    condominio_id = condominio_id,
                    dispositivo_id_local = dispositivo_id_local,
                    dispositivo_id = dispositivo_id,
                    pessoa = GlobalVariables.PessoaLogada?.pessoa,
                    identificador = identificador
                };

                using (var ctx = new IntegradorDbContext())
                {
                    ctx.Ocorrencia.Add(oc);
                    ctx.SaveChanges();
                    // Returns the instance that was just saved.
                    return oc;
                }
            }
            catch(Exception ex)
            {
                // Any failure is logged with its message and stack trace, and the method then
                // returns null, so callers must check the result.
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
            }


            return null;
        }


    }
}
