/*
 * Describes a radio button input among a widget's custom options: the selected value, a label,
 * option pairs keyed by string, and the data type, data id, required, input label and fetch
 * fields. Unlike the dropdown and number inputs, OptionType is whatever the caller passes.
 */
using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetRadioButtonOption<T> : IWidgetRadioButton
{
        public WidgetRadioButtonOption(string selectValue, string label, Dictionary<string, string> options, WidgetCustomOptionType optionType, WidgetDataType dataType, string dataId, bool required, string inputLabel, bool fetchData)
        {
            SelectedValue = selectValue;
            Label = label;
            Options = options;
            OptionType = optionType;
            DataType = dataType;
            DataId = dataId;
            Required = required;
            InputLabel = inputLabel;
            FetchData = fetchData;
        }

        public string SelectedValue { get; set; }
        public string Label { get; set; }
        public Dictionary<string, string> Options { get; set; }
        public WidgetCustomOptionType OptionType { get; set; }
        public WidgetDataType DataType { get; set; }
        public string DataId { get; set; }
        public bool Required { get; set; }
        public string InputLabel { get; set; }
        public bool FetchData { get; set; }
    }
}
