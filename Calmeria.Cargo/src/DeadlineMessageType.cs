/*
 * Nine message kinds numbered 1 to 9 in groups of three, one group each for before, after and
 * repeating reminders.
 */
namespace Calmeria.Cargo
{
    public enum DeadlineMessageType
    {
        ReminderBeforeNotif = 1,
        ReminderBeforeEmail = 2,
        ReminderBeforeEmailSubject = 3,
        ReminderAfterNotif = 4,
        ReminderAfterEmail = 5,
        ReminderAfterEmailSubject = 6,
        ReminderRepeatingNotif = 7,
        ReminderRepeatingEmail = 8,
        ReminderRepeatingEmailSubject = 9,
    }
}
