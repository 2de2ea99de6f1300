/*
 * Base for result properties that let a user pick data channels in a bound UI. Setting the data
 * sources or data points raises change notifications both for that property and for
 * DataPointItems, so the UI reads the derived list again. DataPointItems builds a fresh collection
 * on each read. It draws on the assigned data points or, when none are assigned, on the load and
 * crosshead point set. DataPointsOfType narrows that list by quantity.
 */
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Schema;
using System.Xml.Serialization;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public abstract class ResultCustomProperty : IResultCustomProperty, INotifyPropertyChanged
    {
        /// <summary>
        /// Changes notifications are automatically forwarded to UI by the binding.
        /// </summary>
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Excluded from serialization, so after deserialization it is null until it is assigned
        /// again.
        /// </summary>
        [NonSerialized]
        private DataSourceDescriptor[] _dataSources;

        /// <summary>
        /// Gets or sets the list of available data sources for user selection in UI. 
        /// </summary>
        public DataSourceDescriptor[] DataSources
        {
            get { return _dataSources; }
            set
            {
                _dataSources = value;
                this.OnPropertyChanged("DataSources");
                this.OnPropertyChanged("DataPointItems");
            }
        }

        /// <summary>
        /// Also excluded from serialization; while it is null, DataPointItems falls back to the
        /// helper's point set.
        /// </summary>
        [NonSerialized]
        private DataSourceDataPoint[] _dataPoints;
        /// <summary>
        /// Gets or sets the available data source / data channels that a user can choose from in the UI.
        /// </summary>
        public DataSourceDataPoint[] DataPoints
        {
            get { return _dataPoints; }
            set
            {
                _dataPoints = value;
                this.OnPropertyChanged("DataPoints");
                this.OnPropertyChanged("DataPointItems");
            }
        }

        public ObservableCollection<DataSourceDataPoint> DataPointItems
        {
            get
            {
                // A new collection is returned on each read, so changes made to it are not kept
                // and later reads do not see them.
                ObservableCollection<DataSourceDataPoint> items = new ObservableCollection<DataSourceDataPoint>();
                if (this.DataPoints != null)
                {
                    foreach (DataSourceDataPoint dp in this.DataPoints)
                    {
                        // hack to prevent time, it is not available for selecting from SRF property.
                        if (dp.QuantityType != EQuantity.Time && dp.DisplayName.Length > 0)
                        {
                            items.Add(dp);
                        }
                    }
                }
                else
                {
                    // The fallback points are copied without the time and empty-name filtering
                    // applied to assigned points.
                    IEnumerable<DataSourceDataPoint> dps = ResultDataPointHelper.LoadAndCrossheadDataPoints;
                    foreach (DataSourceDataPoint dp in dps)
                    {
                        items.Add(dp);
                    }
                }
                return items;
            }
        }

        protected ObservableCollection<DataSourceDataPoint> DataPointsOfType(EQuantity type)
        {
            ObservableCollection<DataSourceDataPoint> points = new ObservableCollection<DataSourceDataPoint>();
            // Works on the filtered DataPointItems, so when points are assigned, asking for Time
            // returns an empty collection.
            foreach (DataSourceDataPoint dp in this.DataPointItems)
            {
                if (dp.QuantityType == type)
                    points.Add(dp);
            }
            return points;
        }

        public void OnPropertyChanged(string property)
        {
            // The event field is not serialized, so it can be null after deserialization even
            // though it starts with an empty handler.
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(property));
            }
        }
    }
}
