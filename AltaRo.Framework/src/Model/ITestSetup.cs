/*
 * Test setup contract: test info, general settings, parameters, results and pre-test questions. It
 * is cloneable, equatable, and receives a gauge through OnGaugeAttached.
 */
using AltaRo.Common;
using ForceTestResults;
using System;

namespace AltaRo.Framework.Model;

public interface ITestSetup : ICloneable, IEquatable<ITestSetup>
{
    ITestInfo TestInfo { get; }

    GeneralInfo GeneralInfo { get; }

    TestSetupParams TestSetupParams { get; }

    RangeObservableCollection<IForceResult> Results { get; }

    PreTestQuestionCollection PreTestQuestions { get; }

    void OnGaugeAttached(Gauge gauge);
}
