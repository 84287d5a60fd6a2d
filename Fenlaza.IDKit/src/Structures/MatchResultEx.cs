/*
 * Extends a match result with association data: a count, probe and gallery minutiae arrays and a
 * quality array.
 */
namespace Fenlaza.IDKit.Structures
{
    public class MatchResultEx : MatchResult
    {
        public readonly int associationCount = 0;
        public readonly int[] assocProbeMinutiae;
        public readonly int[] assocGalleryMinutiae;
        public readonly byte[] assocQuality;

        /// <summary>
        /// The arrays are stored as references, not copied, so later changes made by the caller
        /// show through.
        /// </summary>
        public MatchResultEx(int id, int score, int bestIndex, int totalMatches, int dx, int dy, byte dAngle, int associationCount, int[] assocProbeMinutiae, int[] assocGalleryMinutiae, byte[] assocQuality)
            : base(id, score, bestIndex, totalMatches, dx, dy, dAngle)
        {
            this.associationCount = associationCount;
            this.assocProbeMinutiae = assocProbeMinutiae;
            this.assocGalleryMinutiae = assocGalleryMinutiae;
            this.assocQuality = assocQuality;
        }
    }
}
