// Stand-in for SciChart's data series (SciChart.Charting.Model.DataSeries), a charting library
// that no registry serves. Only the members the program calls.
// XyDataSeries really holds its X and Y values in two columns, because the program reads them
// back: the readings export (ForceGaugeReadingCollection.ToString) and the column rebuild on a
// unit change. XyDataSeries is not enumerable on purpose: ForceGaugeReadingCollection derives
// from it and is itself an IList<IGaugeReading>, so an enumerable base would make LINQ calls on
// the readings ambiguous. No chart draws these series here, so nothing is redrawn.
using System;
using System.Collections;
using System.Collections.Generic;
using SciChart.Data.Model;

namespace SciChart.Charting.Model.DataSeries
{
    public enum RangeMode
    {
        None,
        ZoomToFit
    }

    public interface IDataSeries
    {
        IList XValues { get; }

        IList YValues { get; }
    }

    public interface IDataDistributionCalculator<TX>
    {
        bool DataIsSortedAscending { get; }
    }

    /// <summary>
    /// Reports the distribution it is told, instead of measuring the data.
    /// </summary>
    public class UserDefinedDistributionCalculator<TX, TY> : IDataDistributionCalculator<TX>
    {
        public bool IsEvenlySpaced { get; set; }

        public bool IsSortedAscending { get; set; }

        public bool DataIsSortedAscending => IsSortedAscending;
    }

    public class XyDataSeries<TX, TY> : BindableObject, IDataSeries
    {
        protected readonly ISciList<TX> _xColumn;
        protected readonly ISciList<TY> _yColumn;

        public XyDataSeries(int capacity)
        {
            _xColumn = new SciList<TX>(capacity);
            _yColumn = new SciList<TY>(capacity);
            DataDistributionCalculator = new MeasuredDistribution(_xColumn);
        }

        public bool AcceptsUnsortedData { get; set; }

        /// <summary>
        /// By default measures the X column as it stands.
        /// </summary>
        public IDataDistributionCalculator<TX> DataDistributionCalculator { get; set; }

        public IList<TX> XValues => _xColumn;

        public IList<TY> YValues => _yColumn;

        IList IDataSeries.XValues => (IList)_xColumn;

        IList IDataSeries.YValues => (IList)_yColumn;

        /// <summary>
        /// Appends the X values and the Y values, which the caller gives in pairs.
        /// </summary>
        public void Append(IEnumerable<TX> xValues, IEnumerable<TY> yValues)
        {
            foreach (TX x in xValues)
                _xColumn.Add(x);
            foreach (TY y in yValues)
                _yColumn.Add(y);
        }

        /// <summary>
        /// Removes the point at the index from both columns. ForceGaugeReadingCollection's
        /// IList.RemoveAt is this method.
        /// </summary>
        public void RemoveAt(int index)
        {
            _xColumn.RemoveAt(index);
            _yColumn.RemoveAt(index);
        }

        public void Clear()
        {
            _xColumn.Clear();
            _yColumn.Clear();
        }

        /// <summary>
        /// Nothing draws the series here, so there are no redraws to hold back; disposing the
        /// result ends the suspension.
        /// </summary>
        public IDisposable SuspendUpdates()
        {
            return new UpdateSuspender();
        }

        /// <summary>
        /// No surface shows this series, so there is nothing to redraw.
        /// </summary>
        public void InvalidateParentSurface(RangeMode rangeMode)
        {
        }

        private sealed class UpdateSuspender : IDisposable
        {
            public void Dispose()
            {
            }
        }

        private sealed class MeasuredDistribution : IDataDistributionCalculator<TX>
        {
            private readonly IList<TX> _xValues;

            public MeasuredDistribution(IList<TX> xValues)
            {
                _xValues = xValues;
            }

            public bool DataIsSortedAscending
            {
                get
                {
                    Comparer<TX> comparer = Comparer<TX>.Default;
                    for (int i = 1; i < _xValues.Count; i++)
                    {
                        if (comparer.Compare(_xValues[i - 1], _xValues[i]) > 0)
                            return false;
                    }
                    return true;
                }
            }
        }
    }
}
