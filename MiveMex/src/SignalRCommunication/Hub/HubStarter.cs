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
                var url = "http://*:10057/";

                WebApp.Start(new StartOptions { Urls = { url } },
                builder =>
                {
                    builder.UseCors(Microsoft.Owin.Cors.CorsOptions.AllowAll);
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
