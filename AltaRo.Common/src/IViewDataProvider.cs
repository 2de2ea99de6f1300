/*
 * Contract for objects exposing their data as an object array.
 */
namespace AltaRo.Common
{
    public interface IViewDataProvider
    {
        object[] Data { get; }
    }
}
