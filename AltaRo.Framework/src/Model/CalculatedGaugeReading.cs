using AltaRo.Common;
using StandardUnits;
using System;
using System.Collections.Generic;


namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Calculated Gauge reading class. Calculates Extension, time, load and Torque based on reading packet data.
    /// </summary>
    public class CalculatedGaugeReading : GaugeReading
    {
        /// <summary>
        /// Mapping of equntity to function. Used to return readings based on equntity type
        /// </summary>
        public static Dictionary<StandardUnits.EQuantity, Func<IGaugeReading, float>> ValueMapper { get; internal set; }
        /// <inheritdoc />
        public new float CalculatedTime => ValueMapper[EQuantity.QTIME].Invoke(this);
        /// <inheritdoc />
        public new float CalculatedLoad => ValueMapper[EQuantity.QFORCE].Invoke(this);
        /// <inheritdoc />
        public new float CalculatedExtension => ValueMapper[EQuantity.QDISTANCE].Invoke(this);
        /// <inheritdoc />
        public new float CalculatedTorque => ValueMapper[EQuantity.QTORQUE].Invoke(this);
        /// <inheritdoc />
        public CalculatedGaugeReading(int testId, RALMEFEN.Devices.IReadingPacket readingPacket) : this(testId, readingPacket, null) {}
        /// <inheritdoc />
        public CalculatedGaugeReading(int testId, RALMEFEN.Devices.IReadingPacket readingPacket, RALMEFEN.Devices.IReadingPacket preloadedReadingPacket) : base(testId, readingPacket, preloadedReadingPacket) { }
    }
}
