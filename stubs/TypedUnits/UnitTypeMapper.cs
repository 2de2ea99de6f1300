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
            foreach (var entry in Dimensions)
            {
                var d = entry.Item2;
                if (unitType.HasDimension(d[0], d[1], d[2], d[3], d[4], d[5], d[6]))
                    return entry.Item1;
            }
            return EQuantity.None;
        }

        // Exponents of m, kg, s, A, K, mol, cd.
        private static readonly (EQuantity, int[])[] Dimensions =
        {
            (EQuantity.None, new[] { 0, 0, 0, 0, 0, 0, 0 }),
            (EQuantity.Time, new[] { 0, 0, 1, 0, 0, 0, 0 }),
            (EQuantity.Force, new[] { 1, 1, -2, 0, 0, 0, 0 }),
            (EQuantity.Length, new[] { 1, 0, 0, 0, 0, 0, 0 }),
            (EQuantity.Energy, new[] { 2, 1, -2, 0, 0, 0, 0 }),
            (EQuantity.Stress, new[] { -1, 1, -2, 0, 0, 0, 0 }),
            (EQuantity.Speed, new[] { 1, 0, -1, 0, 0, 0, 0 }),
            (EQuantity.LoadRate, new[] { 1, 1, -3, 0, 0, 0, 0 }),
            (EQuantity.StressRate, new[] { -1, 1, -3, 0, 0, 0, 0 }),
            (EQuantity.Frequency, new[] { 0, 0, -1, 0, 0, 0, 0 }),
            (EQuantity.Stiffness, new[] { 0, 1, -2, 0, 0, 0, 0 }),
            (EQuantity.Electric, new[] { 2, 1, -3, -1, 0, 0, 0 }),
            (EQuantity.Current, new[] { 0, 0, 0, 1, 0, 0, 0 }),
            (EQuantity.Power, new[] { 2, 1, -3, 0, 0, 0, 0 }),
            (EQuantity.Mass, new[] { 0, 1, 0, 0, 0, 0, 0 }),
            (EQuantity.Area, new[] { 2, 0, 0, 0, 0, 0, 0 }),
            (EQuantity.Volume, new[] { 3, 0, 0, 0, 0, 0, 0 }),
            (EQuantity.Temperature, new[] { 0, 0, 0, 0, 1, 0, 0 }),
            (EQuantity.Substance, new[] { 0, 0, 0, 0, 0, 1, 0 }),
            (EQuantity.LuminousIntensity, new[] { 0, 0, 0, 0, 0, 0, 1 }),
        };
    }
}
