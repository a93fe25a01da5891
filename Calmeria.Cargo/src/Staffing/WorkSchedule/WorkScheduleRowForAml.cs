/*
 * Flattens a WorkScheduleRow for Aml checks by copying its position id and wrapping each day.
 * GetViolationMessages gathers the distinct violation texts across all days.
 */
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleRowForAml
    {
        /// <summary>
        /// These ids stay at MinValue unless assigned, as with the parameterless constructor.
        /// </summary>
        public long PositionId { get; set; } = long.MinValue;
        public int EmployeeId { get; set; } = int.MinValue;
        public string Name { get; set; }
        public string Department { get; set; }
        public string ErrorMessage { get; set; }
        public List<WorkScheduleDayForAml> Days { get; set; } = new List<WorkScheduleDayForAml>();

        public WorkScheduleRowForAml () { }

        public WorkScheduleRowForAml (WorkScheduleRow row)
        {
            // Value throws InvalidOperationException for an unassigned row whose PositionId is
            // null.
            PositionId = row.PositionId.Value;
            Days = row.Days.Select(day => new WorkScheduleDayForAml(day)).ToList();
        }

        public List<string> GetViolationMessages()
        {
            // Days with a null AmlInfo, null Violations or an empty list are skipped, and a text
            // repeated across days appears once.
            return this.Days.Where(d => d.AmlInfo?.Violations?.Count > 0).SelectMany(d => d.AmlInfo.Violations).Distinct().ToList();
        }
    }
}
