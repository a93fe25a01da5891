using System;

namespace SupportLibrary.Helpers
{
    /// <summary>
    /// Weekday numbers counted from Monday, as the schemes and rosters number their days.
    /// </summary>
    public static class DayOfWeekHelperMethods
    {
        /// <summary>Monday 0 … Sunday 6.</summary>
        public static int ToIndex(this DayOfWeek dayOfWeek)
        {
            return ((int)dayOfWeek + 6) % 7;
        }

        /// <summary>Monday 1 … Sunday 7.</summary>
        public static int ToIntWithMonday(DayOfWeek dayOfWeek)
        {
            return dayOfWeek.ToIndex() + 1;
        }
    }
}
