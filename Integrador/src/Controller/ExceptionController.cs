/*
 * Catches exceptions that nothing else handled, logs them on this machine and, when an API token
 * can be obtained, posts them to the web API. StartHandleExceptionGlobal subscribes to unobserved
 * task exceptions, WPF dispatcher exceptions and AppDomain unhandled exceptions, and all three
 * handlers lead to HandleException. HandleException logs through LogManager unless the type is
 * EntityException or SocketException. It then either builds a Request and calls postLogErro with
 * the tag INTEGRACAO or INTEGRACAO_CRASH, or appends a line to a text file under LOG_PATH.
 * NotificarWeb follows the same path on a background task with a tag given by the caller. Each
 * call to StartHandleExceptionGlobal adds one more subscription to all three events, and it needs
 * System.Windows.Application.Current to exist.
 */
using Integrador.Controller.Intelbras;
using Integrador.Sincronismo.Models;
using Integrador.Utility;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using DBModelWebServiceParser = Integrador.Utility.DBModelWebServiceParser;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using Request = Integrador.Sincronismo.Models.Request;
using Configuracoes = MiveMex.Configuracoes;

namespace Integrador.Controller
{
    public static class ExceptionController
    {
        /// <summary>
        /// Iniciar tratamento de exceções, deve ser colocado no construtor do MainWindow
        /// </summary>
        public static void StartHandleExceptionGlobal()
        {
            //Exceptions não handled de dentro de chamadas assincronas
            TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
            // Exceptions do dispatcher
            System.Windows.Application.Current.DispatcherUnhandledException += DispatcherUnhandledExceptionHandler;
            //Exceptions não tratadas no domínio da aplicação
            AppDomain.CurrentDomain.UnhandledException += CurrentDomainUnhandledExceptionHandler;
        }


        /// <summary>
        /// Evento DispatcherUnhandledExceptionHandler para tratamento 
        /// global de exceptions no programa
        /// </summary>
        private static void DispatcherUnhandledExceptionHandler(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e)
        {
            // The handling runs on a pool thread, so the dispatcher thread returns at once and is
            // not held up by network calls or file writes.
            Task.Factory.StartNew(() =>
            {
                HandleException(e.Exception);
            });

            //Caso queira que não saia do programa ao ocorrer uma exceção
            //Fixes the application from closing on exception.
            e.Handled = true;
        }

        /// <summary>
        /// Evento AppDomain para tratamento 
        /// global de exceptions no programa
        /// </summary>
        private static void CurrentDomainUnhandledExceptionHandler(object sender, UnhandledExceptionEventArgs e)
        {
            // The crash path runs synchronously and sets exceptionCritica, so the error is posted
            // with the INTEGRACAO_CRASH tag. If ExceptionObject is not an Exception, the cast
            // gives null, and HandleException's catch block writes the resulting error to the text
            // file.
            HandleException(e.ExceptionObject as Exception, true);

            // After the crash is logged, every CT3000 controller that can be found by IP and port
            // is disposed.
            if (GlobalVariables.IntelbrasCt3000Ativo())
            {
                // ToList takes a snapshot, so the loop walks a copy that later changes to
                // listIntelbrasCt3000 do not affect.
                foreach (IntelbrasCt3000 ct3000 in GlobalVariables.listIntelbrasCt3000.ToList())
                {
                    IntelbrasCt3000Controller ct3000Controller = ModuloController.GetIntelbrasCt3000Controller(ct3000.Ip, ct3000.Porta);
                    // GetIntelbrasCt3000Controller can return null for an address with no
                    // registered controller, and that entry is skipped.
                    if (ct3000Controller != null)
                    {
                        ct3000Controller.Dispose();
                    }
                }
            }

            // MainWindow can still be null if the crash happens before the window is assigned, so
            // the tray icon is removed only when a window exists.
            if (GlobalVariables.MainWindow != null)
            {
                GlobalVariables.MainWindow.KillNotifyIcon();
            }
        }

