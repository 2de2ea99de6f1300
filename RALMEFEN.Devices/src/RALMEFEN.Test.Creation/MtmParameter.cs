using TypedUnits;

namespace RALMEFEN.Test.Creation
{
    /// <summary>
    /// A value a test stage sends to the machine, with its unit.
    /// </summary>
    public class MtmParameter
    {
        public MtmParameter(Amount value)
        {
            Value = value;
        }

        public Amount Value { get; set; }

        internal MtmParameter Copy() => (MtmParameter)MemberwiseClone();
    }

    /// <summary>
    /// A parameter read as a plain number or ratio rather than as a reading of a data source.
    /// </summary>
    public class MtmUnitlessParameter : MtmParameter
    {
        public MtmUnitlessParameter(Amount value) : base(value)
        {
        }
    }

    /// <summary>
    /// Drive speed of the machine.
    /// </summary>
    public class MtmSpeedParameter : MtmParameter
    {
        public MtmSpeedParameter(Amount value) : base(value)
        {
        }
    }
}
