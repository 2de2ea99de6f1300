/*
 * Keeps one static, shared table that maps each quantity to its base unit, starting from default
 * entries. Registration adds an entry or overwrites an existing one, so the last unit registered
 * for a quantity wins. Lookups by unit resolve the unit's quantity first and fall back to the
 * given unit when that quantity has no entry.
 */
using System.Collections.Generic;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Test.Common
{
    public static class BaseUnits
    {
        /// <summary>
        /// Replaces any existing entry rather than throwing on a duplicate key, so callers can
        /// override the defaults.
        /// </summary>
        public static void RegisterBaseUnit(EQuantity q, Unit unit)
        {
            if (!_instance.ContainsKey(q))
            {
                _instance.Add(q, unit);
            }
            else
            {
                _instance[q] = unit;
            }
        }

        public static void RegisterBaseUnit(KeyValuePair<EQuantity, Unit>[] units)
        {
            foreach (var handleBaseUnit in units)
            {
                RegisterBaseUnit(handleBaseUnit.Key, handleBaseUnit.Value);
            }
        }

        public static void RegisterBaseUnit(Unit[] units)
        {
            foreach (var u in units)
            {
                // The quantity comes from each unit's own UnitType, so if two units of the same
                // type are in the array, the later one replaces the earlier.
                RegisterBaseUnit(UnitTypeMapper.FromUnitType(u.UnitType), u);
            }
        }

        public static Unit GetBaseUnit(Unit unit)
        {
            // A null unit, or a unit whose quantity is not in the table, reaches the final return
            // and is handed back unchanged.
            if (unit != null)
            {
                var quant = UnitTypeMapper.FromUnitType(unit.UnitType);
                if (_instance.TryGetValue(quant, out var u))
                {
                    return u;
                }
            }

            // Wrong unit. User should correct.
            return unit;
        }

        public static Unit GetBaseUnit(EQuantity q)
        {
            var unit = Unit.None;
            _instance.TryGetValue(q, out unit);
            return unit;
        }

        // Default values are set in base units...
        private static Dictionary<EQuantity, Unit> _instance = new()
        {
            { EQuantity.Time, TimeUnits.MilliSecond },
            { EQuantity.Force, ForceUnits.Newton },
            { EQuantity.Torque, TorqueUnits.NewtonMillimeter },
            { EQuantity.Length, LengthUnits.MilliMeter },
            { EQuantity.Speed, SpeedUnits.MilliMeterPerSecond },
            { EQuantity.Stress, StressUnits.MegaPascal },
            { EQuantity.StrainRate, StrainRateUnits.PerMillisecond },
            { EQuantity.Stiffness, StiffnessUnits.NewtonPerMilliMeter },
            { EQuantity.LoadRate, LoadRateUnits.NewtonsPerSec },
            { EQuantity.Frequency, FrequencyUnits.Hertz },
            { EQuantity.Electric, ElectricUnits.Volt },
            { EQuantity.Energy, EnergyUnits.Joule },
            { EQuantity.None, TypedUnits.Unit.None },
        };
    }
}
