using System;
using System.Collections.Generic;
using System.Linq;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Class that encapsulates the list of selected data points from a list view (such as the Available Data Points shown in the UI.)
    /// It returns a query string for data points selected by the user.
    /// </summary>
    public class ChooseDataPoints
    {
        /// <summary>
        /// Selection order is kept and duplicates are allowed, so one point selected twice appears
        /// twice in the query.
        /// </summary>
        private List<DataSourceDataPoint> _list = new List<DataSourceDataPoint>();

        public void SetSelected(DataSourceDataPoint dp)
        {
            _list.Add(dp);
        }

        public bool IsSelected(DataSourceDataPoint dp)
        {
            return _list.Contains(dp);
        }

        public void ClearSelected(DataSourceDataPoint dp)
        {
            // Removes only one occurrence, matched through the custom Equals of
            // DataSourceDataPoint.
            _list.Remove(dp);
        }

        public string GetQueryString()
        {
            // Builds a comma-separated select list, for example "expr as Force,expr2 as Strain";
            // empty when nothing is selected.
            return string.Join(",", _list.Select(p => p.DataSource.Expression + " as " + p.DataSource.Name));
        }

        public override string ToString()
        {
            // Null names become empty entries, so the separators keep their positions.
            return string.Join(",", _list.Select(p => p.DataSource.Name ?? ""));
        }

    }
}
