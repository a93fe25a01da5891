/*
 * Works out which rows, days, shifts and tasks were removed by comparing original schedule rows
 * with updated ones, matching each level by Id. The constructor does all the work, walking rows,
 * then days inside the filter window, then shifts, then overview tasks. A deletion at one level
 * makes every child below it count as deleted. The flag decides whether a day missing from an
 * updated row counts as deleted.
 */
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleDeletedIds
    {
        public List<long> RowIds { get; set; } = new List<long>();
        public List<long> DayIds { get; set; } = new List<long>();
        public List<long> ShiftIds { get; set; } = new List<long>();
        public List<long> TaskIds { get; set; } = new List<long>();

        public WorkScheduleDeletedIds(IEnumerable<WorkScheduleRow> originalRows, IEnumerable<WorkScheduleRow> updatedRows, WorkScheduleFilters filters, bool absenceOfUpdatedCounterpartMeansDeletion)
        {
            SetDeletedRowIds(originalRows, updatedRows, filters, absenceOfUpdatedCounterpartMeansDeletion);
        }

        private void SetDeletedRowIds(IEnumerable<WorkScheduleRow> originalRows, IEnumerable<WorkScheduleRow> updatedRows, WorkScheduleFilters filters, bool absenceOfUpdatedCounterpartMeansDeletion)
        {
            foreach (var row in originalRows)
            {
                var updatedRow = updatedRows.FirstOrDefault(x => x.Id == row.Id);
                // A row counts as deleted only if none of its days lie outside the filter window
                // and the updated set has no such row, or has it with no days. A row with no days
                // passes the first test. ValidateCanBeDeleted runs before the id is added.
                var rowDeleted = !row.Days.Exists(d => !DayMatchesStartEndFilters(d, filters)) && (updatedRow == null || updatedRow.Days.Count == 0);
                if (rowDeleted)
                {
                    row.ValidateCanBeDeleted();
                    RowIds.Add(row.Id);
                }

                // If the whole row is missing from the updated set, its missing days count as
                // deleted even when the flag is false.
                var absenceOfUpdatedCounterpartMeansActualDeletion = absenceOfUpdatedCounterpartMeansDeletion || updatedRow == null;
                SetDeletedDayIds(row, updatedRow, filters, rowDeleted, absenceOfUpdatedCounterpartMeansActualDeletion);
            }
        }

        private bool DayMatchesStartEndFilters(WorkScheduleDay day, WorkScheduleFilters filters)
        {
            if (filters == null)
            {
                return true;
            }

            //Remove based on daynr
            if (day.TemplateData != null)
            {
                if (filters.DayStartNr != null && filters.DayEndNr != null)
                {
                    // Day-number bounds are inclusive and are checked first when both are set. For
                    // example, DayStartNr 1 and DayEndNr 7 keep DayNr 7 and drop DayNr 8. If
                    // either bound is unset the date bounds are tried next, and when neither pair
                    // is complete the day matches.
                    return day.TemplateData.DayNr >= filters.DayStartNr && day.TemplateData.DayNr <= filters.DayEndNr;
                }
            }
            //Remove based on dates
            if (day.OverviewData != null)
            {
                if (filters.StartDate != null && filters.EndDate != null)
                {
                    return day.OverviewData.Date >= filters.StartDate && day.OverviewData.Date <= filters.EndDate;
                }
            }
            return true;
        }

        private void SetDeletedDayIds(WorkScheduleRow row, WorkScheduleRow updatedRow, WorkScheduleFilters filters, bool rowDeleted, bool absenceOfUpdatedCounterpartMeansDeletion)
        {
            foreach (var day in row.Days)
            {
                //Remove based on filters, we only compare days that are visible in the current view
                if (!DayMatchesStartEndFilters(day, filters))
                {
                    continue;
                }

                var updatedDay = updatedRow?.Days.Find(x => x.Id == day.Id);
                var dayDeleted = IsDayDeleted(updatedDay, rowDeleted, absenceOfUpdatedCounterpartMeansDeletion);
                if (dayDeleted)
                {
                    DayIds.Add(day.Id);
                }
                SetDeletedShiftIds(day, updatedDay, dayDeleted);
            }
        }

        private void SetDeletedShiftIds(WorkScheduleDay day, WorkScheduleDay updatedDay, bool dayDeleted)
        {
            foreach (var shift in day.Shifts)
            {
                var shiftDeleted = IsShiftDeleted(shift, updatedDay, dayDeleted);
                if (shiftDeleted)
                {
                    ShiftIds.Add(shift.Id);
                }

                // Tasks are examined only for shifts that have OverviewData; other shifts
                // contribute no task ids.
                if (shift.OverviewData != null)
                {
                    SetDeletedTaskIds(shift, updatedDay, shiftDeleted);
                }
            }
        }

        private void SetDeletedTaskIds(WorkScheduleShift shift, WorkScheduleDay updatedDay, bool shiftDeleted)
        {
            var updatedShift = updatedDay?.Shifts.Find(x => x.Id == shift.Id);
            var ids = shift.OverviewData.Tasks
                .Where(task => IsTaskDeleted(task, updatedShift, shiftDeleted))
                .Select(task => task.Id);

            TaskIds.AddRange(ids);
        }

        private bool IsDayDeleted(WorkScheduleDay updatedDay, bool rowDeleted, bool absenceOfUpdatedCounterpartMeansDeletion)
        {
            if (rowDeleted)
            {
                return true;
            }

            var dayIsEmptyMarkedForDeletion = updatedDay != null && updatedDay.Shifts.Count == 0;
            var updatedDayIsNull = updatedDay == null;
            // A null updatedDay can never be empty, so this reduces to flag && updatedDay == null.
            // An updated day with zero shifts is therefore kept, while IsShiftDeleted lists each
            // of its shifts.
            var shouldDelete = !dayIsEmptyMarkedForDeletion && absenceOfUpdatedCounterpartMeansDeletion && updatedDayIsNull;

            return shouldDelete;
        }

        private bool IsShiftDeleted(WorkScheduleShift shift, WorkScheduleDay updatedDay, bool dayDeleted)
        {
            if (dayDeleted)
            {
                return true;
            }

            // With no updated day, and the day itself not deleted, shifts are kept. Example: with
            // the flag false, if the updated row has day D1 holding only S1 and lacks D2, then S2
            // is listed, but D2 and its shifts are not.
            return updatedDay != null && updatedDay.Shifts.Find(x => x.Id == shift.Id) == null;
        }

        private bool IsTaskDeleted(WorkScheduleTask task, WorkScheduleShift shift, bool isShiftDeleted)
        {
            if (isShiftDeleted)
            {
                return true;
            }

            if (shift != null)
            {
                // A matched updated shift with no OverviewData, or without this task's id, marks
                // the task deleted. An unmatched shift in a surviving day keeps its tasks.
                return shift.OverviewData?.Tasks.Find(x => x.Id == task.Id) == null;
            }

            return false;
        }
    }
}
