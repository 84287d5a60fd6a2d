using MiveMex.Controller;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests.Devices
{
    public class ImpressoraControllerTests
    {
        /// <summary>
        /// Scans each offset where the needle still fits and returns the first match, or -1. For
        /// example, a 6-byte needle in a 10-byte haystack is tried at offsets 0 to 4.
        /// </summary>
        private static int IndexOf(byte[] haystack, byte[] needle)
        {
            for (int i = 0; i + needle.Length <= haystack.Length; i++)
                if (haystack.Skip(i).Take(needle.Length).SequenceEqual(needle)) return i;
            return -1;
        }

        private static byte[] Imprimir(string codigoBarras, StandInTcpDevice impressora)
        {
            var controller = new ImpressoraController(new ImpressoraIp("127.0.0.1", impressora.Port.ToString(), 1, default(ImpressoraModelo)));
            controller.Conectar();
            Assert.True(StandInTcpDevice.WaitFor(() => impressora.Connections == 1), "the printer was not reached");
            System.Threading.Thread.Sleep(200);
            controller.ImprimirTemplateVisitante(codigoBarras, "Maria Souza", "101", "Bloco B", "Condominio Azul", new DateTime(2026, 1, 2, 3, 4, 5));
            // the pass ends with the partial cut (0x10)
            Assert.True(StandInTcpDevice.WaitFor(() => impressora.Received.LastOrDefault() == 0x10), "the pass was not cut");
            controller.Desconectar();
            // Read only after the cut byte has arrived, so it holds the whole pass.
            return impressora.Received;
        }

        // A visitor pass sent over TCP reaches the printer: name, destination, the EAN-13 barcode of the
        // code padded to 12 digits, then the cut.
        [Fact]
        public void PasseDeVisitanteChegaNaImpressora()
        {
            using (var impressora = new StandInTcpDevice())
            {
                var recebido = Imprimir("4567", impressora);
                var texto = Encoding.GetEncoding(437).GetString(recebido);
                Assert.Contains("Maria Souza", texto);
                Assert.Contains("Destino: Bloco B - 101", texto);
                // Finds the start of the barcode command by its 6-byte prefix. The 12 bytes after
                // that prefix are the code itself.
                var codigo = IndexOf(recebido, new byte[] { 0x1b, 0x49, 0x04, 0x02, 0x78, 0x0c });
                Assert.True(codigo >= 0, "no barcode command");
                // "4567" is padded with eight leading zeros to reach 12 digits.
                Assert.Equal("000000004567", Encoding.ASCII.GetString(recebido, codigo + 6, 12));
            }
        }

        // A pass printed while the keep-alive holds no connection (after its ten-second window has closed) still
        // reaches the printer.
        [Fact]
        public void PasseForaDaJanelaDoKeepAliveChegaNaImpressora()
        {
            using (var impressora = new StandInTcpDevice())
            {
                var controller = new ImpressoraController(new ImpressoraIp("127.0.0.1", impressora.Port.ToString(), 1, default(ImpressoraModelo)));
                controller.Conectar();
                Assert.True(StandInTcpDevice.WaitFor(() => impressora.Connections == 1), "the printer was not reached");
                System.Threading.Thread.Sleep(200);
                // The keep-alive connection is closed here, so the print below has to reach the
                // printer without it.
                controller.Desconectar();

                controller.ImprimirTemplateVisitante("4567", "Maria Souza", "101", "Bloco B", "Condominio Azul", new DateTime(2026, 1, 2, 3, 4, 5));

                Assert.True(StandInTcpDevice.WaitFor(() => impressora.Received.LastOrDefault() == 0x10), "the pass was not printed");
                Assert.Contains("Maria Souza", Encoding.GetEncoding(437).GetString(impressora.Received));
            }
        }

        // A code longer than EAN-13's 12 digits is refused: the pass prints without a barcode.
        [Fact]
        public void CodigoDeBarrasLongoNaoEhImpresso()
        {
            using (var impressora = new StandInTcpDevice())
            {
                // Thirteen digits, one more than the 12 the barcode takes.
                var recebido = Imprimir("1234567890123", impressora);
                Assert.Contains("Maria Souza", Encoding.GetEncoding(437).GetString(recebido));
                // Only the first four prefix bytes are searched, so a barcode command with any
                // length byte counts as printed.
                Assert.Equal(-1, IndexOf(recebido, new byte[] { 0x1b, 0x49, 0x04, 0x02 }));
            }
        }
    }
}
