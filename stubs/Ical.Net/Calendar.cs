// Stand-in for the package Ical.Net (namespace Ical.Net), whose served build cannot be restored here.
// Written from this code's callers (RecurrenceService, PlannedAbsenceEmailNotifierManager): the calendar that
// holds the events, its METHOD and local time zone, and the frequencies of a recurrence rule.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Ical.Net.CalendarComponents;

namespace Ical.Net
{
    public enum FrequencyType
    {
        Weekly,
        Monthly
    }

    /// <summary>A VCALENDAR: its events, METHOD and time zones, written out by CalendarSerializer.</summary>
    public class Calendar
    {
        internal readonly List<List<KeyValuePair<string, string>>> TimeZones = new List<List<KeyValuePair<string, string>>>();

        public IList<CalendarEvent> Events { get; } = new List<CalendarEvent>();

        public string Method { get; set; }

        /// <summary>
        /// Adds a VTIMEZONE for the machine's local zone. Its STANDARD and DAYLIGHT onsets are found from the zone's
        /// UTC offsets in the current year, or, with <paramref name="includeHistoricalData"/>, in every year from that
        /// of <paramref name="earliestDateTimeToSupport"/> on (years with the same onsets share one yearly rule).
        /// A zone that never changes its offset gets one STANDARD part.
        /// </summary>
        public void AddLocalTimeZone(DateTime earliestDateTimeToSupport, bool includeHistoricalData)
        {
            var zone = TimeZoneInfo.Local;
            var lines = new List<KeyValuePair<string, string>> { Line("BEGIN", "VTIMEZONE"), Line("TZID", zone.Id) };
            var thisYear = DateTime.Now.Year;
            var firstYear = includeHistoricalData ? Math.Min(Math.Max(earliestDateTimeToSupport.Year, 1), thisYear) : thisYear;
            var onsets = Enumerable.Range(firstYear, thisYear - firstYear + 1).SelectMany(year => OnsetsIn(zone, year)).ToList();
            if (onsets.Count == 0)
            {
                AddOnset(lines, "STANDARD", zone.StandardName, earliestDateTimeToSupport, zone.BaseUtcOffset, zone.BaseUtcOffset, null, null);
            }
            // Consecutive onsets of one kind with the same rule form one group, written once with its first onset.
            foreach (var group in onsets.GroupBy(o => o.Daylight).SelectMany(kind => Runs(kind.ToList())).OrderBy(g => g[0].Local))
            {
                var first = group[0];
                var last = group[group.Count - 1];
                var until = last.Local.Year < thisYear ? last.Utc : (DateTime?)null;
                AddOnset(lines, first.Daylight ? "DAYLIGHT" : "STANDARD", first.Daylight ? zone.DaylightName : zone.StandardName,
                    first.Local, first.From, first.To, first.Rule, until);
            }
            lines.Add(Line("END", "VTIMEZONE"));
            TimeZones.Add(lines);
        }

        private sealed class Onset
        {
            internal DateTime Utc;
            internal DateTime Local;
            internal TimeSpan From;
            internal TimeSpan To;
            internal bool Daylight;
            internal string Rule;
        }

        /// <summary>The moments of the year at which the zone's UTC offset changes, found day by day, then to the minute.</summary>
        private static IEnumerable<Onset> OnsetsIn(TimeZoneInfo zone, int year)
        {
            var day = new DateTime(year, 1, 1, 0, 0, 0, DateTimeKind.Utc);
            var offset = zone.GetUtcOffset(day);
            while (day.Year == year)
            {
                var next = day.AddDays(1);
                var nextOffset = zone.GetUtcOffset(next);
                if (nextOffset != offset)
                {
                    var low = day;
                    while (next - low > TimeSpan.FromMinutes(1))
                    {
                        var middle = low.AddTicks((next - low).Ticks / 2 / TimeSpan.TicksPerMinute * TimeSpan.TicksPerMinute);
                        if (middle == low) middle = low.AddMinutes(1);
                        if (zone.GetUtcOffset(middle) == offset) low = middle; else next = middle;
                    }
                    var local = next + offset;
                    var daysInMonth = DateTime.DaysInMonth(local.Year, local.Month);
                    var week = local.Day + 7 > daysInMonth ? "-1" : ((local.Day - 1) / 7 + 1).ToString(CultureInfo.InvariantCulture);
                    yield return new Onset
                    {
                        Utc = next,
                        Local = local,
                        From = offset,
                        To = nextOffset,
                        Daylight = zone.IsDaylightSavingTime(next),
                        Rule = "FREQ=YEARLY;BYMONTH=" + local.Month + ";BYDAY=" + week + Serialization.CalendarSerializer.DayCode(local.DayOfWeek)
                    };
                    next = next.Date.AddDays(1);
                }
                day = next;
                offset = zone.GetUtcOffset(day);
            }
        }

        /// <summary>Splits onsets of one kind into runs of consecutive years that share rule, time of day and offsets.</summary>
        private static IEnumerable<List<Onset>> Runs(List<Onset> onsets)
        {
            var run = new List<Onset>();
            foreach (var onset in onsets)
            {
                if (run.Count > 0)
                {
                    var previous = run[run.Count - 1];
                    if (previous.Rule != onset.Rule || previous.Local.TimeOfDay != onset.Local.TimeOfDay || previous.From != onset.From
                        || previous.To != onset.To || onset.Local.Year != previous.Local.Year + 1)
                    {
                        yield return run;
                        run = new List<Onset>();
                    }
                }
                run.Add(onset);
            }
            if (run.Count > 0) yield return run;
        }

        private static void AddOnset(List<KeyValuePair<string, string>> lines, string kind, string name, DateTime start,
            TimeSpan offsetFrom, TimeSpan offsetTo, string rule, DateTime? until)
        {
            lines.Add(Line("BEGIN", kind));
            lines.Add(Line("DTSTART", start.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)));
            lines.Add(Line("TZOFFSETFROM", Offset(offsetFrom)));
            lines.Add(Line("TZOFFSETTO", Offset(offsetTo)));
            if (rule != null)
                lines.Add(Line("RRULE", rule + (until.HasValue ? ";UNTIL=" + until.Value.ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture) : "")));
            if (!string.IsNullOrEmpty(name)) lines.Add(Line("TZNAME", Serialization.CalendarSerializer.EscapeText(name)));
            lines.Add(Line("END", kind));
        }

        private static string Offset(TimeSpan offset)
        {
            var sign = offset < TimeSpan.Zero ? "-" : "+";
            var abs = offset.Duration();
            return sign + abs.Hours.ToString("00", CultureInfo.InvariantCulture) + abs.Minutes.ToString("00", CultureInfo.InvariantCulture);
        }

        private static KeyValuePair<string, string> Line(string name, string value)
        {
            return new KeyValuePair<string, string>(name, value);
        }
    }
}
