/*
 * Holds test parameter amounts keyed by ETestParameter and uses them for two jobs.
 * VerifyDataSource checks a data source's quantity against the parameters that quantity needs and
 * throws TestConstraintException when one is absent. GetCalculatedDataSources walks the primary
 * data sources and builds derived ForceDataSourceDescriptors whose text expressions combine the
 * source's name with a parameter converted to millimetres or square millimetres. Both read
 * parameters only through the virtual GetValue, so a subclass that overrides it changes both
 * checking and building.
 */
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.ResultManager.Force
{
    public class ForceTestConstraintData : ITestConstraintData, ITestParameterValues<ETestParameter>
    {
        #region Properties
        /// <summary>
        /// May be null if the constructor was given null; GetValue then reports every parameter as
        /// missing.
        /// </summary>
        public Dictionary<ETestParameter, Amount> Values { get; }
        #endregion

        #region Constructor
        public ForceTestConstraintData(Dictionary<ETestParameter, Amount> testParameters)
        {
            // The dictionary is stored as given, not copied, so entries the caller adds or removes
            // later are seen by GetValue.
            Values = testParameters;
        }
        #endregion

        #region Methods
        /// <summary>
        /// Throws TestConstraintException naming the first missing parameter that the data source's
        /// quantity needs.
        /// </summary>
        public void VerifyDataSource(DataSourceDescriptor dataSource)
        {

            // Stress needs only the area and load per unit width needs only the width. Quantities
            // other than these two and strain pass without any check.
            if (dataSource.QuantityType == EQuantity.Stress && GetValue(ETestParameter.SampleArea) == null)
            {
                throw new TestConstraintException(ETestParameter.SampleArea);
            }

            if (dataSource.QuantityType == EQuantity.LoadPerUnitWidth && GetValue(ETestParameter.SampleWidth) == null)
            {
                throw new TestConstraintException(ETestParameter.SampleWidth);
            }

            // Strain from the primary data source needs the grip separation.
            if (dataSource.QuantityType == EQuantity.Strain)
            {
                // Only the existence of a primary parent matters here; which one is found does
                // not.
                DataSourceDescriptor parentDataSource = dataSource.DependsOn
                    .FirstOrDefault(p => p.IsPrimaryDataSource);
                if (parentDataSource != null)
                {
                    if (GetValue(ETestParameter.GripSeparation) == null)
                    {
                        throw new TestConstraintException(ETestParameter.GripSeparation);
                    }
                }
            }

            // Strain from an auxiliary data source needs the gauge length instead, and the same
            // source may need both.
            if (dataSource.QuantityType == EQuantity.Strain)
            {
                // A strain source depending on both a primary and an auxiliary parent is checked
                // for grip separation first, so when both parameters are absent the exception
                // names GripSeparation.
                DataSourceDescriptor parentDataSource = dataSource.DependsOn
                    .FirstOrDefault(p => p.IsAux);
                if (parentDataSource != null)
                {
                    if (GetValue(ETestParameter.GaugeLength) == null)
                    {
                        throw new TestConstraintException(ETestParameter.GaugeLength);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty array when no primary source has the parameters its derived channels
        /// need.
        /// </summary>
        public DataSourceDescriptor[] GetCalculatedDataSources(DataSourceDescriptor[] primaryDataSources)
        {
            // Entries follow the order of the input sources, and within one source the order of
            // the Add calls below.
            List<DataSourceDescriptor> tensionDataSources = new List<DataSourceDescriptor>();
            foreach (DataSourceDescriptor ds in primaryDataSources)
            {
                // Sources that are not primary add nothing, so an input with no primary sources
                // gives an empty array.
                UpdateCalculatedDataSources(ds, tensionDataSources);
            }
            return tensionDataSources.ToArray();
        }

        private void UpdateCalculatedDataSources(DataSourceDescriptor ds, List<DataSourceDescriptor> tensionDataSources)
        {
            // Derived channels are built only for primary sources; everything else is skipped.
            if (ds.IsPrimaryDataSource == true)
            {
                // A source produces derived channels only for the parameters that are present. For
                // example, a load source with both area and width present gets two channels.
                switch (ds.QuantityType)
                {
                    // Each expression embeds the parameter converted to millimetres as a fixed
                    // number, so a later change to the parameter does not reach the descriptor.
                    case EQuantity.Displacement:
                        // For a source named D with a grip separation of 50 mm, the expressions
                        // are "D / 50" and "D * 100 / 50". The invariant culture keeps a value
                        // such as 12.5 from being written as "12,5" under other locales.
                        if (GetValue(ETestParameter.GripSeparation) != null)
                        {
                            ForceDataSourceDescriptor strain = new ForceDataSourceDescriptor(
                                "CrossheadStrain",
                                EDataSource.Derived,
                                EQuantity.Strain,
                                ds.Name + " / " + GetValue(ETestParameter.GripSeparation).ConvertedTo(LengthUnits.MilliMeter).Value.ToString(CultureInfo.InvariantCulture),
                                false,
                                ds);


                            ForceDataSourceDescriptor percentageStrain = new ForceDataSourceDescriptor(
                                "CrossheadPercentageStrain",
                                EDataSource.Derived,
                                EQuantity.Strain,
                                ds.Name + " * 100 / " + GetValue(ETestParameter.GripSeparation).ConvertedTo(LengthUnits.MilliMeter).Value.ToString(CultureInfo.InvariantCulture),
                                false,
                                ds);
                            // The parameter used is stored on each descriptor next to its
                            // expression.
                            strain.Values.Add(ETestParameter.GripSeparation, GetValue(ETestParameter.GripSeparation));
                            // Both descriptors get the same Amount instance that GetValue
                            // returned.
                            percentageStrain.Values.Add(ETestParameter.GripSeparation, GetValue(ETestParameter.GripSeparation));
                            tensionDataSources.Add(strain);
                            tensionDataSources.Add(percentageStrain);
                        }

                        // Independent of the grip separation check above. With a height of 20 mm
                        // and a source D, the expression is "20 - D", a displacement channel.
                        if (GetValue(ETestParameter.SampleHeight) != null)
                        {
                            ForceDataSourceDescriptor height = new ForceDataSourceDescriptor(
                            "Height",
                            EDataSource.Derived,
                            EQuantity.Displacement,
                            GetValue(ETestParameter.SampleHeight).ConvertedTo(LengthUnits.MilliMeter).Value.ToString(CultureInfo.InvariantCulture) + " - " + ds.Name,
                            false,
                            ds);

                            height.Values.Add(ETestParameter.SampleHeight, GetValue(ETestParameter.SampleHeight));
                            tensionDataSources.Add(height);
                        }

                        break;

                    case EQuantity.Load:
                        // Uses the shorter constructor, so this descriptor gets no name and no
                        // ordering flag.
                        if (GetValue(ETestParameter.SampleArea) != null)
                        {
                            // The stress channel has no name; the load is divided by the area in
                            // square millimetres, so 1000 over 10 gives 100.
                            ForceDataSourceDescriptor stress = new ForceDataSourceDescriptor(
                                EDataSource.Derived,
                                EQuantity.Stress,
                                ds.Name + " / " + GetValue(ETestParameter.SampleArea).ConvertedTo(SurfaceUnits.Millimetre2).Value.ToString(CultureInfo.InvariantCulture),
                                ds);
                            stress.Values.Add(ETestParameter.SampleArea, GetValue(ETestParameter.SampleArea));
                            tensionDataSources.Add(stress);
                        }

                        if (GetValue(ETestParameter.SampleWidth) != null)
                        {
                            // With a width of 25 mm and a load source L, the expression is "L /
                            // 25", giving load per millimetre of width.
                            ForceDataSourceDescriptor stress = new ForceDataSourceDescriptor(
                                "Strength",
                                    EDataSource.Derived,
                                    EQuantity.LoadPerUnitWidth,
                                    ds.Name + " / " + GetValue(ETestParameter.SampleWidth).ConvertedTo(LengthUnits.MilliMeter).Value.ToString(CultureInfo.InvariantCulture),
                                    false,
                                    ds);
                            stress.Values.Add(ETestParameter.SampleWidth, GetValue(ETestParameter.SampleWidth));
                            tensionDataSources.Add(stress);
                        }
                        break;

                    // Reached only by primary sources whose quantity is neither displacement nor
                    // load.
                    default:
                        // Only auxiliary sources other than displacement or load, given a gauge
                        // length, produce extensometer strain.
                        if (ds.IsAux && GetValue(ETestParameter.GaugeLength) != null)
                        {
                            // With a gauge length of 10 mm and a source E, the expressions are "E
                            // / 10" and "E * 100 / 10".
                            ForceDataSourceDescriptor strain = new ForceDataSourceDescriptor(
                                "ExtensometerStrain",
                                EDataSource.Derived,
                                EQuantity.Strain,
                                ds.Name + " / " + GetValue(ETestParameter.GaugeLength).ConvertedTo(LengthUnits.MilliMeter).Value.ToString(CultureInfo.InvariantCulture),
                                false,
                                ds);


                            ForceDataSourceDescriptor percentageStrain = new ForceDataSourceDescriptor(
                                "ExtensometerPercentageStrain",
                                EDataSource.Derived,
                                EQuantity.Strain,
                                ds.Name + " * 100 / " + GetValue(ETestParameter.GaugeLength).ConvertedTo(LengthUnits.MilliMeter).Value.ToString(CultureInfo.InvariantCulture),
                                false,
                                ds);
                            strain.Values.Add(ETestParameter.GaugeLength, GetValue(ETestParameter.GaugeLength));
                            percentageStrain.Values.Add(ETestParameter.GaugeLength, GetValue(ETestParameter.GaugeLength));
                            tensionDataSources.Add(strain);
                            tensionDataSources.Add(percentageStrain);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Gets a value of a test parameter - returns null if not exists
        /// </summary>
        /// <param name="parameter">The test parameter to get</param>
        /// <returns>Null or a value of type 'Amount'</returns>
        public virtual Amount GetValue(ETestParameter parameter)
        {
            // A missing dictionary and a missing key both give null, and so does a key stored with
            // a null value.
            if (Values == null)
            {
                return null;
            }

            // A key stored with a null value also passes this check and then returns null.
            if (!Values.ContainsKey(parameter))
            {
                return null;
            }

            // Amount is a reference type, since null is returned for it. The caller therefore gets
            // the stored instance, and descriptors built above share it with this dictionary.
            return Values[parameter];
        }
        #endregion
    }
}
