/*
 * Sort direction; Desc is declared first, so it is the default value 0.
 */
namespace Calmeria.Cargo.DashboardWidgets
{
    public enum OrderType
    {
        Desc,
        Asc
    }
}
