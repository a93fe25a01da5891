/*
 * Holds one labelled dataset entry with its index and its value as text.
 */
namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetDataset
    {
        public string Label { get; set; }

        public int Index { get; set; }

        public string Value { get; set; }
    }
}
