/*
 * Recurrence patterns numbered 1 to 4, so the default value 0 names none.
 */
namespace Calmeria.Cargo.Integration
{
    public enum RecurrencePatternEnum
    {
        Continuous = 1,
        Daily = 2,
        Weekly = 3,
        Monthly = 4
    }
}
