using Integrador.Controller;
using Integrador.Controller.Bravas;
using Integrador.Model;
using Integrador.Controller.Intelbras;
using MiveMex.Controller.ForAcesso;
using MiveMex.Controller.Intelbras;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Model.Modulo.Intelbras;
using Security.Tests.Devices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Xunit;
using DispositivoModuloStatus = MiveMex.Enumeration.DispositivoModuloStatus;
using ForAcessoModulo = MiveMex.Model.Modulo.ForAcesso.ForAcesso;
using IntegradorGlobal = Integrador.GlobalVariables;

namespace Security.Tests.Controllers
{
    // A resident's credentials queued for the modules and written by DispositivoController.EscreverDispositivos
    // to stand-in devices on 127.0.0.1, on an empty database of its own.
    [Collection("Banco de dados")]
    public class DispositivoControllerEscritaTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        private const int MODULO_MIP = 7, MODULO_CT3000 = 8, MODULO_FORACESSO = 9, MODULO_BRAVAS = 10, MODULO_GUARITA = 11;
        private static int proximoMorador = 1;

        public DispositivoControllerEscritaTests(Security.Tests.DB.BancoVazio banco)
        {
            IntegradorGlobal.ID_CONDOMINIO = 1;
            Security.Tests.DB.CondominioDeTeste.Semear(new[] { 3, 7 }, 1, 101, 102, 160, 180);
        }

        private static void Modulo(int modulo, int tipo, int porta)
        {
            using (var db = new IntegradorDbContext())
            {
                var existente = db.Modulo.FirstOrDefault(x => x.modulo == modulo);
                if (existente != null)
                    existente.porta = porta;
                else
                    db.Modulo.Add(new Modulo { modulo = modulo, condominio_id = 1, nome = "Módulo " + modulo, ip = "127.0.0.1", porta = porta, modulo_tipo_id = tipo, ativo = true });
                db.SaveChanges();
            }
        }

