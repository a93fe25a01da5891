/*
 * Single-method abstraction for sending a WebPush payload with VAPID details, which IWebPushSender
 * can take.
 */
using WebPush;

namespace Calmeria.Service.Notification {
    public interface IWebPushClientWrapper {
        void SendNotification(PushSubscription subscription, string payload, VapidDetails vapidDetails);
    }
}
