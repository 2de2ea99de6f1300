/*
 * Holds a quantity as text together with its Unit; the constructor sets both, and either property
 * can be replaced afterwards.
 */
using AltaRo.Common;
using TypedUnits;

namespace AltaRo.Framework.ViewModel
{
	public class QuantityUnitPair : ExtendedViewModelBase
	{
		#region Properties

		public string Quantity { get; set; }

		public Unit Unit { get; set; }

		#endregion

		#region Constructors

		public QuantityUnitPair(string quantity, Unit unit)
			: base()
		{
			Quantity = quantity;
			Unit = unit;
		}

		#endregion
	}
}
