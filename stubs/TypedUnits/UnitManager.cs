// Stand-in for TypedUnits.UnitManager of the TypedUnits units library (not served by any
// registry): the process-wide registry of units, looked up by symbol. The standard units of this
// library are registered from the start; RegisterByAssembly adds the units an assembly's classes
// hold as public static properties, and RegisterUnit adds one unit. A symbol registered again
// points at the later unit (the program registers "g" and "kg" as forces after the standard
// mass units), while the per-quantity lists keep both.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace TypedUnits
{
    public static class UnitManager
    {
        private static readonly object Sync = new object();
        private static readonly Dictionary<string, Unit> BySymbol = new Dictionary<string, Unit>();
        private static readonly List<Unit> Units = new List<Unit>();

        static UnitManager()
        {
            RegisterByAssembly(typeof(UnitManager).Assembly);
        }

        public static void RegisterByAssembly(Assembly assembly)
        {
            foreach (var type in assembly.GetExportedTypes())
            {
                foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Static | BindingFlags.DeclaredOnly).Where(p => p.PropertyType == typeof(Unit)))
                    RegisterUnit((Unit)property.GetValue(null, null));
            }
        }

        public static void RegisterUnit(Unit unit)
        {
            if (unit is null)
                throw new ArgumentNullException(nameof(unit));
            lock (Sync)
            {
                BySymbol[unit.Symbol] = unit;
                int index = Units.FindIndex(p => p.Symbol == unit.Symbol && p.UnitType == unit.UnitType);
                if (index >= 0)
                    Units[index] = unit;
                else
                    Units.Add(unit);
            }
        }

        /// <summary>
        /// The unit registered under the symbol; an empty or null symbol, or the name "None" (the
        /// program writes EQuantity.None as the unit of an axis without channel), is Unit.None; a
        /// compound symbol such as "N/mm" or "(N*mm)/s" is built from its parts. Throws
        /// ArgumentException when the symbol is unknown.
        /// </summary>
        public static Unit GetUnitBySymbol(string symbol)
        {
            var unit = Find(symbol?.Trim());
            if (unit is null)
                throw new ArgumentException($"Unknown unit symbol '{symbol}'.", nameof(symbol));
            return unit;
        }

        internal static List<Unit> RegisteredUnits()
        {
            lock (Sync)
                return Units.ToList();
        }

        private static Unit Find(string symbol)
        {
            if (string.IsNullOrEmpty(symbol) || symbol == Unit.None.Name)
                return Unit.None;
            lock (Sync)
            {
                if (BySymbol.TryGetValue(symbol, out var unit))
                    return unit;
            }
            int split = LastTopLevelOperator(symbol);
            if (split > 0 && split < symbol.Length - 1)
            {
                var right = Find(symbol.Substring(split + 1));
                var leftText = symbol.Substring(0, split);
                var left = leftText == "1" ? Unit.None : Find(leftText);
                if (left is null || right is null)
                    return null;
                return symbol[split] == '/' ? Unit.Divide(left, right) : Unit.Multiply(left, right);
            }
            if (symbol.Length > 2 && symbol[0] == '(' && symbol[symbol.Length - 1] == ')')
                return Find(symbol.Substring(1, symbol.Length - 2));
            return null;
        }

        private static int LastTopLevelOperator(string symbol)
        {
            int depth = 0;
            for (int i = symbol.Length - 1; i >= 0; i--)
            {
                char c = symbol[i];
                if (c == ')') depth++;
                else if (c == '(') depth--;
                else if (depth == 0 && (c == '/' || c == '*')) return i;
            }
            return -1;
        }
    }
}
