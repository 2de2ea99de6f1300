/*
 * Base for results that adds a property table, a list of calculations, an optional dependency on
 * another result and a graph-display flag to the shared result metadata. Subclasses supply the
 * calculation itself and the unique naming. Setting the dependency notifies each stored property
 * so it can react. Equality extends the metadata equality with the dependency and with
 * order-sensitive comparisons of the properties and calculations.
 */
using NLog;
using RALMEFEN.Test.Common;
using StandardUnits;
using System;
using System.Linq;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public abstract class ResultBase : ResultMetadata, IResult
    {
        protected const int _basePropertyId = 0;
        [NonSerialized]
        protected static Logger _logger = LogManager.GetCurrentClassLogger();
        private readonly PropertiesCollection _properties = new PropertiesCollection();
        private IResult _dependency;
        private bool _canShow;
        private CalculationCollection _calculations = new CalculationCollection();

        public bool CanShowOnGraph
        {
            get { return _canShow; }
        }
        public PropertiesCollection Properties
        {
            get { return _properties; }
        }
        public object Tag { get; set; }
        /// <summary>
        /// The base returns null; subclasses override this to supply parameters for calculation
        /// names.
        /// </summary>
        public virtual object[] CalculationNameParams { get { return null; } }
        public IResult Dependency
        {
            get { return _dependency; }
            set
            {
                _dependency = value;
                // Each stored property is told of the change after the new dependency has been
                // stored, so it sees the new value.
                if (Properties != null)
                    foreach (var p in Properties)
                        (p.Value as ResultProperty).OnDependencyChanged();
            }
        }
        public CalculationCollection Calculations
        {
            get { return _calculations; }
        }

        public ResultBase(Guid id, string name, string shortName, string desc, CategoryList catg, ResultIdCollection dependencies, CalculationCollection calc, ITestParameterConstraints constraints, bool isPointResult, bool canShow = false, string[] eventNames = null)
            : base(id, string.Empty, name, shortName, desc, catg, dependencies, constraints, isPointResult, eventNames)
        {
            _calculations = calc;
            // Point results can always be shown on a graph whatever canShow says; for example,
            // canShow false with a point result still gives true.
            _canShow = canShow || IsPointResult;
        }

        public abstract EResultError Calculate(IResultData source, Amount limitStart, Amount limitEnd, CalculationValues retValues = null);

        public abstract string GetUniqueName(Guid calculationId);

        /// <summary>
        /// The base does no validation and returns null rather than an empty collection.
        /// </summary>
        public virtual ResultErrorsCollection Validate() { return null; }

        public override bool Equals(object obj)
        {
            if (!base.Equals(obj)) return false;
            ResultBase r = obj as ResultBase;
            if (r == null) return false;

            _properties.SequenceEqual(r._properties);

            // Properties are compared as key/value pairs in enumeration order and calculations
            // element by element; two null collections count as equal.
            return (Comparer.ValueEqual(_dependency, r._dependency)) &&
                    (_properties.SequenceEqual(r._properties) &&
                    (_calculations.SequenceEqual(r._calculations)));
        }
        public bool Equals(ResultBase p)
        {
            if (p == null)
                return false;
            return ((object)this).Equals(p);
        }
        public override int GetHashCode()
        {
            return base.GetHashCode() + _calculations.GetHashCode();
        }
    }
}
