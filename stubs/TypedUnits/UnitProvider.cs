// Stand-in for StandardUnits.UnitProvider of the TypedUnits units library (not served by any
// registry): the registered units of a quantity, in the order they were registered.
using System.Collections.Generic;
using System.Linq;
using TypedUnits;

namespace StandardUnits
{
    public static class UnitProvider
    {
        /// <summary>An empty list for a quantity no registered unit measures.</summary>
        public static List<Unit> GetUnits(EQuantity quantity)
            => UnitManager.RegisteredUnits().Where(p => p.UnitType.FromUnitType() == quantity).ToList();
    }
}
