/*
 * Stores calculation items against a Guid as an ordered list of pairs with dictionary-like access;
 * lookups scan linearly and return the first pair whose key matches.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace RALMEFEN.ResultManager
{
    [Serializable]
    public class CalculationValues : List<Tuple<Guid, CalculationItem>>
    {
        public CalculationValues()
        {
        }

        #region Dictionary

        protected CalculationValues(SerializationInfo info, StreamingContext context)
        {
        }

        private Tuple<Guid, CalculationItem> GetFirst(Guid key)
        {
            return this.Find(X => X.Item1 == key);
        }
        private CalculationItem GetFirstItem(Guid key)
        {
            Tuple<Guid, CalculationItem> first = GetFirst(key);
            if (first == null)
                return null;
            return first.Item2;
        }

        public bool ContainsKey(Guid key)
        {
            // A key whose stored item is null counts as absent.
            return (GetFirstItem(key) != null);
        }

        public CalculationItem this[Guid key]
        {
            get
            {
                return GetFirstItem(key);
            }
            // Only the first matching pair is removed and the new pair is appended at the end, so
            // replacing a value moves its key to the end of the order.
            set
            {
                Tuple<Guid, CalculationItem> first = GetFirst(key);
                if (first != null)
                    this.Remove(first);
                Add(key, value);
            }
        }

        /// <summary>
        /// Keys are not checked for duplicates; a later pair with the same key is hidden from
        /// lookups by the first.
        /// </summary>
        public void Add(Guid key, CalculationItem value)
        {
            Tuple<Guid, CalculationItem> tuple = new Tuple<Guid, CalculationItem>(key, value);
            base.Add(tuple);
        }

        #endregion
    }
}
