/*
 * The storage form of a default target, which adds the summary it belongs to.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftSummaryTargetDefaultDAL : ShiftSummaryTargetDefault
    {
        public int SummaryId { get; set; }

        /// <summary>
        /// Copies the weekday and target from the base item and attaches the given summary id.
        /// </summary>
        public static ShiftSummaryTargetDefaultDAL ForSummaryId(ShiftSummaryTargetDefault baseItem, int summaryId)
        {
            return new ShiftSummaryTargetDefaultDAL
            {
                DayOfWeek = baseItem.DayOfWeek,
                SummaryId = summaryId,
                Target = baseItem.Target
            };
        }
    }
}
