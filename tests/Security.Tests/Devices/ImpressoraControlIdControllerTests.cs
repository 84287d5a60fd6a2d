using MiveMex.Controller.Impressora;
using MiveMex.Enumeration;
using MiveMex.Model.Modulo;
using System;
using System.Linq;
using System.Text;
using Xunit;

namespace Security.Tests.Devices
{
    public class ImpressoraControlIdControllerTests
    {
        // A visitor pass on the Control iD printer: the visitor's name and destination as text, the serial
        // stored as a QR code symbol and printed, then the cut.
        [Fact]
        public void PasseComQrCodeChegaNaImpressora()
        {
            using (var impressora = new StandInTcpDevice())
            {
                var controller = new ImpressoraControlIdController(new ImpressoraIp("127.0.0.1", impressora.Port.ToString(), 1, ImpressoraModelo.PRINT_ID));
                Assert.True(controller.Conectar());
                controller.ImprimirTemplateVisitante("VIS-000123", "Carla Dias", "101", "Bloco B", "Condominio Azul", new DateTime(2026, 1, 2, 8, 0, 0), new DateTime(2026, 1, 2, 18, 0, 0));
                Assert.True(StandInTcpDevice.WaitFor(() => Enumerable.Reverse(impressora.Received).Take(2).SequenceEqual(new byte[] { 0x01, 0x56 })), "the pass was not cut");
                controller.Desconectar();

                var recebido = impressora.Received;
                var texto = Encoding.GetEncoding(437).GetString(recebido);
                Assert.Contains("CARLA DIAS", texto);
                Assert.Contains("Destino: Bloco B - 101", texto);
                // store the symbol data (GS ( k pL pH 49 80 48 + data), then print it (GS ( k 3 0 49 81 48)
                var dados = Encoding.ASCII.GetBytes("VIS-000123");
                var guarda = new byte[] { 0x1D, 0x28, 0x6B, (byte)(dados.Length + 3), 0, 0x31, 0x50, 0x30 }.Concat(dados).ToArray();
                Assert.True(Contem(recebido, guarda), "the QR data was not stored");
                Assert.True(Contem(recebido, new byte[] { 0x1D, 0x28, 0x6B, 3, 0, 0x31, 0x51, 0x30 }), "the QR code was not printed");
            }
        }

        private static bool Contem(byte[] a, byte[] b)
        {
            for (int i = 0; i + b.Length <= a.Length; i++)
                if (a.Skip(i).Take(b.Length).SequenceEqual(b)) return true;
            return false;
        }
    }
}
