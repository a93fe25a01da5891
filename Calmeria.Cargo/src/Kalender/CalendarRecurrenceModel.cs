/*
 * Groups recurrence settings as serializable auto-properties with no validation: a date range, an
 * interval, a repeat type, a month day or set-position and day options, and per-day bool flags in
 * SelectedDays, which stays null until assigned.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Kalender {
	[Serializable]
	public class CalendarRecurrenceModel {
		public DateTime FromDate { get; set; }
		public DateTime ToDate { get; set; }
		public int ByMonthDay { get; set; }
		public bool UsingByMonthDay { get; set; }
		public int Interval { get; set; }

		public List<bool> SelectedDays { get; set; }
		public RecurrenceOptions RepeatType { get; set; }
		public RecurrenceBySetPosOptions BySetPos { get; set; }
		public RecurrenceByDayOptions ByDay { get; set; }
	}
}
