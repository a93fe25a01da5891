using System;
using SupportLibrary.Helpers;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    /// <summary>
    /// Target for a template day, which is numbered from 1 and may span several weeks.
    /// </summary>
    public class ShiftSummaryTargetCustomTemplate : ShiftSummaryTargetBase
    {
        public int DayNr { get; set; }
        public int SummaryId { get; set; }
        public long TemplateId { get; set; }

        // have to convert since serializer isnt able to translate day nr 7. It must be in interval 0 -> 6 to work during serialization
        public DayOfWeek DayOfWeek => DateTimeHelper.GetDayOfWeekFromDayNumber1To7(DayNr);
    }
}
