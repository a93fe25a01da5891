/*
 * Schedule view modes, by date (0) or by number of days (1).
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public enum ViewMode
    {
        Date = 0,
        NrOfDays = 1
    }
}
