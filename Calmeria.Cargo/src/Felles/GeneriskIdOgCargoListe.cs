/*
 * Tracks a keyed set of persistable items in three parts: the current existing items by id, a
 * snapshot of the items given at construction, and a keyless list of items added later. Changes
 * are worked out on demand rather than recorded: deleted means snapshot keys missing from the
 * current items, changed means current items whose own IsChanged is true, and new means the added
 * list. IsChanged combines all three. Enumerating as TValue yields existing items and then new
 * ones, while key-based members see only existing items.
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
    public class GeneriskIdOgCargoListe<TKey, TValue> : IDictionary<TKey, TValue>, IEnumerable<TValue>
        where TValue : IPersistable
    {
        #region Initialization
        /// <summary>
        /// Current existing items by id; Remove shrinks it, but no member of this class ever adds
        /// to it after construction.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _liste;
        /// <summary>
        /// Baseline that ListSlettede compares against; only Clear(true) empties it.
        /// </summary>
        private readonly Dictionary<TKey, TValue> _originalListe;
        /// <summary>
        /// Added items are kept without their keys, so the same item can appear twice and none of
        /// them can be looked up by id.
        /// </summary>
        private readonly List<TValue> _nyeListe;

        public GeneriskIdOgCargoListe()
        {
            _liste = new Dictionary<TKey, TValue>();
            _originalListe = new Dictionary<TKey, TValue>();
            _nyeListe = new List<TValue>();
        }

        public GeneriskIdOgCargoListe(IDictionary<TKey, TValue> liste, bool allowAllItems = false)
        {
            // Unless allowAllItems is set, every incoming item must be neither changed nor new, so
            // the snapshot is a clean baseline; the first offending item throws with its id and
            // flags before any field is assigned.
            if (!allowAllItems)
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
            }

            // The entries are copied into two separate dictionaries, so removing a key from _liste
            // leaves the snapshot intact.
            _liste = new Dictionary<TKey, TValue>(liste);
            _originalListe = new Dictionary<TKey, TValue>(liste);
            _nyeListe = new List<TValue>();
        }
        #endregion

        /// <summary>
        /// The live id-to-cargo mapping of the existing items, as GeneriskIdOgCargoListeV2 and
        /// GeneriskIdOgVerdiListe expose theirs; new items are not in it.
        /// </summary>
        public Dictionary<TKey, TValue> KeyValueDictionary => _liste;

        public bool ContainsKey(TKey key)
        {
            return _liste.ContainsKey(key);
        }

        /// <summary>
        /// Key-value enumeration covers only the existing items, not the added ones.
        /// </summary>
        IEnumerator<KeyValuePair<TKey, TValue>> IEnumerable<KeyValuePair<TKey, TValue>>.GetEnumerator()
        {
            return _liste.GetEnumerator();
        }

        public override string ToString()
        {
            int i = _liste.Keys.Count;
            int cnt = 1;
            StringBuilder builder = new StringBuilder();

            // Existing ids are joined by commas, for example ids 1, 2, 3 give "1,2,3"; the comma
            // goes in only while cnt is below the count, so there is no trailing comma.
            foreach (var id in _liste.Keys)
            {
                builder.Append(id.ToString());
                if (cnt < i)
                {
                    builder.Append(",");
                }
                cnt++;
            }

            i = _nyeListe.Count;
            cnt = 1;

            // Added items have no stored key, so each one appends the literal "new" in place of an
            // id.
            foreach (TValue item in _nyeListe)
            {
                builder.Append("new");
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
            // The key argument is never stored. Unless AllowAllItems is set, only items with IsNew
            // true are accepted, and the same item may be added more than once.
            if (!AllowAllItems && !value.IsNew)
            {
                throw new ArgumentException("Only new items can be added", "value");
            }

            _nyeListe.Add(value);
        }

        /// <summary>
        /// Allow changed or new objects to be added
        /// </summary>
        public bool AllowAllItems { get; set; }

        /// <summary>
        /// Removes only from the existing items, so it reports false for anything that was added.
        /// </summary>
        bool IDictionary<TKey, TValue>.Remove(TKey key)
        {
            return _liste.Remove(key);
        }

        public bool TryGetValue(TKey key, out TValue value)
        {
            return _liste.TryGetValue(key, out value);
        }

        TValue IDictionary<TKey, TValue>.this[TKey key]
        {
            // Reads only existing items; a key that is not there throws KeyNotFoundException.
            get { return _liste[key]; }
            set { throw new NotImplementedException(); }
        }

        /// <summary>
        /// Keys and Values reflect only existing items, so their counts can be lower than Count.
        /// </summary>
        public ICollection<TKey> Keys { get { return _liste.Keys; } }

        public ICollection<TValue> Values
        {
            get { return _liste.Values; }
        }

        public bool Remove(TKey id)
        {
            return _liste.Remove(id);
        }

        /// <summary>
        /// Existing items are searched first, and only the first key whose value Equals cargo is
        /// removed. Only when nothing matched there are added items searched, and then every equal
        /// one is removed. The loop runs backwards so that RemoveAt does not shift indices that
        /// have not been visited yet.
        /// </summary>
        public void Remove(TValue cargo)
        {
            var wasRemoved = false;

            var keys = _liste.Keys.Where(k => cargo.Equals(_liste[k])).Take(1).ToList();

            if (keys.Count > 0)
            {
                wasRemoved = true;
                _liste.Remove(keys[0]);
            }

            if (!wasRemoved)
            {
                for (int i = _nyeListe.Count - 1; i >= 0; i--)
                {
                    if (cargo.Equals(_nyeListe[i]))
                    {
                        _nyeListe.RemoveAt(i);
                    }
                }
            }
        }

        #region CheckIfDictionaryIsChanged

        /// <summary>
        /// Starts from a copy of the snapshot and strikes out every key still present in _liste;
        /// what is left has been deleted since construction. Example: snapshot 1,2,3 and current
        /// 1,3 give {2}. The inner Where scans the whole snapshot for each current item.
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

        public Dictionary<TKey, TValue> ListEndrede()
        {
            // Starts from a copy of the current items and drops those whose IsChanged is false, so
            // it relies entirely on each item's own flag. Example: current 1,2 with only item 2
            // flagged gives {2}.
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

        public List<TValue> ListNye()
        {
            // Returns a copy, so changes the caller makes to it do not reach _nyeListe.
            return new List<TValue>(_nyeListe);
        }
        #endregion

        public void Add(KeyValuePair<TKey, TValue> item)
        {
            Add(item.Key, item.Value);
        }

        /// <summary>
        /// The snapshot is kept, so after Clear every original key shows up in ListSlettede and
        /// IsChanged is true whenever the snapshot had items. Clear(true) also empties the
        /// snapshot, and then no deletions are reported.
        /// </summary>
        public void Clear()
        {
            _liste.Clear();
            _nyeListe.Clear();
        }

        public void Clear(bool includeOriginal)
        {
            this.Clear();
            if (includeOriginal)
            {
                _originalListe.Clear();
            }
        }

        public bool Contains(KeyValuePair<TKey, TValue> item)
        {
            throw new NotImplementedException();
        }

        public void CopyTo(KeyValuePair<TKey, TValue>[] array, int arrayIndex)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// The value in the pair is ignored; removal is by key and affects only existing items.
        /// </summary>
        public bool Remove(KeyValuePair<TKey, TValue> item)
        {
            return this.Remove(item.Key);
        }

        /// <summary>
        /// Existing plus added items. Example: 3 existing and 2 added give 5, while Keys still
        /// holds 3.
        /// </summary>
        public int Count
        {
            get { return _liste.Count + _nyeListe.Count; }
        }

        public bool IsReadOnly
        {
            get { return false; }
        }

        public bool IsChanged
        {
            // Rebuilds the changed, new and deleted collections on every call. Evaluation stops at
            // the first one that is non-empty.
            get { return (ListEndrede().Count > 0 || ListNye().Count > 0 || ListSlettede().Count > 0); }
        }

        #region Bekvemmelighetsmetoder

        /// <summary>
        /// Like ContainsKey, this checks only existing items.
        /// </summary>
        public bool FinnesId(TKey id)
        {
            return _liste.ContainsKey(id);
        }

        /// <summary>
        /// Current content of the list
        /// </summary>
        /// <param name="id">ID of T value</param>
        /// <returns></returns>
        public TValue this[TKey id]
        {
            get
            {
                return _liste[id];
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
            // Holds only the ids of existing items, in the order of _liste.Keys.
            TKey[] retListe = new TKey[_liste.Keys.Count];
            _liste.Keys.CopyTo(retListe, 0);
            return retListe;
        }
        #endregion

        public IEnumerator<TValue> GetEnumerator()
        {
            // Copies both parts into a new list before returning its enumerator. Existing items
            // come first, then added ones. Because the copy is taken up front, the collection can
            // be modified during the loop without invalidating it.
            var list = new List<TValue>(_liste.Count + _nyeListe.Count);

            foreach (var pair in _liste)
            {
                list.Add(pair.Value);
            }

            foreach (var cargo in _nyeListe)
            {
                list.Add(cargo);
            }

            return list.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Filter the existing list to only return a new with the specified ids
        /// </summary>
        /// <param name="list">List of ids to return</param>
        /// <returns>A new dictionary with the filtered ids</returns>
        public Dictionary<TKey, TValue> Filter(List<TKey> list)
        {
            var retList = new Dictionary<TKey, TValue>();
            // Only existing items are matched, and ids in the list that are not present are
            // skipped. list.Contains is a linear search run once for each key.
            foreach (var i in _liste.Keys.Where(key => list.Contains(key)))
            {
                var cargo = _liste[i];
                retList.Add(i, cargo);
            }
            return retList;
        }
    }
}
