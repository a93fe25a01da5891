/*
 * Period lengths for selection, from one day (0) to twelve weeks (4).
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public enum PeriodSelectionType
    {
        Day = 0,
        Week = 1,
        CustomWeeks = 2,
        FourWeeks = 3,
        TwelveWeeks = 4
    }
}
