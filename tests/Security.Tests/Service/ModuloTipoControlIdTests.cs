using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Runtime.Serialization.Json;
using System.Text;
using Integrador.Controller;
using Integrador.Controller.ControlId;
using IntegradorVDSControlIdService;
using MiveMex.DB;
using MiveMex.DB.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo.ControlId;
using Security.Tests.Devices;
using Xunit;
using IntegradorGlobal = Integrador.GlobalVariables;

namespace Security.Tests.Service
{
    // The Control iD terminal (module type 40) through its writer and the service's handlers, on an empty
    // database of its own: the values of the credential and module types that both sides name.
    [Collection("Banco de dados")]
    public class ModuloTipoControlIdTests : IClassFixture<Security.Tests.DB.BancoVazio>, IDisposable
    {
        private const int MODULO = 9;
        private readonly (List<ControladoraControlId>, List<ControlIdController>) listasOriginais = (IntegradorGlobal.listControladoraControlId, IntegradorGlobal.listControlIdController);

        // Conectar põe a controladora nas listas do integrador: os testes seguintes não a devem encontrar lá
        public void Dispose()
        {
            (IntegradorGlobal.listControladoraControlId, IntegradorGlobal.listControlIdController) = listasOriginais;
        }

        public ModuloTipoControlIdTests(Security.Tests.DB.BancoVazio banco)
        {
            IntegradorGlobal.ID_CONDOMINIO = 1;
            MiveMex.GlobalVariables.ID_CONDOMINIO = 1;
            MiveMex.GlobalVariables.LISTA_CONDOMINIOS_VISIVEIS = new List<int> { 1 };
            Security.Tests.DB.CondominioDeTeste.Semear(new[] { 3, 17 }, 40);
        }

        private static void Modulo(int porta, string identificador)
        {
            using (var db = new IntegradorDbContext())
            {
                // The module stays (its status history refers to it): a later test points it at its own terminal.
                var existente = db.Modulo.FirstOrDefault(x => x.modulo == MODULO);
                if (existente != null)
                {
                    existente.porta = porta;
                    existente.identificador_equipamento = identificador;
                    db.SaveChanges();
                    return;
                }
                db.Modulo.Add(new Modulo { modulo = MODULO, condominio_id = 1, nome = "Facial", ip = "127.0.0.1", porta = porta, modulo_tipo_id = (int)MiveMex.Enumeration.ModuloTipo.CONTROLADORA_CONTROLID, modelo = (int)ControlIdModelo.IDFACE, identificador_equipamento = identificador, servidor_ip = "127.0.0.1", servidor_porta = 2845, ativo = true });
                db.Receptor.Add(new Receptor { receptor = 90, modulo_id = MODULO, receptor_numero = 1, receptor_tipo = "FC", nome = "Facial", ativo = true });
                db.ReceptorSaida.Add(new ReceptorSaida { receptor_saida = 900, receptor_id = 90, numero = 1, nome = "Portão", direcao = "E", identificador = "porta-1", ativo = true });
                db.SaveChanges();
            }
        }

        private static T Ler<T>(HttpResponseMessage resposta)
        {
            using (var corpo = new MemoryStream(resposta.Content.ReadAsByteArrayAsync().Result))
                return (T)new DataContractJsonSerializer(typeof(T)).ReadObject(corpo);
        }

        private static void Conectar(StandInControlId terminal, string identificador)
        {
            Modulo(terminal.Port, identificador);
            var controladora = new ControladoraControlId("127.0.0.1", terminal.Port.ToString(), false, MODULO, "127.0.0.1", 2845, "admin", "admin", ControlIdModelo.IDFACE);
            var controller = new ControlIdController(controladora);
            IntegradorGlobal.listControladoraControlId = new List<ControladoraControlId> { controladora };
            IntegradorGlobal.listControlIdController = new List<ControlIdController> { controller };
            controller.Conectar();
        }

