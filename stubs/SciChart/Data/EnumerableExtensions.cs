// Stand-in for SciChart's list extensions (SciChart.Core.Extensions), a charting library that no
// registry serves. Only the member the program calls; it really removes, because
// AnnotationsViewModel.OnTestRecordRemoved detaches deleted runs from annotations with it.
using System;
using System.Collections.Generic;

namespace SciChart.Core.Extensions
{
    public static class EnumerableExtensions
    {
        /// <summary>
        /// Removes every item that matches the predicate.
        /// </summary>
        public static void RemoveWhere<T>(this IList<T> list, Predicate<T> predicate)
        {
            for (int i = list.Count - 1; i >= 0; i--)
            {
                if (predicate(list[i]))
                    list.RemoveAt(i);
            }
        }
    }
}
