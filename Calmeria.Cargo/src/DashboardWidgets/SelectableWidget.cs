namespace Calmeria.Cargo.DashboardWidgets
{
    /// <summary>
    /// Selectable widget - used to send information about widget
    ///  </summary>
    public class SelectableWidget
    {
        /// <summary>
        /// Describes a widget that can be added to a dashboard, including its default size.
        /// </summary>
        public SelectableWidget(WidgetType widgetType, string name, string description, WidgetDefaultSize defaultSize, WidgetVisualCargo widget)
        {
            WidgetType = widgetType;
            Name = name;
            Description = description;
            DefaultSize = defaultSize;
            Widget = widget;
        }

        /// <summary>
        /// Widget
        /// </summary>
        public WidgetVisualCargo Widget { get; set; }

        /// <summary>
        /// Widget size data
        /// </summary>
        public WidgetDefaultSize DefaultSize { get; set; }
        public WidgetType WidgetType { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
    }
}
