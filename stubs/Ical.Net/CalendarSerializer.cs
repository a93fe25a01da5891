// Stand-in for the package Ical.Net (namespace Ical.Net.Serialization), whose served build cannot be restored
// here. Written from this code's callers (PlannedAbsenceEmailNotifierManager): a calendar written as iCalendar
// text (RFC 5545).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using Ical.Net.CalendarComponents;
using Ical.Net.DataTypes;

namespace Ical.Net.Serialization
{
    public class SerializationContext
    {
    }

    /// <summary>
    /// Writes a VCALENDAR with its time zones and events: CRLF line ends, lines folded at 75 octets, text values
    /// escaped. Dates only are written as DATE values, UTC and local date-times in UTC ("Z"), others as floating
    /// times.
    /// </summary>
    public class CalendarSerializer
    {
        private readonly SerializationContext _context;

        public CalendarSerializer(SerializationContext context)
        {
            _context = context;
        }

        public string SerializeToString(Calendar calendar)
        {
            var text = new StringBuilder();
            Write(text, "BEGIN", "VCALENDAR");
            Write(text, "VERSION", "2.0");
            // The stub always writes this fixed PRODID; Ical.Net writes the calendar's own product
            // identifier instead.
            Write(text, "PRODID", "-//Ical.Net stand-in//EN");
            if (!string.IsNullOrEmpty(calendar.Method)) Write(text, "METHOD", calendar.Method);
            foreach (var line in calendar.TimeZones.SelectMany(zone => zone)) Write(text, line.Key, line.Value);
            foreach (var calendarEvent in calendar.Events) WriteEvent(text, calendarEvent);
            Write(text, "END", "VCALENDAR");
            return text.ToString();
        }

        private static void WriteEvent(StringBuilder text, CalendarEvent e)
        {
            Write(text, "BEGIN", "VEVENT");
            if (e.Uid != null) Write(text, "UID", EscapeText(e.Uid));
            var stamp = e.DtStamp == null ? DateTime.UtcNow : e.DtStamp.Value;
            Write(text, "DTSTAMP", ToUtc(stamp).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture));
            WriteDate(text, "DTSTART", e.DtStart);
            if (e.DtEnd != null) WriteDate(text, "DTEND", e.DtEnd);
            else if (e.Duration != TimeSpan.Zero) Write(text, "DURATION", Duration(e.Duration));
            if (e.Summary != null) Write(text, "SUMMARY", EscapeText(e.Summary));
            if (e.Description != null) Write(text, "DESCRIPTION", EscapeText(e.Description));
            if (e.Organizer != null) Write(text, "ORGANIZER", e.Organizer.Value);
            if (e.Class != null) Write(text, "CLASS", e.Class);
            Write(text, "SEQUENCE", e.Sequence.ToString(CultureInfo.InvariantCulture));
            if (e.RecurrenceId != null) WriteDate(text, "RECURRENCE-ID", e.RecurrenceId);
            var dateOnly = e.DtStart != null && !e.DtStart.HasTime;
            foreach (var rule in e.RecurrenceRules) Write(text, "RRULE", Rule(rule, dateOnly));
            foreach (var property in e.ExtraProperties) Write(text, property.Key, property.Value);
            Write(text, "END", "VEVENT");
        }

        private static void WriteDate(StringBuilder text, string name, CalDateTime value)
        {
            if (value == null) return;
            if (!value.HasTime) Write(text, name + ";VALUE=DATE", value.Value.ToString("yyyyMMdd", CultureInfo.InvariantCulture));
            else Write(text, name, DateTimeText(value.Value));
        }

        private static string DateTimeText(DateTime value)
        {
            return value.Kind == DateTimeKind.Unspecified
                ? value.ToString("yyyyMMdd'T'HHmmss", CultureInfo.InvariantCulture)
                : ToUtc(value).ToString("yyyyMMdd'T'HHmmss'Z'", CultureInfo.InvariantCulture);
        }

        private static DateTime ToUtc(DateTime value)
        {
            return value.Kind == DateTimeKind.Local ? value.ToUniversalTime() : value;
        }

        /// <summary>The RRULE value. With a DATE start, UNTIL is the (local) date, as RFC 5545 asks.</summary>
        private static string Rule(RecurrencePattern rule, bool dateOnly)
        {
            var parts = new List<string> { "FREQ=" + rule.Frequency.ToString().ToUpperInvariant() };
            if (rule.Interval > 1) parts.Add("INTERVAL=" + rule.Interval.ToString(CultureInfo.InvariantCulture));
            if (rule.Until != default(DateTime))
            {
                parts.Add("UNTIL=" + (dateOnly
                    ? (rule.Until.Kind == DateTimeKind.Utc ? rule.Until.ToLocalTime() : rule.Until).ToString("yyyyMMdd", CultureInfo.InvariantCulture)
                    : DateTimeText(rule.Until)));
            }
            if (rule.ByDay != null && rule.ByDay.Count > 0) parts.Add("BYDAY=" + string.Join(",", rule.ByDay.Select(d => DayCode(d.DayOfWeek))));
            if (rule.ByMonthDay != null && rule.ByMonthDay.Count > 0) parts.Add("BYMONTHDAY=" + string.Join(",", rule.ByMonthDay));
            if (rule.BySetPosition != null && rule.BySetPosition.Count > 0) parts.Add("BYSETPOS=" + string.Join(",", rule.BySetPosition));
            return string.Join(";", parts);
        }

        internal static string DayCode(DayOfWeek day)
        {
            return day.ToString().Substring(0, 2).ToUpperInvariant();
        }

        private static string Duration(TimeSpan duration)
        {
            var abs = duration.Duration();
            var value = (duration < TimeSpan.Zero ? "-" : "") + "P" + (abs.Days > 0 ? abs.Days + "D" : "");
            if (abs.Hours > 0 || abs.Minutes > 0 || abs.Seconds > 0)
                value += "T" + (abs.Hours > 0 ? abs.Hours + "H" : "") + (abs.Minutes > 0 ? abs.Minutes + "M" : "") + (abs.Seconds > 0 ? abs.Seconds + "S" : "");
            return value;
        }

        internal static string EscapeText(string value)
        {
            return value.Replace("\\", "\\\\").Replace(";", "\\;").Replace(",", "\\,").Replace("\r\n", "\\n").Replace("\n", "\\n").Replace("\r", "\\n");
        }

        /// <summary>Writes "NAME:value", folded so no line passes 75 octets of UTF-8 (a continuation starts with a space).</summary>
        private static void Write(StringBuilder text, string name, string value)
        {
            var line = name + ":" + value;
            var octets = 0;
            var limit = 75;
            for (var i = 0; i < line.Length; i++)
            {
                var length = char.IsHighSurrogate(line[i]) && i + 1 < line.Length ? 2 : 1;
                var size = Encoding.UTF8.GetByteCount(line.ToCharArray(i, length));
                if (octets + size > limit)
                {
                    text.Append("\r\n ");
                    octets = 0;
                    limit = 74;
                }
                text.Append(line, i, length);
                octets += size;
                i += length - 1;
            }
            text.Append("\r\n");
        }
    }
}
