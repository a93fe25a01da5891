using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using SupportLibrary.SupportLib;

namespace SupportLibrary.Helpers
{
    /// <summary>
    /// Date and date-interval arithmetic. Intervals are DateTimeIntervals with an inclusive end.
    /// </summary>
    public static class DateTimeHelper
    {
        /// <summary>
        /// The date returned when no date is found; the same as PublicConstants' maximum date.
        /// </summary>
        public static DateTime MaxValue => PublicConstants.DATETIME_MAXVALUE_FOR_WINTID();

        /// <summary>
        /// Both ends count, so intervals that only touch overlap.
        /// </summary>
        public static bool DateIntervalsHaveOverlapInclusive(DateTimeInterval first, DateTimeInterval second)
        {
            return DateIntervalsHaveOverlapInclusive(first.Start, first.End, second.Start, second.End);
        }

        public static bool DateIntervalsHaveOverlapInclusive(DateTime firstStart, DateTime firstEnd, DateTime secondStart, DateTime secondEnd)
        {
            return firstStart <= secondEnd && secondStart <= firstEnd;
        }

        /// <summary>
        /// Intervals that only touch at a boundary do not overlap.
        /// </summary>
        public static bool DateIntervalsHaveOverlapExclusive(DateTimeInterval first, DateTimeInterval second)
        {
            return DateIntervalsHaveOverlapExclusive(first.Start, first.End, second.Start, second.End);
        }

        public static bool DateIntervalsHaveOverlapExclusive(DateTime firstStart, DateTime firstEnd, DateTime secondStart, DateTime secondEnd)
        {
            return firstStart < secondEnd && secondStart < firstEnd;
        }

        public static bool DateExistsInsideIntervalInclusive(DateTimeInterval interval, DateTime date)
        {
            return date >= interval.Start && date <= interval.End;
        }

        public static bool DateExistsInsideAnyIntervalInList(IEnumerable<DateTimeInterval> intervals, DateTime date)
        {
            return intervals != null && intervals.Any(interval => DateExistsInsideIntervalInclusive(interval, date));
        }

        /// <summary>
        /// Compares dates only: a date inside any of the intervals' days.
        /// </summary>
        public static bool IsDateInDateTimeIntervals(DateTime date, IEnumerable<DateTimeInterval> intervals)
        {
            return intervals != null && intervals.Any(interval => date.Date >= interval.Start.Date && date.Date <= interval.End.Date);
        }

        /// <summary>
        /// The earlier date. With ignoreEmptyDate, the empty date (PublicConstants' minimum date)
        /// counts as no date, and the other date is returned.
        /// </summary>
        public static DateTime MinOfDates(DateTime first, DateTime second, bool ignoreEmptyDate = true)
        {
            if (ignoreEmptyDate && IsEmpty(first)) return second;
            if (ignoreEmptyDate && IsEmpty(second)) return first;
            return first <= second ? first : second;
        }

        /// <summary>
        /// The later date; with ignoreEmptyDate an empty date gives the other date.
        /// </summary>
        public static DateTime MaxOfDates(DateTime first, DateTime second, bool ignoreEmptyDate = true)
        {
            if (ignoreEmptyDate && IsEmpty(first)) return second;
            if (ignoreEmptyDate && IsEmpty(second)) return first;
            return first >= second ? first : second;
        }

        /// <summary>
        /// The earlier date, where the empty date means "not found" and never wins.
        /// </summary>
        public static DateTime MinOfDatesWithMinValueForWintid(DateTime first, DateTime second)
        {
            return MinOfDates(first, second, true);
        }

        private static bool IsEmpty(DateTime date)
        {
            return date == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || date == DateTime.MinValue;
        }

        /// <summary>
        /// Joins intervals whose days overlap or follow each other, sorted by start. For example
        /// 1-5 Mar and 6-9 Mar become 1-9 Mar.
        /// </summary>
        public static List<DateTimeInterval> ListCombinedIntervals(IEnumerable<DateTimeInterval> intervals)
        {
            var result = new List<DateTimeInterval>();
            foreach (var interval in intervals.OrderBy(x => x.Start).ThenBy(x => x.End))
            {
                if (result.Count > 0 && interval.Start.Date <= result[result.Count - 1].End.Date.AddDays(1))
                {
                    var last = result[result.Count - 1];
                    if (interval.End > last.End)
                    {
                        last.End = interval.End;
                        last.IsOpenEnded = interval.IsOpenEnded;
                        result[result.Count - 1] = last;
                    }
                }
                else
                {
                    result.Add(interval);
                }
            }
            return result;
        }

