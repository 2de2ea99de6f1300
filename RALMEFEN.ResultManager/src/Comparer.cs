/*
 * Null-tolerant equality helpers that the Equals overrides of calculations and results rely on.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Helper methods for comparing object graphs.
    /// </summary>
    public static class Comparer
    {
        /// <summary>
        /// Two null sequences are equal and a null paired with a non-null is unequal; otherwise
        /// elements are compared pairwise in order, so [1,2] and [2,1] differ.
        /// </summary>
        public static bool SequenceEqual<TSource>(this IEnumerable<TSource> first, IEnumerable<TSource> second)
        {
            if (first == null && second == null)
                return true;
            if (first == null && (second != null || second.Count() == 0))
                return false;
            if ((first != null || first.Count() == 0) && second == null)
                return false;
            return Enumerable.SequenceEqual(first, second);
        }

        public static bool ValueEqual(object first, object second)
        {
            if (first == null && second == null)
                return true;
            if (first == null && second != null)
                return false;
            if (first != null && second == null)
                return false;
            // Both are non-null here, so the first object's Equals override decides.
            return first.Equals(second);
        }
    }
}
