/*
 * Saves edited schedule rows or a list of shifts, then publishes the eligible shifts inside one
 * transaction. The public overloads pass a null transaction, and TransactionWrapper supplies the
 * handle t that every later step shares. On the row path, new unassigned shifts are validated and
 * saved, and the non-replacement ones are auto-published. The rows are then listed again and the
 * change listener is called. On the list path, shifts that cannot be published yet are saved
 * first, approved days are checked, and publishing runs per position before the results are
 * combined.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;

namespace Calmeria.Service.Staffing.WorkSchedule;

public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
{
    private static readonly SupportLibrary.Logging.ITraceLog _log = SupportLibrary.Logging.LogHelper.GetTraceLogger(typeof(WorkScheduleOverviewPublishAssignService));

    public WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsAndPublish(List<WorkScheduleRow> updatedRows, WorkScheduleFilters filters)
    {
        return SaveWorkScheduleOverviewsAndPublish(updatedRows, filters, null);
    }

    internal WorkScheduleOverviewRowsChangeResult SaveWorkScheduleOverviewsAndPublish(List<WorkScheduleRow> updatedRows, WorkScheduleFilters filters, SupportLibrary.Data.ITransactionHelper transaction)
    {
        return SupportLibrary.Data.DataHelper.TransactionWrapper(transaction, t =>
        {
            // Only the first shift of each qualifying day is taken, paired with that day's date,
            // and shifts that are not new are dropped.
            var shifts = updatedRows.SelectMany(x => x.Days).Where(x => UnassignedDayNeedsPublishing(x)).Select(day => new ShiftWithDate(day.Shifts[0], day.OverviewData.Date)).Where(x => x.Shift.IsNew).ToList();

            // Validation runs before the save, so a failing check stops the save.
            ValidateUnassignedShifts(updatedRows, shifts.Select(x => x.Shift).ToList());

            var rowsChangeResult = _workScheduleOverviewService.SaveWorkScheduleOverviewsWithOutCallingChangeListener(updatedRows, filters, t, true);

            // Replacement shifts are saved with the rows but are not auto-published.
            var validShiftsForPublishing = shifts.Where(x => !x.Shift.IsReplacementShift).ToList();
            AutoPublishUnassignedShifts(validShiftsForPublishing, t);

            // The rows are listed again after publishing, so the result reflects the published
            // state rather than the save result from the earlier step.
            rowsChangeResult = new WorkScheduleOverviewRowsChangeResult(ListUpdatedRowsWithGanttRowIdsSet(updatedRows, filters, t));
            CallChangeListenerAndSaveDataMonitor(rowsChangeResult, t, Cargo.DataMonitor.WinTidDataType.StaffingShift);
            return rowsChangeResult;
        });
    }

    public WorkScheduleOverviewRowsChangeResult SaveAndPublishShiftsInList(List<ShiftToSaveAndPublish> shiftsToSaveAndPublish)
    {
        return SaveAndPublishShiftsInList(shiftsToSaveAndPublish, null);
    }

    internal WorkScheduleOverviewRowsChangeResult SaveAndPublishShiftsInList(List<ShiftToSaveAndPublish> shiftsToSaveAndPublish, SupportLibrary.Data.ITransactionHelper transaction)
    {
        return SupportLibrary.Data.DataHelper.TransactionWrapper(transaction, t =>
        {
            var shiftsToPublish = shiftsToSaveAndPublish.Where(x => x.CanShiftBePublished).ToList();

            var shiftsToSaveBeforePublishing = shiftsToSaveAndPublish.Where(x => !x.CanShiftBePublished).ToList();
            if (shiftsToSaveBeforePublishing.Count > 0)
            {
                // The shifts saved here come back as publishable entries and are added to those
                // that were already publishable.
                var hmm = SaveShiftsToPublish(shiftsToSaveBeforePublishing, t);
                shiftsToPublish.AddRange(hmm);
            }

            // An empty input, or a save that yields nothing, ends here with an exception.
            if (shiftsToPublish.Count == 0)
            {
                throw new InvalidOperationException("Found no shifts for publishing");
            }

            // This check runs after saving, so the newly saved shifts are included.
            ValidateShiftsToPublishDontContainApprovedDays(shiftsToPublish, t);

            return PublishShiftsInListAndGetCombinedChanges(shiftsToPublish, t);
        });
    }

    private WorkScheduleOverviewRowsChangeResult PublishShiftsInListAndGetCombinedChanges(List<ShiftToSaveAndPublish> shiftsToPublish, SupportLibrary.Data.ITransactionHelper t)
    {
        var combinedChanges = new WorkScheduleOverviewRowsChangeResult(new List<WorkScheduleRow>());

        var shiftGroupsBasedOnPositionId = shiftsToPublish.GroupBy(x => x.PositionId);

        foreach (var shiftGroup in shiftGroupsBasedOnPositionId)
        {
            // The first publish in each position group finds the unassigned row id, and later
            // shifts reuse it. For example, with three shifts for one position, the first
            // publishes with null and returns an unassigned row with id 42, so the next two
            // publish with 42.
            long? unassignedRowId = null;

            foreach (var shiftToPublish in shiftGroup)
            {
                shiftToPublish.PublishOptions.UnassignedRowId = unassignedRowId;

                var rowChanges = PublishShift(shiftToPublish.PublishOptions, t, false);

                if (unassignedRowId == null)
                {
                    unassignedRowId = rowChanges.Rows.Find(x => x.IsUnassigned).Id;
                }

                combinedChanges.DeletedRowIds.AddRange(rowChanges.DeletedRowIds);
                combinedChanges.DeletedDayIds.AddRange(rowChanges.DeletedDayIds);
                combinedChanges.Rows.AddRange(rowChanges.Rows);
            }
        }

        // Rows returned by several publishes are merged by their Id before the result is returned.
        combinedChanges.Rows = MergeRowsById(combinedChanges.Rows);
        return combinedChanges;
    }
}
