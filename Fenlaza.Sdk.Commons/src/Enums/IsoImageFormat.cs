/*
 * Image format codes whose values must be kept exactly as written.
 */
namespace Fenlaza.Sdk.Commons.Enums
{
    public enum IsoImageFormat
    {
        IsoImageFormatUncompressed = 0,
        IsoImageFormatWsq = (1 << 1),
        IsoImageFormatJpeg2000 = (1 << 2),
        IsoImageFormatPng = 5,
    }
}
