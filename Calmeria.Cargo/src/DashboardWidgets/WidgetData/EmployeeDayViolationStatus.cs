/*
 * Two severities; Warning is 0 and therefore the default value.
 */
namespace Calmeria.Cargo.DashboardWidgets.WidgetData
{
    public enum EmployeeDayViolationStatus
    {
        Warning,
        Error
    }

}
