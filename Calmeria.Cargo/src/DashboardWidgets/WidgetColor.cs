/*
 * Colors in blocks of ten: Blue 0, LightBlue 1, Red 10, LightRed 11, Green 20, LightGreen 21.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum WidgetColor
    {
        Blue,
        LightBlue = 1,

        Red = 10,
        LightRed,

        Green = 20,
        LightGreen,
    }
}
