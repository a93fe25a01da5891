/*
 * Holds shared logic for work schedule services that compares edited rows with the originals. One
 * method picks out existing shifts whose shift type changed. The other works out which notes,
 * shifts, days and rows were removed and deletes them through _sqlDb within the caller's
 * transaction.
 */
using Calmeria.Cargo.Staffing.WorkSchedule;
using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Shared;
using Calmeria.Service.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public abstract class WorkScheduleBaseService
    {
        protected WorkScheduleBaseSqlDb _sqlDb { get; set; }
        protected static List<WorkScheduleShift> GetUpdatedShifts(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows)
        {
            List<WorkScheduleShift> flatUpdatedShifts = updatedRows
                .SelectMany(x => x.Days).SelectMany(x => x.Shifts).Where(x => !x.IsNew)
                .ToList();

            Dictionary<long, WorkScheduleShift> originalShiftsMap = originalRows
                .SelectMany(x => x.Days).SelectMany(x => x.Shifts)
                .ToDictionary(x => x.Id, x => x);

            // Every non-new updated shift must have its Id among the original shifts, and the
            // original Ids must be unique, or the dictionary build or lookup throws; e.g. shift 12
            // going from type 3 to type 4 is returned, but if it stays at type 3 it is left out.
            return flatUpdatedShifts.Where(x => originalShiftsMap[x.Id].ShiftTypeId != x.ShiftTypeId).ToList();
        }

        protected WorkScheduleOverviewRowsChangeResult DeleteRemovedItemsFromRowsAndGetDeletedResults(IEnumerable<WorkScheduleRow> updatedRows, IEnumerable<WorkScheduleRow> originalRows, bool absenceOfUpdatedCounterpartMeansDeletion, OverviewDeviationSchemeInfo schemeInfo, WorkScheduleFilters filters, SupportLibrary.Data.ITransactionHelper t, Action<List<long>, IEnumerable<WorkScheduleRow>> shiftValidator = null)
        {
            // Which ids count as deleted depends on the filters and on whether a row with no
            // updated counterpart counts as removed.
            WorkScheduleDeletedIds deletedIds = new WorkScheduleDeletedIds(originalRows, updatedRows, filters, absenceOfUpdatedCounterpartMeansDeletion)
            ;

            if (deletedIds.TaskIds.Any())
            {
                _sqlDb.DeleteByIdListFromTable(deletedIds.TaskIds, _sqlDb.TableNames.NoteTable, t);
            }

            if (deletedIds.ShiftIds.Count > 0)
            {
                // The validator and the scheme notification both run before the shift delete and
                // receive the original rows.
                if(shiftValidator != null)
                {
                    shiftValidator(deletedIds.ShiftIds, originalRows);
                }

                if(schemeInfo != null)
                {
                    // Removed shifts are found by matching the deleted ids against the original
                    // rows, since the updated rows no longer hold them.
                    List<WorkScheduleShift> removedShifts = originalRows.SelectMany(row => row.Days.SelectMany(day => day.Shifts)).Where(x => deletedIds.ShiftIds.Contains(x.Id)).ToList();
                    schemeInfo.OnShiftsRemoved(updatedRows, originalRows, removedShifts);
                }

                // Shifts are deleted before days, and days before rows.
                _sqlDb.DeleteByIdListFromTable(deletedIds.ShiftIds, _sqlDb.TableNames.ShiftTable, t);
            }

            if (deletedIds.DayIds.Count > 0)
            {
                _sqlDb.DeleteByIdListFromTable(deletedIds.DayIds, _sqlDb.TableNames.DayTable, t);
            }

            if (deletedIds.RowIds.Count > 0)
            {
                _sqlDb.DeleteByIdListFromTable(deletedIds.RowIds, _sqlDb.TableNames.RowTable, t);
            }


            // The result carries an empty row list and only the day and row ids; deleted shift and
            // note ids are not reported.
            return new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>())
            {
                DeletedDayIds = deletedIds.DayIds,
                DeletedRowIds = deletedIds.RowIds
            };
        }
    }
}
