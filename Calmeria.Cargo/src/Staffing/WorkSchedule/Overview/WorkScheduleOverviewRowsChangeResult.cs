/*
 * Returns the schedule rows changed by one operation, plus any updated note and the ids of deleted
 * days and rows.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class WorkScheduleOverviewRowsChangeResult
    {
        public WorkScheduleOverviewRowsChangeResult(List<WorkScheduleRow> updatedRows)
        {
            // Every constructor ends here, so three rows with one null give a Rows count of 2. A
            // null list itself throws.
            Rows = updatedRows.Where(x => x != null).ToList();
        }

        /// <summary>
        /// The two rows one change touched; a null row is left out.
        /// </summary>
        public WorkScheduleOverviewRowsChangeResult(WorkScheduleRow firstRow, WorkScheduleRow secondRow)
            : this(new List<WorkScheduleRow> { firstRow, secondRow })
        {
        }

        public List<WorkScheduleRow> Rows { get; set; }

        public WorkScheduleOverviewNote UpdatedNote { get; set; }

        public List<long> DeletedDayIds { get; set; } = new List<long>();

        public List<long> DeletedRowIds { get; set; } = new List<long>();
    }
}
