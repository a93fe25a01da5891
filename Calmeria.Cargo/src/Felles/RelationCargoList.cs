/*
 * A persistable item list with a list-level dirty flag: Add, Insert, the index setter, RemoveAt,
 * and Remove or Clear when they take something out all set _isChanged. IsChanged also reports true
 * when any contained item reports IsChanged. The enumerable constructor fills the list through Add
 * and then resets the flag, so a loaded list starts clean and not new. Copy reuses that
 * constructor.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    public class RelationCargoList<TCargo> : IList<TCargo> where TCargo : IPersistable
    {
        public bool IsReadOnly
        {
            get
            {
                return false;
            }
        }

        /// <summary>
        /// Set by mutating calls and cleared only in the constructors; Sort does not set it.
        /// </summary>
        private bool _isChanged;
        public bool IsChanged
        {
            get
            {
                // Stops at the first changed item.
                bool childChanged = false;
                foreach (TCargo cargo in _list)
                {
                    if (cargo.IsChanged)
                    {
                        childChanged = true;
                        break;
                    }
                }
                return _isChanged || childChanged; 
            }
        }

        public int IndexOf(TCargo item)
        {
            return _list.IndexOf(item);
        }

        public void Insert(int index, TCargo item)
        {
            _list.Insert(index, item);
            _isChanged = true;
        }

        private readonly List<TCargo> _list = new List<TCargo>();

        public RelationCargoList()
        {
            // A list built empty counts as new and unchanged.
            IsNew = true;
            _isChanged = false;
        }

        public RelationCargoList(IEnumerable<TCargo> list)
        {
            foreach (TCargo cargo in list)
            {
                Add(cargo);
            }
            // Reset after the loop because each Add sets the flag. IsNew is false even for an
            // empty source.
            _isChanged = false;
            IsNew = false;
        }

        public void Add(TCargo item)
        {
            _list.Add(item);
            _isChanged = true;
        }

        public TCargo this[int index]
        {
            get
            {
                return _list[index];
            }
            // The setter replaces the item already at index; Count stays the same.
            set
            {
                // Marks the list changed even when the same item is stored again.
                _list[index] = value;
                _isChanged = true;
            }
        }

        public IEnumerator<TCargo> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public bool Contains(TCargo item)
        {
            return _list.Contains(item);
        }

        public bool Remove(TCargo item)
        {
            var wasRemoved = _list.Remove(item);
            if (wasRemoved)
            {
                _isChanged = true;
            }
            return wasRemoved;
        }

        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
            // An out-of-range index throws from List.RemoveAt before the flag is set.
            _isChanged = true;            
        }

        public void Clear()
        {
            // Clearing an already empty list leaves the flag as it was.
            if (_list.Count > 0)
            {
                _isChanged = true;
            }
            _list.Clear();
        }

        public int Count
        {
            get
            {
                return _list.Count;
            }
        }

        public bool IsNew { get; set; }

        global::System.Collections.IEnumerator global::System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Makes a copy of the list.
        /// </summary>
        /// <returns>A new object wich contains all the items in the original list</returns>
        public RelationCargoList<TCargo> Copy()
        {
            // The copy starts clean and not new, whatever the source's flags; items are shared,
            // not cloned.
            return new RelationCargoList<TCargo>(this);
        }

        public void CopyTo(TCargo[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        public TCargo Find(Predicate<TCargo> predicate)
        {
            // Returns default(TCargo) when no item matches.
            return _list.Find(predicate);
        }

        public void Sort(Comparison<TCargo> comparison)
        {
            // Reorders the items in place without setting _isChanged.
            _list.Sort(comparison);
        }
    }
}