        /// <summary>
        /// Evento para tratamento global se alguma excessão for jogada por 
        /// uma chamada assincrona
        /// </summary>
        private static void TaskScheduler_UnobservedTaskException(object sender, UnobservedTaskExceptionEventArgs e)
        {
            // The exception is handled on another task. SetObserved marks it as observed, so the
            // runtime does not escalate it as an unobserved task exception.
            Task.Factory.StartNew(() =>
            {
                HandleException(e.Exception);
            });
            e.SetObserved();
        }

        /// <summary>
        ///  Método responsável por tratar as exceptions, apenas adicionar nos 
        ///  eventos locais o seguinte comando:  ExceptionController.HandleException(ex);
        /// </summary>
        /// <param name="ex"></param>
        public static void HandleException(Exception ex, bool exceptionCritica = false)
        {
            try
            {
                // The check compares the exact type with !=, so subclasses of EntityException or
                // SocketException are still logged. Only these two exact types skip the LogManager
                // entries.
                if (ex.GetType() != typeof(System.Data.Entity.Core.EntityException) && ex.GetType() != typeof(System.Net.Sockets.SocketException))
                {
                    LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.EXCEPTION, "Exceção tratada pelo metodo global: " + ex.Message + " ---- " + ex.StackTrace);
                    // Only one level of inner exception is logged, as a second entry that also
                    // records the inner type name.
                    if (ex.InnerException != null)
                    {
                        LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.EXCEPTION, $"Exceção tratada pelo metodo global:{ex.InnerException.GetType()} {ex.InnerException.Message} ---- {ex.InnerException.StackTrace}");
                    }
                }

                string tokenapi = null;
                // The token is requested only when the API server answers the connectivity check.
                // Otherwise tokenapi stays null and the local file branch runs.
                if (InternetConnectivity.CheckApiServerConnectionTelnet())
                {
                    tokenapi = SincronizacaoDados.getToken();
                }
               
