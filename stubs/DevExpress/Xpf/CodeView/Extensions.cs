// Stand-in for DevExpress.Xpf.CodeView.Extensions (DevExpress WPF library): AddRange adds the items
// to the collection one by one, in order.
using System.Collections.Generic;

namespace DevExpress.Xpf.CodeView
{
    public static class Extensions
    {
        public static void AddRange<T>(this ICollection<T> collection, IEnumerable<T> items)
        {
            foreach (var item in items)
                collection.Add(item);
        }
    }
}
