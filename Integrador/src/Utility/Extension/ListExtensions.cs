/*
 * List helpers: Clone copies items through ICloneable, and ChunkBy splits a list into fixed-size
 * pieces.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Integrador.Utility.Extension
{
    public static class ListExtensions
    {
        /// <summary>
        /// Calls Clone on each item and casts the result back to T, so a null item throws.
        /// </summary>
        public static IList<T> Clone<T>(this IList<T> listToClone) where T : ICloneable
        {
            return listToClone.Select(item => (T)item.Clone()).ToList();
        }

        /// <summary>
        /// Groups items by index / chunkSize, so 7 items with chunkSize 3 give chunks of 3, 3 and
        /// 1. A chunkSize of 0 throws DivideByZeroException when ToList runs.
        /// </summary>
        public static List<List<T>> ChunkBy<T>(this List<T> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }
    }
}
