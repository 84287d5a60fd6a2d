/*
 * Takes the ISAPI events that Hikvision facial terminals and plate cameras post, finds the active
 * module by the sender's IP, resolves the person or plate to an active Dispositivo and authorizes
 * it at output 1 of receptor 1 of that module. AccessControllerEvent pulls the JSON object out of
 * a plain or multipart body. In online validation it decides access itself and pipes the verdict
 * to the desktop; otherwise it reads the terminal's own verdict from the sub-event name. LprEvent
 * deserializes the XML alert, normalizes the plate and records unknown, inactive or granted
 * vehicles. Both methods declare their results before the try, so the finally block can pass
 * whatever was resolved to PipeClient.CallNamedPipes even after an early return or an exception.
 */
using System;
using System.IO;
using System.Linq;
using System.ServiceModel.Web;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using Integrador.Controller;
using IntegradorVDSControlIdService.NamedPipes;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.Enumeration;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Model = MiveMex.DB.Model;

namespace IntegradorVDSControlIdService
{
    /// <summary>
    /// Events that Hikvision terminals and plate cameras post (ISAPI event notification): access
    /// events of the facial terminals, with online validation, and plate readings.
    /// </summary>
    public class HikvisionService : IHikvisionService
    {
        /// <summary>
        /// Access event of a facial terminal. The JSON (alone or as the part of a multipart body)
        /// names the person by employeeNoString (the user id on the module) or cardNo. A terminal in
        /// online validation asks whether to open (remoteCheck): the answer goes to the desktop as
        /// "LiberarAcessoOnlineHikvision"; otherwise the terminal's own verdict is recorded.
        /// </summary>
        public void AccessControllerEvent(Stream stream)
        {
            // Declared outside the try so the finally block sees them; an ignored or failed event
            // reports not released, at the time of reception.
            string ip = RequestHelper.GetIpRequest();
            bool liberado = false;
            DateTime dataEvento = DateTime.Now;
            Model.Dispositivo dispositivo = null;
            Model.ReceptorSaida receptorSaida = null;
            string employeeNo = null;

            try
            {
                string corpo = Encoding.UTF8.GetString(RequestHelper.ReadToEnd(stream));
                // Multipart (event and picture): only the JSON part, so that braces in the JPEG after it
                // don't count.
                string contentType = WebOperationContext.Current?.IncomingRequest.ContentType ?? "";
                int limite = contentType.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
                if (limite >= 0)
                {
                    // The boundary follows the 9 characters of "boundary=", e.g.
                    // "multipart/form-data; boundary=\"MIME_boundary\"" splits on
                    // "--MIME_boundary"; the part naming application/json is kept, and the whole
                    // body stays if none does.
                    corpo = corpo.Split(new[] { "--" + contentType.Substring(limite + 9).Split(';')[0].Trim().Trim('"') }, StringSplitOptions.None)
                        .FirstOrDefault(x => x.IndexOf("application/json", StringComparison.OrdinalIgnoreCase) >= 0) ?? corpo;
                }
                // The first '{' and last '}' strip part headers and the trailing boundary; a
                // missing or misplaced closing brace ends the request.
                int inicio = corpo.IndexOf('{'), fim = corpo.LastIndexOf('}');
                if (inicio < 0 || fim < inicio)
                {
                    return;
                }

                JObject evento = JObject.Parse(corpo.Substring(inicio, fim - inicio + 1));
                JToken acesso = evento["AccessControllerEvent"];
                // The string form is preferred; when AccessControllerEvent is absent, both values
                // are null and the event is dropped below.
                employeeNo = (string)acesso?["employeeNoString"] ?? (string)acesso?["employeeNo"];
                string cardNo = (string)acesso?["cardNo"];

                // Door, alarm and status events carry no person.
                if (string.IsNullOrWhiteSpace(employeeNo) && string.IsNullOrWhiteSpace(cardNo))
                {
                    return;
                }

                // An unparsable or missing dateTime keeps the reception time.
                if (DateTime.TryParse((string)evento["dateTime"], out DateTime data))
                {
                    dataEvento = data;
                }

                using (var db = new IntegradorDbContext())
                {
                    // Unlike LprEvent, no model filter: any active Hikvision module at this IP
                    // matches.
                    var modulo = db.Modulo.FirstOrDefault(x => x.ip == ip && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.HIKVISION_FACIAL);
                    if (modulo == null)
                    {
                        LogManager.Add(ModuloTipo.HIKVISION_FACIAL, ip, LogTipo.INFORMACAO, "Recebido evento de terminal Hikvision porém não existe um modulo com esse ip ativo no sistema.");
                        return;
                    }

                    // A card number takes precedence over the employee number when both arrive.
                    if (!string.IsNullOrWhiteSpace(cardNo))
                    {
                        dispositivo = db.Dispositivo.FirstOrDefault(x => x.ativo && x.tipo_id == (int)CredencialTipo.Cartao && x.serial == cardNo);
                    }
                    else
                    {
                        // A user binding to this module is preferred; one with no module is the
                        // fallback.
                        var mm = db.MoradorModulo.FirstOrDefault(x => x.userid == employeeNo && x.modulo_id == modulo.modulo) ?? db.MoradorModulo.FirstOrDefault(x => x.userid == employeeNo && x.modulo_id == null);
                        // Descending tipo_id puts Facial (11) before Biometria (5), so a person
                        // holding both is matched to the face credential.
                        dispositivo = mm == null ? null : db.Dispositivo.Where(x => x.ativo && (x.tipo_id == (int)CredencialTipo.Facial || x.tipo_id == (int)CredencialTipo.Biometria)
                            && x.morador_id_local == mm.morador_id_local && x.visitante_id_local == mm.visitante_id_local && x.autorizacao_acesso_id_local == mm.autorizacao_acesso_id_local).OrderByDescending(x => x.tipo_id).FirstOrDefault();
                    }

                    receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.numero == 1 && x.receptor.receptor_numero == 1 && x.receptor.modulo_id == modulo.modulo && x.receptor.ativo && x.ativo);

                    // acesso is non-null here, because a null one left both identifiers null and
                    // returned above; a missing subEventType counts as 0.
                    int subEvento = (int?)acesso["subEventType"] ?? 0;

                    // Both are needed: the module's online flag and the terminal's remoteCheck
                    // request.
                    if (modulo.validacao_online == true && (bool?)acesso["remoteCheck"] == true)
                    {
                        // A missing credential or output denies without calling AutorizarAcesso.
                        liberado = dispositivo != null && receptorSaida != null && AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.HIKVISION_FACIAL, null, ip);

                        // The reply carries the event's serialNo (0 when absent) and whichever
                        // identifier arrived.
                        PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem
                        {
                            tipo = "LiberarAcessoOnlineHikvision",
                            parametro = new LiberacaoAcessoOnlineHikvision { ModuloId = modulo.modulo, Serial = (int?)acesso["serialNo"] ?? 0, Liberado = liberado, DataSolicitacao = DateTime.Now, Identificador = employeeNo ?? cardNo }
                        }));
                    }
                    else
                    {
                        // An undefined sub-event number turns into plain digits by ToString, so it
                        // never ends in "_PASS" and counts as denied.
                        liberado = ((EventTypeHikvision)subEvento).ToString().EndsWith("_PASS");
                    }

