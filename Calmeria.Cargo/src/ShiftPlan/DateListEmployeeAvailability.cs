/*
 * Groups the Availability entries that belong to one date.
 */
using System.Collections.Generic;
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    [Serializable]
    public class DateListEmployeeAvailability
    {
        public DateTime Date { get; set; }
        public List<Availability> Availabilities { get; set; }
    }
}
