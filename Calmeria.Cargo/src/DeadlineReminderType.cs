/*
 * Reminder channels 1 to 3, with All at 1; zero names none.
 */
namespace Calmeria.Cargo
{
    public enum DeadlineReminderType
    {
        All = 1,
        Notification = 2,
        Email = 3,
    }
}
