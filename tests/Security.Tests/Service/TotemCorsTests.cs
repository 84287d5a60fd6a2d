using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using IntegradorVDSControlIdService.API;
using IntegradorVDSControlIdService.Support;
using Xunit;

namespace Security.Tests.Service
{
    /// <summary>
    /// The kiosk API hosted as the service hosts it (webHttp endpoint, CORS service behaviour) on
    /// this machine: a browser's preflight on any path gets 200 and the CORS headers.
    /// </summary>
    public class TotemCorsTests
    {
        [Fact]
        public void PreflightEmQualquerCaminhoDoTotemRecebeCabecalhosCors()
        {
            HostNoMono.Servico(typeof(TotemService), typeof(ITotemService), "TotemService/", (cliente, endereco) =>
            {
                var pedido = new HttpRequestMessage(new HttpMethod("OPTIONS"), new Uri(endereco, "Visita"));
                pedido.Headers.Add("Origin", "http://totem.local");
                pedido.Headers.Add("Access-Control-Request-Method", "POST");

                var resposta = cliente.SendAsync(pedido).Result;

                Assert.Equal(HttpStatusCode.OK, resposta.StatusCode);
                Assert.Equal("*", resposta.Headers.GetValues("Access-Control-Allow-Origin").Distinct().Single());
                Assert.Contains("POST", string.Join(",", resposta.Headers.GetValues("Access-Control-Allow-Methods")));
                // Only the service behaviour's inspector allows X-Requested-With.
                Assert.Contains("X-Requested-With", string.Join(",", resposta.Headers.GetValues("Access-Control-Allow-Headers")));
            }, configurar: host => host.Description.Behaviors.Add(new CorsServiceBehavior()));
        }
    }
}
