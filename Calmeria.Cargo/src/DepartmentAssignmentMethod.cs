/*
 * Two assignment methods; ManualAllocation is 0 and so the default.
 */
namespace Calmeria.Cargo
{
    public enum DepartmentAssignmentMethod
    {
        ManualAllocation = 0,
        ByDepartment = 1
    }
}
