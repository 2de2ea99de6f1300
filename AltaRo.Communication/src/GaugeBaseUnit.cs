/*
 * Maps each physical quantity to the base unit readings are expressed in, for example newtons for
 * force and millimetres for distance. One overload resolves a unit's quantity through the
 * unit-type mapper and looks that quantity up; it returns the given unit unchanged when it is null
 * or its quantity has no entry. The other overload looks a quantity up directly.
 */
using System.Collections.Generic;

using TypedUnits;
using StandardUnits;

namespace AltaRo.Communication
{
    public static class GaugeBaseUnit
    {
        static Dictionary<EQuantity, Unit> _instance = new Dictionary<EQuantity, Unit>
        {
            {EQuantity.Time, TimeUnits.Second },
            {EQuantity.Force, ForceUnits.Newton },
            {EQuantity.Torque, TorqueUnits.NewtonMillimeter },
            {EQuantity.Distance, LengthUnits.MilliMeter },
            {EQuantity.Speed, SpeedUnits.MilliMeterPerSecond },
            {EQuantity.Stress, StressUnits.MegaPascal },
            {EQuantity.StrainRate, StrainRateUnits.PerMillisecond },
            {EQuantity.Stiffness, StiffnessUnits.NewtonPerMilliMeter },
            {EQuantity.LoadRate, LoadRateUnits.NewtonsPerSec },
            {EQuantity.Frequency, FrequencyUnits.Hertz },
            {EQuantity.Voltage, ElectricUnits.Volt },
            {EQuantity.Energy, EnergyUnits.Joule },
            {EQuantity.None, Unit.None}
        };

        public static Unit GetBaseUnit(Unit unit)
        {
            if(unit != null)
            {
                var baseUnit = unit;
                var type = StandardUnits.UnitTypeMapper.FromUnitType(unit.UnitType);
                // On a hit, the base unit of the quantity replaces the given unit: passing any
                // length unit yields millimetres.
                if (_instance.TryGetValue(type, out baseUnit))
                {
                    return baseUnit;
                }
            }
            return unit;
        }

        public static Unit GetBaseUnit(EQuantity q)
        {
            Unit unit = Unit.None;
            // TryGetValue overwrites the out variable even on a miss, so an unmapped quantity
            // yields default(Unit) rather than the Unit.None assigned just above.
            _instance.TryGetValue(q, out unit);
            return unit;
        }
    }
}
