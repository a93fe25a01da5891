/*
 * Holds per-department counts of employees registered in and of those checked at the meeting
 * point.
 */
namespace Calmeria.Cargo.Contingency;

public class ContingencyDepartmentOverview
{
    public string DepartmentName { get; set; }
    public int EmployeeCountIn { get; set; }
    public int EmployeeCountCheckedAtMeetingPoint { get; set; }
}
