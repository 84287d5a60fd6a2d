/*
 * Plain holder pairing an Action taking a string, an int and a byte array with a serial, two ids
 * and feature bytes.
 */
using System;

namespace MiveMex.Controller.CallbackModel
{
    class LeituraDispositivoCallback
    {
        public Action<String, int, byte[]> Callback { get; set; }

        public String Serial { get; set; }
        public int IdBiometria { get; set; }

        public int IdMorador { get; set; }

        public byte[] BiometriaFeature { get; set; }

    }
}