        /// <summary>A resident of unit 101 with the given credentials of the group (and her device user, as the credential screens give it), queued for the module as the program does.</summary>
        private static List<int> Credenciais(int modulo, bool usuario, int? grupo, params (int tipo, string valor)[] credenciais)
        {
            using (var db = new IntegradorDbContext())
            {
                var morador = new Morador { morador = proximoMorador++, condominio_id = 1, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                db.Morador.Add(morador);
                db.SaveChanges();
                if (usuario)
                    MiveMex.DB.Repository.DispositivoControlIdRepository.Add(morador.id_local, morador.morador, null, null, 1, null);
                var ids = new List<int>();
                foreach (var (tipo, valor) in credenciais)
                {
                    var dispositivo = new Dispositivo { condominio_id = 1, tipo_id = tipo, serial = tipo == 7 ? null : valor, senha = tipo == 7 ? valor : null, identificador = "MARIA SOUZA", grupo_id = grupo, morador_id_local = morador.id_local, unidade_id = 101, ativo = true, dt_insert = DateTime.Now };
                    db.Dispositivo.Add(dispositivo);
                    db.SaveChanges();
                    ids.Add(dispositivo.id_local);
                }
                foreach (var id in ids)
                    DispositivoController.GerenciarDispositivoModulo(id, false, null, new List<int> { modulo });
                return ids;
            }
        }

        private static void Desativar(int dispositivoIdLocal, int modulo)
        {
            using (var db = new IntegradorDbContext())
            {
                db.Dispositivo.Single(x => x.id_local == dispositivoIdLocal).ativo = false;
                db.SaveChanges();
            }
            DispositivoController.GerenciarDispositivoModulo(dispositivoIdLocal, false, null, new List<int> { modulo });
        }

        private static void Escrever(int? dispositivoIdLocal)
        {
            System.Threading.Tasks.Task.Run(() => DispositivoController.EscreverDispositivos(dispositivoIdLocal)).Wait();
        }

        private static DispositivoModulo Entrada(int dispositivoIdLocal, Func<DispositivoModulo, bool> pronta)
        {
            // the MIP's controller records its answer after releasing the writer
            DispositivoModulo entrada = null;
            StandInTcpDevice.WaitFor(() =>
            {
                using (var db = new IntegradorDbContext())
                    entrada = db.DispositivoModulo.AsNoTracking().Single(x => x.dispositivo_id_local == dispositivoIdLocal);
                return pronta(entrada);
            }, 30000);
            return entrada;
        }

        private static IntelbrasMip1000Controller ConectarMip(StandInMip1000 mip, string senha)
        {
            Modulo(MODULO_MIP, 101, mip.Port);
            var modelo = new IntelbrasMip1000("127.0.0.1", mip.Port.ToString(), MODULO_MIP, "admin", senha);
            var controller = new IntelbrasMip1000Controller(modelo);
            IntegradorGlobal.listIntelbrasMip1000 = new List<IntelbrasMip1000> { modelo };
            IntegradorGlobal.listIntelbrasMip1000Controller = new List<IntelbrasMip1000Controller> { controller };
            controller.Conectar();
            Assert.True(StandInTcpDevice.WaitFor(() => controller.Conectado, 10000), "no connection to the MIP");
            // OnConnect logs in, syncs, then waits 3 s before the event polling starts
            Thread.Sleep(3500);
            return controller;
        }

        // A resident's card and password go to the MIP 1000 as one user holding the password and a tag of that
        // user, a user of the panel's own beside her device user; each entry keeps the panel's id. Deactivating the card removes its tag and the user stays,
        // and the deletion is recorded even after the tag was looked up on the panel.
        [Fact]
        public void Mip1000RecebeCartaoESenhaEApagaOCartao()
        {
            using (var mip = new StandInMip1000("admin", "123456"))
            {
                mip.Usuarios[1] = StandInMip1000.Registro(1, "JOSE", "A1", "11");
                var controller = ConectarMip(mip, "123456");
                var ids = Credenciais(MODULO_MIP, true, null, (3, "12ABCD"), (7, "4321"));

                Escrever(null);

                var cartao = Entrada(ids[0], x => x.status == (int)DispositivoModuloStatus.PROCESSADO);
                var senha = Entrada(ids[1], x => x.status == (int)DispositivoModuloStatus.PROCESSADO);
                Assert.Equal((true, true, (int)DispositivoModuloStatus.PROCESSADO), (cartao.salvo_modulo, senha.salvo_modulo, cartao.status));
                Assert.Equal(2, senha.equipamento_dispositivo_id);
                Assert.Equal(new[] { 1, 2 }, mip.Usuarios.Keys.ToArray());
                Assert.Equal(4321, BitConverter.ToInt32(mip.Usuarios[2], 158));
                var tag = Assert.Single(mip.Tags);
                Assert.Equal(1, cartao.equipamento_dispositivo_id);
                Assert.Equal(1, tag.Key);
                Assert.Equal(2, BitConverter.ToInt32(tag.Value, 4));
                Assert.Equal(0x12ABCD, BitConverter.ToInt32(tag.Value, 8));

                var espera = new EventWaitHandle(false, EventResetMode.ManualReset);
                var busca = new MiveMex.Support.WaitManager(ref espera, 10000);
                controller.BuscarDispositivos(1, ref busca, "tag");
                Assert.True(busca.Wait() && controller.existeDispositivo, "the tag was not found");
                Desativar(ids[0], MODULO_MIP);
                Escrever(ids[0]);

                cartao = Entrada(ids[0], x => x.status == (int)DispositivoModuloStatus.PROCESSADO && x.ultima_operacao == "D");
                Assert.Equal((false, (int)DispositivoModuloStatus.PROCESSADO), (cartao.salvo_modulo, cartao.status));
                Assert.Empty(mip.Tags);
                Assert.Equal(new[] { 1, 2 }, mip.Usuarios.Keys.ToArray());
            }
        }

        // A write the panel refuses (wrong panel password) is not recorded as saved: the entry stays pending
        // for a retry, with the attempt counted.
        [Fact]
        public void Mip1000RecusadoFicaPendente()
        {
            using (var mip = new StandInMip1000("admin", "123456"))
            {
                ConectarMip(mip, "errada");
                var id = Credenciais(MODULO_MIP, false, null, (7, "4321")).Single();

                Escrever(id);

                var senha = Entrada(id, x => x.numero_tentativas > 0);
                Assert.Equal((int)DispositivoModuloStatus.PENDENTE, senha.status);
                Assert.Equal(1, senha.numero_tentativas);
                Assert.False(senha.salvo_modulo);
                Assert.Empty(mip.Usuarios);
            }
        }

        // A resident's card goes to the CT3000 under the resident's user of the module; deactivating it
        // removes the card from the controller.
        [Fact]
        public void Ct3000RecebeEApagaCartao()
        {
            using (var ct3000 = new StandInCt3000())
            {
                Modulo(MODULO_CT3000, 102, ct3000.Port);
                var modelo = new IntelbrasCt3000("127.0.0.1", ct3000.Port.ToString(), false, MODULO_CT3000, "admin", "admin", null, null);
                var controller = new IntelbrasCt3000Controller(modelo);
                IntegradorGlobal.listIntelbrasCt3000 = new List<IntelbrasCt3000> { modelo };
                IntegradorGlobal.listIntelbrasCt3000Controller = new List<IntelbrasCt3000Controller> { controller };
                // the controller blocks on its own async requests, as on the keep-alive's thread: no synchronisation context
                System.Threading.Tasks.Task.Run(() => controller.GetTime()).Wait();
                var id = Credenciais(MODULO_CT3000, true, null, (3, "12345678")).Single();
                Escrever(id);
                string usuario;
                using (var db = new IntegradorDbContext())
                    usuario = MiveMex.DB.Repository.DispositivoControlIdRepository.GerarId(db.Dispositivo.Single(x => x.id_local == id).morador_id_local, null, 1, null);

                var cartao = Entrada(id, x => x.status == (int)DispositivoModuloStatus.PROCESSADO);
                Assert.True(cartao.salvo_modulo);
                Assert.Equal("MARIA SOUZA", (string)ct3000.Usuarios[usuario]["UserName"]);
                Assert.Equal(usuario, ct3000.Cartoes["00BC614E"]);

                Desativar(id, MODULO_CT3000);
                Escrever(id);
                cartao = Entrada(id, x => x.ultima_operacao == "D" && x.status == (int)DispositivoModuloStatus.PROCESSADO);
                Assert.Empty(ct3000.Cartoes);
                Assert.True(ct3000.Usuarios.ContainsKey(usuario));
            }
        }

        // A name with an accent reaches the CT3000 as it is written, in UTF-8 as its Content-Length counts it.
        [Fact]
        public void Ct3000RecebeNomeComAcento()
        {
            using (var ct3000 = new StandInCt3000())
            {
                var controller = new IntelbrasCt3000Controller(new IntelbrasCt3000("127.0.0.1", ct3000.Port.ToString(), false, MODULO_CT3000, "admin", "admin", null, null));
                Assert.True(System.Threading.Tasks.Task.Run(() => controller.InserirAlterarUsuario("JOÃO SILVA", "5000900", true, 0)).Result);
                Assert.Equal("JOÃO SILVA", (string)ct3000.Usuarios["5000900"]["UserName"]);
            }
        }
    
        // A resident's card in a group that opens a Guarita (type 1) output is queued for it, and the writers' read of the
        // queue gives the Guarita writer the credential with its unit and her device user, after the context closes.
        [Fact]
        public void FilaDaGuaritaTrazAUnidadeEOUsuarioDaCredencial()
        {
            Modulo(MODULO_GUARITA, 1, 9000);
            using (var db = new IntegradorDbContext())
            {
                db.Grupo.Add(new Grupo { grupo = 801, condominio_id = 1, nome = "Moradores", ativo = true });
                db.Receptor.Add(new Receptor { receptor = 91, modulo_id = MODULO_GUARITA, modulo_id_local = db.Modulo.Single(x => x.modulo == MODULO_GUARITA).id_local, receptor_numero = 1, receptor_tipo = "GU", ativo = true });
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 911, receptor_id = 91, numero = 1, nome = "Portão", ativo = true });
                db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 911, receptor_saida_id = 911, grupo_id = 801 });
                db.SaveChanges();
            }
            var id = Credenciais(MODULO_GUARITA, true, 801, (3, "ABC123")).Single();

            var leitura = typeof(DispositivoController).GetMethod("GetDispositivoEscrita", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var entrada = Assert.Single(((System.Collections.IEnumerable)leitura.Invoke(null, new object[] { DateTime.Now, new List<int> { MODULO_GUARITA }, id })).Cast<object>());
            object Campo(string nome) => entrada.GetType().GetProperty(nome).GetValue(entrada);
            var dispMod = (DispositivoModulo)Campo("dispMod");
            Assert.Equal(("I", (int)DispositivoModuloStatus.PENDENTE), (dispMod.ultima_operacao, dispMod.status));
            var dispositivo = (Dispositivo)Campo("dispositivo");
            Assert.Equal("101", dispositivo.unidade.nome);
            Assert.Equal(MiveMex.DB.Repository.DispositivoControlIdRepository.GerarId(dispositivo.morador_id_local, null, 1, null), ((MoradorModulo)Campo("dispositivoControlId")).userid);
        }

        // A resident's card goes to the ForAcesso server as a "matriculado" with its tag and the numbers of the
        // module's outputs that let its group through (1 and 3, not 2 of another group). The server keeps no deletion: deactivating
        // the card leaves its entry pending with the reason; a refused tag is a failed attempt.
        [Fact]
        public void ForAcessoRecebeMoradorComAsSaidasDoGrupo()
        {
            using (var servidor = new StandInForAcesso("portaria", "s3nha", "CARD-77"))
            {
                Modulo(MODULO_FORACESSO, 160, servidor.Port);
                using (var db = new IntegradorDbContext())
                {
                    db.Grupo.Add(new Grupo { grupo = 5, condominio_id = 1, nome = "Moradores", ativo = true });
                    db.Grupo.Add(new Grupo { grupo = 6, condominio_id = 1, nome = "Funcionários", ativo = true });
                    db.Receptor.Add(new Receptor { receptor = 90, modulo_id = MODULO_FORACESSO, modulo_id_local = db.Modulo.Single(x => x.modulo == MODULO_FORACESSO).id_local, receptor_numero = 1, receptor_tipo = "FA", ativo = true });
                    foreach (var numero in new[] { 1, 2, 3 })
                        db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 900 + numero, receptor_id = 90, numero = numero, nome = "Catraca " + numero, ativo = true });
                    foreach (var (saida, grupo) in new[] { (901, 5), (902, 6), (903, 5) })
                        db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = saida, receptor_saida_id = saida, grupo_id = grupo });
                    db.SaveChanges();
                }
                IntegradorGlobal.forAcesso = new ForAcessoModulo("127.0.0.1", servidor.Port.ToString(), MODULO_FORACESSO, "portaria", "s3nha");
                IntegradorGlobal.forAcessoController = new ForAcessoController(IntegradorGlobal.forAcesso);
                var id = Credenciais(MODULO_FORACESSO, false, 5, (3, "CARD-77")).Single();

                Escrever(id);

                Assert.True(Entrada(id, x => x.status == (int)DispositivoModuloStatus.PROCESSADO).salvo_modulo);
                var matriculado = Assert.Single(servidor.Matriculados);
                using (var db = new IntegradorDbContext())
                    Assert.Equal(db.Dispositivo.Single(x => x.id_local == id).morador_id_local.ToString(), matriculado.Key);
                Assert.Equal(("MARIA SOUZA", "CARD-77"), ((string)matriculado.Value["nome"], (string)matriculado.Value["tag_ID"]));
                Assert.Equal(new[] { 1, 3 }, matriculado.Value["localAcesso"].ToObject<int[]>().OrderBy(x => x));

                Desativar(id, MODULO_FORACESSO);
                Escrever(id);
                var cartao = Entrada(id, x => x.ultima_operacao == "D" && x.numero_tentativas > 0);
                Assert.Equal((int)DispositivoModuloStatus.PENDENTE, cartao.status);
                Assert.Equal("O ForAcesso não permite excluir o dispositivo", cartao.erro_mensagem);

                // a tag the server refuses counts as a failed attempt
                var recusado = Credenciais(MODULO_FORACESSO, false, 5, (3, "CARD-99")).Single();
                Escrever(recusado);
                var entrada = Entrada(recusado, x => x.numero_tentativas > 0);
                Assert.Equal(((int)DispositivoModuloStatus.PENDENTE, 1), (entrada.status, entrada.numero_tentativas));
                Assert.Single(servidor.Matriculados);
            }
        }
    
        // A resident's two cards go to the Bravas controller (over HTTPS) as one user, "P" and the person's id, with
        // the unit and both cards as its tags. Deactivating one card edits the user down to the other; deactivating
        // the last deletes the user.
        [Fact]
        public void BravasRecebeUsuarioComOsCartoes()
        {
            using (var bravas = new StandInBravas("t0k3n"))
            {
                Modulo(MODULO_BRAVAS, 180, bravas.Port);
                var modelo = new BravasControladora("127.0.0.1", bravas.Port.ToString(), "t0k3n", MODULO_BRAVAS, null, null);
                IntegradorGlobal.listBravasControladora = new List<BravasControladora> { modelo };
                IntegradorGlobal.listBravasController = new List<BravasController> { new BravasController(modelo) };
                var ids = Credenciais(MODULO_BRAVAS, false, null, (3, "11110001"), (3, "11110002"));
                using (var db = new IntegradorDbContext())
                {
                    var pessoa = new Pessoa { pessoa = 501, condominio_id = 1, nome = "Maria Souza", cpf = "12345678900", ativo = true, dt_insert = DateTime.Now };
                    db.Pessoa.Add(pessoa);
                    db.SaveChanges();
                    var cartao = ids[0];
                    var morador = db.Dispositivo.Single(x => x.id_local == cartao).morador_id_local;
                    db.Morador.Single(x => x.id_local == morador).pessoa_id_local = pessoa.id_local;
                    db.SaveChanges();
                }

                Escrever(ids[0]);
                Escrever(ids[1]);

                foreach (var id in ids)
                    Assert.True(Entrada(id, x => x.status == (int)DispositivoModuloStatus.PROCESSADO).salvo_modulo);
                var usuario = Assert.Single(bravas.Usuarios);
                Assert.Equal("P501", usuario.Key);
                Assert.Equal(("Maria Souza", "A1", "101"), ((string)usuario.Value["name"], (string)usuario.Value["unit"]["add1"], (string)usuario.Value["unit"]["add2"]));
                Assert.Equal(new[] { "11110001", "11110002" }, usuario.Value["tags"].ToObject<string[]>().OrderBy(x => x));

                Desativar(ids[0], MODULO_BRAVAS);
                Escrever(ids[0]);
                Entrada(ids[0], x => x.ultima_operacao == "D" && x.status == (int)DispositivoModuloStatus.PROCESSADO);
                Assert.Equal(new[] { "11110002" }, bravas.Usuarios["P501"]["tags"].ToObject<string[]>());

                Desativar(ids[1], MODULO_BRAVAS);
                Escrever(ids[1]);
                Entrada(ids[1], x => x.ultima_operacao == "D" && x.status == (int)DispositivoModuloStatus.PROCESSADO);
                Assert.Empty(bravas.Usuarios);

                // The controller's self-signed certificate is accepted from its own address only: an HTTPS call of
                // the process to another name ("localhost") still refuses it.
                var outra = Assert.Throws<System.Net.WebException>(() => System.Net.WebRequest.Create($"https://localhost:{bravas.Port}/portaria/v1/bravas/config/user").GetResponse());
                Assert.NotEqual(System.Net.WebExceptionStatus.ProtocolError, outra.Status);
            }
        }

        // Biometria IP: the terminal's answer to a user write that comes after the write's timeout, when nothing
        // is pending any more, is dropped; it does not throw out of the receive handler.
        [Fact]
        public void BiometriaIpRespostaForaDoPrazoEhDescartada()
        {
            var controller = new BiometriaIpController(new MiveMex.Model.Modulo.BiometriaIp(1, "127.0.0.1", "5005", 12, false));
            var resposta = new byte[16];
            resposta[0] = 0xA5;
            resposta[5] = 0x73 | 0x80; // resposta ao cadastro de usuário
            resposta[6] = 0x00; // sucesso
            controller.recepcaoRespostaAsync(resposta.Length, resposta);
        }

        // Biometria IP: two replies in one read (the door's, then the start of the device type's) and the rest of the
        // second in the next read are each handled: the terminal's model, from the second reply, is taken.
        [Fact]
        public void BiometriaIpTrataCadaRespostaDaLeitura()
        {
            using (var terminal = new StandInTcpDevice())
            {
                var biometria = new MiveMex.Model.Modulo.BiometriaIp(1, "127.0.0.1", terminal.Port.ToString(), 12, false);
                new BiometriaIpController(biometria).ConectarCommandProtocol();
                Assert.True(StandInTcpDevice.WaitFor(() => terminal.Received.Length >= 20));
                var porta = new byte[] { 0xA5, 0, 0, 0, 1, 0x5E | 0x80, 0x00, 0, 0, 0, 0 };
                var tipo = new byte[] { 0xA5, 0, 0, 0, 1, 0x48 | 0x80, 0x00, 0, 8, (byte)'T', (byte)'5', (byte)'A', 0, 0, 0, 0, 0, 0, 0 };
                terminal.Enviar(porta.Concat(tipo.Take(12)).ToArray());
                Thread.Sleep(300);
                terminal.Enviar(tipo.Skip(12).ToArray());
                Assert.True(StandInTcpDevice.WaitFor(() => biometria.Modelo == "T5A", 3000));
            }
        }

        // --- respostas da Guarita aos comandos de credencial ---

        // A Guarita's "ID não encontrado" reply (0x4A, 0x03) that comes after the timeout already failed its command
        // finds no pending command: nothing is updated and the receive goes on, with no error that would drop the link.
        [Fact]
        public void RespostaAtrasadaDaGuaritaNaoDerrubaARecepcao()
        {
            var guarita = new Integrador.Controller.Nice.GuaritaController(new MiveMex.Model.Modulo.Guarita("127.0.0.1", "9000", MODULO_GUARITA, false, false));
            guarita.recepcaoResposta(4, new byte[] { 0x00, 0x4A, 0x03, 0x00 });
        }

        // A visitor who already has a user on the MIP 1000 (a row of that module) gets a device user of his own
        // for the terminals, not the panel's user number.
        [Fact]
        public void VisitanteComUsuarioDoMipGanhaUsuarioProprio()
        {
            int visitante;
            using (var db = new IntegradorDbContext())
            {
                var novo = new Visitante { condominio_id = 1, nome = "Igor Prado", documento = "998877", dt_insert = DateTime.Now };
                db.Visitante.Add(novo);
                db.SaveChanges();
                visitante = novo.id_local;
                db.MoradorModulo.Add(new MoradorModulo(null, 1, null, null, null, visitante, "3", DateTime.Now, null, false, null, MODULO_MIP, null, null, null));
                db.SaveChanges();
            }

            Assert.True(MiveMex.DB.Repository.DispositivoControlIdRepository.Add(null, null, visitante, null, 1, null));
            var usuario = MiveMex.DB.Repository.DispositivoControlIdRepository.GerarId(null, visitante, 1, null);
            Assert.True(long.Parse(usuario) >= 5000000, usuario);
            using (var db = new IntegradorDbContext())
                Assert.Equal(usuario, db.MoradorModulo.Single(x => x.visitante_id_local == visitante && x.modulo_id == null).userid);
        }
    }
}
