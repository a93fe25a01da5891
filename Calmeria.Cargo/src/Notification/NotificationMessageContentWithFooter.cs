/*
 * Adds a footer text to the base title and body, passing those two values on to the base
 * constructor.
 */
namespace Calmeria.Cargo.Notification
{
    public class NotificationMessageContentWithFooter : NotificationMessageContent
    {
        public NotificationMessageContentWithFooter(string title, string content, string contentFooter) : base(title, content)
        {
            ContentFooter = contentFooter;
        }

        public string ContentFooter { get; set; }
    }
}
