/*
 * Checks that a raw pixel buffer's length equals width times height times bytes per pixel.
 */
using Fenlaza.IDKit.Extensions;
using Fenlaza.Sdk.Commons;

namespace Fenlaza.IDKit.Helpers
{
    static class ExceptionHelper
    {
        public static void CheckRawInput(byte[] rawbytes, int width, int height, BytesPerPixel bpp)
        {
            // For example, 640 by 480 at Three expects 921600 bytes; a null buffer makes Size
            // throw ArgumentNullException.
            int expectedSize = width * height * (int)bpp;
            int actualSize = rawbytes.Size();
            if (actualSize != expectedSize)
                throw new IEngineConnectorException(string.Format("Length of RAW byte array is invalid according to width and height. Expected {0}, input : {1}", expectedSize, actualSize));
        }
    }
}
