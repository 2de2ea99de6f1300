/*
 * Turns a quantity-specific data source into its plain counterpart using enum arithmetic.
 */
using NLog;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;

namespace AltaRo.Common
{
    public static class DataSourceExtension
    {
        public static DataSourceDescriptor ToPlainDescriptor(this DataSourceDescriptor dataSource)
        {
            // Subtracts the quantity's numeric value from the source's: Type 12 with QuantityType
            // 4 gives source 8. A negative difference keeps the original Type.
            int toPlainDSource = Convert.ToInt32(dataSource.Type) - Convert.ToInt32(dataSource.QuantityType);

            return new DataSourceDescriptor(dataSource.Name,
                toPlainDSource >= 0 ? (EDataSource)toPlainDSource : dataSource.Type,
                dataSource.QuantityType);
        }

    }
}
