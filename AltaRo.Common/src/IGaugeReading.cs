using AltaRo.Common;
using RALMEFEN.Devices;
using RALMEFEN.ResultManager;
using System;
using System.Globalization;

namespace AltaRo.Common
{
    /// <summary>
    /// An entity that represents Gauge Readings over a sample interval
    /// </summary>
    public interface IGaugeReading : IEntity, IComparable<IGaugeReading>, IStringConvertible
    {
        /// <summary>
        /// The test ID that was used to measure the value
        /// </summary>
        int TestID { get; }
        /// <summary>
        /// The time index that the readings where acquired
        /// </summary>
        int Time { get; }
        /// <summary>
        /// The Force measurement that was acquired
        /// </summary>
        float? Load { get; }
        /// <summary>
        /// The Displacement Measurement that was acquired
        /// </summary>
        float? Extension { get; }
        /// <summary>
        /// The torque value
        /// </summary>
        float? Torque { get; }
        /// <summary>
        /// True when the reading holds a usable load or torque value.
        /// </summary>
        bool IsValid();
    }

    /// <summary>
    /// Provides string conversion functionality for a class
    /// </summary>
    public interface IStringConvertible
    {
        /// <summary>
        /// Returns a string that provides a comma delimited string representation of the instance
        /// </summary>
        /// <param name="separator">symbol used to separate one reading from another</param>
        /// <param name="cultureInfo">The Author's culture information</param>
        /// <returns>String</returns>
        string ToString(string separator, CultureInfo cultureInfo);
    }
}
