/*
 * Describes a result limit with settable enable and graph-display flags, which can be cloned,
 * copied, compared, converted to another unit, loaded from a data row or reset.
 */
using System;
using System.Data;
using TypedUnits;

namespace ForceTestResults;
public interface IResultLimit : ICloneable, AltaRo.Common.ICopyable<IResultLimit>
{
    bool IsEnabled { get; set; }
    bool CanShowOnGraph { get; set; }
    bool ShowOnGraph { get; set; }
    bool AreEqual(IResultLimit limit);
    void ChangeTo(Unit unit);
    void Load(DataRow dRow);
    void Reset();
}
