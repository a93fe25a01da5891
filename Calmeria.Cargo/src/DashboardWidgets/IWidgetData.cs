namespace Calmeria.Cargo.DashboardWidgets
{
    /// <summary>
    /// One row of data shown by a dashboard widget; each widget type has its own row class.
    /// </summary>
    public interface IWidgetData
    {
    }
}
