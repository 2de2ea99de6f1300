/*
 * Provides pair containers. BindablePair holds two values whose setters go through the view-model
 * base's SetProperty, while PairItem wraps a read-only Tuple and the collection types are
 * serializable lists of such pairs, with a string-to-string variant.
 */
using System;

namespace AltaRo.Common
{
    public class BindablePair<T1, T2> : ExtendedViewModelBase
    {
        private T1 _item1;
        private T2 _item2;
        public T1 Item1
        {
            get { return _item1; }
            set { this.SetProperty(ref _item1, value); }
        }

        public T2 Item2
        {
            get { return _item2; }
            set
            {
                this.SetProperty(ref _item2, value); ;
            }
        }
        /// <summary>
        /// Assigns the backing fields directly, so building the pair does not pass through
        /// SetProperty.
        /// </summary>
        public BindablePair(T1 item1, T2 item2)
        {
            _item1 = item1;
            _item2 = item2;
        }
    }

    [Serializable]
    public class PairItem<T1, T2> : Tuple<T1, T2>
    {
        public PairItem(T1 item1, T2 item2)
            : base(item1, item2)
        {
        }
    }

    [Serializable]
    public class PairItemCollection<T1, T2> : System.Collections.Generic.List<PairItem<T1, T2>>
    {
        public PairItemCollection()
            : base()
        {

        }
    }

    [Serializable]
    public class StringPairItemCollection : PairItemCollection<string, string>
    {
        public StringPairItemCollection()
            : base()
        {

        }
    }
}
