// Stand-in for TypedUnits.Unit of the TypedUnits units library (not served by any registry).
// A unit is a name, a symbol, a unit type and its size in SI units (Factor: 1 mm = 0.001).
// Temperatures also carry an offset (°C = K - 273.15). Units are multiplied and divided to make
// compound units (N / mm), and scaled by a number to make the base of a new named unit.
using System;

namespace TypedUnits
{
    [Serializable]
    public sealed class Unit : IEquatable<Unit>
    {
        /// <summary>A new named unit of the same size and type as <paramref name="baseUnit"/>.</summary>
        public Unit(string name, string symbol, Unit baseUnit)
            : this(name, symbol, baseUnit.Factor, baseUnit.UnitType, baseUnit.Offset)
        {
        }

        internal Unit(string name, string symbol, double factor, UnitType unitType, double offset = 0)
        {
            Name = name;
            Symbol = symbol;
            Factor = factor;
            UnitType = unitType;
            Offset = offset;
        }

        /// <summary>The unit of plain numbers; its symbol is empty.</summary>
        public static Unit None { get; } = new Unit("None", string.Empty, 1.0, UnitType.None);

        public string Name { get; }

        public string Symbol { get; }

        /// <summary>Size of the unit in SI units.</summary>
        public double Factor { get; }

        public UnitType UnitType { get; }

        internal double Offset { get; }

        public bool IsCompatibleTo(Unit other) => other is not null && UnitType.IsCompatibleTo(other.UnitType);

        internal double ToSI(double value) => value * Factor + Offset;

        internal double FromSI(double value) => (value - Offset) / Factor;

        public static Unit operator *(double scale, Unit unit)
            => new Unit(Compose(scale.ToString("R", System.Globalization.CultureInfo.InvariantCulture), "*", unit.Name),
                Compose(scale.ToString("R", System.Globalization.CultureInfo.InvariantCulture), "*", unit.Symbol),
                scale * unit.Factor, unit.UnitType);

        internal static Unit Multiply(Unit a, Unit b)
        {
            if (b == None) return a;
            if (a == None) return b;
            return Simplify(new Unit(Compose(a.Name, "*", b.Name), Compose(a.Symbol, "*", b.Symbol),
                a.Factor * b.Factor, a.UnitType.Multiply(b.UnitType, 1)));
        }

        internal static Unit Divide(Unit a, Unit b)
        {
            if (b == None) return a;
            return Simplify(new Unit(Compose(a == None ? "1" : a.Name, "/", b.Name), Compose(a == None ? "1" : a.Symbol, "/", b.Symbol),
                a.Factor / b.Factor, a.UnitType.Multiply(b.UnitType, -1)));
        }

        /// <summary>A compound unit that cancels out to a plain number (N / N) is Unit.None.</summary>
        private static Unit Simplify(Unit unit)
            => unit.UnitType.IsDimensionless && Math.Abs(unit.Factor - 1.0) < 1e-12 ? None : unit;

        private static string Compose(string a, string op, string b)
            => Wrap(a) + op + Wrap(b);

        private static string Wrap(string part)
            => part.IndexOfAny(new[] { '*', '/' }) >= 0 ? "(" + part + ")" : part;

        public bool Equals(Unit other)
            => other is not null && Symbol == other.Symbol && UnitType == other.UnitType
               && Math.Abs(Factor - other.Factor) <= 1e-12 * Math.Abs(Factor) && Offset == other.Offset;

        public override bool Equals(object obj) => Equals(obj as Unit);

        public override int GetHashCode() => unchecked((Symbol ?? string.Empty).GetHashCode() * 397 ^ UnitType.GetHashCode());

        public static bool operator ==(Unit a, Unit b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(Unit a, Unit b) => !(a == b);

        /// <summary>The symbol, so that a unit written into a text is found again by it.</summary>
        public override string ToString() => Symbol;
    }
}
