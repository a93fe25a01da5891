/*
 * Values 0 to 6 match System.DayOfWeek, Sunday being 0; 7 to 9 name groups of days.
 */
namespace Calmeria.Cargo
{
    public enum RecurrenceByDayOptions
    {
        Sunday = 0,
        Monday = 1,
        Tuesday = 2,
        Wednesday = 3,
        Thursday = 4,
        Friday = 5,
        Saturday = 6,
        Day = 7,
        Weekday = 8,
        WeekendDay = 9,
    }
}
