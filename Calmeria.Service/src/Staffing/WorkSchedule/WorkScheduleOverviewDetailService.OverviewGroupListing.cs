/*
 * Lists the current user's work-schedule overview as department groups. It chooses between a full
 * path that filters cached rows and a narrower path that builds rows straight from the requested
 * position ids. It also exposes cached schemes, shift summary groups, shift status changes, a
 * cached day lookup and AML violation results. Each public entry point passes no transaction to an
 * internal overload, and the internal overload runs its body through
 * DataHelper.TransactionWrapper. When listing, the route is picked first, route diagnostics are
 * built only when something listens, and the diagnostics are emitted in a finally block so they
 * appear even when a path throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Sikkerhet;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using DataHelper = SupportLibrary.Data.DataHelper;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Passes no transaction, so DataHelper.TransactionWrapper decides which transaction the
        /// cache lookup runs under.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public Dictionary<int, SchemeWithDetailedWorkHours> ListCachedSchemes() => ListCachedSchemes(null);
        /// <summary>
        /// Reads schemes from the user's overview cache without emptying it, with access type
        /// NotSet and work data not hidden, whatever options other callers use.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal Dictionary<int, SchemeWithDetailedWorkHours> ListCachedSchemes(ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t => GetUsersCacheOrAdd(emptyCache: false, t, EmployeeAccessToPositionsType.NotSet, hideWorkData: false).Schemes);
        /// <summary>
        /// Public entry point; the internal overload below holds the routing logic.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<WorkScheduleGroup> ListWorkScheduleOverviewGroups(WorkScheduleFetchOptions options) => ListWorkScheduleOverviewGroups(options, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<WorkScheduleGroup> ListWorkScheduleOverviewGroups(WorkScheduleFetchOptions options, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // The view mode is forced to Date before routing so both listing paths see the
            // same mode regardless of what the caller set.
            options.ViewMode = ViewMode.Date;
            // The route depends only on the filter shape, so it is fixed before any cache is
            // loaded.
            var route = ChooseListingRoute(options);
            // Null unless a test hook is set or debug logging is on; every later counter write
            // checks for null first.
            var diagnostics = BuildDiagnosticsIfListenersAttached(route);
            try
            {
                // Only the optimized path receives the diagnostics object, so counters stay null
                // on the existing path and print as "-".
                if (route.UseOptimizedPath)
                {
                    return ListWorkScheduleOverviewGroupsOptimized(options, t, route, diagnostics);
                }
                return ListWorkScheduleOverviewGroupsExisting(options, t, route);
            }
            finally
            {
                // Runs even when either path throws, so the chosen route and any counters gathered
                // so far are still reported.
                EmitListingRouteDiagnostics(diagnostics);
            }
        });

        /// <summary>
        /// Any disqualifying reason sends the request to the existing path and records that reason;
        /// otherwise the optimized path is used with reason None.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WorkScheduleListingRoute ChooseListingRoute(WorkScheduleFetchOptions options)
        {
            // Null means no filter ruled out the optimized path.
            var disqualifyingReason = FindDisqualifyingShape(options);
            if (disqualifyingReason.HasValue)
            {
                return new WorkScheduleListingRoute
                {
                    UseOptimizedPath = false,
                    FallbackReason = disqualifyingReason.Value
                };
            }

            return new WorkScheduleListingRoute
            {
                UseOptimizedPath = true,
                FallbackReason = WorkScheduleListingFallbackReason.None
            };
        }

        /// <summary>
        /// Returns the first reason found, checked in a fixed order, so the reported reason depends
        /// on that order. For example, options with no PositionIds and a TextFilter report
        /// NoPositionIds, not UnsupportedFilter. Null comes back only when PositionIds is non-empty
        /// and every other filter holds its neutral value.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WorkScheduleListingFallbackReason? FindDisqualifyingShape(WorkScheduleFetchOptions options)
        {
            var filters = options.Filters;
            // A null list and an empty list are treated the same; the optimized path can only walk
            // explicit position ids.
            if (filters.PositionIds == null || filters.PositionIds.Count == 0)
            {
                return WorkScheduleListingFallbackReason.NoPositionIds;
            }

            // Department or manager ids sent alongside position ids disqualify the optimized path,
            // even though position ids are present.
            var combinedSelectors = (filters.DepartmentIds != null && filters.DepartmentIds.Count > 0)
                                    || (filters.ManagerIds != null && filters.ManagerIds.Count > 0);
            if (combinedSelectors)
            {
                return WorkScheduleListingFallbackReason.CombinedSelectors;
            }

            // Visible summaries stay on the existing full path.
            if (!filters.HideSummaries)
            {
                return WorkScheduleListingFallbackReason.VisibleSummaries;
            }

            // Absence filtering must remove rows before grouping, which only the existing path
            // does through its pre-pagination callback.
            if (filters.OnlyShowRowsWithAbsences)
            {
                return WorkScheduleListingFallbackReason.OnlyShowRowsWithAbsences;
            }

            // Neutral values here are HideUnassignedRows true, IgnoreRowStates true and every
            // other flag false. Any other value would add or drop rows beyond plain assigned
            // position rows, which the optimized path never builds.
            var candidateExpansionRequested = !filters.HideUnassignedRows
                                              || filters.OnlyUnassignedRows
                                              || !filters.IgnoreRowStates
                                              || filters.HideWorkData
                                              || filters.HideReadOnlyRows
                                              || filters.ShowResigned
                                              || filters.ShowDeletedPositions
                                              || filters.OnlyShowEmployeesWithFilteredShifts
                                              || filters.BypassOverviewNonStaffingData;
            if (candidateExpansionRequested)
            {
                return WorkScheduleListingFallbackReason.UnsupportedFilter;
            }

            // Paging counts, collapse-by-default, any non-empty id list and a non-empty text
            // filter all fall back. The optimized path has no paging or row filtering, so it
            // cannot honour them.
            var unsupportedOverviewFilter = filters.ShouldCollapseByDefault
                                            || filters.NrOfEmployeesToTake.HasValue
                                            || filters.NrOfEmployeesToSkip.HasValue
                                            || filters.NrOfDepartmentsToTake.HasValue
                                            || filters.NrOfDepartmentsToSkip.HasValue
                                            || filters.MaxNrOfEmployeesToTake.HasValue
                                            || filters.MinNrOfEmployeesToTake.HasValue
                                            || (filters.SkillIds != null && filters.SkillIds.Count > 0)
                                            || (filters.ShiftTypeIds != null && filters.ShiftTypeIds.Count > 0)
                                            || (filters.RowIds != null && filters.RowIds.Count > 0)
                                            || (filters.ShiftIds != null && filters.ShiftIds.Count > 0)
                                            || (filters.PublishedShiftIds != null && filters.PublishedShiftIds.Count > 0)
                                            || (filters.RequestedByPositionIds != null && filters.RequestedByPositionIds.Count > 0)
                                            || (filters.AbsenceCodeIds != null && filters.AbsenceCodeIds.Count > 0)
                                            || (filters.SummaryIds != null && filters.SummaryIds.Count > 0)
                                            || !string.IsNullOrEmpty(filters.TextFilter);
            return unsupportedOverviewFilter ? WorkScheduleListingFallbackReason.UnsupportedFilter : null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WorkScheduleListingRouteDiagnostics BuildDiagnosticsIfListenersAttached(WorkScheduleListingRoute route)
        {
            // Both listeners are checked; if neither is present, no diagnostics object is
            // allocated.
            var diagnosticsForTesting = ListingRouteDiagnosticsForTesting;
            if (diagnosticsForTesting == null && !_log.IsDebugEnabled) return null;

            return new WorkScheduleListingRouteDiagnostics
            {
                UseOptimizedPath = route.UseOptimizedPath,
                FallbackReason = route.FallbackReason,
            };
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void EmitListingRouteDiagnostics(WorkScheduleListingRouteDiagnostics diagnostics)
        {
            if (diagnostics == null) return;

            // The test hook receives the same object that gets logged, after the optimized path
            // has filled its counters.
            ListingRouteDiagnosticsForTesting?.Invoke(diagnostics);
            if (_log.IsDebugEnabled)
            {
                _log.Debug(
                    $"WSO listing route: use_optimized={diagnostics.UseOptimizedPath} " +
                    $"fallback_reason={diagnostics.FallbackReason} " +
                    $"candidates_considered={FormatCounter(diagnostics.CandidatesConsidered)} " +
                    $"candidates_after_filters={FormatCounter(diagnostics.CandidatesAfterFilters)} " +
                    $"rows_materialized={FormatCounter(diagnostics.RowsMaterialized)} " +
                    $"rows_enriched={FormatCounter(diagnostics.RowsEnriched)}");
            }
        }

        /// <summary>
        /// Null counters print as "-". For example, on the existing path all four counters stay
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static string FormatCounter(int? value) => value?.ToString() ?? "-";
        /// <summary>
        /// Loads the cache and returns an empty row list when work data cannot be accessed.
        /// GroupRows then gets two callbacks and exactly one of them is non-null, chosen by
        /// OnlyShowRowsWithAbsences.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleGroup> ListWorkScheduleOverviewGroupsExisting(WorkScheduleFetchOptions options, ITransactionHelper t, WorkScheduleListingRoute route)
        {
            // The caller's EmptyCache, access type and HideWorkData settings shape this cache,
            // unlike the fixed defaults used by the other lookups in this class.
            var usersCaches = GetUsersCacheOrAdd(options.EmptyCache, t, options.EmployeeAccessToPositionsType, options.Filters.HideWorkData);
            var rows = CanAccessWorkData(options.Filters.HideWorkData, options.Filters.PositionIds, usersCaches.PositionAssignments)
                ? EnsureCoverageAndGetOverviewWithFilteredRowsFromCache(usersCaches, options, t)
                : new List<WorkScheduleRow>();
            // With OnlyShowRowsWithAbsences the overview data is added
            // before pagination so absence filtering can remove rows and empty groups; otherwise
            // only the rows left after grouping are enriched.
            return GroupRows(rows, usersCaches, options, t,
                options.Filters.OnlyShowRowsWithAbsences ? new Action<List<WorkScheduleGroup>>(groups => { ApplyPrePaginationOverviewFilters(options, groups, usersCaches, t); }) : null,
                options.Filters.OnlyShowRowsWithAbsences ? null : new Action<List<WorkScheduleGroup>>(groups => { EnrichDisplayedRowsWithOverviewData(options, groups, usersCaches, t); }));
        }

        // Rows are selected from the requested PositionIds in request order and the resulting
        // groups are enriched with overview data.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleGroup> ListWorkScheduleOverviewGroupsOptimized(WorkScheduleFetchOptions options, ITransactionHelper t, WorkScheduleListingRoute route, WorkScheduleListingRouteDiagnostics diagnostics)
        {
            // Work-data access is decided once here; without it no cached rows are reused and
            // every position gets a fresh blank row.
            var usersCaches = GetUsersCacheOrAdd(options.EmptyCache, t, options.EmployeeAccessToPositionsType, options.Filters.HideWorkData);
            var hasWorkDataAccess = CanAccessWorkData(options.Filters.HideWorkData, options.Filters.PositionIds, usersCaches.PositionAssignments);

            // Maps each position id to the first assigned row in RowsWithAccess. Later rows for
            // the same position are ignored, and unassigned rows or rows without a position id are
            // skipped.
            var existingRowsByPosition = new Dictionary<long, WorkScheduleRow>();
            if (hasWorkDataAccess)
            {
                // Cache coverage is ensured only when row data will actually be read.
                EnsureCacheCoverageIfNeeded(usersCaches, options, t);
                foreach (var row in usersCaches.RowsWithAccess)
                {
                    if (row.IsUnassigned || row.PositionId == null) continue;
                    if (!existingRowsByPosition.ContainsKey(row.PositionId.Value)) existingRowsByPosition[row.PositionId.Value] = row;
                }
            }

            // Keeps requested ids that appear in the assignment cache, in request order, dropping
            // repeats. For example, [7, 3, 7, 9] with 9 not cached gives [7, 3], so
            // CandidatesConsidered is 2.
            var cachedPositionIds = new HashSet<long>(usersCaches.PositionAssignments.Keys);
            var orderedSelectedPositionIds = new List<long>();
            var seenPositionIds = new HashSet<long>();
            foreach (var positionId in options.Filters.PositionIds)
            {
                if (!cachedPositionIds.Contains(positionId) || !seenPositionIds.Add(positionId)) continue;
                orderedSelectedPositionIds.Add(positionId);
            }

            if (diagnostics != null) diagnostics.CandidatesConsidered = orderedSelectedPositionIds.Count;
            // A missing start date means today, and a missing end date equals the start date,
            // giving a one-day interval.
            var fromDate = options.Filters.StartDate ?? TimeProvider.CurrentTime.Today();
            var toDate = options.Filters.EndDate ?? fromDate;
            var materializedRows = new Dictionary<long, WorkScheduleRow>();
            foreach (var positionId in orderedSelectedPositionIds)
            {
                // Positions without cached position data, or not active within the interval,
                // produce no row.
                if (!usersCaches.PositionDataMap.TryGetValue(positionId, out var eligiblePosition)
                    || !eligiblePosition.IsActiveWithinInterval(fromDate, toDate))
                {
                    continue;
                }
                WorkScheduleRow row;
                // A cached row is copied without its days and then given the days kept by
                // GetFilteredDays. Positions with no cached row get a new employee row with empty
                // template data.
                if (existingRowsByPosition.TryGetValue(positionId, out var existingRow))
                {
                    row = existingRow.GetCopyWithoutDays();
                    row.Days = GetFilteredDays(existingRow, usersCaches, options);
                }
                else
                {
                    row = new WorkScheduleRow
                    {
                        Type = WorkScheduleRowType.Employee,
                        PositionId = positionId,
                        TemplateData = new RowTemplateData()
                    };
                }
                // The cached position data replaces whatever position the copied row carried, so
                // the date bounds below use the eligible position.
                row.Position = eligiblePosition;
                // Drops days outside the position's own start and end dates; a null bound leaves
                // that side open. For example, a position ending on the 10th loses its day for the
                // 11th.
                row.Days = row.Days.Where(day =>
                {
                    if (row.Position.StartDate != null && day.OverviewData.Date < row.Position.StartDate.Value) return false;
                    if (row.Position.EndDate != null && day.OverviewData.Date > row.Position.EndDate.Value) return false;
                    return true;
                }).ToList();
                // Keyed by position id; the ordered list above has no duplicates, so each position
                // is written at most once.
                materializedRows[positionId] = row;
            }
            if (diagnostics != null)
            {
                // No filter runs between materializing and counting here, so both counters get the
                // same value.
                diagnostics.CandidatesAfterFilters = materializedRows.Count;
                diagnostics.RowsMaterialized = materializedRows.Count;
            }
            var groups = BuildDepartmentRows(materializedRows, usersCaches);
            // This path does no paging, because paging filters fall back, so the total child count
            // equals the rows each group actually holds.
            groups.ForEach(g => { g.NrOfChildrenTotal = g.Rows.Count; });
            EnrichDisplayedRowsWithOverviewData(options, groups, usersCaches, t);
            // Counted after enrichment, across all groups.
            if (diagnostics != null) diagnostics.RowsEnriched = groups.Sum(g => g.Rows.Count);
            return groups;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleRow> EnsureCoverageAndGetOverviewWithFilteredRowsFromCache(UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            // Coverage must be ensured before the cache is filtered, or the filtered rows could
            // miss the requested range.
            EnsureCacheCoverageIfNeeded(usersCaches, options, t);
            return GetOverviewWithFilteredRowsFromCache(usersCaches, options);
        }

        // Gateway identities always have access to work data; otherwise the selected positions
        // must all belong to the current employee.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool CanAccessWorkData(bool hideWorkData, List<long> positionIds,
            Dictionary<long, EmployeeAssignmentCargoMini> positionAssignments)
        {
            // The identity is fetched before any check, even though hideWorkData can end the call
            // at once.
            var identity = AuditLogService.GetIdentity();
            // HideWorkData wins over every other rule, gateway identities included.
            if (hideWorkData) return false;
            if (identity.Type == IdentityType.Gateway) return true;
            if (positionIds.IsNullOrEmpty()) return false;

            // Ids missing from the assignments are ignored. For example, positions 5 and 6 both
            // held by employee 42 give [42], so access is granted only to employee 42. Positions
            // held by two employees, or none found at all, give false.
            var employeesWithAccess = positionIds
                .Where(id => positionAssignments.ContainsKey(id))
                .Select(id => positionAssignments[id].EmployeeId)
                .Distinct().ToList();
            return employeesWithAccess.Count == 1 && identity.EmployeeId.Value == employeesWithAccess[0];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ApplyPrePaginationOverviewFilters(WorkScheduleFetchOptions options, List<WorkScheduleGroup> groupsBase, UsersOverviewCaches usersCaches, ITransactionHelper transaction)
        {
            // Unassigned-only or bypass requests skip overview data entirely, so no absence
            // filtering happens either.
            if (options.Filters.OnlyUnassignedRows || options.Filters.BypassOverviewNonStaffingData) return;

            var allPositionIds = groupsBase.SelectMany(x => x.Rows).Where(x => x.PositionId != null).Select(x => x.PositionId.Value).ToList();
            // Rows without absences are removed while their data is populated. Groups left empty
            // are then dropped, so pagination never counts them.
            PopulateRowOverviewData(groupsBase, allPositionIds, options, usersCaches, transaction, removeRowsWithoutAbsences: true);

            groupsBase.RemoveAll(group => !group.Rows.Any());
        }

        // Same overview data, but rows without absences are kept.
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void EnrichDisplayedRowsWithOverviewData(WorkScheduleFetchOptions options, List<WorkScheduleGroup> groupsBase, UsersOverviewCaches usersCaches, ITransactionHelper transaction)
        {
            // Same skip rule as the pre-pagination filter, so the two callbacks behave alike apart
            // from row removal.
            if (options.Filters.OnlyUnassignedRows || options.Filters.BypassOverviewNonStaffingData) return;
            var allPositionIds = groupsBase.SelectMany(x => x.Rows).Where(x => x.PositionId != null).Select(x => x.PositionId.Value).ToList();
            PopulateRowOverviewData(groupsBase, allPositionIds, options, usersCaches, transaction, removeRowsWithoutAbsences: false);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<WorkScheduleGroup> ListShiftSummaryGroups(WorkScheduleFetchOptions options) => ListShiftSummaryGroups(options, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<WorkScheduleGroup> ListShiftSummaryGroups(WorkScheduleFetchOptions options, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // Uses the non-emptied cache with default access settings, then ensures coverage for
            // these options before filtering rows.
            var usersCaches = GetUsersCacheOrAdd(emptyCache: false, t, EmployeeAccessToPositionsType.NotSet, hideWorkData: false);
            EnsureCacheCoverageIfNeeded(usersCaches, options, t);
            var rows = GetOverviewWithFilteredRowsFromCache(usersCaches, options);

            // The gate yields the position ids to combine with and a reason when gating is off.
            // Both are passed on together with the requested count, which is 0 when PositionIds is
            // null.
            EvaluateEarlyPositionIdsGate(options.Filters, out var gatedPositionIds, out var gateDisabledReason);
            var groupsBase = CombineRowsWithAssignedPositions(rows, usersCaches.PositionAssignments, gatedPositionIds, gateDisabledReason, options.Filters.PositionIds?.Count ?? 0);
            // Whether summary groups come back depends on the page type and the identity's role,
            // checked inside the called method.
            return GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(groupsBase, usersCaches, options, t);
        });

        /// <summary>
        /// Delegates to the overview service with no transaction.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SetShiftNotToBeReplacedStatus(long shiftId) => _workScheduleOverviewService.SetShiftNotToBeReplacedStatus(shiftId, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void RemoveShiftStatus(long shiftId) => _workScheduleOverviewService.RemoveShiftStatus(shiftId, null);
        /// <summary>
        /// Returns the day for the first cached row with that position and an exactly equal date,
        /// time part included. It returns null when no row or no such day exists.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WorkScheduleDay GetWorkScheduleDayFromCache(long positionId, DateTime date, ITransactionHelper t)
        {
            var usersCaches = GetUsersCacheOrAdd(emptyCache: false, t, EmployeeAccessToPositionsType.NotSet, hideWorkData: false);
            return usersCaches.RowsWithAccess.Find(row => row.PositionId == positionId)?.Days.Find(day => day.OverviewData.Date == date);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<WorkScheduleRowForAml> GetDepartmentAmlViolations(AmlViolationsOptions options) => GetDepartmentAmlViolations(options, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<WorkScheduleRowForAml> GetDepartmentAmlViolations(AmlViolationsOptions options, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // When the caller gives no rows, department position rows are loaded for the options
            // before validation.
            if (options.Rows.IsNullOrEmpty()) options.Rows = GetPositionRowsForAml(options, t);
            // Validation runs after rows are filled in, so loaded rows are checked too.
            ThrowIfValidatingUnassignedRowsForAml(options.Rows);
            var amlResults = GetAmlResultsForOptions(options, t);
            // The sums and the rows actually calculated are merged back into per-row results.
            return CombineAMLCalculationResultsIntoRows(amlResults.SumsResult, amlResults.RowsToCalculate, options, t);
        });

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<WorkScheduleRowForAml> GetFirmAmlViolations(AmlViolationsOptions options) => GetFirmAmlViolations(options, null);
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<WorkScheduleRowForAml> GetFirmAmlViolations(AmlViolationsOptions options, ITransactionHelper transaction) => DataHelper.TransactionWrapper(transaction, t =>
        {
            // The same flow as the department variant, but missing rows are loaded at firm level.
            if (options.Rows.IsNullOrEmpty()) options.Rows = GetPositionRowsForAmlFirms(options, t);
            ThrowIfValidatingUnassignedRowsForAml(options.Rows);
            var amlResults = GetAmlResultsForOptions(options, t);
            return CombineAMLCalculationResultsIntoRows(amlResults.SumsResult, amlResults.RowsToCalculate, options, t);
        });
    }
}
