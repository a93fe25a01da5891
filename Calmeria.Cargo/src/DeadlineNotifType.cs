/*
 * Three reminder timings numbered 1 to 3; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum DeadlineNotifType
    {
        DaysBeforeDeadline = 1,
        DaysAfterDeadline = 2,
        DaysAfterDeadlineRepeating = 3,
    }
}
