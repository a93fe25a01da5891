/*
 * Groups overview day changes into updated, added and deleted lists, each starting empty so
 * callers can add to them directly.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PositionOverviewDayChangeMap
    {
        public List<OverviewDayChange> UpdatedDays { get; set; } = new List<OverviewDayChange>();
        public List<OverviewDayChange> AddedDays { get; set; } = new List<OverviewDayChange>();
        public List<OverviewDayChange> DeletedDays { get; set; } = new List<OverviewDayChange>();
    }
}
