/*
 * Handles the HTTP push protocol that ZKTeco access terminals use to talk to this service: Request
 * picks a branch from the path segment and answers each call with a plain-text stream. Terminals
 * register to get a registry code, poll getrequest for queued commands, post command replies to
 * devicecmd and querydata, and post access events to cdata. Commands live in shared static lists
 * on OperacoesZkteco. The registry branch and other code add OperacaoZkteco items, GetRequest
 * turns them into "C:id:..." lines, and TratarRetorno removes or chains them when the terminal
 * answers. Reading a terminal runs as a chain of cards, then biophotos, then fingerprint
 * templates, buffered in DeviceRecords and then posted to the web API on a background task.
 */
using Integrador;
using Integrador.Controller;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using IntegradorVDSControlIdService.NamedPipes;
using MiveMex;
using static MiveMex.Configuracoes;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using ModuloStatus = MiveMex.Enumeration.ModuloStatus;
using Util = MiveMex.Util;
using ComandoModulo = Integrador.Sincronismo.Models.ComandoModulo;
using MiveMex.Model.Modulo;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using MiveMex.WSAcesso;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Web;
using System.Text;
using System.Threading.Tasks;
using System.Web;

namespace IntegradorVDSControlIdService
{
    public partial class ZKtecoService : IZKtecoService
    {
        /// <summary>
        /// Entry point for every terminal call. param is the path segment, and SN identifies the
        /// terminal and selects its registration and queued commands. Each branch returns a UTF-8
        /// text stream, and any branch that does not return falls through to the plain "OK" at the
        /// end.
        /// </summary>
        public Stream Request(string param)
        {
            string SN = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["SN"];
            string AuthType = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["AuthType"];
            // The client IP comes from the WCF remote endpoint property. Registration matches
            // modules by this IP, and every log entry is tagged with it.
            RemoteEndpointMessageProperty prop = OperationContext.Current.IncomingMessageProperties[RemoteEndpointMessageProperty.Name] as RemoteEndpointMessageProperty;
            string clientIpAddress = prop.Address;

            // cdata carries real-time events from the terminal. A GET here only gets "OK". A POST
            // is handled only for the rtlog table or when AuthType is present; otherwise it also
            // ends at the final "OK".
            if (param == "cdata")
            {
                if (WebOperationContext.Current.IncomingRequest.Method == "POST")
                {
                    if (WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["table"] == "rtlog" || !string.IsNullOrEmpty(AuthType))
                    {
                        Evento evento = null;
                        string requestBody = null;
                        // hasOpenDevice and the device and output found in the DB are sent to the
                        // named pipe in the finally block. They start with neutral values for
                        // paths that never reach the lookup.
                        bool hasOpenDevice = false;
                        // Starts as true so ordinary events are always recorded. Only a remote
                        // identification can set it to false, when access is refused.
                        bool forceFlowToAcesso = true;
                        MiveMex.DB.Model.Dispositivo dispositivo = null;
                        MiveMex.DB.Model.ReceptorSaida receptorSaida = null;

                        try
                        {

                            // The body is read as a raw stream because the terminal posts plain
                            // text, not a WCF message.
                            using (StreamReader streamReader = new StreamReader(OperationContext.Current.RequestContext.RequestMessage.GetBody<Stream>()))
                            {
                                requestBody = streamReader.ReadToEnd();
                            }

                            evento = GetEventFromStream(requestBody, clientIpAddress);

                            // Remote-identification outcome codes, and any code outside the allow
                            // list in filtrarEventFromType, are logged and acknowledged with "OK"
                            // but not stored. The finally block still runs for them.
                            if (evento.eventCode == (int)EventoTipoZkteco.IDENTIFICACAO_REMOTA_COM_SUCESSO || evento.eventCode == (int)EventoTipoZkteco.IDENTIFICACAO_REMOTA_FALHOU || evento.eventCode == (int)EventoTipoZkteco.IDENTIFICACAO_REMOTA_TEMPO_ESGOTADO || filtrarEventFromType(evento.eventCode.GetValueOrDefault()))
                            {
                                LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Trace, "Evento descartado: " + requestBody);
                                return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
                            }

                            using (IntegradorDbContext db = new IntegradorDbContext())
                            {
                                // Maps the serial to the module registered in memory. The module's
                                // active receptor, and that receptor's active output, supply the
                                // numbers stored with the event.
                                var moduloEmMemoria = OperacoesZkteco.GetZkTecoFromSerial(SN);
                                var receptor = db.Receptor.Where(x => x.modulo_id == moduloEmMemoria.modulo.ModuloId && x.ativo).FirstOrDefault();
                                receptorSaida = db.ReceptorSaida.Where(x => x.receptor_id == receptor.receptor && x.ativo).FirstOrDefault();
                                // Example: verifytype "4" gives Cartao, so the card number is the
                                // credential. Any other type uses the PIN as the credential.
                                int eventVerifyType = GetTipoCredencialEvent(evento.verifyTye);
                                // A blank PIN becomes 0, which is passed on as null. A non-numeric
                                // PIN makes long.Parse throw, and the catch block handles it.
                                long? eventPin = !string.IsNullOrWhiteSpace(evento.pin) ? long.Parse(evento.pin) : 0;
                                string eventCredential = eventVerifyType == (int)CredencialTipo.Cartao ? evento.cardNo : evento.pin;

                                dispositivo = DispositivoController.GetDispositivoDB(ModuloTipo.ZkTeco, (TipoDispositivo)eventVerifyType, eventCredential, eventPin == 0 ? null : eventPin, moduloId: moduloEmMemoria.modulo.ModuloId);

                                // Whether the event counts as a door action comes from the fixed
                                // code list in DispositivoFoiAcionado. A remote identification
                                // overrides this value just below.
                                hasOpenDevice = DispositivoFoiAcionado((int)evento.eventCode);

                                LiberarAcesso liberarAcesso = null;
                                // In remote identification the terminal waits for the server's
                                // decision. AcessoController supplies the answer, which sets both
                                // the door-opened flag and whether the event is recorded. The
                                // reply echoes the original body with AUTH=SUCCESS or AUTH=FAILED.
                                if (evento.eventCode == (int)EventoTipoZkteco.IDENTIFICACAO_REMOTA)
                                {
                                    forceFlowToAcesso = hasOpenDevice = AcessoController.AutorizarAcesso(dispositivo.id_local, receptorSaida.receptor_saida, ModuloTipo.ZkTeco, moduloEmMemoria.modulo, clientIpAddress);
                                    liberarAcesso = new LiberarAcesso(hasOpenDevice ? "SUCCESS" : "FAILED", requestBody);
                                }

                                // Records the event with the module, receptor and output numbers.
                                // The dispositivo fields use null propagation, so an unknown
                                // credential is still stored, just without links to a person.
                                if (forceFlowToAcesso)
                                    Integrador.Controller.EventoController.Add(null, evento.eventCode, eventVerifyType, eventCredential, moduloEmMemoria.modulo.ModuloId, receptor.receptor_numero, "FC", receptorSaida.numero, evento.time, true, moduloEmMemoria.modulo, receptor.receptor, receptorSaida.receptor_saida, dispositivo?.id_local, dispositivo?.dispositivo, dispositivo?.morador_id_local, dispositivo?.morador_id, null, null, null, null, dispositivo?.visitante_id, dispositivo?.visitante_id_local, dispositivo?.autorizacao_acesso_id, dispositivo?.autorizacao_acesso_id_local);

                                // Only a remote identification builds liberarAcesso, so only that
                                // case answers with the AUTH block instead of "OK".
                                if (liberarAcesso != null)
                                {
                                    return new MemoryStream(Encoding.UTF8.GetBytes(liberarAcesso.ToString()));
                                }
                            }

                            return new MemoryStream(Encoding.UTF8.GetBytes("OK"));

                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Error, "Erro ao tratar evento: " + ex.Message + "------" + ex.StackTrace);
                            // A failure during remote identification still answers FAILED, so the
                            // terminal gets a decision. Other events get "OK" after the error is
                            // logged.
                            if (evento?.eventCode == (int)EventoTipoZkteco.IDENTIFICACAO_REMOTA)
                            {
                                return new MemoryStream(Encoding.UTF8.GetBytes(new LiberarAcesso("FAILED", requestBody).ToString()));
                            }

                            return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
                        }
                        finally
                        {
                            // Runs on every exit from the try, including the discarded-event
                            // return and the error path. It passes the event time, the PIN, the
                            // door flag and whatever DB objects were found up to that point.
                            PipeClient.CallNamedPipes(evento.time, evento.pin, hasOpenDevice, dispositivo, receptorSaida);
                        }
                    }
                }
                else
                {
                    return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
                }
            }
            else if (param == "ping")
            {
                return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
            }
            else if (param == "registry")
            {
                // A terminal already in listZkTeco gets its existing registry code back. Otherwise
                // a code is issued only if an active ZKTeco module in the DB has the caller's IP.
                string result;

                if (OperacoesZkteco.listZkTeco.Any(x => x != null && x.serial_number == SN))
                {
                    var registry_code = OperacoesZkteco.listZkTeco.Where(x => x != null && x.serial_number == SN).Select(x => x.registry_code).FirstOrDefault();
                    result = "RegistryCode=" + registry_code;
                }
                else
                {
                    using (IntegradorDbContext db = new IntegradorDbContext())
                    {
                        using (StreamReader streamReader = new StreamReader(OperationContext.Current.RequestContext.RequestMessage.GetBody<Stream>()))
                        {
                            string requestBody = streamReader.ReadToEnd();
                            LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Trace, "Iniciando registro de modulo com as seguintes configurações:" + requestBody);
                            Dictionary<string, string> dataDictionary = new Dictionary<string, string>();
                            // The body is comma-separated key=value pairs with every "~" removed.
                            // Keys are lowercased, and pairs that do not split into exactly two
                            // parts are skipped. Example: "DeviceName=X,Foo" gives only
                            // devicename=X.
                            foreach (string item in requestBody.Replace("~", "").Split(','))
                            {
                                var itemSplit = item.Split('=');
                                if (itemSplit.Length == 2)
                                {
                                    string k = itemSplit[0].ToLower();
                                    string v = itemSplit[1];
                                    dataDictionary[k] = v;
                                }
                            }

                            var modulo = db.Modulo.Where(x => x.ip.Equals(clientIpAddress) && x.ativo && x.modulo_tipo_id == (int)ModuloTipo.ZkTeco).FirstOrDefault();
                            if (modulo != null)
                            {
                                // Both devicename and pushversion must be present in the body,
                                // because the dictionary indexer throws when a key is missing.
                                modulo.modelo_nome = dataDictionary["devicename"];
                                modulo.firmware = dataDictionary["pushversion"];
                                db.SaveChanges();

                                // Each registration gets a fresh random code. The in-memory entry
                                // added below is what later registry calls and GetRequest look up
                                // by serial.
                                var registryCode = GerarNumeroDe32Bits();
                                Integrador.Model.Zkteco newModulo = new Integrador.Model.Zkteco((ModuloTipo)modulo.modulo_tipo_id, modulo.ip, modulo.porta.ToString(), modulo.modulo);
                                ZkTecoRegistro register = new ZkTecoRegistro(SN, registryCode, clientIpAddress, newModulo);
                                OperacoesZkteco.listZkTeco.Add(register);

                                // The first command queued for a new terminal turns remote
                                // validation on or off, matching the module's validacao_online
                                // flag. GetRequest sends it on the next poll.
                                if (modulo.validacao_online == true)
                                {
                                    OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_ATIVA, register));
                                }
                                else
                                {
                                    OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_INATIVA, register));
                                }

