/*
 * Five sources numbered 0 to 4; Corrections is the default.
 */
namespace Calmeria.Cargo
{
    public enum ComingFromTypeEnum
    {
        Corrections = 0,
        ShiftPlan = 1,
        Terminal = 2,
        WorkScheduleOverview = 3,
        ChangeCalculationSchemes = 4,
    }
}
