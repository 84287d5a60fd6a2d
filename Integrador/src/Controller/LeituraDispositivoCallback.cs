using System;

namespace Integrador.Controller
{
    /// <summary>
    /// classe para guardar os dados de callbacks antes do retorno da leitura
    /// </summary>
    class LeituraDispositivoCallback
    {
        /// <summary>
        /// Invoked with the serial, the biometric id and the biometric feature once the read
        /// completes.
        /// </summary>
        public Action<string, int, byte[]> Callback { get; set; }
        public string Serial { get; set; }
        public int IdBiometria { get; set; }
        public int IdMorador { get; set; }
        public byte[] BiometriaFeature { get; set; }
    }
}
