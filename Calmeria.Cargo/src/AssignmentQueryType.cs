/*
 * Three query kinds; only the first is explicit, and the rest follow as 1 and 2.
 */
namespace Calmeria.Cargo
{
    public enum AssignmentQueryType
    {
        CalculatedAssignments = 0,
        ExplicitAssignments,
        AuthorizedAssignments
    }
}
