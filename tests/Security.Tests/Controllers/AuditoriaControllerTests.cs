/*
 * Tests the audit steps of AuditoriaController that compare the credentials the system stores for
 * a module with those read from the device. It calls the controller's private static methods
 * through reflection. Comparar chains GetDispFromSystem, GetListEscrita and GetDispOrfao into the
 * list to write and the list to delete. NovoModulo, NovoMorador and NovoCartao seed the shared
 * test database that those steps read. The last test drives ExecutarEscritaEDelecao against a
 * StandInIntelbrasFacial terminal to delete an orphan user. The class belongs to the "Banco de
 * dados" collection, so xUnit runs it one test at a time alongside the other database tests.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Integrador.Controller;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using Security.Tests.DB;
using Xunit;
using ModuloTipo = MiveMex.Enumeration.ModuloTipo;
using DispositivoDevice = Integrador.Controller.AuditoriaController.DispositivoDevice;
using DispositivoAuditoria = Integrador.Controller.AuditoriaController.DispositivoAuditoria;

namespace Security.Tests.Controllers
{
    [Collection("Banco de dados")]
    public class AuditoriaControllerTests : IClassFixture<BancoVazio>
    {
        /// <summary>
        /// Database.Initialize(false) runs Entity Framework's initializer only if it has not yet
        /// run in this app domain, so the schema exists before the helpers add rows.
        /// </summary>
        public AuditoriaControllerTests(BancoVazio banco)
        {
            using (var db = new IntegradorDbContext())
            {
                db.Database.Initialize(false);
            }
        }

        /// <summary>
        /// Looks up a private static method of AuditoriaController by name. A renamed method leaves
        /// GetMethod null and fails only at run time, and an exception thrown inside the method
        /// arrives wrapped in TargetInvocationException.
        /// </summary>
        private static object Privado(string metodo, params object[] argumentos)
        {
            return typeof(AuditoriaController).GetMethod(metodo, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, argumentos);
        }

        /// <summary>
        /// Os passos de Auditar depois da leitura do equipamento (que, na controladora Intelbras, passa pela
        /// biblioteca nativa sem substituto aqui): o que o sistema guarda, o que falta escrever e o que sobra.
        /// </summary>
        private static (List<DispositivoAuditoria> cadastro, List<DispositivoDevice> exclusao) Comparar(Modulo modulo, List<DispositivoDevice> equipamento)
        {
            // The system list is read first because both later steps take it; the argument orders
            // differ, (sistema, equipamento, tipo) for GetListEscrita and (tipo, sistema,
            // equipamento) for GetDispOrfao.
            var sistema = (List<DispositivoAuditoria>)Privado("GetDispFromSystem", modulo);
            var cadastro = (List<DispositivoAuditoria>)Privado("GetListEscrita", sistema, equipamento, modulo.modulo_tipo_id.Value);
            var exclusao = (List<DispositivoDevice>)Privado("GetDispOrfao", modulo.modulo_tipo_id.Value, sistema, equipamento);
            return (cadastro, exclusao);
        }

        private static Modulo NovoModulo(IntegradorDbContext db, int modulo, ModuloTipo tipo)
        {
            // The module type row is added only when absent, so two modules of one type do not add
            // it twice.
            if (!db.ModuloTipo.Any(x => x.modulo_tipo == (int)tipo))
                db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo((int)tipo, tipo.ToString(), null));
            var novo = new Modulo { modulo = modulo, condominio_id = 1, nome = "M" + modulo, ip = "127.0.0.1", modulo_tipo_id = (int)tipo, ativo = true };
            db.Modulo.Add(novo);
            // Saved at once so that the module's id_local, which NovoCartao links cards to, is
            // available.
            db.SaveChanges();
            return novo;
        }

        private static Dispositivo NovoCartao(IntegradorDbContext db, Modulo modulo, int moradorIdLocal, string serial, long deviceId, int status, TipoDispositivo tipo = TipoDispositivo.Tag, byte[] digital = null)
        {
            var cartao = new Dispositivo { condominio_id = 1, tipo_id = (int)tipo, serial = serial, device_id = deviceId, morador_id_local = moradorIdLocal, fingerprint1 = digital, ativo = true, dt_insert = DateTime.Now };
            db.Dispositivo.Add(cartao);
            // The first save gives the card its id_local, which the DispositivoModulo row below
            // needs.
            db.SaveChanges();
            // The module link carries the caller's status; equipamento_dispositivo_id is 900 plus
            // deviceId, so a deviceId of 7 gives 907.
            db.DispositivoModulo.Add(new DispositivoModulo { dispositivo_id_local = cartao.id_local, modulo_id = modulo.modulo, modulo_id_local = modulo.id_local, equipamento_dispositivo_id = 900 + (int)deviceId, status = status, ultima_operacao = "I", dt_insert = DateTime.Now });
            db.SaveChanges();
            return cartao;
        }

        private static int NovoMorador(IntegradorDbContext db, int morador)
        {
            // Seeds the condominium with the Tag and Biometria device types that NovoCartao uses.
            CondominioDeTeste.Semear(new[] { (int)TipoDispositivo.Tag, (int)TipoDispositivo.Biometria });
            var novo = new Morador { morador = morador, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
            db.Morador.Add(novo);
            db.SaveChanges();
            // The returned id_local is what NovoCartao stores as morador_id_local.
            return novo.id_local;
        }

        /// <summary>
        /// A controladora Intelbras conhece cada cartão pelo pin que a escrita lhe deu (o device_id): com os
        /// mesmos cartões nos dois lados, a auditoria não apaga nem reescreve nenhum.
        /// </summary>
        [Fact]
        public void AuditoriaDeCredIntelbrasComCartoesIguaisNaoMudaNada()
        {
            Modulo modulo;
            using (var db = new IntegradorDbContext())
            {
                modulo = NovoModulo(db, 100, ModuloTipo.CredIntelbras);
                var morador = NovoMorador(db, 1);
                // Both cards are on the module with status 2 and device_id 7 and 8, the same pins
                // the device list below reports.
                NovoCartao(db, modulo, morador, "00ab12", 7, 2);
                NovoCartao(db, modulo, morador, "00ab13", 8, 2);
            }
            // Como GetDispFromDevice lê a controladora: o pin é o usuário e o identificador do cartão.
            var equipamento = new[] { ("00ab12", "7"), ("00ab13", "8") }.Select(c => new DispositivoDevice
            {
                ativo = true, nome = c.Item1, serial = c.Item1, user_id = c.Item2, identificador_equipamento_id = long.Parse(c.Item2), tipo_id = (int)TipoDispositivo.Tag
            }).ToList();

            // Serials and pins agree one for one, so nothing is left to write and nothing is
            // orphaned.
            var (cadastro, exclusao) = Comparar(modulo, equipamento);

            Assert.Empty(exclusao);
            Assert.Empty(cadastro);
        }

        /// <summary>
        /// O lado do sistema: o usuário da pessoa sem módulo é o do equipamento, que nada apaga; a linha de status 4 fica fora; a credencial de quem ainda não tem usuário no
        /// módulo (sem MoradorModulo) vai para a escrita sem derrubar a auditoria; no COM5R a digital guardada
        /// acompanha a credencial.
        /// </summary>
        [Fact]
        public void SistemaDeixaStatus4ForaGravaSemUsuarioEAnexaDigital()
        {
            Modulo controlId, com5r;
            string usuario;
            using (var db = new IntegradorDbContext())
            {
                controlId = NovoModulo(db, 40, ModuloTipo.ControlliD);
                var ana = NovoMorador(db, 2);
                var bruno = NovoMorador(db, 3);
                // Gives ana a ControlId user, and GerarId returns the user id that the device row
                // below carries; bruno gets no such user.
                MiveMex.DB.Repository.DispositivoControlIdRepository.Add(ana, 2, null, null, 1, null);
                usuario = MiveMex.DB.Repository.DispositivoControlIdRepository.GerarId(ana, null, 1, null);
                // ana's aa01 has status 2 and her aa02 status 4; bruno's bb01 has status 1.
                NovoCartao(db, controlId, ana, "aa01", 11, 2);
                NovoCartao(db, controlId, ana, "aa02", 12, 4);
                NovoCartao(db, controlId, bruno, "bb01", 13, 1);
                com5r = NovoModulo(db, 90, ModuloTipo.IntelbrasBiometriaCom5R);
                // The biometric credential on the COM5R module keeps the fingerprint bytes 1, 2, 3
                // in fingerprint1.
                NovoCartao(db, com5r, ana, "d1", 14, 2, TipoDispositivo.Biometria, new byte[] { 1, 2, 3 });
            }
            // The device holds only aa01, under ana's user id, so ana's user appears on both
            // sides.
            var equipamento = new List<DispositivoDevice> { new DispositivoDevice { user_id = usuario, serial = "aa01", tipo_id = (int)TipoDispositivo.Tag } };

            var (cadastro, exclusao) = Comparar(controlId, equipamento);

            Assert.Empty(exclusao);
            // aa01 is already on the device and aa02 has status 4, so only bruno's bb01 remains to
            // be written.
            Assert.Equal(new[] { "bb01" }, cadastro.Select(x => x.serial));
            var digital = Assert.Single((List<DispositivoAuditoria>)Privado("GetDispFromSystem", com5r));
            // The stored bytes come back Base64-encoded: 1, 2, 3 gives "AQID".
            Assert.Equal(Convert.ToBase64String(new byte[] { 1, 2, 3 }), digital.str_finger_print_template);
        }

        // O usuário órfão do facial Intelbras Bio é apagado pelo seu RecNo, lido pelo UserID; o
        // usuário "1" (RecNo 2), que o sistema mantém, fica no equipamento.
        [Fact]
        public void FacialIntelbrasApagaUsuarioOrfaoPeloRecNo()
        {
            using (var terminal = new Security.Tests.Devices.StandInIntelbrasFacial())
            {
                // A Bio model facial at the local port of the StandInIntelbrasFacial terminal.
                var facial = new MiveMex.Model.Modulo.Intelbras.IntelbrasFacial("127.0.0.1", terminal.Port.ToString(), 13, "admin", "senha", false, "127.0.0.1", 2845, ModuloModeloIntelbras.Bio);
                var controller = new Integrador.Controller.Intelbras.IntelbrasFacialController(facial);
                // CreateUser takes a WaitManager by ref; here it is built on a manual-reset handle
                // that starts unsignaled.
                var handle = new System.Threading.EventWaitHandle(false, System.Threading.EventResetMode.ManualReset);
                var wait = new MiveMex.Support.WaitManager(ref handle, 1000);
                // User "2" is created before user "1", and that order decides which RecNo each
                // user gets on the terminal.
                controller.CreateUser("2", "0", "Orfao", "2", ref wait, "", null, null);
                controller.CreateUser("1", "0", "Mantido", "1", ref wait, "", null, null);
                Modulo modulo;
                using (var db = new IntegradorDbContext())
                {
                    modulo = NovoModulo(db, 131, ModuloTipo.FacialIntelbrasBio);
                    // db still tracks the new module, so this save stores the terminal's port on
                    // it.
                    modulo.porta = terminal.Port;
                    db.SaveChanges();
                }
                var original = Integrador.GlobalVariables.listIntelbrasFacialController;
                // ExecutarEscritaEDelecao finds the facial controller in this global list, so the
                // test swaps in its own and restores the original in finally.
                Integrador.GlobalVariables.listIntelbrasFacialController = new List<Integrador.Controller.Intelbras.IntelbrasFacialController> { controller };
                try
                {
                    // There is nothing to write and one orphan, user "2", marked with
                    // exclui_usuario.
                    var orfao = new List<DispositivoDevice> { new DispositivoDevice { user_id = "2", serial = "2", exclui_usuario = true } };
                    Privado("ExecutarEscritaEDelecao", modulo.modulo, new List<DispositivoAuditoria>(), orfao, null);
                }
                finally
                {
                    Integrador.GlobalVariables.listIntelbrasFacialController = original;
                }
                // GetUserInfo returns null for the deleted user "2" and an entry for the kept user
                // "1".
                Assert.Null(controller.GetUserInfo("2", false));
                Assert.NotNull(controller.GetUserInfo("1", false));
            }
        }
    }
}
