using MethodBoundaryAspect.Fody.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.Caching;
using Dapper;
using Itenso.TimePeriod;
using WorkScheduleOverviewRow = Calmeria.Cargo.Staffing.WorkSchedule.Overview.WorkScheduleOverviewRow;
using WorkScheduleOverviewRowsChangeResult = Calmeria.Cargo.Staffing.WorkSchedule.Overview.WorkScheduleOverviewRowsChangeResult;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        public WorkScheduleOverviewDetailService() : base(MemoryCache, _memoryCacheKeys)
        {
            _taskHandler = new DefaultTaskHandler();
        }

        /// <summary>
        /// When push is enabled, optimizations are loaded in a separate read-committed transaction
        /// with caching off, and the result is discarded.
        /// </summary>
        public static void OverviewServiceChangeListener(WorkScheduleOverviewRowsChangeResult changes)
        {
            if (EditionConfig.IsWorkScheduleOverviewPush)
            {
                try
                {
                    // Optimizations are loaded only when a pattern other than production and
                    // wildcard exists and a production pattern is also present; otherwise empty
                    // sets are used.
                    _ = ListenerUtil.ExecuteWithTimeOutWarning(() => TransactionHelper.Use(TransactionType.ReadCommitted, new TransactionContext { DisableCache = true }, t =>
                            NotificationRecipientPatterns.Any(m => m.Key != Patterns.WorkScheduleOverviewProduction &&
                                m.Key != Patterns.Wildcard)
                                ?
                                    (NotificationRecipientPatterns.Any(m => m.Key != Patterns.WorkScheduleOverview && m.Key == Patterns.WorkScheduleOverviewProduction &&
                                        m.Key != Patterns.Wildcard)
                                        ? GetOptimizations(t)
                                        : new Optimizations(new HashSet<long>(), new Dictionary<long, PathHierarchy>(), new Dictionary<long, HashSet<int>>()))
                                : new Optimizations(new HashSet<long>(), new Dictionary<long, PathHierarchy>(), new Dictionary<long, HashSet<int>>()), assumedTimeSeconds: 10), "OverviewServiceChangeListener.GetOptimizations");
                }
                catch (Exception ex)
                {
                    Cargo.Log.Exception(ex, $"Error obtaining optimizations from DB in '{nameof(OverviewServiceChangeListener)}'");
                }
            }
        }

        public Dictionary<int, SchemeWithDetailedWorkHours> ListCachedSchemes()
        {
            return TransactionHelper.Use(
                        t => ListCachedSchemesCore(t));
        }

        internal Dictionary<int, SchemeWithDetailedWorkHours> ListCachedSchemes(ITransactionHelper transaction)
        {
            return ListCachedSchemesCore(transaction);
        }

        /// <summary>
        /// Retrives <see cref="WorkScheduleOverview"/> entities by the given options.
        /// </summary>
        /// <param name="options">
        /// <para>The filtering and pagination options.</para>
        /// </param>
        /// <returns>An array of search results.</returns>
        /// <exception cref="ValidationException"/>
        /// <exception cref="UnprocessableEntityException"/>
        /// <exception cref="UnauthorizedException.MissingFunctionalAccessException"/>
        /// <exception cref="DataAccessException.NotFoundException"/>
        /// <exception cref="Exception"/>
        public List<WorkScheduleGroup> ListWorkScheduleOverviewGroups(WorkScheduleFetchOptions options)
        {
            return TransactionHelper.Use(
                        t => ListWorkScheduleOverviewGroupsCore(options, t));
        }

        internal List<WorkScheduleGroup> ListWorkScheduleOverviewGroups(WorkScheduleFetchOptions options, ITransactionHelper transaction)
        {
            return ListWorkScheduleOverviewGroupsCore(options, transaction);
        }

        /// <summary>
        /// Decides whether the optimized listing route is eligible for the supplied request.
        /// </summary>
        /// <param name="options">The request-level options.</param>
        /// <returns>
        /// <c>Optimized</c> when the optimized route should handle the
        /// request; the matching fallback route otherwise.
        /// </returns>
        private static WorkScheduleListingRoute ChooseListingRoute(WorkScheduleFetchOptions options)
        {
            // A null disqualifier means the optimized route is used; any reason maps to its own
            // fallback route.
            WorkScheduleListingFallbackReason? disqualifier = FindDisqualifyingShape(options);
            return disqualifier == null
                ? WorkScheduleListingRoute.Optimized
                : WorkScheduleListingFallbackReason.ToFallbackRoute(disqualifier.Value);
        }

        /// <summary>
        /// Inspects the request for a known disqualifier before the route
        /// decision is made.
        /// </summary>
        private static WorkScheduleListingFallbackReason? FindDisqualifyingShape(WorkScheduleFetchOptions options)
        {
            // The service-level kill-switch is the outermost gate.
            if (!EditionConfig.WorkScheduleOverviewCursorEnabled)
            {
                // With the cursor setting off, every request takes the fallback route before any
                // other check runs.
                return WorkScheduleListingFallbackReason.KillSwitchOff;
            }

            return null;
        }

        /// <summary>
        /// Builds the diagnostics event for the listing-route log channel.
        /// </summary>
        /// <param name="route">The chosen route.</param>
        /// <returns>
        /// The populated diagnostics event when listeners are attached; <c>null</c>
        /// when no listener is wired.
        /// </returns>
        private static WorkScheduleListingRouteDiagnostics BuildDiagnosticsIfListenersAttached(WorkScheduleListingRoute route)
        {
            // No event is built without listeners, so the optimized path then queries the count
            // itself and skips emitting.
            return ListenerUtil.CurrentListenersObject != null
                ? new WorkScheduleListingRouteDiagnostics
                {
                    ChosenRoute = route,
                }
                : null;
        }

        /// <summary>
        /// Emits the diagnostics event through the installed publisher delegate.
        /// When no delegate is installed the call is a no-op.
        /// </summary>
        /// <param name="diagnostics">The diagnostics event to forward.</param>
        private static void EmitListingRouteDiagnostics(WorkScheduleListingRouteDiagnostics diagnostics)
        {
            listingRouteDiagnosticsPublisher?.Invoke(diagnostics);
        }

        /// <summary>
        /// Renders an optional counter for the diagnostics log line;
        /// <c>null</c> is rendered as <c>null</c>.
        /// </summary>
        private static string FormatCounter(int? value)
        {
            return value.HasValue ? value.Value.ToString() : "null";
        }

        private List<WorkScheduleGroup> ListWorkScheduleOverviewGroupsExisting(WorkScheduleFetchOptions options, ITransactionHelper t, WorkScheduleListingRoute route)
        {
            return ListWorkScheduleOverviewGroups(options, t, route, diagnostics: null);
        }

        /// <summary>
        /// Lists the work schedule groups through the optimized route. When the
        /// diagnostics event is non-null, its total and pagination fields are
        /// populated and it is emitted at the end.
        /// </summary>
        private List<WorkScheduleGroup> ListWorkScheduleOverviewGroupsOptimized(WorkScheduleFetchOptions options, ITransactionHelper t, WorkScheduleListingRoute route, WorkScheduleListingRouteDiagnostics diagnostics)
        {
            // Callers must never pass the plain fallback route to this method.
            Debug.Assert(route != WorkScheduleListingRoute.Fallback,
                "Fallback branch is a P13-C deliverable; P13-A/B suppress it at the route-decision layer.");

            WorkScheduleListingResult listingResult = fetchWorkScheduleOverview(options, t);
            List<WorkScheduleOverviewRow> overviewRows = listingResult.WorkScheduleOverviewRows;
            UsersOverviewCaches usersOverviewCaches = null;
            try
            {
                usersOverviewCaches = CachesGroupingHelper.GroupUsersOverviewCachesByEmployeeAssignment(getCachedUserWithAssignment(t));
                List<WorkScheduleRow> workScheduleOverviewWithFilteredRowsFromCache = EnsureCoverageAndGetOverviewWithFilteredRowsFromCache(usersOverviewCaches, options, t);
                // A null token is replaced by the listing's token, so the date-range bucket lookup
                // above already ran without it and later paging reads this value.
                if (options.ContinuationToken == null)
                {
                    options.ContinuationToken = listingResult.NewContinuationToken;
                }

                // Fetch the total count of the result set but discard results.
                int? totalRecords = diagnostics != null ? diagnostics.OptimizedCountOfAll : TotalCountOfListingRequest(t, options);

                // A page size of 0 means the configured maximum, so a request of 0 still pages;
                // e.g. a configured maximum of 50 takes the first 50 distinct work schedule ids.
                int limit = options.MaximumPageSize == 0 ? EditionConfig.WorkScheduleOverviewMaximumPageSize : (int)options.MaximumPageSize;
                // Distinct comes before Take so the limit counts work schedules, not rows; five
                // rows for one schedule use one slot of the page.
                HashSet<int> paginatedFilteredWorkScheduleIds = workScheduleOverviewWithFilteredRowsFromCache
                    .Select(entry => entry.WorkScheduleId)
                    .Distinct()
                    .Take(limit)
                    .ToHashSet();
                if (diagnostics != null)
                {
                    diagnostics.OptimizedPaginationTotal = paginatedFilteredWorkScheduleIds.Count;
                    diagnostics.OptimizedPaginationTotalFirstPage = diagnostics.OptimizedPaginationTotal;
                    diagnostics.OptimizedFilteredRows = workScheduleOverviewWithFilteredRowsFromCache.Count;
                }
                List<WorkScheduleGroup> groups = BuildCompatGroupsFromCachedRows(usersOverviewCaches, options, t, workScheduleOverviewWithFilteredRowsFromCache, paginatedFilteredWorkScheduleIds);

                PagedEntityResult listingRequest = new PagedEntityResult(getWorkScheduleOverviewListingRequest(t: t));
                // totalRecords is logged as `(skipped)` when the count was not computed.
                int? entryCount = diagnostics != null ? diagnostics.OptimizedGroupCount : groups?.Count;
                    Cargo.Log.Info($"Phase 5 optimized listing count of all O(1) — route={route}, keyset={(options.ControlQueryPlan?.UsedKeysetDrivenFetch == true ? 1 : 0)}, groupCount={FormatCounter(entryCount)}, filteredRows={workScheduleOverviewWithFilteredRowsFromCache.Count}, totalRecords={(totalRecords.HasValue ? totalRecords.ToString() : "(skipped)")}, paginationTotal={(diagnostics != null ? diagnostics.OptimizedPaginationTotal : paginatedFilteredWorkScheduleIds.Count)}, firstTotal={(diagnostics != null ? diagnostics.OptimizedPaginationTotalFirstPage : paginatedFilteredWorkScheduleIds.Count)}"
                    );
                if (EditionConfig.WorkScheduleOverviewCachePrintWhenGroupsNotFound && (groups == null || groups.Count == 0))
                {
                    List<WorkScheduleOverview> allWorkScheduleIds = new WorkScheduleOverviewRepository().ListWorkScheduleOverviewByListingRequest(listingRequest, t);
                    _ = new WorkScheduleOverviewCacheHandler().PrintFromWorkScheduleOverviewAllFacts(t, allWorkScheduleIds, usersOverviewCaches);
                }
                // A page size of 0 means the configured maximum page size.
                if (totalRecords.HasValue && totalRecords.Value > 0 &&
                        (options.MaximumPageSize == 0 ? EditionConfig.WorkScheduleOverviewMaximumPageSize : options.MaximumPageSize) <= paginatedFilteredWorkScheduleIds.Count)
                {
                    // Return a next cursor being nullable if there's not more data in the result set that can be fetched given the paging details.
                    string nextCursor = paginatedFilteredWorkScheduleIds.Count != 0 ? paginatedFilteredWorkScheduleIds.Last().ToCursorToken() : null;
                    // The listener task runs outside the current transaction, so it must not
                    // depend on work that is still uncommitted here.
                    _taskHandler.StartParallelTask(() =>
                                    fireListingConcluded(overviewRows, groups.Select(x => x.Position.PositionId).ToHashSet(), nextCursor, t), t: t, ignoreTransaction: true);

                    listingResult.NewContinuationToken = nextCursor;
                }
                else
                {
                    // The concluded event is raised on every page, with a null cursor when there
                    // is nothing further to fetch.
                    _taskHandler.StartParallelTask(() =>
                                    fireListingConcluded(overviewRows, groups.Select(x => x.Position.PositionId).ToHashSet(), null, t), t: t, ignoreTransaction: true);
                }

                return groups;
            }
            finally
            {
                // Route decision log: explicit signal of which route served the request.
                Cargo.Log.Info($"Requested listing DONE! — route={route}, actualRecords_count={overviewRows.Count}, fallback={FormatCounter(diagnostics?.FallbackCount)}, relationExpansionCount={FormatCounter(diagnostics?.RelationExpansionCount)}, relationPositions={FormatCounter(diagnostics?.RelationPositionCount)}, relationOrganizations={FormatCounter(diagnostics?.RelationOrganizationCount)}, relationAssignments={FormatCounter(diagnostics?.RelationAssignmentCount)}"
                    );
                    Cargo.Log.Info($"Phase B assembler={diagnostics?.AssemblerVersion ?? "n/a"}, compatEmittedCursor={(diagnostics != null && diagnostics.CompatEmittedCursor ? 1 : 0)}, legitimacyDecision={(diagnostics?.LegitimacyProofFallbackDecision ?? "fallback")}"
                    );
                // Emit also when only a total was measured.
                if (diagnostics != null && (diagnostics.AssemblerVersion != null || diagnostics.OptimizedPaginationTotal.HasValue))
                {
                    EmitListingRouteDiagnostics(diagnostics);
                }
            }
        }

        /// <summary>
        /// Ensures cached overview and detail rows cover the buckets referenced by the
        /// requested date range, and returns the filtered overview rows from the cache.
        /// </summary>
        private List<WorkScheduleRow> EnsureCoverageAndGetOverviewWithFilteredRowsFromCache(UsersOverviewCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t)
        {
            DateTime startDate = options.DateRange.Start;
            DateTime endDate = options.DateRange.End;

            // Buckets from the date-range query and from GetBucketIds are joined without removing
            // duplicates, so a bucket found by both is passed on twice.
            List<WorkScheduleBucket> bucketsToProcess = [
                .. new WorkScheduleBucketRepository().ListBucketIdsFromDateRange(startDate.InUtcTime(), endDate.InUtcTime(), options.PositionIds.ToArray(), t),
                .. GetBucketIds(options, t)
            ];

            // A null result from the coverage step is treated as an empty list so the
            // created-overview check below always gets a list.
            List<WorkScheduleOverview> coverageOverviews = new(EnsureCachedWorkScheduleCoverage(usersCaches, bucketsToProcess, t) ?? []);
            List<WorkScheduleOverview> queryOverviews = getCachedWorkScheduleOverview(usersCaches, bucketsToProcess, t);
            Cargo.Log.Debug($"[WorkScheduleOverviewDetailService] ensureCachedWorkScheduleCoverage call 279 count={coverageOverviews?.Count ?? 0}");
            (int fiscalYear, _) = decryptContinuationToken(options.ContinuationToken, options.DateRange.Start);

            // For each employee the best position is picked preferring a currently active
            // assignment; entries with no position, no details or no overviews are dropped below.
            List<(List<WorkScheduleDetail> detailResult, List<WorkScheduleOverview> overviewResult, List<PositionCargo> position)> preemptive_ = usersCaches.UserAssignmentPositions.Select(g =>
                        {
                            (PositionCargo positionCargo, int personnelEntityId, AssignmentDetailCargo assignment) = GetBestPositionCargoByApplicabilityStyle(g.Value, ApplicabilityStyle.PreferCurrentlyActive);
                            // points out employees of a position (optimistic assumption):
                            var employeesByPosition = usersCaches.UserAssignmentPositions.Where(y => positionCargo != null && y.Key == positionCargo.PositionId && assignment != null).ToArray();
                            // points out work schedule overview of given employees
                            List<WorkScheduleOverview> overviewsByEmployee = usersCaches.OverviewsByEmployee.Where(y => employeesByPosition.Any(z => z.Key == y.Key)).SelectMany(x => x.Value).ToList();
                            // points out relationships between holiday roll-over and overviews
                            List<WorkScheduleDetail> detailsByResourceAndOverview = usersCaches.DetailsByResource.Where(y => overviewsByEmployee.Any(z => z.Id == y.WorkScheduleId)).ToList();
                            return (detailResult: detailsByResourceAndOverview, overviewResult: overviewsByEmployee, position: positionCargo == null ? new List<PositionCargo>() : new List<PositionCargo> { positionCargo });
                        })
                .Where(pair => pair.position.Count > 0 && pair.detailResult.Any() && pair.overviewResult.Any()).ToList();

            ConcurrentBag<(List<WorkScheduleDetail> detailResult, List<WorkScheduleOverview> overviewResult, List<PositionCargo> position)> preemptive = [.. preemptive_];
            // Only entries for which the coverage check returns an overview are added to the query
            // set; null results are filtered out.
            List<WorkScheduleOverview> createdOverviews = [.. preemptive.SelectMany(pair =>
                        ValidateCoverageCriteria(pair.detailResult, pair.overviewResult, pair.position, fiscalYear, null, null, coverageOverviews))
                    .Where(pair => pair != null)];
            
            Cargo.Log.Debug($"[WorkScheduleOverviewDetailService] ensureCachedWorkScheduleCoverage call 296 count={createdOverviews?.Count ?? 0}");
            queryOverviews.AddRange(createdOverviews);

            // When this setting is on, every cached overview row matching the request is returned
            // and the coverage-built query set is not used for filtering.
            bool preventAddingCoverage = EditionConfig.OptsV6Setting;
            List<WorkScheduleRow> filteredOverviewResult = preventAddingCoverage ? usersCaches.ListOverviewAll(options.ToOverviewListingRequest()).SelectMany(n => n.Value).ToList()
                :  (queryOverviews
                    ?.Select(n => usersCaches.ListOverviewAll(options.ToOverviewListingRequest()).FirstOrDefault(w => w.Value.Exists(q => q.Id == n.Id)))
                    .Where(z => z.Value != null).SelectMany(n => n.Value).Where(e => e != null).ToList() ?? []);

            // Removes the rows before the continuation token to preserve pagination.
            options.RemovePreviousRowsUntilContinuationToken(filteredOverviewResult);

            _ = filteredOverviewResult.RemoveAll(w => w == null);

            return filteredOverviewResult;
        }

        /// <summary>
        /// Determines whether work data may be shown for the given positions.
        /// </summary>
        /// <param name="hideWorkData">Whether work data is to be hidden unless an assignment is running.</param>
        /// <param name="positionIds">The position ids in the listing scope.</param>
        /// <param name="positionAssignments">The assignments by position id.</param>
        /// <returns>TRUE when work data may be accessed.</returns>
        private static bool CanAccessWorkData(bool hideWorkData, List<long> positionIds, Dictionary<long, EmployeeAssignmentCargoMini> positionAssignments)
        {
            // When hiding is off, work data is always accessible, whatever the assignments are.
            if (hideWorkData)
            {
                // Check if no assignments exist in the specified positions
                Dictionary<long, EmployeeAssignmentCargoMini> assignmentsInPosition =
                    positionAssignments.Where(pair => positionIds.Contains(pair.Key))
                                       .ToDictionary(pair => pair.Key, pair => pair.Value);

                // An empty position list, or positions with no assignments, deny access when
                // hiding is on.
                if (assignmentsInPosition.Count == 0)
                {
                    // No assignments in the specified positions, hence no access to work data
                    return false;
                }

                // Access needs at least one assignment that is not vacant and whose time range is
                // still running.
                if (assignmentsInPosition.All(
                        assignment => assignment.Value.IsVacant || !assignment.Value.ContinuousTimeRange.IsRunning()))
                {
                    // All assignments are vacant or expired.
                    return false;
                }
            }

            return true;
        }
    }
}
