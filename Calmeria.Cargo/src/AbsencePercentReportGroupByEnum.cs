/*
 * Four grouping choices numbered 1 to 4; the zero default names no member.
 */
namespace Calmeria.Cargo
{
    public enum AbsencePercentReportGroupByEnum
    {
        ByDepartment = 1,
        ByDepartmentGender = 2,
        ByDepartmentWorkPercent = 3,
        ByDepartmentPositionCategory = 4,
    }
}
