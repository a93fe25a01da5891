/*
 * Builds the relative work schedule path for a notification link.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Notification
{
    public static class ShiftNotificationUrlHelper
    {
        public const string Prefix = "WorkSchedule";

        public static string GetRelativeUrl(DateTime date, long? shiftId)
        {
            // Day and month are not zero-padded: day 5 of month 3 gives WorkSchedule/5/3/{year},
            // and shift 12 appends /12.
            var url = $"{Prefix}/{date.Day}/{date.Month}/{date.Year}";
            if (shiftId.HasValue)
            {
                url += $"/{shiftId}";
            }

            return url;
        }
    }
}
