using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// Id-keyed list that sets IsChanged whenever an entry is added, replaced or removed, or the
    /// list is cleared. Changes made directly on _dictionary by a subclass do not set it.
    /// </summary>
    [Serializable]
    public abstract class AbstractStatusChangingIdAndCargoDictionary<TKey, TValue> : AbstractIdAndCargoDictionary<TKey, TValue>
    {
        protected AbstractStatusChangingIdAndCargoDictionary()
        {
        }

        /// <summary>
        /// Filling the list here leaves IsChanged false.
        /// </summary>
        protected AbstractStatusChangingIdAndCargoDictionary(ICollection<KeyValuePair<TKey, TValue>> items)
            : base(items)
        {
        }

        public override TValue this[TKey key]
        {
            get { return base[key]; }
            set
            {
                base[key] = value;
                IsChanged = true;
            }
        }

        public override void Add(TKey key, TValue value)
        {
            base.Add(key, value);
            IsChanged = true;
        }

        /// <summary>
        /// IsChanged is set only when an entry was removed.
        /// </summary>
        public override bool Remove(TKey key)
        {
            var removed = base.Remove(key);
            if (removed)
            {
                IsChanged = true;
            }

            return removed;
        }

        public override void Clear()
        {
            base.Clear();
            IsChanged = true;
        }
    }
}
