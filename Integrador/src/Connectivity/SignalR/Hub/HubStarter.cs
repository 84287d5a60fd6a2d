/*
 * Starts a self-hosted OWIN web server that carries the SignalR hubs and, when its folder exists,
 * a static web panel under /painel. Start guards against a second launch with a static flag. The
 * flag is set only after WebApp.Start returns, so a failed start leaves it false and a later call
 * tries again. Startup errors are logged and swallowed rather than thrown to the caller. The
 * nested pipeline module logs each exception raised while a client invokes a hub method.
 */
using MiveMex.Support;
using Integrador.Utility;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Microsoft.Owin.Hosting;
using Microsoft.Owin.StaticFiles;
using Microsoft.Owin;
using Owin;
using System;
using System.IO;
using Microsoft.Owin.FileSystems;
using Microsoft.Owin.StaticFiles.ContentTypes;
using Microsoft.Owin.Cors;

namespace Integrador.Connectivity.SignalR.Hub
{
    public class HubStarter
    {
        /// <summary>
        /// True once the server has started in this process; it is never reset, so the server is
        /// started at most once per process.
        /// </summary>
        private static bool running = false;

        public static void Start(string url = "http://*:10057/")
        {
            
            // This log entry comes before the running check, so every call writes it, even when
            // the server is already up.
            LogManager.Add(MiveMex.Enumeration.ModuloTipo.Catraca, Util.GetIPMachine(), MiveMex.Enumeration.LogTipo.INFORMACAO, "Iniciando SignalR servidor");
            if (running)
                return;
            try
            {
                // The module is added to the global hub pipeline before the server starts, so
                // errors from the first hub invocation onward are logged.
                GlobalHost.HubPipeline.AddModule(new ErrorHandlingPipelineModule());

                var options = new StartOptions { Urls = { url } };

                // Inicia o servidor Owin: suportar SignalR (/signalr) e serve o painel estático em /painel
                WebApp.Start(options, builder =>
                {
                    // Sem política CORS: o painel, servido aqui em /painel, tem a origem do próprio hub; páginas de outros sites não conectam
                    builder.UseCors(new CorsOptions());

                    var projectRoot = AppDomain.CurrentDomain.BaseDirectory;
                    // The panel path is resolved from the application base directory. For example,
                    // a base of C:\App\ gives C:\App\TotemTv\Painel.
                    var panelFolder = Path.Combine(projectRoot, "TotemTv", "Painel");

                    if (!Directory.Exists(panelFolder))
                    {
                        // A missing folder is only logged. The pipeline still gets CORS and
                        // SignalR, just without the panel.
                        LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERROR, "Pasta do painel nao encontrada, painel web nao sera servido: " + panelFolder);
                    }

                    // UseFileServer é registrado antes de MapSignalR/RunSignalR.
                    if (Directory.Exists(panelFolder))
                    {
                        var fileExtensionProvider = new FileExtensionContentTypeProvider();
                        // The static file middleware does not serve files whose extension has no
                        // content-type mapping, so .woff2 fonts need this entry to be returned.
                        fileExtensionProvider.Mappings[".woff2"] = "font/woff2";
                        // EnableDefaultFiles lets a request for /painel/ return the folder's
                        // default document, such as index.html.
                        builder.UseFileServer(new FileServerOptions
                        {
                            RequestPath = new PathString("/painel"),
                            FileSystem = new PhysicalFileSystem(panelFolder),
                            EnableDefaultFiles = true,
                            StaticFileOptions = { ContentTypeProvider = fileExtensionProvider }
                        });
                    }

                                // Mapear rotas do SignalR e configurar a aplicação
                                builder.MapSignalR("/signalr", new HubConfiguration
                                {
                                    EnableJSONP = false,
                                    EnableDetailedErrors = true
                                });
                                // Setting this to null removes SignalR's size limit on incoming
                                // WebSocket messages.
                                GlobalHost.Configuration.MaxIncomingWebSocketMessageSize = null;
                    builder.RunSignalR();
                });

                // This line is reached only if WebApp.Start did not throw.
                running = true;
            }
            catch (Exception ex)
            {
                // The exception stops here, so the caller cannot tell that startup failed. running
                // stays false.
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERROR, ex.Message + " ----- " + ex.StackTrace);
            }
        }

        public class ErrorHandlingPipelineModule : HubPipelineModule
        {
            protected override void OnIncomingError(ExceptionContext exceptionContext, IHubIncomingInvokerContext invokerContext)
            {
                // Logs the top-level message and, when present, the first inner exception's
                // message. Deeper nested exceptions are not logged. The base call then keeps
                // SignalR's default error handling.
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERROR, "=> Exception " + exceptionContext.Error.Message);
                if (exceptionContext.Error.InnerException != null)
                {
                    LogManager.Add(null, MiveMex.Enumeration.LogTipo.ERROR, "=> Inner Exception " + exceptionContext.Error.InnerException.Message);
                }
                base.OnIncomingError(exceptionContext, invokerContext);
            }
        }
    }
}
