using System;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;
using Xunit;

namespace RALMEFEN.Test.Common.Tests
{
    public class UnitsTests
    {
        // Registered the way MainViewModel.InitUnits does at start.
        private static readonly Unit KilogramForce = new Unit("kilogram-force", "kg", 9.80665 * ForceUnits.Newton);
        private static readonly Unit PoundForce = new Unit("pound-force", "lb", 4.448222 * ForceUnits.Newton);

        static UnitsTests()
        {
            UnitManager.RegisterByAssembly(typeof(SIUnitTypes).Assembly);
            UnitManager.RegisterUnit(KilogramForce);
            UnitManager.RegisterUnit(PoundForce);
            UnitManager.RegisterUnit(new Unit("newton centimeter", "N-cm", 10 * TorqueUnits.NewtonMillimeter));
        }

        [Fact]
        public void PrimaryLoadConvertsBetweenNewtonKilogramForceAndPoundForce()
        {
            var load = new Amount(19.6133, DataSourceDescriptor.PrimaryLoad.Unit);

            var kgf = load.ConvertedTo("kg");
            var lbf = kgf.ConvertedTo(PoundForce);
            var back = lbf.ConvertedTo(DataSourceDescriptor.PrimaryLoad.Unit);

            Assert.Equal(2.0, kgf.Value, 9);
            Assert.Equal(4.409245, lbf.Value, 6);
            Assert.Equal(19.6133, back.Value, 9);
            Assert.True(kgf == load && lbf > new Amount(19, ForceUnits.Newton));
        }

        [Fact]
        public void AmountWrittenAsTextIsReadBack()
        {
            var stiffness = new Amount(30, ForceUnits.Newton) / new Amount(0.4, LengthUnits.MilliMeter);
            var limit = new Amount(12.5, BaseUnits.GetBaseUnit(EQuantity.Speed));

            var readStiffness = new Amount(stiffness.ToString());
            var readLimit = new Amount(limit.ToString(System.Globalization.CultureInfo.InvariantCulture));

            Assert.Equal("12.5 mm/s", limit.ToString());
            Assert.Equal(75.0, readStiffness.ConvertedTo(BaseUnits.GetBaseUnit(EQuantity.Stiffness)).Value, 9);
            Assert.True(readLimit == limit);
            Assert.Equal(50.0, new Amount("50N").ConvertedTo(BaseUnits.GetBaseUnit(EQuantity.Load)).Value);
            Assert.Same(Unit.None, new Amount("0.25").Unit);
        }

        [Fact]
        public void IncompatibleConversionIsRefused()
        {
            var load = new Amount(5, BaseUnits.GetBaseUnit(EQuantity.Force));

            Assert.Throws<InvalidOperationException>(() => load.ConvertedTo(BaseUnits.GetBaseUnit(EQuantity.Length)));
            Assert.Throws<InvalidOperationException>(() => load - new Amount(1, TimeUnits.Second));
            Assert.False(load == new Amount(5, LengthUnits.MilliMeter));
            Assert.Throws<ArgumentException>(() => new Amount(1, "no-such-unit"));
        }

        [Fact]
        public void DescriptorNamesAndQuantityNamesAreTheStoredNames()
        {
            var extension = new DataSourceDescriptor(EDataSource.Primary, EQuantity.Distance);

            Assert.Equal("Length", extension.Name);
            Assert.Equal(LengthUnits.MilliMeter, extension.Unit);
            foreach (var name in new[] { "None", "Time", "Speed", "Length", "Strain", "StrainRate", "Stress", "StressRate",
                "Stiffness", "LoadRate", "Force", "Frequency", "Electric", "Current", "Energy", "Power", "Mass", "Area",
                "Volume", "Temperature", "Substance", "Torque", "LuminousIntensity", "Absolute", "TestParameterValue" })
                Assert.Equal(name, ((EQuantity)Enum.Parse(typeof(EQuantity), name)).ToString());
            Assert.Equal("Force", EQuantity.QFORCE.ToString());
        }
    }
}
