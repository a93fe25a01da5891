/*
 * Bundles what a widget type needs in order to be shown, as plain settable properties: its
 * options, display formats, default settings, custom input options and caption.
 */
using Calmeria.Cargo.DashboardWidgets; 
using System; using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets {
[Serializable]
    public class WidgetVisualCargo
    {
        public WidgetType WidgetType { get; set; }
        public IWidgetOptions Options { get; set; }
        public List<WidgetDisplayFormat> DisplayFormats { get; set; }
        public WidgetSettings DefaultSettings { get; set; }
        public List<IWidgetCustomOption> CustomOptions { get; set; }
        public string Caption { get; set; }
    }
}
