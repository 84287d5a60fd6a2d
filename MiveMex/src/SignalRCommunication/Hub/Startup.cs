/*
 * Sets up OWIN by putting CORS middleware with default options ahead of SignalR, which is mapped
 * at its default /signalr path. An exception during setup is logged instead of propagated.
 */
using MiveMex.SignalRCommunication.Hub;
using MiveMex.Support;
using Microsoft.Owin;
using Microsoft.Owin.Cors;
using Owin;
using System;

namespace MiveMex.SignalRCommunication.Hub
{
    public class Startup
    {
        public void Configuration(IAppBuilder app)
        {
            try
            {
                // Sem política CORS: páginas de outros sites não conectam ao hub.
                app.UseCors(new CorsOptions());
                app.MapSignalR();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
