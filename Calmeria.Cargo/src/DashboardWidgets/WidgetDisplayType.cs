/*
 * Two presentation modes; Table is 0 and therefore the default value.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetDisplayType
    {
        Table,
        Chart
    }
}
