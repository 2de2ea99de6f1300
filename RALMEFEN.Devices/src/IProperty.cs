/*
 * Read-only view of a named configuration value with configurable and constant flags.
 */
namespace RALMEFEN.Devices
{
    public interface IProperty
    {
        string Name { get; }
        object Value { get; }
        bool CanConfigure { get; }
        bool IsConstant { get; }
    }
}
