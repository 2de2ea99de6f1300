/*
 * Flags choosing where a result change applies; Current | Previous equals 3, and no member is
 * zero.
 */
using System;

namespace AltaRo.Framework.Model
{
    [Flags]
    public enum EResultApply
    {
        Current = 1,
        Previous = 1 << 1,
        Following = 1 << 2,
        All = 1 << 3
    }
}
