/*
 * Drives one network camera in two ways: HTTP CGI calls authenticated with Digest credentials, and
 * a long-lived raw TCP connection subscribed to the camera's event stream. Conectar runs
 * ListenEvents, which first gets the Digest challenge on a throwaway socket, then opens the socket
 * kept in tcp and starts a read chain in ReadCallback_TCP1. An HTTP 200 reply on that chain sets
 * conectado and starts KeepAlive, which polls the camera clock through GetTime every ten seconds
 * while conectado stays true. Failures in GetTime, ListenEvents or the read chain go to
 * Reconectar, which retries Conectar every ten seconds. The TrafficRedList methods insert, update,
 * remove and list records, report outcomes to the local database, and send the records to a web
 * service.
 */
using System;
using System.Text;
using System.IO;
using System.Text.RegularExpressions;
using System.Net.Sockets;
using System.Net;
using System.Linq;
using Npgsql;
using MiveMex.DB;
using MiveMex.Support;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Model.Modulo.Intelbras;
using System.Threading.Tasks;
using System.Collections.Generic;
using Newtonsoft.Json;
using MiveMex.WSAcesso;

namespace MiveMex.Controller.Intelbras
{
    public class IntelbrasCameraController : IDisposable
    {
        /// <summary>
        /// Supplies Ip, Porta, Login and Password for every URL, socket and credential, and is the
        /// subject of every log entry written here.
        /// </summary>
        IntelbrasCamera camera;
        string urlDevice;
        /// <summary>
        /// Set true only when the event socket receives an HTTP 200 reply; cleared by Reconectar,
        /// Desconectar and a failed re-arm of the read. It keeps the keep-alive loop running, ends
        /// Reconectar's retry loop, and decides whether Dispose disconnects.
        /// </summary>
        bool conectado;
        /// <summary>
        /// Holds the caller's wait handle between sending a record command and handling its
        /// outcome; TratarRespostaGravarEditarApagar signals it and then clears it.
        /// </summary>
        WaitManager waitManager;
        Task taskKeepAlive;
        /// <summary>
        /// The event socket; the read callbacks use whatever client this field holds when they run,
        /// and ListenEvents replaces it on each connection.
        /// </summary>
        private TcpClient tcp;
        /// <summary>
        /// Guards Reconectar against nesting: a failing Conectar inside the retry loop calls
        /// Reconectar again, and this flag makes that inner call return at once, so only one retry
        /// loop runs.
        /// </summary>
        bool reconectando;

        public IntelbrasCameraController(IntelbrasCamera camera)
        {
            this.camera = camera;
        }

        public IntelbrasCamera GetCamera()
        {
            return this.camera;
        }

        #region Http

        private string GetBaseUrl()
        {
            return "http://" + camera.Ip + ":" + camera.Porta + "/cgi-bin";
        }

        /// <summary>
        /// ListenEvents is started but not awaited. Only its part before the first await runs on
        /// the caller's thread, so a failed TCP connect is handled before this returns, but the
        /// camera's 200 acknowledgement arrives later in ReadCallback_TCP1.
        /// </summary>
        public void Conectar()
        {
            ListenEvents();
        }

        /// <summary>
        /// Blocks the calling thread, which may be the keep-alive task or a socket callback, until
        /// a connection attempt leaves conectado true. Each attempt waits ten seconds before it
        /// runs, and conectado is checked right after Conectar returns. A failure to close the old
        /// socket is logged and does not stop the retries.
        /// </summary>
        private void Reconectar()
        {
            if (reconectando)
                return;
            reconectando = true;
            conectado = false;

            try
            {
                tcp.Close();
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, ex.Message, DateTime.Now);
            }

            do
            {
                System.Threading.Thread.Sleep(10 * 1000);
                this.Conectar();
            } while (!conectado);

            reconectando = false;
        }

