/*
 * Work schedule template states, Draft (0) or RolledOut (1).
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public enum WorkScheduleTemplateStatus
    {
        Draft = 0,
        RolledOut = 1
    }
}
