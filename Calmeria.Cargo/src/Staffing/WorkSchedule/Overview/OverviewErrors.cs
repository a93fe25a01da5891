/*
 * Error message strings for overview saves: an empty set of rows, a position with no access, and
 * days where the position is not employed.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class OverviewErrors
    {
        public const string NoRowsToSave =  "Cant save empty rows";
        public const string PositionNotAccessible = "No access to position";
        public const string PositionNotEmployedOnDays = "Position not employed on the days saved";
    }
}
