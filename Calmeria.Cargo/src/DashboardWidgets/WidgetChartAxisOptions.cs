/*
 * Holds the settings of one chart axis: an optional label, nullable lower and upper bounds,
 * stacking and logarithmic flags, an identifier and a position. Instances are built directly,
 * through the full constructor, or through ForDateLimits for a time axis.
 */
using SupportLibrary.Extensions; 
using System; 

namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetChartAxisOptions
    {
        public WidgetChartAxisOptions()
        {
        }

        public WidgetChartAxisOptions(string label, long? min = null, long? max = null, bool stack = false, bool logarithmic = false)
        {
            Label = label;
            Min = min;
            Max = max;
            Stack = stack;
            Logarithmic = logarithmic;
        }

        /// <summary>
        /// Builds an axis with no label whose Min and Max are start and end converted by
        /// ToUnixTime, with stacking and logarithmic scaling off.
        /// </summary>
        public static WidgetChartAxisOptions ForDateLimits(DateTime start, DateTime end)
        {
            return new WidgetChartAxisOptions(null, start.ToUnixTime(), end.ToUnixTime());
        }

        public string Label { get; set; }

        public long? Min { get; set; }

        public long? Max { get; set; }

        public bool Stack { get; set; }

        /// <summary>
        /// True for a logarithmic scale; the default is linear.
        /// </summary>
        public bool Logarithmic { get; set; }

        public string LabelId { get; set; } = null;

        public WidgetChartAxisPosition Position { get; set; }
    }
}
