using MiveMex.Enumeration;
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Media.Imaging;

namespace Integrador.Utility
{
    /// <summary>
    /// Conversions between the photos on disk, the GDI+ bitmaps of the cameras and readers and the
    /// WPF image sources of the windows, and the preparation of a photo for facial devices.
    /// </summary>
    public static class ImageUtils
    {
        /// <summary>
        /// Smallest side, in pixels, of a photo that is sent to a facial device.
        /// </summary>
        private const int LADO_MINIMO_FACIAL = 200;

        public class ScoreFacial
        {
            public StatusScoreFacial tipo { get; set; }
            public string mensagem { get; set; }
        }

        /// <summary>
        /// An image file, a pack URI or a URL loaded whole into memory, so the file is not held open;
        /// null when it cannot be read.
        /// </summary>
        public static BitmapImage CarregarBitmapSeguro(string caminho)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(caminho))
                    return null;

                var imagem = new BitmapImage();
                imagem.BeginInit();
                imagem.CacheOption = BitmapCacheOption.OnLoad;
                if (File.Exists(caminho))
                    imagem.StreamSource = new MemoryStream(File.ReadAllBytes(caminho));
                else
                    imagem.UriSource = new Uri(caminho, UriKind.Absolute);
                imagem.EndInit();
                imagem.Freeze();
                return imagem;
            }
            catch (Exception)
            {
                return null;
            }
        }

        public static BitmapImage ByteArrayToImageSource(byte[] bytes)
        {
            if (bytes == null || bytes.Length == 0)
                return null;

            var imagem = new BitmapImage();
            imagem.BeginInit();
            imagem.CacheOption = BitmapCacheOption.OnLoad;
            imagem.StreamSource = new MemoryStream(bytes);
            imagem.EndInit();
            imagem.Freeze();
            return imagem;
        }

        public static BitmapImage BitmapToImageSource(Bitmap bitmap)
        {
            return bitmap.ToImageSource(ImageFormat.Bmp);
        }

        public static BitmapImage ToImageSource(this System.Drawing.Image imagem, ImageFormat formato)
        {
            using (var stream = new MemoryStream())
            {
                imagem.Save(stream, formato);
                return ByteArrayToImageSource(stream.ToArray());
            }
        }

        public static Bitmap BitmapImageToBitmap(BitmapSource bitmapImage)
        {
            using (var stream = new MemoryStream())
            {
                var encoder = new BmpBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(bitmapImage));
                encoder.Save(stream);
                return new Bitmap(new Bitmap(stream));
            }
        }

        public static Bitmap ImageBufferToBitmap(byte[] buffer, uint width, uint height)
        {
            return MiveMex.Util.ImageBufferToBitmap(buffer, width, height);
        }

        /// <summary>
        /// The file's bytes, or none (an empty array) when it is missing.
        /// </summary>
        public static byte[] GetImage(string caminho)
        {
            return File.Exists(caminho) ? File.ReadAllBytes(caminho) : new byte[0];
        }

        /// <summary>
        /// Saves the rectangle (x, y, largura, altura) of the photo as JPEG in destino; a rectangle
        /// without size keeps the whole photo.
        /// </summary>
        public static void RecortarFoto(int x, int y, int largura, int altura, string origem, string destino)
        {
            using (var original = new Bitmap(new MemoryStream(File.ReadAllBytes(origem))))
            {
                var area = largura > 0 && altura > 0
                    ? Rectangle.Intersect(new Rectangle(x, y, largura, altura), new Rectangle(0, 0, original.Width, original.Height))
                    : new Rectangle(0, 0, original.Width, original.Height);
                using (var recorte = original.Clone(area, original.PixelFormat))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(destino)));
                    recorte.Save(destino, ImageFormat.Jpeg);
                }
            }
        }

        /// <summary>
        /// Whether the photo can go to a facial device: it must open as an image and each side must
        /// have at least LADO_MINIMO_FACIAL pixels.
        /// </summary>
        public static ScoreFacial verificarScoreFacial(string caminho)
        {
            try
            {
                using (var imagem = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(caminho))))
                {
                    if (imagem.Width < LADO_MINIMO_FACIAL || imagem.Height < LADO_MINIMO_FACIAL)
                        return new ScoreFacial { tipo = StatusScoreFacial.ERRO, mensagem = $"A foto é pequena demais para o facial ({imagem.Width}x{imagem.Height}); aproxime a câmera." };
                }
                return new ScoreFacial { tipo = StatusScoreFacial.OK, mensagem = "" };
            }
            catch (Exception)
            {
                return new ScoreFacial { tipo = StatusScoreFacial.ERRO, mensagem = "Não foi possível ler a foto." };
            }
        }

        /// <summary>
        /// The photo as the facial devices take it: JPEG bytes.
        /// </summary>
        public static byte[] GetImgFacialFromModel(ModuloTipo moduloTipo, string caminho)
        {
            using (var imagem = System.Drawing.Image.FromStream(new MemoryStream(File.ReadAllBytes(caminho))))
            using (var stream = new MemoryStream())
            {
                imagem.Save(stream, ImageFormat.Jpeg);
                return stream.ToArray();
            }
        }
    }
}
