/*
 * Filters, merges and groups work schedule positions and rows for a schedule fetch. Position lists
 * pass through separate filter steps: free text, department, position or manager ids, skills,
 * read-only rows and the active date interval. Most steps return the input list itself when their
 * filter is unset. CombineRowsWithAssignedPositions joins existing assigned rows with placeholder
 * rows for assigned positions that have no row, optionally limited to a set of position ids, and
 * reports what it did to a test hook or the debug log. The remaining helpers build the unassigned
 * group and the department groups, and collect the distinct employee and scheme ids used by AML
 * rows.
 */
using log4net;
using log4net.Util;
using Newtonsoft.Json;
using RestSharp;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Resources;
using Calmeria.Service.Staffing.WorkSchedule;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Returns one row per position: placeholder Employee rows for assigned positions that have
        /// no existing row come first, then the existing non-unassigned rows. A non-empty
        /// positionIdsFilter limits both sources to those ids. Example: rows for positions 1 and 2,
        /// assignments for 2 and 3, no filter, gives a new row for 3, then rows 1 and 2. With
        /// filter [2,3] the result is a new row for 3, then row 2. ToDictionary throws if two
        /// existing rows share a PositionId. gateDisabledReason and the count only feed the
        /// diagnostics.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<WorkScheduleRow> CombineRowsWithAssignedPositions(IEnumerable<WorkScheduleRow> rows, Dictionary<long, EmployeeAssignmentCargoMini> positionAssignments, List<long> positionIdsFilter, WorkScheduleEarlyPositionIdsGateDisabledReason gateDisabledReason, int positionIdsFilterCountForDiagnostics)
        {
            // A null or empty filter means the unscoped path, which keeps every position.
            var isScopedQueryForDiagnostics = positionIdsFilter != null && positionIdsFilter.Count > 0;

            // Filter out unassigned rows
            var positionRowsPreexisting = rows
                .Where((x) => !x.IsUnassigned);

            if (isScopedQueryForDiagnostics)
            {
                // Behavioral THIN: narrow synthetic-row handling to the fetched PositionIds scope.
                // Filter the assigned-position source BEFORE materialization so synthetic-row creation,
                // LINQ projection, ToDictionary(), and concat operate only on in-scope positions.
                var positionIdsFilterSet = new HashSet<long>(positionIdsFilter);

                // Still deferred, so this predicate runs when ToDictionary enumerates below.
                // PositionId.Value throws for a row without a position id.
                positionRowsPreexisting = positionRowsPreexisting
                    .Where((x) => positionIdsFilterSet.Contains(x.PositionId.Value));
            }

            // use dictionary for faster lookups, it's really expensive to do an contains for every assignable
            // position in an org
            var positionRows = positionRowsPreexisting
                .ToDictionary((x) => x.PositionId.Value, (x) => x);

            // WSO unscoped-path position materialization; scoped path filters assignments before projection.
            List<WorkScheduleRow> syntheticRows;
            // Unscoped: every assignment whose position has no existing row gets a placeholder
            // row.
            if (!isScopedQueryForDiagnostics)
            {
                syntheticRows = positionAssignments
                    .Where((x) => !positionRows.ContainsKey(x.Key))
                    .Select((x) =>
                    {
                        // Placeholder rows carry only type, position id and empty template data.
                        // Other fields keep their defaults.
                        var row = new WorkScheduleRow()
                        {
                            Type = WorkScheduleRowType.Employee,
                            PositionId = x.Key,
                            TemplateData = new RowTemplateData()
                        };

                        return row;
                    })
                    .ToList();
            }
            else
            {
                // WSO scoped-path position materialization; assignments are filtered before Select/ToDictionary.
                var assignedPositionSource = positionAssignments
                    .Where((x) => positionIdsFilter.Contains(x.Key));

                // Same projection as the unscoped branch, over only the assignments whose key is
                // in the filter.
                syntheticRows = assignedPositionSource
                    .Where((x) => !positionRows.ContainsKey(x.Key))
                    .Select((x) =>
                    {
                        var row = new WorkScheduleRow()
                        {
                            Type = WorkScheduleRowType.Employee,
                            PositionId = x.Key,
                            TemplateData = new RowTemplateData()
                        };

                        return row;
                    })
                    .ToList();
            }

            // assignedPositionsConsidered is the full assignment count, taken before any scoping.
            EmitEarlyPositionIdsGateDiagnostics(
                earlyGateApplied: isScopedQueryForDiagnostics,
                disabledReason: gateDisabledReason,
                positionIdsFilterCount: positionIdsFilterCountForDiagnostics,
                assignedPositionsConsidered: positionAssignments.Count,
                syntheticRows: syntheticRows);

            // Existing rows follow in the dictionary's enumeration order. No sorting happens here.
            return syntheticRows
            .Concat(positionRows.Values)
            .ToList();
        }

        /// <summary>
        /// Convenience overload that derives the diagnostics inputs itself. The reason is
        /// NotDisabled for a non-empty filter and NoPositionIds otherwise. The count is the filter
        /// size, or 0 when the filter is null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<WorkScheduleRow> CombineRowsWithAssignedPositions(IEnumerable<WorkScheduleRow> rows, Dictionary<long, EmployeeAssignmentCargoMini> positionAssignments, List<long> positionIdsFilter = null)
        {
            // WSO direct callers without explicit gate-disabled reason: scoped greater than 0 vs unscoped; count from filter when scoped.
            var disabled = (positionIdsFilter != null && positionIdsFilter.Count > 0)
                ? WorkScheduleEarlyPositionIdsGateDisabledReason.NotDisabled
                : WorkScheduleEarlyPositionIdsGateDisabledReason.NoPositionIds;
            var filterCount = positionIdsFilter?.Count ?? 0;
            return CombineRowsWithAssignedPositions(rows, positionAssignments, positionIdsFilter, disabled, filterCount);
        }

        /// <summary>
        /// Does nothing unless the test hook is set or debug logging is on. The hook receives the
        /// full diagnostics, including the placeholder position ids. The log line gets only flags
        /// and counts.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void EmitEarlyPositionIdsGateDiagnostics(
            bool earlyGateApplied,
            WorkScheduleEarlyPositionIdsGateDisabledReason disabledReason,
            int positionIdsFilterCount,
            int assignedPositionsConsidered,
            List<WorkScheduleRow> syntheticRows)
        {
            // The static hook is read once into a local, so the null check and the invoke below
            // see the same delegate.
            var onDiag = EarlyPositionIdsGateDiagnosticsForTesting;
            var isDebugEnabled = _log.IsDebugEnabled;

            if (onDiag == null && !isDebugEnabled)
            {
                return;
            }

            // The per-row id list is built only when a hook will read it, because the log line
            // never prints it.
            var diagnostics = new WorkScheduleEarlyPositionIdsGateDiagnostics
            {
                EarlyGateApplied = earlyGateApplied,
                DisabledReason = disabledReason,
                PositionIdsFilterCount = positionIdsFilterCount,
                AssignedPositionsConsidered = assignedPositionsConsidered,
                SyntheticRowsCreated = syntheticRows.Count,
                SyntheticPositionIds = onDiag != null ? syntheticRows.Select((r) => r.PositionId.Value).ToList() : null
            };

            onDiag?.Invoke(diagnostics);

            // Production observability: data-keys only
            if (isDebugEnabled)
            {
                _log.Debug($"WSO early PositionIds gate: applied={diagnostics.EarlyGateApplied} " +
                           $"reason={diagnostics.DisabledReason} " +
                           $"position_ids_filter_count={diagnostics.PositionIdsFilterCount} " +
                           $"assigned_positions_considered={diagnostics.AssignedPositionsConsidered} " +
                           $"synthetic_rows_created={diagnostics.SyntheticRowsCreated}");
            }
        }

        /// <summary>
        /// Keeps positions that WorkScheduleTextFilter matches, given the department map. When the
        /// list is empty or the text filter has nothing set, the same list instance is returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkSchedulePosition> FilterWithUsersCargoAndWorkScheduleFilters(WorkScheduleFetchOptions options, List<WorkSchedulePosition> positionsToFilter, UsersWorkScheduleCaches usersCaches)
        {
            var filter = new WorkScheduleTextFilter(options.Filters.TextFilter);

            if (positionsToFilter.Count == 0 || !filter.HasFilters)
            {
                return positionsToFilter;
            }

            return positionsToFilter
                .Where((position) =>
                {
                    return filter.DoesPositionMatchFilter(position, usersCaches.DepartmentMap);
                })
                .ToList();
        }

        /// <summary>
        /// Department, position and manager filters are OR-combined. Null filter lists count as
        /// empty. Example: DepartmentIds [5] and PositionIds [9] keep a position with id 3 in
        /// department 5 and a position with id 9 in department 7, and drop the rest.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkSchedulePosition> FilterWorkScheduleFiltersByIdFilters(WorkScheduleFetchOptions options, List<WorkSchedulePosition> positionsToFilter, UsersWorkScheduleCaches usersCaches, ITransactionHelper t)
        {
            if (positionsToFilter.Count == 0)
            {
                return positionsToFilter;
            }

            var filteredDepartmentIds = new HashSet<int>(options.Filters.DepartmentIds ?? new());
            var filteredPositionIds = new HashSet<long>(options.Filters.PositionIds ?? new());
            var filteredManagerIds = new List<string>(options.Filters.ManagerIds ?? new());

            // if no filters, just return all the positions
            if (filteredDepartmentIds.Count == 0 && filteredPositionIds.Count == 0 && filteredManagerIds.Count == 0)
            {
                return positionsToFilter;
            }

            // get all the managed position ids
            var managerAssignments = filteredManagerIds.IsNullOrEmpty() ? new HashSet<long>()
                : usersCaches.GetMultipleManagerAssignmentsFromMapForManagersAndAddMissing(filteredManagerIds, t);

            // With no manager ids, managerAssignments is an empty set, so that term never matches.
            // DepartmentId.Value throws for a position without a department.
            return positionsToFilter
                .Where((position) =>
                {
                    return filteredDepartmentIds.Contains(position.DepartmentId.Value)
                        || filteredPositionIds.Contains(position.Id)
                        || managerAssignments.Contains(position.Id);
                })
                .ToList();
        }

        /// <summary>
        /// Skill filters are AND-combined: a position stays only if its employee has every
        /// requested skill. Employees absent from the skill map are dropped. Example: SkillIds
        /// [1,2] keeps an employee with skills {1,2,4} and drops one with only {1}.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkSchedulePosition> FilterWorkScheduleFiltersBySkillFilters(WorkScheduleFetchOptions options, UsersWorkScheduleCaches usersCaches, List<WorkSchedulePosition> positionList, ITransactionHelper t)
        {
            if (positionList.Count == 0 || options.Filters.SkillIds.IsNullOrEmpty())
            {
                return positionList;
            }

            // enough to only get the skills for one position per employee
            var filteredEmployeeIds = positionList.Select((x) => x.EmployeeId).Distinct().ToList();

            // The returned map is keyed by employee id, which is why the loop below looks up
            // position.EmployeeId.
            var knownSkillsForEmployees = usersCaches.GetEmployeeSkillAssignmentsMapForPositionIdsAndAddMissing(filteredEmployeeIds, t);

            var filteredPositionList = new List<WorkSchedulePosition>();

            foreach (var position in positionList)
            {
                if (knownSkillsForEmployees.TryGetValue(position.EmployeeId, out var positionSkills))
                {
                    if (options.Filters.SkillIds.TrueForAll((filteredSkillId) => positionSkills.Contains(filteredSkillId)))
                    {
                        filteredPositionList.Add(position);
                    }
                }
            }

            return filteredPositionList;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkSchedulePosition> FilterWorkScheduleForHideReadOnlyRows(WorkScheduleFetchOptions options, List<WorkSchedulePosition> positionList)
        {
            // Without HideReadOnlyRows the list instance is returned unchanged.
            if (!options.Filters.HideReadOnlyRows)
            {
                return positionList;
            }

            return positionList
                .Where((x) => !x.IsReadOnly)
                .ToList();
        }

        /// <summary>
        /// Keeps positions active in a date range. The range starts as today to today. A superuser
        /// asking for resigned positions skips the filter entirely. Template views offset from
        /// today by 1-based day numbers. Other views use the explicit StartDate and EndDate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkSchedulePosition> FilterPositionsWithinIntervals(WorkScheduleFetchOptions options, List<WorkSchedulePosition> positionList)
        {
            // this just sets the range to the current date before being clever
            var rangeStart = TimeProvider.CurrentTime.Today();
            DateTime rangeEnd;

            // Only a superuser (admin) identity that asks for resigned positions skips the date
            // filter. Anyone else is always limited to an interval.
            var isFilteringForAdmin = options.Filters.ShowResigned && AuditLogService.GetIdentity().Type == IdentityType.Superuser;

            // Returns the unfiltered list, including positions outside any interval.
            if (isFilteringForAdmin)
            {
                // as an admin we're not limited by the date filters
                return positionList;
            }

            // Example: DayStartNr 3 and DayEndNr 5 give a start of today+2. The end is computed
            // from that start, not from today, so it is start+4, which is today+6.
            if (options.ForTemplate)
            {
                // mypos is a template build view, so use a day start and end to filter positions
                if (options.Filters?.DayStartNr != null)
                {
                    rangeStart = rangeStart.AddDays(options.Filters.DayStartNr.Value - 1);
                }

                rangeEnd = rangeStart;

                if (options.Filters?.DayEndNr != null)
                {
                    rangeEnd = rangeEnd.AddDays(options.Filters.DayEndNr.Value - 1);
                }
            }
            else
            {
                // wso has actual dates, so use it
                if (options.Filters?.StartDate != null)
                {
                    rangeStart = options.Filters.StartDate.Value;
                }

                // Without an EndDate the interval is the single start day.
                rangeEnd = rangeStart;

                if (options.Filters?.EndDate != null)
                {
                    rangeEnd = options.Filters.EndDate.Value;
                }
            }

            // Keeps only positions for which IsActiveWithinInterval returns true over the
            // inclusive-looking start and end chosen above.
            return positionList
                .Where((x) => x.IsActiveWithinInterval(rangeStart, rangeEnd))
                .ToList();
        }

        /// <summary>
        /// Returns null when HideUnassignedRows is set or when no rows survive the location check.
        /// Rows without a location always pass. Rows with a location pass only if it equals
        /// Filters.LocationId. The group gets the fixed Id -1.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WorkScheduleGroup CreateUnassignedGroupIfNeeded(
            IEnumerable<WorkScheduleRow> unassignedRows,
            WorkScheduleFetchOptions options)
        {
            // Check if unassigned rows should be hidden based on filter
            if (options.Filters?.HideUnassignedRows ?? false)
            {
                return null; // Skip creating unassigned group
            }

            WorkScheduleGroup unassignedGroup = null;

            var unassignedGroupRows = unassignedRows
                .Where(x => !x.LocationId.HasValue || x.LocationId == options.Filters.LocationId)
                .OrderBy((x) => x.Id)
                .ToList(); // sort on template id since we don't have a completely open choice :)

            // An empty group is never returned, so callers see null instead.
            if (unassignedGroupRows.Count > 0)
            {
                unassignedGroup = new WorkScheduleGroup()
                {
                    Name = WinTid.Unassigned,
                    Id = -1,
                    Rows = unassignedGroupRows,
                    NrOfChildrenTotal = unassignedGroupRows.Count,
                    Type = WorkScheduleGroupType.Unassigned
                };
            }

            return unassignedGroup;
        }

        /// <summary>
        /// Groups rows by their position's department and orders the groups by department name from
        /// DepartmentMap. A department id missing from the map throws KeyNotFoundException. Each
        /// group's rows are sorted by ListDepartmentGroupRows, and the group is named with
        /// NameWithId.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<WorkScheduleGroup> BuildDepartmentRows(Dictionary<long, WorkScheduleRow> positionRows, UsersWorkScheduleCaches usersCaches)
        {
            // need to group and sort based on org name since we can sort departments manually, and want it to match the tree view sorting
            var rowsInDepartmentsForOverview = positionRows.Values
                .GroupBy((x) => x.Position.DepartmentId.Value)
                .OrderBy((x) => usersCaches.DepartmentMap[x.Key].DepartmentName)
                .ToList();

            var workScheduleGroups = new List<WorkScheduleGroup>();

            foreach (var rowsInDepartmentForOverview in rowsInDepartmentsForOverview)
            {
                // Each department's rows are re-keyed by position id before sorting. A duplicate
                // position id inside one department would throw here.
                var departmentGroupRows = ListDepartmentGroupRows(
                    rowsInDepartmentForOverview.ToDictionary((x) => x.PositionId.Value, (x) => x));

                var workScheduleGroup = new WorkScheduleGroup()
                {
                    Id = rowsInDepartmentForOverview.Key,
                    Name = usersCaches.DepartmentMap[rowsInDepartmentForOverview.Key].NameWithId,
                    Rows = departmentGroupRows,
                    NrOfChildrenTotal = departmentGroupRows.Count,
                    Type = WorkScheduleGroupType.Department
                };

                workScheduleGroups.Add(workScheduleGroup);
            }

            return workScheduleGroups;
        }

        /// <summary>
        /// Rows are ordered by full name, then external employee id, then description, then
        /// position id. The position ids are the dictionary keys and so are unique, which makes the
        /// final tiebreak give a fully determined order.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleRow> ListDepartmentGroupRows(Dictionary<long, WorkScheduleRow> positionRowsInDepartment)
        {
            // this sort of list is used in a bunch of places, so using a function
            // could bring performance penalty, but no memory footprint, whereas member does
            // but we're favoring performance so it's a pretty minor difference
            return positionRowsInDepartment.Values
                .OrderBy((x) => x.Position.FullName)
                .ThenBy((x) => x.Position.ExternalEmployeeId)
                .ThenBy((x) => x.Position.Description)
                .ThenBy((x) => x.PositionId.Value)
                .ToList();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<int> ListDistinctEmployeeIds(IEnumerable<WorkScheduleRowForAml> rows)
        {
            // LINQ Distinct keeps the first occurrence of each employee id, so the list follows
            // row order.
            return rows.Select((row) => row.EmployeeId).Distinct().ToList();
        }

        /// <summary>
        /// Collects the distinct scheme ids seen on any day of any row. For each day, the first
        /// shift type's scheme is tried first. If that adds a new scheme, the day is done.
        /// Otherwise, whether the shift type is missing, unknown, has no scheme or has a scheme
        /// already seen, the day's OverviewData.SchemeId is checked too. Example: shift type 7 with
        /// scheme 4 adds 4 on the first day. A later day with type 7 finds 4 already present, so
        /// its overview scheme is also examined.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<int> ListAllSchemeIdsUsedByRows(IEnumerable<WorkScheduleRowForAml> rows, UsersWorkScheduleCaches usersCache)
        {
            // top levels
            var uniqueSchemeIds = new HashSet<int>();

            // go through all rows and all days, YEAH THAT'S O(H)(M) :O
            foreach (var day in rows.SelectMany((x) => x.Days))
            {
                // safeties
                if (day.ShiftTypeIds?.Count > 0)
                {
                    // get the shift type, see if it has a scheme
                    if (usersCache.ShiftTypeMap.TryGetValue(day.ShiftTypeIds[0], out var shiftType) && shiftType.SchemeId != null)
                    {
                        // add the scheme
                        if (!uniqueSchemeIds.Contains(shiftType.SchemeId.Value))
                        {
                            // The continue runs only after a new scheme is added. A repeat scheme
                            // falls through to the overview check.
                            uniqueSchemeIds.Add(shiftType.SchemeId.Value);

                            // then continue with the next viable shift type!
                            continue;
                        }
                    }
                }

                // check if the overview shift type has a scheme
                if (day.OverviewData.SchemeId != null)
                {
                    // add the scheme
                    if (!uniqueSchemeIds.Contains(day.OverviewData.SchemeId.Value))
                    {
                        uniqueSchemeIds.Add(day.OverviewData.SchemeId.Value);
                    }
                }
            }

            // HashSet enumeration gives the ids in no defined order.
            return uniqueSchemeIds.ToList();
        }
    }
}
