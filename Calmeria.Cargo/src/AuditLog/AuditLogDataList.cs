/*
 * Groups audit entries by key, with each key mapping to a list of before/after cargo data. The
 * AddOrReplace overloads discard any existing list for the key. Add, AddToList and AddAsList
 * append to the key's list, creating it on first use. Enumeration yields the dictionary's key/list
 * pairs.
 */
using System.Collections;
using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public class AuditLogDataList : IEnumerable
    {
        public Dictionary<AuditLogDataKey, List<AuditLogCargoData>> Data { get; } = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

        public IEnumerator GetEnumerator()
        {
            // Enumerates the dictionary directly, so each item is a KeyValuePair of key and list,
            // typed only as object.
            return Data.GetEnumerator();
        }

        public void AddOrReplace(AuditLogDataKey key, AuditLogCargoData data) => AddOrReplace(key, new List<AuditLogCargoData>() { data });

        public void AddOrReplace(AuditLogDataKey key, List<AuditLogCargoData> data)
        {
            // Remove is harmless when the key is absent, and removing first keeps Add from
            // throwing on an existing key.
            Data.Remove(key);
            Data.Add(key, data);
        }

        public void AddOrReplace(AuditLogDataKey key, string beforeData, string afterData)
        {
            AddOrReplace(key, new AuditLogCargoData(beforeData, afterData));
        }

        public void AddToList(AuditLogDataKey key, AuditLogCargoData data)
        {
            AddAsList(key, new List<AuditLogCargoData>() { data });
        }

        public void AddToListAndSetSuffix(AuditLogDataKey key, AuditLogCargoData data)
        {
            // The suffix is the entry's zero-based position in its key's list: with two entries
            // already stored it becomes "2". The count must be read before AddToList appends.
            int count = Data.ContainsKey(key) ? Data[key].Count : 0;
            data.Suffix = count.ToString();
            AddToList(key, data);
        }

        public void AddAsList(AuditLogDataKey key, List<AuditLogCargoData> data)
        {
            if (Data.TryGetValue(key, out var value))
            {
                value.AddRange(data);
                return;
            }
            // The caller's list instance is stored, so later appends for this key extend that same
            // list.
            Data.Add(key, data);
        }

        public void Add(AuditLogDataKey key, AuditLogCargoData data) => AddAsList(key, new List<AuditLogCargoData>() { data });

        public void Add(AuditLogDataKey key, string beforeData, string afterData)
        {
            Add(key, new AuditLogCargoData(beforeData, afterData));
        }
    }
}
