using MiveMex.Controller.ForAcesso;
using MiveMex.Enumeration;
using MiveMex.Support;
using System;
using System.Threading;
using Xunit;
using ForAcessoModulo = MiveMex.Model.Modulo.ForAcesso.ForAcesso;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class ForAcessoControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        private static ForAcessoController.Visita Registrar(ForAcessoController controller, string tag)
        {
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);
            var waitManager = new WaitManager(ref handle, 1000);
            return controller.CadastrarVisitante("12345678900", "Entregas SA", new[] { 1, 2 }, 101, "JOAO DA SILVA", "SSP", "1234567", tag,
                "oc-1", DateTime.Now.AddHours(4), "Fiat Uno", "ABC1D23", null, 0, ref waitManager);
        }

        // A visit is registered with the tag handed to the visitor; the server then reports that tag in
        // use, and the tag that was never handed out as invalid.
        [Fact]
        public void VisitaRegistradaDeixaTagEmUso()
        {
            using (var servidor = new StandInForAcesso("portaria", "s3nha", "CARD-77", "CARD-78"))
            {
                var controller = new ForAcessoController(new ForAcessoModulo("127.0.0.1", servidor.Port.ToString(), 1, "portaria", "s3nha"));
                Assert.Equal(ForAcessoIdentificacaoStatus.LIVRE, controller.ConsultaIdentificacaoPost("CARD-77"));

                var visita = Registrar(controller, "CARD-77");

                Assert.NotNull(visita);
                Assert.Equal("1", visita.vita_ID);
                Assert.Equal("JOAO DA SILVA", (string)servidor.Visitas["CARD-77"]["nome"]);
                Assert.Equal("101", (string)servidor.Visitas["CARD-77"]["matriculaVisitado"]);
                Assert.Equal(ForAcessoIdentificacaoStatus.EM_USO, controller.ConsultaIdentificacaoPost("CARD-77"));
                Assert.Equal(ForAcessoIdentificacaoStatus.INVALIDA, controller.ConsultaIdentificacaoPost("NAO-EXISTE"));
            }
        }

        // With a wrong password the server grants no token: nothing is registered and the tag stays free.
        [Fact]
        public void SenhaErradaNaoRegistraVisita()
        {
            using (var servidor = new StandInForAcesso("portaria", "s3nha", "CARD-77"))
            {
                var controller = new ForAcessoController(new ForAcessoModulo("127.0.0.1", servidor.Port.ToString(), 1, "portaria", "errada"));
                Assert.Null(controller.TokenPost());
                Assert.Null(Registrar(controller, "CARD-77"));
                Assert.Empty(servidor.Visitas);
            }
        }
    }
}
