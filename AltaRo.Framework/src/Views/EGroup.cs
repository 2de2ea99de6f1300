/*
 * Setting groups, each with a Description. Most Description values begin with LOCTest_,
 * HomeLimit's is plain words, and None's Description has no argument.
 */
using System.ComponentModel;
using System.Diagnostics.CodeAnalysis;
using ForceTestResults;

namespace AltaRo.Framework.Views;

[SuppressMessage("ReSharper", "InconsistentNaming")]
public enum EGroup
{
    [Description]
    None,

    [Description("LOCTest_GeneralDesc")]
    General,

    [Description("LOCTest_InitializeDesc")]
    Initialize,

    [Description("LOCTest_StopLimitDesc")]
    StopLimit,

    [Description("Home Limit")]
    HomeLimit,

    [Description("LOCTest_PreTestQuestionDesc")]
    PreTest,

    [Description("LOCTest_ResultDesc")]
    Result
}
