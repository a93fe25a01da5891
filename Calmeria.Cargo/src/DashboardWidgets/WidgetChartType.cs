/*
 * Two chart kinds; Bar is 0 and therefore the default value.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetChartType
    {
        Bar,
        Line
    }
}
