/*
 * Keeps a list of (main id, other id) pairs that all share one main id, tracks whether the list is
 * new or has been edited, and turns the difference against an earlier list into audit-log entries.
 * Add checks each pair's main id against the stored one, so the id must be set by a constructor or
 * by the ID setter before such pairs are added. GetChanges compares this list with an original as
 * sets of pairs. Both GetAuditChanges overloads number the added pairs first and the removed pairs
 * after, storing added values as current and removed values as original.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// Serializable collection of pairs in which Add rejects any pair whose First differs from the
    /// list's main id.
    /// </summary>
    [Serializable()]
    public class RelationList<TMainId, TOtherId> : IEnumerable<Pair<TMainId,TOtherId>>
    {
        /// <summary>
        /// Main id shared by the pairs. For int and long, -1 marks it as unset, and for reference
        /// types null does, as IsMainIdSet reads it.
        /// </summary>
        private TMainId _id;
        private readonly List<Pair<TMainId, TOtherId>> _list = new List<Pair<TMainId,TOtherId>>();
        /// <summary>
        /// Empty new list with the unset id. Because Add compares against that id, an int list
        /// built this way accepts only mainId -1 until ID is assigned.
        /// </summary>
        public RelationList()
        {
            IsNew = true;
            IsChanged = false;
            SetDefaultMainId();
        }

        /// <summary>
        /// Empty new list bound to mainId. It skips SetDefaultMainId, so Add then accepts only this
        /// id.
        /// </summary>
        public RelationList(TMainId mainId)
        {
            _id = mainId;
            IsNew = true;
            IsChanged = false;
        }

        /// <summary>
        /// Loads existing pairs, taking the main id from the first pair and passing each pair
        /// through Add, which throws if a later pair has another First. An empty input keeps the
        /// unset id.
        /// </summary>
        public RelationList(IEnumerable<Pair<TMainId, TOtherId>> list)
        {
            var isFirst = true;
            SetDefaultMainId();
            foreach (var item in list)
            {
                if (isFirst)
                {
                    this._id = item.First;
                    isFirst = false;
                }

                Add(item.First, item.Second);
            }

            // Resets the flags set by Add so that loaded data counts as unchanged and not new.
            this.IsChanged = false;
            this.IsNew = false;
        }

        /// <summary>
        /// Sets the unset marker: -1 for int, -1L for long and null for reference types. Other
        /// value types, including an empty nullable, keep their default. Both callers run it while
        /// _id still holds its default, so the reference-type check passes.
        /// </summary>
        private void SetDefaultMainId()
        {
            if (typeof(TMainId).IsValueType)
            {
                // _id holds its default 0 here, and boxing it gives an int only when TMainId is
                // int.
                if (_id is int)
                {
                    _id = (TMainId)(object)-1;
                }
                else if (_id is long)
                {
                    _id = (TMainId)(object)System.Convert.ToInt64(-1);
                }
            }
            else
            {
                if (Object.Equals(this._id, default(TMainId)) || _id == null)
                {
                    _id = default(TMainId);
                }
                else throw new NotSupportedException("RelationList<TMainID, TOtherID only supports TMainID that are Int, Long, String or nullable.");
            }
        }
        
        public TMainId ID
        {
            get { return _id; } 
            // Rebuilds every stored pair with the new id and keeps their order. For example,
            // (-1,a),(-1,b) become (5,a),(5,b) when ID is set to 5. IsChanged is not touched.
            set 
            {
                _id = value;
                //Alle listeelementene er nå på den nye _id'en
                var modifiedItems = _list.Select(pair => new Pair<TMainId, TOtherId>(_id, pair.Second)).ToList();
                _list.Clear();
                foreach (var item in modifiedItems)
                {
                    _list.Add(item);
                }
            }
        }

        public bool IsChanged { get; set; }

        /// <summary>
        /// Appends one pair and marks the list changed. Duplicate pairs are not rejected.
        /// </summary>
        public void Add(TMainId mainId, TOtherId otherId)
        {
            if (typeof(TMainId).IsValueType)
            {
                // For value types the id must Equals the stored one, so an int list still at -1
                // refuses mainId 5.
                if (!mainId.Equals(this._id))
                {
                    throw new ArgumentException(
                        $"mainID must be the same for all items added to this list. Expected mainID='{_id}', received mainID='{mainId}'");
                }
            }
            else
            {
                // With no reference id yet, only a null mainId is accepted. Once the id is set,
                // mainId must Equals it.
                if (Object.Equals(_id, default(TMainId)) || _id == null)
                {
                    if (Object.Equals(mainId, default(TMainId)) || mainId == null)
                    {

                    }
                    else
                    {
                        throw new ArgumentException(
                            $"mainID must be the same for all items added to this list. Expected mainID='null', received mainID='{mainId}'");
                    }
                }
                else if (!mainId.Equals(this._id))
                {
                    throw new ArgumentException(
                        $"mainID must be the same for all items added to this list. Expected mainID='{_id}', received mainID='{mainId}'");
                }
            }
            _list.Add(new Pair<TMainId, TOtherId>(mainId, otherId));
            IsChanged = true;
        }

        public Pair<TMainId, TOtherId> this[int index]
        {
            get
            {
                return _list[index];
            }
        }


        public IEnumerator<Pair<TMainId, TOtherId>> GetEnumerator() 
        {

            return _list.GetEnumerator();
        }
        
        /// <summary>
        /// IsChanged is raised only when List.Remove actually found and removed a pair.
        /// </summary>
        public bool Remove(Pair<TMainId, TOtherId> pair)
        {
            bool result = _list.Remove(pair);

            if (result)
            {
                IsChanged = true;
            }

            return result;
        }

        public void RemoveAt(int index)
        {
            // An invalid index throws from List.RemoveAt before the flag is set.
            _list.RemoveAt(index);
            IsChanged = true;
        }

        public void Clear()
        {
            // Clearing an already empty list leaves IsChanged as it was.
            if (_list.Count > 0)
            {
                IsChanged = true;
            }
            _list.Clear();
        }

        public int Count
        {
            get { return _list.Count; }
        }

        public bool IsNew { get; set; }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Goes through the enumerable constructor, so the copy holds new Pair objects with the
        /// same values and has IsNew and IsChanged false whatever this list's flags are. A copy of
        /// an empty list gets the unset id, not this ID.
        /// </summary>
        public RelationList<TMainId, TOtherId> Copy()
        {
            return new RelationList<TMainId, TOtherId>(this);
        }

        /// <summary>
        /// True when the id differs from its unset marker.
        /// </summary>
        public bool IsMainIdSet
        {
            get
            {
                // A value-type id whose boxed value is neither an int nor a long falls through to
                // the exception.
                if (typeof(TMainId).IsValueType)
                {
                    if (_id is int)
                    {
                        return !_id.Equals(-1);
                    }
                    if (_id is long)
                    {
                        return !_id.Equals(-1L);
                    }
                }
                else
                {
                    if (Object.Equals(_id, default(TMainId)) || _id == null) return false;
                    return true;
                }

                throw new NotSupportedException("Only supports MainID's that are a int, long or a reference type.");
            }
        }

        /// <summary>
        /// Set difference on (First, Second) tuples. For example, original {(1,a),(1,b)} against
        /// this {(1,b),(1,c)} gives added (1,c) and removed (1,a). ToDictionary throws
        /// ArgumentException if either list holds the same pair twice. The returned sequences are
        /// deferred queries over the two dictionaries built here.
        /// </summary>
        public (IEnumerable<Pair<TMainId, TOtherId>> added, IEnumerable<Pair<TMainId, TOtherId>> removed) GetChanges(RelationList<TMainId, TOtherId> original)
        {
            var originalDict = original.ToDictionary(x => (x.First, x.Second), x => x);

            var changedDict = this.ToDictionary(x => (x.First, x.Second), x => x);

            var removedItems = originalDict.Keys.Except(changedDict.Keys).Select(x => originalDict[x]);
            var addedItems = changedDict.Keys.Except(originalDict.Keys).Select(x => changedDict[x]);

            return (added: addedItems, removed: removedItems);
        }

        /// <summary>
        /// Audit entries for the pairs added or removed since original. Each entry starts with the
        /// main id under TMainIdName and then adds the other id under TOtherIdName.
        /// </summary>
        public Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditChanges(AuditLogDataKey listPrefixKey,
            AuditLogDataKey TMainIdName,
            AuditLogDataKey TOtherIdName,
            RelationList<TMainId, TOtherId> original)
        {
            var (added, removed) = GetChanges(original);

            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> retVal = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
                {listPrefixKey, new List<AuditLogCargoData>()}
            };
            
            // One counter runs through both loops, so suffixes stay unique. Two added pairs and
            // one removed pair get 1, 2 and 3.
            int counter = 0;
            foreach (Pair<TMainId, TOtherId> pair in added)
            {
                counter++;
                AuditLogCargoDataRaw raw = new AuditLogCargoDataRaw(
                    new AuditLogDataObject(TMainIdName,
                        current: pair.First,
                        original: null),
                    suffixId: counter);
                raw.Add(new AuditLogDataObject(TOtherIdName,
                    current: pair.Second,
                    original: null));
                
                retVal[listPrefixKey].Add(raw);
            }
            foreach (Pair<TMainId, TOtherId> pair in removed)
            {
                counter++;
                AuditLogCargoDataRaw raw = new AuditLogCargoDataRaw(
                    new AuditLogDataObject(TMainIdName,
                        current: null,
                        original: pair.First),
                    suffixId: counter);
                raw.Add(new AuditLogDataObject(TOtherIdName,
                    current: null,
                    original: pair.Second));

                retVal[listPrefixKey].Add(raw);
            }

            // When nothing changed, callers get an empty dictionary rather than the prefix key
            // with an empty list.
            if (retVal[listPrefixKey].Count == 0)
            {
                retVal = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
            }
            
            return retVal;
        }

        /// <summary>
        /// Variant that can leave out either id, by passing AuditLogDataKey.NONE, and that adds
        /// extra fields computed from extraData for each pair's other id.
        /// </summary>
        public Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditChanges<TExtraData>(AuditLogDataKey listPrefixKey,
            AuditLogDataKey TMainIdName,
            AuditLogDataKey TOtherIdName,
            RelationList<TMainId, TOtherId> original, Dictionary<TOtherId, TExtraData> extraData,
            params Pair<AuditLogDataKey, Func<TExtraData, object>>[] extraFields)
        {
            var (added, removed) = GetChanges(original);

            Dictionary<AuditLogDataKey, List<AuditLogCargoData>> retVal = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
                {listPrefixKey, new List<AuditLogCargoData>()}
            };

            // Collects the key/value rows for one pair. The same rows feed added entries as
            // current values and removed entries as original values.
            List<(AuditLogDataKey Key, object Value)> GetData(Pair<TMainId,TOtherId> item)
            {
                var currentItemResult = new List<(AuditLogDataKey Key, object Value)>();
                if (TMainIdName != AuditLogDataKey.NONE)
                {
                    currentItemResult.Add(
                        (TMainIdName,
                        item.First));
                }

                if (TOtherIdName != AuditLogDataKey.NONE)
                {
                    currentItemResult.Add(
                        (TOtherIdName,
                            item.Second));
                }

                // The dictionary indexer throws KeyNotFoundException when extraData lacks a pair's
                // other id. This applies to removed pairs too, and is checked once per extra
                // field.
                foreach (var extraField in extraFields)
                {
                    currentItemResult.Add((extraField.First,
                        extraField.Second(extraData[item.Second])));
                }

                return currentItemResult;
            }

            int counter = 0;
            foreach (Pair<TMainId, TOtherId> pair in added)
            {
                counter++;
                var data = GetData(pair);
                // Unlike the plain overload, the entry starts empty. It stays empty if both names
                // are NONE and there are no extra fields.
                AuditLogCargoDataRaw raw = new AuditLogCargoDataRaw(
                    suffixId: counter);
                foreach (var (key, value) in data)
                {
                    raw.Add(new AuditLogDataObject(key,
                        current: value,
                        original: null));
                }
                
                retVal[listPrefixKey].Add(raw);
            }
            foreach (Pair<TMainId, TOtherId> pair in removed)
            {
                counter++;
                var data = GetData(pair);
                AuditLogCargoDataRaw raw = new AuditLogCargoDataRaw(
                        suffixId: counter);
                foreach (var (key, value) in data)
                {
                    raw.Add(new AuditLogDataObject(key,
                        current: null,
                        original: value));
                }

                retVal[listPrefixKey].Add(raw);
            }

            // Same empty-result rule as the plain overload.
            if (retVal[listPrefixKey].Count == 0)
            {
                retVal = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();
            }

            return retVal;
        }
    }
}
