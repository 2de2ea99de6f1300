/*
 * Null-object display result: every value is null or empty, its type is Empty, it counts as
 * passed, its setters ignore input, and it compares equal to any object. It lets display code skip
 * null checks.
 */
namespace ForceTestResults
{
    public class NullResult : IDisplayResult, IComparable
    {
        public ResultConfigBase ColumnConfig { get => null; set { } }
        public object ResultValue { get => null; set { } }
        public TypeCode ResultValueType => TypeCode.Empty;

        public override string ToString() { return string.Empty; }

        public event EventHandler<ResultValueChangedEventArgs> ResultValueChanged;

        public object FormattedResultValue
        {
            get { return null; }
        }

        public bool IsPassed => true;

        public EResultType ResultType => EResultType.None;

        public int CompareTo(object obj)
        {
            return 0;
        }

        public int CompareTo(IDisplayResult? other)
        {
            return 0;
        }
    }
}
