/*
 * Serializes an image to a byte array through an in-memory stream, keeping the format it was
 * loaded in.
 */
using System;
using System.Drawing;
using System.IO;

namespace Fenlaza.IDKit.Extensions
{
    static class ImageExtensions
    {
        internal static Byte[] ToByteArray(this Image image)
        {
            if (image == null)
            {
                throw new ArgumentNullException("image");
            }

            using (var ms = new MemoryStream())
            {
                // RawFormat keeps the image's own file format instead of converting it to a fixed
                // one.
                image.Save(ms, image.RawFormat);
                return ms.ToArray();
            }
        }
    }
}
