using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Caching;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Caching;
using System.Resources;
namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        private const int BoundedCacheBackwardDays = 45;
        private const int BoundedCacheForwardDays = 90;
        private static Action<WorkScheduleListingRouteDiagnostics> _listingRouteDiagnosticsObserver;

        private const string CacheName = "WorkScheduleOverviewDetailServiceCache";
        private readonly ITaskHandler _taskHandler;
        private static Action<List<long>> _listedRowPelrimexObserver;

        private UsersOverviewCaches BuildUsersWorkScheduleCache(string userId,
           ITransactionHelper t,
           EmployeeAccessToPositionsType employeeAccessToPositionsType,
           bool hideWorkData)
        {
            var compactBoundedRangeStartStopwatch = Stopwatch.StartNew();
            WriteCacheDebug($"compactBoundedRange.start userId={userId}");
            var coreBoundedOverviewSupported = TryListCoreBoundedOverviewResult(userId,
                t?.CoreTransactionHelper,
                out _);
            WriteCacheDebug(
                $"compactBoundedRange.coreSupport userId={userId}, supported={coreBoundedOverviewSupported}, elapsedMs={compactBoundedRangeStartStopwatch.ElapsedMilliseconds}");

            var compactBoundedRangeUsersCaches = TryBuildWorkScheduleUsersCacheFromCoreBoundedRange(userId,
                t?.CoreTransactionHelper,
                out _);
            WriteCacheDebug(
                $"compactBoundedRange.coreRange userId={userId}, hit={compactBoundedRangeUsersCaches != null}, elapsedMs={compactBoundedRangeStartStopwatch.ElapsedMilliseconds}");
            if (compactBoundedRangeUsersCaches != null)
            {
                WriteCacheDebug($"compactBoundedRange.return userId={userId}, elapsedMs={compactBoundedRangeStartStopwatch.ElapsedMilliseconds}");
                return compactBoundedRangeUsersCaches;
            }

            // Supported but with no bounded payload yields an empty cache; any other result means
            // the response fits neither case and is raised as an error.
            if (coreBoundedOverviewSupported)
                return new UsersOverviewCaches();

            throw new InvalidOperationException(
                $"Compact overview fetch is enabled but CoreService.ListCompactPagedOverview response for user {userId} is neither bounded-range payload nor unsupported-response signal.");
        }

        private bool IsBoundedOverviewCacheEnabled(ITransactionHelper t)
        {
            // Current implementation always uses compact bounded range mode.
            return true;
        }

        private void EnsureCacheCoverageIfNeeded(UsersOverviewCaches usersCaches,
            WorkScheduleFetchOptions options,
            ITransactionHelper t)
        {
            if (usersCaches == null || options == null || t == null)
                return;

            if (!TryGetRequestedDateRange(options, out DateTime requestedStartDate, out DateTime requestedEndDate))
                return;

            // At most two ranges come back, one before and one after the cached span. A request
            // wholly inside the cache yields none and causes no fetch.
            var missingRanges = ListMissingCacheRanges(requestedStartDate,
                requestedEndDate,
                usersCaches.CacheFromDate,
                usersCaches.CacheToDate);
            if (missingRanges.Count == 0)
                return;

            foreach (var missingRange in missingRanges)
            {
                var rows = ListRowsInDateRange(missingRange.start, missingRange.end, t);
                if (!MergeRowsIntoCacheRange(usersCaches.Rows,
                    rows,
                    missingRange.start,
                    missingRange.end))
                {
                    // Coverage is widened only after a successful merge; recording it first would
                    // mark dates as cached with no rows behind them.
                    continue;
                }
                UpdateCacheCoverageMetadata(usersCaches, missingRange.start, missingRange.end);
            }
        }

        private static bool TryGetRequestedDateRange(
            WorkScheduleFetchOptions options,
            out DateTime startDate,
            out DateTime endDate)
        {
            // Explicit page filter dates take priority over the overview time range; the overview
            // range is used only when either page filter date is missing.
            if (options.PageFilters != null &&
                options.PageFilters.DataRange?.StartDate != null &&
                options.PageFilters.DataRange?.EndDate != null)
            {
                startDate = options.PageFilters.DataRange.StartDate.Value.Date;
                endDate = options.PageFilters.DataRange.EndDate.Value.Date;
                // A range whose end falls before its start is rejected, so the cache is left
                // untouched.
                return endDate >= startDate;
            }

            if (options.OverviewPageFilters != null)
            {
                startDate = options.OverviewPageFilters.TimeRange.StartDate.Date;
                endDate = options.OverviewPageFilters.TimeRange.EndDate.Date;
                return endDate >= startDate;
            }

            startDate = default;
            endDate = default;
            return false;
        }

        private static List<(DateTime start, DateTime end)> ListMissingCacheRanges(
            DateTime requestedStartDate,
            DateTime requestedEndDate,
            DateTime? cachedFromDate,
            DateTime? cachedToDate)
        {
            var missingRanges = new List<(DateTime start, DateTime end)>();

            // With no coverage recorded on either end, the whole requested range counts as
            // missing.
            if (!cachedFromDate.HasValue || !cachedToDate.HasValue)
            {
                missingRanges.Add((requestedStartDate, requestedEndDate));
                return missingRanges;
            }

            var cachedStartDate = cachedFromDate.Value.Date;
            var cachedEndDate = cachedToDate.Value.Date;

            // Only the outer edges are compared, so any gap inside the cached span is never
            // detected; coverage is treated as one contiguous block.
            var hasLeftUncovered = requestedStartDate.Date < cachedStartDate;
            var hasRightUncovered = requestedEndDate.Date > cachedEndDate;
            if (!hasLeftUncovered && !hasRightUncovered)
                return missingRanges;

            if (hasLeftUncovered && hasRightUncovered)
            {
                // Example: cache 10..20 and request 5..25 give 5..9 and 21..25; the cached days
                // are not fetched again.
                missingRanges.Add((requestedStartDate.Date, cachedStartDate.AddDays(-1)));
                missingRanges.Add((cachedEndDate.AddDays(1), requestedEndDate.Date));
                return missingRanges;
            }

            if (hasLeftUncovered)
            {
                missingRanges.Add((requestedStartDate.Date, cachedStartDate.AddDays(-1)));
                return missingRanges;
            }

            missingRanges.Add((cachedEndDate.AddDays(1), requestedEndDate.Date));
            return missingRanges;
        }

        private void UpdateCacheCoverageMetadata(UsersOverviewCaches usersCaches, DateTime fromDate, DateTime toDate)
        {
            var normalizedFromDate = fromDate.Date;
            var normalizedToDate = toDate.Date;
            // Coverage only ever grows: a fetched range widens an edge but never narrows one. A
            // range merged on one side of a gap would therefore mark the gap as covered too.
            if (usersCaches.CacheFromDate == null || normalizedFromDate < usersCaches.CacheFromDate.Value.Date)
                usersCaches.CacheFromDate = normalizedFromDate;

            if (usersCaches.CacheToDate == null || normalizedToDate > usersCaches.CacheToDate.Value.Date)
                usersCaches.CacheToDate = normalizedToDate;

            // Edges are truncated to whole days here as well, so a time portion already stored in
            // the cache is cleared.
            usersCaches.CacheFromDate = usersCaches.CacheFromDate.Value.Date;
            usersCaches.CacheToDate = usersCaches.CacheToDate.Value.Date;
        }

        private List<WorkScheduleRow> ListRowsInDateRange(DateTime fromDate,
            DateTime toDate,
            ITransactionHelper t)
        {
            var expandedOptions = new WorkScheduleFetchOptions().GetDefault();
            expandedOptions.OverviewPageFilters = new PageFilters
            {
                ActiveFilter = UserActiveFilter.ACTIVE_ONLY.ToString(),
                TimeRange = new TimeRange
                {
                    StartDate = fromDate.Date,
                    EndDate = toDate.Date
                }
            };
            // Both filter styles carry the same range, so the fetch is bounded whichever one
            // ListWorkSchedule reads.
            expandedOptions.PageFilters = PageFilters.Empty;
            expandedOptions.PageFilters.DataRange.StartDate = fromDate.Date;
            expandedOptions.PageFilters.DataRange.EndDate = toDate.Date;

            var expandedTable = ListWorkSchedule(expandedOptions, t);
            var rows = expandedTable?.Rows?.ToList();
            // Rows are cut back to the range afterwards, because the fetch is not relied on to
            // respect the bounds.
            return FilterRowsToDateRange(rows, fromDate, toDate);
        }

        private static List<WorkScheduleRow> FilterRowsToDateRange(
            List<WorkScheduleRow> rows,
            DateTime fromDate,
            DateTime toDate)
        {
            // Null is passed through rather than turned into an empty list, so the merge can tell
            // a failed fetch apart from an empty range.
            if (rows == null)
                return null;

            var normalizedFromDate = fromDate.Date;
            var normalizedToDate = toDate.Date;
            var filteredRows = new List<WorkScheduleRow>();

            foreach (var row in rows)
            {
                if (row == null)
                    continue;

                var rowDate = row.WorkDate.Date;
                if (rowDate < normalizedFromDate || rowDate > normalizedToDate)
                    continue;

                filteredRows.Add(row);
            }

            return filteredRows;
        }

        private static bool MergeRowsIntoCacheRange(List<WorkScheduleRow> cacheRows,
            List<WorkScheduleRow> rowsToMerge,
            DateTime fromDate,
            DateTime toDate)
        {
            return MergeRowsIntoCacheRangeInternal(cacheRows,
                rowsToMerge,
                fromDate,
                toDate,
                null);
        }

        private static bool MergeRowsIntoCacheRangeWithLazyRowClone(List<WorkScheduleRow> cacheRows,
            List<WorkScheduleRow> rowsToMerge,
            DateTime fromDate,
            DateTime toDate,
            HashSet<WorkScheduleRow> sourceRowsPendingClone)
        {
            return MergeRowsIntoCacheRangeInternal(cacheRows,
                rowsToMerge,
                fromDate,
                toDate,
                sourceRowsPendingClone);
        }

        private static bool MergeRowsIntoCacheRangeInternal(List<WorkScheduleRow> cacheRows,
            List<WorkScheduleRow> rowsToMerge,
            DateTime fromDate,
            DateTime toDate,
            HashSet<WorkScheduleRow> sourceRowsPendingClone)
        {
            // A null fetch result returns false, which makes the caller skip widening coverage, so
            // that range stays missing and is requested again next time.
            if (cacheRows == null || rowsToMerge == null)
                return false;

            var normalizedFromDate = fromDate.Date;
            var normalizedToDate = toDate.Date;
            // Drop every cached row dated inside the refreshed range before merging, so rows
            // deleted at the source do not survive; null entries are purged here too, so later
            // index lookups only meet live rows.
            cacheRows.RemoveAll(row =>
                row == null ||
                (row.WorkDate.Date >= normalizedFromDate &&
                row.WorkDate.Date <= normalizedToDate));

            // Built after RemoveAll because removal shifts positions; indexes taken before it
            // would point at the wrong rows.
            var rowIndexesById = new Dictionary<long, int>();
            for (var rowIndex = 0; rowIndex < cacheRows.Count; rowIndex++)
            {
                var row = cacheRows[rowIndex];
                if (row == null)
                    continue;

                // Where two cached rows share an id, the later index wins.
                rowIndexesById[row.Id] = rowIndex;
            }

            foreach (var sourceRow in rowsToMerge)
            {
                if (sourceRow == null)
                    continue;

                var rowDate = sourceRow.WorkDate.Date;
                // Source rows outside the requested range are ignored, so the merge never touches
                // cache rows beyond fromDate..toDate.
                if (rowDate < normalizedFromDate || rowDate > normalizedToDate)
                    continue;

                var rowIdx = -1;
                // An indexed slot is trusted only if it still holds a row with the same id, so a
                // stale dictionary entry falls through to an append.
                if (TryResolveRowIndexById(cacheRows, rowIndexesById, sourceRow.Id, out var existingRowIndex))
                    rowIdx = existingRowIndex;

                if (rowIdx >= 0)
                {
                    // An existing row with this id is replaced outright, not merged field by
                    // field; the same id arriving twice in rowsToMerge leaves the last one.
                    cacheRows[rowIdx] = sourceRow;
                    continue;
                }

                rowIdx = cacheRows.Count;
                cacheRows.Add(sourceRow);
                rowIndexesById[sourceRow.Id] = rowIdx;
            }

            return true;
        }

        private static bool TryResolveRowIndexById(
            List<WorkScheduleRow> rows,
            Dictionary<long, int> rowIndexesById,
            long rowId,
            out int rowIndex)
        {
            if (rowIndexesById.TryGetValue(rowId, out rowIndex) &&
                rowIndex >= 0 &&
                rowIndex < rows.Count)
            {
                var cachedRow = rows[rowIndex];
                if (cachedRow != null && cachedRow.Id == rowId)
                    return true;
            }

            rowIndex = -1;
            return false;
        }

        private static bool TryResolveRowIndexForMutation(
            List<WorkScheduleRow> rows,
            Dictionary<long, int> rowIndexesById,
            WorkScheduleRow rowToMutate,
            out int rowIndex)
        {
            if (rowToMutate == null)
            {
                rowIndex = -1;
                return false;
            }

            if (rowIndexesById.TryGetValue(rowToMutate.Id, out rowIndex) &&
                rowIndex >= 0 &&
                rowIndex < rows.Count)
            {
                // For mutation the match must be the same object, not just the same id, so a row
                // copy is never taken for the cached instance.
                if (ReferenceEquals(rows[rowIndex], rowToMutate))
                    return true;
            }

            rowIndex = -1;
            return false;
        }

    }
}
