/*
 * Four overview variants, from WorkHoursWeekly as 0 to OvertimeYTD as 3.
 */
namespace Calmeria.Cargo.DashboardWidgets.WidgetData.AmlWeekOverview
{
    public enum AmlOverviewType
    {
        WorkHoursWeekly,
        OvertimeWeekly,
        Overtime4Weeks,
        OvertimeYTD
    }
}