        // A Bravas event of user usuario at porta-1, side lado, posted to the service of the module's terminal; gives
        // the event then recorded for the module with that serial, or null.
        private static MiveMex.DB.Model.Evento EventoBravas(string usuario, string serial, string lado, string hora)
        {
            Modulo(2845, "778");
            HostNoMono.Servico(typeof(BravasService), typeof(IBravasService), "", (cliente, endereco) =>
            {
                var evento = "{\"event\":{\"type_code\":\"3\",\"name_code\":\"4\",\"user\":\"" + usuario + "\",\"user_uuid\":\"u" + usuario + "\",\"data\":\"" + serial + "\","
                    + "\"target\":{\"uuid\":\"porta-1\"},\"detail\":\"" + lado + "\",\"date\":\"2026-03-02\",\"time\":\"" + hora + "\"}}";
                Assert.True(cliente.PostAsync(endereco, new StringContent(evento, Encoding.UTF8, "application/json")).Result.IsSuccessStatusCode);
            });
            MiveMex.DB.Model.Evento gravado = null;
            StandInTcpDevice.WaitFor(() =>
            {
                using (var db = new IntegradorDbContext())
                    gravado = db.Evento.AsNoTracking().FirstOrDefault(x => x.modulo == MODULO && x.serial == serial);
                return gravado != null;
            }, 10000);
            return gravado;
        }

        // A resident's card, the resident's device user (one for all modules) and its pending write, as a registration leaves them.
        private static int CartaoDeMorador(int numero, string nome, string serial)
        {
            int dispositivoIdLocal;
            using (var db = new IntegradorDbContext())
            {
                var pessoa = new Pessoa { condominio_id = 1, nome = nome, ativo = true, dt_insert = DateTime.Now };
                db.Pessoa.Add(pessoa);
                db.SaveChanges();
                var morador = new Morador { morador = numero, condominio_id = 1, pessoa_id_local = pessoa.id_local, unidade_id = 101, morador_tipo_id = 1, ativo = true, dt_insert = DateTime.Now };
                db.Morador.Add(morador);
                db.SaveChanges();
                MiveMex.DB.Repository.DispositivoControlIdRepository.Add(morador.id_local, morador.morador, null, null, 1, null);
                var cartao = new Dispositivo { condominio_id = 1, tipo_id = (int)TipoDispositivo.CARTAO, serial = serial, identificador = nome.ToUpper(), morador_id_local = morador.id_local, unidade_id = 101, ativo = true, dt_insert = DateTime.Now };
                db.Dispositivo.Add(cartao);
                db.SaveChanges();
                dispositivoIdLocal = cartao.id_local;
            }
            DispositivoController.GerenciarDispositivoModulo(dispositivoIdLocal, false, null, new List<int> { MODULO });
            return dispositivoIdLocal;
        }

        // A resident's card written by DispositivoController to the Control iD terminal (a user and a card of
        // that user) is the card the service finds when the terminal, in online mode, asks about it.
        [Fact]
        public void CartaoGravadoNoControlIdEhEncontradoPeloServico()
        {
            using (var terminal = new StandInControlId("777"))
            {
                Conectar(terminal, "777");
                int cartao = CartaoDeMorador(1, "Maria Souza", "12345678");
                DispositivoController.EscreverDispositivos(cartao);

                string usuario;
                using (var db = new IntegradorDbContext())
                    usuario = MiveMex.DB.Repository.DispositivoControlIdRepository.GerarId(db.Dispositivo.Single(x => x.id_local == cartao).morador_id_local, null, 1, null);
                Assert.Contains("\"value\":12345678", Assert.Single(terminal.Objetos["cards"]));
                Assert.Contains("\"user_id\":" + usuario, terminal.Objetos["cards"][0]);
            }

            response resposta = null;
            HostNoMono.Servico(typeof(ControlIdService), typeof(IControlIdService), "ControlIdService/", (cliente, endereco) =>
            {
                var pedido = new StringContent("card_value=12345678&device_id=777", Encoding.UTF8, "application/x-www-form-urlencoded");
                resposta = Ler<response>(cliente.PostAsync(new Uri(endereco, "new_card.fcgi?session=sessao1"), pedido).Result);
            });

            // 3 is the device's "not identified"; a card that is found is answered by its holder's name
            Assert.NotEqual(3, resposta.result.@event);
            Assert.Equal("MARIA SOUZA", resposta.result.user_name);
        }

