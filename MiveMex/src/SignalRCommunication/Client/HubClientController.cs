/*
 * Keeps one shared SignalR connection to the IntegradorHub at port 10057 of
 * GlobalVariables.Ip_servidor and wraps each server method in a blocking static call. Every
 * wrapper first calls Connect, which returns the cached proxy or builds a new connection; when no
 * proxy comes back or the call throws, the wrapper logs and returns null, 0 or nothing. When the
 * connection closes or fails to start, Reconnect runs a single background thread that calls
 * Connect once a minute until it succeeds. Messages pushed by the server are handed on to
 * GlobalVariables.formHome or to the local IntegradorHub.
 */
using MiveMex.DB.Model;
using MiveMex.Model;
using MiveMex.Model.Modulo;
using MiveMex.Support;
using Microsoft.AspNet.SignalR.Client;
using System;
using System.Drawing;
using System.Threading;

namespace MiveMex.SignalRCommunication.Client
{
    public class HubClientController
    {
        static HubConnection connection;
        static IHubProxy hub;

        /// <summary>
        /// True while the reconnect thread runs. It keeps a second reconnect thread from starting
        /// and makes Connect refuse every caller except threadReconexao.
        /// </summary>
        static bool reconectando;
        /// <summary>
        /// Set only after Start completes and cleared in Connection_Closed. The reconnect loop ends
        /// when it becomes true.
        /// </summary>
        static bool conectado;
        static Thread threadReconexao;

        public static IHubProxy Connect()
        {
            try
            {
                // While no reconnect is running, every caller reuses the same proxy and no new
                // connection is made.
                if (hub != null && !reconectando) { return hub; }
                // During a reconnect only the reconnect thread may build a connection. Other
                // callers get null and log their own error.
                if (reconectando && Thread.CurrentThread != threadReconexao) { return null; }
                
                // The old connection is unhooked before it is disposed, so its Closed event cannot
                // start another reconnect.
                if (connection != null)
                {
                    connection.Closed -= Connection_Closed;
                    connection.Dispose();
                }
                connection = new HubConnection("http://" + GlobalVariables.Ip_servidor + ":10057/");
                // A new proxy is made for each connection, so the handlers below are registered
                // again on every reconnect and before Start is called.
                hub = connection.CreateHubProxy("IntegradorHub");

                hub.On("AcessoAutorizacao", (int? autorizacaoAcesso, int? dispositivo, int? visitante) => {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Recebendo autorização");

                    Util.AcessoAutorizacao(GlobalVariables.formHome, autorizacaoAcesso, dispositivo, visitante);
                });

                hub.On("BiometriaCapturada", (long user_id, string image64) => {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Biometria capturada");

                    Util.InvokeIfRequired(GlobalVariables.formHome, () => {
                        GlobalVariables.formHome.BiometriaCapturada(user_id, image64);
                    });
                });

                hub.On("CartaoNaoIdentificado", (int tipo, string serial) => {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Cartão não identificado");

                    Util.InvokeIfRequired(GlobalVariables.formHome, () => {
                        // The int is cast to TipoDispositivo without a range check, so a value
                        // outside the enum passes through unchanged.
                        GlobalVariables.formHome.CartaoNaoIdentificado((Enumeration.TipoDispositivo)tipo, serial);
                    });
                });

                hub.On("TocarSomEvento", () => {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "Som de evento");
                    Integrador.Connectivity.SignalR.Hub.IntegradorHub.TocarSomEvento();
                });

                // Blocks the caller until the connection starts. A failure surfaces as an
                // exception that the catch below handles.
                connection.Start().Wait();

                // Closed is subscribed only after a successful start, so a failed start is handled
                // only by the catch.
                connection.Closed += Connection_Closed;

                conectado = true;

                LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "SignalR - Conexão realizada");

                return hub;
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);

