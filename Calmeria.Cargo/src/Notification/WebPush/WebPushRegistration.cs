/*
 * A browser push subscription: endpoint, optional expiry and two key strings. Equality compares
 * all four values, and the hash code combines the same four, so equal registrations hash alike.
 */
using System;

namespace Calmeria.Cargo.Notification.WebPush
{
    public class WebPushRegistration
    {
        public WebPushRegistration(){}
        public WebPushRegistration(string endpoint, 
                                string key, 
                                string auth,
                                DateTime? expirationTime)
        {
            Endpoint = endpoint;
            Key = key;
            Auth = auth;
            ExpirationTime = expirationTime;   
        }
        public string Endpoint { get; set; }
        public DateTime? ExpirationTime { get; set; }
        public string Key { get; set; }
        public string Auth { get; set; }

        public override bool Equals(object obj)
        {
            // Null or objects of other types are never equal; a derived type still compares by
            // these four fields.
            if (!(obj is WebPushRegistration other))
            {
                return false;
            }

            return Endpoint == other.Endpoint
                   && ExpirationTime == other.ExpirationTime
                   && Key == other.Key
                   && Auth == other.Auth;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Multiply-and-add hash; unchecked lets the sum wrap instead of throwing on
                // overflow, and null strings contribute 0.
                var hash = 17 * 23 + (Endpoint?.GetHashCode() ?? 0);
                hash = hash * 23 + ExpirationTime.GetHashCode();
                hash = hash * 23 + (Key?.GetHashCode() ?? 0);
                hash = hash * 23 + (Auth?.GetHashCode() ?? 0);
                return hash;
            }
        }
    }
}
