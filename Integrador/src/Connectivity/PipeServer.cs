/*
 * Runs the integrator's side of a local named-pipe channel: a service connects, receives a key
 * string first, sends one JSON message, and the pipe is closed once that message is handled.
 * StreamString frames every string as a 4-byte big-endian length followed by UTF-16 bytes, and the
 * key, the request and any reply all go through it. PipeServer.Start begins listening on a
 * background thread. Each ServerThread call serves one connection and, once a client is connected,
 * starts another thread through Restart so a fresh pipe instance waits while the current one is
 * handled. TratarMensagem dispatches on the message type, and only the two polling types get a
 * reply written back before the close.
 */
using Integrador.Controller;
using Integrador.Sincronismo.Models;
using MiveMex;
using MiveMex.Enumeration;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Pipes;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;

namespace Integrador.Connectivity
{
    /// <summary>
    /// Wraps a stream with length-prefixed string framing. It keeps no buffer of its own, so reads
    /// and writes go straight to the wrapped stream, and whoever created the stream closes it.
    /// </summary>
    public class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            // The default UnicodeEncoding is UTF-16 little-endian, and GetBytes adds no byte-order
            // mark, so "abc" becomes 6 bytes.
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            int len = 0;

            // The length arrives as four bytes, most significant first: bytes 00 00 00 0C give len
            // 12, which is six UTF-16 characters. If the stream ends inside these four bytes, the
            // method returns an empty string.
            for (int i = 0; i < 4; i++)
            {
                int b = ioStream.ReadByte();
                if (b < 0)
                {
                    return "";
                }
                len = len << 8 | b;
            }

            // A zero length, as written for an empty string, yields an empty string without
            // reading further. So does a negative length, which results when the first byte is
            // 0x80 or higher.
            if (len <= 0)
            {
                return "";
            }

            var inBuffer = new byte[len];
            int read = 0;
            // Read may return fewer bytes than asked, so the loop repeats until the whole payload
            // is in. A return of 0 means the peer closed the stream.
            while (read < len)
            {
                int r = ioStream.Read(inBuffer, read, len - read);
                if (r == 0)
                {
                    break; // Sair do loop se o stream acabar antes de ler todos os bytes esperados
                }
                read += r;
            }

            // Se o número lido de bytes for menor que o esperado, redimensionar o buffer
            if (read < len)
            {
                var actualBuffer = new byte[read];
                // A truncated payload is decoded from whatever bytes arrived, so the caller cannot
                // tell it apart from a complete message.
                Array.Copy(inBuffer, actualBuffer, read);
                return streamEncoding.GetString(actualBuffer);
            }

            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            // The prefix counts bytes, not characters: "abc" encodes to 6 bytes, so 00 00 00 06 is
            // written before them and the method returns 10.
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;

            ioStream.WriteByte((byte)((len >> 24) & 0xFF));
            ioStream.WriteByte((byte)((len >> 16) & 0xFF));
            ioStream.WriteByte((byte)((len >> 8) & 0xFF));
            ioStream.WriteByte((byte)(len & 0xFF));
            ioStream.Write(outBuffer, 0, len);
            // Flushing sends the frame at once, so the peer's read of this frame can complete
            // without waiting for further writes.
            ioStream.Flush();

