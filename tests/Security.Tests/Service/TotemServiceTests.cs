/*
 * Seeds a condominium, one block and two active units in the empty database, then hosts the kiosk
 * service and checks over HTTP the condominium it returns and which units the Destino search
 * picks.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using IntegradorVDSControlIdService.API;
using MiveMex.DB;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Security.Tests.Service
{
    /// <summary>
    /// The kiosk API hosted as the service hosts it (webHttp endpoint) on this machine, over a site that
    /// has no logo file: the condominium is answered without a photo, and a unit is found by the name a
    /// visitor types.
    /// </summary>
    [Collection("Banco de dados")]
    public class TotemServiceTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        [Fact]
        public void CondominioSemLogoEDestinoPeloNomeDigitado()
        {
            using (var db = new IntegradorDbContext())
            {
                // Ids 1, 10, 101 and 102 link condominium, block and units, and the asserts below
                // refer to them.
                db.Condominio.Add(new MiveMex.DB.Model.Condominio { condominio = 1, nome = "Residencial Teste" });
                db.Bloco.Add(new MiveMex.DB.Model.Bloco { bloco = 10, condominio_id = 1, nome = "Torre Norte", ativo = true });
                db.Unidade.Add(new MiveMex.DB.Model.Unidade { unidade = 101, bloco_id = 10, nome = "Apto 1", cond = 1, ativo = true });
                db.Unidade.Add(new MiveMex.DB.Model.Unidade { unidade = 102, bloco_id = 10, nome = "Apto 2", cond = 1, ativo = true });
                db.SaveChanges();
            }

            HostNoMono.Servico(typeof(TotemService), typeof(ITotemService), "TotemService/", (cliente, endereco) =>
            {
                var condominio = JObject.Parse(cliente.GetStringAsync(new Uri(endereco, "Condominio")).Result);
                Assert.Equal("Residencial Teste", (string)condominio["Nome"]);
                // The missing logo yields an empty string, not null or an absent field.
                Assert.Equal("", (string)condominio["Foto"]);

                // Destino takes the typed text as a JSON string, hence the quotes inside the body.
                var resposta = cliente.PostAsync(new Uri(endereco, "Destino"), new StringContent("\"Apto 1\"", Encoding.UTF8, "application/json")).Result;
                var destinos = JArray.Parse(resposta.Content.ReadAsStringAsync().Result);
                // Single fails if the name also matched the other unit.
                var unidade = destinos.Single();
                Assert.Equal(101, (int)unidade["Id"]);
                Assert.Equal("Torre Norte", (string)unidade["BlocoNome"]);

                // A lower-case word of the block name plus the unit number must still pick only
                // unit 102.
                resposta = cliente.PostAsync(new Uri(endereco, "Destino"), new StringContent("\"norte 2\"", Encoding.UTF8, "application/json")).Result;
                Assert.Equal(102, (int)JArray.Parse(resposta.Content.ReadAsStringAsync().Result).Single()["Id"]);
            });
        }
    }
}
