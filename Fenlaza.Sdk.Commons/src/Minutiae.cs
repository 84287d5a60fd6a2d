/*
 * One minutia: 16-bit X and Y, a byte-sized angle and quality, and its kind.
 */
using Fenlaza.Sdk.Commons.Enums;

namespace Fenlaza.Sdk.Commons
{
    public struct Minutiae
    {
        public byte Angle;
        public ushort X;
        public ushort Y;
        public MinutiaeType Type;
        public byte Quality;
    }
}
