/*
 * One shift type in a summary, with flags for counting toward totals and showing work hours.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftTypeInSummary
    {
        public int ShiftTypeId { get; set; }

        public bool CountsTowardsTotals { get; set; }

        public bool WorkHoursVisible { get; set; }
    }
}
