/*
 * Holds image bytes with their dimensions and resolution. The data array is kept by reference and
 * is not checked against Width and Height.
 */
namespace Fenlaza.Sdk.Commons
{
    public class RawImage
    {
        public int Width { get; private set; }
        public int Height { get; private set; }
        /// <summary>
        /// Resolution can change after construction, unlike size and data.
        /// </summary>
        public int DpiX { get; set; }
        public int DpiY { get; set; }
        public byte[] ImageData { get; private set; }

        public RawImage(byte[] imageData, int width, int height, int dpiX, int dpiY)
        {
            ImageData = imageData;
            Width = width;
            Height = height;
            DpiX = dpiX;
            DpiY = dpiY;
        }
        
        public RawImage(byte[] imageData, int width, int height)
        {
            ImageData = imageData;
            Width = width;
            Height = height;
            // Without an explicit resolution, both axes default to 500 DPI.
            DpiX = 500;
            DpiY = 500;
        }
    }
}
