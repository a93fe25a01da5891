/*
 * Keeps a keyed set of persistable items as current existing items, a snapshot taken at
 * construction, and added items stored by their keys. Deletions, edits and additions are derived
 * on demand from these parts, the same way as in the listing methods. ContainsKey, Remove(id), the
 * public indexer and ToString see both existing and added items. Keys, Values, TryGetValue, the
 * explicit indexer, FinnesId and IDListe see only existing items. Enumeration is lazy and yields
 * existing items before added ones.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// Generic list of id-cargo pairs (ordered).
    /// Read the remarks in the class of GeneriskCargoListe
    /// </summary>
    [Serializable]
    public class GeneriskIdOgCargoListeV2<TKey, TValue> : IDictionary<TKey, TValue>, IEnumerable<TValue>
        where TValue : IPersistable
    {
        #region Initialization
        private readonly Dictionary<TKey, TValue> _liste;
        private readonly Dictionary<TKey, TValue> _originalListe;
        /// <summary>
        /// Added items by key. A duplicate key among added items makes Add throw, but a key that is
        /// also in _liste is not checked.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _nyeListe;

        public GeneriskIdOgCargoListeV2()
        {
            _liste = new Dictionary<TKey, TValue>();
            _originalListe = new Dictionary<TKey, TValue>();
            _nyeListe = new Dictionary<TKey, TValue>();
        }

        /// <summary>
        /// Every incoming item must be neither changed nor new; the first offending item throws
        /// before any field is assigned.
        /// </summary>
        public GeneriskIdOgCargoListeV2(IDictionary<TKey, TValue> liste)
        {
            foreach (var pair in liste)
            {
                if (pair.Value.IsChanged || pair.Value.IsNew)
                {
                    throw new ArgumentException(
                        string.Format(
                            "No items passed into the CTOR can have IsNew or IsChanged set to true. Item ID={0}, IsChanged={1}, IsNew={2}",
                            pair.Key, pair.Value.IsChanged, pair.Value.IsNew));
                }
            }

            // The entries are copied into two separate dictionaries, so removals from _liste leave
            // the snapshot intact.
            _liste = new Dictionary<TKey, TValue>(liste);
            _originalListe = new Dictionary<TKey, TValue>(liste);
            _nyeListe = new Dictionary<TKey, TValue>();
        }
        #endregion

        /// <summary>
        /// Returnerer den underliggende dictionary med nøkkel-verdi-par
        /// </summary>
        public Dictionary<TKey, TValue> KeyValueDictionary
        {
            get { return _liste; }
        }

        public bool ContainsKey(TKey key)
        {
            // Checks both parts, so it can be true where TryGetValue and FinnesId report nothing.
            return _liste.ContainsKey(key) || _nyeListe.ContainsKey(key);
        }

        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return _liste.GetEnumerator();
        }

        public override string ToString()
        {
            int i = _liste.Keys.Count;
            int cnt = 1;
            StringBuilder builder = new StringBuilder();

            foreach (var id in _liste.Keys)
            {
                builder.Append(id.ToString());
                if (cnt < i)
                {
                    builder.Append(",");
                }
                cnt++;
            }

            // A separating comma is added only when both lists have items. Example: existing 1,2
            // and new 9 give "1,2,9".
            i = _nyeListe.Count;
            // The comma between the two parts is needed because each loop omits its own trailing
            // comma.
            if (i > 0 && _liste.Count > 0)
            {
                builder.Append(",");
            }
            cnt = 1;

            foreach (TKey key in _nyeListe.Keys)
            {
                builder.Append(key.ToString());
                if (cnt < i)
                {
                    builder.Append(",");
                }
                cnt++;
            }

            return builder.ToString();
        }

        public void Add(TKey key, TValue value)
        {
            // No IsNew or IsChanged check is made here. If the key already exists in _liste,
            // ToString lists it twice and the indexer returns the existing item.
            _nyeListe.Add(key, value);
        }

        bool IDictionary<TKey, TValue>.Remove(TKey key)
        {
            // Reaches only existing items, unlike the public Remove(TKey), which also tries added
            // ones.
            return _liste.Remove(key);
        }

        /// <summary>
        /// Avoid using this method!
        /// This class is not finished implementing the dictionary interface.
        /// It only checks the existing items, not the new.
        /// </summary>
        public bool TryGetValue(TKey key, out TValue value)
        {
            return _liste.TryGetValue(key, out value);
        }

        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            get { return _liste[key]; }
            set { throw new NotImplementedException(); }
        }

        public ICollection<TKey> Keys { get { return _liste.Keys; } }

        public ICollection<TValue> Values
        {
            get { return _liste.Values; }
        }

        public bool Remove(TKey id)
        {
            // Short-circuits, so added items are tried only when the key is not among the existing
            // ones. Returns true if either part lost an entry.
            return _liste.Remove(id) || _nyeListe.Remove(id);
        }

        public bool Remove(TValue cargo)
        {
            var wasRemoved = false;

            // ContainsValue uses the default equality comparer. Every key whose value Equals cargo
            // is removed, and the added items are searched only when no existing item matched.
            // Keys are collected with ToList first, because removing while enumerating a
            // Dictionary throws.
            if (_liste.ContainsValue(cargo))
            {
                var keys = _liste.Where(pair => pair.Value.Equals(cargo)).Select(pair => pair.Key).ToList();
                foreach (var key in keys)
                {
                    _liste.Remove(key);
                }

                wasRemoved = true;
            }
            else if (_nyeListe.ContainsValue(cargo)) 
            {
                var keys = _nyeListe.Where(pair => pair.Value.Equals(cargo)).Select(pair => pair.Key).ToList();
                foreach (var key in keys)
                {
                    _nyeListe.Remove(key);
                }

                wasRemoved = true;
            }

            return wasRemoved;
        }

        #region CheckIfDictionaryIsChanged

        /// <summary>
        /// Snapshot keys no longer in _liste. Example: snapshot 4,5 and current 5 give {4}.
        /// </summary>
        public Dictionary<TKey, TValue> ListSlettede()
        {
            Dictionary<TKey, TValue> _slettedeListe = new Dictionary<TKey, TValue>(_originalListe);
            foreach (var current in _liste)
            {
                foreach (var o in _originalListe.Where(v1 => current.Key.Equals(v1.Key)))
                {
                    _slettedeListe.Remove(o.Key);
                }

            }
            return _slettedeListe; ;
        }

        /// <summary>
        /// Current items whose own IsChanged flag is true; items with the flag off are dropped from
        /// the copy.
        /// </summary>
        public Dictionary<TKey, TValue> ListEndrede()
        {
            Dictionary<TKey, TValue> _endredeListe = new Dictionary<TKey, TValue>(_liste);
            foreach (var pair in _liste)
            {
                if (!pair.Value.IsChanged)
                {
                    _endredeListe.Remove(pair.Key);
                }
            }

            return _endredeListe;
        }

        public Dictionary<TKey, TValue> ListNye()
        {
            // Returns a copy keyed like _nyeListe, so the caller cannot change the stored items
            // through it.
            return new Dictionary<TKey, TValue>(_nyeListe);
        }
        #endregion

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        public void Clear()
        {
            // Keys are copied first because each Remove changes _liste, which must not happen
            // while _liste is being enumerated. The snapshot stays, so afterwards every original
            // key is reported by ListSlettede.
            var list = new List<TKey>();
            foreach (var pair in _liste)
            {
                list.Add(pair.Key);
            }

            foreach (var key in list)
            {
                Remove(key);
            }
            
            _nyeListe.Clear();
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            // Removal is by key only and can hit either part.
            return this.Remove(item.Key);
        }

        public int Count
        {
            // Counts existing plus added items, while Keys and Values count existing ones only.
            get { return _liste.Count + _nyeListe.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsChanged
        {
            get { return (ListEndrede().Count > 0 || ListNye().Count > 0 || ListSlettede().Count > 0); }
        }

        #region Bekvemmelighetsmetoder

        public bool FinnesId(TKey id)
        {
            // Existing items only, whereas ContainsKey also checks added items.
            return _liste.ContainsKey(id);
        }

        /// <summary>
        /// Current content of the list, including the new items
        /// </summary>
        /// <param name="id">ID of T value</param>
        /// <returns></returns>
        public TValue this[TKey id]
        {
            get
            {
                // Existing items take precedence. A key found in neither part throws
                // KeyNotFoundException from _nyeListe.
                if (_liste.ContainsKey(id))
                {
                    return _liste[id];
                }

                return _nyeListe[id];
            }
        }

        /// <summary>
        /// Returns a csv list with the ID of elements
        /// </summary>
        /// <returns>Example: Cargo1ID,Cargo2ID,Cargo3ID</returns>
        public string GetListAsCSV()
        {
            return this.ToString();
        }

        /// <summary>
        /// Returns an array with the contained ids
        /// </summary>
        /// <returns>Array of ids</returns>
        public TKey[] IDListe()
        {
            // Ids of existing items only; added keys are left out.
            TKey[] retListe = new TKey[_liste.Keys.Count];
            _liste.Keys.CopyTo(retListe, 0);
            return retListe;
        }
        #endregion

        public IEnumerator<TValue> GetEnumerator()
        {
            // Lazy iterator over both parts in turn, existing items first. Changing either
            // dictionary before the loop ends throws InvalidOperationException.
            foreach (var entry in _liste.Values)
            {
                yield return entry;
            }
            foreach (var entry in _nyeListe.Values)
            {
                yield return entry;
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
