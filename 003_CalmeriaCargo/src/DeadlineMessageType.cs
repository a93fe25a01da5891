namespace Calmeria.Cargo
{
    /// <summary>
    /// Each reminder kind uses three consecutive values: notification, email, then email subject.
    /// </summary>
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
        AfterPeriodProcessed = 10,
        AfterPeriodProcessedEmailBody = 11,
        AfterPeriodProcessedEmailSubject = 12,
        AutoEmployee_Email_Body = 13,
        AutoEmployee_Email_Subject = 14,
        AutoEmployee_PushNotif = 15,
        Automatic_Email_Body = 16,
        Automatic_Email_Subject = 17,
        Automatic_PushNotif = 18,
        Notif_Email_Body = 19,
        Notif_Email_Subject = 20,
        Notif_PushNotif = 21,
        ReminderForDeadlineEmailBody = 22,
        ReminderForDeadlineEmailSubject = 23,
        ReminderForDeadlineNotif = 24,
    }
}
