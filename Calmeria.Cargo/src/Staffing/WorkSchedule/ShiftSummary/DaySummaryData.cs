/*
 * A summary target for one day that adds that day's work hours and shift count.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class DaySummaryData : ShiftSummaryTargetBase
    {
        public double WorkHours { get; set; }
        public double ShiftCount { get; set; }
    }
}