                // Inside the reconnect thread this call returns at once, because reconectando is
                // already set. The thread's own loop then retries.
                Reconnect();
            }

            return null;
        }

        static async void Connection_Closed()
        {
            LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "SignalR - Conexão fechada");

            conectado = false;

            Reconnect();
        }

        static void Reconnect()
        {
            // Only the first caller starts a reconnect. Later calls return until the thread clears
            // the flag.
            if (reconectando) { return; }
            reconectando = true;

            // reconectando is set before Stop, so a Closed event raised during Stop reaches
            // Reconnect and returns at once.
            connection.Stop();

            connection.Closed -= Connection_Closed;

            // For example, if the server is down for three minutes, each failed Connect is
            // followed by a 60000 ms sleep, and roughly the fourth try succeeds, sets conectado
            // and ends the loop.
            threadReconexao = new Thread(() =>
            {
                do
                {
                    LogManager.Add(null, Enumeration.LogTipo.INFORMACAO, "SignalR - Tentando reconectar");
                    Connect();
                    if (!conectado) { Thread.Sleep(60000); }
                } while (!conectado);

                reconectando = false;
            });
            // As a background thread it does not keep the process alive when the application
            // exits.
            threadReconexao.IsBackground = true;
            threadReconexao.Start();
        }

        public static void AcionarBotaoVirtual(BotaoVirtual botaoVirtual)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro no acionamento de botão virtual - Não foi possível conectar ao servidor");
                    return;
                }

                // Wait blocks until the server finishes the call. A server error arrives wrapped
                // in the exception that the catch logs.
                hub.Invoke("AcionarBotaoVirtual", botaoVirtual).Wait();
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        public static void SalvarImagemString64(string nome, string imagemString64)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro ao salvar imagem - Não foi possível conectar ao servidor");
                    return;
                }

                // The whole image string goes in one hub call, and the caller blocks until the
                // server has handled it.
                hub.Invoke("SalvarImagemString64", nome, imagemString64).Wait();
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        public static void CadastrarDispositivo(Dispositivo dispositivo)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro no cadastramento de dispositivo - Não foi possível conectar ao servidor");
                    return;
                }

                // The Dispositivo object is serialized by the SignalR client and sent as the
                // single argument.
                hub.Invoke("CadastrarDispositivo", dispositivo).Wait();
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        public static BiometriaControlId GetTemplateControlId(byte[] imageBuf, uint width, uint height)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro na geração de template de biometria ControlId - Não foi possível conectar ao servidor");
                    return null;
                }

                // The server builds the template from the raw buffer, and the caller blocks until
                // it returns.
                var tarefa = hub.Invoke<BiometriaControlId>("GetTemplateControlId", imageBuf, width, height);
                tarefa.Wait();

                var biometriaControlId = tarefa.Result;
                // The image is rebuilt locally from the same buffer rather than sent back by the
                // server. If the server returns null, this line throws and the method returns
                // null.
                biometriaControlId.DigitalImage = Util.ImageBufferToBitmap(imageBuf, width, height);

                return biometriaControlId;
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }

            return null;
        }

        public static int MatchTemplates(byte[] template1, byte[] template2)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro na comparação de templates da ControlId - Não foi possível conectar ao servidor");
                    // 0 is returned both when there is no connection and when the call fails, so
                    // callers cannot tell these cases from a real result of 0.
                    return 0;
                }

                var tarefa = hub.Invoke<int>("MatchTemplates", template1, template2);
                tarefa.Wait();

                return tarefa.Result;
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }

            return 0;
        }

        public static void TocarSomEvento()
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro ao tocar som de evento");
                    return;
                }

                // Sends the sound request to the server. The server-to-client TocarSomEvento
                // handler registered in Connect is a separate path that plays it locally.
                hub.Invoke("TocarSomEvento").Wait();
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        public static void BiometriaCapturada(long user_id, string templateImage64)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro após capturar biometria - Não foi possível conectar ao servidor");
                    return;
                }

                // Forwards the user id and image string to the server as they are, with no check
                // on either value.
                hub.Invoke("BiometriaCapturada", user_id, templateImage64).Wait();
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        public static void CartaoNaoIdentificado(int tipo, string serial)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro ao enviar cartão não identificado - Não foi possível conectar ao servidor");
                    return;
                }

                // tipo is sent as a plain int, the same form the CartaoNaoIdentificado handler in
                // Connect receives and casts back.
                hub.Invoke("CartaoNaoIdentificado", tipo, serial).Wait();
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }
        }

        public static string CapturarBiometria(Enumeration.ModuloTipo moduloTipo, int moduloId, int fingerprintId, long idCapturaBiometria)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro ao capturar biometria - Não foi possível conectar ao servidor");
                    return null;
                }

                // moduloTipo is sent as its int value. The returned string is whatever the server
                // produces, or null on any failure.
                var tarefa = hub.Invoke<string>("CapturarBiometria", (int)moduloTipo, moduloId, fingerprintId, idCapturaBiometria);
                tarefa.Wait();

                return tarefa.Result;
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }

            return null;
        }

        public static Bitmap CapturarFacial(Enumeration.ModuloTipo moduloTipo, int moduloId)
        {
            try
            {
                var hub = Connect();

                if (hub == null)
                {
                    LogManager.Add(null, Enumeration.LogTipo.ERRO, "SignalR - Erro ao capturar facial - Não foi possível conectar ao servidor");
                    return null;
                }

                // The Bitmap result is built from the server's reply. Any failure in the call or
                // in building the Bitmap leads to a null return.
                var tarefa = hub.Invoke<Bitmap>("CapturarFacial", (int)moduloTipo, moduloId);
                tarefa.Wait();

                return tarefa.Result;
            }
            catch (Exception e)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, e.Message + " ----- " + e.StackTrace);
            }

            return null;
        }
    }
}
