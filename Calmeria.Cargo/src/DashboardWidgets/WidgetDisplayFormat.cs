/*
 * Describes one display column by its key and caption text, with its data type and flags that turn
 * off ordering and searching.
 */
namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetDisplayFormat
    {
        public WidgetDisplayFormat()
        {
        }

        public WidgetDisplayFormat(string key, string text, WidgetDataType dataType = WidgetDataType.String)
        {
            Key = key;
            Text = text;
            DataType = dataType;
        }

        public string Key { get; set; }

        public string Text { get; set; }

        public WidgetDataType DataType { get; set; }

        public bool DisableOrdering { get; set; }

        public bool DisableSearching { get; set; }
    }
}
