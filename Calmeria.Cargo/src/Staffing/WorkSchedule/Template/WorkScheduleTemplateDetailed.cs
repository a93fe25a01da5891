/*
 * Bundles a template with its schedule groups and a list of active summary ids, with no logic.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public class WorkScheduleTemplateDetailed
    {
        public List<WorkScheduleGroup> Groups { get; set; }

        public WorkScheduleTemplate Template { get; set; }

        public List<int> ActiveSummaryIds { get; set; }
    }
}
