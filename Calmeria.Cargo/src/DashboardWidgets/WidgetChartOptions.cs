/*
 * Gathers a chart widget's options as settable properties with no logic: the chart type, the X and
 * Y axes, any extra axes, the grouping rules and the datasets.
 */
using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetChartOptions : IWidgetOptions
    {
        public WidgetChartType ChartType { get; set; }
        public WidgetChartAxisOptions XAxis { get; set; }

        public WidgetChartAxisOptions YAxis { get; set; }

        public List<WidgetChartAxisOptions> CustomAxes { get; set; }

        public List<WidgetChartGroup> GroupingData { get; set; }

        public List<WidgetDataset> Datasets { get; set; }
    }
}
