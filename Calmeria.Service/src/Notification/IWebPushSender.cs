/*
 * Push notification to an employee by id, returning a bool; the client wrapper is optional and
 * defaults to null.
 */
using Calmeria.Cargo.Notification.WebPush;

namespace Calmeria.Service.Notification {
    public interface IWebPushSender {
        bool SendPushNotificationToEmployee(int employeeId, WebPushNotification notification, IWebPushClientWrapper webPushClient = null);
    }
}
