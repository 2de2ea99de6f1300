/*
 * Defines a result shown in a display column: its column configuration, result type, raw and
 * formatted values, pass state and a value-changed event. It is comparable through IComparable.
 */
using System;
using RALMEFEN.Test.Common;
using StandardUnits;
using AltaRo.Common;

namespace ForceTestResults
{
    /// <summary>
    /// Display results
    /// </summary>
    public interface IDisplayResult : IComparable
    {
        event EventHandler<ResultValueChangedEventArgs> ResultValueChanged;


        ResultConfigBase ColumnConfig { get; set; }

        EResultType ResultType { get; }
        Object ResultValue { get; }

        TypeCode ResultValueType { get; }

        Object FormattedResultValue { get; }

        bool IsPassed {get;}
     
    }
}
