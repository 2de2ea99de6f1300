// Stand-in namespaces of the TypedUnits units library (not served by any registry) that the
// program imports without using any of their members: TypedUnits.Extensions and
// UnitsNValues.Localization.Translations. Each holds one empty class so that the namespace exists.
namespace TypedUnits.Extensions
{
    internal static class NamespaceHolder
    {
    }
}

namespace UnitsNValues.Localization.Translations
{
    internal static class NamespaceHolder
    {
    }
}
