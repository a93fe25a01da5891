/*
 * Schedule group kinds, department, unassigned or summary, with values 0 to 2.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public enum WorkScheduleGroupType
    {
        Department = 0,
        Unassigned = 1,
        Summary = 2,

    }
}
