/*
 * Describes a numeric input among a widget's custom options, with a label, data id, required flag,
 * bounds, default value and fetch flag. The initializer fixes OptionType to NumberInput. No
 * constructor sets DataType, so it keeps the enum default.
 */
namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetNumberInputOption : IWidgetCustomOption
    {
        public WidgetCustomOptionType OptionType { get; set; } = WidgetCustomOptionType.NumberInput;

        public WidgetNumberInputOption(string inputLabel, string dataId, bool required, int minValue, int maxValue, int defaultValue, bool fetchData)
        {
            InputLabel = inputLabel;
            DataId = dataId;
            Required = required;
            MinValue = minValue;
            MaxValue = maxValue;
            DefaultValue = defaultValue;
            FetchData = fetchData;
        }

        public WidgetDataType DataType { get; set; }
        public string InputLabel { get; set; }
        public string DataId { get; set; }
        public bool Required { get; set; }
        public int MinValue { get; set; }
        public int MaxValue { get; set; }
        public int DefaultValue { get; set; }
        public bool FetchData { get; set; }
    }
}
