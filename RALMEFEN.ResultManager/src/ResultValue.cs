/*
 * Stores one calculated value of a result, keyed by an integer ID for data access, together with
 * the result's id and unique name.
 */
using RALMEFEN.Test.Common;
using System;
using System.Xml.Serialization;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    public class ResultValue : IResultValue, IEntity
    {
        public int ID { get; set; }
        public Guid ResultId { get;  }
        public string UniqueName { get;  }
        
        public DataSourceCalculationItem CalculatedValue { get; }
        
        /// <summary>
        /// Overwrites the value and reference point of the held item in place; when no item was
        /// given at construction it throws rather than creating one.
        /// </summary>
        public void UpdateValue(Amount value, Amount referencePoint)
        {
            if (CalculatedValue != null)
            {
                CalculatedValue.Value = value;
                CalculatedValue.ReferencePoint = referencePoint;
            }
            else
            {
                throw new NullReferenceException("Calculated Value is Null. Cannot update the values.");
            }
        }

        public ResultValue(Guid id, string name, DataSourceCalculationItem value)
        {
            this.ResultId = id;
            this.UniqueName = name;
            this.CalculatedValue = value; 
        }
    }
}
