using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AsyncContext;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Service.Staffing.WorkSchedule.Summary;
using SupportLibrary.Data;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleBaseDetailService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(WorkScheduleBaseDetailService));

        private static Action<WorkScheduleEarlyPositionPelrimexGateDiagnostics> EarlyPositionPelrimexGateDiagnosticsCallback
        {
            get { return eih; }
            set { eih = value; }
        }

        private static void ValidateNoUnassignedRowsForAml(IEnumerable<WorkScheduleRowForAml> rows)
        {
            // Negative PositionId marks an unassigned row; one such row rejects the whole set.
            if (rows.Any(x => x.PositionId < 0))
                throw new InvalidOperationException(DontSupportAMLForUnassignedRows);
        }

        protected List<int> ListDistinctEmployeePelrimex(IEnumerable<WorkScheduleRowForAml> rows)
        {
            return rows.Where(x => x.EmployeeId.HasValue).Select(x => x.EmployeeId.Value).Distinct().ToList();
        }

        protected List<int> ListAllSchemePelrimexUsedByRows(IEnumerable<WorkScheduleRowForAml> rows, UsersWorkScheduleCaches usersCache)
        {
            List<int> listOfSchemePelrimex = new List<int>();

            // Scheme pelrimex can repeat across rows, so they are de-duplicated below.
            listOfSchemePelrimex = rows.SelectMany(x => GetSchemePelrimex(x, usersCache)).ToList();

            return listOfSchemePelrimex.Distinct().ToList();
        }

        protected void UpdateUsersCachePositionDataMapForUnassignedPositions(
            IEnumerable<WorkScheduleRow> rows,
            UsersWorkScheduleCaches usersCaches,
            ITransactionHelper t)
        {
            WorkSchedulePositionService workSchedulePositionService = new WorkSchedulePositionService();

            // Position lists are fetched once per PositionId and stored in PositionCompleteMap, so
            // later calls read from the cache. Null or empty lists are dropped.
            var unassignedPositions = rows.Where(x => x.IsUnassigned).Select(x => usersCaches.PositionCompleteMap.GetOrAdd(x.PositionId, () => workSchedulePositionService.GetWorkSchedulePositionById(x.PositionId, t).ToList())).Where(x => !x.IsNull() && !x.IsEmpty())
                .SelectMany(x => x).ToList();

            unassignedPositions.ForEach(position =>
            {
                // Existing entries are kept; only positions missing from the map are added.
                if (!usersCaches.PositionDataMap.ContainsKey(position.Id))
                {
                    usersCaches.PositionDataMap.Add(position.Id, position);
                }
            });
        }

        protected UsersWorkScheduleCaches GetUsersListingCacheOrAdd(bool emptyCache, string cacheNameForUser, ITransactionHelper t)
        {
            UsersWorkScheduleCaches usersCaches;
            // Both branches end in GetOrAdd. With emptyCache the old entry is removed first, which
            // forces a rebuild from the database.
            if (emptyCache)
            {
                // Remove cache if it exist, then create a new cache
                LocalMemoryCache.RemoveCache(cacheNameForUser);

                // Get or add the cached base data
                usersCaches = LocalMemoryCache.GetOrAdd(cacheNameForUser, () =>
                {
                    // The cache is built with a null userId, so the identity inside it must be set
                    // per call afterwards.
                    return BuildUsersBaseCache(null, t);
                });
            }
            else
            {
                usersCaches = LocalMemoryCache.GetOrAdd(cacheNameForUser, () =>
                {
                    return BuildUsersBaseCache(null, t);
                });
            }

            // Need to invalidate before returning so that user id is correct
            usersCaches.InvalidateCacheBeforeReturningForUser(AuditLogService.GetIdentity().BrukerId);

            return usersCaches;
        }

        protected List<WorkScheduleRowForAml> GetRowsToCalculateForAml(
            Dictionary<long, WorkSchedulePosition> positionDataMap,
            List<WorkScheduleRowForAml> rows,
            Dictionary<int, Cargo.Enhet.DepartmentNameNrCargo> departmentMap)
        {
            List<WorkScheduleRowForAml> rowsForAml = new List<WorkScheduleRowForAml>();
            foreach(var row in rows)
            {
                WorkSchedulePosition position;
                if (positionDataMap.TryGetValue(row.PositionId, out position))
                    row.DepartmentId = position.Department.Id;

                // Throws KeyNotFoundException when the row's DepartmentId is not in departmentMap.
                // A row whose position is in positionDataMap is checked against that position's
                // department, overwriting the DepartmentId it came with.
                var department = departmentMap[row.DepartmentId];
                if (department != null && department.IsPayrollDepartment)
                {
                    rowsForAml.Add(row);
                }
            }

            return rowsForAml;
        }

        private UsersWorkScheduleCaches BuildUsersBaseCache(string userId, ITransactionHelper t)
        {
            UsersWorkScheduleCaches usersCache = new UsersWorkScheduleCaches();
            usersCache.ShiftTypeMap = ListMeetingTimeCodesMap().ToDictionary(x => x.Id);
            usersCache.EmployeeDepartmentPositionIdMap = ListEmployeeDepartmentPositionIdMap(t);
            usersCache.DepartmentPositionsMap = ListAllDepartmentPositionsMap();
            usersCache.PositionDataMap = ListAllPositionsMap(t);
            // Uses a second ListAllPositionsMap call, so this map holds different objects from
            // PositionDataMap.
            usersCache.PositionCompleteMap = ListAllPositionsMap(t).Select(x => x.Value).ToList().ToCompleteMap();
            usersCache.PositionSchemeMap = ListAllPositionSchemesMap();
            usersCache.PositionRoleMap = ListAllPositionRolesMap();
            usersCache.DepartmentMap = ListAllDepartmentMap(t);
            usersCache.DepartmentSchemeMap = ListAllDepartmentSchemesMap();
            usersCache.DepartmentRoleMap = ListAllDepartmentRolesMap();
            usersCache.SchemeDepartmentMap = ListAllSchemeDepartmentsMap();
            usersCache.RoleMap = ListAllRolesMap();
            usersCache.PositionAssignments = ListAllAssignments(t);
            usersCache.SchemeCache = ListSchemesForWorkSchedule(t);
            usersCache.IdentityCache = GetUserIdentity(userId);

            // Sort groups by name
            usersCache.DepartmentPositionsMap = usersCache.DepartmentPositionsMap.ToDictionary(x => x.Key,
                x => x.Value.OrderByNaturalSort(g => g.Department.Number_Name).ToList());
            return usersCache;
        }

        protected static string GetListingCacheNameForUser(string listingCachePrefix, string userId)
        {
            // Example: prefix "ws" and user "u1" give "ws-u1"; each user gets a separate cache
            // entry.
            return $"{listingCachePrefix}-{userId}";
        }

        private List<WorkScheduleGroup> GetGroups(IEnumerable<WorkScheduleRow> rows, UsersWorkScheduleCaches usersCaches, WorkScheduleFetchOptions options, ITransactionHelper t, Action<List<WorkScheduleGroup>> prePaginationFilter = null, Action<List<WorkScheduleGroup>> postPaginationEnrichment = null)
        {
            // With IgnoreRowStates set, no row states are loaded and groups keep whatever RowState
            // they already had.
            var rowStates = options.Filters.IgnoreRowStates ? new List<WorkScheduleRowState>() : _workScheduleRowStateService.ListRowStates(new WorkScheduleRowStateFilter(), t);

            var unassignedGroups = GetGroupsForUnassigned(rows, usersCaches, options);

            // Returns early, before the position gate, department groups, pagination and
            // summaries, so only unassigned groups come back, unpaged.
            if (options.Filters.OnlyUnassignedRows)
            {
                //For unassigned positions we dont need to do extra work. Just return what we have so far
                AttachRowPropertiesForGroups(unassignedGroups, rowStates);
                return unassignedGroups;
            }

            List<long> earlyPositionPelrimex;
            WorkScheduleEarlyPositionPelrimexGateDisabledReason earlyPositionGateReason;
            // The gate decides which early position pelrimex, if any, narrow the assigned positions
            // merged into the rows.
            EvaluateEarlyPositionPelrimexGate(
                options.Filters,
                out earlyPositionPelrimex,
                out earlyPositionGateReason);

            var combinedRows = CombineRowsWithAssignedPositions(
                rows,
                usersCaches.PositionAssignments,
                earlyPositionPelrimex,
                earlyPositionGateReason,
                options.Filters.PositionPelrimex?.Count ?? 0);

            var groups = CombineUnassignedAndEmployeeRowsWithFilters(combinedRows, unassignedGroups, rowStates, usersCaches, options, t);

            //Hook to allow callers to filter before pagination is done.
            prePaginationFilter?.Invoke(groups);

            groups.ForEach(group =>
            {
                // The total is taken after the pre-pagination hook and before paging, so it
                // reflects the filtered but unpaged row count of each group.
                group.NrOfChildrenTotal = group.Rows.Count();
            });

            // Paging happens only after the unassigned and department groups are combined and
            // filtered, so offsets apply across all of them together.
            var result = FilterGroupsAndRowsByOffset(groups, options);

            postPaginationEnrichment?.Invoke(result);

            // Summaries are built from combinedRows, not the paged result, so they cover every row
            // regardless of the current page.
            var summaryGroups = GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(combinedRows, usersCaches, options, t);

            AttachRowPropertiesForGroups(summaryGroups, rowStates);

            var unassignedGroupIndex = result.FindIndex(x => x.IsUnassignedGroup);

            // Summary groups go directly after the unassigned group when this page has one,
            // otherwise at the very top. They are added after pagination, so they never count
            // toward the page offset or size.
            result.InsertRange(unassignedGroupIndex == -1 ? 0 : unassignedGroupIndex + 1, summaryGroups);

            return result;
        }

        private List<WorkScheduleGroup> CombineUnassignedAndEmployeeRowsWithFilters(
            IEnumerable<WorkScheduleRow> combinedRows,
            List<WorkScheduleGroup> unassignedGroups,
            List<WorkScheduleRowState> rowStates,
            UsersWorkScheduleCaches usersCaches,
            WorkScheduleFetchOptions options,
            ITransactionHelper t)
        {
            var employeeRows = FilterEmployeeRows(combinedRows, usersCaches, options, t);
            var departmentGroups = BuildDepartmentRows(employeeRows, usersCaches);

            var groups = unassignedGroups.Concat(departmentGroups).ToList();

            AttachRowPropertiesForGroups(groups, rowStates);

            return groups;
        }

        private static void AttachRowPropertiesForGroups(List<WorkScheduleGroup> groups, List<WorkScheduleRowState> rowStates)
        {
            if (groups.IsNullOrEmpty())
                return;

            // With no saved states, nothing is attached.
            if (rowStates.Count == 0)
            {
                return;
            }

            foreach (var rowState in rowStates)
            {
                // Only the first group matching both type and id gets the state; a later state for
                // the same group overwrites an earlier one.
                var wsGroup = groups.Find(x => x.Type == rowState.GroupType && x.Id == rowState.GroupId);

                if (wsGroup != null)
                {
                    wsGroup.RowState = rowState;
                }
            }
        }

        private static List<WorkScheduleGroup> GetSummaryGroupsIfPageTypeAndIdentityRoleSupportIt(
            IEnumerable<WorkScheduleRow> combinedRows,
            UsersWorkScheduleCaches usersCaches,
            WorkScheduleFetchOptions options,
            ITransactionHelper transactionHelper)
        {
            var summaryGroups = new List<WorkScheduleGroup>();
            // API key identities never get summary groups.
            if (AuditLogService.GetIdentity().Type == Cargo.AuditLog.IdentityType.ApiKey)
                return summaryGroups;

            var pageTypeEnum = AsyncContextHelper.GetPageTypeFromContext();

            if (pageTypeEnum == null)
                return summaryGroups;

            // Summary groups are only built for these two page types.
            if (pageTypeEnum != Cargo.WebHovedMenyEnum.Sjukarov &&
                pageTypeEnum != Cargo.WebHovedMenyEnum.Overikt)
                return summaryGroups;

            SummaryGroupsBuilder builder = new SummaryGroupsBuilder(usersCaches.ShiftTypeMap, options, combinedRows, transactionHelper);

            summaryGroups = builder.GetGroupsForSummaries();

            return summaryGroups;
        }

        private List<WorkScheduleGroup> GetGroupsForUnassigned(
            IEnumerable<WorkScheduleRow> rows,
            UsersWorkScheduleCaches usersCache,
            WorkScheduleFetchOptions options)
        {
            var unassignedWorkScheduleGroups = new List<WorkScheduleGroup>();
            var unassignedWorkScheduleRows = rows.Where(x => x.IsUnassigned).ToList();

            var unassignedRows = FilterUnassignedRows(unassignedWorkScheduleRows.ToList(), options, usersCache);
            var unassignedGroup = GetUnassignedGroupWithRows(unassignedRows, options);

            // A null group means there is nothing to show, so the list stays empty.
            if (unassignedGroup != null)
                unassignedWorkScheduleGroups.Add(unassignedGroup);

            return unassignedWorkScheduleGroups;
        }

        private DateTimeInterval? GetSchemeFromTo(DateTime date, SchemeWithDetailedWorkHours scheme)
        {
            // Without both times no interval can be built. Because of this check, the null
            // fallbacks further down never take effect.
            if (scheme.StartTime == null || scheme.EndTime == null)
                return null;

            int startDay = !scheme.StartDay.HasValue ? 0 : (int)scheme.StartDay.Value - 1;
            int endDay = !scheme.EndDay.HasValue ? 0 : (int)scheme.EndDay.Value - 1;

            // Day values are taken as 1-based, so day 1 (or none) means the given date. Example:
            // StartDay 2 with StartTime 22:00 on 3 March gives 4 March 22:00.
            var schemeStart = date.Date.Add(scheme.StartTime == null ? TimeSpan.Zero : scheme.StartTime.GetValueOrDefault().TimeOfDay).AddDays(startDay);
            var schemeEnd = date.Date.Add(scheme.EndTime == null ? TimeSpan.Zero : scheme.EndTime.GetValueOrDefault().TimeOfDay).AddDays(endDay);

            return new DateTimeInterval(schemeStart, schemeEnd, false);
        }

        private Dictionary<int, SchemeWithDetailedWorkHours> ListWorkScheduleTimesFromScheme()
        {
            return ListSchemesForWorkSchedule(null);
        }
    }
}
