/*
 * Describes how one group of chart items is drawn. It names the keys that supply the group, its
 * label, the item value and the axis value, and adds stacking, order, axis ids, chart type and an
 * optional colour.
 */
namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetChartGroup
    {
        public WidgetChartGroup()
        {
        }

        /// <summary>
        /// Sets StackItems to false, the axis ids to "y" and "x", and a bar chart. The
        /// parameterless constructor leaves both ids null and ChartType at the enum's default
        /// value.
        /// </summary>
        public WidgetChartGroup(string groupKey, string groupLabelKey, string itemValueKey, string axisValueKey)
        {
            GroupKey = groupKey;
            GroupLabelKey = groupLabelKey;
            ItemValueKey = itemValueKey;
            AxisValueKey = axisValueKey;
            StackItems = false;
            YAxisId = "y";
            XAxisId = "x";
            ChartType = WidgetChartType.Bar;
        }

        public string GroupKey { get; set; }

        public string GroupLabelKey { get; set; }

        public string ItemValueKey { get; set; }

        public string AxisValueKey { get; set; }

        public string FixedLabel { get; set; }

        public string StackIdKey { get; set; }

        public int Order { get; set; }

        public string YAxisId { get; set; }

        public string XAxisId { get; set; }

        public WidgetChartType ChartType { get; set; }
        public bool StackItems { get; set; }

        public WidgetColor? GroupColor { get; set; }
    }
}
