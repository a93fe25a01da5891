using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    /// <summary>
    /// A work schedule overview: its rows, each with its days and their shifts.
    /// </summary>
    public class WorkScheduleOverview
    {
        public List<WorkScheduleRow> Rows { get; set; } = new List<WorkScheduleRow>();
    }
}
