/*
 * Numbers finger and palm positions: 1 to 5 are right-hand fingers from thumb to little, 6 to 10
 * the left, and 20 and above cover palms and unknown prints. UNKNOWN shares value 0 with Unknown.
 */
namespace Fenlaza.Sdk.Commons.Enums
{
    // In accordance with:
    // - ANSI/NIST-ITL 1-2011 Update: 2013
    // - ISO/IEC 19794-4:2005
    public enum FingerPosition
    {
        Unknown = 0,
        UNKNOWN = Unknown,
        RightThumb = 1,
        RightIndex = 2,
        RightMiddle = 3,
        RightRing = 4,
        RightLittle = 5,
        LeftThumb = 6,
        LeftIndex = 7,
        LeftMiddle = 8,
        LeftRing = 9,
        LeftLittle = 10,
        UnknownPalm = 20,
        RightFullPalm = 21,
        LeftFullPalm = 23,
        UnknownPrint = 40,
    }
}
