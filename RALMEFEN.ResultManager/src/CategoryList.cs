/*
 * List of category names; the extra Add overload appends every entry of another list, keeping its
 * order and any duplicates.
 */
using System;
using System.Xml.Serialization;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class CategoryList : System.Collections.Generic.List<string>
    {
        public void Add(CategoryList list)
        {
            this.AddRange(list);
        }
    }
}
