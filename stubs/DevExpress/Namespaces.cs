// Stand-in for the DevExpress assemblies' XAML namespace mappings and for namespaces the tree imports
// without taking any type from them: each anchor type below only lets such a using directive resolve.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.POCO")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/grid", "DevExpress.Xpf.Grid")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/core", "DevExpress.Xpf.Core")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/printing", "DevExpress.Xpf.Printing")]

namespace DevExpress.Mvvm.UI
{
    internal static class NamespaceAnchor
    {
    }
}

namespace DevExpress.Office
{
    internal static class NamespaceAnchor
    {
    }
}

namespace DevExpress.Xpf.Editors.Popups.Native
{
    internal static class NamespaceAnchor
    {
    }
}

namespace DevExpress.Xpf.Printing
{
    internal static class NamespaceAnchor
    {
    }
}

namespace DevExpress.Charts.Native
{
    internal static class NamespaceAnchor
    {
    }
}
