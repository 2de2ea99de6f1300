/*
 * Event data for changes to result settings. A ResultPropertyEventArgs bundles one or more
 * ResultPropertyChanged records, each naming the changed property with its old and new values as
 * untyped objects. ResultConfigBase.OnColumnModified raises them.
 */
namespace ForceTestResults
{
    public class ResultPropertyEventArgs : EventArgs
    {
        /// <summary>
        /// Several changes can arrive in one event, such as a unit and a limit changing together.
        /// </summary>
        public ResultPropertyChanged[] PropertyChange { get; internal set; }

        public ResultPropertyEventArgs(ResultPropertyChanged[] propertyChange)
        {
            PropertyChange = propertyChange;
        }
    }

    /// <summary>
    /// The values are untyped, so handlers must cast them according to ResultProperty.
    /// </summary>
    public class ResultPropertyChanged : EventArgs
    {
        public enum EResultProperty
        {
            Unit,
            Limit,
            Precision,
            ShowOnGraph,
            TimeRange,
            Color,
            Name
        }

        public EResultProperty ResultProperty { get; private set; }
        public object OldValue { get; private set; }
        public object NewValue { get; private set; }

        public ResultPropertyChanged(EResultProperty property, object oldValue, object newVaue)
        {
            this.ResultProperty = property;
            this.OldValue = oldValue;
            this.NewValue = newVaue;
        }
    }
}
