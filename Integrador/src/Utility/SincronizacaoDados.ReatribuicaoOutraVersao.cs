/*
 * Turns records from a web service synchronisation response into local model objects, and sends
 * synchronisation logs back to the web service. Each converter takes the incoming list and local
 * lists that are already loaded, matches rows by their shared server id, and returns a new list.
 * The local match fills in id_local values and keeps local bookkeeping fields, such as insert
 * dates and the sincronizado flag. reatribuirDispositivos also rewrites device_id on the response
 * objects themselves, so later readers of the response see the new values. Both log methods report
 * to WSAcessoV3 first and then through postLogErro, and write any failure to the local log instead
 * of throwing.
 */
#define TRACE
using System;
using System.Collections.Generic;
using System.Linq;
using MiveMex.DB.Model;
using MiveMex.DBModelWebService.Model.Request;
using MiveMex.Support;
using Integrador.Sincronismo.Core.Utility;
using WSAcessoV3 = MiveMex.WSAcesso.WSAcessoV3;
using Requisicao = MiveMex.WSAcesso.Requisicao;
using LogIntegracao = MiveMex.WSAcesso.LogIntegracao;
using WsModels = Integrador.Sincronismo.Models;

namespace Integrador.Utility
{
    public static partial class SincronizacaoDados
    {
        /// <summary>
        /// Builds one Dispositivo per device in the response. Each device is merged with the local
        /// row of the same dispositivo, found in request.response.listaDispostivoDB. When no local
        /// row exists, the device starts with dentro_condominio false, a dt_insert of now and
        /// sincronizado true.
        /// </summary>
        public static List<Dispositivo> reatribuirDispositivos(WSSincronizacaoRequest request, WSSincronizacaoResponse response)
        {
            // Nullable counter read from configuration; when it is null, the device_id
            // reassignment below is skipped entirely.
            var ultimoDevice_id = ConfigManager.GetLong(ConfigManager.LM_KEYS.ULTIMO_DEVICE_ID);

            // The lambda captures ultimoDevice_id, so reassigned ids follow list order. If the
            // counter is 100 and two devices arrive with 5000000, they get 101 and 102. ToList
            // forces this in a single pass.
            return response.response.listaDispositivo.Select(disp =>
            {
                // Only used for the local-only fields near the end of the constructor call:
                // dentro_condominio, dt_insert and sincronizado.
                var dispDB = request.response.listaDispostivoDB.FirstOrDefault(x => x.dispositivo == disp.dispositivo);

                #region Controlid - visitantes provisórios por controle de acesso chegam com device_id 5000000 e recebem o próximo device_id disponível.
                // The HasValue checks stop a device with no morador or visitante from matching a
                // local entry whose id is also null. These lookups only supply id_local values,
                // which stay null when nothing matches.
                var morador = request.response.listaMoradorIdLocal.FirstOrDefault(x => x.morador.HasValue && x.morador == disp.morador);
                var visitante = request.response.listaVisitanteIdLocal.FirstOrDefault(x => x.visitante.HasValue && x.visitante == disp.visitante);
                var autorizacaoAcesso = request.response.listaAutorizacaoAcessoIdLocal.FirstOrDefault(x => x.autorizacao_acesso == disp.autorizacao_acesso);
                // The reassignment runs only when GlobalVariables.ID_CONDOMINIO equals 1229 and a
                // counter value is configured.
                if (GlobalVariables.ID_CONDOMINIO == 1229 && ultimoDevice_id != null)
                {
                    if (disp.device_id == 5000000)
                    {
                        // This writes into the response object itself, not just into the new
                        // Dispositivo.
                        disp.device_id = ++ultimoDevice_id;
                        ultimoDevice_id = disp.device_id;
                    }
                }
                #endregion

                // Several arguments can throw on bad input. disp.cond.Value throws when cond is
                // null. Convert.FromBase64String throws FormatException on a fingerprint that is
                // not valid Base64. int.Parse throws on a non-numeric id_digital. Empty
                // fingerprint or id_digital strings become null.
                return new Dispositivo(
                    disp.dispositivo,
                    disp.cond.Value,
                    morador?.id_local,
                    disp.morador,
                    disp.unidade,
                    disp.visitante,
                    visitante?.id_local,
                    autorizacaoAcesso?.id_local,
                    disp.autorizacao_acesso,
                    disp.device_id,
                    disp.dt_ini,
                    disp.dt_fim,
                    disp.tipo,
                    disp.serial,
                    disp.contador,
                    !string.IsNullOrEmpty(disp.fingerprint1) ? Convert.FromBase64String(disp.fingerprint1) : null,
                    !string.IsNullOrEmpty(disp.fingerprint2) ? Convert.FromBase64String(disp.fingerprint2) : null,
                    disp.qualidade_fingerprint1,
                    disp.qualidade_fingerprint2,
                    string.IsNullOrEmpty(disp.id_digital) ? (int?)null : int.Parse(disp.id_digital),
                    disp.card_number,
                    disp.senha,
                    disp.identificador,
                    disp.modulo_tipo,
                    disp.ica_grupo,
                    disp.serial_exibicao,
                    disp.serial_wiegand,
                    disp.dt_ultimo_acesso,
                    dispDB != null ? dispDB.dentro_condominio : false,
                    disp.ativo,
                    dispDB != null ? dispDB.dt_insert : DateTime.Now,
                    DateTime.Now,
                    dispDB != null ? dispDB.sincronizado : true,
                    disp.usuario_insercao,
                    disp.usuario_delecao,
                    disp.atalho ?? false,
                    disp.atalho_nome,
                    disp.pre_cadastrado ?? false);
            }).ToList();
        }

