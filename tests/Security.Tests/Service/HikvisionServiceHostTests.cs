using System;
using System.Linq;
using System.Net.Http;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.Text;
using System.Xml.Linq;
using IntegradorVDSControlIdService;
using MiveMex.DB;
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
        [Fact]
        public void EventosJsonEXmlChegamAosTratadores()
        {
            using (var db = new IntegradorDbContext())
            {
                db.ModuloTipo.Add(new MiveMex.DB.Model.ModuloTipo((int)MiveMex.Enumeration.ModuloTipo.HIKVISION_FACIAL, "Hikvision", null));
                db.SaveChanges();
            }
            var config = XDocument.Load(typeof(HikvisionService).Assembly.Location + ".config");
            var nome = (string)config.Descendants("service").Single(s => (string)s.Attribute("name") == typeof(HikvisionService).FullName).Element("endpoint").Attribute("bindingConfiguration");
            var mapper = (string)config.Descendants("binding").Single(b => (string)b.Attribute("name") == nome).Attribute("contentTypeMapper");
            var binding = new WebHttpBinding { ContentTypeMapper = (WebContentTypeMapper)Activator.CreateInstance(Type.GetType(mapper, true)) };

            HostNoMono.Rodar(() =>
            {
                var porta = new Random().Next(40000, 50000);
                var endereco = new Uri($"http://127.0.0.1:{porta}/HikvisionService/");
                using (var host = new ServiceHost(typeof(HikvisionService), endereco))
                {
                    host.AddServiceEndpoint(typeof(IHikvisionService), binding, "").Behaviors.Add(new WebHttpBehavior());
                    host.Open();
                    using (var cliente = new HttpClient())
                    {
                        cliente.PostAsync(new Uri(endereco, "AccessControllerEvent"), new StringContent("{\"AccessControllerEvent\":{\"employeeNoString\":\"7001\",\"subEventType\":75}}", Encoding.UTF8, "application/json")).Wait();
                        cliente.PostAsync(new Uri(endereco, "EventLpr"), new StringContent("<EventNotificationAlert><ANPR><licensePlate>ABC1D23</licensePlate></ANPR></EventNotificationAlert>", Encoding.UTF8, "application/xml")).Wait();
                    }
                }
            });

            using (var db = new IntegradorDbContext())
            {
                Assert.True(db.Log.Any(l => l.descricao.StartsWith("Recebido evento de terminal Hikvision")));
                Assert.True(db.Log.Any(l => l.descricao.StartsWith("Recebida placa de câmera Hikvision")));
            }
        }
    }
}
