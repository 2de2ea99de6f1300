/*
 * Turns a packet of named readings into a gauge sample for one test: time, load, extension and
 * torque are looked up by source id and converted to floats. An optional second packet acts as a
 * baseline that is subtracted from time and extension, while load and torque are used as read.
 * Missing channels give null, except that a missing baseline counts as zero. Time also serves as
 * the entity ID, and comparison orders samples by load.
 */
using AltaRo.Common;
using RALMEFEN.Devices;
using RALMEFEN.ResultManager;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using TypedUnits;

namespace AltaRo.Common
{
    public class GaugeReading : ReadingPacket, IGaugeReading, IEntity, IComparable<IGaugeReading>
    {
        public IReadingPacket AbsoluteReading { get; }
        public int TestID { get; set; }
        /// <summary>
        /// Time elapsed since the start of Test, in milliseconds
        /// </summary>
        public int Time
        {
            get
            {
                float? time = GetValue(_timeIdentifier);
                float? timeAbs = GetAbsoluteValue(_timeIdentifier);
                // The float? argument binds to Convert.ToInt32(object), so a missing time gives 0
                // and a present one is rounded, e.g. time 1500.6 with baseline 200 gives 1301.
                // GetAbsoluteValue never returns null, so only the current time decides the null
                // case.
                return Convert.ToInt32(time != null && timeAbs != null ? time - timeAbs : null);
            }
        }

        /// <summary>
        /// Load in Newtons
        /// </summary>
        public float? Load => GetValue(_loadIdentifier);
        /// <summary>
        /// Extension in mm
        /// </summary>
        public float? Extension => Absolute(GetValue(_extensionIdentifier) - GetAbsoluteValue(_extensionIdentifier));
        /// <summary>
        /// Torque in Newton.meter
        /// </summary>
        public float? Torque => GetValue(_torqueIdentifier);

        /// <summary>
        /// Passes null through unchanged; Extension uses it so the offset from the baseline is
        /// reported as a magnitude, e.g. reading 3.2 with baseline 5.0 gives 1.8.
        /// </summary>
        private float? Absolute(float? value)
        {
            return value != null ? (float?)Math.Abs((float)value) : null;
        }
        
        private float? GetValue(string sourceId)
        {
            Amount reading;
            // Null when the packet has no entry for this source id.
            return Readings.TryGetValue(sourceId, out reading) ? Convert.ToSingle(reading.Value) : (float?)null;
        }

        private float? GetAbsoluteValue(string sourceId)
        {
            Amount reading;
            // Yields 0 when there is no baseline packet or it lacks the source id, so subtracting
            // it leaves the current value unchanged instead of making it null.
            return AbsoluteReading != null ? AbsoluteReading.Readings.TryGetValue(sourceId, out reading) ? Convert.ToSingle(reading.Value) : 0 : 0;
        }

        public GaugeReading(int testId, IReadingPacket readingPacket)
            : this(testId, readingPacket.Readings){ }

        public GaugeReading(int testId, IReadingPacket readingPacket, IReadingPacket absoluteReadingPacket)
        : this(testId, readingPacket.Readings)
        {
            this.AbsoluteReading = absoluteReadingPacket;
        }

        public GaugeReading(int testId, Dictionary<string, Amount> readings)
            :base(readings)
        {
            this.TestID = testId;
            Readings = readings;
        }

        /// <summary>
        /// The packet holds only time and load, so Extension and Torque of such a reading are null.
        /// </summary>
        public GaugeReading(int testId, int timeInterval, float load)
            :this(testId, new ReadingPacket(
                        new KeyValuePair<string, Amount>(_timeIdentifier, new Amount(timeInterval, TimeUnits.MilliSecond)),
                        new KeyValuePair<string, Amount>(_loadIdentifier, new Amount(load, ForceUnits.Newton))))
        { }

        public bool IsValid()
        {
            // A reading counts as valid when either load or torque is present and not NaN;
            // extension is not considered.
            return (Load != null && !float.IsNaN((float)Load)) || (Torque != null && !float.IsNaN((float)Torque));
        }
        #region IComparable
        public int CompareTo(IGaugeReading other)
        {
            // Missing loads count as 0. The difference is rounded away from zero, so 0.3 gives 1,
            // -0.3 gives -1 and only an exact tie gives 0.
            var value = Load.GetValueOrDefault()- other.Load.GetValueOrDefault();
            if (value > 0)
                return (int)Math.Ceiling(value);
            else
                return (int)Math.Floor(value);
        }
        #endregion

        #region IStringConvertible
        /// <summary>
        /// Values are joined with the separator in dictionary order.
        /// </summary>
        public virtual string ToString(string separator, CultureInfo cultureInfo)
        {
            return string.Join(separator, Readings.Select(p => p.Value.Value.ToString(cultureInfo)));
        }
        #endregion
        public static IGaugeReading Zero()
        {
            // Test id -1 with time 0 ms and load 0 N; it has no baseline, so its Time is 0.
            return new GaugeReading(-1, new Dictionary <string, Amount>(){ { _timeIdentifier, new Amount(0, TimeUnits.MilliSecond) }, { _loadIdentifier, new Amount(0, ForceUnits.Newton) } });
        }

        #region IEntity

        /// <summary>
        /// Two readings taken at the same elapsed millisecond share an ID.
        /// </summary>
        public int ID => Time;
        #endregion
    }
}
