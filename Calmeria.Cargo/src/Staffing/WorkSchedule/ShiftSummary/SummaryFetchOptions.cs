/*
 * Filters for fetching summaries: optional location, template, activity and id list, plus creator,
 * Gantt visibility and whole-location switches.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class SummaryFetchOptions
    {
        public int? LocationId { get; set; }
        public long? TemplateId { get; set; }
        public bool? IsActive { get; set; }
        public List<int> SummaryIds { get; set; }
        public bool WasCreatedByCurrentUser { get; set; }
        public bool IsVisibleInGantt { get; set; }
        public bool GetAllInLocation { get; set; }
    }
}
