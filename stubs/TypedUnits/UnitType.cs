// Stand-in for TypedUnits.UnitType of the TypedUnits units library (not served by any registry).
// A unit type is the dimension of a unit as powers of the SI base quantities (metre, kilogram,
// second, ampere, kelvin, mole, candela). Two quantities that share a dimension but are told
// apart by the program (torque and energy, strain rate and frequency) carry a kind tag.
using System;
using System.Linq;

namespace TypedUnits
{
    [Serializable]
    public sealed class UnitType : IEquatable<UnitType>
    {
        private readonly int[] _exponents;
        private readonly string _kind;

        internal UnitType(int m, int kg, int s, int a = 0, int k = 0, int mol = 0, int cd = 0, string kind = null)
            : this(new[] { m, kg, s, a, k, mol, cd }, kind)
        {
        }

        private UnitType(int[] exponents, string kind)
        {
            _exponents = exponents;
            _kind = kind;
        }

        public static UnitType None { get; } = new UnitType(0, 0, 0);

        internal string Kind => _kind;

        internal bool IsDimensionless => _exponents.All(e => e == 0);

        /// <summary>Same dimension, whatever the kind: amounts of these types convert into each other.</summary>
        internal bool IsCompatibleTo(UnitType other) => other is not null && _exponents.SequenceEqual(other._exponents);

        internal UnitType Multiply(UnitType other, int sign)
            => new UnitType(_exponents.Select((e, i) => e + sign * other._exponents[i]).ToArray(), null);

        public bool Equals(UnitType other) => IsCompatibleTo(other) && _kind == other._kind;

        public override bool Equals(object obj) => Equals(obj as UnitType);

        public override int GetHashCode()
            => _exponents.Aggregate(_kind?.GetHashCode() ?? 17, (h, e) => unchecked(h * 31 + e));

        public static bool operator ==(UnitType a, UnitType b) => a is null ? b is null : a.Equals(b);

        public static bool operator !=(UnitType a, UnitType b) => !(a == b);
    }
}