                                result = "RegistryCode=" + registryCode;
                            }
                            else
                            {
                                // A caller whose IP matches no active ZKTeco module gets "OK"
                                // without a registry code and is not added to the list.
                                return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
                            }
                        }
                    }
                }
                return new MemoryStream(Encoding.UTF8.GetBytes(result));
            }
            else if (param == "push")
            {
                // Fixed options are returned to the terminal as newline-separated key=value lines.
                // They are sent as they stand and this service never reads them back.
                string result = "ServerVersion=3.0.1\n";
                result += "ServerName=PORTARIA CENTRAL\n";
                result += "PushVersion=3.0.1\n";
                result += "ErrorDelay=10\n";
                result += "RequestDelay=1\n";
                result += "TransTimes=00:00;14:00\n";
                result += "TransInterval=1\n";
                result += "TransTables=User Transaction\n";
                result += "Realtime=1\n";
                result += "SessionID=30BFB04B2C8AECC72C01C03BFD549D15\n";
                result += "TimeoutSec=10\n";
                return new MemoryStream(Encoding.UTF8.GetBytes(result));
            }
            else if (param == "getrequest")
            {
                try
                {
                    // GetRequest builds the next command batch for this serial. If it throws, the
                    // error is logged and the call ends with the final "OK".
                    return GetRequest(SN);
                }
                catch (Exception ex)
                {
                    LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Error, "Erro getRequest: " + ex.Message + "-----" + ex.StackTrace);
                }
            }
            else if (param == "devicecmd")
            {
                // The body holds one reply per line, each a query string with ID and Return. Each
                // line is matched to the queued command with the same serial and the same id as
                // text. Lines with no match are skipped, and a bad line is logged without stopping
                // the remaining lines.
                if (WebOperationContext.Current.IncomingRequest.Method == "POST")
                {
                    using (StreamReader streamReader = new StreamReader(OperationContext.Current.RequestContext.RequestMessage.GetBody<Stream>()))
                    {
                        string requestBody = "";
                        while ((requestBody = streamReader.ReadLine()) != null)
                        {
                            try
                            {
                                var queryParams = HttpUtility.ParseQueryString(requestBody);
                                var id = queryParams["ID"];
                                // Return is the terminal's result code. TratarRetorno treats a
                                // negative value on a write command as a failure.
                                var returnValue = int.Parse(queryParams["Return"]);
                                
                                var command = OperacoesZkteco.ListUltimoComando.Where(x => x != null && x.device_zkTeco.serial_number.Equals(SN) && x.id_comando.ToString().Equals(id)).FirstOrDefault();
                                if (command == null)
                                {
                                    continue;
                                }

                                TratarRetorno(command, returnValue, requestBody);
                            }
                            catch (Exception ex)
                            {
                                LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Error, "Erro ao tratar resposta do equipamento: " + requestBody + ", " + ex.Message + "-----" + ex.StackTrace);
                            }
                        }
                    }
                }
            }
            else if (param == "querydata")
            {
                // Data returned by a read command, possibly split into several packets. packcnt is
                // the number of packets, packidx is this packet's index, and count is the number
                // of records.
                var type = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["type"];
                var cmdId = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["cmdid"];
                var numOfPacket = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["packcnt"];
                var indexPacket = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["packidx"];
                var countReturn = WebOperationContext.Current.IncomingRequest.UriTemplateMatch.QueryParameters["count"];

                // The command id is compared with "$" removed, because GetRequest sends the count
                // command as "C:$id".
                var command = OperacoesZkteco.ListUltimoComando.Where(x => x != null && x.device_zkTeco.serial_number.Equals(SN) && x.id_comando.ToString().Equals(cmdId.Replace("$", ""))).FirstOrDefault();
                if (command == null)
                {
                    return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
                }

                string requestBody = "";
                try
                {
                    using (StreamReader streamReader = new StreamReader(OperationContext.Current.RequestContext.RequestMessage.GetBody<Stream>()))
                    {
                        LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Trace, $"Recebido dados, comando:{command.operacao}. type: {type}, cmdId: {cmdId}, numOfPacked: {numOfPacket}, indexPacked {indexPacket}, countReturn: {countReturn}");

                        while ((requestBody = streamReader.ReadLine()) != null)
                        {
                            try
                            {
                                var result = HttpUtility.ParseQueryString(requestBody);

                                // Each line is one record. TratarRetorno gets result 0 and, for a
                                // read command, appends the parsed record to this terminal's
                                // buffer in DeviceRecords.
                                TratarRetorno(command, 0, requestBody);

                            }
                            catch (Exception)
                            {
                                LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Error, "Erro ao tratar resposta do equipamento: " + requestBody);
                            }
                        }
                    }
                }
                catch (Exception)
                {
                    LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Error, "Erro ao tratar requisição de dados: " + requestBody);
                }
                // A read step ends on the last packet (for example packcnt=3 and packidx=3) or
                // when the terminal reports zero records. The command is then removed and the next
                // read is queued with the same device and web command: cards, then biophotos, then
                // fingerprint templates. After the templates, everything buffered is posted to the
                // web.
                if (int.Parse(numOfPacket) == int.Parse(indexPacket) || countReturn == "0")
                {
                    OperacoesZkteco.ListUltimoComando.Remove(command);
                    if (command.operacao == ComandoZkteco.LER_CARTOES)
                    {
                        OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.LER_BIOPHOTOS, command.device_zkTeco, command.object_command));
                    }
                    else if (command.operacao == ComandoZkteco.LER_BIOPHOTOS)
                    {
                        OperacoesZkteco.ListUltimoComando.Add(new OperacaoZkteco(ComandoZkteco.LER_BIOMETRIAS, command.device_zkTeco, command.object_command));
                    }
                    else if (command.operacao == ComandoZkteco.LER_BIOMETRIAS)
                    {
                        LogManager.Add(ModuloTipo.ZkTeco, clientIpAddress, LogTipo.Info, "Leitura de dispositivos do equipamento retornou com sucesso!");
                        EnviarDispositivosParaWeb(command.device_zkTeco, command.object_command as ComandoModulo);
                    }
                }
            }

            return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
        }

        // Ordem no terminal: o registro do usuário, depois a face ou a digital, por fim a autorização de porta.
        private static int OrdemEscrita(ComandoZkteco operacao)
        {
            // Example ranks: a timezone command gets 2, a face or fingerprint command gets 1, and
            // anything else gets 0. GetRequest sorts ascending for writes and descending for
            // deletes, so a delete removes the door authorization first and the user record last.
            return operacao == ComandoZkteco.ESCREVER_TIMEZONE ? 2 : operacao == ComandoZkteco.ESCREVER_FACIAL || operacao == ComandoZkteco.ESCREVER_BIOMETRIA ? 1 : 0;
        }

        // Os comandos de uma pessoa vão juntos, pelo PIN que todos levam.
        private static string PinDoComando(OperacaoZkteco op)
        {
            // Example: a User with Pin "15" and a (User, TimeZone) pair for that user both give
            // "15", so they fall into one group. Any other payload is grouped by its
            // dispositivo_id_local instead.
            switch (op.object_command)
            {
                case User user: return user.Pin;
                case ValueTuple<User, TimeZone> autorizacao: return autorizacao.Item1.Pin;
                case ValueTuple<User, BioPhoto> face: return face.Item1.Pin;
                case ValueTuple<User, TemplateV10> digital: return digital.Item1.Pin;
                default: return op.dispositivo_id_local.ToString();
            }
        }

        /// <summary>
        /// Returns true for codes outside the list, which makes Request discard the event. For
        /// example, 207 is kept, while -1 from a missing event field is dropped.
        /// </summary>
        private bool filtrarEventFromType(int eventCode)
        {
            return !new int[] { 0, 1, 2, 3, 4, 5, 6, 12, 14, 16, 17, 18, 19, 32, 103, 207, 208, 216, 215, 23, 33, 35, 39, 53, 59, 62, 34, 202, 223 }.Contains(eventCode);
        }

        /// <summary>
        /// Produces, as text, the registry code given to a newly registered terminal. Random.Next
        /// excludes its upper bound, so the value always has ten digits.
        /// </summary>
        private string GerarNumeroDe32Bits()
        {
            Random random = new Random();

            // Garantir que o número esteja dentro do intervalo de 32 bits
            int numero = random.Next(1000000000, 2000000000); // Números entre 1.000.000.000 e 1.999.999.999

            return numero.ToString();
        }

        /// <summary>
        /// Builds the reply to a terminal poll. Commands for the serial are checked in a fixed
        /// priority: output activation, user count, the three reads, remote-validation settings,
        /// then deletes, then inserts or updates. The first kind found is answered and the rest
        /// wait for later polls. If nothing produces text, it asks the integrator for new commands,
        /// looks for users to write, and replies "OK".
        /// </summary>
        private MemoryStream GetRequest(string sn)
        {
            try
            {
                var modulo = OperacoesZkteco.listZkTeco.Where(x => x != null && x.serial_number == sn).FirstOrDefault();
                if (modulo == null)
                {
                    // An unregistered serial gets null instead of a stream.
                    return null;
                }

                // The connection is logged only when the module leaves a disconnected or error
                // state. The status log below is written on every poll.
                if (modulo.modulo.Status == ModuloStatus.Desconectado || modulo.modulo.Status == ModuloStatus.ErroConexao)
                {
                    LogManager.Add(modulo.modulo, LogTipo.Info, "Conectado ao modulo de acesso Zkteco");
                    modulo.modulo.Status = ModuloStatus.Conectado;
                }
                LogManager.AddLogModuloStatus(modulo.modulo, ModuloStatus.Conectado);

                List<OperacaoZkteco> operacoes_registradas = OperacoesZkteco.GetListComandoFromSN(sn);

                // Only the first pending output activation is sent per poll. Each command line has
                // the form C:id:verb, and the terminal echoes the id in its devicecmd reply so the
                // command can be found again.
                if (operacoes_registradas.Any(x => x.operacao == ComandoZkteco.ACIONAR_SAIDA))
                {
                    var comandoSaida = operacoes_registradas.Where(x => x.operacao == ComandoZkteco.ACIONAR_SAIDA).FirstOrDefault();
                    var command = $"C:{comandoSaida.id_comando}:CONTROL DEVICE 01010105";
                    return new MemoryStream(Encoding.UTF8.GetBytes(command));
                }
                if (operacoes_registradas.Any(x => x.operacao == ComandoZkteco.NUMERO_REGISTROS)) // Esse comando ler a quantidade de usuarios cadastrados no equipamento.
                {
                    var item = operacoes_registradas.Where(x => x.operacao == ComandoZkteco.NUMERO_REGISTROS).FirstOrDefault();
                    // The "$" before the id is stripped again when the querydata reply comes back.
                    return new MemoryStream(Encoding.UTF8.GetBytes($"C:${item.id_comando}:DATA COUNT user"));
                }
                if (operacoes_registradas.Any(x => x.operacao == ComandoZkteco.LER_CARTOES))
                {
                    var item = operacoes_registradas.Where(x => x.operacao == ComandoZkteco.LER_CARTOES).FirstOrDefault();
                    return new MemoryStream(Encoding.UTF8.GetBytes($"C:{item.id_comando}:DATA QUERY tablename=user,fielddesc=*,filter=*"));
                }
                if (operacoes_registradas.Any(x => x.operacao == ComandoZkteco.LER_BIOPHOTOS))
                {
                    var item = operacoes_registradas.Where(x => x.operacao == ComandoZkteco.LER_BIOPHOTOS).FirstOrDefault();
                    return new MemoryStream(Encoding.UTF8.GetBytes($"C:{item.id_comando}:DATA QUERY tablename=biophoto,fielddesc=*,filter=*"));
                }
                if (operacoes_registradas.Any(x => x.operacao == ComandoZkteco.LER_BIOMETRIAS))
                {
                    var item = operacoes_registradas.Where(x => x.operacao == ComandoZkteco.LER_BIOMETRIAS).FirstOrDefault();
                    return new MemoryStream(Encoding.UTF8.GetBytes($"C:{item.id_comando}:DATA QUERY tablename=templatev10,fielddesc=*,filter=*"));
                }
                // All pending remote-validation settings go out together, one line per command.
                // The ATIVA form sets the four options to 1 and the INATIVA form sets them to 0.
                if (operacoes_registradas.Any(x => x.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_INATIVA || x.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_ATIVA))
                {
                    var operacoesValidacao = operacoes_registradas.Where(x => x.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_INATIVA || x.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_ATIVA).ToList();
                    string comandoValidacao = "";
                    foreach (var opValidacao in operacoesValidacao)
                    {
                        if (opValidacao.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_INATIVA)
                        {
                            comandoValidacao += $"C:{opValidacao.id_comando}:SET OPTIONS AutoServerFunOn=0,AutoServerMode=0,Reader2OfflineRefuse=0,Reader1OfflineRefuse=0\n";
                        }
                        else if (opValidacao.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_ATIVA)
                        {
                            comandoValidacao += $"C:{opValidacao.id_comando}:SET OPTIONS AutoServerFunOn=1,AutoServerMode=1,Reader2OfflineRefuse=1,Reader1OfflineRefuse=1\n";
                        }
                    }
                    return new MemoryStream(Encoding.UTF8.GetBytes(comandoValidacao));
                }
                // Deletes take precedence over inserts and updates. When any queued command has
                // ultima_operacao "d", only those commands are handled in this poll.
                if (operacoes_registradas.Any(x => x.ultima_operacao.ToLower() == "d"))
                {
                    string comando = "";
                    // Commands are grouped per person through PinDoComando and ordered highest
                    // OrdemEscrita first. Up to ten groups are considered, but the method returns
                    // as soon as one group has produced text, so one person's deletes go out per
                    // poll.
                    foreach (var agrupado in operacoes_registradas.Where(x => x.ultima_operacao.ToLower() == "d").GroupBy(x => PinDoComando(x)).Select(g => new { DispositivoId = g.Key, ComandosOrdenados = g.OrderByDescending(itens => OrdemEscrita(itens.operacao)) }).ToList().Take(10))
                    {
                        foreach (var op in agrupado.ComandosOrdenados)
                        {
                            if (op.object_command is ValueTuple<User, BioPhoto> tupleReturnObject)
                            {
                                if (op.operacao == ComandoZkteco.ESCREVER_FACIAL)
                                {
                                    User userFacial = tupleReturnObject.Item1;
                                    comando += $"C:{op.id_comando}:DATA DELETE biophoto PIN={userFacial.Pin}\n";
                                    // Each delete is marked as sent immediately through
                                    // SetCommandEnviado. The insert and update lines below are not
                                    // marked this way.
                                    OperacoesZkteco.SetCommandEnviado(op.id_comando);
                                    continue;
                                }
                            }
                            else
                            if (op.object_command is ValueTuple<User, TemplateV10> digitalExcluir)
                            {
                                if (op.operacao == ComandoZkteco.ESCREVER_BIOMETRIA)
                                {
                                    // A fingerprint delete names both the PIN and the finger
                                    // number, separated by a tab, so only that template is
                                    // removed.
                                    comando += $"C:{op.id_comando}:DATA DELETE templatev10 Pin={digitalExcluir.Item2.Pin}\tFingerID={digitalExcluir.Item2.FingerId}\n";
                                    OperacoesZkteco.SetCommandEnviado(op.id_comando);
                                    continue;
                                }
                            }
                            else
                            if (op.object_command is ValueTuple<User, TimeZone> tupleReturnObjectDoor)
                            {
                                if (op.operacao == ComandoZkteco.ESCREVER_TIMEZONE)
                                {
                                    User userTime = tupleReturnObjectDoor.Item1;
                                    comando += $"C:{op.id_comando}:DATA DELETE userauthorize Pin={userTime.Pin}\n";
                                    OperacoesZkteco.SetCommandEnviado(op.id_comando);
                                    continue;
                                }
                            }
                            else
                            if (op.object_command is User userReturnObject)
                            {
                                // A card command deletes the whole user record, the same as a user
                                // command.
                                if (op.operacao == ComandoZkteco.ESCREVER_USUARIO || op.operacao == ComandoZkteco.ESCREVER_CARTAO)
                                {
                                    User user = userReturnObject;
                                    comando += $"C:{op.id_comando}:DATA DELETE user Pin={user.Pin}\n";
                                    OperacoesZkteco.SetCommandEnviado(op.id_comando);
                                    continue;
                                }
                            }
                        }
                        if (!string.IsNullOrWhiteSpace(comando))
                        {
                            return new MemoryStream(Encoding.UTF8.GetBytes(comando));
                        }
                    }
                }
                else if (operacoes_registradas.Any(x => x.ultima_operacao.ToLower() == "i" || x.ultima_operacao.ToLower() == "u"))
                {
                    string comando = "";
                    // Up to ten persons are written per poll, and all their lines go out in one
                    // response. For each person the user record comes first, then face and
                    // fingerprint, then door authorization, so the terminal has the user before
                    // the records that refer to it.
                    foreach (var agrupado in operacoes_registradas.Where(x => x.ultima_operacao.ToLower() == "i" || x.ultima_operacao.ToLower() == "u").GroupBy(x => PinDoComando(x)).Select(g => new { DispositivoId = g.Key, ComandosOrdenados = g.OrderBy(itens => OrdemEscrita(itens.operacao)) }).ToList().Take(10))
                    {
                        foreach (var op in agrupado.ComandosOrdenados)
                        {
                            if (op.object_command is User userReturnObject)
                            {
                                if (op.operacao == ComandoZkteco.ESCREVER_USUARIO || op.operacao == ComandoZkteco.ESCREVER_CARTAO)
                                {
                                    User user = userReturnObject;
                                    comando += $"C:{op.id_comando}:DATA UPDATE user {user.ToString()}\n";
                                    continue;
                                }
                            }

                            // These checks are not chained with else. Each payload type matches
                            // only one branch, and continue moves on to the next command.
                            if (op.object_command is ValueTuple<User, TimeZone> tupleReturnObjectDoor)
                            {
                                if (op.operacao == ComandoZkteco.ESCREVER_TIMEZONE)
                                {
                                    TimeZone tm = tupleReturnObjectDoor.Item2;
                                    comando += $"C:{op.id_comando}:DATA UPDATE userauthorize {tm.ToString()}\n";
                                    continue;
                                }
                            }

                            if (op.object_command is ValueTuple<User, BioPhoto> tupleReturnObject)
                            {
                                if (op.operacao == ComandoZkteco.ESCREVER_FACIAL)
                                {
                                    BioPhoto bioPhoto = tupleReturnObject.Item2;
                                    comando += $"C:{op.id_comando}:DATA UPDATE biophoto {bioPhoto.ToString()}\n";
                                    continue;
                                }
                            }

                            // Digital vai pelo comando de template do protocolo push (tabela templatev10, a mesma que a leitura usa).
                            if (op.object_command is ValueTuple<User, TemplateV10> digital && op.operacao == ComandoZkteco.ESCREVER_BIOMETRIA)
                            {
                                TemplateV10 template = digital.Item2;
                                // Example: Pin 15 and finger 3 give "DATA UPDATE templatev10
                                // Pin=15\tFingerID=3\tValid=1\tTemplate=..." with the template
                                // text appended. Valid is always sent as 1.
                                comando += $"C:{op.id_comando}:DATA UPDATE templatev10 Pin={template.Pin}\tFingerID={template.FingerId}\tValid=1\tTemplate={template.Template}\n";
                                continue;
                            }
                        }
                    }
                    if (!string.IsNullOrWhiteSpace(comando))
                    {
                        return new MemoryStream(Encoding.UTF8.GetBytes(comando));
                    }
                }

                // When there is nothing to send, the integrator is asked in the background for new
                // commands for this module, and pending users are looked up for writing. The next
                // poll may then find work.
                GetCommandIntegrador(modulo.modulo.ModuloId);
                BuscarUsuariosParaEscrever();
            }
            catch (Exception ex)
            {
                // Errors are logged at Info level with the serial, and the poll still gets "OK".
                LogManager.Add(null, LogTipo.Info, "Erro ao tratar getRequest para: " + sn + ". " + ex.Message + "--------" + ex.StackTrace);
            }

            return new MemoryStream(Encoding.UTF8.GetBytes("OK"));
        }

        /// <summary>
        /// Handles one reply line for a queued command, either from devicecmd with the terminal's
        /// result code or from querydata with 0. Write commands update the command queue and the
        /// per-module status of the affected devices in the DB. Read commands only buffer parsed
        /// records. Other commands are logged or forwarded and then dropped from the queue.
        /// </summary>
        private void TratarRetorno(OperacaoZkteco command, int returnValue, string mensagemRetorno)
        {
            using (IntegradorDbContext db = new IntegradorDbContext())
            {
                LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco?.ip_adress, LogTipo.Trace, $"Retornou: {returnValue} com msg {mensagemRetorno} para comando {command.operacao} com dispId = {command.dispositivo_id_local}");

                var dispositivoModuloRepository = new DispositivoModuloRepository(db);

                // These are the write commands. Any other operation goes to the else branch.
                if (new List<ComandoZkteco> { ComandoZkteco.ESCREVER_CARTAO, ComandoZkteco.ESCREVER_USUARIO, ComandoZkteco.ESCREVER_FACIAL, ComandoZkteco.ESCREVER_TIMEZONE, ComandoZkteco.ESCREVER_ICONE_FOTO_USUARIO, ComandoZkteco.ESCREVER_BIOMETRIA }.Contains(command.operacao))
                {
                    if (returnValue < 0)
                    {
                        LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, $"Erro ao tentar {command.operacao.ToString()}, erro: {returnValue}");
                        // On failure, every queued command for the same device is dropped, so the
                        // rest of that person's writes are not sent after the first error.
                        OperacoesZkteco.ListUltimoComando.RemoveAll(x => x.dispositivo_id_local.Equals(command.dispositivo_id_local));
                        // Example: command device 7 with a User whose credentials are devices 7
                        // and 9 gives {7, 9} after Union. Each is saved as failed with the code
                        // and reply text. A payload that is not a User adds no extra devices.
                        foreach (var dispositivoIdLocal in new[] { command.dispositivo_id_local }.Union(((command.object_command as User)?.Credenciais ?? new List<MiveMex.DB.Model.DispositivoModulo>()).Select(x => x.dispositivo_id_local)))
                        {
                            dispositivoModuloRepository.AtualizarDispositivoModulo(dispositivoIdLocal, command.device_zkTeco.modulo.ModuloId, command.ultima_operacao, false, returnValue, mensagemRetorno.ToString());
                        }
                        OperacoesZkteco.ListUltimoComando.Remove(command);
                        return;
                    }

                    // A successful user write only logs and dequeues; no DB status is written
                    // here.
                    if (command.operacao == ComandoZkteco.ESCREVER_USUARIO)
                    {
                        User user = (command.object_command as User);
                        LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, "Usuário " + user.Name + " cadastrado com sucesso!");
                        OperacoesZkteco.ListUltimoComando.Remove(command);
                        return;
                    }
                    else if (command.operacao == ComandoZkteco.ESCREVER_TIMEZONE)
                    {
                        if (command.object_command is ValueTuple<User, TimeZone> tupleReturnObjectDoor)
                        {
                            User user = tupleReturnObjectDoor.Item1;
                            LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, "Zona de tempo para usuário " + user.Name + " adicionado com sucesso!");
                            OperacoesZkteco.ListUltimoComando.Remove(command);
                            return;
                        }
                    }
                    else if (command.operacao == ComandoZkteco.ESCREVER_FACIAL)
                    {
                        if (command.object_command is ValueTuple<User, BioPhoto> tupleReturnObject)
                        {
                            User user = tupleReturnObject.Item1;
                            LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, "Facial cadastrado com sucesso para usuário " + user.Name + " adicionado com sucesso!");
                            OperacoesZkteco.ListUltimoComando.Remove(command);
                            // The face status is saved against the DispositivoModulo carried by
                            // the user, with that record's own operation.
                            dispositivoModuloRepository.AtualizarDispositivoModulo(user.DispositivoModulo.dispositivo_id_local, command.device_zkTeco.modulo.ModuloId, user.DispositivoModulo.ultima_operacao, true);
                            return;
                        }
                    }
                    else if (command.operacao == ComandoZkteco.ESCREVER_BIOMETRIA && command.object_command is ValueTuple<User, TemplateV10> digital)
                    {
                        LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, "Digital cadastrada com sucesso para usuário " + digital.Item1.Name + "!");
                        OperacoesZkteco.ListUltimoComando.Remove(command);
                        dispositivoModuloRepository.AtualizarDispositivoModulo(command.dispositivo_id_local, command.device_zkTeco.modulo.ModuloId, command.ultima_operacao, true);
                        return;
                    }
                    else if (command.operacao == ComandoZkteco.ESCREVER_CARTAO)
                    {
                        User user = (command.object_command as User);
                        LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, "Cartao cadastrado com sucesso para usuário " + user.Name + "!");
                        OperacoesZkteco.ListUltimoComando.Remove(command);
                        // O registro grava juntos os cartões e as senhas da pessoa: cada um é salvo com a sua operação.
                        foreach (var credencial in user.Credenciais)
                        {
                            // A credential with no operation is saved as "I".
                            dispositivoModuloRepository.AtualizarDispositivoModulo(credencial.dispositivo_id_local, command.device_zkTeco.modulo.ModuloId, credencial.ultima_operacao ?? "I", true);
                        }
                        return;
                    }
                }
                else
                {
                    // Remote-validation settings and output activation are only logged, then
                    // removed from the queue at the end of the method.
                    if (command.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_ATIVA || command.operacao == ComandoZkteco.CONFIGURAR_VALICAO_REMOTA_INATIVA)
                    {
                        LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, $"Retorno ao configurar validacao remota como {command.operacao}, return {returnValue}");
                    }
                    else if (command.operacao == ComandoZkteco.ACIONAR_SAIDA)
                    {
                        LogManager.Add(ModuloTipo.ZkTeco, command.device_zkTeco.ip_adress, LogTipo.Info, $"Retorno acionar saida: {returnValue}");
                    }
                    else if (command.operacao == ComandoZkteco.NUMERO_REGISTROS)
                    {
                        var queryParams = HttpUtility.ParseQueryString(mensagemRetorno);
                        // Example: a reply containing user=57 gives "0-57", which becomes the
                        // result of the web command.
                        var num = "0-" + queryParams["user"];
                        var comandoWeb = command.object_command as ComandoModulo;
                        EnviarNumeroDeRegistroWeb(num, comandoWeb);
                    }
                    else if (command.operacao == ComandoZkteco.LER_CARTOES)
                    {
                        // The first record of a read creates the terminal's buffer with all three
                        // lists empty. Later records, and later read steps, reuse that buffer by
                        // serial number.
                        if (!OperacoesZkteco.DeviceRecords.Any(x => x.device.serial_number == command.device_zkTeco.serial_number))
                        {
                            OperacoesZkteco.DeviceRecords.Add(new LeituraEquipamentoZkteco() { device = command.device_zkTeco, listBioPhoto = new List<BioPhoto>(), listUsers = new List<User>(), listBiometria = new List<TemplateV10>() });
                        }
                        OperacoesZkteco.DeviceRecords.Where(x => x.device.serial_number == command.device_zkTeco.serial_number).FirstOrDefault().listUsers.Add(GetUserFromString(mensagemRetorno.ToString()));
                        // Read commands return without being dequeued; querydata removes them when
                        // the last packet arrives.
                        return;
                    }
                    else if (command.operacao == ComandoZkteco.LER_BIOPHOTOS)
                    {
                        if (!OperacoesZkteco.DeviceRecords.Any(x => x.device.serial_number == command.device_zkTeco.serial_number))
                        {
                            OperacoesZkteco.DeviceRecords.Add(new LeituraEquipamentoZkteco() { device = command.device_zkTeco, listBioPhoto = new List<BioPhoto>(), listUsers = new List<User>(), listBiometria = new List<TemplateV10>() });
                        }
                        OperacoesZkteco.DeviceRecords.Where(x => x.device.serial_number == command.device_zkTeco.serial_number).FirstOrDefault().listBioPhoto.Add(GetBioPhotoFromString(mensagemRetorno.ToString()));
                        return;
                    }
                    else if (command.operacao == ComandoZkteco.LER_BIOMETRIAS)
                    {
                        if (!OperacoesZkteco.DeviceRecords.Any(x => x.device.serial_number == command.device_zkTeco.serial_number))
                        {
                            OperacoesZkteco.DeviceRecords.Add(new LeituraEquipamentoZkteco() { device = command.device_zkTeco, listBioPhoto = new List<BioPhoto>(), listUsers = new List<User>(), listBiometria = new List<TemplateV10>() });
                        }
                        OperacoesZkteco.DeviceRecords.Where(x => x.device.serial_number == command.device_zkTeco.serial_number).FirstOrDefault().listBiometria.Add(GetTemplateV10FromString(mensagemRetorno.ToString()));
                        return;
                    }
                    // Reached by remote-validation, output and count replies, and by any other
                    // operation outside the write list.
                    OperacoesZkteco.ListUltimoComando.Remove(command);
                }
            }
        }

        /// <summary>
        /// Maps the terminal's verifytype to a credential type: exactly "0" is fingerprint, 4 is
        /// card, and everything else is face. Example: "00" parses to 0 but is not the string "0",
        /// so it falls to the default and gives face. A null or non-numeric value also gives face.
        /// </summary>
        private int GetTipoCredencialEvent(string verifyType)
        {
            if (verifyType == "0")
                return (int)CredencialTipo.Biometria;

            int.TryParse(verifyType, out int verifyTypeInt);
            switch (verifyTypeInt)
            {
                case 4:
                    return (int)CredencialTipo.Cartao;
                case 15: //Face
                    return (int)CredencialTipo.Facial;
                default:
                    return (int)CredencialTipo.Facial;
            }
        }

        /// <summary>
        /// Parses one event line into an Evento. Missing or unparsable fields become null, except
        /// that time defaults to DateTime.MinValue and event and inoutstatus default to -1. A body
        /// without an event field is therefore later discarded by filtrarEventFromType.
        /// </summary>
        private Evento GetEventFromStream(string eventString, string ip)
        {
            LogManager.Add(ModuloTipo.ZkTeco, ip, LogTipo.Trace, $"Evento recebido: {eventString}");

            var dataDictionary = GetDicionario(eventString);

            string GetValue(string key)
            {
                if (!dataDictionary.TryGetValue(key, out string value))
                {
                    return null;
                }

                return value;
            }

            int? GetInt(string key)
            {
                if (!int.TryParse(GetValue(key), out int result))
                {
                    return null;
                }

                return result;
            }

            DateTime? GetDateTime(string key)
            {
                if (!DateTime.TryParse(GetValue(key), out DateTime result))
                {
                    return null;
                }

                return result;
            }

            var evento = new Evento();
            evento.time = GetDateTime("time") ?? DateTime.MinValue;
            evento.pin = GetValue("pin");
            evento.cardNo = GetValue("cardno");
            evento.sideCode = GetValue("sitecode");
            evento.linkID = GetValue("linkid");
            evento.eventCode = GetInt("event") ?? -1;
            evento.inOutStatus = GetInt("inoutstatus") ?? -1;
            evento.verifyTye = GetValue("verifytype");
            evento.index = GetValue("index");
            evento.alarmType = GetValue("alarmtype");

            return evento;
        }

        /// <summary>
        /// Builds a User from one querydata line of the user table. Missing text fields are null
        /// and missing or non-numeric numbers are 0, so a user without a disable field reads as
        /// enabled.
        /// </summary>
        private User GetUserFromString(string @string)
        {
            var dataDictionary = GetDicionario(@string);

            string GetValue(string key)
            {
                if (!dataDictionary.TryGetValue(key, out string value))
                {
                    return null;
                }

                return value;
            }

            int GetInt(string key)
            {
                if (!int.TryParse(GetValue(key), out int result))
                {
                    return 0;
                }

                return result;
            }

            return new User
            {
                Name = GetValue("name"),
                CardNo = GetValue("cardno"),
                Disable = GetInt("disable"),
                Password = GetValue("password"),
                Pin = GetValue("pin"),
                Privilege = GetInt("privilege")
            };
        }

        private BioPhoto GetBioPhotoFromString(string @string)
        {
            // Every occurrence of "biophoto" is removed and leading whitespace is trimmed, so a
            // leading table name does not become part of the first key.
            var dataDictionary = GetDicionario(@string.Replace("biophoto", "").TrimStart());

            string GetValue(string key)
            {
                if (!dataDictionary.TryGetValue(key, out string value))
                {
                    return null;
                }

                return value;
            }

            int GetInt(string key)
            {
                if (!int.TryParse(GetValue(key), out int result))
                {
                    return 0;
                }

                return result;
            }

            return new BioPhoto
            {
                Pin = GetValue("pin"),
                Content = GetValue("content"),
                Size = GetInt("size"),
                Type = GetInt("type")
            };
        }

        private TemplateV10 GetTemplateV10FromString(string raw)
        {
            // The table name is stripped the same way as for biophotos. Valid is true only for the
            // exact text "1".
            var dataDictionary = GetDicionario(raw.Replace("templatev10", "").TrimStart());

            string GetValue(string key)
            {
                if (!dataDictionary.TryGetValue(key, out string value))
                {
                    return null;
                }

                return value;
            }

            int GetInt(string key)
            {
                if (!int.TryParse(GetValue(key), out int result))
                {
                    return 0;
                }

                return result;
            }

            bool GetBool(string key)
            {
                return GetValue(key) == "1";
            }

            return new TemplateV10
            {
                Size = GetInt("size"),
                Uid = GetInt("uid"),
                Pin = GetValue("pin"),
                FingerId = GetInt("fingerid"),
                Valid = GetBool("valid"),
                Template = GetValue("template"),
                Reserved = GetValue("resverd"),
                EndTag = GetValue("endtag")
            };
        }

        /// <summary>
        /// Splits on tabs and cuts each item at its first "=", lowercasing the key. Example:
        /// "PIN=15\tName=A=B\tx" gives pin=15 and name=A=B, while "x" and any item starting with
        /// "=" are skipped. A repeated key keeps its last value.
        /// </summary>
        private Dictionary<string, string> GetDicionario(string input)
        {
            var dataDictionary = new Dictionary<string, string>();
            foreach (var item in input.Split('\t'))
            {
                int indexOfEquals = item.IndexOf('=');
                if (indexOfEquals > 0)
                {
                    string k = item.Substring(0, indexOfEquals).ToLower();
                    string v = item.Substring(indexOfEquals + 1);
                    dataDictionary[k] = v;
                }
            }

            return dataDictionary;
        }

        /// <summary>
        /// The cdata door-action flag is true only for codes in this list. The list is separate
        /// from the allow list in filtrarEventFromType, which also contains codes that are not
        /// here.
        /// </summary>
        private bool DispositivoFoiAcionado(int eventoCode)
        {
            return new List<int>() { 0, /* Verification success */ 1, /* Verification failed */ 2, /* Invalid password */ 3, /* Invalid Key */ 4, /* Request Exit(No Arm) */ 5, /* Request Exit(No REX) */ 6, /* Request Exit(With REX) */ 12, /* Pass-Time Attendance State */ 14, /* Lock ON Reader */ 16, /* Illegal Entry(Door Not Closed) */ 17, /* Forced Lock */ 18, /* Unlocked Manually */ 19, /* Duress Open */ 32, /* Auto Lock State */ 103, /* Product Initialization Succeeded */ 207, /* Door Open */ 208, /* Door Unopened */ 216, /* Emergency alarm */ 215 /* mostrar aviso: Machine working abno. */ }.Contains(eventoCode);
        }

        private void GetCommandIntegrador(int modulo_id)
        {
            // The message goes over the local named pipe on its own task, so the poll reply is not
            // delayed and a pipe failure is not seen by the caller.
            Task.Factory.StartNew(new Action(delegate ()
            {
                PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "BuscarComandos", parametro = modulo_id }));
            }));
        }

        /// <summary>
        /// Reports the user count read from the terminal back to the web API on a background task.
        /// The web command is marked done with the result and end time, then posted with a request
        /// built from the token in the config file and the first condominium in the DB.
        /// </summary>
        private void EnviarNumeroDeRegistroWeb(string num, Integrador.Sincronismo.Models.ComandoModulo comandoWeb)
        {
            Task.Factory.StartNew(new Action(delegate ()
            {
                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    try
                    {
                        var ws = new MiveMex.WSAcesso.WSAcessoV3();

                        comandoWeb.status = (int)ComandoModuloStatus.Concluido;
                        comandoWeb.resultado = num;
                        comandoWeb.dt_fim = DateTime.Now;
                        var api = SincronizacaoDados.getToken();
                        Config config = Util.ReadFromJsonFile<Config>(MiveMex.GlobalVariables.CONFIG_PATH);

                        var req = new Integrador.Sincronismo.Models.Request
                        {
                            token = config.Token,
                            versao = Integrador.GlobalVariables.VERSAO,
                            usuario = Integrador.GlobalVariables.PessoaLogada?.pessoa,
                            data = DateTime.Now.ToString("s"),
                            configuracao = new List<Integrador.Sincronismo.Models.ConfigCondominio>()
                        {
                            new Integrador.Sincronismo.Models.ConfigCondominio()
                            {
                                // Reads the first condominium row twice. An empty table throws
                                // here, and the catch below logs it.
                                condominio = db.Condominio.FirstOrDefault().condominio,
                                controle_vagas = db.Condominio.FirstOrDefault().controle_vagas_ativo,
                                principal = true
                            }
                        }
                        };

                        SincronizacaoDados.postComandoModulo(api, req, comandoWeb);

                        return;
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            if (ex.GetType() == typeof(System.Net.WebException))
                            {
                                using (var streamReader = new StreamReader(((System.Net.HttpWebResponse)((System.Net.WebException)ex).Response).GetResponseStream()))
                                {
                                    string responseBody = streamReader.ReadToEnd();
                                }
                            }
                        }
                        catch (Exception rex)
                        {
                            LogManager.Add(null, LogTipo.Error, "Erro ao decodificar resposta do servidor: " + rex.Message + " ----- " + rex.StackTrace);
                        }

                        LogManager.Add(ModuloTipo.ZkTeco, "", LogTipo.Trace, "Erro ao enviar numero de registro para web: " + ex.Message + "------" + ex.StackTrace, DateTime.Now);
                    }
                }
            }));
        }

        /// <summary>
        /// Posts everything read from a terminal to the web API on a background task, using the
        /// buffer collected in DeviceRecords for its serial. For each user one Dispositivo object
        /// is filled and posted once per credential: password, card, face photo and each
        /// fingerprint template.
        /// </summary>
        private void EnviarDispositivosParaWeb(ZkTecoRegistro device, Integrador.Sincronismo.Models.ComandoModulo comandoWeb)
        {
            Task.Factory.StartNew(new Action(delegate ()
            {
                var listLeituraEquipamento = OperacoesZkteco.DeviceRecords.Where(x => x.device.serial_number == device.serial_number).FirstOrDefault();

                if (listLeituraEquipamento == null)
                {
                    return;
                }

                using (IntegradorDbContext db = new IntegradorDbContext())
                {
                    try
                    {
                        var ws = new MiveMex.WSAcesso.WSAcessoV3();

                        var api = SincronizacaoDados.getToken();
                        Config config = Util.ReadFromJsonFile<Config>(MiveMex.GlobalVariables.CONFIG_PATH);

                        var req = new Integrador.Sincronismo.Models.Request
                        {
                            token = config.Token,
                            versao = Integrador.GlobalVariables.VERSAO,
                            usuario = Integrador.GlobalVariables.PessoaLogada?.pessoa,
                            data = DateTime.Now.ToString("s"),
                            configuracao = new List<Integrador.Sincronismo.Models.ConfigCondominio>()
                        {
                            new Integrador.Sincronismo.Models.ConfigCondominio()
                            {
                                condominio = db.Condominio.FirstOrDefault().condominio,
                                controle_vagas = db.Condominio.FirstOrDefault().controle_vagas_ativo,
                                principal = true
                            }
                        }
                        };

                        foreach (var user in listLeituraEquipamento.listUsers)
                        {
                            Integrador.Sincronismo.Models.Dispositivo dispWeb = new Integrador.Sincronismo.Models.Dispositivo();

                            // Other command types leave sem_tipo_dispositivo at its default value.
                            if (comandoWeb.ica_comando == "SD")
                            {
                                dispWeb.sem_tipo_dispositivo = 0; // Morador
                            }
                            else if(comandoWeb.ica_comando == "SD-T")
                            {
                                dispWeb.sem_tipo_dispositivo = 99; //Prestador
                            }

                            // Dados iniciais válidos
                            dispWeb.dt_ini = DateTime.Now;
                            dispWeb.dt_fim = DateTime.Parse("2037-12-30 23:59:59");
                            dispWeb.identificador = user.Name;
                            // The user is active when the terminal's disable flag is 0.
                            dispWeb.ativo = user.Disable == 0;
                            dispWeb.user_id = user.Pin;

                            // Verificar e definir a senha se o valor não for nulo ou vazio
                            if (!string.IsNullOrWhiteSpace(user.Password))
                            {
                                dispWeb.tipo = (int)CredencialTipo.Senha;
                                dispWeb.serial = user.Password;
                                dispWeb.serial_exibicao = user.Password;
                                dispWeb.senha = user.Password;
                                var ret = SincronizacaoDados.postDispositivo(api, req, dispWeb);
                            }

                            // Verificar e definir o cartão se o valor não for nulo ou vazio
                            if (!string.IsNullOrWhiteSpace(user.CardNo))
                            {
                                dispWeb.tipo = (int)CredencialTipo.Cartao;
                                dispWeb.serial = user.CardNo;
                                dispWeb.serial_exibicao = user.CardNo;
                                dispWeb.senha = null;
                                SincronizacaoDados.postDispositivo(api, req, dispWeb);
                            }

                            // Only a biophoto of type 9 for this PIN is posted as a face, with the
                            // PIN used as its serial.
                            if (listLeituraEquipamento.listBioPhoto.Any(x => x.Pin == user.Pin))
                            {
                                dispWeb.serial = user.Pin;
                                dispWeb.serial_exibicao = user.Pin;
                                dispWeb.senha = null;

                                var foto = listLeituraEquipamento.listBioPhoto.Where(x => x.Pin == user.Pin && x.Type == 9).ToList().FirstOrDefault();

                                if (foto != null) //foto
                                {
                                    dispWeb.tipo = (int)CredencialTipo.Facial;
                                    dispWeb.Foto = foto.Content;
                                    dispWeb.fingerprint1 = null;
                                    LogManager.Add(device.modulo, LogTipo.Trace, "Leitura de facial retornou" + $"Username: {user.Name}, UserID {foto.Pin}, ContentSize {foto.Size}, Base64: {foto.Content}", DateTime.Now);
                                    SincronizacaoDados.postDispositivo(api, req, dispWeb);
                                }
                            }

                            if(listLeituraEquipamento.listBiometria.Any(x => x.Pin == user.Pin))
                            {
                                dispWeb.serial = user.Pin;
                                dispWeb.serial_exibicao = user.Pin;
                                dispWeb.senha = null;
                                // One post is made per template found for the PIN. Foto is cleared
                                // so a face photo set above is not sent again with the
                                // fingerprint.
                                foreach (var biometria in listLeituraEquipamento.listBiometria.Where(x => x.Pin == user.Pin))
                                {
                                    dispWeb.tipo = (int)CredencialTipo.Biometria;
                                    dispWeb.Foto = null;
                                    dispWeb.fingerprint1 = biometria.Template;
                                    SincronizacaoDados.postDispositivo(api, req, dispWeb);
                                }
                            }
                        }

                    }
                    catch (Exception ex)
                    {
                        // A single failure stops the loop for all remaining users, and the error
                        // is logged against the module.
                        LogManager.Add(device.modulo, LogTipo.Error, "Erro ao enviar dispositivo para a web: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                    }
                }
            }));
        }

        /// <summary>
        /// Reply to a remote identification: an AUTH line with the decision, the event body as the
        /// terminal sent it, a fixed control-device line and TIPS=OK.
        /// </summary>
        private class LiberarAcesso
        {
            public string auth { get; set; }

            public string @event { get; set; }

            public string tips { get; set; }

            public string control_device { get; set; } = "010101FF";

            public LiberarAcesso(string auth, string @event)
            {
                this.auth = auth;
                this.@event = @event;
            }

            public override string ToString()
            {
                // Example: auth "SUCCESS" and body E give "AUTH=SUCCESS\r\nE\r\nCONTROL DEVICE
                // 010101FF\r\nTIPS=OK", with no CRLF after the last line.
                StringBuilder sb = new StringBuilder();
                sb.Append("AUTH=" + auth + "\r\n");
                sb.Append(@event + "\r\n");
                sb.Append("CONTROL DEVICE " + control_device + "\r\n");
                sb.Append("TIPS=OK");
                return sb.ToString();
            }
        }

    }
}
