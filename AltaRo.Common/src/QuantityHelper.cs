/*
 * Keeps an app-wide static list of per-quantity display settings, a base unit and a decimal count,
 * and answers lookups from it. When a quantity has no entry, built-in defaults are used.
 * SetAppDefaultUnit writes entries and the Get methods read them. GetAppQuantityInfo adds a
 * default entry on a miss, so every caller asking for the same quantity receives the same mutable
 * QuantityInfo object. The remaining methods are fixed tables of default units, English names and
 * positive minimum values, plus factories that turn raw readings into values in a chosen unit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AltaRo.Communication;
using RALMEFEN.Test.Creation;
using StandardUnits;
using TypedUnits;

namespace AltaRo.Common
{
    public static class QuantityHelper
    {
        /// <summary>
        /// Holds at most one entry per quantity, because both methods that add entries look the
        /// quantity up first.
        /// </summary>
        private static readonly List<QuantityInfo> AppQuantityInfos = new List<QuantityInfo>();

        /// <summary>
        /// Returns a new array on each read; the QuantityInfo objects inside it are shared, not
        /// copied.
        /// </summary>
        public static QuantityInfo[] AppQuantities => AppQuantityInfos.ToArray();

        /// <summary>
        /// To be used only on Application initialization
        /// </summary>
        /// <param name="quantity"></param>
        /// <param name="unit"></param>
        public static void SetAppDefaultUnit(EQuantity quantity, Unit unit, int precision)
        {
            // An existing entry is updated in place, so anyone holding that object, such as one
            // returned by GetAppQuantityInfo, sees the new unit and precision. Without an entry, a
            // new one is appended.
            var quantityInfo = AppQuantityInfos.Find(p => p.QuantityType == quantity);
            if (quantityInfo != null)
            {
                quantityInfo.BaseUnit = unit;
                quantityInfo.NoOfDecimals = precision;
            }
            else
            {
                AppQuantityInfos.Add(new QuantityInfo(quantity, unit, precision));
            }
        }

        public static Unit GetAppDefaultBaseUnit(EQuantity quantity)
        {
            var quantityInfo = AppQuantityInfos.Find(p => p.QuantityType == quantity);
            if (quantityInfo != null)
            {
                return quantityInfo.BaseUnit;
            }
            // With no entry, the built-in table below decides, so the unit can differ before and
            // after initialization.
            return GetDefaultBaseUnit(quantity);
        }

        public static int GetDefaultQuantityPrecision(EQuantity quantity)
        {
            var quantityInfo = AppQuantityInfos.Find(p => p.QuantityType == quantity);
            if (quantityInfo != null)
            {
                return quantityInfo.NoOfDecimals;
            }
            // Two decimals is the fallback, matching the N2 format returned by
            // GetDefaultQuantityFormat.
            return 2;
        }

        public static string GetDefaultQuantityFormat(EQuantity quantity)
        {
            var quantityInfo = AppQuantityInfos.Find(p => p.QuantityType == quantity);
            if (quantityInfo != null)
            {
                // A precision of 3 gives the numeric format string N3: group separators and three
                // decimals.
                return $"N{quantityInfo.NoOfDecimals}";
            }
            return "N2";
        }

        public static QuantityInfo GetAppQuantityInfo(EQuantity quantity)
        {
            // A miss creates and stores an entry from QuantityInfo(quantity). Repeated calls for
            // one quantity therefore return the same instance and never null.
            var quantityInfo = AppQuantityInfos.FirstOrDefault(p => p.QuantityType == quantity);
            if (quantityInfo == null)
            {
                quantityInfo = new QuantityInfo(quantity);
                AppQuantityInfos.Add(quantityInfo);
            }
            return quantityInfo;
        }

        public static Unit GetDefaultBaseUnit(EQuantity q)
        {
            // Every branch assigns the unit, so Unit.None is returned only if
            // GaugeBaseUnit.GetBaseUnit returns it.
            var unit = Unit.None;
            switch (q)
            {
                case EQuantity.Mass:
                    unit = MassUnits.Gram;
                    break;
                case EQuantity.Area:
                    unit = SurfaceUnits.Millimetre2;
                    break;
                case EQuantity.Temperature:
                    unit = TemperatureUnits.DegreeCelcius;
                    break;
                case EQuantity.Volume:
                    unit = VolumeUnits.MilliLiter;
                    break;
                case EQuantity.StressRate:
                    unit = StressRateUnits.PascalPerSec;
                    break;
                case EQuantity.LuminousIntensity:
                    unit = LuminousIntensityUnits.Candela;
                    break;
                case EQuantity.Substance:
                    unit = AmountOfSubstanceUnits.Mole;
                    break;
                case EQuantity.Speed:
                    unit = SpeedUnits.MilliMeterPerMinute;
                    break;
                default:
                    // Quantities not listed above, for example Force or Length, take their unit
                    // from GaugeBaseUnit.
                    unit = GaugeBaseUnit.GetBaseUnit(q);
                    break;
            }

            return unit;
        }

        public static EQuantity DataSourceQuantityToSpeedQuantity(EQuantity q)
        {
            // Only Force, Length and Stress map to a rate. Any other quantity returns
            // default(EQuantity), the enum's zero value.
            EQuantity rateQuantity = default(EQuantity);
            switch (q)
            {
                case EQuantity.Force:
                    rateQuantity = EQuantity.LoadRate;
                    break;
                case EQuantity.Length:
                    rateQuantity = EQuantity.Speed;
                    break;
                case EQuantity.Stress:
                    rateQuantity = EQuantity.StressRate;
                    break;
            }

            return rateQuantity;
        }

        public static string QuantityToLocalizedName(EQuantity q)
        {
            // The resource key is LOCMain_ followed by the English name. Length gives
            // LOCMain_Crosshead, LoadRate gives LOCMain_Load Rate with its space, and an unmapped
            // quantity gives just LOCMain_.
            return LanguageManagerBase.GetLocalizedString($"LOCMain_{QuantityToAppEnglishName(q)}");
        }

        public static string QuantityToAppEnglishName(EQuantity q)
        {
            // Quantities without a case return the empty string. Some names differ from the enum
            // member: Length is Crosshead, Speed is Crosshead Rate and Current is Electric.
            var qName = string.Empty;
            switch (q)
            {
                case EQuantity.Area:
                    qName = "Area";
                    break;
                case EQuantity.Current:
                    qName = "Electric";
                    break;
                case EQuantity.Energy:
                    qName = "Energy";
                    break;
                case EQuantity.Force:
                    qName = "Force";
                    break;
                case EQuantity.Frequency:
                    qName = "Frequency";
                    break;
                case EQuantity.Length:
                    qName = "Crosshead";
                    break;
                case EQuantity.LoadRate:
                    qName = "Load Rate";
                    break;
                case EQuantity.LuminousIntensity:
                    qName = "Luminous Intensity";
                    break;
                case EQuantity.Mass:
                    qName = "Mass";
                    break;
                case EQuantity.Speed:
                    qName = "Crosshead Rate";
                    break;
                case EQuantity.Stiffness:
                    qName = "Stiffness";
                    break;
                case EQuantity.StrainRate:
                    qName = "Strain Rate";
                    break;
                case EQuantity.Stress:
                    qName = "Stress";
                    break;
                case EQuantity.StressRate:
                    qName = "Stress Rate";
                    break;
                case EQuantity.Substance:
                    qName = "Substance";
                    break;
                case EQuantity.Temperature:
                    qName = "Temperature";
                    break;
                case EQuantity.Time:
                    qName = "Time";
                    break;
                case EQuantity.Volume:
                    qName = "Volume";
                    break;
                case EQuantity.Torque:
                    qName = "Torque";
                    break;
            }

            return qName;

        }

        public static Amount GetMinimumValue(EQuantity q)
        {
            // Unlisted quantities such as Substance or LuminousIntensity return null, so callers
            // must handle a missing minimum.
            Amount minimumValue = null;
            switch (q) // minimum rate is always greater than zero!
            {
                case EQuantity.Area:
                    minimumValue = new Amount(1, SurfaceUnits.Millimetre2);
                    break;
                case EQuantity.Current:
                    minimumValue = new Amount(1, ElectricUnits.Ampere);
                    break;
                case EQuantity.Energy:
                    minimumValue = new Amount(1, EnergyUnits.Calorie);
                    break;
                case EQuantity.Force:
                    minimumValue = new Amount(0.1, ForceUnits.GramForce); // never go to zero as 0.001 is the most accurate unit
                    break;
                case EQuantity.Frequency:
                    minimumValue = new Amount(1, FrequencyUnits.Hertz);
                    break;
                case EQuantity.Length:
                    minimumValue = new Amount(100, LengthUnits.Micrometer);
                    break;
                case EQuantity.LoadRate:
                    minimumValue = new Amount(0.1, LoadRateUnits.NewtonsPerSec);
                    break;
                case EQuantity.Mass:
                    minimumValue = new Amount(0.1, MassUnits.Gram);
                    break;
                case EQuantity.Speed:
                    minimumValue = new Amount(5, SpeedUnits.MilliMeterPerMinute);
                    break;
                case EQuantity.Stiffness:
                    minimumValue = new Amount(1, StiffnessUnits.GramForcePerMillimeter);
                    break;
                case EQuantity.StrainRate:
                    minimumValue = new Amount(1, StrainRateUnits.PerMillisecond); // Canot be exactly zero since 1% split will result in stationary crosshead
                    break;
                case EQuantity.Stress:
                    minimumValue = new Amount(0.1, StressUnits.MilliBar);
                    break;
                case EQuantity.StressRate:
                    minimumValue = new Amount(0.1, StressRateUnits.PascalPerSec);
                    break;
                case EQuantity.Temperature:
                    minimumValue = new Amount(0.1, TemperatureUnits.DegreeFahrenheit);
                    break;
                case EQuantity.Time:
                    minimumValue = new Amount(1, TimeUnits.MilliSecond);
                    break;
                case EQuantity.Volume:
                    minimumValue = new Amount(1, VolumeUnits.MilliLiter);
                    break;
                case EQuantity.Torque:
                    minimumValue = new Amount(10, TorqueUnits.NewtonMillimeter);
                    break;
            }
            return minimumValue;
        }

        public static float  GetConversionFactor(Unit unit)
        {
            // The factor is rounded through decimal before narrowing to float. A NaN, infinite or
            // out-of-range Factor throws OverflowException here, even for Time and Length, whose
            // value is replaced below.
            float value = Convert.ToSingle(Convert.ToDecimal(unit.Factor));
            if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Time)
            {
                // For Time and Length the result is 0.001 divided by the factor: a factor of 0.001
                // gives 1, and a factor of 1 gives 0.001.
                value = Convert.ToSingle(0.001 / unit.Factor);
            }
            else if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Length)
            {
                value = Convert.ToSingle(0.001 / unit.Factor);
            }
            return value;
        }
        
        public static Func<IGaugeReading, float> GetGaugeReadingValueMapper(Unit unit)
        {
            // Each branch returns a closure over unit. An unsupported unit type throws
            // NotSupportedException when the mapper is requested, not when it is applied.
            Func<IGaugeReading, float> valueMapper = null;

            if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Time)
            {
                // The conversion factor is recomputed each time this mapper is applied to a
                // reading.
                valueMapper = new Func<IGaugeReading, float>(p => (float)p.Time * GetConversionFactor(unit));
            }
            else if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Force)
            {
                // A null Load reads as 0; otherwise it is divided by the factor, so Load 50 with
                // Factor 2 gives 25.
                valueMapper = new Func<IGaugeReading, float>(p => p.Load.GetValueOrDefault() / (float)unit.Factor);
            }
            else if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Torque)
            {
                valueMapper = new Func<IGaugeReading, float>(p => p.Torque.GetValueOrDefault() / (float)unit.Factor);
            }
            else if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Length)
            {
                // The extension is multiplied by the conversion factor, so with Factor 1 an
                // Extension of 2 becomes 0.002.
                valueMapper = new Func<IGaugeReading, float>(p => p.Extension.GetValueOrDefault() * GetConversionFactor(unit));
            }
            else
            {
                throw new NotSupportedException("No value mapper supported for " + unit.Name);
            }

            return valueMapper;

        }

        public static Func<float, float> GetValueMapper(Unit unit)
        {
            Func<float, float> valueMapper = null;

            if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Time)
            {
                // The multiplier is computed once, when the mapper is built. With Factor 0.001 it
                // is 1, so times pass through unchanged.
                float multiplier = Convert.ToSingle(0.001 / unit.Factor);
                valueMapper = new Func<float, float>(p => p * multiplier);
            }
            else if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Force)
            {
                // Force divides by the factor. Torque has no branch here, so torque units reach
                // the throw below.
                valueMapper = new Func<float, float>(p => p / (float)unit.Factor);
            }
            else if (UnitTypeMapper.FromUnitType(unit.UnitType) == EQuantity.Length)
            {
                float multiplier = Convert.ToSingle(0.001 / unit.Factor);
                // Length divides by the 0.001/Factor multiplier: with Factor 1 the multiplier is
                // 0.001, and an input of 2 becomes 2000.
                valueMapper = new Func<float, float>(p => p / multiplier);
            }
            else
            {
                throw new NotSupportedException("No value mapper supported for " + unit.Name);
            }

            return valueMapper;

        }
    }
}
