/*
 * Keeps the raw gauge readings of a test in a list, and as a SciChart XY series it also holds the
 * float X and Y points plotted from them. Add stores each reading and buffers it until RefreshRate
 * readings are waiting, then maps the batch through the X and Y mappers and appends it.
 * OnCollectionCompleted flushes a partial batch and raises CollectionCompleted. Changing a mapper
 * or a quantity info rebuilds both columns from every stored reading. Insert, Remove and the
 * indexer act on the raw list only and leave the plotted points as they are.
 */
using AltaRo.Framework.Enums;
using AltaRo.Common;

using NLog;
using SciChart.Charting.Model.DataSeries;
using SciChart.Core.Framework;
using SciChart.Data.Model;

using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using StandardUnits;
using System.Data.Common;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Specialized XyDataSeries to hold the list of IGaugeReadings
    /// </summary>
    public class ForceGaugeReadingCollection : XyDataSeries<float, float>, IList<IGaugeReading>, IXYGaugeReadingMapper, IStringSetConvertible
    {
        #region Events
        public event EventHandler CollectionCompleted;
        /// <summary>
        /// Raised by the SelectedReading setter with the new value on every set, even when the
        /// value is unchanged.
        /// </summary>
        public event EventHandler<CalculatedGaugeReading> SelectionChanged;
        #endregion
        #region Variables
        private static Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// All readings added since the last Clear; mapper changes rebuild the plotted columns from
        /// this list.
        /// </summary>
        private readonly List<IGaugeReading> _gaugeReadings;
        /// <summary>
        /// Readings added but not yet appended to the series; a full batch is appended and cleared
        /// at once, so fewer than RefreshRate wait between calls.
        /// </summary>
        private List<IGaugeReading> _tempReadingBuffer;

        private Dispatcher _dispatcher;
        private Func<IGaugeReading, float> _xValueMapper;
        private Func<IGaugeReading, float> _yValueMapper;
        private QuantityInfo _xQuantityInfo;
        private QuantityInfo _yQuantityInfo;

        /// <summary>
        /// Batch size for appending; it is static, so a change affects every instance. With the
        /// default 1, each reading is plotted as it arrives; with 10, points appear in groups of
        /// ten.
        /// </summary>
        internal static int RefreshRate = 1;
        private CalculatedGaugeReading _selectedReading;
        #endregion
        #region Properties
        public CalculatedGaugeReading SelectedReading
        {
            get => _selectedReading;
            set
            {
                _selectedReading = value;
                OnPropertyChanged(nameof(SelectedReading));
                this.SelectionChanged?.Invoke(this, value);
            }
        }

        public QuantityInfo YQuantityInfo
        {
            get { return _yQuantityInfo; }
            set
            {
                _yQuantityInfo = value;
                // Replaces the Y mapper with one for the new base unit and replots every reading,
                // so the axis switches units in one step.
                _yValueMapper = QuantityHelper.GetGaugeReadingValueMapper(_yQuantityInfo.BaseUnit);
                OnValueMapperChanged();
                OnPropertyChanged(nameof(YQuantityInfo));
            }
        }

        public QuantityInfo XQuantityInfo
        {
            get { return _xQuantityInfo; }
            set
            {
                _xQuantityInfo = value;
                _xValueMapper = QuantityHelper.GetGaugeReadingValueMapper(_xQuantityInfo.BaseUnit);
                OnValueMapperChanged();
                OnPropertyChanged(nameof(XQuantityInfo));
            }
        }

        /// <summary>
        /// Setting a mapper directly replots every reading but leaves the matching QuantityInfo
        /// unchanged.
        /// </summary>
        public Func<IGaugeReading, float> XValueMapper
        {
            get { return _xValueMapper; }
            set
            {
                _xValueMapper = value;
                OnValueMapperChanged();
            }
        }

        public Func<IGaugeReading, float> YValueMapper
        {
            get { return _yValueMapper; }
            set
            {
                _yValueMapper = value;
                OnValueMapperChanged();
            }
        }

        public bool IsCompleted { get; private set; }

        /// <summary>
        /// A copy, so later Adds do not change an array already handed out.
        /// </summary>
        internal IGaugeReading[] RawReadings => _gaugeReadings.ToArray();

        /// <summary>
        /// Counts raw readings, which can exceed the plotted points while a batch is still
        /// buffered.
        /// </summary>
        public int Count
        {
            get { return _gaugeReadings.Count; }
        }

        #endregion
        #region Constructors

        /// <summary>
        /// X uses the mapper for the application's default Force base unit; Y is the reading's
        /// Load, or 0 when it has none.
        /// </summary>
        public ForceGaugeReadingCollection() : this(QuantityHelper.GetGaugeReadingValueMapper(QuantityHelper.GetAppDefaultBaseUnit(EQuantity.Force)), (q) => q.Load.GetValueOrDefault(), 0) { }
        /// <summary>
        /// Constructor with 2 value mappers. Capacity is defaulted to 0
        /// </summary>
        /// <param name="xValueMapper">Value Mapper for X Axis</param>
        /// <param name="yValueMapper">Value Mapper for Y Axis</param>
        public ForceGaugeReadingCollection(Func<IGaugeReading, float> xValueMapper, Func<IGaugeReading, float> yValueMapper) : this(xValueMapper, yValueMapper, 0) { }

        /// <summary>
        /// Constructor with 2 value mappers and capacity
        /// </summary>
        /// <param name="xValueMapper">Value mapper for X axis</param>
        /// <param name="yValueMapper">Value mapper for Y axis</param>
        /// <param name="capacity">Initial capacity ot the underlying storage</param>
        public ForceGaugeReadingCollection(Func<IGaugeReading, float> xValueMapper, Func<IGaugeReading, float> yValueMapper, int capacity) : base(capacity)
        {
            _gaugeReadings = new List<IGaugeReading>();

            _xValueMapper = xValueMapper;
            _yValueMapper = yValueMapper;

            // Needs a running WPF Application; if Application.Current is null this line throws.
            _dispatcher = Application.Current.Dispatcher;
            // Lets Append take X values that are not in ascending order.
            this.AcceptsUnsortedData = true;

            IsCompleted = false;

            _tempReadingBuffer = new List<IGaugeReading>(RefreshRate);
        }
        #endregion
        #region Implemented List<IGaugeReading> ops
        public int IndexOf(IGaugeReading item)
        {
            return _gaugeReadings.IndexOf(item);
        }

        public void Insert(int index, IGaugeReading item)
        {
            _gaugeReadings.Insert(index, item);
        }

        public IGaugeReading this[int index]
        {
            get
            {
                return _gaugeReadings[index];
            }
            set
            {
                _gaugeReadings[index] = value;
            }
        }

        /// <summary>
        /// Add item to the list of data collection
        /// </summary>
        /// <param name="item"></param>
        public void Add(IGaugeReading item)
        {
            // If a mapper or Append throws, the error is logged and the buffered batch is dropped.
            // The reading stays in the raw list, though, so it is plotted only after a later
            // mapper change rebuilds the columns.
            try
            {
                _gaugeReadings.Add(item);
                _tempReadingBuffer.Add(item);
                // Example with RefreshRate 3: the first two Adds only buffer, and the third
                // appends all three points and empties the buffer.
                if (_tempReadingBuffer.Count % RefreshRate == 0)
                {
                    this.Append(_tempReadingBuffer.Select(x => _xValueMapper.Invoke(x)).ToArray(),
                        _tempReadingBuffer.Select(y => _yValueMapper.Invoke(y)).ToArray());

                    _tempReadingBuffer.Clear();
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ((item != null && item.IsValid()) ? $"Error while adding data {item.Time}, {item.Load}" : "Error while adding Invalid data"));
                _tempReadingBuffer.Clear();
            }
        }

        public bool Contains(IGaugeReading item)
        {
            return _gaugeReadings.Contains(item);
        }

        public void CopyTo(IGaugeReading[] array, int arrayIndex)
        {
            _gaugeReadings.CopyTo(array, arrayIndex);
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool Remove(IGaugeReading item)
        {
            return _gaugeReadings.Remove(item);
        }

        public IEnumerator<IGaugeReading> GetEnumerator()
        {
            return _gaugeReadings.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return _gaugeReadings.GetEnumerator();
        }
        #endregion
        #region Methods
        /// <summary>
        /// Rebuilds one column from every raw reading. If the distribution calculator says the data
        /// is sorted ascending, it is replaced with one that declares unsorted, unevenly spaced
        /// data, since mapped values need not be ordered. Updates stay suspended while the column
        /// is emptied and refilled, then the surface zooms to fit.
        /// </summary>
        private void UpdateSeries(ISciList<float> column, Func<IGaugeReading, float> valueMapper)
        {
            if (this.DataDistributionCalculator.DataIsSortedAscending)
                this.DataDistributionCalculator = new UserDefinedDistributionCalculator<float, float>()
                    { IsEvenlySpaced = false, IsSortedAscending = false };

            using (var updateSuspender = this.SuspendUpdates())
            {
                column.RemoveRange(0, column.Count());

                _gaugeReadings.ForEach(p => { column.Add(valueMapper.Invoke(p)); });
            }

            this.InvalidateParentSurface(RangeMode.ZoomToFit);
        }

        private void OnValueMapperChanged()
        {
            // Both columns are rebuilt from all raw readings, which also covers any buffered batch.
            _tempReadingBuffer.Clear();
            UpdateSeries(_xColumn, _xValueMapper);
            UpdateSeries(_yColumn, _yValueMapper);
        }

        internal void OnCollectionCompleted()
        {
            // Set before the flush and the event, so CollectionCompleted handlers can already call
            // Clear.
            IsCompleted = true;

            // Flush out the remaining data if the collection is completed and tempReadBuffer has remaining readings
            if (_tempReadingBuffer.Count > 0)
            {
                this.Append(_tempReadingBuffer.Select(x => _xValueMapper.Invoke(x)).ToArray(),
                        _tempReadingBuffer.Select(y => _yValueMapper.Invoke(y)).ToArray());

                _tempReadingBuffer.Clear();
            }
            CollectionCompleted?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Pairs the plotted X and Y values, not the raw readings, into lines such as "1.5;20" for
        /// separator ";". Readings still buffered are left out, and an empty series gives null
        /// rather than an empty array.
        /// </summary>
        public string[] ToString(string sepertaor, CultureInfo cultureInfo)
        {
            if (this.XValues.Count > 0)
            {
                return this.XValues.Zip(this.YValues, (x, y) => $"{x.ToString(cultureInfo)}{sepertaor}{y.ToString(cultureInfo)}").ToArray();
            }

            return null;
        }

        /// <summary>
        /// Does nothing until OnCollectionCompleted has run. After a clear, IsCompleted is false,
        /// so a new run can be collected and cleared in turn.
        /// </summary>
        public void Clear()
        {
            if (IsCompleted)
            {
                base.Clear();
                _gaugeReadings.Clear();
                IsCompleted = false;
            }
        }
        #endregion
    }
}
