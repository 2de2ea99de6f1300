// Stand-in for the standard unit classes of the TypedUnits units library (StandardUnits
// namespace; the library is not served by any registry). Each class holds the units of one
// quantity with their size in SI units: the units the program names, and a few common ones so
// that each unit picker offers a choice. SIUnitTypes only marks the assembly
// (UnitManager.RegisterByAssembly(typeof(SIUnitTypes).Assembly)).
using TypedUnits;

namespace StandardUnits
{
    public static class SIUnitTypes
    {
        // Exponents of m, kg, s, A, K, mol, cd.
        internal static readonly UnitType Time = new UnitType(0, 0, 1);
        internal static readonly UnitType Length = new UnitType(1, 0, 0);
        internal static readonly UnitType Mass = new UnitType(0, 1, 0);
        internal static readonly UnitType Force = new UnitType(1, 1, -2);
        internal static readonly UnitType Torque = new UnitType(2, 1, -2, kind: nameof(EQuantity.Torque));
        internal static readonly UnitType Energy = new UnitType(2, 1, -2);
        internal static readonly UnitType Power = new UnitType(2, 1, -3);
        internal static readonly UnitType Stress = new UnitType(-1, 1, -2);
        internal static readonly UnitType StressRate = new UnitType(-1, 1, -3);
        internal static readonly UnitType Speed = new UnitType(1, 0, -1);
        internal static readonly UnitType LoadRate = new UnitType(1, 1, -3);
        internal static readonly UnitType Stiffness = new UnitType(0, 1, -2);
        internal static readonly UnitType Frequency = new UnitType(0, 0, -1);
        internal static readonly UnitType StrainRate = new UnitType(0, 0, -1, kind: nameof(EQuantity.StrainRate));
        internal static readonly UnitType Voltage = new UnitType(2, 1, -3, -1);
        internal static readonly UnitType Current = new UnitType(0, 0, 0, 1);
        internal static readonly UnitType Area = new UnitType(2, 0, 0);
        internal static readonly UnitType Volume = new UnitType(3, 0, 0);
        internal static readonly UnitType Temperature = new UnitType(0, 0, 0, k: 1);
        internal static readonly UnitType Substance = new UnitType(0, 0, 0, mol: 1);
        internal static readonly UnitType LuminousIntensity = new UnitType(0, 0, 0, cd: 1);
    }

    public static class TimeUnits
    {
        public static Unit MilliSecond { get; } = new Unit("millisecond", "ms", 0.001, SIUnitTypes.Time);
        public static Unit Second { get; } = new Unit("second", "s", 1.0, SIUnitTypes.Time);
        public static Unit Minute { get; } = new Unit("minute", "min", 60.0, SIUnitTypes.Time);
    }

    public static class LengthUnits
    {
        public static Unit Micrometer { get; } = new Unit("micrometer", "µm", 1e-6, SIUnitTypes.Length);
        public static Unit MilliMeter { get; } = new Unit("millimeter", "mm", 0.001, SIUnitTypes.Length);
        public static Unit CentiMeter { get; } = new Unit("centimeter", "cm", 0.01, SIUnitTypes.Length);
        public static Unit Meter { get; } = new Unit("meter", "m", 1.0, SIUnitTypes.Length);
        public static Unit Inch { get; } = new Unit("inch", "in", 0.0254, SIUnitTypes.Length);
    }

    public static class MassUnits
    {
        public static Unit Gram { get; } = new Unit("gram", "g", 0.001, SIUnitTypes.Mass);
        public static Unit KiloGram { get; } = new Unit("kilogram", "kg", 1.0, SIUnitTypes.Mass);
        public static Unit Pound { get; } = new Unit("pound", "lb", 0.45359237, SIUnitTypes.Mass);
    }

    public static class ForceUnits
    {
        public static Unit Newton { get; } = new Unit("newton", "N", 1.0, SIUnitTypes.Force);
        public static Unit KiloNewton { get; } = new Unit("kilonewton", "kN", 1000.0, SIUnitTypes.Force);
        public static Unit GramForce { get; } = new Unit("gram-force", "gf", 0.00980665, SIUnitTypes.Force);
    }

