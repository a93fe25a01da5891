/*
 * A summary target for one row that adds its shift type, summary id and read-only flag.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class RowSummaryData : ShiftSummaryTargetBase
    {
        public ShiftTypeInSummary SummaryShift { get; set; }

        public int SummaryId { get; set; }

        public bool IsReadonly { get; set; }
    }
}
