// Stand-in for the package Ical.Net (namespace Ical.Net.CalendarComponents), whose served build cannot be
// restored here. Written from this code's callers (RecurrenceService, PlannedAbsenceEmailNotifierManager):
// the VEVENT with the properties they set.
using System;
using System.Collections.Generic;
using Ical.Net.DataTypes;

namespace Ical.Net.CalendarComponents
{
    /// <summary>A VEVENT.</summary>
    public class CalendarEvent
    {
        private bool _isAllDay;

        internal readonly List<KeyValuePair<string, string>> ExtraProperties = new List<KeyValuePair<string, string>>();

        public CalDateTime DtStart { get; set; }
        public CalDateTime DtEnd { get; set; }

        /// <summary>The same as DtStart.</summary>
        public CalDateTime Start { get { return DtStart; } set { DtStart = value; } }

        /// <summary>The same as DtEnd.</summary>
        public CalDateTime End { get { return DtEnd; } set { DtEnd = value; } }

        public CalDateTime DtStamp { get; set; }
        public CalDateTime RecurrenceId { get; set; }
        public int Sequence { get; set; }
        public TimeSpan Duration { get; set; }
        public string Summary { get; set; }
        public string Description { get; set; }
        public string Uid { get; set; }
        public Organizer Organizer { get; set; }
        public string Class { get; set; }
        public IList<RecurrencePattern> RecurrenceRules { get; } = new List<RecurrencePattern>();

        /// <summary>Setting it makes the start and end set so far dates only (true) or date-times (false).</summary>
        public bool IsAllDay
        {
            get { return _isAllDay; }
            set
            {
                _isAllDay = value;
                if (DtStart != null) DtStart.HasTime = !value;
                if (DtEnd != null) DtEnd.HasTime = !value;
            }
        }

        /// <summary>Adds a property written as it is, e.g. an X- property.</summary>
        public void AddProperty(string name, string value)
        {
            ExtraProperties.Add(new KeyValuePair<string, string>(name, value));
        }
    }
}
