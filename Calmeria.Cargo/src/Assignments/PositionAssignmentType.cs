/*
 * Source of a position assignment, with implicit values 0 to 2.
 */
namespace Calmeria.Cargo.Assignments
{
    public enum PositionAssignmentType
    {
        ExplicitAssignment,
        FromAccessToEmployee,
        FromAuth
    }
}
