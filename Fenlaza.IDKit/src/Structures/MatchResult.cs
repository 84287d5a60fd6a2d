/*
 * Immutable result of matching against one gallery entry. The constructors either leave it invalid
 * or fill in the score, the match count, the best index and optional alignment offsets.
 */
using System;

namespace Fenlaza.IDKit.Structures
{
    public class MatchResult
    {
        public readonly bool Valid = false;
        public readonly int Id = 0;
        public readonly int Score = 0;
        public readonly int TotalMatches = 0;
        /// <summary>
        /// Stays -1 when no best index was supplied.
        /// </summary>
        public readonly int Index = -1;
        public readonly int Dx = 0;
        public readonly int Dy = 0;
        /// <summary>
        /// Absolute angle value between two images in range 0 to 255 (i.e 0°-360°)
        /// </summary>
        public readonly byte Dangle = 0;

        internal MatchResult() { }
        /// <summary>
        /// Keeps Valid false and stores only the given id; SearchResult uses this when nothing is
        /// kept.
        /// </summary>
        internal MatchResult(int invalidId)
        {
            Id = invalidId;
        }
        internal MatchResult(int id, int score, int bestIndex)
        {
            this.Valid = true;
            this.Id = id;
            // The packed score carries the score in its low 16 bits and the total match count
            // above them, so 0x00030050 gives Score 80 and TotalMatches 3.
            this.Score = score & 0xffff;
            this.TotalMatches = score >> 16;
            this.Index = bestIndex;
        }
        internal MatchResult(int id, int score, int bestIndex, int totalMatches)
        {
            this.Valid = true;
            this.Id = id;
            // Only the low 16 bits are kept here, because the match count arrives as its own
            // argument.
            this.Score = score & 0xffff;
            this.TotalMatches = totalMatches;
            this.Index = bestIndex;
        }
        internal MatchResult(int id, int score, int bestIndex, int totalMatches, int dx, int dy, byte dAngle)
        {
            this.Valid = true;
            this.Id = id;
            this.Score = score & 0xffff;
            this.TotalMatches = totalMatches;
            this.Index = bestIndex;
            this.Dx = dx;
            this.Dy = dy;
            this.Dangle = dAngle;
        }
    }
}
