// Stand-in for the AvzScanner fingerprint reader library (AvzScanner.dll, called through the OA99_PLUS_DEMO.Win32
// wrapper). No reader is attached to this machine: AvzFindDevice finds none, AvzOpenDevice fails and AvzGetImage
// leaves the image as it was. The template calls work on the bytes they get: AvzProcess derives a 256-byte
// feature from an image, the matches compare features byte for byte (AvzMatch 0 on a match, AvzMatchN the
// slot index or -1), pack/unpack join and split two features and AvzSaveHueBMPFile writes the image as a grey BMP.
// It is no fingerprint matcher. Only the members that the Integrador uses.
using System;
using System.IO;
using System.Security.Cryptography;

namespace OA99_PLUS_DEMO
{
    public static class Win32
    {
        public const int IMAGE_WIDTH = 256;
        public const int IMAGE_HEIGHT = 360;
        public const int FEATURE_SIZE = 256;

        public static byte[] gpImage = new byte[IMAGE_WIDTH * IMAGE_HEIGHT];
        public static byte[] gpBin = new byte[IMAGE_WIDTH * IMAGE_HEIGHT];
        public static byte[] gpFeatureA = new byte[FEATURE_SIZE];
        public static byte[] gpFeatureB = new byte[FEATURE_SIZE];
        public static byte[] gpFeatureBuf1 = new byte[FEATURE_SIZE * 2];

        public static int AvzFindDevice(byte[] nomes) { return 0; }
        public static uint AvzOpenDevice(short indice, short modo) { return 1; }
        public static void AvzCloseDevice(short indice) { }
        public static void AvzOpenLED(short indice) { }
        public static void AvzCloseLED(short indice) { }
        public static int AvzGetImage(short indice, byte[] imagem, ref ushort tempo) { return -1; }

        public static int AvzProcess(byte[] imagem, byte[] feature, byte[] bin, int a, int b, int limiar)
        {
            if (imagem == null || feature == null) return -1;
            byte[] bloco;
            using (var sha = SHA256.Create()) bloco = sha.ComputeHash(imagem);
            for (int i = 0; i < Math.Min(FEATURE_SIZE, feature.Length); i++)
                feature[i] = bloco[i % bloco.Length];
            return 0;
        }

        /// <summary>
        /// 0 when the features match, 1 when not (unsigned, as the callers read it into int or uint).
        /// </summary>
        public static ushort AvzMatch(byte[] featureA, byte[] featureB, int nivel, int limiar)
        {
            return (ushort)(Iguais(featureA, 0, featureB, 0) ? 0 : 1);
        }

        public static int AvzMatchN(byte[] feature, byte[] features, uint quantidade, int nivel, int limiar)
        {
            for (int i = 0; i < quantidade && (i + 1) * FEATURE_SIZE <= features.Length; i++)
                if (Iguais(feature, 0, features, i * FEATURE_SIZE)) return i;
            return -1;
        }

        public static ushort AvzPackFeature(byte[] featureA, byte[] featureB, byte[] destino)
        {
            Buffer.BlockCopy(featureA, 0, destino, 0, FEATURE_SIZE);
            Buffer.BlockCopy(featureB, 0, destino, FEATURE_SIZE, FEATURE_SIZE);
            return FEATURE_SIZE * 2;
        }

        public static int AvzUnpackFeature(byte[] origem, byte[] featureA, byte[] featureB)
        {
            if (origem == null || origem.Length < FEATURE_SIZE * 2) return -1;
            Buffer.BlockCopy(origem, 0, featureA, 0, FEATURE_SIZE);
            Buffer.BlockCopy(origem, FEATURE_SIZE, featureB, 0, FEATURE_SIZE);
            return 0;
        }

        public static int AvzSaveHueBMPFile(string caminho, byte[] imagem)
        {
            const int cabecalho = 1078;
            var bmp = new byte[cabecalho + IMAGE_WIDTH * IMAGE_HEIGHT];
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
            BitConverter.GetBytes(bmp.Length).CopyTo(bmp, 2);
            BitConverter.GetBytes(cabecalho).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(IMAGE_WIDTH).CopyTo(bmp, 18);
            BitConverter.GetBytes(IMAGE_HEIGHT).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)8).CopyTo(bmp, 28);
            BitConverter.GetBytes(256).CopyTo(bmp, 46);
            for (int i = 0; i < 256; i++)
                bmp[54 + i * 4] = bmp[55 + i * 4] = bmp[56 + i * 4] = (byte)i;
            for (int y = 0; y < IMAGE_HEIGHT; y++)
                Buffer.BlockCopy(imagem, y * IMAGE_WIDTH, bmp, cabecalho + (IMAGE_HEIGHT - 1 - y) * IMAGE_WIDTH, IMAGE_WIDTH);
            File.WriteAllBytes(caminho, bmp);
            return 0;
        }

        private static bool Iguais(byte[] a, int inicioA, byte[] b, int inicioB)
        {
            if (a == null || b == null || a.Length < inicioA + FEATURE_SIZE || b.Length < inicioB + FEATURE_SIZE) return false;
            for (int i = 0; i < FEATURE_SIZE; i++)
                if (a[inicioA + i] != b[inicioB + i]) return false;
            return true;
        }
    }
}
