/*
 * Keeps one dictionary of nullable flags per Guid key behind a single lock. It can merge all of
 * them into one dictionary or find the keys whose dictionary contains a given name.
 */
using System.Collections.Generic;
using System.Linq;
using System;

namespace Calmeria.Cargo.DataCollection
{
    public class ServerStreamLists
    {
        private readonly Dictionary<Guid, Dictionary<string, bool?>> _serverStreamLists = new Dictionary<Guid, Dictionary<string, bool?>>();
        private readonly object _lock = new object();

        public void ReplaceEntry(Guid key, Dictionary<string, bool?> newValue)
        {
            lock (_lock)
            {
                _serverStreamLists[key] = newValue;
            }
        }

        public Dictionary<string, bool?> GetUnionOfAllEntries()
        {
            var result = new Dictionary<string, bool?>();

            lock (_lock)
            {
                foreach (var dict in _serverStreamLists.Values)
                {
                    foreach (var kvp in dict)
                    {
                        // For a name present under several keys, the value from the dictionary
                        // enumerated last wins, and the order in which a Dictionary enumerates is
                        // not specified.
                        result[kvp.Key] = kvp.Value;
                    }
                }
            }

            return result;
        }

        public IEnumerable<Guid> GetGuidsByInnerKey(string innerKey)
        {
            lock (_lock)
            {
                // ToList runs the query while the lock is held; returning the deferred query would
                // read the dictionary after the lock is released.
                return _serverStreamLists.Where(kvp => kvp.Value.ContainsKey(innerKey)).Select(kvp => kvp.Key).ToList();
            }
        }
    }
}
