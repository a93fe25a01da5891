/*
 * Describes a dropdown input among a widget's custom options, generic over the type of its values,
 * along with the columns shown for each entry. Both constructors set OptionType to Dropdown and
 * store the same fields. They differ only in the columns: one takes a single display column and
 * wraps it in a new list, the other takes a ready list.
 */
using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets {
public class WidgetDropdownOption<T> : IWidgetCustomOptionDropdown
    {
        public WidgetDropdownOption(string itemKey, WidgetDropdownDisplayColumn displayColumn, string label, WidgetDataType dataType, bool fetchData, bool isMultiSelect, List<T> values, bool isRequired, string dataId)
        {
            OptionType = WidgetCustomOptionType.Dropdown;
            ItemKey = itemKey;
            DisplayColumns = new List<WidgetDropdownDisplayColumn>() { displayColumn };
            DataType = dataType;
            InputLabel = label;
            // The caller's list is stored by reference, so later changes to it show through
            // Values.
            Values = values;
            FetchData = fetchData;
            MultiSelect = isMultiSelect;
            Required = isRequired;
            DataId = dataId;
        }

        public WidgetDropdownOption(string itemKey, List<WidgetDropdownDisplayColumn> displayColumns, string label, WidgetDataType dataType, bool fetchData, bool isMultiSelect, List<T> values, bool isRequired, string dataId)
        {
            OptionType = WidgetCustomOptionType.Dropdown;
            ItemKey = itemKey;
            // The list is stored as given, so a null argument leaves DisplayColumns null.
            DisplayColumns = displayColumns;
            DataType = dataType;
            InputLabel = label;
            Values = values;
            FetchData = fetchData;
            MultiSelect = isMultiSelect;
            Required = isRequired;
            DataId = dataId;
        }

        public WidgetDataType DataType { get; set; }
        public WidgetCustomOptionType OptionType { get; set; }
        public string ItemKey { get; set; }
        public List<T> Values { get; set; } //The actual objects obtained in dropdown
        public List<WidgetDropdownDisplayColumn> DisplayColumns { get; set; }
        public string InputLabel { get; set; }
        public bool MultiSelect { get; set; }
        public bool Required { get; set; }
        public string DataId { get; set; }
        public bool FetchData { get; set; }
    }

    /// <summary>
    /// Pairs a column key with its translation text. The parameterless constructor leaves both
    /// null.
    /// </summary>
    public class WidgetDropdownDisplayColumn
    {
        public WidgetDropdownDisplayColumn() { }

        public WidgetDropdownDisplayColumn(string key, string translation)
        {
            Key = key;
            Translation = translation;
        }

        public string Key { get; set; }
        public string Translation { get; set; }
    }
}
