using RALMEFEN.Test.Common;
using StandardUnits;
using System.Collections.Generic;
using System.Xml.Serialization;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    /// <summary>
    /// Data source descriptor class for calculated data types.
    /// </summary>
    /// <typeparam name="T">type of parameter</typeparam>
    public class CalculatedDataSourceDescriptor<T> : DataSourceDescriptor, ITestParameterValues<T>
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="type">type of descriptor</param>
        /// <param name="quantity">eg. force</param>
        /// <param name="expression">calculation expression</param>
        /// <param name="dependsOn">dependencies</param>
        public CalculatedDataSourceDescriptor(EDataSource type, EQuantity quantity, string expression, params DataSourceDescriptor[] dependsOn)
            : this(quantity.ToString(), type, quantity, expression, false, dependsOn)
        {
        }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="name">name of data source</param>
        /// <param name="type">type of descriptor</param>
        /// <param name="quantity">eg. force</param>
        /// <param name="expression">calculation expression</param>
        /// <param name="isOrdered">indicates the values are applied in order</param>
        /// <param name="dependsOn">dependencies</param>
        public CalculatedDataSourceDescriptor(string name, EDataSource type, EQuantity quantity, string expression, bool isOrdered = false, params DataSourceDescriptor[] dependsOn)
            : base(name, type, quantity, expression, isOrdered, dependsOn)
        {
            // Starts empty, so GetValue returns the default Amount for every key until callers
            // fill the dictionary.
            this.Values = new Dictionary<T, Amount>();
        }

        /// <summary>
        /// Values dictionary
        /// </summary>
        public Dictionary<T, Amount> Values { get; private set; }

        /// <summary>
        /// Value accessor delegate
        /// </summary>
        /// <param name="type">value instance</param>
        /// <returns></returns>
        public Amount GetValue(T type)
        {
            // A missing key leaves the out variable at its default, so the lookup never throws and
            // returns null for a reference-type Amount.
            Amount a;
            Values.TryGetValue(type, out a);
            return a;
        }

    }

}
