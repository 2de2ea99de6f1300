/*
 * Lists sample and fixture test parameters; the last seven members are aliases that reuse the
 * values of the first ten.
 */
namespace RALMEFEN.ResultManager.Force
{
    public enum ETestParameter
    {
        SampleArea,
        GripSeparation,
        FixtureLowerSpan,
        FixtureSpan,
        FixtureUpperSpan,
        SampleWidth,
        GaugeLength,
        SledWeight,
        SampleThickness,
        SampleHeight,
        // Names the callers use for the same parameters.
        Area = SampleArea,
        /// <summary>
        /// Equal to SampleArea and Area, so ToString cannot tell these three apart.
        /// </summary>
        Stress = SampleArea,
        Length = GripSeparation,
        ExtnGageLen = GaugeLength,
        SpecimenWidth = SampleWidth,
        Load = SledWeight,
        LoadCapacity = SledWeight
    }
}
