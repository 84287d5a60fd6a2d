using Integrador.Controller.Impressora;
using Integrador.Model;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using Security.Tests.Devices;
using System.Text;
using Xunit;

namespace Security.Tests.Controllers
{
    public class ImpressoraElginL42ProControllerTests
    {
        private static ImpressoraElginL42ProController Controller(int porta)
        {
            var impressoraIp = new ImpressoraIp("127.0.0.1", porta.ToString(), 1, ImpressoraModelo.Zebra42477a);
            return new ImpressoraElginL42ProController(new ElginL42Pro(impressoraIp, ElginL42Pro.TipoConexaoL42.TCP_IP));
        }

        // A parcel label goes to the network printer as one ZPL label: the label size, the unit centred in
        // its block, the name in upper case and the date; ZPL command characters in the texts are dropped.
        [Fact]
        public void EtiquetaZplChegaNaImpressora()
        {
            using (var impressora = new StandInTcpDevice())
            {
                Assert.True(Controller(impressora.Port).ImprimirEtiqueta("Bloco^A 101~", "maria souza", "18/12/2026"));
                Assert.True(StandInTcpDevice.WaitFor(() => Encoding.ASCII.GetString(impressora.Received).EndsWith("^XZ")), "no label received");

                var zpl = Encoding.ASCII.GetString(impressora.Received);
                Assert.StartsWith("^XA^PW800^LL400", zpl);
                Assert.Contains("^FB800,1,0,C,0^FDBlocoA 101^FS", zpl);
                Assert.Contains("^FDMARIA SOUZA^FS", zpl);
                Assert.Contains("^FD18/12/2026^FS", zpl);
            }
        }

        // A network printer whose address lies inside the machine's own (27.0.0.1 beside 127.0.0.1) is
        // reached over TCP/IP; only the machine's own address means the local USB printer.
        [Fact]
        public void ImpressoraDeRedeComIpDentroDoDaMaquinaUsaTcp()
        {
            var impressoraIp = new ImpressoraIp(Integrador.Utility.Util.GetIPMachine().Substring(1), "9100", 1, ImpressoraModelo.Zebra42477a);
            Assert.Equal(ElginL42Pro.TipoConexaoL42.TCP_IP, new ImpressoraElginL42ProController(impressoraIp, true).GetImpressora.TipoConexao);
        }

        // With no printer listening the label is not sent and the print reports failure.
        [Fact]
        public void SemImpressoraEtiquetaFalha()
        {
            Assert.False(Controller(StandInHttp.PortaLivre()).ImprimirEtiqueta("101", "Maria", "18/12/2026"));
        }
    }
}
