using System;
using System.Collections.Generic;
using RALMEFEN.Devices;
using StandardUnits;
using TypedUnits;
using Xunit;

namespace RALMEFEN.Devices.Tests
{
    public class ReadingPacketTests
    {
        private static KeyValuePair<string, Amount> Reading(EQuantity quantity, double value, Unit unit)
            => new KeyValuePair<string, Amount>(((int)quantity).ToString(), new Amount(value, unit));

        // Readings are keyed by the number of the primary quantity, the key the live display
        // and the stored test readings use.
        [Fact]
        public void NamedReadings_AreThePrimaryQuantityKeys()
        {
            var packet = new ReadingPacket(Reading(EQuantity.Time, 250, TimeUnits.MilliSecond),
                                           Reading(EQuantity.Force, 12.5, ForceUnits.Newton),
                                           Reading(EQuantity.Length, 3, LengthUnits.MilliMeter));

            Assert.Equal(250, packet.Time.Value);
            Assert.Equal(12.5, packet.PrimaryLoad.Value);
            Assert.Equal(3, packet.PrimaryExtension.Value);
            Assert.Throws<KeyNotFoundException>(() => packet.PrimaryTorque);
        }

        [Fact]
        public void RepeatedIdentifier_Throws_AndAnEmptyReadingKeepsItsKey()
        {
            Assert.Throws<ArgumentException>(() => new ReadingPacket(Reading(EQuantity.Force, 1, ForceUnits.Newton),
                                                                     Reading(EQuantity.Force, 2, ForceUnits.Newton)));

            var packet = new ReadingPacket(((int)EQuantity.Force).ToString());
            Assert.Null(packet.PrimaryLoad);
        }
    }
}