        /// <summary>
        /// Keeps only links whose device and module already exist locally, and skips links that still have
        /// unsynchronised local changes so the web service copy does not overwrite them.
        /// </summary>
        static List<DispositivoModulo> converterDispositivosModulo(List<WsModels.DispositivoModulo> listaDispositivoModuloWs, List<Dispositivo> listaDispostivoDB, List<DispositivoModulo> listaDispositivoModuloDB, List<Modulo> listaModulosIdDB)
        {
            // The three filters keep a link only if its device is local, no unsynchronised local
            // link with the same id exists, and its module is local.
            return listaDispositivoModuloWs
                .Where(disModWs => listaDispostivoDB.Any(disDB => disDB.dispositivo == disModWs.ica_dispositivo))
                .Where(disModWs => !listaDispositivoModuloDB.Where(disModDB => !disModDB.sincronizado).Select(disModDB => disModDB.dispositivo_modulo).Contains(disModWs.ica_dispositivos_modulo))
                .Where(disModWs => listaModulosIdDB.Any(modDB => modDB.modulo == disModWs.ica_modulo))
                .Select(dispMod =>
                {
                    // dispDB and moduloDB are never null because of the filters above: a link
                    // whose module is not in the local list is skipped.
                    var dispModDB = listaDispositivoModuloDB.FirstOrDefault(x => x.dispositivo_modulo == dispMod.ica_dispositivos_modulo);
                    var dispDB = listaDispostivoDB.FirstOrDefault(x => x.dispositivo == dispMod.ica_dispositivo);
                    var moduloDB = listaModulosIdDB.FirstOrDefault(y => y.modulo == dispMod.ica_modulo);

                    // Existing local rows keep their dt_insert, dt_update and pessoa. New links
                    // get the current time for both dates.
                    return new DispositivoModulo(
                        dispMod.ica_dispositivos_modulo,
                        dispMod.ica_dispositivo,
                        dispDB.id_local,
                        dispMod.ica_modulo,
                        moduloDB.id_local,
                        dispMod.equipamento_dispositivo_id,
                        false,
                        dispMod.numero_tentativas.GetValueOrDefault(),
                        dispMod.int_status,
                        dispMod.int_operacao,
                        dispModDB != null && !dispModDB.sincronizado ? dispModDB.dt_salvo_modulo : dispMod.dt_atz_modulo,
                        dispModDB != null ? dispModDB.dt_insert : DateTime.Now,
                        dispModDB != null ? dispModDB.dt_update : DateTime.Now,
                        true,
                        dispModDB?.pessoa,
                        dispMod.erro_id,
                        dispMod.erro_msg,
                        dispMod.extra.GetValueOrDefault());
                }).ToList();
        }

