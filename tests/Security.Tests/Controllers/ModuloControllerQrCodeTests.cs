/*
 * Seeds two server modules on this machine's address, each with one QR receptor and its active
 * outputs, then calls ModuloController.ConfigurarModulos against the process-wide GlobalVariables
 * to check that it makes one QR reader controller per output and that a repeat call adds none.
 * Once every reader has made its first connection attempt, the first module is set inactive in the
 * database, and a third run must leave only the second module's reader. The test saves the globals
 * it rewrites and restores them in finally, after setting each reader's server inactive.
 */
using System;
using System.Linq;
using System.Net;
using System.Reflection;
using Integrador.Controller;
using Integrador.Controller.COMControllers;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo;
using Security.Tests.DB;
using Xunit;

namespace Security.Tests.Controllers
{
    /// <summary>
    /// xUnit runs the classes of one collection one after another, so no other class in "Banco de
    /// dados" touches the database or these globals during this test.
    /// </summary>
    [Collection("Banco de dados")]
    public class ModuloControllerQrCodeTests : IClassFixture<BancoVazio>
    {
        // A configuração dos módulos abre um leitor por saída QR ativa de cada módulo servidor desta máquina (dois
        // no primeiro, um no segundo), e configurar de novo não abre outros; desativado o primeiro módulo, os seus
        // dois leitores são fechados e o do segundo fica.
        [Fact]
        public void ConfigurarModulosAbreUmLeitorPorSaidaQr()
        {
            // The first address DNS gives for this host; storing it as each module's ip makes both
            // modules servers of this machine.
            string ip = Dns.GetHostEntry(Dns.GetHostName()).AddressList.First().ToString();
            // Seeds the test condominium with no device types and the server module type;
            // condominium 1 below refers to these rows.
            CondominioDeTeste.Semear(new int[0], (int)MiveMex.Enumeration.ModuloTipo.SERVIDOR);
            using (var db = new IntegradorDbContext())
            {
                // Module 21 gets outputs 1 and 2 and module 22 gets output 3, so three readers are
                // expected; the receptor id reuses the module number, which is how each output's
                // receptor_id finds its receptor.
                foreach (var (modulo, saidas) in new[] { (21, new[] { 1, 2 }), (22, new[] { 3 }) })
                {
                    // The port is 9000 plus the module number, giving 9021 and 9022.
                    var servidor = db.Modulo.Add(new Modulo { modulo = modulo, condominio_id = 1, ip = ip, porta = 9000 + modulo, modulo_tipo_id = (int)MiveMex.Enumeration.ModuloTipo.SERVIDOR, ativo = true, dt_insert = DateTime.Now });
                    db.Receptor.Add(new Receptor { receptor = modulo, modulo_id = modulo, modulo = servidor, receptor_numero = 1, receptor_tipo = "QR", ativo = true });
                    foreach (var numero in saidas)
                        db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = numero, receptor_id = modulo, numero = numero, nome = "QR " + numero, ativo = true });
                }
                db.SaveChanges();
            }
            // Saves all six globals that the configuration reads or fills, so that finally can
            // restore them even if an assertion fails.
            var (conectar, condominio, relacionados, servidores, leitores, leitor) = (Integrador.GlobalVariables.Conectar_equipamentos, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID, Integrador.GlobalVariables.listQrCode, Integrador.GlobalVariables.listQrCodeController, Integrador.GlobalVariables.QrCodeController);
            (Integrador.GlobalVariables.Conectar_equipamentos, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID) = (true, 1, null);
            (Integrador.GlobalVariables.listQrCode, Integrador.GlobalVariables.listQrCodeController, Integrador.GlobalVariables.QrCodeController) = (null, null, null);
            try
            {
                ModuloController.ConfigurarModulos();
                // A second run that opened readers again would leave six entries here instead of
                // three.
                ModuloController.ConfigurarModulos();

                // Ordering makes the check independent of the order the readers were created; 21
                // appears twice, once per output.
                Assert.Equal(new[] { 21, 21, 22 }, Integrador.GlobalVariables.listQrCodeController.Select(x => x.GetServidor().ModuloId).OrderBy(x => x));

                // Fechar um leitor pede a porta que a sua primeira tentativa de conexão cria.
                var porta = typeof(QRCodeController).GetField("serialPort", BindingFlags.NonPublic | BindingFlags.Instance);
                // WaitFor polls the condition and returns false if some reader's private
                // serialPort is still null when it gives up.
                Assert.True(Security.Tests.Devices.StandInTcpDevice.WaitFor(() => Integrador.GlobalVariables.listQrCodeController.All(x => porta.GetValue(x) != null)));
                using (var db = new IntegradorDbContext())
                {
                    // The change is made in the database, so the next run has to notice the
                    // deactivation by reading the base.
                    db.Modulo.Single(x => x.modulo == 21).ativo = false;
                    db.SaveChanges();
                }
                // After this run the two controllers of module 21 are gone from the list and the
                // one of module 22 remains.
                ModuloController.ConfigurarModulos();

                Assert.Equal(new[] { 22 }, Integrador.GlobalVariables.listQrCodeController.Select(x => x.GetServidor().ModuloId));
            }
            finally
            {
                // Ativo em falso encerra o laço de reconexão de cada leitor.
                foreach (var aberto in Integrador.GlobalVariables.listQrCodeController ?? new System.Collections.Generic.List<QRCodeController>())
                    aberto.GetServidor().Ativo = false;
                (Integrador.GlobalVariables.Conectar_equipamentos, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID) = (conectar, condominio, relacionados);
                (Integrador.GlobalVariables.listQrCode, Integrador.GlobalVariables.listQrCodeController, Integrador.GlobalVariables.QrCodeController) = (servidores, leitores, leitor);
            }
        }
    }
}
