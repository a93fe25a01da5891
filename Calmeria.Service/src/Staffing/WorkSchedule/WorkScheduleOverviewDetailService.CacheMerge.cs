/*
 * Keeps per-user caches of work schedule overview rows current and builds the position data those
 * caches need. The merge routine replaces everything inside a date range with freshly loaded rows,
 * and the change listener applies row and day deletions and updates to every cached user entry
 * under one semaphore. Both paths work on a list whose rows may still be referenced elsewhere.
 * They replace a shared row with a copy before reassigning its Days, using a set of not-yet-copied
 * rows together with Id-to-index maps. The last part resolves the current identity's position
 * assignments according to its access type.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;

using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.Assignments;

using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        #region Cache Merge / Sanitize Logic (Staffing-Critical)

        /// <summary>
        /// Forwards unchanged to the internal merge. It returns false when some incoming row
        /// matched several cached rows by position and assignment; such rows are left unmerged.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool MergeRowsIntoCacheRange(List<WorkScheduleRow> cacheRows, List<WorkScheduleRow> rowsToMerge, DateTime fromDate, DateTime toDate, HashSet<WorkScheduleRow> sourceRowsPendingClone)
        {
            return MergeRowsIntoCacheRangeInternal(cacheRows, rowsToMerge, fromDate, toDate, sourceRowsPendingClone);
        }

        /// <summary>
        /// Treats rowsToMerge as the full content of fromDate..toDate, with both bounds inclusive,
        /// and keeps each cached row's days outside the range. For example, a cached row with days
        /// on the 1st, 5th and 10th, merged over the 4th to the 6th with an incoming row of the
        /// same Id holding a new 5th, ends with the 1st, the new 5th and the 10th. A non-null
        /// sourceRowsPendingClone switches on copy-on-write for rows still in that set.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool MergeRowsIntoCacheRangeInternal(List<WorkScheduleRow> cacheRows, List<WorkScheduleRow> rowsToMerge, DateTime fromDate, DateTime toDate, HashSet<WorkScheduleRow> sourceRowsPendingClone)
        {
            var useCowMutation = sourceRowsPendingClone != null;
            // Rows that received fresh days here are skipped by the clearing pass below, so their
            // new in-range days are not stripped again.
            var overwrittenRowIds = new HashSet<long>();
            // Candidates of an ambiguous match keep their in-range days, because it is unknown
            // which of them the incoming row belongs to.
            var ambiguousRowIds = new HashSet<long>();
            var hasAmbiguousSemanticMatch = false;
            // On duplicate Ids the later row wins, in both maps.
            var cacheRowsById = new Dictionary<long, WorkScheduleRow>(cacheRows.Count);
            Dictionary<long, int> cacheRowIndexesById = useCowMutation ? new Dictionary<long, int>(cacheRows.Count) : null;

            for (var index = 0; index < cacheRows.Count; index++)
            {
                var row = cacheRows[index];
                cacheRowsById[row.Id] = row;
                if (useCowMutation)
                {
                    cacheRowIndexesById[row.Id] = index;
                }
            }

            foreach (var rowToMerge in rowsToMerge)
            {
                // Matching by Id comes first. Only when no cached row has that Id is a unique
                // position and location match used.
                var cachedRow = FindMatchingRowForMerge(cacheRows, cacheRowsById, rowToMerge, out var rowAmbiguous);
                if (cachedRow == null)
                {
                    if (rowAmbiguous)
                    {
                        hasAmbiguousSemanticMatch = true;
                        FindSemanticMatchesForRow(cacheRows, rowToMerge).ForEach(row => ambiguousRowIds.Add(row.Id));
                        continue;
                    }

                    // An unmatched incoming row with no days is dropped. Otherwise its days are
                    // sorted in place on rowToMerge, and then the copy is appended, so both
                    // objects share the sorted list.
                    if (rowToMerge.Days.Count > 0)
                    {
                        SortDaysByDate(rowToMerge);
                        var insertedShallowRowForDayRead = rowToMerge.GetShallowCopy();
                        cacheRows.Add(insertedShallowRowForDayRead);
                        cacheRowsById[insertedShallowRowForDayRead.Id] = insertedShallowRowForDayRead;
                        if (useCowMutation)
                        {
                            cacheRowIndexesById[insertedShallowRowForDayRead.Id] = cacheRows.Count - 1;
                        }
                        overwrittenRowIds.Add(insertedShallowRowForDayRead.Id);
                    }

                    continue;
                }

                if (useCowMutation)
                {
                    // A matched row that can no longer be found in cacheRows, by Id and by
                    // reference, is left as it is.
                    if (!TryResolveRowIndexForMutation(cacheRows, cacheRowIndexesById, cachedRow, out var cachedRowIndex))
                    {
                        continue;
                    }

                    // The result may be a new copy that now occupies the slot, so all later writes
                    // go to it rather than the shared original.
                    cachedRow = CloneRowForMutationIfNeeded(cacheRows, cachedRowIndex, sourceRowsPendingClone, cacheRowsById);
                }

                cachedRow.Days = cachedRow.Days
                    .Where(day => day.OverviewData.Date < fromDate || day.OverviewData.Date > toDate)
                    .Concat(rowToMerge.Days)
                    .OrderBy(day => day.OverviewData.Date)
                    .ToList();

                overwrittenRowIds.Add(cachedRow.Id);
            }

            // This clearing pass removes in-range days from rows the incoming data did not
            // mention, since the range is taken as fully described by rowsToMerge.
            for (var index = 0; index < cacheRows.Count; index++)
            {
                var row = cacheRows[index];
                if (overwrittenRowIds.Contains(row.Id) || ambiguousRowIds.Contains(row.Id))
                {
                    continue;
                }

                if (!row.Days.Any(day => day.OverviewData.Date >= fromDate && day.OverviewData.Date <= toDate))
                {
                    continue;
                }

                if (useCowMutation)
                {
                    row = CloneRowForMutationIfNeeded(cacheRows, index, sourceRowsPendingClone, cacheRowsById);
                }

                row.Days = row.Days
                    .Where(day => day.OverviewData.Date < fromDate || day.OverviewData.Date > toDate)
                    .ToList();
            }

            // Rows whose only days lay in the range end up empty here and leave the cache.
            cacheRows.RemoveAll(x => x.Days.Count == 0);
            return !hasAmbiguousSemanticMatch;
        }

        /// <summary>
        /// The map entry is used only if it still points at a row with this Id; inserts, removals
        /// or duplicate Ids can make it stale. Otherwise a linear scan finds the first row with the
        /// Id, and the map is refreshed. It returns false when no row has the Id.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool TryResolveRowIndexById(List<WorkScheduleRow> rows, Dictionary<long, int> rowIndexesById, long rowId, out int rowIndex)
        {
            rowIndex = -1;

            if (rowIndexesById.TryGetValue(rowId, out var cachedIndex) && cachedIndex >= 0 && cachedIndex < rows.Count && rows[cachedIndex].Id == rowId)
            {
                rowIndex = cachedIndex;
                return true;
            }

            rowIndex = rows.FindIndex(x => x.Id == rowId);
            if (rowIndex < 0)
            {
                return false;
            }

            rowIndexesById[rowId] = rowIndex;
            return true;
        }

        /// <summary>
        /// Needs the exact object, not just a row with the same Id. When the index found by Id
        /// holds a different instance, IndexOf searches by reference; a row no longer in the list
        /// yields false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool TryResolveRowIndexForMutation(List<WorkScheduleRow> rows, Dictionary<long, int> rowIndexesById, WorkScheduleRow rowToMutate, out int rowIndex)
        {
            rowIndex = -1;
            if (rowToMutate == null)
            {
                return false;
            }

            if (!TryResolveRowIndexById(rows, rowIndexesById, rowToMutate.Id, out rowIndex))
            {
                return false;
            }

            if (ReferenceEquals(rows[rowIndex], rowToMutate))
            {
                return true;
            }

            rowIndex = rows.IndexOf(rowToMutate);
            if (rowIndex < 0)
            {
                return false;
            }

            rowIndexesById[rowToMutate.Id] = rowIndex;
            return true;
        }

        /// <summary>
        /// Rows in sourceRowsPendingClone may be shared with other readers. The first mutation puts
        /// the copy from GetShallowCopy into the slot and removes the source from the set, so later
        /// calls on that slot return the same copy. rowsById is repointed only if it still holds
        /// the replaced source.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WorkScheduleRow CloneRowForMutationIfNeeded(List<WorkScheduleRow> rows, int rowIndex, HashSet<WorkScheduleRow> sourceRowsPendingClone, Dictionary<long, WorkScheduleRow> rowsById = null)
        {
            var sourceRow = rows[rowIndex];
            if (!sourceRowsPendingClone.Contains(sourceRow))
            {
                return sourceRow;
            }

            var mutationRow = sourceRow.GetShallowCopy();
            rows[rowIndex] = mutationRow;
            sourceRowsPendingClone.Remove(sourceRow);

            if (rowsById != null && rowsById.TryGetValue(mutationRow.Id, out var knownRow) && ReferenceEquals(knownRow, sourceRow))
            {
                rowsById[mutationRow.Id] = mutationRow;
            }

            return mutationRow;
        }

        /// <summary>
        /// Zero semantic matches returns null with the flag false. Exactly one match returns it,
        /// and more than one returns null with the flag true.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WorkScheduleRow FindMatchingRowForMerge(List<WorkScheduleRow> cacheRows, Dictionary<long, WorkScheduleRow> cacheRowsById, WorkScheduleRow rowToMerge, out bool hasAmbiguousSemanticMatch)
        {
            hasAmbiguousSemanticMatch = false;

            if (cacheRowsById.TryGetValue(rowToMerge.Id, out var matchingRow))
            {
                return matchingRow;
            }

            var semanticMatches = FindSemanticMatchesForRow(cacheRows, rowToMerge);
            hasAmbiguousSemanticMatch = semanticMatches.Count > 1;
            return semanticMatches.Count == 1 ? semanticMatches[0] : null;
        }

        /// <summary>
        /// A candidate must agree on IsUnassigned and PositionId. For unassigned rows LocationId
        /// must also be equal, so two unassigned rows for the same position at different locations
        /// never match.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleRow> FindSemanticMatchesForRow(List<WorkScheduleRow> cacheRows, WorkScheduleRow rowToMerge)
        {
            IEnumerable<WorkScheduleRow> rows = cacheRows.Where(x =>
                x.IsUnassigned == rowToMerge.IsUnassigned &&
                x.PositionId == rowToMerge.PositionId);

            if (rowToMerge.IsUnassigned)
            {
                rows = rows.Where(x => x.LocationId == rowToMerge.LocationId);
            }

            return rows.ToList();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SortDaysByDate(WorkScheduleRow row)
        {
            // Assigns a new list. OrderBy is stable, so days sharing a date keep their relative
            // order.
            row.Days = row.Days.OrderBy(day => day.OverviewData.Date).ToList();
        }

        #endregion

        #region Cache Mutation Pipeline (Reactive / Event-Driven)

        /// <summary>
        /// Each cache entry is rebuilt on a new list, and every original row is marked shared, so
        /// no row visible through the old AllRows has its Days reassigned. The steps run in a fixed
        /// order: delete rows, index the survivors, drop deleted days, merge changed rows, drop
        /// empty rows, then publish the list and bump the version. The semaphore lets only one
        /// update run at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void UpdateRowsInCacheForAllUsers(WorkScheduleOverviewRowsChangeResult rowsChangeResult)
        {
            _rowCacheUpdateSemaphore.Wait();
            try
            {
                // Iterates a snapshot of the keys, so the key collection itself is not enumerated
                // during the updates.
                _memoryCacheKeys.ToList().ForEach(key =>
                {
                    var usersCaches = (UsersOverviewCaches)MemoryCache.Get(key);
                    if (usersCaches == null)
                    {
                        return;
                    }

                    var allRows = usersCaches.AllRows.ToList();
                    var sharedSourceRows = new HashSet<WorkScheduleRow>(allRows);

                    if (rowsChangeResult.DeletedRowIds.Count > 0)
                    {
                        var deletedRowIds = rowsChangeResult.DeletedRowIds.ToHashSet();
                        allRows.RemoveAll(x => deletedRowIds.Contains(x.Id));
                    }

                    // Built only after the row deletions, otherwise the stored indexes would point
                    // past removed rows.
                    var cacheRowIndexesById = new Dictionary<long, int>(allRows.Count);
                    for (var index = 0; index < allRows.Count; index++)
                    {
                        cacheRowIndexesById[allRows[index].Id] = index;
                    }

                    if (rowsChangeResult.DeletedDayIds.Count > 0)
                    {
                        var deletedDayIds = rowsChangeResult.DeletedDayIds.ToHashSet();

                        for (var index = 0; index < allRows.Count; index++)
                        {
                            if (!allRows[index].Days.Any(x => deletedDayIds.Contains(x.Id)))
                            {
                                continue;
                            }

                            // No Id map is passed, because a copy takes the same slot and Id, so
                            // cacheRowIndexesById stays correct.
                            var rowToMutate = CloneRowForMutationIfNeeded(allRows, index, sharedSourceRows);
                            rowToMutate.Days = rowToMutate.Days.Where(x => !deletedDayIds.Contains(x.Id)).ToList();
                        }
                    }

                    // Unlike the range merge, days are replaced by date, and only on the dates the
                    // incoming row carries. For example, cached days on the 3rd and 4th plus an
                    // incoming new 4th give the 3rd and the new 4th. Rows are matched by Id alone,
                    // and days are not re-sorted.
                    foreach (var rowToMerge in rowsChangeResult.Rows)
                    {
                        if (!TryResolveRowIndexById(allRows, cacheRowIndexesById, rowToMerge.Id, out var existingRowIndex))
                        {
                            // A row with an unknown Id is appended even when it has no days; the
                            // empty-row cleanup below then removes it.
                            var insertedShallowRow = rowToMerge.GetShallowCopy();
                            allRows.Add(insertedShallowRow);
                            cacheRowIndexesById[insertedShallowRow.Id] = allRows.Count - 1;
                            continue;
                        }

                        var rowToMutate = CloneRowForMutationIfNeeded(allRows, existingRowIndex, sharedSourceRows);
                        var datesOfChangedDays = rowToMerge.Days.Select(x => x.OverviewData.Date).Distinct().ToHashSet();
                        rowToMutate.Days = rowToMutate.Days
                            .Where(dayInCache => datesOfChangedDays.Contains(dayInCache.OverviewData.Date) == false)
                            .Concat(rowToMerge.Days)
                            .ToList();
                    }

                    allRows.RemoveAll(x => x.Days.Count == 0);

                    // The new list replaces AllRows in a single assignment, and the version
                    // increment marks the entry as changed.
                    usersCaches.AllRows = allRows;
                    usersCaches.CacheMutationVersion++;
                });
            }
            finally
            {
                _rowCacheUpdateSemaphore.Release();
            }
        }

        /// <summary>
        /// Public entry point for change notifications. It blocks until any update already in
        /// progress releases the semaphore.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static void OverviewServiceChangeListener(WorkScheduleOverviewRowsChangeResult changes)
        {
            UpdateRowsInCacheForAllUsers(changes);
        }

        #endregion

        #region Cache Initialization / Hydration

        /// <summary>
        /// Collects the positions of assigned cached rows that are not yet keys in
        /// PositionAssignments and unions them with those keys. With no positions at all the
        /// existing PositionDataMap is left untouched. Assigned rows are expected to carry a
        /// PositionId, because the null-forgiving Value throws otherwise.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void InitializePositionDataMapForIdentity(UsersOverviewCaches usersCaches, ITransactionHelper t)
        {
            var positionIdsForCachedRows = usersCaches.RowsWithAccess
                .Where(x => x.IsUnassigned == false)
                .Select(x => x.PositionId!.Value)
                .ToList()
                .Where(x => !usersCaches.PositionAssignments.ContainsKey(x))
                .ToList();

            var allPositionIds = usersCaches.PositionAssignments.Keys.Union(positionIdsForCachedRows).ToList();

            if (allPositionIds.Count == 0)
            {
                return;
            }

            usersCaches.PositionDataMap = usersCaches.GetPositionDataMapForPositionIdsAndAddMissing(allPositionIds, t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, EmployeeAssignmentCargoMini> GetPositionAssignmentsForCacheUser(EmployeeAccessToPositionsType employeeAccessToPositionsType)
        {
            return GetPositionAssignmentsForCacheUser(employeeAccessToPositionsType, null);
        }

        /// <summary>
        /// Employees get positions according to the access type. Any other identity gets the
        /// positions assigned to its BrukerId from the assignments service.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, EmployeeAssignmentCargoMini> GetPositionAssignmentsForCacheUser(EmployeeAccessToPositionsType employeeAccessToPositionsType, ITransactionHelper t)
        {
            var identity = AuditLogService.GetIdentity();
            if (identity.Type == IdentityType.Employee)
            {
                switch (employeeAccessToPositionsType)
                {
                    case EmployeeAccessToPositionsType.Self:
                        return ListEmployeesByIds([identity.PositionId!.Value], t);
                    case EmployeeAccessToPositionsType.FullView:
                        // A null id list is passed here for the FullView case.
                        return ListEmployeesByIds(null, t);
                    case EmployeeAccessToPositionsType.OwnDepartment:
                        // OwnDepartment covers every employee in the department of the identity's
                        // own position.
                        var departmentId = _employeeService.GetEmployeePositionCargo(identity.PositionId!.Value, t).DepartmentId;
                        var employeeIdsWithUserAsResponsible = _unitService.ListAllEmployeesInDepartments([departmentId], t);
                        return ListEmployeesByIds(employeeIdsWithUserAsResponsible, t);
                    default:
                        // Any access type outside the three handled cases throws.
                        throw new NotImplementedException($"EmployeeAccessToPositionsType {employeeAccessToPositionsType} not implemented!");
                }
            }

            return _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(identity.BrukerId, false, t);
        }

        /// <summary>
        /// Flattens each returned employee into one entry per position, keyed by PositionId.
        /// ToDictionary throws if two entries share a PositionId.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, EmployeeAssignmentCargoMini> ListEmployeesByIds(List<long> positionIds, ITransactionHelper t)
        {
            var result = _employeeService
                .GetEmployeeCargosWithPositionsFromListOfPositionIds(positionIds, null, t)
                .SelectMany(emp => emp.Value.AllPositions.Select(x => EmployeeAssignmentCargoMini.FromEmployeeAndPositionCargo(emp.Value, x)))
                .ToDictionary(x => x.PositionId, x => x);

            return result;
        }

        #endregion

        #region Time

        /// <summary>
        /// Goes through TimeProvider rather than the system clock, so the result follows whatever
        /// time that provider reports.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DateTime GetToday()
        {
            return TimeProvider.CurrentTime.Today();
        }

        #endregion
    }
}