        /// <summary>
        /// Unlike the device-module converter, this one filters nothing, so every incoming record
        /// produces a MoradorModulo. Missing local references fall back to ids already stored on
        /// the local row, or else stay null.
        /// </summary>
        static List<MoradorModulo> converterMoradoresModulo(List<WsModels.MoradorModulo> listaDispositivoControlIdWs, List<MoradorModulo> listaDispositivoControlIdDB, List<Morador> listaMoradorDB, List<Visitante> listaVisitanteDB, List<AutorizacaoAcesso> listAutorizacaoAcessoDB, List<Modulo> listaModulosIdDB)
        {
            return listaDispositivoControlIdWs.Select(dispControlId =>
            {
                var moradorModuloDB = listaDispositivoControlIdDB.FirstOrDefault(x => x.morador_modulo == dispControlId.morador_modulo);
                // The guards stop a null morador, visitante or modulo_id from matching a local
                // entry whose key is also null.
                var morador = listaMoradorDB.FirstOrDefault(x => dispControlId.morador.HasValue && x.morador == dispControlId.morador);
                var visitante = listaVisitanteDB.FirstOrDefault(x => dispControlId.visitante.HasValue && x.visitante == dispControlId.visitante);
                var autorizacaoAcesso = listAutorizacaoAcessoDB.FirstOrDefault(x => x.autorizacao_acesso == dispControlId.autorizacao_acesso);
                var modulo = listaModulosIdDB.FirstOrDefault(y => dispControlId.modulo_id.HasValue && y.modulo == dispControlId.modulo_id);

                // Local morador and visitante ids come from the lookup when found, otherwise from
                // the previously stored moradorModuloDB values. The module's id_local has no such
                // fallback and is null when the module is not local.
                return new MoradorModulo(
                    dispControlId.morador_modulo,
                    dispControlId.cond,
                    dispControlId.morador,
                    morador != null ? morador.id_local : moradorModuloDB?.morador_id_local,
                    dispControlId.visitante,
                    visitante != null ? visitante.id_local : moradorModuloDB?.visitante_id_local,
                    dispControlId.user_id,
                    moradorModuloDB != null ? moradorModuloDB.dt_insert : DateTime.Now,
                    moradorModuloDB != null ? moradorModuloDB.dt_update : DateTime.Now,
                    moradorModuloDB != null ? moradorModuloDB.sincronizado : true,
                    moradorModuloDB?.pessoa,
                    dispControlId.modulo_id,
                    modulo?.id_local,
                    autorizacaoAcesso != null ? autorizacaoAcesso.autorizacao_acesso : dispControlId.autorizacao_acesso,
                    autorizacaoAcesso?.id_local);
            }).ToList();
        }

