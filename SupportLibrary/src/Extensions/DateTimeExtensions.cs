using System;
using System.Globalization;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;

namespace SupportLibrary.Extensions
{
    /// <summary>
    /// Day arithmetic and the WinTid date conventions: the empty date (PublicConstants' minimum)
    /// means "no date", and an end date that is empty or in the maximum year means "open ended".
    /// </summary>
    public static class DateTimeExtensions
    {
        public static DateTime Yesterday(this DateTime date) => date.AddDays(-1);

        public static DateTime Tomorrow(this DateTime date) => date.AddDays(1);

        /// <summary>
        /// The last moment of the date's day, e.g. 10 Mar 23:59:59.9999999.
        /// </summary>
        public static DateTime EndOfDay(this DateTime date) => date.Date.AddDays(1).AddTicks(-1);

        /// <summary>
        /// The date of the first with the time of day of the second.
        /// </summary>
        public static DateTime ReplaceTime(this DateTime date, DateTime time) => date.Date.Add(time.TimeOfDay);

        /// <summary>
        /// Inclusive at both ends.
        /// </summary>
        public static bool IsBetween(this DateTime date, DateTime start, DateTime end) => date >= start && date <= end;

        public static bool IsWintidEmpty(this DateTime date) => date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        public static bool IsWintidEmptyOrDefault(this DateTime date) => date.IsWintidEmpty() || date == default(DateTime);

        public static bool IsWintidOpenEnded(this DateTime date) =>
            date.IsWintidEmptyOrDefault() || date.Year >= PublicConstants.DATETIME_MAXVALUE_FOR_WINTID().Year;

        /// <summary>
        /// The date in the configured date format; the empty date gives an empty string.
        /// </summary>
        public static string ToWinTidShortDateString(this DateTime date) => DataHelper.ConvertToShortDateString(date);

        /// <summary>
        /// The date in the short date pattern of the given culture (the configured format when the
        /// culture is null); the empty date gives an empty string.
        /// </summary>
        public static string ToWinTidShortDateString(this DateTime date, CultureInfo culture) =>
            culture == null || date == DateTime.MinValue || date.IsWintidEmpty()
                ? date.ToWinTidShortDateString()
                : date.ToString(culture.DateTimeFormat.ShortDatePattern, culture);

        /// <summary>
        /// The date and time in the configured formats; the empty date gives an empty string.
        /// </summary>
        public static string ToShortDateTimeString(this DateTime date) => DataHelper.ConvertToShortDateTimeString(date);

        /// <summary>
        /// The ISO 8601 week number.
        /// </summary>
        public static int WeekOfYear(this DateTime date) => DateTimeHelper.GetWeekNumber(date);

        public static DateTime MondayOfSameWeek(this DateTime date) => date.Date.AddDays(-(((int)date.DayOfWeek + 6) % 7));

        public static DateTime SundayOfSameWeek(this DateTime date) => date.MondayOfSameWeek().AddDays(6);

        public static DateTime FirstDayOfMonth(this DateTime date) => new DateTime(date.Year, date.Month, 1);

        /// <summary>
        /// The text the audit log stores for a date and time: invariant, e.g. "2024-03-10 08:30:00".
        /// </summary>
        public static string ToAuditString(this DateTime date) => date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);

        /// <summary>
        /// The invariant ISO 8601 text, e.g. "2024-03-10T08:30:00", that
        /// DateTimeHelper.ParseDateTimeFromPosixString reads back.
        /// </summary>
        public static string ToStandardDateTimeString(this DateTime date) => date.ToString("s", CultureInfo.InvariantCulture);

        /// <summary>
        /// Whole seconds since 1970-01-01 00:00 UTC; a time without a kind counts as UTC (see InUtcTime).
        /// </summary>
        public static long ToUnixTime(this DateTime date) => new DateTimeOffset(date.InUtcTime()).ToUnixTimeSeconds();

        /// <summary>
        /// A time of day as text: "HH:mm" when the culture is null, else in the culture's short time pattern.
        /// </summary>
        public static string ToTimeOfDayString(this TimeSpan time, CultureInfo culture) =>
            culture == null
                ? time.ToString(@"hh\:mm", CultureInfo.InvariantCulture)
                : DateTime.MinValue.Add(time).ToString(culture.DateTimeFormat.ShortTimePattern, culture);

        public static DateTime LastDayOfMonth(this DateTime date) => new DateTime(date.Year, date.Month, DateTime.DaysInMonth(date.Year, date.Month));
    }
}
