using System;
using System.IO.Pipes;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.ServiceModel.Channels;
using System.ServiceModel;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using Integrador.Connectivity;
using IntegradorVDSControlIdService;
using MiveMex.DB;
using MiveMex.NamedPipeModels;
using Newtonsoft.Json;
using Xunit;

namespace Security.Tests.Service
{
    /// <summary>
    /// HikvisionService hosted on this machine with the content type mapper that the service's App.config
    /// names for its endpoint's binding (Mono's WCF doesn't read that attribute, so the test reads the
    /// file): a terminal's event posted as application/json, and a camera's plate as application/xml,
    /// reach the handlers, which log the unknown modules.
    /// </summary>
    [Collection("Banco de dados")]
    public class HikvisionServiceHostTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        public HikvisionServiceHostTests()
        {
            using (var db = new IntegradorDbContext())
            {
                if (!db.ModuloTipo.Any(x => x.modulo_tipo == (int)MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL))
                    db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo((int)MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL, "Hikvision", null));
                db.SaveChanges();
            }
        }

        private static WebHttpBinding Binding()
        {
            var config = XDocument.Load(typeof(HikvisionService).Assembly.Location + ".config");
            var nome = (string)config.Descendants("service").Single(s => (string)s.Attribute("name") == typeof(HikvisionService).FullName).Element("endpoint").Attribute("bindingConfiguration");
            var mapper = (string)config.Descendants("binding").Single(b => (string)b.Attribute("name") == nome).Attribute("contentTypeMapper");
            return new WebHttpBinding { ContentTypeMapper = (WebContentTypeMapper)Activator.CreateInstance(Type.GetType(mapper, true)) };
        }

        [Fact]
        public void EventosJsonEXmlChegamAosTratadores()
        {
            HostNoMono.Servico(typeof(HikvisionService), typeof(IHikvisionService), "HikvisionService/", (cliente, endereco) =>
            {
                cliente.PostAsync(new Uri(endereco, "AccessControllerEvent"), new StringContent("{\"AccessControllerEvent\":{\"employeeNoString\":\"7001\",\"subEventType\":75}}", Encoding.UTF8, "application/json")).Wait();
                cliente.PostAsync(new Uri(endereco, "EventLpr"), new StringContent("<EventNotificationAlert><ANPR><licensePlate>ABC1D23</licensePlate></ANPR></EventNotificationAlert>", Encoding.UTF8, "application/xml")).Wait();
            }, Binding());

            using (var db = new IntegradorDbContext())
            {
                Assert.True(db.Log.Any(l => l.descricao.StartsWith("Recebido evento de terminal Hikvision")));
                Assert.True(db.Log.Any(l => l.descricao.StartsWith("Recebida placa de câmera Hikvision")));
            }
        }

        // A terminal in online validation posts the event as multipart, the JSON and then the picture (whose
        // bytes hold braces): the service asks the desktop over the pipe for the answer to the terminal and
        // records the event.
        [Fact]
        public void EventoMultipartComFotoEhGravadoEPedeAResposta()
        {
            using (var db = new IntegradorDbContext())
            {
                db.Modulo.Add(new MiveMex.DB.Model.Modulo { modulo = 31, condominio_id = 1, nome = "Facial Hikvision", ip = "127.0.0.1", porta = 80, modulo_tipo_id = (int)MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL, validacao_online = true, ativo = true });
                db.Receptor.Add(new MiveMex.DB.Model.Receptor { receptor = 310, modulo_id = 31, receptor_numero = 1, receptor_tipo = "FC", nome = "Facial", ativo = true });
                db.ReceptorSaida.Add(new MiveMex.DB.Model.ReceptorSaida { receptor_saida = 3100, receptor_id = 310, numero = 1, nome = "Portão", direcao = "E", ativo = true });
                db.DispositivoTipo.Add(new MiveMex.DB.Model.DispositivoTipo { dispositivo_tipo = (int)MiveMex.Enumeration.TipoDispositivo.CARTAO });
                db.Dispositivo.Add(new MiveMex.DB.Model.Dispositivo { condominio_id = 1, tipo_id = (int)MiveMex.Enumeration.TipoDispositivo.CARTAO, serial = "99887766", ativo = true, dt_insert = DateTime.Now });
                db.SaveChanges();
            }
            Mensagem pedido = null;
            try
            {
                HostNoMono.Servico(typeof(HikvisionService), typeof(IHikvisionService), "HikvisionService/", (cliente, endereco) =>
                {
                    using (var integrador = new NamedPipeServerStream("IntegradorPipeComunicacao", PipeDirection.InOut, 1, PipeTransmissionMode.Byte, PipeOptions.Asynchronous))
                    {
                        // other parts of the service left running by other tests also use the pipe
                        var atendimento = Task.Run(() =>
                        {
                            while (true)
                            {
                                var mensagem = PipeDoIntegrador.Receber(integrador, out _);
                                integrador.Disconnect();
                                if (mensagem?.tipo == "LiberarAcessoOnlineHikvision")
                                    return mensagem;
                            }
                        });
                        var foto = new ByteArrayContent(new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 0x7B, 0x00, 0x7D, 0xC3, 0x7D, 0xFF, 0xD9 });
                        foto.Headers.ContentType = new MediaTypeHeaderValue("image/jpeg");
                        // an event of months ago: the later notices to the desktop (CallNamedPipes) stay out of other tests' pipes
                        var corpo = new MultipartFormDataContent
                        {
                            { new StringContent("{\"dateTime\":\"2026-03-02T08:00:00-03:00\",\"AccessControllerEvent\":{\"cardNo\":\"99887766\",\"subEventType\":1,\"remoteCheck\":true,\"serialNo\":12}}", Encoding.UTF8, "application/json"), "AccessControllerEvent" },
                            { foto, "Picture", "Picture.jpg" }
                        };
                        cliente.PostAsync(new Uri(endereco, "AccessControllerEvent"), corpo).Wait();
                        Assert.True(atendimento.Wait(30000), "the service asked the desktop nothing");
                        pedido = atendimento.Result;
                    }
                }, Binding());

                var liberacao = JsonConvert.DeserializeObject<LiberacaoAcessoOnlineHikvision>(pedido.parametro.ToString());
                Assert.Equal((31, 12, "99887766"), (liberacao.ModuloId, liberacao.Serial, liberacao.Identificador));
                using (var db = new IntegradorDbContext())
                    Assert.True(db.Evento.Any(x => x.modulo == 31 && x.serial == "99887766" && x.receptor_saida_id == 3100));
            }
            finally
            {
                // the event of an unknown terminal (the other test) comes from this same address
                using (var db = new IntegradorDbContext())
                {
                    db.Modulo.Single(x => x.modulo == 31).ativo = false;
                    db.SaveChanges();
                }
            }
        }
    }
}
