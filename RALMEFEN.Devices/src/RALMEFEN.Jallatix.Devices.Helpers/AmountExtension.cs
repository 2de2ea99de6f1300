using System;
using TypedUnits;

namespace RALMEFEN.Jallatix.Devices.Helpers
{
    public static class AmountExtension
    {
        public static Amount Abs(Amount amount) => new Amount(Math.Abs(amount.Value), amount.Unit);

        /// <summary>
        /// Reads "value unit" text as Amount(string) does; false instead of an exception when the
        /// text is no amount.
        /// </summary>
        public static bool TryParse(string text, out Amount amount)
        {
            try
            {
                amount = new Amount(text);
                return true;
            }
            catch (System.Exception)
            {
                amount = null;
                return false;
            }
        }
    }
}
