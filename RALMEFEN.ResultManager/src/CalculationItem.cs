/*
 * Holds one or more amounts with matching reference points and an untyped extra payload; the
 * single-value properties read and write only the first slot of the arrays.
 */
using System;
using TypedUnits;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class CalculationItem
    {
        private Amount[] _values;
        private Amount[] _referencePoints;

        private object _itemData;

        public CalculationItem()
        {
        }

        /// <summary>
        /// The single-value setters always create one-element arrays, so a null reference point
        /// leaves ReferencePoints as a one-element array holding null, not a null array.
        /// </summary>
        public CalculationItem(Amount v, Amount r = null, object itemData = null)
        {
            Value = v;
            ReferencePoint = r;
            ItemData = itemData;
        }

        public CalculationItem(Amount[] v, Amount[] r = null, object itemData = null)
        {
            Values = v;
            ReferencePoints = r;
            ItemData = itemData;
        }

        /// <summary>
        /// Check if this CalculationItem contain multiple values.
        /// </summary>
        public bool IsMultiValue
        {
            get
            {
                // A null array or a single value counts as single-valued; two or more values make
                // it multi-valued.
                return (_values != null && 1 < _values.Length);
            }
        }

        public Amount Value
        {
            get
            {
                if (_values == null) return null;
                return _values[0];
            }
            // Setting a single value replaces the whole array, dropping any extra values set
            // before.
            set
            {
                _values = new Amount[] { value };
            }
        }
        public Amount ReferencePoint
        {
            get
            {
                if (_referencePoints == null) return null;
                return _referencePoints[0];
            }
            set
            {
                _referencePoints = new Amount[] { value };
            }
        }

        public Amount[] Values
        {
            get => _values;
            set => _values = value;
        }
        public Amount[] ReferencePoints
        {
            get => _referencePoints;
            set => _referencePoints = value;
        }

        public object ItemData
        {
            get => _itemData;
            set => _itemData = value;
        }
    }
}
