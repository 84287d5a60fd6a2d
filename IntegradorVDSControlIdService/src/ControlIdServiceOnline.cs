using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using Integrador.Controller;
using IntegradorVDSControlIdService.Support;
using MiveMex;
using MiveMex.DB.Utility;
using MiveMex.Enumeration;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Newtonsoft.Json;
using DB = MiveMex.DB;
using Model = MiveMex.DB.Model;

namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// Online mode of the Control iD devices: the device asks the service whether a card or a user
    /// it identified may pass, and runs the actions of the reply.
    /// </summary>
    public partial class ControlIdService
    {
        /// <summary>
        /// Models that are turnstiles: they get a turn release and record the passage on the turn event.
        /// </summary>
        private static readonly ControlIdModelo[] MODELOS_CATRACA = { ControlIdModelo.IDBLOCK, ControlIdModelo.IDBLOCK_NEXT, ControlIdModelo.TILE_LITE_CATRACA, ControlIdModelo.BIO_ID_KIT };

        /// <summary>
        /// A card read by the device; the form-urlencoded body carries card_value, device_id and the portal_id
        /// where it was read.
        /// </summary>
        public response new_card(string session, Stream stream)
        {
            string ip = GetIpRequest();
            try
            {
                var campos = RequestHelper.DecodeRequestFormUrlencoded(Encoding.UTF8.GetString(RequestHelper.ReadToEnd(stream)));
                string cardValue = HttpUtility.UrlDecode(campos["card_value"]);
                long deviceId = long.Parse(campos["device_id"]);

                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Novo cartão no modo online: " + cardValue);

                using (var dbContext = new DB.IntegradorDbContext())
                {
                    // The device sends the card number as read; the stored serial may be its Wiegand form.
                    string serialWiegand = MiveMexLibrary.IntegradorLib.ConverterDeWiegand(MiveMexLibrary.IntegradorLib.ConverterParaWiegandControlId(cardValue));

                    Model.Dispositivo dispositivo = Predicate.WhereCondominioId<Model.Dispositivo>(dbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, null)
                        .FirstOrDefault(x => x.ativo && (x.serial == cardValue || x.serial == serialWiegand) && (x.tipo_id == (int)TipoDispositivo.CONTROLE_REMOTO_RFID || x.tipo_id == (int)TipoDispositivo.TAG_UHF));

                    return ResponderIdentificacao(dbContext, dispositivo, deviceId, ip, GetPortal(campos));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "new_card: " + ex.Message + "-------" + ex.StackTrace);
            }

            return GetResponseNaoIdentificado();
        }

        /// <summary>
        /// A user identified by the device itself (face, fingerprint, password); the form-urlencoded
        /// body carries user_id (the user's id on the device), identifier_id, device_id and portal_id.
        /// </summary>
        public response new_user_identified(string session, Stream stream)
        {
            string ip = GetIpRequest();
            try
            {
                var campos = RequestHelper.DecodeRequestFormUrlencoded(Encoding.UTF8.GetString(RequestHelper.ReadToEnd(stream)));
                string userId = campos.ContainsKey("user_id") ? campos["user_id"] : null;
                long deviceId = long.Parse(campos["device_id"]);
                int identifierId = campos.ContainsKey("identifier_id") ? int.Parse(campos["identifier_id"]) : 0;

                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Usuário identificado no modo online: " + userId);

                if (string.IsNullOrWhiteSpace(userId) || userId == "0")
                {
                    return GetResponseNaoIdentificado();
                }

                using (var dbContext = new DB.IntegradorDbContext())
                {
                    int tipoDispositivo = (int)(GetTipoDispositivoFromIdentifierId(GetOrigemEvento(identifierId), identifierId) ?? TipoDispositivo.NAO_DEFINIDO);

                    Model.MoradorModulo mm = dbContext.MoradorModulo.FirstOrDefault(x => x.userid == userId);

                    Model.Dispositivo dispositivo = mm == null ? null : dbContext.Dispositivo.FirstOrDefault(x => x.ativo && x.tipo_id == tipoDispositivo
                        && x.morador_id_local == mm.morador_id_local && x.visitante_id_local == mm.visitante_id_local && x.autorizacao_acesso_id_local == mm.autorizacao_acesso_id_local);

                    return ResponderIdentificacao(dbContext, dispositivo, deviceId, ip, GetPortal(campos));
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "new_user_identified: " + ex.Message + "-------" + ex.StackTrace);
            }

            return GetResponseNaoIdentificado();
        }

        /// <summary>O portal (porta) do equipamento onde a identificação ocorreu; sem ele, null.</summary>
        private static int? GetPortal(Dictionary<string, string> campos)
        {
            return campos.ContainsKey("portal_id") && int.TryParse(campos["portal_id"], out int portal) && portal > 0 ? portal : (int?)null;
        }

        /// <summary>
        /// Grants or denies the credential at the device's output (a turnstile's output follows the
        /// holder's side: inside leaves, outside enters; other devices' is the portal where it was read,
        /// 1 without one) and answers with the release actions for that portal.
        /// </summary>
        private response ResponderIdentificacao(DB.IntegradorDbContext dbContext, Model.Dispositivo dispositivo, long deviceId, string ip, int? portalId)
        {
            Model.Modulo modulo = dbContext.Modulo.FirstOrDefault(x => x.identificador_equipamento == deviceId.ToString() && x.ativo);

            if (dispositivo == null || modulo == null)
            {
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso negado - Dispositivo ou equipamento não encontrado");
                return GetResponseNaoIdentificado();
            }

            ControlIdModelo modelo = (ControlIdModelo)modulo.modelo.GetValueOrDefault();
            bool catraca = MODELOS_CATRACA.Contains(modelo);
            int? numeroSaida = catraca ? GetSaida(modulo.modulo, dispositivo.dentro_condominio == true ? SentidoPassagem.SAIDA : SentidoPassagem.ENTRADA) : portalId ?? 1;

            Model.ReceptorSaida receptorSaida = dbContext.ReceptorSaida.FirstOrDefault(x => x.ativo && x.receptor.ativo && x.receptor.modulo_id == modulo.modulo && x.numero == numeroSaida);

            if (receptorSaida == null || !AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.CONTROLADORA_CONTROLID, null, ip))
            {
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso negado - " + dispositivo.identificador);
                return new response() { result = new result { @event = 6, user_name = dispositivo.identificador ?? "", message = "Acesso negado", actions = new actions[0], user_image_hash = "", portal_id = portalId ?? 0 } };
            }

            NotificationManager.Instance.items[deviceId] = new Tuple<long, Model.Dispositivo>(0, dispositivo);

            return new response() { result = new result { @event = 7, user_name = dispositivo.identificador ?? "", message = "Acesso liberado", actions = AcaoAbrir(true, numeroSaida, modelo, receptorSaida.acionamento_tipo, dispositivo, ip, catraca ? (CatracaSentido?)numeroSaida : null, null, true, deviceId), user_image_hash = "", portal_id = portalId ?? 0 } };
        }

        /// <summary>
        /// Actions the device runs for a granted access: a turnstile releases the turn in the given
        /// direction (both when none); other models fire the SecBox or the door relay of the output.
        /// A grant outside a turnstile is recorded here, a turnstile's on its turn event.
        /// </summary>
        private actions[] AcaoAbrir(bool liberar, int? porta, ControlIdModelo modelo, int? acionamentoTipo, Model.Dispositivo dispositivo, string ip, CatracaSentido? sentido, string mensagem, bool salvarEvento, long deviceId)
        {
            if (!liberar)
            {
                return new actions[0];
            }

            bool catraca = MODELOS_CATRACA.Contains(modelo);
            actions acao;

            if (catraca)
            {
                acao = new actions { action = "catra", parameters = "allow=" + (sentido ?? CatracaSentido.AMBOS).GetDescription() };
            }
            else if (acionamentoTipo == (int)SaidaAcionamentoTipo.SECBOX)
            {
                acao = new actions { action = "sec_box", parameters = "id=65793, reason=3" };
            }
            else
            {
                acao = new actions { action = "door", parameters = "door=" + (porta ?? 1) };
            }

            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, $"Acionamento {acao.action} {acao.parameters} para {dispositivo?.identificador} {mensagem}");

            if (salvarEvento && !catraca && dispositivo != null)
            {
                SalvarEvento(deviceId, 7, dispositivo.tipo_id, dispositivo.serial, porta ?? 1, DateTime.Now, null);
                VerificarVisitante(dispositivo.tipo_id, dispositivo.serial, deviceId.ToString(), porta ?? 1);
            }

            return new[] { acao };
        }

        /// <summary>
        /// Records the passage of a visitor's or authorization's credential at the device's output;
        /// when that closes the visit, the desktop is asked to rewrite (remove) the credential.
        /// </summary>
        private void VerificarVisitante(int tipoId, string serial, string deviceId, int saida)
        {
            using (var dbContext = new DB.IntegradorDbContext())
            {
                Model.Dispositivo dispositivo = dbContext.Dispositivo.FirstOrDefault(x => x.ativo && x.tipo_id == tipoId && x.serial == serial);

                if (dispositivo == null || (dispositivo.visitante_id_local == null && dispositivo.autorizacao_acesso_id_local == null))
                {
                    return;
                }

                int? receptorSaidaId = dbContext.ReceptorSaida.Where(x => x.ativo && x.numero == saida && x.receptor.ativo && x.receptor.modulo.identificador_equipamento == deviceId)
                    .Select(x => (int?)x.receptor_saida).FirstOrDefault();

                if (receptorSaidaId == null)
                {
                    return;
                }

                if (!string.IsNullOrWhiteSpace(VisitanteController.TratarPassagem(null, receptorSaidaId, dispositivo.id_local, true, false)))
                {
                    NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "EscreverDispositivo", parametro = new EscreverDispositivo { DispositivoIdLocal = dispositivo.id_local } }));
                }
            }
        }
    }
}
