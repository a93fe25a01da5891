/*
 * Defines constant message strings for rejecting assignments of missing or deleted positions.
 */
namespace Calmeria.Service.Assignments
{
    public class AssignmentErrorCodes
    {
        public const string PositionDoesntExist = "The position with this ID does not exist";
        public const string CantAssignDeletedPosition = "Cant assign a deleted position";
    }
}
