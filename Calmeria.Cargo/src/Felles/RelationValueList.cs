/*
 * Stores a list of triples that all share one main id, pairing it with other ids and values, and
 * tracks persistence state through IsNew and IsChanged. The main id comes from one of three
 * places: a constructor argument, the first triple of a source sequence, or the first triple added
 * while it is still unset. After that, Add rejects any triple with a different main id. Setting ID
 * rewrites the main id of every stored triple. GetChanges compares this list with an earlier one
 * to yield added and removed triples, and both GetAuditChanges overloads turn those into audit log
 * entries under one list key.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    public class RelationValueList<TMainID, TOtherID, TValue> : IList<Triple<TMainID, TOtherID, TValue>>, IPersistable
    {
        #region private members
        private TMainID _id;
        /// <summary>
        /// Sentinel meaning "main id not set" when TMainID is int or long. IsMainIdSet compares
        /// against it, so a real main id of -1 is treated as unset.
        /// </summary>
        private const int DefaultIntegralId = -1;
        #endregion
        private readonly List<Triple<TMainID, TOtherID, TValue>> _list = new List<Triple<TMainID, TOtherID, TValue>>();

        /// <summary>
        /// Starts with no main id: -1 for int or long, otherwise the type's default. The first
        /// added triple then supplies the id.
        /// </summary>
        public RelationValueList()
        {
            IsNew = true;
            IsChanged = false;
            SetDefaultMainID();
        }

        /// <summary>
        /// Fixes the main id up front, so Add only accepts triples whose First equals it. For int
        /// or long, passing -1 leaves the id counted as unset.
        /// </summary>
        public RelationValueList(TMainID mainID)
        {
            IsNew = true;
            IsChanged = false;
            _id = mainID;
        }

        /// <summary>
        /// Initializes a new instance of the RelationValueList class based on a sequence of triples.
        /// </summary>
        /// <param name="list">The values to copy into a new list.</param>
        public RelationValueList(IEnumerable<Triple<TMainID, TOtherID, TValue>> list)
        {
            // If the sequence is empty, the main id stays at its unset default.
            SetDefaultMainID();
            bool b = true;
            foreach (var triple in list)
            {
                if (b)
                {
                    // Taking the first triple's main id before adding means every later triple
                    // must match it, or Add throws ArgumentException.
                    _id = triple.First; // This should only be done once
                    b = false;
                }
                Add(triple.First, triple.Second, triple.Third);
            }
            // Add marks the list changed, so both flags are reset afterwards. A list built from
            // existing triples therefore counts as not new and unmodified.
            IsChanged = false;
            IsNew = false;
        }

        #region properties

        /// <summary>
        /// Main.ID
        /// </summary>
        public TMainID ID
        {
            get { return _id; }
            set
            {
                // Rewriting the main id does not set IsChanged. Each triple holds its main id in
                // First, so the triples are rebuilt with the new id.
                _id = value;
                // ToList materializes the rebuilt triples before Clear runs. A lazy Select would
                // otherwise enumerate the already emptied list.
                var updated =
                    _list.Select(triple => new Triple<TMainID, TOtherID, TValue>(_id, triple.Second, triple.Third)).ToList();
                _list.Clear();
                foreach (var triple in updated)
                {
                    _list.Add(triple);
                }
            }
        }

        public bool IsNew { get; set; }

        /// <summary>
        /// Use this to check if any of the values has changed.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Determine if this list is read only or not.
        /// </summary>
        public bool IsReadOnly
        {
            get { return false; }
        

        
            }
        /// <summary>
        /// Returns the number of elements in the list.
        /// </summary>
        public int Count { get { return _list.Count; } }

        Triple<TMainID, TOtherID, TValue> IList<Triple<TMainID, TOtherID, TValue>>.this[int index]
        {
            get
            {
                return _list[index];
            }
            set
            {
                _list[index] = value;
                // Replacing an item through the interface indexer marks the list changed. The
                // public indexer below only reads.
                IsChanged = true;
            }
        }

        /// <summary>
        /// Return the Triple at the index.
        /// </summary>
        /// <param name="index"></param>
        /// <returns></returns>
        public Triple<TMainID, TOtherID, TValue> this[int index]
        {
            get { return _list[index]; }
        }

        #endregion

        /// <summary>
        /// Gives int and long the -1 sentinel, and other value types keep default(TMainID). For
        /// reference types, _id is still null when the constructors call this, so it stays null.
        /// </summary>
        private void SetDefaultMainID()
        {
            if (typeof (TMainID).IsValueType)
            {
                if (typeof (TMainID) == typeof (int))
                {
                    _id = (TMainID) (object) DefaultIntegralId;
                }
                else
                {
                    if (typeof (TMainID) == typeof (long))
                    {
                        _id = (TMainID) (object) System.Convert.ToInt64(DefaultIntegralId);
                    }
                }
            }
            else
            {
                if (object.Equals(_id, default(TMainID)))
                {
                    _id = default(TMainID);
                }
                else
                {
                    throw new NotSupportedException(
                        "RelationValueList<TMainID, TOtherID only supports TMainID that are Int, Long, String or nullable.");
                }
            }
        }

        #region IList<T> members


        // Implementation notes:
        // There are two types of add:
        // 1. before the RelationValueList has been attached, at this point we don't know what the main id is so this is not known, but the changed bit is set
        // 2. an the RelationValueList has a main id and the added item must have the same main id

        /// <summary>
        /// Add a value to this list.
        /// </summary>
        /// <param name="item"></param>
        /// <exception cref="ArgumentException">The main id must be the same across all items in the list.</exception>
        public void Add(Triple<TMainID, TOtherID, TValue> item)
        {
            // Set the _id, this is only done once per instance of a list.
            if ((_list.Count == 0) && !IsMainIdSet)
            {
                // Example: a new list with int ids has _id = -1, so Add of (5, a, x) adopts 5, and
                // a later Add of (6, b, y) throws. Clear does not reset _id, so 5 stays required
                // afterwards. On an empty list, value types other than int or long make
                // IsMainIdSet throw NotSupportedException here.
                _id = item.First;
            }
            if (typeof(TMainID).IsValueType)
            {
                // Value types are compared with Equals on the id. A mismatch raises
                // ArgumentException quoting both ids.
                if (item.First.Equals(_id))
                {
                    _list.Add(item);
                    IsChanged = true;
                    return;
                }
                throw new ArgumentException(
                    string.Format(
                        "mainID must be the same for all items added to this list. Expected mainID='{0}', received mainID='{1}'",
                        _id, item.First));
            }
            // We are dealing with a reference type of possibly null
            if (object.Equals(_id, default(TMainID)))
            {
                // While the main id is null, only a triple whose main id is also null is accepted.
                if (object.Equals(item.First, default(TMainID)))
                {
                    _list.Add(item);
                    IsChanged = true;
                    return;
                }
                throw new ArgumentException(
                    string.Format(
                        "mainID must be the same for all items added to this list. Expected mainID='null', received mainID='{0}'",
                        item.First));
            }

            // Reached only with a non-null main id, which the triple's First must equal.
            if (item.First.Equals(_id))
            {
                _list.Add(item);
                IsChanged = true;
                return;
            }
            throw new ArgumentException(
                string.Format(
                    "mainID must be the same for all items added to this list. Expected mainID='{0}', received mainID='{1}'",
                    _id, item.First));
        }

        /// <summary>
        /// Wraps the three parts in a Triple and applies the same main id check.
        /// </summary>
        public void Add(TMainID mainID, TOtherID otherID, TValue value)
        {
            Add(new Triple<TMainID, TOtherID, TValue>(mainID, otherID, value));
        }

        public IEnumerator<Triple<TMainID, TOtherID, TValue>> GetEnumerator()
        {
            return _list.GetEnumerator();
        }

        public void CopyTo(Triple<TMainID, TOtherID, TValue>[] array, int arrayIndex)
        {
            _list.CopyTo(array, arrayIndex);
        }

        /// <summary>
        /// IsChanged is set only when a matching triple was actually removed. Removing an absent
        /// item leaves the flags alone.
        /// </summary>
        public bool Remove(Triple<TMainID, TOtherID, TValue> triple)
        {
            bool result = _list.Remove(triple);
            if (result)
                IsChanged = true;
            return result;
        }

        public void Insert(int index, Triple<TMainID, TOtherID, TValue> item)
        {
            _list.Insert(index, item);
            IsChanged = true;
        }

        /// <summary>
        /// Removes the element at the specified index of this list.
        /// </summary>
        /// <param name="index"></param>
        public void RemoveAt(int index)
        {
            _list.RemoveAt(index);
            IsChanged = true;
        }

        /// <summary>
        /// Removes all elements from this list.
        /// </summary>
        public void Clear()
        {
            // Clearing an empty list leaves IsChanged as it was. The main id is kept, so later
            // adds must still match it.
            if (_list.Count > 0)
                IsChanged = true;
            _list.Clear();
        }

        public bool Contains(Triple<TMainID, TOtherID, TValue> item)
        {
            return _list.Contains(item);
        }

        public int IndexOf(Triple<TMainID, TOtherID, TValue> triple)
        {
            return _list.IndexOf(triple);
        }

        #endregion

        #region IEnumerable<T> members

        /// <summary>
        /// Returns an enumerator that iterates through the list.
        /// </summary>
        /// <returns>An enumerator for this list.</returns>
        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Creates a new list with the same members without cloning the contents.
        /// </summary>
        /// <returns></returns>
        public RelationValueList<TMainID, TOtherID, TValue> Copy()
        {
            // The copy goes through the sequence constructor. It takes its main id from the first
            // triple (unset if this list is empty) and starts with IsNew and IsChanged both false.
            return new RelationValueList<TMainID, TOtherID, TValue>(this);
        }

        #endregion

        /// <summary>
        /// Reports whether a real main id exists: for int or long, any value but -1; for reference
        /// types, non-null. Other value types throw NotSupportedException.
        /// </summary>
        public bool IsMainIdSet
        {
            get
            {
                if (typeof (TMainID).IsValueType)
                {
                    if (typeof (TMainID) == typeof (int))
                    {
                        return Convert.ToInt32(_id) != DefaultIntegralId;
                    }
                    if (typeof (TMainID) == typeof (long))
                    {
                        return Convert.ToInt64(_id) != DefaultIntegralId;
                    }
                    throw new NotSupportedException("Only supports MainID's that are a int, long or a reference type.");
                }
                return !object.Equals(_id, default(TMainID));
            }
        }


        /// <summary>
        /// Returns (added, removed). Added holds triples in this list but not in original, and
        /// removed holds triples in original but not here. Triples are matched on all three
        /// components, so a changed value shows as one removal plus one addition. Example: original
        /// {(1,A,x),(1,B,y)} and this {(1,A,x),(1,B,z)} give added {(1,B,z)} and removed {(1,B,y)}.
        /// </summary>
        public ValueTuple<IEnumerable<Triple<TMainID, TOtherID, TValue>>, IEnumerable<Triple<TMainID, TOtherID, TValue>>> GetChanges(
            RelationValueList<TMainID, TOtherID, TValue> original)
        {
            // ToDictionary throws ArgumentException if either list holds two triples with
            // identical components.
            System.Collections.Generic.Dictionary<ValueTuple<TMainID, TOtherID, TValue>, Triple<TMainID, TOtherID, TValue>>
                originalDict =
                original.ToDictionary(x => new ValueTuple<TMainID, TOtherID, TValue>(x.First, x.Second, x.Third), x => x);
            System.Collections.Generic.Dictionary<ValueTuple<TMainID, TOtherID, TValue>, Triple<TMainID, TOtherID, TValue>>
                changedDict =
                this.ToDictionary(x => new ValueTuple<TMainID, TOtherID, TValue>(x.First, x.Second, x.Third), x => x);


            // Except and Select are deferred, so both sequences are computed from these
            // dictionaries only when enumerated.
            var itemsToDelete = originalDict.Keys.Except(changedDict.Keys).Select(x => originalDict[x]);

            var addedItems = changedDict.Keys.Except(originalDict.Keys).Select(x => changedDict[x]);
            return new ValueTuple<IEnumerable<Triple<TMainID, TOtherID, TValue>>, IEnumerable<Triple<TMainID, TOtherID, TValue>>>
                (
                    addedItems,
                    itemsToDelete
                );
        }

        public
            Dictionary
                <AuditLogDataKey, List<AuditLogCargoData>>
            GetAuditChanges(
                AuditLogDataKey listPrefixKey,
                AuditLogDataKey TMainIdName,
                AuditLogDataKey TOtherIdName,
                AuditLogDataKey TValueName,
                RelationValueList<TMainID, TOtherID, TValue> original
            )
        {
            var changes = GetChanges(original);

            var addedItems = changes.Item1;
            var removedItems = changes.Item2;

            // The prefix key is present from the start so both loops can append to its list.
            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> auditData = new Dictionary
                <AuditLogDataKey, List<AuditLogCargoData>>
            {{listPrefixKey, new List<AuditLogCargoData>()}};

            // One running counter numbers the added entries 1..n and continues into the removed
            // entries, so each entry in the list gets a distinct number.
            int countXString = 0;
            foreach (var addedItem in addedItems)
            {
                countXString++;
                // Added triples record each field as a new value with a null old value. The main
                // id goes to the AuditLogCargoDataRaw constructor, and the other id and value
                // follow.
                AuditLogCargoDataRaw auditCargo = new AuditLogCargoDataRaw(
                    new AuditLogDataObject(TMainIdName, null, addedItem.First),
                    countXString);
                auditCargo.Add(new AuditLogDataObject(TOtherIdName, null, addedItem.Second));
                auditCargo.Add(new AuditLogDataObject(TValueName, null, addedItem.Third));
                auditData[listPrefixKey].Add(auditCargo);
            }

            foreach (var removedItem in removedItems)
            {
                countXString++;
                // Removed triples are the mirror case: old value set, new value null.
                AuditLogCargoDataRaw auditCargo = new AuditLogCargoDataRaw(
                    new AuditLogDataObject(TMainIdName, removedItem.First, null),
                    countXString);
                auditCargo.Add(new AuditLogDataObject(TOtherIdName, removedItem.Second, null));
                auditCargo.Add(new AuditLogDataObject(TValueName, removedItem.Third, null));
                auditData[listPrefixKey].Add(auditCargo);
            }

            // With no changes, the method returns an empty dictionary instead of the prefix key
            // with an empty list.
            if (auditData[listPrefixKey].Count == 0)
            {
                auditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
            }
            return auditData;
        }

        /// <summary>
        /// Works like the overload above, but each entry's fields come from GetAuditFields. That
        /// helper leaves out id parts whose key is AuditLogDataKey.NONE and adds extra fields
        /// computed from extraData. extraData must hold an entry for the other id of every added
        /// and removed triple, or the lookup throws KeyNotFoundException.
        /// </summary>
        public
            Dictionary
                <AuditLogDataKey, List<AuditLogCargoData>>
            GetAuditChanges<TExtraData>(
                AuditLogDataKey listPrefixKey,
                AuditLogDataKey TMainIdName,
                AuditLogDataKey TOtherIdName,
                AuditLogDataKey TValueName,
                RelationValueList<TMainID, TOtherID, TValue> original,
                Dictionary<TOtherID, TExtraData> extraData,
                params Pair<AuditLogDataKey, Func<TExtraData, object>>[] extraFields
            )
        {
            var changes = GetChanges(original);
            var addedItems = changes.Item1;
            var removedItems = changes.Item2;

            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> auditData = new Dictionary
                <AuditLogDataKey, List<AuditLogCargoData>>
            {{listPrefixKey, new List<AuditLogCargoData>()}};

            int countXString = 0;
            foreach (var addedItem in addedItems)
            {
                countXString++;
                var fields = GetAuditFields<TExtraData>(addedItem, TMainIdName, TOtherIdName, TValueName, extraFields, extraData);
                // Entries start empty here. Every field, including the main id when requested, is
                // added from the list GetAuditFields returns.
                AuditLogCargoDataRaw auditCargo = new AuditLogCargoDataRaw(countXString);
                foreach (var item in fields)
                {
                    var k = item.Item1;
                    var v = item.Item2;
                    auditCargo.Add(new AuditLogDataObject(k, null, v));
                }
                auditData[listPrefixKey].Add(auditCargo);
            }

            foreach (var removedItem in removedItems)
            {
                countXString++;
                var fields = GetAuditFields<TExtraData>(removedItem, TMainIdName, TOtherIdName, TValueName, extraFields, extraData);
                AuditLogCargoDataRaw auditCargo = new AuditLogCargoDataRaw(countXString);
                foreach (var item in fields)
                {
                    var k = item.Item1;
                    var v = item.Item2;
                    // Removed fields go in as old values with a null new value, matching the first
                    // overload.
                    auditCargo.Add(new AuditLogDataObject(k, v, null));
                }
                auditData[listPrefixKey].Add(auditCargo);
            }

            if (auditData[listPrefixKey].Count == 0)
            {
                auditData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
            }
            return auditData;
        }

        /// <summary>
        /// Builds the ordered field list for one triple. Main id, other id and value come first,
        /// each unless its key is NONE. Then comes one field per extraFields pair, in array order,
        /// from applying its function to extraData[item.Second].
        /// </summary>
        private static List<Tuple<AuditLogDataKey, object>> GetAuditFields<TExtraData>(Triple<TMainID, TOtherID, TValue> item,
            AuditLogDataKey TMainIdName, AuditLogDataKey TOtherIdName, AuditLogDataKey TValueName,
            Pair<AuditLogDataKey, Func<TExtraData, object>>[] extraFields, Dictionary<TOtherID, TExtraData> extraData)
        {
            var list = new List<Tuple<AuditLogDataKey, object>>();
            if (TMainIdName != AuditLogDataKey.NONE)
            {
                list.Add(new Tuple<AuditLogDataKey, object>(TMainIdName, item.First));
            }
            if (TOtherIdName != AuditLogDataKey.NONE)
            {
                list.Add(new Tuple<AuditLogDataKey, object>(TOtherIdName, item.Second));
            }
            if (TValueName != AuditLogDataKey.NONE)
            {
                list.Add(new Tuple<AuditLogDataKey, object>(TValueName, item.Third));
            }
            foreach (var extraField in extraFields)
            {
                list.Add(new Tuple<AuditLogDataKey, object>(extraField.First, extraField.Second(extraData[item.Second])));
            }

            return list;
        }
    }
}
