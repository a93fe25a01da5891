/*
 * Two hour counters numbered 1 and 2; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum HourCounterTypeEnum
    {
        CalendarHours = 1,
        ShiftplanHours = 2,
    }
}
