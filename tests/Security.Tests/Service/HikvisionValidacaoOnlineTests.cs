using System;
using System.Collections.Generic;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using Integrador.Connectivity;
using Integrador.Controller.Hikvision;
using IntegradorVDSControlIdService;
using IntegradorVDSControlIdService.Support;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo.Hikvision;
using MiveMex.NamedPipeModels;
using Security.Tests.Devices;
using Xunit;

namespace Security.Tests.Service
{
    /// <summary>
    /// Um terminal Hikvision em validação online posta cada cartão lido em HikvisionService/AccessControllerEvent;
    /// o serviço decide (AcessoController.AutorizarAcesso) e manda a decisão pelo pipe ao integrador, cujo
    /// PipeServer a entrega ao HikvisionFacialController do módulo, que responde ao terminal (remoteCheck).
    /// </summary>
    [Collection("Banco de dados")]
    public class HikvisionValidacaoOnlineTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        /// <summary>
        /// Joins every log description with newlines, so a timed-out wait shows what the service
        /// wrote.
        /// </summary>
        private static string Logs()
        {
            using (var db = new IntegradorDbContext()) return string.Join("\n", db.Log.Select(x => x.descricao).ToList());
        }

        // O cartão de um grupo que a saída deixa passar é liberado; o de um grupo sem permissão é recusado
        // (o motivo fica no log como NEGADO); as duas passagens ficam como eventos do módulo.
        [Fact]
        public void CartaoLidoEmValidacaoOnlineEhDecididoPeloServicoERespondidoAoTerminal()
        {
            using (var terminal = new StandInHikvision())
            {
                // Seeds the test condominium with the card credential type and the Hikvision
                // facial module type before the rows below refer to them.
                Security.Tests.DB.CondominioDeTeste.Semear(new[] { (int)CredencialTipo.Cartao }, (int)MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL);
                using (var db = new IntegradorDbContext())
                {
                    db.Modulo.Add(new Modulo { modulo = 12, condominio_id = 1, nome = "Facial", ip = "127.0.0.1", porta = terminal.Port, modulo_tipo_id = (int)MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL, validacao_online = true, ativo = true, dt_insert = DateTime.Now });
                    db.Receptor.Add(new Receptor { receptor = 1, modulo_id = 12, receptor_numero = 1, receptor_tipo = "FC", ativo = true });
                    db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 1, receptor_id = 1, numero = 1, direcao = "E", nome = "Portaria", ativo = true });
                    db.Grupo.Add(new Grupo { grupo = 1, condominio_id = 1, nome = "Moradores", ativo = true });
                    db.Grupo.Add(new Grupo { grupo = 2, condominio_id = 1, nome = "Prestadores", ativo = true });
                    // Only group 1 is linked to exit 1: card A1B2C3D4 (group 1) should pass and
                    // FFEE0011 (group 2) should be refused.
                    db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 1, receptor_saida_id = 1, grupo_id = 1 });
                    db.Dispositivo.Add(new Dispositivo { condominio_id = 1, tipo_id = (int)CredencialTipo.Cartao, serial = "A1B2C3D4", grupo_id = 1, ativo = true, dt_insert = DateTime.Now });
                    db.Dispositivo.Add(new Dispositivo { condominio_id = 1, tipo_id = (int)CredencialTipo.Cartao, serial = "FFEE0011", grupo_id = 2, ativo = true, dt_insert = DateTime.Now });
                    db.SaveChanges();
                }
                // Makes condominium 1 the only visible one for the code that reads this global.
                MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };
                // Kept so finally can put the integrator's own controllers back for later tests.
                var listaOriginal = Integrador.GlobalVariables.listHikvisionFacialController;
                Integrador.GlobalVariables.listHikvisionFacialController = new List<HikvisionFacialController>
                {
                    new HikvisionFacialController(new HikvisionFacial("127.0.0.1", terminal.Port.ToString(), true, 12, "admin", "senha", "127.0.0.1", 2845, 19))
                };
                // Message types the pipe task has seen. The test thread also reads them for the
                // failure text.
                var recebidas = new List<string>();
                // Declared outside the task so finally can dispose a pipe still waiting for a
                // client if the test fails.
                NamedPipeServerStream pipe = null;
                try
                {
                    // O integrador atende as duas decisões que o serviço lhe manda (e o que outro teste ainda
                    // tente mandar, que ele não despacha).
                    var integrador = Task.Run(() =>
                    {
                        // Stops after two release decisions, or after six messages in all. For
                        // example, two stray messages from other tests plus the two decisions make
                        // four, which is still under the cap.
                        for (int i = 0; i < 6 && recebidas.Count(x => x == "LiberarAcessoOnlineHikvision") < 2; i++)
                        {
                            Mensagem mensagem;
                            // Sob o Mono o pipe aceita conexões enquanto existe: fecha antes do despacho.
                            using (pipe = new NamedPipeServerStream("IntegradorPipeComunicacao", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                                mensagem = PipeDoIntegrador.Receber(pipe, out _);
                            // The lock guards the list against the string.Join that builds the
                            // failure message on the test thread.
                            lock (recebidas) recebidas.Add(mensagem.tipo);
                            // Only release decisions are dispatched. Any other message is recorded
                            // and dropped.
                            if (mensagem.tipo == "LiberarAcessoOnlineHikvision")
                                PipeDoIntegrador.Despachar(mensagem);
                        }
                    });

                    // Hosts the service on its own thread with the RawContentTypeMapper from the
                    // service's support code as the binding's mapper.
                    HostNoMono.Servico(typeof(HikvisionService), typeof(IHikvisionService), "HikvisionService/", (cliente, endereco) =>
                    {
                        foreach (var (cartao, serialNo) in new[] { ("A1B2C3D4", 17), ("FFEE0011", 18) })
                        {
                            var evento = "{\"ipAddress\":\"127.0.0.1\",\"eventType\":\"AccessControllerEvent\",\"AccessControllerEvent\":{\"majorEventType\":5,\"subEventType\":1,"
                                + "\"cardNo\":\"" + cartao + "\",\"serialNo\":" + serialNo + ",\"remoteCheck\":true}}";
                            Assert.True(cliente.PostAsync(new Uri(endereco, "AccessControllerEvent"), new StringContent(evento, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
                        }
                    }, new WebHttpBinding { ContentTypeMapper = new RawContentTypeMapper() });
                    // Waits up to 30 seconds for the pipe task to see both decisions. On timeout
                    // the message lists the types received and the logs.
                    Assert.True(integrador.Wait(30000), "o integrador não recebeu as decisões do serviço: " + string.Join(", ", recebidas) + "\n" + Logs());
                }
                finally
                {
                    // um pipe ainda à espera (o teste falhou) ocuparia o nome para os testes seguintes
                    pipe?.Dispose();
                    Integrador.GlobalVariables.listHikvisionFacialController = listaOriginal;
                }

                var respostas = terminal.RemoteChecks.ToDictionary(x => (int)x["serialNo"], x => (string)x["checkResult"]);
                Assert.Equal("success", respostas[17]);
                Assert.Equal("failed", respostas[18]);
                using (var db = new IntegradorDbContext())
                {
                    // The group 2 card's refusal must be logged as NEGADO with the
                    // group-permission reason.
                    Assert.Contains(db.Log.Where(x => x.log_tipo == (int)MiveMex.Enumeration.LogTipo.NEGADO).Select(x => x.descricao).ToList(), x => x.StartsWith("Grupo da credencial sem permissão"));
                    // Both passages are recorded for module 12, allowed and refused alike. Sorting
                    // makes the check independent of arrival order.
                    Assert.Equal(new[] { "A1B2C3D4", "FFEE0011" }, db.Evento.Where(x => x.modulo == 12).Select(x => x.serial).OrderBy(x => x).ToList());
                }
            }
        }
    }
}
