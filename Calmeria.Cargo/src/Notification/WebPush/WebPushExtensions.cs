/*
 * Keeps registrations with no expiration time or with one still later than the local current time;
 * an expiration equal to now counts as expired.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Cargo.Notification.WebPush
{
    public static class WebPushExtensions
    {
        public static IEnumerable<WintidWebPushRegistrationCargo> Active(this IEnumerable<WintidWebPushRegistrationCargo> source)
        {
            return source.Where(item => 
                item.WebPushRegistration.ExpirationTime is null || 
                item.WebPushRegistration.ExpirationTime > DateTime.Now);
        }
    }
}
