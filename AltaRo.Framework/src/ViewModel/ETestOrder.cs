/*
 * Sort keys for test lists: name, type, dates and test count.
 */
namespace AltaRo.Framework.ViewModel
{
    public enum ETestOrder
    {
        Name,
        Type,
        Created,
        Modified,
        TestCount,
    }
}
