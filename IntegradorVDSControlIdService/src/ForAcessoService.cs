/*
 * Closes a visit record identified by an encrypted id. The id is decrypted to an integer, the
 * matching Ocorrencia is found by id_local, and if it is not yet finalized OcorrenciaController
 * closes it on behalf of the automatic-registration person. Validation failures raise the private
 * APIException, which reaches the caller without being logged, while any other exception is logged
 * as CRITICAL and rethrown.
 */
using Integrador;
using MiveMex.Controller;
using MiveMex.DB;
using MiveMex.Support;
using System;
using System.Linq;
using System.ServiceModel;
using MiveMex.Enumeration;
using System.Web;

namespace IntegradorVDSControlIdService
{
    public class ForAcessoService : IForAcessoService
    {
        public void BaixarVisitante(string hashId)
        {
            LogManager.Add(null, LogTipo.WARNING, $"Baixa de visita com id {hashId}");

            try
            {
                if (string.IsNullOrWhiteSpace(hashId))
                    throw new APIException("Id não informado");

                // The decrypted text must parse as an int; any other result is rejected as an
                // invalid hash.
                if (!int.TryParse(Security.Decrypt(hashId, true), out int ocorrenciaId))
                    throw new APIException("HashId inválido");

                using (var _db = new IntegradorDbContext())
                {
                    var ocorrencia = _db.Ocorrencia.FirstOrDefault(x => x.id_local == ocorrenciaId);

                    if (ocorrencia == null)
                        throw new APIException("Registro não encontrado.");

                    // An already finalized record is logged and left alone, so repeated calls for
                    // the same id return normally without error.
                    if (ocorrencia.finalizada)
                    {
                        LogManager.Add(null, LogTipo.WARNING, $"Tentativa de baixa com id {ocorrenciaId}, porém registro já foi baixado");
                        return;
                    }

                    OcorrenciaController.FinalizarOcorrencia(ocorrenciaId, MiveMex.GlobalVariables.PESSOA_REGISTRO_AUTOMATICO);
                }
            }
            catch (System.Exception ex) when (ex.GetType() != typeof(APIException))
            {
                // The catch filter lets APIException pass without this log, so only unexpected
                // errors are recorded as CRITICAL.
                LogManager.Add(null, LogTipo.CRITICAL, $"BaixarVisitante: {ex.Message}-------{ex.StackTrace}");
                throw ex;
            }
        }


        /// <summary>
        /// Marks expected validation failures so the catch filter in BaixarVisitante can tell them
        /// apart from unexpected errors.
        /// </summary>
        private class APIException : System.Exception
        {
            public APIException(string message) : base(message)
            {
            }
        }

    }
}
