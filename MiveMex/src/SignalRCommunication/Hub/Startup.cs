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
                app.UseCors(CorsOptions.AllowAll);
                app.MapSignalR();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, Enumeration.LogTipo.EXCECAO, ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
