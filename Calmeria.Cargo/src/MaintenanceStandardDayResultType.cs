/*
 * Same first three values as the advanced type; here 3 is Total.
 */
namespace Calmeria.Cargo
{
    public enum MaintenanceStandardDayResultType
    {
        CostCenterResult = 0,
        NormalResults = 1,
        ProjectJobResult = 2,
        Total = 3
    }
}
