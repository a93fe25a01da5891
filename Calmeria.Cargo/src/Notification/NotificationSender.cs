/*
 * Identifies who sent a notification: an employee, a super user, an external system or an internal
 * system. Each is built by its own factory, which sets the type and only the matching id or name.
 * FromAuditIdentity maps an audit identity onto those factories. ToString formats the employee and
 * super user cases by id, and every other type by system name.
 */
using System;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.Notification
{
    public class NotificationSender
    {
        /// <summary>
        /// Set by each factory; the private setter keeps code outside this class from changing it
        /// afterwards.
        /// </summary>
        public NotificationSenderType SenderType { get; private set; }
        public int? EmployeeId { get; private set; }
        public string BrukerId { get; private set; }
        public string SenderSystemName { get; private set; }

        public static NotificationSender CreateEmployeeSender(int employeeId)
        {
            return new NotificationSender() { SenderType = NotificationSenderType.Employee, EmployeeId = employeeId };
        }

        public static NotificationSender CreateSuperUserSender(string brukerId)
        {
            return new NotificationSender() { SenderType = NotificationSenderType.SuperUser, BrukerId = brukerId };

        }
        public static NotificationSender CreateExternalSender(string externalSenderIdentity)
        {
            return new NotificationSender() { SenderType = NotificationSenderType.External, SenderSystemName = externalSenderIdentity };

        }
        public static NotificationSender CreateWinTidSystemSender(string wintidSystemIdentity)
        {
            return new NotificationSender() { SenderType = NotificationSenderType.WinTidInternal, SenderSystemName = wintidSystemIdentity };

        }

        /// <summary>
        /// An Employee identity without an EmployeeId throws rather than producing a sender with no
        /// id, and identity types not listed here throw as well. Internal and External both take
        /// SystemName and differ only in SenderType.
        /// </summary>
        public static NotificationSender FromAuditIdentity(AuditIdentity auditIdentity)
        {
            switch (auditIdentity.Type)
            {
                case IdentityType.Employee:
                    if (!auditIdentity.EmployeeId.HasValue)
                    {
                        throw new NotSupportedException($"AuditIdentity type is {auditIdentity.Type} but there is no EmployeeId. " +
                                                        "This is not supported (and should probably not be possible)");
                    }
                    return CreateEmployeeSender(auditIdentity.EmployeeId.Value);
                case IdentityType.Superuser:
                    return CreateSuperUserSender(auditIdentity.BrukerId);
                case IdentityType.Internal:
                    return CreateWinTidSystemSender(auditIdentity.SystemName);
                case IdentityType.External:
                    return CreateExternalSender(auditIdentity.SystemName);
                default:
                    throw new NotSupportedException($"Unknown auditIdentity type: {auditIdentity.Type} not supported by NotificationSender.FromAuditIdentity");
            }
        }

        public override string ToString()
        {
            // The default branch covers External and WinTidInternal, which carry a system name
            // instead of an id.
            switch (SenderType)
            {
                case NotificationSenderType.Employee:
                    return $"{SenderType}: EmployeeId: {EmployeeId}{(string.IsNullOrEmpty(BrukerId) ? "" : " (BrukerId: " + BrukerId)}";
                case NotificationSenderType.SuperUser:
                    return $"{SenderType}: BrukerId: {BrukerId}{(this.EmployeeId.HasValue ? $" (EmployeeId: {this.EmployeeId})" : "")}";
                default:
                    return $"{SenderType}: SenderIdentity: {SenderSystemName}";
            }
        }
    }
}
