using MiveMexLibrary;
using Xunit;

namespace Security.Tests.Core
{
    public class IntegradorLibTests
    {
        // A card read as hex by a reader (facility 123, number 45678) is written to a Control iD
        // controller as facility * 2^32 + number, the way DispositivoController sends cards; the
        // controller's card value of an unknown card comes back to the same printed form and hex.
        [Fact]
        public void CartaoLidoEmHexaVaiAoControlIdEVolta()
        {
            string wiegand = IntegradorLib.ConverterParaWiegand("7bb26e");
            Assert.Equal("12345678", wiegand);

            long valorControlId = IntegradorLib.ConverterDeWiegandControlId(wiegand);
            Assert.Equal(123L * 4294967296L + 45678L, valorControlId);

            string devolvido = IntegradorLib.ConverterParaWiegandControlId(valorControlId.ToString());
            Assert.Equal("12345678", devolvido);
            Assert.Equal("7BB26E", IntegradorLib.ConverterDeWiegand(devolvido).ToUpper());
        }

        // A real-time record of the controller keeps the zero bytes of the reading buffer;
        // its fields are read in the SDK's order, and a user line's dates are yyyyMMdd, 0 = none.
        [Fact]
        public void ControladoraIntelbrasEventoEUsuario()
        {
            var evento = IntegradorLib.InterpretarEventoIntelbrasControladora("2024-05-06 07:08:09,15,3456789,2,0,1,4\0\0\0");
            Assert.Equal("2024-05-06 07:08:09", evento.date);
            Assert.Equal("15", evento.employee);
            Assert.Equal("3456789", evento.card);
            Assert.Equal("2", evento.doorNumber);
            Assert.Equal("0", evento.eventType);
            Assert.Equal("1", evento.entryStatus);
            Assert.Equal("4", evento.verificationMode);

            var usuario = IntegradorLib.InterpretarDispositivoIntelbrasControladora("3456789,15,,1,20210101,0,0");
            Assert.Equal("3456789", usuario.cartao);
            Assert.Equal("15", usuario.pin);
            Assert.Equal(new System.DateTime(2021, 1, 1), usuario.dtIni);
            Assert.Null(usuario.dtFim);
        }

        // A credential read back from a Guarita module, laid out as the registration writes it:
        // a fingerprint (type 5) keeps its counter in decimal, a remote control (type 1) its
        // 28-bit serial.
        [Fact]
        public void GuaritaDispositivoLidoDoModulo()
        {
            byte[] registro = new byte[39];
            registro[0] = 0x53; registro[1] = 0x12; registro[2] = 0x34; registro[3] = 0x56;
            registro[4] = 0x00; registro[5] = 0x0C;
            System.Text.Encoding.ASCII.GetBytes("JOAO SILVA        ").CopyTo(registro, 11);
            registro[30] = 7; registro[31] = 2;
            System.Text.Encoding.ASCII.GetBytes("ABC1234").CopyTo(registro, 32);

            var biometria = IntegradorLib.interpretarDadosDispositivo(Hex(registro));
            Assert.Equal("5", biometria.Tipo);
            Assert.Equal("123456", biometria.Serial);
            Assert.Equal("12", biometria.Contador);
            Assert.Equal("JOAO SILVA", biometria.Identificacao.Trim());
            Assert.Equal("ABC1234", biometria.Placa);

            registro[0] = 0x1A;
            var controle = IntegradorLib.interpretarDadosDispositivo(Hex(registro));
            Assert.Equal("1", controle.Tipo);
            Assert.Equal("A123456", controle.Serial);
            Assert.Equal("000C", controle.Contador);
        }

        private static string Hex(byte[] bytes)
        {
            return string.Concat(System.Linq.Enumerable.Select(bytes, b => b.ToString("X2")));
        }
    }
}