        // A card write that the terminal refuses (an HTTP error carrying its JSON error) stays pending, not
        // counted as saved.
        [Fact]
        public void EscritaRecusadaPeloTerminalNaoContaComoGravada()
        {
            using (var terminal = new StandInControlId("779"))
            {
                Conectar(terminal, "779");
                terminal.Recusado = "cards";
                int dispositivoIdLocal = CartaoDeMorador(2, "Ana Lima", "23456789");

                DispositivoController.EscreverDispositivos(dispositivoIdLocal);

                using (var db = new IntegradorDbContext())
                {
                    var entrada = db.DispositivoModulo.AsNoTracking().Single(x => x.dispositivo_id_local == dispositivoIdLocal && x.modulo_id == MODULO);
                    Assert.Equal((false, (int)DispositivoModuloStatus.PENDENTE), (entrada.salvo_modulo, entrada.status));
                }
            }
        }

        // A terminal that lost the session answers "Invalid session": the controller logs in again and the card
        // goes out on the new session.
        [Fact]
        public void SessaoInvalidaFazNovoLoginEACredencialEhGravada()
        {
            using (var terminal = new StandInControlId("780"))
            {
                Conectar(terminal, "780");
                terminal.ExpirarSessao();

                DispositivoController.EscreverDispositivos(CartaoDeMorador(3, "Rui Costa", "34567890"));

                Assert.True(terminal.Logins >= 2, "no new login after Invalid session");
                Assert.Contains("\"value\":34567890", Assert.Single(terminal.Objetos["cards"]));
            }
        }

        // A Bravas event of a released passage at a Control iD facial reader's output is recorded as an event
        // of that module and output.
        [Fact]
        public void EventoBravasDeLeitoraFacialEhGravado()
        {
            var gravado = EventoBravas("u1", "ABC123", "Lado externo", "08:00:00");
            Assert.NotNull(gravado);
            Assert.Equal(900, gravado.receptor_saida_id);
            Assert.Equal("ABC123", gravado.serial);
            Assert.Equal(new DateTime(2026, 3, 2, 8, 0, 0), gravado.data);
        }

        // A Bravas event at a door side with no output registered is still recorded, with no output.
        [Fact]
        public void EventoBravasSemSaidaCadastradaEhGravado()
        {
            var gravado = EventoBravas("u2", "SEMSAIDA", "Lado interno", "09:00:00");
            Assert.NotNull(gravado);
            Assert.Null(gravado.receptor_saida_id);
        }

        // The terminal's stored events are read into the events: one whose reader the code does not know is
        // passed over, and the card read after it is still recorded.
        [Fact]
        public void EventoDeLeitorDesconhecidoNaoImpedeALeituraDosEventos()
        {
            using (var terminal = new StandInControlId("781"))
            {
                Conectar(terminal, "781");
                long agora = (long)(DateTime.UtcNow - new DateTime(1970, 1, 1)).TotalSeconds;
                // identifier_id: three letters of the reader ("xyz", then "rfi") and the reader's number
                terminal.AccessLogs = "[{\"id\":9101,\"time\":" + agora + ",\"event\":7,\"identifier_id\":" + 0x78797A00 + ",\"portal_id\":1},"
                    + "{\"id\":9102,\"time\":" + agora + ",\"event\":3,\"identifier_id\":" + 0x72666900 + ",\"card_value\":55555,\"portal_id\":1}]";

                IntegradorGlobal.listControlIdController[0].CarregarEventosOff();

                using (var db = new IntegradorDbContext())
                    Assert.Contains(db.Evento.AsNoTracking().Where(x => x.modulo == MODULO).Select(x => x.serial).ToList(), x => x == "55555");
            }
        }
    }
}
