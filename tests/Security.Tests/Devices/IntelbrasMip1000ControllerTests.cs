using MiveMex.Controller.Intelbras;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.Intelbras;
using MiveMex.Support;
using System;
using System.Linq;
using System.Threading;
using Xunit;

namespace Security.Tests.Devices
{
    // The controller records each write's outcome in the database, and the module reconciliation reads
    // the modules from it: an empty database of its own.
    [Collection("Banco de dados")]
    public class IntelbrasMip1000ControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>, IDisposable
    {
        // stopped after each test, so that no controller left reconnecting logs into the next class's database
        private readonly System.Collections.Generic.List<IntelbrasMip1000Controller> controllers = new System.Collections.Generic.List<IntelbrasMip1000Controller>();

        public void Dispose()
        {
            controllers.ForEach(c => c.Dispose());
        }

        public IntelbrasMip1000ControllerTests(Security.Tests.DB.BancoVazio banco)
        {
            // migrated before the MIP's replies are logged to it, so the receive thread is not held up
            using (var db = new MiveMex.DB.IntegradorDbContext())
                db.Database.Initialize(false);
        }

        private static WaitManager NovoWait()
        {
            EventWaitHandle handle = new EventWaitHandle(false, EventResetMode.ManualReset);
            return new WaitManager(ref handle, 10000);
        }

        private IntelbrasMip1000Controller Conectar(StandInMip1000 mip)
        {
            var controller = new IntelbrasMip1000Controller(new IntelbrasMip1000("127.0.0.1", mip.Port.ToString(), 7, "admin", "123456"));
            controllers.Add(controller);
            controller.Conectar();
            // OnConnect logs in, syncs, then waits 3 s before the event polling starts
            Assert.True(StandInTcpDevice.WaitFor(() => controller.Conectado && mip.LoginAceito, 10000), "no login at the MIP");
            Thread.Sleep(3500);
            // the user and tag counts of the sync give the new record's id
            var sincronismo = NovoWait();
            controller.VerificarSincronismo(ref sincronismo);
            Assert.True(sincronismo.Wait(), "the MIP did not answer the sync");
            return controller;
        }

        private IntelbrasMip1000Controller.Usuario GravarELer(string senha)
        {
            using (var mip = new StandInMip1000("admin", "123456"))
            {
                mip.Usuarios[1] = StandInMip1000.Registro(1, "JOSE", "A1", "11");
                mip.Usuarios[2] = StandInMip1000.Registro(2, "ANA", "A1", "12");
                var controller = Conectar(mip);

                var wait = NovoWait();
                controller.ManutenirUsuarioAlterar(FlagMip1000.INCLUIR_RECURSO, 0, "MARIA SOUZA", "B2", "101", 1, 3, ref wait, senha, 0);
                // the controller releases the wait when the MIP's answer to the write has arrived
                Assert.True(wait.Wait(), "the MIP did not answer the write");
                Assert.True(mip.Usuarios.ContainsKey(3), "the user was not written");

                var leitura = NovoWait();
                var relacao = controller.LerDispositivos(ref leitura, false);
                Assert.Equal(new[] { 1, 2, 3 }, relacao.listUsuario.Select(u => u.id).OrderBy(x => x).ToArray());
                return relacao.listUsuario.Single(u => u.id == 3);
            }
        }

        // A user written to the MIP 1000 (the next id after its sync) is read back with its name, block,
        // apartment, category and numeric password.
        [Fact]
        public void UsuarioGravadoEhLidoDeVolta()
        {
            var usuario = GravarELer("4321");
            Assert.Equal("MARIA SOUZA", usuario.nome);
            Assert.Equal("B2", usuario.bloco.TrimEnd('\0'));
            Assert.Equal("101", usuario.apto.TrimEnd('\0'));
            Assert.Equal(3, usuario.categoria);
            Assert.True(usuario.statusUser);
            Assert.Equal("00-00-10-E1", usuario.senhaSecundaria);
        }

        // A tag looked up right after a tag was written is read as a lookup: the MIP's record gives its code,
        // instead of the answer being taken for a second write.
        [Fact]
        public void TagBuscadaAposAGravacaoEhLida()
        {
            using (var mip = new StandInMip1000("admin", "123456"))
            {
                var controller = Conectar(mip);
                var wait = NovoWait();
                controller.ManutenirTagAlterar(FlagMip1000.INCLUIR_RECURSO, 0, 1, "c0ffee", 0, ref wait);
                Assert.True(wait.Wait(), "the MIP did not answer the write");

                var busca = NovoWait();
                controller.BuscarDispositivos(1, ref busca, "tag");
                Assert.True(busca.Wait(), "the MIP did not answer the lookup");
                Assert.True(controller.existeDispositivo);
                Assert.Equal("c0ffee", controller.serialDispositivo);
            }
        }

        // After the connection drops and is made again, the MIP is polled for events once a second, as before
        // the drop, not once more per reconnection.
        [Fact]
        public void ReconexaoNaoDuplicaALeituraDeEventos()
        {
            using (var mip = new StandInMip1000("admin", "123456"))
            {
                Conectar(mip);
                mip.Derrubar();
                // OnConnect of the new connection waits 3 s before it polls
                Thread.Sleep(5000);
                int antes = mip.PedidosDeEvento;
                Thread.Sleep(4000);
                Assert.InRange(mip.PedidosDeEvento - antes, 3, 5);
            }
        }

        // A MIP 1000 module that is no longer active in the database is removed by the module reconciliation,
        // and its controller stops polling the panel.
        [Fact]
        public void ModuloDesativadoParaOControlador()
        {
            var (condominio, relacionados) = (Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID);
            using (var mip = new StandInMip1000("admin", "123456"))
            {
                var controller = Conectar(mip);
                Integrador.GlobalVariables.listIntelbrasMip1000 = new System.Collections.Generic.List<IntelbrasMip1000> { controller.GetMip1000() };
                Integrador.GlobalVariables.listIntelbrasMip1000Controller = new System.Collections.Generic.List<IntelbrasMip1000Controller> { controller };
                (Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID) = (987654, null);
                try
                {
                    Integrador.Controller.ModuloController.ConfigurarModulos();
                    Assert.Empty(Integrador.GlobalVariables.listIntelbrasMip1000);
                    Assert.Empty(Integrador.GlobalVariables.listIntelbrasMip1000Controller);
                    Thread.Sleep(1500);
                    int antes = mip.PedidosDeEvento;
                    Thread.Sleep(3000);
                    Assert.Equal(antes, mip.PedidosDeEvento);
                }
                finally
                {
                    (Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID) = (condominio, relacionados);
                }
            }
        }

        // A MIP that refuses the sync makes the read of its records give up, instead of hanging the caller.
        [Fact]
        public void SincronismoRecusadoNaoPrendeALeitura()
        {
            using (var mip = new StandInMip1000("admin", "123456") { FlagSincronismo = 11 })
            {
                var controller = Conectar(mip);
                var leitura = System.Threading.Tasks.Task.Run(() => controller.VerificarEBuscar("tag"));
                Assert.True(leitura.Wait(15000), "the read hangs on the refused sync");
            }
        }
    }
}
