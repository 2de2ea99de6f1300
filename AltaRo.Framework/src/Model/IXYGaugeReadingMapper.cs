/*
 * Two functions that turn a gauge reading into float X and Y values.
 */
using System;
using AltaRo.Common;

namespace AltaRo.Framework.Model;

public interface IXYGaugeReadingMapper
{
    Func<IGaugeReading, float> XValueMapper { get; }

    Func<IGaugeReading, float> YValueMapper { get; }
}
