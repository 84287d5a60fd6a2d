// Stand-in for the Hikvision USB fingerprint reader library (the FPModule_* functions that FingerPrintUsbController
// calls through FPutils). No reader is attached to this machine, so opening the device answers
// FP_CONNECTION_ERR and the capture calls answer the same; the image conversion to BMP does its real work.
// Only the members that the controller uses.
using System;
using System.Runtime.InteropServices;

namespace Integrador.Controller.Hikvision
{
    public static class FPutils
    {
        public const int FP_SUCCESS = 0;
        public const int FP_CONNECTION_ERR = 1;
        public const int FP_FTP_MAX = 0x200;
        public const int FP_IMAGE_WIDTH = 256;
        public const int FP_IMAGE_HEIGHT = 360;
        public const int FP_BMP_HEADER = 1078;

        [StructLayout(LayoutKind.Sequential)]
        public struct FP_IMAGE_DATA
        {
            public int dwWidth;
            public int dwHeight;
            public IntPtr pbyImage;
        }

        private static bool aberto;

        public static int FPModule_OpenDevice() { return FP_CONNECTION_ERR; }

        public static int FPModule_CloseDevice()
        {
            if (!aberto) return FP_CONNECTION_ERR;
            aberto = false;
            return FP_SUCCESS;
        }

        public static int FPModule_GetDeviceInfo(byte[] devInfo) { return FP_CONNECTION_ERR; }
        public static int FPModule_InstallMessageHandler(Delegate handler) { return aberto ? FP_SUCCESS : FP_CONNECTION_ERR; }
        public static int FPModule_SetTimeout(int timeoutSegundos) { return aberto ? FP_SUCCESS : FP_CONNECTION_ERR; }
        public static int FPModule_SetCollectTimes(int vezes) { return aberto ? FP_SUCCESS : FP_CONNECTION_ERR; }
        public static int FPModule_FpEnroll(byte[] fpTemplate) { return FP_CONNECTION_ERR; }
        public static int FPModule_CaptureImage(byte[] image, ref int width, ref int height) { return FP_CONNECTION_ERR; }

        /// <summary>
        /// Quality of a template; the reader's score is not known without the device, so 0.
        /// </summary>
        public static int FPModule_GetQuality(byte[] fpTemplate) { return 0; }

        /// <summary>
        /// Writes an 8-bit grey BMP (file header, info header, 256-entry grey palette, bottom-up rows padded to 4
        /// bytes) of the raw image into bmp.
        /// </summary>
        public static int ImgBufferToBmpBuffer(byte[] image, int width, int height, byte[] bmp)
        {
            int linha = (width + 3) & ~3;
            int tamanho = FP_BMP_HEADER + linha * height;
            if (image == null || bmp == null || bmp.Length < tamanho || image.Length < width * height)
                return 4;
            Array.Clear(bmp, 0, tamanho);
            bmp[0] = (byte)'B'; bmp[1] = (byte)'M';
            BitConverter.GetBytes(tamanho).CopyTo(bmp, 2);
            BitConverter.GetBytes(FP_BMP_HEADER).CopyTo(bmp, 10);
            BitConverter.GetBytes(40).CopyTo(bmp, 14);
            BitConverter.GetBytes(width).CopyTo(bmp, 18);
            BitConverter.GetBytes(height).CopyTo(bmp, 22);
            BitConverter.GetBytes((short)1).CopyTo(bmp, 26);
            BitConverter.GetBytes((short)8).CopyTo(bmp, 28);
            BitConverter.GetBytes(linha * height).CopyTo(bmp, 34);
            BitConverter.GetBytes(256).CopyTo(bmp, 46);
            for (int i = 0; i < 256; i++)
            {
                bmp[54 + i * 4] = (byte)i;
                bmp[54 + i * 4 + 1] = (byte)i;
                bmp[54 + i * 4 + 2] = (byte)i;
            }
            for (int y = 0; y < height; y++)
                Buffer.BlockCopy(image, y * width, bmp, FP_BMP_HEADER + (height - 1 - y) * linha, width);
            return FP_SUCCESS;
        }
    }
}
