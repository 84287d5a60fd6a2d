using System;
using System.IO.Pipes;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Integrador.Connectivity;
using Integrador.Connectivity.SignalR.Hub;
using Integrador.Controller;
using Integrador.Sincronismo.Models;
using IntegradorVDSControlIdService;
using IntegradorVDSControlIdService.NamedPipes;
using Microsoft.AspNet.SignalR.Client;
using MiveMex.DB;
using MiveMex.NamedPipeModels;
using Newtonsoft.Json;
using Security.Tests.DB;
using Security.Tests.Devices;
using Security.Tests.Service;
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
        private static readonly int porta = StandInHttp.PortaLivre();

        public IntegradorHubTests(BancoVazio banco)
        {
            // Sobe uma vez por processo; as chamadas seguintes não fazem nada.
            HubStarter.Start($"http://127.0.0.1:{porta}/");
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

        // Uma página de outro site aberta num navegador desta máquina não recebe do hub permissão CORS: o
        // navegador não a deixa ler o negotiate e ela não conecta. O hub segue respondendo.
        [Fact]
        public void PaginaDeOutraOrigemNaoRecebePermissaoCorsDoHub()
        {
            using (var cliente = new HttpClient())
            {
                var pedido = new HttpRequestMessage(HttpMethod.Get, $"http://127.0.0.1:{porta}/signalr/negotiate?clientProtocol=1.5&connectionData=" + Uri.EscapeDataString("[{\"name\":\"integradorhub\"}]"));
                pedido.Headers.Add("Origin", "http://pagina.qualquer");

                var resposta = cliente.SendAsync(pedido).Result;

                Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
                Assert.False(resposta.Headers.Contains("Access-Control-Allow-Origin"));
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

                PipeDoIntegrador.Despachar(mensagem);

                Assert.True(recebido.Task.Wait(15000), "o cartão não identificado não chegou ao cliente");
                Assert.Equal(Tuple.Create((int)MiveMex.Enumeration.TipoDispositivo.CARTAO, "00123456789"), recebido.Task.Result);
            }
        }

        // Um comando da web para um ZKTeco fica na fila do integrador como ModuloController o põe; o
        // serviço o busca pelo pipe ao atender o terminal (BuscarComandos) e o põe na fila do terminal.
        [Fact]
        public void ComandoDeZktecoNaFilaChegaAoServicoPeloPipe()
        {
            using (var db = new IntegradorDbContext())
            {
                if (!db.ModuloTipo.Any(x => x.modulo_tipo == 203))
                    db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo(203, "ZKTeco", null));
                db.Modulo.Add(new MiveMex.DB.Model.Modulo { modulo = 9203, condominio_id = 1, nome = "ZKTeco portaria", ip = "127.0.0.1", porta = 8081, modulo_tipo_id = 203, ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
            }
            var terminal = new ZkTecoRegistro("SN-9203", "1", "127.0.0.1", new Integrador.Model.Zkteco(MiveMex.Enumeration.ModuloTipo.ZKTECO, "127.0.0.1", "8081", 9203));
            OperacoesZkteco.listZkTeco.Add(terminal);
            ModuloController.ListComandosServico.Add(Tuple.Create(9203, new ComandoModulo { ica_comando_modulo = 55, ica_modulo = 9203, ica_comando = "SD" }));
            try
            {
                using (var integrador = new NamedPipeServerStream("IntegradorPipeComunicacao", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                {
                    var atendimento = Task.Run(() =>
                    {
                        var mensagem = PipeDoIntegrador.Receber(integrador, out var ss);
                        PipeDoIntegrador.Despachar(mensagem, ss);
                    });

                    PipeClient.Start(".", JsonConvert.SerializeObject(new Mensagem { tipo = "BuscarComandos", parametro = 9203 }));
                    Assert.True(atendimento.Wait(30000), "o integrador não atendeu o serviço");
                }

                var operacao = OperacoesZkteco.ListUltimoComando.Single(x => x != null && x.device_zkTeco == terminal);
                Assert.Equal(ComandoZkteco.LER_CARTOES, operacao.operacao);
                Assert.Equal(55, ((ComandoModulo)operacao.object_command).ica_comando_modulo);
                Assert.DoesNotContain(ModuloController.ListComandosServico, x => x.Item1 == 9203);
            }
            finally
            {
                OperacoesZkteco.ListUltimoComando.RemoveAll(x => x != null && x.device_zkTeco == terminal);
                OperacoesZkteco.listZkTeco.Remove(terminal);
                ModuloController.ListComandosServico.RemoveAll(x => x.Item1 == 9203);
            }
        }
    }
}
