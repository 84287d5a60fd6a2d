using Org.BouncyCastle.Crypto.Engines;
using Org.BouncyCastle.Crypto.Modes;
using Org.BouncyCastle.Crypto.Paddings;
using Org.BouncyCastle.Crypto.Parameters;
using System;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace MiveMex.Support
{
    /// <summary>
    /// Encryption keyed by GlobalVariables.CHAVE_CRIPTOGRAFIA, for the values the central service
    /// and the credentials carry encrypted (QR codes, hash ids, passwords and the condominium's
    /// ativo flag). Encrypt/Decrypt use AES, or GOST 28147-89 when gost is true, in CBC mode with
    /// a zero IV so that the same text always gives the same cipher (stored values are compared
    /// encrypted), written in base 64. WeakEncrypt/WeakDecrypt XOR the text with the key and
    /// write it in hexadecimal, short enough for card readers.
    /// </summary>
    public static class Security
    {
        private static byte[] Chave()
        {
            using (var sha = SHA256.Create())
                return sha.ComputeHash(Encoding.UTF8.GetBytes(GlobalVariables.CHAVE_CRIPTOGRAFIA));
        }

        public static string Encrypt(string texto, bool gost = false)
        {
            if (texto == null)
                return null;
            return Convert.ToBase64String(Cifrar(true, gost, Encoding.UTF8.GetBytes(texto)));
        }

        /// <summary>
        /// The text, or null when the value is not a cipher of this key (so a value encrypted
        /// under another key never reads as a valid one).
        /// </summary>
        public static string Decrypt(string cifrado, bool gost = false)
        {
            if (cifrado == null)
                return null;
            try
            {
                return Encoding.UTF8.GetString(Cifrar(false, gost, Convert.FromBase64String(cifrado)));
            }
            // Um tamanho que não é múltiplo do bloco dá CryptographicException no .NET e ArgumentException no Mono
            catch (Exception ex) when (ex is FormatException || ex is CryptographicException || ex is ArgumentException || ex is Org.BouncyCastle.Crypto.CryptoException)
            {
                return null;
            }
        }

        public static string WeakEncrypt(string texto)
        {
            if (texto == null)
                return null;
            byte[] dados = Xor(Encoding.UTF8.GetBytes(texto));
            return string.Concat(dados.Select(b => b.ToString("X2")));
        }

        /// <summary>
        /// The text, or null when the value is not hexadecimal.
        /// </summary>
        public static string WeakDecrypt(string cifrado)
        {
            if (cifrado == null)
                return null;
            if (cifrado.Length % 2 != 0 || !cifrado.All(Uri.IsHexDigit))
                return null;
            byte[] dados = Enumerable.Range(0, cifrado.Length / 2).Select(i => Convert.ToByte(cifrado.Substring(i * 2, 2), 16)).ToArray();
            return Encoding.UTF8.GetString(Xor(dados));
        }

        /// <summary>
        /// A QR code as the printers encrypt it under the condominium's setting
        /// (Integrador.GlobalVariables.QR_CODE_CRIPTOGRAFIA): GOST, XOR, and AES otherwise. Null when
        /// the code is not such a cipher.
        /// </summary>
        public static string DecryptQRCode(string cifrado)
        {
            switch (Integrador.GlobalVariables.QR_CODE_CRIPTOGRAFIA)
            {
                case (int)Enumeration.CryptoTipo.GOST:
                    return Decrypt(cifrado, true);
                case (int)Enumeration.CryptoTipo.XOR:
                    return WeakDecrypt(cifrado);
                default:
                    return Decrypt(cifrado, false);
            }
        }

        private static byte[] Xor(byte[] dados)
        {
            byte[] chave = Chave();
            return dados.Select((b, i) => (byte)(b ^ chave[i % chave.Length])).ToArray();
        }

        private static byte[] Cifrar(bool cifrar, bool gost, byte[] dados)
        {
            byte[] chave = Chave();
            if (gost)
            {
                var cifra = new PaddedBufferedBlockCipher(new CbcBlockCipher(new Gost28147Engine()), new Pkcs7Padding());
                cifra.Init(cifrar, new ParametersWithIV(new KeyParameter(chave), new byte[8]));
                return cifra.DoFinal(dados);
            }
            using (var aes = Aes.Create())
            {
                aes.Key = chave;
                aes.IV = new byte[16];
                aes.Mode = CipherMode.CBC;
                aes.Padding = PaddingMode.PKCS7;
                using (var transform = cifrar ? aes.CreateEncryptor() : aes.CreateDecryptor())
                    return transform.TransformFinalBlock(dados, 0, dados.Length);
            }
        }
    }
}
