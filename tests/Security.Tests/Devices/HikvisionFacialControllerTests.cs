using Integrador.Controller.Hikvision;
using MiveMex.Model.Modulo.Hikvision;
using System;
using System.Linq;
using System.Reflection;
using System.ServiceModel.Web;
using IntegradorVDSControlIdService;
using Xunit;

namespace Security.Tests.Devices
{
    public class HikvisionFacialControllerTests
    {
        // 35 users registered on the terminal (one of them a pre-registered visitor with a card) are all
        // read back through the terminal's paged search (30 a page), with their type and card count; a
        // card for a user the terminal doesn't have is refused, and a removed user is gone with its card.
        [Fact]
        public void UsuariosCadastradosSaoLidosPorPaginas()
        {
            using (var terminal = new StandInHikvision())
            {
                var controller = new HikvisionFacialController(new HikvisionFacial("127.0.0.1", terminal.Port.ToString(), false, 9, "admin", "senha", "127.0.0.1", 2845, 19));
                for (int i = 1; i <= 35; i++)
                {
                    Assert.True(controller.SetUpUserInfoRecord((5000000 + i).ToString(), "Pessoa " + i, DateTime.Now, DateTime.Now.AddDays(1), null, i, 0, null, pre_cadastrado: i == 35));
                }
                Assert.True(controller.CadastrarCartao("5000035", "A1B2C3D4", false));
                Assert.False(controller.CadastrarCartao("5999999", "FFEE0011", false));

                var usuarios = controller.LerUsuarios();

                Assert.Equal(35, usuarios.Count);
                var visitante = usuarios.Single(u => u.employeeNo == "5000035");
                Assert.Equal("blackList", visitante.userType);
                Assert.Equal(1, visitante.numOfCard);
                Assert.Equal("normal", usuarios.Single(u => u.employeeNo == "5000001").userType);

                Assert.True(controller.ApagarDispositivosEUsuario("5000035"));
                Assert.Equal(34, controller.LerUsuarios().Count);
                Assert.Empty(terminal.Cartoes);
            }
        }

        // The terminal is pointed at the service's HikvisionService/AccessControllerEvent (the path that
        // records its events and answers its online checks), on the module's server address and port;
        // a visitor's credential (999) is written as a visitor and a group-1599 one can't pass.
        [Fact]
        public void TerminalPostaNoServicoEVisitanteEhMarcado()
        {
            using (var terminal = new StandInHikvision())
            {
                var controller = new HikvisionFacialController(new HikvisionFacial("127.0.0.1", terminal.Port.ToString(), false, 9, "admin", "senha", "127.0.0.1", 2845, 19));

                controller.SetUpHostEvento();

                var operacao = typeof(IHikvisionService).GetMethod(nameof(IHikvisionService.AccessControllerEvent)).GetCustomAttribute<WebInvokeAttribute>();
                Assert.Contains("<url>/HikvisionService" + operacao.UriTemplate + "</url>", terminal.HostEventos);
                Assert.Contains("<portNo>2845</portNo>", terminal.HostEventos);
                Assert.Equal("127.0.0.1", controller.GetIpHostEvento());

                Assert.True(controller.SetUpUserInfoRecord("7001", "Visitante", null, null, null, 1, 999, 12));
                Assert.True(controller.SetUpUserInfoRecord("7002", "Morador", null, null, null, 2, 0, 12));
                Assert.True(controller.SetUpUserInfoRecord("7003", "Aguardando", null, null, null, 3, 999, 1599));
                Assert.Equal("visitor", (string)terminal.Usuarios["7001"]["userType"]);
                Assert.Equal("normal", (string)terminal.Usuarios["7002"]["userType"]);
                Assert.Equal("blackList", (string)terminal.Usuarios["7003"]["userType"]);
            }
        }
    }
}
