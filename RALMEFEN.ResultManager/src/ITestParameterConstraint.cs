using System.Collections.Generic;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Used to compare test parameters before results calculation and storage.
    /// </summary>
    public interface ITestParameterConstraint<out T> : ITestParameterConstraints
    {
        /// <summary>
        /// The parameters the result depends on; covariant so a constraint over a derived type can
        /// be used where one over its base type is expected.
        /// </summary>
        T[] Parameters { get; }
    }


    /// <summary>
    /// Common interface to access values
    /// </summary>
    /// <typeparam name="T">enum type of test parameter</typeparam>
    public interface ITestParameterValues<T>
    {
        /// <summary>
        /// Parameter values with units, keyed by the enum; a parameter that is absent has no value
        /// set.
        /// </summary>
        Dictionary<T, Amount> Values { get; }

        /// <summary>
        /// Reads one parameter; how a parameter missing from Values is handled is left to the
        /// implementation.
        /// </summary>
        Amount GetValue(T parameter);
    }
}
