// Part of the libzkfpcsharp stand-in: writes a raw 8-bit grey fingerprint image as a BMP (256-grey palette).
using System.IO;

namespace libzkfpcsharp
{
    public class BitmapFormat
    {
        public static void GetBitmap(byte[] buffer, int width, int height, ref MemoryStream ms)
        {
            int stride = (width + 3) & ~3, dataSize = stride * height, offset = 14 + 40 + 1024;
            var writer = new BinaryWriter(ms);
            writer.Write((byte)'B'); writer.Write((byte)'M');
            writer.Write(offset + dataSize); writer.Write(0); writer.Write(offset);
            writer.Write(40); writer.Write(width); writer.Write(height); writer.Write((short)1); writer.Write((short)8);
            writer.Write(0); writer.Write(dataSize); writer.Write(0); writer.Write(0); writer.Write(256); writer.Write(0);
            for (int i = 0; i < 256; i++) { writer.Write((byte)i); writer.Write((byte)i); writer.Write((byte)i); writer.Write((byte)0); }
            var row = new byte[stride];
            for (int y = height - 1; y >= 0; y--)
            {
                System.Array.Clear(row, 0, stride);
                System.Array.Copy(buffer, y * width, row, 0, width);
                writer.Write(row);
            }
            writer.Flush();
            ms.Position = 0;
        }
    }
}
