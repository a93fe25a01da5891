/*
 * Holds a template with its rows. RowTemplateData carries a template id that defaults to -1.
 */
using Calmeria.Cargo.Staffing.WorkSchedule.Template;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class TemplateDetailCache
    {
        public WorkScheduleTemplateWithRows Template { get; set; }
    }

    public class RowTemplateData
    {
        public long TemplateId { get; set; } = -1;
    }
}
