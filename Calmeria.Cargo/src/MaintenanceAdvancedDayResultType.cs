/*
 * Four result types 0 to 3; NoResult is 3, not 0.
 */
namespace Calmeria.Cargo
{
    public enum MaintenanceAdvancedDayResultType
    {
        CostCenterResult = 0,
        NormalResults = 1,
        ProjectJobResult = 2,
        NoResult = 3,
    }
}
