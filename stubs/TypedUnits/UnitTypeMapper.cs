// Stand-in for StandardUnits.UnitTypeMapper of the TypedUnits units library (not served by any
// registry): the quantity a unit type measures. Torque and strain rate share their dimension
// with energy and frequency and are told apart by the kind their standard units carry; a
// computed unit (N * mm) maps to the quantity of its dimension (energy).
using TypedUnits;

namespace StandardUnits
{
    public static class UnitTypeMapper
    {
        /// <summary>None for a null or unknown unit type.</summary>
        public static EQuantity FromUnitType(this UnitType unitType)
        {
            if (unitType is null)
                return EQuantity.None;
            switch (unitType.Kind)
            {
                case nameof(EQuantity.Torque): return EQuantity.Torque;
                case nameof(EQuantity.StrainRate): return EQuantity.StrainRate;
            }
            foreach (var (quantity, dimension) in Dimensions)
            {
                if (unitType.IsCompatibleTo(dimension))
                    return quantity;
            }
            return EQuantity.None;
        }

        private static readonly (EQuantity, UnitType)[] Dimensions =
        {
            (EQuantity.None, UnitType.None),
            (EQuantity.Time, SIUnitTypes.Time),
            (EQuantity.Force, SIUnitTypes.Force),
            (EQuantity.Length, SIUnitTypes.Length),
            (EQuantity.Energy, SIUnitTypes.Energy),
            (EQuantity.Stress, SIUnitTypes.Stress),
            (EQuantity.Speed, SIUnitTypes.Speed),
            (EQuantity.LoadRate, SIUnitTypes.LoadRate),
            (EQuantity.StressRate, SIUnitTypes.StressRate),
            (EQuantity.Frequency, SIUnitTypes.Frequency),
            (EQuantity.Stiffness, SIUnitTypes.Stiffness),
            (EQuantity.Electric, SIUnitTypes.Voltage),
            (EQuantity.Current, SIUnitTypes.Current),
            (EQuantity.Power, SIUnitTypes.Power),
            (EQuantity.Mass, SIUnitTypes.Mass),
            (EQuantity.Area, SIUnitTypes.Area),
            (EQuantity.Volume, SIUnitTypes.Volume),
            (EQuantity.Temperature, SIUnitTypes.Temperature),
            (EQuantity.Substance, SIUnitTypes.Substance),
            (EQuantity.LuminousIntensity, SIUnitTypes.LuminousIntensity),
        };
    }
}
