using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using MiveMex.WSAcesso;
using Xunit;

namespace Security.Tests.Forms
{
    public class WSAcessoV3Tests
    {
        [Fact]
        public void GetDtHoraEnviaOPedidoELeAHoraDoServidor()
        {
            var porta = PortaLivre();
            var listener = new HttpListener();
            listener.Prefixes.Add($"http://127.0.0.1:{porta}/");
            listener.Start();
            try
            {
                string corpo = null, acao = null;
                var servidor = Task.Run(() =>
                {
                    var ctx = listener.GetContext();
                    acao = ctx.Request.Headers["SOAPAction"];
                    using (var leitor = new StreamReader(ctx.Request.InputStream, Encoding.UTF8))
                        corpo = leitor.ReadToEnd();
                    var resposta = Encoding.UTF8.GetBytes(
                        "<?xml version=\"1.0\" encoding=\"utf-8\"?>" +
                        "<soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" +
                        "<getDtHoraResponse xmlns=\"http://tempuri.org/\"><getDtHoraResult>2024-03-05T14:07:09</getDtHoraResult></getDtHoraResponse>" +
                        "</soap:Body></soap:Envelope>");
                    ctx.Response.ContentType = "text/xml; charset=utf-8";
                    ctx.Response.OutputStream.Write(resposta, 0, resposta.Length);
                    ctx.Response.Close();
                });

                var ws = new WSAcessoV3 { Url = $"http://127.0.0.1:{porta}/WSAcessoV3.asmx" };
                var resultado = ws.getDtHora(new Requisicao { token = "tk-1", versao = "6.6.176", pagina = 2 });
                servidor.Wait(10000);

                Assert.Equal("2024-03-05T14:07:09", resultado);
                Assert.Contains("http://tempuri.org/getDtHora", acao);
                Assert.Contains("<token>tk-1</token>", corpo);
                Assert.Contains("<pagina>2</pagina>", corpo);
            }
            finally
            {
                listener.Stop();
            }
        }

        private static int PortaLivre()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            var porta = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return porta;
        }
    }
}
