/*
 * Configuration mode: Basic, the default zero value, or Advanced.
 */
using System.Diagnostics.CodeAnalysis;
using ForceTestResults;

namespace AltaRo.Framework.Views
{
    [SuppressMessage("ReSharper", "InconsistentNaming")]

    public enum EConfigureMode
    {
        Basic,

        Advanced
    }
}
