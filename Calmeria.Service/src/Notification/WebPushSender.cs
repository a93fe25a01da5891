/*
 * Sends a web push notification to every active push registration of one employee. The constructor
 * checks that web push is enabled and loads or creates the VAPID keys, throwing
 * NotSupportedException otherwise, so a built instance always holds VAPID details. Sending reads
 * the registrations in one transaction and sends to each through the given client wrapper, or a
 * new one if none is given. It collects WebPushExceptions and then removes those failed
 * registrations in a separate transaction. It returns true if at least one send succeeded.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Notification.WebPush;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using WebPush;

namespace Calmeria.Service.Notification;

[Log]
public class WebPushSender : IWebPushSender
{
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WebPushSender));
    private readonly WebPushService _webPushService = new();
    /// <summary>
    /// Set once in the constructor and used to sign every notification this instance sends.
    /// </summary>
    private readonly VapidDetails _vapidDetails;

    public WebPushSender()
    {
        // Web push must be enabled in wintid
        if (!_webPushService.IsWebPushEnabled(null))
        {
            throw new NotSupportedException($"Web push must be enabled in wt_system to use WebPushSender class. (wt_system {wtSystemNokkelEnum.web_push_enabled} = 1 ");
        }
        try
        {
            // Any failure here is rethrown as NotSupportedException with the cause as inner
            // exception, so callers get the same exception type as when web push is disabled.
            _vapidDetails = _webPushService.EnsureVapidKeysExist(null);
        }
        catch (Exception ex)
        {
            Log.Error("Web push unavailable: failed to ensure/generate VAPID keys due to crypto/platform error. Disabling WebPush.", ex);
            throw new NotSupportedException("Web push is not available on this platform/environment (VAPID key generation failed).", ex);
        }

    }

    public bool SendPushNotificationToEmployee(int employeeId, WebPushNotification notification, IWebPushClientWrapper? webPushClient = null)
    {
        // ToList runs inside the transaction, so the list is still usable after the transaction
        // ends; only registrations passing Active() are kept.
        List<WintidWebPushRegistrationCargo> allActiveEmployeePushRegistrations = DataHelper.TransactionWrapper(null, t => _webPushService.ListWebPushRegistrationsForEmployee(employeeId, t).Active().ToList());
        var internalExceptions = new List<WebPushException>();
        // Becomes true after any single send returns without throwing; e.g. three registrations
        // with one success and two failures still give true.
        var pushWithPublicKeyWasSentToEmployeeBrowser = false;
        if (allActiveEmployeePushRegistrations.Any())
        {
            // will lazy load client if not supplied
            webPushClient ??= new WebPushClientWrapper(new WebPushClient());
            foreach (WintidWebPushRegistrationCargo employeePushRegistration in allActiveEmployeePushRegistrations)
            {
                PushSubscription pushSubscription = CreatePushSubscriptionFromWebPushRegistration(employeePushRegistration.WebPushRegistration);
                try
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug($"Sending web push notification using vapid public key {_vapidDetails.PublicKey}. sending to endpoint: {pushSubscription.Endpoint}. payload: {notification.Payload}");
                    }
                    // Each send has its own try block, so one failing browser does not stop sends
                    // to the others.
                    webPushClient.SendNotification(pushSubscription, notification.Payload, _vapidDetails);
                    pushWithPublicKeyWasSentToEmployeeBrowser = true;
                }
                catch (WebPushException push_exception)
                {
                    Log.TraceCatch($"Error sending push notification to employee_id {employeeId}, endpoint {push_exception.PushSubscription.Endpoint}: {push_exception.StatusCode} - {push_exception.HttpResponseMessage}." + " Notification no longer valid and will be removed.", push_exception);
                    // Ignoring push service exceptions when sending push for given employee will lead to endless resending of push, due to its durability.
                    internalExceptions.Add(push_exception); // Remove later on (it leads to WebPushSender losing its own Transaction)
                }
                catch (Exception ex)
                {
                    //try/catch pr w push: Catching here to ensure things dont go wrong for the rest of the browsers for the given employee. Internal push exceptions is handled above
                    Log.Error($"Unexpected Error sending push notification. Notification {notification} could not be sent to endpoint " + employeePushRegistration.WebPushRegistration.Endpoint + " for browser with user-agent " + employeePushRegistration.UserAgent + ". " + $"Continuing to process notifications, but this should be investigated and the offending web push registration {employeePushRegistration.RegistrationId} " + "might need to be removed.", ex);
                }
            }
            // Removal only runs when at least one WebPushException occurred; registrations that
            // failed with other exception types are logged but kept.
            if (internalExceptions.Any())
            {
                DataHelper.TransactionWrapper(null, t => _webPushService.RemoveFailedPushRegistrations(internalExceptions, t));
            }
            return pushWithPublicKeyWasSentToEmployeeBrowser;
        }
        // With no active registrations nothing is sent, no client is created, no transaction for
        // removal runs, and false is returned.
        return false;
    }

    /// <summary>
    /// Copies the stored endpoint, key and auth values straight into the library's
    /// PushSubscription.
    /// </summary>
    private PushSubscription CreatePushSubscriptionFromWebPushRegistration(WebPushRegistration webPushRegistration) => new(webPushRegistration.Endpoint, webPushRegistration.Key, webPushRegistration.Auth);
}
