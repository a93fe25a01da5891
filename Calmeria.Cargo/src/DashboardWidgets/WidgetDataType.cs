/*
 * Five value kinds, Number 0 to Slot 4, used as IWidgetCustomOption.DataType.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetDataType
    {
        Number,
        String,
        Date,
        DateAndTime,
        Slot
    }
}
