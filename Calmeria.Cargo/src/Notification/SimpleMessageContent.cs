/*
 * Read-only implementation of IMessageContent; title and body are fixed at construction.
 */
namespace Calmeria.Cargo.Notification
{
    public class SimpleMessageContent : IMessageContent
    {
        public SimpleMessageContent(string title, string content)
        {
            Title = title;
            Content = content;
        }

        public string Title { get; }
        public string Content { get; }
    }
}
