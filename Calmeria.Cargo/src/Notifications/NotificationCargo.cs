/*
 * Generic carrier pairing a category, text and redirect URL with a payload of any type T; the
 * constructor sets all four, and they remain settable.
 */
namespace Calmeria.Cargo.Notifications
{
    public class NotificationCargo<T>
    {
        public T Data { get; set; }
        public NotificationCategory Category { get; set; }
        public string Text { get; set; }
        public string RedirectUrl { get; set; }

        public NotificationCargo(NotificationCategory category, string text,
                                string redirectUrl, T data)
        {
            Category = category;
            Text = text;
            RedirectUrl = redirectUrl;
            Data = data;
        }
    }
}
