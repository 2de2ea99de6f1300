/*
 * Presents a dictionary as a list of bindable key/value pairs. An edit to a pair's value is
 * written back into that same dictionary, which is held by reference, not copied.
 */
using DevExpress.Mvvm;
using System.Collections.Generic;
using System.Linq;

namespace AltaRo.Common
{
    public class BindableDictionary<TKey, TValue> : List<BindablePair<TKey, TValue>>
    {
        public BindableDictionary(Dictionary<TKey, TValue> dictionary) : base(dictionary.Select(p => new BindablePair<TKey, TValue>(p.Key, p.Value)))
        {
            _dictionary = dictionary;
            Bind();
        }

        private void Bind()
        {
            // Only the pairs created in the constructor are subscribed, so pairs added later
            // through List methods do not write back.
            ForEach(p => p.PropertyChanged += OnPairDataChanged);
        }

        private void OnPairDataChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            var changedPair = sender as BindablePair<TKey, TValue>;

            if (changedPair != null)
                _dictionary[changedPair.Item1] = changedPair.Item2;
        }

        private Dictionary<TKey, TValue> _dictionary;
    }
}
