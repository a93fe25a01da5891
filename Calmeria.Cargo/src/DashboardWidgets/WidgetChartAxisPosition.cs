/*
 * Four axis sides, implicitly numbered clockwise from Top as 0 to Left as 3.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetChartAxisPosition
    {
        Top,
        Right,
        Bottom,
        Left
    }
}
