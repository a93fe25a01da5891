/*
 * Published shift states in the schedule overview, numbered 0 to 2.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public enum WorkScheduleOverviewPublishedShiftStatus
    {
        NotPublished = 0,
        Published = 1,
        Assigned = 2
    }
}
