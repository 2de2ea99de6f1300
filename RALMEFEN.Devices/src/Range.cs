/*
 * Plain mutable IRange with public minimum and maximum.
 */
namespace RALMEFEN.Devices
{
    public class Range<T> : IRange<T>
    {
        public T Minimum { get; set; }
        public T Maximum { get; set; }
    }
}
