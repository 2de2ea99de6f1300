/*
 * Stores readings as a dictionary built from pairs of data source identifier and amount. The
 * single-source constructors wrap one pair, and the named properties look up fixed keys built from
 * the primary data source and a quantity.
 */
using System.Collections.Generic;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Devices
{
    public class ReadingPacket : IReadingPacket
    {

        public ReadingPacket(string dataSourceIdentifier, double reading, Unit unit)
            : this(dataSourceIdentifier, new Amount(reading, unit))
        {
        }


        public ReadingPacket(string dataSourceIdentifier, Amount measurement = null)
            : this(new[] { new KeyValuePair<string, Amount>(dataSourceIdentifier, measurement) })
        {
        }

        /// <summary>
        /// Copies the pairs into a new dictionary, so a repeated identifier makes ToDictionary
        /// throw.
        /// </summary>
        public ReadingPacket(params IEnumerable<KeyValuePair<string, Amount>> readingPackets)
        {
            Readings = readingPackets.ToDictionary(p => p.Key, p => p.Value);
        }



        #region Protected Fields
        /// <summary>
        /// Each key is the decimal text of the Primary data source's numeric value plus a
        /// quantity's numeric value, so senders must use these same keys.
        /// </summary>
        protected static string _timeIdentifier = $"{(int)EDataSource.Primary + (int)EQuantity.Time}";
        protected static string _loadIdentifier = $"{(int)EDataSource.Primary + (int)EQuantity.Force}";
        protected static string _extensionIdentifier = $"{(int)EDataSource.Primary + (int)EQuantity.Length}";
        protected static string _torqueIdentifier = $"{(int)EDataSource.Primary + (int)EQuantity.Torque}";
        #endregion

        public Dictionary<string, Amount> Readings { get; protected set; }

        /// <summary>
        /// Throws KeyNotFoundException when the packet has no time entry, and the other shortcuts
        /// behave the same way.
        /// </summary>
        public Amount Time => Readings[_timeIdentifier];

        public Amount PrimaryLoad => Readings[_loadIdentifier];

        public Amount PrimaryExtension => Readings[_extensionIdentifier];

        public Amount PrimaryTorque => Readings[_torqueIdentifier];
    }
}
