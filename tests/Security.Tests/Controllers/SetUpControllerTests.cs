/*
 * Runs the program's startup, SetUpController.ExecutarPrimeirosPassos, on a migrated base using
 * temporary config and connection-string files, then checks the globals it sets and uses them to
 * save visitor devices, query visitors and handle barcode reads. The data links condominium 1 to a
 * related condominium 2: the unit, the resident, the resident's card and one visitor belong to 2,
 * while the reader module, group 7 and visitor type 4 belong to 1. A second test hands
 * ModuloController.ConfigurarModulos an IP biometric entry that has no controller. Both tests
 * write static GlobalVariables and put the old values back in finally.
 */
using System;
using System.IO;
using System.Linq;
using Integrador.Controller;
using Integrador.Controller.Nice;
using Integrador.View;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.DB.Repository;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using MiveMex.Support.DataBase;
using Newtonsoft.Json;
using Security.Tests.DB;
using Xunit;

namespace Security.Tests.Controllers
{
    /// <summary>
    /// Shares the "Banco de dados" collection, so xUnit never runs this class at the same time as
    /// the other database test classes.
    /// </summary>
    [Collection("Banco de dados")]
    public class SetUpControllerTests : IClassFixture<BancoVazio>
    {
        private readonly BancoVazio banco;

        public SetUpControllerTests(BancoVazio banco)
        {
            this.banco = banco;
        }

        /// <summary>
        /// O início do programa numa base migrada, com um condomínio e um filho relacionado: as consultas
        /// filtradas por condomínio acham os registros dos dois, dois visitantes ganham QR codes distintos, o
        /// cartão de um morador do filho não passa a um visitante e o leitor de código de barras o libera, como
        /// libera o QR code impresso de um visitante, cifrado conforme o condomínio.
        /// </summary>
        [Fact]
        public void ExecutarPrimeirosPassosCarregaCondominiosVisiveisEServidor()
        {
            // Each run gets its own file names from a new GUID, so parallel or leftover runs do
            // not read each other's config; both files are deleted in finally.
            var config = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_config.json");
            var conexao = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + "_connection_string.json");
            // Saved so finally can point Integrador back at the real files.
            var configOriginal = Integrador.GlobalVariables.CONFIG_PATH;
            var conexaoOriginal = Integrador.GlobalVariables.CONNECTION_STRING_PATH;
            try
            {
                // The token written here is what startup must load into
                // MiveMex.GlobalVariables.Token, as checked after startup.
                File.WriteAllText(config, JsonConvert.SerializeObject(new MiveMex.Configuracoes.Config("token-da-estacao", 1, false, true, null, false, 4, false)));
                // O banco nesta máquina: "localhost" faz desta estação o servidor.
                var json = JsonConvert.DeserializeObject<ConnectionStringJson>(File.ReadAllText(MiveMex.GlobalVariables.CONNECTION_STRING_PATH));
                // Only Server changes; every other connection setting is copied from the file at
                // MiveMex.GlobalVariables.CONNECTION_STRING_PATH.
                json.Server = "localhost";
                File.WriteAllText(conexao, JsonConvert.SerializeObject(json));
                // Startup reads its settings through these two paths, so they must be set before
                // ExecutarPrimeirosPassos runs.
                Integrador.GlobalVariables.CONFIG_PATH = config;
                Integrador.GlobalVariables.CONNECTION_STRING_PATH = conexao;

                int moradorIdLocal, moduloIdLocal;
                using (var db = new IntegradorDbContext())
                {
                    // Brings the base to the program's model before any row is added.
                    db.Database.Initialize(false);
                    db.Condominio.Add(new Condominio { condominio = 1, nome = "Central" });
                    db.CondominioRelacionado.Add(new CondominioRelacionado(1, "Central", "C", null, false, true));
                    // The fourth argument ties condominium 2 to condominium 1, which the first row
                    // leaves null.
                    db.CondominioRelacionado.Add(new CondominioRelacionado(2, "Anexo", "A", 1, false, true));
                    db.Bloco.Add(new Bloco { bloco = 20, condominio_id = 2, nome = "Torre", ativo = true });
                    // The unit lies in a block of condominium 2, so the resident living there and
                    // the resident's card belong to the related condominium.
                    db.Unidade.Add(new Unidade { unidade = 201, bloco_id = 20, nome = "201", cond = 2, ativo = true });
                    db.MoradorTipo.Add(new MoradorTipo { morador_tipo = 1 });
                    db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = (int)TipoDispositivo.CARTAO });
                    // Both card and QR device types must exist, because the visitors below get QR
                    // codes and a card is attempted.
                    db.DispositivoTipo.Add(new DispositivoTipo { dispositivo_tipo = (int)TipoDispositivo.QR_CODE });
                    db.Grupo.Add(new Grupo { grupo = 7, condominio_id = 1, nome = "Visitantes", ativo = true });
                    // Visitor type 4 carries group 7, the same group the gate output allows below.
                    db.VisitanteTipo.Add(new VisitanteTipo { visitante_tipo = 4, condominio_id = 1, grupo = 7, ativo = true });
                    var morador = new Morador { morador = 1, condominio_id = 2, unidade_id = 201, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                    db.Morador.Add(morador);
                    db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo(60, "Leitor de código de barras", null));
                    var modulo = new Modulo { modulo = 30, condominio_id = 1, nome = "Leitor", ip = "127.0.0.1", modulo_tipo_id = 60, ativo = true };
                    db.Modulo.Add(modulo);
                    // This save assigns the id_local keys that the resident's card and the
                    // receptor refer to next.
                    db.SaveChanges();
                    moradorIdLocal = morador.id_local;
                    moduloIdLocal = modulo.id_local;

