/*
 * Schedule row kinds, employee, unassigned and two summary rows, with values 0 to 3.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public enum WorkScheduleRowType
    {
        Employee = 0,
        Unassigned = 1,
        SummaryShift = 2,
        SummaryTotals = 3

    }
}
