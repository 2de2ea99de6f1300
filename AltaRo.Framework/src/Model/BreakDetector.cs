/*
 * Wraps a change detector as a bindable model that tracks enabled state, auto-detection, change
 * type, a threshold and a change value. The enable and auto-detection flags write through to the
 * wrapped detector. Threshold and ChangeValue are local BindableAmount wrappers. Changing
 * DataSource pushes it to the detector and converts the threshold into a parameter for that
 * source. Copy, CopyFrom and Load rebuild this state, and Save stores it and takes the returned
 * ID.
 */
using AltaRo.Common;
using NLog;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Helpers;
using RALMEFEN.Test.Common;
using RALMEFEN.Test.Creation;
using StandardUnits;
using System;
using System.Linq;
using Amount = TypedUnits.Amount;
using MtmUnitlessParameter = RALMEFEN.Test.Creation.MtmUnitlessParameter;

namespace AltaRo.Framework.Model;

[Serializable]
public class BreakDetector : ExtendedViewModelBase, ICopyable<BreakDetector>, IEquatable<BreakDetector>, ISelectable, IAttachedDataSources
{
    private static Logger Logger = LogManager.GetCurrentClassLogger();

    private readonly MtmDetectorChange _breakDetector;

    private BindableAmount _value;
    private BindableAmount _threshold;
    private bool _hasGaugeBreak;

    /// <summary>
    /// Disabling also clears auto-detection, which is why the gauge-break and manual-detect
    /// properties are raised here too.
    /// </summary>
    public bool IsEnabled
    {
        get => _breakDetector.IsEnabled;
        set
        {
            _breakDetector.IsEnabled = value;
            if (!value)
                _breakDetector.AutoDetectionEnabled = false;

            RaisePropertiesChanged(nameof(IsEnabled));
            RaisePropertiesChanged(nameof(HasGaugeBreak));
            RaisePropertiesChanged(nameof(UseGaugeBreak));
            RaisePropertiesChanged(nameof(ManualDetectEnabled)); //Fire the dependent property
        }
    }

    /// <summary>
    /// Always reads false while the detector is disabled, whatever flag is stored.
    /// </summary>
    public bool HasGaugeBreak
    {
        get => _hasGaugeBreak && IsEnabled;
        set
        {
            _hasGaugeBreak = value;
            RaisePropertiesChanged(nameof(HasGaugeBreak));
        }
    }

    public bool UseGaugeBreak
    {
        get => _breakDetector.AutoDetectionEnabled;
        set
        {
            _breakDetector.AutoDetectionEnabled = value;
            RaisePropertiesChanged(nameof(UseGaugeBreak));
            RaisePropertiesChanged(nameof(ManualDetectEnabled));//Fire the dependent property
        }
    }
    public bool AutoDetectEnabled => IsEnabled && _breakDetector.AutoDetectionEnabled;
    /// <summary>
    /// While the detector is enabled, exactly one of these two is true; while it is disabled, both
    /// are false.
    /// </summary>
    public bool ManualDetectEnabled => IsEnabled && !_breakDetector.AutoDetectionEnabled;

    public BindableAmount Threshold
    {
        get => _threshold;
        set
        {
            _threshold = value;
            RaisePropertiesChanged(nameof(Threshold));
        }
    }

    public BindableAmount ChangeValue
    {
        get => _value;
        set
        {
            _value = value;
            RaisePropertiesChanged(nameof(ChangeValue));
        }
    }

    public MtmDetectorChange.EChangeType ChangeType
    {
        get => _breakDetector.ChangeType;
        set
        {
            _breakDetector.ChangeType = value;
            RaisePropertiesChanged(nameof(ChangeType));
        }
    }

    public DataSourceDescriptor DataSource
    {
        get => _dataSource;
        set
        {
            _dataSource = value;
            RaisePropertiesChanged(nameof(DataSource));
            OnDataSourceChanged();
        }
    }

    public DataSourceDescriptor[] DataSources { get; set; }
    private DataSourceDescriptor _dataSource;

    public int ID { get; protected internal set; }

    /// <summary>
    /// Replaces the wrapper with one built from the detector's parameter only when its unit type
    /// differs from the data source's. Otherwise the existing wrapper is kept.
    /// </summary>
    private void OnDataSourceChanged(ref BindableAmount value, MtmParameter mtmParameter)
    {
        if (value.Unit.UnitType != DataSource.Unit.UnitType)
            value = new BindableAmount(mtmParameter, this);
    }

