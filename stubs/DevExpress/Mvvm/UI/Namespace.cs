// Stand-in for the DevExpress.Mvvm.UI namespace (DevExpress MVVM framework), which the tree imports
// but takes nothing from; this type only lets the import resolve.
namespace DevExpress.Mvvm.UI
{
    internal static class NamespaceAnchor
    {
    }
}
