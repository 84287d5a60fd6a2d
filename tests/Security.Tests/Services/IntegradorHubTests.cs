using System;
using System.IO.Pipes;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using Integrador.Connectivity;
using Integrador.Connectivity.SignalR.Hub;
using Microsoft.AspNet.SignalR.Client;
using MiveMex.NamedPipeModels;
using Newtonsoft.Json;
using Security.Tests.DB;
using Xunit;

namespace Security.Tests.Services
{
    /// <summary>
    /// O hub da rede local como o programa o sobe (HubStarter), numa porta livre desta máquina, e um
    /// cliente SignalR ligado a "IntegradorHub" que escuta os nomes que o HubClientController escuta.
    /// Os testes mudam GlobalVariables.SERVIDOR e gravam logs na base: rodam na coleção da base.
    /// </summary>
    [Collection("Banco de dados")]
    public class IntegradorHubTests : IClassFixture<BancoVazio>
    {
        private static readonly int porta = PortaLivre();

        public IntegradorHubTests(BancoVazio banco)
        {
            // Sobe uma vez por processo; as chamadas seguintes não fazem nada.
            HubStarter.Start($"http://127.0.0.1:{porta}/");
        }

        private static int PortaLivre()
        {
            var ouvinte = new TcpListener(IPAddress.Loopback, 0);
            ouvinte.Start();
            int livre = ((IPEndPoint)ouvinte.LocalEndpoint).Port;
            ouvinte.Stop();
            return livre;
        }

        private static HubConnection Conectar(Action<IHubProxy> escutar)
        {
            var conexao = new HubConnection($"http://127.0.0.1:{porta}/");
            escutar(conexao.CreateHubProxy("IntegradorHub"));
            Assert.True(conexao.Start().Wait(30000), "o cliente não conectou ao hub");
            return conexao;
        }

        // O servidor avisa os clients de um pré-cadastro; o client o recebe sob "EventoPreCadastro".
        [Fact]
        public void PreCadastroChegaAoClienteSobONomeQueEleEscuta()
        {
            var recebido = new TaskCompletionSource<Tuple<int, int>>();
            using (Conectar(hub => hub.On<int, int>("EventoPreCadastro", (visitante, saida) => recebido.TrySetResult(Tuple.Create(visitante, saida)))))
            {
                Integrador.GlobalVariables.SERVIDOR = true;
                try
                {
                    IntegradorHub.EventoPreCadastro(42, 7);
                }
                finally
                {
                    Integrador.GlobalVariables.SERVIDOR = false;
                }

                Assert.True(recebido.Task.Wait(15000), "o pré-cadastro não chegou ao cliente");
                Assert.Equal(Tuple.Create(42, 7), recebido.Task.Result);
            }
        }

        // O serviço manda pelo pipe o serial de um cartão que nenhum dispositivo tem (como
        // ControlIdService o envia); o despacho do PipeServer o repassa ao hub, que avisa os clients.
        [Fact]
        public void CartaoNaoIdentificadoDoServicoPassaPeloPipeAteOsClientes()
        {
            string enviado = JsonConvert.SerializeObject(new Mensagem { tipo = "CartaoNaoIdentificado", parametro = "00123456789" });
            var recebido = new TaskCompletionSource<Tuple<int, string>>();
            using (Conectar(hub => hub.On<int, string>("CartaoNaoIdentificado", (tipo, serial) => recebido.TrySetResult(Tuple.Create(tipo, serial)))))
            using (var servico = new AnonymousPipeServerStream(PipeDirection.Out))
            using (var integrador = new AnonymousPipeClientStream(PipeDirection.In, servico.ClientSafePipeHandle))
            {
                var escrita = Task.Run(() => new StreamString(servico).WriteString(enviado));
                var mensagem = JsonConvert.DeserializeObject<Mensagem>(new StreamString(integrador).ReadString());
                escrita.Wait();

                typeof(PipeServer).GetMethod("TratarMensagem", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { mensagem, null });

                Assert.True(recebido.Task.Wait(15000), "o cartão não identificado não chegou ao cliente");
                Assert.Equal(Tuple.Create((int)MiveMex.Enumeration.TipoDispositivo.CARTAO, "00123456789"), recebido.Task.Result);
            }
        }
    }
}
