/*
 * Tests how QuantityHelper's application-wide default units drive what is shown. A BindableAmount
 * over an MtmParameter shows its amount in the current app unit, learns of a change through
 * UnitChanged and formats with that unit's decimals. GetGaugeReadingValueMapper turns a
 * GaugeReading into a number in a given unit. The default units are state shared by the whole
 * process, so the assembly attribute below runs the tests of this assembly one at a time.
 */
using System.Collections.Generic;
using System.Globalization;
using AltaRo.Common;
using RALMEFEN.Devices;
using RALMEFEN.Test.Creation;
using StandardUnits;
using TypedUnits;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AltaRo.Common.Tests
{
    /// <summary>QuantityInfo subscribes to the one language manager of the process.</summary>
    internal class TestLanguageManager : LanguageManagerBase
    {
        /// <summary>
        /// GetString hands back each ID unchanged and the culture is invariant, so formatted
        /// numbers use a comma as group separator and a period as decimal point.
        /// </summary>
        internal static readonly TestLanguageManager Current = new TestLanguageManager();
        public override void ChangeLanguage(string langaugeName) { }
        public override Language CurrentLangauge() => new Language(CultureInfo.InvariantCulture);
        public override string GetString(string ID) => ID;
    }

    public class QuantityTests
    {
        public QuantityTests()
        {
            // Reading the field runs the static initializer, so the manager exists before a test
            // touches any quantity.
            _ = TestLanguageManager.Current;
        }

        [Fact]
        public void AnAmountShowsInTheAppUnitAndFollowsItsChange()
        {
            // With kN and 3 decimals, the parameter's 1500 N reads as 1500 / 1000 = 1.5 and is
            // shown as "1.500 kN".
            QuantityHelper.SetAppDefaultUnit(EQuantity.Force, ForceUnits.KiloNewton, 3);
            var parameter = new MtmParameter(new Amount(1500, ForceUnits.Newton));
            var amount = new BindableAmount(parameter, null);
            Unit announced = null;
            amount.UnitChanged += (s, u) => announced = u;

            Assert.Equal(1.5, amount.Value, 9);
            Assert.Equal("1.500 kN", amount.ToString());

            // Switching back to N with 1 decimal must raise UnitChanged with the new unit and
            // reformat the same amount as "1,500.0 N", where the invariant culture adds the group
            // separator; the stored format string becomes "N1".
            QuantityHelper.SetAppDefaultUnit(EQuantity.Force, ForceUnits.Newton, 1);

            Assert.Same(ForceUnits.Newton, announced);
            Assert.Equal("1,500.0 N", amount.ToString());
            // After the unit change, amount.Amount is still the very object held in
            // parameter.Value.
            Assert.Same(amount.Amount, parameter.Value);
            Assert.Equal("N1", QuantityHelper.GetDefaultQuantityFormat(EQuantity.Force));
        }

        [Fact]
        public void GaugeReadingsMapToTheDisplayUnits()
        {
            // The first packet carries time 3500 ms, force 2500 N and length 2 mm; the second
            // carries time 1000 ms and length 5 mm but no force. The expected values match 3500 −
            // 1000 ms = 2.5 s, 2500 N = 2.5 kN and 5 − 2 mm = 0.003 m.
            var reading = new GaugeReading(7, new ReadingPacket(Reading(EQuantity.Time, 3500, TimeUnits.MilliSecond),
                    Reading(EQuantity.Force, 2500, ForceUnits.Newton), Reading(EQuantity.Length, 2, LengthUnits.MilliMeter)),
                new ReadingPacket(Reading(EQuantity.Time, 1000, TimeUnits.MilliSecond), Reading(EQuantity.Length, 5, LengthUnits.MilliMeter)));

            Assert.Equal(2.5f, QuantityHelper.GetGaugeReadingValueMapper(TimeUnits.Second)(reading), 4);
            Assert.Equal(2.5f, QuantityHelper.GetGaugeReadingValueMapper(ForceUnits.KiloNewton)(reading), 4);
            Assert.Equal(0.003f, QuantityHelper.GetGaugeReadingValueMapper(LengthUnits.Meter)(reading), 6);
            // CompareTo returns 1000 here, a magnitude rather than just -1, 0 or 1.
            Assert.Equal(1000, GaugeReading.Zero().CompareTo(new GaugeReading(1, 0, -999.2f)));
        }

        /// <summary>
        /// Each key is the quantity's enum number written as text.
        /// </summary>
        private static KeyValuePair<string, Amount> Reading(EQuantity quantity, double value, Unit unit) =>
            new KeyValuePair<string, Amount>(((int)quantity).ToString(), new Amount(value, unit));
    }
}
