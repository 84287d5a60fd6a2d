/*
 * Counts the elements of any sequence through LINQ Count, throwing ArgumentNullException for a
 * null input.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Fenlaza.IDKit.Extensions
{
    static class ArrayExtensions
    {
        internal static Int32 Size<T>(this IEnumerable<T> array)
        {
            if (array == null)
            {
                throw new ArgumentNullException("array");
            }

            // Enumerates the whole sequence unless it is a collection with a known count.
            return array.Count();
        }
    }
}
