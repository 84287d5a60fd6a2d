using MiveMex.Controller.ControlId;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.ControlId;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using Xunit;

namespace Security.Tests.Devices
{
    [Collection("Banco de dados")]
    public class ControlIdControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        // Listing the users of a terminal that no longer answers gives no list instead of throwing.
        [Fact]
        public void ListaDeUsuariosDeTerminalInacessivelEhNula()
        {
            var livre = new TcpListener(IPAddress.Loopback, 0);
            livre.Start();
            int porta = ((IPEndPoint)livre.LocalEndpoint).Port;
            livre.Stop();
            var controller = new ControlIdController(new ControladoraControlId("127.0.0.1", porta.ToString(), false, 1, "127.0.0.1", 2845, "admin", "admin", ControlIdModelo.IDFACE));
            // the address Conectar gives the terminal before its login fails
            typeof(ControlIdController).GetField("urlDevice", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(controller, "http://127.0.0.1:" + porta + "/");

            Assert.Null(controller.getListaUsuarios());
        }
    }
}