                    // The resident's card serial is reused below: a visitor tries to register it
                    // and the barcode reader reads it.
                    db.Dispositivo.Add(new Dispositivo { condominio_id = 2, tipo_id = (int)TipoDispositivo.CARTAO, serial = "00A1B2C3", morador_id_local = moradorIdLocal, grupo_id = 7, ativo = true, dt_insert = DateTime.Now });
                    var carla = new Visitante { nome = "Carla", nome_busca = "carla", condominio_id = 2, visitante_tipo_id = 4 };
                    db.Visitante.Add(carla);
                    db.Receptor.Add(new Receptor { receptor = 31, modulo_id = 30, modulo_id_local = moduloIdLocal, ativo = true });
                    db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 32, receptor_id = 31, nome = "Portão", ativo = true });
                    // Receptor 31 of module 30, its output 32, and group 7 allowed on that output
                    // link the reader module to the group of the card and of visitor type 4.
                    db.ReceptorSaidaGrupo.Add(new ReceptorSaidaGrupo { receptor_saida_grupo = 33, receptor_saida_id = 32, grupo_id = 7 });
                    db.SaveChanges();
                    // This visitor's card needs the visitor's id_local, so it is added only after
                    // the previous save.
                    db.Dispositivo.Add(new Dispositivo { condominio_id = 2, tipo_id = (int)TipoDispositivo.CARTAO, serial = "C2", visitante_id_local = carla.id_local, grupo_id = 7, ativo = true, dt_insert = DateTime.Now });
                    db.SaveChanges();
                }

                // Everything from here on depends on the globals this call sets from the files and
                // the base.
                SetUpController.ExecutarPrimeirosPassos();

                // Server "localhost" makes startup treat this station as the server and record
                // this machine's name.
                Assert.True(Integrador.GlobalVariables.SERVIDOR);
                Assert.Equal(Environment.MachineName, Integrador.GlobalVariables.Nome_Maquina_Servidor);
                // The list holds only condominium 2, the related child, not condominium 1 itself.
                Assert.Equal(new[] { 2 }, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID);
                Assert.Equal("token-da-estacao", MiveMex.GlobalVariables.Token);

                Visitante ana, bruno;
                using (var db = new IntegradorDbContext())
                {
                    // Both visitors are saved first so that SalvarDispositivo gets entities with
                    // an id_local.
                    ana = new Visitante { nome = "Ana", nome_busca = "ana", condominio_id = 1, visitante_tipo_id = 4 };
                    bruno = new Visitante { nome = "Bruno", nome_busca = "bruno", condominio_id = 1, visitante_tipo_id = 4 };
                    db.Visitante.Add(ana);
                    db.Visitante.Add(bruno);
                    db.SaveChanges();
                }
                var qrAna = VisitanteHelper.SalvarDispositivo(ana, null, null, (int)TipoDispositivo.QR_CODE, null, null, null, null, null, false, null, null);
                var qrBruno = VisitanteHelper.SalvarDispositivo(bruno, null, null, (int)TipoDispositivo.QR_CODE, null, null, null, null, null, false, null, null);
                // In this base the first QR code gets device_id 5000000 and the next one 5000001,
                // so the two visitors do not share a code.
                Assert.Equal(new long?[] { 5000000, 5000001 }, new[] { qrAna.device_id, qrBruno.device_id });

                // The serial already belongs to a resident of condominium 2, and saving it for a
                // visitor of condominium 1 still throws, so the check reaches across the related
                // condominiums.
                var erro = Assert.Throws<Integrador.Utility.ValidationException>(() =>
                    VisitanteHelper.SalvarDispositivo(ana, null, null, (int)TipoDispositivo.CARTAO, "00A1B2C3", "00A1B2C3", null, null, null, false, null, null));
                Assert.Equal("Dispositivo já cadastrado para um morador", erro.Message);

                using (var db = new IntegradorDbContext())
                {
                    // Uses the condominium and parent ids set by startup; the result holds the two
                    // visitors of condominium 1 and the one of condominium 2.
                    var visitas = VisitanteRepository.QueryControleAcesso(db, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.COND_PAI).Select(x => x.Nome).OrderBy(x => x).ToList();
                    Assert.Equal(new[] { "Ana", "Bruno", "Carla" }, visitas);
                }

                // The message ends in CR LF as a reader line would, and the reader is built for
                // module 30 seeded above.
                new LeitorCodBarrasController(new LeitorCodBarras("127.0.0.1", "0", 30, null, null)).TratarMensagem("00A1B2C3\r\n");
                using (var db = new IntegradorDbContext())
                {
                    Assert.True(db.Log.Any(x => x.descricao == "Código de barras lido: 00A1B2C3"));
                    // No NEGADO log means the resident's card read was not denied.
                    Assert.Empty(db.Log.Where(x => x.log_tipo == (int)LogTipo.NEGADO).Select(x => x.descricao).ToList());
                }

                // O QR impresso sob a cifra GOST do condomínio (CredencialControl) traz o serial cifrado.
                Integrador.GlobalVariables.QR_CODE_CRIPTOGRAFIA = (int)CryptoTipo.GOST;
                // Encrypt with the GOST setting above yields the encrypted form a printed QR
                // carries, and the reader must accept it.
                var qrImpresso = MiveMex.Support.Security.Encrypt(qrAna.serial, true);
                new LeitorCodBarrasController(new LeitorCodBarras("127.0.0.1", "0", 30, null, null)).TratarMensagem(qrImpresso);
                using (var db = new IntegradorDbContext())
                {
                    Assert.Empty(db.Log.Where(x => x.log_tipo == (int)LogTipo.NEGADO).Select(x => x.descricao).ToList());
                }
            }
            finally
            {
                Integrador.GlobalVariables.CONFIG_PATH = configOriginal;
                Integrador.GlobalVariables.CONNECTION_STRING_PATH = conexaoOriginal;
                // Startup set SERVIDOR to true and the test set the QR encryption, so both return
                // to their defaults here.
                Integrador.GlobalVariables.SERVIDOR = false;
                Integrador.GlobalVariables.QR_CODE_CRIPTOGRAFIA = null;
                File.Delete(config);
                File.Delete(conexao);
            }
        }

        // Uma biometria IP que saiu da base e não tem controlador é tirada da lista, e a
        // reconciliação dos módulos segue.
        [Fact]
        public void ConfigurarModulosTiraBiometriaSemControlador()
        {
            // Saves the four globals this test replaces, restored in finally.
            var (biometrias, controladores, condominio, relacionados) = (Integrador.GlobalVariables.listBiometrias, Integrador.GlobalVariables.listBiometriaIpController, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID);
            // One IP biometric entry in memory while the controller list is null, so no controller
            // exists for it.
            Integrador.GlobalVariables.listBiometrias = new System.Collections.Generic.List<BiometriaIp> { new BiometriaIp(1, "127.0.0.1", "1", 1, false) };
            Integrador.GlobalVariables.listBiometriaIpController = null;
            // A condominium id the test seeds nothing under, so the base lists no biometric for
            // it.
            Integrador.GlobalVariables.ID_CONDOMINIO = 987654;
            Integrador.GlobalVariables.LISTA_CONDOMINIO_ID = null;
            try
            {
                // An exception from the missing controller would fail the test here; instead the
                // run must finish and leave the list empty.
                ModuloController.ConfigurarModulos();
                Assert.Empty(Integrador.GlobalVariables.listBiometrias);
            }
            finally
            {
                (Integrador.GlobalVariables.listBiometrias, Integrador.GlobalVariables.listBiometriaIpController, Integrador.GlobalVariables.ID_CONDOMINIO, Integrador.GlobalVariables.LISTA_CONDOMINIO_ID) = (biometrias, controladores, condominio, relacionados);
            }
        }
    }
}
