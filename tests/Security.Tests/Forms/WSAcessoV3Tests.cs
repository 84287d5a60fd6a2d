using MiveMex.WSAcesso;
using Security.Tests.Devices;
using Xunit;

namespace Security.Tests.Forms
{
    public class WSAcessoV3Tests
    {
        [Fact]
        public void GetDtHoraEnviaOPedidoELeAHoraDoServidor()
        {
            string corpo = null, acao = null;
            // The handler runs while getDtHora is in progress, so acao and corpo are already set
            // when the asserts read them after the call.
            using (var servidor = new StandInHttp((ctx, recebido) =>
            {
                acao = ctx.Request.Headers["SOAPAction"];
                corpo = recebido;
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                return "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                    "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                    "<getDtHoraResponse xmlns=\"http://tempuri.org/\"><getDtHoraResult>2024-03-05T14:07:09</getDtHoraResult></getDtHoraResponse>" +
                    "</soap:Body></soap:Envelope>";
            }))
            {
                var ws = new WSAcessoV3 { Url = $"http://127.0.0.1:{servidor.Port}/WSAcessoV3.asmx" };
                // The pagina value is checked in the envelope below, to show that the numeric
                // fields of Requisicao are sent as elements.
                var resultado = ws.getDtHora(new Requisicao { token = "tk-1", versao = "6.6.176", pagina = 2 });

                Assert.Equal("2024-03-05T14:07:09", resultado);
                Assert.Contains("http://tempuri.org/getDtHora", acao);
                Assert.Contains("<token>tk-1</token>", corpo);
                Assert.Contains("<pagina>2</pagina>", corpo);
            }
        }
    }
}
