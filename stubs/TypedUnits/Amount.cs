// Stand-in for TypedUnits.Amount of the TypedUnits units library (not served by any registry).
// An amount is a value in a unit. It converts to any unit of the same dimension (an
// incompatible unit throws), computes with other amounts (the result of + and - is in the left
// operand's unit, * and / make compound units) and is written as "<value> <symbol>" in the
// invariant culture, the form the string constructor reads back.
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace TypedUnits
{
    [Serializable]
    public class Amount
    {
        private static readonly Regex TextPattern = new Regex(
            @"^\s*(?<value>[+-]?(?:(?:\d{1,3}(?:,\d{3})+|\d+)(?:\.\d*)?|\.\d+)(?:[eE][+-]?\d+)?|[+-]?Infinity|-?∞|NaN)\s*(?<unit>.*?)\s*$",
            RegexOptions.CultureInvariant);

        public Amount(double value, Unit unit)
        {
            Value = value;
            Unit = unit;
        }

        /// <summary>Throws when the unit symbol is unknown.</summary>
        public Amount(double value, string unitSymbol)
            : this(value, UnitManager.GetUnitBySymbol(unitSymbol))
        {
        }

        /// <summary>A plain number, in Unit.None.</summary>
        public Amount(double value)
            : this(value, Unit.None)
        {
        }

        /// <summary>
        /// Reads "<value><optional spaces><symbol>" in the invariant culture ("12.5 N", "50N",
        /// "1,234.50 mm/min"). Throws FormatException for a text that does not start with a
        /// number, ArgumentException for an unknown symbol.
        /// </summary>
        public Amount(string text)
        {
            var match = TextPattern.Match(text ?? string.Empty);
            if (!match.Success)
                throw new FormatException($"'{text}' is not an amount.");
            Value = ParseValue(match.Groups["value"].Value);
            Unit = UnitManager.GetUnitBySymbol(match.Groups["unit"].Value);
        }

        public double Value { get; }

        public Unit Unit { get; }

        /// <summary>An amount made with a null unit (a quantity without base unit) counts as a plain number.</summary>
        private Unit UnitOrNone => Unit ?? Unit.None;

        public static Amount Zero(Unit unit) => new Amount(0.0, unit);

        public static Amount Zero(string unitSymbol) => new Amount(0.0, unitSymbol);

        public static Amount DefualtOne(Unit unit) => new Amount(1.0, unit);

        public static Amount DefualtOne(string unitSymbol) => new Amount(1.0, unitSymbol);

        /// <summary>The same amount in another unit; throws when the units are of different dimensions.</summary>
        public Amount ConvertedTo(Unit unit)
        {
            if (unit is null)
                throw new ArgumentNullException(nameof(unit));
            if (unit == Unit)
                return this;
            if (!UnitOrNone.IsCompatibleTo(unit))
                throw new InvalidOperationException($"Cannot convert {UnitOrNone.Name} ({UnitOrNone.Symbol}) to {unit.Name} ({unit.Symbol}).");
            return new Amount(unit.FromSI(UnitOrNone.ToSI(Value)), unit);
        }

        public Amount ConvertedTo(string unitSymbol) => ConvertedTo(UnitManager.GetUnitBySymbol(unitSymbol));

        public Amount DivideBy(double divisor) => new Amount(Value / divisor, Unit);

        public override string ToString() => ToString(CultureInfo.InvariantCulture);

        public string ToString(IFormatProvider provider)
        {
            var value = Value.ToString("R", provider);
            return string.IsNullOrEmpty(Unit?.Symbol) ? value : value + " " + Unit.Symbol;
        }

        public override bool Equals(object obj) => obj is Amount other && this == other;

        public override int GetHashCode()
        {
            double si = UnitOrNone.ToSI(Value);
            return unchecked(UnitOrNone.UnitType.GetHashCode() * 397 ^ double.Parse(si.ToString("G12", CultureInfo.InvariantCulture), CultureInfo.InvariantCulture).GetHashCode());
        }

        public static bool operator ==(Amount a, Amount b)
        {
            if (a is null || b is null)
                return a is null && b is null;
            if (!a.UnitOrNone.IsCompatibleTo(b.UnitOrNone))
                return false;
            return a.Unit == b.Unit ? a.Value == b.Value : Compare(a, b) == 0;
        }

        public static bool operator !=(Amount a, Amount b) => !(a == b);

        public static bool operator <(Amount a, Amount b) => a is not null && b is not null && Compare(a, b) < 0;

        public static bool operator >(Amount a, Amount b) => a is not null && b is not null && Compare(a, b) > 0;

        public static bool operator <=(Amount a, Amount b) => a is not null && b is not null && Compare(a, b) <= 0;

        public static bool operator >=(Amount a, Amount b) => a is not null && b is not null && Compare(a, b) >= 0;

        public static Amount operator +(Amount a, Amount b) => new Amount(a.Value + b.ConvertedTo(a.UnitOrNone).Value, a.Unit);

        public static Amount operator -(Amount a, Amount b) => new Amount(a.Value - b.ConvertedTo(a.UnitOrNone).Value, a.Unit);

        public static Amount operator *(Amount a, double b) => new Amount(a.Value * b, a.Unit);

        public static Amount operator *(double a, Amount b) => new Amount(a * b.Value, b.Unit);

        public static Amount operator /(Amount a, double b) => new Amount(a.Value / b, a.Unit);

        /// <summary>Compound unit of the two; units that cancel out (N / N) give a plain number.</summary>
        public static Amount operator *(Amount a, Amount b) => Combine(a.Value * b.Value, a.UnitOrNone.Factor * b.UnitOrNone.Factor, Unit.Multiply(a.UnitOrNone, b.UnitOrNone));

        public static Amount operator /(Amount a, Amount b) => Combine(a.Value / b.Value, a.UnitOrNone.Factor / b.UnitOrNone.Factor, Unit.Divide(a.UnitOrNone, b.UnitOrNone));

        public static explicit operator Amount(double value) => new Amount(value);

        public static explicit operator double(Amount amount) => amount.Value;

        /// <summary>A simplified unit (Unit.None) may differ in size from the raw product, so the value is rescaled.</summary>
        private static Amount Combine(double value, double factor, Unit unit) => new Amount(value * factor / unit.Factor, unit);

        /// <summary>Compares after converting the right operand into the left operand's unit.</summary>
        private static int Compare(Amount a, Amount b)
        {
            double right = b.ConvertedTo(a.UnitOrNone).Value;
            if (a.Unit != b.Unit && Math.Abs(a.Value - right) <= 1e-12 * Math.Max(Math.Abs(a.Value), Math.Abs(right)))
                return 0;
            return a.Value.CompareTo(right);
        }

        private static double ParseValue(string text)
        {
            switch (text)
            {
                case "∞": return double.PositiveInfinity;
                case "-∞": return double.NegativeInfinity;
            }
            return double.Parse(text, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture);
        }
    }
}
