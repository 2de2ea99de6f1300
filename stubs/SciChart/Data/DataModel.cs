// Stand-in for SciChart's data model types (SciChart.Data.Model), a charting library that no
// registry serves. Only the members the program calls. Ranges really hold their bounds, because
// the axis ranges are saved (GraphAxis.Min/Max) and copied (GraphAxis.CopyFrom).
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

namespace SciChart.Data.Model
{
    public interface IRange
    {
        IComparable Min { get; }

        IComparable Max { get; }
    }

    public class DoubleRange : IRange, ICloneable
    {
        public DoubleRange()
        {
        }

        public DoubleRange(double min, double max)
        {
            Min = min;
            Max = max;
        }

        public double Min { get; }

        public double Max { get; }

        IComparable IRange.Min => Min;

        IComparable IRange.Max => Max;

        public object Clone()
        {
            return new DoubleRange(Min, Max);
        }
    }

    public static class RangeFactory
    {
        /// <summary>
        /// Makes a new range of the given range's kind (here always a DoubleRange) with the given
        /// bounds; ints, floats and doubles are taken as doubles, and a null bound as 0.
        /// </summary>
        public static IRange NewWithMinMax(IRange range, IComparable min, IComparable max)
        {
            return new DoubleRange(Convert.ToDouble(min, CultureInfo.InvariantCulture), Convert.ToDouble(max, CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// A column of a data series.
    /// </summary>
    public interface ISciList<T> : IList<T>
    {
        void RemoveRange(int index, int count);
    }

    internal sealed class SciList<T> : List<T>, ISciList<T>
    {
        public SciList(int capacity) : base(capacity)
        {
        }
    }

    /// <summary>
    /// Base of the series and annotation view models: raises PropertyChanged.
    /// </summary>
    public abstract class BindableObject : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
