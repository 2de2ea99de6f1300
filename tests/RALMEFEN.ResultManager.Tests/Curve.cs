using System;
using System.Collections.Generic;
using System.Linq;
using RALMEFEN.ResultManager;
using RALMEFEN.ResultManager.Force;
using RALMEFEN.Test.Common;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.ResultManager.Tests
{
    /// <summary>
    /// One stored reading, with the columns the readings table of a test run has.
    /// </summary>
    public class Reading : IEntity
    {
        public int ID { get; set; }
        public int TestID { get; set; }
        public int Time { get; set; }
        public float? Load { get; set; }
        public float? Extension { get; set; }
    }

    /// <summary>
    /// A run's readings as the result engine reads them: time in ms is the ordered reference,
    /// load in N and extension in mm.
    /// </summary>
    public class Curve : ResultData
    {
        public static readonly DataSourceDescriptor Time = new DataSourceDescriptor("Time", EDataSource.Primary, EQuantity.Time, true);
        public static readonly DataSourceDescriptor Load = new DataSourceDescriptor("Load", EDataSource.Primary, EQuantity.Force);
        public static readonly DataSourceDescriptor Extension = new DataSourceDescriptor("Extension", EDataSource.Primary, EQuantity.Distance);

        public int? BreakTime { get; set; }
        public List<Guid> Updated { get; } = new List<Guid>();

        public Curve(IEnumerable<Reading> readings)
            : base(1, new Provider { Readings = readings.ToList() }, new[] { Time, Load, Extension })
        {
            TestConstraintData = new ForceTestConstraintData(new Dictionary<ETestParameter, Amount>());
        }

        /// <summary>
        /// Readings every 10 ms; the load at each extension comes from the given shape.
        /// </summary>
        public static Curve Of(int count, Func<double, double> loadAt)
        {
            return new Curve(Enumerable.Range(0, count).Select(i => new Reading
            {
                ID = i + 1, TestID = 1, Time = i * 10, Extension = (float)(i * 0.01), Load = (float)loadAt(i * 0.01)
            }));
        }

        public static DataSourceDataPoint Point(DataSourceDescriptor ds) => DataSourceDataPoint.GetDefaultDataPoint(ds, ds.QuantityType, true);

        protected override Amount GetTimeAtDetectorFiring(Amount limitStart, Amount limitEnd)
            => BreakTime == null ? null : new Amount(BreakTime.Value, "ms");

        public override DataSourceDescriptor GetExtensometerStrainDataSource() => null;

        public override void OnResultUpdated(IResult result, Guid calculationId, int resultColumnConfigId) => Updated.Add(calculationId);

        private class Provider : IDataProvider<IEntity>
        {
            public List<Reading> Readings;
            public IQueryable<IEntity> All() => Readings.AsQueryable();
        }
    }
}
