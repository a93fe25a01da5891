/*
 * Overview state of one shift: its publication, its status and its tasks, with the task list
 * starting empty.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class ShiftOverviewData
    {
        public WorkScheduleOverviewPublishedShift PublishedShift { get; set; }

        public OverviewShiftStatus Status { get; set; }

        public List<WorkScheduleTask> Tasks { get; set; } = new List<WorkScheduleTask>();
    }
}
