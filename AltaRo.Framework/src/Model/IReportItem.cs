/*
 * A report entry with a header, a value and a grouping key.
 */
namespace AltaRo.Framework.Model;

public interface IReportItem
{
    string Header { get; }

    object Value { get; }

    object Group { get; }
}
