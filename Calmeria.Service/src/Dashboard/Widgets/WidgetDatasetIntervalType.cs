/*
 * Two interval sizes for a widget dataset: Month and Day.
 */
namespace Calmeria.Service.Dashboard.Widgets
{
    public enum WidgetDatasetIntervalType
    {
        Month,
        Day
    }
}
