/*
 * Extends a calculation item with the data points its values and reference points came from, plus
 * lists of events and lines.
 */
using StandardUnits;
using System.Collections.Generic;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    public class DataSourceCalculationItem : CalculationItem
    {
        public DataSourceDataPoint ReferenceDataSource { get; set; }
        public DataSourceDataPoint ValueDataSource { get; set; }
        /// <summary>
        /// Neither constructor sets Events or Lines, so both stay null until a caller assigns them.
        /// </summary>
        public List<ResultEvent> Events { get; set; }
        public List<ResultLine> Lines { get; set; }

        /// <summary>
        /// Runs the base single-value constructor, then records both source data points.
        /// </summary>
        public DataSourceCalculationItem(Amount value, DataSourceDataPoint valueDp, Amount r = null, DataSourceDataPoint referenceDp = null, object itemData = null)
            : base(value, r, itemData)
        {
            ValueDataSource = valueDp;
            ReferenceDataSource = referenceDp;
        }

        public DataSourceCalculationItem(Amount[] values, DataSourceDataPoint valueDp, Amount[] r = null, DataSourceDataPoint referenceDp = null, object itemData = null)
            : base(values, r, itemData)
        {
            ValueDataSource = valueDp;
            ReferenceDataSource = referenceDp;
        }
    }
}
