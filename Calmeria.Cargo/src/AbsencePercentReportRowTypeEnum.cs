/*
 * Four row kinds with implicit values 0 to 3, from department header to total summary.
 */
namespace Calmeria.Cargo
{
    public enum AbsencePercentReportRowTypeEnum
    {
        DepartmentHeader,
        Detail,
        DepartmentSummary,
        TotalSummary,
    }
}
