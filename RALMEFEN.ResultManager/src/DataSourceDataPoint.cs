/*
 * Describes one selectable data channel: a display name, a quantity, whether it can be graphed,
 * and the data source descriptor it reads from. Static factories build points from descriptors and
 * copy the name and quantity when one is given. Equality combines the descriptor match, the field
 * name and three flags, and also lets a primary source match an auxiliary one; the == operators
 * route through it. Points go to XML as a fixed sequence of elements and are read back by
 * rebuilding a descriptor from the stored type, name and unit.
 */
using NLog;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Class to encapsulate all the information which can be returned from a Data Source query.
    /// This includes the name of the data sources or data channels.
    /// </summary>
    [Serializable]
    public class DataSourceDataPoint : IEquatable<DataSourceDataPoint>, IXmlSerializable
    {
        public string DisplayName { get; private set; }
        public EQuantity QuantityType { get; private set; }
        /// <summary>
        /// Not stored; it is derived from QuantityType on every read, so it follows the quantity
        /// set by ReadXml.
        /// </summary>
        public Unit Unit { get { return BaseUnits.GetBaseUnit(this.QuantityType); } }
        public bool IsGraphable { get; private set; }
        public DataSourceDescriptor DataSource { get; private set; }
        public bool IsOrdered
        {
            get
            {
                return (DataSource != null && DataSource.IsOrdered);
            }
        }
        public bool IsActualDataSource
        {
            get
            {
                // True only when a descriptor is present, it is not flagged derived, and its type
                // is not Derived.
                return (DataSource != null && !DataSource.IsDerived && DataSource.Type != EDataSource.Derived);
            }
        }
        [NonSerialized]
        private Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Leaves DataSource null, so IsOrdered and IsActualDataSource read false until ReadXml
        /// sets a source.
        /// </summary>
        private DataSourceDataPoint()
        {
            SetDefault();
        }

        public DataSourceDataPoint(DataSourceDescriptor dataSource)
        {
            DataSource = dataSource;

            SetDefault();
        }

        /// <summary>
        /// Every point starts graphable and dimensionless; the factories override these through
        /// object initializers, which run after the constructor.
        /// </summary>
        private void SetDefault()
        {
            IsGraphable = true;
            QuantityType = EQuantity.Dimensionless;
        }

        internal static DataSourceDataPoint GetTimeDataPoint()
        {
            return new DataSourceDataPoint(new DataSourceDescriptor(EQuantity.Time.ToString(), EDataSource.Derived, EQuantity.Time, true));
        }

        internal static DataSourceDataPoint GetOrderedDataPoint(EDataSource dataSource, EQuantity quantity, bool ordered)
        {
            return new DataSourceDataPoint(new DataSourceDescriptor(quantity.ToString(), dataSource, quantity, ordered));
        }

        /// <summary>
        /// A null descriptor yields null rather than a point, and GetDataSourceDataPoints relies on
        /// this to drop such entries.
        /// </summary>
        internal static DataSourceDataPoint GetDataSourceDataPoint(DataSourceDescriptor dataSource)
        {
            if (dataSource == null)
                return null;
            return new DataSourceDataPoint(dataSource)
            {
                DisplayName = dataSource.Name,
                QuantityType = dataSource.QuantityType
            };
        }

        /// <summary>
        /// Output keeps input order with null descriptors skipped, so {a, null, b} gives two
        /// points.
        /// </summary>
        public static DataSourceDataPoint[] GetDataSourceDataPoints(DataSourceDescriptor[] dataSources)
        {
            List<DataSourceDataPoint> points = new List<DataSourceDataPoint>();

            foreach (var ds in dataSources)
            {
                DataSourceDataPoint dp = GetDataSourceDataPoint(ds);
                if (dp != null)
                    points.Add(dp);
            }

            return points.ToArray();
        }

        /// <summary>
        /// Unlike GetDataSourceDataPoint, the quantity and graphable flag come from the arguments
        /// rather than the descriptor; ds is read for its name.
        /// </summary>
        public static DataSourceDataPoint GetDefaultDataPoint(DataSourceDescriptor ds, EQuantity type, bool isGraphable)
        {
            return new DataSourceDataPoint(ds)
            {
                DisplayName = ds.Name,
                QuantityType = type,
                IsGraphable = isGraphable,
            };
        }

        public string FieldName
        {
            get
            {
                return DisplayName;
            }

        }

        public override string ToString()
        {
            return FieldName;
        }

        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            // obj is typed as object, so this is a reference comparison and does not call the
            // overloaded operator.
            if (this == obj)
                return true;
            DataSourceDataPoint p = obj as DataSourceDataPoint;
            if ((object)p == null)
                return false;
            // must compare object references this way. '==' will recurse
            if (this.DataSource == null && p.DataSource != null)
                return false;
            if (this.DataSource != null && p.DataSource == null)
                return false;

            // check that data sources are the same)
            // NOTE: hack, because result editor data source might specify like force aux, but we have a specific
            //       file containing force, so they will match as far as the UI / graph is concerned.
            bool dataSourcesEqual = (this.DataSource == p.DataSource) ||
                                     ((this.DataSource.IsPrimaryDataSource && p.DataSource.IsAux));
            // For example, a point with an empty name on an auxiliary source equals a named point
            // whose source matches it.
            bool dataSourceFieldNameEqual = (this.FieldName == p.FieldName) ||
                                            ((this.FieldName.Length == 0 || p.FieldName.Length == 0)
                                                && dataSourcesEqual && this.DataSource.IsAux); // see comment above for hack explanation

            // The graphable flag, the real-source flag and the quantity type must match in every
            // case.
            bool p2 = this.IsGraphable == p.IsGraphable &&
                    this.IsActualDataSource == p.IsActualDataSource &&
                    this.QuantityType == p.QuantityType;

            return dataSourcesEqual && dataSourceFieldNameEqual && p2;
        }

        public bool Equals(DataSourceDataPoint p)
        {
            if ((object)p == null)
                return false;
            return ((object)this).Equals(p);
        }

        public override int GetHashCode()
        {
            return this.FieldName.GetHashCode() + this.IsGraphable.GetHashCode() + this.IsActualDataSource.GetHashCode() + this.QuantityType.GetHashCode();
        }

        /// <summary>
        /// Two nulls are equal, and a single null is unequal because Equals(object) returns false
        /// for null.
        /// </summary>
        public static bool operator ==(DataSourceDataPoint a, DataSourceDataPoint b)
        {
            if ((object)a != null)
                return a.Equals(b);
            return (object)b == null;
        }

        public static bool operator !=(DataSourceDataPoint a, DataSourceDataPoint b)
        {
            return !(a == b);
        }

        public XmlSchema GetSchema()
        {
            return null;
        }

        /// <summary>
        /// Read XML serialisation records. NOTE: the read and write functions must be in the same order
        /// </summary>
        /// <param name="reader"></param>
        public void ReadXml(XmlReader reader)
        {
            try
            {
                // Steps into the enclosing element, then reads the child elements in exactly the
                // order WriteXml writes them.
                reader.MoveToContent();
                reader.ReadStartElement();

                DisplayName = reader.ReadElementString("DisplayName");
                QuantityType = (EQuantity)Enum.Parse(typeof(EQuantity), reader.ReadElementString("QuantityType"));

                string dsType = reader.ReadElementString("DSType");
                // An empty DSType, written when there was no data source, means DSName and DSUnit
                // are absent and must not be read, so DataSource stays null.
                if (!string.IsNullOrWhiteSpace(dsType))
                {
                    EDataSource src = (EDataSource)Enum.Parse(typeof(EDataSource), dsType);

                    string dsName = reader.ReadElementString("DSName");
                    string uname = reader.ReadElementString("DSUnit");
                    // The descriptor is rebuilt from the stored name, with the quantity whose base
                    // unit matches the stored unit.
                    DataSource = new DataSourceDescriptor(dsName, src, QuantityFromUnit(uname, QuantityType));
                }

                reader.ReadEndElement();
            }
            catch (Exception e)
            {
                // A parse or format error is logged and swallowed, and the point keeps the fields
                // read before the failure.
                _logger.Error(e, "ReadXml");
            }
        }

        /// <summary>
        /// Finds the quantity whose base unit is written as the given unit name, preferring the given quantity.
        /// </summary>
        private static EQuantity QuantityFromUnit(string unitName, EQuantity preferred)
        {
            // The stored quantity is tried first, so when more than one quantity has this base
            // unit text it wins over enum order; if no quantity matches, Force is returned.
            if (BaseUnits.GetBaseUnit(preferred)?.ToString() == unitName)
                return preferred;
            foreach (EQuantity q in Enum.GetValues(typeof(EQuantity)))
            {
                if (BaseUnits.GetBaseUnit(q)?.ToString() == unitName)
                    return q;
            }
            return EQuantity.Force;
        }

        /// <summary>
        /// Write XML serialisation records. NOTE: the read and write functions must be in the same order
        /// </summary>
        /// <param name="writer"></param>
        public void WriteXml(XmlWriter writer)
        {
            try
            {
                // Only child elements are written; the enclosing element comes from the caller,
                // which is why ReadXml reads a start and end element that this method never
                // writes.
                writer.WriteElementString("DisplayName", DisplayName);
                writer.WriteElementString("QuantityType", QuantityType.ToString());
                if (DataSource == null)
                    writer.WriteElementString("DSType", null);
                else
                {
                    writer.WriteElementString("DSType", DataSource.Type.ToString());
                    writer.WriteElementString("DSName", DataSource.Name);
                    // The unit is stored as text and turned back into a quantity by
                    // QuantityFromUnit when read.
                    writer.WriteElementString("DSUnit", DataSource.Unit.ToString());
                }
            }
            catch (Exception e)
            {
                _logger.Error(e, "WriteXml");
            }
        }
    }
}
