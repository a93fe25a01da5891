// Stand-in for the package Ical.Net (namespace Ical.Net.DataTypes), whose served build cannot be restored here.
// Written from this code's callers (RecurrenceService, PlannedAbsenceEmailNotifierManager): date-times, the
// recurrence rule with its weekdays, the organizer and the evaluated period.
using System;
using System.Collections.Generic;

namespace Ical.Net.DataTypes
{
    /// <summary>
    /// An iCalendar date or date-time. A value at midnight is a date only (HasTime false) until HasTime is set;
    /// the DateTimeKind tells UTC, local or floating time.
    /// </summary>
    public class CalDateTime
    {
        public CalDateTime(DateTime value)
        {
            Value = value;
            HasTime = value.TimeOfDay != TimeSpan.Zero;
        }

        internal DateTime Value { get; }

        public bool HasTime { get; set; }

        /// <summary>The date part.</summary>
        public DateTime Date { get { return Value.Date; } }
    }

    /// <summary>A weekday of a BYDAY rule part.</summary>
    public class WeekDay
    {
        public WeekDay(DayOfWeek day)
        {
            DayOfWeek = day;
        }

        internal DayOfWeek DayOfWeek { get; }
    }

    /// <summary>A recurrence rule (RRULE): frequency, interval, end and the BYDAY, BYMONTHDAY and BYSETPOS parts.</summary>
    public class RecurrencePattern
    {
        public RecurrencePattern(FrequencyType frequency, int interval)
        {
            Frequency = frequency;
            Interval = interval;
        }

        internal FrequencyType Frequency { get; }
        internal int Interval { get; }

        /// <summary>The last moment an occurrence may start at (inclusive).</summary>
        public DateTime Until { get; set; }

        public List<WeekDay> ByDay { get; set; } = new List<WeekDay>();
        public List<int> ByMonthDay { get; set; } = new List<int>();
        public List<int> BySetPosition { get; set; } = new List<int>();
    }

    /// <summary>The organizer of an event: a calendar address, "mailto:" added to a bare e-mail address.</summary>
    public class Organizer
    {
        public Organizer(string value)
        {
            Value = value != null && value.IndexOf(':') < 0 ? "mailto:" + value : value;
        }

        internal string Value { get; }
    }

    /// <summary>One occurrence found by the evaluator.</summary>
    public class Period
    {
        internal Period(CalDateTime startTime)
        {
            StartTime = startTime;
        }

        public CalDateTime StartTime { get; }
    }
}
