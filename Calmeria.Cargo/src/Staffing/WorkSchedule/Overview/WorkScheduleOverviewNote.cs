/*
 * A dated schedule note for a location, with its edit time, author fields, visibility and disabled
 * flag.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class WorkScheduleOverviewNote
    {
        public int Id { get; set; }
        public DateTime Date { get; set; }
        public DateTime EditTime { get; set; }
        public string Note { get; set; }
        public bool IsVisibleToAll { get; set; }
        public bool Disabled { get; set; }
        public string ManagerName { get; set; }
        public string BrukerId { get; set; }
        public int LocationId { get; set; }
    }
}
