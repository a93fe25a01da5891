/*
 * The storage form of a summary shift type, which adds the summary it belongs to.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftTypeInSummaryDAL : ShiftTypeInSummary
    {
        public int SummaryId { get; set; }

        /// <summary>
        /// Copies all three fields from the base item and attaches the given summary id.
        /// </summary>
        public static ShiftTypeInSummaryDAL ForSummaryId(ShiftTypeInSummary baseItem, int summaryId)
        {
            return new ShiftTypeInSummaryDAL
            {
                CountsTowardsTotals = baseItem.CountsTowardsTotals,
                ShiftTypeId = baseItem.ShiftTypeId,
                WorkHoursVisible = baseItem.WorkHoursVisible,
                SummaryId = summaryId
            };
        }
    }
}
