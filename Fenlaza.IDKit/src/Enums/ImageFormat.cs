namespace Fenlaza.IDKit.Enums
{
    /// <summary>
    /// Fingerprint image format
    /// </summary>
    public enum ImageFormat
    {
        /// <summary>
        /// Bitmap picture format
        /// </summary>
        Bmp,
        /// <summary>
        /// Portable network graphics
        /// </summary>
        Png,
        /// <summary>
        /// JPEG picture format
        /// </summary>
        Jpeg,
        /// <summary>
        /// GIF picture format
        /// </summary>
        Gif,
        /// <summary>
        /// Tiff picture format
        /// </summary>
        Tiff,
        /// <summary>
        /// WSQ picture format
        /// </summary>
        Wsq,
        /// <summary>
        /// JPEG2k picture format
        /// </summary>
        Jpeg2K
    }
}
