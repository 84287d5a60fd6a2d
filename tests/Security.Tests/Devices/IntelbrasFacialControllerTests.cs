using Integrador.Controller.Intelbras;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using System.ServiceModel.Web;
using System.Threading;
using IntegradorVDSControlIdService;
using Xunit;

namespace Security.Tests.Devices
{
    public class IntelbrasFacialControllerTests
    {
        // 105 users written to the terminal (each a record with a RecNo) are all read back through the
        // terminal's search, page by page; a user's record is found again by its id and by its card, its
        // card apart from the user id counts as a card serial, and a card number already used is refused
        // with the HTTP 400 that the writer's handler expects.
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
                var recusa = Assert.Throws<WebException>(() => controller.CreateUser("5000999", "0", "Outra", "CAFE0007", ref wait, "", null, null));
                Assert.Contains("400", recusa.Message);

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

        // The terminal uploads its events to the service's IntelbrasService/IntelbrasBioTEvent on the
        // module's server address, and a user is removed by the RecNo its callers keep (not its UserID).
        [Fact]
        public void TerminalPostaNoServicoEUsuarioRemovidoPeloRecNo()
        {
            using (var terminal = new StandInIntelbrasFacial())
            {
                var controller = new IntelbrasFacialController(new IntelbrasFacial("127.0.0.1", terminal.Port.ToString(), 13, "admin", "senha", false, "127.0.0.1", 2845, ModuloModeloIntelbras.FACIAL_INTELBRAS));

                Assert.True(controller.ConfigurarServicoEvento());
                var operacao = typeof(IIntelbrasService).GetMethod(nameof(IIntelbrasService.EventoFacialBioT)).GetCustomAttribute<WebInvokeAttribute>();
                Assert.Equal("/IntelbrasService" + operacao.UriTemplate, terminal.Config["PictureHttpUpload.UploadServerList[0].Uploadpath"]);
                Assert.Equal("127.0.0.1", terminal.Config["PictureHttpUpload.UploadServerList[0].Address"]);
                Assert.Equal("2845", terminal.Config["PictureHttpUpload.UploadServerList[0].Port"]);

                EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);
                var wait = new WaitManager(ref handle, 1000);
                var recNo = controller.CreateUser("5000001", "0", "Pessoa 1", "5000001", ref wait, "", null, null);
                Assert.Equal(2, controller.CreateUser("5000002", "0", "Pessoa 2", "5000002", ref wait, "", null, null));

                Assert.True(controller.DeleteUser(recNo.ToString()));

                Assert.Null(controller.GetUserInfo("5000001", false));
                Assert.Equal("2", controller.GetUserInfo("5000002", false).RecNo);
            }
        }
    }
}
