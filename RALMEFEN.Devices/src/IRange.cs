/*
 * Settable minimum and maximum of a value of type T.
 */
namespace RALMEFEN.Devices
{
    public interface IRange<T>
    {
        T Minimum { get; set; }

        T Maximum { get; set; }
    }
}
