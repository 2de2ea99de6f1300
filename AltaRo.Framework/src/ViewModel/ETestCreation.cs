/*
 * Ways a test is created or opened: new, edit, load, import or cloud.
 */
namespace AltaRo.Framework.ViewModel
{
    public enum ETestCreation
    {
        New,
        Edit,
        Load,
        Import,
        Cloud
    }
}
