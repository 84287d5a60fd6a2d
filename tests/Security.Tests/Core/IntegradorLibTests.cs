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

        // Facility and number keep their places when they are short: facility 1, number 5.
        [Fact]
        public void WiegandCurtoMantemFacilityENumero()
        {
            Assert.Equal("00100005", IntegradorLib.ConverterParaWiegand("10005"));
            Assert.Equal("10005", IntegradorLib.ConverterDeWiegand("100005"));
        }
    }
}
