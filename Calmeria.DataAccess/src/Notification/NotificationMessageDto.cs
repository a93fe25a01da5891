/*
 * Holds one stored notification row as flat properties and turns it into a domain
 * NotificationMessage. ToNotificationMessage reads SenderType to pick a sender factory and
 * RecipientType to pick a recipient factory. It wraps the title and body in a
 * SimpleMessageContent, then passes everything to NotificationMessage.FromDatabase. For each
 * party, only the id or name property that matches its type is read and the others are ignored. An
 * unrecognised type value throws InvalidOperationException before any message is built.
 */
using System;
using Calmeria.Cargo;
using Calmeria.Cargo.Notification;
using SupportLibrary.Data;


namespace Calmeria.DataAccess.Notification
{
    public class NotificationMessageDto
    {
        public int NotificationId { get; set; }
        public NotificationSenderType SenderType { get; set; }
        public int SenderEmployeeId { get; set; }
        public string SenderBrukerId { get; set; }
        public string SenderSystemName { get; set; }
        public NotificationRecipientType RecipientType { get; set; }
        public int RecipientEmployeeId { get; set; }
        public string RecipientBrukerId { get; set; }
        public DateTime SentTimestamp { get; set; }
        public string NotificationTitle { get; set; }
        public string NotificationContent { get; set; }
        public DateTime? ReadTimestamp { get; set; }
        public NotificationPushStatus PushStatus { get; set; }
        public DateTime? NoPushAfter { get; set; }
        public bool Deleted { get; set; }
        public InboxActionType? InboxActionType { get; set; }
        public String InboxActionParameters { get; set; }
        public NotificationTypeEnum NotificationType { get; set; }
        public DateTime? ExpiryDateTime { get; set; }
        public string Metadata { get; set; }

        public NotificationMessage ToNotificationMessage()
        {
            NotificationSender sender = null;
            // Each sender kind reads a different property: Employee uses SenderEmployeeId,
            // SuperUser uses SenderBrukerId, and both WinTidInternal and External use
            // SenderSystemName.
            switch (SenderType)
            {
                case NotificationSenderType.Employee:
                    sender = NotificationSender.CreateEmployeeSender(SenderEmployeeId);
                    break;
                case NotificationSenderType.SuperUser:
                    sender = NotificationSender.CreateSuperUserSender(SenderBrukerId);
                    break;
                case NotificationSenderType.WinTidInternal:
                    sender = NotificationSender.CreateWinTidSystemSender(SenderSystemName);
                    break;
                case NotificationSenderType.External:
                    sender = NotificationSender.CreateExternalSender(SenderSystemName);
                    break;
                default:
                    // Both the enum text and the cast number are printed, because a stored value
                    // with no named member would otherwise show only as a bare number with no hint
                    // of its origin.
                    throw new InvalidOperationException(String.Format("Sender type {0} with value {1} is unknown/unsupported.", SenderType, (int)SenderType));
            }

            NotificationRecipient recipient = null;
            // Only Employee and SuperUser recipients can be rebuilt; no system or external
            // recipient kind is handled.
            switch (RecipientType)
            {
                case NotificationRecipientType.Employee:
                    recipient = NotificationRecipient.CreateEmployeeRecipient(RecipientEmployeeId);
                    break;
                case NotificationRecipientType.SuperUser:
                    recipient = NotificationRecipient.CreateSuperUserRecipient(RecipientBrukerId);
                    break;
                default:
                    throw new InvalidOperationException(String.Format("Recipient type {0} with value {1} is unknown/unsupported", RecipientType, (int)RecipientType));
            }

            IMessageContent content = new SimpleMessageContent(NotificationTitle, NotificationContent);

            // Arguments are positional and follow FromDatabase's order, not the property order
            // above. NoPushAfter, ReadTimestamp and ExpiryDateTime are all DateTime?, so swapping
            // any two of them would still compile.
            NotificationMessage notificationMessage = NotificationMessage.FromDatabase(NotificationId, sender, recipient, SentTimestamp, NoPushAfter, content, ReadTimestamp, PushStatus, Deleted, InboxActionType, InboxActionParameters, NotificationType, Metadata, ExpiryDateTime);

            return notificationMessage;
        }
    }
}