    public static class TorqueUnits
    {
        public static Unit NewtonMillimeter { get; } = new Unit("newton millimeter", "N-mm", 0.001, SIUnitTypes.Torque);
    }

    public static class EnergyUnits
    {
        public static Unit Joule { get; } = new Unit("joule", "J", 1.0, SIUnitTypes.Energy);
        public static Unit Calorie { get; } = new Unit("calorie", "cal", 4.1868, SIUnitTypes.Energy);
    }

    public static class StressUnits
    {
        public static Unit Pascal { get; } = new Unit("pascal", "Pa", 1.0, SIUnitTypes.Stress);
        public static Unit MilliBar { get; } = new Unit("millibar", "mbar", 100.0, SIUnitTypes.Stress);
        public static Unit KiloPascal { get; } = new Unit("kilopascal", "kPa", 1000.0, SIUnitTypes.Stress);
        public static Unit MegaPascal { get; } = new Unit("megapascal", "MPa", 1e6, SIUnitTypes.Stress);
    }

    public static class StressRateUnits
    {
        public static Unit PascalPerSec { get; } = new Unit("pascal per second", "Pa/s", 1.0, SIUnitTypes.StressRate);
        public static Unit MegaPascalPerSec { get; } = new Unit("megapascal per second", "MPa/s", 1e6, SIUnitTypes.StressRate);
    }

    public static class SpeedUnits
    {
        public static Unit MilliMeterPerSecond { get; } = new Unit("millimeter per second", "mm/s", 0.001, SIUnitTypes.Speed);
        public static Unit MilliMeterPerMinute { get; } = new Unit("millimeter per minute", "mm/min", 0.001 / 60.0, SIUnitTypes.Speed);
        public static Unit InchPerMinute { get; } = new Unit("inch per minute", "in/min", 0.0254 / 60.0, SIUnitTypes.Speed);
    }

    public static class LoadRateUnits
    {
        public static Unit NewtonsPerSec { get; } = new Unit("newton per second", "N/s", 1.0, SIUnitTypes.LoadRate);
    }

    public static class StiffnessUnits
    {
        public static Unit NewtonPerMilliMeter { get; } = new Unit("newton per millimeter", "N/mm", 1000.0, SIUnitTypes.Stiffness);
        public static Unit GramForcePerMillimeter { get; } = new Unit("gram-force per millimeter", "gf/mm", 9.80665, SIUnitTypes.Stiffness);
    }

    public static class StrainRateUnits
    {
        public static Unit PerMillisecond { get; } = new Unit("per millisecond", "1/ms", 1000.0, SIUnitTypes.StrainRate);
        public static Unit PerSecond { get; } = new Unit("per second", "1/s", 1.0, SIUnitTypes.StrainRate);
    }

    public static class FrequencyUnits
    {
        public static Unit Hertz { get; } = new Unit("hertz", "Hz", 1.0, SIUnitTypes.Frequency);
    }

    public static class ElectricUnits
    {
        public static Unit Volt { get; } = new Unit("volt", "V", 1.0, SIUnitTypes.Voltage);
        public static Unit Ampere { get; } = new Unit("ampere", "A", 1.0, SIUnitTypes.Current);
    }

    public static class SurfaceUnits
    {
        public static Unit Millimetre2 { get; } = new Unit("square millimetre", "mm²", 1e-6, SIUnitTypes.Area);
    }

    public static class VolumeUnits
    {
        public static Unit MilliLiter { get; } = new Unit("milliliter", "ml", 1e-6, SIUnitTypes.Volume);
    }

    public static class TemperatureUnits
    {
        public static Unit DegreeCelcius { get; } = new Unit("degree Celsius", "°C", 1.0, SIUnitTypes.Temperature, 273.15);
        public static Unit DegreeFahrenheit { get; } = new Unit("degree Fahrenheit", "°F", 5.0 / 9.0, SIUnitTypes.Temperature, 273.15 - 32.0 * 5.0 / 9.0);
    }

    public static class AmountOfSubstanceUnits
    {
        public static Unit Mole { get; } = new Unit("mole", "mol", 1.0, SIUnitTypes.Substance);
    }

    public static class LuminousIntensityUnits
    {
        public static Unit Candela { get; } = new Unit("candela", "cd", 1.0, SIUnitTypes.LuminousIntensity);
    }
}