        public void KeepAlive()
        {
            // Unwrap makes the stored task track the loop itself, so a loop that is still running
            // is not started twice.
            if (taskKeepAlive != null && !taskKeepAlive.IsCompleted)
                return;
            taskKeepAlive = Task.Factory.StartNew(async () =>
            {
                // GetTime runs before conectado is checked, so each started loop polls at least
                // once; after conectado drops, the loop ends within one ten-second delay.
                do
                {
                    GetTime();
                    await Task.Delay(10 * 1000);
                } while (conectado);
            }).Unwrap();
        }

        /// <summary>
        /// Doubles as the liveness probe for the keep-alive loop: a parsable time marks the module
        /// connected, an unparsable body only marks it disconnected, and an exception also triggers
        /// a reconnect.
        /// </summary>
        public void GetTime()
        {
            try
            {
                string resposta = Send(GetBaseUrl() + "/global.cgi?action=getCurrentTime", null);
                DateTime date;
                // The camera's reply is expected as result= followed by the time, so the prefix is
                // stripped before parsing.
                if (DateTime.TryParse(resposta.Replace("result=",""), out date))
                {
                    LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.CONECTADO);
                }
                else
                {
                    LogManager.Add(camera, Enumeration.LogTipo.ERRO, "Ocorreu um problema ao obter data/hora:  " + resposta);
                    LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, "Falha ao obter data/hora da câmera: " + ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO, ex);
                // While Reconectar blocks here, the keep-alive task itself is still running. A
                // fresh 200 reply during that time calls KeepAlive, which returns early, and this
                // same loop resumes once Reconectar returns.
                this.Reconectar();
            }
        }

        /// <summary>
        /// Performs a synchronous GET and returns the response body as text. HTTP error replies are
        /// turned into a plain Exception carrying the camera's body. Failures without a response,
        /// such as a refused connection or a timeout, are rethrown as the original WebException.
        /// </summary>
        public string Send(string url, string data)
        {
            try
            {
                Uri uri = new Uri(url);
                WebRequest request = WebRequest.Create(uri);

                CredentialCache cache = new CredentialCache();
                // GetLeftPart(Authority) keeps only the scheme, host and port, so the credential
                // answers a Digest challenge for any path on this camera and is not offered for
                // other schemes.
                cache.Add(new Uri(uri.GetLeftPart(UriPartial.Authority)), "Digest",
                           new NetworkCredential(camera.Login, camera.Password));
                request.Credentials = cache;

                request.Method = "GET";
                using (var response = ((HttpWebResponse)request.GetResponse()).GetResponseStream())
                using (StreamReader reader = new StreamReader(response))
                {
                    return reader.ReadToEnd();
                }
            }
            catch (WebException ex)
            {
                // For a reply such as 401 or 500, WebException carries the response. Its status
                // code goes to the console, and its body becomes the message of the exception the
                // caller sees.
                using (WebResponse response = ex.Response)
                {
                    HttpWebResponse httpResponse = (HttpWebResponse)response;
                    if (httpResponse == null)
                        throw ex;


                    Console.WriteLine("Error code: {0}", httpResponse.StatusCode);
                    using (Stream data_1 = response.GetResponseStream())
                    using (var reader = new StreamReader(data_1))
                    {
                        throw new Exception(reader.ReadToEnd());
                    }
                }
            }
        }

        /// <summary>
        /// The reply is read and then discarded, so this call only shows whether Send throws.
        /// </summary>
        public void GetCurrentTime()
        {
            string url = GetBaseUrl() + "/global.cgi?action=getCurrentTime";
            string resultado = this.Send(url, null);
        }

        public void SetCurrentTime(DateTime dateTime)
        {
            // The space between date and time is sent already encoded as %20, giving date%20time
            // in the query.
            string url = GetBaseUrl() + "/global.cgi?action=setCurrentTime&time=" + dateTime.ToString("yyyy-MM-dd") + "%20" + dateTime.ToString("HH:mm:ss");
            string res = this.Send(url, null);
            // Success is only logged when the lowercased body contains "ok"; any other reply
            // returns without a log entry.
            if (res.ToLower().Contains("ok"))
            {
                LogManager.Add(camera, Enumeration.LogTipo.SUCESSO, "Data e Hora atualizada com sucesso");
            }
        }

        /// <summary>
        /// Finds the text after RecNo= up to the next Environment.NewLine. For a body containing
        /// RecNo=12 followed by a newline, this returns 12. With no match, Value is empty, TryParse
        /// fails and the result is null.
        /// </summary>
        public int? GetRespostaId(string resposta)
        {
            int id;
            string textoId = Regex.Match(resposta, "(?<=RecNo=).+?(?=" + Environment.NewLine + ")").Value;
            if (int.TryParse(textoId, out id))
            {
                return id;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Builds the query-string tail, with every part starting with '&amp;', for URLs that
        /// already hold ?action=.... For placa "ABC1234", userId 5 and no dates, the result is
        /// &amp;PlateNumber=ABC1234&amp;CardID=5&amp;CancelTime=&lt;default&gt;&amp;AuthorityList.OpenGate=true.
        /// String values are appended as they are; only the space in the dates is replaced by %20.
        /// </summary>
        private string GerarUrl(string placa, int? userId, string identificador, DateTime? dataIni, DateTime? dataFim, string placaCor, string veiculoCor, long? id = null)
        {
            string data = "";
            if (id != null)
                data += "&recno=" + id.ToString();
            if (!String.IsNullOrWhiteSpace(placa))
                data += "&PlateNumber=" + placa;
            if (userId != null)
                data += "&CardID=" + userId.ToString();
            if (!String.IsNullOrWhiteSpace(identificador))
                data += "&MasterOfCar=" + identificador;
            if (dataIni != null)
                data += "&BeginTime=" + ((DateTime)dataIni).ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "%20");
            // CancelTime is present in every result: a null dataFim is replaced by a fixed default
            // end date, while BeginTime is only sent when dataIni is given.
            if (dataFim != null)
                data += "&CancelTime=" + ((DateTime)dataFim).ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "%20");
            else
                data += "&CancelTime=" + new DateTime(2030, 12, 31).ToString("yyyy-MM-dd HH:mm:ss").Replace(" ", "%20");
            if (!String.IsNullOrWhiteSpace(placaCor))
                data += "&PlateColor=" + placaCor;
            if (!String.IsNullOrWhiteSpace(veiculoCor))
                data += "&VehicleColor=" + veiculoCor;

            data += "&AuthorityList.OpenGate=true";

            return data;
        }

        /// <summary>
        /// The new record's RecNo is read from the reply. `id &gt; 0` is false when id is null, so
        /// an unreadable reply counts as a failed insert and null is returned. If Send throws, the
        /// outcome handler is skipped, the wait handle is not signalled, and the exception reaches
        /// the caller.
        /// </summary>
        public int? InsertTrafficListRecord(string placa, int? userId, string identificador, DateTime? dataIni, DateTime? dataFim, string placaCor, string veiculoCor, ref WaitManager waitManager, int dispositivoIdLocal)
        {
            this.waitManager = waitManager;
            string url = GetBaseUrl() + "/recordUpdater.cgi?action=insert&name=TrafficRedList";
            url += GerarUrl(placa, userId, identificador, dataIni, dataFim, placaCor, veiculoCor);
            string resposta = Send(url, null);
            int? id = GetRespostaId(resposta);

            TratarRespostaGravarEditarApagar(id > 0, "I", dispositivoIdLocal);

            return id;
        }

        public void UpdateTrafficListRecord(long id, string placa, int? userId, string identificador, DateTime? dataIni, DateTime? dataFim, string placaCor, string veiculoCor, ref WaitManager waitManager, int dispositivoIdLocal)
        {
            this.waitManager = waitManager;
            string url = GetBaseUrl() + "/recordUpdater.cgi?action=update&name=TrafficRedList";
            url += GerarUrl(placa, userId, identificador, dataIni, dataFim, placaCor, veiculoCor, id);
            string resposta = Send(url, null);

            // The update counts as successful only when the reply body begins with "OK".
            TratarRespostaGravarEditarApagar(resposta.StartsWith("OK"), "U", dispositivoIdLocal);
        }

        public void RemoveTrafficListRecord(long id, ref WaitManager waitManager, int dispositivoIdLocal)
        {
            this.waitManager = waitManager;
            string url = GetBaseUrl() + "/recordUpdater.cgi?action=remove&name=TrafficRedList&recno=" + id.ToString();
            string resposta = Send(url, null);

            // Removal is addressed by RecNo alone and succeeds on a reply starting with "OK".
            TratarRespostaGravarEditarApagar(resposta.StartsWith("OK"), "D", dispositivoIdLocal);
        }

        /// <summary>
        /// Signals the waiting caller first, so it resumes before the database update and log entry
        /// run. Clearing the field keeps a later outcome from signalling the same handle twice.
        /// </summary>
        private void TratarRespostaGravarEditarApagar(bool sucesso, string comando, int dispositivoIdLocal)
        {
            if (this.waitManager != null)
            {
                this.waitManager.Set();
                this.waitManager = null;
            }

            using (IntegradorDbContext context = new IntegradorDbContext())
            using (DispositivoModuloRepository ddRepo = new DispositivoModuloRepository(context))
            {
                // Finds the module row with the same IP, type and port, with the numeric port
                // compared as text. FirstOrDefault gives 0 when no row matches, and that 0 is
                // passed on.
                int dispositivoId = context.Modulo.Where(x => x.ip == camera.Ip
                                                                && x.porta.ToString() == camera.Porta
                                                                    && x.modulo_tipo_id == (int)camera.Tipo).Select(x => x.modulo).FirstOrDefault();

                // comando is the letter I, U or D; the repository receives it together with the
                // success flag.
                ddRepo.AtualizarDispositivoModulo(dispositivoIdLocal, dispositivoId, comando, sucesso);
            }

            // A comando other than I, U or D writes no log entry on either branch.
            if (sucesso)
            {
                if (comando == "I")
                    LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "Dispositivo cadastrado com sucesso");
                else if (comando == "U")
                    LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "Dispositivo editado com sucesso");
                else if (comando == "D")
                    LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "Dispositivo apagado com sucesso");
            }
            else
            {
                if (comando == "I")
                    LogManager.Add(camera, Enumeration.LogTipo.ERRO, "Não foi possível cadastrar o dispositivo");
                else if (comando == "U")
                    LogManager.Add(camera, Enumeration.LogTipo.ERRO, "Não foi possível editar o dispositivo");
                else if (comando == "D")
                    LogManager.Add(camera, Enumeration.LogTipo.ERRO, "Não foi possível apagar o dispositivo");
            }
        }

        public void GetTrafficListRecord(bool apenasQuantidade = false, ComandoModulo comandoModulo = null)
        {
            // count=10000 in the query is the most records one call asks the camera for.
            string url = GetBaseUrl() + "/recordFinder.cgi?action=find&name=TrafficRedList&count=10000";
            string resultado = Send(url, null);
            List<TrafficRecord> listTrafficRecord = ParseTrafficListRecord(resultado, apenasQuantidade, comandoModulo);
            // A null list means count-only mode, a failed parse or zero records, and then nothing
            // is sent.
            if (listTrafficRecord != null)
            {
                // The upload runs in the background, so the method returns before any record is
                // sent. Each record goes as its JSON with the camera IP, and one failed record is
                // logged without stopping the rest.
                Task.Factory.StartNew(() =>
                {
                    WSAcessoV3 ws = new WSAcessoV3();
                    foreach (var item in listTrafficRecord)
                    {
                        try
                        {
                            ws.gravarDadosDispositivos(GlobalVariables.Token, camera.Ip, item.ToString());
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                    }
                });
            }
        }
        
        #endregion

        #region TCP / Socket

        /// <summary>
        /// Connects in two phases. The first socket sends the attach request without credentials
        /// only to read the Digest challenge. The second socket repeats the request with the
        /// computed Authorization line and stays open for events. Connect or write failures are
        /// logged and lead to Reconectar.
        /// </summary>
        async Task<string> ListenEvents()
        {
            string result = string.Empty;
            string auth = "";

            try
            {
                using (var tcp = new TcpClient(camera.Ip, int.Parse(camera.Porta)))
                {
                    using (NetworkStream streamR = tcp.GetStream())
                    {
                        // These timeouts are set only on the first, challenge-gathering socket;
                        // the long-lived socket below keeps the defaults.
                        tcp.SendTimeout = 500;
                        tcp.ReceiveTimeout = 1000;
                        var requestHeader = new StringBuilder();

                        // Subscribes to every event code, with a heartbeat parameter; replies
                        // containing "Heartbeat" are recognised in ReadCallback_TCP1.
                        requestHeader.AppendLine($"GET /cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=30 HTTP/1.1");
                        requestHeader.AppendLine($"Host: {camera.Ip}:{camera.Porta}");
                        requestHeader.AppendLine($"Connection: Keep-Alive");
                        requestHeader.AppendLine();
                        byte[] headerBytes = Encoding.ASCII.GetBytes(requestHeader.ToString());
                        await streamR.WriteAsync(headerBytes, 0, headerBytes.Count());
                        using (var ms = new MemoryStream())
                        {
                            // An IOException, such as a receive timeout, ends the copy with
                            // whatever arrived so far, and that partial reply is still used to
                            // build the header.
                            try { streamR.CopyTo(ms); }
                            catch (IOException) { }
                            ms.Position = 0;
                            byte[] arr = ms.ToArray();
                            string retorno = Encoding.UTF8.GetString(arr);
                            // The first connection only collects the camera's Digest challenge;
                            // the stream is read to its end, so this step relies on the camera
                            // closing the connection after answering 401 (or on the one-second
                            // receive timeout ending the read, which bounds synchronous reads only).
                            auth = new HttpDigestAuth().getDigestHeader("GET", retorno, "/cgi-bin/eventManager.cgi", camera.Login, camera.Password);

                        }
                    }
                }

                // Any previous event socket is closed before the field is replaced.
                this.tcp?.Close();
                // This client is kept in the field and not wrapped in using, because the read
                // chain must outlive this method.
                this.tcp = new TcpClient(camera.Ip, int.Parse(camera.Porta));
                NetworkStream stream = this.tcp.GetStream();

                using (var ms = new MemoryStream())
                {
                    var requestHeader = new StringBuilder();
                    requestHeader.AppendLine($"GET /cgi-bin/eventManager.cgi?action=attach&codes=[All]&heartbeat=30 HTTP/1.1");
                    // The header line computed from the first reply's challenge takes the place of
                    // the Keep-Alive line sent in the first request.
                    requestHeader.AppendLine(auth);
                    requestHeader.AppendLine($"Host: {camera.Ip}:{camera.Porta}");
                    requestHeader.AppendLine();
                    byte[] headerBytes = Encoding.ASCII.GetBytes(requestHeader.ToString());
                    await stream.WriteAsync(headerBytes, 0, headerBytes.Count());

                    // One buffer of ReceiveBufferSize bytes is passed as AsyncState and reused by
                    // every later read in the chain.
                    byte[] buffer = new byte[this.tcp.ReceiveBufferSize];
                    stream.BeginRead(buffer, 0, buffer.Length, ReadCallback_TCP1, buffer);
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(this.camera, Enumeration.LogTipo.EXCECAO, "Falha ao conectar à câmera: " + ex.Message + " ----- " + ex.StackTrace);
                LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO, ex);
                this.Reconectar();
            }

            return result;
        }

        /// <summary>
        /// Handles one completed read: it ends the read, decodes the bytes received, sorts the text
        /// as an acknowledgement, an auth failure, a heartbeat or an event, then starts the next
        /// read into the same buffer. Each read is judged on its own bytes; nothing is carried over
        /// between calls.
        /// </summary>
        void ReadCallback_TCP1(IAsyncResult result)
        {
            // When the socket is gone or closed, the chain ends quietly without re-arming or
            // reconnecting.
            if (tcp == null || tcp.Connected == false)
            {
                return;
            }

            NetworkStream tcpStream = null;
            try
            {
                if (tcp.Connected)
                {
                    tcpStream = tcp.GetStream();
                }
            }
            catch(Exception ex)
            {
                LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
                return;
            }

            try
            {
                byte[] data = result.AsyncState as byte[];
                int bytesRead = tcpStream.EndRead(result);
                // A zero-byte read means the camera closed the stream; throwing sends it to the
                // outer catch, which logs and reconnects.
                if (bytesRead == 0)
                    throw new IOException("Conexão encerrada pela câmera");
                // Only bytesRead bytes are copied, because the reused buffer may still hold older
                // bytes past that point. For example, 120 bytes read into a 4096-byte buffer
                // decode only those 120.
                byte[] responseBytes = new byte[bytesRead];
                for (int i = 0; i < bytesRead; i++)
                {
                    responseBytes[i] = data[i];
                }
                string response = Encoding.UTF8.GetString(responseBytes);
                // The HTTP 200 OK reply is taken as the attach acknowledgement and starts a
                // keep-alive loop unless one is still running.
                if (response.StartsWith("HTTP/") && response.Contains(" 200 OK"))
                {
                    LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "Conectado à Câmera Intelbras");
                    LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.CONECTADO);
                    conectado = true;
                    KeepAlive();
                }
                else if (response.Contains("Unauthorized"))
                {
                    LogManager.Add(camera, Enumeration.LogTipo.ERRO, "Não foi possível conectar à Câmera Intelbras: " + response + " " + Environment.NewLine + "Verifique as credenciais e reinicie o integrador para tentar conectar novamente");
                    LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO);
                    return;
                }
                else if (response.Contains("Heartbeat"))
                {
                    LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.CONECTADO);
                }
                else
                {
                    try
                    {
                        // (?s) lets the dot match newlines. The match takes the text after the
                        // first data= up to, but not including, the first "}", and the brace is
                        // added back below. A flat object parses this way, but a nested one is cut
                        // at its inner brace and ends in the catch below.
                        string eventoJson = Regex.Match(response, "(?s)(?<=data=).+?(?=})").Value;
                        if (!string.IsNullOrWhiteSpace(eventoJson))
                        {
                            Evento evento = JsonConvert.DeserializeObject<IntelbrasCameraController.Evento>(eventoJson + "}");
                            if (evento != null)
                            {
                                LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "Passagem de veículo com placa " + evento.PlateNumber);
                                using (IntegradorDbContext _db = new IntegradorDbContext())
                                {
                                    // A plate not registered as a vehicle device is logged as a
                                    // passage error, but the event is still recorded below.
                                    if(!_db.Dispositivo.Any(x => x.serial == evento.PlateNumber && x.tipo_id == (int)Enumeration.TipoDispositivo.VEICULO))
                                    {
                                        LogManager.AddErroPassagem(camera, Enumeration.LogTipo.ERRO, "T:" + ((int)Enumeration.TipoDispositivo.VEICULO).ToString() + " D:" + evento.PlateNumber + " R:1 S:1");
                                    }

                                    DB.Model.Modulo modulo = null;
                                    // Picks the first active module with this camera's IP and
                                    // port, with the port compared as text; its modulo id is
                                    // passed to the event.
                                    modulo = _db.Modulo.FirstOrDefault(x => x.ip == camera.Ip
                                                                                && x.porta.ToString() == camera.Porta
                                                                                    && x.ativo);

                                    LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "Evento: " + eventoJson + "}");

                                    EventoController.Add(null, 1, 9, evento.PlateNumber, modulo.modulo, 1, "CAM", 1, DateTime.Now, true, camera);
                                }
                            }
                        }
                    }
                    catch (Exception erro)
                    {
                        LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, "Erro ao processar evento - evento não suportado: Evento - " + response + " --- Exceção - " + erro.Message + " ----- " + erro.StackTrace);
                    }
                }

                // Re-arms with the same buffer, which keeps the chain going. If BeginRead throws,
                // the socket is closed, conectado is cleared and Reconectar runs; a failure while
                // closing also logs and reconnects first.
                if (tcp.Connected)
                {
                    try
                    {
                        tcpStream.BeginRead(data, 0, data.Length, ReadCallback_TCP1, data);
                    }
                    catch (Exception ex)
                    {
                        try
                        {
                            tcp.Close();
                        }
                        catch(Exception ex2)
                        {
                            LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, "Falha ao fechar o socket: " + ex2.Message + " ----- " + ex2.StackTrace, DateTime.Now);
                            LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO, ex);
                            this.Reconectar();
                        }
                        conectado = false;
                        LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, "Falha ao abrir leitura assíncrona: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO, ex);
                        this.Reconectar();
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, "ERRO - Falha ao receber resposta: " + ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO, ex);
                this.Reconectar();
            }
        }

        private void Desconectar()
        {
            // Dropping the flag ends the keep-alive loop at its next check.
            conectado = false;
            try
            {
                // The stream is closed before the client; a failure in either step is only logged.
                tcp.GetStream().Close();
                tcp.Close();
                LogManager.AddLogModuloStatus(camera, Enumeration.ModuloStatus.DESCONECTADO);
            }
            catch (Exception ex)
            {
                LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, "Falha ao encerrar conexão com a câmera Intelbras: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }
        #endregion

        /// <summary>
        /// Reads the found= count first; if the count cannot be parsed, the method logs and returns
        /// null. In count-only mode it logs the count and, when a command is given, reports it as
        /// SUCCESS through the web service in the background, then returns null. Otherwise it
        /// builds one record for each index from 0 to found-1.
        /// </summary>
        public List<TrafficRecord> ParseTrafficListRecord(string dados, bool apenasQuantidade, ComandoModulo comandoModulo)
        {
            int found;
            string resp = dados;
            if (!int.TryParse(Regex.Match(dados, "(?<=found=).+?(?=" + Environment.NewLine + ")").Value, out found))
            {
                LogManager.Add(camera, Enumeration.LogTipo.ERRO, "Não foi possível ler os registros da Câmera");
                return null;
            }

            if (apenasQuantidade)
            {
                // The command's result is the literal prefix followed by the count, so found 37
                // gives "99-37".
                string retorno = "99-" + found;
                LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, found + " dispositivos cadastrados", DateTime.Now);
                if (comandoModulo != null)
                {
                    Task.Factory.StartNew(() =>
                    {
                        try
                        {
                            WSAcessoV3 WSAcesso = new WSAcessoV3();

                            comandoModulo.status = (int)Enumeration.ComandoModuloStatus.SUCESSO;
                            comandoModulo.resultado = retorno;
                            comandoModulo.dt_fim = DateTime.Now;

                            Requisicao req = new Requisicao()
                            {
                                token = GlobalVariables.Token,
                                versao = GlobalVariables.VERSAO,
                                data = DateTime.Now.ToString("s"),
                                usuario = GlobalVariables.PessoaLogada?.pessoa
                            };

                            WSAcesso.atualizaComandoModulo(req, comandoModulo);

                            comandoModulo = null;
                        }
                        catch (Exception ex)
                        {
                            LogManager.Add(camera, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace, DateTime.Now);
                        }
                    });
                }
                return null;
            }

            if (found == 0)
            {
                LogManager.Add(camera, Enumeration.LogTipo.INFORMACAO, "0 registros lidos da Câmera");
                return null;
            }

            List<TrafficRecord> listTrafficRecord = new List<TrafficRecord>();
            // Each field is searched in the whole reply by its records[i].Name= key up to the next
            // Environment.NewLine. For found 2, records[0] and records[1] are read, and a field
            // with no match is left as an empty string.
            for (int i = 0; i < found; i++)
            {
                TrafficRecord trafficRecord = new TrafficRecord();
                trafficRecord.BeginTime = Regex.Match(resp, "(?<=records\\[" + i + "\\].BeginTime=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.CancelTime = Regex.Match(resp, "(?<=records\\[" + i + "\\].CancelTime=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.CardID = Regex.Match(resp, "(?<=records\\[" + i + "\\].CardID=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.CreateTime = Regex.Match(resp, "(?<=records\\[" + i + "\\].CreateTime=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.DepartMent = Regex.Match(resp, "(?<=records\\[" + i + "\\].DepartMent=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.MasterOfCar = Regex.Match(resp, "(?<=records\\[" + i + "\\].MasterOfCar=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.PlateColor = Regex.Match(resp, "(?<=records\\[" + i + "\\].PlateColor=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.PlateNumber = Regex.Match(resp, "(?<=records\\[" + i + "\\].PlateNumber=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.PlateType = Regex.Match(resp, "(?<=records\\[" + i + "\\].PlateType=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.RecNo = Regex.Match(resp, "(?<=records\\[" + i + "\\].RecNo=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.TelephoneNumber = Regex.Match(resp, "(?<=records\\[" + i + "\\].TelephoneNumber=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.VehicleColor = Regex.Match(resp, "(?<=records\\[" + i + "\\].VehicleColor=).+?(?=" + Environment.NewLine + ")").Value;
                trafficRecord.VehicleType = Regex.Match(resp, "(?<=records\\[" + i + "\\].VehicleType=).+?(?=" + Environment.NewLine + ")").Value;
                listTrafficRecord.Add(trafficRecord);
            }

            return listTrafficRecord;
        }

        /// <summary>
        /// Disconnects only while conectado is true.
        /// </summary>
        public void Dispose()
        {
            if (conectado)
                Desconectar();
        }

        /// <summary>
        /// Holds one list entry's fields as the raw text read from the camera; ToString gives the
        /// JSON that GetTrafficListRecord uploads.
        /// </summary>
        public class TrafficRecord
        {
            public string BeginTime { get; set; }
            public string CancelTime { get; set; }
            public string CardID { get; set; }
            public string CreateTime { get; set; }
            public string DepartMent { get; set; }
            public string MasterOfCar { get; set; }
            public string PlateColor { get; set; }
            public string PlateNumber { get; set; }
            public string PlateType { get; set; }
            public string RecNo { get; set; }
            public string TelephoneNumber { get; set; }
            public string VehicleColor { get; set; }
            public string VehicleType { get; set; }

            public override string ToString()
            {
                return JsonConvert.SerializeObject(this);
            }
        }

        /// <summary>
        /// Target for the JSON cut from an event's data= part; of its properties, only PlateNumber
        /// is used in this class.
        /// </summary>
        public class Evento
        {
            public string Name { get; set; }
            public int ObjectID { get; set; }
            public string OpenStrobeState { get; set; }
            public string PlateNumber { get; set; }
            public int Position { get; set; }
        }
    }
}
