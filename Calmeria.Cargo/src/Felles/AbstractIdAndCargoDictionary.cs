using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// Id-keyed list of cargo (or plain values) kept in a dictionary that subclasses may read,
    /// reorder or replace through _dictionary. Enumerates as key-value pairs.
    /// </summary>
    [Serializable]
    public abstract class AbstractIdAndCargoDictionary<TKey, TValue> : IDictionary<TKey, TValue>
    {
        protected Dictionary<TKey, TValue> _dictionary = new Dictionary<TKey, TValue>();

        protected AbstractIdAndCargoDictionary()
        {
        }

        /// <summary>
        /// Fills the list from the given pairs; a repeated key throws.
        /// </summary>
        protected AbstractIdAndCargoDictionary(ICollection<KeyValuePair<TKey, TValue>> items)
        {
            foreach (var item in items)
            {
                _dictionary.Add(item.Key, item.Value);
            }
        }

        /// <summary>
        /// Set by the owner when the list has changed; the status-changing list also sets it on
        /// every add, replace and remove.
        /// </summary>
        public bool IsChanged { get; set; }

        public virtual TValue this[TKey key]
        {
            get { return _dictionary[key]; }
            set { _dictionary[key] = value; }
        }

        public ICollection<TKey> Keys
        {
            get { return _dictionary.Keys; }
        }

        public ICollection<TValue> Values
        {
            get { return _dictionary.Values; }
        }

        public int Count
        {
            get { return _dictionary.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public virtual void Add(TKey key, TValue value)
        {
            _dictionary.Add(key, value);
        }

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public virtual bool Remove(TKey key)
        {
            return _dictionary.Remove(key);
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return Contains(item) && Remove(item.Key);
        }

        public virtual void Clear()
        {
            _dictionary.Clear();
        }

        public bool ContainsKey(TKey key)
        {
            return _dictionary.ContainsKey(key);
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            return ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).Contains(item);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _dictionary.TryGetValue(key, out value);
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            ((ICollection<KeyValuePair<TKey, TValue>>)_dictionary).CopyTo(array, arrayIndex);
        }

        public IEnumerator<KeyValuePair<TKey, TValue>> GetEnumerator()
        {
            return _dictionary.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// The keys joined by commas in enumeration order, e.g. "3,7,12"; empty for an empty list.
        /// </summary>
        public override string ToString()
        {
            return string.Join(",", _dictionary.Keys.Select(key => key.ToString()));
        }
    }
}
