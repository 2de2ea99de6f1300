/*
 * Links the start and stop limits of a test to the machine stages that carry them. TestLimit keeps
 * the enabled flag in its MtmStage and holds the limit value and data source. Whenever the data
 * source changes, the subclasses write it into their stage together with the limit, rebuilt as an
 * MtmParameter by DfTestBase.DataSourceToMtmParameter. StartLimit also carries a speed, and
 * StopLimit works on the drive stage's MtmDriveLimit. Both Load methods read the first row
 * returned by ForceTestDataSource and choose a data source from DataSources by the limit's
 * quantity, and Save keeps the ID the data source returns.
 */
using AltaRo.Common;
using NLog;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Helpers;
using RALMEFEN.Jallatix.Devices.Test;
using RALMEFEN.Test.Common;
using RALMEFEN.Test.Creation;
using System;
using System.Linq;
using TypedUnits;

namespace AltaRo.Framework.Model
{
    [Serializable]
    public abstract class TestLimit : ExtendedViewModelBase, IEquatable<TestLimit>, ICopyable<TestLimit>, ISelectable, IAttachedDataSources
    {
        protected static Logger _logger = LogManager.GetCurrentClassLogger();
        private MtmStage _stage;

        private BindableAmount _limitValue;
        private DataSourceDescriptor _dataSource;

        /// <summary>
        /// Flag to enable/disable this start or stop limit
        /// </summary>
        public bool IsEnabled
        {
            // The flag lives in the stage, not in this object, so a memberwise Copy shares it with
            // the original.
            get { return _stage.IsEnabled; }

            set
            {
                _stage.IsEnabled = value;
                RaisePropertiesChanged("IsEnabled");
            }
        }

        public BindableAmount LimitValue
        {
            get { return _limitValue; }
            protected set
            {
                _limitValue = value;
                RaisePropertiesChanged("LimitValue");
            }
        }

        public DataSourceDescriptor DataSource
        {
            get 
            { 
                return _dataSource; 
            }
            set
            {
                // Assigning the same descriptor again does nothing, so OnDataSourceChanged runs
                // only on a real change; the Load methods call it explicitly for that reason.
                if(_dataSource != value)
                {
                    _dataSource = value;
                    RaisePropertiesChanged("DataSource");

                    OnDataSourceChanged();
                }
            }
        }

        public int ID
        {
            get; 
            protected internal set;
        }

        protected virtual void OnDataSourceChanged()
        {
            // Only the unit is swapped and the number is kept: a limit of 5 whose unit type
            // differs from the source's becomes 5 in the base unit of the source's quantity, with
            // no conversion. _limitValue must already be set.
            if (this.DataSource != null && _limitValue.Unit.UnitType != this.DataSource.Unit.UnitType)
            {
                QuantityInfo quantityInfo = QuantityHelper.GetAppQuantityInfo(this.DataSource.QuantityType);
                _limitValue = new BindableAmount(new Amount(_limitValue.Value, quantityInfo.BaseUnit), this);
                RaisePropertiesChanged("LimitValue");
            }
        }

        public DataSourceDescriptor[] DataSources { get; set; }

        public TestLimit(MtmStage stage)
        {
            _stage = stage;
        }

        public virtual bool Equals(TestLimit other)
        {
            if (other == null)
                return false;

            if (this == other)
                return true;

            // Limits are equal when enabled flags, data sources (compared with ==) and limit
            // values match; ID is not compared.
            bool result = true &&
                IsEnabled == other.IsEnabled &&
                DataSource == other.DataSource &&
                _limitValue.Equals(other._limitValue);

            return result;
        }

        public virtual void CopyFrom(TestLimit obj)
        {
            // IsEnabled is written into this limit's own stage. The limit value is cloned and
            // pointed back at this object, and it is set before DataSource because the data-source
            // hook reads LimitValue.
            IsEnabled = obj.IsEnabled;
            LimitValue = obj._limitValue.Clone() as BindableAmount;
            LimitValue.SelectableObject = this;
            DataSource = obj.DataSource;
            ID = obj.ID;
        }

        public virtual TestLimit Copy()
        {
            // The copy shares the stage, limit value and data source with the original.
            return MemberwiseClone() as TestLimit;
        }
    }


    [Serializable]
    public class StartLimit : TestLimit
    {
        private MtmStageStartCondition _startConditionStage;

        private BindableAmount _speed;
        public BindableAmount Speed
        {
            get { return _speed; }
            set
            {
                SetProperty(ref _speed, value, nameof(Speed));
            }
        }

        protected override void OnDataSourceChanged()
        {
            base.OnDataSourceChanged();

            // The start-condition stage gets the new data source and the limit as an MtmParameter,
            // which the limit value then also references.
            _startConditionStage.DataSource = DataSource;
            _startConditionStage.Value = DfTestBase.DataSourceToMtmParameter(this.DataSource, LimitValue.Amount);
            LimitValue.MtmParameter = _startConditionStage.Value;
        }

        public StartLimit(MtmStageStartCondition startCondition) : 
            base(startCondition)
        {
            // The stage field is assigned before LimitValue and DataSource, because setting
            // DataSource runs this class's override, which writes to _startConditionStage and
            // reads LimitValue.
            _startConditionStage = startCondition;
            LimitValue = new BindableAmount(startCondition.Value, this);
            DataSource = startCondition.DataSource;

            _speed = new BindableAmount(startCondition.Speed, this);
        }

