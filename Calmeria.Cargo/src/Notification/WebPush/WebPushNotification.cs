/*
 * A message sent by web push. Payload serializes Title, Body and Url to JSON under those property
 * names. The body-only constructor uses the fixed default title and leaves Url null.
 */
using Newtonsoft.Json;

namespace Calmeria.Cargo.Notification.WebPush
{
    public class WebPushNotification
    {
        private const string DefaultTitle = "WinTid";

        public WebPushNotification(string title, string body, string url = null)
        {
            Title = title;
            Body = body;
            Url = url;
        }

        public WebPushNotification(string body)
        {
            Title = DefaultTitle;
            Body = body;
        }

        public string Url { get; set; }
        public string Title { get; set; }
        public string Body { get; set; }

        public string Payload => JsonConvert.SerializeObject(new { Title, Body, Url });
    }
}
