/*
 * Common shape for a widget's custom input, which the dropdown and radio-button interfaces extend
 * with their own fields.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public interface IWidgetCustomOption
    {
        WidgetCustomOptionType OptionType { get; set; }
        WidgetDataType DataType { get; set; }
        string DataId { get; set; }
        bool Required { get; set; }
        string InputLabel { get; set; }
        bool FetchData { get; set; }
    }
}