                    // Recorded in both branches; an unknown person is stored as a Facial
                    // credential whose serial is the card or employee number.
                    Integrador.Controller.EventoController.Add(null, subEvento, dispositivo?.tipo_id ?? (int)CredencialTipo.Facial, dispositivo?.serial ?? cardNo ?? employeeNo, modulo.modulo, 1, "FC", receptorSaida?.numero ?? 1, dataEvento, true,
                        null, null, receptorSaida?.receptor_saida, dispositivo?.id_local, dispositivo?.dispositivo, dispositivo?.morador_id_local, dispositivo?.morador_id, null, null, null, null, dispositivo?.visitante_id, dispositivo?.visitante_id_local, dispositivo?.autorizacao_acesso_id, dispositivo?.autorizacao_acesso_id_local);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.HIKVISION_FACIAL, ip, LogTipo.ERRO, "Erro ao tratar evento Hikvision: " + ex.Message + "-----" + ex.StackTrace);
            }
            finally
            {
                // Also runs after the early returns for personless events and unknown modules,
                // then with a null or partly resolved state.
                PipeClient.CallNamedPipes(dataEvento, employeeNo, liberado, dispositivo, receptorSaida);
            }
        }

        /// <summary>
        /// Plate reading of a camera (XML EventNotificationAlert with ANPR, alone or as a multipart
        /// part). A registered, active vehicle is authorized at output 1 of receptor 1 of the camera's
        /// module; the desktop then opens the gate bound to that output.
        /// </summary>
        public void LprEvent(Stream stream)
        {
            string ip = RequestHelper.GetIpRequest();
            bool liberado = false;
            DateTime dataEvento = DateTime.Now;
            Model.Dispositivo dispositivo = null;
            Model.ReceptorSaida receptorSaida = null;

            try
            {
                string corpo = Encoding.UTF8.GetString(RequestHelper.ReadToEnd(stream));
                // Locating the element by its tags also works when the XML comes as one part of a
                // multipart body.
                int inicio = corpo.IndexOf("<EventNotificationAlert"), fim = corpo.LastIndexOf("</EventNotificationAlert>");
                if (inicio < 0 || fim < inicio)
                {
                    return;
                }

                EventNotificationAlert alerta;
                // The camera's XML carries a default namespace that the alert's classes do not name.
                using (var leitor = new XmlTextReader(new StringReader(corpo.Substring(inicio, fim - inicio + "</EventNotificationAlert>".Length))) { Namespaces = false })
                {
                    alerta = (EventNotificationAlert)new XmlSerializer(typeof(EventNotificationAlert)).Deserialize(leitor);
                }

                // Spaces and dashes are removed and letters upper-cased, e.g. " abc-1234 " becomes
                // "ABC1234"; a missing ANPR block yields null and the reading is dropped.
                string placa = alerta.ANPR?.licensePlate?.Trim().Replace("-", "").Replace(" ", "").ToUpperInvariant();
                if (string.IsNullOrEmpty(placa))
                {
                    return;
                }

                if (DateTime.TryParse(alerta.dateTime, out DateTime data))
                {
                    dataEvento = data;
                }

                using (var db = new IntegradorDbContext())
                {
                    // Only modules of the LPR model take plate readings.
                    var modulo = db.Modulo.FirstOrDefault(x => x.ip == ip && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.HIKVISION_FACIAL && x.modelo == (int)HikvisionModelo.LPR);
                    if (modulo == null)
                    {
                        LogManager.Add(ModuloTipo.HIKVISION_FACIAL, ip, LogTipo.INFORMACAO, "Recebida placa de câmera Hikvision porém não existe um modulo com esse ip ativo no sistema.");
                        return;
                    }

                    // The stored serial gets the same normalization; active records sort first, so
                    // an inactive duplicate never hides an active one, and an only-inactive match
                    // is still returned.
                    dispositivo = db.Dispositivo.Where(x => x.tipo_id == (int)TipoDispositivo.PLACA && x.serial.Trim().Replace("-", "").Replace(" ", "").ToUpper() == placa).OrderBy(x => x.ativo ? 0 : 1).FirstOrDefault();
                    receptorSaida = db.ReceptorSaida.FirstOrDefault(x => x.numero == 1 && x.receptor.receptor_numero == 1 && x.receptor.modulo_id == modulo.modulo && x.receptor.ativo && x.ativo);

                    // Only an active vehicle with an output found goes to AutorizarAcesso.
                    if (dispositivo != null && dispositivo.ativo && receptorSaida != null)
                    {
                        liberado = AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.HIKVISION_FACIAL, null, ip, true);
                    }

                    // As for the other plate cameras: 167 an inactive vehicle, 30 an unknown plate.
                    int? tipoEvento = dispositivo == null ? 30 : !dispositivo.ativo ? 167 : liberado ? 0 : (int?)null;
                    // Traced: unknown plate 30, inactive 167, granted 0; an active vehicle that
                    // was denied or has no output gives null and no event is recorded here.
                    if (tipoEvento != null)
                    {
                        Integrador.Controller.EventoController.Add(tipoEvento, null, 9, dispositivo?.serial ?? placa, modulo.modulo, 1, "CAM", 1, dataEvento, true,
                            null, null, receptorSaida?.receptor_saida, dispositivo?.id_local, dispositivo?.dispositivo, dispositivo?.morador_id_local, dispositivo?.morador_id, null, null, null, null, dispositivo?.visitante_id, dispositivo?.visitante_id_local, dispositivo?.autorizacao_acesso_id, dispositivo?.autorizacao_acesso_id_local);
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(ModuloTipo.HIKVISION_FACIAL, ip, LogTipo.ERRO, "Erro ao tratar placa Hikvision: " + ex.Message + "-----" + ex.StackTrace);
            }
            finally
            {
                // Plates carry no person identifier, so an empty string is passed.
                PipeClient.CallNamedPipes(dataEvento, "", liberado, dispositivo, receptorSaida);
            }
        }
    }
}
