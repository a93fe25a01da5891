/*
 * Holds optional criteria for selecting work schedule rows: id lists, day-number and date ranges,
 * type, skill, department and text filters, display flags and paging counts. A null list or an
 * unset nullable value means that criterion was not supplied. ForRowId and ForRowIds build a
 * filter that holds only row ids. The two Validate methods check that a day-number range or a date
 * range has both ends and is ordered. Callers run these checks before relying on the range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using Newtonsoft.Json;
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    [Serializable]
    public class WorkScheduleFilters
    {
        public List<long> RowIds { get; set; }

        public List<long> ShiftIds { get; set; }

        public bool NotifyEmployeesOfChangedShifts { get; set; }

        public List<long> PublishedShiftIds { get; set; }

        public List<long> RequestedByPositionIds { get; set; }

        public int? DayStartNr { get; set; }

        public int? DayEndNr { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }

        public bool OnlyUseWorkDays { get; set; }

        public int? ManualSchemeOverride { get; set; }

        public bool BypassOverviewNonStaffingData { get; set; }

        public bool OnlyUnassignedRows { get; set; }

        public int? LocationId { get; set; }

        public List<int> ShiftTypeIds { get; set; }

        public List<int> SummaryIds { get; set; }

        public bool OnlyShowEmployeesWithFilteredShifts { get; set; }

        public bool HideSummaries { get; set; }

        public bool HideWorkData { get; set; }

        public bool OnlyShowRowsWithAbsences { get; set; }

        public bool ShowResigned { get; set; }

        public List<int> AbsenceCodeIds { get; set; }
        
        public List<int> SkillIds { get; set; }

        public List<string> ManagerIds { get; set; }

        public List<long> PositionIds { get; set; }

        /// <summary>
        /// If any part of a text filter is contained in position name, id, description or (department name + id) then return true
        /// Example: "lasa;123;dkfj;sdsd123lol" -> "lasa" "123" "dkfj" "sdsd123lol" will be checked for matches, and if position name, id, description or departmentname+id contains one of those segment the position will be included
        /// </summary>
        public string TextFilter { get; set; }

        public List<int> DepartmentIds { get; set; }
        
        public bool HideReadOnlyRows { get; set; }

        public bool HideUnassignedRows { get; set; }
        
        public bool ShowDeletedPositions { get; set; }

        public int? NrOfEmployeesToTake { get; set; }

        public int? NrOfEmployeesToSkip { get; set; }

        public int? NrOfDepartmentsToTake { get; set; }

        public int? NrOfDepartmentsToSkip { get; set; }

        public bool IgnoreRowStates { get; set; }

        public bool ShouldCollapseByDefault { get; set; }

        public int? MaxNrOfEmployeesToTake { get; set; }

        public int? MinNrOfEmployeesToTake { get; set; }

        /// <summary>
        /// Wraps the single id in a one-item list and defers to ForRowIds.
        /// </summary>
        public static WorkScheduleFilters ForRowId (long rowId)
        {
            return ForRowIds(new List<long>{ rowId });
        }

        public static WorkScheduleFilters ForRowIds (IEnumerable<long> rowIds)
        {
            // ToList copies the sequence into a new list, and a null sequence makes LINQ throw
            // ArgumentNullException.
            return new WorkScheduleFilters{RowIds = rowIds.ToList()};
        }

        /// <summary>
        /// Throws InvalidOperationException, not ValidationException, when either end is missing.
        /// </summary>
        public void ValidateStartEndDayNrsValid ()
        {
            if(!DayStartNr.HasValue || !DayEndNr.HasValue)
            {
                throw new InvalidOperationException("Must have day start and end provided");
            }

            // Equal ends pass, so 5 to 5 is fine, while 6 to 5 throws.
            if(DayStartNr > DayEndNr)
            {
                throw new InvalidOperationException("Day start cant be after day end");
            }
        }

        public void ValidateStartEndDatesValid ()
        {
            // Both dates are required, so a missing start or a missing end throws.
            if(!StartDate.HasValue || !EndDate.HasValue)
            {
                throw new InvalidOperationException("Must have day start and end provided");
            }

            // With both dates present, a start later than the end throws, and equal dates pass.
            if(StartDate.HasValue && EndDate.HasValue && StartDate > EndDate)
            {
                throw new InvalidOperationException("Interval start cant be after end");
            }
        }
    }
}
