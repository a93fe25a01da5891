/*
 * A title and body pair for a notification, set in the constructor and changeable afterwards.
 */
namespace Calmeria.Cargo.Notification
{
    public class NotificationMessageContent
    {
        public NotificationMessageContent(string title, string content)
        {
            Title = title;
            Content = content;
        }

        public string Title { get; set; }

        public string Content { get; set; }
    }
}
