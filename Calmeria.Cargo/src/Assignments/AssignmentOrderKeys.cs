/*
 * Sort keys for assignment lists, with implicit values 0 to 5.
 */
namespace Calmeria.Cargo.Assignments
{
    public enum AssignmentOrderKeys
    {
        EmpNo,
        Name,
        Department,
        Description,
        AssignmentType,
        ReadOnly
    }
}
