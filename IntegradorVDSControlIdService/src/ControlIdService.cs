/*
 * Receives HTTP calls from access devices through WCF and handles each one in the same way. It
 * finds the Modulo row whose identificador_equipamento equals the device id, matches the presented
 * credential to a Dispositivo, records the event, and sends JSON messages to other local processes
 * over named pipes. Identification and turnstile turn events arrive separately and are paired
 * through NotificationManager.Instance.items, keyed by device_id. Depending on model and firmware,
 * either the identification parks a Tuple<long, Dispositivo> that the later turn completes, or the
 * turn parks a Tuple<catra_event, Dispositivo> that the later access log completes. Most database
 * and pipe work runs in background tasks, so notification calls return before processing ends.
 * Static fields hold a per-equipment read history and a cached server reachability flag.
 */
using IntegradorVDSControlIdService.Support;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Web;
using System.IO;
using System.Collections.Generic;
using MiveMexLibrary;
using System.Security.Cryptography;
using Integrador.Controller;
using GlobalVariables = MiveMex.GlobalVariables;
using Newtonsoft.Json;
using MiveMex.NamedPipeModels;
using MiveMex.Controller;
using MiveMex.DB.Utility;
using DB = MiveMex.DB;
using Model = MiveMex.DB.Model;

namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// Implementação de serviço RESTfull em WCF
    /// Documentação:
    /// https://www.controlid.com.br/docs/access-api-pt/eventos/dispositivo/#device_is_alive
    /// </summary> 
    public partial class ControlIdService : IControlIdService
    {
        /// <summary>
        /// Last accepted (serial, time) per equipment id. SalvarEvento reads and writes it only
        /// while holding a lock on this dictionary, and uses it to drop repeated tag reads. It is
        /// static, so it spans all service instances.
        /// </summary>
        static Dictionary<long, Tuple<string, DateTime>> ultimosEventos = new Dictionary<long, Tuple<string, DateTime>>();
        /// <summary>
        /// Cached result of the reachability probe, together with the time that probe finished.
        /// </summary>
        static bool webServerOnline = false;
        static DateTime? dtServerOnlineCheck = null;

        /// <summary>
        /// Returns the cached flag and probes again only when no probe has run or the last one is
        /// more than three minutes old. For example, a call at minute 0 probes, calls at minutes 1
        /// and 2 reuse that result, and a call at minute 3.5 probes again. GerarHash checks this
        /// before downloading an image.
        /// </summary>
        public bool CheckWebServerOnline()
        {

            if (!dtServerOnlineCheck.HasValue || dtServerOnlineCheck.Value.AddMinutes(3) < DateTime.Now)
            {
                webServerOnline = Integrador.Utility.InternetConnectivity.CheckServerConnectionTelnet();
                // The timestamp is taken after the probe returns, so the three-minute window
                // counts from the end of the probe.
                dtServerOnlineCheck = DateTime.Now;
            }

            return webServerOnline;
        }

        /// <summary>
        /// Teste de conectividade.
        /// </summary>
        /// <returns></returns>
        public int device_is_alive()
        {
            // Liveness reply: a constant 1, with no state read.
            return 1;
        }


        /// <summary>
        /// Teste de conectividade
        /// </summary>
        /// <returns></returns>
        public Stream device_is_alive_Stream()
        {
            // Sets status 200 explicitly and returns an empty stream, so the reply has no body.
            WebOperationContext.Current.OutgoingResponse.StatusCode = System.Net.HttpStatusCode.OK;

            return new MemoryStream();
        }

        /// <summary>
        /// Novo evento de biometria reconhecido pelo equipamento.
        /// </summary>
        /// <param name="session"></param>
        /// <param name="device_id"></param>
        /// <param name="identifier_id"></param>
        /// <param name="width"></param>
        /// <param name="height"></param>
        /// <param name="imagem"></param>
        /// <returns></returns>
        public response new_biometric_image(string session, long device_id, int identifier_id, int width, int height, Stream imagem)
        {
            // The caller address is taken before the try block, so every log line below, including
            // the catch, can carry it. Every path that grants no access returns an event 3 reply
            // with no actions.
            string ip = GetIpRequest();
            try
            {
                LogManager.Add(null, LogTipo.INFORMACAO, "Nova imagem de biometria");

                Model.Modulo modulo = null;

                using (var dbContext = new DB.IntegradorDbContext())
                {
                    // Only active modules are considered, and the first whose equipment id equals
                    // device_id as text is used.
                    modulo = dbContext.Modulo.FirstOrDefault(x => x.identificador_equipamento == device_id.ToString() && x.ativo == true);
                }

                // The whole image body is copied into an array sized exactly to its length by
                // ReadToEnd.
                byte[] arrayImagem = ReadToEnd(imagem);

                // The image is matched against stored biometrics together with its width and
                // height. A null result means no match, and control goes to the "Dispositivo não
                // encontrado" log and the final denial.
                Model.Dispositivo dispositivo = MiveMex.Controller.FenlazaIDKitController.ValidarBiometria(arrayImagem, width, height);

                if (dispositivo != null)
                {
                    using (var taskDbContext = new DB.IntegradorDbContext())
                    {
                        // The matched Dispositivo is fetched again by id_local in this context,
                        // and the rest of the branch works with that row.
                        dispositivo = taskDbContext.Dispositivo.FirstOrDefault(x => x.id_local == dispositivo.id_local);

                        Model.Grupo grupo = taskDbContext.Grupo.FirstOrDefault(x => x.grupo == dispositivo.grupo_id);

                        // Residents are tried first. The visitor branch runs only when no Morador
                        // has the credential's morador_id_local.
                        Model.Morador moradorBiometria = taskDbContext.Morador.Where(x => x.id_local == dispositivo.morador_id_local).FirstOrDefault();

                        if (moradorBiometria != null)
                        {

                            // Parks the release as a pending identification with event id 0. When
                            // the turn notification for the same device_id arrives,
                            // TratarEventoCatracaEvent takes this Tuple<long, Dispositivo> and
                            // records the event with this credential.
                            NotificationManager.Instance.items[device_id] = new Tuple<long, Model.Dispositivo>(0, dispositivo);

                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: Início liberação de {0}, id_local {1}", dispositivo.identificador, dispositivo.id_local));

                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso liberado - morador");

                            int? saida = null;

                            // Direction matters here only for TILE_LITE_CATRACA modules. For other
                            // models saida stays null and no direction is passed to AcaoAbrir.
                            if (modulo.modelo == (int)ControlIdModelo.TILE_LITE_CATRACA)
                            {

                                // With anti-passback on and a known inside/outside state, a person
                                // outside gets the entry output and a person inside gets the exit
                                // output. Otherwise 0 is used, which AcaoAbrir receives as
                                // CatracaSentido.AMBOS.
                                if (grupo.antipassback != 0 && dispositivo.dentro_condominio != null)
                                {

                                    saida = !dispositivo.dentro_condominio.Value ? GetSaida(modulo.modulo, SentidoPassagem.ENTRADA) : GetSaida(modulo.modulo, SentidoPassagem.SAIDA);
                                }
                                else
                                {

                                    saida = 0;
                                }

                                // GetSaida returns null when no output is configured for the
                                // direction or its number is not 1 or 2. The person is then denied
                                // instead of released with no known output.
                                if (!saida.HasValue)
                                {
                                    LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso para biometria negado: Não foi possível identificar saída para acionamento");

                                    // Same denial shape as the other denial replies here: event 3,
                                    // empty strings and an empty actions array.
                                    return new response() { result = new result() { user_name = "", @event = 3, user_image_hash = "", message = "", actions = new actions[0], portal_id = 0 } };
                                }
                            }

                            // The resident's first MoradorModulo supplies the device-side user id.
                            // When none exists, user_id is sent as 0.
                            Model.MoradorModulo mm = taskDbContext.MoradorModulo.FirstOrDefault(x => x.morador_id_local == dispositivo.morador_id_local);
                            // Takes acionamento_tipo of the first active output on this module's
                            // receivers. When there is none, FirstOrDefault on the nullable
                            // selection gives null.
                            int? receptorId = taskDbContext.ReceptorSaida.Where(x => x.ativo && x.receptor.modulo_id == modulo.modulo).Select(x => x.acionamento_tipo).FirstOrDefault();
                            // Granted reply: event 7 with the device user id, the name and the
                            // actions from AcaoAbrir. saida is cast to CatracaSentido only for
                            // TILE_LITE_CATRACA, so 1 becomes HORARIO and 2 becomes ANTIHORARIO.
                            // user_image is true whenever the person has a non-blank foto, and the
                            // hash comes from the resident's gallery image path.
                            return new response() { result = new result { @event = 7, user_id = int.Parse(mm?.userid ?? "0"), user_name = moradorBiometria.pessoa.nome, message = "Acesso liberado", actions = AcaoAbrir(true, null, (ControlIdModelo)modulo.modelo, receptorId, dispositivo, ip, modulo.modelo == (int)ControlIdModelo.TILE_LITE_CATRACA ? (CatracaSentido?)saida : null, null, true, device_id), user_image = !string.IsNullOrWhiteSpace(moradorBiometria.pessoa.foto), user_image_hash = GerarHash(DB.Repository.GaleriaRepository.GetImagePath(moradorBiometria.id_local, null, null, false)), portal_id = 0 } };
                        }
                        else
                        {
                            Model.Visitante visitanteBiometria = taskDbContext.Visitante.Where(x => x.id_local == dispositivo.visitante_id_local).FirstOrDefault();
                            if (visitanteBiometria != null)
                            {
                                // A visitor credential outside its dt_inicio..dt_fim window is
                                // only logged. Control then falls through to the "não possui
                                // morador ou visitante" log and the final denial.
                                if ((DateTime.Now < dispositivo.dt_inicio || DateTime.Now > dispositivo.dt_fim))
                                {

                                    LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ALERTA, "Biometria não é válida no momento: Período inválido");
                                }
                                else
                                {

                                    NotificationManager.Instance.items[device_id] = new Tuple<long, Model.Dispositivo>(0, dispositivo);

                                    LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: Início liberação de {0}, id_local {1}", dispositivo.identificador, dispositivo.id_local));

                                    LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso liberado - visitante");

                                    // Visitors always get a direction, on every module model. An
                                    // unknown or false dentro_condominio counts as outside and
                                    // selects the entry output.
                                    int? saida = (dispositivo.dentro_condominio == null || !(bool)dispositivo.dentro_condominio) ? GetSaida(modulo.modulo, SentidoPassagem.ENTRADA) : GetSaida(modulo.modulo, SentidoPassagem.SAIDA);

                                    if (!saida.HasValue)
                                    {

                                        LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso para biometria negado: Não foi possível identificar saída para acionamento");

                                        return new response() { result = new result() { user_name = "", @event = 3, user_image_hash = "", message = "", actions = new actions[0], portal_id = 0 } };
                                    }

                                    // The visitor's MoradorModulo must match all three ids of this
                                    // credential, so the device user id belongs to this specific
                                    // authorization.
                                    Model.MoradorModulo mm = taskDbContext.MoradorModulo.FirstOrDefault(x => x.morador_id_local == dispositivo.morador_id_local && x.visitante_id_local == dispositivo.visitante_id_local && x.autorizacao_acesso_id_local == dispositivo.autorizacao_acesso_id_local);
                                    int? receptorId = taskDbContext.ReceptorSaida.Where(x => x.ativo && x.receptor.modulo_id == modulo.modulo).Select(x => x.acionamento_tipo).FirstOrDefault();
                                    // Here saida.Value is cast to CatracaSentido for every model,
                                    // so a visitor reply always carries a direction.
                                    return new response() { result = new result { @event = 7, user_id = int.Parse(mm?.userid ?? "0"), user_name = visitanteBiometria.nome, message = "Acesso liberado", actions = AcaoAbrir(true, null, (ControlIdModelo)modulo.modelo, receptorId, dispositivo, ip, (CatracaSentido)saida.Value, null, true, device_id), user_image = !string.IsNullOrWhiteSpace(visitanteBiometria.foto), user_image_hash = GerarHash(DB.Repository.GaleriaRepository.GetImagePath(null, visitanteBiometria.id_local, null, false)), portal_id = 0 } };
                                }
                            }

                            // Reached when neither a Morador nor a Visitante matches, and also
                            // after a visitor period rejection.
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso negado - Dispositivo não possui morador ou visitante associado");
                        }
                    }
                }
                else
                {
                    LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso negado - Dispositivo não encontrado");
                }


            }
            catch (Exception ex)
            {
                // Exceptions are logged with their stack trace and do not escape. The method then
                // returns the denial below.
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "new_biometric_image: " + ex.Message + "-------" + ex.StackTrace);
            }

            // Every path that has not already returned a reply ends here with this log and the
            // event 3 reply.
            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Acesso para biometria negado: Não foi possível validar acesso");

            return new response() { result = new result() { user_name = "", @event = 3, user_image_hash = "", message = "", actions = new actions[0], portal_id = 0 } };

        }

        /// <summary>
        /// Copies a stream into an array of exactly its length, doubling the buffer as needed. A
        /// seekable stream is read from position 0 and then put back where it was.
        /// </summary>
        public static byte[] ReadToEnd(Stream stream)
        {
            // A non-seekable stream is read from its current position and is left wherever reading
            // stopped.
            long originalPosition = 0;

            if (stream.CanSeek)
            {
                originalPosition = stream.Position;
                stream.Position = 0;
            }

            try
            {
                byte[] readBuffer = new byte[4096];

                int totalBytesRead = 0;
                int bytesRead;

                // Each Read fills the buffer from totalBytesRead up to its end, and a Read that
                // returns 0 marks the end of the stream.
                while ((bytesRead = stream.Read(readBuffer, totalBytesRead, readBuffer.Length - totalBytesRead)) > 0)
                {
                    totalBytesRead += bytesRead;

                    // When the buffer is exactly full, one byte is probed with ReadByte: -1 means
                    // the full buffer is the result, and any other byte forces a doubling. With
                    // 5000 bytes, the reads fill 4096, the probe makes an 8192 buffer holding 4097
                    // bytes, the next Read adds 903 to reach 5000, and then Read returns 0.
                    if (totalBytesRead == readBuffer.Length)
                    {
                        int nextByte = stream.ReadByte();
                        if (nextByte != -1)
                        {
                            byte[] temp = new byte[readBuffer.Length * 2];
                            Buffer.BlockCopy(readBuffer, 0, temp, 0, readBuffer.Length);
                            Buffer.SetByte(temp, totalBytesRead, (byte)nextByte);
                            readBuffer = temp;
                            totalBytesRead++;
                        }
                    }
                }

                byte[] buffer = readBuffer;
                // Trims to the exact count, so the 5000-byte example returns 5000 bytes and an
                // empty stream returns a zero-length array.
                if (readBuffer.Length != totalBytesRead)
                {
                    buffer = new byte[totalBytesRead];
                    Buffer.BlockCopy(readBuffer, 0, buffer, 0, totalBytesRead);
                }
                return buffer;
            }
            finally
            {
                // Runs even when a read throws, so the caller's position is restored in that case
                // too.
                if (stream.CanSeek)
                {
                    stream.Position = originalPosition;
                }
            }
        }

        /// <summary>
        /// Retorno do evento new_biometric_image caso o usuario não tenha condições de enviar imagem (ex.sem camera).
        /// </summary>
        /// <param name="session"></param>
        /// <param name="device_id"></param>
        /// <param name="identifier_id"></param>
        /// <param name="template"></param>
        /// <returns></returns>
        public response new_biometric_template(string session, long device_id, int identifier_id, Stream template)
        {
            // The template stream is never read. The method only logs and answers event 2 with
            // empty fields and no actions.
            LogManager.Add(null, LogTipo.INFORMACAO, "Novo template de biometria");
            LogManager.Add(null, LogTipo.ALERTA, "new_biometric_template");
            return new response() { result = new result { @event = 2, user_name = "", message = "", actions = new actions[0], user_image_hash = "", portal_id = 0 } };

        }

        /// <summary>
        /// Retorno de requisição da API onde o retorno incorpora as seguintes ações:
        /// confirmar catraca
        /// acionar saída
        /// exibir mensagem
        /// </summary>
        /// <param name="session"></param>
        public response new_user_id_and_password(string session)
        {
            LogManager.Add(null, LogTipo.INFORMACAO, "Nova senha");

            // Answers event 3 with no actions whatever the session holds.
            return new response() { result = new result { @event = 3, user_name = "", message = "", actions = new actions[0], user_image_hash = "", portal_id = 0 } };
        }

        /// <summary>
        /// Obter imagem de usuário
        /// </summary>
        public Stream user_get_image(string session, int user_id)
        {
            string imagePath = "";

            try
            {
                string ip = GetIpRequest();

                using (var dbContext = new DB.IntegradorDbContext())
                {
                    // The device user id is compared as text with MoradorModulo.userid, and the
                    // first matching row is used.
                    Model.MoradorModulo mm = dbContext.MoradorModulo.FirstOrDefault(x => x.userid == user_id.ToString());

                    if (mm == null)
                    {
                        LogManager.Add(null, LogTipo.ALERTA, string.Format("Não foi possível encontrar imagem para usuário com id no equipamento {0}", user_id));

                        // A null stream is returned both when no user matches and after any
                        // exception.
                        return null;
                    }
                    else
                    {
                        // The gallery image is looked up by whichever resident, visitor or
                        // authorization id the row holds.
                        return new MemoryStream(DB.Repository.GaleriaRepository.GetImageBytes(mm.morador_id_local, mm.visitante_id_local, mm.autorizacao_acesso_id_local, false));
                    }

                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERRO, "user_get_image: path - " + imagePath + ", erro - " + ex.Message + "-------" + ex.StackTrace);
            }

            return null;

        }

        /// <summary>
        /// Notificação de evento de catraca
        /// </summary>
        /// <param name="catra_event"></param>
        public void notifications_catra_event(catra_event catra_event)
        {
            // The returned address is discarded here.
            GetIpRequest();

            // The work runs in a background task inside TratarEventoCatracaEvent, so this call
            // returns at once.
            TratarEventoCatracaEvent(catra_event);         
        }

        /// <summary>
        /// Records one access event for the active module with this equipment id. Tag reads on
        /// IDUHF and IDBOX modules first pass two filters: serial format and a time-window
        /// duplicate check. The save and its pipe notifications then run in a background task.
        /// </summary>
        private void SalvarEvento(long identificadorEquipamento, int tipoEvento, int tipoDispositivo, string serial, int saida, DateTime data, Int64? idEventoEquipamento, long userId = 0)
        {
            Model.Evento evento = new Model.Evento { };

            using (var dbContext = new DB.IntegradorDbContext())
            {
                Model.Modulo modulo = dbContext.Modulo.FirstOrDefault(x => x.identificador_equipamento == identificadorEquipamento.ToString() && x.ativo == true);

                // On IDUHF and IDBOX modules, RFID remote or passive tag reads with a null serial
                // or a trimmed serial shorter than 5 characters are dropped before anything is
                // stored.
                if (modulo.modelo == (int)ControlIdModelo.IDUHF || modulo.modelo == (int)ControlIdModelo.IDBOX)
                {
                    if (new int[] { (int)TipoDispositivo.CONTROLE_REMOTO_RFID, (int)TipoDispositivo.TAG_PASSIVA }.Contains(tipoDispositivo))
                    {
                        if (serial == null || serial?.Trim().Length < 5)
                        {
                            LogManager.Add(null, LogTipo.INFORMACAO, "Evento com serial " + (serial ?? "null") + " descartado: Formato inválido");

                            return;
                        }
                    }
                }

                if (modulo.modelo == (int)ControlIdModelo.IDBOX || modulo.modelo == (int)ControlIdModelo.IDUHF)
                {
                    if (tipoDispositivo == (int)TipoDispositivo.CONTROLE_REMOTO_RFID || tipoDispositivo == (int)TipoDispositivo.TAG_PASSIVA)
                    {
                        // The lock keeps the duplicate check and the update together, since
                        // notifications can be handled on several threads at once.
                        lock (ultimosEventos)
                        {
                        if (ultimosEventos.ContainsKey(identificadorEquipamento))
                        {
                            if (ultimosEventos[identificadorEquipamento]?.Item1 == serial)
                            {
                                // The same serial on the same equipment within 180 seconds either
                                // side of the last accepted read is dropped, and the stored time
                                // does not move. For reads at 0 s, 100 s and 200 s, the 100 s read
                                // is dropped, while the 200 s read is 200 s from the stored 0 s,
                                // so it is accepted and becomes the new reference.
                                if (ultimosEventos[identificadorEquipamento]?.Item2.AddSeconds(-180) <= data &&
                                    ultimosEventos[identificadorEquipamento]?.Item2.AddSeconds(180) >= data)
                                {
                                    LogManager.Add(null, LogTipo.INFORMACAO, "Evento para dispositivo do tipo " + tipoDispositivo + " e serial " + serial + " descartado, possível caso de evento múltiplo de tag passiva");

                                    return;
                                }
                            }
                        }

                        // Only accepted reads reach this update. A different serial replaces the
                        // stored one, so reads A, B, A a few seconds apart are all accepted.
                        ultimosEventos[identificadorEquipamento] = new Tuple<string, DateTime>(serial, data);
                        }
                    }
                }

                // The method returns before the event is stored, and failures inside this task are
                // not caught here.
                System.Threading.Tasks.Task.Factory.StartNew((() =>
                {

                    // The string argument is "FC" for IDFACE modules and "STR" for all others. The
                    // module id, output number, date and device event id are passed along with the
                    // credential data.
                    Integrador.Controller.EventoController.Add(null, tipoEvento, tipoDispositivo, serial, modulo.modulo, 1, modulo.modelo == (int)ControlIdModelo.IDFACE ? "FC" : "STR", saida, data, true, null, null, null, null, null, null, null, null, idEventoEquipamento, null, null, null, null, null, null);

                    // Sent after Add returns, asking the receiving process to refresh its events.
                    NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem { tipo = "AtualizarEventos" }));

                    using (var taskDbContext = new DB.IntegradorDbContext())
                    {
                        // A sound message is sent only when an active output with som_evento and
                        // this output number exists on an active receiver of this module.
                        if (taskDbContext.ReceptorSaida.Any(x => x.ativo && x.som_evento && x.receptor.ativo && x.numero == saida && x.receptor.modulo.modulo == modulo.modulo))
                        {
                            NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem { tipo = "TocarSomEvento" }));
                        }
                    }
                }));
            }
        }

        /// <summary>
        /// Notificação de eventos de acesso
        /// </summary>
        /// <param name="dao_event"></param>
        public void notifications_dao_old(dao_event dao_event)
        {
            string ip = GetIpRequest();
            try
            {
                // Only object_changes[0] is read, and later entries in the same notification are
                // ignored.
                if (dao_event.object_changes[0].values == null)
                    return;

                // GetOrigemEvento unpacks the source letters from identifier_id, and
                // GetTipoDispositivoFromIdentifierId maps them to a credential type.
                string origem = GetOrigemEvento((int)dao_event.object_changes[0].values.identifier_id);

                int tipoDispositivo = (int)GetTipoDispositivoFromIdentifierId(origem, dao_event.object_changes[0].values.identifier_id);

                long device_id = 0;
                // The top-level device_id wins when it is positive. Otherwise the id inside the
                // access log is used.
                if (dao_event.device_id > 0)
                    device_id = dao_event.device_id;
                else
                    device_id = dao_event.object_changes[0].values.device_id;

                if (dao_event.object_changes[0].@object != "access_logs" || dao_event.object_changes[0].values == null)
                    return;

                // Unidentified RFID reads also go out in their own task as
                // "CartaoNaoIdentificado", carrying the card value converted by
                // ConverterParaWiegandControlId. The normal processing below still runs for the
                // same event.
                if (dao_event.object_changes[0].values.@event == (int)EventoIdentificacaoControlId.NAO_IDENTIFICADO && tipoDispositivo == (int)TipoDispositivo.CONTROLE_REMOTO_RFID)
                {
                    System.Threading.Tasks.Task.Factory.StartNew((() =>
                    {
                        try
                        {
                            string txt = MiveMexLibrary.IntegradorLib.ConverterParaWiegandControlId(dao_event.object_changes[0].values.card_value);

                            NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem { tipo = "CartaoNaoIdentificado", parametro = txt }));
                        }
                        catch (Exception ex)
                        {
                            try
                            {
                                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "Objeto: " + JsonConvert.SerializeObject(dao_event) + " Erro: " + ex.Message + " ----- " + ex.StackTrace);
                            }
                            catch (Exception ex2)
                            {
                                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "Erro 1: " + ex.Message + " ----- " + ex.StackTrace + " Erro 2: " + ex2.Message + " ----- " + ex2.StackTrace);
                            }
                        }
                    }));
                }

                // Lookups and side effects run in a background task with its own context. Failures
                // are logged with the serialized event, and a failure in that serialization is
                // logged with both errors.
                System.Threading.Tasks.Task.Factory.StartNew((() =>
                {
                    try
                    {
                        using (var taskDbContext = new DB.IntegradorDbContext())
                        {
                            Model.Dispositivo dispositivo = null;
                            LogManager.Add(null, LogTipo.INFORMACAO, "Origem do evento: " + origem);

                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Evento para control id para equipamento com device_id :" + device_id.ToString());

                            string serial = "";
                            string userId = dao_event.object_changes[0].values.user_id;

                            // Modules with validacao_online true are excluded, so for them modulo
                            // stays null.
                            Model.Modulo modulo = taskDbContext.Modulo.FirstOrDefault(x => x.identificador_equipamento == device_id.ToString() && x.ativo == true && (x.validacao_online == null || x.validacao_online == false));

                            if (!string.IsNullOrEmpty(dao_event.object_changes[0].values.user_id))
                            {
                                string eventUserId = dao_event.object_changes[0].values.user_id;

                                LogManager.Add(null, LogTipo.INFORMACAO, "User id: " + eventUserId.ToString());

                                // Card credentials are first matched on the raw card_value,
                                // case-insensitively, among active RFID and UHF devices in the
                                // condominium scope.
                                if (tipoDispositivo == (int)TipoDispositivo.CONTROLE_REMOTO_RFID || tipoDispositivo == (int)TipoDispositivo.TAG_UHF)
                                {
                                    serial = dao_event.object_changes[0].values.card_value;

                                    dispositivo = Predicate.WhereCondominioId<Model.Dispositivo>(taskDbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, null)
                                        .FirstOrDefault(x => x.ativo && x.serial.ToLower() == serial.ToLower() && (x.tipo_id == (int)TipoDispositivo.CONTROLE_REMOTO_RFID || x.tipo_id == (int)TipoDispositivo.TAG_UHF));

                                    if (dispositivo == null)
                                    {
                                        // Fallback: the value is converted to the Wiegand form and
                                        // back, then matched again, limited to the event's
                                        // credential type and to groups whose
                                        // equipamento_fabricante is 1.
                                        serial = MiveMexLibrary.IntegradorLib.ConverterDeWiegand(MiveMexLibrary.IntegradorLib.ConverterParaWiegandControlId(serial));

                                        dispositivo = Predicate.WhereCondominioId<Model.Dispositivo>(taskDbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, null)
                                            .FirstOrDefault(x => x.ativo && x.serial.ToLower() == serial.ToLower() && x.tipo_id == tipoDispositivo && x.grupo.equipamento_fabricante == 1);
                                    }
                                }
                                else
                                {
                                    // Events with no source (identifier_id 0) are discarded here,
                                    // before any save.
                                    if (tipoDispositivo == (int)TipoDispositivo.NAO_DEFINIDO)
                                    {
                                        LogManager.Add(null, LogTipo.INFORMACAO, "Evento de botoeira descartado");

                                        return;
                                    }

                                    // Other credentials are resolved through MoradorModulo. The
                                    // match is an active Dispositivo of the event's type that
                                    // shares the resident, visitor or authorization id of the row
                                    // whose userid equals the event user id.
                                    dispositivo = (from disp in Predicate.WhereCondominioId<Model.Dispositivo>(taskDbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, modulo?.condominio_id)
                                                   from dispControlId in taskDbContext.MoradorModulo
                                                   where ((dispControlId.morador_id_local != null && disp.morador_id_local == dispControlId.morador_id_local)
                                                       || (dispControlId.visitante_id_local != null && disp.visitante_id_local == dispControlId.visitante_id_local)
                                                       || (dispControlId.autorizacao_acesso_id_local != null && disp.autorizacao_acesso_id_local == dispControlId.autorizacao_acesso_id_local))
                                                       && dispControlId.userid == eventUserId.ToString() && disp.ativo && disp.tipo_id == tipoDispositivo
                                                   select disp).FirstOrDefault();

                                    serial = dispositivo?.serial;
                                }

                                // Whenever the module is known and the event has a user id, the
                                // identification is parked with the access log id, so a later turn
                                // can use it.
                                if (modulo != null)
                                {
                                    NotificationManager.Instance.items[device_id] = new Tuple<Int64, Model.Dispositivo>(dao_event.object_changes[0].values.id, dispositivo);
                                }

                                // Turnstile modules record the event on the turn instead:
                                // TILE_LITE_CATRACA always, and BIO_ID_KIT unless its firmware
                                // string is exactly "6.22.1".
                                if ((modulo.modelo == (int)ControlIdModelo.TILE_LITE_CATRACA
                                    || (modulo.modelo == (int)ControlIdModelo.BIO_ID_KIT && modulo.firmware != "6.22.1")
                                ))
                                {
                                    LogManager.Add(null, LogTipo.INFORMACAO, "Evento de identificação em catraca descartado, evento será salvo na confirmação de giro");

                                    return;
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(dao_event.object_changes[0].values.card_value))
                            {
                                // Events without a user id still carry a serial when card_value is
                                // present.
                                serial = dao_event.object_changes[0].values.card_value;
                            }

                            // Face and biometric events with no matching credential are dropped
                            // without saving. Other types are saved with whatever serial or user
                            // id is known.
                            if (dispositivo == null)
                            {
                                if (tipoDispositivo == (int)TipoDispositivo.IDFACE
                                    || tipoDispositivo == (int)TipoDispositivo.BIOMETRICO)
                                    return;
                            }

                            // The output defaults to 1 when the log has no portal_id.
                            int saida = 1;

                            if (!string.IsNullOrWhiteSpace(dao_event.object_changes[0].values.portal_id))
                            {
                                saida = int.Parse(dao_event.object_changes[0].values.portal_id);
                            }

                            // When no credential serial was found, the raw user_id text is stored
                            // as the serial.
                            SalvarEvento(device_id, dao_event.object_changes[0].values.@event, tipoDispositivo, serial ?? userId, saida,
                                GetDate(dao_event.object_changes[0].values.time), dao_event.object_changes[0].values.id, 0);

                            if (dispositivo == null)
                            {
                                return;
                            }

                            // VerificarVisitante runs only for identified events.
                            if (dao_event.object_changes[0].values.@event != (int)EventoIdentificacaoControlId.NAO_IDENTIFICADO)
                            {
                                VerificarVisitante(dispositivo?.tipo_id ?? 0, dispositivo?.serial, device_id.ToString(), saida);
                            }

                            // Picks the first active receiver numbered 1 on this module, which for
                            // GUARITA modules must also be of type "STR". With none, the id is 0
                            // and no ReceptorSaida matches.
                            int receptorId = taskDbContext.Receptor.Where(x => x.ativo && x.modulo_id == modulo.modulo
                            && x.receptor_numero == 1
                            && (modulo.modulo_tipo_id != (int)ModuloTipo.GUARITA || x.receptor_tipo == "STR")
                            ).Select(x => x.receptor).FirstOrDefault();

                            Model.ReceptorSaida receptorSaida = taskDbContext.ReceptorSaida.FirstOrDefault(x => x.ativo && x.receptor_id == receptorId && x.numero == saida);

                            // Pipe message chosen by credential owner. A resident on an output
                            // with avisa_correspondencia gets TratarCorrespondecia with their
                            // device user id, and an authorization without a visitor gets
                            // AbrirAcessoAutorizacao. A visitor gets EventoPreCadastro when
                            // pre-registered and CarregarStatusVisitantes otherwise.
                            if (dispositivo?.morador != null && receptorSaida.avisa_correspondencia)
                            {
                                long userCorr = long.Parse(taskDbContext.MoradorModulo.Where(x => x.morador_id_local == dispositivo.morador_id_local).Select(y => y.userid).FirstOrDefault());          

                                NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                                {
                                    tipo = "TratarCorrespondecia",
                                    parametro = new TratarCorrespondecia { SaidaId = receptorSaida.receptor_saida, UserID = userCorr }
                                }));
                            }
                            else if (dispositivo.visitante_id_local == null && dispositivo.autorizacao_acesso_id_local != null)
                            {
                                NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                                {
                                    tipo = "AbrirAcessoAutorizacao",
                                    parametro = new AberturaAcessoAutorizacao
                                    {
                                        AutorizacaoIdLocal = dispositivo.autorizacao_acesso_id_local.Value
                                    }
                                }));
                            }
                            else if (dispositivo.visitante_id_local != null)
                            {
                                if (dispositivo.pre_cadastrado)
                                {
                                    NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                                    {
                                        tipo = "EventoPreCadastro",
                                        parametro = new EventoPreCadastro
                                        {
                                            ReceptorSaidaId = receptorSaida.receptor_saida,
                                            VisitanteIdLocal = dispositivo.visitante_id_local.GetValueOrDefault()
                                        }
                                    }));
                                }
                                else
                                {
                                    NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem { tipo = "CarregarStatusVisitantes" }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "Objeto: " + JsonConvert.SerializeObject(dao_event) + " Erro: " + ex.Message + " ----- " + ex.StackTrace);
                        }
                        catch (Exception ex2)
                        {
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "Erro 1: " + ex.Message + " ----- " + ex.StackTrace + " Erro 2: " + ex2.Message + " ----- " + ex2.StackTrace);
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Notificação de eventos de acesso
        /// </summary>
        /// <param name="dao_event"></param>
        public void notifications_dao(dao_event dao_event)
        {
            string ip = GetIpRequest();

            try
            {
                // Logs the whole event as JSON first, and a serialization failure is swallowed so
                // it cannot stop processing.
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Evento recebido: " + JsonConvert.SerializeObject(dao_event));
            }
            catch
            {

            }

            try
            {
                // Non-access-log changes and empty values end the call before any task is started.
                // Only object_changes[0] is read.
                if (dao_event.object_changes[0].values == null || dao_event.object_changes[0].@object != "access_logs")
                    return;

                string origem = GetOrigemEvento((int)dao_event.object_changes[0].values.identifier_id);

                int tipoDispositivo = (int)GetTipoDispositivoFromIdentifierId(origem, dao_event.object_changes[0].values.identifier_id);

                // The top-level device_id is used when positive, otherwise the one inside the
                // access log.
                long device_id = 0;
                if (dao_event.device_id > 0)
                    device_id = dao_event.device_id;
                else
                    device_id = dao_event.object_changes[0].values.device_id;

                System.Threading.Tasks.Task.Factory.StartNew((() =>
                {
                    try
                    {
                        using (var taskDbContext = new DB.IntegradorDbContext())
                        {
                            Model.Dispositivo dispositivo = null;

                            LogManager.Add(null, LogTipo.INFORMACAO, "Origem do evento: " + origem);

                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Evento para control id para equipamento com device_id :" + device_id.ToString());

                            string serial = "";
                            string userId = dao_event.object_changes[0].values.user_id;

                            // Modules with online validation are excluded, so modulo is null for
                            // them and the pairing branches below are skipped.
                            Model.Modulo modulo = taskDbContext.Modulo.FirstOrDefault(x => x.identificador_equipamento == device_id.ToString() && x.ativo == true && (x.validacao_online == null || x.validacao_online == false));

                            if (!string.IsNullOrEmpty(dao_event.object_changes[0].values.user_id))
                            {
                                string eventUserId = dao_event.object_changes[0].values.user_id;

                                LogManager.Add(null, LogTipo.INFORMACAO, "User id: " + eventUserId.ToString());

                                // Cards are matched on the raw value first, then on its Wiegand
                                // round-trip form, as in notifications_dao_old.
                                if (tipoDispositivo == (int)TipoDispositivo.CONTROLE_REMOTO_RFID || tipoDispositivo == (int)TipoDispositivo.TAG_UHF)
                                {
                                    serial = dao_event.object_changes[0].values.card_value;

                                    dispositivo = Predicate.WhereCondominioId<Model.Dispositivo>(taskDbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, null)
                                        .FirstOrDefault(x => x.ativo && x.serial.ToLower() == serial.ToLower() && (x.tipo_id == (int)TipoDispositivo.CONTROLE_REMOTO_RFID || x.tipo_id == (int)TipoDispositivo.TAG_UHF));

                                    if (dispositivo == null)
                                    {
                                        serial = MiveMexLibrary.IntegradorLib.ConverterDeWiegand(MiveMexLibrary.IntegradorLib.ConverterParaWiegandControlId(serial));

                                        dispositivo = Predicate.WhereCondominioId<Model.Dispositivo>(taskDbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, null)
                                            .FirstOrDefault(x => x.ativo && x.serial.ToLower() == serial.ToLower() && x.tipo_id == tipoDispositivo && x.grupo.equipamento_fabricante == 1);
                                    }
                                }
                                else
                                {
                                    // Events with no source letters are discarded before any save.
                                    if (tipoDispositivo == (int)TipoDispositivo.NAO_DEFINIDO)
                                    {
                                        LogManager.Add(null, LogTipo.INFORMACAO, "Evento de botoeira descartado");

                                        return;
                                    }

                                    dispositivo = (from disp in Predicate.WhereCondominioId<Model.Dispositivo>(taskDbContext.Dispositivo, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI, modulo?.condominio_id)
                                                   from dispControlId in taskDbContext.MoradorModulo
                                                   where ((dispControlId.morador_id_local != null && disp.morador_id_local == dispControlId.morador_id_local)
                                                       || (dispControlId.visitante_id_local != null && disp.visitante_id_local == dispControlId.visitante_id_local)
                                                       || (dispControlId.autorizacao_acesso_id_local != null && disp.autorizacao_acesso_id_local == dispControlId.autorizacao_acesso_id_local))
                                                       && dispControlId.userid == eventUserId.ToString() && disp.ativo && disp.tipo_id == tipoDispositivo
                                                   select disp).FirstOrDefault();

                                    serial = dispositivo?.serial;
                                }
                            }
                            else if (!string.IsNullOrWhiteSpace(dao_event.object_changes[0].values.card_value))
                            {
                                serial = dao_event.object_changes[0].values.card_value;
                            }

                            // Face and biometric events without a matching credential end here
                            // unsaved.
                            if (dispositivo == null)
                            {
                                if (tipoDispositivo == (int)TipoDispositivo.IDFACE
                                    || tipoDispositivo == (int)TipoDispositivo.BIOMETRICO)
                                    return;
                            }

                            // First pairing order: TILE_LITE_CATRACA, or BIO_ID_KIT with empty
                            // firmware or a version below 6.22.1. The identification is parked
                            // with the access log id, and TratarEventoCatracaEvent saves it when
                            // the turn arrives. Firmware "6.10" compares below "6.22.1" and takes
                            // this branch, while "6.22.1" compares equal and takes the next one.
                            if ((modulo != null && modulo.modelo == (int)ControlIdModelo.TILE_LITE_CATRACA)
                                || (modulo != null && modulo.modelo == (int)ControlIdModelo.BIO_ID_KIT && (string.IsNullOrWhiteSpace(modulo.firmware) || new Version(modulo.firmware).CompareTo(new Version("6.22.1")) < 0)))
                            {
                                NotificationManager.Instance.items[device_id] = new Tuple<Int64, Model.Dispositivo>(dao_event.object_changes[0].values.id, dispositivo);

                                LogManager.Add(null, LogTipo.INFORMACAO, "Evento de identificação em catraca descartado, evento será salvo na confirmação de giro");

                                return;
                            }
                            else if (modulo != null && modulo.modelo == (int)ControlIdModelo.BIO_ID_KIT && !string.IsNullOrWhiteSpace(modulo.firmware) && new Version(modulo.firmware).CompareTo(new Version("6.22.1")) >= 0)
                            {
                                // Second pairing order: on BIO_ID_KIT at 6.22.1 or later, the turn
                                // arrives first and is parked as Tuple<catra_event, Dispositivo>.
                                // The "as" cast yields null for a null slot or a tuple of another
                                // type, and the event is then dropped.
                                var catraEventTuple = NotificationManager.Instance.items[device_id] as Tuple<catra_event, Model.Dispositivo>;

                                if (catraEventTuple != null && catraEventTuple.Item1 != null)
                                {
                                    // Completes the parked turn with the credential found here and
                                    // this access log's id.
                                    TratarEventoCatracaEvent(catraEventTuple.Item1, dispositivo, dao_event.object_changes[0].values.id);

                                    return;
                                }
                                else
                                {
                                    LogManager.Add(null, LogTipo.INFORMACAO, "Evento de identificação em catraca descartado, não foi possível encontrar o evento de giro.");

                                    return;
                                }
                            }

                            // The output defaults to 1 and is replaced by portal_id when present.
                            int saida = 1;

                            if (!string.IsNullOrWhiteSpace(dao_event.object_changes[0].values.portal_id))
                            {
                                saida = int.Parse(dao_event.object_changes[0].values.portal_id);
                            }

                            // Only events from modules outside both pairing branches reach this
                            // direct save.
                            SalvarEvento(device_id, dao_event.object_changes[0].values.@event, tipoDispositivo, serial ?? userId, saida,
                                GetDate(dao_event.object_changes[0].values.time), dao_event.object_changes[0].values.id, 0);

                            if (dispositivo == null)
                            {
                                return;
                            }

                            if (dao_event.object_changes[0].values.@event != (int)EventoIdentificacaoControlId.NAO_IDENTIFICADO)
                            {
                                VerificarVisitante(dispositivo?.tipo_id ?? 0, dispositivo?.serial, device_id.ToString(), saida);
                            }

                            // Picks the first active receiver numbered 1 on this module, which for
                            // GUARITA modules must also be "STR". With none, the id is 0.
                            int receptorId = taskDbContext.Receptor.Where(x => x.ativo && x.modulo_id == modulo.modulo
                            && x.receptor_numero == 1
                            && (modulo.modulo_tipo_id != (int)ModuloTipo.GUARITA || x.receptor_tipo == "STR")
                            ).Select(x => x.receptor).FirstOrDefault();

                            Model.ReceptorSaida receptorSaida = taskDbContext.ReceptorSaida.FirstOrDefault(x => x.ativo && x.receptor_id == receptorId && x.numero == saida);

                            // Same dispatch as notifications_dao_old, except that the
                            // correspondence branch also requires an output to have been found.
                            if (dispositivo?.morador != null && receptorSaida != null && receptorSaida.avisa_correspondencia)
                            {
                                long userCorr = long.Parse(taskDbContext.MoradorModulo.Where(x => x.morador_id_local == dispositivo.morador_id_local).Select(y => y.userid).FirstOrDefault());

                                NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                                {
                                    tipo = "TratarCorrespondecia",
                                    parametro = new TratarCorrespondecia { SaidaId = receptorSaida.receptor_saida, UserID = userCorr }
                                }));
                            }
                            else if (dispositivo.visitante_id_local == null && dispositivo.autorizacao_acesso_id_local != null)
                            {
                                NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                                {
                                    tipo = "AbrirAcessoAutorizacao",
                                    parametro = new AberturaAcessoAutorizacao
                                    {
                                        AutorizacaoIdLocal = dispositivo.autorizacao_acesso_id_local.Value
                                    }
                                }));
                            }
                            else if (dispositivo.visitante_id_local != null)
                            {
                                if (dispositivo.pre_cadastrado)
                                {
                                    NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                                    {
                                        tipo = "EventoPreCadastro",
                                        parametro = new EventoPreCadastro
                                        {
                                            ReceptorSaidaId = receptorSaida.receptor_saida,
                                            VisitanteIdLocal = dispositivo.visitante_id_local.GetValueOrDefault()
                                        }
                                    }));
                                }
                                else
                                {
                                    NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem { tipo = "CarregarStatusVisitantes" }));
                                }
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "Objeto: " + JsonConvert.SerializeObject(dao_event) + " Erro: " + ex.Message + " ----- " + ex.StackTrace);
                        }
                        catch (Exception ex2)
                        {
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, "Erro 1: " + ex.Message + " ----- " + ex.StackTrace + " Erro 2: " + ex2.Message + " ----- " + ex2.StackTrace);
                        }
                    }
                }));
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        /// <summary>
        /// Notificação de captura de template.
        /// </summary>
        /// <param name="fingerprint_create"></param>
        public void fingerprint_create(fingerprint_create fingerprint_create)
        {
            LogManager.Add(null, LogTipo.INFORMACAO, "Recebido template para cadastramento no modo online");
            LogManager.Add(null, LogTipo.INFORMACAO, string.Format("Captura de digital, status: Recebido template pelo servico, id da captura{0}", fingerprint_create.user_id));

            // Template extraction and the pipe message run in a background task. Only the first
            // captured image is used, decoded from base64 with its width and height.
            System.Threading.Tasks.Task.Factory.StartNew((() =>
            {
                byte[] template = MiveMex.Controller.FenlazaIDKitController.GetTemplate(Convert.FromBase64String(fingerprint_create.fingerprints[0].image), fingerprint_create.fingerprints[0].width, fingerprint_create.fingerprints[0].height);

                // The extracted template is returned as base64 in BiometriaCapturada, together
                // with the capture's user_id.
                NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                {
                    tipo = "BiometriaCapturada",
                    parametro = new BiometriaCapturada { user_id = fingerprint_create.user_id, templateImage64 = Convert.ToBase64String(template) }
                }));
            }));
        }

        /// <summary>
        /// Notificação de captura de template.
        /// </summary>
        /// <param name="notification_template"></param>
        public void notifications_template(notification_template notification_template)
        {
            LogManager.Add(null, LogTipo.INFORMACAO, "Recebido template para cadastramento no modo offline");
            // This log entry is stamped one second before the current time.
            LogManager.Add(null, LogTipo.INFORMACAO, string.Format("Captura de digital, status: Recebido template pelo serviço, id da captura: {0}", notification_template.user_id), DateTime.Now.AddSeconds(-1));

            System.Threading.Tasks.Task.Factory.StartNew((() =>
            {
                // Unlike fingerprint_create, the template text is forwarded as received, without
                // extraction.
                NamedPipes.PipeClient.Start(".", JsonConvert.SerializeObject(new MiveMex.NamedPipeModels.Mensagem
                {
                    tipo = "BiometriaCapturada",
                    parametro = new BiometriaCapturada { user_id = notification_template.user_id, templateImage64 = notification_template.template }
                }));
            }));
        }

        /// <summary>
        /// Converts Unix seconds to a UTC DateTime: 0 gives the epoch itself and 86400 gives
        /// exactly one day later.
        /// </summary>
        private DateTime GetDate(long unixTimestamp)
        {
            TimeSpan timeSpan = TimeSpan.FromSeconds(unixTimestamp);

            DateTime date = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            return date.AddTicks(timeSpan.Ticks);
        }

        /// <summary>
        /// Caller address for logging. It is the last entry of X-Forwarded-For, cut after its last
        /// colon and trimmed; the transport remote address is used when the header is absent or
        /// yields an empty string.
        /// </summary>
        private string GetIpRequest()
        {
            string ip = "";

            // The remote endpoint property is read up front but used only as the fallback.
            var messageProperties = OperationContext.Current.IncomingMessageProperties;

            var endpointProperty = messageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;

            if (messageProperties.Keys.Contains(HttpRequestMessageProperty.Name))
            {
                HttpRequestMessageProperty httpReqProp = messageProperties[HttpRequestMessageProperty.Name] as HttpRequestMessageProperty;
                if (httpReqProp != null)
                {
                    String originalIp = httpReqProp.Headers["X-Forwarded-For"];
                    if (originalIp != null)
                    {
                        // For a header "a, b" the last entry " b" is taken, and trimming gives
                        // "b".
                        ip = originalIp.Split(',').LastOrDefault().Split(':').LastOrDefault().Trim();
                    }
                }
            }

            if (string.IsNullOrEmpty(ip))
            {
                ip = endpointProperty.Address;
            }

            return ip;

        }

        /// <summary>
        /// Unpacks identifier_id: the three high bytes, most significant first, become ASCII text,
        /// and the low byte is appended as a decimal number. Zero yields "". For example,
        /// 0x62696F01 gives 'b','i','o' and 1, producing "bio1", which
        /// GetTipoDispositivoFromIdentifierId maps to BIOMETRICO.
        /// </summary>
        private string GetOrigemEvento(int identifier_id)
        {
            if (identifier_id == 0)
                return "";

            byte[] bytes = new byte[4];
            bytes[0] = (byte)(identifier_id >> 24);
            bytes[1] = (byte)(identifier_id >> 16);
            bytes[2] = (byte)(identifier_id >> 8);
            bytes[3] = (byte)(identifier_id);

            string txt = System.Text.Encoding.ASCII.GetString(new byte[] { bytes[0], bytes[1], bytes[2] });

            int num = bytes[3];

            return txt + num;
        }

        /// <summary>
        /// Turnstile directions whose numeric values match the output numbers: saida 1 casts to
        /// HORARIO, 2 to ANTIHORARIO and 0 to AMBOS.
        /// </summary>
        public enum CatracaSentido
        {
            [Description("both")]
            AMBOS = 0,
            [Description("clockwise")]
            HORARIO = 1,
            [Description("anticlockwise")]
            ANTIHORARIO = 2,
        }

        /// <summary>
        /// SHA-1 of the bytes, returned as the 20 digest bytes decoded with Encoding.Default rather
        /// than as hex. Null input gives "".
        /// </summary>
        private string GerarHash(byte[] image_bytes)
        {
            if (image_bytes == null)
            {
                return "";
            }

            SHA1 sha1CryptoServiceProvider = new SHA1CryptoServiceProvider();

            return System.Text.Encoding.Default.GetString(sha1CryptoServiceProvider.ComputeHash(image_bytes));
        }

        /// <summary>
        /// Hashes an image given by path: read from disk when the file exists, otherwise downloaded
        /// when the server is reachable. The result is "" for a blank path, a file over 1048576
        /// bytes, an unreachable server or any exception, and null for a missing path that contains
        /// ':'.
        /// </summary>
        private string GerarHash(string image_path)
        {
            if (string.IsNullOrWhiteSpace(image_path))
            {
                return "";
            }

            try
            {
                SHA1 sha1CryptoServiceProvider = new SHA1CryptoServiceProvider();

                if (File.Exists(image_path))
                {
                    byte[] bytes = File.ReadAllBytes(image_path);
                    if (bytes.Length > 1048576)
                    {
                        return "";
                    }

                    return System.Text.Encoding.Default.GetString(sha1CryptoServiceProvider.ComputeHash(bytes)); ;
                }
                else if (CheckWebServerOnline())
                {
                    // A path containing ':' is not turned into a URL. It is logged and returns
                    // null, unlike the other failures, which return "".
                    if (image_path.Contains(":"))
                    {
                        LogManager.Add(null, LogTipo.ALERTA, "Caminho de imagem inválido: " + image_path, DateTime.Now);
                        return null;
                    }
                    
                    // The URL is URL_VDS followed by the path with every "p-" replaced by "g-",
                    // and the request times out after 1000 ms.
                    var request = (HttpWebRequest)WebRequest.Create(GlobalVariables.URL_VDS + image_path.Replace("p-", "g-"));
                    request.AllowWriteStreamBuffering = true;
                    request.Timeout = 1000;
                    using (Stream stream = request.GetResponse().GetResponseStream())
                    {
                        using (var memStream = new MemoryStream())
                        {
                            stream.CopyTo(memStream);
                            return System.Text.Encoding.Default.GetString(sha1CryptoServiceProvider.ComputeHash(memStream.ToArray()));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.ERRO, "GerarHash: " + ex.Message + "-------" + ex.StackTrace);
            }

            return "";
        }

        /// <summary>
        /// Output number for a direction, taken from the first active ReceptorSaida whose direcao
        /// equals the code, on an active receiver of an active module with this id. It returns 1 or
        /// 2, or null when the direction is not "E" or "S", nothing is configured, or the number
        /// falls outside 1..2.
        /// </summary>
        public int? GetSaida(int moduloId, string sentido)
        {
            using (var dbContext = new DB.IntegradorDbContext())
            {
                if (sentido == SentidoPassagem.ENTRADA || sentido == SentidoPassagem.SAIDA)
                {
                    Model.ReceptorSaida rs = dbContext.ReceptorSaida.FirstOrDefault(x => x.ativo == true
                            && x.receptor.ativo == true
                            && x.receptor.modulo.ativo == true
                            && x.receptor.modulo_id == moduloId
                            && x.direcao == sentido);

                    if (rs == null)
                    {

                        LogManager.Add(null, LogTipo.ALERTA, "Saída não configurada, sentido " + sentido);

                        return null;
                    }
                    else
                    {

                        if (rs.numero != 1 && rs.numero != 2)
                        {
                            LogManager.Add(null, LogTipo.ALERTA, "Saída com número inválido: " + rs.numero.ToString());

                            return null;
                        }

                        LogManager.Add(null, LogTipo.INFORMACAO, "Saída selecionada " + sentido + " numero " + rs.numero.ToString());

                        return rs.numero;
                    }
                }
                else
                {
                    return null;
                }
            }
        }

        /// <summary>
        /// Maps the first letters of the origin text to a credential type: gui, bio, rfi or win,
        /// uhf, bar or qrc, fac. An empty origin gives NAO_DEFINIDO and any other text gives null.
        /// </summary>
        private TipoDispositivo? GetTipoDispositivoFromIdentifierId(string origem, long identifierId)
        {
            TipoDispositivo? tipoId = null;

            if (origem.StartsWith("gui"))
            {
                tipoId = TipoDispositivo.BOTOEIRA;
            }
            else if (origem.StartsWith("bio"))
            {
                tipoId = TipoDispositivo.BIOMETRICO;
            }
            else if (origem.StartsWith("rfi") || origem.StartsWith("win"))
            {
                tipoId = TipoDispositivo.CONTROLE_REMOTO_RFID;
            }
            else if (origem.StartsWith("uhf"))
            {
                tipoId = TipoDispositivo.TAG_UHF;
            }
            else if (origem.StartsWith("bar") || origem.StartsWith("qrc"))
            {
                tipoId = TipoDispositivo.QRCODE;
            }
            else if (origem.StartsWith("fac"))
            {
                tipoId = TipoDispositivo.IDFACE;
            }
            else if (string.IsNullOrEmpty(origem))
            {
                tipoId = TipoDispositivo.NAO_DEFINIDO;
            }

            return tipoId;
        }

        /// <summary>
        /// Direction codes that GetSaida compares with ReceptorSaida.direcao.
        /// </summary>
        public struct SentidoPassagem
        {
            public const string ENTRADA = "E";
            public const string SAIDA = "S";
        }

        /// <summary>
        /// Builds the event 3 denial reply with empty fields and an empty actions array.
        /// </summary>
        private response GetResponseNaoIdentificado()
        {
            return new response() { result = new result { @event = 3, user_name = "", message = "", actions = new actions[0], user_image_hash = "", portal_id = 0 } };
        }

        /// <summary>
        /// Completes a turnstile turn against a pending identification and records it, all inside a
        /// background task. notifications_catra_event passes only the turn. notifications_dao also
        /// passes the identified credential and access log id when the turn was parked first.
        /// </summary>
        public void TratarEventoCatracaEvent(catra_event catra_event, Model.Dispositivo disp_identificado = null, Int64? evt_id = null)
        {
            System.Threading.Tasks.Task.Factory.StartNew((() =>
            {
                string ip = "";

                try
                {
                    using (var dbContext = new DB.IntegradorDbContext())
                    {
                        // The module is found by equipment id without the active filter used
                        // elsewhere.
                        Model.Modulo modulo = dbContext.Modulo.FirstOrDefault(x => x.identificador_equipamento == catra_event.device_id.ToString());

                        if (modulo == null)
                        {
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, string.Format("Erro ao tratar evento, modulo não identificado com device_id : {0}", catra_event?.device_id));
                            return;
                        }
                        else
                        {
                            // From here ip is the module's configured address, not the request
                            // address.
                            ip = modulo.ip; 

                            // For modules without online validation and with firmware 6.22.1 or
                            // later, a turn without a credential is parked as Tuple<catra_event,
                            // null> for notifications_dao to complete. Nothing is saved yet.
                            if (!modulo.validacao_online.GetValueOrDefault() && !string.IsNullOrWhiteSpace(modulo.firmware))
                            {
                                Version vrFirmwareModulo = new Version(modulo.firmware);
                                Version vrFirmwareCompare = new Version("6.22.1");
                                if (vrFirmwareModulo.CompareTo(vrFirmwareCompare) >= 0)
                                {
                                    if (disp_identificado == null)
                                    {
                                        NotificationManager.Instance.items[catra_event.device_id] = new Tuple<catra_event, Model.Dispositivo>(catra_event, null);
                                        LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, "Evento giro ControlId: Evento de giro recebido, aguardando evento de leitura.");
                                        return;
                                    }
                                }
                            }
                        }

                        // Reads the identification parked by new_biometric_image or
                        // notifications_dao. A parked turn tuple or a null slot casts to null, and
                        // without disp_identificado the turn is dropped.
                        var tupla = NotificationManager.Instance.items[catra_event.device_id] as Tuple<long, Model.Dispositivo>;
                        if (tupla == null && disp_identificado == null)
                        {
                            LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: Evento de giro {0} recebido, porém não havia nenhum evento de liberação pendente, device_id do evento: {1}", catra_event.@event.name, catra_event?.device_id));
                            return;
                        }

                        // An explicitly passed credential takes precedence over the parked one.
                        var dispositivo = disp_identificado ?? tupla?.Item2;

                        // The slot is cleared before the credential check, so one parked
                        // identification serves at most one turn.
                        NotificationManager.Instance.items[catra_event.device_id] = null;

                        int saida = 0;

                        // Event id is the parked access log id when a Tuple<long, ...> was found
                        // (0 for biometric image releases), otherwise evt_id or 0.
                        var id = tupla?.Item1 ?? evt_id.GetValueOrDefault();
                        
                        if (dispositivo == null)
                        {
                            LogManager.Add(ModuloTipo.CATRACA, modulo.ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: Evento de giro {0} recebido, identificado id de evento {1}, porém não havia credencial associada à este evento de liberação", catra_event.@event.name, tupla?.Item1));
                            return;
                        }

                        // GIVE UP is only logged and nothing is saved. TURN LEFT saves output 2,
                        // TURN RIGHT saves output 1, and any other name saves output 0.
                        if (catra_event.@event.name == "GIVE UP")
                        {
                            LogManager.Add(ModuloTipo.CATRACA, modulo.ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: GiveUp de {0}, id_local {1}", dispositivo.identificador, dispositivo.id_local));
                            return;
                        }
                        else if (catra_event.@event.name == "TURN LEFT")
                        {
                            LogManager.Add(ModuloTipo.CATRACA, modulo.ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: Left de {0}, id_local {1}", dispositivo.identificador, dispositivo.id_local));
                            saida = 2;
                        }
                        else if (catra_event.@event.name == "TURN RIGHT")
                        {
                            LogManager.Add(ModuloTipo.CATRACA, modulo.ip, LogTipo.INFORMACAO, string.Format("Evento giro ControlId: Right de {0}, id_local {1}", dispositivo.identificador, dispositivo.id_local));
                            saida = 1;
                        }

                        VerificarVisitante(dispositivo.tipo_id, dispositivo.serial, catra_event.device_id.ToString(), saida);

                        // Saved as event type 7, dated by the turn time, with the credential's
                        // type and serial. SalvarEvento's tag filters still apply.
                        SalvarEvento(catra_event.device_id, 7, dispositivo.tipo_id, dispositivo.serial, saida, GetDate(catra_event.@event.time), id);
                    }
                }
                catch (Exception ex)
                {
                    LogManager.Add(ModuloTipo.CATRACA, ip, LogTipo.ERRO, ex.Message + " ----- " + ex.StackTrace);
                }
            }));
        }
    }
}