        public void Load(ForceTestDataSource ftds, int limitid)
        {
            var dt = ftds.GetStartLimit(limitid);

            ID = limitid;

            // Only the text "1" counts as enabled and an unparsable limit becomes 0; Rows[0] needs
            // at least one returned row.
            IsEnabled = dt.Rows[0]["Enabled"].ToString() == "1";
            float limit;
            float.TryParse(dt.Rows[0]["LimitValue"].ToString(), out limit);

            var machineUnit = dt.Rows[0]["Unit"].ToString();

            if (!dt.Rows[0].IsNull("Speed"))
            {
                var speed = dt.Rows[0]["Speed"].ToString();

                // Parsing is retried with commas turned into dots, so "2,5" becomes "2.5"; if that
                // also fails, Amount.DefualtOne in inches per minute is used.
                if (!AmountExtension.TryParse(speed, out Amount amount))
                {
                    _logger.Debug($"Error occured while creating Amount for {amount}");
                    speed = speed?.Replace(",", ".");

                    if (!AmountExtension.TryParse(speed, out amount))
                    {
                        amount = Amount.DefualtOne(StandardUnits.SpeedUnits.InchPerMinute);
                    }
                }
                // The parsed speed goes into the stage, and _speed is rebuilt around the stage's
                // speed parameter.
                _startConditionStage.Speed.Value = amount;

                _speed = new BindableAmount(_startConditionStage.Speed, this);
            }

            // After this, and only if DataSources is set, the first source whose quantity matches
            // the limit's unit type is chosen. OnDataSourceChanged is then called explicitly,
            // because the setter skips it when the source is unchanged and the stage must still
            // receive the new limit.
            LimitValue = new BindableAmount(Convert.ToDouble(limit), machineUnit, this);

            // Now that the start limit has been created, set the data source for the limits

            if (DataSources != null)
            {
                // First get the dataSource
                DataSource = DataSources.FirstOrDefault(p => p.QuantityType == StandardUnits.UnitTypeMapper.FromUnitType(LimitValue.Unit.UnitType));

                // Set the data source in various objects
                OnDataSourceChanged();
            }
        }

        public override bool Equals(TestLimit other)
        {
            StartLimit startLimit = other as StartLimit;

            // A StartLimit also needs an equal speed; any other TestLimit is unequal.
            return startLimit != null &&
                startLimit.Speed.Equals(this.Speed) &&
                base.Equals(other);
        }

        public override TestLimit Copy()
        {
            // Builds a new start-condition stage from copies of the limit and speed, so the copy
            // does not share a stage with this limit; ID is not carried over and stays 0.
            MtmParameter startCondition = DfTestBase.DataSourceToMtmParameter(this.DataSource, this.LimitValue.Copy().Amount);
            MtmSpeedParameter speed = new MtmSpeedParameter(this.Speed.Copy().Amount);

            return new StartLimit(new MtmStageStartCondition(this.DataSource, startCondition, speed));
        }

        internal void Save(ForceTestDataSource forceTestDataSource)
        {
            ID = forceTestDataSource.SaveStartLimit(this);
        }
    }

    [Serializable]
    public class StopLimit : TestLimit
    {
        private readonly MtmStageMachineDrive _driveStage;
        public MtmDriveLimit DriveLimit { get { return _driveStage.DriveLimit; } }

        public bool IsIncreasing
        {
            get;
            set;
        }

        public StopLimit(MtmStageMachineDrive driveStage) :
            base(driveStage)
        {
            // To link to Stage
            _driveStage = driveStage;
            // As in StartLimit, _driveStage is set first, since DriveLimit reads it and the
            // data-source hook writes through it.
            LimitValue = new BindableAmount(DriveLimit.Limit, this);
            DataSource = DriveLimit.DataSource;

            // New stop limits count as increasing; Load does not change this and Equals does not
            // compare it.
            IsIncreasing = true;
        }

        protected override void OnDataSourceChanged()
        {
            base.OnDataSourceChanged();

            // Writes the new data source and the limit, as an MtmParameter, into the drive limit,
            // which the limit value then references.
            DriveLimit.DataSource = DataSource;
            DriveLimit.Limit = DfTestBase.DataSourceToMtmParameter(this.DataSource, LimitValue.Amount);
            LimitValue.MtmParameter = DriveLimit.Limit;
        }

        public override TestLimit Copy()
        {
            // A StopLimit can only be copied into an existing one with CopyFrom.
            throw new NotSupportedException("Not Supported. Please use CopyFrom()");
        }

        public void Load(ForceTestDataSource ftds, int limitid)
        {
            var dt = ftds.GetStopLimit(limitid);

            ID = limitid;

            IsEnabled = dt.Rows[0]["Enabled"].ToString() == "1";
            float limit;
            float.TryParse(dt.Rows[0]["LimitValue"].ToString(), out limit);

            var machineUnit = dt.Rows[0]["Unit"].ToString();
            // Unlike StartLimit.Load, DataSources is used without a null check, so it must be
            // assigned first; the explicit OnDataSourceChanged then pushes the limit into the
            // drive limit even when the source is unchanged.
            LimitValue = new BindableAmount(new Amount(Convert.ToDouble(limit), machineUnit), this);

            // Now that the stop limit has been created, set the data source for the limits

            // First get the dataSource
            DataSource = DataSources.FirstOrDefault(p => p.QuantityType == StandardUnits.UnitTypeMapper.FromUnitType(LimitValue.Unit.UnitType));

            // Set the data source in various objects
            OnDataSourceChanged();
        }

        internal void Save(ForceTestDataSource forceTestDataSource)
        {
            ID = forceTestDataSource.SaveStopLimit(this);
        }
    }
}
