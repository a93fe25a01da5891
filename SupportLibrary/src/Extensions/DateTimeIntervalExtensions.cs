/*
 * Lets DateTimeInterval and TimeRange values be tested and converted directly, passing the checks
 * to DateTimeHelper's inclusive methods.
 */
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using Itenso.TimePeriod;
using System;

namespace SupportLibrary.Extensions
{
    public static class DateTimeIntervalExtensions
    {
        public static bool OverlapsWith(this DateTimeInterval interval, DateTimeInterval intervalToCheckAgainst)
        {
            return DateTimeHelper.DateIntervalsHaveOverlapInclusive(interval, intervalToCheckAgainst);
        }

        public static bool ContainsDay(this DateTimeInterval interval, DateTime dateToCheck)
        {
            return DateTimeHelper.DateExistsInsideIntervalInclusive(interval, dateToCheck);
        }

        /// <summary>
        /// Builds a new DateTimeInterval from the range's Start and End, so later changes to the
        /// range do not reach it.
        /// </summary>
        public static DateTimeInterval ToDateTimeInterval(this TimeRange range) => new DateTimeInterval(range.Start, range.End, false);
    }
}
