// Stand-in for the DevExpress assemblies' XAML namespace mappings and for namespaces the tree imports
// without taking any type from them: each holder type below only lets such a using directive resolve.
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/mvvm", "DevExpress.Mvvm.UI")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/editors", "DevExpress.Xpf.Editors.Settings")]
[assembly: XmlnsDefinition("http://schemas.devexpress.com/winfx/2008/xaml/printing", "DevExpress.Xpf.Printing")]

namespace DevExpress.Office
{
    internal static class NamespaceHolder
    {
    }
}

namespace DevExpress.Xpf.Editors.Popups.Native
{
    internal static class NamespaceHolder
    {
    }
}

namespace DevExpress.Charts.Native
{
    internal static class NamespaceHolder
    {
    }
}
