using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.SupportLib;

namespace SupportLibrary.Data
{
    /// <summary>
    /// Extension forms of the value conversions used around data access: DataHelper's conversions
    /// of column values and parameters, hours from a time of day, UTC marking of times and the
    /// null-safe list test.
    /// </summary>
    public static class DataExtensions
    {
        public static int Null2IntMin(this object data) => DataHelper.Null2IntMin(data);

        public static long Null2LongMin(this object data) => DataHelper.Null2LongMin(data);

        public static double Null2doubleMin(this object data) => DataHelper.Null2doubleMin(data);

        public static string Null2EmptyString(this object data) => DataHelper.Null2EmptyString(data);

        public static string Null2NullString(this object data) => DataHelper.Null2NullString(data);

        public static DateTime Null2EmptyDateTime(this object data) => DataHelper.Null2EmptyDateTime(data);

        public static DateTime? Null2NullableDateTime(this object data) => DataHelper.Null2NullableDateTime(data);

        public static bool Int2bool(this object data) => DataHelper.Int2bool(data);

        public static int? Object2NullableInt(this object data) => DataHelper.Object2NullableInt(data);

        public static long? Object2NullableLong(this object data) => DataHelper.Object2NullableLong(data);

        public static DateTime? Object2NullableDateTime(this object data) => DataHelper.Object2NullableDateTime(data);

        public static T? NullableFieldToValueWithConversion<T>(this object obj) where T : struct => DataHelper.NullableFieldToValueWithConversion<T>(obj);

        public static string ConvertToShortDateString(this DateTime date) => DataHelper.ConvertToShortDateString(date);

        public static string ConvertToShortTimeString(this DateTime time) => DataHelper.ConvertToShortTimeString(time);

        public static double ConvertTimePartFromDateToNumberOfHoursIn100s(this DateTime hours) => DataHelper.ConvertTimePartFromDateToNumberOfHoursIn100s(hours);

        public static string Konverter100Til60deler(this double tall) => DataHelper.Konverter100Til60deler(tall);

        public static double KonverterTidString2Double100Deler(this string tid, string separator = ":") => DataHelper.KonverterTidString2Double100Deler(tid, separator);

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
