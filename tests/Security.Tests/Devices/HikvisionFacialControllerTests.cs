using Integrador.Controller.Hikvision;
using MiveMex.Model.Modulo.Hikvision;
using System;
using System.Linq;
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
    }
}
