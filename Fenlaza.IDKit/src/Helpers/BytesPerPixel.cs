/*
 * Bytes per pixel used to size raw image buffers, either one or three.
 */
namespace Fenlaza.IDKit.Helpers
{
    enum BytesPerPixel
    {
        One = 1,
        Three = 3
    }
}
