// Stand-in for SciChart (charting library, not served by any registry): namespaces that the
// program's files import without using a type from them. A namespace exists for the compiler
// only while it holds a type, so each gets one empty one.
namespace SciChart.Charting.Common.Collections
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Charting.Visuals.Events
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Charting.Visuals.TooltipModal
{
    internal static class NamespaceHolder
    {
    }
}

namespace SciChart.Core.Model
{
    internal static class NamespaceHolder
    {
    }
}
