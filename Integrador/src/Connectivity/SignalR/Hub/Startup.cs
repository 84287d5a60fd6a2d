/*
 * Sets up the OWIN pipeline by adding the CORS middleware and then mapping the SignalR hubs onto
 * it.
 */
using MiveMex.Enumeration;
using MiveMex.Support;
using Microsoft.Owin.Builder;
using Microsoft.Owin.Cors;
using Owin;
using System;

namespace Integrador.Connectivity.SignalR.Hub
{
    public class Startup
    {
        public void Configuration(AppBuilder app)
        {
            try
            {
                // No CORS policy: pages of other sites cannot reach the hub.
                app.UseCors(new CorsOptions());
                app.MapSignalR();
            }
            catch (Exception ex)
            {
                // If either call throws, the error is only logged and SignalR may be left
                // unmapped.
                LogManager.Add(null, LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
