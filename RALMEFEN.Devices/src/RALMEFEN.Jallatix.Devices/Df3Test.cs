/*
 * Adds the gauge's reading filter to the staged test and sends it to the device during Configure.
 */
using RALMEFEN.Jallatix.Devices.Test;
using RALMEFEN.Test.Common;
using RALMEFEN.Test.Creation;

namespace RALMEFEN.Jallatix.Devices
{
    /// <summary>
    /// A DF3 test: the stages of every gauge test plus the gauge's reading filter.
    /// </summary>
    public class Df3Test : DfTestBase
    {
        public Df3Test(DataSourceDescriptor[] dataSources) : base(dataSources)
        {
        }

        public MtmStageInitializeFilter FilterStage { get; private set; } = new MtmStageInitializeFilter();

        protected override void ConfigureStages(MtmStage stage)
        {
            // A null stage means configure everything, so the filter is sent then, or when only
            // the filter stage is reconfigured.
            if (stage == null || stage == FilterStage)
                Device.SetFilter(FilterStage.Option, FilterStage.Value);
        }

        public override object Clone()
        {
            var clone = (Df3Test)base.Clone();
            // Without this, the memberwise base copy would share this stage with the original.
            clone.FilterStage = FilterStage.Clone();
            return clone;
        }
    }
}
