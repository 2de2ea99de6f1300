/*
 * The values are bit flags 1, 2, 4 and 8, so they combine; for example, X1 | Y1 = 5.
 */
using System;

namespace AltaRo.Framework.Enums
{
    [Flags]
    public enum EPointCoordinate
    {
        X1 = 1,
        X2 = 2,
        Y1 = 4,
        Y2 = 8,
    }
}
