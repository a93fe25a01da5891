/*
 * Plain data for a note on a template day, with edit time, visibility and disabled flags, author
 * fields and location. TemplateId is a string here.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public class WorkScheduleTemplateNote
    {
        public int Id { get; set; }

        public DateTime EditTime { get; set; }

        public long DayNr { get; set; }

        public string TemplateId { get; set; }

        public string Note { get; set; }

        public bool IsVisibleToAll { get; set; }

        public bool Disabled { get; set; }

        public string ManagerName { get; set; }

        public string BrukerId { get; set; }

        public int LocationId { get; set; }
    }
}
