using Integrador.Controller;
using MiveMex.Model.Modulo.Intelbras;
using System.Text;
using Xunit;

namespace Security.Tests.Devices
{
    // Runs on an empty database of its own (the DB part's BancoVazio), one class of the collection at a time.
    [Collection("Banco de dados")]
    public class IntelbrasCameraControllerTests : IClassFixture<Security.Tests.DB.BancoVazio>
    {
        // The camera answers the event attach with its Digest challenge and keeps the HTTP/1.1
        // connection open; the listener still comes back with the attach signed with that challenge.
        // This stand-in refuses the signed attach too, which ends the listening without a reconnect.
        [Fact]
        public void DesafioDigestComConexaoAbertaLevaAoAttachAssinado()
        {
            var desafio = Encoding.ASCII.GetBytes("HTTP/1.1 401 Unauthorized\r\nWWW-Authenticate: Digest realm=\"Camera\", qop=\"auth\", nonce=\"n0nce42\", opaque=\"op\"\r\nContent-Length: 0\r\n\r\n");
            using (var camera = new StandInTcpDevice(pedido => desafio))
            {
                var controller = new IntelbrasCameraController(new IntelbrasCamera("127.0.0.1", camera.Port.ToString(), 7, "admin", "senha"));
                controller.Conectar();
                Assert.True(StandInTcpDevice.WaitFor(() => Encoding.ASCII.GetString(camera.Received).Contains("Authorization: Digest username=\"admin\",realm=\"Camera\",nonce=\"n0nce42\""), 5000));
            }
        }
    }
}
