namespace Calmeria.Cargo.DashboardWidgets
{
    /// <summary>
    /// Display options of a widget, either chart options or table options.
    /// </summary>
    public interface IWidgetOptions
    {
    }
}
