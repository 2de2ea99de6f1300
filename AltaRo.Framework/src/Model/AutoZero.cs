/*
 * Maps each non-absolute data source to a zeroing mode (EZero) and keeps that map in step with a
 * single summary option (EAutoZero). Setting DataSources rebuilds the map inside the wrapped
 * initialize-zero stage and then works out the summary option from it. Setting ZeroOption goes the
 * other way and rewrites every channel's mode. Load applies stored per-quantity modes to the map,
 * and Equals, Copy and CopyFrom all work through the wrapped stage.
 */
using AltaRo.Common;
using RALMEFEN.Jallatix.Devices;
using RALMEFEN.Jallatix.Devices.Helpers;
using RALMEFEN.Test.Common;
using RALMEFEN.Test.Creation;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Input;

namespace AltaRo.Framework.Model;

public class AutoZero : ExtendedViewModelBase, IEquatable<AutoZero>, ICopyable<AutoZero>, IAttachedDataSources
{
    /// <summary>
    /// Holds the channel-to-mode map that AutoZeroDataSources is built from; Copy and CopyFrom
    /// clone it.
    /// </summary>
    private MtmStageInitializeZero _initializeZeroStage;
    private EAutoZero _zeroOption = EAutoZero.All;

    /// <summary>
    /// Stays null until a non-null DataSources is set, so the option and Load logic has no channels
    /// before then.
    /// </summary>
    public BindableDictionary<DataSourceDescriptor, EZero> AutoZeroDataSources { get; private set; }

    public bool HasForce { get; private set; }
    public bool HasTorque { get; private set; }
    public bool HasExtension { get; private set; }

    public EAutoZero ZeroOption
    {
        get => _zeroOption;
        set
        {
            SetProperty(ref _zeroOption, value);
            OnZeroOptionChanged();
        }
    }

    public DataSourceDescriptor[] DataSources
    {
        get => _dataSources;
        set
        {
            SetProperty(ref _dataSources, value);
            OnDataSourceChanged();
        }
    }
    private DataSourceDescriptor[] _dataSources;

    public int ID { get; protected internal set; }

    /// <summary>
    /// Example: Torque first sets every channel to Disabled and then enables only the first Torque
    /// channel. All and Beginning give every channel the same mode, and any other option leaves all
    /// channels Disabled.
    /// </summary>
    private void OnZeroOptionChanged()
    {
        // Without data sources there are no channels to apply the option to yet.
        if (AutoZeroDataSources == null)
            return;
        AutoZeroDataSources.ForEach(p => p.Item2 = EZero.Disabled);
        BindablePair<DataSourceDescriptor, EZero> auto = null;
        switch (_zeroOption)
        {
            case EAutoZero.Force: auto = AutoZeroDataSources.FirstOrDefault(p => p.Item1.QuantityType == EQuantity.Force); break;
            case EAutoZero.Torque: auto = AutoZeroDataSources.FirstOrDefault(p => p.Item1.QuantityType == EQuantity.Torque); break;
            case EAutoZero.Travel: auto = AutoZeroDataSources.FirstOrDefault(p => p.Item1.QuantityType == EQuantity.Travel); break;
            case EAutoZero.All: AutoZeroDataSources.ForEach(p => p.Item2 = EZero.BothEnds); break;
            case EAutoZero.Beginning: AutoZeroDataSources.ForEach(p => p.Item2 = EZero.Beginning); break;
        }

        if (auto != null)
            auto.Item2 = EZero.Enabled;
    }

    private void OnDataSourceChanged()
    {
        if (DataSources != null)
        {
            // Only non-Absolute sources get a zero channel. A source that the stage already knows
            // keeps its mode, and a new one defaults to BothEnds; a default KeyValuePair from
            // FirstOrDefault marks "not found".
            var zeroDataSources = new MtmZeroDataSources();

            DataSources.ForEach(p =>
            {
                if (p.QuantityType != EQuantity.Absolute)
                {
                    var v = _initializeZeroStage.DataSources.FirstOrDefault(q => q.Key == p);
                    zeroDataSources.Add(p, v.Equals(new KeyValuePair<DataSourceDescriptor, EZero>()) ? EZero.BothEnds : v.Value);
                }
            });

            _initializeZeroStage.DataSources = zeroDataSources;
            AutoZeroDataSources = new BindableDictionary<DataSourceDescriptor, EZero>(_initializeZeroStage.DataSources);

            HasForce = DataSources.FirstOrDefault(p => p.QuantityType == EQuantity.Force) != null;
            HasTorque = DataSources.FirstOrDefault(p => p.QuantityType == EQuantity.Torque) != null;
            HasExtension = DataSources.FirstOrDefault(p => p.QuantityType == EQuantity.Travel) != null;
            RaisePropertiesChanged(nameof(HasForce));
            RaisePropertiesChanged(nameof(HasTorque));
            RaisePropertiesChanged(nameof(HasExtension));

            RaisePropertiesChanged(nameof(AutoZeroDataSources));
        }

        // This runs even when DataSources is null, but it returns early if no map exists yet, as
        // in the constructor.
        AutoZeroDataSourcesToEAutoZero(EZero.BothEnds);
    }

