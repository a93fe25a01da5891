/*
 * Identifies a notification recipient as either an employee id or a BrukerId, built only through
 * the two factories because the constructor is private. The recipient kind is not stored but
 * derived: a non-empty BrukerId makes it SuperUser, otherwise Employee.
 */
namespace Calmeria.Cargo.Notification
{
    public class NotificationRecipient
    {
        public NotificationRecipientType RecipientType
        {
            get
            {
                // A null or empty BrukerId counts as absent, so the recipient falls back to
                // Employee.
                if (!string.IsNullOrEmpty(BrukerId))
                {
                    return NotificationRecipientType.SuperUser;
                }
                else
                {
                    return NotificationRecipientType.Employee;
                }
            }
        }

        public int? EmployeeId { get; private set; }
        public string BrukerId { get; private set; }

        private NotificationRecipient() { }

        public static NotificationRecipient CreateEmployeeRecipient(int employeeId)
        {
            return new NotificationRecipient() { EmployeeId = employeeId };
        }

        public static NotificationRecipient CreateSuperUserRecipient(string brukerId)
        {
            return new NotificationRecipient() { BrukerId = brukerId };

        }

        public override string ToString()
        {
            switch (RecipientType)
            {
                case NotificationRecipientType.Employee:
                    // Each branch also shows the other id when it is present.
                    return $"{RecipientType}: EmployeeId: {EmployeeId}{(string.IsNullOrEmpty(BrukerId) ? "" : " (BrukerId: " + BrukerId)}";
                case NotificationRecipientType.SuperUser:
                    return $"{RecipientType}: BrukerId: {BrukerId}{(this.EmployeeId.HasValue ? $" (EmployeeId: {this.EmployeeId})" : "") }";
                default:
                    return $"{RecipientType}: Unknown RecipientType";

            }
        }
    }
}
