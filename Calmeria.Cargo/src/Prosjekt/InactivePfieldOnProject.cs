/*
 * Reduces a project id plus a list of dates to that project id and the weekday of each date; the
 * parameterless constructor leaves Days null.
 */
using System;
using System.Linq;

namespace Calmeria.Cargo.Prosjekt
{
    public class InactivePfieldOnProject
    {
        public InactivePfieldOnProject() { }

        public InactivePfieldOnProject((long, DateTime[]) projectAndDates)
        {
            ProjectId = projectAndDates.Item1;
            // Only the weekday of each date is kept, so dates in different weeks on the same
            // weekday become repeated entries, and nothing removes them.
            Days = projectAndDates.Item2.Select(d => d.DayOfWeek).ToList();
        }

        public long ProjectId { get; set; }
        public System.Collections.Generic.List<DayOfWeek> Days { get; set; }
    }
}
