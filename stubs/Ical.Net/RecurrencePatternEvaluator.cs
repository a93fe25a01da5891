// Stand-in for the package Ical.Net (namespace Ical.Net.Evaluation), whose served build cannot be restored here.
// Written from this code's callers (RecurrenceService): the occurrences of a recurrence rule within a range.
using System;
using System.Collections.Generic;
using System.Linq;
using Ical.Net.DataTypes;

namespace Ical.Net.Evaluation
{
    /// <summary>
    /// Expands a weekly or monthly rule as RFC 5545 does: every Interval-th week (weeks start on Monday) or month,
    /// counted from the start's week or month; in each, the BYDAY weekdays (weekly: default the start's weekday;
    /// monthly: every such weekday of the month), the BYMONTHDAY days (negative counts from the month's end) or,
    /// with neither, the start's day; then BYSETPOS picks among them. Each occurrence has the start's time of day;
    /// none is before the start or after Until.
    /// </summary>
    public class RecurrencePatternEvaluator
    {
        private readonly RecurrencePattern _pattern;

        public RecurrencePatternEvaluator(RecurrencePattern pattern)
        {
            _pattern = pattern;
        }

        /// <summary>The occurrences starting in [periodStart, periodEnd), in order; the reference date itself only if asked for.</summary>
        public IEnumerable<Period> Evaluate(CalDateTime referenceDate, DateTime periodStart, DateTime periodEnd, bool includeReferenceDateInResults)
        {
            var start = referenceDate.Value;
            var found = new SortedSet<DateTime>();
            if (includeReferenceDateInResults && start >= periodStart && start < periodEnd) found.Add(start);
            var interval = Math.Max(1, _pattern.Interval);
            var until = _pattern.Until == default(DateTime) ? DateTime.MaxValue : _pattern.Until;
            var limit = until < periodEnd ? until : periodEnd;
            for (var k = 0; ; k++)
            {
                var firstDay = _pattern.Frequency == FrequencyType.Weekly
                    ? MondayOf(start.Date).AddDays(7.0 * interval * k)
                    : new DateTime(start.Year, start.Month, 1).AddMonths(interval * k);
                if (firstDay > limit) break;
                foreach (var day in PickBySetPosition(Candidates(firstDay, start)))
                {
                    var occurrence = DateTime.SpecifyKind(day + start.TimeOfDay, start.Kind);
                    if (occurrence >= start && occurrence <= until && occurrence >= periodStart && occurrence < periodEnd) found.Add(occurrence);
                }
            }
            return found.Select(d => new Period(new CalDateTime(d) { HasTime = referenceDate.HasTime })).ToList();
        }

        /// <summary>The days of the week or month beginning at <paramref name="firstDay"/> that the rule picks, in order.</summary>
        private List<DateTime> Candidates(DateTime firstDay, DateTime start)
        {
            var byDay = new HashSet<DayOfWeek>((_pattern.ByDay ?? new List<WeekDay>()).Select(d => d.DayOfWeek));
            var byMonthDay = _pattern.ByMonthDay ?? new List<int>();
            if (_pattern.Frequency == FrequencyType.Weekly)
            {
                if (byDay.Count == 0) byDay.Add(start.DayOfWeek);
                return Enumerable.Range(0, 7).Select(i => firstDay.AddDays(i)).Where(d => byDay.Contains(d.DayOfWeek)).ToList();
            }
            var daysInMonth = DateTime.DaysInMonth(firstDay.Year, firstDay.Month);
            var days = Enumerable.Range(0, daysInMonth).Select(i => firstDay.AddDays(i));
            if (byMonthDay.Count > 0)
            {
                var wanted = new HashSet<int>(byMonthDay.Select(md => md > 0 ? md : daysInMonth + md + 1));
                days = days.Where(d => wanted.Contains(d.Day));
            }
            if (byDay.Count > 0) days = days.Where(d => byDay.Contains(d.DayOfWeek));
            if (byMonthDay.Count == 0 && byDay.Count == 0) days = days.Where(d => d.Day == start.Day);
            return days.ToList();
        }

        private List<DateTime> PickBySetPosition(List<DateTime> days)
        {
            var positions = _pattern.BySetPosition ?? new List<int>();
            if (positions.Count == 0) return days;
            return positions
                .Select(p => p > 0 ? p - 1 : days.Count + p)
                .Where(i => i >= 0 && i < days.Count)
                .Select(i => days[i])
                .Distinct()
                .OrderBy(d => d)
                .ToList();
        }

        private static DateTime MondayOf(DateTime date)
        {
            return date.AddDays(-(((int)date.DayOfWeek + 6) % 7));
        }
    }
}
