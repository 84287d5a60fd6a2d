/*
 * Encodes a string as UTF-8 followed by one zero byte, so "ab" becomes three bytes.
 */
using System.Text;

namespace Fenlaza.IDKit.Extensions
{
    static class StringExtensions
    {
        internal static byte[] ToNullTerminatedBytes(this string str)
        {
            // A null string concatenates as empty, which gives a single zero byte.
            return Encoding.UTF8.GetBytes(str + "\0");
        }
    }
}