        /// <summary>
        /// Visitors, residents and devices are passed as IQueryable, so each incoming occurrence
        /// runs three FirstOrDefault calls against those sources.
        /// </summary>
        static List<Ocorrencia> converterOcorrencias(List<WsModels.Ocorrencia> listaOcorrenciaWs, List<Ocorrencia> listaOcorrenciasDB, IQueryable<Visitante> visitantes, IQueryable<Morador> moradores, IQueryable<Dispositivo> dispositivos)
        {
            return listaOcorrenciaWs.Select(ocor =>
            {
                var ocorrenciaDB = listaOcorrenciasDB.FirstOrDefault(x => x.ocorrencia == ocor.ocorrencia);
                var visitanteDB = visitantes.FirstOrDefault(x => x.visitante == ocor.visitante);
                var moradorDB = moradores.FirstOrDefault(x => x.morador == ocor.morador);
                var dispositivoDB = dispositivos.FirstOrDefault(x => ocor.dispositivo.HasValue && x.dispositivo == ocor.dispositivo);

                // Only the device's local id falls back to the stored occurrence. The visitor and
                // resident local ids are null whenever no match is found.
                return new Ocorrencia(
                    ocor.ocorrencia,
                    ocor.visitante,
                    visitanteDB?.id_local,
                    ocor.unidade,
                    ocor.morador,
                    moradorDB?.id_local,
                    ocor.condominio,
                    ocor.dispositivo,
                    dispositivoDB != null ? dispositivoDB.id_local : ocorrenciaDB?.dispositivo_id_local,
                    ocor.area,
                    ocor.dt_chegada,
                    ocor.dt_saida,
                    ocor.finalizada.GetValueOrDefault(),
                    ocorrenciaDB != null ? ocorrenciaDB.dt_insert : DateTime.Now,
                    ocorrenciaDB != null ? ocorrenciaDB.dt_update : DateTime.Now,
                    ocorrenciaDB != null ? ocorrenciaDB.sincronizado : true,
                    ocor.pessoa,
                    ocor.pessoa_registro_retirada,
                    ocor.cracha,
                    ocor.autorizado_por,
                    ocor.notificar.GetValueOrDefault(),
                    ocor.condominio_origem);
            }).ToList();
        }

        /// <summary>
        /// The predicate reads ocorrencia_id.Value each time it is invoked, not when it is created.
        /// So a package with no ocorrencia_id throws InvalidOperationException only when the
        /// predicate is applied.
        /// </summary>
        static Func<Ocorrencia, bool> ocorrenciaDaEncomenda(EncomendaPublica encomenda)
        {
            return x => x.ocorrencia == encomenda.ocorrencia_id.Value;
        }

        #region WebService
        /// <summary>
        /// Sends the exception details to WSAcessoV3 as "sinc-status" with a "2-" prefix, then
        /// posts a parsed error log through postLogErro. Both calls share one try, so if the first
        /// fails the second is skipped.
        /// </summary>
        static void logSincronismoErro(Exception ex, WSSincronizacaoRequest request)
        {
            try
            {
                var ws = new WSAcessoV3();
                var r = new Requisicao()
                {
                    token = GlobalVariables.Token,
                    usuario = GlobalVariables.PessoaLogada?.pessoa,
                };
                ws.enviaLogV1(r, new LogIntegracao()
                {
                    objetoTipo = "sinc-status",
                    mensagem = "2-" + LogManager.GetExceptionDetails(ex)
                });
                postLogErro(getToken(), request, DBModelWebServiceParser.ParseLogErro(ex, "INTEGRACAO"));
            }
            catch (Exception oEx)
            {
                // The exception is swallowed so that a logging failure never breaks the
                // synchronisation that called this method.
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Error, oEx.Message + " ----- " + oEx.StackTrace);
            }
        }

        /// <summary>
        /// Same two-step reporting as logSincronismoErro, but it sends a plain description under
        /// "sincronismo" and parses that text into the error log.
        /// </summary>
        static void logSincronismo(string descricao, WSSincronizacaoRequest request)
        {

            try
            {
                var ws = new WSAcessoV3();
                var r = new Requisicao()
                {
                    token = GlobalVariables.Token,
                    usuario = GlobalVariables.PessoaLogada?.pessoa,
                };
                ws.enviaLogV1(r, new LogIntegracao()
                {
                    objetoTipo = "sincronismo",
                    mensagem = descricao
                });
                postLogErro(getToken(), request, DBModelWebServiceParser.ParseLogErro(descricao));
            }
            catch (Exception ex)
            {
                // As above, failures are only written locally and never rethrown.
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Error, ex.Message + " ----- " + ex.StackTrace);
            }

        }
        #endregion
    }
}
