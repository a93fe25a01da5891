/*
 * A default target that may be tied to one weekday.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftSummaryTargetDefault : ShiftSummaryTargetBase
    {
        public DayOfWeek? DayOfWeek { get; set; }
    }
}