    /// <summary>
    /// Writes _zeroOption directly rather than through ZeroOption, so the channel modes are not
    /// rewritten while the option is being derived from them.
    /// </summary>
    private void AutoZeroDataSourcesToEAutoZero(EZero option)
    {
        if (AutoZeroDataSources != null)
        {
            var c = AutoZeroDataSources.Where(p => p.Item2 == EZero.Enabled).ToArray();
            // With exactly one Enabled channel, the option is cast from the sum of the integer
            // values of its quantity type, its mode and EDataSource.Zero.
            if (c.Any() && c.Length == 1)
                _zeroOption = (EAutoZero)(Convert.ToInt32(c[0].Item1.QuantityType) + Convert.ToInt32(c[0].Item2) + Convert.ToInt32(EDataSource.Zero));
            else
            {
                // Otherwise the first channel's mode is cast straight to the option. With no
                // channels, the caller's fallback is used.
                var p = AutoZeroDataSources.FirstOrDefault();
                if (p != null)
                    _zeroOption = (EAutoZero)p.Item2;
                else
                    _zeroOption = (EAutoZero)option;
            }

            RaisePropertyChanged(nameof(ZeroOption));
        }
    }

    /// <summary>
    /// Only keys present in this instance's stage are looked up in the other stage; data sources
    /// and ID are not compared.
    /// </summary>
    public bool Equals(AutoZero other)
    {
        if (other == null)
            return false;

        if (ReferenceEquals(this, other))
            return true;

        var eqStaticZeroDs = true;
        foreach (var p in _initializeZeroStage.DataSources)
        {
            if (_initializeZeroStage.DataSources[p.Key] != other._initializeZeroStage.DataSources[p.Key])
            {
                eqStaticZeroDs = false;
                break;
            }
        }

        return eqStaticZeroDs && _zeroOption == other.ZeroOption;
    }

    /// <summary>
    /// Setting DataSources on the copy rebuilds its map from the cloned stage, so existing channel
    /// modes carry over.
    /// </summary>
    public AutoZero Copy()
    {
        return new AutoZero(_initializeZeroStage.Clone())
        {
            DataSources = DataSources
        };
    }

    /// <summary>
    /// Assigns backing fields directly, so no change notifications are raised and the map is not
    /// filtered again.
    /// </summary>
    public void CopyFrom(AutoZero obj)
    {
        _dataSources = obj.DataSources;
        _initializeZeroStage = obj._initializeZeroStage.Clone();
        _zeroOption = obj.ZeroOption;
        AutoZeroDataSources = new BindableDictionary<DataSourceDescriptor, EZero>(_initializeZeroStage.DataSources);

        ID = obj.ID;
    }

    /// <summary>
    /// Each row applies its Option to the first channel whose quantity matches Source, and rows
    /// with no matching channel are skipped. The last row's option, or Disabled if there are no
    /// rows, is the fallback for the summary option.
    /// </summary>
    public void Load(ForceTestDataSource forceTestDataSource, int autoZeroId)
    {
        var dt = forceTestDataSource.GetAutoZero(autoZeroId);

        ID = autoZeroId;

        var ez = EZero.Disabled;
        foreach (DataRow item in dt.Rows)
        {
            var quantity = (EQuantity)Convert.ToInt32(item["Source"]);
            ez = (EZero)Convert.ToInt32(item["Option"]);
            var p = AutoZeroDataSources.FirstOrDefault(q => q.Item1.QuantityType == quantity);
            if (p != null)
                p.Item2 = ez;
        }
        AutoZeroDataSourcesToEAutoZero(ez);
    }

    /// <summary>
    /// Every save takes a fresh ID before writing, so repeated saves create new records.
    /// </summary>
    public void Save(ForceTestDataSource forceTestDataSource)
    {
        ID = forceTestDataSource.GetNewAutoZeroId();
        forceTestDataSource.SaveAutoZero(this);
    }

    public AutoZero(MtmStageInitializeZero initializeZeroStage)
    {
        _initializeZeroStage = initializeZeroStage;
        OnDataSourceChanged();
    }
}
