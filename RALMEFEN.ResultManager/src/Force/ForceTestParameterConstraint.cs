using System;
using System.Linq;
using System.Linq.Expressions;
using TypedUnits;
using System.Xml.Serialization;
using StandardUnits;
using System.Collections.Generic;

namespace RALMEFEN.ResultManager.Force
{
    /// <summary>
    /// Specify the required test parameters for a 'Result'.
    /// </summary>
    [Serializable]
    public class ForceTestParameterConstraint : ITestParameterConstraint<ETestParameter>
    {
        #region Properties
        /// <summary>
        /// Test parameters required by the result.
        /// </summary>
        public ETestParameter[] Parameters { get; set; }

        #endregion

        #region Constructor
        public ForceTestParameterConstraint(params ETestParameter[] parameters)
            : base()
        {
            Parameters = parameters;
        }
        #endregion

        #region Methods
        public object Clone()
        {
            // Copies the parameter array so the clone shares no array with the original.
            ForceTestParameterConstraint copy = new ForceTestParameterConstraint(Parameters.ToArray());
            return copy;
        }

        public bool Equals(ITestParameterConstraints other)
        {
            ForceTestParameterConstraint f = (other) as ForceTestParameterConstraint; // cast as null if other is not an ForceTestParameterConstraint
            // Any other kind of constraint, or null, compares against a null sequence.
            return Comparer.SequenceEqual(Parameters, f?.Parameters);
        }

        #region Euqality
        public override bool Equals(object obj)
        {
            if (obj == null)
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            // Only objects of exactly the same runtime type can be equal; instances of subclasses
            // are not.
            if (obj.GetType() != this.GetType())
                return false;
            return Equals(obj as ForceTestParameterConstraint);
        }

        public override int GetHashCode()
        {
            // The hash is taken from the array contents, independent of their order.
            return Parameters == null ? 0 : Parameters.Aggregate(0, (h, p) => unchecked(h + p.GetHashCode()));
        }
        #endregion
        #endregion
    }
}
