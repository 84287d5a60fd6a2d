/*
 * Converts records received from the WSAcesso web service into DB.Model entities and sends sync
 * log messages back to that service. Each converter copies the web fields and resolves related
 * local ids from lists cached in GlobalVariables or from dbContext. When a matching local row
 * exists, it keeps that row's insert time, update time, sync flag, origin and registering person;
 * otherwise it uses the current time, marks the record synced and sets origin to "WEB". The two
 * log senders never throw: a failed send is written to LogManager instead.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support;

namespace MiveMex
{
    public partial class FormHome : Form
	{
        /// <summary>
        /// The caller passes the existing local vehicle in veicDB; this method does not look it up.
        /// With veicDB null, the result gets DateTime.Now for both dates, sincronizado true, origem
        /// "WEB" and a null pessoa_cadastro. The owner's id_local comes from the first cached
        /// proprietor whose morador equals veicWS.proprietario, and is null when none matches.
        /// </summary>
        private DB.Model.Veiculo VeicToVeicDB(WSAcesso.Veiculo veicWS, DB.Model.Veiculo veicDB)
        {
            var proprietario = GlobalVariables.listaMorProprietarios.FirstOrDefault(y => y.morador == veicWS.proprietario);

            return new DB.Model.Veiculo(
                veicWS.veiculo,
                0,
                veicWS.tipo,
                veicWS.proprietario,
                proprietario?.id_local,
                veicWS.marca,
                veicWS.modelo,
                veicWS.cor,
                veicWS.foto,
                veicWS.placa,
                veicWS.ativo,
                veicDB != null ? veicDB.dt_insert : DateTime.Now,
                veicDB != null ? veicDB.dt_update : DateTime.Now,
                veicDB != null ? veicDB.sincronizado : true,
                veicDB != null ? veicDB.origem : "WEB",
                veicDB?.pessoa_cadastro
            );
        }

        /// <summary>
        /// Unlike the vehicle converter, this one looks up the existing authorization itself with a
        /// dbContext query rather than a cached list. Only dthora, dt_update and sincronizado are
        /// carried over from that row; every other field comes from autWS or is null. The visitor
        /// lookup skips cached entries with a null visitante, so an authorization without a visitor
        /// always gets a null visitor id_local.
        /// </summary>
        private DB.Model.AutorizacaoAcesso AutAcessoToAutAcessoDB(WSAcesso.AutorizacaoAcesso autWS)
        {
            var autDB = dbContext.AutorizacaoAcesso.FirstOrDefault(x => x.autorizacao_acesso == autWS.autorizacao);

            return new DB.Model.AutorizacaoAcesso(
                autWS.autorizacao,
                0,
                autWS.unidade,
                autWS.area,
                GlobalVariables.listaVisitanteIdLocal.FirstOrDefault(x => x.visitante != null && x.visitante == autWS.visitante)?.id_local,
                autWS.visitante,
                null,
                autWS.nome,
                autWS.nome,
                autWS.documento,
                autWS.dt_inicio,
                autWS.dt_fim,
                autDB != null ? autDB.dthora : DateTime.Now,
                autWS.pessoa,
                autDB != null ? autDB.dt_update : DateTime.Now,
                autDB != null ? autDB.sincronizado : true,
                autWS.obs,
                autWS.ativo,
                autWS.Foto,
                autWS.VeiMarcaModelo,
                autWS.VeiCor,
                autWS.VeiPlaca,
                autWS.documento_tipo,
                null,
                null,
                null
            );
        }

        /// <summary>
        /// Person and vehicle id_local values come from cached lists, while the existing resident
        /// row comes from a dbContext query. A null morWS.ativo is stored as true. So a resident
        /// the web returns with no active flag is saved as active.
        /// </summary>
        private DB.Model.Morador MoraToMoraBD(WSAcesso.Morador morWS)
        {
            var pesDB = GlobalVariables.listaMorPessoas.FirstOrDefault(y => y.pessoa == morWS.pessoa);
            var veiDB = GlobalVariables.listaMorVeiculos.FirstOrDefault(y => y.veiculo == morWS.veiculo);
            var moraDB = dbContext.Morador.FirstOrDefault(x => x.morador == morWS.morador);

            return new DB.Model.Morador(
                morWS.morador,
                0,
                morWS.pessoa,
                pesDB?.id_local,
                morWS.veiculo,
                veiDB?.id_local,
                morWS.unidade,
                morWS.tipo,
                morWS.ativo ?? true,
                moraDB != null ? moraDB.dt_insert : DateTime.Now,
                moraDB != null ? moraDB.dt_update : DateTime.Now,
                moraDB != null ? moraDB.sincronizado : true,
                moraDB != null ? moraDB.origem : "WEB",
                moraDB?.pessoa_cadastro,
                null,
                null
            );
        }

        /// <summary>
        /// The local device row, found in listaDispostivoDB, supplies dentro_condominio, which
        /// defaults to false for a new device, along with the usual bookkeeping fields and pessoa.
        /// Fingerprint arrays that are null or empty are both stored as null, so a zero-length
        /// template is never saved. A null atalho becomes false.
        /// </summary>
        private DB.Model.Dispositivo DispToDispDB(WSAcesso.Dispositivo disp)
        {
            var dispDB = GlobalVariables.listaDispostivoDB.FirstOrDefault(x => x.dispositivo == disp.dispositivo);
            var moradorLocal = GlobalVariables.listaMoradorIdLocal.FirstOrDefault(x => x.morador != null && x.morador == disp.morador);
            var visitanteLocal = GlobalVariables.listaVisitanteIdLocal.FirstOrDefault(x => x.visitante != null && x.visitante == disp.visitante);
            // Like the morador and visitante lookups, this match skips cached entries whose
            // authorization is null.
            var acessoLocal = GlobalVariables.listaAutorizacaoAcessoIdLocal.FirstOrDefault(x => x.autorizacao_acesso != null && x.autorizacao_acesso == disp.autorizacao_acesso);

            return new DB.Model.Dispositivo(
                disp.dispositivo,
                0,
                moradorLocal?.id_local,
                disp.morador,
                disp.unidade,
                disp.visitante,
                visitanteLocal?.id_local,
                acessoLocal?.id_local,
                disp.autorizacao_acesso,
                disp.device_id,
                disp.dt_ini,
                disp.dt_fim,
                disp.tipo,
                disp.serial,
                disp.contador,
                (disp.fingerprint1 != null && disp.fingerprint1.Length > 0 ? disp.fingerprint1 : null),
                (disp.fingerprint2 != null && disp.fingerprint2.Length > 0 ? disp.fingerprint2 : null),
                disp.qualidade_fingerprint1,
                disp.qualidade_fingerprint2,
                disp.id_digital,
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
                dispDB != null ? dispDB.dt_update : DateTime.Now,
                dispDB != null ? dispDB.sincronizado : true,
                dispDB?.pessoa,
                null,
                disp.atalho ?? false,
                disp.atalho_nome,
                false
            );
        }

        /// <summary>
        /// Returns true when the module's ica_dispositivo matches a device in listaDispostivoDB.
        /// DisModToDisModDB reads disp.id_local without a null check, so it needs exactly the
        /// condition tested here.
        /// </summary>
        private bool existeModuloDispositivo(WSAcesso.DispositivoModulo disModWs)
        {
            return GlobalVariables.listaDispostivoDB.Any(disDB => disDB.dispositivo == disModWs.ica_dispositivo);
        }

        /// <summary>
        /// Returns false only when listaDispositivoModuloDB holds an unsynced row with the same
        /// dispositivo_modulo id, meaning local changes are still waiting to be sent. For example,
        /// with local rows A (synced) and B (unsynced), incoming B gives false, while A or an
        /// unknown C gives true.
        /// </summary>
        private bool existeNovoModuloDispositivo(WSAcesso.DispositivoModulo disModWs)
        {
            return !GlobalVariables.listaDispositivoModuloDB.Where(disModDB => !disModDB.sincronizado).Select(disModDB => disModDB.dispositivo_modulo).Contains(disModWs.ica_dispositivos_modulo);
        }

        private DB.Model.DispositivoModulo DisModToDisModDB(WSAcesso.DispositivoModulo dispMod)
        {
            var disModDB = GlobalVariables.listaDispositivoModuloDB.FirstOrDefault(x => x.dispositivo_modulo == dispMod.ica_dispositivos_modulo);
            var disp = GlobalVariables.listaDispostivoDB.FirstOrDefault(x => x.dispositivo == dispMod.ica_dispositivo);

            // dt_salvo_modulo keeps the local value only while the local row is unsynced, and
            // otherwise takes the web's dt_atz_modulo. Unlike the other converters, sincronizado
            // is always passed as true here instead of being copied from the local row. A null
            // numero_tentativas becomes 0.
            return new DB.Model.DispositivoModulo(
                dispMod.ica_dispositivos_modulo,
                dispMod.ica_dispositivo,
                disp.id_local,
                dispMod.ica_modulo,
                0,
                dispMod.equipamento_dispositivo_id,
                false,
                dispMod.numero_tentativas ?? 0,
                dispMod.int_status,
                dispMod.int_operacao,
                disModDB != null && !disModDB.sincronizado ? disModDB.dt_salvo_modulo : dispMod.dt_atz_modulo,
                disModDB != null ? disModDB.dt_insert : DateTime.Now,
                disModDB != null ? disModDB.dt_update : DateTime.Now,
                true,
                disModDB?.pessoa,
                dispMod.erro_id,
                dispMod.erro_msg,
                false
            );
        }

        /// <summary>
        /// Builds a MoradorModulo from a web device-control record. The existing row is found by
        /// matching its morador_modulo to ica_dispositivo_control_id, and userid_controlid is
        /// stored as a string. Resident and visitor id_local values come from the cached
        /// listaMoradorDB and listaVisitanteDB, with no null guard on either match.
        /// </summary>
        private DB.Model.MoradorModulo DisControlIdToMorMod(WSAcesso.DispositivoControlId dispControlId)
        {
            var controlDB = GlobalVariables.listaDispositivoControlIdDB.FirstOrDefault(x => x.morador_modulo == dispControlId.ica_dispositivo_control_id);

            var moradorLocal = GlobalVariables.listaMoradorDB.FirstOrDefault(x => x.morador == dispControlId.morador);

            var visitanteLocal = GlobalVariables.listaVisitanteDB.FirstOrDefault(x => x.visitante == dispControlId.visitante);

            return new DB.Model.MoradorModulo(
                dispControlId.ica_dispositivo_control_id,
                0,
                dispControlId.morador,
                moradorLocal?.id_local,
                dispControlId.visitante,
                visitanteLocal?.id_local,
                dispControlId.userid_controlid.ToString(),
                controlDB != null ? controlDB.dt_insert : DateTime.Now,
                controlDB != null ? controlDB.dt_update : DateTime.Now,
                controlDB != null ? controlDB.sincronizado : true,
                controlDB?.pessoa,
                null,
                null,
                null,
                null
            );
        }

        /// <summary>
        /// Sends the exception message and stack trace with objetoTipo "sinc-status", prefixed "2-"
        /// and separated by " ----- ". Each call creates a new service client and uses the current
        /// GlobalVariables token; usuario is null when nobody is logged in. Any failure during the
        /// send is logged locally through LogManager and is not rethrown.
        /// </summary>
        private void EnviaLogSincStatus(Exception ex)
        {
            try
            {
                var ws = new WSAcesso.WSAcessoV3();
                var req = new WSAcesso.Requisicao() { token = GlobalVariables.Token };
                req.usuario = GlobalVariables.PessoaLogada?.pessoa;
                ws.enviaLogV1(req, new WSAcesso.LogIntegracao() { objetoTipo = "sinc-status", mensagem = "2-" + ex.Message + " ----- " + ex.StackTrace });
            }
            catch (Exception e)
            {
                LogManager.Add(null, LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace, null);
            }
        }

        /// <summary>
        /// Works like EnviaLogSincStatus, but sends the caller's text unchanged with objetoTipo
        /// "sincronismo". A failure is written to LogManager as an exception entry, so the caller
        /// never sees it.
        /// </summary>
        private void EnviaLogSincronismo(string descricao)
        {
            try
            {
                var ws = new WSAcesso.WSAcessoV3();
                var req = new WSAcesso.Requisicao() { token = GlobalVariables.Token };
                req.usuario = GlobalVariables.PessoaLogada?.pessoa;
                ws.enviaLogV1(req, new WSAcesso.LogIntegracao() { objetoTipo = "sincronismo", mensagem = descricao });
            }
            catch (Exception e)
            {
                LogManager.Add(null, LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace, null);
            }
        }
    }
}
