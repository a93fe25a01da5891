/*
 * A notification with its sender, recipient, content, timestamps and push state, built only
 * through two factories. CreateNew makes a message not yet stored, with id -1, the current time as
 * Sent, no read time and a relative inbox URL. FromDatabase passes stored values through
 * unchanged. SetNewId then assigns the stored id exactly once. IsRead and ShouldBePushed are
 * derived from this state rather than stored.
 */
using System;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;

namespace Calmeria.Cargo.Notification
{
    public class NotificationMessage
    {

        public int NotificationId { get; set; }
        /// <summary>
        /// Sender, Recipient and Content are set only by the constructor.
        /// </summary>
        public NotificationSender Sender { get; private set; }
        public NotificationRecipient Recipient { get; private set; }
        public DateTime Sent { get; set; }
        public DateTime? DoNotPushAfter { get; set; }
        public IMessageContent Content { get; private set; }
        public DateTime? ReadTimestamp { get; set; }
        public bool IsRead => this.ReadTimestamp.HasValue;


        public NotificationPushStatus PushStatus { get; set; }
        public bool Deleted { get; set; }
        public string InboxActionParameters { get; set; }
        public InboxActionType? InboxActionType { get; set; }

        /// <summary>
        /// -1 marks a message that has not yet received an id; SetNewId checks the same value.
        /// </summary>
        public bool IsNew => NotificationId == -1;

        public NotificationTypeEnum NotificationType { get; set; }

        /// <summary>
        /// once expired, the notification will not show up in the UI
        /// </summary>
        public DateTime? ExpiryDateTime { get; set; }

        public string Metadata { get; set; }

        /// <summary>
        /// A push is due only while the status is ShouldPush and the cut-off is absent or still
        /// later than TimeProvider's current time. At the cut-off instant itself, the push is no
        /// longer due.
        /// </summary>
        public bool ShouldBePushed => PushStatus == NotificationPushStatus.ShouldPush &&
                                      ((DoNotPushAfter == null || DoNotPushAfter > TimeProvider.CurrentTime.Now()));

        private NotificationMessage(int notificationId, NotificationSender sender, NotificationRecipient recipient,
            DateTime sent, DateTime? doNotPushAfter, IMessageContent content, DateTime? readTimestamp,
            NotificationPushStatus pushStatus, bool deleted,
            InboxActionType? inboxActionType, string inboxActionParameters,
            NotificationTypeEnum notificationType, string metadata,
            DateTime? expiryDateTime)
        {
            this.NotificationId = notificationId;
            this.Sender = sender;
            this.Recipient = recipient;
            this.Sent = sent;
            this.DoNotPushAfter = doNotPushAfter;
            this.Content = content;
            this.ReadTimestamp = readTimestamp;
            this.PushStatus = pushStatus;
            this.Deleted = deleted;
            this.InboxActionType = inboxActionType;
            this.InboxActionParameters = inboxActionParameters;
            this.NotificationType = notificationType;
            this.Metadata = metadata;
            this.ExpiryDateTime = expiryDateTime;

        }

        public static NotificationMessage FromDatabase(int notificationId, NotificationSender sender, NotificationRecipient recipient,
            DateTime sent, DateTime? doNotPushAfter, IMessageContent content, DateTime? read,
            NotificationPushStatus pushStatus, bool deleted,
            InboxActionType? inboxActionType, string inboxActionParameters, NotificationTypeEnum notificationType,
            string metadata,
            DateTime? expiryDateTime)
        {
            // Unlike CreateNew, this does not normalize inboxActionParameters.
            return new NotificationMessage(notificationId, sender, recipient, sent, doNotPushAfter, content, read, pushStatus, deleted, inboxActionType, inboxActionParameters, notificationType, metadata, expiryDateTime);
        }

        public static NotificationMessage CreateNew(NotificationSender sender, NotificationRecipient recipient,
            IMessageContent content, NotificationTypeEnum notificationType,
            InboxActionType? inboxActionType = null, string inboxActionParameters = null, DateTime? doNotPushAfter = null,
            NotificationPushStatus pushStatus = NotificationPushStatus.ShouldPush, string metadata = null,
            DateTime? expiryDateTime = null)
        {
            // Absolute URLs are cut down to path, query and fragment before they are stored. For
            // example, an absolute URL with path /inbox, query ?id=3 and fragment #top becomes
            // /inbox?id=3#top.
            string relativeUrl = NormalizeToRelativeUrl(inboxActionParameters);
            return new NotificationMessage(-1, sender, recipient, TimeProvider.CurrentTime.Now(), doNotPushAfter, content, null,
                pushStatus, false, inboxActionType, relativeUrl, notificationType, metadata, expiryDateTime);

        }

        private static string NormalizeToRelativeUrl(string url)
        {
            // Blank or whitespace-only input becomes null rather than an empty string.
            if (string.IsNullOrWhiteSpace(url))
                return null;

            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {

                string relative = uri.PathAndQuery;
                // PathAndQuery leaves out the fragment, so it is appended here, keeping its
                // leading '#'.
                if (!string.IsNullOrEmpty(uri.Fragment))
                    relative += uri.Fragment;

                return relative;
            }

            // Already relative or invalid absolute — return as is
            return url;
        }

        /// <summary>
        /// Rebases incoming urls to relative app urls so that old urls with domains or server names won't crash.
        /// </summary>
        public static string RebaseInboxActionParameters(string inboxActionParameters)
        {
            // Delegates entirely to UrlRebasingHelper; unlike NormalizeToRelativeUrl it is public
            // and not called from this class.
            return UrlRebasingHelper.RebaseToAppRelativeUrl(inboxActionParameters);


        }

        public override string ToString()
        {
            // Reads Content.Title, so Content must be non-null here; unread messages show
            // "Unread," in place of the read timestamp.
            return $"{NotificationId}: {Sent.ToShortDateTimeString()} {Content.Title}, to: ({Recipient}), from: ({Sender}), " +
                (ReadTimestamp != null ? $"Read ({ReadTimestamp.Value.ToShortDateTimeString()}), " : "Unread,")
                + " " + $"{PushStatus}";
        }

        /// <summary>
        /// Allowed only while the id is still -1. A second call, or a call on a message loaded with
        /// another id, throws NotSupportedException.
        /// </summary>
        public void SetNewId(int newId)
        {
            if (NotificationId == -1)
            {
                NotificationId = newId;
            }
            else
            {
                throw new NotSupportedException($"Can't set a new Id on a notification message that already has id {NotificationId}");
            }
        }
    }
}