    /// <summary>
    /// Needs a non-null DataSource and Threshold, because both are dereferenced.
    /// </summary>
    private void OnDataSourceChanged()
    {
        _breakDetector.DataSource = DataSource;
        _breakDetector.Threshold = DfTestBase.DataSourceToMtmParameter(DataSource , Threshold.Amount);
        OnDataSourceChanged(ref _threshold, _breakDetector.Threshold);
        RaisePropertiesChanged(nameof(Threshold));
    }

    public BreakDetector(MtmDetectorChange changeDetector)
    {
        _breakDetector = changeDetector;
        // Assigned to the field so that constructing the object does not trigger the threshold
        // conversion.
        _dataSource = changeDetector.DataSource;

        _hasGaugeBreak = true;
        _threshold = new BindableAmount(changeDetector.Threshold, this);
        _value = new BindableAmount(_breakDetector.ChangeValue, this);
    }

    /// <summary>
    /// DataSource, gauge-break availability and ID are not part of equality.
    /// </summary>
    public bool Equals(BreakDetector other)
    {
        if (other == null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        return true
               && IsEnabled == other.IsEnabled
               && UseGaugeBreak == other.UseGaugeBreak
               && ChangeType == other.ChangeType
               && _threshold.Equals(other._threshold)
               && _value.Equals(other._value)
               ;
    }

    public BreakDetector Copy()
    {
        var copy = new BreakDetector(new MtmDetectorChange(DataSource,
                    DfTestBase.DataSourceToMtmParameter(DataSource, Threshold.Copy().Amount),
                    ChangeType,
                    DfTestBase.DataSourceToMtmParameter(DataSource, ChangeValue.Copy().Amount)));
        // IsEnabled is set before UseGaugeBreak because setting it to false clears auto-detection.
        copy.IsEnabled = IsEnabled;
        copy.UseGaugeBreak = UseGaugeBreak;
        copy._hasGaugeBreak = _hasGaugeBreak;
        copy.ID = ID;
        return copy;
    }

    public void CopyFrom(BreakDetector breakDetector)
    {
        // The order matters: enabling comes before UseGaugeBreak so the flag is not cleared.
        // DataSource comes last so the copied threshold is converted for it.
        IsEnabled = breakDetector.IsEnabled;
        UseGaugeBreak = breakDetector.UseGaugeBreak;
        HasGaugeBreak = breakDetector._hasGaugeBreak;
        ChangeType = breakDetector.ChangeType;

        Threshold = breakDetector._threshold.Copy();
        Threshold.SelectableObject = this;

        ChangeValue = breakDetector._value.Copy();

        DataSource = breakDetector.DataSource;

        ID = breakDetector.ID;
    }

    /// <summary>
    /// Reads only the first row. Failed parses leave the change type at its default and the numeric
    /// values at 0.
    /// </summary>
    public void Load(ForceTestDataSource ftds, int breakdetectorid)
    {
        var tbl = ftds.GetBreakDetectorLimit(breakdetectorid);

        ID = breakdetectorid;

        IsEnabled = tbl.Rows[0]["Enabled"].ToString() == "1";
        Enum.TryParse(tbl.Rows[0]["BreakDetectorType"].ToString(), out MtmDetectorChange.EChangeType ct);
        ChangeType = ct;

        var a = 0D;
        double.TryParse(tbl.Rows[0]["ActivationForce"].ToString(), out a);
        var b = tbl.Rows[0]["ActivationForceUnit"].ToString();
        Threshold = new BindableAmount(a, b, this);

        var c = 0D;
        double.TryParse(tbl.Rows[0]["BreakForce"].ToString(), out c);
        var d = tbl.Rows[0]["BreakForceUnit"].ToString();
        var amt = new Amount(c, d);
        _breakDetector.ChangeValue = new MtmUnitlessParameter(amt);
        // The change value goes both to the wrapped detector and to a wrapper with no selectable
        // owner.
        ChangeValue = new BindableAmount(amt, null);

        // The data source is the first one whose quantity matches the threshold unit; with none it
        // stays the detector's own.
        DataSource = DataSources.FirstOrDefault(p => p.QuantityType == Threshold.Unit.UnitType.FromUnitType()) ?? DataSource;

        OnDataSourceChanged();

        // If the UseGaugeBreak column is missing, the DataRow indexer throws; this is logged at
        // debug level and the current value is kept.
        try
        {
            UseGaugeBreak = tbl.Rows[0]["UseGaugeBreak"].ToString() == "1";
        }
        catch (Exception e)
        {
            Logger.Debug(e, "Failed to extract UseGaugeBreak value");
        }
    }

    internal void Save(ForceTestDataSource forceTestDataSource)
    {
        ID = forceTestDataSource.SaveDetector(this);
    }
}
