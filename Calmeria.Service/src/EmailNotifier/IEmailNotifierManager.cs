/*
 * Contract for notification emails: reminders and messages to one address, and a
 * forgotten-password mail with a reset URL. The batch methods for category warnings, sick-leave
 * checkpoints and unapproved days take no recipients, so callers cannot choose who receives them.
 */
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Service.EmailNotifier {
    public interface IEmailNotifierManager {
        void SendEmailForEmployeeDeadlineReminder(string email, string subject, string content);
        void SendEmailForManagerDeadlineReminder(string email, string subject, string content);
        void SendEmail(string subject, string content, string to);
        void SendForgotPasswordEmail(PasswordResetEmailCargo cargo, string resetUrl);
        void SendOutEmailNotificationsForCategoryWarnings();
        void SendOutEmailNotificationsForSickLeaveIncidentCheckpoints();
        void SendOutEmailNotificationsForUnapprovedDays(int numOfDaysUntil, int numOfSafeDays);
    }
}
