/*
 * Two minutia kinds, stored as a byte so each value takes one byte.
 */
namespace Fenlaza.Sdk.Commons.Enums
{
    public enum MinutiaeType : byte
    {
        Bifurcation = 0,
        Ending = 1,
    }
}
