/*
 * Four Gantt entry kinds with implicit values 0 to 3; Absence is the default.
 */
namespace Calmeria.Cargo
{
    public enum AbsenceGanttType
    {
        Absence,
        ApprovedDay,
        DayWithRegistrations,
        GeneralIssues,
    }
}
