/*
 * Starts a self-hosted OWIN web app that listens on port 10057 and serves SignalR. The static flag
 * is set only after a start succeeds, so later calls return at once. A start that throws is only
 * logged and leaves the flag false, so the next call tries again.
 */
using MiveMex.Support;
using Microsoft.AspNet.SignalR;
using Microsoft.Owin.Hosting;
using Owin;
using System;

namespace MiveMex.SignalRCommunication.Hub
{
    public class HubStarter
    {
        private static bool running = false;
        public static void Start()
        {
            if (running)
                return;

            try
            {
                // The * host makes the listener accept requests for any host name on this port.
                var url = "http://*:10057/";

                WebApp.Start(new StartOptions { Urls = { url } },
                builder =>
                {
                    // Sem política CORS: páginas de outros sites não conectam ao hub.
                    builder.UseCors(new Microsoft.Owin.Cors.CorsOptions());
                    builder.MapSignalR("/signalr", new HubConfiguration { EnableJSONP = false, EnableDetailedErrors = true });
                    GlobalHost.Configuration.MaxIncomingWebSocketMessageSize = null; // Unlimited incoming message size.
                    builder.RunSignalR();
                });

                running = true;
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
