using Integrador.Controller.Intelbras;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests.Devices
{
    public class IntelbrasFacialControllerTests
    {
        // 105 users written to the terminal (each a record with a RecNo) are all read back through the
        // terminal's search, page by page; a user's record is found again by its id and by its card, its
        // card apart from the user id counts as a card serial, and a card number already used is refused.
        [Fact]
        public void UsuariosGravadosSaoLidosDeVolta()
        {
            using (var terminal = new StandInIntelbrasFacial())
            {
                var controller = new IntelbrasFacialController(new IntelbrasFacial("127.0.0.1", terminal.Port.ToString(), 13, "admin", "senha", false, "127.0.0.1", 2845, ModuloModeloIntelbras.FACIAL_INTELBRAS));
                EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);
                var wait = new WaitManager(ref handle, 1000);
                for (int i = 1; i <= 105; i++)
                {
                    var userId = (5000000 + i).ToString();
                    Assert.Equal(i, controller.CreateUser(userId, "0", "Pessoa " + i, i == 7 ? "CAFE0007" : userId, ref wait, "", DateTime.Now, DateTime.Now.AddDays(1)));
                }
                Assert.Null(controller.CreateUser("5000999", "0", "Outra", "CAFE0007", ref wait, "", null, null));

                var usuarios = controller.GetAllUsers();
                Assert.Equal(105, usuarios.Count);
                Assert.Equal("Pessoa 42", usuarios.Single(u => u.UserID == "5000042").CardName);

                Assert.Equal("7", controller.GetUserInfo("5000007", false).RecNo);
                Assert.Equal("7", controller.GetRecnoByCard("CAFE0007"));
                Assert.True(controller.BuscarCartaoFromUser("5000007").HasCardSerial());
                Assert.Equal("CAFE0007", controller.BuscarCartaoFromUser("5000007").GetCardSerial().Single().CardNo);
                Assert.False(controller.BuscarCartaoFromUser("5000008").HasCardSerial());
            }
        }
    }
}
