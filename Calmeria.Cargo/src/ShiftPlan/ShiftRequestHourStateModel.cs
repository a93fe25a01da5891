using System;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Model containing info whether we have valid data on the hours worked this day
    /// from the employee part of the employee page. 
    /// </summary>
    [Serializable()]
    public class ShiftRequestHourStateModel
    {
        public DateTime DateTime { get; set; }

        public string HoursAsText { get; set; }

        /// <summary>
        /// Null when no valid hours are available; HoursAsText then carries what is displayed.
        /// </summary>
        public double? Hours { get; set; }

        /// <summary>
        /// Set when the hours should be highlighted to the user.
        /// </summary>
        public bool Warning { get; set; }
    }
}
