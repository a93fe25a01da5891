/*
 * Plain serializable row pairing a deadline type and a reminder type with a label and a date.
 */
using System;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class ReminderOverview
    {
        public DeadlineType DeadlineType { get; set; }
        public DeadlineReminderType ReminderType { get; set; }
        public string Label { get; set; }
        public DateTime Date { get; set; }
    }
}
