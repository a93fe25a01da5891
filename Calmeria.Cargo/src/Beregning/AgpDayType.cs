/*
 * Five day categories, implicitly numbered from WorkingDay as 0 to VacationDay as 4.
 */
namespace Calmeria.Cargo.Beregning
{
    public enum AgpDayType
    {
        WorkingDay,
        NonworkingDay,
        SickDay,
        SelfReportedSickDay,
        VacationDay
    }
}