        /// <summary>
        /// The parts of the first intervals that lie inside any of the second intervals.
        /// </summary>
        public static List<DateTimeInterval> ListIntersectingIntervals(IEnumerable<DateTimeInterval> first, IEnumerable<DateTimeInterval> second)
        {
            var result = new List<DateTimeInterval>();
            foreach (var a in first)
            {
                foreach (var b in second)
                {
                    if (DateIntervalsHaveOverlapInclusive(a, b))
                    {
                        result.Add(new DateTimeInterval(a.Start > b.Start ? a.Start : b.Start, a.End < b.End ? a.End : b.End, false));
                    }
                }
            }
            return ListCombinedIntervals(result);
        }

        /// <summary>
        /// Every date from the start's date to the end's date, both included.
        /// </summary>
        public static List<DateTime> ParseDateTimesFromDateTimeInterval(DateTimeInterval interval)
        {
            var dates = new List<DateTime>();
            for (var date = interval.Start.Date; date <= interval.End.Date; date = date.AddDays(1))
            {
                dates.Add(date);
                if (date == DateTime.MaxValue.Date) break;
            }
            return dates;
        }

        /// <summary>
        /// The dates of the interval grouped by their day of the week.
        /// </summary>
        public static Dictionary<DayOfWeek, List<DateTime>> MapDateIntervalIntoDaysOfWeekList(DateTime start, DateTime end)
        {
            return ParseDateTimesFromDateTimeInterval(new DateTimeInterval(start, end))
                .GroupBy(x => x.DayOfWeek)
                .ToDictionary(x => x.Key, x => x.ToList());
        }

        /// <summary>
        /// Cuts the interval at month boundaries: 15 Jan - 10 Mar gives 15-31 Jan, 1-29 Feb (or 28)
        /// and 1-10 Mar.
        /// </summary>
        public static List<DateTimeInterval> SplitIntervalIntoMonthlySegments(DateTime start, DateTime end)
        {
            var result = new List<DateTimeInterval>();
            var segmentStart = start;
            while (segmentStart <= end)
            {
                var lastOfMonth = new DateTime(segmentStart.Year, segmentStart.Month, DateTime.DaysInMonth(segmentStart.Year, segmentStart.Month));
                var segmentEnd = lastOfMonth < end ? lastOfMonth : end;
                result.Add(new DateTimeInterval(segmentStart, segmentEnd, false));
                if (lastOfMonth >= end) break;
                segmentStart = lastOfMonth.AddDays(1);
            }
            return result;
        }

        /// <summary>
        /// The moment halfway between start and end.
        /// </summary>
        public static DateTime DateTimeInBetween(DateTime start, DateTime end)
        {
            return start.AddTicks((end - start).Ticks / 2);
        }

        /// <summary>
        /// The ISO 8601 week number: weeks start on Monday, and week 1 holds the year's first
        /// Thursday.
        /// </summary>
        public static int GetWeekNumber(DateTime date)
        {
            var day = CultureInfo.InvariantCulture.Calendar.GetDayOfWeek(date);
            // A Monday to Wednesday is in the same week as the Thursday after it.
            if (day >= DayOfWeek.Monday && day <= DayOfWeek.Wednesday)
            {
                date = date.AddDays(3);
            }
            return CultureInfo.InvariantCulture.Calendar.GetWeekOfYear(date, CalendarWeekRule.FirstFourDayWeek, DayOfWeek.Monday);
        }

        /// <summary>
        /// Day numbers 1 to 7 run Monday to Sunday.
        /// </summary>
        public static DayOfWeek GetDayOfWeekFromDayNumber1To7(int dayNumber)
        {
            return (DayOfWeek)(dayNumber % 7);
        }

        /// <summary>
        /// Day numbers run on over the weeks of a template: 1-7 is week 1, 8-14 week 2.
        /// </summary>
        public static int GetWeekNumberFromDayNumberStartingFrom1(int dayNumber)
        {
            return (dayNumber - 1) / 7 + 1;
        }

        /// <summary>
        /// Reads a date written in the invariant form, such as DateTimeExtensions.ToStandardDateTimeString
        /// gives ("2024-03-10T08:30:00"); a time with an offset or "Z" keeps its kind.
        /// </summary>
        public static DateTime ParseDateTimeFromPosixString(string value)
        {
            return DateTime.Parse(value, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.RoundtripKind);
        }

        public static string GetTimeSpentString(double seconds)
        {
            return " Time spent: " + FormatSeconds(seconds) + ".";
        }

        public static string GetTimeRemainingString(double seconds)
        {
            return " Time remaining: " + FormatSeconds(seconds) + ".";
        }

        private static string FormatSeconds(double seconds)
        {
            var span = TimeSpan.FromSeconds(Math.Max(0, Math.Round(seconds)));
            return ((int)span.TotalHours).ToString("00") + ":" + span.Minutes.ToString("00") + ":" + span.Seconds.ToString("00");
        }
    }
}
