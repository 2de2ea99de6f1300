using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace AltaRo.Framework.Model
{
    /// <summary>
    /// Gives the gauges a user can choose from, read from Gauges.xml in the application folder:
    /// one row per model and capacity.
    /// </summary>
    public static class GaugeProvider
    {
        public static List<Gauge> LoadGauges()
        {
            var dataSet = new DataSet();
            dataSet.ReadXml(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Gauges.xml"));

            var gauges = new List<Gauge>();
            // The rows of one model make one gauge with all its capacities; none is selected
            // until the user or a connected gauge picks one.
            foreach (var rows in dataSet.Tables[0].Rows.Cast<DataRow>().GroupBy(p => p["Model"].ToString()))
            {
                var gauge = new Gauge();
                foreach (var row in rows)
                {
                    gauge.Load(row);
                }
                gauge.Capacities.ForEach(p =>
                {
                    p.IsSelected = false;
                    p.Gauge = gauge;
                });
                gauges.Add(gauge);
            }
            return gauges;
        }
    }
}
