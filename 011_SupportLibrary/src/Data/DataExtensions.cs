using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.SupportLib;

namespace SupportLibrary.Data
{
    /// <summary>
    /// Extension forms of the value conversions used around data access: the double sentinel,
    /// hours from a time of day, UTC marking of times and the null-safe list test.
    /// </summary>
    public static class DataExtensions
    {
        /// <summary>
        /// double.MinValue (the "no value" sentinel) becomes 0; any other value is kept.
        /// </summary>
        public static double ConvertDoubleMinToZero(this double data) => DataHelper.ConvertDoubleMinToZero(data);

        /// <summary>
        /// The time of day in hours, seconds dropped: 08:45 gives 8.75.
        /// </summary>
        public static double GetHoursAndMinutesAsDouble(this DateTime time) => DatoHelper.GetHoursAndMinutesAsDouble(time);

        /// <summary>
        /// The time as UTC: a local time is converted, a time without a kind keeps its clock value
        /// and is marked UTC (as SpecifyDateTimesUtc does), a UTC time is returned as it is.
        /// </summary>
        public static DateTime InUtcTime(this DateTime time) =>
            time.Kind == DateTimeKind.Local ? time.ToUniversalTime() : DateTime.SpecifyKind(time, DateTimeKind.Utc);

        /// <summary>
        /// True when the sequence is not null and holds at least one item.
        /// </summary>
        public static bool NullSafeHasAny<T>(this IEnumerable<T> source) => source != null && source.Any();
    }
}
