/*
 * Keeps per-user work schedule overview caches in a process-wide MemoryCache, and when a
 * bounded-cache feature flag is on it widens a cache's date coverage on demand. A cache is first
 * built for a window around today. Later requests whose filter dates fall outside that window
 * trigger EnsureCacheCoverageIfNeeded. That method computes the uncovered edge ranges and fetches
 * their rows outside a lock. Under a shared semaphore it merges those rows into a copy of the
 * cached rows, stretches the coverage dates and bumps a mutation version. Cache entries are
 * cleared by matching the username against tracked keys.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.WorkSchedule;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(WorkScheduleOverviewDetailService));
        public static readonly MemoryCache MemoryCache = new("WorkScheduleOverviewDetailServiceCache");
        /// <summary>
        /// Tracks keys placed in MemoryCache so entries can be found by a username substring; it is
        /// shared by all instances and threads.
        /// </summary>
        private static readonly System.Collections.Generic.SynchronizedCollection<string> _memoryCacheKeys = new();
        /// <summary>
        /// A single static permit, so at most one coverage merge runs at a time across all users
        /// and service instances.
        /// </summary>
        private static readonly SemaphoreSlim _rowCacheUpdateSemaphore = new SemaphoreSlim(1, 1);


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private UsersOverviewCaches BuildUsersOverviewCaches(string userId, ITransactionHelper t, EmployeeAccessToPositionsType employeeAccessToPositionsType, bool hideWorkData)
        {
            var useBoundedOverviewCache = IsBoundedOverviewCacheEnabled(t);
            var today = TimeProvider.CurrentTime.Today();
            // The window is relative to today: with a backward count of 30 and a forward count of
            // 60, a cache built on day 100 covers days 70 through 160.
            var cachedFromDate = today.AddDays(-BoundedCacheBackwardDays);
            var cachedToDate = today.AddDays(BoundedCacheForwardDays);
            // When the flag is off, no date filter object is passed and the coverage dates stay
            // null, so EnsureCacheCoverageIfNeeded returns at once for this cache.
            var filters = useBoundedOverviewCache
                ? new WorkScheduleFilters
                {
                    StartDate = cachedFromDate,
                    EndDate = cachedToDate
                }
                : null;
            bool isAlphanumeric = _baseDataService.IsDepartmentIdAlphaNumeric(t);
            var positionAssignments = GetPositionAssignmentsForCacheUser(employeeAccessToPositionsType, t);
            // Without work data access the shift type map and the row list are left empty, while
            // departments, assignments and schemes are still loaded.
            bool hasWorkDataAccess = CanAccessWorkData(hideWorkData, positionAssignments.Keys.ToList(), positionAssignments);

            var cache = new UsersOverviewCaches()
            {
                UserId = userId,
                ShiftTypeMap = hasWorkDataAccess
                    ? _shiftTypeService.ListShiftTypesByIds([], t).ToDictionary(x => x.Id, x => x)
                    : new System.Collections.Generic.Dictionary<int, Calmeria.Cargo.Staffing.ShiftType.ShiftTypeCargo>(),
                DepartmentMap = _unitService.ListDepartmentNameNrAlfa(t).ToDictionary(x => x.DepartmentId, x => x),
                PositionAssignments = positionAssignments,
                AllRows = hasWorkDataAccess ? _workScheduleOverviewService.ListWorkScheduleOverviews(filters, t) : [],
                Schemes = ListSchemesForWorkSchedule(t),
                CachedFromDate = useBoundedOverviewCache ? cachedFromDate : null,
                CachedToDate = useBoundedOverviewCache ? cachedToDate : null,
                UseBoundedOverviewCache = useBoundedOverviewCache
            };
            InitializePositionDataMapForIdentity(cache, t);
            // Each department is updated with the alphanumeric flag read once at the start of this
            // method.
            cache.DepartmentMap.Values.ToList().ForEach(dept => dept.UpdateAlphaState(isAlphanumeric));
            return cache;
        }

        [Log]
        public static void ClearMemoryCacheListingEntriesForUser(string username)
        {
            try
            {
                // ToArray takes a snapshot, so keys added or removed by other threads during the
                // loop do not disturb the iteration.
                foreach (var key in _memoryCacheKeys.ToArray())
                {
                    // This is a case-insensitive substring test, so any key that contains the
                    // username anywhere is removed, for example "ann" matches every key containing
                    // "ann".
                    if (key.IndexOf(username, StringComparison.InvariantCultureIgnoreCase) >= 0)
                        RemoveListingMemoryCacheForUser(key);
                }
            }
            catch (Exception ex)
            {
                _log.Warn($"Service.ClearMemoryEntriesForUser failed to Clear Listing Memory Entries for user '{username}'", ex);
                // Failures are logged with the username and then rethrown unchanged to the caller.
                throw;
            }
        }

        [Log]
        private static void RemoveListingMemoryCacheForUser(string username)
        {
            try
            {
                // The argument is used as the cache key itself, and only the entry with exactly
                // that key is removed.
                MemoryCache.Remove(username);
            }
            catch (Exception ex)
            {
                _log.Warn($"Service.RemoveListingMemoryCacheForUser failed for username: {username}", ex);
                throw;
            }
        }
    }

    public partial class WorkScheduleOverviewDetailService
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private bool IsBoundedOverviewCacheEnabled(ITransactionHelper t)
        {
            return _featureFlagService.IsEnabled("Scheduling.WSO.BoundedOverviewCache", t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EnsureCacheCoverageIfNeeded(UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            // Only bounded caches track coverage, and unbounded ones skip all further work here.
            if (!usersCaches.UseBoundedOverviewCache)
                return;
            if (!TryGetRequestedDateRange(options, out var requestedFromDate, out var requestedToDate))
                return;
            // The missing ranges are computed before taking the lock, so their rows can be queried
            // without blocking other merges.
            var missingRanges = ListMissingCacheRanges(requestedFromDate, requestedToDate, usersCaches.CachedFromDate, usersCaches.CachedToDate);
            if (missingRanges.Count == 0)
                return;

            // The version is recorded before the preload, so the code can later tell whether
            // another thread merged into this cache in the meantime.
            var observedMutationVersion = usersCaches.CacheMutationVersion;
            var preloadedMissingRowsByRange = missingRanges
                .Select(range => (range.FromDate, range.ToDate, Rows: ListRowsInDateRange(range.FromDate, range.ToDate, t)))
                .ToList();

            _rowCacheUpdateSemaphore.Wait();
            try
            {
                var cacheMutationChanged = usersCaches.CacheMutationVersion != observedMutationVersion;
                // Coverage is checked again under the lock, because another thread may already
                // have filled the gap while this one was preloading.
                var stillMissingRanges = ListMissingCacheRanges(requestedFromDate, requestedToDate, usersCaches.CachedFromDate, usersCaches.CachedToDate);
                if (stillMissingRanges.Count == 0)
                    return;
                // The merge works on a copy, and the previous AllRows list object is not changed.
                var mergedRows = usersCaches.AllRows.ToList();
                // The set starts with every row already in the cache and is passed to each merge
                // below.
                var rowPerDayTouchTracker = new HashSet<WorkScheduleRow>(mergedRows);
                var rangesMerged = new List<(DateTime FromDate, DateTime ToDate)>();
                foreach (var missingRange in stillMissingRanges)
                {
                    List<WorkScheduleRow> rowsForRange = null;
                    // Preloaded rows are reused only if no merge happened since the version was
                    // read, and otherwise the range is queried again.
                    if (!cacheMutationChanged)
                    {
                        // A still-missing range lies inside one of the earlier ranges, and the
                        // preload that contains it is trimmed to it. If none contains it, Find
                        // returns a default tuple whose Rows is null, and the range is fetched
                        // below.
                        var containingPreload = preloadedMissingRowsByRange.Find(x => x.FromDate <= missingRange.FromDate && x.ToDate >= missingRange.ToDate);
                        if (containingPreload.Rows != null)
                            rowsForRange = FilterRowsToDateRange(containingPreload.Rows, missingRange.FromDate, missingRange.ToDate);
                    }

                    rowsForRange ??= ListRowsInDateRange(missingRange.FromDate, missingRange.ToDate, t);
                    if (MergeRowsIntoCacheRange(mergedRows, rowsForRange, missingRange.FromDate, missingRange.ToDate, rowPerDayTouchTracker))
                        rangesMerged.Add(missingRange);
                }

                usersCaches.AllRows = mergedRows;
                // Coverage is widened only for ranges whose merge reported success.
                foreach (var rangeMerged in rangesMerged)
                    UpdateCacheCoverageMetadata(usersCaches, rangeMerged.FromDate, rangeMerged.ToDate);
                // Incrementing the version makes any preload taken by a concurrent caller before
                // this point count as stale.
                usersCaches.CacheMutationVersion++;
            }
            finally
            {
                _rowCacheUpdateSemaphore.Release();
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool TryGetRequestedDateRange(WorkScheduleFetchOptions options, out DateTime startDate, out DateTime endDate)
        {
            startDate = DateTime.MinValue;
            endDate = DateTime.MinValue;
            // A missing options object, missing filters or either date left unset means there is
            // no range to cover.
            if (options?.Filters == null || !options.Filters.StartDate.HasValue || !options.Filters.EndDate.HasValue)
                return false;
            // Time parts are dropped, so the range is treated as whole days and both ends are
            // inclusive.
            startDate = options.Filters.StartDate.Value.Date;
            endDate = options.Filters.EndDate.Value.Date;
            // A reversed range, where the start is after the end, reports false.
            return startDate <= endDate;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<(DateTime FromDate, DateTime ToDate)> ListMissingCacheRanges(DateTime requestedStartDate, DateTime requestedEndDate, DateTime? cachedFromDate, DateTime? cachedToDate)
        {
            var missingRanges = new List<(DateTime FromDate, DateTime ToDate)>();
            // If no coverage is recorded, the whole requested range counts as missing.
            if (!cachedFromDate.HasValue || !cachedToDate.HasValue)
            {
                missingRanges.Add((requestedStartDate, requestedEndDate));
                return missingRanges;
            }
            var startCache = cachedFromDate.Value.Date;
            var endCache = cachedToDate.Value.Date;
            // Only the edges outside the coverage are returned. With coverage of days 10 to 20, a
            // request for days 5 to 25 yields days 5 to 9 and days 21 to 25, and a request for
            // days 12 to 15 yields nothing.
            if (requestedStartDate < startCache)
                missingRanges.Add((requestedStartDate, startCache.AddDays(-1)));
            if (requestedEndDate > endCache)
                missingRanges.Add((endCache.AddDays(1), requestedEndDate));
            return missingRanges;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void UpdateCacheCoverageMetadata(UsersOverviewCaches usersCaches, DateTime fromDate, DateTime toDate)
        {
            // Coverage is kept as one span, and the ranges merged here always border it (start
            // minus one day, end plus one day), so the widened span leaves no gap.
            usersCaches.CachedFromDate = usersCaches.CachedFromDate.HasValue
                ? DateTimeHelper.MinOfDates(usersCaches.CachedFromDate.Value.Date, fromDate, false)
                : fromDate;
            usersCaches.CachedToDate = usersCaches.CachedToDate.HasValue
                ? DateTimeHelper.MaxOfDates(usersCaches.CachedToDate.Value.Date, toDate, false)
                : toDate;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow> ListRowsInDateRange(DateTime fromDate, DateTime toDate, ITransactionHelper t)
        {
            // A reversed range returns an empty list without querying.
            if (fromDate > toDate)
                return new List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow>();
            var rangeFilters = new WorkScheduleFilters
            {
                StartDate = fromDate,
                EndDate = toDate
            };
            return _workScheduleOverviewService.ListWorkScheduleOverviews(rangeFilters, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow> FilterRowsToDateRange(List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow> rows, DateTime fromDate, DateTime toDate)
        {
            var filteredRows = new List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow>();
            foreach (var row in rows)
            {
                // Both bounds are inclusive, and rows with no day in the range are dropped
                // entirely.
                var daysInRange = row.Days.Where(day => day.OverviewData.Date >= fromDate && day.OverviewData.Date <= toDate).ToList();
                if (daysInRange.Count == 0)
                    continue;
                // The row is copied without its days and given the filtered list, so the preloaded
                // row keeps its own Days.
                var clonedRow = row.GetCopyWithoutDays();
                clonedRow.Days = daysInRange;
                filteredRows.Add(clonedRow);
            }
            return filteredRows;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool MergeRowsIntoCacheRange(List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow> cacheRows, List<Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleRow> rowsToMerge, DateTime fromDate, DateTime toDate)
        {
            // Passes null in place of a tracker set, for callers that have no set of
            // already-present rows.
            return MergeRowsIntoCacheRangeInternal(cacheRows, rowsToMerge, fromDate, toDate, null);
        }
    }
}
