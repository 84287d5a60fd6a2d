using System.IO.Pipes;
using System.Reflection;
using Integrador.Connectivity;
using MiveMex.NamedPipeModels;
using Newtonsoft.Json;

namespace Security.Tests.Service
{
    /// <summary>
    /// O lado do integrador no pipe "IntegradorPipeComunicacao", como o PipeServer o atende. O PipeServer pede ao
    /// Windows a identidade do dono do pipe, que o Mono não tem: os testes abrem o pipe sem ela e seguem pelo despacho.
    /// </summary>
    internal static class PipeDoIntegrador
    {
        /// <summary>Espera o serviço, manda a chave e lê a mensagem dele.</summary>
        public static Mensagem Receber(NamedPipeServerStream pipe, out StreamString ss)
        {
            pipe.WaitForConnection();
            ss = new StreamString(pipe);
            ss.WriteString(Integrador.GlobalVariables.CHAVE_NAMED_PIPES);
            return JsonConvert.DeserializeObject<Mensagem>(ss.ReadString());
        }

        /// <summary>O despacho (privado) do PipeServer para a mensagem; ss responde ao serviço, quando ele espera resposta.</summary>
        public static void Despachar(Mensagem mensagem, StreamString ss = null)
        {
            typeof(PipeServer).GetMethod("TratarMensagem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { mensagem, ss });
        }
    }
}
