using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using Calmeria.DataAccess.Config;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;

namespace Calmeria.Service.Config
{
    [Log]
    public class FeatureFlagService : AbstractService
    {
        /// <summary>
        /// Shared by every instance and keyed only by flag name, so a value cached through
        /// IsEnabled is also returned by IsEnabledOrMissing within its lifetime, and the other
        /// method's default is not used.
        /// </summary>
        public static Dictionary<string, CachedFlag> Cache = new Dictionary<string, CachedFlag>();
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (FeatureFlagService));
        private static readonly object _cacheLock = new object();
        private readonly FeatureFlagSqlDb _featureFlagSqlDb;
        /// <summary>
        /// Per instance, unlike the cache, so overrides set on one service are not seen by another.
        /// </summary>
        private readonly Dictionary<string, bool> _testOverrides;
        
        private const int CacheTtlSeconds = 30;

        public FeatureFlagService() : this(new FeatureFlagSqlDb())
        {
        }

        public FeatureFlagService(FeatureFlagSqlDb featureFlagSqlDb)
        {
            _featureFlagSqlDb = featureFlagSqlDb ?? throw new ArgumentNullException(nameof(featureFlagSqlDb));
            _testOverrides = new Dictionary<string, bool>();
        }

        /// <summary>
        /// This method is used when feature flags are created by referecne - For example created via database script.
        /// The method will return false if there is no flag.
        /// </summary>
        /// <param name="key">The value of the flag.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsEnabled(string key)
        {
            return IsEnabled(key, null);
        }

        /// <summary>
        /// This method is used when feature flags are created by referecne - For example created via database script.
        /// The method will return true if there is no flag.
        /// </summary>
        /// <param name="key">The value of the flag.</param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public bool IsEnabledOrMissing(string key)
        {
            return IsEnabledOrMissing(key, null);
        }

        /// <summary>
        /// These methods are used in testing for overriding the values in the databse.
        /// </summary>
        /// <param name="key"> The key must be publicly availble from FeatureFlagKeys file.</param>
        /// <param name="value">Boolean for the value which is desired.</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetOverride(string key, bool value)
        {
            lock (_cacheLock)
            {
                _testOverrides[key] = value;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void ClearOverrides()
        {
            lock (_cacheLock)
            {
                _testOverrides.Clear();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsEnabled(string key, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => IsEnabled(key, false, t));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal bool IsEnabledOrMissing(string key, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => IsEnabled(key, true, t));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsEnabled(string key, bool shouldDefaultToTrue, ITransactionHelper t)
        {
            // Rejects null, empty and whitespace-only keys before any lock or database access.
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentException("Feature flag key cannot be null or empty", nameof(key));

            lock (_cacheLock)
            {
                if (_testOverrides.ContainsKey(key))
                    return _testOverrides[key]; // ← Return override
            }
            // Overrides win over the cache and the database: a key set through SetOverride is
            // answered without ever reading or filling the cache.
            lock (_cacheLock)
            {
                if (Cache.TryGetValue(key, out var cached))
                {
                    var now = TimeProvider.CurrentTime.Now();
                    // An entry whose expiry equals the current time counts as expired and is
                    // removed before the database is read again.
                    if (cached.ExpiresAt > now)
                    {
                        return cached.IsEnabled;
                    }
                    Cache.Remove(key);
                }
            }
            // The database is read outside the lock so one slow query does not block other keys.
            // Two callers missing the same key may both query it, and whichever stores last wins.
            var flagValue = GetFlagFromDatabase(key, shouldDefaultToTrue, t);
            lock (_cacheLock)
            {
                // The expiry is taken after the database read, so each entry lives thirty seconds
                // from when it was stored; for example, stored at 12:00:05 it is served until
                // 12:00:35.
                var expiresAt = TimeProvider.CurrentTime.Now().AddSeconds(CacheTtlSeconds);
                Cache[key] = new CachedFlag{IsEnabled = flagValue, ExpiresAt = expiresAt};
            }
            return flagValue;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool GetFlagFromDatabase(string key, bool shouldDefaultToTrue, ITransactionHelper t)
        {
            // A null from the database means the flag row is absent, so the caller's default
            // applies. That default is cached for thirty seconds like a real value, so a newly
            // added row can take up to that long to be seen.
            return _featureFlagSqlDb.GetFlag(key, t) ?? shouldDefaultToTrue;
        }

        public class CachedFlag
        {
            private bool isEnabled = false;

            public bool IsEnabled
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get => isEnabled;
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                set => isEnabled = value;
            }

            private DateTime expiresAt;
            
            public DateTime ExpiresAt
            {
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                get => expiresAt;
                [MethodImpl(MethodImplOptions.AggressiveInlining)]
                set => expiresAt = value;
            }
        }
    }
}