            return outBuffer.Length + 4;
        }
    }

    /// <summary>
    /// All members are static, so the process has one listener chain. The pipe name and access
    /// rules are fixed in ServerThread.
    /// </summary>
    public class PipeServer
    {
        /// <summary>
        /// NamedPipeServerStream takes -1 to allow as many server instances as system resources
        /// permit. This lets a new instance be created while earlier ones are still serving.
        /// </summary>
        private const int MAX_SERVER_THREADS = -1;
        private static List<string> listClients;
        /// <summary>
        /// Shared by every deserialization here. The Error callback marks each error as handled, so
        /// a malformed field is skipped and a call can return a partly filled object or null
        /// instead of throwing. JSON properties with no matching member are dropped.
        /// </summary>
        private static readonly JsonSerializerSettings settings = new JsonSerializerSettings
        {
            Error = (sender, args) => { args.ErrorContext.Handled = true; },
            MissingMemberHandling = MissingMemberHandling.Ignore,
        };// do not deserialize unknown object types

        public static void Start()
        {
            // The listener waits for its first client on a thread of its own, so the caller (the
            // start of the main window) goes on at once.
            new Thread(() =>
            {
                // If the first listening attempt throws, the error is logged and Restart keeps
                // retrying on this same thread.
                try
                {
                    Console.WriteLine("\n*** Named pipe server stream with impersonation example ***\n");
                    Console.WriteLine("Waiting for client connect...\n");
                    listClients = new List<string>();
                    ServerThread(null);
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.Erro, "Erro ao iniciar comunicação entre processos: " + ex.Message + "------" + ex.StackTrace);
                    Restart();
                }
            }) { IsBackground = true }.Start();
        }

        /// <summary>
        /// Runs one ServerThread cycle. When that cycle throws, it waits 2 seconds and calls itself
        /// again, so it keeps trying until a cycle ends normally. It is also the entry point of the
        /// thread started after each connection, which keeps the chain of listeners going.
        /// </summary>
        private static void Restart()
        {
            try
            {
                ServerThread(null);
            }
            catch (Exception)
            {
                Thread.Sleep(2000);
                Restart();
            }
        }

        /// <summary>
        /// Serves one client from connection to close. Errors before a client connects are logged
        /// and rethrown so the caller can retry. Errors after the connection are logged and end
        /// only this connection.
        /// </summary>
        private static void ServerThread(object data)
        {
            try
            {
                // Só o serviço (conta LocalSystem) e o próprio usuário do integrador abrem o pipe.
                PipeSecurity pipeSecurity = new PipeSecurity();
                // LocalSystem gets read and write rights only. The owner SID of the account
                // running this process gets full control.
                PipeAccessRule users = new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.LocalSystemSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow);
                pipeSecurity.AddAccessRule(users);
                PipeAccessRule pipeAccessRule = new PipeAccessRule(WindowsIdentity.GetCurrent().Owner, PipeAccessRights.FullControl, AccessControlType.Allow);
                pipeSecurity.AddAccessRule(pipeAccessRule);

                // Byte mode suits StreamString, which marks message boundaries itself. The
                // 1024-byte in and out buffers are sizes suggested to the system, not limits on
                // message length.
                var pipeServer = new NamedPipeServerStream("IntegradorPipeComunicacao", PipeDirection.InOut, MAX_SERVER_THREADS, PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 1024, 1024, pipeSecurity);

                var threadId = Thread.CurrentThread.ManagedThreadId;

                // Wait for a client to connect
                try
                {
                    // Blocks this thread until a client connects. If waiting fails, the instance
                    // is closed before the exception is rethrown, so its handle is not left open.
                    pipeServer.WaitForConnection();
                }
                catch
                {
                    pipeServer.Close();
                    throw;
                }

                // Create new wait server
                var serverThread = new Thread(Restart);
                // The next listener starts only after this client is connected, so one instance
                // waits for the next client while this one is served. Because the new thread runs
                // Restart, it retries on its own if creating its pipe fails.
                serverThread.Start();

                Console.WriteLine("Client connected on thread[{0}].", threadId);
                try
                {
                    // Read the request from the client. Once the client has
                    // written to the pipe its security token will be available.

                    var ss = new StreamString(pipeServer);

                    // The key is sent before anything is read, so a client must read this frame
                    // before writing its message. Nothing received is compared with the key here.
                    ss.WriteString(GlobalVariables.CHAVE_NAMED_PIPES);
                    string mensagemString = ss.ReadString();

                    // The two polling types are kept out of the log. The check looks for the type
                    // names anywhere in the raw JSON, so any message that contains those words is
                    // also not logged.
                    if (!mensagemString.Contains("BuscarDispositivosParaEscrever") && !mensagemString.Contains("BuscarComandos"))
                    {
                        LogManager.Add(ModuloTipo.Gestor, Integrador.Utility.Util.GetIPMachine(), LogTipo.Informacao, "Mensagem: " + mensagemString);
                    }

                    // If the lenient settings give a null result or a null tipo, the next line
                    // throws. The catch below logs that, and the pipe is then closed.
                    var mensagem = (Mensagem)JsonConvert.DeserializeObject(mensagemString, typeof(Mensagem), settings);

                    // The stream is handed over only when a reply is expected. TratarMensagem runs
                    // on this thread, so any reply is written before the finally closes the pipe.
                    TratarMensagem(mensagem, ChamadaPrecisaDeResposta(mensagem.tipo) ? ss : null);
                }
                catch (Exception ex)
                {
                    LogManager.Add(null, LogTipo.Erro, "Erro na comunicação entre processos(NamedPipe): " + ex.Message + "------" + ex.StackTrace);
                }
                finally
                {
                    // Each connection carries one request and at most one reply, so a client
                    // reconnects for every message.
                    pipeServer.Close();
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, "Erro na comunicação entre processos(NamedPipe): " + ex.Message + "------" + ex.StackTrace);
                // Rethrowing lets Start or Restart retry after a failure to create the pipe or to
                // wait for a client.
                throw ex;
            }
        }

        /// <summary>
        /// Both sides are lowercased, so "buscarcomandos" also counts as needing a reply, whereas
        /// the switch in TratarMensagem matches type names with exact case.
        /// </summary>
        private static bool ChamadaPrecisaDeResposta(string msgTipo)
        {
            var PrecisaRetorno = new List<string> { "BuscarComandos", "BuscarDispositivosParaEscrever" }.Select(x => x.ToLower()).ToList();
            return PrecisaRetorno.Contains(msgTipo.ToLower());
        }

        /// <summary>
        /// Dispatches one message by its exact type name; a null message does nothing. Any
        /// exception from a case is logged here and not passed back to ServerThread.
        /// </summary>
        private static void TratarMensagem(Mensagem mensagem, StreamString ss = null)
        {

            try
            {
                if (mensagem != null)
                {
                    switch (mensagem.tipo)
                    {
                        case "AtualizarEventos":
                            SignalR.Hub.IntegradorHub.AtualizarEventos();
                            break;

                        case "BuscarComandos":
                            Tuple<int, ComandoModulo> comando = null;
                            // The parameter carries the module id. A non-numeric value makes
                            // int.Parse throw; the catch below logs it and nothing is written
                            // back.
                            int moduloId = int.Parse(mensagem.parametro.ToString());
                            // Takes only the first queued command for the module. With two
                            // commands queued for module 5, this call returns the first and the
                            // second waits for the next poll.
                            foreach (var item in ModuloController.ListComandosServico)
                            {
                                if (item.Item1 == moduloId)
                                {
                                    comando = item;
                                    break;
                                }
                            }

                            ModuloController.ListComandosServico.Remove(comando);

                            if (comando != null)
                            {
                                var jsonSerializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                // The command is serialized into the tipo string and the whole
                                // Mensagem is serialized again. The client therefore reads the
                                // command as JSON text nested inside the reply, with the module id
                                // in parametro.
                                ss.WriteString(jsonSerializer.Serialize(new Mensagem { tipo = jsonSerializer.Serialize(comando.Item2), parametro = comando.Item1 }));
                            }
                            else
                            {
                                // An empty JSON object signals that no command is queued for the
                                // module.
                                ss.WriteString("{}");
                            }
                            break;

                        case "BuscarDispositivosParaEscrever":
                            // Snapshots the shared list, then removes exactly the snapshotted
                            // items, so entries added after the snapshot stay for the next poll.
                            // All pending writes go out in a single reply.
                            var list_escrita = DispositivoController.dispositivosEscritaService.ToList();
                            if (list_escrita != null && list_escrita.Any())
                            {
                                DispositivoController.dispositivosEscritaService.RemoveAll(x => list_escrita.Contains(x));

                                var serializer = new System.Web.Script.Serialization.JavaScriptSerializer();
                                ss.WriteString(serializer.Serialize(new MensagemDispositivoEscrita { list_escrita = list_escrita }));
                            }
                            else
                            {
                                ss.WriteString("{}");
                            }
                            break;

                        case "BiometriaCapturada":
                            var bio = (MiveMex.NamedPipeModels.BiometriaCapturada)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(MiveMex.NamedPipeModels.BiometriaCapturada), settings);
                            // The null-conditional reads let this log line be written even when
                            // the payload did not deserialize. The hub is called only with a
                            // non-null result.
                            LogManager.Add(null, LogTipo.Informacao, string.Format("Captura de digital, status: template recebido do serviço no servidor, id {0} , template: {1}", bio?.user_id, bio?.templateImage64));
                            if (bio != null)
                            {
                                SignalR.Hub.IntegradorHub.BiometriaCapturada(bio.user_id, bio.templateImage64);
                            }
                            break;

                        case "SalvarFoto":
                            var imagem64 = (Foto64)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(Foto64), settings);
                            Util.SalvarImagemString64(imagem64.Nome, imagem64.Base64);
                            break;

                        case "AcionarSaida":
                            var objComando = (AcionarSaida)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(AcionarSaida), settings);
                            int saida = objComando.saida;
                            int? dispositivo_id_local = objComando.dispositivo_id_local;
                            bool salvar_evento = objComando.salvar_evento;

                            // dispositivo_id_local may be null and is passed on as it is, along
                            // with the output number and the flag that says whether to record an
                            // event.
                            AcionamentoController.AcionarSaida(saida, dispositivo_id_local, salvar_evento);
                            break;

                        case "LiberarAcessoOnlineHikvision":
                            var liberacaoAcesso = (LiberacaoAcessoOnlineHikvision)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(LiberacaoAcessoOnlineHikvision), settings);
                            // A missing controller list and a module id with no matching
                            // controller both lead to the warning below.
                            var controllerHikvision = GlobalVariables.listHikvisionFacialController?.FirstOrDefault(x => x.GetFacial().ModuloId == liberacaoAcesso.ModuloId);
                            if (controllerHikvision == null)
                            {
                                LogManager.Add(null, LogTipo.Aviso, "Não foi possível liberar acesso para facial com id " + liberacaoAcesso.ModuloId + ": Módulo não encontrado");
                                // Returning leaves TratarMensagem, which has the same effect as
                                // break here because nothing follows the switch.
                                return;
                            }
                            controllerHikvision.RemoteCheckAuth(liberacaoAcesso.Identificador, liberacaoAcesso.Serial, liberacaoAcesso.Liberado, liberacaoAcesso.DataSolicitacao);
                            break;

                        case "AbrirAcessoAutorizacao":
                            var aberturaAcesso = (AberturaAcessoAutorizacao)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(AberturaAcessoAutorizacao), settings);
                            SignalR.Hub.IntegradorHub.AbrirAcessoAutorizacao(aberturaAcesso.AutorizacaoIdLocal, aberturaAcesso.VisitanteIdLocal);
                            break;

                        case "CarregarStatusVisitantes":
                            // The service sends this message without counts after a passage: they are counted here.
                            var relatorioStatusVisitantes = mensagem.parametro == null ? null : (RelatoriControleDeAcesso)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(RelatoriControleDeAcesso), settings);
                            if (relatorioStatusVisitantes == null)
                            {
                                // The context lives only for the count query and is disposed
                                // before the hub call.
                                using (var db = new MiveMex.DB.IntegradorDbContext())
                                {
                                    relatorioStatusVisitantes = new RelatoriControleDeAcesso { qtdExpirados = MiveMex.DB.Repository.VisitanteRepository.QueryControleAcesso(db, GlobalVariables.ID_CONDOMINIO, GlobalVariables.COND_PAI).Count(), qtdDentroCond = VisitanteController.GetVisitanteAtivos() };
                                }
                            }
                            SignalR.Hub.IntegradorHub.CarregarStatusVisitantes(relatorioStatusVisitantes.qtdExpirados, relatorioStatusVisitantes.qtdDentroCond);
                            break;

                        case "EscreverDispositivo":
                            var dispositivo = (EscreverDispositivo)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(EscreverDispositivo), settings);
                            // The device work is queued on the thread pool with the id as its
                            // state, so the pipe closes without waiting for it. Exceptions thrown
                            // inside the task do not reach this method's catch.
                            Task.Factory.StartNew(id_local =>
                            {
                                using (var context = new MiveMex.DB.IntegradorDbContext())
                                {
                                    var id_local_int = (int)id_local;
                                    var disp = context.Dispositivo.FirstOrDefault(x => x.id_local == id_local_int);
                                    if (disp == null)
                                    {
                                        LogManager.Add(null, LogTipo.Aviso, "Dispositivo não encontrado, id_local: " + id_local_int);
                                        return;
                                    }
                                    // Handles every active device tied to the same authorization,
                                    // visitor and resident ids as the one found, including that
                                    // device itself when it is active. Each is passed to
                                    // EscreverDispositivos with false.
                                    foreach (var item in context.Dispositivo.Where(x => x.autorizacao_acesso_id_local == disp.autorizacao_acesso_id_local && x.visitante_id_local == disp.visitante_id_local && x.morador_id_local == disp.morador_id_local && x.ativo).ToList())
                                    {
                                        LogManager.Add(null, LogTipo.Informacao, string.Format("Dando baixa: tipo: {0}, id_local: {1}, serial: {2}, identificador: {3}", (TipoDispositivo)item.tipo_id, item.id_local, item.serial, item.identificador));
                                        Integrador.Controller.DispositivoController.EscreverDispositivos(item.id_local, false);
                                    }
                                }
                            }, dispositivo.DispositivoIdLocal);
                            break;

                        case "Lote":
                            // A null parametro becomes an empty array, so the loop does nothing.
                            // JSON that deserializes to null stops the batch here.
                            var listaMensagemString = JsonConvert.DeserializeObject<List<Mensagem>>(mensagem.parametro?.ToString() ?? "[]", settings);
                            if (listaMensagemString == null)
                            {
                                break;
                            }

                            foreach (var msg in listaMensagemString)
                            {
                                // Nested messages are handled without a reply stream, and nested
                                // batches are skipped, so a batch is unrolled only one level. A
                                // null entry passes this check, and TratarMensagem then ignores
                                // it.
                                if (msg?.tipo != "Lote")
                                {
                                    TratarMensagem(msg);
                                }
                            }
                            break;

                        case "CartaoNaoIdentificado":
                            // O serviço envia só o serial do cartão (Wiegand) lido e não cadastrado.
                            SignalR.Hub.IntegradorHub.CartaoNaoIdentificado((int)TipoDispositivo.CARTAO, mensagem.parametro?.ToString());
                            break;

                        case "TocarSomEvento":
                            SignalR.Hub.IntegradorHub.TocarSomEvento();
                            break;

                        case "TratarCorrespondecia":
                            var objCorrespondencia = (TratarCorrespondecia)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(TratarCorrespondecia), settings);
                            EventoController.TratarCorrespondecia(objCorrespondencia.UserID, objCorrespondencia.SaidaId);
                            break;

                        case "EventoPreCadastro":
                            var objEventoPreCadastro = (EventoPreCadastro)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(EventoPreCadastro), settings);
                            if (objEventoPreCadastro != null)
                            {
                                // Both ids are nullable. If either is missing, Value throws and
                                // the message is only logged by the outer catch.
                                SignalR.Hub.IntegradorHub.EventoPreCadastro(objEventoPreCadastro.VisitanteIdLocal.Value, objEventoPreCadastro.ReceptorSaidaId.Value);
                            }
                            break;

                        case "VisitaFilaAtualizada":
                            var objVisitaFilaAtualizada = (MiveMex.NamedPipeModels.VisitaFilaAtualizada)JsonConvert.DeserializeObject(mensagem.parametro.ToString(), typeof(MiveMex.NamedPipeModels.VisitaFilaAtualizada), settings);
                            // The raw parameter is logged before the null check, so a payload that
                            // failed to deserialize still appears in the log.
                            LogManager.Add(null, LogTipo.Informacao, "PipeServer - VisitaFilaAtualizada recebida: " + (mensagem.parametro == null ? null : mensagem.parametro.ToString()));
                            if (objVisitaFilaAtualizada != null)
                            {
                                SignalR.Hub.TotemTVHub.VisitaFilaAtualizadaLocal(objVisitaFilaAtualizada.VisitanteIdLocal);
                            }
                            break;

                        case "Foreground":
                            GlobalVariables.MainWindow.ShowMainWindow();
                            break;

                        case "TotemTvAtualizar":
                            SignalR.Hub.TotemTVHub.AtualizarTv();
                            break;

                        // Unknown types are ignored, with no log entry and no reply.
                        default:
                            break;

                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, LogTipo.Erro, "Erro ao tratar mensagem do NamedPipe: " + ex.Message + "------" + ex.StackTrace);
            }

        }


    }
}
