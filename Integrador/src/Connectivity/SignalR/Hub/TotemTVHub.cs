/*
 * Broadcasts queue-update and TV-refresh notifications to all clients connected to this SignalR
 * hub. In service mode a queue update is not broadcast here: it is serialized to JSON and sent on
 * a background task through a named pipe, but only after the pipe server sends the shared key.
 * Failures are logged rather than thrown.
 */
using MiveMex;
using MiveMex.NamedPipeModels;
using MiveMex.Support;
using Microsoft.AspNet.SignalR;
using Microsoft.AspNet.SignalR.Hubs;
using Newtonsoft.Json;
using System;
using System.IO.Pipes;
using System.Security.Principal;
using System.Threading.Tasks;

namespace Integrador.Connectivity.SignalR.Hub
{
    [HubName("TotemTVHub")]
    public class TotemTVHub : Microsoft.AspNet.SignalR.Hub
    {
        /// <summary>
        /// GlobalVariables.IS_SERVICE picks the route; in service mode the call returns at once
        /// because the pipe work runs on a thread-pool task.
        /// </summary>
        public static void VisitaFilaAtualizada(int visitanteIdLocal)
        {
            if (GlobalVariables.IS_SERVICE)
            {
                Task.Run(() => EnviarVisitaFilaAtualizadaPorPipe(visitanteIdLocal));
            }
            else
            {
                VisitaFilaAtualizadaLocal(visitanteIdLocal);
            }
        }

        public static void VisitaFilaAtualizadaLocal(int visitanteIdLocal)
        {
            try
            {
                // Static methods run outside a hub invocation, so clients are reached through the
                // hub context from GlobalHost.
                var context = GlobalHost.ConnectionManager.GetHubContext<TotemTVHub>();
                // The proxy is dynamic, so VisitanteAprovado is resolved at run time as the
                // client-side callback name.
                dynamic all = context.Clients.All;
                all.VisitanteAprovado(visitanteIdLocal);
            }
            catch (Exception ex)
            {
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
        private static void EnviarVisitaFilaAtualizadaPorPipe(int visitanteIdLocal)
        {
            try
            {
                string dataString = JsonConvert.SerializeObject(new Mensagem()
                {
                    tipo = "VisitaFilaAtualizada",
                    parametro = new MiveMex.NamedPipeModels.VisitaFilaAtualizada() { VisitanteIdLocal = visitanteIdLocal },
                });
                using (NamedPipeClientStream client = new NamedPipeClientStream(".", "IntegradorPipeComunicacao", PipeDirection.InOut, PipeOptions.Asynchronous, TokenImpersonationLevel.Impersonation))
                {
                    // Waits up to 5000 ms for the server; a timeout throws and is logged below.
                    client.Connect(5000);
                    StreamString ss = new StreamString(client);
                    // The server writes first, and its string must equal the shared key before any
                    // data is written.
                    if (ss.ReadString() == GlobalVariables.CHAVE_NAMED_PIPES)
                    {
                        ss.WriteString(dataString);
                        var res = ss.ReadString();
                    }
                    else
                    {
                        LogManager.Add(null, MiveMex.Enumeration.LogTipo.Alerta, "TotemTVHub - Não foi possível validar o servidor do NamedPipe");
                    }
                }
            }
            catch (Exception ex)
            {
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, "TotemTVHub - Erro ao enviar VisitaFilaAtualizada via NamedPipes: " + ex.Message + " ----- " + ex.StackTrace);
            }
        }
        public static void AtualizarTv()
        {
            try
            {
                var context = GlobalHost.ConnectionManager.GetHubContext<TotemTVHub>();
                dynamic all = context.Clients.All;
                all.AtualizarTv();
            }
            catch (Exception ex)
            {
                LogManager.Add(null, MiveMex.Enumeration.LogTipo.Erro, ex.Message + " ----- " + ex.StackTrace);
            }
        }
    }
}
