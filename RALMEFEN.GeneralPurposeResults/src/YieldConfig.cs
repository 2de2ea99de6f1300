/*
 * Holds the yield search settings shared through YieldDefinition. These are the load threshold the
 * trace must cross, the percent drop that ends the upper-yield search, the percent rise used for
 * lower yield, and the load channel. Each setter raises change notifications for UI binding, and
 * Threshold is also exposed as a separate magnitude and unit.
 */
using System;
using StandardUnits;
using RALMEFEN.Test.Common;
using RALMEFEN.ResultManager;
using TypedUnits;
using System.Collections.ObjectModel;

namespace RALMEFEN.GeneralPurposeResults
{
    [Serializable()]
    public class YieldConfig : ResultManager.ResultCustomProperty
    {
        // Internal data.
        private Amount _threshold = new Amount(10.0, ForceUnits.Newton);
        private float _percentDrop = 1.0F;
        private float _percentRise = 1.0F;
        private DataSourceDataPoint _loadDS = ResultDataPointHelper.LoadDataPoint;

        public YieldConfig()
        {
        }
        // UI binding properties.
        public ObservableCollection<DataSourceDataPoint> LoadDataSourceItems => DataPointsOfType(EQuantity.Load);
        public Amount Threshold { 
            get { return _threshold; }
            set { 
                _threshold = value;
                OnPropertyChanged(nameof(Threshold));
                OnPropertyChanged(nameof(ThresholdMagnitude));
                OnPropertyChanged(nameof(ThresholdUnit));
            } 
        }
        public double ThresholdMagnitude { 
            get { return _threshold.Value; } 
            // The magnitude and unit setters rebuild the Amount with the other part unchanged and
            // do no conversion: 10 N set to kN becomes 10 kN.
            set { _threshold = new Amount(value, _threshold.Unit); OnPropertyChanged(nameof(Threshold)); OnPropertyChanged(nameof(ThresholdMagnitude)); }
        }
        public Unit ThresholdUnit { 
            get { return _threshold.Unit; } 
            set { _threshold = new Amount(_threshold.Value, value); OnPropertyChanged(nameof(Threshold)); OnPropertyChanged(nameof(ThresholdUnit)); }
        }
        public float PercentDrop { 
            get { return _percentDrop; } 
            set { _percentDrop = value; OnPropertyChanged(nameof(PercentDrop)); } 
        }
        public float PercentRise { 
            get { return _percentRise; } 
            set { _percentRise = value; OnPropertyChanged(nameof(PercentRise)); } 
        }
        public DataSourceDataPoint LoadDataSource { 
            get { return _loadDS; } 
            set { _loadDS = value; OnPropertyChanged(nameof(LoadDataSource)); }
        }
        /// <summary>
        /// Equality covers the threshold and both percentages but not the load channel. GetHashCode
        /// uses the same three fields, so equal configs hash alike.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj == null)
            {
                return false;
            }
            YieldConfig p = obj as YieldConfig;
            if ((object)p == null)
            {
                return false;
            }
            return this._threshold == p._threshold && this._percentDrop == p._percentDrop && this._percentRise == p._percentRise;
        }
        public bool Equals(ModulusConfig p)
        {
            if ((object)p == null)
            {
                return false;
            }
            return Equals((object)p);
        }
        public override int GetHashCode()
        {
            return _threshold.GetHashCode() + _percentDrop.GetHashCode() + _percentRise.GetHashCode();
        }
    } // End class YieldConfig.
} // End RALMEFEN.GeneralPurposeResults.
