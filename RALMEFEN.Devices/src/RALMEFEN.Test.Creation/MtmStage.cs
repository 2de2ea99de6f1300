using System.Collections.Generic;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Test.Common;

namespace RALMEFEN.Test.Creation
{
    /// <summary>
    /// One stage of a gauge test; a disabled stage is skipped when the test runs. Clone gives a
    /// copy whose edits do not reach this stage.
    /// </summary>
    public abstract class MtmStage
    {
        public bool IsEnabled { get; set; }

        protected internal virtual MtmStage CloneStage() => (MtmStage)MemberwiseClone();
    }

    /// <summary>
    /// Readings count for the test only once DataSource reaches Value; Speed is the drive speed
    /// until then.
    /// </summary>
    public class MtmStageStartCondition : MtmStage
    {
        public MtmStageStartCondition(DataSourceDescriptor dataSource, MtmParameter value, MtmSpeedParameter speed)
        {
            DataSource = dataSource;
            Value = value;
            Speed = speed;
        }

        public DataSourceDescriptor DataSource { get; set; }
        public MtmParameter Value { get; set; }
        public MtmSpeedParameter Speed { get; set; }

        protected internal override MtmStage CloneStage()
        {
            var clone = (MtmStageStartCondition)base.CloneStage();
            clone.Value = Value?.Copy();
            clone.Speed = (MtmSpeedParameter)Speed?.Copy();
            return clone;
        }
    }

    /// <summary>
    /// Per data source auto-zero setting.
    /// </summary>
    public class MtmZeroDataSources : Dictionary<DataSourceDescriptor, EZero>
    {
        public MtmZeroDataSources()
        {
        }

        public MtmZeroDataSources(IDictionary<DataSourceDescriptor, EZero> dataSources) : base(dataSources)
        {
        }
    }

    /// <summary>
    /// Zeroes the data sources set to Beginning or BothEnds when the test starts, and those set to
    /// BothEnds again when it stops.
    /// </summary>
    public class MtmStageInitializeZero : MtmStage
    {
        public MtmZeroDataSources DataSources { get; set; } = new MtmZeroDataSources();

        public MtmStageInitializeZero Clone() => (MtmStageInitializeZero)CloneStage();

        protected internal override MtmStage CloneStage()
        {
            var clone = (MtmStageInitializeZero)base.CloneStage();
            clone.DataSources = new MtmZeroDataSources(DataSources);
            return clone;
        }
    }

    /// <summary>
    /// Where the machine drive stops: DataSource reaching Limit. With AutoDetectionEnabled the
    /// gauge watches the limit and reports it.
    /// </summary>
    public class MtmDriveLimit
    {
        public DataSourceDescriptor DataSource { get; set; }
        public MtmParameter Limit { get; set; }
        public bool AutoDetectionEnabled { get; set; }
    }

    /// <summary>
    /// Drives the machine until the drive limit.
    /// </summary>
    public class MtmStageMachineDrive : MtmStage
    {
        public MtmDriveLimit DriveLimit { get; set; } = new MtmDriveLimit();

        protected internal override MtmStage CloneStage()
        {
            var clone = (MtmStageMachineDrive)base.CloneStage();
            clone.DriveLimit = new MtmDriveLimit
            {
                DataSource = DriveLimit.DataSource,
                Limit = DriveLimit.Limit?.Copy(),
                AutoDetectionEnabled = DriveLimit.AutoDetectionEnabled
            };
            return clone;
        }
    }

    /// <summary>
    /// Break detection: once DataSource has passed Threshold, a fall from its peak by ChangeValue
    /// (a percentage of the peak or an amount, by ChangeType) is a break. With
    /// AutoDetectionEnabled the gauge reports it.
    /// </summary>
    public class MtmDetectorChange : MtmStage
    {
        public enum EChangeType
        {
            Percentage,
            Absolute
        }

        public MtmDetectorChange(DataSourceDescriptor dataSource, MtmParameter threshold, EChangeType changeType, MtmParameter changeValue)
        {
            DataSource = dataSource;
            Threshold = threshold;
            ChangeType = changeType;
            ChangeValue = changeValue;
        }

        public bool AutoDetectionEnabled { get; set; }
        public EChangeType ChangeType { get; set; }
        public DataSourceDescriptor DataSource { get; set; }
        public MtmParameter Threshold { get; set; }
        public MtmParameter ChangeValue { get; set; }
    }
}