                if (!string.IsNullOrEmpty(tokenapi))
                {
                    // Two tokens are used: the one from the config file goes in request.token, and
                    // tokenapi is passed to getConfiguracao and postLogErro as separate arguments.
                    string token = Util.ReadFromJsonFile<Configuracoes.Config>(GlobalVariables.CONFIG_PATH).Token;
                    Request request = new Request();
                    request.token = token;
                    request.data = DateTime.Now.ToString();
                    request.configuracao = new System.Collections.Generic.List<ConfigCondominio>();

                    // The cached condominium configuration is used when present. Otherwise it is
                    // fetched, and because tokenapi is passed by ref, getConfiguracao may replace
                    // the token used by the post below.
                    if(GlobalVariables.CONFIGURACAO_CONDOMINIO != null)
                    {
                        request.configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO;
                    }
                    else
                    {
                        request.configuracao = SincronizacaoDados.getConfiguracao(request, ref tokenapi).configCondominio;
                    }

                    // The tag is the only difference between the two posts: INTEGRACAO_CRASH for
                    // the AppDomain handler, INTEGRACAO for every other caller.
                    if (exceptionCritica)
                    {
                        SincronizacaoDados.postLogErro(tokenapi, request, DBModelWebServiceParser.ParseLogErro(ex, "INTEGRACAO_CRASH"));
                    }
                    else
                    {
                        SincronizacaoDados.postLogErro(tokenapi, request, DBModelWebServiceParser.ParseLogErro(ex, "INTEGRACAO"));
                    }
                    
                }
                else
                {
                    // With no token, the LogManager entry still skips EntityException and
                    // SocketException, but the text file line below is written for every exception
                    // type.
                    if (ex.GetType() != typeof(System.Data.Entity.Core.EntityException) && ex.GetType() != typeof(System.Net.Sockets.SocketException))
                    {
                        LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.EXCEPTION, "Não foi possivel obter o token da api para mandar exception para o servidor web: " + ex.Message + " ---- " + ex.StackTrace);

                    }
                    // The file name is appended straight to LOG_PATH, so LOG_PATH must end with a
                    // path separator for the file to land inside that folder.
                    File.AppendAllText(GlobalVariables.LOG_PATH + "Excecao_nao_tratada.txt", string.Format("{0} -> Não foi possivel pegar token da api mas teve um erro ao tratar exceção global: {1} ---- {2} \n", DateTime.Now, ex.Message, ex.StackTrace));
                }
               
            }
            catch (Exception exc)
            {
                // Any failure while logging or posting is recorded here, and the line holds the
                // handling error, not the original exception. An exception thrown by AppendAllText
                // itself goes on to the caller.
                File.AppendAllText(GlobalVariables.LOG_PATH + "Excecao_nao_tratada.txt", string.Format("{0} -> Erro ao tratar exceção global: {1} ---- {2} \n", DateTime.Now, exc.Message, exc.StackTrace));
            }
        }

        /// <summary>
        ///  Método responsável por tratar as exceptions e notificar para a web.
        /// </summary>
        /// <param name="ex"></param>
        /// <param name="msg"></param>
        public static void NotificarWeb(Exception ex, string msg)
        {
            // NotificarWeb returns at once, and the caller never sees a failure; failures reach
            // only the text file at the end of the task.
            Task.Factory.StartNew(() =>
            {
                try
                {
                    if (ex.GetType() != typeof(System.Data.Entity.Core.EntityException) && ex.GetType() != typeof(System.Net.Sockets.SocketException))
                    {
                        LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.EXCEPTION, "Notificando exception para web: " + ex.Message + " ---- " + ex.StackTrace);
                        if (ex.InnerException != null)
                        {
                            LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.EXCEPTION, $"Notificando exception para web:{ex.InnerException.GetType()} {ex.InnerException.Message} ---- {ex.InnerException.StackTrace}");
                        }
                    }
                    // Unlike HandleException, getToken is called without checking connectivity
                    // first.
                    string tokenapi = SincronizacaoDados.getToken();
                    if (!string.IsNullOrEmpty(tokenapi))
                    {
                        string token = Util.ReadFromJsonFile<Configuracoes.Config>(GlobalVariables.CONFIG_PATH).Token;
                        Request request = new Request();
                        request.token = token;
                        request.data = DateTime.Now.ToString();
                        request.configuracao = new System.Collections.Generic.List<ConfigCondominio>();

                        if (GlobalVariables.CONFIGURACAO_CONDOMINIO != null)
                        {
                            request.configuracao = GlobalVariables.CONFIGURACAO_CONDOMINIO;
                        }
                        else
                        {
                            request.configuracao = SincronizacaoDados.getConfiguracao(request, ref tokenapi).configCondominio;
                        }

                        // The caller's msg becomes the tag passed to ParseLogErro.
                        SincronizacaoDados.postLogErro(tokenapi, request, DBModelWebServiceParser.ParseLogErro(ex, msg));
                    }
                    else
                    {
                        // On this path both the log entry and the file line are skipped for
                        // EntityException and SocketException, so those exceptions leave no local
                        // record when no token is available.
                        if (ex.GetType() != typeof(System.Data.Entity.Core.EntityException) && ex.GetType() != typeof(System.Net.Sockets.SocketException))
                        {
                            LogManager.Add(ModuloTipo.INTEGRADOR, Util.GetIPMachine(), LogTipo.EXCEPTION, "Não foi possivel obter o token da api para mandar exception para o servidor web: " + ex.Message + " ---- " + ex.StackTrace);
                            File.AppendAllText(GlobalVariables.LOG_PATH + "Excecao_nao_tratada.txt", $"{DateTime.Now} -> Erro ao notificar exceção : {ex.Message} ---- {ex.StackTrace} \n");
                        }
                    }
                }
                catch (Exception exc)
                {
                    File.AppendAllText(GlobalVariables.LOG_PATH + "Excecao_nao_tratada.txt", $"{DateTime.Now} -> Erro ao tratar notificacao web: {exc.Message} ---- {exc.StackTrace} \n");
                }
            });

        }
    }
}
