/*
 * Links one push subscription to an employee, together with the browser user agent, VAPID public
 * key, description and change time. CreateNew leaves RegistrationId at -1, which IsNew reports as
 * unsaved, while CreateExisting carries a stored id. The public parameterless constructor leaves
 * RegistrationId at 0, so such an instance reports IsNew false until the id is set.
 */
using System;

namespace Calmeria.Cargo.Notification.WebPush
{
    public class WintidWebPushRegistrationCargo
    {
        public WintidWebPushRegistrationCargo(){}
        /// <summary>
        /// Private; registrationId defaults to -1 so that CreateNew can omit it.
        /// </summary>
        private WintidWebPushRegistrationCargo(int employeeId,
                                               DateTime lastChanged,
                                               WebPushRegistration webPushRegistration,
                                               string userAgent,
                                               string vapidPublicKey,
                                               string description,
                                               int registrationId = -1)
        {
            EmployeeId = employeeId;
            LastChanged = lastChanged;
            WebPushRegistration = webPushRegistration;
            UserAgent = userAgent;
            Description = description;
            VapidPublicKey = vapidPublicKey;
            RegistrationId = registrationId;
        }

        /// <summary>
        /// lastUpdated is stored as LastChanged.
        /// </summary>
        public static WintidWebPushRegistrationCargo CreateNew(int employeeId,
                                                               DateTime lastUpdated,
                                                               WebPushRegistration webPushRegistration,
                                                               string userAgent,
                                                               string vapidPublicKey,
                                                               string description)
        {
            return new WintidWebPushRegistrationCargo(employeeId, lastUpdated, webPushRegistration, userAgent, vapidPublicKey, description);
        }
        /// <summary>
        /// registrationId comes first here but is passed last to the constructor.
        /// </summary>
        public static WintidWebPushRegistrationCargo CreateExisting(int registrationId,
                                                                    int employeeId,
                                                                    DateTime lastUpdated,
                                                                    WebPushRegistration webPushRegistration,
                                                                    string userAgent,
                                                                    string vapidPublicKey,
                                                                    string description)
        {
            return new WintidWebPushRegistrationCargo(employeeId, lastUpdated, webPushRegistration, userAgent, vapidPublicKey, description, registrationId);
        }
        /// <summary>
        /// Writing the stored id here after saving a new registration turns IsNew false.
        /// </summary>
        public int RegistrationId { get; set; }
        public int EmployeeId { get; set; }
        public DateTime LastChanged { get; set; }
        public WebPushRegistration WebPushRegistration { get; set; }
        public string UserAgent { get; set; }
        public string Description { get; set; }
        public string VapidPublicKey { get; set; }

        public bool IsNew => RegistrationId == -1;

    }
}
