/*
 * Seven widget kinds, implicitly numbered from OvertimeStatistics as 0 to VacationBalance as 6.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetType
    {
        OvertimeStatistics,
        EmployeeHeadcount,
        AbsenceStatistics,
        AmlDayViolation,
        AmlWeekOverview,
        Milestones,
        VacationBalance
    }
}
