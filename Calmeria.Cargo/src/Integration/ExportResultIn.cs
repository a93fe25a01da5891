/*
 * Units for exported results, where 0 defers to the category setting.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportResultIn
    {
        UseCategorySetting = 0,
        Hours = 1,
        Days = 2,
        LeaveResultEmpty = 3,
        ExportHoursEmptyIf100PercentAbsence = 4
    }
}
