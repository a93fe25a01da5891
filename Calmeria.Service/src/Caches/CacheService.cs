/*
 * Empties the in-memory caches kept by several services, plus the feature flag cache, in one call
 * that affects every user. ClearAllCachesForEveryone gathers each service's shared MemoryCache
 * into a list, clears the feature flag cache directly, then hands each MemoryCache to
 * ClearCacheContents in list order. An exception is logged and rethrown, so a failure partway
 * leaves the remaining caches uncleared.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Caching;
using Calmeria.Service.Assignments;
using Calmeria.Service.Caches;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Logging;
using Calmeria.Service.Config;

namespace Calmeria.Service.Caches
{
    /// <summary>
    ///     Logic related to the caching services
    /// </summary>
    public class CacheService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CacheService));

        /// <summary>
        ///     Clears the content of all the services being used
        /// </summary>
        public static void ClearAllCachesForEveryone()
        {
            Log.TraceEntry();
            try
            {
                List<MemoryCache> caches = new List<MemoryCache>();
                caches.Add(FravaersPlanService.MemoryCache);
                caches.Add(ResepsjonService._memoryCache);
                caches.Add(AssignmentsService.MemoryCache);
                caches.Add(AssignmentSavingService.MemoryCache);
                caches.Add(WorkScheduleTemplateDetailService.MemoryCache);
                caches.Add(WorkScheduleOverviewDetailService.MemoryCache);
                FeatureFlagService.Cache.Clear();

                caches.ForEach(x => ClearCacheContents(x));

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }

        /// <summary>
        /// Trim(100) asks the cache to evict all of its entries by percentage. The loop then
        /// removes by key any entries still present, so the cache ends up empty.
        /// </summary>
        public static void ClearCacheContents(MemoryCache cache)
        {
            cache.Trim(100);
            foreach (KeyValuePair<string, object> entry in cache)
            {
                cache.Remove(entry.Key);
            }
        }
    }
}
