/*
 * Forwards each SendNotification call unchanged to the WebPushClient given at construction,
 * exposing that client through the IWebPushClientWrapper interface.
 */
using WebPush;

namespace Calmeria.Service.Notification;

public class WebPushClientWrapper : IWebPushClientWrapper
{
    private readonly WebPushClient _client;

    public WebPushClientWrapper(WebPushClient client)
    {
        _client = client;
    }

    public void SendNotification(PushSubscription subscription, string payload, VapidDetails vapidDetails)
    {
        _client.SendNotification(subscription, payload, vapidDetails);
    }
}
