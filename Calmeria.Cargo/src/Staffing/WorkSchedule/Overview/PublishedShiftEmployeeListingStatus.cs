/*
 * Pairs an employee listing status with the id of the published shift it belongs to. The
 * parameterless constructor leaves both at their defaults.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishedShiftEmployeeListingStatus
    {
        /// <summary>
        /// For UI only
        /// </summary>
        public PublishedShiftEmployeeListingStatus()
        {
        }

        public PublishedShiftEmployeeListingStatus(EmployeeListingStatus status, long id)
        {
            PublishedShiftId = id;
            Status = status;
        }

        public long PublishedShiftId { get; set; }

        public EmployeeListingStatus Status { get; set; }
    }
}
