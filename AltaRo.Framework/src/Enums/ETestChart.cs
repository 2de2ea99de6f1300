/*
 * Flag set of chart kinds; Single | Overlay gives 3, and None is 0.
 */
using System;

namespace AltaRo.Framework.Enums
{
    [Flags]
    public enum ETestChart
    {
        None = 0,
        Single = 1,
        Overlay = 2
    }
}
