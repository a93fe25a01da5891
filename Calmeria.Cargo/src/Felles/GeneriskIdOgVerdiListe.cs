using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// Keyed values with a change flag. Enumerating through IEnumerable&lt;TValue&gt; yields
    /// values, while the public non-generic GetEnumerator yields KeyValuePair entries.
    /// </summary>
    [Serializable]
    public class GeneriskIdOgVerdiListe<TKey, TValue> : IEnumerable<TValue>
    {
        private readonly Dictionary<TKey, TValue> _liste;

        public GeneriskIdOgVerdiListe()
        {
            _liste = new Dictionary<TKey, TValue>();
        }

        public GeneriskIdOgVerdiListe(IDictionary<TKey, TValue> initiellListe)
        {
            // Copies the entries, so later changes to the source dictionary are not seen here. A
            // duplicate-free source is guaranteed by IDictionary.
            _liste = new Dictionary<TKey, TValue>(initiellListe);
        }

        public GeneriskIdOgVerdiListe(GeneriskIdOgVerdiListe<TKey, TValue> liste)
        {
            // Capacity is preset to avoid rehashing. The copy starts with IsChanged false,
            // whatever the source's flag was.
            _liste = new Dictionary<TKey, TValue>(liste.Count);
            // This goes through the public non-generic enumerator, so each item is a KeyValuePair,
            // not a value.
            foreach (KeyValuePair<TKey, TValue> item in liste)
            {
                _liste.Add(item.Key, item.Value);
            }
        }

        #region IEnumerable<TValue> Members

        IEnumerator<TValue> IEnumerable<TValue>.GetEnumerator()
        {
            foreach (var item in _liste)
            {
                yield return item.Value;
            }
        }

        #endregion

        /// <summary>
        /// Exposes the live inner dictionary, so edits made through it bypass IsChanged.
        /// </summary>
        public Dictionary<TKey, TValue> KeyValueDictionary => _liste;

        public override String ToString()
        {
            int size = _liste.Keys.Count;
            int counter = 1;
            var sb = new StringBuilder();
            // Keys are joined with commas and no trailing separator, for example keys 1, 2, 3 give
            // "1,2,3". An empty list gives an empty string.
            foreach (var id in _liste.Keys)
            {
                sb.Append(id.ToString());
                if (counter < size)
                {
                    sb.Append(",");
                }
                counter++;
            }
            return sb.ToString();
        }

        /// <summary>
        /// Legger til et element med angitt nøkkel og verdi i listen.
        /// </summary>
        /// <param name="id">Elementets nøkkel.</param>
        /// <param name="verdi">Elementets verdi.</param>
        public void Add(TKey id, TValue verdi)
        {
            // Throws on a duplicate key. In that case the flag is left unchanged.
            _liste.Add(id, verdi);
            IsChanged = true;
        }

        /// <summary>
        /// Fjerner et element med angitt nøkkel fra listen.
        /// </summary>
        /// <param name="id">Elementets nøkkel.</param>
        public void Remove(TKey id)
        {
            // Marks the list changed even when the key was absent.
            _liste.Remove(id);
            IsChanged = true;
        }

        public bool IsChanged { get; set; }

        public Dictionary<TKey, TValue>.KeyCollection Keys => _liste.Keys;

        /// <summary>
        /// Fjerner alle elementer i listen.
        /// </summary>
        public void Clear()
        {
            // Like Add and Remove, this sets IsChanged.
            _liste.Clear();
            IsChanged = true;
        }

        /// <summary>
        /// Sjekker om et element med angitt verdi exsisterer i listen.
        /// </summary>
        /// <param name="item">Elementets verdi.</param>
        /// <returns>true hvis element med spesifisert verdi finnes.</returns>
        public bool Contains(TValue item)
        {
            // Linear scan over all values.
            return _liste.ContainsValue(item);
        }

        /// <summary>
        /// Angir antall elementer i listen.
        /// </summary>
        public int Count => _liste.Count;

        /// <summary>
        /// Angir hvorvidt listen er skrivebeskyttet.
        /// </summary>
        public bool IsReadOnly => false;

        /// <summary>
        /// Sjekker om et element med angitt nøkkel finnes i listen.
        /// </summary>
        /// <param name="id">nøkkelen som skal undersøkes.</param>
        /// <returns>true hvis nøkkelen finnes.</returns>
        public bool FinnesId(TKey id)
        {
            return _liste.ContainsKey(id);
        }

        public TValue this[TKey id]
        {
            // Throws KeyNotFoundException for an unknown key. The indexer is read-only, so values
            // can be replaced only through Remove and Add.
            get => _liste[id];
        }

        public String GetListAsCSV()
        {
            return ToString();
        }

        public TKey[] IDListe()
        {
            var ar = new TKey[_liste.Keys.Count];
            // Snapshot array of keys, so it is independent of later changes to the list.
            _liste.Keys.CopyTo(ar, 0);
            return ar;
        }

        /// <summary>
        /// Lager en kopi av objektet.
        /// </summary>
        /// <returns>Den nye kopien</returns>
        public GeneriskIdOgVerdiListe<TKey, TValue> Copy()
        {
            return new GeneriskIdOgVerdiListe<TKey, TValue>(this);
        }

        public IEnumerator GetEnumerator()
        {
            return _liste.GetEnumerator();
        }
    }
}
