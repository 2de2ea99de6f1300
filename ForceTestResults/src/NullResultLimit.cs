/*
 * Limit that constrains nothing. Equality depends only on type, unit changes and row loading do
 * nothing, and cloning or copying carries just the IsEnabled and ShowOnGraph flags.
 */
using AltaRo.Common;

namespace ForceTestResults
{
    public class NullResultLimit : ResultLimitBase
    {
        public NullResultLimit() { }
        public override bool AreEqual(IResultLimit limit)
        {
            // Any two NullResultLimit instances are equal, whatever their flags are.
            return limit is NullResultLimit;
        }

        public override object Clone()
        {
            return new NullResultLimit() { IsEnabled = IsEnabled, ShowOnGraph = ShowOnGraph};
        }

        public override void ChangeTo(TypedUnits.Unit unit)
        {
        }

        /// <summary>
        /// Copies only the flags shared by every IResultLimit, so any limit type is accepted as the
        /// source.
        /// </summary>
        public override void CopyFrom(IResultLimit obj)
        {
            this.IsEnabled = obj.IsEnabled;
            this.ShowOnGraph = obj.ShowOnGraph;
        }

        public override void Load(System.Data.DataRow dRow)
        {
        }
    }
}
