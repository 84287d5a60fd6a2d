using Xunit;

namespace Security.Tests.Core
{
    public class SecurityTests
    {
        // The QR code written on a credential carries its serial encrypted the way the
        // condominium chose (AES, GOST or the short XOR form); reading the code back gives the
        // serial, and the same serial always gives the same code (stored codes are compared).
        [Fact]
        public void QrCodeDevolveOSerialDaCredencial()
        {
            string serial = "0012345678";
            foreach (bool gost in new[] { false, true })
            {
                string cifra = MiveMex.Support.Security.Encrypt(serial, gost);
                Assert.NotEqual(serial, cifra);
                Assert.Equal(cifra, MiveMex.Support.Security.Encrypt(serial, gost));
                Assert.Equal(serial, MiveMex.Support.Security.Decrypt(cifra, gost));
            }
            Assert.NotEqual(MiveMex.Support.Security.Encrypt(serial, false), MiveMex.Support.Security.Encrypt(serial, true));

            string curta = MiveMex.Support.Security.WeakEncrypt(serial);
            Assert.Matches("^[0-9A-F]+$", curta);
            Assert.Equal(serial, MiveMex.Support.Security.WeakDecrypt(curta));
        }
    

        // The condominium's ativo flag comes encrypted from the central service; a value
        // encrypted under another key, or no cipher at all, never reads as active ("1").
        [Fact]
        public void AtivoDeOutraChaveNaoValeComoAtivo()
        {
            string chave = MiveMex.GlobalVariables.CHAVE_CRIPTOGRAFIA;
            string deOutraChave;
            try
            {
                MiveMex.GlobalVariables.CHAVE_CRIPTOGRAFIA = chave + "-outra";
                deOutraChave = MiveMex.Support.Security.Encrypt("1", false);
            }
            finally
            {
                MiveMex.GlobalVariables.CHAVE_CRIPTOGRAFIA = chave;
            }
            Assert.NotEqual("1", MiveMex.Support.Security.Decrypt(deOutraChave, false));
            Assert.Null(MiveMex.Support.Security.Decrypt("não é cifra", false));
        }
    }
}
