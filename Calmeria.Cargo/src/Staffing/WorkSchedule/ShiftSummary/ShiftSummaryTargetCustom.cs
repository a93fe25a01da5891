/*
 * A target for one specific date within a summary.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftSummaryTargetCustom : ShiftSummaryTargetBase
    {
        public DateTime Date { get; set; }
        public int SummaryId { get; set; }
    }
}
