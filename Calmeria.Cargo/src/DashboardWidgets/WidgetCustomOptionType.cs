/*
 * Four input control kinds, Datepicker 0 to RadioButton 3, used as IWidgetCustomOption.OptionType.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetCustomOptionType
    {
        Datepicker,
        Dropdown,
        NumberInput,
        RadioButton
    }
}
