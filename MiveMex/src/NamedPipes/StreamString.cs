/*
 * Sends and receives strings over a stream as a two-byte big-endian byte count followed by UTF-16
 * bytes, so both ends must use this class's format.
 */
using System.IO;
using System.Text;

namespace MiveMex.NamedPipes
{
    public class StreamString
    {
        private Stream ioStream;
        private UnicodeEncoding streamEncoding;

        public StreamString(Stream ioStream)
        {
            this.ioStream = ioStream;
            streamEncoding = new UnicodeEncoding();
        }

        public string ReadString()
        {
            int len;
            // At end of stream ReadByte gives -1, so a first byte of -1 makes len negative (e.g.
            // -256 + -1 = -257) and an empty string returns.
            len = ioStream.ReadByte() * 256;
            len += ioStream.ReadByte();
            if (len < 0)

                return "";
            
            var inBuffer = new byte[len];
            int read = 0;
            // Read may return fewer bytes than asked, so it loops until len bytes arrive or the
            // stream ends.
            while (read < len)
            {
                int n = ioStream.Read(inBuffer, read, len - read);
                if (n <= 0)
                    break;
                read += n;
            }

            return streamEncoding.GetString(inBuffer);
        }

        public int WriteString(string outString)
        {
            byte[] outBuffer = streamEncoding.GetBytes(outString);
            int len = outBuffer.Length;
            // Payloads over 65535 bytes are cut to 65534 bytes, e.g. 70000 bytes send only the
            // first 65534.
            if (len > ushort.MaxValue)
                len = ushort.MaxValue - 1;
            // High byte then low byte, e.g. 300 writes 1 and 44.
            ioStream.WriteByte((byte)(len / 256));
            ioStream.WriteByte((byte)(len & 255));
            ioStream.Write(outBuffer, 0, len);
            ioStream.Flush();

            return len + 2;
        }
    }
}
