/*
 * Message content contract made of a title and a body text.
 */
namespace Calmeria.Cargo.Notification
{
    public interface IMessageContent
    {
        string Title { get; }
        string Content { get; }
    }
}
