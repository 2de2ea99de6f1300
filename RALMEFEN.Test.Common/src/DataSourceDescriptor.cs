using System;
using StandardUnits;
using TypedUnits;

namespace RALMEFEN.Test.Common
{
    /// <summary>
    /// Values are spaced so each category owns a range: Primary 0–23, Auxiliary 24–47, Derived
    /// 48–71, Analog 72–87, Digital 88 and up.
    /// </summary>
    public enum EDataSource
    {
        /// <summary>
        /// Data Sources from test machine.
        /// </summary>
        Primary = 0,
        /// <summary>
        /// Data Sources from external sensors, cameras, etc.
        /// </summary>
        Auxiliary = Primary + 24,
        /// <summary>
        /// Not a category: AutoZero adds it to a channel's quantity and EZero.Enabled (5) to get
        /// the single-channel EAutoZero option (Length 3 -> 50, Force 10 -> 57, Torque 21 -> 68).
        /// </summary>
        Zero = Primary + 42,
        /// <summary>
        /// Indirect or inferred quantities. Can be derived from primary or auxiliary sources.
        /// </summary>
        Derived = Primary + 48,
        /// <summary>
        /// A value derived from the readings (ElapsedTime's time channel).
        /// </summary>
        VALD = Derived,
        /// <summary>
        /// Analog DAQ inputs.
        /// </summary>
        Analog = Primary + 72,
        /// <summary>
        /// Digital DAQ inputs.
        /// </summary>
        Digital = Primary + 88,
        /// <summary>
        /// Temporary.
        /// </summary>
        None = 255
    }

    [Serializable]
    public class DataSourceDescriptor : IEquatable<DataSourceDescriptor>
    {
        public string Name { get; private set; }

        public EDataSource Type { get; private set; }

        public EQuantity QuantityType { get; private set; }

        public Unit Unit { get; private set; }

        public DataSourceDescriptor[] DependsOn { get; protected set; }

        public bool IsPrimaryLoad => IsPrimaryDataSource && QuantityType == EQuantity.Force;

        public bool IsPrimaryExtension => IsPrimaryDataSource && QuantityType == EQuantity.Length;

        public bool IsPrimaryDataSource => Type >= 0 && Type < EDataSource.Auxiliary;

        public bool IsAux => Type is >= EDataSource.Auxiliary and < EDataSource.Derived;

        public bool IsDerived => Type is >= EDataSource.Derived and < EDataSource.Analog;

        public bool IsAnalog => Type is >= EDataSource.Analog and < EDataSource.Digital;

        /// <summary>
        /// No upper bound, so None (255) also counts as digital and as DAQ.
        /// </summary>
        public bool IsDigital => Type >= EDataSource.Digital;

        public bool IsDAQ => IsAnalog || IsDigital;

        public bool IsDefined { get; }

        public bool IsOrdered { get; private set; }

        public virtual string Expression { get; }

        public object Tag { get; set; }

        /// <summary>
        /// An undefined Type is treated as a category base plus the quantity, so subtracting the
        /// quantity recovers the base. For example, a Type of 24 + 3 with quantity 3 yields
        /// Auxiliary.
        /// </summary>
        private EDataSource ActualType()
        {
            if (!IsDefined)
            {
                return (EDataSource)(Convert.ToInt32(Type) - Convert.ToInt32(QuantityType));
            }
            else
            {
                return Type;
            }
        }

        private DataSourceDescriptor()
        {
            // Always use DataSourceDescriptor(type, dataSource) for derived classes.
        }

        /// <summary>
        /// The name is the quantity's enum name.
        /// </summary>
        public DataSourceDescriptor(EDataSource type, EQuantity quantity) 
            : this(quantity + "", type, quantity)
        {
            // Use field name as data source name.
            // Example: 'Time', 'Load', 'Cycles' etc.
        }

        public DataSourceDescriptor(string name, EDataSource type, 
            EQuantity quantity, bool orderedDataSource = false, params DataSourceDescriptor[] dependsOn) 
            : this(name, type, quantity, name, orderedDataSource, dependsOn)
        {
            // This constructor will make the 'expression' the same as 'DataSourceName':
            // Example: 'Voltage' will be converted to 'Voltage = Voltage'
        }

        public DataSourceDescriptor(string name, EDataSource type, 
            EQuantity quantity, string expression, bool orderedDataSource = false, params DataSourceDescriptor[] dependsOn)
        {
            Name = name;
            Type = type;
            QuantityType = quantity;
            // Computed once here; ActualType relies on it to decide whether to strip the quantity
            // offset.
            IsDefined = Enum.IsDefined(typeof(EDataSource), Type);
            IsOrdered = orderedDataSource;
            // Captures the registered unit at construction, so later RegisterBaseUnit calls do not
            // change existing descriptors.
            Unit = BaseUnits.GetBaseUnit(quantity);
            DependsOn = dependsOn;
            Expression = expression;
        }

        public bool Equals(DataSourceDescriptor other)
        {
            if (other is null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Compares the normalised type, so an offset Type and its base category match.
            // DependsOn, Expression, IsOrdered and Tag are ignored.
            return ActualType() == other.ActualType() &&
                   QuantityType == other.QuantityType &&
                   Equals(Unit, other.Unit) && 
                   string.Equals(Name, other.Name);
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Requires the exact runtime type, whereas the typed Equals accepts any
            // DataSourceDescriptor.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((DataSourceDescriptor)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Name is not null ? Name.GetHashCode() : 0;
                // Uses ActualType and the same fields as Equals, so equal descriptors hash alike.
                hashCode = (hashCode * 397) ^ (int)ActualType();
                hashCode = (hashCode * 397) ^ (int)QuantityType;
                hashCode = (hashCode * 397) ^ (Unit != null ? Unit.GetHashCode() : 0);
                return hashCode;
            }
        }

        public static bool operator ==(DataSourceDescriptor a, DataSourceDescriptor b)
        {
            if (a is not null)
            {
                return a.Equals(b);
            }

            return b is null;
        }

        public static bool operator !=(DataSourceDescriptor a, DataSourceDescriptor b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Each access builds a new instance; compare with == or Equals, not by reference.
        /// </summary>
        public static DataSourceDescriptor PrimaryLoad 
            => new("Load", EDataSource.Primary, EQuantity.Force);

        public static DataSourceDescriptor PrimaryExtension 
            => new("Extension", EDataSource.Primary, EQuantity.Length);
    }
}
