/*
 * Adds a ForEach extension for any sequence. A null sequence is skipped silently; otherwise the
 * action runs once per item in enumeration order.
 */
using System;
using System.Collections.Generic;

namespace AltaRo.Common
{
    public static class ObservableCollectionExtension
    {
        public static void ForEach<T>(this IEnumerable<T> enumerable, Action<T> action)
        {
            if (enumerable != null)
            {
                foreach (var item in enumerable)
                {
                    action(item);
                }
            }
        }
    }
}
