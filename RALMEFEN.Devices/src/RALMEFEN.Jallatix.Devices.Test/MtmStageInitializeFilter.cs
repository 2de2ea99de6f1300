using RALMEFEN.Jallatix.Devices.Enums;
using RALMEFEN.Test.Creation;

namespace RALMEFEN.Jallatix.Devices.Test
{
    /// <summary>
    /// Filter the gauge applies to its readings during the test; Value is the filter's length.
    /// </summary>
    public class MtmStageInitializeFilter : MtmStage
    {
        public EFilter Option { get; set; }
        public int Value { get; set; }

        public MtmStageInitializeFilter Clone() => (MtmStageInitializeFilter)CloneStage();
    }
}
