/*
 * Handles staffing overview notes and the update and delete half of saving work schedule rows.
 * Reading notes marks those owned by another user as disabled. Saving a note inserts, updates or
 * deletes it, then publishes a change result for the note. Row saving loads the stored versions of
 * the affected rows and writes changed shifts and tasks before removing deleted items. Deleted row
 * and day ids are found by comparing input with output. Scheme changes are saved per position over
 * the span of changed dates, with shift types looked up once for all positions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public List<WorkScheduleOverviewNote> GetWorkScheduleOverviewNotes(string brukerId, int locationId,
            DateTime startDate, DateTime endDate)
        {
            // Public entry point without an outer transaction; internal callers use the overload
            // below to pass their own transaction so the read joins their work.
            return GetWorkScheduleOverviewNotes(brukerId, locationId, startDate, endDate, transaction: null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal List<WorkScheduleOverviewNote> GetWorkScheduleOverviewNotes(string brukerId, int locationId,
            DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var notes = _workScheduleOverviewSqlDb.GetWorkScheduleOverviewNotes(brukerId, locationId,
                    startDate, endDate, t);

                // Notes written by another user are flagged Disabled. For example, caller "A"
                // reading a note whose BrukerId is "B" gets Disabled set to true. The caller's own
                // notes keep whatever Disabled value was loaded.
                notes.ForEach(r =>
                {
                    if(r.BrukerId != brukerId) r.Disabled = true;
                });

                return notes;
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SaveOrUpdateWorkScheduleOverviewNote(WorkScheduleOverviewNote note)
        {
            SaveOrUpdateWorkScheduleOverviewNote(note, transaction: null);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void SaveOrUpdateWorkScheduleOverviewNote(WorkScheduleOverviewNote note, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // An Id above zero marks a stored note. A stored note whose text is null or empty
                // is deleted rather than kept blank, while whitespace-only text still counts as
                // text and is updated. An Id of zero or below is inserted.
                if(note.Id > 0)
                {
                    if(string.IsNullOrEmpty(note.Note))
                    {
                        _workScheduleOverviewSqlDb.DeleteWorkScheduleOverviewNote(note, t);
                    }
                    else
                    {
                        _workScheduleOverviewSqlDb.UpdateWorkScheduleOverviewNote(note, t);
                    }
                }
                else
                {
                    _workScheduleOverviewSqlDb.SaveWorkScheduleOverviewNotes(note, t);
                }

                // The result carries an empty row list, so listeners see only the note change and
                // no row changes.
                var changeResult = new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>())
                {
                    UpdatedNote = note
                };

                // Runs inside the same transaction as the write above, so publishing follows the
                // insert, update or delete.
                CallChangeListenerAndSaveDataMonitor(changeResult, t, WinTidDataType.StaffingNote);
            });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal void ValidateUserAllowedToChangeSchemes(ITransactionHelper t)
        {
            var identity = AuditLogService.GetIdentity();
            // Only Superuser identities are checked against the setup service. Every other
            // identity type passes this method without a check.
            if(identity.Type == IdentityType.Superuser && !_setupService.IsUserAllowedToEditSchemes(identity.BrukerId, t))
            {
                var errorException = new ValidationException("User is not allowed to edit schemes")
                {
                    ResourceName = "ValidationFailure"
                };
                throw errorException;
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WorkScheduleOverviewRowsChangeResult GetAffectedRowsFromInputOutputDifferences(List<WorkScheduleRow> originalRows,
            List<WorkScheduleRow> savedRows, WorkScheduleOverviewRowsChangeResult deletionResult)
        {
            // The result's rows are the saved rows. An original row with no saved row of the same
            // Id counts as deleted. For rows still present, each non-new original day with no
            // matching day Id counts as a deleted day. Example: originals 1 and 2, saved only 1,
            // deletionResult rows [2, 3] gives DeletedRowIds [2, 3], because Union drops the
            // duplicate 2.
            var result = new WorkScheduleOverviewRowsChangeResult(savedRows);
            foreach(var originalRow in originalRows)
            {

                var updatedRow = savedRows.Find(x => x.Id == originalRow.Id);
                if(updatedRow == null)
                {
                    result.DeletedRowIds.Add(originalRow.Id);
                    continue;
                }

                foreach(var dayToSave in originalRow.Days.Where(x => x.IsNew == false))
                {
                    var updatedDay = updatedRow.Days.Find(x => x.Id == dayToSave.Id);
                    if(updatedDay == null)
                    {
                        result.DeletedDayIds.Add(dayToSave.Id);
                    }
                }
            }

            result.DeletedRowIds = result.DeletedRowIds.Union(deletionResult.DeletedRowIds).ToList();
            result.DeletedDayIds = result.DeletedDayIds.Union(deletionResult.DeletedDayIds).ToList();

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void DeleteOrphanedOverviewData(ITransactionHelper t)
        {
            // Order matters: removing days without shifts first can leave rows without days, which
            // the second call then removes.
            _workScheduleOverviewSqlDb.DeleteOverviewDaysWithoutShifts(t);
            _workScheduleOverviewSqlDb.DeleteOverviewRowsWithoutDays(t);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WorkScheduleOverviewRowsChangeResult UpdateExistingRowsAndDeleteRemoved(List<WorkScheduleRow> rowsToSave,
            WorkScheduleFilters filters, bool absenceOfUpdatedCounterpartMeansDeletion,
            OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            var deletionResult = new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>());

            // Ids of non-new rows in the input are merged with any row ids from the filters,
            // without duplicates. A null filters object adds nothing.
            var rowIds = rowsToSave
                .Where(x => !x.IsNew)
                .Select(x => x.Id)
                .Union(filters?.RowIds ?? new List<long>())
                .ToList();

            //When deleting whole rows, rowsToSave is empty or missing ids; rowIds from the query firlters must be used to fetch the rows whose content will be compared to rowsToSave
            if(rowIds.Count == 0) return deletionResult;
            // Loads the stored versions of the rows, which serve as the baseline for every
            // comparison below.
            var rowFilter = WorkScheduleFilters.ForRowIds(rowIds);
            var originalRows = ListWorkScheduleOverviews(rowFilter, t);

            // When none of the ids match stored rows, nothing is updated and the empty deletion
            // result is returned.
            if(originalRows.Count > 0)
            {
                // Updates are written before deletions, and the empty result this call returns is
                // not used.
                UpdateExistingRowsWithDaysAndShifts(rowsToSave, originalRows, schemeInfo, t);
                // ValidateShiftIdsToDelete is passed as the check applied to the shifts chosen for
                // deletion.
                deletionResult = DeleteRemovedItemsFromRowsAndGetDeletedResults(rowsToSave, originalRows,
                    absenceOfUpdatedCounterpartMeansDeletion, schemeInfo, filters, t, ValidateShiftIdsToDelete);
            }

            return deletionResult;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void ValidateShiftIdsToDelete(List<long> shiftIdsToDelete, IEnumerable<WorkScheduleRow> originalRows)
        {
            // Flattens every shift across all days of the original rows and keeps those whose ids
            // are queued for deletion. Validation therefore sees the stored state of the shifts
            // being removed, not the incoming one.
            var shiftsToBeDeleted = originalRows
                .SelectMany(x => x.Days.SelectMany(y => y.Shifts))
                .Where(x => shiftIdsToDelete.Contains(x.Id))
                .ToList();

            ValidateUpdatedShifts(shiftsToBeDeleted);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WorkScheduleOverviewRowsChangeResult UpdateExistingRowsWithDaysAndShifts(IEnumerable<WorkScheduleRow> updated,
            IEnumerable<WorkScheduleRow> original, OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            // Changed shifts are validated before anything is written. The scheme info is notified
            // before the database update, so it records the change even though the write follows.
            var updatedShifts = WorkScheduleBaseService.GetUpdatedShifts(updated, original);
            ValidateUpdatedShifts(updatedShifts);

            if(updatedShifts.Any())
            {
                schemeInfo.OnShiftsUpdated(updated, original, updatedShifts);
                _workScheduleOverviewSqlDb.UpdateOverviewShifts(updatedShifts, t);
            }

            var tasks = GetUpdatedTasks(updated, original);
            if(tasks.Any())
            {
                _workScheduleOverviewSqlDb.UpdateOverviewTasks(tasks.ToList(), t);
            }

            // Always returns an empty result; the writes above are the only effect.
            return new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>());
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<WorkScheduleTask> GetUpdatedTasks(IEnumerable<WorkScheduleRow> updatedRows,
            IEnumerable<WorkScheduleRow> originalRows)
        {
            // Only non-new updated tasks are compared. ToDictionary throws if two original tasks
            // share an Id.
            var updatedTasks = ListTasksFromRows(updatedRows).Where(x => x.IsNew == false).ToList();
            var originalTasksMap = ListTasksFromRows(originalRows).ToDictionary(x => x.Id, x => x);
            return updatedTasks
                .Where(x =>
                {
                    // Each non-new updated task must have an original with the same Id, or this
                    // indexer throws. A task counts as changed when its shift type, notes, start
                    // time or end time differs, with notes compared by string value.
                    var originalTask = originalTasksMap[x.Id];
                    return originalTask.ShiftTypeId != x.ShiftTypeId ||
                           originalTask.Notes != x.Notes ||
                           originalTask.StartTime != x.StartTime ||
                           originalTask.EndTime != x.EndTime;
                })
                .ToList();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<WorkScheduleTask> ListTasksFromRows(IEnumerable<WorkScheduleRow> rows)
        {
            // Shifts without OverviewData contribute no tasks instead of failing on the null.
            return ListShiftsFromRows(rows)
                .Where(x => x.OverviewData != null)
                .SelectMany(x => x.OverviewData.Tasks);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SanitizeIdsOfRows(List<WorkScheduleRow> rowsToSave)
        {
            // Every row and each of its days goes through SetNewId with its present Id. Shifts and
            // tasks are not touched.
            foreach(var row in rowsToSave)
            {
                row.SetNewId(row.Id);
                foreach(var day in row.Days)
                {
                    day.SetNewId(day.Id);
                }
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<long, List<OverviewSchemeChange>> SaveSchemeChanges(OverviewDeviationSchemeInfo schemeInfo,
            ComingFromTypeEnum changesOriginateFrom, ITransactionHelper t)
        {
            var positionToSchemeChangesMap = new Dictionary<long, List<OverviewSchemeChange>>();
            // Without any positions, an empty map is returned and no shift types are loaded.
            if(schemeInfo.PositionInfoMap.Count == 0)
                return positionToSchemeChangesMap;
            // Shift types are fetched only when the scheme info reports any, and one map serves
            // all positions.
            var shiftTypeMap = schemeInfo.HasAnyShiftTypes() ? GetShiftTypesMap(schemeInfo, t) : new Dictionary<int, ShiftTypeCargo>();

            foreach(var entry in schemeInfo.PositionInfoMap)
            {
                // Collects the distinct dates of updated, added and deleted days for this
                // position.
                var numersToGet = entry.Value.UpdatedDays
                    .Select(x => x.Date)
                    .Union(entry.Value.AddedDays.Select(x => x.Date))
                    .Union(entry.Value.DeletedDays.Select(x => x.Date));
                // Example: dates on day 3, day 10 and day 5 give start day 3 and end day 10. Min
                // and Max throw if a position has no changed days at all.
                var start = numersToGet.Min();
                var end = numersToGet.Max();
                var schemeChanges = SaveSchemeChangesForPosition(entry.Key, entry.Value, shiftTypeMap, start, end,
                    changesOriginateFrom, t);
                // The map is keyed by the position key, so each position maps to the scheme
                // changes saved for it.
                positionToSchemeChangesMap[entry.Key] = schemeChanges;
            }

            return positionToSchemeChangesMap;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private Dictionary<int, ShiftTypeCargo> GetShiftTypesMap(OverviewDeviationSchemeInfo schemeInfo, ITransactionHelper t)
        {
            // Only days of change type ShiftType contribute shift types, and each of those must carry a
            // ShiftTypeId, since Value throws on a null one.
            var shiftTypeIds = schemeInfo.PositionInfoMap.Values
                .SelectMany(x => x.UpdatedDays.Union(x.AddedDays))
                .Where(x => x.ChangeType == DayChangeType.ShiftType)
                .Select(x => x.ShiftTypeId.Value)
                .Distinct()
                .ToList();

            // With no shift-type days, the service is not called.
            if(shiftTypeIds.Count <= 0)
            {
                return new Dictionary<int, ShiftTypeCargo>();
            }

            var existingShiftTypes =
                _shiftTypesService.ListShiftTypesByIds(shiftTypeIds, t);

            // Ids the service does not return simply have no entry. Duplicate ids in the returned
            // list would make ToDictionary throw.
            return existingShiftTypes.ToDictionary(x => x.Id, x => x);
        }
    }
}
