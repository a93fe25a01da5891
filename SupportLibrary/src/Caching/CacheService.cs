using System;
using System.Collections.Generic;
using System.Runtime.Caching;

namespace SupportLibrary.Caching
{
    /// <summary>
    /// Size-limited cache over MemoryCache. A linked list of keys keeps recency order: the first
    /// node is the least recently used, the last the most recent. All public members lock on one
    /// object so list and cache stay in step.
    /// </summary>
    public class CacheService<T>
    {
        #region Members
        private MemoryCache _cache;
        private readonly Int32 _maxCacheSize;
        private readonly LinkedList<String> _lruList;
        private readonly Object _lock = new Object();
        #endregion

        #region Constructor and Public Methods
        /// <summary>
        /// Creates a cache with a maximum number of cached objects and a least recently used eviction policy.
        /// </summary>
        /// <param name="maxCacheSize">Maximum number of cached objects.</param>
        public CacheService(Int32 maxCacheSize)
        {
            _cache = new MemoryCache("CacheService");
            _maxCacheSize = maxCacheSize;
            _lruList = new LinkedList<String>();
        }

        /// <summary>
        /// Gets a cached entry. This operation is type-safe. A null value is returned if the entry requested doesn't exist.
        /// </summary>
        /// <param name="key">Key of the cached entry</param>
        /// <returns>The type-safe cache entry, or null if no such entry exists.</returns>
        public T Get(String key)
        {
            lock (_lock)
            {
                if (_cache.Contains(key))
                {
                    // Moving the key to the end marks it most recently used. LinkedList.Remove
                    // walks the list, so each hit costs time in proportion to the number of keys.
                    _lruList.Remove(key);
                    _lruList.AddLast(key);
                    return (T)_cache.Get(key);
                }
                else
                {
                    // The entry may have expired inside MemoryCache while its key stayed in the
                    // list; dropping it here keeps the list from holding dead keys.
                    _lruList.Remove(key);
                }
                return default(T);
            }
        }

        /// <summary>
        /// Sets a cached entry. If the key exists in the cache, this operation overwrites the old entry. Else a new cache entry is added. 
        /// If the cache is full, a least recently used entry is evicted first.
        /// </summary>
        /// <param name="key">Key of the cached entry</param>
        /// <param name="value">The value to cache</param>
        /// <param name="expiration">TimeSpan of how long it takes since last access before the entry expires</param>
        public void Set(String key, T value, TimeSpan expiration)
        {
            lock (_lock)
            {
                // Must run before the size check, otherwise an expired key could sit at the head
                // and be chosen for eviction while the cache still counts live entries.
                RemoveExpiredItems();

                if (_cache.Contains(key))
                {
                    // Remove then Add, because MemoryCache.Add does not replace an existing key.
                    _cache.Remove(key);
                    _lruList.Remove(key);
                }
                else if (_cache.GetCount() >= _maxCacheSize)
                {
                    // First is the least recently used key. With a size of zero or less and an
                    // empty list this throws, because First is null.
                    String key_last = _lruList.First.Value;
                    _cache.Remove(key_last);
                    _lruList.RemoveFirst();
                }

                // Sliding expiration restarts on every read, so an entry lives while it is used.
                _cache.Add(key, value, new CacheItemPolicy { SlidingExpiration = expiration });
                _lruList.AddLast(key);
            }
        }

        /// <summary>
        /// Removes a cached entry from the cache. Does not throw an exception if entry not exist.
        /// </summary>
        /// <param name="key">Key of the cached entry to remove</param>
        public void Remove(String key)
        {
            lock (_lock)
            {
                if (_cache.Contains(key))
                {
                    _cache.Remove(key);
                    _lruList.Remove(key);
                }
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Removes all expired items from the LINKED LIST.
        /// </summary>
        private void RemoveExpiredItems()
        {
            LinkedListNode<String> current_node = _lruList.First;
            while (current_node != null)
            {
                LinkedListNode<String> next_current_node = current_node.Next;
                if (!_cache.Contains(current_node.Value))
                {
                    _lruList.Remove(current_node);
                }
                current_node = next_current_node;
            }
        }

        /// <summary> 
        /// Clears the cache and all entries in the cache.
        /// Warning: This operation is final and cannot be undone. No logging is done about this call.
        /// </summary>
        public void EmptyCache()
        {
            lock (_lock)
            {
                _lruList.Clear();
                // The old MemoryCache is replaced rather than disposed.
                _cache = new MemoryCache("CacheService");
            }
        }

        #endregion
    }
}
