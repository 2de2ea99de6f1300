/*
 * Input type choice: none, free entry, range or automatic; None is the default.
 */
using System;

namespace AltaRo.Framework.Model
{
    public enum EInputType
    {
        None,
        FreeEntry,
        Range,
        Automatic
    }
}
